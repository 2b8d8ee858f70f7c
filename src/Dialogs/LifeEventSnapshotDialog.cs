/*
 * Shows a life-event snapshot image as a modal dialog that pauses the simulator until the player
 * clicks the image or fires the end-dialog trigger. The static Show keeps the open instance in
 * sDialog, so only one snapshot dialog runs at a time. StartModal blocks until EndDialog is called
 * from either handler, and the using block disposes the dialog before sDialog is cleared.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Dialogs
{
    public class LifeEventSnapshotDialog : ModalDialog
    {

        #region Static Methods
        public static void Show(ResourceKey snapshot)
        {
            // A call made while a snapshot dialog is already open is ignored rather than queued.
            if (sDialog == null)
            {
                using (sDialog = new LifeEventSnapshotDialog(snapshot))
                {
                    sDialog.StartModal();
                }
                sDialog = null;
            }
        }
        #endregion

        #region CTor

        private LifeEventSnapshotDialog(ResourceKey snapshot) : 
            base("LifeEventSnapshotDialog", 2, true, PauseMode.PauseSimulator, "LifeEventSnapshotDialog")
            {
            // Without a loaded window there are no controls to wire, so the dialog is left empty.
            if (mModalDialogWindow == null) return;

            Window snapshotWindow = (Window)mModalDialogWindow.GetChildByID((uint)ControlId.Background, true);
            snapshotWindow.MouseUp += OnMouseUp;
            ((ImageDrawable)snapshotWindow.Drawable).Image = UIManager.LoadUIImage(snapshot);
            snapshotWindow.Invalidate();

            Text text = (Text)mModalDialogWindow.GetChildByID((uint)ControlId.MessageTooltip, true);
            ((FadeEffect)text.EffectList[0]).TriggerEffect(false);

            mModalDialogWindow.TriggerDown += OnTrigger;
            mModalDialogWindow.CenterInParent();
        }
        #endregion
       
        #region Private Methods
        /// <summary>
        /// Any mouse-up on the background image closes the dialog and passes the image's control ID
        /// as the end ID.
        /// </summary>
        private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            EndDialog(sender.ID);
            eventArgs.Handled = true;
        }

        private void OnTrigger(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            TriggerId triggerId = (TriggerId)eventArgs.TriggerCode;
            if (triggerId == TriggerId.EndDialog )
            {
                EndDialog(sender.ID);
            }
            // Every trigger is marked handled, including ones that don't end the dialog.
            eventArgs.Handled = true;
        }
        #endregion

        #region enum
        enum ControlId : uint 
        {
            Background = 0xB342480,
            MessageTooltip = 0xB344A50,
        }

        enum TriggerId : int
        {
            EndDialog = 0x6AB6BD0,
        }
        #endregion

        #region Member
        private static LifeEventSnapshotDialog sDialog;
        private const string kLayoutName = "LifeEventSnapshotDialog";
        private const int kWinExportID = 2;
        #endregion
    }
}
