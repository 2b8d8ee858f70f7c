/*
 * Shows a plain text tooltip in its own layout, passing false and a 350-pixel maximum width to the
 * base text tooltip.
 */
using Sims3.Gameplay.UI;

namespace Sims3.UI
{
    public class MapTagSimTooltip : SimpleTextTooltip
    {
        private const string kLayoutName = "MapTagSimTooltip";
        private const int kTooltipWinExportID = 1;
        private const int kMaxWidth = 350;

        public MapTagSimTooltip(string tooltipText)
        : base(tooltipText, false, kLayoutName, kTooltipWinExportID, kMaxWidth)
        {
        }
    }
}
