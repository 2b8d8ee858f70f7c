/*
 * Drives the on-screen map tags: it mirrors the map-tag model's tag list, decides on each pass
 * which tags get windows, and forwards tunable physics settings to the native map-tag system. The
 * constructor registers the singleton, hooks model and game-state events and starts a second task.
 * Simulate reinitializes the native system whenever sbReInit is set, refetches and sorts the tag
 * list when it is null, and steps the layout on every pass. The nested visibility task walks that
 * list in slices, showing and hiding tags with a pool of reusable windows. Model events set
 * mbForceUpdate or null the list so both loops pick up changes.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public class MapTagController : Task
    {
        // The number of seconds to wait before hiding the active sim tag when it gets culled.
        [Tunable]
        [TunableComment("The number of seconds to wait before hiding the active sim tag when it gets culled.")]
        static float kSecondsBeforeHideActiveSimTag = 2;

        // The maximum number of map tags to show
        [Tunable]
        [TunableComment("The maximum number of map tags to show")]
        static int kMaxNumMaptagsToDisplay = 30;

        const uint kPersistentTagLayerId = 57857292;

        /// <summary>
        /// The setter ignores arrays shorter than two values. The getter builds a new array on each
        /// call, so editing the returned array does not change the offset.
        /// </summary>
        [Tunable]
        [TunableComment("The amount to offset each maptag win from its target before doing any collisions.")]
        static float[] DefaultMapTag2DOffset
        {
            get { return new float[] { kDefaultMapTag2DOffset.x, kDefaultMapTag2DOffset.y }; }
            set { if (value.Length >= 2) { kDefaultMapTag2DOffset.Set(value[0], value[1]); sbReInit = true; } }
        }

        /// <summary>
        /// Unlike the other settings, this one reinitializes the native system at once rather than
        /// through sbReInit, and only when the value differs. The visibility task assigns it for
        /// every tag, so the equality check keeps runs of same-type tags from reinitializing
        /// repeatedly.
        /// </summary>
        static float AllowedBoundsOutsideScreen
        {
            get { return kAllowedBoundsOutsideScreen; }
            set
            {
                if (value != kAllowedBoundsOutsideScreen)
                {
                    kAllowedBoundsOutsideScreen = value;
                    UIManager.InitMapTagSystem(kDefaultMapTag2DOffset, kAllowedBoundsOutsideScreen, kMapTagRadius,
                        kPushForce, kCollisionDamping, kMass, kPullDamping, kPullForce,
                        kTimeStep, kIdealSeparation, kInnerBorder,
                        kMinFadeDistance, kMaxFadeDistance, kMaxFade);
                }
            }
        }
        /// <summary>
        /// Backing value for DefaultMapTag2DOffset; it is passed to every InitMapTagSystem call.
        /// </summary>
        static Vector2 kDefaultMapTag2DOffset = new Vector2(-16, -42);
        static float kAllowedBoundsOutsideScreen = 100;






        /// <summary>
        /// Each physics setter from here on stores the value and raises sbReInit. The change takes
        /// effect only when Simulate next reaches its init step, which needs the controller to be
        /// active and the model to exist.
        /// </summary>
        [Tunable]
        [TunableComment("The radius of a map tag.")]
        static float MapTagRadius
        {
            get { return kMapTagRadius; }
            set { kMapTagRadius = value; sbReInit = true; }
        }
        static float kMapTagRadius = 16;

        [Tunable]
        [TunableComment("The push force that is given upon collision of two map tags, i.e. the collision spring coefficient.")]
        static float PushForce
        {
            get { return kPushForce; }
            set { kPushForce = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("Damping for map tag collisions, i.e. the damping coefficient for the collision spring.")]
        static float CollisionDamping
        {
            get { return kCollisionDamping; }
            set { kCollisionDamping = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("Mass of the maptag used in simulating collisions.")]
        static float Mass
        {
            get { return kMass; }
            set { kMass = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("Damping coefficient for the spring attachment between the maptag and the anchor point")]
        static float PullDamping
        {
            get { return kPullDamping; }
            set { kPullDamping = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("The pull force that pulls map tags towards their anchor points, i.e. the spring coefficient for the attachment spring.")]
        static float PullForce
        {
            get { return kPullForce; }
            set { kPullForce = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("Time step for the physics simulation.")]
        static float TimeStep
        {
            get { return kTimeStep; }
            set { kTimeStep = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("The ideal distance between the center of two map tags, i.e. the collision spring length.")]
        static float IdealSeparation
        {
            get { return kIdealSeparation; }
            set { kIdealSeparation = value; sbReInit = true; }
        }
        /// <summary>
        /// The array order is TopLeft.x, TopLeft.y, BottomRight.x, BottomRight.y for both get and
        /// set. Arrays shorter than four values are ignored.
        /// </summary>
        [Tunable]
        [TunableComment("The border for each side of the screen to restrict map tags from going over.")]
        static float[] InnerBorder
        {
            get
            {
                return new float[]
                {
                    kInnerBorder.TopLeft.x, kInnerBorder.TopLeft.y, kInnerBorder.BottomRight.x, kInnerBorder.BottomRight.y
                };
            }
            set
            {
                if (value.Length >= 4)
                {
                    kInnerBorder.Set(value[0], value[1], value[2], value[3]);
                    sbReInit = true;
                }
            }
        }
        [Tunable]
        [TunableComment("Minimum distance between maptag and target for max arrow opacity")]
        static float MinFadeDistance
        {
            get { return kMinFadeDistance; }
            set { kMinFadeDistance = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("maximum distance between maptag and target for min arrow opacity")]
        static float MaxFadeDistance
        {
            get { return kMaxFadeDistance; }
            set { kMaxFadeDistance = value; sbReInit = true; }
        }
        [Tunable]
        [TunableComment("maximum fadeout (0 = fully translucent, 255 (0xff) no fade")]
        static uint MaxFade
        {
            get { return kMaxFade; }
            set { kMaxFade = value; sbReInit = true; }
        }
        /// <summary>
        /// Backing values for the tunable properties above; all are passed together to
        /// UIManager.InitMapTagSystem.
        /// </summary>
        static float kMaxFadeDistance = 500;
        static float kMinFadeDistance = 20;
        static uint kMaxFade = 0x20;
        static Rect kInnerBorder = new Rect(178, 136, 181, 172);
        static float kIdealSeparation = 100;
        static float kTimeStep = 0.1f;
        static float kPullForce = 17949;
        static float kPullDamping = 11535;
        static float kMass = 57692;
        static float kCollisionDamping = 6410;
        static float kPushForce = 88460;
        /// <summary>
        /// Starts true so that the first Simulate pass initializes the native system. Dispose sets
        /// it again so that a later controller reinitializes as well.
        /// </summary>
        static bool sbReInit = true;
        
        /// <summary>
        /// Toggled by SwitchDiscoTags. While it is set, the visibility task gives every tag window
        /// a random opaque color on each pass.
        /// </summary>
        private static bool sDiscoTags = false;

        /// <summary>
        /// Kept sorted by TagComparison. A null value means the list must be refetched: Simulate
        /// reloads it from the model, and the visibility task returns while it is null.
        /// </summary>
        private List<IMapTag> mCurrentMapTags;
        /// <summary>
        /// Tags that currently own a window. HideTag removes an entry and moves its window to the
        /// pool.
        /// </summary>
        Dictionary<IMapTag, MapTagWin> mVisibleMapTags = new Dictionary<IMapTag, MapTagWin>();
        /// <summary>
        /// Windows released by HideTag, reused by ShowTag before it loads a new layout.
        /// </summary>
        Stack<MapTagWin> mMapTagWinPool = new Stack<MapTagWin>();
        bool mbActive = true;
        MapTagFilterType mFilter = MapTagFilterType.All;
        /// <summary>
        /// When set, the visibility task runs ten extra layout updates after its pass and then
        /// clears the flag.
        /// </summary>
        bool mbRunCollisions = false;
        /// <summary>
        /// Set when tags are added, removed or refreshed. While it is set, the visibility task
        /// skips its per-slice sleeps. If a sleep ends and the flag is set or the list is null,
        /// Simulate returns. The flag is cleared after a full pass.
        /// </summary>
        bool mbForceUpdate = false;
        MapTagVisibilityUpdate mVisibilityUpdateTask;
        /// <summary>
        /// Per-type settings. This class reads AllowedBoundsOutside, OverrideAllowedBounds, the
        /// camera distance range and the zoom and pitch values.
        /// </summary>
        public struct MapTagData
        {
            public MapTagType TagType;
            public float AllowedBoundsOutside;
            public bool OverrideAllowedBounds;
            public float MinCamDistance;
            public float MaxCamDistance;
            public float CamZoomValue;
            public float CamPitchValue;
            public uint ShadeColor;
            public UIImage Icon;
            public MapTagFilterType FilterType;
            public bool ShowStarBurstBackground;
        }
        /// <summary>
        /// Looked up by tag type with the indexer, so every type that reaches the visibility task
        /// or a click needs an entry; a missing key throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<MapTagType, MapTagData> sSpreadsheetData;
        public static void SetMapTagData(Dictionary<MapTagType, MapTagData> dict)
        {
            // Stores the caller's dictionary by reference, so later edits to it are seen here.
            sSpreadsheetData = dict;
        }
        static MapTagController sInstance = null;
        public MapTagController()
        {
            sInstance = this;
            // Assigning through the property, rather than the field, also makes the persistent tag
            // layer visible, because mbActive starts true.
            MapTagsActive = mbActive;

            IMapTagsModel model = Responder.Instance.CreateMapTagsModel();
            if (model != null)
            {
                model.MapTagAdded += OnMapTagAdded;
                model.MapTagRemoved += OnMapTagRemoved;
                model.MapTagRefreshAll += OnMapTagRefresh;
                model.MapTagUpdate += OnMapTagUpdate;
            }

            Responder.Instance.GameStateChanging += OnGameStateChanging;

            mVisibilityUpdateTask = new MapTagVisibilityUpdate(this);
            // The visibility task runs alongside this task's Simulate; the two share the tag list
            // and the visible-tag and pool collections.
            Simulator.AddObject(mVisibilityUpdateTask);
        }
        public static MapTagController Instance
        {
            get { return sInstance; }
        }
        /// <summary>
        /// A bool first parameter turns tags on or off. The string "refresh", in any letter case,
        /// drops and refetches the list. Any other input is ignored, and the result is always 1.
        /// </summary>
        public int OnMapTagCommand(object[] parameters)
        {
            if (parameters.Length > 0)
            {
                if (parameters[0] is bool)
                    MapTagsActive = (bool)parameters[0];
                else if (parameters[0] is string && ((string)parameters[0]).ToLower() == "refresh")
                    OnMapTagRefresh(null, null);
            }
            return 1;
        }
        public override void Dispose()
        {
            // The visibility task is destroyed first so it stops walking the collections that are
            // cleared next.
            if (mVisibilityUpdateTask != null)
            {
                Simulator.DestroyObject(mVisibilityUpdateTask.ObjectId);
                mVisibilityUpdateTask = null;
            }
            mMapTagWinPool.Clear();

            if (mCurrentMapTags != null)
                mCurrentMapTags.Clear();
            mVisibleMapTags.Clear();

            UIManager.ShutdownMapTagSystem();

            WindowBase win = UIManager.GetUITopWindow().GetChildByID(kPersistentTagLayerId, true);
            if (win != null)
                win.DestroyAllChildren();

            IMapTagsModel model = Responder.Instance.MapTagsModel;
            if (model != null)
            {
                model.MapTagAdded -= OnMapTagAdded;
                model.MapTagRemoved -= OnMapTagRemoved;
                model.MapTagRefreshAll -= OnMapTagRefresh;

                Responder.Instance.DestroyMapTagsModel();
            }

            Responder.Instance.GameStateChanging -= OnGameStateChanging;

            sInstance = null;
            sbReInit = true;
        }

        void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
        {
            // Build, buy, blueprint and the three CAS modes hide the persistent tag layer. Every
            // other state shows it, whatever MapTagsActive is.
            if (newState == Responder.GameSubState.BuildMode ||
                newState == Responder.GameSubState.BuyMode ||
                newState == Responder.GameSubState.BluePrint ||
                newState == Responder.GameSubState.CASDresserMode ||
                newState == Responder.GameSubState.CASFullMode ||
                newState == Responder.GameSubState.CASMirrorMode)
            {
                UIManager.GetUITopWindow().GetChildByID(kPersistentTagLayerId, true).Visible = false;
            }
            else
            {
                UIManager.GetUITopWindow().GetChildByID(kPersistentTagLayerId, true).Visible = true;
            }
        }

        void OnMapTagAdded(IMapTag tag)
        {
            // Nothing is added while the list is null, because Simulate fetches the whole list
            // anyway. Duplicates are ignored, and the re-sort keeps type order.
            if (mCurrentMapTags != null && !mCurrentMapTags.Contains(tag))
            {
                mbForceUpdate = true;
                mCurrentMapTags.Add(tag);
                mCurrentMapTags.Sort(TagComparison);
            }
        }

        void OnMapTagRemoved(IMapTag tag)
        {
            // Hiding first returns the window to the pool even when the list is null.
            if (mVisibleMapTags.ContainsKey(tag))
                HideTag(tag);

            if (mCurrentMapTags != null && mCurrentMapTags.Contains(tag))
            {
                mbForceUpdate = true;
                mCurrentMapTags.Remove(tag);
                mCurrentMapTags.Sort(TagComparison);
            }
        }

        void OnMapTagRefresh(object sender, EventArgs e)
        {
            // Every tag is hidden and the list is nulled. Simulate then refetches it, sorts it and
            // raises mbRunCollisions on its next pass.
            if (mCurrentMapTags != null)
            {
                foreach (IMapTag tag in mCurrentMapTags)
                    HideTag(tag);

                mbForceUpdate = true;
                mCurrentMapTags.Clear();
                mCurrentMapTags = null;
            }
        }

        void OnMapTagUpdate(IMapTag tag)
        {
            // Only tags that currently own a window are refreshed; others pick up changes when
            // they are next shown.
            if (mVisibleMapTags.ContainsKey(tag))
            {
                MapTagWin win = mVisibleMapTags[tag];
                win.Update();
            }
        }

        void OnMapTagMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // The handler is attached to the tag window's BackgroundWin, so its parent is the
            // MapTagWin.
            MapTagWin win = sender.Parent as MapTagWin;
            win.MapTag.ClickedOn(eventArgs);

            // The tag always receives the click. The camera moves only on a right click in live
            // mode, with no tutorial running and no career location preview.
            if ((eventArgs.MouseKey == MouseKeys.kMouseRight) &&
                !Responder.Instance.TutorialModel.IsTutorialRunning() &&
                Responder.Instance.InLiveMode &&
                !Responder.Instance.CareerSelectionModel.SeeLocation)
            {
                ICameraModel model = Responder.Instance.CameraModel;
                MapTagType tagType = win.MapTag.TagType;
                if (!model.SuppressZoomIn)
                {
                    // Home lots and the selected sim switch camera views, and rabbit holes and
                    // work focus on the object. Every other type focuses on GetMaptagPos with its
                    // own zoom and pitch.
                    switch (tagType)
                    {
                        case MapTagType.HomeLot:
                            model.SetCameraView(CameraView.HouseView, false);
                            break;
                        case MapTagType.RabbitHole:
                        case MapTagType.Work:
                            model.FocusOnRabbithole(win.MapTag.ObjectGuid);
                            break;
                        case MapTagType.Venue:
                        case MapTagType.SimOfInterest:
                        case MapTagType.Opportunity:
                        case MapTagType.OpportunityDisabled:
                        case MapTagType.Adventure:
                        case MapTagType.AdventureDisabled:
                        case MapTagType.WeatherStone:
                            // These types pass true as the last argument, while the default case
                            // passes false.
                            model.FocusOnGivenPosition(GetMaptagPos(win.MapTag), sSpreadsheetData[tagType].CamZoomValue, sSpreadsheetData[tagType].CamPitchValue, 1.0f, true);
                            break;
                        case MapTagType.SelectedSim:
                            model.SetCameraView(CameraView.SimView, true);
                            break;
                        default:
                            model.FocusOnGivenPosition(GetMaptagPos(win.MapTag), sSpreadsheetData[tagType].CamZoomValue, sSpreadsheetData[tagType].CamPitchValue, 1.0f, false);
                            break;
                    }
                }
                else
                {
                    // With zoom-in suppressed, every tag type uses the Venue entry's zoom and
                    // pitch, so that entry must exist.
                    model.FocusOnGivenPosition(GetMaptagPos(win.MapTag), sSpreadsheetData[MapTagType.Venue].CamZoomValue, sSpreadsheetData[MapTagType.Venue].CamPitchValue, 1.0f, false);
                }
            }

            // The event is marked handled for any button, even when the camera does not move.
            eventArgs.Handled = true;
        }

        void OnMapTagFocusChanged(WindowBase sender, UIFocusChangeEventArgs args)
        {
            // Only mouse focus changes reach the tag; keyboard focus is ignored.
            if (args.InputContext == InputContext.kICMouse)
            {
                MapTagWin win = sender.Parent as MapTagWin;
                win.MapTag.MouseFocusChanged(args.FocusAcquired);
            }
        }

        public bool MapTagsActive
        {
            get { return mbActive; }
            // Clearing it makes Simulate and the visibility task return at their next check.
            // Setting it only toggles the flag and the layer.
            set
            {
                mbActive = value;
                if (mbActive)
                    UIManager.GetUITopWindow().GetChildByID(kPersistentTagLayerId, true).Visible = true;
                else
                    UIManager.GetUITopWindow().GetChildByID(kPersistentTagLayerId, true).Visible = false;
            }
        }
        public void RefreshAllMaptags()
        {
            OnMapTagRefresh(null, null);
        }
        public static void SwitchDiscoTags()
        {
            // Turning the mode off resets every visible and pooled window to opaque white and
            // refreshes the list. Turning it on only sets the flag; the visibility task does the
            // coloring.
            sDiscoTags = !sDiscoTags;
            if (!sDiscoTags && Instance != null)
            {
                foreach (MapTagWin win in Instance.mVisibleMapTags.Values)
                {
                    win.ShadeColor = new Color(0xFFFFFFFF);
                }
                foreach (MapTagWin win in Instance.mMapTagWinPool)
                {
                    win.ShadeColor = new Color(0xFFFFFFFF);
                }
                Instance.RefreshAllMaptags();
            }
        }
        internal MapTagFilterType MapTagFilter
        {
            get { return mFilter; }
            set
            {
                MapTagFilterType oldFilter = mFilter;
                mFilter = value;

                // A switch into or out of FriendsHomes updates Friend and CelebrityLot windows at
                // once. Any change requests a collision settle.
                if (oldFilter == MapTagFilterType.FriendsHomes || mFilter == MapTagFilterType.FriendsHomes)
                {
                    foreach (MapTagWin win in mVisibleMapTags.Values)
                    {
                        MapTagType type = win.MapTag.TagType;
                        if (type == MapTagType.Friend || type == MapTagType.CelebrityLot)
                            win.Update();
                    }
                }

                mbRunCollisions = true;
            }
        }
        /// <summary>
        /// A lot id takes priority, then the object guid unless the tag uses a custom position;
        /// otherwise tag.Position is returned. For bounds, the centre is raised by half the height,
        /// so min.y 0 and max.y 4 give 2 + 2 = 4, the top of the box.
        /// </summary>
        internal static Vector3 GetMaptagPos(IMapTag tag)
        {
            Vector3 min = new Vector3();
            Vector3 max = new Vector3();
            Vector3 ret = new Vector3(0, 0, 0);
            if (tag.LotId != 0)
            {
                UIManager.GetMapTagInfo(tag.LotId, ref min, ref max);
                ret = (min + max) * 0.5f;
                ret.y += (max.y - min.y) * 0.5f;
            }
            else if (!tag.UsesCustomPosition && tag.ObjectGuid != ObjectGuid.InvalidObjectGuid)
            { 
                UIManager.GetMapTagInfo(tag.ObjectGuid.Value, ref min, ref max);
                ret = (min + max) * 0.5f;
                ret.y += (max.y - min.y) * 0.5f;
            }
            else
            { 
                ret = tag.Position;
            }
            return ret;
        }

        public override void Simulate()
        {
            try
            {
                // The loop ends only when the controller is inactive or the model is gone. A
                // ResetException ends it quietly.
                while (true)
                {
                    IMapTagsModel itagsmodel = Responder.Instance.MapTagsModel;
                    if (!mbActive || itagsmodel == null)
                        return;

                    if (sbReInit)
                    {
                        // Reasserts this controller as sInstance, because Dispose on a controller
                        // clears the shared field.
                        sInstance = this;

                        UIManager.InitMapTagSystem(kDefaultMapTag2DOffset, kAllowedBoundsOutsideScreen, kMapTagRadius,
                            kPushForce, kCollisionDamping, kMass, kPullDamping, kPullForce,
                            kTimeStep, kIdealSeparation, kInnerBorder,
                            kMinFadeDistance, kMaxFadeDistance, kMaxFade);
                        sbReInit = false;
                    }
                    UIManager.UpdateMapTagCamera();

                    if (mCurrentMapTags == null)
                    {
                        mCurrentMapTags = itagsmodel.GetCurrentMapTags();
                        // A freshly fetched list is sorted and given a collision settle, like the
                        // add and remove paths.
                        mCurrentMapTags.Sort(TagComparison);
                        mbRunCollisions = true;
                    }
                    UIManager.UpdateMapTags();
                    // Sleep(0) yields, so the loop runs once per simulator pass.
                    Simulator.Sleep(0);
                }
            }
            catch (ResetException)
            {
            }
        }

        /// <summary>
        /// Spreads visibility decisions over simulator passes: it sleeps before every
        /// kTagsPerTick-th tag unless a forced update is pending.
        /// </summary>
        class MapTagVisibilityUpdate : Task
        {
            const int kTagsPerTick = 5;

            MapTagController mController;
            public MapTagVisibilityUpdate(MapTagController controller)
            {
                mController = controller;
            }
            public override void Simulate()
            {
                try
                {
                    while (true)
                    {
                        IMapTagsModel icelebritymodel = Responder.Instance.MapTagsModel;
                        if (!mController.mbActive || icelebritymodel == null || mController.mCurrentMapTags == null)
                            return;

                        int tagsDisplayed = 0;

                        // Working on a copy means adds and removes made during the sleeps cannot
                        // break this loop.
                        IMapTag[] tags = mController.mCurrentMapTags.ToArray();

                        for (int i = 0, count = tags.Length; i < count; i++)
                        {
                            // The check also fires at i = 0, so 12 tags yield at indexes 0, 5 and
                            // 10.
                            if ((i % kTagsPerTick) == 0 && !mController.mbForceUpdate)
                            {
                                Simulator.Sleep(0);
                                if (mController.mCurrentMapTags == null || mController.mbForceUpdate)
                                    return; // exit out, we time-sliced some where we shouldn't have - exit and we'll restart below.
                            }

                            IMapTag tag = tags[i];
                            MapTagType tagType = tag.TagType;
                            bool stickToScreenBounds = false;

                            // Because the list is sorted by type, consecutive tags usually share
                            // this value and the property does not reinitialize between them.
                            MapTagController.AllowedBoundsOutsideScreen = MapTagController.sSpreadsheetData[tagType].AllowedBoundsOutside;
                            if (tag.AlwaysShow || MapTagController.sSpreadsheetData[tagType].AllowedBoundsOutside > 1)
                                stickToScreenBounds = true;

                            MapTagWin win = null;
                            mController.mVisibleMapTags.TryGetValue(tag, out win);

                            bool shown = false;
                            // The cap counts only tags shown in this pass. Since the list is
                            // sorted by type, lower-ordered types fill the default 30 slots first.
                            if (tagsDisplayed < kMaxNumMaptagsToDisplay && tag.IsActive)
                            {
                                // AlwaysShow bypasses every test. Otherwise a sim in a container
                                // is skipped, except the selected sim outside map view. CameraCull
                                // runs only after the filter passes, and it may set
                                // stickToScreenBounds through its ref argument.
                                if (tag.AlwaysShow ||
                                    ((!tag.IsSimInContainer || (tagType == MapTagType.SelectedSim && !CameraController.IsMapViewModeEnabled())) &&
                                     mController.FilterCull(tag) && mController.CameraCull(tag, ref stickToScreenBounds)))
                                {
                                    // Stopping the timer cancels a pending delayed hide once the
                                    // selected sim is visible again.
                                    if (tagType == MapTagType.SelectedSim && win != null && !CameraController.IsMapViewModeEnabled())
                                        win.mHideStopwatch.Stop();

                                    mController.ShowTag(tag, stickToScreenBounds);

                                    // A window created by ShowTag is fetched so the update block
                                    // below covers it in this same pass.
                                    if (win == null)
                                        mController.mVisibleMapTags.TryGetValue(tag, out win);

                                    tagsDisplayed++;
                                    shown = true;
                                }
                            }

                            if (!shown)
                            {
                                // Outside map view, the selected sim's tag is hidden only after
                                // failing for longer than kSecondsBeforeHideActiveSimTag. The
                                // first failing pass starts the stopwatch, and with the default of
                                // 2 a later pass after 2 seconds hides it.
                                if (tagType == MapTagType.SelectedSim && win != null && !CameraController.IsMapViewModeEnabled())
                                {
                                    if (win.mHideStopwatch.IsRunning())
                                    {
                                        if (win.mHideStopwatch.GetElapsedTimeFloat() > kSecondsBeforeHideActiveSimTag)
                                        {
                                            win.mHideStopwatch.Stop();
                                            mController.HideTag(tag);
                                        }
                                    }
                                    else
                                    {
                                        win.mHideStopwatch.Restart();
                                    }
                                }
                                else
                                    mController.HideTag(tag);
                            }

                            // update the tags
                            if (win != null)
                            {
                                if (MapTagController.sDiscoTags)
                                {
                                    uint randColor = 0;
                                    // A random RGB value below 0xFFFFFF, with the alpha byte then
                                    // forced to fully opaque.
                                    randColor = (uint)(RandomGen.NextDouble() * 16777215);
                                    randColor |= 0xFF000000;
                                    win.ShadeColor = new Color(randColor);
                                }

                                UIManager.SetMapTagStickToScreenBounds(win, stickToScreenBounds);
                            }
                        }

                        // Cleared only after a complete pass, so a forced update always gets one
                        // pass without slice sleeps.
                        mController.mbForceUpdate = false;
                        if (mController.mbRunCollisions)
                        {
                            // Ten extra layout steps after a list or filter change let the tags
                            // move further apart at once.
                            for (int i = 0; i < 10; i++)
                                UIManager.UpdateMapTags();
                            mController.mbRunCollisions = false;
                        }

                        Simulator.Sleep(0);
                    }
                }
                catch (ResetException)
                {
                }
            }
        }
        bool FilterCull(IMapTag tag)
        {
            // In map view, the tag's filter bits must overlap the current filter. Otherwise only
            // opportunity target sims, the selected sim, work, home lot, sims of interest and tags
            // with the GameEntry bit pass.
            if (CameraController.IsMapViewModeEnabled())
                return ((tag.FilterType & mFilter) != 0);
            else
            {
                IOpportunityMapTag opp = tag as IOpportunityMapTag;
                if (opp != null && opp.IsOpportunityTargetSim)
                    return true;
                MapTagType type = tag.TagType;
                return (type == MapTagType.SelectedSim || type == MapTagType.Work || type == MapTagType.HomeLot || type == MapTagType.SimOfInterest || ((tag.FilterType & MapTagFilterType.GameEntry) != 0));
            }
        }

        // Check distance/frustrum and sets stickToScreenBounds
        bool CameraCull(IMapTag tag, ref bool stickToScreenBounds)
        {
            // For example, with MinCamDistance 10 and MaxCamDistance 200, a tag 250 units from the
            // camera is rejected.
            Vector3 camPos = CameraController.GetPosition();
            Vector3 tagPos = GetMaptagPos(tag);
            Vector3 diff = tagPos - camPos;
            MapTagType type = tag.TagType;
            // The selected sim, and in map view any tag showing the active-sim plumbob, always
            // sticks to screen bounds. Its distance range is checked only when
            // CullMapTagByPosition returns true and the sim is not in a rabbit hole.
            if ((type == MapTagType.SelectedSim || (tag.ShouldShowActiveSimPlumbob && CameraController.IsMapViewModeEnabled())))
            {
                stickToScreenBounds = true;
                if (UIManager.CullMapTagByPosition(tagPos) && !tag.IsSimInRabbithole)
                {
                    if (diff.Length() < sSpreadsheetData[type].MinCamDistance || diff.Length() > sSpreadsheetData[type].MaxCamDistance)
                        return false;
                }
            }
            else
            {
                if (sSpreadsheetData[type].OverrideAllowedBounds)
                    stickToScreenBounds = true;

                if (diff.Length() < sSpreadsheetData[type].MinCamDistance || diff.Length() > sSpreadsheetData[type].MaxCamDistance)
                    return false;

                // Types with OverrideAllowedBounds skip the position check and stick to screen
                // bounds instead.
                if (!sSpreadsheetData[type].OverrideAllowedBounds && !UIManager.CullMapTagByPosition(tagPos))
                    return false;
            }
            return true;
        }

        void ShowTag(IMapTag tag, bool bStickToScreenBounds)
        {
            // Does nothing if the tag already has a window. The stick flag is applied only here,
            // and the visibility task updates it on later passes.
            if (!mVisibleMapTags.ContainsKey(tag))
            {
                MapTagWin win = null;
                if (mMapTagWinPool.Count > 0)
                {
                    win = mMapTagWinPool.Pop();
                    win.StickToScreenBounds = bStickToScreenBounds;
                    win.MapTag = tag;
                }
                else
                {
                    ResourceKey key = ResourceKey.CreateUILayoutKey("MapTag", 0);
                    Layout layout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.MapTags);
                    // If the cast yields null, nothing is recorded and the tag is tried again on
                    // the next pass.
                    win = layout.GetWindowByExportID(1) as MapTagWin;

                    win.StickToScreenBounds = bStickToScreenBounds;
                    win.MapTag = tag;
                }

                if (win != null)
                {
                    win.ToolTipUseDefault = true;

                    mVisibleMapTags.Add(tag, win);

                    win.BackgroundWin.MouseUp += OnMapTagMouseUp;
                    win.BackgroundWin.FocusAcquired += OnMapTagFocusChanged;
                    win.BackgroundWin.FocusLost += OnMapTagFocusChanged;
                }
            }
        }

        void HideTag(IMapTag tag)
        {
            if (mVisibleMapTags.ContainsKey(tag))
            {
                MapTagWin win = mVisibleMapTags[tag];
                // The window is not destroyed. Its tag is cleared and its handlers are removed, so
                // a pooled window no longer forwards clicks or focus changes.
                win.MapTag = null;
                win.BackgroundWin.MouseUp -= OnMapTagMouseUp;
                win.BackgroundWin.FocusAcquired -= OnMapTagFocusChanged;
                win.BackgroundWin.FocusLost -= OnMapTagFocusChanged;
                mVisibleMapTags.Remove(tag);
                mMapTagWinPool.Push(win);
            }
        }
        /// <summary>
        /// Orders tags by the enum order of TagType. List.Sort is unstable, so tags of equal type
        /// may change order between sorts.
        /// </summary>
        public static Comparison<IMapTag> TagComparison = delegate(IMapTag mt1, IMapTag mt2)
        {
            // Arrange from smallest on top to largest on bottom
            int value = mt1.TagType.CompareTo(mt2.TagType);
            return value;
        };
    }
}
