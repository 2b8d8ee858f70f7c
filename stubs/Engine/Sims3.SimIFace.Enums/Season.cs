// Stand-in for the host: the seasons of the year.
namespace Sims3.SimIFace.Enums
{
	public enum Season
	{
		Summer,
		Fall,
		Winter,
		Spring
	}
}
