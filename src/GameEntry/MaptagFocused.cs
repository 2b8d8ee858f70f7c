/*
 * Callback with a lot id, its maptag kind and whether it now has focus.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	public delegate void MaptagFocused(ulong lotId, MaptagTypes maptagType, bool hasFocus);
}
