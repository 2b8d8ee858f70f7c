/*
 * Runs a modal screen-grab mode and returns the framed screen rectangle to the caller. Capture
 * creates one static controller. Start loads the ScreenGrab layout, hooks triggers, ticks and
 * game-state changes, hides parts of the HUD, and puts the calling simulator task to sleep. A
 * trigger, a game-state change or Cancel then calls Stop, which wakes that task and restores the
 * HUD. Capture then reads the target window's rectangle with the chosen frame size and style, and
 * disposes the controller in a finally block. The frame size picks a child frame window by ID, and
 * photography has separate frame windows for screens that are not 4:3.
 */
using System;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Gameflow;
using Audio = Sims3.SimIFace.Audio;
using Window = Sims3.UI.Window;

namespace Sims3.UI
{
    public class ScreenGrabController : IDisposable
    {
        #region Control Ids
        /// <summary>
        /// Child IDs looked up with a deep search in the loaded layout; all but PortraitUsageText
        /// are read only for photography, which Sketch uses.
        /// </summary>
        private enum ControlIds : int
        {
            FilterSizeText = 0x088027A0,
            ShotsRemainingtext = 0x088027A1,
            TakePhotographText = 0x088027A2,
            InfoPanelWin = 0x088027A3,
            SubjectNameText = 0x088027A4,
            InfoPanelAutosizer = 0x088027A5,
            KeyTakePictureText = 0x088027A7,
            KeyPickPhotoFilterText = 0x088027A8,
            KeyPickPhotoSizeText = 0x088027A9,
            KeyZoomInText = 0x088027AA,
            KeyZoomOutText = 0x088027AB,
            PortraitUsageText = 0x088027AC
        }
        #endregion

        #region Triggers
        /// <summary>
        /// Codes compared against UITriggerEventArgs.TriggerCode; Capture is acted on at
        /// trigger-up, the rest at trigger-down.
        /// </summary>
        private enum Triggers : uint
        {
            Cancel          = 0xF59E1C9D,
            Capture         = 0x959E1CB8,
            ChangeSize      = 0x559E1CB1,
            ChangeFilter    = 0x559E1CB2,
            Pause           = 0x35CAE1F2,
            MediumSpeed     = 0x042DA93A,
            FastSpeed       = 0x042DA942,
            UltraSpeed      = 0x042DA94C,
            ZoomIn          = 0x0254000A,
            ZoomOut         = 0x0254000B
        }
        #endregion

        #region Statics
        /// <summary>
        /// Set true in Start once Init succeeds and false in Stop; read through InProgress.
        /// </summary>
        private static bool                 sScreenGrabInProgress   = false;
        /// <summary>
        /// The running controller; while it is non-null a further Capture call skips straight to
        /// the zeroed outputs and false.
        /// </summary>
        private static ScreenGrabController sController             = null;

        /// <summary>
        /// Used as the modulus in OnTick: with 1 every tick refreshes the camera, with 3 every
        /// third tick does.
        /// </summary>
        [Tunable, TunableComment("Number of ticks per update of camera target.")]
        static int kNumTicksPerUpdateOfTarget = 1;

        /// <summary>
        /// With 100, a count of 150 shows the "plus" string with 100, while 40 shows the normal
        /// string with 40.
        /// </summary>
        [Tunable, TunableComment("Number to cap the shots remaining shown, e.g. for 100 will show Shots Remaining: 100+")]
        static int kNumMaxShotsRemainingToShow = 100;
        #endregion

        #region Defines
        /// <summary>
        /// Frame windows are children with ID 256 + index; photography uses 256 + 2 × size for 4:3
        /// screens and one more for other aspects.
        /// </summary>
        const uint kSizeWindowBaseId = 256;
        /// <summary>
        /// Each frame window holds its target window under this child ID.
        /// </summary>
        const uint kTargetWindowId   = 1;
        /// <summary>
        /// Height divided by width for 4:3; Init compares the screen's ratio to it to choose which
        /// frame windows to rescale.
        /// </summary>
        const float kDefaultFrameAspect = 0.75f;
        /// <summary>
        /// Layout size the frames are authored for, used as the source size when rescaling to the
        /// real screen.
        /// </summary>
        const float kDefaultWidth       = 1024f;
        const float kDefaultHeight      = 768f;
        #endregion

