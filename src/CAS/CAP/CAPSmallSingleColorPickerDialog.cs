/*
 * A modal picker for a single color. The static Show methods create the dialog, run it with
 * StartModal, read Result once StartModal returns, then dispose it. The constructor finds the
 * layout's controls by ID, wires their handlers and fills the hex and red, green and blue fields
 * from the starting color. The picker's wheel and swatches, the hex field and the three number
 * fields all funnel into OnColorSelectionChanged, which rewrites every field, stores mColor,
 * raises the static OnColorChanged event and enables Save. OK and Cancel raise OnDialogClosed with
 * the accept flag, the changed flag and the last color, and Save raises OnColorSaved.
 */
using Sims3.SimIFace;
using Sims3.UI;


namespace Sims3.UI.CAS.CAP
{
    public class CAPSmallSingleColorPickerDialog : ModalDialog
    {
        protected const string kLayoutName = "CAPSmallSingleColorPickerDialog";
        /// <summary>
        /// Child control IDs in the layout, looked up recursively with GetChildByID; OnColorTab and
        /// OnWheelTabClick also cast sender.ID back to this enum to tell which control fired.
        /// </summary>
        private enum ControlIDs : uint
        {
            ColorPickerID = 0x29,
            TabSwatch = 0x22,
            TabColorWheel = 0x23,
            TabNumbers = 0x28,
            TitleText = 0x25,
            ButtonCancelID = 0x30,
            ButtonOkID = 0x31,
            ButtonSaveID = 50u,
            NumberPanel = 0x80,
            NumberHex = 0x91,
            NumberRed = 0x92,
            NumberGreen = 0x93,
            NumberBlue = 0x94,
            /// <summary>
            /// Window that forwards mouse input to the CAS camera handlers; the constructor sizes
            /// it to the whole screen.
            /// </summary>
            MouseTrap = 0x72C62DFFu,
        }

        private const int kWinExportID = 1;

        /// <summary>
        /// Holds the instance while it is being shown; while it is non-null, both Show overloads
        /// return false without opening a second dialog.
        /// </summary>
        private static CAPSmallSingleColorPickerDialog sDialog;

        private Window mMouseTrap;

        private ColorPicker mColorPicker;

        private Color mColor;

        Button mSaveButton;

        TextEdit mColorHex;

        TextEdit mColorRed;

        TextEdit mColorBlue;

        TextEdit mColorGreen;

        WindowBase mColorNumberWindow;

        /// <summary>
        /// Set by every pass through OnColorSelectionChanged and never cleared; OnDialogClosed
        /// reports it.
        /// </summary>
        bool mColorChanged = false;

        /// <summary>
        /// True only when the OK button closed the dialog; Show returns it.
        /// </summary>
        bool mResult;

        public delegate void ColorChanged (Color color);
        public delegate void DialogClosed (bool accept, bool colorChanged, Color color);
        public delegate void ColorSaved (Color color);

