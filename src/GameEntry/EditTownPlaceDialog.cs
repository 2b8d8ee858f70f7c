/*
 * A modal panel is used while placing a lot, offering rotate buttons, nine position buttons,
 * accept and, optionally, cancel. The dialog lives in a static field: Show or ShowFromPlayFlow
 * locks the camera on the lot and starts it, and the caller then calls Update in rounds. Each
 * round enables the controls and pauses; the rotate and position handlers store a new angle or
 * position, disable the controls and resume. Accept or Cancel instead set the return value and
 * stop the modal run, and Hide or HideFromPlayflow dispose the dialog at the end. Houseboat and
 * port lots hide the rotation and position controls.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.GameEntry {
    public class EditTownPlaceDialog : ModalDialog {
        private enum ControlIDs : uint {
            RotateNegativeButton = 0x000c1001U,
            RotatePositiveButton = 0x000c1002U,
            AcceptButton = 0x000c1003U,
            CancellablePanel = 0x000c1004U,
            CancelButton = 0x000c1005U,
            PositionButtonStart = 0x000c1010U,
            PositionButtonEnd = 0x000c1018U
        }

        public enum ReturnType : uint {
            Accept,
            Cancel,
            Rotate
        }

        protected const string kLayoutName = "EditTownPlaceDialog";
        private const int kWinExportID = 65536;
        private Button mRotatePositiveButton;
        private Button mRotateNegativeButton;
        private Button mAcceptButton;
        private Button mCancelButton;
        /// <summary>
        /// One slot per position control ID, 0x000c1010 to 0x000c1018 inclusive, indexed by the ID
        /// minus the start.
        /// </summary>
        private Button[] mPositionButtons = new Button[9];
        private IEditTownModel mModel;
        private static EditTownPlaceDialog mDialog;
        /// <summary>
        /// Update copies the angle and position in on each round and copies them back to the caller
        /// afterwards.
        /// </summary>
        private LotRotationAngle mAngle = LotRotationAngle.Invalid;
        private int mRotations;
        /// <summary>
        /// Starts as Rotate and becomes Accept or Cancel only through those two buttons, so any
        /// other round reports Rotate.
        /// </summary>
        private ReturnType mReturnVal = ReturnType.Rotate;
        private LotPosition mPosition = LotPosition.Center;

        public EditTownPlaceDialog(int rotationsAllowed, bool cancellable, bool isHouseBoat) : base(kLayoutName, 65536, false, PauseMode.PauseTask, "NoPreviousDialog", false, UICategory.Dialogs) {
            mModel = Responder.Instance.EditTownModel;
            mRotations = rotationsAllowed;
            mEnableBackgroundDarkening = false;
            // These decimal IDs are the ControlIDs values: 790530 is 0x000c1002 and 790529 is
            // 0x000c1001.
            mRotatePositiveButton = mModalDialogWindow.GetChildByID(790530u, true) as Button;
            mRotateNegativeButton = mModalDialogWindow.GetChildByID(790529u, true) as Button;
            mRotatePositiveButton.Visible = (!isHouseBoat);
            mRotateNegativeButton.Visible = (!isHouseBoat);
            mAcceptButton = (mModalDialogWindow.GetChildByID(790531u, false) as Button);
            mCancelButton = (mModalDialogWindow.GetChildByID(790533u, true) as Button);
            // A cancellable dialog hides the default accept button and uses the one inside the
            // cancellable panel, which also holds cancel; only in this case is cancel wired to a
            // handler.
            if (cancellable) {
                mAcceptButton.Visible = false;
                WindowBase cancelPanel = mModalDialogWindow.GetChildByID(790532u, false);
                cancelPanel.Visible = true;
                mAcceptButton = (cancelPanel.GetChildByID(790531u, false) as Button);
                mCancelButton.Click += OnCancelButtonClick;
            }
            mRotatePositiveButton.Click += OnRotatePositiveButtonClick;
            mRotateNegativeButton.Click += OnRotateNegativeButtonClick;
            mAcceptButton.Click += OnAcceptButtonClick;
            mModel.SetCurrentSelection(null, InfoSource.Unknown);
            ControlIDs id = ControlIDs.PositionButtonStart;
            while (id <= ControlIDs.PositionButtonEnd) {
                Button positionButton = mModalDialogWindow.GetChildByID((uint)id, true) as Button;
                positionButton.Click += OnPositionButtonClicked;
                positionButton.Visible = (!isHouseBoat);
                mPositionButtons[(uint)(id - ControlIDs.PositionButtonStart)] = positionButton;
                id++;
            }
            // The controls stay disabled until Update enables them for a round.
            EnableControls(false);
            UIManager.GetUITopWindow().GetChildByID(0x0372D510U, true).Visible = false;
            SceneMgrWindow sw = UIManager.GetSceneWindow();
            if (sw != null) {
                sw.CursorID = 0U;
            }
        }

        public static void Show(ulong lotId, int rotationsAllowed, bool cancellable, bool isHouseboat) {
            Responder.Instance.EditTownModel.LockCameraOnLot(lotId, false);
            mDialog = new EditTownPlaceDialog(rotationsAllowed, cancellable, isHouseboat);
            EditTownController.Instance.ShowUI(false);
            mDialog.StartModal(false);
        }

        public static void ShowFromPlayFlow(UIBinInfo lotInfo, int rotationsAllowed) {
            PlayFlowController.Singleton.HidePlayFlowUI();
            Responder.Instance.EditTownModel.LockCameraOnLot(lotInfo.LotId, false);
            // Port lots are treated like houseboat lots, so both hide the rotation and position
            // controls, and the play-flow path is always cancellable.
            mDialog = new EditTownPlaceDialog(rotationsAllowed, true, lotInfo.IsHouseboatLot || lotInfo.IsPortLot);
            mDialog.StartModal(false);
        }

        /// <summary>
        /// Must follow Show or ShowFromPlayFlow, since it works on the static dialog. Controls are
        /// enabled only for this call, and the handler that resumes it disables them again, so the
        /// values copied back are the ones that handler set.
        /// </summary>
        public static ReturnType Update(ref LotRotationAngle angle, ref LotPosition position) {
            mDialog.mAngle = angle;
            mDialog.mPosition = position;
            mDialog.EnableControls(true);
            mDialog.Pause();
            angle = mDialog.mAngle;
            position = mDialog.mPosition;
            return mDialog.mReturnVal;
        }

        public static void Hide() {
            EditTownController.Instance.ShowUI(true);
            // Besides disposing, this shows the Edit Town UI again, unlocks the camera and
            // re-enables quit; HideFromPlayflow only disposes.
            mDialog.Dispose();
            Responder.Instance.EditTownModel.UnlockCamera();
            Responder.Instance.EnableQuit();
        }

        public static void HideFromPlayflow() {
            mDialog.Dispose();
        }

        private void OnPositionButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            // The offset from the first position ID becomes the LotPosition value; for example,
            // button 0x000c1013 gives 3.
            mPosition = (LotPosition)(ushort)(sender.ID - (uint)ControlIDs.PositionButtonStart);
            EnableControls(false);
            Resume();
        }

        private void OnRotatePositiveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            NewAngle(true);
            EnableControls(false);
            Resume();
        }

        private void OnRotateNegativeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            NewAngle(false);
            EnableControls(false);
            Resume();
        }

        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mReturnVal = ReturnType.Accept;
            StopModal();
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            mReturnVal = ReturnType.Cancel;
            StopModal();
        }

        public override void OnTriggerOk() {
            // Empty method
        }

        public override void OnTriggerCancel() {
            // Empty method
        }

        private void NewAngle(bool forward) {
            // With one rotation allowed, either button turns the angle by half a turn, for example
            // Rotate90 to Rotate270; an angle outside the four cases is left unchanged.
            if (mRotations == 1) {
                switch (mAngle) {
                    case LotRotationAngle.Rotate0:
                        mAngle = LotRotationAngle.Rotate180;
                        break;
                    case LotRotationAngle.Rotate90:
                        mAngle = LotRotationAngle.Rotate270;
                        break;
                    case LotRotationAngle.Rotate180:
                        mAngle = LotRotationAngle.Rotate0;
                        break;
                    case LotRotationAngle.Rotate270:
                        mAngle = LotRotationAngle.Rotate90;
                        break;
                }
            } else {
                // Otherwise the value steps by one and wraps within 0 to 3: stepping back from 0
                // gives Rotate270, and stepping past 3 gives Rotate0.
                int newAngle = (ushort)mAngle + ((forward) ? 1 : -1);
                if (newAngle < 0) {
                    mAngle = LotRotationAngle.Rotate270;
                } else if (newAngle > 3) {
                    mAngle = LotRotationAngle.Rotate0;
                } else {
                    mAngle = (LotRotationAngle)((ushort)newAngle);
                }
            }
        }

        private void EnableControls(bool enable) {
            mRotatePositiveButton.Enabled = enable;
            mRotateNegativeButton.Enabled = enable;
            mAcceptButton.Enabled = enable;
            mCancelButton.Enabled = enable;
            foreach (Button posButton in mPositionButtons) {
                posButton.Enabled = enable;
                // All buttons are deselected only when enabling, so the one marked below is the
                // single highlighted position.
                if (enable) {
                    posButton.Selected = false;
                }
            }
            if (enable) {
                // The inverse of the mapping in OnPositionButtonClicked: position 3 selects button
                // 0x000c1013.
                Button b = (mModalDialogWindow.GetChildByID((uint)(0x000c1010u + (ushort)mPosition), true) as Button);
                b.Selected = true;
            }
        }
    }
}
