/*
 * Builds a map tooltip for a venue from its name, address, opening hours and the sims inside it.
 * When the venue is closed, the name gets a localized closed suffix. The name and hours rows
 * collapse upward when their captions are empty, while the address is always sized. Each sized row
 * adds its width and height growth to running extras. The occupant label and thumbnail grid
 * follow, and the final step applies the extras to the window's bottom-right corner.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;

using Sims3.Gameplay.UI;

namespace Sims3.UI
{
    public class MapTagRabbitHoleTooltip : Tooltip
    {
        private const string kLayoutName = "MapTagRabbitholeTooltip";
        private const int kTooltipWinExportID = 1;
        private const int kMaxWidth = 250;

        public MapTagRabbitHoleTooltip(string name, string address, string hours, List<ObjectGuid> simsInside, bool venueIsClosed)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Text nameText = mTooltipWindow.GetChildByID(1, true) as Text;
            Text addressText = mTooltipWindow.GetChildByID(2, true) as Text;
            Text hoursText = mTooltipWindow.GetChildByID(3, true) as Text;
            Text hasPeopleInsideText = mTooltipWindow.GetChildByID(4, true) as Text;
            ItemGrid simsInsideGrid = mTooltipWindow.GetChildByID(5, true) as ItemGrid;

            float extraXSize = 0.0f;
            float extraYSize = 0.0f;

            float currentWidth = 0;
            float currentHeight = 0;
            nameText.Caption = name;
            // The suffix is appended before the emptiness check below, so that check sees the name
            // plus suffix.
            if (venueIsClosed)
            {
                nameText.Caption += Responder.Instance.LocalizationModel.LocalizeString("UI/MapTagRabbitHoleTooltip:VenueClosed");
            }
            if (nameText.Caption != String.Empty)
            {
                currentWidth = nameText.Area.Width;
                currentHeight = nameText.Area.Height;
                nameText.AutoSize(false);
                // The room left is kMaxWidth minus the window's current width. Text that grows
                // past it is clamped to its old width plus that room, then re-sized for height
                // with AutoSize(true).
                if ((nameText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
                {
                    nameText.Area = new Rect(nameText.Area.TopLeft, new Vector2(nameText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                    nameText.AutoSize(true);
                    if (nameText.Area.Height > currentHeight)
                    {
                        extraYSize += (nameText.Area.Height - currentHeight);
                    }
                }
                if (nameText.Area.Width > currentWidth)
                {
                    // Only the largest width growth among the rows counts, since the tooltip only
                    // needs to be as wide as its widest row.
                    extraXSize = Math.Max(extraXSize, nameText.Area.Width - currentWidth);
                }
            }
            else
            {
                // An empty name moves its control up by its own height and takes that height off
                // the tooltip; its top offset is not included.
                float adjustPosition = nameText.Area.Height;
                extraYSize -= adjustPosition;
                nameText.Position = new Vector2(nameText.Position.x, nameText.Position.y - adjustPosition);
            }

            addressText.Caption = address;
            currentWidth = addressText.Area.Width;
            currentHeight = addressText.Area.Height;
            addressText.AutoSize(false);
            if ((addressText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
            {
                addressText.Area = new Rect(addressText.Area.TopLeft, new Vector2(addressText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                addressText.AutoSize(true);
                if (addressText.Area.Height > currentHeight)
                {
                    extraYSize += (addressText.Area.Height - currentHeight);
                }
            }
            if (addressText.Area.Width > currentWidth)
            {
                extraXSize = Math.Max(extraXSize, addressText.Area.Width - currentWidth);
            }

            hoursText.Caption = hours;
            if (hoursText.Caption != String.Empty)
            {
                currentWidth = hoursText.Area.Width;
                currentHeight = hoursText.Area.Height;
                hoursText.AutoSize(false);
                if ((hoursText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
                {
                    hoursText.Area = new Rect(hoursText.Area.TopLeft, new Vector2(hoursText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
                }
                // Unlike the other rows, AutoSize(true) and the height check here run whether or
                // not the width was clamped, so any height change of the hours text reaches
                // extraYSize.
                hoursText.AutoSize(true);
                if (hoursText.Area.Height > currentHeight)
                {
                    extraYSize += (hoursText.Area.Height - currentHeight);
                }
                if (hoursText.Area.Width > currentWidth)
                {
                    extraXSize = Math.Max(extraXSize, hoursText.Area.Width - currentWidth);
                }
            }
            else
            {
                // An empty hours row gives up its height plus its top offset: for example, a row
                // 16 high at y 40 removes 56 pixels.
                float adjustPosition = hoursText.Area.Height + hoursText.Area.TopLeft.y;
                extraYSize -= adjustPosition;
                hoursText.Position = new Vector2(hoursText.Position.x, hoursText.Position.y - adjustPosition);

            }
            // A null list is treated like an empty one. With at least one sim, the occupant label
            // is sized like the rows above and then shown.
            if (simsInside != null && simsInside.Count > 0)
            {
                currentWidth = hasPeopleInsideText.Area.Width;
                currentHeight = hasPeopleInsideText.Area.Height;
                hasPeopleInsideText.AutoSize(false);
                if ((hasPeopleInsideText.Area.Width - currentWidth) > (kMaxWidth - mTooltipWindow.Area.Width))
                {
                    hasPeopleInsideText.Area = new Rect(hasPeopleInsideText.Area.TopLeft, new Vector2( hasPeopleInsideText.Area.TopLeft.x + currentWidth + (kMaxWidth - mTooltipWindow.Area.Width), 10.0f));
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

                // Each sim loads a fresh item layout, puts the sim's thumbnail in that layout's
                // first child window, and adds it to the grid as an untagged cell.
                foreach (ObjectGuid sim in simsInside)
                {
                    Layout itemLayout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("MapTagTooltipSimItem", 0));
                    Window simItemWindow = itemLayout.GetWindowByExportID(1) as Window;
                    Window simWindow = simItemWindow.GetChildByID(1, false) as Window;
                    (simWindow.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(Responder.Instance.HudModel.GetThumbnailForGameObject(sim));
                    simWindow.Invalidate();
                    simsInsideGrid.AddItem(new ItemGridCellItem(simItemWindow, null));
                }
                simsInsideGrid.VisibleColumns = (uint)Math.Min(simsInsideGrid.Count, 4);
                // Columns are capped at four and rows at two: 5 sims give 4 columns and ceil(5 /
                // 4) = 2 rows.
                simsInsideGrid.VisibleRows = (uint)Math.Min(Math.Ceiling((double)(simsInsideGrid.Count / 4f)), 2);

                simsInsideGrid.Visible = true;
                // With one row, one row's cell height plus its top and bottom cell padding comes
                // off the height; grid padding is not included here.
                if (simsInsideGrid.VisibleRows < 2)
                {
                    extraYSize -= ((simsInsideGrid.CellPadding.TopLeft.y + simsInsideGrid.CellPadding.BottomRight.y + simsInsideGrid.CellArea.y));

                }
            }
            else
            {
                // Without occupants, the label and grid heights and both their top offsets are
                // removed.
                extraYSize -= (hasPeopleInsideText.Area.Height + hasPeopleInsideText.Area.TopLeft.y + simsInsideGrid.Area.Height + simsInsideGrid.Area.TopLeft.y);
            }

            // Applies the extras by moving the bottom-right corner while the top-left stays put.
            mTooltipWindow.Area = new Rect(mTooltipWindow.Area.TopLeft, new Vector2(mTooltipWindow.Area.BottomRight.x + extraXSize, mTooltipWindow.Area.BottomRight.y + extraYSize));
        }
    }
}
