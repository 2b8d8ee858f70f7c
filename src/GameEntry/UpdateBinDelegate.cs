/*
 * Callback that passes a list of UIBinInfo bin entries.
 */
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
	public delegate void UpdateBinDelegate(List<UIBinInfo> uiBinInfo);
}
