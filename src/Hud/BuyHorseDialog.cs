/*
 * Shows a modal list of horses for sale or for breeding, lets the player pick one and confirm, and
 * hands back the pick and its price. The constructor fills an ItemGrid from the Horse entry of the
 * given data. It prices each horse once through the HUD model and stores description and price
 * together as a HorseInformation, used as both grid tag and window tag. Selecting a cell stores
 * the pick and enables Accept only when household funds cover the price. Accept queues a
 * confirmation, and a yes ends the dialog with OkayID; Show reads the pick and price after
 * StartModal returns.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public class BuyHorseDialog : ModalDialog
    {
        /// <summary>
        /// Pairs a horse with the price worked out for it when its entry was added, so the tooltip
        /// and the selection read the same number instead of asking the model again.
        /// </summary>
        public class HorseInformation
        {
            public IMiniSimDescription SimDescription;
            public int Cost;

            public HorseInformation(IMiniSimDescription simDesc, int cost)
            {
                SimDescription = simDesc;
                Cost = cost;
            }
        }

        /// <summary>
        /// Runs the dialog and returns the chosen description, or null on cancel; its bool is
        /// passed on as the breed flag. On cancel, selectedPetCost still holds the price of the
        /// last clicked horse, or 0 if none was clicked, so callers should test the returned pet
        /// before using the cost.
        /// </summary>
        public static object Show(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> petdata, bool isAdopt, string horseName, out int selectedPetCost)
        {
            using (BuyHorseDialog instance = new BuyHorseDialog(petdata, isAdopt, horseName))
            {
                instance.StartModal();
                selectedPetCost = instance.mSelectedPetCost;
                return instance.SelectedPet;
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
        /// If the modal window failed to load, no control is looked up or wired and mPetData stays
        /// null. Keys other than Horse in petdata are ignored, and with no Horse key the grid stays
        /// empty.
        /// </summary>
        public BuyHorseDialog(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> petdata, bool isBreed, string horseName)
            : base("HUDBuyHorseDialog", kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            mIsBreed = isBreed;
            mHorseName = horseName;
            if (mModalDialogWindow != null)
            {
                mPetData = petdata;
                mGridEntryLayoutKey = ResourceKey.CreateUILayoutKey("HudPetAdoptionEntry", 0);
                mCaptionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.CaptionText, false) as Text;
                mCaptionText.Caption = GetDialogCaption();
                mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.AcceptButton, false) as Button;
                // Accept stays disabled until OnPetSelected finds a horse the household can pay
                // for.
                mAcceptButton.Enabled = false;
                mAcceptButton.Click += OnAcceptButtonClick;
                mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, false) as Button;
                mCancelButton.Click += OnCancelButtonClick;
                mPetItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.PetItemGrid, true) as ItemGrid;
                mPetItemGrid.ItemClicked += OnPetSelected;
                List<IMiniSimDescription> petList;
                if (mPetData.TryGetValue(CASAgeGenderFlags.Horse, out petList))
                {
                    mPetItemGrid.Clear();
                    foreach (IMiniSimDescription petDesc in petList)
                    {
                        AddPetToGrid(petDesc);
                    }
                }
                mModalDialogWindow.CenterInParent();
                mModalDialogWindow.Visible = true;
            }
        }
        /// <summary>
        /// Child IDs in the dialog layout; the two Entry IDs are looked up inside each grid entry's
        /// own layout instead.
        /// </summary>
        private enum ControlIDs
        {
            CaptionText = 0x5EF6BD4,
            AcceptButton = 0xBDBE520,
            CancelButton = 0xBDB9FA0,
            PetItemGrid = 0xBDBF8B0,
            EntryThumbWindow = 0xC0F44A0,
            EntryPetNameText = 0x3,
        }

        private const string kLayoutName = "HUDBuyHorseDialog";
        private const int kWinExportID = 0x01;

        private Text mCaptionText;
        private Button mAcceptButton;
        private Button mCancelButton;
        private ItemGrid mPetItemGrid;
        private ResourceKey mGridEntryLayoutKey = ResourceKey.kInvalidResourceKey;
        private PetInfoTooltip mToolTip;

        private Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> mPetData;
        private IMiniSimDescription mSelectedPet;
        private int mSelectedPetCost;
        private bool mIsBreed;
        private string mHorseName;

        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // The confirm prompt runs later from a one-shot simulator task rather than inside this
            // click handler.
            Simulator.AddObject(new OneShotFunctionTask(ShowConfirmDialog));
        }

        private void ShowConfirmDialog()
        {
            // If the player declines, the dialog stays open with the current pick kept.
            if (AcceptCancelDialog.Show(GetConfirmMessage()))
            {
                EndDialog(OkayID);
            }
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Clearing the pick makes Show return null; mSelectedPetCost is left unchanged.
            mSelectedPet = null;
            eventArgs.Handled = true;
            EndDialog(CancelID);
        }

        /// <summary>
        /// Builds one grid cell from a fresh copy of the entry layout. Null descriptions and
        /// layouts without the export window are skipped, so the grid can hold fewer cells than the
        /// list.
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
                // Price comes from GetBreedCost when breeding and GetBuyHorseCost otherwise, and
                // stays fixed for the life of the dialog.
                HorseInformation info = new HorseInformation(simDesc, ((mIsBreed) ? HudController.Instance.Model.GetBreedCost(simDesc) : HudController.Instance.Model.GetBuyHorseCost(simDesc)));
                mPetItemGrid.AddItem(new ItemGridCellItem(win, info));
                win.Tag = info;
                win.CreateTooltipCallbackFunction = CreatePetInfoToolTip;

                // Image of Pet
                Window thumbWindow = win.GetChildByID((uint)ControlIDs.EntryThumbWindow, true) as Window;
                ImageDrawable thumbDrawable = thumbWindow.Drawable as ImageDrawable;
                if (thumbDrawable != null)
                {
                    ThumbnailKey key = simDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
                    // The key's camera is forced to Normal before the image is fetched.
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
        /// Builds a fresh tooltip for the hovered cell each time, replacing mToolTip, and moves it
        /// beside the cell. Example: tooltip at (160,50), mouse at (150,40), cell at (100,20) and
        /// 80 wide gives (160-50+80, 50-20) = (190,30). The mouse's offset within the cell is
        /// removed and the tooltip is pushed one cell width to the right.
        /// </summary>
        private Tooltip CreatePetInfoToolTip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            HorseInformation info = parent.Tag as HorseInformation;
            IMiniSimDescription simDesc = info.SimDescription;
            int petCost = info.Cost;
            if (simDesc == null)
            {
                return null;
            }
            mToolTip = new PetInfoTooltip(simDesc, ((mIsBreed) ? PetAdoptionType.BreedMare : PetAdoptionType.BuyHorse), petCost);
            tooltipPosition = tooltipPosition - (mousePosition - parent.Position) + new Vector2(parent.Area.Width, 0);
            return mToolTip;
        }

        /// <summary>
        /// Clicks that report no window are ignored. Pick and price are stored before the null
        /// test, so a cell without a description still replaces an earlier pick while Accept keeps
        /// its prior state.
        /// </summary>
        private void OnPetSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin == null)
            {
                return;
            }
            HorseInformation info = itemClicked.mTag as HorseInformation;
            mSelectedPet = info.SimDescription;
            mSelectedPetCost = info.Cost;
            if (mSelectedPet == null)
            {
                return;
            }
            if (ValidateBuyHorseCost(mSelectedPetCost))
            {
                mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
                mAcceptButton.Enabled = true;
            }
            else
            {
                // The key picks the breed or buy wording that explains why Accept is disabled.
                mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/BuyHorseDialog:" + ((mIsBreed) ? "NotEnoughFundsBreedTooltip" : "NotEnoughFundsBuyTooltip"), new object[0]);
                mAcceptButton.Enabled = false;
            }
        }

        /// <summary>
        /// Equal funds are enough: with 500 in funds, a price of 500 passes and 501 fails.
        /// </summary>
        private bool ValidateBuyHorseCost(int cost)
        {
            if (HudController.Instance.Model.HouseholdFunds >= cost)
            {
                return true;
            }
            return false;
        }

        private string GetDialogCaption()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (mIsBreed)
            {
                return localizationModel.LocalizeString("Ui/Caption/HUD/BuyHorseDialog:BreedHorseName", new object[0]);
            }
            return localizationModel.LocalizeString("Ui/Caption/HUD/BuyHorseDialog:BuyHorseName", new object[0]);
        }

        /// <summary>
        /// The breed message takes the horse name and the price as arguments; the buy message takes
        /// only the price.
        /// </summary>
        private string GetConfirmMessage()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (mIsBreed)
            {
                return localizationModel.LocalizeString("Ui/Feedback/HUD/BuyHorseDialog:BreedHorseConfirm", new object[]{ mHorseName, mSelectedPetCost });
            }
            return localizationModel.LocalizeString("Ui/Feedback/HUD/BuyHorseDialog:BuyHorseConfirm", new object[]{ mSelectedPetCost });
        }
    }
}
