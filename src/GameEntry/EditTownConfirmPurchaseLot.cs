/*
 * A modal confirmation appears before a lot is bought unfurnished and reports whether the player
 * confirmed. It shows the lot's thumbnail, name, address, description and size, along with the
 * unfurnished price and the funds available. Show constructs the dialog, runs it modally and
 * returns the Result stored by the button handler that ended it. Lot details come from the bin
 * model, and the two money values are only displayed, never compared here.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry {
    public class EditTownConfirmPurchaseLot : ModalDialog {
        private enum ControlIDs : uint {
            LotThumbnail = 0x00bff001U,
            PurchaseButton = 0x00bff103U,
            CancelButton = 0x00bff104U,
            UnfurnishedPrice = 0x00bff201U,
            AvailableFunds = 0x00bff203U,
            LotAddress = 0x00bff301U,
            LotName = 0x00bff302U,
            LotDescription = 0x00bff303U,
            LotSize = 0x00bff304U
        }

        public enum Result {
            Cancel,
            ConfirmUnfurnished
        }

        protected const string kLayoutName = "EditTownConfirmPurchaseLot";
        private const int kWinExportID = 696969;
        private Window mLotThumbnail;
        private Button mPurchaseButton;
        private Button mCancelButton;
        private Text mUnfurnishedPrice;
        private Text mAvailableFunds;
        private Text mLotAddress;
        private Text mLotName;
        private TextEdit mLotDescription;
        private Text mLotSize;
        /// <summary>
        /// Cancel is the enum's first member and so the default; it is the answer if the dialog
        /// ends without the purchase button.
        /// </summary>
        private Result mResult;

        private EditTownConfirmPurchaseLot(ulong lotId, int unfurnishedPrice, int availableFunds) : base(kLayoutName, 696969, true, PauseMode.PauseTask, null) {
            mLotThumbnail = (mModalDialogWindow.GetChildByID(0x00BFF001, true) as Window);
            mPurchaseButton = (mModalDialogWindow.GetChildByID(0x00BFF103, true) as Button);
            mCancelButton = (mModalDialogWindow.GetChildByID(0x00BFF104, true) as Button);
            mUnfurnishedPrice = (mModalDialogWindow.GetChildByID(0x00BFF201, true) as Text);
            mAvailableFunds = (mModalDialogWindow.GetChildByID(0x00BFF203, true) as Text);
            mLotAddress = (mModalDialogWindow.GetChildByID(0x00BFF301, true) as Text);
            mLotName = (mModalDialogWindow.GetChildByID(0x00BFF302, true) as Text);
            mLotDescription = (mModalDialogWindow.GetChildByID(0x00BFF303, true) as TextEdit);
            mLotSize = (mModalDialogWindow.GetChildByID(0x00BFF304, true) as Text);
            // The thumbnail step copes with a lotId of ulong.MaxValue by leaving the image as the
            // layout set it.
            RefreshThumbnail(lotId);
            mUnfurnishedPrice.Caption = UIUtils.FormatMoney(unfurnishedPrice);
            mAvailableFunds.Caption = UIUtils.FormatMoney(availableFunds);
            // The text fields come from the bin model's record for the same lotId, and the sizes
            // are cast to int for formatting.
            UIBinInfo info = Responder.Instance.BinModel.GetLotInfo(lotId);
            mLotAddress.Caption = info.LotAddress;
            mLotName.Caption = info.LotName;
            mLotDescription.Caption = info.LotDescription;
            mLotSize.Caption = UIUtils.FormatLotSize((int)info.LotSizeX, (int)info.LotSizeY);
            mPurchaseButton.Click += OnPurchaseClick;
            mCancelButton.Click += OnCancelClick;
            // The purchase and cancel buttons become the base dialog's okay and cancel controls.
            CancelID = 0x00bff104U;
            OkayID = 0x00bff103U;
        }

        public static Result Show(ulong lotId, int unfurnishedPrice, int availableFunds) {
            Result retVal = Result.Cancel;
            using (EditTownConfirmPurchaseLot dialog = new EditTownConfirmPurchaseLot(lotId, unfurnishedPrice, availableFunds)) {
                dialog.StartModal();
                retVal = dialog.mResult;
                dialog.Dispose();
            }
            return retVal;
        }

        private void OnPurchaseClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mResult = Result.ConfirmUnfurnished;
            StopModal();
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mResult = Result.Cancel;
            StopModal();
        }

        private void RefreshThumbnail(ulong lotId) {
            // ulong.MaxValue is treated as no lot, and nothing is drawn; the image is also left
            // alone when the thumbnail window's drawable is not an ImageDrawable.
            if (lotId != ulong.MaxValue) {
                ImageDrawable drawable = mLotThumbnail.Drawable as ImageDrawable;
                if (drawable != null) {
                    // The key uses the lot id as instance with a fixed resource type and group 0;
                    // if it equals the invalid key, the image is not replaced.
                    ResourceKey thumb = new ResourceKey(lotId, 0x436FEE4CU, 0U);
                    if (thumb != ResourceKey.kInvalidResourceKey) {
                        drawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(thumb, ThumbnailSize.Large));
                        // Marks the thumbnail window for redraw after its image changes.
                        mLotThumbnail.Invalidate();
                    }
                }
            }
        }
    }
}
