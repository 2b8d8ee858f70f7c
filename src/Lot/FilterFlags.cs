namespace Sims3.UI.Lot
{
	// The kind of lot a bin entry holds, as UIBinInfo.LotTypeFilter reports it. Each kind has a
	// bit of its own, so an entry with no filter (0) matches none of them.
	public enum FilterFlags : uint
	{
		Households = 0x00000001,
		EmptyHousesCards = 0x00000002,
		LotsCards = 0x00000004
	}
}
