// Stand-in for the host: engine cursor IDs.
namespace Sims3.SimIFace
{
	public enum CursorIDs : uint
	{
		// The IDs the UI itself uses for these cursors: StockCursorIds.Arrow, and the grab,
		// grabbed and rotate cursors of SceneMgrWindow and CAPCCMAdvanced.
		eArrow = 0x00001002,
		eGrabOpen = 0x05AED101,
		eGrab = 0x05AED102,
		eGrabUp = 0x05AED103
	}
}
