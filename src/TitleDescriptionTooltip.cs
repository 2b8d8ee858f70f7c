/*
 * Builds a tooltip with a title and a description. Both texts are given one shared width, limited
 * by mTooltipMaxWidth. The tooltip window then grows by the width and height the texts gained, and
 * an inner panel is moved to start at the bottom of the title. The three-argument constructor sets
 * the limit before filling the texts; otherwise it stays at 180. FillTextInfo changes nothing if
 * any of the three controls is missing.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class TitleDescriptionTooltip : Tooltip
    {
        private const string kLayoutName = "TitleDescriptionTooltip";
        private const int kTooltipWinExportID = 1;

        private enum ControlID : int
        {
            kTitleTextID = 2,
            kDescriptionTextID = 3,
            kInnerWinPanel = 4,
        }

        protected int mTooltipMaxWidth = 180;

        public TitleDescriptionTooltip(string title, string description, int overrideWidth)
            : base(TitleDescriptionTooltip.kLayoutName, kTooltipWinExportID)
        {
            mTooltipMaxWidth = overrideWidth;
            FillTextInfo(title, description);
        }

        public TitleDescriptionTooltip(string title, string description)
            : base(TitleDescriptionTooltip.kLayoutName, kTooltipWinExportID)
        {
            FillTextInfo(title, description);
        }

        public void FillTextInfo(string title, string description)
        {
            Text titleText = TooltipWindow.GetChildByID((uint)ControlID.kTitleTextID, false) as Text;
            Text descriptionText = TooltipWindow.GetChildByID((uint)ControlID.kDescriptionTextID, true) as Text;
            Window innerWinPanel = TooltipWindow.GetChildByID((uint)ControlID.kInnerWinPanel, true) as Window;
            if (null == titleText || null == descriptionText || null == innerWinPanel)
            {
                return;
            }

            Rect area;
            // Taken before the captions change, so the window's width later grows by the new
            // shared width minus this value.
            float oldTooltipWidth = titleText.Area.Width;
            float oldHeight;
            float addedHeight = 0;

            titleText.Caption = title;
            descriptionText.Caption = description;
            // The widths after this first autosizing pass are the ones checked against the limit.
            titleText.AutoSize(false);
            descriptionText.AutoSize(false);

            // Text wider than mTooltipMaxWidth has its area limited using that value.
            if (titleText.Area.Width > mTooltipMaxWidth)
            {
                titleText.Area = new Rect(titleText.Position.x, titleText.Position.y, mTooltipMaxWidth, titleText.Area.Height);
            }

            if (descriptionText.Area.Width > mTooltipMaxWidth)
            {
                descriptionText.Area = new Rect(descriptionText.Position.x, descriptionText.Position.y, mTooltipMaxWidth, descriptionText.Area.Height);
            }

            // Both texts take the wider of the two widths; for example, a title of 120 and a
            // description of 180 both become 180. The cast to int drops any fraction.
            int newTooltipWidth = (int)Math.Max(titleText.Area.Width, descriptionText.Area.Width);

            area = titleText.Area;
            area.Width = newTooltipWidth;
            titleText.Area = area;

            area = descriptionText.Area;
            area.Width = newTooltipWidth;
            descriptionText.Area = area;

            oldHeight = titleText.Area.Height;
            titleText.AutoSize(true); // Test walls need us to AutoSize the controls before we can get every child's new height
            // Only growth is counted; for example, a title going from 18 to 36 adds 18, while a
            // text that shrinks adds nothing.
            if (titleText.Area.Height > oldHeight)
            {
                addedHeight = titleText.Area.Height - oldHeight;
            }

            oldHeight = descriptionText.Area.Height;
            descriptionText.AutoSize(true); // Test walls need us to AutoSize the controls before we can get every child's new height
            if (descriptionText.Area.Height > oldHeight)
            {
                addedHeight += (descriptionText.Area.Height - oldHeight);

            }

            area = this.mTooltipWindow.Area;
            // For example, a title that was 100 wide with a new shared width of 180 makes the
            // window 80 wider.
            area.Width += (newTooltipWidth - oldTooltipWidth);
            area.Height += addedHeight;
            this.mTooltipWindow.Area = area;

            area = innerWinPanel.Area;
            // Only the panel's top edge moves to the title's bottom, so its height changes while
            // its bottom stays where it was.
            area.TopLeft = new Vector2(area.TopLeft.x, titleText.Area.BottomRight.y);
            innerWinPanel.Area = area;
        }

        public void SetTitleTextColor(uint argb)
        {
            // Looks the title up again on each call and applies the colour built from the ARGB
            // value.
            Text titleText = TooltipWindow.GetChildByID((uint)ControlID.kTitleTextID, false) as Text;
            Color color = new Color(argb);
            titleText.TextColor = color;
        }
    }
}
