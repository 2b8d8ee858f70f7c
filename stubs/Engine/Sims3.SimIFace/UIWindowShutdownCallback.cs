// Stand-in for the host: the native UI's call when a window is shut down.
namespace Sims3.SimIFace
{
	public delegate void UIWindowShutdownCallback(uint winHandle);
}
