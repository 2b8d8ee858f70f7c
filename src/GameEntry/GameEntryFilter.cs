/*
 * Bit filters for game entry lists; HouseholdsOrLots is 0x1F and All is 0x5F, leaving out
 * NotActiveLots, Premade, Legacy and Vacation.
 */
namespace Sims3.UI.GameEntry
{
	public enum GameEntryFilter : uint
	{
		Households = 0x01,
		EmptyLots = 0x02,
		EmptyHouses = 0x04,
		CommunityLots = 0x08,
		OwnedLots = 0x10,
		NotActiveLots = 0x20,
		UnlockedLots = 0x40,
		Premade = 0x80,
		Legacy = 0x100,
		Vacation = 0x200,

		HouseholdsOrLots = Households | EmptyLots | EmptyHouses | CommunityLots | OwnedLots,
		All = HouseholdsOrLots | UnlockedLots,
	}
}
