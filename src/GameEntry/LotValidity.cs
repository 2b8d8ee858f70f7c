namespace Sims3.UI.GameEntry
{
	public enum LotValidity : uint
	{
		/// <summary>
		/// The lot is invalid, this is defined as not a player lot or zoomed out of range.
		/// </summary>
		Invalid = 0,

		/// <summary>
		/// There is an active household present on the lot, we cannot use this lot.
		/// </summary>
		Unavailable = 1,

		/// <summary>
		/// The lot is valid, note that there may be a prebuilt house on this lot.
		/// </summary>
		Valid
	}
}
