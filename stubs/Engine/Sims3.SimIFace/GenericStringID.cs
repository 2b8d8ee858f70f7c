// Stand-in for the host: ids of the engine's built-in strings.
namespace Sims3.SimIFace
{
	public enum GenericStringID
	{
		kMainMenuVersionBoxCaption,
		kMainMenuVersionBoxHeadings,
		kMainMenuVersionBoxData
	}
}
