/*
 * Shows a modal dialog with a title, three prompts and three text boxes, and returns the three
 * strings the user typed. The static Show builds the dialog, runs StartModal, and reads Result
 * once the dialog has ended. The constructor resizes the window around the text it is given, fills
 * the boxes, and hooks up the event handlers. The handlers keep the OK button's enabled state in
 * step with validation. OnEnd then copies the enabled boxes into mResult when the dialog ends with
 * the OK button's ID.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class ThreeStringInputDialog : ModalDialog
    {
        /// <summary>
        /// Number makes the constructor attach TextValidateNumeric to every box; None attaches
        /// TextValidateBasic.
        /// </summary>
        public enum Validation
        {
            None = 0,
            Number = 1
        };

        /// <summary>
        /// Values 0 to 2 are used directly as indices into promptText, defaultEntryText and
        /// mResult.
        /// </summary>
        public enum InputBox
        {
            Entry1,
            Entry2,
            Entry3,
        };

        // The following values map to the Control IDs
        // defined in the layout.
        private enum ControlID : uint
        {
            kPromptTextID = 0x00000001,
            kInputTextEditID = 0x00000002,

            kPromptText2ID = 0x00000003,
            kInputTextEdit2ID = 0x00000004,

            kPromptText3ID = 0x00000005,
            kInputTextEdit3ID = 0x00000006,

            kOKButtonID = 0x00000007,
            kCancelButtonID = 0x00000008,

            kTitleTextID = 0x00000009,

            kInputTextBGID = 0x0000000A,
            kInputText2BGID = 0x0000000B,
            kInputText3BGID = 0x0000000C,

            kInputAreaBG = 0x0000000D,
        }

        /// <summary>
        /// Any maxLength of zero or less, including this value, leaves each box's maximum length as
        /// the layout defines it.
        /// </summary>
        const int kUseDefaultMax = -1;

        // Name of default modal dialog layout to use
        private const string kLayoutName = "ThreeStringInputDialog";
        private const int kWinExportID = 0x1000;                            // 4096

        /// <summary>
        /// Found with a non-recursive child lookup; the validators and OnTriggerControl read and
        /// change its Enabled state.
        /// </summary>
        private Button mOkButton = null;
        private Button mCancelButton = null;

        public static string[] Show(string titleText, string[] promptText, string[] defaultEntryText, bool numbersOnly)
        {
            // Position (-1, -1) makes the constructor center the window, and the dialog pauses the
            // simulator.
            return Show(titleText, promptText, defaultEntryText, kUseDefaultMax, new Vector2(-1, -1), numbersOnly ? Validation.Number : Validation.None, PauseMode.PauseSimulator, false);
        }

        /// <summary>
        /// When modal dialogs are disabled and forceShowDialog is false, the caller gets back its
        /// own defaultEntryText array, not a new one. promptText and defaultEntryText need at least
        /// three elements each, one per InputBox value.
        /// </summary>
        public static string[] Show(string titleText, string[] promptText, string[] defaultEntryText, int maxLength, Vector2 position, Validation validation, PauseMode pauseMode, bool forceShowDialog)
        {
            if (ModalDialog.EnableModalDialogs || forceShowDialog)
            {
                using (ThreeStringInputDialog dialog =
                    new ThreeStringInputDialog(titleText, promptText, defaultEntryText, maxLength, position, validation, pauseMode))
                {
                    dialog.StartModal();
                    return dialog.Result;
                }
            }
            else
            {
                return defaultEntryText;
            }
        }

        /// <summary>
        /// Stays as three empty strings unless OnEnd copies text in, so Cancel or a box never
        /// enabled yields string.Empty.
        /// </summary>
        private string[] mResult = new string[] { string.Empty, string.Empty, string.Empty };

        public ThreeStringInputDialog(string titleText, string[] promptText, string[] defaultEntryText, int maxLength, Vector2 position, Validation validation, PauseMode pauseMode)
            : base(kLayoutName, kWinExportID, true, pauseMode, null)
        {
            if (this.mModalDialogWindow != null)
            {
                float fOriginalHeight = 0f;

                Rect area = mModalDialogWindow.Area;

                // translate the title text and size the text box
                Text title = this.mModalDialogWindow.GetChildByID((uint)ControlID.kTitleTextID, true) as Text;
                if (title != null)
                {
                    fOriginalHeight = title.Area.Height;
                    title.Caption = titleText;
                    title.AutoSize(true);
                    // Only growth is handled. If the title grows from 20 to 35, the input area's
                    // top moves down 15 and the window becomes 15 taller.
                    if (title.Area.Height > fOriginalHeight)
                    {
                        WindowBase areaWindow = this.mModalDialogWindow.GetChildByID((uint)ControlID.kInputAreaBG, true);
                        if (areaWindow != null)
                            areaWindow.Area = new Rect(new Vector2(areaWindow.Area.TopLeft.x, areaWindow.Area.TopLeft.y + (title.Area.Height - fOriginalHeight)), areaWindow.Area.BottomRight);
                        area.Height += title.Area.Height - fOriginalHeight;
                        this.mModalDialogWindow.Area = area;
                    }
                }

                uint promptControlID;
                uint entryControlID;

                // Enum.GetValues yields 0, 1 and 2, and each value picks its prompt and text box
                // control IDs in the switch below.
                foreach (int i in Enum.GetValues(typeof(InputBox)))
                {
                    promptControlID = 0;
                    entryControlID = 0;
                    switch ((InputBox)i)
                    {
                        case InputBox.Entry1:
                            {
                                promptControlID = (uint)ControlID.kPromptTextID;
                                entryControlID = (uint)ControlID.kInputTextEditID;
                            }
                            break;

                        case InputBox.Entry2:
                            {
                                promptControlID = (uint)ControlID.kPromptText2ID;
                                entryControlID = (uint)ControlID.kInputTextEdit2ID;
                            }
                            break;

                        case InputBox.Entry3:
                            {
                                promptControlID = (uint)ControlID.kPromptText3ID;
                                entryControlID = (uint)ControlID.kInputTextEdit3ID;
                            }
                            break;
                    }
                    // translate the prompt text and size the text box
                    Text info = this.mModalDialogWindow.GetChildByID(promptControlID, true) as Text;
                    if (info != null)
                    {
                        fOriginalHeight = info.Area.Height;
                        info.Caption = promptText[i];
                        info.AutoSize(true);
                        // A taller prompt adds its extra height to the window. A prompt that
                        // shrank or stayed the same gets its original layout height back, so the
                        // layout below it does not shift.
                        if (info.Area.Height > fOriginalHeight)
                        {
                            area = this.mModalDialogWindow.Area;
                            area.Height += info.Area.Height - fOriginalHeight;
                            this.mModalDialogWindow.Area = area;
                        }
                        else
                        {
                            info.Area = new Rect(info.Area.TopLeft, new Vector2(info.Area.BottomRight.x, info.Area.TopLeft.y + fOriginalHeight));
                        }
                    }

                    // set the max length of the text box if they passed in an override length
                    TextEdit inputBox = this.mModalDialogWindow.GetChildByID(entryControlID, true) as TextEdit;
                    if (maxLength > 0)
                    {
                        inputBox.MaxTextLength = (uint)maxLength;
                    }

                    // test using default entry
                    if (inputBox != null)
                    {
                        // A non-empty default is shown at once. The handler is called with null
                        // event args, so it only enables and restyles the box and leaves the
                        // caption and subscriptions alone.
                        if (defaultEntryText[i] != "")
                        {
                            inputBox.Caption = defaultEntryText[i];
                            inputBox.AnchorIndex = 0;
                            this.OnTextEditFirstMouseDown(inputBox, null);
                        }
                        else
                        {
                            // An empty box waits for the first click or first keystroke. Whichever
                            // comes first unsubscribes both handlers, so a later click cannot wipe
                            // typed text.
                            inputBox.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnTextEditFirstMouseDown);
                            inputBox.TextChange += new UIEventHandler<UITextChangeEventArgs>(this.OnTextChange);
                        }
                    }

                    if (validation == Validation.Number)
                    {
                        inputBox.TextValidate += new UIEventHandler<UITextValidateEventArgs>(TextValidateNumeric);
                    }
                    else
                    {
                        inputBox.TextValidate += new UIEventHandler<UITextValidateEventArgs>(TextValidateBasic);
                    }
                }

                // The window is centered only when both coordinates are negative; (-1, 5) places
                // its top-left at x = -1, y = 5.
                if (position.x < 0 && position.y < 0)
                {
                    this.mModalDialogWindow.CenterInParent();
                }
                else
                {
                    // Width and height come from area, which holds the window's area after any
                    // title or prompt growth, so moving keeps the resized size.
                    float width = area.BottomRight.x - area.TopLeft.x;
                    float height = area.BottomRight.y - area.TopLeft.y;
                    float left = position.x;
                    float top = position.y;
                    area.Set(left, top, left + width, top + height);
                    this.mModalDialogWindow.Area = area;
                }

                this.mOkButton = this.mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
                if (this.mOkButton != null)
                {
                    this.mOkButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonClick);
                }
                
                this.mCancelButton = this.mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
                if (this.mCancelButton != null)
                {
                    this.mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonClick);
                }

                // Closing the window is treated as Cancel.
                this.mModalDialogWindow.CloseButtonPressed += new UIEventHandler<UIDialogFinishedEventArgs>(this.OnCloseButtonClick);

                this.CancelID = (uint)ControlID.kCancelButtonID;
                // OnTick removes itself after one run, so this only sets the initial focus.
                this.mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(this.OnTick);

                this.OkayID = (uint)ControlID.kOKButtonID;
                // Keyboard selection starts on the first text box.
                this.SelectedID = (uint)ControlID.kInputTextEditID;
            }
        }

        /// <summary>
        /// Handles the first keystroke in a box that started empty. It restyles the box and drops
        /// both first-use handlers, so a later click will not clear what was typed.
        /// </summary>
        private void OnTextChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            TextEdit edit = sender as TextEdit;
            if (edit != null)
            {
                // Remove the italic style
                edit.TextStyle = 0x062EAD03;
                edit.MouseDown -= this.OnTextEditFirstMouseDown;
                edit.TextChange -= this.OnTextChange;
            }
        }

        /// <summary>
        /// Rejects any non-empty change that int.TryParse cannot read. For example, "12" and "-5"
        /// pass and "1a" is refused. An empty change passes here but disables OK.
        /// </summary>
        private void TextValidateNumeric(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            int result;
            if (eventArgs.TextChange.Length != 0)
            {
                if (!int.TryParse(eventArgs.TextChange, out result))
                {
                    eventArgs.TextValidated = false;
                }
            }

            // Each of the three boxes writes this same flag, so the box validated most recently
            // decides whether OK can be pressed.
            this.mOkButton.Enabled = (eventArgs.TextChange.Length != 0);
        }

        private void TextValidateBasic(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            this.mOkButton.Enabled = (eventArgs.TextChange.Length != 0);
        }

        /// <summary>
        /// Runs on the first tick after the window exists. It focuses the first box and puts the
        /// caret at the end of its caption; for a default of "Bob" the cursor index is 3.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            // Move the text cursor to the end and give it focus
            TextEdit textWin = this.mModalDialogWindow.GetChildByID((uint)ControlID.kInputTextEditID, true) as TextEdit;
            if (textWin != null)
            {
                uint customText = (uint)textWin.Caption.Length;
                textWin.AnchorIndex = 0;
                textWin.CursorIndex = customText;
                UIManager.SetFocus(InputContext.kICKeyboard, textWin);
                textWin.HideCaret = false;
            }
            this.mModalDialogWindow.Tick -= this.OnTick;
        }

        /// <summary>
        /// Enables the box so OnEnd will read it. With real mouse args, which means a first click
        /// on a box that started empty, it clears the caption, focuses the box, and unsubscribes
        /// both first-use handlers.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit edit = sender as TextEdit;
            if (edit != null)
            {
                edit.Enabled = true;

                // Note remove italic style
                edit.TextStyle = 0x062EAD03;

                // Mouse down has gone through, no need to listen for text change anymore
                if (eventArgs != null)
                {
                    edit.TextChange -= this.OnTextChange;
                    edit.Caption = string.Empty;
                    UIManager.SetFocus(InputContext.kICKeyboard, edit);
                    edit.MouseDown -= this.OnTextEditFirstMouseDown;
                }
            }
        }

        public string[] Result
        {
            get { return mResult; }
        }

        private void OnCloseButtonClick(WindowBase sender, UIDialogFinishedEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog((uint)ControlID.kCancelButtonID);
        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // sender.ID is the OK or Cancel button's control ID, and OnEnd compares it with the OK
            // ID.
            EndDialog(sender.ID);
        }

        /// <summary>
        /// Moves the selection forward through the cycle OK, Cancel, Entry1, Entry2, Entry3 and
        /// back to OK. Any other selected ID is left unchanged.
        /// </summary>
        public override void OnTriggerForward()
        {
            switch ((ControlID)SelectedID)
            {
                case ControlID.kOKButtonID:
                    SelectedID = (uint)ControlID.kCancelButtonID;
                    break;

                case ControlID.kCancelButtonID:
                    SelectedID = (uint)ControlID.kInputTextEditID;
                    break;

                case ControlID.kInputTextEditID:
                    SelectedID = (uint)ControlID.kInputTextEdit2ID;
                    break;

                case ControlID.kInputTextEdit2ID:
                    SelectedID = (uint)ControlID.kInputTextEdit3ID;
                    break;

                case ControlID.kInputTextEdit3ID:
                    SelectedID = (uint)ControlID.kOKButtonID;
                    break;
            }
        }

        /// <summary>
        /// Walks the same cycle as OnTriggerForward in reverse.
        /// </summary>
        public override void OnTriggerBackward()
        {
            switch ((ControlID)SelectedID)
            {
                case ControlID.kOKButtonID:
                    SelectedID = (uint)ControlID.kInputTextEdit3ID;
                    break;

                case ControlID.kCancelButtonID:
                    SelectedID = (uint)ControlID.kOKButtonID;
                    break;

                case ControlID.kInputTextEditID:
                    SelectedID = (uint)ControlID.kCancelButtonID;
                    break;

                case ControlID.kInputTextEdit2ID:
                    SelectedID = (uint)ControlID.kInputTextEditID;
                    break;

                case ControlID.kInputTextEdit3ID:
                    SelectedID = (uint)ControlID.kInputTextEdit2ID;
                    break;
            }
        }

        /// <summary>
        /// Triggering any of the three text boxes ends the dialog as OK, but only while validation
        /// has OK enabled; otherwise nothing happens.
        /// </summary>
        public override void OnTriggerControl(uint controlID)
        {
            switch (controlID)
            {
                case (uint)(ControlID.kInputTextEditID):
                case (uint)(ControlID.kInputTextEdit2ID):
                case (uint)(ControlID.kInputTextEdit3ID):
                    if (this.mOkButton.Enabled)
                    {
                        EndDialog((uint)(ControlID.kOKButtonID));
                    }
                    break;
            }
        }

        protected override bool OnEnd(uint buttonID)
        {
            // 7 is kOKButtonID, and 2, 4 and 6 below are the three text box IDs. Any other button
            // ID leaves mResult unchanged.
            if (buttonID == 7)
            {
                // get the entered text from the control and return it to the caller

                TextEdit edit = this.mModalDialogWindow.GetChildByID(2, true) as TextEdit;

                // A box is read only if it is enabled. This class enables a box only in
                // OnTextEditFirstMouseDown, which runs for boxes that had a default or that were
                // clicked.
                if (edit != null && edit.Enabled)
                {
                    mResult[(int)InputBox.Entry1] = edit.Caption;
                }

                edit = this.mModalDialogWindow.GetChildByID(4, true) as TextEdit;
                if (edit != null && edit.Enabled)
                {
                    mResult[(int)InputBox.Entry2] = edit.Caption;
                }

                edit = this.mModalDialogWindow.GetChildByID(6, true) as TextEdit;
                if (edit != null && edit.Enabled)
                {
                    mResult[(int)InputBox.Entry3] = edit.Caption;
                }
            }

            // return true to allow the dialog to close
            return true;
        }
    }
}
