/*
 * Builds the hover tooltip for a household bin entry. The constructor looks up the title, name,
 * funds and difficulty controls in the loaded layout, records the name field's layout width as a
 * floor, and fills the controls once from the bin item. UpdateItem adds up how far the window must
 * grow: ResizeText reports extra height for each wrapped header, and the name's width beyond its
 * layout width adds to the window width. Both totals are applied to the tooltip window's area at
 * the end.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.GameEntry
{
    public class PlayFlowBinTooltip : Tooltip
    {
        /// <summary>
        /// Child control IDs in the tooltip layout.
        /// </summary>
        enum ControlId
        {
            HouseholdName = 0x000b0101,
            HouseholdFunds = 0x000b0102,
            HouseholdFundsTitle = 0x000b0103,
            HouseholdDifficultyTitle = 0x000b0105,
            HouseholdDifficulty = 0x000b0104,
            HouseholdTitle = 0x00000106,
        }

        private const string kLayoutName = "PlayFlowBinTooltip";
        private const int kTooltipWinExportID = 1; // The export id of the tooltip's window in the layout

        Text mHouseholdName;
        Text mHouseholdFunds;
        DifficultyMeter mHouseholdDifficulty;

        Text mHouseholdTitle;
        Text mFundsTitle;
        Text mDifficultyTitle;

        float mMinTextWidth;

        IExportBinContents mBinItem;

        public PlayFlowBinTooltip(IExportBinContents binItem)
            : base(kLayoutName, kTooltipWinExportID)
        {
            //Init the child controls
            mHouseholdTitle = mTooltipWindow.GetChildByID((uint)ControlId.HouseholdTitle, true) as Text;
            mHouseholdName = mTooltipWindow.GetChildByID((uint)ControlId.HouseholdName, true) as Text;
            // Read before any caption is set, so it is the layout width that the name field never
            // goes below.
            mMinTextWidth = mHouseholdName.Area.Width;
            mHouseholdFunds = mTooltipWindow.GetChildByID((uint)ControlId.HouseholdFunds, true) as Text;
            mHouseholdDifficulty = mTooltipWindow.GetChildByID((uint)ControlId.HouseholdDifficulty, true) as DifficultyMeter;

            mFundsTitle = mTooltipWindow.GetChildByID((uint)ControlId.HouseholdFundsTitle, true) as Text;
            mDifficultyTitle = mTooltipWindow.GetChildByID((uint)ControlId.HouseholdDifficultyTitle, true) as Text;

            mBinItem = binItem;

            UpdateItem(binItem);
        }

        private void UpdateItem(IExportBinContents binItem)
        {
            // A null item leaves every caption and the window at layout size.
            if (binItem == null)
                return;

            float highest = ResizeText(mHouseholdTitle);
            float moreWidth = 0;
            if (mHouseholdName != null && binItem.HouseholdName != null)
            {
                string name = binItem.HouseholdName;
                mHouseholdName.Caption = name;

                Rect r = mHouseholdName.Area;
                // Width before the caption is autosized; moreWidth is measured against it.
                float minTextWidth = r.Width;

                mHouseholdName.AutoSize(false);
                // Example: layout width 100, name autosizes to 140, so moreWidth is 40. If the
                // name is empty or autosizes to 80, the area is set back to 100 and moreWidth is
                // 100 - 100 = 0.
                if (!string.IsNullOrEmpty(name) && (mHouseholdName.Area.Width >= mMinTextWidth))
                {
                    moreWidth = mHouseholdName.Area.Width - minTextWidth;
                }
                else
                {
                    moreWidth = mMinTextWidth - minTextWidth;

                    r = mHouseholdName.Area;
                    r.Width = mMinTextWidth;
                    mHouseholdName.Area = r;
                }
            }

            highest += ResizeText(mDifficultyTitle);
            if (mHouseholdDifficulty != null)
            {
                mHouseholdDifficulty.SetDifficulty(binItem.HouseholdDifficulty);
            }

            highest += ResizeText(mFundsTitle);
            if (mHouseholdFunds != null)
            {
                mHouseholdFunds.Caption = UIUtils.FormatMoney(binItem.HouseholdFunds);
            }

            //Add the extra size to the tooltip
            Rect r2 = TooltipWindow.Area;
            // highest can be negative: each empty header subtracts its own single-line height, so
            // the window shrinks by that row.
            r2.Height += highest;
            r2.Width += moreWidth;
            TooltipWindow.Area = r2;
        }

        /*
         * Here we make sure the header text fits with the correct size
         */
        private float ResizeText(Text text)
        {
            // The height before autosizing is taken as one line of text.
            Rect r = text.Area;
            float singleLineHeight = r.Height;
            // An empty header returns minus its row height, so the caller removes that row from
            // the window height.
            if (string.IsNullOrEmpty(text.Caption))
                return -singleLineHeight;

            // Example: a 20-high header that autosizes to 60 returns 40 extra height. One that
            // stays at 20 or shrinks is set back to 20 and returns 0.
            text.AutoSize(true);
            if (text.Area.Height > singleLineHeight)
            {
                // Account for the extra height from wrapping
                return (text.Area.Height - singleLineHeight);
            }
            else
            {
                // The text didn't wrap, so resize the text box back to its single line height
                Rect r2 = text.Area;
                r2.Height = singleLineHeight;
                text.Area = r2;
            }
            return 0;
        }
    }
}
