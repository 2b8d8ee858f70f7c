// Stand-in for the host: houseboat sizes of lots; no lot footprint maps to a size here.
namespace Sims3.SimIFace.Enums
{
	public static class HouseboatUtils
	{
		public static HouseboatSize GetHouseboatSizeForLot(float lotSizeX, float lotSizeY)
		{
			return HouseboatSize.Disallow;
		}

		public static HouseboatInfo GetInfo(HouseboatSize size)
		{
			return default(HouseboatInfo);
		}
	}
}
