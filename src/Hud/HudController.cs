/*
 * Runs the in-game HUD through one static HudController that Load builds from the responder's HUD
 * model. Init loads the HUD panels and controllers and hooks camera and household callbacks;
 * Dispose unhooks them, unloads the same pieces and shuts the model down. The controller tracks
 * which info panel is open as an InfoState. InternalSetInfoState is the path that swaps panels,
 * fires tutorial triggers, raises InfoStateChange and posts telemetry. Camera callbacks hide the
 * HUD for cinematic cameras and load or unload the map view. SeasonTooltip shows season,
 * temperature and days left, refreshing on each sim-minute change.
 */
using System;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using VideoRecording = Sims3.SimIFace.VideoRecording;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using System.IO.Compression;

namespace Sims3.UI.Hud
{
    public class HudController : IDisposable
    {
        /// <summary>
        /// Packed colours that FlashInfoState picks for the negative, neutral and positive flash
        /// levels.
        /// </summary>
        public static readonly uint kNegativeFlashColor = 0x1AE00151;
        public static readonly uint kNeutralFlashColor = 0x1AD0003F;
        public static readonly uint kPositiveFlashColor = 0x1AD00211;
        internal delegate void InfoStateChangeHandler(InfoState state);
        internal delegate void InfoStateFlashHandler(InfoState state, Color color);
        private const uint kCarryingCommandFlag = 0x8000;
        private const uint kCategoryWindowID = 0x372D50D;
        private InfoStateChangeHandler mInfoStateChange;
        /// <summary>
        /// Static so the static FlashInfoState can raise it without going through a controller
        /// instance.
        /// </summary>
        private static InfoStateFlashHandler sInfoStateFlash;

        /// <summary>
        /// Set by Load; SetInfoState, InfoState and GetInfoStateY check it and fall back to doing
        /// nothing or a default when it is null.
        /// </summary>
        private static HudController sController = null;
        private IHudModel mHudModel = null;
        private InfoState mInfoState = InfoState.None;
        private WindowBase mCategoryWindow = null;
        /// <summary>
        /// Read by OnCameraMapViewEnabled to veto the map view; Init resets it to true.
        /// </summary>
        private bool mAllowMapViewController = true;

