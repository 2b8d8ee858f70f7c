// Stand-in for the host: the native UI's call when the locale changes.
namespace Sims3.SimIFace
{
	public delegate void UILocaleChangedCallback();
}
