/*
 * Builds a map tooltip for a car. It sets the name caption and, when the sim list is non-empty,
 * shows the occupants label and fills a grid with one thumbnail cell per sim. Each text control is
 * measured before and after auto-sizing, and its growth is collected in extraXSize and extraYSize.
 * The occupant label and grid then take off height they do not use. The last step adds both totals
 * to the window's bottom-right corner, so every adjustment has to happen before it.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.Gameplay.UI;

namespace Sims3.UI
{
    public class MapTagCarTooltip : Tooltip
    {
        private const string kLayoutName = "MapTagCarTooltip";
        private const int kTooltipWinExportID = 1;
        private const int kMaxWidth = 250;

        public MapTagCarTooltip(string carName, List<ObjectGuid> simsInside)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Text carNameText = mTooltipWindow.GetChildByID(1, true) as Text;
            Text hasPeopleInsideText = mTooltipWindow.GetChildByID(2, true) as Text;
            ItemGrid simsInsideGrid = mTooltipWindow.GetChildByID(3, true) as ItemGrid;

            float extraXSize = 0.0f;
            float extraYSize = 0.0f;

            float currentWidth = 0;
            float currentHeight = 0;
            carNameText.Caption = carName;
            currentWidth = carNameText.Area.Width;
            currentHeight = carNameText.Area.Height;
            carNameText.AutoSize(false);
            // Text widens only as far as the 250-pixel cap allows. Example: with a window 200 wide
            // and text growing from 150 to 230, the growth of 80 exceeds the 50 left, so the text
            // is set to 150 + 50 = 200 wide and re-sized for height. Any added height goes to
            // extraYSize.
            if ((carNameText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
            {
                carNameText.Area = new Rect(carNameText.Area.TopLeft, new Vector2(carNameText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                carNameText.AutoSize(true);
                if (carNameText.Area.Height > currentHeight)
                {
                    extraYSize += (carNameText.Area.Height - currentHeight);
                }
            }
            if (carNameText.Area.Width > currentWidth)
            {
                // Max, not sum, because only the widest growth decides the extra width. In the
                // example above it is 50, which takes the tooltip to 250.
                extraXSize = Math.Max(extraXSize, carNameText.Area.Width - currentWidth);
            }
            if (simsInside != null && simsInside.Count > 0)
            {
                currentWidth = hasPeopleInsideText.Area.Width;
                currentHeight = hasPeopleInsideText.Area.Height;
                hasPeopleInsideText.AutoSize(false);
                if ((hasPeopleInsideText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
                {
                    hasPeopleInsideText.Area = new Rect( hasPeopleInsideText.Area.TopLeft, new Vector2(hasPeopleInsideText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                    hasPeopleInsideText.AutoSize(true);
                    if (hasPeopleInsideText.Area.Height > currentHeight)
                    {
                        extraYSize += (hasPeopleInsideText.Area.Height - currentHeight);
                    }
                }
                if (hasPeopleInsideText.Area.Width > currentWidth)
                {
                    extraXSize = Math.Max(extraXSize, hasPeopleInsideText.Area.Width - currentWidth);
                }
                hasPeopleInsideText.Visible = true;

                foreach (ObjectGuid sim in simsInside)
                {
                    Layout itemLayout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("MapTagTooltipSimItem", 0));
                    Window simItemWindow = itemLayout.GetWindowByExportID(1) as Window;
                    Window simWindow = simItemWindow.GetChildByID(1, false) as Window;
                    (simWindow.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(Responder.Instance.HudModel.GetThumbnailForGameObject(sim));
                    simWindow.Invalidate();
                    simsInsideGrid.AddItem(new ItemGridCellItem(simItemWindow, null));
                }
                // At most four columns and two rows are visible: 3 sims give 3 x 1, 6 give 4 x 2,
                // and 10 still show 4 x 2 cells.
                simsInsideGrid.VisibleColumns = (uint)Math.Min(simsInsideGrid.Count, 4);
                simsInsideGrid.VisibleRows = (uint)Math.Min(Math.Ceiling((double)(simsInsideGrid.Count / 4f)), 2);

                simsInsideGrid.Visible = true;
                // With a single row, one row's cell height and cell padding, plus the grid's top
                // and bottom padding, come off the tooltip height.
                if (simsInsideGrid.VisibleRows < 2)
                {
                    extraYSize -= (simsInsideGrid.GridPadding.TopLeft.y + (simsInsideGrid.CellPadding.TopLeft.y + simsInsideGrid.CellPadding.BottomRight.y + simsInsideGrid.CellArea.y) + simsInsideGrid.GridPadding.BottomRight.y);

                }
            }
            else
            {
                // With no occupants, the hidden label and grid give up their full heights.
                extraYSize -= (hasPeopleInsideText.Area.Height + simsInsideGrid.Area.Height);
            }

            // Resizes from the fixed top-left corner by the collected totals; negative totals
            // shrink the window.
            mTooltipWindow.Area = new Rect(mTooltipWindow.Area.TopLeft, new Vector2(mTooltipWindow.Area.BottomRight.x + extraXSize, mTooltipWindow.Area.BottomRight.y + extraYSize)); ;
        }
    }
}
