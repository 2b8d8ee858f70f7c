/*
 * Result of checking lots for a bin household; LotsAvailable is 0.
 */
namespace Sims3.UI.GameEntry
{
	public enum LotAvailability
	{
		LotsAvailable,
		NoLots,
		NoneAffordable,
		NoneFit
	}
}
