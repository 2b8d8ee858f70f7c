// Stand-in for the host: the native UI's call when new content is installed.
namespace Sims3.SimIFace
{
	public delegate void UINewContentInstalledCallback(string message);
}
