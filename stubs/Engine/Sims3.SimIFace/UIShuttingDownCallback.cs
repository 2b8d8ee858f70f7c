// Stand-in for the host: the native UI's call when the UI shuts down.
namespace Sims3.SimIFace
{
	public delegate void UIShuttingDownCallback();
}
