/*
 * Runs the town-edit merge dialog as a single static instance. Show creates the instance only when
 * modal dialogs are enabled and none is open. Run or RunWithPickedLot then drives it and returns
 * the stored result, and Shutdown disposes it. The run and shutdown methods dereference the
 * instance, so Show must have created it first.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class EditTownMergeDialog : MergeSplitDialogBase
    {
        private static EditTownMergeDialog sDialog;

        public static void Show(IMovingModel model)
        {
            if (ModalDialog.EnableModalDialogs && (sDialog == null))
            {
                sDialog = new EditTownMergeDialog(model, ModalDialog.PauseMode.PauseSimulator);
            }
        }

        public static MoveDialogBase.Result Run()
        {
            sDialog.StartModal();
            // The window is hidden once the loop returns, but the instance stays alive until
            // Shutdown.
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

        public EditTownMergeDialog(IMovingModel model, ModalDialog.PauseMode pauseMode) : base(model, pauseMode)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            // Child 6 receives the localized Merge title, and child 2 is wired as the cancel
            // button when the layout has it.
            Text child = mModalDialogWindow.GetChildByID(6, true) as Text;
            child.Caption = localizationModel.LocalizeString("Ui/Caption/MovingDialog:Merge", new object[0]);
            Button button2 = mModalDialogWindow.GetChildByID(2, true) as Button;
            if (button2 != null)
            {
                button2.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick); 
            }
        }
        /// <summary>
        /// Clears the static instance when the dialog ends, so a later Show builds a new one.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            sDialog = null;
            return true;
        }

        protected override void InitSideInfo(MoveDialogBase.Side side, MoveDialogBase.SideInfo info)
        {
            base.InitSideInfo(side, info);
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            mResult = MoveDialogBase.Result.Cancelled;
            StopModal();
        }
    }
}
