// Stand-in for the host: where an entitlement comes from.
namespace Sims3.SimIFace
{
	public enum EntitlementSource
	{
		Store
	}
}
