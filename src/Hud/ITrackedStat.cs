/*
 * A tracked statistic, shown by its description text alone.
 */
namespace Sims3.UI.Hud
{
    public interface ITrackedStat
    {
        string Description { get; }
    }
}
