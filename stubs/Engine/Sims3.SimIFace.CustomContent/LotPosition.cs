// Stand-in for the host: where lot contents sit on a larger lot.
namespace Sims3.SimIFace.CustomContent
{
	public enum LotPosition : ushort
	{
		// EditTownPlaceDialog numbers its nine position buttons 0 to 8 in a 3 by 3 grid, so the
		// middle one, 4, is the centre.
		Center = 4,
		Max = 9,
		NoPosition
	}
}
