/*
 * Shows a Create-a-Sim panel for editing the pattern colors of the first worn tail or upper-body
 * part, with up to four color channels. SetState picks the part and camera from the physical
 * state. SetPart reads the part's design preset and takes one color from each enabled pattern, in
 * order. The color picker and channel drag-and-drop both write into mColors, and OnColorsChanged
 * writes those colors back into a freshly parsed preset and asks the model to commit it. A static
 * singleton is created by Load and torn down by Unload, either directly or after the fade-out
 * finishes.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.Gameplay.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Metadata;

namespace Sims3.UI.CAS
{
    public class CASScales : Window, ICASUINode
    {
        #region Member Variables

        // Controls
        // UI element: color picker.
        private ColorPicker mColorPicker;

        // Colors
        private Color[] mColors;
        /// <summary>
        /// Index into mColors of the selected channel; InitColorPanel resets it to 0 when a new
        /// part has fewer channels.
        /// </summary>
        private int mCurrentIndex;

        // Drag and Drop Variables
        private WindowBase mDragWindow;
        /// <summary>
        /// Screen position of the pending left-button press on a channel; it equals
        /// kInvalidMousePos when no press is pending, and the move handler checks for that.
        /// </summary>
        private Vector2 mMouseClickPos = new Vector2(-1.0f, -1.0f);
        private readonly Vector2 kInvalidMousePos = new Vector2(-1.0f, -1.0f);
        /// <summary>
        /// Handle of the delayed task that starts a drag if the button is held; ClearClickEvent
        /// disables it and replaces it with an empty guid.
        /// </summary>
        private ObjectGuid mPickupScript = new ObjectGuid();
        /// <summary>
        /// Original shade of the separator line, captured in Init before the line is tinted white;
        /// SelectColor restores it on unselected channels.
        /// </summary>
        private Color mLineShadeColor;
        /// <summary>
        /// Set by live picker changes and cleared after a finalized commit, so a finalize with no
        /// preceding change commits nothing.
        /// </summary>
        private bool mColorChanged;

        // Info on our current part
        private CASPart mCurrentPart;
        /// <summary>
        /// Preset string read from the model in SetPart; OnColorsChanged parses it again on every
        /// change rather than keeping the parsed form.
        /// </summary>
        private string mCurrentColorPreset;

        // Number of color channels.
        private int mNumChannels;

        // For fading
        private FadeEffect mFadeEffect;
        /// <summary>
        /// Fade duration found in Init, kept so that it can be restored after Activate sets the
        /// duration to 0 for a fast transition.
        /// </summary>
        private float mFadeTime;

        // Variables that are needed for re-setting up the cursors.
        private String[] kMaterialVariableNames = { "Pattern A", "Pattern B", "Pattern C", "Pattern D" };
        /// <summary>
        /// Thumbnails inside the two drag cursor windows; StartColorDrag tints both with the
        /// dragged channel's color.
        /// </summary>
        private WindowBase[] mCursorColorWindow = new WindowBase[2];

        /// <summary>
        /// Caption set by SetState to the Scales or Top string, depending on which part is edited.
        /// </summary>
        private Text mTitleText;
        #endregion

        #region Loading/Unloading
        /// <summary>
        /// Layout that owns the panel; Unload shuts it down and disposes it.
        /// </summary>
        static Layout sScalesLayout;
        internal static CASScales gSingleton = null;
        /// <summary>
        /// Loads the panel layout into the CAS UI category and takes the window with export ID 1 as
        /// the singleton instance.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASScales", 0);

            sScalesLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);

            gSingleton = sScalesLayout.GetWindowByExportID(1) as CASScales;
        }

        /// <summary>
        /// Drops the singleton and releases the layout; it is safe to call twice because each step
        /// checks for null first.
        /// </summary>
        static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }

            if (sScalesLayout != null)
            {
                sScalesLayout.Shutdown();
                sScalesLayout.Dispose();
                sScalesLayout = null;
            }
        }

        /// <summary>
        /// True only while the panel is loaded and its current part has the given body type.
        /// </summary>
        internal static bool IsEditing(BodyTypes type)
        {
            return gSingleton != null && gSingleton.mCurrentPart.BodyType == type;
        }
        #endregion

        #region Constructor/Destructor/Initialization
        public CASScales(uint winHandle) :
            base(winHandle) { }

        /// <summary>
        /// Finds the first FadeEffect on the window and records its duration, hooks the fade, tab
        /// and picker events, and registers the two drag cursors built from the cursor layout.
        /// </summary>
        public override void Init()
        {
            foreach (object effect in this.EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            // The fade-finished handler either unloads the panel or restores the fade duration,
            // depending on visibility.
            this.FadeTransitionFinished += OnFadeFinished;

            mTitleText = GetChildByID((uint)ControlIDs.Title, true) as Text;

            mCurrentIndex = 0;
            //
            // Wire Events
            //
            // Swatch Tab
            Button wheelButton = GetChildByID((uint)ControlIDs.TabSwatch, true) as Button;
            wheelButton.Click += OnWheelTabClick;

            // Wheel Tab
            wheelButton = GetChildByID((uint)ControlIDs.TabColorWheel, true) as Button;
            wheelButton.Click += OnWheelTabClick;
            //
            // Init Color Picker
            //
            mLineShadeColor = GetChildByID((uint)ControlIDs.ChannelLine, true).ShadeColor;
            GetChildByID((uint)ControlIDs.ChannelLine, true).ShadeColor = (Color)Color.Preset.White;
            mColorPicker = GetChildByID((uint)ControlIDs.ColorPickerID, true) as ColorPicker;
            mColorPicker.Init(null, "HairColorGridItem", 6u, 7u);
            mColorPicker.SeparatePresetsAndWheel = false;
            // Wheel and preset changes share one handler that updates the current channel live,
            // while ColorFinalized performs the finalized commit.
            mColorPicker.WheelColorChanged += new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
            mColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler(OnColorSelectionChanged);
            mColorPicker.ColorFinalized += new ColorPicker.ColorChangeFinalized(OnColorSelectionFinalized);

            //
            // Create cursor windows
            //
            ResourceKey cursorResourceKey = ResourceKey.CreateUILayoutKey("CompositorDragCursor", 0);

            Layout layout = UIManager.LoadLayout(cursorResourceKey);

            WindowBase window = layout.GetWindowByExportID(1);
            window = layout.GetWindowByExportID(5);
            window.Visible = true;
            mCursorColorWindow[0] = window.GetChildByID((uint)ControlIDs.GridItemThumbnail, true);
            // Registers this window as the color-drag cursor with an 18 by 18 pixel hotspot
            // offset; the no-drag cursor below uses the same offset.
            UIManager.RegisterWindowCursor((uint)CursorId.CursorColorDrag, window, new Vector2(18.0f, 18.0f));

            window = layout.GetWindowByExportID(6);
            window.Visible = true;
            mCursorColorWindow[1] = window.GetChildByID((uint)ControlIDs.GridItemThumbnail, true);
            UIManager.RegisterWindowCursor((uint)CursorId.CursorColorNoDrag, window, new Vector2(18.0f, 18.0f));

        }

        /// <summary>
        /// Deregisters every CursorId value by enumerating the enum, so a new cursor added to the
        /// enum is released here too; it also detaches the picker handlers added in Init.
        /// </summary>
        public override void Dispose()
        {
            Array cursorIds = Enum.GetValues(typeof(CASScales.CursorId));

            foreach (CASScales.CursorId cursorId in cursorIds)
            {
                UIManager.DeRegisterWindowCursor((uint)cursorId);
            }

            if(mColorPicker != null)
            {
                mColorPicker.WheelColorChanged -= OnColorSelectionChanged;
                mColorPicker.ColorChanged -= OnColorSelectionChanged;
                mColorPicker.ColorFinalized -= OnColorSelectionFinalized;
            }
        }

        #endregion

        #region MessageHandling

        /// <summary>
        /// Undo or redo can change the part's preset, so the part is re-read and the panel rebuilt.
        /// </summary>
        private void OnUndoRedo()
        {
            SetPart(mCurrentPart);
        }

        /// <summary>
        /// After fading out, the unload is queued as a simulator task instead of running inside the
        /// fade callback. After fading in, the duration is restored in case Activate zeroed it.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (Visible == false)
            {                
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        #region Channel Handling
        /// <summary>
        /// A left press selects the channel and arms a drag. The drag starts either when the pickup
        /// delay expires or when the mouse moves beyond the drag distance, whichever happens first.
        /// </summary>
        private void OnButtonChannelMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Play a UI sound.
            Button b = sender as Button;

            if (b != null && !b.Selected)
            {
                Audio.StartSound("ui_tertiary_button");
            }

            // Initiate color drag
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft     // did left mouse button go down
                && sender.Enabled)
            {
                // Init drag drop 
                mDragWindow = sender;
                mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);

                // Select the current color                
                SelectColor((int)mDragWindow.ID - (int)ControlIDs.ButtonChannel1);
                
                // Start a short timer to allow a color drag
                mPickupScript = Simulator.AddObject(
                    new OneShotFunctionTask(
                        StartColorDrag,
                        StopWatch.TickStyles.Seconds,
                        CASCompositorController.kPickupDelay));

                // Get mouse capture
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
                eventArgs.Handled = true;
            }
        }
        /// <summary>
        /// Releasing before a drag has started cancels the pending pickup task and clears the drag
        /// state.
        /// </summary>
        void OnButtonChannelMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft
                && mDragWindow != null)
            {
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                ClearClickEvent();
            }
            else
            {
                eventArgs.Handled = true;
            }
        }

        void OnButtonChannelMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mMouseClickPos != kInvalidMousePos
                && mDragWindow != null)
            {
                Vector2 mouseMoveDistance = sender.WindowToScreen(eventArgs.MousePosition) - mMouseClickPos;
                // The squared distance is compared with a squared threshold, so no square root is
                // needed.
                if (mouseMoveDistance.LengthSqr() > UIManager.kMouseDragDistanceSquared)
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
        /// Only buttons are accepted as drop data, which rejects drags that did not come from a
        /// channel.
        /// </summary>
        void OnButtonChannelDragEnter(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is Button)
            {
                args.Result = true;
            }
        }

        /// <summary>
        /// Copies the source channel's color onto the target channel, repaints both swatch windows
        /// of the target, and commits as finalized. For example, dropping channel 1 onto channel 3
        /// sets mColors[2] to mColors[0].
        /// </summary>
        void OnButtonChannelDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is Button)
            {
                Button button = args.Data as Button;
                int index = (int)sender.ID - (int)ControlIDs.ButtonChannel1;
                int sourceIndex = (int)button.ID - (int)ControlIDs.ButtonChannel1;
                mColors[index] = mColors[sourceIndex];

                WindowBase swatchWindow = GetChildByID((uint)ControlIDs.FillWindow1 + (uint)index, true);
                swatchWindow.ShadeColor = mColors[index];

                WindowBase swatchBackgroundWindow = GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)index, true);
                swatchBackgroundWindow.ShadeColor = mColors[index];

                // Commit Changes
                OnColorsChanged(mColors, true);
            }
        }
        #endregion

        /// <summary>
        /// Both tabs share this handler; the wheel is shown only when the sender is the wheel tab,
        /// so the swatch tab hides it.
        /// </summary>
        void OnWheelTabClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Audio.StartSound("ui_panel_shift");

            mColorPicker.WheelVisible = sender.ID == (uint)ControlIDs.TabColorWheel;
        }

        void OnColorSelectionFinalized()
        {
            if (mColorChanged)
            {
                OnColorsChanged(mColors, true);
                mColorChanged = false;
            }
        }

        /// <summary>
        /// Ignored when the part has no channels, because mColors is then empty. Otherwise the
        /// selected channel and its two swatches are updated, and a non-finalized commit is sent
        /// for live preview.
        /// </summary>
        void OnColorSelectionChanged(Vector3 color)
        {
            if (mNumChannels == 0)
            {
                return;
            }

            mColors[mCurrentIndex] = Vector3ToColor(color);

            WindowBase sampleColor = GetChildByID((uint)ControlIDs.FillWindow1 + (uint)mCurrentIndex, true);
            sampleColor.ShadeColor = mColors[mCurrentIndex];
            WindowBase sampleColorChannel = GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)mCurrentIndex, true);
            sampleColorChannel.ShadeColor = mColors[mCurrentIndex];

            // Commit Changes
            OnColorsChanged(mColors, false);
            mColorChanged = true;
        }
        
        /// <summary>
        /// Stores the colors, then walks the patterns in the same order and with the same stop
        /// rules as SetPart, so channel n is written to the nth enabled pattern. The model is then
        /// asked to commit the preset, with the finalized flag passed through.
        /// </summary>
        void OnColorsChanged(Color[] colors, bool finalized)
        {
            var parsedPresetData = SimBuilder.GetPresetEntryFromPresetString(mCurrentColorPreset);

            mColors = colors;

            // deal with pattern colors
            Complate preset = parsedPresetData.Value[parsedPresetData.Key];

            bool isEnabled = false;
            int patternIndex = 0;

            foreach (String variableName in kMaterialVariableNames)
            {
                Complate.Variable variable = preset.FindVariable(variableName + " Enabled");
                if (variable == null)
                {
                    break;
                }

                // A case-insensitive check, so "True" and "TRUE" also count as enabled.
                isEnabled = (variable.Value.ToLower() == "true");
                // The walk also stops once every supplied color is used, which keeps patternIndex
                // inside the colors array.
                if (!isEnabled || patternIndex >= colors.Length)
                {
                    break;
                }

                Complate pattern = parsedPresetData.Value[variableName];

                // Only color slot 0 of each pattern is written, matching the slot that SetPart
                // reads.
                CompositorUtil.SetPatternColor(pattern, 0, CompositorUtil.ColorToVector3(colors[patternIndex]));

                patternIndex++;
            }
            Responder.Instance.CASModel.RequestCommitPresetToPart(mCurrentPart, parsedPresetData, finalized);
        }
        #endregion

        #region Updating UI State
        /// <summary>
        /// Makes the part current, reads its design preset, and builds one color per leading
        /// enabled pattern. The walk stops at the first pattern whose Enabled variable is missing
        /// or not true, so a disabled Pattern B hides C and D as well.
        /// </summary>
        private void SetPart(CASPart part)
        {
            mCurrentPart = part;
            ObjectDesigner.SetCASPart(part.Key);

            mCurrentColorPreset = Responder.Instance.CASModel.GetDesignPreset(part);

            var parsedPresetData = SimBuilder.GetPresetEntryFromPresetString(mCurrentColorPreset);

            List<Color> result = new List<Color>();

            // deal with pattern colors
            Complate preset = parsedPresetData.Value[parsedPresetData.Key];

            bool isEnabled = false;
            foreach (String variableName in kMaterialVariableNames)
            {
                Complate.Variable variable = preset.FindVariable(variableName + " Enabled");
                if (variable == null)
                {
                    break;
                }

                isEnabled = (variable.Value.ToLower() == "true");
                if (!isEnabled)
                {
                    break;
                }

                Complate pattern = parsedPresetData.Value[variableName];

                Vector3 v = CompositorUtil.GetPatternColor(pattern, 0);

                result.Add(Vector3ToColor(v));
            }

            // mNumChannels is therefore between 0 and 4, and it decides how many channel buttons
            // InitColorPanel shows.
            mColors = result.ToArray();
            mNumChannels = result.Count;

            InitColorPanel(this);
        }

        /// <summary>
        /// Switches the panel to the given physical state, which sets the camera and picks the
        /// edited part, or hides and unloads the panel.
        /// </summary>
        public void SetState(CASState state)
        {
            switch (state.mPhysicalState)
            {
                // Leaving the panel entirely restores the full-body camera, unhooks undo and redo,
                // raises UINodeShutdown, and unloads at once without fading.
                case CASPhysicalState.None:
                    {
                        CASController.Singleton.SetFullbodyCam(true);
                        Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                        Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;

                        if (UINodeShutdown != null)
                            UINodeShutdown(state);

                        Unload();
                        break;
                    }
                // Edits the first worn tail part. When no tail is worn, SetState is re-entered
                // with the Mermaid top state to leave the panel.
                case CASPhysicalState.Tail:
                    {
                        CASController.Singleton.SetAnkleCam(true);
                        CASMermaid.gSingleton.SetStateFromChild(state.mPhysicalState);
                        List<CASPart> tailParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Tail);
                        mTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CASScales:Scales");
                        if (tailParts.Count > 0)
                        {
                            SetPart(tailParts[0]);
                            CASController.Singleton.mCurrUINode = this;
                            // Removing the handlers before adding them keeps a single subscription
                            // when SetState runs repeatedly.
                            Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                            Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;
                            Responder.Instance.CASModel.UndoSelected += OnUndoRedo;
                            Responder.Instance.CASModel.RedoSelected += OnUndoRedo;
                        }
                        else
                        {
                            SetState(new CASState(CASTopState.Mermaid)); //just get out
                        }
                        break;
                    }
                // Same flow as the tail case, but using the upper-body part, the top camera and
                // the Top caption.
                case CASPhysicalState.Body:
                    {
                        CASController.Singleton.SetTopCam(true);
                        CASMermaid.gSingleton.SetStateFromChild(state.mPhysicalState);
                        List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.UpperBody);
                        mTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CASScales:Top");
                        if (wornParts.Count > 0)
                        {
                            SetPart(wornParts[0]);
                            CASController.Singleton.mCurrUINode = this;
                            Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                            Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;
                            Responder.Instance.CASModel.UndoSelected += OnUndoRedo;
                            Responder.Instance.CASModel.RedoSelected += OnUndoRedo;
                        }
                        else
                        {
                            SetState(new CASState(CASTopState.Mermaid)); //just get out
                        }
                        break;
                    }
                // Any other state shuts the node down. The panel is hidden so that the fade runs
                // and OnFadeFinished unloads it, unless there is no fade effect or the panel is
                // already hidden, in which case it unloads right away.
                default:
                    {
                        Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                        Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;

                        if (UINodeShutdown != null)
                            UINodeShutdown(state);

                        if (mFadeEffect == null || Visible == false)
                        {                            
                            Unload();
                        }
                        else
                        {
                            this.Visible = false;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to 0; OnFadeFinished restores mFadeTime once
        /// the panel is visible.
        /// </summary>
        public void Activate(bool fastTransition)
        {
             if (mFadeEffect != null)
             {
                if (fastTransition)
                    mFadeEffect.Duration = 0;
                else
                    mFadeEffect.Duration = mFadeTime;
             }
             Visible = true;
        }

        /// <summary>
        /// Lays out the four channel buttons. Drag handlers are wired only when there are at least
        /// two channels, because a drop needs another channel as its target; remove-then-add keeps
        /// one subscription across rebuilds.
        /// </summary>
        void InitColorPanel(WindowBase colorPanel)
        {
            // Add callbacks to all buttons
            for (uint nChannel = 0; nChannel < 4; ++nChannel)    // only 4 channels
            {
                Button channel = colorPanel.GetChildByID((uint)ControlIDs.ButtonChannel1 + nChannel, true) as Button;
                channel.Selected = false;

                if (mNumChannels > 1)
                {
                    channel.MouseDown -= OnButtonChannelMouseDown;
                    channel.MouseMove -= OnButtonChannelMouseMove;
                    channel.MouseUp -= OnButtonChannelMouseUp;
                    channel.DragEnter -= OnButtonChannelDragEnter;
                    channel.DragDrop -= OnButtonChannelDragDrop;

                    channel.MouseDown += OnButtonChannelMouseDown;
                    channel.MouseMove += OnButtonChannelMouseMove;
                    channel.MouseUp += OnButtonChannelMouseUp;
                    channel.DragEnter += OnButtonChannelDragEnter;
                    channel.DragDrop += OnButtonChannelDragDrop;
                }

                // Only the first mNumChannels buttons are visible, together with their swatches
                // and separator lines.
                channel.Visible = nChannel < mNumChannels;

                if (channel.Visible)
                {
                    // Color        
                    WindowBase swatchWindow = colorPanel.GetChildByID((uint)ControlIDs.FillWindow1 + nChannel, true);
                    swatchWindow.Visible = true;
                    swatchWindow.ShadeColor = mColors[nChannel];

                    WindowBase swatchBackgroundWindow = colorPanel.GetChildByID((uint)ControlIDs.WindowRegion1 + nChannel, true);
                    swatchBackgroundWindow.Visible = true;
                    swatchBackgroundWindow.ShadeColor = mColors[nChannel];

                    // Separator line
                    WindowBase line = channel.GetChildByID((uint)ControlIDs.ChannelLine, false);
                    line.Visible = true;
                }
                else
                {
                    WindowBase line = channel.GetChildByID((uint)ControlIDs.ChannelLine, false);
                    line.Visible = false;

                    WindowBase swatchWindow = colorPanel.GetChildByID((uint)ControlIDs.FillWindow1 + nChannel, true);
                    swatchWindow.Visible = false;
                    WindowBase swatchBackgroundWindow = colorPanel.GetChildByID((uint)ControlIDs.WindowRegion1 + nChannel, true);
                    swatchBackgroundWindow.Visible = false;
                }
            }

            // Select the current color channel
            if (mCurrentIndex >= mNumChannels)
            {
                mCurrentIndex = 0;
            }

            if (mNumChannels > 0)
            {
                SelectColor(mCurrentIndex);
            }
        }

        /// <summary>
        /// Marks only the channel at index as selected, turns its separator white and the others
        /// back to the saved shade, and loads its color into the picker.
        /// </summary>
        void SelectColor(int index)
        {
            for (uint n = 0; n < 4; ++n)
            {
                Button channel = GetChildByID((uint)ControlIDs.ButtonChannel1 + n, true) as Button;
                Window lineSeparator = channel.GetChildByID((uint)ControlIDs.ChannelLine, false) as Window;

                channel.Selected = n == index;
                lineSeparator.ShadeColor = (n == index ? (Color)Color.Preset.White : mLineShadeColor);
            }
            mCurrentIndex = index;
            mColorPicker.Color = ColorToVector3(mColors[mCurrentIndex]);
        }
        #endregion

        #region Controller interface
        /// <summary>
        /// Reached from either the pickup timer or a mouse move. It tints both cursor thumbnails,
        /// starts drag-and-drop with the button itself as data, and clears the click state so the
        /// other trigger does nothing.
        /// </summary>
        void StartColorDrag()
        {
            int index = (int)mDragWindow.ID - (int)ControlIDs.ButtonChannel1;

            // Cursor setup
            mCursorColorWindow[0].ShadeColor = mColors[index];
            mCursorColorWindow[1].ShadeColor = mColors[index];
            mDragWindow.StartDragDrop(mDragWindow, (uint)CursorId.CursorColorDrag, (uint)CursorId.CursorColorNoDrag, true);
            ClearClickEvent();

            // play sound for drag start
            Audio.StartSound("ui_style_pickup");
        }

        /// <summary>
        /// Disables the pending pickup task and resets the press position and drag window, so move
        /// and up events are ignored until the next press.
        /// </summary>
        void ClearClickEvent()
        {
            // Clear our mouse click event
            Simulator.DisableScript(mPickupScript);
            mPickupScript = new ObjectGuid();
            mMouseClickPos = kInvalidMousePos;
            mDragWindow = null;
        }
        #endregion
        #region Utility functions
        /// <summary>
        /// Scales 0..1 components to 0..255 with rounding; for example, 0.5 * 255 + 0.5 = 128.
        /// </summary>
        Color Vector3ToColor(Vector3 v)
        {
            return new Color((int)(v.x * 255.0f + .5f), (int)(v.y * 255.0f + .5f), (int)(v.z * 255.0f + .5f));
        }

        /// <summary>
        /// The inverse scale back to 0..1; for example, 128 maps to about 0.502.
        /// </summary>
        Vector3 ColorToVector3(Color c)
        {
            float ByteInv = 1.0f / 255.0f;
            return new Vector3(c.Red * ByteInv, c.Green * ByteInv, c.Blue * ByteInv);
        }
        #endregion

        #region Contained types
        /// <summary>
        /// Used as both the registration ID and the DeRegisterWindowCursor ID; Dispose walks every
        /// value.
        /// </summary>
        enum CursorId : uint
        {
            // These are the layout exports for the color drag/acceptance cursors
            CursorColorDrag = 0x05AED209,
            CursorColorNoDrag = 0x05AED20A,
        }

        /// <summary>
        /// The channel, region and fill IDs are consecutive, so the code adds a channel index 0..3
        /// to ButtonChannel1, WindowRegion1 or FillWindow1.
        /// </summary>
        enum ControlIDs : uint
        {
            Title = 0x0F506800,
            GridItemThumbnail = 0x20,
            ChannelLine = 0x0F506815,
            ColorPickerID = 0x0F506829,
            TabSwatch = 0x0F506822,
            TabColorWheel = 0x0F506823,
            ButtonChannel1 = 0x0F506824,
            ButtonChannel2 = 0x0F506825,
            ButtonChannel3 = 0x0F506826,
            ButtonChannel4 = 0x0F506827,
            WindowRegion1 = 0x0F506840,
            WindowRegion2 = 0x0F506841,
            WindowRegion3 = 0x0F506842,
            WindowRegion4 = 0x0F506843,
            FillWindow1 = 0x0F506844,
            FillWindow2 = 0x0F506845,
            FillWindow3 = 0x0F506846,
            FillWindow4 = 0x0F506847,
        }
        #endregion

        #region ICASUINode Members

        /// <summary>
        /// Raised from SetState when the panel is leaving, just before it hides or unloads.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
        
        #endregion
    }
}
