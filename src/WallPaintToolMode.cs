/*
 * Wall paint modes numbered 0 to 3: change or erase, for a wall or a room.
 */
using Sims3.UI;

namespace Sims3.UI
{
	internal enum WallPaintToolMode : uint
	{
		ChangeWall = 0,
		EraseWall,
		ChangeRoom,
		EraseRoom
	}
}
