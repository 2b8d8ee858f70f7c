/*
 * Builds the hover card for a pet shown in the adoption and horse dialogs: name, breed, age,
 * gender icon, cost and a list of traits. The constructor saves the layout's base bottom-right
 * corner, the mode and the price, then calls Update. Update fills each control, asks the layout's
 * autosize controller to fit the fields, and finally grows the trait grid and the window to fit
 * every row. The mode decides how age and cost appear: adoption reads as free, buying and breeding
 * show the price in red when household funds are short, and breeding hides the age.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    internal class PetInfoTooltip : Tooltip
    {
        private static readonly string kLayoutName = "HUDPetAdoptionInfoTooltip";
        private const int kExportID = 0x01;
        private enum ControlIDs
        {
            FullNameText = 0x00000002,
            BreedText = 0x00000003,
            AgeText = 0x00000004,
            CostText = 0x00000005,
            IconFemale = 0xC5CDF60,
            IconMale = 0xC5CDF90,
            TraitInfoGrid = 0x00000006,
            Divider = 0x00000007,
            AutosizeController = 0xBDFC4D0,
        }

        private const float kBottomPadding = 20.0f;

        /// <summary>
        /// Shade applied to every trait row.
        /// </summary>
        private Color kDefaultShadeColor = new Color(0xFFFFFFFF);

        // Width/Height values of Tooltip window
        private Vector2 mTooltipBaseBottomRight;

        /// <summary>
        /// Chooses the age and cost wording in Update.
        /// </summary>
        private PetAdoptionType mPetAdoptionType;

        /// <summary>
        /// Price shown for BuyHorse and BreedMare; Adopt ignores it.
        /// </summary>
        private int mCost;

        private IHudModel mHudModel;

        public PetInfoTooltip(IMiniSimDescription petDesc, PetAdoptionType petAdoptionType, int cost)
            : base(kLayoutName, kExportID)
        {
            mHudModel = HudController.Instance.Model;
            // The window width from the layout is kept so that each resize starts from the base
            // width and does not add onto an earlier one.
            mTooltipBaseBottomRight = mTooltipWindow.Area.BottomRight;

            // Mode and price are set before Update runs, since Update reads both.
            mPetAdoptionType = petAdoptionType;
            mCost = cost;

            Update(petDesc);
        }

        /// <summary>
        /// Loads a fresh header layout and sets the text of its child 1; it reuses kExportID, the
        /// same export ID as the tooltip layout.
        /// </summary>
        private Window CreateHeader(string headerString)
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDKnownInfoHeader", 0));
            Window win = layout.GetWindowByExportID(kExportID) as Window;
            Text entryText = win.GetChildByID(1u, false) as Text;
            entryText.Caption = headerString;
            return win;
        }

        /// <summary>
        /// Loads a fresh trait row: child 1 is tinted and given the icon, and child 2 gets the
        /// localized name.
        /// </summary>
        private Window CreateTraitEntry(UIImage icon, string entry, Color shadeColor)
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HUDKnownInfoItem", 0));
            Window win = layout.GetWindowByExportID(kExportID) as Window;
            Window entryWindow = win.GetChildByID(1u, false) as Window;
            // set bgcolor
            entryWindow.ShadeColor = shadeColor;
            // set img
            ImageDrawable entryIcon = entryWindow.Drawable as ImageDrawable;
            entryIcon.Image = icon;
            entryWindow.Invalidate();
            // set text
            Text entryText = win.GetChildByID(2u, false) as Text;
            entryText.Caption = entry;
            return win;
        }

        /// <summary>
        /// Fills each control from the description. Name, breed, age, cost and the trait grid are
        /// set only when their controls are found; the gender icons, the autosize controller and
        /// the divider are used without a check.
        /// </summary>
        internal void Update(IMiniSimDescription petDesc)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            // Full Name
            Text fullNameText = mTooltipWindow.GetChildByID((uint)ControlIDs.FullNameText, false) as Text;
            if (fullNameText != null)
            {
                fullNameText.Caption = petDesc.FullName;
            }
            // Breed
            Text breedText = mTooltipWindow.GetChildByID((uint)ControlIDs.BreedText, true) as Text;
            if (breedText != null)
            {
                string breedString = mHudModel.GetPetBreedName(petDesc);
                // Dogs get a body size after the breed: the breed name, then " - ", then the full
                // or little body label, localized for the pet's gender.
                if (petDesc.IsADogSpecies)
                {
                    breedString += " - ";
                    if (petDesc.IsFullSizeDog)
                    {
                        breedString += localizationModel.LocalizeString(petDesc.IsFemale, "Ui/Tooltip/CAS/Load:DogBodyFull", new object[0]);
                    }
                    else
                    {
                        breedString += localizationModel.LocalizeString(petDesc.IsFemale, "Ui/Tooltip/CAS/Load:DogBodyLittle", new object[0]);
                    }
                }
                breedText.Caption = breedString;
            }
            // Age
            Text ageText = mTooltipWindow.GetChildByID((uint)ControlIDs.AgeText, true) as Text;
            if (ageText != null)
            {
                // Breeding shows an empty age line.
                if (mPetAdoptionType == PetAdoptionType.BreedMare)
                {
                    ageText.Caption = string.Empty;
                }
                else
                {
                    ageText.Caption = SimologyPanel.AgeToText(petDesc.Age, petDesc.Species, petDesc.IsFemale);
                }
            }
            // Gender Icon
            Window femaleIcon = mTooltipWindow.GetChildByID((uint)ControlIDs.IconFemale, true) as Window;
            Window maleIcon = mTooltipWindow.GetChildByID((uint)ControlIDs.IconMale, true) as Window;
            // Exactly one of the two icons is visible.
            femaleIcon.Visible = petDesc.IsFemale;
            maleIcon.Visible = !petDesc.IsFemale;
            // Cost
            Text costText = mTooltipWindow.GetChildByID((uint)ControlIDs.CostText, true) as Text;
            if (costText != null)
            {
                switch (mPetAdoptionType)
                {
                    case PetAdoptionType.Adopt:
                        costText.Caption = localizationModel.LocalizeString(petDesc.IsFemale, "Ui/Caption/HUD/PetAdoptionInfoTooltip:CostFree", new object[0]);
                        break;
                    case PetAdoptionType.BuyHorse:
                        costText.Caption = localizationModel.LocalizeString(petDesc.IsFemale, "Ui/Caption/HUD/PetAdoptionInfoTooltip:Cost", new object[]{ mCost });
                        // Red only when funds fall below the price; equal funds keep the default
                        // color. Example: with a price of 350, funds of 300 turn it red and funds
                        // of 350 do not.
                        if (mHudModel.HouseholdFunds < mCost)
                        {
                            costText.TextColor = new Color(1, 0, 0);
                        }
                        break;
                    case PetAdoptionType.BreedMare:
                        costText.Caption = localizationModel.LocalizeString(petDesc.IsFemale, "Ui/Caption/HUD/PetAdoptionInfoTooltip:Cost", new object[]{ mCost });
                        if (mHudModel.HouseholdFunds < mCost)
                        {
                            costText.TextColor = new Color(1, 0, 0);
                        }
                        break;
                }
            }
            // Traits
            List<ITraitEntryInfo> traitInfoList = mHudModel.GetAdoptPetTraits(petDesc);
            ItemGrid traitInfoGrid = null;
            // The grid is fetched only when there are traits; otherwise traitInfoGrid stays null
            // and the divider is hidden below.
            if (traitInfoList != null && traitInfoList.Count > 0)
            {
                traitInfoGrid = mTooltipWindow.GetChildByID((uint)ControlIDs.TraitInfoGrid, true) as ItemGrid;
                if (traitInfoGrid != null)
                {
                    traitInfoGrid.Clear();
                    // This header row is counted by AdjustWindowbyGrid along with the trait rows.
                    traitInfoGrid.AddItem(new ItemGridCellItem(CreateHeader(localizationModel.LocalizeString("Ui/Caption/CAS/Character:Traits", new object[0])), null));
                    Color bgShadeColor = kDefaultShadeColor;
                    if (traitInfoList != null)
                    {
                        foreach (ITraitEntryInfo info in traitInfoList)
                        {
                            UIImage icon = UIManager.LoadUIImage(info.IconKey);
                            string trait = localizationModel.LocalizeString(petDesc.IsFemale, info.TraitNameInfo, new object[0]);
                            Window traitEntry = CreateTraitEntry(icon, trait, bgShadeColor);
                            // Each trait row is tagged with its localized name.
                            traitInfoGrid.AddItem(new ItemGridCellItem(traitEntry, trait));
                        }
                    }
                }
            }
            AutosizeBaseController controller = mTooltipWindow.GetChildByID((uint)ControlIDs.AutosizeController, true) as AutosizeBaseController;
            // Autosizing runs before the divider's bottom is read for the resize.
            controller.AutosizeFields();
            Window divider = mTooltipWindow.GetChildByID((uint)ControlIDs.Divider, true) as Window;
            // A non-empty trait list whose grid control is missing also ends here with the divider
            // hidden.
            if (traitInfoGrid != null)
            {
                AdjustWindowbyGrid(traitInfoGrid, divider.Area.BottomRight.y);
            }
            else
            {
                divider.Visible = false;
            }
        }

        /// <summary>
        /// Grows the grid by the total height of all rows, and ends the window that far and the
        /// bottom padding below the divider. Example: 4 rows of 30 px with 2 px padding above and
        /// below give 136 px; with the divider bottom at 90, the window bottom becomes 246.
        /// </summary>
        private void AdjustWindowbyGrid(ItemGrid grid, float totalDelta)
        {
            // Every row is made visible, so the grid shows all of them without scrolling; Count
            // includes the header row.
            grid.VisibleRows = (uint)grid.Count;
            float totalHeight = grid.Count * (grid.CellArea.y + grid.CellPadding.TopLeft.y + grid.CellPadding.BottomRight.y);
            Rect rect = grid.Area;
            Vector2 bottomRight = rect.BottomRight;
            // The grid keeps its top-left and width; only its bottom moves down by totalHeight
            // from where it was.
            grid.Area = new Rect(grid.Area.TopLeft, new Vector2(bottomRight.x, bottomRight.y + totalHeight));
            mTooltipWindow.Area = new Rect(mTooltipWindow.Area.TopLeft, new Vector2(mTooltipBaseBottomRight.x, totalDelta + totalHeight + kBottomPadding));
        }
    }
}