        #region Members
        ScreenGrabType      mType;
        Layout              mLayout;
        Window              mBaseWindow;
        Window              mFrameWindow;
        Window              mTargetWindow;
        Text                mFilterSizeText;
        Text                mShotsRemainingText;
        Text                mSubjectNameText;
        Text                mKeyTakePictureText;
        Text                mKeyPickPhotoFilterText;
        Text                mKeyPickPhotoSizeText;
        Text                mKeyZoomInText;
        Text                mKeyZoomOutText;
        Window              mInfoPanelWin;
        AutosizeBaseController 
                            mInfoPanelAutosizer;
        IPhotographyModel   mPhotographyModel;        
        /// <summary>
        /// Trigger hook handles; zero means not registered, and Shutdown removes each nonzero one
        /// and zeroes it.
        /// </summary>
        uint                mRequiredTriggerHandle;
        uint                mTriggerHandle;
        uint                mPhotoZoomTriggerHandle;
        /// <summary>
        /// Frame size index, clamped in Init to minFrame and maxFrame and returned as frameSize.
        /// </summary>
        uint                mCurrentSize;
        uint                mMinSize;
        uint                mMaxSize;
        PaintingStyle       mCurrentStyle;
        /// <summary>
        /// Shade for key hints whose action is unavailable; available ones get opaque white.
        /// </summary>
        readonly Color      kDisabledShadeColor = new Color(0x998D8D8D); 
        /// <summary>
        /// Set true only by the Capture trigger and false by Cancel; Start returns it after the
        /// sleep ends.
        /// </summary>
        bool                mCaptured;
        int                 mTickCount = 0;
        /// <summary>
        /// Makes SelectFrameWindow use the odd frame IDs that Init rescaled for this screen.
        /// </summary>
        bool                mNotFourByThree = false;
        /// <summary>
        /// The task Start put to sleep; ResumeTask wakes it and invalidates it.
        /// </summary>
        ObjectGuid          mCurrentTask = ObjectGuid.InvalidObjectGuid;
        #endregion

        #region Properties
        protected Window TargetWindow
        {
            get{ return mTargetWindow; }
        }

        /// <summary>
        /// Frame sizes per grab type. Non-photography size changes wrap with it, and Init loops
        /// over this many photography frames; other types give 0.
        /// </summary>
        uint SizeCount
        {
            get
            {
                switch (mType)
                {
                    case ScreenGrabType.Painting:               return 3;
                    case ScreenGrabType.Photography:            return 6;
                    case ScreenGrabType.Snapshot:               return 1;
                    case ScreenGrabType.Sketch:                 return 1;
                    case ScreenGrabType.CellPhonePhotography:   return 1;
                    default:                                    return 0;
                }
            }
        }
        #endregion

        #region Public methods
        //returns false if cancelled or couldnt init
        public static bool Capture(ScreenGrabType type, uint initialFrame, uint minFrame, uint maxFrame, uint initialStyle, out uint x, out uint y, out uint w, out uint h, out uint frameSize, out PaintingStyle style)
        {
            // Blocks in Start until the grab ends. On success the outputs are the target's screen
            // top-left plus its physical pixel size, the frame size and the style.
            UserToolUtils.OnClose();

            // A controller already present means a grab is running, so this call returns false
            // without touching it.
            if(sController == null)
            {
                sController = new ScreenGrabController(type);

                try
                {
                    if(sController.Start(initialFrame, minFrame, maxFrame, initialStyle))
                    {
                        Rect r = sController.GetPhotoRectFromTarget();
                        // Empty when no target window was selected, which is treated as a failed
                        // capture.
                        if(r != Rect.Empty)
                        {
                            x = (uint)r.TopLeft.x;
                            y = (uint)r.TopLeft.y;
                            w = (uint)r.Width;
                            h = (uint)r.Height;
                            frameSize = sController.mCurrentSize;
                            style = sController.mCurrentStyle;
                            if (type == ScreenGrabType.Photography)
                            {
                                Hud.CameraFlash.Flash(false);
                            }
                            return true;
                        }
                    }
                }
                finally
                {
                    // Runs on success, failure and exceptions; Dispose shuts down the layout and
                    // wakes the task if it is still asleep.
                    if(sController != null)
                    {
                        sController.Dispose();
                        sController = null;
                    }
                }
            }

            // Reached on cancel, failed init, empty rectangle or a nested call.
            x = y = w = h = 0;
            frameSize = 0;
            style = 0;
            return false;
        }

        public static bool InProgress
        {
            get{ return sScreenGrabInProgress; }
        }

