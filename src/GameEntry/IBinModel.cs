/*
 * Declares the export bin model: its contents as IExportBinContents and UIBinInfo lists, lookups
 * by lot or content id, and an update event carrying UIBinInfo entries.
 */
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
	public interface IBinModel
	{
		void PopulateExportBin();
		List<IExportBinContents> ExportBinContents { get; }
		bool FreeRealEstate { get; }
		bool WasFreeRealEstate { get; }

		List<UIBinInfo> ExportBinUIInfoList { get; }

		UIBinInfo GetLotInfo(ulong lotId);

		IExportBinContents FindExportBinInfo(ulong contentId);

		// events
		event UpdateBinDelegate OnUpdateExportBin;
	}
}
