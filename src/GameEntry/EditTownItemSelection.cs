/*
 * Callback carrying a selected bin entry and the InfoSource it came from.
 */
namespace Sims3.UI.GameEntry
{
	public delegate void EditTownItemSelection(UIBinInfo info, InfoSource source);
}
