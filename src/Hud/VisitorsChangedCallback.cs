/*
 * Parameterless callback type for a change in visitors.
 */
namespace Sims3.UI.Hud
{
    public delegate void VisitorsChangedCallback();
}
