/*
 * Drives the HUD mode puck. Init finds its buttons and windows by ID inside a supplied window,
 * wires their events, and subscribes to HUD model, camera, recorder, store, dashboard and options
 * events. From then on it turns clicks, keyboard triggers and model events into mode changes,
 * wall-view and floor-level changes, camera moves, funds display and options-menu contents. Mode
 * buttons never switch the mode themselves: they raise the static OnModeChangeCallback, and
 * OnModeChanged then sets which button is selected. Camera buttons move the camera while held and,
 * on a short click, snap zoom, yaw or pitch to a multiple of the tuned step. Dispose removes the
 * subscriptions and destroys any simulator tasks still pending.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.VideoRecording;

namespace Sims3.UI.Hud
{
   internal class PuckController
   {
      /// <summary>
      /// Most values are offsets added to mControlIDStart when looking up children, and the numeric
      /// literals in the code match them: 2562 is 0xa02 (BuildButton), 2816–2824 are 0xb00–0xb08
      /// (the camera buttons) and 3072 is 0xc00 (InGameStore). The puck backgrounds, anim loop
      /// window, store glow and memory capture button are looked up by their absolute IDs, with no
      /// offset. The only code that reads these members is the pair of range loops in
      /// OnWallModeFocusChange, which need WallModeUp..WallModeDown and
      /// WallsUpTrigger..WallsDownTrigger to stay consecutive.
      /// </summary>
      private enum ControlIDs : uint
      {
         BuildModePuckBackgroundID = 116709400u,
         BuyModePuckBackgroundID = 117032920u,
         AnimLoopWindowID = 150559744u,
         Base = 0xa00,
         CASButton = 0xa01,
         BuildButton = 0xa02,
         BuyButton = 0xa03,
         LiveButton = 0xa04,
         Funds = 0xa05,
         NavGroup = 0xa06,
         WallsTrigger = 0xa07,
         LevelGroup = 0xa08,
         WallModeGroup = 0xa09,
         ModeButtonsWin = 0xa0a,
         Unused2 = 0xa0b,
         /// <summary>
         /// 0xa0c..0xa0e are offsets 2572..2574. Subtracting 2572 gives the WallMode value 0..2
         /// that OnWallModeClick and ChangeWallModeState compute from a button ID.
         /// </summary>
         WallModeUp = 0xa0c,
         WallModeCutaway = 0xa0d,
         WallModeDown = 0xa0e,
         LevelUp = 0xa0f,
         LevelDown = 0xa10,
         Unused3 = 0xa11,
         /// <summary>
         /// 0xa12..0xa14 are offsets 2578..2580. Init stores them in mWallModeTriggers in this
         /// order, so index i belongs to the same wall mode as mWallModes[i].
         /// </summary>
         WallsUpTrigger = 0xa12,
         WallsCutawayTrigger = 0xa13,
         WallsDownTrigger = 0xa14,
         LevelText = 0xa15,
         OptionsButton = 0xa16,
         Record = 0xa17,
         Snapshot = 0xa18,
         CameraRotateLeft = 0xb00,
         CameraRotateRight = 0xb01,
         CameraZoomOut = 0xb02,
         CameraZoomIn = 0xb03,
         CameraPitchDown = 0xb04,
         CameraPitchUp = 0xb05,
         CameraSimView = 0xb06,
         CameraHouseView = 0xb07,
         CameraMapView = 0xb08,
         InGameStore = 0xc00,
         IGSEffectWindow = 696840u,
         MemoryCaptureButton = 185640832u
      }

      /// <summary>
      /// Compared against UITriggerEventArgs.TriggerCode in OnTriggerDown. A code that matches none
      /// of these falls through the switch and does nothing.
      /// </summary>
      public enum UITrigger : uint
      {
         GotoLiveMode = 0x2440001u,
         GotoBuildMode = 0x2440002u,
         GotoBuyMode = 0x2440003u,
         GotoOptionsMode = 0x2440004u,
         OpenLotFloorUp = 71937810u,
         OpenLotFloorDown = 71937828u,
         NextWallMode = 0x2430001u,
         PrevWallMode = 0x2430002u
      }

      /// <summary>
      /// OnModeChanged maps Build, Buy and Live to the selected state of the three mode buttons.
      /// CAS and None leave all three unselected.
      /// </summary>
      public enum Mode
      {
         Live,
         Build,
         Buy,
         CAS,
         None
      }

      public delegate void ModeChangeHandler(Mode newMode);

      /// <summary>
      /// Indexed by WallMode value 0..2 and filled in Init from offsets 2572 + i. A slot stays null
      /// when its child isn't found.
      /// </summary>
      private Button[] mWallModes = new Button[3];

      /// <summary>
      /// Same indexing, filled from offsets 2578 + i. ChangeWallModeState hides them all, then
      /// shows only the slot for the current wall mode.
      /// </summary>
      private Window[] mWallModeTriggers = new Window[3];

      /// <summary>
      /// Init overwrites this with controlIdStart before any lookup, so every offset-based ID in
      /// the class depends on the value passed there.
      /// </summary>
      private uint mControlIDStart = 2414866432u;

      /// <summary>
      /// Static, so every PuckController shares it. Each Init adds its own OnModeChanged, which
      /// means a mode click on any puck updates button selection on every puck that has subscribed.
      /// </summary>
      public static ModeChangeHandler OnModeChangeCallback;

      /// <summary>
      /// Camera tuning defaults, all replaced by Init's tuning arguments. The three increments are
      /// the snap steps that OnCameraButtonMouseUp rounds zoom, pitch and yaw to.
      /// </summary>
      private int cameraZoomIncrement = 10;

      private int cameraPitchIncrement = 10;

      /// <summary>
      /// 0x2D is 45, in the same degree units that GetYawDegrees returns, so a yaw click snaps to
      /// multiples of 45 unless Init passes something else.
      /// </summary>
      private int cameraYawIncrement = 0x2D;

      /// <summary>
      /// Seconds, matching mClickTimer's tick style. A press released within this time counts as a
      /// click and snaps the camera; a longer hold only stops the motion.
      /// </summary>
      private float cameraClickTime = 0.3f;

      /// <summary>
      /// Duration passed to RequestLerpToZoomAndRotation when a click snaps the camera.
      /// </summary>
      private float cameraLerpTime = 0.5f;

      private IHudModel mHudModel;

      /// <summary>
      /// Old and new funds held while a funds effect task is pending, and -1 when none is.
      /// ShowFundsChangeEffect resets both.
      /// </summary>
      private int mOldHouseholdFundsValue = -1;

      private int mNewHouseholdFundsValue = -1;

      /// <summary>
      /// Handle of the pending funds effect task. InvalidObjectGuid means nothing is pending, which
      /// is the condition ShowHouseholdFundsChanged checks before scheduling a new task.
      /// </summary>
      private ObjectGuid mShowFundsChangeTask = ObjectGuid.InvalidObjectGuid;

      /// <summary>
      /// Handle of the most recent re-enable task started by OnMapViewEnabled. Dispose destroys it
      /// if it is still set.
      /// </summary>
      private ObjectGuid mReenableBuildBuyTask = ObjectGuid.InvalidObjectGuid;

      private Button mOptionsButton;

      private Window mWallModeGroup;

      private Button mWallsTrigger;

      /// <summary>
      /// Last mode applied by ChangeWallModeState. ShowWallModeGroup reapplies it each time the
      /// group opens.
      /// </summary>
      private WallMode mWallMode;

      private Button mLevelUpButton;

      private Button mLevelDownButton;

      private Button mSimViewButton;

      private Button mHouseViewButton;

      private Button mMapViewButton;

      private Button mBuildButton;

      private Button mBuyButton;

      private Button mLiveButton;

      private Button mRecordButton;

      private Button mInGameStoreButton;

      private Window mLoadAnimWindow;

      private Window mIGSGlowEffect;

      private Button mCameraRotateLeftButton;

      private Button mCameraRotateRightButton;

      private Button mCameraZoomOutButton;

      private Button mCameraZoomInButton;

      private Button mCameraPitchDownButton;

      private Button mCameraPitchUpButton;

      private Text mFunds;

      private Window mModeButtonsWin;

      private Window mBuildModePuckBackgroundWindow;

      private Window mBuyModePuckBackgroundWindow;

      /// <summary>
      /// Reset and started on camera mouse-down, then read on mouse-up to tell a click from a hold.
      /// </summary>
      private StopWatch mClickTimer = StopWatch.Create(StopWatch.TickStyles.Seconds);

      /// <summary>
      /// Looping sound started by the rotate and pitch buttons. Zero means there is nothing to stop
      /// on mouse-up; the zoom buttons never set it.
      /// </summary>
      private uint mSoundId;

      /// <summary>
      /// Records whether Init subscribed to the scene window's TriggerDown, so Dispose unsubscribes
      /// only in that case.
      /// </summary>
      private bool mHookupTriggers;

      /// <summary>
      /// Checked together with InGameBrowser.Enable to choose between the store look and the plain
      /// look. Init forces it to false when the online service is unreachable.
      /// </summary>
      private bool mInGameStoreIconEnabled = true;

      /// <summary>
      /// Write-only switches for the mode buttons. Each one does nothing when Init didn't find that
      /// button.
      /// </summary>
      public bool LiveModeEnabled
      {
         set
         {
            if (mLiveButton != null)
            {
               mLiveButton.Enabled = value;
            }
         }
      }

      public bool BuildModeEnabled
      {
         set
         {
            if (mBuildButton != null)
            {
               mBuildButton.Enabled = value;
            }
         }
      }

      public bool BuyModeEnabled
      {
         set
         {
            if (mBuyButton != null)
            {
               mBuyButton.Enabled = value;
            }
         }
      }

      /// <summary>
      /// True, meaning map view is on, disables the zoom and pitch buttons and leaves the rotate
      /// and view buttons as they are. False re-enables those four.
      /// </summary>
      public bool MapViewMode
      {
         set
         {
            if (mCameraZoomInButton != null)
            {
               mCameraZoomInButton.Enabled = !value;
            }

            if (mCameraZoomOutButton != null)
            {
               mCameraZoomOutButton.Enabled = !value;
            }

            if (mCameraPitchDownButton != null)
            {
               mCameraPitchDownButton.Enabled = !value;
            }

            if (mCameraPitchUpButton != null)
            {
               mCameraPitchUpButton.Enabled = !value;
            }
         }
      }

      /// <summary>
      /// Builds and shows the options popup from a list of items. ShowOptionsMenu fills it,
      /// OnOptionsMenuPreAdd looks items up in it by index, and Dispose disposes it.
      /// </summary>
      private Sims3.UI.GameEntry.PuckCommon mPuckCommon;

      /// <summary>
      /// Public flags. While set, the matching button stays as it is in OnLotChanged, the keyboard
      /// trigger is blocked in OnTriggerDown, and the map-view task re-enables the button to the
      /// negated flag.
      /// </summary>
      public bool mIsBuyModeDisabled;

      public bool mIsBuildModeDisabled;

      private Button mMemoryCaptureButton;

      /// <summary>
      /// The HUD model is taken at construction, so Init's subscriptions and Dispose's
      /// unsubscriptions act on the same model instance.
      /// </summary>
      public PuckController()
      {
         mHudModel = HudController.Instance.Model;
         mPuckCommon = new Sims3.UI.GameEntry.PuckCommon();
      }

      /// <summary>
      /// Tuning and the ID start are stored first because every lookup below adds mControlIDStart.
      /// Every control is optional: a missing child leaves its field null and its wiring is
      /// skipped, which is why later methods null-check the fields.
      /// </summary>
      public void Init(
         WindowBase window,
         uint controlIdStart,
         bool bBuildModeEnabled,
         bool bBuyModeEnabled,
         bool bInGameStoreIconEnabled,
         bool bHookUpTriggers,
         int tuningCameraZoomIncrement,
         int tuningCameraPitchIncrement,
         int tuningCameraYawIncrement,
         float tuningCameraClickTime,
         float tuningCameraLerpTime)
      {
         cameraZoomIncrement = tuningCameraZoomIncrement;
         cameraPitchIncrement = tuningCameraPitchIncrement;
         cameraYawIncrement = tuningCameraYawIncrement;
         cameraClickTime = tuningCameraClickTime;
         cameraLerpTime = tuningCameraLerpTime;
         mControlIDStart = controlIdStart;
         // Each call to Init adds one more handler to the static callback and to
         // InGameBrowser.IGSClosed; Dispose removes one of each.
         Sims3.UI.Hud.PuckController.OnModeChangeCallback += new Sims3.UI.Hud.PuckController.ModeChangeHandler(OnModeChanged);
         InGameBrowser.IGSClosed += new InGameBrowser.IGSClosedHandler(OnInGameStoreClosed);

         mBuildButton = (window.GetChildByID(mControlIDStart + 2562, true) as Button);
         if (mBuildButton != null)
         {
            mBuildButton.Click += OnBuildClick;
            mBuildButton.Enabled = bBuildModeEnabled;
         }

         mBuyButton = (window.GetChildByID(mControlIDStart + 2563, true) as Button);
         if (mBuyButton != null)
         {
            mBuyButton.Click += OnBuyClick;
            mBuyButton.Enabled = bBuyModeEnabled;
         }

         mLiveButton = (window.GetChildByID(mControlIDStart + 2564, true) as Button);
         if (mLiveButton != null)
         {
            mLiveButton.Click += OnLiveClick;
         }

         mWallsTrigger = (window.GetChildByID(mControlIDStart + 2567, true) as Button);
         if (mWallsTrigger != null)
         {
            mWallsTrigger.Click += OnWallModeTriggerClick;
         }

         mWallModeGroup = (window.GetChildByID(mControlIDStart + 2569, true) as Window);
         if (mWallModeGroup != null)
         {
            mWallModeGroup.MouseDown += OnWallModeCancelClick;
         }

         mModeButtonsWin = (window.GetChildByID(mControlIDStart + 2570, true) as Window);

         uint i;
         // Offsets 2572..2574 are the wall mode buttons and 2578..2580 their trigger windows, read
         // with the same i so the two arrays line up.
         for (i = 0u; i < 3u; i = i + 1u)
         {
            mWallModes[i] = (window.GetChildByID(mControlIDStart + 2572u + i, true) as Button);
            if (mWallModes[i] != null)
            {
               mWallModes[i].Click += OnWallModeClick;
            }

            mWallModeTriggers[i] = (window.GetChildByID(mControlIDStart + 2578u + i, true) as Window);
         }

         mHudModel.WallModeChanged += OnWallModeChanged;

         mSimViewButton = (window.GetChildByID(mControlIDStart + 2822, true) as Button);
         if (mSimViewButton != null)
         {
            mSimViewButton.Click += OnCameraViewButtonClick;
         }

         mHouseViewButton = (window.GetChildByID(mControlIDStart + 2823, true) as Button);
         if (mHouseViewButton != null)
         {
            mHouseViewButton.Click += OnCameraViewButtonClick;
            mHouseViewButton.TooltipText = mHudModel.ViewHomeButtonTooltip;
         }

         mMapViewButton = (window.GetChildByID(mControlIDStart + 2824, true) as Button);
         if (mMapViewButton != null)
         {
            mMapViewButton.Click += OnCameraViewButtonClick;
         }

         mLevelUpButton = (window.GetChildByID(mControlIDStart + 2575, true) as Button);
         if (mLevelUpButton != null)
         {
            mLevelUpButton.MouseDown += OnLevelUpMouseDown;
         }

         mLevelDownButton = (window.GetChildByID(mControlIDStart + 2576, true) as Button);
         if (mLevelDownButton != null)
         {
            mLevelDownButton.MouseDown += OnLevelDownMouseDown;
         }

         // Runs after both level buttons have been looked up, since it changes nothing unless both
         // exist. ChangeWallModeState below runs after the wall arrays are filled, so the current
         // mode's button is disabled and its trigger window shown from the start.
         UpdateEnabledLevel();
         mHudModel.LotChanged += OnLotChanged;
         mHudModel.SimChanged += OnSimChanged;
         mHudModel.HouseholdFundsChanged += OnHouseholdFundsChanged;
         mHudModel.LifeEventUpdate += OnLifeEventUpdate;
         ChangeWallModeState(mHudModel.WallMode);
         mOptionsButton = (window.GetChildByID(mControlIDStart + 2582, true) as Button);
         if (mOptionsButton != null)
         {
            mOptionsButton.Click += OnOptionsClick;
         }

         // The caption is written once here; afterwards UpdateFunds rewrites it on each
         // HouseholdFundsChanged.
         mFunds = (window.GetChildByID(mControlIDStart + 2565, true) as Text);
         if (mFunds != null)
         {
            UpdateFunds();
         }

         // RotateRight is offset 2817 and RotateLeft 2816. All six camera buttons share two
         // handlers, which branch on the sender's ID offset.
         mCameraRotateRightButton = (window.GetChildByID(mControlIDStart + 2817, true) as Button);
         if (mCameraRotateRightButton != null)
         {
            mCameraRotateRightButton.MouseDown += OnCameraButtonMouseDown;
            mCameraRotateRightButton.MouseUp += OnCameraButtonMouseUp;
         }

         mCameraRotateLeftButton = (window.GetChildByID(mControlIDStart + 2816, true) as Button);
         if (mCameraRotateLeftButton != null)
         {
            mCameraRotateLeftButton.MouseDown += OnCameraButtonMouseDown;
            mCameraRotateLeftButton.MouseUp += OnCameraButtonMouseUp;
         }

         mCameraZoomInButton = (window.GetChildByID(mControlIDStart + 2819, true) as Button);
         if (mCameraZoomInButton != null)
         {
            mCameraZoomInButton.MouseDown += OnCameraButtonMouseDown;
            mCameraZoomInButton.MouseUp += OnCameraButtonMouseUp;
         }

         mCameraZoomOutButton = (window.GetChildByID(mControlIDStart + 2818, true) as Button);
         if (mCameraZoomOutButton != null)
         {
            mCameraZoomOutButton.MouseDown += OnCameraButtonMouseDown;
            mCameraZoomOutButton.MouseUp += OnCameraButtonMouseUp;
         }

         mCameraPitchUpButton = (window.GetChildByID(mControlIDStart + 2821, true) as Button);
         if (mCameraPitchUpButton != null)
         {
            mCameraPitchUpButton.MouseDown += OnCameraButtonMouseDown;
            mCameraPitchUpButton.MouseUp += OnCameraButtonMouseUp;
         }

         mCameraPitchDownButton = (window.GetChildByID(mControlIDStart + 2820, true) as Button);
         if (mCameraPitchDownButton != null)
         {
            mCameraPitchDownButton.MouseDown += OnCameraButtonMouseDown;
            mCameraPitchDownButton.MouseUp += OnCameraButtonMouseUp;
         }

         mRecordButton = (window.GetChildByID(mControlIDStart + 2583, true) as Button);
         if (mRecordButton != null)
         {
            // The initial selection mirrors the recorder's current status, and
            // OnVideoRecorderStatusChanged keeps it in sync afterwards.
            mRecordButton.Selected = (VideoRecorder.Status == Status.Recording);
            mRecordButton.Click += OnRecordClick;
         }

         // Absolute IDs, with no mControlIDStart added. These match the background entries of
         // ControlIDs.
         mBuildModePuckBackgroundWindow = (window.GetChildByID(116709400u, true) as Window);
         mBuyModePuckBackgroundWindow = (window.GetChildByID(117032920u, true) as Window);
         mInGameStoreButton = (window.GetChildByID(mControlIDStart + 3072, true) as Button);
         mIGSGlowEffect = (window.GetChildByID(696840u, true) as Window);
         if (mInGameStoreButton != null)
         {
            mInGameStoreButton.Click += OnInGameStoreClick;
         }

         mMemoryCaptureButton = (window.GetChildByID(185640832u, true) as Button);
         if (mMemoryCaptureButton != null)
         {
            mMemoryCaptureButton.Click += OnClickCaptureMemory;
            UpdateLifeEventControls();
         }

         // Must be looked up before OnDashboardStateUpdated runs, because that method passes this
         // window together with mOptionsButton to the dashboard.
         mLoadAnimWindow = (window.GetChildByID(150559744u, true) as Window);
         DownloadDashboard.DashboardStateUpdate += OnDashboardStateUpdated;
         // Called once now so the options button shows the current dashboard state without waiting
         // for the first DashboardStateUpdate event.
         OnDashboardStateUpdated();
         // The store icon is forced off when the online service is unreachable. This flag is
         // assigned before SelectBackgroundAndInGameStoreButtonVisibility runs.
         if (OnlineFeatures.IsSims3ServiceUnreachable())
         {
            bInGameStoreIconEnabled = false;
         }

         mInGameStoreIconEnabled = bInGameStoreIconEnabled;
         SelectBackgroundAndInGameStoreButtonVisibility();
         Responder.Instance.OptionsModel.OptionsChanged += OnOptionsChanged;
         // The snapshot button is not kept in a field; only its Click handler is attached.
         Button button = (window.GetChildByID(mControlIDStart + 2584, true) as Button);
         if (button != null)
         {
            button.Click += OnSnapshotClick;
         }

         mHookupTriggers = bHookUpTriggers;
         if (bHookUpTriggers)
         {
            UIManager.GetSceneWindow().TriggerDown += OnTriggerDown;
         }

         VideoRecorder.StatusChanged += OnVideoRecorderStatusChanged;
         Responder.Instance.GameStateChanging += GameStateChanging;
         CameraController.OnCameraMapViewEnabledCallback += OnMapViewEnabled;
         PopupMenu.OnOptionsMenuPreAddCallback += OnOptionsMenuPreAdd;
      }

      /// <summary>
      /// Reapplies the puck look only when the store button's visibility disagrees with
      /// InGameBrowser.Enable, for example when the store is switched on in options while the
      /// button is hidden.
      /// </summary>
      private void OnOptionsChanged()
      {
         if ((mInGameStoreButton != null) && (mInGameStoreButton.Visible != InGameBrowser.Enable))
         {
            SelectBackgroundAndInGameStoreButtonVisibility();
         }
      }

      /// <summary>
      /// Sets the backgrounds, the glow and the store button's visibility together, so they always
      /// agree. Both the build and the buy background get the same image and are invalidated so
      /// they redraw. The store look needs InGameBrowser.Enable and mInGameStoreIconEnabled both
      /// true; otherwise the plain build/buy image is used and the glow and button are hidden.
      /// </summary>
      private void SelectBackgroundAndInGameStoreButtonVisibility()
      {
         if (InGameBrowser.Enable && mInGameStoreIconEnabled)
         {
            if (mBuildModePuckBackgroundWindow != null)
            {
               StdDrawable stdDrawable = (mBuildModePuckBackgroundWindow.Drawable as StdDrawable);
               if (stdDrawable != null)
               {
                  stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("store_puck_bk", 0u));
               }

               mBuildModePuckBackgroundWindow.Invalidate();
            }

            if (mBuyModePuckBackgroundWindow != null)
            {
               StdDrawable stdDrawable = (mBuyModePuckBackgroundWindow.Drawable as StdDrawable);
               if (stdDrawable != null)
               {
                  stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("store_puck_bk", 0u));
               }

               mBuyModePuckBackgroundWindow.Invalidate();
            }

            SetNewGlowVisibility(true);
            if (mInGameStoreButton != null)
            {
               mInGameStoreButton.Visible = true;
            }
         }
         else
         {
            if (mBuildModePuckBackgroundWindow != null)
            {
               StdDrawable stdDrawable = (mBuildModePuckBackgroundWindow.Drawable as StdDrawable);
               if (stdDrawable != null)
               {
                  stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("buildbuy_puck_bk", 0u));
               }

               mBuildModePuckBackgroundWindow.Invalidate();
            }

            if (mBuyModePuckBackgroundWindow != null)
            {
               StdDrawable stdDrawable = (mBuyModePuckBackgroundWindow.Drawable as StdDrawable);
               if (stdDrawable != null)
               {
                  stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("buildbuy_puck_bk", 0u));
               }

               mBuyModePuckBackgroundWindow.Invalidate();
            }

            SetNewGlowVisibility(false);
            if (mInGameStoreButton != null)
            {
               mInGameStoreButton.Visible = false;
            }

         }
      }

      /// <summary>
      /// The requested visibility is overridden to hidden while InGameBrowser.IGSOpened equals 1.
      /// Nothing happens if the glow window wasn't found.
      /// </summary>
      private void SetNewGlowVisibility(bool bVisable)
      {
         if (InGameBrowser.IGSOpened == 1)
         {
            bVisable = false;
         }

         if (mIGSGlowEffect != null)
         {
            mIGSGlowEffect.Visible = bVisable;
         }
      }

      /// <summary>
      /// Passes the glow's current visibility back through SetNewGlowVisibility, so the IGSOpened
      /// rule is checked again after the store closes.
      /// </summary>
      private void OnInGameStoreClosed()
      {
         if (mIGSGlowEffect != null)
         {
            SetNewGlowVisibility(mIGSGlowEffect.Visible);
         }
      }

      /// <summary>
      /// Ignores every trigger while in CAS or game entry, while the camera controller is Arcball
      /// or Deferred, and while the options menu is open.
      /// </summary>
      private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
      {
         CameraControllerType currentControllerType = CameraController.GetControllerType();
         if (Responder.Instance.HudModel.IsCasState() || Responder.Instance.HudModel.IsGameEntryState() || currentControllerType == CameraControllerType.Arcball || currentControllerType == CameraControllerType.Deferred || Sims3.UI.GameEntry.PuckCommon.OptionsMenuActive)
         {
            return;
         }

         switch ((UITrigger)eventArgs.TriggerCode)
         {
            case UITrigger.GotoLiveMode:
               // The live trigger only plays the button sound, and only when no design-mode tool
               // is active or starting and the live button is enabled or missing.
               if (((Sims3.UI.CAS.CASCompositorController.Instance == null) || !Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActiveOrStarting) && ((mLiveButton == null) || mLiveButton.Enabled))
               {
                  Audio.StartSound("ui_primary_button");
               }

               break;
            case UITrigger.GotoBuildMode:
               // A missing button counts as enabled here. Build mode also needs no running
               // tutorial, no active design-mode tool and mIsBuildModeDisabled false.
               if (!Responder.Instance.TutorialModel.IsTutorialRunning() && ((Sims3.UI.CAS.CASCompositorController.Instance == null) || !Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActiveOrStarting) && ((mBuildButton == null) || mBuildButton.Enabled) && !mIsBuildModeDisabled)
               {
                  Audio.StartSound("ui_primary_button");
                  mHudModel.TransitionToBuildMode();
               }

               break;
            case UITrigger.GotoBuyMode:
               // Buy is gated on the tutorial mask showing the Buy control, rather than on whether
               // a tutorial is running.
               if (TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.Buy) && ((Sims3.UI.CAS.CASCompositorController.Instance == null) || !Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActiveOrStarting) && ((mBuyButton == null) || mBuyButton.Enabled) && !mIsBuyModeDisabled)
               {
                  Audio.StartSound("ui_primary_button");
                  mHudModel.TransitionToBuyMode();
               }

               break;
            case UITrigger.GotoOptionsMode:
               // When the tutorial mask hides the Options control, the tutorial is exited first
               // and ShowOptionsMenu runs as its continuation.
               if (!TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.Options))
               {
                  Responder.Instance.TutorialModel.ExitTutorial(ShowOptionsMenu);
               }
               else
               {
                  ShowOptionsMenu();
               }

               break;
            // Next lowers the wall mode value and Prev raises it, bounded by 0 and WallsDown. For
            // example, from value 1 Next moves to 0; at 0 it only plays the sound.
            case UITrigger.NextWallMode:
               Audio.StartSound("ui_wall_view_select");
               if (mHudModel.WallMode != 0)
               {
                  UpdateWallMode(mHudModel.WallMode - 1);
               }

               break;
            case UITrigger.PrevWallMode:
               Audio.StartSound("ui_wall_view_select");
               if (mHudModel.WallMode != WallMode.WallsDown)
               {
                  UpdateWallMode(mHudModel.WallMode + 1);
               }

               break;
            // Reuses the level button handlers, so the floor changes only when that button is
            // enabled, just as with a mouse press.
            case UITrigger.OpenLotFloorUp:
               Audio.StartSound("ui_secondary_button");
               OnLevelUpMouseDown(sender, new UIMouseEventArgs());
               break;
            case UITrigger.OpenLotFloorDown:
               Audio.StartSound("ui_secondary_button");
               OnLevelDownMouseDown(sender, new UIMouseEventArgs());
               break;
         }
      }

      /// <summary>
      /// Removes the subscriptions Init made and destroys any pending tasks. The scene-window
      /// trigger is removed only if Init added it.
      /// </summary>
      public void Dispose()
      {
         if (mPuckCommon != null)
         {
            mPuckCommon.Dispose();
         }

         if (mHookupTriggers)
         {
            UIManager.GetSceneWindow().TriggerDown -= OnTriggerDown;
         }

         InGameBrowser.IGSClosed -= OnInGameStoreClosed;
         Responder.Instance.GameStateChanging -= GameStateChanging;
         Sims3.UI.Hud.PuckController.OnModeChangeCallback -= OnModeChanged;
         mHudModel.LotChanged -= OnLotChanged;
         mHudModel.SimChanged -= OnSimChanged;
         mHudModel.HouseholdFundsChanged -= OnHouseholdFundsChanged;
         mHudModel.WallModeChanged -= OnWallModeChanged;
         VideoRecorder.StatusChanged -= OnVideoRecorderStatusChanged;
         CameraController.OnCameraMapViewEnabledCallback -= OnMapViewEnabled;
         DownloadDashboard.DashboardStateUpdate -= OnDashboardStateUpdated;
         Responder.Instance.OptionsModel.OptionsChanged -= OnOptionsChanged;
         CameraController.OnCameraMapViewEnabledCallback -= OnMapViewEnabled;
         PopupMenu.OnOptionsMenuPreAddCallback -= OnOptionsMenuPreAdd;
         if (mShowFundsChangeTask != ObjectGuid.InvalidObjectGuid)
         {
            Simulator.DestroyObject(mShowFundsChangeTask);
            mShowFundsChangeTask = ObjectGuid.InvalidObjectGuid;
         }

         if (mReenableBuildBuyTask != ObjectGuid.InvalidObjectGuid)
         {
            Simulator.DestroyObject(mReenableBuildBuyTask);
            mReenableBuildBuyTask = ObjectGuid.InvalidObjectGuid;
         }

         mHudModel.LifeEventUpdate -= OnLifeEventUpdate;
         mClickTimer.Stop();
         // Cleared last, after every unsubscription that uses it. The map-view task checks for
         // null, so it can still run after this without touching the model.
         mHudModel = null;
      }

      /// <summary>
      /// Needs Init to have found the live button; this is the one public member that doesn't
      /// null-check it.
      /// </summary>
      public void SetReturnButtonTooltip(string tooltip)
      {
         mLiveButton.TooltipText = tooltip;
      }

      /// <summary>
      /// The capture runs later in a one-shot simulator task rather than inside the click handler.
      /// Marking the event handled stops further handling of the click.
      /// </summary>
      private void OnClickCaptureMemory(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         Simulator.AddObject(new OneShotFunctionTask(ShowCaptureMemory));
         eventArgs.Handled = true;
      }

      /// <summary>
      /// Entering LiveMode selects the Live button and enables Build and Buy from
      /// CanEnableBuildBuy. All three buttons must exist for any of this to happen.
      /// </summary>
      private void GameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
      {
         if ((newState == Responder.GameSubState.LiveMode) && (mBuildButton != null) && (mBuyButton != null) && (mLiveButton != null))
         {
            mBuildButton.Selected = false;
            mBuyButton.Selected = false;
            mLiveButton.Selected = true;
            mBuildButton.Enabled = mHudModel.CanEnableBuildBuy;
            mBuyButton.Enabled = mHudModel.CanEnableBuildBuy;
         }
      }

      /// <summary>
      /// Raised by the camera when map view toggles, and it runs the same way for either argument.
      /// It stops all camera motion and disables Build and Buy. A task then spins for at least one
      /// second, yielding with Simulator.Sleep(0) on each pass, and re-enables them if build or buy
      /// mode was entered from game entry, or if a current sim exists and CanEnableBuildBuy is
      /// true.
      /// </summary>
      private void OnMapViewEnabled(bool enabled)
      {
         Responder.Instance.CameraModel.SetMotion(MotionFlags.All, false);
         if ((mBuyButton != null) && (mBuildButton != null))
         {
            mBuyButton.Enabled = false;
            mBuildButton.Enabled = false;
            mReenableBuildBuyTask = Simulator.AddObject(new OneShotFunctionTask(delegate ()
            {
               StopWatch stopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
               stopWatch.Start();
               while (stopWatch.GetElapsedTimeFloat() < 1f)
               {
                  Simulator.Sleep(0u);
               }

               IResponder instance = Responder.Instance;
               if ((instance.InBuildMode && instance.BuildModel.FromGameEntry) || (instance.InBuyMode && instance.BuyModel.FromGameEntry) || ((mHudModel != null) && (mHudModel.GetCurrentSimInfo() != null) && mHudModel.CanEnableBuildBuy))
               {
                  // The re-enabled state is the negation of the disabled flags, so a disabled mode
                  // stays off.
                  mBuyButton.Enabled = !mIsBuyModeDisabled;
                  mBuildButton.Enabled = !mIsBuildModeDisabled;
               }
            }));
         }
      }

      /// <summary>
      /// Needs all three mode buttons; if any is missing, the selection is left untouched.
      /// </summary>
      private void OnModeChanged(Mode mode)
      {
         if ((mBuildButton != null) && (mBuyButton != null) && (mLiveButton != null))
         {
            mBuildButton.Selected = (mode == Mode.Build);
            mBuyButton.Selected = (mode == Mode.Buy);
            mLiveButton.Selected = (mode == Mode.Live);
         }
      }

      /// <summary>
      /// Map view only toggles and returns early, so it gets no zoom sound and no SetCameraView
      /// call. A sender whose ID is below mControlIDStart, or has an unknown offset, keeps
      /// CurrentView.
      /// </summary>
      private void OnCameraViewButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         CameraView cameraView = CameraView.CurrentView;
         if (sender.ID >= mControlIDStart)
         {
            switch (sender.ID - mControlIDStart)
            {
               case 2822u:
                  cameraView = CameraView.SimView;
                  mHudModel.SetBestDisplayLevelForSelectedSim();
                  break;
               case 2824u:
                  Responder.Instance.CameraModel.ToggleMapView();
                  return;
               case 2823u:
                  cameraView = CameraView.HouseView;
                  break;
            }
         }

         float currentZoom = CameraController.GetZoom();
         float viewZoom = Responder.Instance.CameraModel.GetViewZoom(cameraView);
         // The zoom sound plays only for views other than HouseView whose preset zoom differs from
         // the current one. For example, a current zoom of 20 and a preset of 35 plays the
         // zoom-out sound.
         if ((cameraView != CameraView.HouseView) && !MathUtils.IsSimilar(viewZoom, currentZoom))
         {
            if (viewZoom > currentZoom)
            {
               Audio.StartSound("ui_button_preset_zoom_out");
            }
            else
            {
               Audio.StartSound("ui_button_preset_zoom_in");
            }
         }

         Responder.Instance.CameraModel.SetCameraView(cameraView, true);
      }

      private void OnWallModeChanged()
      {
         ChangeWallModeState(mHudModel.WallMode);
      }

      /// <summary>
      /// Reacts to mouse focus only. Gaining focus opens the group; losing it closes the group
      /// unless the new focus is still inside it.
      /// </summary>
      private void OnWallModeFocusChange(WindowBase sender, UIFocusChangeEventArgs eventArgs)
      {
         if (eventArgs.InputContext == InputContext.kICMouse)
         {
            if (eventArgs.FocusAcquired)
            {
               ShowWallModeGroup(true);
            }
            else
            {
               WindowBase focus = UIManager.GetFocus(InputContext.kICMouse);
               // The group stays open when the new mouse focus is the walls trigger (2567), the
               // group itself (2569), a wall mode button (2572–2574) or a trigger window
               // (2578–2580). Null focus, or an ID below mControlIDStart, closes it.
               if ((focus != null) && (focus.ID >= mControlIDStart))
               {
                  uint controlOffset = focus.ID - mControlIDStart;
                  if ((controlOffset != 2567u) && (controlOffset != 2569u))
                  {
                     for (ControlIDs controlIDs = ControlIDs.WallModeUp; controlIDs <= ControlIDs.WallModeDown; controlIDs++)
                     {
                        if (controlOffset == (uint)controlIDs)
                        {
                           return;
                        }
                     }

                     for (ControlIDs triggerID = ControlIDs.WallsUpTrigger; triggerID <= ControlIDs.WallsDownTrigger; triggerID++)
                     {
                        if (controlOffset == (uint)triggerID)
                        {
                           return;
                        }
                     }
                  }
                  else
                  {
                     return;
                  }
               }

               ShowWallModeGroup(false);
            }
         }
      }

      /// <summary>
      /// Only raises the static callback. Button selection changes later, in OnModeChanged, for
      /// every subscribed puck.
      /// </summary>
      private void ChangeToMode(Mode newMode)
      {
         if (OnModeChangeCallback != null)
         {
            OnModeChangeCallback(newMode);
         }
      }

      private void OnCASClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         ChangeToMode(Mode.CAS);
      }

      private void OnBuildClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         ChangeToMode(Mode.Build);
      }

      private void OnBuyClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         ChangeToMode(Mode.Buy);
      }

      private void OnLiveClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         ChangeToMode(Mode.Live);
      }

      /// <summary>
      /// Assumes mWallModeGroup was found, since it reads Visible without a check. The trigger and
      /// the group's own mouse-down both toggle it.
      /// </summary>
      private void OnWallModeTriggerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         ShowWallModeGroup(!mWallModeGroup.Visible);
      }

      private void OnWallModeCancelClick(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         ShowWallModeGroup(!mWallModeGroup.Visible);
      }

      /// <summary>
      /// Refreshes the wall display, level buttons, wall mode availability and the house tooltip
      /// first. Build and Buy are re-evaluated only when no design-mode tool is active.
      /// </summary>
      private void OnLotChanged(ulong newLotId)
      {
         WallMode wallMode = mHudModel.WallMode;
         ChangeWallModeState(wallMode);
         UpdateEnabledLevel();
         UpdateEnabledWallMode();
         if (mHouseViewButton != null)
         {
            mHouseViewButton.TooltipText = mHudModel.ViewHomeButtonTooltip;
         }

         if ((Sims3.UI.CAS.CASCompositorController.Instance == null) || !Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActive)
         {
            bool canEnableBuildBuy = mHudModel.CanEnableBuildBuy;
            // With no current sim, build/buy is enabled exactly when the new lot ID is nonzero.
            // For example, lot 0 gives false, and the fallback below decides.
            if (mHudModel.GetCurrentSimInfo() == null)
            {
               canEnableBuildBuy = (newLotId != 0uL);
            }

            // Fallback: still enable if in build mode entered from game entry, buy mode entered
            // from game entry, or blueprint mode with BuildModel.FromGameEntry.
            if (!canEnableBuildBuy)
            {
               IResponder instance = Responder.Instance;
               bool fromGameEntry;
               if (!instance.InBuildMode || !instance.BuildModel.FromGameEntry)
               {
                  if (!instance.InBuyMode || !instance.BuyModel.FromGameEntry)
                  {
                     if (instance.InBlueprintMode)
                     {
                        fromGameEntry = instance.BuildModel.FromGameEntry;
                     }
                     else
                     {
                        fromGameEntry = false;
                     }
                  }
                  else
                  {
                     fromGameEntry = true;
                  }
               }
               else
               {
                  fromGameEntry = true;
               }

               canEnableBuildBuy = fromGameEntry;
            }

            // A set disabled flag leaves the button as it is rather than forcing it off.
            if ((mBuildButton != null) && !mIsBuildModeDisabled)
            {
               mBuildButton.Enabled = canEnableBuildBuy;
            }

            if ((mBuyButton != null) && !mIsBuyModeDisabled)
            {
               mBuyButton.Enabled = canEnableBuildBuy;
            }
         }
      }

      private void OnWallModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // Sender ID minus mControlIDStart minus 2572 gives 0..2. For example, offset 2573 gives
         // WallMode value 1.
         WallMode mode = (WallMode)(sender.ID - 2572u - mControlIDStart);
         UpdateWallMode(mode);
         eventArgs.Handled = true;
         ShowWallModeGroup(false);
         Audio.StartSound("ui_wall_view_select");
      }

      private void OnLevelUpMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         // Shift is read from the event modifiers and passed on. A disabled button changes
         // nothing, but the event is still marked handled.
         bool shiftDown = (eventArgs.Modifiers & Modifiers.kModifierMaskShift) != 0;
         if (mLevelUpButton.Enabled)
         {
            mHudModel.LotLevelUp(shiftDown, false);
         }

         eventArgs.Handled = true;
      }

      private void OnLevelDownMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         bool shiftDown = (eventArgs.Modifiers & Modifiers.kModifierMaskShift) != 0;
         if (mLevelDownButton.Enabled)
         {
            mHudModel.LotLevelDown(shiftDown);
         }

         eventArgs.Handled = true;
      }

      private void OnOptionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         ShowOptionsMenu();
      }

      /// <summary>
      /// Disabled buttons are ignored. An unknown offset leaves the motion at None while still
      /// starting the timer and taking capture.
      /// </summary>
      private void OnCameraButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         if (!sender.Enabled)
         {
            return;
         }

         MotionFlags motion = MotionFlags.None;
         mClickTimer.Reset();
         mClickTimer.Start();
         if (sender.ID >= mControlIDStart)
         {
            switch (sender.ID - mControlIDStart)
            {
               case 2819u:
                  motion = MotionFlags.ZoomIn;
                  World.PostTelemetryEvent(World.TelemetryEventID.CameraZoom, 2, 0);
                  break;
               case 2818u:
                  motion = MotionFlags.ZoomOut;
                  World.PostTelemetryEvent(World.TelemetryEventID.CameraZoom, 2, 0);
                  break;
               case 2817u:
                  motion = MotionFlags.RotateCClockwise;
                  mSoundId = Audio.StartSound("ui_button_rotate_lp");
                  World.PostTelemetryEvent(World.TelemetryEventID.CameraRotate, 2, 0);
                  break;
               case 2816u:
                  motion = MotionFlags.RotateClockwise;
                  mSoundId = Audio.StartSound("ui_button_rotate_lp");
                  World.PostTelemetryEvent(World.TelemetryEventID.CameraRotate, 2, 0);
                  break;
               case 2820u:
                  motion = MotionFlags.PitchDown;
                  mSoundId = Audio.StartSound("ui_button_rotate_lp");
                  World.PostTelemetryEvent(World.TelemetryEventID.CameraPitch, 2, 0);
                  break;
               case 2821u:
                  motion = MotionFlags.PitchUp;
                  mSoundId = Audio.StartSound("ui_button_rotate_lp");
                  World.PostTelemetryEvent(World.TelemetryEventID.CameraPitch, 2, 0);
                  break;
            }
         }

         // Capture sends the matching mouse-up to this button even if the pointer has left it. The
         // motion continues until mouse-up stops all motion.
         UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
         Responder.Instance.CameraModel.SetMotion(motion, true);
      }

      private void OnCameraButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         if (!sender.Enabled)
         {
            return;
         }

         // Held motion stops here whether this was a click or a hold.
         Responder.Instance.CameraModel.SetMotion(MotionFlags.All, false);

         float zoom = -100f;
         float pitch = -100f;
         float yaw = -100f;
         // step is the snapped step index, and the target equals step times the increment.
         int step = 0;
         int sign = 0;
         float startValue = GetStartValue(sender.ID);
         if (mSoundId != 0u)
         {
            Audio.StopSound(mSoundId);
         }

         mSoundId = 0u;
         // Only a release within cameraClickTime snaps the camera. Snapping uses integer division,
         // which truncates toward zero.
         if (mClickTimer.GetElapsedTimeFloat() < cameraClickTime)
         {
            if (sender.ID >= mControlIDStart)
            {
               switch (sender.ID - mControlIDStart)
               {
                  case 2819u:
                     // Zoom in rounds down. For example, zoom 37 with step 10 gives step 3 and a
                     // target of 30.
                     step = (int)startValue / cameraZoomIncrement;
                     zoom = step * cameraZoomIncrement;
                     break;
                  case 2818u:
                     // Zoom out rounds to the next step up. For example, 37 with step 10 gives
                     // step 4 and a target of 40, and an exact 40 gives 50.
                     step = ((int)startValue / cameraZoomIncrement) + 1;
                     zoom = step * cameraZoomIncrement;
                     break;
                  case 2817u:
                     // With yaw 100 and step 45, this gives step 2 and a target of 90; with
                     // inverted horizontal rotation it gives 3 and 135. Offset 2816 below uses the
                     // opposite rule.
                     step = (int)startValue / cameraYawIncrement;
                     if (CameraController.IsHorizontalRotationInverted())
                     {
                        step++;
                     }

                     yaw = step * cameraYawIncrement;
                     break;
                  case 2816u:
                     step = (int)startValue / cameraYawIncrement;
                     if (!CameraController.IsHorizontalRotationInverted())
                     {
                        step++;
                     }

                     yaw = step * cameraYawIncrement;
                     break;
                  case 2821u:
                     // For example, pitch -27 with step 10: sign -1, (int)-27/10 = -2, absolute
                     // value 2. Pitch up, not inverted, with a negative sign gives step 3 and a
                     // target of -30. A pitch of exactly 0 gives sign 0 and a target of 0.
                     sign = System.Math.Sign(startValue);
                     step = System.Math.Abs((int)startValue / cameraPitchIncrement);
                     bool isInverted = CameraController.IsVerticalRotationInverted();
                     if ((!isInverted && (sign < 0)) || (isInverted && (sign > 0)))
                     {
                        step++;
                     }

                     pitch = sign * step * cameraPitchIncrement;
                     break;
                  case 2820u:
                     // Mirror of the pitch-up case. For example, pitch -27, not inverted, keeps
                     // step 2 and a target of -20; pitch 27 gives 3 and 30.
                     sign = System.Math.Sign(startValue);
                     step = System.Math.Abs((int)startValue / cameraPitchIncrement);
                     bool inverted = CameraController.IsVerticalRotationInverted();
                     if ((!inverted && (sign > 0)) || (inverted && (sign < 0)))
                     {
                        step++;
                     }

                     pitch = sign * step * cameraPitchIncrement;
                     break;
               }
            }

            // The values this button doesn't snap are passed still holding their initial -100.
            CameraController.RequestLerpToZoomAndRotation(zoom, pitch, yaw, cameraLerpTime);
         }

         // Capture is released and the timer stopped on every enabled mouse-up, click or hold.
         UIManager.ReleaseCapture(InputContext.kICMouse, sender);
         mClickTimer.Stop();
      }

      /// <summary>
      /// The floating effect appears only in live mode, but the caption is updated in every mode.
      /// </summary>
      private void OnHouseholdFundsChanged(int oldValue, int newValue)
      {
         if (Responder.Instance.InLiveMode)
         {
            ShowHouseholdFundsChanged(oldValue, newValue);
         }

         UpdateFunds();
      }

      public void ShowHouseholdFundsChanged(int oldValue, int newValue)
      {
         // Changes that arrive while a task is pending are merged: only the newest value is kept.
         // For example, 1000→900 and then 900→950 before the task runs shows a single change of
         // -50.
         if (mShowFundsChangeTask == ObjectGuid.InvalidObjectGuid)
         {
            mOldHouseholdFundsValue = oldValue;
            mNewHouseholdFundsValue = newValue;
            Task task;
            // Live mode schedules a threaded one-shot; otherwise a one-shot task timed in seconds.
            // Both run 0.2 later.
            if (Responder.Instance.InLiveMode)
            {
               task = new OneShotFunctionThreaded(ShowFundsChangeEffect, 0.2f);
            }
            else
            {
               task = new OneShotFunctionTask(ShowFundsChangeEffect, StopWatch.TickStyles.Seconds, 0.2f, false, false);
            }

            Simulator.AddObject(task);
            mShowFundsChangeTask = task.ObjectId;
         }
         else
         {
            mNewHouseholdFundsValue = newValue;
         }
      }

      private void ShowFundsChangeEffect()
      {
         // No effect is shown when the merged change is zero. A positive amount gets a leading "+"
         // and the positive effect.
         int amount = mNewHouseholdFundsValue - mOldHouseholdFundsValue;
         if (amount != 0)
         {
            string effectStr = "simoleonNegativeHUD";
            string moneyString = EAText.GetMoneyString(amount);
            if (amount > 0)
            {
               moneyString = moneyString.Insert(0, "+");
               effectStr = "simoleonPositiveHUD";
            }

            VisualEffect visualEffect = VisualEffect.Create(effectStr);
            visualEffect.SetEffectHeadlineTextureOverride(moneyString);
            visualEffect.SetFloatParams(2, new float[]
            {
               2f
            });

            visualEffect.SetNeverHide(true);
            visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.Play);
         }

         // The reset to InvalidObjectGuid lets the next funds change schedule a new task.
         mOldHouseholdFundsValue = -1;
         mNewHouseholdFundsValue = -1;
         mShowFundsChangeTask = ObjectGuid.InvalidObjectGuid;
      }

      private void OnLifeEventUpdate(ObjectGuid objectGuid)
      {
         UpdateLifeEventControls();
      }

      /// <summary>
      /// Funds are shown only when there is a current sim and the GUID is valid; otherwise they are
      /// hidden. The SimView tooltip key gets "_Pet" appended for pets.
      /// </summary>
      private void OnSimChanged(ObjectGuid objectGuid)
      {
         SimInfo currentSimInfo = mHudModel.GetCurrentSimInfo();
         if ((currentSimInfo != null) && (objectGuid != ObjectGuid.InvalidObjectGuid))
         {
            if (mFunds != null)
            {
               mFunds.Visible = true;
            }

            UpdateFunds();
            if (mSimViewButton != null)
            {
               string key = "Ui/Tooltip/HUD/Puck:SimView";
               if (currentSimInfo.mIsPet)
               {
                  key += "_Pet";
               }

               mSimViewButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(key, new object[0]);
            }

            UpdateLifeEventControls();
         }
         else if (mFunds != null)
         {
            mFunds.Visible = false;
         }
      }

      /// <summary>
      /// Static because it needs no instance state; OnInGameStoreClick runs it as a simulator task.
      /// </summary>
      private static void InGameStoreTask()
      {
         InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");
      }

      private void OnInGameStoreClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         Simulator.AddObject(new OneShotFunctionTask(InGameStoreTask));
      }

      private void OnDashboardStateUpdated()
      {
         DownloadDashboard.UpdateOptionsButtonDisplay(mOptionsButton, mLoadAnimWindow);
      }

      /// <summary>
      /// Acts on the button's Selected state at the time of the click: selected starts recording,
      /// unselected stops it.
      /// </summary>
      private void OnRecordClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         Button button = (sender as Button);
         if (button != null)
         {
            if (button.Selected)
            {
               UIUtils.StartVideoRecorder();
            }
            else
            {
               UIUtils.StopVideoRecorder();
            }
         }
      }

      private void OnVideoRecorderStatusChanged()
      {
         if (mRecordButton != null)
         {
            mRecordButton.Selected = (VideoRecorder.Status == Status.Recording);
         }
      }

      private void OnSnapshotClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // Sets the snapshot file name, flashes the camera, and then takes the snapshot.
         VideoRecorder.SnapshotFileName = "Screenshot";
         CameraFlash.Flash();
         VideoRecorder.TakeSnapshot();
      }

      /// <summary>
      /// Three menus: build, buy or blueprint mode; a design-mode tool active or starting; and
      /// everything else. Edit-in-game mode leaves out Tutorials, MainMenu, QuitToLauncher and the
      /// save-and-quit items where they appear.
      /// </summary>
      private void ShowOptionsMenu()
      {
         var optionsMenuItemList = new System.Collections.Generic.List<Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems>();
         bool isEditInGameMode = World.IsEditInGameFromWBMode();
         if (Responder.Instance.InBuildMode || Responder.Instance.InBuyMode || Responder.Instance.InBlueprintMode)
         {
            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.SaveGame);
            if (!isEditInGameMode)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Tutorials);
            }

            if ((Sims3.UI.CAS.CASCompositorController.Instance == null) || !Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActiveOrStarting)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.EditTown);
            }

            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Options);
            if (!isEditInGameMode)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.MainMenu);
            }

            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.QuitToWindows);
            if (!isEditInGameMode)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.QuitToLauncher);
            }

            if (DownloadDashboard.Enable)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.DownloadDashboard);
            }
         }
         else if ((Sims3.UI.CAS.CASCompositorController.Instance != null) && Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActiveOrStarting)
         {
            if (!isEditInGameMode)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Tutorials);
            }
            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Options);
            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.QuitToLauncher);
         }
         else
         {
            // In the default branch, user tools are closed before the menu is built.
            UserToolUtils.OnClose();
            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.SaveGame);
            if (!isEditInGameMode)
            {
               // SaveGameAs is offered only when the game already has a save name.
               if (!string.IsNullOrEmpty(Responder.Instance.OptionsModel.SaveName))
               {
                  optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.SaveGameAs);
               }
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Tutorials);
            }

            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.EditTown);
            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Options);
            if (!isEditInGameMode)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.MainMenu);
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.QuitToWindowsAndSave);
            }

            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.QuitToWindows);
            if (!isEditInGameMode)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.QuitToLauncher);
            }

            if (DownloadDashboard.Enable)
            {
               optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.DownloadDashboard);
            }
         }

         // InGameWall is always added, and Passport only when EP6 is installed.
         // OnOptionsMenuPreAdd decides whether each item is enabled.
         optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.InGameWall);
         if (GameUtils.IsInstalled(ProductVersion.EP6))
         {
            optionsMenuItemList.Add(Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Passport);
         }

         mPuckCommon.OptionsMenu(mOptionsButton, optionsMenuItemList);
      }

      /// <summary>
      /// Called for each item as the popup is filled, and may clear enable and set a tooltip.
      /// Checks run in order, so for EditTown the blueprint-preview tooltip replaces the passport
      /// one when both apply.
      /// </summary>
      private void OnOptionsMenuPreAdd(int index, ref bool enable, ref string disabledTooltipText)
      {
         Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems theItem = mPuckCommon.GetOptionMenuItems(index);
         if (theItem == Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.SaveGame)
         {
            // Saving is disabled in build, blueprint and buy mode. The tooltip depends on whether
            // the mode was entered from game entry.
            if (Responder.Instance.InBuildMode || Responder.Instance.InBlueprintMode)
            {
               enable = false;
               if (Responder.Instance.BuildModel.FromGameEntry)
               {
                  disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global/SaveDisabled:EditTown", new object[0]);
               }
               else
               {
                  disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global/SaveDisabled:LiveMode", new object[0]);
               }
            }
            else if (Responder.Instance.InBuyMode)
            {
               enable = false;
               if (Responder.Instance.BuyModel.FromGameEntry)
               {
                  disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global/SaveDisabled:EditTown", new object[0]);
               }
               else
               {
                  disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global/SaveDisabled:LiveMode", new object[0]);
               }
            }
         }

         var loggedIn = SocialFeaturesUIManager.IsLoggedIn();
         if ((theItem == Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Login) && loggedIn)
         {
            enable = false;
            disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global/SocialDisabled:NeedLogin", new object[0]);
         }

         if (theItem == Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.EditTown)
         {
            if (Responder.Instance.ConnectedDialogModel.IsSimAwayInPassport() || Responder.Instance.PassportModel.GetIsHostingSim())
            {
               enable = false;
               disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Passport:EditTownDisabledWhenPassportIsActive", new object[0]);
            }

            if (BlueprintController.IsPreviewing)
            {
               enable = false;
               disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/BlueprintController:EditTownDisabledWhenPreviewingBlueprints", new object[0]);
            }
         }

         if ((theItem == Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.InGameWall) && !Responder.Instance.InLiveMode)
         {
            enable = false;
            disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures:FeatureOnlyInLiveMode", new object[0]);
         }

         if ((theItem == Sims3.UI.GameEntry.PuckCommon.OptionsMenuItems.Passport) && !Responder.Instance.InLiveMode)
         {
            enable = false;
            disabledTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures:FeatureOnlyInLiveMode", new object[0]);
         }
      }

      /// <summary>
      /// Returns zoom, yaw or pitch for the given camera button, or -100 for any other ID.
      /// </summary>
      private float GetStartValue(uint id)
      {
         float value = -100f;
         if (id >= mControlIDStart)
         {
            uint controlOffset = id - mControlIDStart;
            switch (controlOffset)
            {
               case 2819u:
                  value = CameraController.GetZoom();
                  break;
               case 2818u:
                  value = CameraController.GetZoom();
                  break;
               case 2817u:
                  value = CameraController.GetYawDegrees();
                  break;
               case 2816u:
                  value = CameraController.GetYawDegrees();
                  break;
               case 2821u:
                  value = CameraController.GetPitchDegrees();
                  break;
               case 2820u:
                  value = CameraController.GetPitchDegrees();
                  break;
            }

            // Yaw gets a single 360 correction. For example, -30 becomes 330 and 370 becomes 10.
            if ((controlOffset == 2817u) || (controlOffset == 2816u))
            {
               if (value < 0f)
               {
                  value += 360f;
               }
               else if (value >= 360f)
               {
                  value -= 360f;
               }
            }
         }

         return value;
      }

      /// <summary>
      /// Does nothing unless the visibility actually changes, so the focus handlers are subscribed
      /// once on open and removed once on close. The tutorial is told about each real change.
      /// </summary>
      private void ShowWallModeGroup(bool show)
      {
         if (mWallModeGroup.Visible != show)
         {
            mWallModeGroup.Visible = show;
            if (show)
            {
               mWallModeGroup.MoveToFront();
               ChangeWallModeState(mWallMode);
               mWallModeGroup.FocusLost += OnWallModeFocusChange;
               mWallModeGroup.FocusAcquired += OnWallModeFocusChange;
               // Iterates every slot of both arrays, so all wall mode buttons and trigger windows
               // need to have been found by Init.
               Button[] wallModes = mWallModes;
               foreach (Button button in wallModes)
               {
                  button.FocusAcquired += OnWallModeFocusChange;
               }

               Window[] wallModeTriggers = mWallModeTriggers;
               foreach (Window window in wallModeTriggers)
               {
                  window.FocusAcquired += OnWallModeFocusChange;
               }

               Audio.StartSound("ui_wall_view_panel_open");
            }
            else
            {
               mWallModeGroup.FocusLost -= OnWallModeFocusChange;
               mWallModeGroup.FocusAcquired -= OnWallModeFocusChange;
               Button[] wallModes = mWallModes;
               foreach (Button button in wallModes)
               {
                  button.FocusAcquired -= OnWallModeFocusChange;
               }

               Window[] wallModeTriggers = mWallModeTriggers;
               foreach (Window window in wallModeTriggers)
               {
                  window.FocusAcquired -= OnWallModeFocusChange;
               }

               if (mWallsTrigger != null)
               {
                  mWallsTrigger.Selected = false;
               }
            }

            Responder.Instance.TutorialModel.WallModeClicked(show);
         }
      }

      /// <summary>
      /// Only sets the model. The puck's buttons change in OnWallModeChanged when the model raises
      /// WallModeChanged.
      /// </summary>
      private void UpdateWallMode(WallMode mode)
      {
         mHudModel.WallMode = mode;
      }

      private void UpdateEnabledLevel()
      {
         if ((mLevelUpButton != null) && (mLevelDownButton != null))
         {
            // Both buttons must exist. Availability depends on whether the game is in live mode.
            mLevelUpButton.Enabled = mHudModel.CanLevelUp(Responder.Instance.InLiveMode);
            mLevelDownButton.Enabled = mHudModel.CanLevelDown(Responder.Instance.InLiveMode);
         }
      }

      private void UpdateEnabledWallMode()
      {
         if (mWallModeGroup != null)
         {
            // The group and the walls trigger share one CanChangeWallMode answer.
            mWallModeGroup.Enabled = mHudModel.CanChangeWallMode();
         }

         if (mWallsTrigger != null)
         {
            mWallsTrigger.Enabled = mHudModel.CanChangeWallMode();
         }
      }

      /// <summary>
      /// Hides every trigger, enables every mode button except the current one, shows the current
      /// mode's trigger and remembers the mode. The mode value is used as an array index, so it
      /// must be 0..2.
      /// </summary>
      private void ChangeWallModeState(WallMode mode)
      {
         Window[] wallModeTriggers = mWallModeTriggers;
         foreach (Window window in wallModeTriggers)
         {
            if (window != null)
            {
               window.Visible = false;
            }
         }

         Button[] wallModes = mWallModes;
         foreach (Button button in wallModes)
         {
            if (button != null)
            {
               WallMode wallMode = (WallMode)(button.ID - 2572u - mControlIDStart);
               if (wallMode == mode)
               {
                  button.Enabled = false;
                  continue;
               }

               button.Enabled = true;
            }
         }

         if (mWallModeTriggers[(int)mode] != null)
         {
            mWallModeTriggers[(int)mode].Visible = true;
         }

         mWallMode = mode;
      }

      /// <summary>
      /// Reads funds from the model rather than from event arguments, so it is always current.
      /// </summary>
      private void UpdateFunds()
      {
         if (mFunds != null)
         {
            mFunds.Caption = EAText.GetMoneyString(mHudModel.HouseholdFunds);
         }
      }

      private void UpdateLifeEventControls()
      {
         // Without a life event manager the button is left as it is. At the maximum limit it is
         // disabled and gets the capture-disabled tooltip.
         if (mMemoryCaptureButton != null)
         {
            ILifeEventManager lifeEventManager = mHudModel.LifeEventManager;
            if (lifeEventManager != null)
            {
               if (lifeEventManager.HasReachedMaximumLimit())
               {
                  mMemoryCaptureButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Scrapbook:CaptureDisabled", new object[0]);
                  mMemoryCaptureButton.Enabled = false;
               }
               else
               {
                  mMemoryCaptureButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/Scrapbook:Capture", new object[0]);
                  mMemoryCaptureButton.Enabled = true;
               }
            }
         }
      }

      /// <summary>
      /// Run as a one-shot task by OnClickCaptureMemory.
      /// </summary>
      private void ShowCaptureMemory()
      {
         Responder.Instance.HudModel.CaptureLifeEvent();
      }
   }
}
