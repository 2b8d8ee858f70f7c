/*
 * Parameterless callback type for a change of posture.
 */
namespace Sims3.UI.Hud
{
    public delegate void PostureChangeCallback();
}
