// Stand-in for the host: the cause a protest is about.
namespace Sims3.SimIFace.Enums
{
	public enum ImprovedProtestCauses
	{
	}
}
