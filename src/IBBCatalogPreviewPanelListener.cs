/*
 * Lets a catalog preview panel pass a string-keyed preset to its listener.
 */
using Sims3.Metadata;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IBBCatalogPreviewPanelListener
	{
		void OnBBCatalogPreviewPanelApplyPreset(Dictionary<string, Complate> preset);
	}
}
