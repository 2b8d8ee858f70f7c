/*
 * Shows a modal picker where the player chooses the age (baby, toddler or child) and the gender of
 * a sim to adopt, and returns the choice as an AdoptReturnStructure. Show builds the dialog, runs
 * it modally and reads Result after StartModal returns. The constructor wires the radio buttons to
 * handlers that record the current age and gender in fields and switch the matching preview
 * images. Only an OK ending copies those fields into mResult, so any other ending, or disabled
 * modal dialogs, yields a cancelled result.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Runtime.CompilerServices;

namespace Sims3.UI
{
    /// <summary>
    /// Result of the picker; callers should test mCancelled first, because mIsFemale and mAge hold
    /// fixed defaults when the dialog was cancelled.
    /// </summary>
    public struct AdoptReturnStructure
    {
        public bool mCancelled;
        public bool mIsFemale;
        public CASAgeGenderFlags mAge;

        /// <summary>
        /// Builds a confirmed choice with mCancelled false.
        /// </summary>
        public AdoptReturnStructure(bool female, CASAgeGenderFlags age)
        {
            mCancelled = false;
            mIsFemale = female;
            mAge = age;
        }

        /// <summary>
        /// Used for the cancelled default; female and Baby are filled in only so the fields hold
        /// defined values, not as a real selection.
        /// </summary>
        public AdoptReturnStructure(bool cancelled)
        {
            mCancelled = cancelled;
            mIsFemale = true;
            mAge = CASAgeGenderFlags.Baby;
        }
    }

    public class AdoptionDialog : ModalDialog
    {
        /// <summary>
        /// Child control IDs in the layout. Implicit members count up from the previous explicit
        /// value: the radios are 2 to 6, the images 18 to 22 and Cancel is 33. Inserting a member
        /// shifts every later implicit ID.
        /// </summary>
        private enum ControlIDs : int
        {
            MessageTextID = 1,

            RadioBtnBaby,
            RadioBtnToddler,
            RadioBtnChild,

            RadioBtnMale,
            RadioBtnFemale,

            ImageBaby = 18,
            ImageToddler,
            ImageChild,

            ImageMale,
            ImageFemale,

            ButtonOkID = 32,
            ButtonCancelID,
        }

        private const string kLayoutName = "AdoptionPickerDialog";
        private const int kWinExportID = 1;

        /// <summary>
        /// Preview images, one per age and gender; the click handlers keep exactly one age image
        /// and one gender image visible.
        /// </summary>
        private WindowBase mBabyImageWindow;
        private WindowBase mToddlerImageWindow;
        private WindowBase mChildImageWindow;

        private WindowBase mMaleImageWindow;
        private WindowBase mFemaleImageWindow;

        /// <summary>
        /// Starts false, so pressing OK without touching the gender radios yields a male choice,
        /// while the age starts at Baby.
        /// </summary>
        private bool mbIsFemale;

        /// <summary>
        /// Shows the adoption dialog
        /// </summary>
        /// <param name="promptText">The text displayed in the dialog</param>
        /// <returns>The chosen gender and age, or a cancelled result</returns>
        public static AdoptReturnStructure Show(string promptText)
        {
            // With modal dialogs turned off, no window is built and the caller gets a cancelled
            // result at once.
            if (ModalDialog.EnableModalDialogs == false)
            {
                return new AdoptReturnStructure(true); // cancelled
            }

            // StartModal blocks until the dialog ends, and Result is read before the using block
            // disposes the dialog.
            using (AdoptionDialog dlg = new AdoptionDialog(promptText))
            {
                dlg.StartModal();
                return dlg.Result;
            }
        }

        public AdoptReturnStructure Result
        {
            get
            {
                return mResult;
            }
        }

        private CASAgeGenderFlags mCurrentAge = CASAgeGenderFlags.Baby;
        /// <summary>
        /// Stays cancelled unless OnEnd receives the OK ID.
        /// </summary>
        private AdoptReturnStructure mResult = new AdoptReturnStructure(true);

        protected AdoptionDialog(string promptText) : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator)
        {
            // All wiring depends on the layout window having loaded; without it no handlers exist
            // and Result stays cancelled.
            if (mModalDialogWindow != null)
            {
                // Set text
                Text messageText = mModalDialogWindow.GetChildByID((uint)ControlIDs.MessageTextID, false) as Text;
                if (messageText != null)
                {
                    // Get the default height of the message text.
                    float messageMinHeight = messageText.Area.Height;

                    messageText.Caption = promptText;
                    messageText.AutoSize(true);

                    // Check to see if the new body text height is larger.
                    if (messageText.Area.Height > messageMinHeight)
                    {
                        Rect modalArea = mModalDialogWindow.Area;
                        modalArea.Height += (messageText.Area.Height - messageMinHeight);
                        mModalDialogWindow.Area = modalArea;
                    }
                }

                // Handle buttons
                Button button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOkID, false) as Button;
                if (button != null)
                {
                    button.Click += OnButtonClick;
                }

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancelID, false) as Button;
                if (button != null)
                {
                    button.Click += OnButtonClick;
                }


                // Handle groups
                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RadioBtnBaby, true) as Button;
                if (button != null)
                {
                    button.Click += OnAgeClicked;
                }

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RadioBtnToddler, true) as Button;
                if (button != null)
                {
                    button.Click += OnAgeClicked;
                }

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RadioBtnChild, true) as Button;
                if (button != null)
                {
                    button.Click += OnAgeClicked;
                }

                // Both gender radios feed OnGenderClicked.
                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RadioBtnMale, true) as Button;
                if (button != null)
                {
                    button.Click += OnGenderClicked;
                }

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RadioBtnFemale, true) as Button;
                if (button != null)
                {
                    button.Click += OnGenderClicked;
                }

                mBabyImageWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ImageBaby, false);
                mToddlerImageWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ImageToddler, false);
                mChildImageWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ImageChild, false);

                mMaleImageWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ImageMale, false);
                mFemaleImageWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ImageFemale, false);

                // Centring comes after the height change, so the grown dialog is the one that gets
                // centred.
                mModalDialogWindow.CenterInParent();

                // Tells the base dialog which IDs mean accept and cancel, and makes OK the
                // initially selected control.
                OkayID = (uint)ControlIDs.ButtonOkID;
                CancelID = (uint)ControlIDs.ButtonCancelID;
                SelectedID = (uint)ControlIDs.ButtonOkID;
            }
        }

        /// <summary>
        /// Shows only the preview for the clicked age and records that age; a sender with any other
        /// ID changes nothing.
        /// </summary>
        void OnAgeClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            switch(sender.ID)
            {
                case (uint)ControlIDs.RadioBtnBaby:
                {
                    mBabyImageWindow.Visible = true;
                    mToddlerImageWindow.Visible = false;
                    mChildImageWindow.Visible = false;
                    mCurrentAge = CASAgeGenderFlags.Baby;
                    break;
                }
                case (uint)ControlIDs.RadioBtnToddler:
                {
                    mBabyImageWindow.Visible = false;
                    mToddlerImageWindow.Visible = true;
                    mChildImageWindow.Visible = false;
                    mCurrentAge = CASAgeGenderFlags.Toddler;
                    break;
                }
                case (uint)ControlIDs.RadioBtnChild:
                {
                    mBabyImageWindow.Visible = false;
                    mToddlerImageWindow.Visible = false;
                    mChildImageWindow.Visible = true;
                    mCurrentAge = CASAgeGenderFlags.Child;
                    break;
                }
            }
        }

        void OnGenderClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Any sender other than the male radio is treated as female.
            if ( sender.ID == (uint)ControlIDs.RadioBtnMale)
            {
                mMaleImageWindow.Visible = true;
                mFemaleImageWindow.Visible = false;
                mbIsFemale = false;
            }
            else
            {
                mMaleImageWindow.Visible = false;
                mFemaleImageWindow.Visible = true;
                mbIsFemale = true;
            }

        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Marks the click as handled and ends the dialog with the clicked button's ID, the
            // value OnEnd then inspects.
            eventArgs.Handled = true;
            EndDialog(eventArgs.ButtonID);
        }

        /// <summary>
        /// Accepts every end request; only the OK ID stores the chosen gender and age, so Cancel
        /// leaves the cancelled default in place.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {   
            if(controlID == (uint)ControlIDs.ButtonOkID)
            {
                mResult = new AdoptReturnStructure(mbIsFemale , mCurrentAge);
            }

            return true;
        }
    }
}
