/*
 * Callback type that receives the SimInfo whose state changed.
 */
namespace Sims3.UI.Hud
{
    public delegate void SimStateChangedCallback(SimInfo info);
}
