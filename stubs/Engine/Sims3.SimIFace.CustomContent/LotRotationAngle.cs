// Stand-in for the host: the rotation of lot contents placed on a lot.
namespace Sims3.SimIFace.CustomContent
{
	public enum LotRotationAngle : ushort
	{
		// EditTownPlaceDialog steps Rotate0 to Rotate270 as 0 to 3.
		Rotate0 = 0,
		Angle0 = Rotate0,
		Rotate90 = 1,
		Rotate180 = 2,
		Rotate270 = 3,
		Max,
		NoAngle,
		Invalid
	}
}
