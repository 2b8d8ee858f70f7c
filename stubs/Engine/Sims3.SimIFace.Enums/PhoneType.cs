// Stand-in for the host: the kinds of phone a sim can carry.
namespace Sims3.SimIFace.Enums
{
	public enum PhoneType
	{
		Cell,
		Smart,
		Future
	}
}
