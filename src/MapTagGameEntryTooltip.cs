/*
 * Builds the map tag tooltip for game entry lots from an IGameEntryMaptag. The constructor loads
 * the layout and finds its text controls by child id. It fills the title and address, then writes
 * one or two price, rent or funds lines, chosen by world and lot kind. Finally it lets the border
 * controller resize around the text. ResizeTextControl fits a single text control to a maximum
 * width, reports how much its height changed and records the widest width seen in mTextWidth.
 */
using Sims3.SimIFace;
using Sims3.UI.GameEntry;

namespace Sims3.UI
{
    public class MapTagGameEntryTooltip : Tooltip
    {
        const string kLayoutName = @"MapTagGameEntryTooltip";
        const int kTooltipWinExportID = 1;
        const int kMaxWidth = 280;
        const float kTextHeight = 14;
        const uint kAffordableColor = 0xFF222B4D;
        const uint kUnaffordableColor = 0xFFB11F13;

        const int kVerticalSeparation = 0;
        const int kBottomBorder = 25;
        const int kRightBorder = 40;

        /// <summary>
        /// Widest text width recorded by ResizeTextControl; it is only ever raised, never lowered.
        /// </summary>
        float mTextWidth;

        public MapTagGameEntryTooltip(IGameEntryMaptag mapTag)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Text mapName = mTooltipWindow.GetChildByID(1, false) as Text;
            Text lotAddress = mTooltipWindow.GetChildByID(2, true) as Text;
            Text rent1 = mTooltipWindow.GetChildByID(3, true) as Text;
            Text rent2 = mTooltipWindow.GetChildByID(4, true) as Text;
            AutosizeBaseController border = mTooltipWindow.GetChildByID(7, true) as AutosizeBaseController;

            float currentPos = rent1.Area.BottomRight.y;

            // Household tags use the household name as the title, other tags the lot name; a null
            // address becomes empty text.
            mapName.Caption = mapTag.ShowHousehold ? mapTag.HouseholdName : mapTag.LotName;
            lotAddress.Caption = mapTag.LotAddress ?? string.Empty;

            ILocalizationModel localizer = Responder.Instance.LocalizationModel;

            // The university world check comes first, so every lot there shows only a rent line in
            // rent2: dorms a fixed 0 and other lots their furnished cost, with rent1 hidden.
            if (Sims3.SimIFace.GameUtils.IsUniversityWorld())
            {
                if (mapTag.IsDormLot)
                {
                    rent2.Caption = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:RentAmount", 0);
                    rent1.Visible = false;
                }
                else
                {
                    int rent = mapTag.FurnishedCost;
                    rent2.Caption = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:RentAmount", rent);
                    rent1.Visible = false;
                }
            }
            else if (mapTag.IsApartmentLot)
            {
                int rent = mapTag.FurnishedCost;
                rent2.Caption = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:RentAmount", rent);
                rent1.Visible = false; // hide unused text control
            }
            else if (mapTag.ShowHousehold)
            {
                string fundsString = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:HouseholdFunds");	
                string fundsField = UIUtils.FormatMoney(mapTag.HouseholdWealth);
                string total = string.Format(@"{0}: {1}", fundsString, fundsField);

                rent2.Caption = total;
                rent1.Visible = false; // hide unused text control
            }
            else if (!mapTag.IsPortLot)
            {
                // With both costs shown, unfurnished goes to rent2 and furnished to rent1. With
                // only one cost shown, that cost uses the generic Price label: unfurnished in
                // rent2, furnished in rent1. The other line is left untouched.
                if (mapTag.ShowFurnishedCost && mapTag.ShowUnfurnishedCost)
                {
                    string unfurnLabel = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:UnfurnishedPrice");
                    string unfurnPrice = UIUtils.FormatMoney(mapTag.UnfurnishedCost);
                    string text = string.Format(@"{0}: {1}", unfurnLabel, unfurnPrice);
                    rent2.Caption = text;

                    string furnLabel = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:FurnishedPrice");
                    string furnPrice = UIUtils.FormatMoney(mapTag.FurnishedCost);
                    text = string.Format(@"{0}: {1}", furnLabel, furnPrice);
                    rent1.Caption = text;
                }
                else if (mapTag.ShowUnfurnishedCost)
                {
                    string unfurnLabel = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:Price");
                    string unfurnPrice = UIUtils.FormatMoney(mapTag.UnfurnishedCost);
                    string text = string.Format(@"{0}: {1}", unfurnLabel, unfurnPrice);
                    rent2.Caption = text;
                }
                else if (mapTag.ShowFurnishedCost)
                {
                    string furnLabel = localizer.LocalizeString(@"Ui/Caption/GameEntry/PlayFlow/Panel:Price");
                    string furnPrice = UIUtils.FormatMoney(mapTag.FurnishedCost);
                    string text = string.Format(@"{0}: {1}", furnLabel, furnPrice);
                    rent1.Caption = text;
                }
            }

            // Runs last so the border is sized against the final captions and visibility.
            border.AutosizeFields();
        }

        /// <summary>
        /// Returns the change in height after fitting the caption. For an empty caption, the
        /// control collapses to a zero-size rect at its top-left and the result is minus its old
        /// height, e.g. -14 for a 14-high line.
        /// </summary>
        float ResizeTextControl(Text control)
        {
            float textHeight = control.Area.Height;

            if (string.IsNullOrEmpty(control.Caption))
            {
                control.Area = new Rect(control.Area.TopLeft, control.Area.TopLeft);
                return -textHeight;
            }

            // The first AutoSize pass measures the text; if it comes out wider than kMaxWidth
            // (280), the area is cut to that width before the second pass.
            control.AutoSize(false);

            if (control.Area.Width > kMaxWidth)
            {
                control.Area = new Rect(control.Area.TopLeft, new Vector2(control.Area.TopLeft.x + kMaxWidth, kTextHeight));
            }

            control.AutoSize(true);

            if (control.Area.Width > mTextWidth)
            {
                mTextWidth = control.Area.Width;
            }

            // For example, a control that was 14 high and ends 28 high returns 14.
            return control.Area.Height - textHeight;
        }
    }
}
