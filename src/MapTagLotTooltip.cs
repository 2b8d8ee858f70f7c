using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.Gameplay.UI;

namespace Sims3.UI
{
    /// <summary>
    /// Map tag tooltip for a lot. It starts from the layout's size, collects width and height
    /// changes from each field in extraXSize and extraYSize, and applies them once at the end.
    /// </summary>
    public class MapTagLotTooltip : Tooltip
    {
        private const string kLayoutName = "MapTagLotTooltip";
        private const int kTooltipWinExportID = 1;
        private const int kMaxWidth = 250;

        public MapTagLotTooltip(string householdName, string lotName, string lotAddress, List<ObjectGuid> simsInside)
            : base(kLayoutName, kTooltipWinExportID)
        {


            Text householdNameText = mTooltipWindow.GetChildByID(1, true) as Text;
            Text lotAddressText = mTooltipWindow.GetChildByID(2, true) as Text;
            Text hasPeopleInsideText = mTooltipWindow.GetChildByID(3, true) as Text;
            ItemGrid simsInsideGrid = mTooltipWindow.GetChildByID(4, true) as ItemGrid;
            Text lotNameText = mTooltipWindow.GetChildByID(5, true) as Text;

            //The extra width of the tooltip.
            float extraXSize = 0.0f;
            //The extra height of the tooltip.
            float extraYSize = 0.0f;

            //The current width of the text.
            float currentWidth = 0.0f;
            //The current height of the text.
            float currentHeight = 0.0f;
            
            householdNameText.Caption = householdName;
            //Check if Household name is empty. If it is then it needs to be removed so there's no odd spaces between address and household
            if (householdNameText.Caption != String.Empty)
            {
                //Store the width of the text.
                currentWidth = householdNameText.Area.Width;
                //Store the height of the text.
                currentHeight = householdNameText.Area.Height;
                //Autosize the text to use based on text, so we can know the sizes of the text without the limits of the original text.
                householdNameText.AutoSize(false);
                //If the text grew by more than the room left up to the max width of the tooltip...
                if ((householdNameText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
                {
                    //Set the width of the text to the current width of the text plus (250-width of the tooltip)
                    //This is so the address text is the same length as the text above.
                    householdNameText.Area = new Rect(householdNameText.Area.TopLeft, new Vector2(householdNameText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                    //Autosize the height based on this new width without the limits set to the height.
                    householdNameText.AutoSize(true);
                    //Compare the new height to the height before.
                    if (householdNameText.Area.Height > currentHeight)
                    {
                        //If it's higher, then increase the height of the tooltip.
                        extraYSize += (householdNameText.Area.Height - currentHeight);
                    }
                }
                //If the set text width is greater than the current width, then change the tooltip width
                if (householdNameText.Area.Width > currentWidth)
                {
                    //extraXSize will be set to the greatest value between extraXSize and the width of the text minus currentWidth of the text.
                    extraXSize = Math.Max(extraXSize, householdNameText.Area.Width - currentWidth);
                }
            }
            else
            {
                //If the text is empty, then move it up and shrink the tooltip by the space it took
                float adjustPosition = householdNameText.Area.Height + householdNameText.Area.TopLeft.y;
                // The shift covers the field's height plus its top offset, so the gap above it
                // also collapses.
                extraYSize -= adjustPosition;
                householdNameText.Position = new Vector2(householdNameText.Position.x, householdNameText.Position.y - adjustPosition);

            }
            //Set the text to the address. Basically repeat the same steps from above.
            lotAddressText.Caption = lotAddress;
            // The address has no empty branch; it always keeps its space.
            currentWidth = lotAddressText.Area.Width;
            currentHeight = lotAddressText.Area.Height;
            lotAddressText.AutoSize(false);
            // This is the same overflow rule as above. If the text grew by more than the room left
            // before kMaxWidth, its width is pinned and the text wraps. The 10 px height is only a
            // seed; AutoSize(true) replaces it. For example, with a 200 px tooltip and a 150 px
            // field that autosizes to 260: growth 110 is more than room 50, so the width is set to
            // 150+50 = 200.
            if ((lotAddressText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
            {
                lotAddressText.Area = new Rect(lotAddressText.Area.TopLeft, new Vector2(lotAddressText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                lotAddressText.AutoSize(true);
                if (lotAddressText.Area.Height > currentHeight)
                {
                    extraYSize += (lotAddressText.Area.Height - currentHeight);
                }
            }
            if (lotAddressText.Area.Width > currentWidth)
            {
                extraXSize = Math.Max(extraXSize, lotAddressText.Area.Width - currentWidth);
            }



            lotNameText.Caption = lotName;
            // An empty lot name collapses like an empty household name.
            if (lotNameText.Caption != String.Empty)
            {
                currentWidth = lotNameText.Area.Width;
                currentHeight = lotNameText.Area.Height;
                lotNameText.AutoSize(false);
                if ((lotNameText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
                {
                    lotNameText.Area = new Rect(lotNameText.Area.TopLeft, new Vector2(lotNameText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                    lotNameText.AutoSize(true);
                    if (lotNameText.Area.Height > currentHeight)
                    {
                        extraYSize += (lotNameText.Area.Height - currentHeight);
                    }
                }
                if (lotNameText.Area.Width > currentWidth)
                {
                    extraXSize = Math.Max(extraXSize, lotNameText.Area.Width - currentWidth);
                }
            }
            else
            {
                float adjustPosition = lotNameText.Area.Height + lotNameText.Area.TopLeft.y;
                extraYSize -= adjustPosition;
                lotNameText.Position = new Vector2(lotNameText.Position.x, lotNameText.Position.y - adjustPosition);

            }
            //Check if there are sims to display. If there any, create an item per sim, displaying the sim's icon within the grid.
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
                // The grid shows at most 4 columns and at most 4 rows. For example, 6 sims give 4
                // columns and ceil(6/4) = 2 rows.
                simsInsideGrid.VisibleColumns = (uint)Math.Min(simsInsideGrid.Count, 4);
                simsInsideGrid.VisibleRows = (uint)Math.Min(Math.Ceiling((double)(simsInsideGrid.Count / 4f)), 4);

                simsInsideGrid.Visible = true;
                // The layout reserves room for 4 rows. Each unused row is removed at one cell
                // height plus its top and bottom padding; 2 rows used removes 2 of these.
                if (simsInsideGrid.VisibleRows < 4)
                {
                    extraYSize -= ((simsInsideGrid.CellPadding.TopLeft.y + simsInsideGrid.CellPadding.BottomRight.y + simsInsideGrid.CellArea.y) * (4-simsInsideGrid.VisibleRows));

                }
            }
            else
            {
                // With no sims, both the label and the grid are removed along with their top
                // offsets.
                extraYSize -= (hasPeopleInsideText.Area.Height + hasPeopleInsideText.Area.TopLeft.y + simsInsideGrid.Area.Height + simsInsideGrid.Area.TopLeft.y);
            }

            // Only the bottom-right corner moves, so the tooltip keeps its anchor at the top-left.
            mTooltipWindow.Area = new Rect(mTooltipWindow.Area.TopLeft, new Vector2(mTooltipWindow.Area.BottomRight.x + extraXSize, mTooltipWindow.Area.BottomRight.y + extraYSize));
        }
    }
}
