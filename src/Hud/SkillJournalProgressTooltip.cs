using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    // A tooltip that just displays text and a progress bar
    internal class SkillJournalProgressTooltip : Tooltip
    {
        private const string kLayoutName = "SkillJournalProgressTooltip";
        private const int kTooltipWinExportID = 1; // The export id of the tooltip's window in the layout
        private enum ControlID
        {
            kFillBarControlID = 1,
            kTitleTextID = 2,
        }

        private FillBarController mFillBarControl;

        public SkillJournalProgressTooltip(string text, float min, float max, float value)
            : base(kLayoutName, kTooltipWinExportID)
        {
            // Configure the text
            Text title = TooltipWindow.GetChildByID((uint)ControlID.kTitleTextID, false) as Text;
            // The layout's title height is taken as one line before AutoSize changes it.
            float singleLineHeight = title.Area.Height;
            title.Caption = text;
            title.AutoSize(true);
            if (title.Area.Height > singleLineHeight)
            {
                // Account for the extra height from wrapping
                Rect r = TooltipWindow.Area;
                // Example: a 20-pixel line that wraps to 60 pixels makes the tooltip 40 pixels
                // taller.
                r.Height += title.Area.Height - singleLineHeight;
                TooltipWindow.Area = r;
            }
            else
            {
                // The text didn't wrap, so resize the text box back to its single line height
                // so it doesn't overlap the progress bar
                Rect r = title.Area;
                r.Height = singleLineHeight;
                title.Area = r;
            }

            // Configure the progress bar
            mFillBarControl = TooltipWindow.GetChildByID((uint)ControlID.kFillBarControlID, true) as FillBarController;
            // Must run after any resize so the bar is laid out within the final area.
            mFillBarControl.Initialize(min, max, value);
        }
    }
}
