/*
 * Placement choices: Pay and PlaceAndPay both equal 1, and MoveInPayActivate is 2 | 1 | 4 = 7.
 */
namespace Sims3.UI.GameEntry
{
	public enum PlaceAction : uint
	{
		// note - these are flags
		PlaceOnly = 0,
		PlaceAndPay = 1,
		Pay = 1,
		MoveIn = 2,
		MoveInAndPay = MoveIn | PlaceAndPay,
		Activate = 4,
		MoveInPayActivate = MoveIn | PlaceAndPay | Activate,
		MoveInActivate = MoveIn | Activate
	};
}
