/*
 * Serves as the base for a modal dialog that shares an image: it pauses the simulator while open
 * and offers Facebook and Twitter check buttons plus name, description and thumbnail controls.
 * Subclasses supply every control ID and the accept, cancel and setup handlers. Init binds the
 * controls by ID from the dialog window, hooks accept and cancel to the abstract handlers, and
 * shows or hides each service from the account sharing state. It then runs the setup hooks for
 * whichever text and thumbnail controls exist and centers the window. Check-button clicks flip two
 * flags that subclasses can read through protected properties.
 */
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.UI;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.Dialogs
{
    public abstract class ShareImageDialogBase : ModalDialog
    {
        TextEdit mTextEditName;
        TextEdit mTextEditDescription;
        Button mFacebookButton;
        Button mTwitterButton;
        WindowBase mFacebookIcon;
        WindowBase mTwitterIcon;

        Button mThumbnailImage;
        protected Button ButtonFacebook
        {
            get { return mFacebookButton; }
        }

        protected Button ButtonTwitter
        {
            get { return mTwitterButton; }
        }

        protected TextEdit TextEditName
        {
            get { return mTextEditName; }
        }

        protected TextEdit TextEditDescription
        {
            get { return mTextEditDescription; }
        }

        protected Button ButtonImageThumbnail
        {
            get { return mThumbnailImage; }
        }

        /// <summary>
        /// Starts false and is flipped on every click of the Facebook check button by
        /// OnClickCheckButton, so it counts clicks modulo two rather than reading the button
        /// itself.
        /// </summary>
        protected bool FacebookButtonChecked
        {
            get { return mFacebookButtonChecked; }
        }

        protected bool TwitterButtonChecked
        {
            get { return mTwitterButtonChecked; }
        }

        /// <summary>
        /// Each subclass maps these roles to control IDs in its own layout; Init looks controls up
        /// by these values and OnClickCheckButton compares the sender's ID against the two check
        /// IDs.
        /// </summary>
        protected abstract uint ControlIdButtonAccept { get; }
        protected abstract uint ControlIdButtonCancel { get; }
        protected abstract uint ControlIdFacebookCheck { get; }
        protected abstract uint ControlIdTwitterCheck { get; }
        protected abstract uint ControlIdNameText { get; }
        protected abstract uint ControlIdDescriptionText { get; }
        protected abstract uint ControlIdThumbnailImage { get; }
        protected abstract uint ControlIdFacebookIcon { get; }
        protected abstract uint ControlIdTwitterIcon { get; }

        bool mFacebookButtonChecked = false;
        bool mTwitterButtonChecked = false;

        /// <summary>
        /// Passing PauseMode.PauseSimulator keeps the simulation paused while the dialog is up; no
        /// child controls are bound until Init runs.
        /// </summary>
        public ShareImageDialogBase(string layoutName, int modalDialogExportID)
            : base(layoutName, modalDialogExportID, true, PauseMode.PauseSimulator, null) { }

        protected virtual void Init()
        {
            // Accept is also the initially selected control, so confirming the dialog by default
            // goes through the accept ID.
            OkayID = ControlIdButtonAccept;
            CancelID = ControlIdButtonCancel;
            SelectedID = ControlIdButtonAccept;

            Button button = mModalDialogWindow.GetChildByID(ControlIdButtonAccept, true) as Button;

            if (button != null)
            {
                button.Click += OnClickAcceptButton;
            }

            button = mModalDialogWindow.GetChildByID(ControlIdButtonCancel, true) as Button;

            if (button != null)
            {
                button.Click += OnClickEndButton;
            }

            // The Twitter icon is fetched before the Facebook controls because the Facebook icon
            // is looked up beneath its parent.
            mTwitterButton = mModalDialogWindow.GetChildByID(ControlIdTwitterCheck, true) as Button;
            mTwitterIcon = mModalDialogWindow.GetChildByID(ControlIdTwitterIcon,true);

            if (mTwitterButton != null)
            {
                UpdateButton(mTwitterButton, mTwitterIcon, SharingService.Twitter);
                mTwitterButton.Click += OnClickCheckButton;
            }

            mFacebookButton = mModalDialogWindow.GetChildByID(ControlIdFacebookCheck,true) as Button;
            if (mTwitterIcon != null)
            {
                // The Facebook icon is searched only under the Twitter icon's parent, so it stays
                // null when no Twitter icon exists and UpdateButton then leaves it alone.
                mFacebookIcon = mTwitterIcon.Parent.GetChildByID(ControlIdFacebookIcon, true);
            }

            if (mFacebookButton != null)
            {
                UpdateButton(mFacebookButton, mFacebookIcon, SharingService.Facebook);
                mFacebookButton.Click += OnClickCheckButton;
            }
            // The check buttons' shared container is hidden when neither service is shown, for
            // example when both account states are 0, and shown again otherwise.
            if (!mFacebookButton.Visible && !mTwitterButton.Visible)
            {
                mFacebookButton.Parent.Visible = false;
            }
            else
            {
                mFacebookButton.Parent.Visible = true;
            }
            // Each setup hook below runs only when its control exists in the layout, so subclasses
            // can omit the name, description or thumbnail.
            mTextEditName = mModalDialogWindow.GetChildByID(ControlIdNameText, true) as TextEdit;

            if (mTextEditName != null)
            {
                InitNameText();
            }

            mTextEditDescription = mModalDialogWindow.GetChildByID(ControlIdDescriptionText, true) as TextEdit;
            if (mTextEditDescription != null)
            {     
                InitDescriptionText();
            }

            mThumbnailImage = mModalDialogWindow.GetChildByID(ControlIdThumbnailImage, true) as Button;
            if (mThumbnailImage != null)
            {
                InitImageThumbnail();
            }

            // Centering comes last, after every visibility change above has been applied.
            mModalDialogWindow.CenterInParent();
        }

        /// <summary>
        /// Re-reads both account sharing states and reapplies them to the buttons and icons, for
        /// use after the online settings change while the dialog is open.
        /// </summary>
        protected virtual void UpdateOnlineInformation()
		{
			UpdateButton(mFacebookButton, mFacebookIcon, SharingService.Facebook);
            UpdateButton(mTwitterButton, mTwitterIcon, SharingService.Twitter); 
		}

        protected virtual void UpdateButton(Button button, WindowBase icon, SharingService service)
        {
            // Starts at 1, so a service other than Facebook or Twitter is treated as available and
            // made visible.
            int state = 1;

            if (service == SharingService.Facebook)
            {
                state = SocialFeatures.Accounts.GetShareToFB();
            }
            else if (service == SharingService.Twitter)
            {
                state = SocialFeatures.Accounts.GetShareToTwitter();
            }

            // State 1 shows the button and icon and 0 hides them; any other value returned by the
            // account query leaves their current visibility unchanged.
            if (state == 1)
            {
                if (button != null)
                {
                    button.Visible = true;
                }
                if (icon != null)
                {
                    icon.Visible = true;
                }
            }
            else if (state == 0)
            {
                if (button != null)
                {
                    button.Visible = false;
                }
                if (icon != null)
                {
                    icon.Visible = false;
                }
            }
        }

        /// <summary>
        /// One handler serves both check buttons and picks the flag by the sender's ID; a click
        /// from any other ID changes nothing but is still marked handled.
        /// </summary>
        protected virtual void OnClickCheckButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            uint id = sender.ID;
            if (id == ControlIdFacebookCheck)
            {
                mFacebookButtonChecked = !mFacebookButtonChecked;
            }
            else if (id == ControlIdTwitterCheck)
            {
                mTwitterButtonChecked = !mTwitterButtonChecked;
            }
            eventArgs.Handled = true;
        }
        protected abstract void OnClickAcceptButton(WindowBase sender, UIButtonClickEventArgs eventArgs);
        protected abstract void OnClickEndButton(WindowBase sender, UIButtonClickEventArgs eventArgs);
        protected abstract void InitNameText();
        protected abstract void InitDescriptionText();
        protected abstract void InitImageThumbnail();
    }
}
