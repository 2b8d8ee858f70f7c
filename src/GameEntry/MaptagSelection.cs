using System;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	/// <summary>
	/// A Delegate that can be attached to an event when a maptag is 
	/// selected.
	/// </summary>
	/// <param name="lotId"> The lot that the maptag resides on. </param>
	/// <param name="mouseClickScreen"> Contains the screen position of the mouse 
	/// on the selection event. </param>
	public delegate void MaptagSelection(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen);
}
