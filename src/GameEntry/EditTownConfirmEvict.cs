/*
 * Asks the player how to evict a household from a lot and returns the choice. The static Show
 * builds the dialog from the household name and lot address in the given info. It then blocks in
 * StartModal until one of the three buttons stops the modal loop, and reads the Result that the
 * clicked button's handler stored.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class EditTownConfirmEvict : ModalDialog
    {
        protected const string kLayoutName = "EditTownConfirmEvict";
        private const int kWinExportID = 65536;
        private Button mEvictSellButton;
        private Button mEvictTakeButton;
        private Button mCancelButton;
        private Text mHouseholdName;
        private Text mLotAddress;
        /// <summary>
        /// Holds Cancel, the enum's first value, until a button handler overwrites it, so a dialog
        /// that ends without a button click reports Cancel.
        /// </summary>
        private Result mResult;
        public enum Result
        {
            Cancel,
            EvictSell,
            EvictTake
        }
        private enum ControlIDs : uint
        {
            EvictSellButton = 0xe7a40001,
            EvictTakeButton = 0xe7a40002,
            CancelButton = 0xe7a40003,
            HouseholdName = 0xe7a40004,
            LotAddress = 0xe7a40005
        }

        public static Result Show(UIBinInfo info)
        {
            Result result = Result.Cancel;
            using (EditTownConfirmEvict evictEvict = new EditTownConfirmEvict(info.HouseholdName, info.LotAddress))
            {
                evictEvict.StartModal();
                // Read only after StartModal returns, by which time a click handler has set
                // mResult.
                result = evictEvict.mResult;
                evictEvict.Dispose();
            }
            return result;
        }

        private EditTownConfirmEvict(string householdName, string lotAddress) : base(kLayoutName, 0x10000, true, ModalDialog.PauseMode.PauseTask, null)
        {
            // Each child ID looked up here equals the matching ControlIDs value.
            mEvictSellButton = mModalDialogWindow.GetChildByID(0xe7a40001, true) as Button;
            mEvictTakeButton = mModalDialogWindow.GetChildByID(0xe7a40002, true) as Button;
            mCancelButton = mModalDialogWindow.GetChildByID(0xe7a40003, true) as Button;
            mHouseholdName = mModalDialogWindow.GetChildByID(0xe7a40004, true) as Text;
            mLotAddress = mModalDialogWindow.GetChildByID(0xe7a40005, true) as Text;
            mHouseholdName.Caption = householdName;
            UIUtils.TooltipEllipsisTextIfNecessary(mHouseholdName);
            mLotAddress.Caption = lotAddress;
            mEvictSellButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEvictSellClick);
            mEvictTakeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEvictTakeClick);
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick);
            // The Cancel button's ID and the Evict-and-sell button's ID are handed to the base
            // dialog as its cancel and okay controls.
            CancelID = 0xe7a40003;
            OkayID = 0xe7a40001;
        }

        /// <summary>
        /// Each of the three handlers records its choice before calling StopModal, so Show reads
        /// the matching Result once StartModal returns.
        /// </summary>
        private void OnEvictSellClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = Result.EvictSell;
            StopModal();
        }

        private void OnEvictTakeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = Result.EvictTake;
            StopModal();
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = Result.Cancel;
            StopModal();
        }
    }
}
