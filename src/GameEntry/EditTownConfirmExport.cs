/*
 * A modal prompt asks whether to export a household alone, with its lot, or not at all. Show
 * builds the dialog from a bin entry's household name and lot address, runs it modally, and
 * returns the choice that a button handler stored before stopping the modal run.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry {
    public class EditTownConfirmExport : ModalDialog {
        private enum ControlIDs : uint {
            ExportWithLotButton = 0x288d1701U,
            ExportHouseholdButton = 0x288d1702U,
            CancelButton = 0x288d1703U,
            HouseholdName = 0x288d1704U,
            LotAddress = 0x288d1705U
        }

        public enum Result {
            Cancel,
            ExportHousehold,
            ExportWithLot
        }

        protected const string kLayoutName = "EditTownConfirmExport";
        private const int kWinExportID = 65536;
        private Button mExportWithLotButton;
        private Button mExportHouseholdButton;
        private Button mCancelButton;
        private Text mHouseholdName;
        private Text mLotAddress;
        /// <summary>
        /// Defaults to Cancel, the enum's first member, so ending the dialog without any of the
        /// three buttons reports Cancel.
        /// </summary>
        private Result mResult;

        private EditTownConfirmExport(string householdName, string lotAddress) : base(kLayoutName, 65536, true, PauseMode.PauseTask, null) {
            mExportWithLotButton = (mModalDialogWindow.GetChildByID(0x288d1701, true) as Button);
            mExportHouseholdButton = (mModalDialogWindow.GetChildByID(0x288d1702, true) as Button);
            mCancelButton = (mModalDialogWindow.GetChildByID(0x288d1703, true) as Button);
            mHouseholdName = (mModalDialogWindow.GetChildByID(0x288d1704, true) as Text);
            mLotAddress = (mModalDialogWindow.GetChildByID(0x288d1705, true) as Text);
            mHouseholdName.Caption = (householdName);
            UIUtils.TooltipEllipsisTextIfNecessary(mHouseholdName);
            mLotAddress.Caption = (lotAddress);
            mExportWithLotButton.Click += OnExportWithLot;
            mExportHouseholdButton.Click += OnExportHousehold;
            mCancelButton.Click += OnCancelClick;
            // Registers the cancel and export-with-lot buttons as the base dialog's cancel and
            // okay controls.
            CancelID = 0x288d1703U;
            OkayID = 0x288d1701U;
        }

        public static Result Show(UIBinInfo info) {
            Result retVal = Result.Cancel;
            using (EditTownConfirmExport dialog = new EditTownConfirmExport(info.HouseholdName, info.LotAddress)) {
                dialog.StartModal();
                // The result is read only after the modal run ends; each button handler stores its
                // choice before calling StopModal.
                retVal = dialog.mResult;
                dialog.Dispose();
            }
            return retVal;
        }

        private void OnExportWithLot(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mResult = Result.ExportWithLot;
            StopModal();
        }

        private void OnExportHousehold(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mResult = Result.ExportHousehold;
            StopModal();
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mResult = Result.Cancel;
            StopModal();
        }
    }
}
