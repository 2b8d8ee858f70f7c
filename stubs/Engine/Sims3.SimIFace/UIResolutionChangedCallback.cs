// Stand-in for the host: the native UI's call after a display resolution change.
namespace Sims3.SimIFace
{
	public delegate void UIResolutionChangedCallback(uint oldWidth, uint oldHeight, uint oldRefresh, bool oldFullScreen, uint newWidth, uint newHeight, uint newRefresh, bool newFullScreen, uint newUIWidth, uint newUIHeight);
}