        /// <summary>
        /// Returns false when the responder has no HUD model, leaving sController as it was.
        /// </summary>
        public static bool Load()
        {
            IHudModel model = Responder.Instance.HudModel;
            if (model != null)
            {
                sController = new HudController(model);
                sController.Init();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispose unhooks the callbacks, unloads the HUD panels and shuts the model down.
        /// </summary>
        public static void Unload()
        {
            if (sController != null)
            {
                sController.Dispose();
            }
        }

        /// <summary>
        /// Does nothing until Load has succeeded; InternalSetInfoState decides when a request is
        /// ignored.
        /// </summary>
        public static void SetInfoState(InfoState state)
        {
            if (sController != null)
            {
                sController.InternalSetInfoState(state);
            }
        }
        /// <summary>
        /// None while no controller is loaded.
        /// </summary>
        public static InfoState InfoState
        {
            get
            {
                if (sController != null)
                {
                    return sController.mInfoState;
                }
                else
                {
                    return InfoState.None;
                }
            }
        }
        /// <summary>
        /// Screen Y of the open info panel's top-left corner, or -1 when no controller is loaded or
        /// no panel is open, since None maps to no panel.
        /// </summary>
        public static float GetInfoStateY()
        {
            if (sController != null)
            {
                Panel panel = HudController.Instance.GetCurrentInfoStatePanel();
                if (panel != null)
                {
                    return panel.WindowToScreen(new Vector2(0, 0)).y;
                }
            }
            return -1.0f; 
        }

        /// <summary>
        /// Setter-only pass-throughs to the static Puck flags, so they work even before a
        /// controller exists.
        /// </summary>
        public static bool EnableBuildMode
        {
            set
            {
                Puck.BuildModeEnabled = value;
            }
        }

        public static bool EnableBuyMode
        {
            set
            {
                Puck.BuyModeEnabled = value;
            }
        }
        /// <summary>
        /// Writes straight to the HUD model's WallMode through Instance.
        /// </summary>
        public static WallMode SetWallMode
        {
            set
            {
                HudController.Instance.Model.WallMode = value;
            }
        }

        /// <summary>
        /// Does nothing without subscribers. Example: FlashLevel.Positive sends
        /// kPositiveFlashColor, while a level outside the three cases keeps the neutral colour set
        /// before the switch.
        /// </summary>
        public static void FlashInfoState(InfoState state, FlashLevel level)
        {
            if (sInfoStateFlash != null)
            {
                Color color = new Color(HudController.kNeutralFlashColor);
                switch (level)
                {
                    case FlashLevel.Negative:
                        color = new Color(HudController.kNegativeFlashColor);
                        break;
                    case FlashLevel.Neutral:
                        color = new Color(HudController.kNeutralFlashColor);
                        break;
                    case FlashLevel.Positive:
                        color = new Color(HudController.kPositiveFlashColor);
                        break;
                }
                sInfoStateFlash(state, color);
            }
        }

        /// <summary>
        /// Compares with the tracked state only; it says nothing about whether the panel is
        /// actually visible.
        /// </summary>
        public bool IsInfoStateActive(InfoState state)
        {
            return (this.mInfoState == state);
        }

        /// <summary>
        /// Tooltip and icon updates go to Navigation and are dropped while it is not loaded.
        /// </summary>
        public void UpdatePanelTooltip(InfoState state, string tooltipText)
        {
            if (Navigation.Instance != null)
            {
                Navigation.Instance.UpdateInfoTooltip(state, tooltipText);
            }
        }

        public void UpdatePanelIcon(InfoState state, ResourceKey resourceKey, ThumbnailSize thumbSize)
        {
            if (Navigation.Instance != null)
            {
                Navigation.Instance.UpdateInfoIcon(state, resourceKey, thumbSize);
            }
        }

        /// <summary>
        /// Exposed here to enable scripters to pop out of Buy/Build modes or the Map View back to the apps area
        /// and show the full HUD as normal
        /// </summary>
        public static void ForceShowFullHud()
        {
            // The map view controller is unloaded before the regular HUD is shown, and the puck
            // and scene window are then taken out of map view so they match.
            MapViewController.Unload();

            Navigation.Instance.Visible = true;
            SimDisplay.Instance.Visible = true;
            Puck.Instance.Visible = true;
            // Passing None closes any open info panel. It only takes effect while Navigation is
            // visible, which is why Navigation is shown first.
            SetInfoState(InfoState.None);

            Puck.MapViewMode = false;
            SceneMgrWindow window = UIManager.GetSceneWindow();
            window.MapViewModeEnabled = false;
        }

        /// <summary>
        /// Ignored while no controller is loaded.
        /// </summary>
        public static bool AllowMapViewController
        {
            set
            {
                if (Instance != null)
                {
                    Instance.mAllowMapViewController = value;
                }
            }
        }
        /// <summary>
        /// Synchronized accessors lock the controller while a handler is added or removed.
        /// </summary>
        internal event InfoStateChangeHandler InfoStateChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { mInfoStateChange += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { mInfoStateChange -= value; }
        }

        /// <summary>
        /// Static, so the synchronized accessors lock on the type rather than on an instance.
        /// </summary>
        internal static event InfoStateFlashHandler InfoStateFlash
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { sInfoStateFlash += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { sInfoStateFlash -= value; }
        }
        internal static HudController Instance
        {
            get
            {
                return sController;
            }
        }

        internal IHudModel Model
        {
            get
            {
                return mHudModel;
            }
        }

        /// <summary>
        /// Model.Initialize runs here; Load then calls Init, which ends with InitializeSimInfo once
        /// the panels exist.
        /// </summary>
        internal HudController(IHudModel model)
        {
            mHudModel = model;
            mHudModel.Initialize();
        }

        #region Init
        private void Init()
        {
            WindowBase topWindow = UIManager.GetUITopWindow();
            if (topWindow != null)
            {
                // Searched recursively under the top window and hidden; a missing window is
                // skipped.
                mCategoryWindow = topWindow.GetChildByID(kCategoryWindowID, true);
                if (mCategoryWindow != null)
                {
                    mCategoryWindow.Visible = false;
                }
            }
            // Both flags come from the same model value and are set on the static Puck properties
            // before Puck.Load runs.
            Puck.BuildModeEnabled = mHudModel.CanEnableBuildBuy;
            Puck.BuyModeEnabled = mHudModel.CanEnableBuildBuy;
            // Load UI
            Puck.Load();
            // Core HUD pieces load first, then the info panels that GetInfoStatePanel returns,
            // then the border, map hover and competition controllers.
            Navigation.Load();
            Skewer.Load();
            InteractionQueue.Load();
            SimDisplay.Load();

            SimologyPanel.Load();
            SkillsPanel.Load();
            RewardTraitsPanel.Load();
            CareerPanel.Load();
            InventoryPanel.Load();
            OpportunitiesPanel.Load();
            MotivesPanel.Load();
            RelationshipsPanel.Load();

            BorderTreatmentsController.Load();

            MapviewHoverButton.Load();

            HudCompetitionPanel.Load();
            HUDBotCompetitionPanel.Load();

            // Moved to the front after the panels above are loaded, so those panels do not cover
            // the sim display or the puck.
            SimDisplay.Instance.MoveToFront();
            Puck.Instance.MoveToFront();
            IconZoop.Load();
            // Model init
            mHudModel.InitializeSimInfo();

            // Register for events
            CameraController.OnCameraControllerSwitchCallback += new CameraController.CameraControllerSwitchHandler(OnCameraControllerSwitch);
            CameraController.OnCameraMapViewEnabledCallback += new CameraController.CameraMapViewEnabledHandler(OnCameraMapViewEnabled);
            // The three handlers added here are removed in Dispose.
            mHudModel.HouseholdChanged += new HouseholdChangedCallback(OnHouseholdChanged);
            mAllowMapViewController = true;
        }
        #endregion

        private void Dispose(bool fromDtor)
        {
            // A new delegate for the same method and target compares equal to the one added in
            // Init, so -= removes it.
            CameraController.OnCameraControllerSwitchCallback -= new CameraController.CameraControllerSwitchHandler(OnCameraControllerSwitch);
            CameraController.OnCameraMapViewEnabledCallback -= new CameraController.CameraMapViewEnabledHandler(OnCameraMapViewEnabled);
            mHudModel.HouseholdChanged -= new HouseholdChangedCallback(OnHouseholdChanged);

            OpportunityTask.Unload();
            // Unload UI
            Puck.Unload();
            Navigation.Unload();
            Skewer.Unload();
            InteractionQueue.Unload();
            SimDisplay.Unload();

            SimologyPanel.Unload();
            SkillsPanel.Unload();
            RewardTraitsPanel.Unload();
            CareerPanel.Unload();
            InventoryPanel.Unload();
            OpportunitiesPanel.Unload();
            MotivesPanel.Unload();
            RelationshipsPanel.Unload();

            BorderTreatmentsController.Unload();
            MapviewHoverButton.Unload();

            IconZoop.Unload();
            // MapViewController is unloaded here because OnCameraMapViewEnabled may have loaded
            // it.
            MapViewController.Unload();

            HudCompetitionPanel.Unload();
            HUDBotCompetitionPanel.Unload();

            // Stop video recorder if it's still running.
            if (VideoRecording.VideoRecorder.Status == VideoRecording.Status.Recording)
                UIUtils.StopVideoRecorder();

            // Model shutdown
            if (mHudModel != null)
            {
                mHudModel.Shutdown();
            }

            // Dispose() passes false, so an explicit disposal calls GC.SuppressFinalize.
            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// With no current sim, InternalSetInfoState accepts only None, so a household change that
        /// leaves no sim closes the open panel.
        /// </summary>
        private void OnHouseholdChanged(HouseholdEvent ev, ObjectGuid objectGuid)
        {
            if (mHudModel.GetCurrentSimInfo() == null)
            {
                SetInfoState(InfoState.None);
            }
        }
        #region Event Handling 
        /// <summary>
        /// Cinematic cameras hide the HUD pieces and any other camera type shows them again. The
        /// info panel is touched only when one is open, and each piece is skipped while not loaded.
        /// </summary>
        private void OnCameraControllerSwitch(CameraControllerType type)
        {
            bool visible = true; 
            if (type == CameraControllerType.ecctCinematic)
            {
                visible = false;
            }
            if (MapViewController.Instance != null)
            {
                MapViewController.Instance.Visible = visible;
            }
            if (Skewer.Instance != null)
            {
                Skewer.Instance.Visible = visible;
            }
            if (mInfoState != InfoState.None)
            {
                Panel panel = GetInfoStatePanel(mInfoState);
                if (panel != null) 
                {
                    panel.Visible = visible;
                }
            }
            if (Puck.Instance != null)
            {
                Puck.Instance.Visible = visible;
            }
            if (Navigation.Instance != null)
            {
                Navigation.Instance.Visible = visible;
            }
            if (SimDisplay.Instance != null)
            {
                SimDisplay.Instance.Visible = visible; 
            }
        }
        
        private void OnCameraMapViewEnabled(bool enabled)
        {
            // Example: the camera enables map view while AllowMapViewController is false, so
            // enabled becomes false and the map view is unloaded. Outside live mode the controller
            // is also unloaded, yet Puck and the scene window still receive the combined flag.
            enabled = enabled && mAllowMapViewController;
            if (enabled && Sims3.UI.Responder.Instance.InLiveMode)
            {
                MapViewController.Load();
                if (InventoryPanel.Instance != null)
                {
                    InventoryPanel.Instance.SetMapMode(true);
                }
            }
            else
            {
                MapViewController.Unload();
                if (InventoryPanel.Instance != null)
                {
                    InventoryPanel.Instance.SetMapMode(false);
                }
            }
            Puck.MapViewMode = enabled;
            SceneMgrWindow window = UIManager.GetSceneWindow();
            window.MapViewModeEnabled = enabled;

            // Map tags are refreshed after the mode flags change.
            MapTagController.Instance.RefreshAllMaptags();
        }
        #endregion

        /// <summary>
        /// Ignored while Navigation is missing or hidden, or when no sim is selected unless the state
        /// is None. Setting the state that is already current is a no-op, so there is no telemetry
        /// and no event.
        /// </summary>
        internal void InternalSetInfoState(InfoState state)
        {
            if ( (Navigation.Instance == null) || (!Navigation.Instance.Visible) )
            {
                return;
            }
            if ((state != InfoState.None) && (mHudModel.GetCurrentSimInfo() == null))
            {
                return;
            }
            if (mInfoState != state)
            {
                // The old panel is hidden before the state changes, so this path shows at most one
                // info panel at a time.
                if (mInfoState != InfoState.None)
                {
                    Panel panel = GetInfoStatePanel(mInfoState);
                    if (panel != null)
                    {
                        panel.Visible = false;
                    }
                }
                // Set before the switch and the panel lookup so both see the new state.
                mInfoState = state;
                // Only these five states fire a tutorial trigger, and only when the state actually
                // changes.
                switch (mInfoState)
                {
                    case InfoState.Skills:
                        Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.SkillsOpened);
                        break;
                    case InfoState.RewardTraits:
                        Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.RewardsOpened);
                        break;
                    case InfoState.Inventory:
                        Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.InventoryOpened);
                        break;
                    case InfoState.Motives:
                        Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.MotivesOpened);
                        break;
                    case InfoState.Simology:
                        Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TraitsOpened);
                        break;
                }
                if (mInfoState != InfoState.None)
                {
                    Panel panel = GetInfoStatePanel(mInfoState);
                    if (panel != null)
                    {
                        panel.Visible = true;
                    }
                }
                // Subscribers run after the new panel is visible and receive the new state.
                if (mInfoStateChange != null)
                {
                    mInfoStateChange(mInfoState);
                }

