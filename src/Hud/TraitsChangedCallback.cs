/*
 * Callback type that receives the SimInfo whose traits changed.
 */
namespace Sims3.UI.Hud
{
    public delegate void TraitsChangedCallback(SimInfo info);
}
