/*
 * Parameterless callback type for a change in reward traits.
 */
namespace Sims3.UI.Hud
{
    public delegate void RewardTraitsChangedCallback();
}
