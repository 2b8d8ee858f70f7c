/*
 * Shows a university notification text in a modal dialog with a single OK button. Show builds the
 * dialog and blocks in StartModal until OnOkayButtonClick ends it with ID 0, then disposes it when
 * the using block ends.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Dialogs
{
    public class UniversityNotification : ModalDialog
    {
        #region Members
        private enum ControlIds : uint
        {
            kOKAY_BUTTON = 0xEC4B810,
            kTextArea = 0xEC60830,
        }

        private const string kLayoutName = "UniversityNotification";
        private const int kWinExportID = 1;
        private Button mOkayButton;
        private Text mTextArea;
        #endregion

        #region CTors
        public UniversityNotification(string notification)
          : base("UniversityNotification", 1, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // Both controls are looked up recursively and cast directly, so the layout must
            // contain them before their events or caption can be set.
            mOkayButton = (Button)mModalDialogWindow.GetChildByID((uint)ControlIds.kOKAY_BUTTON, true);
            mOkayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkayButtonClick);
            mTextArea = (Text)mModalDialogWindow.GetChildByID((uint)ControlIds.kTextArea, true);
            mTextArea.Caption = notification;
        }
        #endregion

        #region Public Methods
        public static void Show(string message)
        {
            using (UniversityNotification instance = new UniversityNotification (message))
            {
                instance.StartModal();
            }
        }
        #endregion

        #region Private Methods

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Marks the click handled before ending, so the click isn't passed on further.
            eventArgs.Handled = true;
            EndDialog(0);
        }
        #endregion
    }
}
