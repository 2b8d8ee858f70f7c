// Stand-in for the host: who sent a gift posted on a wall.
namespace Sims3.SimIFace
{
	public enum CrossRoadsGiftType
	{
		Dev
	}
}
