// Stand-in for the host: cursor IDs passed straight to UIManager.SetOverrideCursor.
namespace Sims3.SimIFace.CustomContent
{
	public static class GangCursorID
	{
		// The build and buy rotate cursor (BuildController.CursorIDs.RotateCursor).
		public const uint Rotate = 0x05AED103;
	}
}
