/*
 * Outcome of a place call; Success is 0, and each other member names a different outcome.
 */
namespace Sims3.UI.GameEntry
{
	public enum PlaceResult
	{
		Success,
		HouseholdPresent,
		InsufficientFunds,
		InvalidLot,
		InvalidBinHousehold,
		InvalidBinLot,
		ContentFailure
	}
}