        /// <summary>
        /// Passes Vector2.Invalid, so the dialog keeps the position the layout gives it. Returns
        /// true only when OK was pressed.
        /// </summary>
        public static bool Show (Color color, string titleText, bool allowSave, string swatchResource)
        {
            bool result = false;
            if (sDialog == null)
            {
                sDialog = new CAPSmallSingleColorPickerDialog (color, titleText, allowSave, swatchResource, Vector2.Invalid);
                sDialog.StartModal ();
                result = sDialog.Result;

                sDialog.Dispose ();
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Same as the other overload, but the dialog is moved to position unless that is
        /// Vector2.Invalid.
        /// </summary>
        public static bool Show (Color color, string titleText, bool allowSave, string swatchResource, Vector2 position)
        {
            bool result = false;
            if (sDialog == null)
            {
                sDialog = new CAPSmallSingleColorPickerDialog (color, titleText, allowSave, swatchResource, position);
                sDialog.StartModal ();
                result = sDialog.Result;

                sDialog.Dispose ();
                sDialog = null;
            }

            return result;
        }

        public bool Result
        {
            get
            {
                return mResult;
            }
        }

        public CAPSmallSingleColorPickerDialog (Color color, string titleText, bool allowSave, string swatchResource, Vector2 position)
            : base (kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            // All setup runs only when the base constructor produced the dialog window.
            if (mModalDialogWindow != null)
            {
                mEnableBackgroundDarkening = false;
                mMouseTrap = mModalDialogWindow.GetChildByID ((uint)ControlIDs.MouseTrap, true) as Window;

                Text t = mModalDialogWindow.GetChildByID ((uint)ControlIDs.TitleText, true) as Text;
                t.Caption = titleText;

                Button b = mModalDialogWindow.GetChildByID ((uint)ControlIDs.ButtonCancelID, true) as Button;
                b.Click += new UIEventHandler<UIButtonClickEventArgs> (OnCloseButtonClick);

                b = mModalDialogWindow.GetChildByID ((uint)ControlIDs.ButtonOkID, true) as Button;
                b.Click += new UIEventHandler<UIButtonClickEventArgs> (OnCloseButtonClick);

                // The Save button is made visible and wired only when allowSave is true; otherwise
                // it keeps whatever visibility the layout gives it.
                mSaveButton = mModalDialogWindow.GetChildByID ((uint)ControlIDs.ButtonSaveID, true) as Button;
                if (allowSave == true)
                {
                    mSaveButton.Visible = true;
                    mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnSaveButtonClick);
                }

                mColor = color;

                // All three tab buttons share OnWheelTabClick, which picks the view by the
                // sender's ID.
                b = mModalDialogWindow.GetChildByID ((uint)ControlIDs.TabSwatch, true) as Button;
                b.Click += new UIEventHandler<UIButtonClickEventArgs> (OnWheelTabClick);

                b = mModalDialogWindow.GetChildByID ((uint)ControlIDs.TabColorWheel, true) as Button;
                b.Click += new UIEventHandler<UIButtonClickEventArgs> (OnWheelTabClick);

                b = mModalDialogWindow.GetChildByID ((uint)ControlIDs.TabNumbers, true) as Button;
                b.Click += new UIEventHandler<UIButtonClickEventArgs> (OnWheelTabClick);

                mColorPicker = mModalDialogWindow.GetChildByID ((uint)ControlIDs.ColorPickerID, true) as ColorPicker;
                mColorPicker.Init (swatchResource, null);
                mColorPicker.SeparatePresetsAndWheel = false;
                // Wheel drags and swatch picks both go to the same handler, so either one updates
                // the number fields.
                mColorPicker.WheelColorChanged += new ColorPicker.ColorChangedHandler (OnColorSelectionChanged);
                mColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler (OnColorSelectionChanged);
                mColorPicker.TextVisible = false;

                mColorNumberWindow = mModalDialogWindow.GetChildByID ((uint)ControlIDs.NumberPanel, true);

                mColorHex = mModalDialogWindow.GetChildByID ((uint)ControlIDs.NumberHex, true) as TextEdit;
                mColorHex.TextValidate += new UIEventHandler<UITextValidateEventArgs> (OnColorHexEditValidate);
                mColorHex.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs> (OnColorHexEditAccepted);
                mColorHex.TextEditTab += new UIEventHandler<UIEventArgs> (OnColorTab);
                mColorHex.FocusLost += new UIEventHandler<UIFocusChangeEventArgs> (OnColorHexEditFocusLost);

                mColorRed = mModalDialogWindow.GetChildByID ((uint)ControlIDs.NumberRed, true) as TextEdit;
                mColorRed.TextValidate += new UIEventHandler<UITextValidateEventArgs> (OnColorEditValidate);
                mColorRed.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs> (OnColorEditAccepted);
                mColorRed.TextEditTab += new UIEventHandler<UIEventArgs> (OnColorTab);
                mColorRed.FocusLost += new UIEventHandler<UIFocusChangeEventArgs> (OnColorEditFocusLost);

                mColorGreen = mModalDialogWindow.GetChildByID ((uint)ControlIDs.NumberGreen, true) as TextEdit;
                mColorGreen.TextValidate += new UIEventHandler<UITextValidateEventArgs> (OnColorEditValidate);
                mColorGreen.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs> (OnColorEditAccepted);
                mColorGreen.TextEditTab += new UIEventHandler<UIEventArgs> (OnColorTab);
                mColorGreen.FocusLost += new UIEventHandler<UIFocusChangeEventArgs> (OnColorEditFocusLost);

                mColorBlue = mModalDialogWindow.GetChildByID ((uint)ControlIDs.NumberBlue, true) as TextEdit;
                mColorBlue.TextValidate += new UIEventHandler<UITextValidateEventArgs> (OnColorEditValidate);
                mColorBlue.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs> (OnColorEditAccepted);
                mColorBlue.TextEditTab += new UIEventHandler<UIEventArgs> (OnColorTab);
                mColorBlue.FocusLost += new UIEventHandler<UIFocusChangeEventArgs> (OnColorEditFocusLost);

                // Scales the 0–255 channels to the 0–1 range the picker works in.
                Vector3 currentColor = ColorToVector3 (mColor);

                // The fields are filled the same way OnColorSelectionChanged fills them; for
                // example, a starting color of red 255, green 0, blue 0 gives hex "ff0000" and
                // fields "255", "0" and "0".
                mColorHex.Caption = string.Format ("{0:x2}{1:x2}{2:x2}", (int)(currentColor.x * 255), (int)(currentColor.y * 255), (int)(currentColor.z * 255));
                mColorRed.Caption = ((int)(currentColor.x * 255)).ToString ();
                mColorGreen.Caption = ((int)(currentColor.y * 255)).ToString ();
                mColorBlue.Caption = ((int)(currentColor.z * 255)).ToString ();

                mColorPicker.WheelColor = currentColor;
                mColorPicker.UpdateColorChange ();

                ModalDialogWindow.Visible = true;

                // Vector2.Invalid means keep the layout's position.
                if (position != Vector2.Invalid)
                {
                    mModalDialogWindow.Position = position;
                }

                if (mMouseTrap != null)
                {
                    CASController c = CASController.Singleton;
                    mMouseTrap.MouseDown += new UIEventHandler<UIMouseEventArgs>(c.OnCameraMouseDown);
                    mMouseTrap.MouseUp += new UIEventHandler<UIMouseEventArgs>(c.OnCameraMouseUp);
                    mMouseTrap.MouseMove += new UIEventHandler<UIMouseEventArgs>(c.OnCameraMouseMove);
                    mMouseTrap.MouseWheel += new UIEventHandler<UIMouseEventArgs>(c.OnCameraMouseWheel);

                    Rect screenArea = UIManager.ScreenArea;
                    // Converts the screen origin into dialog-local coordinates and uses the
                    // screen's size, so the trap covers the whole screen even though it is a child
                    // of the dialog.
                    mMouseTrap.Area = new Rect(mModalDialogWindow.ScreenToWindow(new Vector2(0, 0)), new Vector2(screenArea.Width, screenArea.Height));
                }
            }
        }

        /// <summary>
        /// These events are static, so callers subscribe before calling Show, which does not hand
        /// out the instance.
        /// </summary>
        public static event ColorChanged OnColorChanged;
        public static event DialogClosed OnDialogClosed;
        public static event ColorSaved OnColorSaved;

        private void OnCloseButtonClick (WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // OK and Cancel share this handler; only the OK button's ID counts as accepting.
            bool accept = (sender.ID == (uint)ControlIDs.ButtonOkID);

            if (OnDialogClosed != null)
            {
                OnDialogClosed (accept, mColorChanged, mColor);
            }

            if (mColorPicker != null)
            {
                // Removing a newly built delegate works because C# delegate equality compares the
                // target and the method, so it matches the one added in the constructor.
                mColorPicker.WheelColorChanged -= new ColorPicker.ColorChangedHandler (OnColorSelectionChanged);
                mColorPicker.ColorChanged -= new ColorPicker.ColorChangedHandler (OnColorSelectionChanged);
            }

            eventArgs.Handled = true;

            // mResult is set before EndDialog so that Show reads the final answer once the modal
            // loop ends.
            mResult = accept;
            EndDialog (0);
        }      

        /// <summary>
        /// Runs on each edit of the hex field. An empty change is accepted. Anything that is not
        /// hex digits is rejected; NumberStyles.HexNumber also allows leading and trailing
        /// whitespace.
        /// </summary>
        private void OnColorHexEditValidate (WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            eventArgs.TextValidated = true;
            int number;

            string change = eventArgs.TextChange;
            if (change.Length > 0 && !int.TryParse (change, System.Globalization.NumberStyles.HexNumber, null, out number))
            {
                eventArgs.TextValidated = false;
            }
        }

        /// <summary>
        /// Takes a parsed RRGGBB value and applies it only when it differs from mColor. A short
        /// entry keeps its numeric value, so "f00" is read as 0x000f00, not as red.
        /// </summary>
        private void SetColor (int number)
        {
            // Or-in the full alpha setting.
            number |= unchecked((int) 0xFF000000);
            Color newColor = new Color ((uint)number);
            if (newColor != mColor)
            {
                Vector3 v = CompositorUtil.ColorToVector3 (newColor);
                mColor = newColor;
                // Moves the picker to the typed color and then calls the shared handler directly,
                // so all four fields are rewritten from the new color.
                mColorPicker.StartingColor = v;
                mColorPicker.Color = v;
                OnColorSelectionChanged (v);
            }
        }

        /// <summary>
        /// Parses the whole caption instead of the change text. An empty or unparsable caption
        /// leaves the color as it is.
        /// </summary>
        private void OnColorHexEditAccepted (WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            int number;

            string change = mColorHex.Caption;
            if (change.Length > 0 && int.TryParse (change, System.Globalization.NumberStyles.HexNumber, null, out number))
            {
                SetColor (number);
            }
        }

        private void OnColorHexEditFocusLost (WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Acts only on keyboard-context focus changes and then does the same as pressing
            // Enter.
            if (eventArgs.InputContext == InputContext.kICKeyboard)
            {
                int number;

                string change = mColorHex.Caption;
                if (change.Length > 0 && int.TryParse (change, System.Globalization.NumberStyles.HexNumber, null, out number))
                {
                    SetColor (number);
                }
            }
        }

        /// <summary>
        /// Decimal check for each keystroke in the red, green and blue fields. int.TryParse uses
        /// its default integer style, so a lone "-" is rejected but "-5" passes.
        /// </summary>
        private void OnColorEditValidate (WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            eventArgs.TextValidated = true;
            int number;

            string change = eventArgs.TextChange;
            if (change.Length > 0 && !int.TryParse (change, out number))
            {
                eventArgs.TextValidated = false;
            }
        }

        private void OnColorEditAccepted (WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            // An emptied field is written back as "0" so it parses below.
            if (sender.Caption.Length == 0)
            {
                sender.Caption = "0";
            }

            int number = 0;
            if (int.TryParse (sender.Caption, out number))
            {
                // Clamps only this field's caption, before the three captions are read, so the
                // clamped value is used. For example, red "300" with green "10" and blue "0" shows
                // "255" and gives the color (255, 10, 0).
                if (number > 255)
                {
                    sender.Caption = "255";
                }

                // All three fields are re-read, so an edit to any one of them rebuilds the whole
                // color.
                int red = 0, green = 0, blue = 0;

                int.TryParse (mColorRed.Caption, out red);
                int.TryParse (mColorGreen.Caption, out green);
                int.TryParse (mColorBlue.Caption, out blue);

                Color newColor = new Color (red, green, blue);
                Vector3 v = CompositorUtil.ColorToVector3 (newColor);
                // When the color is unchanged, the fields and the picker are left alone and no
                // event is raised.
                if (newColor != mColor)
                {
                    mColor = newColor;
                    mColorPicker.StartingColor = v;
                    mColorPicker.Color = v;
                    OnColorSelectionChanged (v);
                }
            }
        }

        private void OnColorEditFocusLost (WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Same steps as OnColorEditAccepted, but only for keyboard-context focus changes.
            if (eventArgs.InputContext == InputContext.kICKeyboard)
            {
                if (sender.Caption.Length == 0)
                {
                    sender.Caption = "0";
                }

                int number = 0;
                if (int.TryParse (sender.Caption, out number))
                {
                    if (number > 255)
                    {
                        sender.Caption = "255";
                    }

                    int red = 0, green = 0, blue = 0;

                    int.TryParse (mColorRed.Caption, out red);
                    int.TryParse (mColorGreen.Caption, out green);
                    int.TryParse (mColorBlue.Caption, out blue);

                    Color newColor = new Color (red, green, blue);
                    Vector3 v = CompositorUtil.ColorToVector3 (newColor);
                    if (newColor != mColor)
                    {
                        mColor = newColor;
                        mColorPicker.StartingColor = v;
                        mColorPicker.Color = v;
                        OnColorSelectionChanged (v);
                    }
                }
            }
        }

        private void OnColorTab (WindowBase sender, UIEventArgs args)
        {
            // Tab cycles hex, red, green, blue and back to hex; any other sender leaves this null
            // and nothing happens.
            TextEdit nextSelectableTextEdit = null;

            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.NumberHex:
                    nextSelectableTextEdit = mColorRed;
                    break;
                case ControlIDs.NumberRed:
                    nextSelectableTextEdit = mColorGreen;
                    break;
                case ControlIDs.NumberGreen:
                    nextSelectableTextEdit = mColorBlue;
                    break;
                case ControlIDs.NumberBlue:
                    nextSelectableTextEdit = mColorHex;
                    break;
            }

            if (nextSelectableTextEdit != null)
            {
                UIManager.SetFocus (InputContext.kICKeyboard, nextSelectableTextEdit);

                // A cursor at the end with the anchor at 0 selects the whole text, so typing
                // replaces it.
                nextSelectableTextEdit.CursorIndex = (uint)nextSelectableTextEdit.Caption.Length;
                nextSelectableTextEdit.AnchorIndex = 0;
            }
        }

