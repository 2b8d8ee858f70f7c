#define GAMEPLAY
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Class to represent a tooltip over a shopping item, especially useful for gear that has related skills.
    /// </summary>
    internal class ShoppingItemTooltip : Tooltip
    {
        #region Constants

        private const string kLayoutName = "ShopItemTooltip";
        private const uint kFailColor = 0xFFB62029;
        private const int kTooltipWinExportID = 1;

        private enum ControlID : int
        {
            kEntryTextID = 1,
            kTitleTextID = 2,
            kSkillIconID = 4,
            kItemGridID = 5,
        }
        #endregion // Constants

           #region Constructor

        /// <summary>
        /// Constructor to create a shopping tooltip suitable for my purposes.
        /// </summary>
        public ShoppingItemTooltip(string title, List<ShoppingItemTooltipEntryInfo> itemInfoList, ResourceKey iconKey)
            : base(kLayoutName, kTooltipWinExportID)
        {
            // The title lookup is not recursive, so the title text has to be a direct child of the
            // tooltip window.
            Text titleText = TooltipWindow.GetChildByID((int)ControlID.kTitleTextID, false) as Text;
            Window imageWindow = TooltipWindow.GetChildByID((int)ControlID.kSkillIconID, true) as Window;
            
            // This copy of the area is only used to shrink the width when there is no icon; the
            // height change is applied later to a fresh copy.
            Rect tooltipRect = mTooltipWindow.Area;

            // See if we need to add an icon or not.  If we need to add an icon
            // then load it and update our image.  Otherwise, move and resize.
            // Afterwards, we invalidate the image window just in case.
            if (iconKey != ResourceKey.kInvalidResourceKey)
            {
                ImageDrawable imageDrawable = imageWindow.Drawable as ImageDrawable;
                imageDrawable.Image = UIManager.LoadUIImage(iconKey);
                imageWindow.Invalidate();
            }
            else
            {
                // With no icon, the title moves into the icon's slot and the tooltip loses the
                // icon's width, so no empty gap is left.
                titleText.Position = imageWindow.Position;
                tooltipRect.Width = tooltipRect.Width - imageWindow.Area.Width;
                mTooltipWindow.Area = tooltipRect;
            }

            // Total height the tooltip grows by, added from the title and the item grid. It never
            // goes below zero, so the tooltip never shrinks.
            float changeInHeight = 0;

            // We need to adjust our screen as necessary, depending on the title.
            Sims3.SimIFace.Rect titleRect = titleText.Area;
            // The layout height is kept as a minimum, so a short title never shrinks the tooltip
            // below its designed size.
            float oldTitleHeight = titleRect.Height;
            titleText.Caption = title;
            titleText.AutoSize(true);
            if (titleText.Area.Height > oldTitleHeight)
            {
                // For example, a title that wraps from 20 to 38 pixels adds 18 pixels to the
                // tooltip.
                changeInHeight = titleText.Area.Height - oldTitleHeight; //we add the height because the text in title is vertically centered.
            }
            else
            {
                // AutoSize may have made the title shorter; the old height is restored so the
                // layout keeps its spacing.
                titleRect = titleText.Area;
                titleRect.Height = oldTitleHeight;
                titleText.Area = titleRect;
            }

            // If we have a list of item info...
            if (itemInfoList.Count > 0)
            {
                // Get a list item.
                ItemGrid itemGrid = TooltipWindow.GetChildByID((int)ControlID.kItemGridID, true) as ItemGrid;
                Sims3.SimIFace.Rect itemGridRect = itemGrid.Area;
                // The grid's layout height is the baseline; the tooltip only grows by whatever the
                // grid needs beyond it.
                float oldItemGridHeight = itemGridRect.Height;

                // Starts at -1 so the first increment gives row index 0, the row the item was just
                // added into.
                int rowCounter = -1;
                // Increasing our visible rows will cause the size of the grid to change, so we make sure we use the correct size of the grid.
                itemGrid.VisibleRows = (uint)itemInfoList.Count;
                // Sum of each entry's final text height plus the top and bottom cell padding.
                // Entries whose layout has no text control add nothing.
                float changedItemGridHeight = 0;
                foreach (ShoppingItemTooltipEntryInfo entry in itemInfoList)
                {
                    // Create a drawable and a window for each entry.
                    ResourceKey entryLayoutKey = ResourceKey.CreateUILayoutKey("ShopItemTooltipEntry", 0);
                    // A fresh entry layout is loaded for each entry, so every row gets its own
                    // text window.
                    Text itemText = UIManager.LoadLayout(entryLayoutKey).GetWindowByExportID((int)ControlID.kEntryTextID) as Text;
                    if (itemText != null)
                    {
                        // Update the text with our text.
                        itemText.Caption = entry.mText;
                        if (entry.mbUseFailColor)
                        {
                            // Entries that fail a requirement are drawn in the fail color;
                            // otherwise the layout's own text color is kept.
                            itemText.TextColor = new Color(kFailColor);
                        }

                        // Add the cell to the itemGrid with the window.
                        itemGrid.AddItem(new ItemGridCellItem(itemText, null));

                        // Advanced only when a row was actually added, so the index stays in step
                        // with the grid rows even if some entry is skipped.
                        ++rowCounter;
                        Sims3.SimIFace.Rect oldTextArea = itemText.Area;
                        itemText.AutoSize(true);
                        if (itemText.Area.Height > oldTextArea.Height)
                        {
                            // Only rows whose text wrapped get a taller height; the other rows
                            // keep the grid's default row height.
                            itemGrid.InternalGrid.SetRowHeight(rowCounter, itemText.Area.Height);
                        }
                        else
                        {
                            //if the size has not changed we want to reset the window area back to what it was.
                            itemText.Area = oldTextArea;
                        }

                        //Add the sum of the old height with the height of the text and top left bottom right cell-related padding.
                        changedItemGridHeight += itemText.Area.Height + itemGrid.CellPadding.TopLeft.y + itemGrid.CellPadding.BottomRight.y;

                    }
                }

                // The grid is set to exactly the summed height, which can make it shorter than its
                // layout height.
                Sims3.SimIFace.Rect iGridRect = itemGrid.Area;
                iGridRect.Height = changedItemGridHeight;
                itemGrid.Area = iGridRect;
                //it would need to be resized too so that it can display all the stuff too.
                iGridRect = itemGrid.InternalGrid.Area;
                iGridRect.Height = changedItemGridHeight;
                itemGrid.InternalGrid.Area = iGridRect;

                //update the changein the height if it is greater than the height of the iGrid.
                Sims3.SimIFace.Rect iGridRectangle = itemGrid.Area;
                if (iGridRectangle.Height > oldItemGridHeight)
                {
                    // Only growth is added to the tooltip; a grid smaller than its layout height
                    // leaves the tooltip height unchanged.
                    changeInHeight += itemGrid.Area.Height - oldItemGridHeight;
                }
            }

            // The area is read again because the width may already have been reduced in the
            // no-icon branch.
            tooltipRect = mTooltipWindow.Area;
            tooltipRect.Height += changeInHeight;
            mTooltipWindow.Area = tooltipRect;
        }
        #endregion // Constructor
    }
}
