/*
 * Runs a modal dialog that makes the player give the Sim being created a first name before going
 * on. Show builds the dialog, blocks in StartModal until the player ends it, and returns whether
 * the name was accepted; the static sDialog stops a second copy from opening meanwhile. The text
 * field writes into the shared CAS model on every change or accept. After each edit, the Accept
 * button and the glow are recomputed from the model. Cancelling puts back the first name captured
 * at construction and turns quitting back on through CASExitLoadScreen.DisableQuit.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.CAS.CAB
{
    public class CABRequiredItemsDialog : ModalDialog
    {
        /// <summary>
        /// IDs of the child windows looked up in the layout named by kLayoutName.
        /// </summary>
        private enum ControlIDs : uint
        {
            InvalidCharacterWindow      = 16,
            AcceptButton                = 32,
            CancelButton                = 33,
            FirstNameGlow               = 256,
            RandomizeNameButton         = 260,
            NamesWindow                 = 0x06000000,
            FirstNameTextEdit           = 0x06000001
        }

        protected const string kLayoutName = "CABRequiredItemsDialog";

        const int kWinExportID = 1;
        /// <summary>
        /// Set only while Show is running. A non-null value makes another Show call return false
        /// without opening a dialog.
        /// </summary>
        internal static CABRequiredItemsDialog sDialog;
        /// <summary>
        /// Model first name taken at construction. It is written back to the model when the dialog
        /// is cancelled.
        /// </summary>
        string mOriginalFirstName;
        
        private WindowBase mNamesWindow = null;
        private TextEdit mFirstNameTextEdit = null;
        private WindowBase mInvalidCharacterWindow = null;
        private WindowBase mFirstNameGlow = null;
        private Button mAcceptButton = null;
        private Button mCancelButton = null;
        /// <summary>
        /// Filled in by OnEnd and read by Show after StartModal returns.
        /// </summary>
        private bool mResult = false;

        /// <summary>
        /// Returns false without showing anything when modal dialogs are disabled or this dialog is
        /// already up. StartModal blocks until OnEnd accepts an end request, so Result is read only
        /// after the player has finished.
        /// </summary>
        public static bool Show()
        {
            bool result = false;
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new CABRequiredItemsDialog();
                sDialog.mEnableBackgroundDarkening = false;
                sDialog.StartModal();
                result = sDialog.Result;
                // Clearing the static lets the next call open a fresh dialog.
                sDialog = null;
            }            
            return result;
        }

        /// <summary>
        /// True when the Sim's first name is null or empty, meaning this dialog has to be shown. A
        /// name of only spaces counts as present here.
        /// </summary>
        public static bool ShouldShow(ISimDescription simDesc)
        {
            string firstName = simDesc.FirstName;

            return String.IsNullOrEmpty(firstName);
        }

        public bool Result
        {
            get { return mResult; }
        }
       
        /// <summary>
        /// Wires the buttons, then snapshots the model's first name before InitName and the state
        /// updates read it.
        /// </summary>
        public CABRequiredItemsDialog()
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator)
        {
            // With no dialog window loaded, the constructor stops here and every control field
            // stays null.
            if (mModalDialogWindow == null)
            {
                return;
            }
            mModalDialogWindow.CenterInParent();

            mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.AcceptButton, true) as Button;
            mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptButtonClick);

            mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);
            
            mFirstNameGlow = mModalDialogWindow.GetChildByID((uint)ControlIDs.FirstNameGlow, true);

            Button randomizeNameButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.RandomizeNameButton, true) as Button;
            randomizeNameButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeNameClick);
            
            ICASModel model = Responder.Instance.CASModel;
            // Taken before any edit so that a cancel can undo typing, since each keystroke already
            // changes the model.
            mOriginalFirstName = model.FirstName;      
            
            InitName();
            UpdateAcceptButtonState();
            UpdateGlowStates();
        }

        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // End ID 1 means accept and 0 means cancel; OnEnd decides what each one does.
            EndDialog(1);
            args.Handled = true;
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            EndDialog(0);
            args.Handled = true;
        }

        private void Cleanup()
        {
        }

        /// <summary>
        /// Returning false keeps the modal loop running. Accept (ID 1) ends the dialog only when
        /// the Accept button is enabled, which is when the model has a non-empty first name;
        /// otherwise the dialog stays open. Any other ID restores the original name, reports false
        /// and ends.
        /// </summary>
        protected override bool OnEnd(uint endId)
        {       
            bool done = false;
            if (endId == 1)
            {                
                mResult = mAcceptButton.Enabled;
                done = mResult;
            }
            else
            {
                ICASModel model = Responder.Instance.CASModel;
                model.FirstName = mOriginalFirstName;
                mResult = false;
                done = true;
                // Re-enables quitting in the HUD through the DisableQuit setter.
                CASExitLoadScreen.DisableQuit = false;
            }

            if (done)
            {
                Cleanup();
            }
            return done;
        }

        /// <summary>
        /// The glow shows only when the first name is empty and the text field does not hold
        /// keyboard focus, so it goes away as soon as the field gets focus.
        /// </summary>
        private void UpdateGlowStates()
        {
            ICASModel model = Responder.Instance.CASModel;
            WindowBase focusWin = UIManager.GetFocus(InputContext.kICKeyboard);
            mFirstNameGlow.Visible = ((focusWin != mFirstNameTextEdit) && (String.IsNullOrEmpty(model.FirstName)));
        }

        /// <summary>
        /// Accept is enabled exactly when the model's first name is non-empty, and OnEnd relies on
        /// this flag.
        /// </summary>
        private void UpdateAcceptButtonState()
        {
            ICASModel model = Responder.Instance.CASModel;
            string firstName = model.FirstName;

            bool hasFirstName = !(String.IsNullOrEmpty(firstName));

            mAcceptButton.Enabled = hasFirstName;
        }
           
        /// <summary>
        /// Looks up the name controls and caps input at the game's maximum name length. Then it
        /// loads the model's current name into the field and hooks up the focus and editing events.
        /// </summary>
        private void InitName()
        {
            mNamesWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.NamesWindow, true);
            mFirstNameTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.FirstNameTextEdit, true) as TextEdit;            
            mInvalidCharacterWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.InvalidCharacterWindow, true) as WindowBase;

            uint maxNameLength = (uint)CASBasics.GetMaxNameLength();
            mFirstNameTextEdit.MaxTextLength = maxNameLength;

            ICASModel model = Responder.Instance.CASModel;

            SetupTextEdit(mFirstNameTextEdit, model.FirstName);

            mFirstNameTextEdit.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnNameTextEditFocusChanged);
            mFirstNameTextEdit.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnNameTextEditFocusChanged);
            
            mFirstNameTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnNameTextEditAccept);
            mFirstNameTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnNameTextEditChange);
            mFirstNameTextEdit.TextEditTab += new UIEventHandler<UIEventArgs>(OnNameTextEditTab);
            mFirstNameTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnNameTextEditValidate);
        }

        /// <summary>
        /// A non-empty starting value unlocks the field at once and shows that value. A null or
        /// empty one only hooks the first mouse press, which unlocks the field later.
        /// </summary>
        private void SetupTextEdit(TextEdit textEdit, string startingValue)
        {
            if ((startingValue != String.Empty) && (startingValue != null))
            {
                // Called before Caption is set, because the unlock step clears the caption.
                OnTextEditFirstMouseDown(textEdit, null);
                textEdit.Caption = startingValue;
            }
            else
            {
                textEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            }
        }

        /// <summary>
        /// Acts only on a disabled TextEdit. It enables the field, clears its text, switches its
        /// text style, gives it keyboard focus and unhooks itself so later presses do nothing
        /// extra. On an enabled field it does nothing.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit textEdit = sender as TextEdit;

            if ((textEdit != null) && (textEdit.Enabled == false))
            {
                textEdit.Enabled = true;
                textEdit.Caption = String.Empty;
                textEdit.TextStyle = 0x06300002;
                UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
                // Removing a newly created delegate works because delegate equality compares
                // target and method.
                textEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            }
        }

        /// <summary>
        /// Only keyboard focus changes matter, since UpdateGlowStates compares against the keyboard
        /// focus window.
        /// </summary>
        private void OnNameTextEditFocusChanged(WindowBase sender, UIFocusChangeEventArgs args)
        {
            if (args.InputContext == InputContext.kICKeyboard)
            {
                UpdateGlowStates();
            }
        }

        /// <summary>
        /// Copies every change into the model at once so that Accept and the glow follow the live
        /// text. Text from any field whose ID is not the first-name field goes to the last name.
        /// </summary>
        private void OnNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            ICASModel model = Responder.Instance.CASModel;
            if (sender.ID == (uint)ControlIDs.FirstNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }
                                    
            UpdateAcceptButtonState();
            UpdateGlowStates();
        }

        private void OnNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            // Trimming on accept turns a name made only of spaces into an empty one, which
            // disables Accept again.
            sender.Caption = sender.Caption.Trim();

            ICASModel model = Responder.Instance.CASModel;
            if (sender.ID == (uint)ControlIDs.FirstNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }
            
            UpdateAcceptButtonState();
            UpdateGlowStates();
        }

        private void OnNameTextEditTab(WindowBase sender, UIEventArgs args)
        {
        }

        /// <summary>
        /// Refuses any proposed change that the name check rejects. The invalid-character window
        /// stays visible until a change passes.
        /// </summary>
        private void OnNameTextEditValidate(WindowBase sender, UITextValidateEventArgs args)
        {
            args.TextValidated = CASController.IsNameValid(args.TextChange);
            mInvalidCharacterWindow.Visible = !args.TextValidated;
            args.Handled = true;
        }

        private void OnRandomizeNameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Unlocks the field the same way a first click would, before its caption is replaced.
            if (mFirstNameTextEdit.Enabled == false)
            {
                OnTextEditFirstMouseDown(mFirstNameTextEdit, null);
            }

            ICASModel model = Responder.Instance.CASModel;
            model.RandomizeName();

            // invoke to update zodiac and age info since these
            // are not directly set in ICASModel
            CASController.Singleton.OnSimFirstNameChanged.Invoke(model.FirstName, model.LastName, model.Age, model.Gender, model.Zodiac.ToString());

            // Shows the new random name in the field. The field is already enabled at this point,
            // so only the caption changes.
            SetupTextEdit(mFirstNameTextEdit, model.FirstName);           
        }
    }
}
