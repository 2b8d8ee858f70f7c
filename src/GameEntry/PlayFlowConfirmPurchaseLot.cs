/*
 * Shows a modal dialog that asks the player to confirm buying or renting a lot and returns their
 * choice. Show creates the dialog, runs it modally and returns the Result that the button handlers
 * stored before ending the modal loop. The constructor fills the controls from the prices,
 * available funds and the lot's bin info. It offers furnished and unfurnished radio buttons, or a
 * single price when both prices match. Zooming on the lot closes the dialog with Result.Zoom and
 * calls the restart callback once the camera move finishes.
 */
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class PlayFlowConfirmPurchaseLot : ModalDialog
    {
        #region Constants

        protected const string kLayoutName = "PlayFlowConfirmPurchaseLot";
        private const int kWinExportID = 696969;
        private const uint kUnaffordableColor = 0xFFAA2C2E;

        #endregion

        #region Methods

        /// <summary>
        /// Blocks in StartModal until a handler calls StopModal, then reads mResult; a dialog
        /// closed without a button click returns the default Cancel.
        /// </summary>
        public static Result Show(ulong lotId, int unfurnishedPrice, int furnishedPrice, int availableFunds, FunctionWithParam restartFunc, object restartParam)
        {
            Result result = Result.Cancel;

            using (PlayFlowConfirmPurchaseLot sortDialog = new PlayFlowConfirmPurchaseLot(lotId, unfurnishedPrice, furnishedPrice, availableFunds, restartFunc, restartParam))
            {
                sortDialog.StartModal();
                result = sortDialog.mResult;
                sortDialog.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Looks up every control by ID, fills in prices and lot details, and hooks the button
        /// handlers; the purchase button stays disabled until a furnishing option is selected.
        /// </summary>
        private PlayFlowConfirmPurchaseLot(ulong lotId, int unfurnishedPrice, int furnishedPrice, int availableFunds, FunctionWithParam restartFunc, object restartParam) 
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseTask, null)
        {
            mRestartFunc = restartFunc;
            mRestartParam = restartParam;

            mLotThumbnail = (Window)mModalDialogWindow.GetChildByID((uint)ControlIDs.LotThumbnail, true);

            mUnfurnishedRadioButton = (Button)mModalDialogWindow.GetChildByID((uint)ControlIDs.UnfurnishedRadioButton, true);
            mUnfurnishedRadioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFurnishTypeClick);

            mFurnishedRadioButton = (Button)mModalDialogWindow.GetChildByID((uint)ControlIDs.FurnishedRadioButton, true);
            mFurnishedRadioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFurnishTypeClick);

            mPurchaseButton = (Button)mModalDialogWindow.GetChildByID((uint)ControlIDs.PurchaseButton, true);
            mCancelButton = (Button)mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true);

            mUnfurnishedPrice = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.UnfurnishedPrice, true);
            mFurnishedPrice = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.FurnishedPrice, true);
            mAvailableFunds = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.AvailableFunds, true);

            mSinglePriceLabel = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.SinglePriceLabel, true);
            mSinglePrice = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.SinglePrice, true);

            mLotAddress = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.LotAddress, true);
            mLotName = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.LotName, true);
            mLotDescription = (TextEdit)mModalDialogWindow.GetChildByID((uint)ControlIDs.LotDescription, true);
            mLotSize = (Text)mModalDialogWindow.GetChildByID((uint)ControlIDs.LotSize, true);

            mZoomOnLot = (Button)mModalDialogWindow.GetChildByID((uint)ControlIDs.ZoomOnLot, true);

            // Kept for the zoom task; ulong.MaxValue marks no lot, and zoom and thumbnail loading
            // both skip it.
            mCurrLotId = lotId;
            RefreshThumbnail(lotId);

            mAvailableFunds.Caption = UIUtils.FormatMoney(availableFunds);
            // Equal prices need no choice, so one price is shown and the radio buttons and both
            // per-option prices are hidden.
            if (furnishedPrice == unfurnishedPrice)
            {
                mSinglePrice.Caption = UIUtils.FormatMoney(unfurnishedPrice);

                mSinglePriceLabel.Visible = true;
                mSinglePrice.Visible = true;

                mUnfurnishedRadioButton.Visible = false;
                mFurnishedRadioButton.Visible = false;
                mUnfurnishedPrice.Visible = false;
                mFurnishedPrice.Visible = false;
            }
            else
            {
                mUnfurnishedPrice.Caption = UIUtils.FormatMoney(unfurnishedPrice);
                mFurnishedPrice.Caption = UIUtils.FormatMoney(furnishedPrice);
                mSinglePriceLabel.Visible = false;
                mSinglePrice.Visible = false;

                mUnfurnishedRadioButton.Visible = true;
                mFurnishedRadioButton.Visible = true;
                mUnfurnishedPrice.Visible = true;
                mFurnishedPrice.Visible = true;

                // The furnished option is disabled and colored as unaffordable when funds fall
                // short, unless free real estate is on. E.g. funds 25000 with furnished 30000 and
                // unfurnished 20000 leave only unfurnished selectable.
                if (!Responder.Instance.BinModel.FreeRealEstate && availableFunds < furnishedPrice) {
                    mFurnishedRadioButton.Enabled = false;
                    mFurnishedPrice.TextColor = new Sims3.SimIFace.Color(kUnaffordableColor);
                }
            }

            UIBinInfo info = Responder.Instance.BinModel.GetLotInfo(lotId);

            // Student housing lots show the rent caption on the purchase button; every other lot
            // shows the purchase caption.
            if (info.ResidentialLotSubType == ResidentialLotSubType.kStudentHousing)
            {
                mPurchaseButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Dialog/UniversityPlayFlow/RentConfirmation:RentButton");
            }
            else
            {
                mPurchaseButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:PurchaseButton");
            }

            mLotAddress.Caption = info.LotAddress;
            mLotName.Caption = info.LotName;
            mLotDescription.Caption = info.LotDescription;
            // Cursor index 0 sets the description's cursor to the start of its text.
            mLotDescription.CursorIndex = 0;
            mLotSize.Caption = UIUtils.FormatLotSize((int)info.LotSizeX, (int)info.LotSizeY);

            mPurchaseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPurchaseClick);
            // Purchase is enabled only if a radio button is already selected; otherwise
            // OnFurnishTypeClick enables it on the first choice.
            mPurchaseButton.Enabled = mFurnishedRadioButton.Selected || mUnfurnishedRadioButton.Selected;

            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick);

            mZoomOnLot.Click += new UIEventHandler<UIButtonClickEventArgs>(OnZoomOnLot);

            // Registers the cancel and purchase buttons as the dialog's cancel and okay controls.
            CancelID = (uint)ControlIDs.CancelButton;
            OkayID = (uint)ControlIDs.PurchaseButton;
        }

        /// <summary>
        /// Any state other than the furnished button being selected counts as unfurnished,
        /// including the single-price layout.
        /// </summary>
        private void OnPurchaseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mFurnishedRadioButton.Selected)
            {
                mResult = Result.ConfirmFurnished;
            }
            else
            {
                mResult = Result.ConfirmUnfurnished;
            }

            StopModal();
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = Result.Cancel;
            StopModal();
        }

        private void OnFurnishTypeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mPurchaseButton.Enabled = true;
        }

        /// <summary>
        /// The zoom runs as a one-shot simulator task instead of inside the click handler.
        /// </summary>
        private void OnZoomOnLot(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(OnZoomOnLotTask));
        }

        /// <summary>
        /// Ends the dialog with Result.Zoom before asking the play-flow controller to zoom, and
        /// ZoomComplete runs when the camera arrives.
        /// </summary>
        private void OnZoomOnLotTask()
        {
            if (mCurrLotId != ulong.MaxValue)
            {
                mResult = Result.Zoom;
                StopModal();

                PlayFlowController.Singleton.ZoomOnLot(mCurrLotId, ZoomComplete);
            }
        }

        /// <summary>
        /// The restart callback, if given, gets back the parameter passed to Show once the zoom
        /// finishes.
        /// </summary>
        private void ZoomComplete()
        {
            if (mRestartFunc != null)
            {
                mRestartFunc(mRestartParam);
            }
        }

        /// <summary>
        /// Loads the large thumbnail for the lot by building a resource key from the lot ID, then
        /// invalidates the window so the new image is drawn; the no-lot sentinel and a non-image
        /// drawable are skipped.
        /// </summary>
        private void RefreshThumbnail(ulong lotId)
        {
            if (lotId != ulong.MaxValue)
            {
                ImageDrawable drawable = mLotThumbnail.Drawable as ImageDrawable;

                if (drawable != null)
                {
                    ResourceKey key = new ResourceKey(lotId, 0x436FEE4C, 0);

                    if (key != ResourceKey.kInvalidResourceKey)
                    {
                        ThumbnailKey thumbKey = new ThumbnailKey(key, ThumbnailSize.Large);
                        drawable.Image = UIManager.GetThumbnailImage(thumbKey);
                        mLotThumbnail.Invalidate();
                    }
                }
            }
        }

        #endregion

        #region Fields

        private enum ControlIDs : uint
        {
            LotThumbnail          = 0xBFF001U,
            UnfurnishedRadioButton= 0xBFF101U,
            FurnishedRadioButton  = 0xBFF102U,
            PurchaseButton        = 0xBFF103U,
            CancelButton          = 0xBFF104U,
            SinglePriceLabel      = 0xBFF105U,
            UnfurnishedPrice      = 0xBFF201U,
            FurnishedPrice        = 0xBFF202U,
            AvailableFunds        = 0xBFF203U,
            SinglePrice           = 0xBFF204U,
            LotAddress            = 0xBFF301U,
            LotName               = 0xBFF302U,
            LotDescription        = 0xBFF303U,
            LotSize               = 0xBFF304U,
            ZoomOnLot             = 0xBFF401U,
        };

        /// <summary>
        /// Value Show returns: cancel, one of the two purchase choices, or a request to zoom on the
        /// lot.
        /// </summary>
        public enum Result
        {
            Cancel,
            ConfirmUnfurnished,
            ConfirmFurnished,
            Zoom,
        }

        private FunctionWithParam mRestartFunc = null;
        private object mRestartParam = null;

        #region Main Window

        private Window mLotThumbnail;

        private Button mUnfurnishedRadioButton;
        private Button mFurnishedRadioButton;
        private Button mPurchaseButton;
        private Button mCancelButton;

        private Text mUnfurnishedPrice;
        private Text mFurnishedPrice;
        private Text mAvailableFunds;
        private Text mSinglePriceLabel;
        private Text mSinglePrice;

        private Text mLotAddress;
        private Text mLotName;
        private TextEdit mLotDescription;
        private Text mLotSize;

        private Button mZoomOnLot;
        #endregion
        #endregion

        #region Data

        /// <summary>
        /// ulong.MaxValue until the constructor sets it, and used as the no-lot value.
        /// </summary>
        ulong mCurrLotId = ulong.MaxValue;

        /// <summary>
        /// Starts as Cancel so that closing the dialog without a button click returns Cancel.
        /// </summary>
        Result mResult = Result.Cancel;

        #endregion
    }
}
