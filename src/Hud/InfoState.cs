/*
 * Info panel ids run from 0 to 7; None is -1, First equals Simology, and Count is 8.
 */
namespace Sims3.UI.Hud
{
    public enum InfoState : int
    {
        None = -1,
        First = Simology,

        Simology = 0,
        Career,
        Skills,
        RewardTraits,
        Relationships,
        Inventory,
        Opportunities,
        Motives,

        Count
    }
}
