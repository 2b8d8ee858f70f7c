/*
 * Two-state modes for the build/buy day-night display and the floor grid.
 */
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public enum BuildBuyDayNightMode
    {
        Normal,
        Flipped
    }

    public enum FloorGridMode
    {
        Normal,
        Inside
    }

}
