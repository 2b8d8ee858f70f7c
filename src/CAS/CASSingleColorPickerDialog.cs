using System;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// Modal colour picker that edits one colour. Changes, saves and the close result are reported
    /// through static events, so only one instance may be open at a time.
    /// </summary>
    public class CASSingleColorPickerDialog : ModalDialog
    {
        protected const string kLayoutName = "CASSingleColorPickerDialog";
        // Identifiers for various controls and UI elements in the dialog
        private enum ControlIDs : uint
        {
            // Buttons
            ColorPickerID   = 0x00000029,   // The whole dialog box that displays the color choices

            // Tabs
            TabSwatch       = 0x00000022,
            TabColorWheel   = 0x00000023,

            // Title
            TitleText       = 0x00000025,

			// Buttons
			ButtonCancelID  = 0x00000030,
			ButtonOkID      = 0x00000031,
            ButtonSaveID    = 0x00000032,

            // Window to receive mouse messages (prevent msgs to 3D world)
            MouseTrap       = 0x72C62DFF
        }

        // WinExports in the UI file
        private const int kWinExportID = 1;

        // A singleton instance to ensure just one dialog is opened
        static CASSingleColorPickerDialog sDialog = null;

        /// <summary>
        /// Opens the dialog at its layout position and blocks until it closes. Returns true only if
        /// OK was pressed, and false if a dialog is already open.
        /// </summary>
        public static bool Show(Color color, string titleText, bool allowSave, string swatchResource)
        {
            bool result = false;

            // A second call while a dialog is running skips creation and returns false.
            if (sDialog == null)
            {
                // Creating and running sDialog for color change input
                sDialog = new CASSingleColorPickerDialog(color, titleText, allowSave, swatchResource, Vector2.Invalid);

                // StartModal blocks until EndDialog is called from a close button, so Result is
                // final when it is read.
                sDialog.StartModal();
                result = sDialog.Result;

                sDialog.Dispose();
                // Reset the singleton
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Same as the other overload, but places the window at the given position unless it is
        /// Vector2.Invalid.
        /// </summary>
        public static bool Show(Color color, string titleText, bool allowSave, string swatchResource, Vector2 position)
        {
            bool result = false;

            if (sDialog == null)
            {
                // Creating and running sDialog for color change input
                sDialog = new CASSingleColorPickerDialog(color, titleText, allowSave, swatchResource, position);

                sDialog.StartModal();
                result = sDialog.Result;

                sDialog.Dispose();
                // Reset the singleton
                sDialog = null;
            }

            return result;
        }

        public bool Result
        {
            get { return mResult; }
        }

        public delegate void ColorSaved(Color color);
        public delegate void ColorChanged(Color color);
        /// <summary>
        /// These events are static, so subscribers stay attached across dialogs until they remove
        /// themselves.
        /// </summary>
        public static event ColorChanged OnColorChanged;

        /// <summary>
        /// accept is true only for the OK button. colorChanged is true if the player picked any
        /// colour, even one equal to the start colour.
        /// </summary>
        public delegate void DialogClosed(bool accept, bool colorChanged, Color color);
        public static event DialogClosed OnDialogClosed;

        public static event ColorSaved OnColorSaved;

        /// <summary>
        /// Constructor for the dialog
        /// </summary>
        public CASSingleColorPickerDialog(Color color, string titleText, bool allowSave, string swatchResource, Vector2 position)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            // If the layout failed to load, every control is skipped and the dialog opens empty.
            if (mModalDialogWindow != null)
            {
                // Prevent background dim in this dialog.
                mEnableBackgroundDarkening = false;

                // Mouse trap to capture mouse input and prevent it from passing through to the world
                mMouseTrap = mModalDialogWindow.GetChildByID((uint)ControlIDs.MouseTrap, true) as Window;

                // Set the title text
                Text title = mModalDialogWindow.GetChildByID((uint)ControlIDs.TitleText, true) as Text;
                // These lookups are not null-checked, so the layout must contain every one of
                // these IDs.
                title.Caption = titleText;
               
                // Close button
                Button btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancelID, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButtonClick);

                 // Close button
                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOkID, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButtonClick);

                // Save button
                mSaveButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSaveID, true) as Button;
                // Without allowSave the save button keeps its layout visibility and is never wired
                // up.
                if (allowSave)
                {
                    mSaveButton.Visible = true;
                    mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveButtonClick);
                }



                // The start colour must be stored before the picker is initialised, because the
                // wheel is seeded from it below.
                mColor = color;

                // The swatch tab
                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabSwatch, true) as Button;
                // Both tabs share one handler, which tells them apart by the sender ID.
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);
                
                // The color wheel tab
                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabColorWheel, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);
                
                // The color picker control
                mColorPicker = mModalDialogWindow.GetChildByID((uint)ControlIDs.ColorPickerID, true) as ColorPicker;
                mColorPicker.Init(swatchResource, "HairColorGridItem", 0x00000006, 0x00000007);
                mColorPicker.SeparatePresetsAndWheel = false;
                // Both the wheel and the swatch grid feed the same handler, so mColor follows
                // whichever was used last.
                mColorPicker.WheelColorChanged += new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
                mColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
                // The wheel takes components in the range 0 to 1, so the 0 to 255 colour is scaled
                // down first.
                mColorPicker.WheelColor = ColorToVector3(mColor);
                mColorPicker.UpdateColorChange();
                
                // Now that it's all set and ready go show the dialog!
                ModalDialogWindow.Visible = true;
                    
                // Set the dialogs position
                if (position != Vector2.Invalid)
                {
                    mModalDialogWindow.Position = position;
                }

                // Camera mouse events over the trap go to the CAS controller, so the camera still
                // responds outside the dialog.
                if (mMouseTrap != null)
                {
                    CASController controller = CASController.Singleton;

                    mMouseTrap.MouseDown += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseDown);
                    mMouseTrap.MouseUp += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseUp);
                    mMouseTrap.MouseMove += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseMove);
                    mMouseTrap.MouseWheel += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseWheel);

                    // Set the mouse trap to cover the full screen outside of the modal dialog
                    Rect area = UIManager.ScreenArea;
                    // The origin is the screen's top-left corner in dialog coordinates, so the
                    // trap covers the whole screen whatever the dialog's position.
                    mMouseTrap.Area = new Rect(mModalDialogWindow.ScreenToWindow(new Vector2(0.0f, 0.0f)), new Vector2(area.Width, area.Height));
                }

            }
        }

        /// <summary>
        /// Shared by Cancel and OK. Only the OK button's ID counts as acceptance.
        /// </summary>
        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            bool accept = ( sender.ID == (uint)ControlIDs.ButtonOkID );

            if (OnDialogClosed != null)
            {
                // Listeners are told before the picker handlers are removed, so they see the final
                // colour.
                OnDialogClosed(accept, mColorChanged, mColor);
            }

            if (mColorPicker != null)
            {
                // Detach ourselves from the event 
                mColorPicker.WheelColorChanged -= new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
                mColorPicker.ColorChanged -= new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
            }

            eventArgs.Handled = true;

            // Result must be set before EndDialog, because Show reads it once StartModal returns.
            mResult = accept;

            EndDialog(0);
        }

        private void OnWheelTabClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        { 
            Audio.StartSound("ui_panel_shift");

            mColorPicker.WheelVisible = (sender.ID == (uint)ControlIDs.TabColorWheel);
        }

        /// <summary>
        /// Runs on every wheel or swatch change. It re-enables Save so a newly picked colour can be
        /// saved again.
        /// </summary>
        private void OnColorSelectionChanged(Vector3 color)
        {
            // Convert color from vector3 to SimIFace.Color
            mColor = Vector3ToColor(color);

            if (OnColorChanged != null)
                OnColorChanged(mColor);

            mColorChanged = true;
            mSaveButton.Enabled = true;
        }

        private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (OnColorSaved != null)
                OnColorSaved(mColor);

            // Save stays disabled until the colour changes again, so the same colour is not saved
            // twice in a row.
            mSaveButton.Enabled = false;
        }

        // Converts from Vector3 color format to Color format
        //!! This conversion has rounding errors !!//
        private Color Vector3ToColor(Vector3 v)
        {
            // Adding 0.5 before truncating rounds to the nearest value. For example, 0.5 gives
            // 127.5 + 0.5 = 128.
            return new Color((int)(v.x * 255 + .5f), (int)(v.y * 255 + .5f), (int)(v.z * 255 + .5f));
        }

        // Converts from Color format to Vector3 color format
        private Vector3 ColorToVector3(Color c)
        {
            // A component of 255 maps to 1.0, and 128 maps to about 0.502.
            float scale = 1.0f / 255.0f;

            return new Vector3(c.Red * scale, c.Green * scale, c.Blue * scale);
        }

        private Window mMouseTrap;
        private ColorPicker mColorPicker;
        private Color mColor;
        private Button mSaveButton;
        private bool mColorChanged;
        private bool mResult;
    }
}
