/*
 * Describes one export bin entry: its content id, export and modified times, kind, download type,
 * the household and lot details it carries, and a UIBinInfo view of it.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	public interface IExportBinContents
	{
		ulong ContentId { get; }

		DateTime ExportDateTime { get; }
		DateTime ModifiedDateTime { get; }

		/// <summary>
		/// Uses ExportBinType, e.g. Household is 0x01 and Lot is 0x04.
		/// </summary>
		ExportBinType Type { get; }
		int DownloadType { get; }

		string HouseholdName { get; }
		ulong HouseholdId { get; }
		int HouseholdFunds { get; }
		List<UISimInfo> HouseholdSims { get; }
		int HouseholdDifficulty { get; }
		string HouseholdBio { get; }


		ulong LotId { get; }
		string LotName { get; }
		string LotAddress { get; }
		string LotDescription { get; }
		int LotWorth { get; }
		float LotSize { get; }
		LotType LotType { get; }

		UIBinInfo BinInfo { get; }

		bool HasHumanSims();
		bool HasHorse();
	}
}
