/*
 * Declares one callback for a career performance change, with its metric average, and one bare
 * update callback.
 */
namespace Sims3.UI.Hud
{
    public delegate void CareerPerformanceCallback(IOccupationEntry career, float performaceChange, float metricAv);

    public delegate void CareerUpdatedCallback();
}
