/*
 * Parameterless callback type asking for the current sim's skewer info to refresh.
 */
namespace Sims3.UI.Hud
{
    public delegate void RefreshCurrentSimInfoSkewerCallback();
}
