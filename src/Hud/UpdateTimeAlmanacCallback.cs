/*
 * Parameterless callback type asking the time almanac to update.
 */
namespace Sims3.UI.Hud
{
    public delegate void UpdateTimeAlmanacCallback();
}
