/*
 * Runs a modal dialog for editing the four hair color parts (base, streaks, roots, tips) of a Sim,
 * or of a customized baby. The static Show methods allow one instance at a time, block until OK or
 * Cancel ends it, and return whether OK was pressed. Each part's color is kept twice, as the
 * caller's Color list and as 0–1 float vectors for the color picker, and every edit updates both
 * plus the part's swatch and region icon. Edits come from the picker or from dragging one part
 * button onto another; outside the baby path each edit is also sent to the CAS model as a live
 * preview, which OK commits and Cancel undoes. A press on a part button selects it and schedules a
 * delayed drag, which starts sooner if the mouse moves far enough.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.CAS.CAP;

namespace Sims3.UI.CAS
{
    public class CASHairAdvancedDialog : ModalDialog
    {
        protected const string kLayoutName = "CASHairAdvanced";

        /// <summary>
        /// Export ID of the root window inside the layout, passed to the base class together with
        /// the layout name.
        /// </summary>
        private const int kWinExportID = 0x1;

        /// <summary>
        /// Sizes the part button and swatch arrays and bounds every per-part loop; part indexes 0
        /// to 3 match the HairPartFilter values.
        /// </summary>
        internal const int kNumHairColorParts = 4;

        private const float kDoubleBufferDelayTime = 50f;

        /// <summary>
        /// Marks "no press pending"; the mouse-move handler compares against it before measuring
        /// drag distance.
        /// </summary>
        readonly Vector2 kInvalidMousePos = new Vector2(-1f, -1f);

        /// <summary>
        /// The part buttons (36–39), region icons (64–67) and swatch windows (68–71) each run
        /// consecutively in the same Base, Streaks, Roots, Tips order, so the constructor finds
        /// them by incrementing an ID and the color handlers add a part index to WindowRegion1;
        /// renumbering any one of them breaks that mapping.
        /// </summary>
        private enum ControlIDs : uint
        {
            GridItemThumbnail = 0x20,
            WindowTitle = 0x08,
            WindowHairTexture = 0x9,
            BufferedTextureWIndow = 0x10,
            HairPartLine = 0x15,
            HairPartText = 0x16,
            ButtonBaseID = 36,
            ButtonStreaksID = 37,
            ButtonRootsID = 38,
            ButtonTipsID = 39,
            ColorPickerID = 41,
            TabSwatch = 34,
            TabColorWheel = 35,
            ButtonCancelID = 48,
            ButtonOkID = 49,
            ButtonSaveID = 50,
            WindowRegion1 = 64,
            WindowRegion2 = 65,
            WindowRegion3 = 66,
            WindowRegion4 = 67,
            WindowBaseID = 68,
            WindowStreaksID = 69,
            WindowRootsID = 70,
            WindowTipsID = 71,
            WindowEyeBrowsID = 72,
            MouseTrap = 0x72d12bff,
        };

        /// <summary>
        /// Values other than Unknown and HairPartsMax double as indexes into the part arrays and
        /// the color list; Unknown means no part is selected and is checked before indexing in
        /// OnHairColorChanged and UpdateColorPicker.
        /// </summary>
        internal enum HairPartFilter
        {
            Unknown = -1,
            Base = 0,
            Streaks = 1,
            Root = 2,
            Tips = 3,
            HairPartsMax = 4
        };

        private Button mSaveButton;

        private Button[] mHairPartColorButton = new Button[kNumHairColorParts];

        private Window[] mHairPartColorWindow = new Window[kNumHairColorParts];

        private Window mMouseTrap;

        private ColorPicker mColorPicker;

        private BodyTypes mBodyType;

        private enum CursorId : uint
        {
            CursorColorDrag = 0x5af0d181,
            CursorColorNoDrag = 0x5af0d182,
        }

        /// <summary>
        /// Handle of the delayed StartColorDrag task scheduled on a press; ClearClickEvent disables
        /// it and replaces it with an empty guid.
        /// </summary>
        private ObjectGuid mPickupScript = new ObjectGuid();

        /// <summary>
        /// Thumbnail children of the two registered drag cursors (drop allowed and drop not
        /// allowed), both tinted with the dragged color in StartColorDrag.
        /// </summary>
        private WindowBase[] mCursorColorWindow = new WindowBase[2];

        /// <summary>
        /// Part button pressed with the left mouse; non-null only while a press is waiting to
        /// become a drag.
        /// </summary>
        private WindowBase mDragWindow;

        /// <summary>
        /// Screen position of that press, or kInvalidMousePos when no press is pending.
        /// </summary>
        private Vector2 mMouseClickPos = new Vector2(-1f, -1f);

        private HairPartFilter mCurrentHairFilter = HairPartFilter.Unknown;

        /// <summary>
        /// Float copy of the part colors, components 0 to 1, kept in step with mCurHairPartColors
        /// and fed to the picker wheel.
        /// </summary>
        private Vector3[] mCurHairPartVecColors = new Vector3[5];

        /// <summary>
        /// The caller's own list, not a copy, so every edit made here, including edits later
        /// cancelled, is visible to the caller.
        /// </summary>
        private List<Color> mCurHairPartColors;

        /// <summary>
        /// Holds the open dialog; while it is non-null both Show overloads return false without
        /// opening another.
        /// </summary>
        private static CASHairAdvancedDialog sDialog = null;

        /// <summary>
        /// When true, colors go to the baby DNA model only on OK, no live preview reaches the CAS
        /// model, and saving uses the baby-specific handler.
        /// </summary>
        private bool mIsCustomizedBaby;

        /// <summary>
        /// Blocks in StartModal until a button handler calls EndDialog, then reads Result before
        /// disposing, so the outcome is taken while the instance still exists.
        /// </summary>
        public static bool Show(BodyTypes bodyType, List<Color> colorPartList, string dialogTitle, bool isCustomizedBaby)
        {
            bool ok = false;
            if (sDialog == null)
            {
                sDialog = new CASHairAdvancedDialog(bodyType, colorPartList, dialogTitle, isCustomizedBaby);
                sDialog.StartModal();

                ok = sDialog.Result;

                sDialog.Dispose();
                // Cleared once the dialog has closed, so the next call can open a fresh dialog.
                sDialog = null;
            }

            return ok;
        }

        /// <summary>
        /// Same flow as the other overload with the customized-baby path turned off.
        /// </summary>
        public static bool Show(BodyTypes bodyType, List<Color> colorPartList, string dialogTitle)
        {
            bool ok = false;
            if (sDialog == null)
            {
                sDialog = new CASHairAdvancedDialog(bodyType, colorPartList, dialogTitle, false);
                sDialog.StartModal();

                ok = sDialog.Result;

                sDialog.Dispose();
                sDialog = null;
            }

            return ok;
        }

        /// <summary>
        /// Set by any picker change or drop; OK only commits, and Cancel only undoes, on the CAS
        /// path when this is true.
        /// </summary>
        private bool mColorChanged = false;
        /// <summary>
        /// True only when OK closed the dialog.
        /// </summary>
        private bool mResult = false;
        private Window mBufferedWindow;
        private StopWatch mStopWatch = StopWatch.Create(StopWatch.TickStyles.Milliseconds);

        /// <summary>
        /// Return if color change apply to CAS
        /// </summary>
        public bool Result
        {
            get
            {
                return mResult;
            }
        }

        /// <summary>
        /// Advanced Hair UI constructor
        /// </summary>
        /// <param name="colorPartList"></param>
        /// <param name="dialogTitle"></param>
        public CASHairAdvancedDialog(BodyTypes bodytype, List<Color> colorPartList, string dialogTitle, bool IsCustomizedbaby)
            : base(kLayoutName, kWinExportID)
        {
            // All setup is skipped when the base class produced no window, leaving the fields at
            // their defaults.
            if (mModalDialogWindow != null)
            {
                mBodyType = bodytype;
                mIsCustomizedBaby = IsCustomizedbaby;
                mEnableBackgroundDarkening = false;

                Text title = mModalDialogWindow.GetChildByID((uint)ControlIDs.WindowTitle, true) as Text;
                title.Caption = dialogTitle;

                mMouseTrap = mModalDialogWindow.GetChildByID((uint)ControlIDs.MouseTrap, true) as Window;

                Button button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancelID, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOkID, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkayButtonClick);

                mSaveButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSaveID, true) as Button;
                // The save handler is chosen once here, so the baby path and the CAS path never
                // share a handler.
                if (!mIsCustomizedBaby)
                {
                    mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveHairClick);
                }
                else
                {
                    mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveHairClickForCustomizedBaby);
                }


                mCurHairPartColors = colorPartList;

                uint btnId = (uint)ControlIDs.ButtonBaseID;
                uint winId = (uint)ControlIDs.WindowBaseID;

                // colorPartList must hold at least four colors or the indexing below throws. For i
                // = 2 the loop reads button 38 (Roots), swatch 70 and region icon 66, as both IDs
                // advance by one per part.
                for (int i = 0; i < kNumHairColorParts; ++i)
                {
                    mHairPartColorButton[i] = mModalDialogWindow.GetChildByID(btnId, true) as Button;
                    mCurHairPartVecColors[i] = ColorToVector3(colorPartList[i]);

                    if (mHairPartColorButton[i] != null)
                    {
                        mHairPartColorButton[i].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnButtonChannelMouseDown);
                        mHairPartColorButton[i].MouseMove += new UIEventHandler<UIMouseEventArgs>(OnButtonChannelMouseMove);
                        mHairPartColorButton[i].MouseUp += new UIEventHandler<UIMouseEventArgs>(OnButtonChannelMouseUp);
                        mHairPartColorButton[i].DragEnter += new UIEventHandler<UIDragEventArgs>(OnButtonChannelDragEnter);
                        mHairPartColorButton[i].DragDrop += new UIEventHandler<UIDragEventArgs>(OnButtonChannelDragDrop);
                    }

                    mHairPartColorWindow[i] = mModalDialogWindow.GetChildByID(winId, true) as Window;
                    if (mHairPartColorWindow[i] != null)
                    {
                        mHairPartColorWindow[i].ShadeColor = colorPartList[i];
                        mHairPartColorWindow[i].Invalidate();
                    }

                    WindowBase iconWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)i, true);
                    // The region icon starts with the same shade as the part's swatch.
                    iconWindow.ShadeColor = mHairPartColorWindow[i].ShadeColor;

                    ++btnId;
                    ++winId;
                }

                // Keeps the original line shade so SelectColor can restore it on unselected parts;
                // the Base line is whitened because Base starts selected.
                Window window = mHairPartColorButton[0].GetChildByID((uint)ControlIDs.HairPartLine, false) as Window;
                mLineShadeColor = window.ShadeColor;
                window.ShadeColor = Color.White;

                mBufferedWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.BufferedTextureWIndow, true) as Window;

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabSwatch, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);

                button = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabColorWheel, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWheelTabClick);

                mColorPicker = mModalDialogWindow.GetChildByID((uint)ControlIDs.ColorPickerID, true) as ColorPicker;
                // Loads the preset swatches and grid item layout into the picker before its events
                // are hooked up.
                mColorPicker.Init("dm_swatch_basics_natural", "HairColorGridItem", 6, 7);
                mColorPicker.SeparatePresetsAndWheel = false;
                // Wheel edits and swatch clicks both go to OnHairColorChanged, so either one edits
                // the currently selected part.
                mColorPicker.WheelColorChanged += new ColorPicker.ColorChangedHandler(OnHairColorChanged);
                mColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler(OnHairColorChanged);

                // Selecting Base here makes the picker open on the base color.
                mCurrentHairFilter = HairPartFilter.Base;
                UpdateColorPicker();

                mModalDialogWindow.Visible = true;

                // The mouse trap forwards mouse input to the CAS camera handlers so the Sim can
                // still be viewed while the dialog is open. Its area is moved so the left edge
                // sits where its old right edge was, at the same top, and it reaches to the
                // screen's width and height.
                if (mMouseTrap != null)
                {
                    CASController controller = CASController.Singleton;
                    mMouseTrap.MouseDown += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseDown);
                    mMouseTrap.MouseUp += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseUp);
                    mMouseTrap.MouseMove += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseMove);
                    mMouseTrap.MouseWheel += new UIEventHandler<UIMouseEventArgs>(controller.OnCameraMouseWheel);

                    Rect screenArea = UIManager.ScreenArea;
                    mMouseTrap.Area = new Rect(new Vector2(mMouseTrap.Area.BottomRight.x, mMouseTrap.Area.TopLeft.y),
                        new Vector2(screenArea.Width, screenArea.Height));
                }

                // Windows 5 and 6 of the cursor layout become the drop-allowed and drop-refused
                // drag cursors, both with an 18 by 18 hotspot offset; their thumbnail children are
                // kept so StartColorDrag can tint them.
                ResourceKey layoutResource = ResourceKey.CreateUILayoutKey("CompositorDragCursor", 0);
                Layout cursorLayout = UIManager.LoadLayout(layoutResource);

                // Single icon drag cursor
                WindowBase cursorWindow = cursorLayout.GetWindowByExportID(1);

                cursorWindow = cursorLayout.GetWindowByExportID(5);  // Single icon cursor
                cursorWindow.Visible = true;
                mCursorColorWindow[0] = cursorWindow.GetChildByID((uint)ControlIDs.GridItemThumbnail, true);

                UIManager.RegisterWindowCursor((uint)CursorId.CursorColorDrag, cursorWindow, new Vector2(18f, 18f));

                cursorWindow = cursorLayout.GetWindowByExportID(6);  // Single icon cursor

                cursorWindow.Visible = true;
                mCursorColorWindow[1] = cursorWindow.GetChildByID((uint)ControlIDs.GridItemThumbnail, true);

                UIManager.RegisterWindowCursor((uint)CursorId.CursorColorNoDrag, cursorWindow, new Vector2(18f, 18f));
            }
        }

        /// <summary>
        /// Send color changes  to  CAS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The last argument is true here, where the live previews pass false. The baby path
            // hands the colors over whether or not anything changed.
            if (mColorChanged && !mIsCustomizedBaby)
            {
                Responder.Instance.CASModel.RequestSetAllHairColor(mBodyType, mCurHairPartColors, false, Color.Black, true);
            }
            if(mIsCustomizedBaby)
            {
                Responder.Instance.CustomizeBabyDNAModel.SetUpAdvancedHairColor(mCurHairPartColors);
            }
            

            // Unhooking the picker keeps late color events from editing parts after the dialog has
            // been ended.
            if (mColorPicker != null)
            {
                mColorPicker.WheelColorChanged -= new ColorPicker.ColorChangedHandler(OnHairColorChanged);
                mColorPicker.ColorChanged -= new ColorPicker.ColorChangedHandler(OnHairColorChanged);
            }

            eventArgs.Handled = true;
            mResult = true;
            // Ending the dialog returns control to Show, which reads mResult.
            EndDialog(0u);
        }

        /// <summary>
        /// Restore color changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Only the CAS path has sent previews; it asks the model to undo and then drops redo
            // operations so the reverted colors cannot be redone.
            if (mColorChanged && !mIsCustomizedBaby)
            {
                Responder.Instance.CASModel.RequestUndo();
                Responder.Instance.CASModel.RequestClearRedoOperations();
            }

            if (mColorPicker != null)
            {
                mColorPicker.WheelColorChanged -= new ColorPicker.ColorChangedHandler(OnHairColorChanged);
                mColorPicker.ColorChanged -= new ColorPicker.ColorChangedHandler(OnHairColorChanged);
            }

            eventArgs.Handled = true;
            mResult = false;
            EndDialog(0u);
        }

        /// <summary>
        /// Toggle color picker mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnWheelTabClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Audio.StartSound("ui_panel_shift");

            // Both tabs share this handler; the wheel shows only when the sender is the color
            // wheel tab, and the swatch tab hides it.
            mColorPicker.WheelVisible = (sender.ID == (uint)ControlIDs.TabColorWheel);
        }

        /// <summary>
        /// Save current hair colors to .hair
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnSaveHairClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // -1 means no stored preset matches the current hair colors; any other index means a
            // duplicate, and only the message below is shown.
            int presetIndex = Responder.Instance.CASModel.FindCurrentHairColorPresetIndex(mBodyType,false);
            if (presetIndex == -1)
            {
                ColorInfo saveInfo = new ColorInfo();
                saveInfo.Usage = ColorInfo.PreferredUse.HairOnly;
                // Only the first four of the eight slots are filled.
                saveInfo.Colors = new Color[8];

                Color col = Color.Black;

                for (uint i = 0; i < kNumHairColorParts; ++i)
                {
                    col = Responder.Instance.CASModel.GetHairColor(BodyTypes.Hair, (int)i);

                    // Each color is rebuilt from the float copy through Vector3ToColor and forced
                    // fully opaque before it is stored.
                    col = Vector3ToColor(mCurHairPartVecColors[i]); 
                    col.Alpha = 255;                                
                    saveInfo.Colors[i].ARGB = col.ARGB;
                }

                ResourceKey savedKey = ResourceKey.kInvalidResourceKey; // preset save key
                // While the coloring panel is open, the colors are saved as a makeup preset in the
                // hair tint subcategory; otherwise they are saved as a hair preset.
                if (CAPColoringTMH.gSingleton != null)
                {
                    saveInfo.Usage = ColorInfo.PreferredUse.MakeupOnly;
                    saveInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.HairTint;
                    
                    savedKey = saveInfo.SaveMakeupPreset(saveInfo.UsageSubCategory);
                }
                else
                {
                    savedKey = saveInfo.SaveHairPreset();
                }

                if (savedKey != ResourceKey.kInvalidResourceKey)
                {
                    // Save stays disabled until the next picker edit or drop enables it again, so
                    // the same colors are not saved twice.
                    mSaveButton.Enabled = false;
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
                    // Refreshes the preset grid of the first open panel in the order hair, beard,
                    // coloring, so the new preset appears there.
                    if (CASHair.gSingleton != null)
                    {
                        CASHair.gSingleton.PopulateHairPresets();
                    }
                    else if (CASBeard.gSingleton != null)
                    {
                        // because it uses CASHAirDialog with hair preset grid shared
                            CASBeard.gSingleton.PopulateBeardPresets(); 
                    }
                    else if (CAPColoringTMH.gSingleton != null)
                    {
                        CAPColoringTMH.gSingleton.PopulateHairPresets();
                    }
                    
                }
                else
                {
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
                }
            }
            else
            {
                // The duplicate message is raised from a one-shot simulator task with a pause-task
                // dialog instead of being opened directly in the click handler.
                Simulator.AddObject(new OneShotFunctionTask(delegate
                {
                    String captionDuplicate = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);

                    SimpleMessageDialog.Show(null, captionDuplicate,
                        ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");

                    return;
                }));
            }
        }


        /// <summary>
        /// Saves the current hair color for the customized baby.
        /// </summary>
        ///
        /// <param name="sender">the save button</param>
        /// <param name="eventArgs">the click event</param>

        private void OnSaveHairClickForCustomizedBaby(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The duplicate check runs against the baby model using the color list instead of the
            // CAS hair state.
            int presetIndex = Responder.Instance.CustomizeBabyDNAModel.FindCurrentHairColorPresetIndex(mCurHairPartColors);
            if (presetIndex == -1)
            {
                ColorInfo saveInfo = new ColorInfo();
                saveInfo.Usage = ColorInfo.PreferredUse.HairOnly;
                saveInfo.Colors = new Color[8];

                for (int i = 0; i < kNumHairColorParts; ++i)
                {
                    // Colors are copied as they are, with no alpha forced, and always saved as a
                    // hair preset; no preset grid is refreshed on this path.
                    saveInfo.Colors[i] = mCurHairPartColors[i];
                }

                ResourceKey savedKey = ResourceKey.kInvalidResourceKey; // preset save key
                savedKey = saveInfo.SaveHairPreset();

                if (savedKey != ResourceKey.kInvalidResourceKey)
                {
                    mSaveButton.Enabled = false;
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
                }
                else
                {
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
                }
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(delegate
                {
                    String captionDuplicate = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);

                    SimpleMessageDialog.Show(null, captionDuplicate,
                        ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");

                    return;
                }));
            }
        }



        /// <summary>
        /// re-display image in popup hair dialog 
        /// toggle color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnButtonChannelMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            Button btn = sender as Button;
            // The click sound plays only when the button was not already selected.
            if (btn != null && !btn.Selected)
            {
                Audio.StartSound("ui_tertiary_button");
            }

            // A left press on an enabled button selects that part, which moves the picker to its
            // color. It also records the drag source and screen position and schedules
            // StartColorDrag after kPickupDelay seconds. Capturing the mouse sends the matching
            // move and up events to this button even when the pointer leaves it.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft && sender.Enabled)
            {
                mDragWindow = sender;
                mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
                SelectColor(mDragWindow.ID);

                mPickupScript = Simulator.AddObject(new OneShotFunctionTask(new Function(
                    StartColorDrag), StopWatch.TickStyles.Seconds, CASCompositorController.kPickupDelay));

                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// on mouse release end drag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnButtonChannelMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // A release before the drag starts cancels the scheduled drag and releases capture.
            // Once a drag has started, mDragWindow is already null and the event is only marked
            // handled.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft && mDragWindow != null)
            {
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                ClearClickEvent();
            }
            else
            {
                eventArgs.Handled = true;
            }

        }

        /// <summary>
        /// on mouse move
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnButtonChannelMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // A drag starts early once the pointer moves past the drag threshold; squared lengths
            // are compared to avoid a square root. If the threshold were 25, a move of (3,4) gives
            // 25 and starts nothing, while (4,4) gives 32 and starts the drag.
            if (mMouseClickPos != kInvalidMousePos && mDragWindow != null)
            {
                Vector2 mouseClickDelta = sender.WindowToScreen(eventArgs.MousePosition) - mMouseClickPos;
                if (mouseClickDelta.LengthSqr() > UIManager.kMouseDragDistanceSquared)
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
        /// Allow drag to drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnButtonChannelDragEnter(WindowBase sender, UIDragEventArgs args)
        {
            // Only a Button payload is accepted, which is what StartColorDrag passes as drag data.
            if (args.Data is Button)
            {
                args.Result = true;
            }
        }

        /// <summary>
        /// Update color and button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnButtonChannelDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            // Copies the dragged part's color onto the part it is dropped on. Dragging Roots (38,
            // index 2) onto Tips (39, index 3) sets mCurHairPartColors[3] to mCurHairPartColors[2]
            // and updates the Tips swatch and icon.
            if (args.Data is Button)
            {
                Button btn = args.Data as Button;

                HairPartFilter filterSender = GetHairFilterIndexFromID(sender.ID);
                HairPartFilter filterData = GetHairFilterIndexFromID(btn.ID);
                Color dropColor = mCurHairPartColors[(int)filterData];

                mCurHairPartVecColors[(int)filterSender] = ColorToVector3(dropColor);
                mCurHairPartColors[(int)filterSender] = dropColor;

                mHairPartColorWindow[(int)filterSender].ShadeColor = dropColor;
                mHairPartColorWindow[(int)filterSender].Invalidate();

                WindowBase iconWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)filterSender, true);
                iconWindow.ShadeColor = dropColor;

                // Live preview only; the last argument is false until OK commits.
                if (!mIsCustomizedBaby)
                {
                    Responder.Instance.CASModel.RequestSetAllHairColor(mBodyType, mCurHairPartColors, false, Color.Black, false);
                }
                // Flags the change so OK commits and Cancel undoes, and allows the new colors to
                // be saved.
                mColorChanged = true;
                mSaveButton.Enabled = true;
            }
        }

        /// <summary>
        /// Set color from color picker window
        /// </summary>
        /// <param name="color"></param>
        private void OnHairColorChanged(Vector3 color)
        {
            // With no part selected the picker's color is ignored.
            if (mCurrentHairFilter != HairPartFilter.Unknown)
            {
                // The picker's float color is kept as it is, and the rounded Color is stored next
                // to it.
                Color newColor = Vector3ToColor(color);
                mCurHairPartVecColors[(int)mCurrentHairFilter] = color;
                mCurHairPartColors[(int)mCurrentHairFilter] = newColor;

                mHairPartColorWindow[(int)mCurrentHairFilter].ShadeColor = newColor;
                mHairPartColorWindow[(int)mCurrentHairFilter].Invalidate();

                WindowBase iconWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.WindowRegion1 + (uint)mCurrentHairFilter, true);
                iconWindow.ShadeColor = newColor;

                if (!mIsCustomizedBaby)
                {
                    Responder.Instance.CASModel.RequestSetAllHairColor(mBodyType, mCurHairPartColors, false, Color.Black, false);
                }
                mColorChanged = true;
                mSaveButton.Enabled = true;
            }
        }

        /// <summary>
        /// Convert ui window ID to hair region index
        /// </summary>
        /// <param name="controlId"></param>
        /// <returns></returns>
        private HairPartFilter GetHairFilterIndexFromID(uint controlId)
        {
            // Only the four part button IDs map to a part; swatch window IDs and any other ID give
            // Unknown.
            switch ((ControlIDs)controlId)
            {
                case ControlIDs.ButtonRootsID:
                    return HairPartFilter.Root;
                case ControlIDs.ButtonBaseID:
                    return HairPartFilter.Base;
                case ControlIDs.ButtonStreaksID:
                    return HairPartFilter.Streaks;
                case ControlIDs.ButtonTipsID:
                    return HairPartFilter.Tips;
                default:
                    break;
            }

            return HairPartFilter.Unknown;
        }

        /// <summary>
        /// Toggle selected hair region 
        /// change active window color to highlight 
        /// </summary>
        /// <param name="controlId"></param>
        private void SelectColor(uint controlId)
        {
            // Exactly the matching button is marked selected, its line turns white and its label
            // shows; the other parts get the saved line shade and hidden labels.
            for (uint i = 0; i < kNumHairColorParts; ++i)
            {
                mHairPartColorButton[i].Selected = mHairPartColorButton[i].ID == controlId;

                Window line = mHairPartColorButton[i].GetChildByID((uint)ControlIDs.HairPartLine, false) as Window;

                line.ShadeColor = mHairPartColorButton[i].ID == controlId ? Color.White : mLineShadeColor;

                Text txt = mHairPartColorButton[i].GetChildByID((uint)ControlIDs.HairPartText, false) as Text;

                txt.Visible = (mHairPartColorButton[i].ID == controlId);
            }

            // An ID that is not a part button deselects every part and sets the filter to Unknown,
            // which leaves the picker showing its previous color.
            mCurrentHairFilter = GetHairFilterIndexFromID(controlId);

            UpdateColorPicker();
        }

        /// <summary>
        /// Start dragging
        /// </summary>
        private void StartColorDrag()
        {
            // Needs mDragWindow to be set, as it is between a press and its release or
            // cancellation; both the timer and the move handler call this method.
            HairPartFilter filter = GetHairFilterIndexFromID(mDragWindow.ID);
            Color dragColor = mCurHairPartColors[(int)filter];

            mCursorColorWindow[0].ShadeColor = dragColor;
            mCursorColorWindow[1].ShadeColor = dragColor;
            // The button is both the drag source and the payload that the drop handler reads back.
            mDragWindow.StartDragDrop(mDragWindow, (uint)CursorId.CursorColorDrag, (uint)CursorId.CursorColorNoDrag, true);
            // Cancels the scheduled task so the drag cannot start a second time, and clears the
            // pending press.
            ClearClickEvent();
            Audio.StartSound("ui_style_pickup");
        }

        private void ClearClickEvent()
        {
            // Stops the delayed drag if it has not fired yet; the empty guid marks that nothing is
            // scheduled.
            Simulator.DisableScript(mPickupScript);
            mPickupScript = new ObjectGuid();

            // Resetting both fields makes later move and up events take their "no pending press"
            // branches.
            mMouseClickPos = kInvalidMousePos;
            mDragWindow = null;
        }

        private void UpdateColorPicker()
        {
            // Sends the selected part's float color to the wheel and redraws it; does nothing when
            // no part is selected.
            if (mCurrentHairFilter != HairPartFilter.Unknown)
            {
                mColorPicker.WheelColor = mCurHairPartVecColors[(int)mCurrentHairFilter];
                mColorPicker.UpdateColorChange();
            }
        }

        private Color Vector3ToColor(Vector3 v)
        {
            // Scales each 0–1 component to 0–255 and adds 0.5 before truncating, so values round
            // to the nearest integer: 0.5 gives 127.5 + 0.5 = 128.
            return new Color((int)(v.x * 255 + 0.5f), (int)(v.y * 255 + 0.5f), (int)(v.z * 255 + 0.5f));
        }

        private Vector3 ColorToVector3(Color c)
        {
            // Multiplies by the reciprocal of 255 instead of dividing: 128 gives about 0.502, and
            // converting back gives 128.5, which truncates to 128 again.
            const float inv255 = 1f / 255f;

            return new Vector3(c.Red * inv255, c.Green * inv255, c.Blue * inv255);
        }

        /// <summary>
        /// Unselected line shade, taken from the Base button's line in the constructor before it is
        /// whitened.
        /// </summary>
        private Color mLineShadeColor;
    }

}
