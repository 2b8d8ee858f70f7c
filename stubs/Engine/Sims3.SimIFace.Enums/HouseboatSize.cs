// Stand-in for the host: houseboat sizes.
namespace Sims3.SimIFace.Enums
{
	public enum HouseboatSize
	{
		// -1 is "no size": the UI writes it both as Disallow and as (HouseboatSize)(-1).
		Disallow = -1,
		None,
		Max
	}
}
