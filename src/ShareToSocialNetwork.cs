using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Modal dialog that returns which networks were checked. Cancel, any non-OK button, or a
    /// suppressed dialog yields NoNetworksSelected.
    /// </summary>
    public class ShareToSocialNetwork : ModalDialog
    {
        /// <summary>
        /// The name of the layout file (must be in the UI palette)
        /// </summary>
        private const string kLayoutName = "ShareToSocialNetworkDialog";

        /// <summary>
        /// The window by export id, used to find the export id in a dialog window tree
        /// </summary>
        private const int kWinExportID = 0x00010000;

        #region Controls on the layout
        private enum ControlID : uint
        {
            kPromptTextID = 0x00000001,
            kOKButtonID = 0x00000002,
            kCancelButtonID = 0x00000003,
            kFacebookID = 0x00000004,
            kTwitterID = 0x00000005,

            kCheckboxID = 0x00000009
        }
        #endregion

        #region Flags for selected social networks
        /// <summary>
        /// Values are combined with |, so both networks checked gives 3.
        /// </summary>
        public enum SocialNetworkFlags : uint
        {
            /// <summary>
            /// No networks were selected
            /// </summary>
            NoNetworksSelected = 0x0,

            /// <summary>
            /// Facebook network was selected
            /// </summary>
            FacebookSelected = 0x1,

            /// <summary>
            /// Twitter network was selected
            /// </summary>
            TwitterSelected = 0x2

           // Add new networks here if necessary, in increasing powers of 2
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Button to be selected for Facebook.
        /// </summary>
        private Button mFaceBookButton;
        /// <summary>
        /// Button to be selected for Twitter
        /// </summary>
        private Button mTwitterButton;
        #endregion
    
        #region Results from the box
        private SocialNetworkFlags mResult;
        #endregion

        /// <summary>
        /// Show the modal dialog box with choice as attached to buttons.
        /// </summary>
        /// <param name="promptText">The prompt text for the dialog box</param>
        /// <returns>The user's choice</returns>
        /// <remarks>The dialog box will appear in the center of the
        /// screen.</remarks>
        public static SocialNetworkFlags Show(string promptText)
        {
            // Position (0, 0) is not negative, so it takes the clamped branch with zero offsets,
            // which lands the dialog at the parent's centre.
            return Show(promptText, true, true, new Vector2(0, 0), false);
        }

        /// <summary>
        /// Show the modal dialog box with choice as attached to buttons.
        /// </summary>
        /// <param name="promptText">The prompt text for the dialog box</param>
        /// <returns>The user's choice</returns>
        /// <param name="forceShowDialog">Override the EnableModalDialogs flag to force the dialog to show</param>
        /// <remarks>The dialog box will appear in the center of the
        /// screen.</remarks>
        public static SocialNetworkFlags Show(string promptText, bool forceShowDialog)
        {
            return Show(promptText, true, true, new Vector2(0, 0), forceShowDialog);
        }

        /// <summary>
        /// Show the modal dialog box with choice as attached to buttons.
        /// </summary>
        /// <param name="promptText">The prompt text for the dialog box</param>
        /// <param name="position">Position of the dialog on the screen, x and y are both
        /// constrained to 0..1 to position the dialog in the parent container</param>
        /// <returns>The user's choice</returns>
        public static SocialNetworkFlags Show(string promptText, Vector2 position)
        {
            return Show(promptText, true, true, position, false);
        }

        public static SocialNetworkFlags Show(string promptText, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position, bool forceShowDialog)
        {
            // In the event that we're told to not show modal dialogs, be sure to return false
            // which is otherwise probably safe.
            if (ModalDialog.EnableModalDialogs || forceShowDialog)
            {
                // The dialog is disposed once Result has been read.
                using (ShareToSocialNetwork dialog = new ShareToSocialNetwork(promptText, trueButtonEnabled, falseButtonEnabled, position))
                {
                    dialog.StartModal();

                    return dialog.Result;
                }
            }
            else
            {
                // A suppressed dialog shows nothing and reports no networks chosen.
                return SocialNetworkFlags.NoNetworksSelected;
            }
        }

        protected ShareToSocialNetwork(string promptText, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            if (mModalDialogWindow != null)
            {
                float heightDelta = 0.0f;

                Text promptLabel = mModalDialogWindow.GetChildByID((uint)ControlID.kPromptTextID) as Text;
                
                if (promptLabel != null)
                {
                    float oldHeight = promptLabel.Area.Height;
                    promptLabel.Caption = promptText;
                    promptLabel.AutoSize(true);

                    // heightDelta stays zero unless the text grew, so the dialog can grow but
                    // never shrinks below its layout height.
                    if (promptLabel.Area.Height > oldHeight)
                    {
                        heightDelta = promptLabel.Area.Height - oldHeight;
                    }
                    else
                    {
                        // new text is same size or smaller, force text height
                        // to be unchanged, otherwise, text will float vertically
                        // from previous set position, which may not be desirable.
                        promptLabel.Area = new Rect(promptLabel.Area.TopLeft, new Vector2(promptLabel.Area.BottomRight.x, promptLabel.Area.TopLeft.y + oldHeight));
                    }
                }

                Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID) as Button;

                if (okButton != null)
                {
                    // OK starts disabled whatever trueButtonEnabled is. OnNetworkClicked enables
                    // it once a network is checked.
                    okButton.Enabled = false;
                    
                }

                Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID) as Button;
                if (cancelButton != null)
                {
                    cancelButton.Enabled = falseButtonEnabled;
                }


                Rect area = mModalDialogWindow.Area;

                // Adjust the height of the dialog box to reflect longer text
                area.Height += heightDelta;
                mModalDialogWindow.Area = area;

                // Position the dialog, clamp the positions so that the dialog resides in the parent container
                if ((position.x < 0.0f) && (position.y < 0.0f))
                {
                    // Reached only when both coordinates are negative. With just one negative, the
                    // else branch clamps both to -1..1.
                    mModalDialogWindow.CenterInParent();
                }
                else
                {
                    position.x = Math.Max(Math.Min(1.0f, position.x), -1.0f);
                    position.y = Math.Max(Math.Min(1.0f, position.y), -1.0f);

                    float dialogWidth = area.BottomRight.x - area.TopLeft.x;
                    float dialogHeight = area.BottomRight.y - area.TopLeft.y;

                    Rect parentArea = mModalDialogWindow.Parent.Area;

                    float parentWidth = parentArea.BottomRight.x - parentArea.TopLeft.x;
                    float parentHeight = parentArea.BottomRight.y - parentArea.TopLeft.y;

                    float parentHalfHeight = parentHeight * 0.5f;
                    float parentHalfWidth = parentWidth * 0.5f;

                    // Scaling by (parent - dialog) / parent keeps the dialog inside the parent for
                    // any clamped position. For example, with parent 1000 wide, dialog 200 and x =
                    // 1: offset is 500 × 1 × 800 / 1000 = 400 and left is 500 + 400 - 100 = 800,
                    // so the right edge meets 1000. x = -1 gives left 0.
                    float offsetFromParentCenterVertical = (parentHalfHeight * position.y) * (parentHeight - dialogHeight) / parentHeight;
                    float offsetFromParentCenterHorizontal = (parentHalfWidth * position.x) * (parentWidth - dialogWidth) / parentWidth;

                    // Rounded to whole pixels.
                    float left = (float)Math.Round(parentHalfWidth + offsetFromParentCenterHorizontal - dialogWidth * 0.5f);
                    float top = (float)Math.Round(parentHalfHeight + offsetFromParentCenterVertical - dialogHeight * 0.5f);

                    area.Set(left, top, left + dialogWidth, top + dialogHeight);
                    mModalDialogWindow.Area = area;
                }

                if (okButton != null)
                {
                    okButton.Click += OnButtonClick;
                }

                if (cancelButton != null)
                {
                    cancelButton.Click += OnButtonClick;
                }

                //  Buttons are Window's with a Button nested inside of them.  Grab
                //  the real Buttons a wire a Click handler to them
                Window window = mModalDialogWindow.GetChildByID((uint)ControlID.kFacebookID, true) as Window;
                // There are no null checks here. The layout must contain both network windows,
                // each with a checkbox child, or this throws NullReferenceException.
                mFaceBookButton = window.GetChildByID((uint)ControlID.kCheckboxID, true) as Button;
                mFaceBookButton.Click += OnNetworkClicked;

                window = mModalDialogWindow.GetChildByID((uint)ControlID.kTwitterID, true) as Window;
                mTwitterButton = window.GetChildByID((uint)ControlID.kCheckboxID, true) as Button;
                mTwitterButton.Click += OnNetworkClicked;


                // OK and cancel IDs for the base dialog. OK starts as the selected button, which
                // OnTriggerForward and OnTriggerBackward toggle.
                OkayID        = (uint)ControlID.kOKButtonID;
                CancelID      = (uint)ControlID.kCancelButtonID;
                SelectedID    = (uint)ControlID.kOKButtonID;
            }
        }

        /// <summary>
        /// Handles clicking on social network selection buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnNetworkClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // OK is enabled only while either checkbox reports Selected.
            bool facebookSelected = mFaceBookButton.Selected;
            bool twitterSelected = mTwitterButton.Selected;
            
            Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID) as Button;

            if (okButton != null)
            {
                okButton.Enabled = facebookSelected || twitterSelected;
            }
        }

        public SocialNetworkFlags Result
        {
            get { return mResult; }
        }


        /// <summary>
        /// Get checked social networks
        /// </summary>
        /// <returns></returns>
        private SocialNetworkFlags GetCheckedButtons()
        {
            // Looks the checkboxes up again instead of using the cached fields. Both reach the
            // same child IDs.
            SocialNetworkFlags networksSelected = SocialNetworkFlags.NoNetworksSelected;
            
            // facebook button selected?
            Window window = mModalDialogWindow.GetChildByID((uint)ControlID.kFacebookID, true) as Window;
            Button checkbox = window.GetChildByID((uint)ControlID.kCheckboxID, true) as Button;
            if (checkbox.Selected)
            {
                networksSelected |= SocialNetworkFlags.FacebookSelected;
            }

            // twitter button selected?
            window = mModalDialogWindow.GetChildByID((uint)ControlID.kTwitterID, true) as Window;
            checkbox = window.GetChildByID((uint)ControlID.kCheckboxID, true) as Button;
            if (checkbox.Selected)
            {
                networksSelected |= SocialNetworkFlags.TwitterSelected;
            }

            return networksSelected;
        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Every button other than OK is treated as cancel and clears the result.
            if (eventArgs.ButtonID == (uint)ControlID.kOKButtonID)
            {
                mResult = GetCheckedButtons();
                eventArgs.Handled = true;
                EndDialog((uint)ControlID.kOKButtonID);
            }
            else
            {
                mResult = SocialNetworkFlags.NoNetworksSelected;
                eventArgs.Handled = true;
                EndDialog((uint)ControlID.kCancelButtonID);
            }
        }

        public override void OnTriggerOk()
        {
            Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID) as Button;

            // OnTriggerOk does nothing while OK is disabled, so it cannot confirm with nothing
            // checked. The layout must contain the OK button, as there is no null check.
            if (okButton.Enabled)
            {
                mResult = GetCheckedButtons();
                base.OnTriggerOk();
            }
        }

        public override void OnTriggerCancel()
        {
            // Cleared before the base ends the dialog, so Result reads NoNetworksSelected
            // afterwards.
            mResult = SocialNetworkFlags.NoNetworksSelected;

            base.OnTriggerCancel();
        }

        /// <summary>
        /// With only two targets, forward and backward both toggle between OK and cancel. Any other
        /// SelectedID moves to OK.
        /// </summary>
        public override void OnTriggerForward()
        {
            if (SelectedID == (uint)ControlID.kOKButtonID)
            {
                SelectedID = (uint)ControlID.kCancelButtonID;
            }
            else
            {
                SelectedID = (uint)ControlID.kOKButtonID;
            }
        }

        public override void OnTriggerBackward()
        {
            if (SelectedID == (uint)ControlID.kOKButtonID)
            {
                SelectedID = (uint)ControlID.kCancelButtonID;
            }
            else
            {
                SelectedID = (uint)ControlID.kOKButtonID;
            }
        }
    }
}
