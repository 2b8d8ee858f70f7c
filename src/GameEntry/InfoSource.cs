/*
 * Where a bin entry came from; Unknown is the default 0.
 */
namespace Sims3.UI.GameEntry
{
	public enum InfoSource
	{
		Unknown,
		World,
		Clipboard,
		Library,
		InWorldInfo,
		UniversityTravel
	}
}
