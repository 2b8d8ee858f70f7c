namespace Sims3.UI.GameEntry
{
	/// <summary>
	/// The export bin's grid item layout ("PlayFlowBinGridItem"): the IDs of its windows, the same
	/// that PlayFlowBinPanel looks up in that layout.
	/// </summary>
	public static class ExportBinItemLayout
	{
		public enum ControlIDs : uint
		{
			Thumbnail = 0xB3300,
			CustomContentIcon = 0xB3302,
			LotIcon = 0xB3303,
		}
	}
}
