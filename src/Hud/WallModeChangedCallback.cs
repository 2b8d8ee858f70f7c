/*
 * Parameterless callback type for a change of wall mode.
 */
namespace Sims3.UI.Hud
{
    public delegate void WallModeChangedCallback();
}