        private void OnWheelTabClick (WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Audio.StartSound ("ui_panel_shift");
            // The swatch and wheel tabs show the same picker and differ only in PresetsVisible;
            // the numbers tab hides the picker and shows the number panel.
            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.TabColorWheel:
                    mColorPicker.PresetsVisible = false;
                    mColorPicker.Visible = true;
                    mColorNumberWindow.Visible = false;
                    break;
                case ControlIDs.TabSwatch:
                    mColorPicker.PresetsVisible = true;
                    mColorPicker.Visible = true;
                    mColorNumberWindow.Visible = false;
                    break;
                case ControlIDs.TabNumbers:
                    mColorPicker.Visible = false;
                    mColorNumberWindow.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// The common end point for every color change, whether from the picker, the hex field or
        /// the number fields.
        /// </summary>
        private void OnColorSelectionChanged (Vector3 color)
        {
            // The fields truncate while Vector3ToColor rounds, so they can differ by one; a
            // channel of 0.999 shows as 254 but is stored as 255.
            mColorHex.Caption = string.Format ("{0:x2}{1:x2}{2:x2}", (int)(color.x * 255), (int)(color.y * 255), (int)(color.z * 255));
            mColorRed.Caption = ((int)(color.x * 255)).ToString ();
            mColorGreen.Caption = ((int)(color.y * 255)).ToString ();
            mColorBlue.Caption = ((int)(color.z * 255)).ToString ();

            mColor = Vector3ToColor (color);
            if (OnColorChanged != null)
            {
                OnColorChanged (mColor);
            }

            mColorChanged = true;

            // Any change enables Save again after OnSaveButtonClick has disabled it.
            mSaveButton.Enabled = true;
        }

        private void OnSaveButtonClick (WindowBase sender, UIButtonClickEventArgs args)
        {
            if (OnColorSaved != null)
            {
                OnColorSaved (mColor);
            }

            // Stays disabled until the next color change, so the same color is not saved twice in
            // a row.
            mSaveButton.Enabled = false;
        }

        private Color Vector3ToColor (Vector3 v)
        {
            // Rounds each 0–1 channel to the nearest of 0–255; 1.0 gives 255.5, which truncates to
            // 255.
            return new Color ((int)(v.x * 255 + .5f), (int)(v.y * 255 + .5f), (int)(v.z * 255 + .5f));
        }

        /// <summary>
        /// The inverse of Vector3ToColor; it multiplies by a precomputed 1/255 instead of dividing
        /// each channel.
        /// </summary>
        private Vector3 ColorToVector3 (Color c)
        {
            float oneOver255 = 1 / 255.0f;
            return new Vector3 (c.Red * oneOver255, c.Green * oneOver255, c.Blue * oneOver255);
        }
    }
}
