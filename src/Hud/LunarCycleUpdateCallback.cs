/*
 * Callback type that receives the current moon phase as a uint.
 */
namespace Sims3.UI.Hud
{
    public delegate void LunarCycleUpdateCallback(uint moonPhase);
}