                // The state is sent as its integer value.
                World.PostTelemetryEvent(World.TelemetryEventID.HUD_InfoStateSelected, (int)mInfoState, 0);
            }
        }

        /// <summary>
        /// Returns null for None and for any state without a case here.
        /// </summary>
        internal Panel GetInfoStatePanel(InfoState state)
        {
            switch (state)
            {
                case InfoState.Simology:
                    return SimologyPanel.Instance;
                case InfoState.Career:
                    return CareerPanel.Instance;
                case InfoState.Skills:
                    return SkillsPanel.Instance;
                case InfoState.RewardTraits:
                    return RewardTraitsPanel.Instance;
                case InfoState.Relationships:
                    return RelationshipsPanel.Instance;
                case InfoState.Inventory:
                    return InventoryPanel.Instance;
                case InfoState.Opportunities:
                    return OpportunitiesPanel.Instance;
                case InfoState.Motives:
                    return MotivesPanel.Instance;
            }
            return null;
        }

        internal Panel GetCurrentInfoStatePanel()
        {
            return GetInfoStatePanel(mInfoState);
        }

        /// <summary>
        /// Only closes the panel if it is the one currently shown.
        /// </summary>
        internal void ClosePanel(Panel panel)
        {
            // Reference comparison with the open panel; closing goes through InternalSetInfoState,
            // so it is ignored while Navigation is missing or hidden.
            if (GetCurrentInfoStatePanel() == panel)
            {
                InternalSetInfoState(InfoState.None);
            }
        }
    }

    /// <summary>
    /// Tooltip that keeps its season text current by handling SimMinuteChanged for as long as it
    /// lives; Dispose removes that handler.
    /// </summary>
    public class SeasonTooltip : Tooltip
    {
        /// <summary>
        /// Looked up recursively in the tooltip layout; AutoSizer names the autosizing container
        /// for the three texts.
        /// </summary>
        private enum TooltipControlIDs : uint
        {
            NameText = 0x5EE0400,
            TempText = 0x6FB8908,
            NextText = 0xD522D30,

            AutoSizer = 0x5EE0407
        }

        private const string kLayoutName = "SeasonTooltip";
        private const int kTooltipWinExportID = 1;

        /// <summary>
        /// The name of the season.
        /// </summary>
        private Text mNameText = null;

        /// <summary>
        /// The current temperature.
        /// </summary>
        private Text mTempText = null;

        /// <summary>
        /// The days remaining until the next season begins.
        /// </summary>
        private Text mNextText = null;

        /// <summary>
        /// The autosizer for the text fields.
        /// </summary>
        private AutosizeBaseController mAutoSizer = null;

        public SeasonTooltip()
            : base(kLayoutName, kTooltipWinExportID)
        {
            mNameText = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.NameText, true) as Text;
            mTempText = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.TempText, true) as Text;
            mNextText = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.NextText, true) as Text;
            mAutoSizer = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.AutoSizer, true) as AutosizeBaseController;

            // Filled once now so the captions are set before the first sim-minute change.
            Update();
            Responder.Instance.SimMinuteChanged += Update;
        }

        public override void Dispose()
        {
            // Removing the handler first stops the responder calling Update on a tooltip that is
            // being disposed.
            Responder.Instance.SimMinuteChanged -= Update;
            base.Dispose();
        }

        private void Update()
        {
            IHudModel hudModel = Responder.Instance.HudModel;

            mNameText.Caption = hudModel.GetSeasonName(hudModel.GetCurrentSeason(), false);
            mTempText.Caption = hudModel.GetTemperatureString();
            mNextText.Caption = hudModel.GetSeasonDaysLeftString();

            // Runs after the captions change, since the autosizer measures the new text and then
            // grows its parent.
            mAutoSizer.AutosizeFields();
        }
    }
}
