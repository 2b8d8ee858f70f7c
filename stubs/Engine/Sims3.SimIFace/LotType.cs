// Stand-in for the host: the kind of a lot.
namespace Sims3.SimIFace
{
	public enum LotType
	{
		Residential,
		Commercial,
		City
	}
}
