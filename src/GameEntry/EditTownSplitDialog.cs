/*
 * Runs the town-edit split dialog as a single static instance, with the same Show, Run,
 * RunWithPickedLot and Shutdown sequence as the merge dialog but a localized Split title. Show
 * does nothing when modal dialogs are disabled or a dialog already exists. The other three methods
 * dereference the instance, so Show must have created it first.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class EditTownSplitDialog : MergeSplitDialogBase
    {
        private static EditTownSplitDialog sDialog;

        public static void Show(IMovingModel model)
        {
            if (ModalDialog.EnableModalDialogs && (sDialog == null))
            {
                sDialog = new EditTownSplitDialog(model, ModalDialog.PauseMode.PauseSimulator);
            }
        }

        public static MoveDialogBase.Result Run()
        {
            sDialog.StartModal();
            sDialog.mModalDialogWindow.Visible = false;
            return sDialog.mResult;
        }

        public static MoveDialogBase.Result RunWithPickedLot(ulong lotId)
        {
            sDialog.Restart(lotId);
            sDialog.mModalDialogWindow.Visible = false;
            return sDialog.mResult;
        }

        public static void Shutdown()
        {
            sDialog.Dispose();
            sDialog = null;
        }

        public EditTownSplitDialog(IMovingModel model, ModalDialog.PauseMode pauseMode) : base(model, pauseMode)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            Text child = mModalDialogWindow.GetChildByID(6, true) as Text;
            child.Caption = localizationModel.LocalizeString("Ui/Caption/MovingDialog:Split", new object[0]);
            Button button2 = mModalDialogWindow.GetChildByID(2, true) as Button;
            if (button2 != null)
            {
                button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCancelClick);
            }
        }
        /// <summary>
        /// Unlike the merge dialog, ending leaves the static instance set, so it stays until
        /// Shutdown disposes and clears it.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            return true;
        }

        /// <summary>
        /// Marks the click as handled, records Cancelled and stops the modal loop, so Run returns
        /// that result.
        /// </summary>
        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            mResult = MoveDialogBase.Result.Cancelled;
            StopModal();
        }
    }
}
