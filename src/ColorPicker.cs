/*
 * Implements a color picker window with a hue/saturation wheel, a lightness slider, 0–255 red,
 * green and blue text fields, and a grid of preset swatches loaded from a swatch resource. PreInit
 * loads the layout and wires the child controls. Init then seeds the shared mHue, mSaturation and
 * mLightness from WheelColor, fills the presets grid and refreshes every view. Each input handler
 * rewrites that HSV state and calls UpdateColor to turn it back into RGB and raise ColorChanged or
 * WheelColorChanged; ColorFinalized is raised when a gesture ends. With SeparatePresetsAndWheel
 * set, presets drive Color while the wheel, slider and text drive AltColor.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    // Defines a Window that contains a color picker.
    public class ColorPicker : Window
    {
        /// <summary>
        /// Radius of the wheel in wheel-local pixels; the wheel's center also sits at (76.5, 76.5),
        /// so the wheel spans a 153-pixel square.
        /// </summary>
        const float kWheelRadius = 76.5f;
        /// <summary>
        /// Shift between wheel-window coordinates and wheel-local ones: results of
        /// PointFromHueSaturation get it added, and UpdateSelectorPositionPoint subtracts it again.
        /// </summary>
        const float kWheelOffset = 12.0f;
        const float kDegToRad = 0.017453292f;     // deg to rad multiplier.
        /// <summary>
        /// Integer and float scales between 0..1 channels and 0..255 values; conversions truncate
        /// except in UpdateText, which rounds.
        /// </summary>
        const int kColorNumScale = 255;
        const float kColorFloatScale = 255.0f;
        /// <summary>
        /// Caps for NumRows and NumColumns; kMaxNumColumns is also the row stride
        /// PopulatePresetsGrid assumes when walking a swatch array.
        /// </summary>
        const uint kMaxNumRows = 10;
        const uint kMaxNumColumns = 10;

        #region Designer Settings
        /// <summary>
        /// Item layout name that PopulatePresetsGrid falls back to when Init receives a null or
        /// empty one.
        /// </summary>
        string mDefaultLayout = "ColorPresetItem";
        uint mDefaultNumRows = kMaxNumRows;
        uint mDefaultNumColumns = kMaxNumColumns;

        [DesignerEditable((uint)ControlIDs.Layout)]
        public string LayoutName
        {
            get
            {
                return mDefaultLayout;
            }
            set
            {
                mDefaultLayout = value;
            }
        }

        [DesignerEditable((uint)ControlIDs.NumRows)]
        public uint NumRows
        {
            get
            {
                return mDefaultNumRows;
            }
            set
            {
                mDefaultNumRows = value;
                // Values above the cap are clamped, so 14 becomes 10; the same holds for
                // NumColumns.
                if (mDefaultNumRows > kMaxNumRows)
                {
                    mDefaultNumRows = kMaxNumRows;
                }
            }
        }

        [DesignerEditable((uint)ControlIDs.NumColumns)]
        public uint NumColumns
        {
            get
            {
                return mDefaultNumColumns;
            }
            set
            {
                mDefaultNumColumns = value;
                if (mDefaultNumColumns > kMaxNumColumns)
                {
                    mDefaultNumColumns = kMaxNumColumns;
                }
            }
        }
        #endregion

        #region Public Accessors
        /// <summary>
        /// Primary color (Color) and alt color (AltColor) as 0..1 RGB; WheelColor aliases one of
        /// them depending on SeparatePresetsAndWheel.
        /// </summary>
        Vector3 mCurrentColor;
        Vector3 mStartingColor;
        Vector3 mCurrentColor2;
        Vector3 mStartingColor2;

        public Vector3 Color
        {
            get { return mCurrentColor; }
            // Clearing the selection first drops any preset highlight; OnColorUpdate then resyncs
            // the wheel, slider, selector and text from WheelColor, which in separate mode is the
            // alt color rather than the value just stored. No change event is raised.
            set { mPresetsGrid.SelectedItem = -1; mCurrentColor = value; OnColorUpdate(); }
        }

        public Vector3 StartingColor
        {
            get { return mStartingColor; }
            set { mStartingColor = value; }
        }

        public Vector3 AltColor
        {
            get { return mCurrentColor2; }
            set
            {
                mCurrentColor2 = value;
            }
        }

        public Vector3 AltStartingColor
        {
            get { return mStartingColor2; }
            set { mStartingColor2 = value; }
        }

        public bool SeparatePresetsAndWheel
        {
            get { return mSeparatePresetsAndWheel; }
            set { mSeparatePresetsAndWheel = value; }
        }

        public string Swatch
        {
            set
            {
                // Recolors the existing preset items in place, by swatch index, without adding or
                // removing grid cells; if the swatch resource yields no colors, nothing changes.
                Color[] colors = UIManager.GetColorPickerSwatches(ResourceUtils.HashString64(value));
                if (colors != null)
                {
                    int index = 0;
                    mPresetsGrid.SelectedItem = -1;
                    foreach (Color c in colors)
                    {
                        // Slots are null for swatch entries that PopulatePresetsGrid skipped or
                        // could not load, so those colors are passed over while index still
                        // advances.
                        if (mPresetsWindows[index] != null)
                        {
                            Window win = mPresetsWindows[index].GetChildByID((uint)ControlIDs.Swatch, false) as Window;
                            // The Tag is what OnPresetsGridSelect reads back, so it is updated
                            // alongside the visible shade.
                            mPresetsWindows[index].Tag = c;
                            win.ShadeColor = c;
                            win.Invalidate();
                        }

                        index++;
                    }
                }
            }
        }

        public Vector3 WheelColor
        {
            get
            {
                // The wheel, slider and text side works on this color, so in separate mode it
                // edits mCurrentColor2 and leaves the preset color alone.
                if (!mSeparatePresetsAndWheel)
                {
                    return mCurrentColor;
                }
                else
                {
                    return mCurrentColor2;
                }
            }
            set
            {
                if (mSeparatePresetsAndWheel)
                {
                    mCurrentColor2 = value;
                }
                else
                {
                    mCurrentColor = value;
                }
            }
        }

        public bool WheelVisible
        {
            get { return mWheelPanel.Visible; }
            set
            {
                mWheelPanel.Visible = value;
                // The wheel and presets panels are shown one at a time; setting either property
                // hides the other.
                mPresetsPanel.Visible = (value) ? false : true;
            }
        }

        public bool PresetsVisible
        {
            get { return mPresetsPanel.Visible; }
            set
            {
                mWheelPanel.Visible = (value) ? false : true;
                mPresetsPanel.Visible = value;
            }
        }

        public bool TextVisible
        {
            get { return mEditTextHolder.Visible; }
            set
            {
                // The guard keeps repeated sets from shifting the wheel panel twice.
                if (value != mEditTextHolder.Visible)
                {
                    mEditTextHolder.Visible = value;
                    if (value)
                    {
                        // Showing the text fields moves the wheel panel left by half their width;
                        // hiding them moves it back by the same amount.
                        mWheelPanel.Position = new Vector2(mWheelPanel.Position.x - mEditTextHolder.Area.Width / 2, mWheelPanel.Position.y);
                    }
                    else
                    {
                        mWheelPanel.Position = new Vector2(mWheelPanel.Position.x + mEditTextHolder.Area.Width / 2, mWheelPanel.Position.y);
                    }
                }
            }
        }

        public delegate void ColorChangedHandler(Vector3 color);
        public delegate void ColorChangeFinalized();

        public ColorPicker(uint winHandle)
            : base(winHandle)
        {
        }

        public override void PreInit()
        {
            // PreInit must run before Init or any property that touches child controls, since
            // every control field is looked up from this layout.
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("ColorPicker", 0);

            UIManager.LoadLayoutAndAddToWindow(layoutKey, this);

            // Setup the Wheel Panel
            mWheelPanel = GetChildByID((uint)ControlIDs.WheelPanel, true) as Window;
            mWheelPanelDisabledColor = mWheelPanel.ShadeColor;

            // The wheel starts hidden and the presets panel shown; WheelVisible or PresetsVisible
            // switch between them.
            mWheelPanel.Visible = false;

            // Setup the Text
            mRedText = GetChildByID((uint)ControlIDs.RedText, true) as TextEdit;
            // The three channel fields share these handlers; OnRGBTextEditAccept and OnColorTab
            // tell them apart by sender.
            mRedText.TextAccept += OnRGBTextEditAccept;
            mRedText.TextChange += OnRGBTextEditChange;
            mRedText.TextValidate += OnRGBTextEditValidate;
            mRedText.MouseWheel += OnRGBTextEditMouseWheel;
            mRedText.TextEditTab += OnColorTab;

            mGreenText = GetChildByID((uint)ControlIDs.GreenText, true) as TextEdit;
            mGreenText.TextAccept += OnRGBTextEditAccept;
            mGreenText.TextChange += OnRGBTextEditChange;
            mGreenText.TextValidate += OnRGBTextEditValidate;
            mGreenText.MouseWheel += OnRGBTextEditMouseWheel;
            mGreenText.TextEditTab += OnColorTab;

            mBlueText = GetChildByID((uint)ControlIDs.BlueText, true) as TextEdit;
            mBlueText.TextAccept += OnRGBTextEditAccept;
            mBlueText.TextChange += OnRGBTextEditChange;
            mBlueText.TextValidate += OnRGBTextEditValidate;
            mBlueText.MouseWheel += OnRGBTextEditMouseWheel;
            mBlueText.TextEditTab += OnColorTab;

            mEditTextHolder = GetChildByID((uint)ControlIDs.EditTextHolder, true);

            // Setup the Lightness Slider
            mLightnessSlider = GetChildByID((uint)ControlIDs.LightnessSlider, true) as Slider;
            // Dragging updates the color continuously; only the mouse-up raises ColorFinalized.
            mLightnessSlider.SliderValueChange += OnLightnessSliderChanged;
            mLightnessSlider.MouseUp += OnLightnessSliderMouseUp;

            mLightnessSliderWindow = GetChildByID((uint)ControlIDs.LightnessSliderBackground, true) as Window;

            // Setup the Selector and color wheel.
            mSelectorWindow = GetChildByID((uint)ControlIDs.SelectorWindow, true) as Window;

            mWheelWindow = GetChildByID((uint)ControlIDs.WheelWindow, true) as Window;
            // Down, move and up together form a drag: down captures the mouse and sets mColorDrag,
            // move follows the pointer, and up releases the capture and finalizes.
            mWheelWindow.MouseDown += OnWheelMouseDown;
            mWheelWindow.MouseUp += OnWheelMouseUp;
            mWheelWindow.MouseMove += OnWheelMouseMove;

            mWheelImage = GetChildByID((uint)ControlIDs.WheelImage, true) as Window;

            mSelectorFill = mWheelWindow.GetChildByID((uint)ControlIDs.SelectorFill, true) as Window;

            #region Presets
            mPresetsPanel = GetChildByID((uint)ControlIDs.PresetsPanel, true) as Window;
            if (mPresetsPanel != null)
            {
                mPresetsPanel.Visible = true;
            }

            mPresetsGrid = GetChildByID((uint)ControlIDs.PresetsGrid, true) as ItemGrid;
            mPresetsGrid.ItemClicked += OnPresetsGridSelect;
            #endregion

            //Auto center offset
            Rect screenRect = this.Area;
            float offsetX, offsetY;
            // When the picker window is smaller than the wheel panel, the panel is shifted up and
            // left by half the overflow; for example, an area 150 high with a 200-high panel moves
            // it up by 25.
            offsetX = mWheelPanel.Position.x;
            offsetY = mWheelPanel.Position.y;

            // make the color picker fit inside the parent window.
            if (screenRect.Height < mWheelPanel.Area.Height)
            {
                offsetY -= ((mWheelPanel.Area.Height - screenRect.Height) / 2);
            }

            // make the color picker fit inside the parent window.
            if (screenRect.Width < mWheelPanel.Area.Width)
            {
                offsetX -= ((mWheelPanel.Area.Width - screenRect.Width) / 2);
            }

            mWheelPanel.Position = new Vector2(offsetX, offsetY);
        }

        public void Init(string swatchResource, string itemLayoutName, uint numRows, uint numColumns)
        {
            // Seeds the HSV state from the current wheel color, so Color or AltColor should be set
            // before Init.
            Vector3 startingColor = WheelColor;
            ColorPicker.ColorToHSV(startingColor.x, startingColor.y, startingColor.z, out mHue, out mSaturation, out mLightness);
            if (!mSeparatePresetsAndWheel)
            {
                mPresetsGrid.SelectedItem = -1;
            }
            mPresetsGrid.VisibleRows = numRows;
            mPresetsGrid.VisibleColumns = numColumns;

            // Load in the Swatch
            PopulatePresetsGrid(swatchResource, itemLayoutName, numRows, numColumns);

            // Refresh order matters: UpdateSelector recomputes mHue and mSaturation from the
            // selector's point, and UpdateColor converts that HSV back to RGB and raises
            // ColorChanged (and, in separate mode, WheelColorChanged) before UpdateText shows the
            // result.
            UpdateWheel();
            UpdateSlider();
            UpdateSelector();
            UpdateColor(false);
            if (mSeparatePresetsAndWheel)
            {
                UpdateColor(true);
            }

            UpdateText();
        }

        public void Init(string swatchResource, string itemLayoutName)
        {
            // Uses the designer-set row and column counts, which their setters have already
            // clamped to 10.
            Init(swatchResource, itemLayoutName, mDefaultNumRows, mDefaultNumColumns);
        }

        /// <summary>
        /// ColorChanged carries mCurrentColor; WheelColorChanged carries mCurrentColor2 and fires
        /// only for wheel-side edits in separate mode; ColorFinalized marks the end of a drag, a
        /// slider release, a text accept or a preset click.
        /// </summary>
        public event ColorChangedHandler ColorChanged;
        public event ColorChangedHandler WheelColorChanged;
        public event ColorChangeFinalized ColorFinalized;

        public void UpdateColorChange()
        {
            // Resyncs every view from WheelColor without raising any event, unlike UpdateColor.
            Vector3 pickedColor = WheelColor;
            Color c = new Color((int)(pickedColor.x * kColorFloatScale), (int)(pickedColor.y * kColorFloatScale), (int)(pickedColor.z * kColorFloatScale));

            mSelectorFill.ShadeColor = c;

            ColorPicker.ColorToHSV(pickedColor.x, pickedColor.y, pickedColor.z, out mHue, out mSaturation, out mLightness);

            UpdateWheel();
            UpdateSlider();
            UpdateText();

            // The selector point goes through UpdateSelectorPositionPoint, which removes
            // kWheelOffset again and overwrites mHue and mSaturation with the values recovered
            // from that point.
            Vector2 v2Point = PointFromHueSaturation(mHue, mSaturation);
            v2Point.x += kWheelOffset;
            v2Point.y += kWheelOffset;
            UpdateSelectorPositionPoint(v2Point);

            // Snap lightness slider to pure state.
            float r, g, b;
            // The slider background shows the current hue and saturation at full value, the
            // brightest end of the lightness range.
            ColorPicker.HSVtoColor(mHue, mSaturation, 1.0f, out r, out g, out b);
            mLightnessSliderWindow.ShadeColor = new Color((int)(r * kColorFloatScale), (int)(g * kColorFloatScale), (int)(b * kColorFloatScale));
        }

        #endregion


        #region Private
        /// <summary>
        /// Child control IDs matched against the loaded layout, plus the IDs of the
        /// designer-editable properties.
        /// </summary>
        enum ControlIDs : uint
        {
            Swatch = 0x00000002,
            Layout = 0x08337910,
            NumRows = 0x08337911,
            NumColumns = 0x08337912,
            WheelPanel = 0x72C62D10,
            RedText = 0x72C62D11,
            GreenText = 0x72C62D12,
            BlueText = 0x72C62D13,
            LightnessSlider = 0x72C62D14,
            SelectorWindow = 0x72C62D15,
            WheelWindow = 0x72C62D16,
            SelectorFill = 0x72C62D17,
            WheelImage = 0x72C62D18,
            LightnessSliderBackground = 0x72C62D19,
            PresetsPanel = 0x72C62D20,
            PresetsGrid = 0x72C62D21,
            EditTextHolder = 0x72C62D22,
        }

        private bool ColorsEqual(Vector3 c1, Vector3 c2)
        {
            // Per-channel absolute tolerance of 0.0005, well under one 0..255 step of about
            // 0.0039.
            if (Math.Abs(c1.x - c2.x) <= 0.0005f && Math.Abs(c1.y - c2.y) <= 0.0005f && Math.Abs(c1.z - c2.z) <= 0.0005f)
            {
                return true;
            }
            return false;
        }

        void PopulatePresetsGrid(string swatchResource, string itemLayoutName, uint numRows, uint numColumns)
        {
            if (swatchResource == null)
            {
                swatchResource = "dm_swatch_basics";
            }
            // Set cell area size to the first valid preset item size.
            bool setCellArea = false;
            Color[] colors = UIManager.GetColorPickerSwatches(ResourceUtils.HashString64(swatchResource));
            if (colors != null)
            {
                // One slot per swatch color, indexed like the swatch array, so entries that are
                // skipped leave null slots.
                mPresetsWindows = new WindowBase[colors.Length];

                if (itemLayoutName == null || itemLayoutName.Equals(String.Empty))
                {
                    itemLayoutName = mDefaultLayout;
                }

                ResourceKey itemLayout = ResourceKey.CreateUILayoutKey(itemLayoutName, 0);
                mPresetsGrid.Clear();

                uint row = 0;
                uint column = 0;

                int index = 0;

                // The swatch array is walked as rows of kMaxNumColumns entries: within a row only
                // the first numColumns are added, and after kMaxNumColumns entries the next row
                // starts, until numRows rows are done. With numColumns 6, numRows 2 and 25 colors,
                // entries 0–5 and 10–15 are added, 6–9 and 16–19 are skipped, and entry 20 ends
                // the loop.
                foreach (Color c in colors)
                {
                    bool addChild = true;
                    if (column >= numColumns)
                    {
                        addChild = false;
                        if (column >= kMaxNumColumns)
                        {
                            ++row;
                            if (row >= numRows)
                            {
                                break;
                            }
                            else
                            {
                                addChild = true;
                                // Column is reset to 0 here and then incremented at the bottom, so
                                // the entry after this one lands at column 1.
                                column = 0;
                            }
                        }
                    }

                    if (addChild)
                    {
                        // Each preset loads its own copy of the item layout and takes the window
                        // exported with ID 1.
                        WindowBase win = UIManager.LoadLayout(itemLayout).GetWindowByExportID(1);

                        if (win != null)
                        {
                            mPresetsWindows[index] = win;
                            Window swatch = win.GetChildByID((uint)ControlIDs.Swatch, false) as Window;
                            swatch.ShadeColor = c;
                            swatch.Invalidate();
                            win.Tag = c;
                            if (!setCellArea)
                            {
                                // Every grid cell takes the size of the first item that loaded.
                                mPresetsGrid.CellArea = new Vector2(win.Area.Width, win.Area.Height);
                                setCellArea = true;
                            }
                            mPresetsGrid.AddItem(new ItemGridCellItem(win, c));
                        }
                    }

                    // index and column advance for skipped entries too, keeping mPresetsWindows
                    // aligned with the swatch array.
                    index++;
                    column++;
                }
            }
        }

        private void OnColorUpdate()
        {
            UpdateColorChange();
        }
        #endregion


        #region Events
        void OnRGBTextEditMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Marks every mouse-wheel event on the channel fields as handled.
            eventArgs.Handled = true;
        }

        void OnRGBTextEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            string caption = eventArgs.TextChange;
            int test;

            // Accepts empty text or anything Int32.TryParse reads. TryParse also takes surrounding
            // whitespace and a sign, so spaces are rejected separately, while a leading minus
            // passes here and is clamped on accept.
            eventArgs.TextValidated = (caption.Length == 0 || Int32.TryParse(caption, out test));
            eventArgs.TextValidated &= !caption.Contains(" ");
        }

        void OnRGBTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
        }

        void OnRGBTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            // Empty text counts as 0.
            if (string.IsNullOrEmpty(sender.Caption))
            {
                sender.Caption = "0";
            }
            // The value is clamped to 0..255 and the caption rewritten to match, so 300 shows as
            // 255.
            int value = Int32.Parse(sender.Caption);
            if (value < 0)
            {
                value = 0;
                sender.Caption = "0";
            }
            else if (value > kColorNumScale)
            {
                value = kColorNumScale;
                sender.Caption = value.ToString();
            }

            Vector3 color = WheelColor;

            if (sender == mRedText)
            {
                color.x = (float)value / kColorFloatScale;
            }
            else if (sender == mGreenText)
            {
                color.y = (float)value / kColorFloatScale;
            }
            else if (sender == mBlueText)
            {
                color.z = (float)value / kColorFloatScale;
            }

            // The edited RGB is converted to HSV first because the refresh below works from the
            // HSV state.
            ColorPicker.ColorToHSV(color.x, color.y, color.z, out mHue, out mSaturation, out mLightness);

            WheelColor = color;
            mPresetsGrid.SelectedItem = -1;

            UpdateSlider();
            UpdateWheel();
            // UpdateSelector re-derives hue and saturation from the wheel point, and UpdateColor
            // then rebuilds the stored RGB from that HSV rather than keeping the typed values as
            // they are.
            UpdateSelector();
            UpdateColor(mSeparatePresetsAndWheel);

            if (!mSeparatePresetsAndWheel)
            {
                mPresetsGrid.SelectedItem = -1;
            }

            if (ColorFinalized != null)
            {
                ColorFinalized();
            }
        }

        void OnColorTab(WindowBase sender, UIEventArgs args)
        {
            TextEdit toFocus = null;

            // Tab cycles red, green, blue and back to red.
            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.RedText:
                    toFocus = mGreenText;
                    break;
                case ControlIDs.GreenText:
                    toFocus = mBlueText;
                    break;
                case ControlIDs.BlueText:
                    toFocus = mRedText;
                    break;
            }

            if (toFocus != null)
            {
                UIManager.SetFocus(InputContext.kICKeyboard, toFocus);
                // With the cursor at the end and the anchor at 0, the whole caption of the newly
                // focused field is selected.
                toFocus.CursorIndex = (uint)toFocus.Caption.Length;
                toFocus.AnchorIndex = 0;
            }
        }

        void OnLightnessSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            mPresetsGrid.SelectedItem = -1;

            // Inverse of UpdateSlider: slider values grow as lightness falls. With a MaxValue of
            // 256, a slider value of 64 gives lightness 0.75.
            mLightness = (float)(256 - slider.Value) / (float)(slider.MaxValue);

            // Only the value component changes here; hue and saturation keep their current values.
            UpdateWheel();
            UpdateColor(mSeparatePresetsAndWheel);
            UpdateText();

            if (!mSeparatePresetsAndWheel)
            {
                mPresetsGrid.SelectedItem = -1;
            }
        }

        void OnLightnessSliderMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (ColorFinalized != null)
            {
                ColorFinalized();
            }
        }

        void OnWheelMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Only the left button starts a drag.
            if ((eventArgs.MouseKey & MouseKeys.kMouseLeft) == MouseKeys.kMouseLeft)
            {
                mPresetsGrid.SelectedItem = -1;

                // Capturing the mouse to the wheel window keeps move and up events arriving while
                // the pointer is off the wheel; OnWheelMouseUp releases the capture.
                UIManager.SetCaptureTarget(InputContext.kICMouse, mWheelWindow);
                UpdateSelectorPosition(eventArgs.MousePosition, true);
                UpdateText();

                mColorDrag = true;

                if (!mSeparatePresetsAndWheel)
                {
                    mPresetsGrid.SelectedItem = -1;
                }
            }
        }

        void OnWheelMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // mColorDrag ensures the release and ColorFinalized happen only for a drag that began
            // on the wheel.
            if (mColorDrag && (eventArgs.MouseKey & MouseKeys.kMouseLeft) == MouseKeys.kMouseLeft)
            {
                mColorDrag = false;

                UIManager.ReleaseCapture(InputContext.kICMouse, mWheelWindow);

                if (ColorFinalized != null)
                {
                    ColorFinalized();
                }
            }
        }

        void OnWheelMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mColorDrag)
            {
                UpdateSelectorPosition(eventArgs.MousePosition, true);
                UpdateText();
            }
        }

        void OnPresetsGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
            // The clicked item's Tag holds the swatch Color set by PopulatePresetsGrid or the
            // Swatch setter.
            Color jC = (Color)itemClicked.mWin.Tag;
            mCurrentColor.x = (float)jC.Red / kColorFloatScale;
            mCurrentColor.y = (float)jC.Green / kColorFloatScale;
            mCurrentColor.z = (float)jC.Blue / kColorFloatScale;
            // Outside separate mode the preset becomes the wheel color and every view resyncs; in
            // separate mode the wheel state is left alone and ColorChanged is raised with the
            // preset color.
            if (!mSeparatePresetsAndWheel)
            {
                ColorToHSV(mCurrentColor.x, mCurrentColor.y, mCurrentColor.z, out mHue, out mSaturation, out mLightness);
                UpdateSlider();
                UpdateWheel();
                UpdateSelector();
                UpdateColor(false);
                UpdateText();
            }
            else
            {
                UpdateColor(false);
            }
            if (ColorFinalized != null)
            {
                ColorFinalized();
            }
        }
        #endregion


        #region UI Logic
        /// <summary>
        /// Converts the shared HSV state to RGB and stores it. altColor true writes mCurrentColor2
        /// and raises WheelColorChanged; false writes mCurrentColor only outside separate mode and
        /// raises ColorChanged. The selector fill shows the result only when it is the wheel's
        /// color.
        /// </summary>
        void UpdateColor(bool altColor)
        {
            float r, g, b;

            HSVtoColor(mHue, mSaturation, mLightness, out r, out g, out b);

            if (altColor)
            {
                mCurrentColor2.Set(r, g, b);

                if (WheelColorChanged != null)
                {
                    this.WheelColorChanged(mCurrentColor2);
                }
            }
            else
            {
                // In separate mode mCurrentColor belongs to the presets, so the wheel's HSV does
                // not overwrite it.
                if (!mSeparatePresetsAndWheel)
                {
                    mCurrentColor.Set(r, g, b);
                }

                if (ColorChanged != null)
                {
                    this.ColorChanged(mCurrentColor);
                }
            }

            if (!mSeparatePresetsAndWheel || altColor)
            {
                Color c = new Color((int)((r * kColorFloatScale)), (int)((g * kColorFloatScale)), (int)((b * kColorFloatScale)));
                mSelectorFill.ShadeColor = c;
            }

            // Snap lightness slider to pure state.
            HSVtoColor(mHue, mSaturation, 1.0f, out r, out g, out b);
            mLightnessSliderWindow.ShadeColor = new Color((int)(r * kColorFloatScale), (int)(g * kColorFloatScale), (int)(b * kColorFloatScale));
        }

        void UpdateWheel()
        {
            // The wheel image is tinted a gray matching the current lightness, e.g. 0.5 gives 127,
            // so the whole wheel darkens as lightness drops.
            int l = (int)(mLightness * (float)kColorFloatScale);
            Color c = new Color(l, l, l);

            mWheelImage.ShadeColor = c;
        }

        void UpdateSlider()
        {
            // Slider position is inverted, so lightness 1 gives the smallest value; with a
            // MaxValue of 256, lightness 0.75 gives 64.
            mLightnessSlider.Value = 256 - (int)(mLightness * mLightnessSlider.MaxValue);
        }

        void UpdateSelector()
        {
            Vector2 point = PointFromHueSaturation(mHue, mSaturation);
            point.x += kWheelOffset;
            point.y += kWheelOffset;
            UpdateSelectorPosition(point, false);
        }

        void UpdateText()
        {
            Vector3 c = WheelColor;
            // Rounds rather than truncates: a channel of 0.5 shows as 128, because Math.Round's
            // default rounds 127.5 to the even 128, where the other conversions give 127.
            int red = (int)Math.Round(c.x * kColorFloatScale);
            int green = (int)Math.Round(c.y * kColorFloatScale);
            int blue = (int)Math.Round(c.z * kColorFloatScale);

            // The write-back stores the same value to whichever color WheelColor targets.
            WheelColor = c;

            mRedText.Caption = red.ToString();
            mGreenText.Caption = green.ToString();
            mBlueText.Caption = blue.ToString();
        }

        void UpdateSelectorPositionPoint(Vector2 mousePos)
        {
            // Turns the incoming point into wheel-local coordinates, then measures it from the
            // wheel center.
            mousePos.x -= kWheelOffset;
            mousePos.y -= kWheelOffset;

            Vector2 ColorWheelCenter = mousePos;
            ColorWheelCenter.x -= kWheelRadius;
            ColorWheelCenter.y -= kWheelRadius;

            float radius = ColorWheelCenter.Length();

            // A point outside the wheel is pulled onto its rim along the same direction: local
            // (176.5, 76.5) is 100 right of center, so it becomes (153, 76.5) with saturation 1.
            if (radius > kWheelRadius)
            {
                ColorWheelCenter.x /= radius;
                ColorWheelCenter.y /= radius;
                radius = kWheelRadius;

                mousePos = ColorWheelCenter;
                mousePos.x *= radius;
                mousePos.y *= radius;

                mousePos.x += kWheelRadius;
                mousePos.y += kWheelRadius;
            }

            // Update the selector's rect.
            Rect rect = mSelectorWindow.Area;
            Vector2 topLeft = rect.TopLeft;
            Vector2 bottomRight = rect.BottomRight;

            float width = rect.Width;
            float height = rect.Height;

            // The selector window keeps its size and is placed 2 pixels right of and below the
            // clamped point.
            topLeft.x = mousePos.x + 2.0f;
            topLeft.y = mousePos.y + 2.0f;

            bottomRight.x = topLeft.x + width;
            bottomRight.y = topLeft.y + height;

            rect.TopLeft = topLeft;
            rect.BottomRight = bottomRight;

            mSelectorWindow.Area = rect;

            // Hue and saturation come from the clamped point, so saturation never exceeds 1.
            HueSaturationFromPoint(mousePos, out mHue, out mSaturation);
        }

        /// <summary>
        /// With updateColor false this only moves the selector and rewrites hue and saturation;
        /// true also pushes the new color through UpdateColor.
        /// </summary>
        void UpdateSelectorPosition(Vector2 mousePos, bool updateColor)
        {
            UpdateSelectorPositionPoint(mousePos);

            if (updateColor)
            {
                UpdateColor(mSeparatePresetsAndWheel);
            }
        }

        /// <summary>
        /// Inverse of PointFromHueSaturation for wheel-local points. atan2(x, -y) measures the
        /// angle from straight up, and flipping it with 1 - angle matches the (-sin, -cos) of
        /// DirectionFromAngle, so a point at angle a comes back as a. That angle then goes through
        /// HueFromAngle.
        /// </summary>
        static void HueSaturationFromPoint(Vector2 mousePos, out float hue, out float saturation)
        {
            Vector2 ColorWheelCenter = mousePos;
            ColorWheelCenter.x -= kWheelRadius;
            ColorWheelCenter.y -= kWheelRadius;

            float radius = ColorWheelCenter.Length();

            // Skipping the normalization at the exact center avoids dividing by zero; saturation
            // is 0 there.
            if (radius > 0)
            {
                ColorWheelCenter.x /= radius;
                ColorWheelCenter.y /= radius;
            }

            float angle = (float)Math.Atan2(ColorWheelCenter.x, -ColorWheelCenter.y) / 6.2831855f; // TWO_PI
            if (angle < 0)
            {
                angle += 1;
            }
            angle = 1 - angle;
            angle *= 360.0f;

            hue = HueFromAngle(angle);
            saturation = radius / kWheelRadius;
        }

        /// <summary>
        /// Gives the wheel-local point for a hue and saturation, before kWheelOffset is added. Hue
        /// 0 maps to angle 270 and direction (1, 0), so full saturation lands at (153, 76.5) on the
        /// right rim.
        /// </summary>
        static Vector2 PointFromHueSaturation(float hue, float saturation)
        {
            Vector2 Direction = DirectionFromHue(hue);

            float radius = saturation * kWheelRadius;

            Direction.x *= radius;
            Direction.y *= radius;

            Direction.x += kWheelRadius;
            Direction.y += kWheelRadius;

            return Direction;
        }

        static Vector2 DirectionFromHue(float hue)
        {
            float angle = AngleFromHue(hue);
            return DirectionFromAngle(angle);
        }

        static Vector2 DirectionFromAngle(float angle)
        {
            angle *= kDegToRad;
            Vector2 direction = new Vector2((float)(-Math.Sin(angle)), (float)(-Math.Cos(angle)));
            direction.Normalize();

            return direction;
        }

        /// <summary>
        /// Breakpoints for a piecewise-linear mapping between hue and wheel angle: each 30-degree
        /// wheel sector covers the hue range between two consecutive entries, read as degrees, with
        /// values above 360 wrapping past 0.
        /// </summary>
        static float[] sHues = new float[]
		{
			 47.0f,
			 59.0f,
			 97.0f,
			135.0f,
			170.0f,
			199.0f,
			236.0f,
			270.0f,
			305.0f,
			360.0f,
			378.0f,
			395.0f,
			407.0f,
			407.0f
		};

        /// <summary>
        /// Maps a 0..1 hue to a wheel angle in degrees. Hue 0.5 becomes 180, which lies between 170
        /// and 199 at index 5, giving 4 * 30 + (180 - 170) / 29 * 30, about 130.3.
        /// </summary>
        internal static float AngleFromHue(float hue)
        {
            hue *= 360.0f;

            // Hues at or below the first breakpoint are moved up a full turn so they fall in the
            // wrapped top of the table; hue 0 becomes 360 and maps to angle 270.
            if (hue <= sHues[0])
            {
                hue += 360.0f;
            }

            float Angle = 0;

            for (int i = 0, count = sHues.Length - 1; i < count; i++)
            {
                if (sHues[i] > hue)
                {
                    Angle = (i - 1) * 30;

                    float angleLow = sHues[i - 1];
                    float angleHi = sHues[i];
                    float delta = angleHi - angleLow;
                    Angle += ((hue - angleLow) / delta) * 30f;
                    break;
                }
            }

            return Angle;
        }

        /// <summary>
        /// Inverse of AngleFromHue: the 30-degree sector picks two breakpoints, and the angle's
        /// position inside that sector interpolates between them. Angle 130.3 uses index 4 with a
        /// lerp of about 0.34 and returns about 0.5.
        /// </summary>
        internal static float HueFromAngle(float angle)
        {
            float Hue = 0;
            int index = (int)(Math.Floor(angle / 30.0f));
            float lerpVal = (angle - (float)(index * 30.0f)) / 30.0f;

            float angleLow = sHues[index] / 360f;
            // Breakpoints at or above 360 wrap to the start of the hue range, so angle 270 yields
            // 0 rather than 1.
            if (angleLow >= 1.0f)
                angleLow -= 1f;

            float angleHi = sHues[index + 1] / 360f;
            if (angleHi > 1f)
                angleHi -= 1f;

            Hue = angleLow + ((angleHi - angleLow) * lerpVal);

            return Hue;
        }

        /// <summary>
        /// Sextant-based HSV to RGB with hue as a 0..1 fraction of a turn; hue 1 wraps to 0. Hue
        /// 0.5, saturation 1 and value 1 give sector 3 with f 0, so red 0, green 1 and blue 1.
        /// </summary>
        internal static void HSVtoColor(float hue, float saturation, float value, out float red, out float green, out float blue)
        {
            double h, s, v;
            double r = 0, g = 0, b = 0;
            double i, f, p, q, t;
            int j;

            h = (hue * 360.0) % 360.0;
            s = saturation;
            v = value;
            if (s == 0)
            {
                // The color is a shade of gray because it has no hue, or saturation, which is like having no color.
                r = v;
                g = v;
                b = v;
            }
            else
            {
                // Which color area is it? Each hexagon is 60 degrees wide.
                t = h / 60.0;
                j = (int)Math.Floor(t);
                f = t - j;
                p = v * (1.0 - s);
                q = v * (1.0 - s * f);
                // t is reused: first the position in sextants, then the rising channel of the
                // current sector.
                t = v * (1.0 - s * (1.0 - f));

                switch (j)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            red = (float)r;
            green = (float)g;
            blue = (float)b;
        }

        /// <summary>
        /// Returns hue as a 0..1 fraction and value as the largest channel, so the mLightness
        /// fields hold HSV value. For (1, 0.5, 0) the red branch gives (0.5 - 0) / 1 = 0.5 sextant,
        /// hence hue 30/360 (about 0.083), saturation 1 and value 1.
        /// </summary>
        internal static void ColorToHSV(float red, float green, float blue, out float hue, out float saturation, out float value)
        {
            double h, s, v, t;
            double r, g, b;
            double minVal, maxVal, delta;

            r = red;
            g = green;
            b = blue;

            minVal = Math.Min(Math.Min(r, g), b);
            maxVal = Math.Max(Math.Max(r, g), b);
            v = maxVal;
            delta = maxVal - minVal;
            // Black and every gray have no defined hue, so they get hue 0 and saturation 0.
            if ((maxVal != 0) && (delta != 0))
            {
                s = delta / maxVal;
                if (r == maxVal)
                {
                    h = (g - b) / delta;
                }
                else if (g == maxVal)
                {
                    h = 2.0 + (b - r) / delta;
                }
                else
                {
                    h = 4.0 + (r - g) / delta;
                }
            }
            else
            {
                // Gray.
                s = 0;
                h = 0;
            }

            h *= 60.0;
            // Negative results from the red branch (blue above green) wrap to the top of the
            // circle before scaling to 0..1.
            if (h < 0)
            {
                h += 360.0;
            }
            h /= 360.0;

            hue = (float)h;
            saturation = (float)s;
            value = (float)v;
        }
        #endregion

        private Window mWheelPanel;
        private TextEdit mRedText;
        private TextEdit mGreenText;
        private TextEdit mBlueText;
        private Slider mLightnessSlider;
        private Window mLightnessSliderWindow;
        private Window mSelectorWindow;
        private Window mSelectorFill;
        private Window mWheelWindow;
        private Window mWheelImage;

        private WindowBase mEditTextHolder;

        /// <summary>
        /// Shared HSV state, each part in 0..1, written by the input handlers and read by
        /// UpdateColor, UpdateWheel, UpdateSlider and UpdateSelector.
        /// </summary>
        private float mHue = 0;
        private float mSaturation = 0;
        private float mLightness = 0;

        private Color mWheelPanelDisabledColor;

        private Window mPresetsPanel;
        private ItemGrid mPresetsGrid;
        /// <summary>
        /// Preset item windows indexed by swatch position, null for entries not shown.
        /// </summary>
        WindowBase[] mPresetsWindows;
        /// <summary>
        /// When set, presets and wheel edit separate colors; see WheelColor.
        /// </summary>
        private bool mSeparatePresetsAndWheel = false;
        /// <summary>
        /// True only between a left-button press on the wheel and the matching release.
        /// </summary>
        private bool mColorDrag = false;
    }
}
