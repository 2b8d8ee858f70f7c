// Stand-in for the host: what a houseboat size costs.
namespace Sims3.SimIFace.Enums
{
	public struct HouseboatInfo
	{
		public uint Price;
	}
}
