/*
 * How a reward appears, Available, Disabled or Hidden, valued 0 to 2.
 */
namespace Sims3.UI.Hud
{
    public enum RewardAvailabilityState : int
    {
        Available,
        Disabled,
        Hidden
    }
}
