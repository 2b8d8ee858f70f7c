/*
 * Wall tool modes numbered 0 to 3 in declaration order, starting with AddWall.
 */
namespace Sims3.UI
{
	internal enum WallToolMode	: uint
	{
		AddWall,
		EraseWall,
		AddRect,
		AddDiamond
	}
}
