/*
 * Where a reward trait ended up when it was added, or NotAdded at 0.
 */
namespace Sims3.UI.Hud
{
    public enum RewardTraitAdditionResult : int
    {
        NotAdded,
        InSimInventory,
        InFamilyInventory,
        InRewardTraitsDialog,
        InFamilyHousehold,
        AddWithoutAnimation,
    }
}
