/*
 * Runs a small modal colour editor for up to four colour channels, such as makeup, tattoo, pelt or
 * eye colours, and pushes each edit back to listeners through static events. A static Show method
 * builds the dialog, blocks in StartModal until OK or Cancel ends it, then reads Result and
 * disposes it. The colour array is edited in place from three inputs: the wheel or swatch picker,
 * the hex and RGB text boxes, and dragging one channel button onto another. Every edit goes
 * through OnColorSelectionChanged or the drop handler, which update the current slot, repaint that
 * channel's fill and region windows, raise OnColorsChanged and enable Save. For eye colour, a
 * second row of buttons switches between up to two part panels that share the same colour array.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// A modal dialog for one session's colours. Only one instance can be open at a time, because
    /// the static sDialog guards every Show method.
    /// </summary>
    public class CAPSmallMultiColorPickerDialog : ModalDialog
    {
        protected const string kLayoutName = "CAPSmallMultiColorPickerDialog";
        /// <summary>
        /// The export id of the dialog window. OnEnd also compares the end code against it, so the
        /// OK button's end code of 1 is what makes Result true.
        /// </summary>
        private const int kWinExportID = 1;

        /// <summary>
        /// Child window ids within the layout. Channel buttons are 0x24 to 0x27 (36 to 39), which
        /// is why handlers subtract 36 to get a channel index. FillWindow1 and WindowRegion1 are
        /// bases that a channel index is added to.
        /// </summary>
        private enum ControlIDs : uint
        {
            GridItemThumbnail = 0x20, 

            ChannelLine = 0x15,
            ColorPickerID = 0x29,

            TabSwatch = 0x22,       // button
            TabColorWheel = 0x23,   // button

            ButtonChannel1 = 0x24,
            ButtonChannel2 = 0x25,
            ButtonChannel3 = 0x26,
            ButtonChannel4 = 0x27,
            TabNumbers = 0x28,

            ButtonCancelID = 0x30,
            ButtonOkID = 0x31,
            ButtonSaveID = 0x32,

            WindowRegion1 = 0x40,
            WindowRegion2 = 0x41,
            WindowRegion3 = 0x42,
            WindowRegion4 = 0x43,
            FillWindow1 = 0x44,
            FillWindow2 = 0x45,
            FillWindow3 = 0x46,
            FillWindow4 = 0x47,

            MakeupPanel = 0x50,
            TattooPanel = 0x51,
            PeltPanel = 0x52,
            EyeColorPanel = 0x53,

            /// <summary>
            /// First and last ids for the part-switch buttons (0x60 onward) and their panels (0x70
            /// onward). A part index is added to the First value.
            /// </summary>
            CASPartBtnFirst = 0x60,
            CASPartBtnLast = 0x61,
            CASPartPanelFirst = 0x70,
            CASPartPanelLast = 0x71,

            NumberPanel = 0x80,
            NumberHex = 0x91,
            NumberRed = 0x92,
            NumberGreen = 0x93,
            NumberBlue = 0x94,

            /// <summary>
            /// Full-screen child that is resized in the constructor to cover the whole screen.
            /// </summary>
            MouseTrap = 0x72C62DFF
        }

        /// <summary>
        /// Cursor ids registered in the constructor for the drag-and-drop colour swatch. OnEnd
        /// deregisters every value of this enum, so any new cursor added here is cleaned up
        /// automatically.
        /// </summary>
        private enum CursorId : uint
        {
            CursorColorDrag = 0x05AED209,
            CursorColorNoDrag = 0x05AED20A
        };

        /// <summary>
        /// Chooses which panel the constructor shows. Only EyeColor uses the part-switching
        /// sub-panels. The other three each map to one fixed panel.
        /// </summary>
        public enum PickerType : int
        {
            Makeup,
            Tattoo,
            Pelt,
            EyeColor
        }
        #region Public interface

        /// <summary>
        /// Raised from OnEnd. accept is true only for OK. colorChanged is true if any edit, drop or
        /// part switch happened.
        /// </summary>
        public delegate void DialogClosed(bool accept, bool colorChanged, Color[] colors);
        public delegate void ColorsChanged(Color[] colors);
        public delegate void ColorsSaved(Color[] colors);
        /// <summary>
        /// Raised when the user switches part panels, with the newly selected part and the shared
        /// colour array.
        /// </summary>
        public delegate void CASPartChanged(CASPart part, Color[] colors);

        /// <summary>
        /// Displays the multi color picker dialog
        /// </summary>
        /// <param name="colors">An array of colors that represent the swatch colors.</param>
        /// <param name="numChannels">The number of allowed color swatches in the array.</param>
        /// <param name="allowSave">If true, the save button will be enabled</param>
        /// <param name="swatchResource">A string containing the resource key for the color wheel gradient texture</param>
        public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, Vector2 position)
        {
            // Stays false if a dialog is already open, because the body is skipped and nothing is
            // shown.
            bool result = false;

            if (sDialog == null)
            {
                sDialog = new CAPSmallMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type, position);

                // Blocks until EndDialog runs OnEnd. Result is read before Dispose, and sDialog is
                // cleared so the next Show can open a new dialog.
                sDialog.StartModal();
                result = sDialog.Result;
                sDialog.Dispose();
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Same flow as the positioned overload, but the layout's own position is kept because
        /// Vector2.Invalid is passed.
        /// </summary>
        public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type)
        {
            bool result = false;

            if (sDialog == null)
            {
                sDialog = new CAPSmallMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type);

                sDialog.StartModal();
                result = sDialog.Result;
                sDialog.Dispose();
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Overload for part-switching pickers. parts and currentPart are used only when type is
        /// EyeColor, where they choose which sub-panel starts visible.
        /// </summary>
        public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, CASPart[] parts, 
            CASPart currentPart, Vector2 position)
        {
            bool result = false;

            if (sDialog == null)
            {
                sDialog = new CAPSmallMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type, parts, currentPart, position);

                sDialog.StartModal();
                result = sDialog.Result;
                sDialog.Dispose();
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Part-switching overload without an explicit position. It passes Vector2.Invalid so the
        /// layout position is kept.
        /// </summary>
        public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, CASPart[] parts, CASPart currentPart)
        {
            bool result = false;

            if (sDialog == null)
            {
                sDialog = new CAPSmallMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type, parts, currentPart, Vector2.Invalid);

                sDialog.StartModal();
                result = sDialog.Result;
                sDialog.Dispose();
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Shortcut that always opens the Makeup panel.
        /// </summary>
        public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource)
        {
            bool result = false;

            if (sDialog == null)
            {
                sDialog = new CAPSmallMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, PickerType.Makeup);

                sDialog.StartModal();
                result = sDialog.Result;
                sDialog.Dispose();
                sDialog = null;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Shortcut that always opens the Tattoo panel. Otherwise it follows the same open, block,
        /// read, dispose sequence.
        /// </summary>
        public static bool ShowTattoo(Color[] colors, int numChannels, bool allowSave, string swatchResource)
        {
            bool result = false;

            if (sDialog == null)
            {
                sDialog = new CAPSmallMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, PickerType.Tattoo);

                sDialog.StartModal();
                result = sDialog.Result;
                sDialog.Dispose();
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Was the dialog OK'd or was it cancelled, or was it closed by one of the other means
        /// </summary>
        public bool Result
        {
            // Set only in OnEnd, so it stays false until the dialog has been ended.
            get
            {
                return mResult;
            }
        }

        #region Constructors
        /// <summary>
        /// Forwards with no part list and a default CASPart. With no part list, only the EyeColor
        /// path reads these, and it then falls back to the first part panel.
        /// </summary>
        public CAPSmallMultiColorPickerDialog(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, Vector2 position)
            : this(colors, numChannels, allowSave, swatchResource, type, null, new CASPart(), position)
        {
        }

        public CAPSmallMultiColorPickerDialog(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type)
            : this(colors, numChannels, allowSave, swatchResource, type, null, new CASPart(), Vector2.Invalid)
        {
        }

        /// <summary>
        /// Main constructor that wires every control. colors must have at least one entry, because
        /// index 0 is read to seed the text boxes and picker. It also needs an entry for each
        /// visible channel, up to four.
        /// </summary>
        public CAPSmallMultiColorPickerDialog(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, CASPart[] parts,
            CASPart currentPart, Vector2 position)
            : base(kLayoutName,
            kWinExportID,
            true,
            ModalDialog.PauseMode.PauseSimulator,
            null)
        {
            // Skips all setup if the layout failed to load. The dialog then has no wired controls.
            if (mModalDialogWindow != null)
            {
                this.mEnableBackgroundDarkening = false;
                // Looked up without a cast check, so this may be null. The mouse-trap block
                // further down is guarded for that.
                mMouseTrap = mModalDialogWindow.GetChildByID((uint)ControlIDs.MouseTrap, true) as Window;

                // Cancel and OK share one handler, which tells them apart by sender id.
                Button button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancelID, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButtonClick);

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOkID, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButtonClick);


                // The save button
                mSaveButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSaveID, true) as Button;
                // Save is wired only when allowed. Later edits still set mSaveButton.Enabled, so
                // the button must exist in the layout even when it is hidden.
                if (allowSave == true)
                {
                    mSaveButton.Visible = true;
                    mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveButtonClick);
                }

                // Initialize this to some default value in case the UI passed an empty color
                mCurrentIndex = 0;

                // Only the array reference is kept, so every edit writes straight into the
                // caller's array. Listeners also receive that same array.
                mColors = colors;
                // Kept only so OnCASPartBtnClick can pass the chosen part to OnCASPartChanged. It
                // may be null.
                mParts = parts;

                // Setup an event handler for switching the wheel and swatch
                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabSwatch, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabColorWheel, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);             

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabNumbers, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);

                // Save the line shade color
                WindowBase windowLine = mModalDialogWindow.GetChildByID((uint)ControlIDs.ChannelLine, true);
                // The first channel line's tint is saved as the unselected tint that SelectColor
                // uses. The line is then turned white to mark channel 0 as selected.
                mLineShadeColor = windowLine.ShadeColor;
                windowLine.ShadeColor = Color.White;

                // Set for EyeColor, whose panel is chosen inside SetupColorSubPanels instead of by
                // the shared code below.
                bool isCASPartTypePanel = false;
                switch (type)
                {
                    case PickerType.Makeup:
                        // Set the Makeup Tab Panel
                        mTypePanel = mModalDialogWindow.GetChildByID((uint)ControlIDs.MakeupPanel, true);
                        break;
                    case PickerType.Tattoo:
                        // Set the Tattoo Tab Panel
                        mTypePanel = mModalDialogWindow.GetChildByID((uint)ControlIDs.TattooPanel, true);
                        break;
                    case PickerType.Pelt:
                        // Set the Pelt Tab Panel
                        mTypePanel = mModalDialogWindow.GetChildByID((uint)ControlIDs.PeltPanel, true);
                        break;
                    case PickerType.EyeColor:
                        // For eye colour, mTypePanel is assigned inside SetupColorSubPanels, to
                        // the sub-panel of the matching part or to the first sub-panel.
                        isCASPartTypePanel = true;
                        mTypePanelParent = mModalDialogWindow.GetChildByID((uint)ControlIDs.EyeColorPanel, true);
                        SetupColorSubPanels(parts, currentPart, numChannels, colors);
                        break;
                }

                // For the three fixed panel types, the selected panel is shown and its channel
                // buttons are initialised here.
                if (!isCASPartTypePanel)
				{
                    // Make the panel visible
                    mTypePanel.Visible = true;

                    InitColorPanel(mTypePanel, numChannels, colors);
                }

                // Setup the color picker
                mColorPicker = (mModalDialogWindow.GetChildByID((uint)ControlIDs.ColorPickerID, true) as ColorPicker);
                // Loads the preset swatches or wheel texture from swatchResource.
                mColorPicker.Init(swatchResource, null);
                // Presets and wheel share one view, and OnWheelTabClick switches between them by
                // toggling PresetsVisible.
                mColorPicker.SeparatePresetsAndWheel = false;
                // Wheel drags and preset picks both route to OnColorSelectionChanged, so either
                // one updates the current channel.
                mColorPicker.WheelColorChanged += new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
                mColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
                mColorPicker.TextVisible = false;

                // Setup the number view
                mColorNumberWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.NumberPanel, true);
                // The hex box and the three RGB boxes each get validate, accept, tab and
                // focus-lost handlers. Validate filters each keystroke, while accept and
                // focus-lost apply the value.
                mColorHex = mModalDialogWindow.GetChildByID((uint)ControlIDs.NumberHex, true) as TextEdit;
                mColorHex.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorHexEditValidate);
                mColorHex.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorHexEditAccepted);
                mColorHex.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
                mColorHex.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorHexEditFocusLost);

                // Red text box
                mColorRed = mModalDialogWindow.GetChildByID((uint)ControlIDs.NumberRed, true) as TextEdit;
                mColorRed.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorEditValidate);
                mColorRed.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorEditAccepted);
                mColorRed.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
                mColorRed.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorEditFocusLost);

                // Green text box
                mColorGreen = mModalDialogWindow.GetChildByID((uint)ControlIDs.NumberGreen, true) as TextEdit;
                mColorGreen.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorEditValidate);
                mColorGreen.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorEditAccepted);
                mColorGreen.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
                mColorGreen.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorEditFocusLost);

                // Blue text box
                mColorBlue = mModalDialogWindow.GetChildByID((UInt32)ControlIDs.NumberBlue, true) as TextEdit;
                mColorBlue.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorEditValidate);
                mColorBlue.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorEditAccepted);
                mColorBlue.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
                mColorBlue.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorEditFocusLost);

                // Converts channel 0's colour to 0..1 floats to seed the text boxes and wheel. For
                // example, red 128 becomes 128 / 255 ≈ 0.502.
                Vector3 color = ColorToVector3(mColors[mCurrentIndex]);

                // Each component is scaled back to 0..255 and truncated. For example, 0.502 × 255
                // = 128.01 gives the caption 80 in hex and 128 in decimal.
                mColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(color.x * 255.0f), (int)(color.y * 255.0f), (int)(color.z * 255.0f));
                mColorRed.Caption = ((int)(color.x * 255.0f)).ToString();
                mColorGreen.Caption = ((int)(color.y * 255.0f)).ToString();
                mColorBlue.Caption = ((int)(color.z * 255.0f)).ToString();

                // Set the appropriate color
                mColorPicker.WheelColor = color;
                // Pushes the preset wheel colour into the picker's display.
                mColorPicker.UpdateColorChange();

                // Make the window visible
                ModalDialogWindow.Visible = true;

                // Vector2.Invalid is the marker for keeping the layout's own position.
                if (position != Vector2.Invalid)
                {
                    mModalDialogWindow.Position = position;
                }

                // Create a mouse trap around the entire window so clicking anywhere outside of the dialog closes it.
                if (mMouseTrap != null)
                {
                    // Forwards mouse input on the trap to the CAS camera handlers, so the screen
                    // outside the dialog still drives the camera.
                    CASController controller = CASController.Singleton;
                    mMouseTrap.MouseDown += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseDown);
                    mMouseTrap.MouseUp += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseUp);
                    mMouseTrap.MouseMove += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseMove);
                    mMouseTrap.MouseWheel += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseWheel);

                    Rect area = UIManager.ScreenArea;
                    // The trap's origin is the screen's top-left converted into dialog-window
                    // coordinates, and its size is the full screen. This makes it cover the whole
                    // screen wherever the dialog sits.
                    mMouseTrap.Area = new Rect(mModalDialogWindow.ScreenToWindow(new Vector2(0,0)), new Vector2(area.Width, area.Height));
                }

                // Color drag cursor
                ResourceKey cursorKey = ResourceKey.CreateUILayoutKey("CompositorDragCursor", 0);
                // Loads a separate layout whose windows become the drag cursors. Windows 5 and 6
                // are used for the drag and no-drag cursors.
                Layout layout = UIManager.LoadLayout(cursorKey);

                WindowBase window = layout.GetWindowByExportID(kWinExportID);
                window = layout.GetWindowByExportID(5);
                window.Visible = true;
                // Keeps the thumbnail child of each cursor window so StartColorDrag can tint it
                // with the dragged colour.
                mCursorColorWindow[0] = window.GetChildByID((uint)ControlIDs.GridItemThumbnail, true);
                // Registers the window as a cursor with its hotspot 18 pixels in, and OnEnd
                // deregisters it.
                UIManager.RegisterWindowCursor((uint)CursorId.CursorColorDrag, window, new Vector2(18.0f, 18.0f));

                window = layout.GetWindowByExportID(6);
                window.Visible = true;
                mCursorColorWindow[1] = window.GetChildByID((uint)ControlIDs.GridItemThumbnail, true);
                UIManager.RegisterWindowCursor((uint)CursorId.CursorColorNoDrag, window, new Vector2(18.0f, 18.0f));
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The events are static, so subscribers stay attached across dialog instances until they
        /// remove themselves.
        /// </summary>
        public static event ColorsChanged OnColorsChanged;
        public static event DialogClosed OnDialogClosed;
        public static event ColorsSaved OnColorsSaved;
        public static event CASPartChanged OnCASPartChanged;

        /// <summary>
        /// OK ends with code 1, which equals kWinExportID, so OnEnd sets Result true. Cancel ends
        /// with 0, which gives false.
        /// </summary>
        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // End modal with the status based upon whether OK or Cancel was pressed.
            EndDialog((uint)((sender.ID == (uint)ControlIDs.ButtonOkID ? 1 : 0)));
            eventArgs.Handled = true; 
        }

        /// <summary>
        /// Starts a possible drag. It selects the pressed channel, records the press point,
        /// schedules StartColorDrag after CASCompositorController.kPickupDelay ticks, and captures
        /// the mouse so the later move and up events reach this button.
        /// </summary>
        private void OnButtonChannelMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            Button button = sender as Button;

            // Play the button select sound for each button clicked, but do not play it
            // if the button is already selected.
            if ((button != null) && (!button.Selected))
            {
                Audio.StartSound("ui_tertiary_button");
            }

            if ((eventArgs.MouseKey == MouseKeys.kMouseLeft) && (sender.Enabled))
            {
                mDragWindow = sender;
                mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);

                // Button id minus 36 gives the channel. For example, ButtonChannel3 = 0x26 = 38
                // gives index 2.
                SelectColor((int)mDragWindow.ID - 36);

                // A long press with no movement still starts the drag when this one-shot task
                // fires. The returned handle is kept so ClearClickEvent can disable it.
                mPickupScript = Simulator.AddObject(new OneShotFunctionTask(StartColorDrag, StopWatch.TickStyles.Ticks, CASCompositorController.kPickupDelay));
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// A left release during a pending press cancels the pending drag and releases capture. Any
        /// other release is only marked handled.
        /// </summary>
        private void OnButtonChannelMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if ((eventArgs.MouseKey == MouseKeys.kMouseLeft) && (mDragWindow != null))
            {
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                // Disables the scheduled pickup and resets the press state, so a short click only
                // selects the channel.
                ClearClickEvent();
            }
            else
            {
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Starts the drag as soon as the pointer moves farther from the press point than
        /// UIManager.kMouseDragDistanceSquared. This is compared squared to avoid a square root.
        /// </summary>
        private void OnButtonChannelMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if ((mMouseClickPos != kInvalidMousePos) && (mDragWindow != null))
            {
                Vector2 clickPos = sender.WindowToScreen(eventArgs.MousePosition);
                float distancesq = (clickPos - mMouseClickPos).LengthSqr();
                // StartColorDrag resets mMouseClickPos and mDragWindow, so after one start the
                // outer condition fails and later moves are only marked handled.
                if (distancesq > UIManager.kMouseDragDistanceSquared)
                {
                    StartColorDrag();
                }
            }
            else
            {
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Accepts only drops whose payload is a Button, which is what StartColorDrag passes.
        /// </summary>
        private void OnButtonChannelDragEnter(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is Button)
            {
                args.Result = true;
            }
        }

        /// <summary>
        /// A drop copies the dragged channel's colour onto the target channel. The source channel
        /// keeps its colour.
        /// </summary>
        private void OnButtonChannelDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is Button)
            {
                // Get the color in the drop window
                Button button = args.Data as Button;

                // Both indices use the same id-minus-36 mapping. For example, dragging
                // ButtonChannel1 (36) onto ButtonChannel4 (39) copies mColors[0] into mColors[3].
                int newIndex = (int)sender.ID - 36;
                int oldIndex = (int)button.ID - 36;
                mColors[newIndex] = mColors[oldIndex];

                // Set it on the window we dropped it on-to
                WindowBase fillWindow = mTypePanel.GetChildByID((uint)ControlIDs.FillWindow1 + (uint)newIndex, true);
                fillWindow.ShadeColor = mColors[newIndex];
                WindowBase color = mTypePanel.GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)newIndex, true);
                color.ShadeColor = mColors[newIndex];

                if (OnColorsChanged != null)
                {
                    OnColorsChanged(mColors);
                }

                // Marks the session as changed for OnDialogClosed and re-enables Save after a
                // previous save.
                mColorChanged = true;
                mSaveButton.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on each proposed text change. Empty text is allowed so the box can be cleared. Any
        /// other text must parse as hex into an Int32.
        /// </summary>
        private void OnColorHexEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            eventArgs.TextValidated = true;

            int color;
            string text = eventArgs.TextChange;
            // TryParse with HexNumber rejects a 0x prefix and anything over eight hex digits, so
            // those keystrokes are refused.
            if ((text.Length > 0) && (Int32.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out color) == false))
            {
                eventArgs.TextValidated = false;
            }
        }

        /// <summary>
        /// Applies the hex text when the edit is accepted. Empty or unparsable text leaves the
        /// colour unchanged.
        /// </summary>
        private void OnColorHexEditAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            int color;
            string text = mColorHex.Caption;
            if ((text.Length > 0) && (Int32.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out color) == true))
            {
                SetColor(color);
            }
        }

        /// <summary>
        /// Turns a packed RGB value into a colour and applies it through the same path as a picker
        /// change, if it differs from the current channel.
        /// </summary>
        private void SetColor(int hexNumber)
        {
            // Forces the top byte to 0xFF, treated here as full alpha, so the value compares
            // correctly with the stored colours. For example, "ff8000" becomes 0xFFFF8000.
            hexNumber |= unchecked((int)0xFF000000);
            Color c = new Color((uint)hexNumber);
            // Skipping an unchanged colour avoids raising OnColorsChanged and enabling Save when
            // nothing changed.
            if (c != mColors[mCurrentIndex])
            {
                // StartingColor and Color are both set so the picker shows the new colour as its
                // reference. OnColorSelectionChanged is then called directly to store and
                // broadcast it.
                Vector3 color = CompositorUtil.ColorToVector3(new Color((uint)hexNumber));
                mColorPicker.StartingColor = color;
                mColorPicker.Color = color;
                OnColorSelectionChanged(color);
            }
        }

        /// <summary>
        /// Applies the hex text only when focus moves away by mouse. Keyboard focus moves, such as
        /// Tab, do not apply it here.
        /// </summary>
        private void OnColorHexEditFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.InputContext == InputContext.kICMouse)
            {
                int color;
                string text = mColorHex.Caption;
                if ((text.Length > 0) && (Int32.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out color) == true))
                {
                    SetColor(color);
                }
            }
        }


        /// <summary>
        /// Decimal version of the hex validator. Empty text is allowed, and any other text must
        /// parse as an Int32, so values over 255 pass here and are clamped on accept.
        /// </summary>
        private void OnColorEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            eventArgs.TextValidated = true;

            int color;
            string text = eventArgs.TextChange;
            if ((text.Length > 0) && (Int32.TryParse(text, out color) == false))
            {
                eventArgs.TextValidated = false;
            }
        }

        /// <summary>
        /// Applies one RGB box. Empty text becomes 0, and values over 255 become 255. The colour is
        /// then rebuilt from all three boxes, not just the sender.
        /// </summary>
        private void OnColorEditAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {

            // If the value is empty, default it to 0
            if (sender.Caption.Length == 0)
            {
                sender.Caption = "0";
            }

            int number = 0;
            if (Int32.TryParse(sender.Caption, out number))
            {
                // Clamp the value to 255
                if (number > 255)
                {
                    // Only the caption is rewritten. The rebuilt colour below reads this caption,
                    // so it uses 255.
                    sender.Caption = "255";
                }
                int r, g, b;
                r = g = b = 0;
                // Each component is re-read from its caption. A caption that fails to parse leaves
                // that component at 0.
                Int32.TryParse(mColorRed.Caption, out r);
                Int32.TryParse(mColorGreen.Caption, out g);
                Int32.TryParse(mColorBlue.Caption, out b);
                Color c = new Color(r, g, b);
                
                Vector3 color = CompositorUtil.ColorToVector3(c);
                // The rebuilt colour is compared with the stored one, and only a real change
                // reaches the picker and listeners.
                if (c != mColors[mCurrentIndex])
                {
                    mColorPicker.StartingColor = color;
                    mColorPicker.Color = color;
                    OnColorSelectionChanged(color);
                }
            }
        }

        /// <summary>
        /// Same clamping and rebuild as OnColorEditAccepted, but only when focus moves away by
        /// mouse.
        /// </summary>
        private void OnColorEditFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.InputContext == InputContext.kICMouse)
            {
                // If the value is empty, default it to 0
                if (sender.Caption.Length == 0)
                {
                    sender.Caption = "0";
                }

                int number = 0;
                if (Int32.TryParse(sender.Caption, out number))
                {
                    // Clamp the value to 255
                    if (number > 255)
                    {
                        sender.Caption = "255";
                    }
                    int r, g, b;
                    r = g = b = 0;
                    Int32.TryParse(mColorRed.Caption, out r);
                    Int32.TryParse(mColorGreen.Caption, out g);
                    Int32.TryParse(mColorBlue.Caption, out b);
                    Color c = new Color(r, g, b);

                    Vector3 color = CompositorUtil.ColorToVector3(c);
                    if (c != mColors[mCurrentIndex])
                    {
                        mColorPicker.StartingColor = color;
                        mColorPicker.Color = color;
                        OnColorSelectionChanged(color);
                    }
                }
            }
        }
         
        /// <summary>
        /// Tab cycles the number boxes in a loop: hex, red, green, blue, then back to hex.
        /// </summary>
        private void OnColorTab(WindowBase sender, UIEventArgs args)
        {
            TextEdit nextTextBox = null;

            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.NumberHex:
                    nextTextBox = mColorRed;
                    break;

                case ControlIDs.NumberRed:
                    nextTextBox = mColorGreen;
                    break;

                case ControlIDs.NumberGreen:
                    nextTextBox = mColorBlue;
                    break;

                case ControlIDs.NumberBlue:
                    nextTextBox = mColorHex;
                    break;
            }

            if (nextTextBox != null)
            {
                UIManager.SetFocus(InputContext.kICKeyboard, nextTextBox);
                // Placing the cursor at the end with the anchor at 0 selects the whole text, so
                // typing replaces the value.
                nextTextBox.CursorIndex = (uint)nextTextBox.Caption.Length;
                nextTextBox.AnchorIndex = 0;
            }
        }

        /// <summary>
        /// The swatch and wheel tabs share the picker view and differ only in PresetsVisible. The
        /// numbers tab hides the picker and shows the text boxes.
        /// </summary>
        private void OnWheelTabClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Play the panel shift sound
            Audio.StartSound("ui_panel_shift");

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
        /// Central edit path. It rewrites all four text boxes, stores the colour in the current
        /// channel, repaints that channel's windows, raises OnColorsChanged, and marks the session
        /// changed.
        /// </summary>
        private void OnColorSelectionChanged(Vector3 color)
        {
            // Captions truncate while the stored colour rounds. For example, 0.999 gives 254.745,
            // so the caption shows 254 and the stored value is 255.
            mColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(color.x * 255.0f), (int)(color.y * 255.0f), (int)(color.z * 255.0f));
            mColorRed.Caption = ((int)(color.x * 255.0f)).ToString();
            mColorGreen.Caption = ((int)(color.y * 255.0f)).ToString();
            mColorBlue.Caption = ((int)(color.z * 255.0f)).ToString();

            mColors[mCurrentIndex] = Vector3ToColor(color);

            // Repaints only the current channel on the panel that is showing. Other part panels
            // pick the colour up when OnCASPartBtnClick switches to them.
            WindowBase fillWindow = mTypePanel.GetChildByID((uint)ControlIDs.FillWindow1 + (uint)mCurrentIndex, true);
            fillWindow.ShadeColor = mColors[mCurrentIndex];
            WindowBase colorWindow = mTypePanel.GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)mCurrentIndex, true);
            colorWindow.ShadeColor = mColors[mCurrentIndex];

            // Tell the CAP what the new colors are
            if (OnColorsChanged != null)
            {
                OnColorsChanged(mColors);
            }

            mColorChanged = true;
            mSaveButton.Enabled = true;
        }

        /// <summary>
        /// Hands the current colours to OnColorsSaved listeners and disables Save until the next
        /// change re-enables it.
        /// </summary>
        private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (OnColorsSaved != null)
            {
                OnColorsSaved(mColors);
            }

            mSaveButton.Enabled = false;
        }

        /// <summary>
        /// Switches the visible part panel. It hides the old one, shows the panel at
        /// CASPartPanelFirst plus the button's Tag, repaints that panel from the shared colours,
        /// and raises OnCASPartChanged.
        /// </summary>
        private void OnCASPartBtnClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The Tag holds the part index set in SetupColorSubPanels, either 0 or 1.
            int newIndex = (int)Convert.ToUInt32(sender.Tag);
            // The index starts at -1 and SetupColorSubPanels never sets it, so the first click on
            // any part button always takes the switch path, even for the part already shown.
            if (newIndex != mCurrentCASPartIndex)
            {
                // Hide the old part
                mTypePanel.Visible = false;

                // Show the new part
                mCurrentCASPartIndex = newIndex;
                mTypePanel = mTypePanelParent.GetChildByID((uint)ControlIDs.CASPartPanelFirst
                    + (uint)mCurrentCASPartIndex, true);
                mTypePanel.Visible = true;

                // Repaints every channel in mColors onto the new panel, because edits made earlier
                // only painted the panel that was visible at the time.
                for (int i = 0; i < mColors.Length; ++i)
                {
                    WindowBase fillWindow = mTypePanel.GetChildByID((uint)ControlIDs.FillWindow1 + (uint)i, true);
                    fillWindow.ShadeColor = mColors[i];
                    WindowBase color = mTypePanel.GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)i, true);
                    color.ShadeColor = mColors[i];

                    mSaveButton.Enabled = true;
                }

                // mParts is null when no part list was given, and then the event is not raised.
                if (OnCASPartChanged != null && mParts != null)
                {
                    OnCASPartChanged(mParts[mCurrentCASPartIndex], mColors);
                }

                mColorChanged = true;
            }
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Sets up the four channel buttons of one panel. Drag handlers are added only when there
        /// are at least two channels. Buttons at or beyond numChannels are hidden along with their
        /// selection line.
        /// </summary>
        private void InitColorPanel(WindowBase colorPanel, int numChannels, Color[] colors)
        {
            // Setup the Channels
            for (uint i = 0; i < 4; ++i)
            {
                Button button = colorPanel.GetChildByID((uint)ControlIDs.ButtonChannel1 + i, true) as Button;

                // With a single channel there is nothing to drop onto, so that channel can be
                // selected but not dragged.
                if (numChannels > 1)
                {
                    button.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnButtonChannelMouseDown);
                    button.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnButtonChannelMouseMove);
                    button.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnButtonChannelMouseUp);
                    button.DragEnter += new UIEventHandler<UIDragEventArgs>(OnButtonChannelDragEnter);
                    button.DragDrop += new UIEventHandler<UIDragEventArgs>(OnButtonChannelDragDrop);
                }

                // For example, numChannels 3 shows buttons 0 to 2 and hides button 3. colors is
                // read only for the shown ones.
                button.Visible = i < numChannels;

                // If it is visible, set the corresponding select window corresponding to the channel to the appropriate color
                if (button.Visible)
                {
                    WindowBase fillWindow = colorPanel.GetChildByID((uint)ControlIDs.FillWindow1 + i, true);
                    fillWindow.Visible = true;
                    fillWindow.ShadeColor = colors[i];

                    WindowBase color = colorPanel.GetChildByID((uint)ControlIDs.WindowRegion1 + i, true);
                    color.ShadeColor = colors[i];
                }
                else
                {
                    // If it is not visible, we make sure the selected indicator is not visible on top of it
                    WindowBase line = button.GetChildByID((uint)ControlIDs.ChannelLine, false);
                    line.Visible = false;
                }
            }
        }

        /// <summary>
        /// Makes a channel current. It highlights that channel's line in white, restores the saved
        /// tint on the other lines, and loads the channel's colour into the text boxes and picker.
        /// </summary>
        private void SelectColor(Int32 index)
        {
            // Select the correct index, deselect the other
            for (uint i = 0; i < 4; ++i)
            {
                Button button = mTypePanel.GetChildByID((uint)ControlIDs.ButtonChannel1 + i, true) as Button;
                Window window = button.GetChildByID((uint)ControlIDs.ChannelLine, false) as Window;
                
                // index comes from the id-minus-36 mapping, so it is 0 to 3 and matches exactly
                // one of the four buttons.
                button.Selected = i == index;
                window.ShadeColor = (i == index) ? Color.White : mLineShadeColor;
            }

            // Set before the colour is read, so the captions and picker show the newly selected
            // channel.
            mCurrentIndex = index;

            Vector3 color = ColorToVector3(mColors[mCurrentIndex]);

            mColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(color.x * 255.0f), (int)(color.y * 255.0f), (int)(color.z * 255.0f));
            mColorRed.Caption = ((int)(color.x * 255.0f)).ToString();
            mColorGreen.Caption = ((int)(color.y * 255.0f)).ToString();
            mColorBlue.Caption = ((int)(color.z * 255.0f)).ToString();

            // Set the appropriate color
            mColorPicker.Color = color;
        }

        /// <summary>
        /// Starts the real drag. It tints both cursor thumbnails with the channel's colour, begins
        /// drag-drop with the button itself as the payload, and cancels the pending pickup task.
        /// </summary>
        private void StartColorDrag()
        {
            int index = (int)mDragWindow.ID - 36;
            mCursorColorWindow[0].ShadeColor = mColors[index];
            mCursorColorWindow[1].ShadeColor = mColors[index];
            // The button is passed as the drag data, which is what the drag-enter and drop
            // handlers check for and read the source index from.
            mDragWindow.StartDragDrop(mDragWindow, (uint)CursorId.CursorColorDrag, (uint)CursorId.CursorColorNoDrag, true);
            ClearClickEvent();
            Audio.StartSound("ui_style_pickup");
        }

        /// <summary>
        /// Resets all press-and-drag state. It runs after a drag starts or when the button is
        /// released, so a stale timer cannot start a drag later.
        /// </summary>
        private void ClearClickEvent()
        {
            // Clear the event
            Simulator.DisableScript(mPickupScript);
            // A fresh ObjectGuid replaces the old handle once that script has been disabled.
            mPickupScript = new ObjectGuid();
            mMouseClickPos = kInvalidMousePos;
            mDragWindow = null;
        }

        /// <summary>
        /// Called when the dialog ends. It sets Result, raises OnDialogClosed with the final
        /// colours, deregisters the drag cursors, and detaches the picker handlers.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            // Only an end code equal to kWinExportID (1, which the OK button sends) counts as
            // accepted.
            mResult = endID == kWinExportID ? true : false;

            // Fire the closed event
            if (OnDialogClosed != null)
            {
                OnDialogClosed(mResult, mColorChanged, mColors);
            }

            // Make sure to deregister our cursors as well as the window
            Array CursorIds = Enum.GetValues(typeof(CursorId));
            foreach (CursorId id in CursorIds)
            {
                UIManager.DeRegisterWindowCursor((uint)id);
            }

            if (mColorPicker != null)
            {
                // Removing a new delegate for the same method and target detaches the one added in
                // the constructor, because delegate equality compares target and method.
                mColorPicker.WheelColorChanged -= new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
                mColorPicker.ColorChanged -= new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
            }

            return true;
        }

        /// <summary>
        /// Converts 0..1 floats to 0..255 with rounding by adding 0.5. For example, 0.502 × 255 +
        /// 0.5 = 128.5 gives 128.
        /// </summary>
        private Color Vector3ToColor(Vector3 v)
        {
            return new Color((int)(v.x * 255.0f + 0.5f), (int)(v.y * 255.0f + 0.5f), (int)(v.z * 255.0f + 0.5f));
        }

        /// <summary>
        /// Scales 0..255 components into 0..1. Alpha is not carried over.
        /// </summary>
        private Vector3 ColorToVector3(Color c)
        {
            float scale = 1.0f / 255.0f;
            return new Vector3(c.Red * scale, c.Green * scale, c.Blue * scale);
        }

        /// <summary>
        /// Eye-colour setup. It shows up to two part buttons and their colour panels, each seeded
        /// with the same colours, and makes visible the panel whose part key matches the current
        /// part.
        /// </summary>
        private void SetupColorSubPanels(CASPart[] casPartList, CASPart currentCASPart, int numChannels, Color[] colors)
        {
            mTypePanelParent.Visible = true;

            if (casPartList != null)
            {
                // At most two parts can be shown
                uint count = 2;
                // Caps the shown parts at two. For example, a list of 3 shows 2, and a list of 1
                // shows 1.
                if (count >= casPartList.Length)
                {
                    count = (uint)casPartList.Length;
                }

                for (uint i = 0; i < count; ++i)
                {
                    Button button = mTypePanelParent.GetChildByID((uint)ControlIDs.CASPartBtnFirst + i, true) as Button;
                    button.Visible = true;
                    // The loop index is stored as the button Tag, which OnCASPartBtnClick reads
                    // back to find the panel.
                    button.Tag = i;
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCASPartBtnClick);

                    WindowBase panel = mTypePanelParent.GetChildByID((uint)ControlIDs.CASPartPanelFirst + i, true);
                    InitColorPanel(panel, numChannels, colors);

                    // If more than one listed part has a matching key, the later one ends up as
                    // mTypePanel.
                    if (currentCASPart.Key == casPartList[i].Key)
                    {
                        button.Selected = true;
                        mTypePanel = panel;
                        mTypePanel.Visible = true;
                    }
                }
            }
            else
            {
                // Without a part list, only the first sub-panel is set up, and it becomes the
                // active panel.
                WindowBase panel = mTypePanelParent.GetChildByID((uint)ControlIDs.CASPartPanelFirst, true);
                InitColorPanel(panel, numChannels, colors);
                mTypePanel = panel;
                mTypePanel.Visible = true;
            }
        }

        #endregion
        #region Member Variables

        /// <summary>
        /// Marker meaning no press is in progress, checked by the mouse-move handler.
        /// </summary>
        private readonly Vector2 kInvalidMousePos = new Vector2(-1.0f,-1.0f);

        // For tracking the pick-up and drag
        private ObjectGuid mPickupScript = new ObjectGuid();
        /// <summary>
        /// Thumbnail children of the two drag cursors, at index 0 for the drag cursor and index 1
        /// for the no-drag cursor.
        /// </summary>
        private WindowBase[] mCursorColorWindow = new WindowBase[2];

        // Parameters to the dialog
        private Window mMouseTrap;
        private ColorPicker mColorPicker;
        /// <summary>
        /// The caller's array, edited in place and passed to every event.
        /// </summary>
        private Color[] mColors;
        private Button mSaveButton;

        // Stuff
        private int mCurrentIndex;
        /// <summary>
        /// Screen position of the pending press, or (-1, -1) when there is none.
        /// </summary>
        private Vector2 mMouseClickPos = new Vector2(-1.0f, -1.0f);
        /// <summary>
        /// The part panel index that was last switched to, starting at -1.
        /// </summary>
        private int mCurrentCASPartIndex = -1;
        private WindowBase mTypePanel;
        private WindowBase mTypePanelParent;
        private TextEdit mColorHex;
        private TextEdit mColorRed;
        private TextEdit mColorBlue;
        private TextEdit mColorGreen;
        private WindowBase mColorNumberWindow;
        private WindowBase mDragWindow;
        /// <summary>
        /// The channel line's original tint, used for every unselected channel line.
        /// </summary>
        private Color mLineShadeColor;
        private CASPart[] mParts;
        /// <summary>
        /// Set by any colour edit, drop or part switch, and reported through OnDialogClosed.
        /// </summary>
        private bool mColorChanged;
        private bool mResult = false;
        /// <summary>
        /// The open instance, which is non-null only while a Show call is inside StartModal.
        /// </summary>
        private static CAPSmallMultiColorPickerDialog sDialog;
        #endregion
    }
}
