/*
 * Shows a modal picker of pets split into species tabs, either for adopting a pet or for putting
 * one up, and returns the chosen description. The constructor wires the controls, and InitialTabs
 * enables a tab for each species that has pets and selects the first of them. The grid is filled
 * only in OnTabSelect, which swaps in the chosen species' list. Clicking a cell stores the pick
 * and sets Accept, and Accept or the OK trigger queues a confirmation whose yes ends the dialog
 * with OkayID. Cells carry the bare description with no price, and tooltips present each pet as
 * free.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public class PetAdoptionDialog : ModalDialog
    {
        /// <summary>
        /// The dialog is built and wired before IsOkayToStartModalDialog is checked; when that
        /// check fails the dialog never runs, null is returned, and the using block still disposes
        /// it.
        /// </summary>
        public static object Show(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> petdata, bool isAdopt)
        {
            using (PetAdoptionDialog instance = new PetAdoptionDialog(petdata, isAdopt))
            {
                if (UIUtils.IsOkayToStartModalDialog())
                {
                    instance.StartModal();
                    return instance.SelectedPet;
                }
                return null;
            }
        }

        public IMiniSimDescription SelectedPet
        {
            get
            {
                return mSelectedPet;
            }
        }

        /// <summary>
        /// Without a loaded modal window nothing is wired and mPetData stays null.
        /// mCurrentTypeSpecies starts as Cat and changes only when OnTabSelect runs.
        /// </summary>
        public PetAdoptionDialog(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> petdata, bool isAdopt)
            : base("HUDPetAdoptionDialog", kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            mIsAdoptionDialog = isAdopt;
            if (mModalDialogWindow != null)
            {
                mPetData = petdata;
                mGridEntryLayoutKey = ResourceKey.CreateUILayoutKey("HudPetAdoptionEntry", 0);
                mCaptionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.CaptionText, false) as Text;
                mCaptionText.Caption = GetDialogCaption();
                mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.AcceptButton, false) as Button;
                mAcceptButton.Enabled = false;
                mAcceptButton.Click += OnAcceptButtonClick;
                mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, false) as Button;
                mCancelButton.Click += OnCancelButtonClick;
                mTabContainer = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabContainer, false) as TabContainer;
                mTabContainer.TabSelect += OnTabSelect;
                mCurrentTypeSpecies = CASAgeGenderFlags.Cat;
                mPetItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.PetItemGrid, true) as ItemGrid;
                mPetItemGrid.ItemClicked += OnPetSelected;
                // Runs after the tab container and grid are looked up, because it enables and
                // selects tabs in that container.
                InitialTabs();
                mModalDialogWindow.CenterInParent();
                mModalDialogWindow.Visible = true;
            }
        }
        /// <summary>
        /// The Tag IDs are the species tab controls, mapped to and from CASAgeGenderFlags by
        /// GetSpeciesByTab and GetTabIdBySpecies; the Entry IDs are found inside each grid entry's
        /// layout.
        /// </summary>
        private enum ControlIDs
        {
            CaptionText = 0x5EF6BD4,
            AcceptButton = 0xBDBE520,
            CancelButton = 0xBDB9FA0,
            TabContainer = 0xBDB9FC0,
            PetItemGrid = 0xBDBF8B0,

            TagCat = 0xBDF6FE0,
            TagDog = 0xBDF6FF0,
            TagHorse = 0xBDF7000,

            EntryThumbWindow = 0xC0F44A0,
            EntryPetNameText = 0x3,
        }

        private const string kLayoutName = "HUDPetAdoptionDialog";
        private const int kWinExportID = 0x01;

        private Text mCaptionText;
        private Button mAcceptButton;
        private Button mCancelButton;
        private TabContainer mTabContainer;
        private ItemGrid mPetItemGrid;
        private ResourceKey mGridEntryLayoutKey = ResourceKey.kInvalidResourceKey;
        private PetInfoTooltip mToolTip;

        private CASAgeGenderFlags mCurrentTypeSpecies;
        private Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> mPetData;
        private IMiniSimDescription mSelectedPet;
        private bool mIsAdoptionDialog;

        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            Simulator.AddObject(new OneShotFunctionTask(ShowConfirmDialog));
        }

        private void ShowConfirmDialog()
        {
            if (AcceptCancelDialog.Show(GetConfirmMessage()))
            {
                EndDialog(OkayID);
            }
        }

        /// <summary>
        /// The OK trigger takes the same queued confirmation path as the Accept button.
        /// </summary>
        public override void OnTriggerOk()
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowConfirmDialog));
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Clearing the pick makes Show return null.
            mSelectedPet = null;
            eventArgs.Handled = true;
            EndDialog(CancelID);
        }

        /// <summary>
        /// An unknown tab maps to None. When the species has no list in mPetData, the grid is not
        /// cleared and keeps the previous species' cells; otherwise it is emptied and rebuilt from
        /// that list.
        /// </summary>
        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            mCurrentTypeSpecies = GetSpeciesByTab(newTab);
            List<IMiniSimDescription> petList;
            if (mPetData.TryGetValue(mCurrentTypeSpecies, out petList))
            {
                mPetItemGrid.Clear();
                foreach (IMiniSimDescription simDesc in petList)
                {
                    AddPetToGrid(simDesc);
                }
            }
        }

        /// <summary>
        /// Builds one cell from a fresh entry layout, with the description itself as both cell tag
        /// and window tag. Null descriptions and layouts lacking the export window are skipped.
        /// </summary>
        private void AddPetToGrid(IMiniSimDescription simDesc)
        {
            if (simDesc == null)
            {
                return;
            }
            Layout layout = UIManager.LoadLayout(mGridEntryLayoutKey);

            Window win = layout.GetWindowByExportID(kWinExportID) as Window;
            if (win != null)
            {
                mPetItemGrid.AddItem(new ItemGridCellItem(win, simDesc));
                win.Tag = simDesc;
                win.CreateTooltipCallbackFunction = CreatePetInfoToolTip;

                // Image of Pet
                Window thumbWindow = win.GetChildByID((uint)ControlIDs.EntryThumbWindow, true) as Window;
                ImageDrawable thumbDrawable = thumbWindow.Drawable as ImageDrawable;
                if (thumbDrawable != null)
                {
                    // Requests the large thumbnail with the camera set to Normal.
                    ThumbnailKey key = simDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
                    key.mCamera = ThumbnailCamera.Normal;
                    thumbDrawable.Image = UIManager.GetThumbnailImage(key);
                    thumbWindow.Invalidate();
                }

                // Name of Pet
                Text nameText = win.GetChildByID((uint)ControlIDs.EntryPetNameText, true) as Text;
                nameText.Caption = simDesc.FirstName;
            }
        }

        /// <summary>
        /// Every pet here is shown as an adoption with cost 0, whatever mode the dialog is in.
        /// Position example: tooltip at (200,80), mouse at (130,60), cell at (100,50) and 90 wide
        /// gives (200-30+90, 80-10) = (260,70).
        /// </summary>
        private Tooltip CreatePetInfoToolTip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            IMiniSimDescription simDesc = parent.Tag as IMiniSimDescription;
            if (simDesc != null)
            {
                mToolTip = new PetInfoTooltip(simDesc, PetAdoptionType.Adopt, 0);
                tooltipPosition = tooltipPosition - (mousePosition - parent.Position) + new Vector2(parent.Area.Width, 0);
                return mToolTip;
            }
            return null;
        }

        /// <summary>
        /// Only cells with a window change the pick; when the tag is not a description,
        /// mSelectedPet becomes null and Accept keeps its prior state.
        /// </summary>
        private void OnPetSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin != null)
            {
                mSelectedPet = itemClicked.mTag as IMiniSimDescription;
                if (mSelectedPet != null)
                {
                    if (ValidateAdoptPetCost(mSelectedPet, mIsAdoptionDialog))
                    {
                        // Accept's tooltip and enabled state follow the cost check for the picked
                        // pet.
                        mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
                        mAcceptButton.Enabled = true;
                    }
                    else
                    {
                        mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/PetAdoptionDialog:NotEnoughFunds", new object[0]);
                        mAcceptButton.Enabled = false;
                    }
                }
            }
        }

        private bool ValidateAdoptPetCost(IMiniSimDescription pet, bool isAdoption)
        {
            return true;
        }

        /// <summary>
        /// Maps a tab's ID to its species; any other tab gives None, which OnTabSelect then looks
        /// up in mPetData.
        /// </summary>
        private CASAgeGenderFlags GetSpeciesByTab(TabControl tab)
        {
            switch (tab.ID)
            {
                case (uint)ControlIDs.TagCat:
                    return CASAgeGenderFlags.Cat;
                case (uint)ControlIDs.TagDog:
                    return CASAgeGenderFlags.Dog;
                case (uint)ControlIDs.TagHorse:
                    return CASAgeGenderFlags.Horse;
                default:
                    return CASAgeGenderFlags.None;
            }
        }

        /// <summary>
        /// Inverse of GetSpeciesByTab; species without a tab give 0, which InitialTabs treats as
        /// having no tab.
        /// </summary>
        private uint GetTabIdBySpecies(CASAgeGenderFlags species)
        {
            CASAgeGenderFlags num = species;
            switch (num)
            {
            case CASAgeGenderFlags.Dog:
                return (uint)ControlIDs.TagDog;
            case CASAgeGenderFlags.Cat:
                return (uint)ControlIDs.TagCat;
            case CASAgeGenderFlags.Horse:
                return (uint)ControlIDs.TagHorse;
            default:
                return 0u;
            }
        }

        /// <summary>
        /// Does nothing when there is no pet data. Every tab is disabled first, then a tab is
        /// enabled for each species with at least one pet and a known tab ID, and the first such
        /// species in the dictionary's key order becomes the selected tab. Example: Dog with 3
        /// pets, Cat with 0 and Horse with 2 enables Dog and Horse and selects Dog. With no usable
        /// species no tab is selected.
        /// </summary>
        private void InitialTabs()
        {
            if (mPetData == null)
            {
                return;
            }
            TabControl selectedTab = null;
            mTabContainer.DisableTabs();
            foreach (CASAgeGenderFlags petSpecies in mPetData.Keys)
            {
                List<IMiniSimDescription> petList;
                if (mPetData.TryGetValue(petSpecies, out petList) && petList.Count > 0)
                {
                    uint id = GetTabIdBySpecies(petSpecies);
                    if (id != 0)
                    {
                        TabControl tab = mTabContainer.GetChildByID(id, false) as TabControl;
                        tab.Button.Enabled = true;
                        if (selectedTab == null)
                        {
                            selectedTab = tab;
                        }
                    }
                }
            }
            if (selectedTab != null)
            {
                mTabContainer.SelectTab(selectedTab);
            }
            mTabContainer.Flush();
        }

        /// <summary>
        /// Adoption mode shows the adoption caption; any other mode shows the put-up caption.
        /// </summary>
        private string GetDialogCaption()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (mIsAdoptionDialog)
            {
                return localizationModel.LocalizeString("Ui/Caption/HUD/PetAdoptionDialog:AdoptionName", new object[0]);
            }
            return localizationModel.LocalizeString("Ui/Caption/HUD/PetAdoptionDialog:PutUpName", new object[0]);
        }

        /// <summary>
        /// Neither confirmation message takes arguments, so the pet's name is not included.
        /// </summary>
        private string GetConfirmMessage()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (mIsAdoptionDialog)
            {
                return localizationModel.LocalizeString("Ui/Feedback/HUD/PetAdoptionDialog:AdoptionConfirm", new object[0]);
            }
            return localizationModel.LocalizeString("Ui/Feedback/HUD/PetAdoptionDialog:PutUpConfirm", new object[0]);
        }
    }
}
