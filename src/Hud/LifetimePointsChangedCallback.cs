/*
 * Parameterless callback type for a change in lifetime points.
 */
namespace Sims3.UI.Hud
{
    public delegate void LifetimePointsChangedCallback();
}
