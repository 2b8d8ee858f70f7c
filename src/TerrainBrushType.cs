/*
 * Six brush shapes numbered 0 to 5, circles first, then squares.
 */
namespace Sims3.UI
{
	internal enum TerrainBrushType : int
	{
		SmallCircle,
		MediumCircle,
		LargeCircle,

		SmallSquare,
		MediumSquare,
		LargeSquare
	}
}
