/*
 * Parameterless callback type for an update to occult state.
 */
namespace Sims3.UI.Hud
{
    public delegate void OccultUpdatedCallback();
}