        /// <summary>
        /// Clears mCaptured before stopping, so the sleeping Start wakes and returns false.
        /// </summary>
        public static void Cancel()
        {
            if (sController != null)
            {
                sController.mCaptured = false;
                sController.Stop();
            }
        }
        #endregion

        #region Protected methods
        protected ScreenGrabController(ScreenGrabType type)
        {
            mType = type;
        }

        protected bool Start(uint initialFrame, uint minFrame, uint maxFrame, uint initialStyle)
        {
            // Popup options are closed before the grab UI appears.
            PopupMenu.CloseOptions();

            if (Init(initialFrame, minFrame, maxFrame, initialStyle))
            {
                // Quit stays disabled for the whole time the task sleeps and is re-enabled once it
                // wakes or Stop has run.
                Responder.Instance.HudModel.DisableQuit();
                HideGameUI(true);

                sScreenGrabInProgress = true;
                // Start sleeps the task it is running on; ResumeTask later wakes this same task.
                mCurrentTask = Simulator.CurrentTask;
                // it's apparently safe always to do the pause here,
                // as long as we enable user input after calling Simulator.Sleep
                if (mCurrentTask.IsValid)
                {
                    // Sleeps with no time limit, so only Stop (via ResumeTask) or Dispose ends the
                    // wait; the handlers hooked in Init decide mCaptured meanwhile.
                    Simulator.Sleep(uint.MaxValue);
                }
                else
                {
                    // With no valid task there is nothing to sleep, so the grab is torn down at
                    // once and Start returns the unset mCaptured.
                    Stop();
                }
                Responder.Instance.HudModel.EnableQuit();
            }
            // else init failed and we leave because mCaptured will be false and we've already done the cleanup

            return mCaptured;
        }

        /// <summary>
        /// Only Dispose clears mBaseWindow, so Stop still runs if it is called again before that.
        /// ResumeTask and the zeroed hook handles make the repeat harmless.
        /// </summary>
        protected void Stop()
        {
            if (mBaseWindow != null)
            {
                // Wakes the sleeping Start first, then restores the HUD and removes handlers and
                // hooks.
                ResumeTask();

                HideGameUI(false);

                Shutdown();

                sScreenGrabInProgress = false;
            }
        }

        protected void UpdateCameraParameters()
        {
            // Only photography has the model-driven info panel; other grab types do nothing here
            // on each tick.
            if(mType == ScreenGrabType.Photography)
            {
                Rect r = GetPhotoRectFromTarget();
                // Sends the target's physical size with the current size and style, so the model's
                // subject and price strings match the frame.
                mPhotographyModel.UpdateCameraParameters((uint)r.Width, (uint)r.Height, mCurrentSize, mCurrentStyle);

                string subjectText = mPhotographyModel.PhotographCurrentSubjectString;
                mSubjectNameText.Caption = subjectText;
                Vector2 pos = mSubjectNameText.Position;
                // Maps the target's bottom-right from its parent into screen space and then into
                // the caption's parent, placing the caption 10 below the frame; x keeps its value.
                pos.y = mSubjectNameText.Parent.ScreenToWindow(mTargetWindow.Parent.WindowToScreen(mTargetWindow.PhysicalArea.BottomRight)).y + 10;
                mSubjectNameText.Position = pos;

                // Autosizing runs only when a caption changed, since this method is called on
                // every tick.
                bool regAutosize = false;

                string filterSizeText = mPhotographyModel.PhotographFilterTypeString + " / " + 
                    mPhotographyModel.PhotographSizeString + " / " +
                    Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Photography:PricePerShot",
                        mPhotographyModel.PhotographPricePerShot);

                if (filterSizeText != mFilterSizeText.Caption)
                {
                    mFilterSizeText.Caption = filterSizeText;
                    regAutosize = true;
                }

                int shotsRemaining = mPhotographyModel.PhotographShotsRemaining;

                // For example, 150 shots with a cap of 100 picks the "plus" string with 100, while
                // 40 picks the plain string with 40.
                bool maxShown = shotsRemaining > kNumMaxShotsRemainingToShow;
                string shotsRemainingStrId =
                    maxShown ? "Ui/Caption/Photography:ShotsRemainingPlus" : "Ui/Caption/Photography:ShotsRemaining";

                string shotsRemainingText = Responder.Instance.LocalizationModel.LocalizeString(shotsRemainingStrId,
                    maxShown ? kNumMaxShotsRemainingToShow : shotsRemaining);
                if (shotsRemainingText != mShotsRemainingText.Caption)
                {
                    mShotsRemainingText.Caption = shotsRemainingText;
                    regAutosize = true;
                }

                if (regAutosize)
                {
                    AutosizeInfoPanel();
                }

                // Can we pick another filter?
                PaintingStyle nextStyle = mPhotographyModel.GetNextPhotographFilterType(mCurrentStyle);
                // The model returns the same style when no other filter is available, which greys
                // out the filter hint.
                mKeyPickPhotoFilterText.ShadeColor = (nextStyle != mCurrentStyle) ? new Color(0xFFFFFFFF) : kDisabledShadeColor;

                // Can we pick another size?
                uint nextSize = mPhotographyModel.GetNextCameraSize(mCurrentSize, mMinSize, mMaxSize);
                // An unchanged next size means the size is stuck at its limits, so the size hint
                // is greyed out.
                mKeyPickPhotoSizeText.ShadeColor = (nextSize != mCurrentSize) ? new Color(0xFFFFFFFF) : kDisabledShadeColor;

                // Can we take more pictures?
                mKeyTakePictureText.ShadeColor = (shotsRemaining > 0) ? new Color(0xFFFFFFFF) : kDisabledShadeColor;
            }
        }
        #endregion

