/*
 * Eviction choices with explicit values: selling contents is 0, taking them is 1.
 */
namespace Sims3.UI.GameEntry
{
	public enum EvictAction
	{
		SellLotContents = 0,
		TakeLotContents = 1
	}
}
