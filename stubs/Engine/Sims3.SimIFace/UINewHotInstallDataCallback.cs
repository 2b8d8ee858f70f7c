// Stand-in for the host: the native UI's call with hot-installed data keys.
namespace Sims3.SimIFace
{
	public delegate void UINewHotInstallDataCallback(string textData);
}