        #region Private methods
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            // Trigger codes are cast to Triggers; codes not listed fall through unhandled.
            switch ((Triggers)eventArgs.TriggerCode)
            {
                case Triggers.Pause:
                    // Pause sets the speed on the clock speed model, while the other speeds set it
                    // on the HUD model.
                    Responder.Instance.ClockSpeedModel.CurrentGameSpeed = GameSpeed.Pause;
                    eventArgs.Handled = true;
                    break;

                case Triggers.MediumSpeed:
                    Responder.Instance.HudModel.CurrentGameSpeed = GameSpeed.Normal;
                    eventArgs.Handled = true;
                    break;

                case Triggers.FastSpeed:
                    Responder.Instance.HudModel.CurrentGameSpeed = GameSpeed.Fast;
                    eventArgs.Handled = true;
                    break;

                case Triggers.UltraSpeed:
                    Responder.Instance.HudModel.CurrentGameSpeed = GameSpeed.Ultra;
                    eventArgs.Handled = true;
                    break;

                // Zoom is left unhandled so the trigger still passes on; the grey tooltip at
                // screen centre only tells the user that zoom is unavailable.
                case Triggers.ZoomIn:
                case Triggers.ZoomOut:
                    if (!mPhotographyModel.CameraCanZoom)
                    {
                        Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/EP01/Photography:DisabledZoom", 
                            new Vector2(UIManager.ScreenArea.Width / 2, UIManager.ScreenArea.Height / 2), true);
                    }
                    eventArgs.Handled = false;
                    break;

                // Cancelling clears mCaptured, so Start returns false and Capture returns zeroed
                // outputs.
                case Triggers.Cancel:
                    mCaptured = false;
                    Stop();
                    eventArgs.Handled = true;
                    break;

