/*
 * Callback that hands over one UIBinInfo entry for the export bin.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.GameEntry
{
	public delegate void AddExportBinItem(UIBinInfo exportItem);
}
