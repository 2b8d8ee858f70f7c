using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// A modal dialog box that requests a string input from the user.
    /// </summary>
    public class StringInputDialogRandom : StringInputDialog
    {
        /// <summary>
        /// The name of the layout file (must be in the UI palette)
        /// </summary>
        private const string kLayoutName = "StringInputDialogRandom";


        #region Enumerations

        #region Controls on the dialog
        private enum ControlID : uint
        {
            kPromptTextID = 0x00000001,
            kInputTextEditID = 0x00000002,
            kOKButtonID = 0x00000003,
            kCancelButtonID = 0x00000004,
            kTitleTextID = 0x00000005,
            kInputTextBGID = 0x00000006,
            kInputAreaBG = 0x00000007,
            kThumbnailID = 0x00000008,
            kRandomizeButtonID = 0x00000009,
        }
        #endregion

        #endregion

        #region Button
        /// <summary>
        /// Button used to randomize career aspiration selection
        /// </summary>
        private Button mRandomButton;
        #endregion
    
        private bool mInitialCareerSelection;

        private RandomDelegate mRandomDelegate;

        /// <summary>
        /// Show the dialog and accept a string input from the user.
        /// </summary>
        /// <param name="titleText">The title text to give the dialog</param>
        /// <param name="promptText">Prompt for the user</param>
        /// <param name="defaultText">The default text to put in the entry field</param>
        /// <param name="maxLength">The maximum length of the input string</param>
        /// <param name="thumbnailKey">Key for thumbnail to place in upper right corner of dialog</param>
        /// <param name="validation">Validation delegate, can be null</param>
        /// <param name="initialCareerSelection">Use initial career aspiration selection dialog</param>
        /// <returns>The string thats entered</returns>
        /// <remarks>The dialog is created with the following settings:
        /// - The PauseMode is PauseSimulator
        /// - ResetCameraOnCancel is false</remarks>
        public static string Show(string titleText, string promptText, string defaultEntryText, int maxLength,
            StringInputDialog.Validation validation, bool initialCareerSelection, RandomDelegate randDelegate)
        {
            // Uses the invalid thumbnail key, position (-1, -1), a paused simulator and no forced
            // display.
            return Show(titleText, promptText, defaultEntryText, maxLength, ThumbnailKey.kInvalidThumbnailKey,
                        new Vector2(-1, -1), validation, ModalDialog.PauseMode.PauseSimulator, false, initialCareerSelection, randDelegate);
        }

        /// <summary>
        /// Show the dialog and accept a string input from the user.
        /// </summary>
        /// <param name="titleText">The title text to give the dialog</param>
        /// <param name="promptText">Prompt for the user</param>
        /// <param name="defaultText">The default text to put in the entry field</param>
        /// <param name="maxLength">The maximum length of the input string</param>
        /// <param name="thumbnailKey">Key for thumbnail to place in upper right corner of dialog</param>
        /// <param name="position">Position of the dialog on the screen, x and y are both
        /// constrained to 0..1 to position the dialog in the parent container</param>
        /// <param name="validation">Validation delegate, can be null</param>
        /// <param name="pauseMode">Mode for pausing simulator and/or UI</param>
        /// <param name="forceShowDialog">Override the EnableModalDialog flag to force the dialog to show</param>
        /// <param name="initialCareerSelection">Use initial career aspiration selection dialog</param>
        /// <returns>The string thats entered</returns>
        public static string Show(string titleText, string promptText, string defaultEntryText, int maxLength,
                                  ThumbnailKey thumbnail, Vector2 position, StringInputDialog.Validation validation,
                                  ModalDialog.PauseMode pauseMode, bool forceShowDialog, bool initialCareerSelection, RandomDelegate randDelegate)
        {
            // In the event that we're told to not show modal dialogs, be sure to return false
            // which is otherwise probably safe.
            if (ModalDialog.EnableModalDialogs || forceShowDialog)
            {
                // The dialog is disposed once Result has been read.
                using (StringInputDialogRandom dialog = new StringInputDialogRandom(titleText, promptText, defaultEntryText,
                    maxLength, thumbnail, position, validation, pauseMode, initialCareerSelection, randDelegate))
                {
                    dialog.StartModal();

                    return dialog.Result;
                }
            }
            else
            {
                // A suppressed dialog returns the default text, with "###" returned for a null or
                // empty default, so this path never returns null or empty.
                if (string.IsNullOrEmpty(defaultEntryText))
                {
                    defaultEntryText = "###";
                }

                return defaultEntryText;
            }
        }

        public StringInputDialogRandom(string titleText, string promptText, string defaultEntryText, int maxLength, 
            ThumbnailKey thumbnail, Vector2 position, StringInputDialog.Validation validation, ModalDialog.PauseMode pauseMode,
            bool initialCareerSelection, RandomDelegate randDelegate)
            : base(titleText, promptText, defaultEntryText, maxLength, thumbnail, 
                        position, validation, false, pauseMode, false, kLayoutName)
        {
            mInitialCareerSelection = initialCareerSelection;
            mRandomDelegate = randDelegate;

            // The randomize button is optional. Without it no click handler is attached.
            mRandomButton = mModalDialogWindow.GetChildByID((uint)ControlID.kRandomizeButtonID, false) as Button;
            if (mRandomButton != null)
            {
                mRandomButton.Click += OnRandomizeButtonClick;
            }
        }

        private void OnRandomizeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Marked handled before the delegate runs, so it stays handled even if the delegate
            // throws.
            eventArgs.Handled = true;
            // The delegate must be non-null whenever the layout has the button, or a click throws
            // here.
            string randomText = mRandomDelegate.Invoke();

            // A null or empty result leaves the current entry text unchanged.
            if ((randomText != null) && (randomText.Length > 0))
            {
                // The input field must exist in the layout, since the lookup result is used
                // without a null check.
                TextEdit inputText = mModalDialogWindow.GetChildByID((uint)ControlID.kInputTextEditID, true) as TextEdit;
                inputText.Caption = randomText;
            }
        }

        /// <summary>
        /// Returns the text to put in the entry field. Null or empty means keep the current text.
        /// </summary>
        public delegate string RandomDelegate();
    }
}