                case Triggers.ChangeSize:
                    if(mType == ScreenGrabType.Photography)
                    {
                        // The model picks the next size within mMinSize..mMaxSize; an unchanged
                        // result means no other size is allowed, which shows one of two tooltips
                        // depending on whether ProductVersion.EP2 is installed.
                        uint newSize = mPhotographyModel.GetNextCameraSize(mCurrentSize, mMinSize, mMaxSize);
                        if (newSize != mCurrentSize)
                        {
                            Audio.StartSound("ui_photo_size");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP2))
                        {
                            Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/EP01/Photography:DisabledChangeSize", 
                                new Vector2(UIManager.ScreenArea.Width / 2, UIManager.ScreenArea.Height / 2), true);
                        }
                        else
                        {
                            Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/EP10/Photography:DisabledChangeSize", 
                                new Vector2(UIManager.ScreenArea.Width / 2, UIManager.ScreenArea.Height / 2), true);
                        }
                        mCurrentSize = newSize;
                    }
                    else
                    {
                        // Other types cycle through their sizes, e.g. Painting at size 2 becomes
                        // (2 + 1) % 3 = 0.
                        mCurrentSize = ((mCurrentSize + 1) % SizeCount);
                    }
                    // The new size swaps the visible frame and target window, and the refresh
                    // updates the model and the info panel.
                    SelectFrameWindow(mCurrentSize);
                    UpdateCameraParameters();
                    eventArgs.Handled = true;
                    break;

                case Triggers.ChangeFilter:
                    // The photography model chooses the next filter for every grab type; an
                    // unchanged style means no other filter is available.
                    PaintingStyle newStyle = mPhotographyModel.GetNextPhotographFilterType(mCurrentStyle);
                    if (newStyle != mCurrentStyle)
                    {
                        mCurrentStyle = newStyle;
                        Audio.StartSound("ui_photo_type");
                        UpdateCameraParameters();
                    }
                    else
                    {
                        Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/Photography:DisabledChangeFilter",
                            new Vector2(UIManager.ScreenArea.Width / 2, UIManager.ScreenArea.Height / 2), true);
                    }
                    break;
            }
        }

        private void OnTriggerUp(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            switch ((Triggers)eventArgs.TriggerCode)
            {
                // Capturing acts on trigger release, so the whole press completes before the grab
                // stops.
                case Triggers.Capture:
                    // The photography model's shot count gates capture for every grab type; with
                    // none left only the tooltip is shown and the grab keeps running.
                    if (mPhotographyModel.PhotographShotsRemaining < 1)
                    {
                        Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/EP01/Photography:DisabledTakePicture",
                            new Vector2(UIManager.ScreenArea.Width / 2, UIManager.ScreenArea.Height / 2), true);
                        return;
                    }
                    // Set before Stop so that the woken Start returns true.
                    mCaptured = true;
                    if (mType == ScreenGrabType.Photography)
                    {
                        // Medium and any unlisted quality share the medium shutter sound.
                        switch (mPhotographyModel.CameraQuality)
                        {
                            case CameraQuality.Cheap:
                                Audio.StartSound("ui_photo_take_chp");
                                break;
                            case CameraQuality.Medium:
                            default:
                                Audio.StartSound("ui_photo_take_med");
                                break;
                            case CameraQuality.Expensive:
                                Audio.StartSound("ui_photo_take_exp");
                                break;
                        }
                    }
                    else
                    {
                        Audio.StartSound("ui_camera_photo");
                    }
                    Stop();
                    eventArgs.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Returns false if the layout fails to load, the base window for this type is missing, or
        /// no modal trigger hook was made. Start then returns false, and Capture's finally disposes
        /// the layout.
        /// </summary>
        private bool Init(uint initialFrame, uint minFrame, uint maxFrame, uint initialStyle)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("ScreenGrab", 0);
            mLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.ScreenGrabFrame);
            if(mLayout == null) // failed to load dynamic ui
            {
                return false;
            }

            // The layout export ID is the grab type's enum value, except Sketch, which uses a
            // fixed ID.
            int loadFromLayoutId = (int)mType;

            if (mType == ScreenGrabType.Sketch)
            {
                loadFromLayoutId = 112984392;
            }

            mBaseWindow = mLayout.GetWindowByExportID(loadFromLayoutId) as Window;
            if (mBaseWindow == null)    // failed to find specific layout
            {
                return false;
            }

            mPhotographyModel = Responder.Instance.PhotographyModel;

            // Factor out the Required Page trigger - we always need to put it up
            mRequiredTriggerHandle = mBaseWindow.AddTriggerHook("ScreenGrabRequired", TriggerActivationMode.kPermanent, 18);

            switch (mType)
            {
                case ScreenGrabType.Painting:
                case ScreenGrabType.Snapshot:
                    // Painting and Snapshot share one modal trigger set.
                    mTriggerHandle = mBaseWindow.AddModalTriggerHook("PaintingScreenGrab", TriggerActivationMode.kPermanent, 10);
                    break;
                
                case ScreenGrabType.Sketch:
                    mTriggerHandle = mBaseWindow.AddModalTriggerHook("PaintingScreenGrab", TriggerActivationMode.kPermanent, 10);
                    
                    Text usageText = mBaseWindow.GetChildByID((uint)ControlIds.PortraitUsageText, true) as Text;
                    usageText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ScreenGrab:Usage");
                    break;

                case ScreenGrabType.CellPhonePhotography:
                    mTriggerHandle = mBaseWindow.AddModalTriggerHook("CellPhonePhotographyScreenGrab", TriggerActivationMode.kPermanent, 10);
                    break;

                case ScreenGrabType.Photography:
                    Resolution res = new Resolution();
                    res.mHeight = (uint)UIManager.ScreenArea.Height;
                    res.mWidth = (uint)UIManager.ScreenArea.Width;
                
                    // For example, 1920×1080 gives 0.5625, which is not close to 0.75, so the
                    // odd-ID frames are scaled to the screen and each target is rescaled inside
                    // its frame's new size; 1600×1200 gives 0.75, so only the targets in the
                    // even-ID frames are scaled.
                    if (!MathUtils.IsSimilar((float)res.mHeight / (float)res.mWidth, kDefaultFrameAspect))
                    {
                        mNotFourByThree = true;
                    
                        for (uint i = 0; i < SizeCount; i++)
                        {
                            WindowBase window = mBaseWindow.GetChildByID(kSizeWindowBaseId + i * 2 + 1, false);
                            float oldWidth = window.Area.Width;
                            float oldHeight = window.Area.Height;

                            AdjustWindowForNewRes(window, res.mWidth, res.mHeight, kDefaultWidth, kDefaultHeight);

                            AdjustWindowForNewRes(window.GetChildByID(kTargetWindowId, false), window.Area.Width, window.Area.Height,
                                oldWidth, oldHeight);
                        }
                    }
                    else
                    {
                        for (uint i = 0; i < SizeCount; i++)
                        {
                            WindowBase window = mBaseWindow.GetChildByID(kSizeWindowBaseId + i * 2, false);
                            AdjustWindowForNewRes(window.GetChildByID(kTargetWindowId, false), res.mWidth, res.mHeight,
                                kDefaultWidth, kDefaultHeight);
                        }
                    }

                    if (!mPhotographyModel.CameraCanZoom)
                    {
                        // This hook is registered only when the camera cannot zoom; otherwise the
                        // handle stays zero and Shutdown skips it.
                        mPhotoZoomTriggerHandle = mBaseWindow.AddTriggerHook("ScreenGrabZoom", TriggerActivationMode.kPermanent, 18);
                    }

                    mTriggerHandle = mBaseWindow.AddModalTriggerHook("PhotographyScreenGrab", TriggerActivationMode.kPermanent, 10);

                    mFilterSizeText      = mBaseWindow.GetChildByID((uint)ControlIds.FilterSizeText, true) as Text;
                    mShotsRemainingText  = mBaseWindow.GetChildByID((uint)ControlIds.ShotsRemainingtext, true) as Text;
                    mSubjectNameText     = mBaseWindow.GetChildByID((uint)ControlIds.SubjectNameText, true) as Text;
                    mKeyTakePictureText  = mBaseWindow.GetChildByID((uint)ControlIds.KeyTakePictureText, true) as Text;
                    mKeyPickPhotoFilterText = mBaseWindow.GetChildByID((uint)ControlIds.KeyPickPhotoFilterText, true) as Text;
                    mKeyPickPhotoSizeText   = mBaseWindow.GetChildByID((uint)ControlIds.KeyPickPhotoSizeText, true) as Text;
                    mKeyZoomInText          = mBaseWindow.GetChildByID((uint)ControlIds.KeyZoomInText, true) as Text;
                    mKeyZoomOutText         = mBaseWindow.GetChildByID((uint)ControlIds.KeyZoomOutText, true) as Text;

                    mInfoPanelWin            = mBaseWindow.GetChildByID((uint)ControlIds.InfoPanelWin, true) as Window;
                    mInfoPanelAutosizer      = mBaseWindow.GetChildByID((uint)ControlIds.InfoPanelAutosizer, true) as AutosizeBaseController;
                    
                    // Autosizer requires explicit sizes on all text fields
                    Text t = mBaseWindow.GetChildByID((uint)ControlIds.TakePhotographText, true) as Text;
                    t.AutoSize(false);
                    t.CenterInParent(true, false);

                    // Init sets mCurrentStyle again from initialStyle after the switch.
                    mCurrentStyle = PaintingStyle.kPaintingStyleDefault;

                    bool cameraCanZoom = mPhotographyModel.CameraCanZoom;
                    mKeyZoomInText.ShadeColor = (cameraCanZoom) ? new Color(0xFFFFFFFF) : kDisabledShadeColor;
                    mKeyZoomOutText.ShadeColor = (cameraCanZoom) ? new Color(0xFFFFFFFF) : kDisabledShadeColor;

                    // Sizes and centres the panel once with the captions the layout starts with;
                    // later updates autosize only when a caption changes.
                    AutosizeInfoPanel();
                    break;
            }

            // Stays zero for an unknown grab type or a failed modal hook, which counts as a failed
            // init.
            if (mTriggerHandle == 0)
            {
                return false;
            }

            mBaseWindow.TriggerDown += OnTriggerDown;
            mBaseWindow.TriggerUp += OnTriggerUp;

            mCurrentSize = initialFrame;
            mMaxSize = maxFrame;
            mMinSize = minFrame;
            // For example, Painting (3 sizes) with initial 5 and max 2 gives 2, and initial 0 with
            // min 1 gives 1; an index at or past SizeCount goes to maxFrame.
            if (mCurrentSize >= SizeCount || mCurrentSize > maxFrame)
            {
                mCurrentSize = maxFrame;
            }
            else if (mCurrentSize < minFrame)
            {
                mCurrentSize = minFrame;
            }
            mCurrentStyle = (PaintingStyle)initialStyle;

            mBaseWindow.Visible = true;

            // Needs mBaseWindow and, for photography, mNotFourByThree, so it runs after both are
            // set.
            SelectFrameWindow(mCurrentSize);

            // Any game-state change ends the grab; Shutdown removes both handlers.
            Responder.Instance.GameStateChanging += OnGameStateChanging;
            mBaseWindow.Tick += OnTick;

            return true;
        }

        /// <summary>
        /// Undoes the handler subscriptions and trigger hooks from Init; the layout itself is
        /// released only by Dispose.
        /// </summary>
        private void Shutdown()
        {
            if (mBaseWindow != null)
            {
                mBaseWindow.TriggerDown -= OnTriggerDown;
                mBaseWindow.TriggerUp -= OnTriggerUp;

                Responder.Instance.GameStateChanging -= OnGameStateChanging;
                mBaseWindow.Tick -= OnTick;

                if (mTriggerHandle != 0)
                {
                    mBaseWindow.RemoveTriggerHook(mTriggerHandle);
                    mTriggerHandle = 0;
                }

                if (mRequiredTriggerHandle != 0)
                {
                    mBaseWindow.RemoveTriggerHook(mRequiredTriggerHandle);
                    mRequiredTriggerHandle = 0;
                }

                if (mPhotoZoomTriggerHandle != 0)
                {
                    mBaseWindow.RemoveTriggerHook(mPhotoZoomTriggerHandle);
                    mPhotoZoomTriggerHandle = 0;
                }
            }
        }

        private void ResumeTask()
        {
            // The guid is invalidated after the wake, so a second call from Stop or Dispose does
            // not wake the task again.
            if (mCurrentTask.IsValid)
            {
                Simulator.Wake(mCurrentTask);
                mCurrentTask = ObjectGuid.InvalidObjectGuid;
            }
        }

        private void AutosizeInfoPanel()
        {
            // Fields are sized first, and then the two captions and the panel are centred
            // horizontally on their new widths.
            mInfoPanelAutosizer.AutosizeFields();
            mFilterSizeText.CenterInParent(true, false);
            mShotsRemainingText.CenterInParent(true, false);
            mInfoPanelWin.CenterInParent(true, false);
        }

        private Rect GetPhotoRectFromTarget()
        {
            // The top-left is in screen coordinates, while the width and height are physical
            // pixels.
            if(mTargetWindow != null)
            {
                Rect r = new Rect();
                r.TopLeft = mTargetWindow.WindowToScreen(Vector2.Zero);
                // We use the physical area because that is what the SimOutfit and ThumbnailGenerator use,
                // everything else, including all the windows uses the screen resolution.
                r.Width = mTargetWindow.PhysicalArea.Width;
                r.Height = mTargetWindow.PhysicalArea.Height;

                return r;
            }

            return Rect.Empty;
        }

        private void HideGameUI(bool hide)
        {
            // The same fixed list of HUD children is hidden on start and shown again on stop; null
            // entries and IDs that are not found are skipped.
            WindowBase topWin = UIManager.GetUITopWindow();

            if (topWin != null)
            {
                WindowBase[] windows = new WindowBase[10]
                {
                    topWin.GetChildByID(0x0372D503, true),
                    topWin.GetChildByID(0x0372D50D, true),
                    topWin.GetChildByID(0x0372D502, true),
                    null,
                    null,
                    topWin.GetChildByID(0x0372D50D, true),
                    topWin.GetChildByID(0x0372D50C, true),
                    topWin.GetChildByID(0x0372D510, true),
                    topWin.GetChildByID(0x0372D50B, true),
                    topWin.GetChildByID(0x0372D50F, true)
                };

                // The camera flash is unloaded both when hiding and when showing.
                Hud.CameraFlash.Unload();

                for (int i = 0; i < windows.Length; i++)
                {
                    if(windows[i] != null)
                    {
                        windows[i].Visible = !hide;
                    }
                }
            }
        }

        void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
        {
            // Ends the grab without touching mCaptured, so a grab interrupted this way returns
            // false.
            Stop();
        }

        void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            // With kNumTicksPerUpdateOfTarget at 3 the counter runs 0, 1, 2, 0, and only the ticks
            // at 0 refresh.
            if(mTickCount % kNumTicksPerUpdateOfTarget == 0)
            {
                UpdateCameraParameters();
            }

            mTickCount = (mTickCount + 1) % kNumTicksPerUpdateOfTarget;
        }

        bool SelectFrameWindow(uint size)
        {
            // The previous frame is hidden even if the lookup below fails; callers ignore the
            // return value.
            if (mFrameWindow != null)
            {
                mFrameWindow.Visible = false;
            }
            if (mType == ScreenGrabType.Photography)
            {
                // For example, photography size 2 on a non-4:3 screen becomes 5, giving ID 261,
                // while Painting size 1 gives ID 257.
                size *= 2;
                if (mNotFourByThree)
                {
                    size++;
                }
            }

            mFrameWindow = mBaseWindow.GetChildByID(kSizeWindowBaseId + size, false) as Window;
            if (mFrameWindow == null)
            {
                return false;
            }

            mTargetWindow = mFrameWindow.GetChildByID(kTargetWindowId, false) as Window;
            if (mTargetWindow == null)
            {
                return false;
            }
            
            // 4:3 photography frames keep the layout's own borders; every other frame resizes them
            // around the target.
            if (mType != ScreenGrabType.Photography || mNotFourByThree)
            {
                ResizeBaseFrameBorders();
            }
            mFrameWindow.Visible = true;

            return true;
        }

        /// <summary>
        /// Sets the base frame drawable's four border widths to the gaps between the target and the
        /// parent's edges. For example, a 1024×768 parent with the target spanning (112,84) to
        /// (912,684) gives 112, 84, 112, 84.
        /// </summary>
        void ResizeBaseFrameBorders()
        {
            FrameDrawable drawable = mBaseWindow.Drawable as FrameDrawable;
            if (drawable != null)
            {
                Vector2 p1 = mTargetWindow.WindowToScreen(Vector2.Zero);
                Vector2 p2 = mTargetWindow.WindowToScreen(new Vector2(mTargetWindow.PhysicalArea.Width, mTargetWindow.PhysicalArea.Height));

                Rect outer = new Rect(p1.x, p1.y, mBaseWindow.Parent.Area.Width - p2.x, mBaseWindow.Parent.Area.Height -  p2.y);
                drawable.BorderWidth = outer;

                mBaseWindow.Invalidate();
            }
        }

        /// <summary>
        /// Scales width and height by the height ratio alone, which keeps the window's aspect
        /// ratio, and keeps its centre at the same relative spot. For example, from 1024×768 to
        /// 1920×1080 the ratio is 1.40625, so a 400×300 window at (312,234), centred at (0.5,0.5),
        /// becomes 562.5×421.875 at (678.75,329.0625).
        /// </summary>
        void AdjustWindowForNewRes(WindowBase window, float width, float height, float sourceWidth, float sourceHeight)
        {
            float yAdjust = height / sourceHeight;

            Rect area = window.Area;
            float oldRelativeXC = (area.Width / 2 + window.Position.x) / sourceWidth;
            float oldRelativeYC = (area.Height / 2 + window.Position.y) / sourceHeight;

            area.Height = area.Height * yAdjust;
            area.Width = area.Width * yAdjust;

            window.Area = area;

            Vector2 pos = window.Position;
            pos.x = oldRelativeXC * width - area.Width / 2;
            pos.y = oldRelativeYC * height - area.Height / 2;
            window.Position = pos;
        }
        #endregion

        #region Dispose support
        /// <summary>
        /// The finalizer passes true so that Dispose skips SuppressFinalize.
        /// </summary>
        ~ScreenGrabController()
        {
            Dispose(true);
        }

        /// <summary>
        /// Explicit disposal passes false, which also suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        private void Dispose(bool fromDtor)
        {
            // Clearing mBaseWindow first makes any later Stop do nothing. The task is woken if
            // still asleep, and the layout is shut down once.
            if(mLayout != null)
            {
                mBaseWindow = null;
                ResumeTask();
                mLayout.Shutdown();
                mLayout = null;
            }
            if(!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
