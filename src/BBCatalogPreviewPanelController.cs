/*
 * Drives the build/buy catalog preview panel. Given a catalog product, a preset, a placed object,
 * a featured store item or a collection set, it fills in the title, price, description, moodlet
 * and preset-grid widgets, stacks them vertically, and shows a rotatable 3D preview in a scene
 * window. Selection entry points (the public OnNonObjectCatalogItemSelected, OnSetStoreItem and
 * OnCollectionSetItem, plus the world hand-tool callbacks) record a target and restart a delayed
 * show task; DelayedShow then calls SetObject and the ShowHide callback. Heavy work runs in
 * OneShotFunctionTask simulator tasks, each held in its own field so one of each kind is queued at
 * a time, and FlushAllTimerTasks runs pending ones at once. Init must run first to find the child
 * windows and hook events, and Dispose removes those hooks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using SPColor = Sims3.SimIFace.Color;

namespace Sims3.UI
{
    /// <summary>
    /// One instance serves one preview window found by Init; every piece of panel, preview and
    /// designer state lives in its instance fields, and its event handlers stay attached until
    /// Dispose.
    /// </summary>
    internal class BBCatalogPreviewPanelController
    {
        /// <summary>
        /// Signature of the owner's show/hide hook; the bool is true to show the panel and false to
        /// hide it.
        /// </summary>
        public delegate void ShowCallback(bool b);
        /// <summary>
        /// Must be assigned by the owner before any show or close path runs, because DelayedShow
        /// calls it with true and CloseCalatogPreviewAndStopDesigning calls it with false without
        /// checking it first.
        /// </summary>
        public ShowCallback ShowHide = null;

        /// <summary>
        /// Radians of yaw per pixel of horizontal drag in OnMouseMove; a 100-pixel drag turns the
        /// preview by 1.8 radians.
        /// </summary>
        static readonly float kMouseMoveSensitivity = 0.018f;
        /// <summary>
        /// Zoom change per wheel unit in OnMouseWheel, applied with its sign flipped: a wheel delta
        /// of 120 lowers mZoom by 0.12.
        /// </summary>
        static readonly float kMouseWheelSensitivity = 0.001f;
        /// <summary>
        /// OnMouseWheel clamps mZoom between these two bounds; other writers of mZoom, such as
        /// blueprint setup and SetDefaultCameraValues, do not apply this clamp.
        /// </summary>
        static readonly float kMouseZoomMin = 0.3f;
        static readonly float kMouseZoomMax = 2.5f;

        /// <summary>
        /// Per-tick yaw step for the trigger-driven turntable in OnTick; it equals the drag rate,
        /// so one tick turns the preview as far as one pixel of drag.
        /// </summary>
        static readonly float kKeyRotationSensitivity = kMouseMoveSensitivity;

        /// <summary>
        /// Extra height in pixels reserved below the preset grid when it needs a scrollbar, that
        /// is, when it holds more items than its visible columns times its visible rows.
        /// </summary>
        static readonly float kScrollbarOffset = 20;

        private const float kBottomAnchor = -5f;

        /// <summary>
        /// Seconds passed to the OneShotFunctionTask made by StartDelayedShowTask; each new
        /// selection kills the pending task and starts this wait again.
        /// </summary>
        [TunableComment("Range:  0 - ???  Description:  Seconds delay before the catalog preview window is displayed.")]
        [Tunable]
        public static float kDelayBeforeShowTime = 0.5f;

        /// <summary>
        /// Child window IDs looked up by Init under the preview window, except MouseTrap, which is
        /// looked up under the root window passed to Init, and the two Grid* IDs, which are looked
        /// up inside each preset grid cell layout.
        /// </summary>
        enum ControlIDs : uint
        {
            Base = 0,
            ObjectThumbnail = 115487585,
            TitleText = 115487586,
            MoneyText = 115487587,
            DescriptionText = 115487588,
            GridHolder = 115487589,
            PresetItemGrid = 115487590,
            DeleteButton = 115487591,
            RandomizeButton = 115487592,
            ShareButton = 115487593,
            MoodletEffects = 115487594,
            MoodletIconDegree = 115487595,
            MoodletIconImage = 115487596,
            MoodletIconImageBase = 115487597,
            ObjectThumbnailBase = 115487598,
            InfoArea = 115487599,
            MoodletHolder = 115487600,
            DescriptionBackground = 115487601,
            ObjectThumbnailStatic = 115487602,
            GridButtonHolder = 115487603,
            AddToCollectionButton = 115487604,
            GridPatternHolder = 115487605,
            GridPatternButtonHolder = 115487606,
            AddPatternToCollectionButton = 115487607,

            FeaturedContentBorder = 115487616,
            FeaturedContentBuyButtonA = 115487618,
            FeaturedContentBuyButtonB = 115487619,
            FeaturedContentSaleIcon = 115487620,

            PreviewThumbHider = 115487632,
            BuffIconSlotStart = 99484674,
            /// <summary>
            /// Derived from the start ID, so the buff slots span four consecutive IDs.
            /// </summary>
            BuffIconSlotEnd = BuffIconSlotStart + 3,
            GridThumbnailImage = 95163904,
            /// <summary>
            /// Looked up inside each grid cell layout loaded by AddPresetsGridItem, not under the
            /// panel.
            /// </summary>
            GridCustomContentIcon = 35,
            MouseTrap = 99484680,
            BackButton = 229614128,
        };

        /// <summary>
        /// Supplies object names, descriptions, prices, preset lists, preset strings and moodlet
        /// data; set once in Init.
        /// </summary>
        IBuildBuyModel mBuildBuyModel;

        /// <summary>
        /// Root window of the panel. When Init does not find it, the refresh code in
        /// SetWorkingProduct and SetWorkingObject skips its UI work.
        /// </summary>
        WindowBase mCatalogPreviewWindow = null;

        /// <summary>
        /// 3D scene window that shows the designed object; exposed through the SceneWindow property
        /// and set up by the SetupSceneWindow task.
        /// </summary>
        Sims3.SimIFace.CAS.BabyMakerSceneWindow mObjectThumbnailWindow = null;
        /// <summary>
        /// Shown over the blueprint preview while OnThumbTick waits a few ticks before sizing the
        /// scene window; hidden again by OnThumbTick or UpdateThumbnail.
        /// </summary>
        WindowBase mObjectThumbnailWindowHider = null;
        /// <summary>
        /// Static image shown in place of the 3D view for products, presets, store items and
        /// collection sets; its first child window holds the ImageDrawable that receives the
        /// thumbnail.
        /// </summary>
        Window mObjectThumbnailStaticWindow = null;
        Window mObjectThumbnailWindowBase = null;
        Text mTitleText = null;
        Text mMoneyText = null;
        Text mDescriptionText = null;
        Window mDescriptionBackground = null;
        Window mInfoAreaWindow = null;
        Window mGridHolder = null;
        Window mGridPatternHolder = null;
        ItemGrid mPresetItemGrid = null;
        Button mBackToSetButton = null;
        Button mDeleteButton = null;
        Button mRandomizeButton = null;
        Button mAddToCollectionButton = null;
        Button mAddPatternToCollectionButton = null;
        Button mShareButton = null;
        Window mGridButtonHolder = null;
        Window mGridPatternButtonHolder = null;
        SPColor mDefaultTitleTextColor;
        SPColor mCantAffordTextColor;
        SPColor mDefaultMoneyTextColor;
        /// <summary>
        /// Taken in Init from the description text's color and used for the money line of featured
        /// store items.
        /// </summary>
        SPColor mOnSaleTextColor;
        /// <summary>
        /// Saved in Init so SetWorkingObject can put the money line back before it lays the panel
        /// out again.
        /// </summary>
        Vector2 mMoneyTextOriginalPos;
        /// <summary>
        /// Saved in Init so SetWorkingObject can restore the description background before
        /// stretching it to fit new text.
        /// </summary>
        Rect mDescriptionBackgroundOriginalArea;
        /// <summary>
        /// Grid area without scrollbar room; AdjustForGridScrollbar starts from it on every call so
        /// the shrink does not build up across calls.
        /// </summary>
        Rect mGridHolderAreaNoScrollbar;
        /// <summary>
        /// Thumbnail base area from the layout; blueprints replace it with an aspect-correct
        /// height, and other objects restore it.
        /// </summary>
        Rect mDefaultThumbnailWindowBaseArea;
        Window mMoodletHolder = null;
        Text mMoodletEffectText = null;
        Text mMoodletIconDegree = null;
        Window mMoodletIconImage = null;
        Window mMoodletIconImageBase = null;
        /// <summary>
        /// Replaced in Init by the caller's controlIdStart, which is the ID of the panel's root
        /// window.
        /// </summary>
        private uint mControlIDStart = 115487584;
        /// <summary>
        /// uint.MaxValue means the object has no designer default preset id.
        /// </summary>
        private uint mDefaultPresetId = uint.MaxValue;
        /// <summary>
        /// Reset to true in SetWorkingObject and recomputed only when there is a non-zero cost to
        /// compare with the available funds.
        /// </summary>
        private bool mbCanAfford = true;
        /// <summary>
        /// Object requested by SetObject; SetWorkingObject copies it into mObjectGuid, which is the
        /// object actually shown.
        /// </summary>
        ObjectGuid mTargetObjectGuid = ObjectGuid.InvalidObjectGuid;
        ObjectGuid mObjectGuid = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Object currently added to the scene window; it is removed before a new one is added and
        /// again in SetWorkingObject and Dispose.
        /// </summary>
        ObjectGuid mPreviewObject = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Object picked up by the hand tool that is waiting for the delayed show; cleared whenever
        /// the delay task is started again, fires or is killed.
        /// </summary>
        ObjectGuid mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Key of the preset in use. The code treats the low 24 bits of its GroupId as the preset
        /// id and the top 8 bits as the product's group bits.
        /// </summary>
        ResourceKey mPresetResourceKey = ResourceKey.kInvalidResourceKey;
        ResourceKey mObjectProductKey = ResourceKey.kInvalidResourceKey;
        /// <summary>
        /// While true, CloseCalatogPreviewAndStopDesigning does not hide the panel; set by
        /// BackToSet and cleared once SetObject receives a valid object or SetWorkingObject
        /// finishes a collection rebuild.
        /// </summary>
        bool mbProductChangeInProgress = false;
        BuildController.ItemState mItemState = BuildController.ItemState.Unknown;
        string mDefaultPreset = null;
        /// <summary>
        /// Preset XML last applied by the randomizer or SetupApplyPresetTask;
        /// GetConvertedActivePresetString prefers it over the stored preset string.
        /// </summary>
        string mCurrentPresetString = null;
        int mCost = 0;
        /// <summary>
        /// Copied from the model in Init; when true, prices are shown but never compared with the
        /// available funds.
        /// </summary>
        bool mbNoCharge = false;
        /// <summary>
        /// Set when the user clicks a grid cell or randomizes; ResumeForwarding and StopForwarding
        /// only touch scene-event forwarding while it is set.
        /// </summary>
        bool mbPatternDirty = false;
        bool mbIsBlueprint = false;
        /// <summary>
        /// Last grid cell chosen by a click, put back when a click lands on a cell with no tag.
        /// </summary>
        int mCurrentPresetSelection = -1;
        BuildBuyProduct mTargetProduct = null;
        BuildBuyPreset mTargetPreset = null;
        /// <summary>
        /// Preset picked from a collection set; SetWorkingObject consumes it once by ORing its ID
        /// into the product key's GroupId.
        /// </summary>
        BuildBuyPreset mPresetToLoad = null;
        /// <summary>
        /// Preset created by randomizing a product rather than a placed object; ClearRandomPreset
        /// deletes it.
        /// </summary>
        BuildBuyPreset mTempRandomPreset;
        /// <summary>
        /// Featured store item on show; store item and collection set are each cleared by most of
        /// the other selection setters, so the panel shows one kind of target at a time.
        /// </summary>
        IFeaturedStoreItem mStoreItem = null;
        IBBCollectionData mCollectionItem = null;
        /// <summary>
        /// Store or collection window that made the last store or collection selection; its child
        /// 49 is checked and shown while a purchase is pending.
        /// </summary>
        WindowBase mStoreWindow = null;

        /// <summary>
        /// Offset of the panel's anchor; the layout code puts the panel's bottom edge at mOffset.y
        /// - 5 and grows it upward.
        /// </summary>
        Vector2 mOffset = new Vector2(0,0);

        /// <summary>
        /// Merged preset state keyed by the fixed name "ObjectRgbMask"; SelectPreset(KeyValuePair)
        /// copies each Complate entry of a chosen preset into this dictionary.
        /// </summary>
        KeyValuePair<string, Dictionary<string, Complate>> mCurrentPreset = new KeyValuePair<string, Dictionary<string, Complate>>("ObjectRgbMask", new Dictionary<string, Complate>());

        /// <summary>
        /// Each task field is non-null only between scheduling and running: the run method nulls
        /// its own field first, and schedulers check for null, so at most one task of each kind is
        /// queued.
        /// </summary>
        OneShotFunctionTask mSetWorkingObjectTask;
        OneShotFunctionTask mSetWorkingProductTask;
        OneShotFunctionTask mSetupApplyPresetTask;
        OneShotFunctionTask mSetupSceneWindowTask;
        OneShotFunctionTask mDeleteCustomPresetTask;
        OneShotFunctionTask mSetupApplyRandomizePresetTask;
        OneShotFunctionTask mSharePresetTask;
        OneShotFunctionTask mDelayedShowTask;

        //featured stuff
        WindowBase mFeaturedStoreItemBorder = null;
        WindowBase mFeaturedStoreSaleIcon = null;
        /// <summary>
        /// Two buy buttons share one click and focus handler; each one's first child shows while
        /// focused, and the child's Tag keeps the price caption for restoring it.
        /// </summary>
        Button mFeaturedStoreBuyButton;
        Button mFeaturedStoreBuyButton2;

        // Adjust panel for any hidden items
        bool mAdjustedForHiddenPanels = false;

        // Adjust panel for grid scrollbar
        bool mAdjustedForScrollbar = false;

        /// <summary>
        /// The Relative Rectangle that is the base area
        /// </summary>
        Rect mBaseWindowArea;
        /// <summary>
        /// Thumbnail base area captured in Init, kept alongside the default thumbnail base area.
        /// </summary>
        Rect mBaseThumbnailWindowArea;

        /// <summary>
        /// Window under the root that Init hides and sends to the back; each layout pass stretches
        /// its right edge to the panel's right edge and shows it.
        /// </summary>
        WindowBase mMouseTrapWindow = null;

        // Scene state
        float mYaw;
        /// <summary>
        /// Camera angles in radians plus zoom, passed together to SetCameraOrientation by drag,
        /// wheel, tick and ResetCamera.
        /// </summary>
        float mPitch;
        float mRoll;
        float mZoom;

        // MouseDrag state
        bool mDragging;
        /// <summary>
        /// Mouse position at drag start, in scene window coordinates; not updated during the drag
        /// because the cursor is moved back to the start after each move.
        /// </summary>
        Vector2 mDragPos;
        /// <summary>
        /// Cursor position at drag start, in screen coordinates, used to move the cursor back after
        /// each move event.
        /// </summary>
        Vector2 mStartDragPos;

        // Preview turntable state
        enum PreviewTriggers : int
        {
            /// <summary>
            /// Trigger codes delivered through the scene window's trigger hook to OnTriggerDown;
            /// they must match the hook's bindings.
            /// </summary>
            RotatePreviewObjectCW = 0x6E5CC000,
            RotatePreviewObjectCCW = 0x6E5CC001,
        };

        /// <summary>
        /// Collection set that was on show before the user opened one of its items; while it is set
        /// and no set is on show, the back button is visible and returns to it.
        /// </summary>
        IBBCollectionData mLastSetItem = null;

        /// <summary>
        /// Reads false when Init found no panel window.
        /// </summary>
        public bool Visible
        {
            get
            {
                return (mCatalogPreviewWindow != null && mCatalogPreviewWindow.Visible);
            }
            set
            {
                // Changes only on a real change, and OnVisibilityChanged runs before the window
                // flips so it can hook the fade-finished event before the fade starts.
                if (mCatalogPreviewWindow != null && mCatalogPreviewWindow.Visible != value)
                {
                    OnVisibilityChanged(value);
                    mCatalogPreviewWindow.Visible = value;
                }
            }
        }

        /// <summary>
        /// True when the preset grid, the pattern add-to-collection button or the second buy button
        /// is showing.
        /// </summary>
        public bool ShouldShowReshowWin
        {
            get
            {
                return ((mGridHolder != null && mGridHolder.Visible) || 
                (mAddPatternToCollectionButton != null && mAddPatternToCollectionButton.Visible) ||
                    (mFeaturedStoreBuyButton2 != null && mFeaturedStoreBuyButton2.Visible));
            }
        }

        internal WindowBase CatalogPreviewWindow
        {
            get
            {
                return mCatalogPreviewWindow;
            }
        }

        /// <summary>
        /// Reads the duration of the panel's first effect; it returns -1 when there is no panel or
        /// that effect is not a FadeEffect, and setting it does nothing in those cases.
        /// </summary>
        public float FadeTime
        {
            get
            {
                if (mCatalogPreviewWindow != null)
                {
                    FadeEffect fadeEffect = mCatalogPreviewWindow.EffectList[0] as FadeEffect;
                    if (fadeEffect != null)
                    {
                        return fadeEffect.Duration;
                    }
                }
                return -1.0f;
            }
            set
            {
                if (mCatalogPreviewWindow != null)
                {
                    FadeEffect fadeEffect = mCatalogPreviewWindow.EffectList[0] as FadeEffect;
                    if (fadeEffect != null)
                    {
                        fadeEffect.Duration = value;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the temporary preset made by randomizing a product and forgets it; called before
        /// every change of target so the temporary preset never outlives its selection.
        /// </summary>
        public void ClearRandomPreset()
        {
            if(mTempRandomPreset != null)
            {
                mTempRandomPreset.Delete();
                mTempRandomPreset = null;
            }
        }

        /// <summary>
        /// Set by the owner to the collection set the user came from; read by OnBackButtonClicked,
        /// BackToSet and SetWorkingObject.
        /// </summary>
        public IBBCollectionData LastSetSelected
        {
            get
            {
                return mLastSetItem;
            }
            set
            {
                mLastSetItem = value;
            }
        }

        /// <summary>
        /// Moves both the stored base area and the live window by the change in offset, so the
        /// later layout code, which rebuilds the window from mBaseWindowArea and mOffset, stays
        /// consistent.
        /// </summary>
        public Vector2 Offset
        {
            get
            {
                return mOffset;
            }
            set
            {
                // Example: the offset goes from (0, 0) to (10, -20), so both rectangles move 10
                // right and 20 up.
                float deltaX = value.x - mOffset.x;
                float deltaY = value.y - mOffset.y;
                mOffset = value;
                if(mCatalogPreviewWindow != null)
                {
                    Rect pos = mBaseWindowArea;
                        mBaseWindowArea = new Rect(pos.TopLeft.x + deltaX, pos.TopLeft.y + deltaY,
                        pos.BottomRight.x + deltaX, pos.BottomRight.y + deltaY);

                    pos = mCatalogPreviewWindow.Area;
                    mCatalogPreviewWindow.Area = new Rect(pos.TopLeft.x + deltaX, pos.TopLeft.y + deltaY,
                        pos.BottomRight.x + deltaX, pos.BottomRight.y + deltaY);
                }
            }
        }

        /// <summary>
        /// Camera values take effect at the next SetCameraOrientation call, for example through
        /// ResetCamera, a drag, the wheel or a turntable tick.
        /// </summary>
        public float Yaw
        {
            get
            {
                return mYaw;
            }
            set
            {
                mYaw = value;
            }
        }

        public float Pitch
        {
            get
            {
                return mPitch;
            }
            set
            {
                mPitch = value;
            }
        }

        public float Zoom
        {
            get
            {
                return mZoom;
            }
            set
            {
                mZoom = value;
            }
        }


        /// <summary>
        /// Same window as mObjectThumbnailWindow; it is null when the layout lacks that control or
        /// it is not a BabyMakerSceneWindow.
        /// </summary>
        public BabyMakerSceneWindow SceneWindow
        {
            get
            {
                return mObjectThumbnailWindow;
            }
        }

        /// <summary>
        /// Object currently shown and designed, as set by SetWorkingObject; InvalidObjectGuid when
        /// the panel shows a product, preset, store item or set.
        /// </summary>
        public ObjectGuid CurrentObject
        {
            get
            {
                return mObjectGuid;
            }
        }

        /// <summary>
        /// Lets the owner keep the panel open while it swaps one product for another.
        /// </summary>
        public bool ProductChangeInProgress
        {
            get
            {
                return mbProductChangeInProgress;
            }
            set
            {
                mbProductChangeInProgress = value;
            }
        }

        /// <summary>
        /// Must be set before SetWorkingObject or SetWorkingProduct runs, because both compare it
        /// with the available funds and print it as the price.
        /// </summary>
        public int ObjectCost
        {
            get
            {
                return mCost;
            }
            set
            {
                mCost = value;
            }
        }

        /// <summary>
        /// Finds every child control, saves the original colors and areas, hooks the button, grid,
        /// world, command and scene events, and queues the scene-window setup. Must run before any
        /// selection arrives.
        /// </summary>
        public void Init(WindowBase window, IBuildBuyModel buildBuyModel, uint controlIdStart)
        {
            // mbIsBlueprint is still false at this point, so this sets the non-blueprint pitch,
            // yaw and zoom defaults.
            SetDefaultCameraValues();
            mBuildBuyModel = buildBuyModel;
            mControlIDStart = controlIdStart;
            mDragging = false;
            mbNoCharge = mBuildBuyModel.NoCharge();
            mObjectGuid = ObjectGuid.InvalidObjectGuid;
            mTargetProduct = null;
            mTargetPreset = null;
            mObjectProductKey = ResourceKey.kInvalidResourceKey;

            // Searches the whole subtree of the passed window for the panel root.
            mCatalogPreviewWindow = window.GetChildByID(mControlIDStart, true);
            if (mCatalogPreviewWindow != null)
            {
                // Kept as the reference for horizontal placement and for later Offset shifts.
                mBaseWindowArea = mCatalogPreviewWindow.Area;
                mCatalogPreviewWindow.Visible = false;

                mObjectThumbnailWindow = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.ObjectThumbnail, true) as BabyMakerSceneWindow;
                mObjectThumbnailStaticWindow = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.ObjectThumbnailStatic, true) as Window;
                mObjectThumbnailWindowHider = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.PreviewThumbHider, true);
                // The scene window is set up in a simulator task so InitScene and the first
                // framing run after Init returns.
                if (mSetupSceneWindowTask == null)
                {
                    mSetupSceneWindowTask = new OneShotFunctionTask(SetupSceneWindow);
                    Simulator.AddObject(mSetupSceneWindowTask);
                }

                mObjectThumbnailWindowBase = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.ObjectThumbnailBase, true) as Window;
                // Two copies of the same area: one is the default restored for non-blueprints, the
                // other is the base rectangle.
                mDefaultThumbnailWindowBaseArea = mObjectThumbnailWindowBase.Area;
                mBaseThumbnailWindowArea = mObjectThumbnailWindowBase.Area;

                mTitleText = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.TitleText, true) as Text;
                if (mTitleText != null)
                {
                    mDefaultTitleTextColor = mTitleText.TextColor;
                }

                mMoneyText = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.MoneyText, true) as Text;
                if (mMoneyText != null)
                {
                    mMoneyTextOriginalPos = mMoneyText.Position;
                    mDefaultMoneyTextColor = mMoneyText.TextColor;
                }
                // Fixed color for the title and money line when the player cannot afford the item.
                mCantAffordTextColor = new SPColor(0xFFFF0000);

                mDescriptionText = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.DescriptionText, true) as Text;
                mOnSaleTextColor = mDescriptionText.TextColor;
                mDescriptionBackground = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.DescriptionBackground, true) as Window;
                mDescriptionBackgroundOriginalArea = mDescriptionBackground.Area;
                mInfoAreaWindow = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.InfoArea, true) as Window;

                mGridHolder = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.GridHolder, true) as Window;
                mGridPatternHolder = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.GridPatternHolder, true) as Window;
                mGridButtonHolder = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.GridButtonHolder, true) as Window;
                mGridPatternButtonHolder = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.GridPatternButtonHolder, true) as Window;
                // Stored without scrollbar room; AdjustForGridScrollbar works from this rectangle.
                mGridHolderAreaNoScrollbar = mGridHolder.Area;

                mPresetItemGrid = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.PresetItemGrid, true) as ItemGrid;
                if (mPresetItemGrid != null)
                {
                    mPresetItemGrid.ItemClicked += OnPresetsGridClicked;
                }

                mDeleteButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.DeleteButton, true) as Button;
                if (mDeleteButton != null)
                {
                    mDeleteButton.Click += OnDeleteClick;
                }
                // Delete starts disabled; SetCurrentPresetResourceKey or a grid click enables it
                // only for custom presets.
                mDeleteButton.Enabled = false;

                mRandomizeButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.RandomizeButton, true) as Button;
                if (mRandomizeButton != null)
                {
                    mRandomizeButton.Click += OnRandomizeClick;
                }

                mAddToCollectionButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.AddToCollectionButton, true) as Button;
                if (mAddToCollectionButton != null)
                {
                    mAddToCollectionButton.Click += OnAddToCollectionClick;
                }
                mAddToCollectionButton.Enabled = true;

                mAddPatternToCollectionButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.AddPatternToCollectionButton, true) as Button;
                if (mAddPatternToCollectionButton != null)
                {
                    // Both add-to-collection buttons share one handler, which builds the request
                    // from the grid's first cell or the current target.
                    mAddPatternToCollectionButton.Click += OnAddToCollectionClick;
                    mAddPatternToCollectionButton.Enabled = true;
                }

                mBackToSetButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.BackButton, true) as Button;
                if (mBackToSetButton != null)
                {
                    mBackToSetButton.Click += OnBackButtonClicked;
                    // Hidden until SetWorkingObject finds a remembered set and no set on show.
                    mBackToSetButton.Visible = false;
                }

                mShareButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.ShareButton, true) as Button;
                if (mShareButton != null)
                {
                    mShareButton.Click += OnShareClick;
                }
                // Share starts disabled and follows the same custom-preset rule as delete.
                mShareButton.Enabled = false;

                mMoodletHolder = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.MoodletHolder, true) as Window;
                mMoodletEffectText = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.MoodletEffects, true) as Text;
                mMoodletIconDegree = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.MoodletIconDegree, true) as Text;
                mMoodletIconImage = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.MoodletIconImage, true) as Window;
                mMoodletIconImageBase = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.MoodletIconImageBase, true) as Window;

                mFeaturedStoreItemBorder = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.FeaturedContentBorder, true);
                mFeaturedStoreSaleIcon = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.FeaturedContentSaleIcon, true);

                mFeaturedStoreBuyButton = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.FeaturedContentBuyButtonA, true) as Button;
                // Each buy button starts a login-gated purchase when clicked, and swaps its
                // caption for its first child while focused.
                mFeaturedStoreBuyButton.Click += OnBuyButtonClick;
                mFeaturedStoreBuyButton.FocusAcquired += OnBuyButtonFocusAcquired;
                mFeaturedStoreBuyButton.FocusLost += OnBuyButtonFocusLost;

                mFeaturedStoreBuyButton2 = mCatalogPreviewWindow.GetChildByID((uint)ControlIDs.FeaturedContentBuyButtonB, true) as Button;
                mFeaturedStoreBuyButton2.Click += OnBuyButtonClick;
                mFeaturedStoreBuyButton2.FocusAcquired += OnBuyButtonFocusAcquired;
                mFeaturedStoreBuyButton2.FocusLost += OnBuyButtonFocusLost;

                // World hand-tool callbacks drive the panel for placed objects: pickup for placing
                // queues a delayed show, and pickup for destroying or an edit closes the panel.
                World.OnHandToolPickupCallback += this.OnHandToolPickup;
                World.OnHandToolEditCallback += this.OnHandToolEdit;

                // The handler is kept in a field and the command is registered under a fixed name
                // so the async preset export can report back; Dispose unregisters it.
                mPresetExportCompleteHandler = new CommandHandler(OnPresetExportComplete);
                CommandSystem.RegisterCommand(kPresetExportDoneCheat, "Notifies UI that async export has completed", mPresetExportCompleteHandler);

                // Clicking in the world closes store and set previews, while the world getting
                // focus closes ordinary previews.
                SceneMgrWindow sceneMgrWin = UIManager.GetSceneWindow();
                sceneMgrWin.FocusAcquired += OnNavigationFocusAcquired;
                sceneMgrWin.MouseDown += OnSceneWindowMouseDown;
            }

            // These hooks sit outside the panel null check, so Init expects the scene window
            // control to exist.
            SceneWindow.TriggerDown += OnTriggerDown;
            SceneWindow.Tick += OnTick;
            // The turntable starts in the counter-clockwise state, so non-blueprint previews turn
            // on each tick until a trigger stops them.
            mCameraEvent = (uint)PreviewTriggers.RotatePreviewObjectCCW;

            // Looked up under the root window, not the panel, then hidden and sent behind its
            // siblings until a layout pass sizes and shows it.
            mMouseTrapWindow = window.GetChildByID((uint)ControlIDs.MouseTrap, true);
            mMouseTrapWindow.Visible = false;
            mMouseTrapWindow.MoveToBack();
        }

        /// <summary>
        /// Defers the return to the remembered set to a simulator task; does nothing when no set is
        /// remembered.
        /// </summary>
        private void OnBackButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mLastSetItem != null)
            {
                Simulator.AddObject(new OneShotFunctionTask(BackToSet));
            }
        }

        /// <summary>
        /// Cancels the user tool, turns scene forwarding back on and clears the current target,
        /// then shows the remembered set again.
        /// </summary>
        private void BackToSet()
        {
            if (mLastSetItem != null)
            {
                mbProductChangeInProgress = true;
                // Cancels whatever build or buy tool is active, so the object picked from the set
                // is no longer held.
                UserToolUtils.UserToolGeneric((uint)UserToolUtils.UserToolType.CancelUserTool, new ResourceKey(0, 0, 0));
                UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
                // ClearTargetPreset nulls mCollectionItem, so the call below changes nothing in
                // SetCollectionSetItem and only restarts the delayed show; the next two steps put
                // the set back directly and queue the rebuild.
                ClearTargetPreset();
                OnCollectionSetItem(mCollectionItem, mStoreWindow);
                mCollectionItem = mLastSetItem;
                if (mSetWorkingObjectTask == null)
                {
                    mSetWorkingObjectTask = new OneShotFunctionTask(SetWorkingObject);
                    Simulator.AddObject(mSetWorkingObjectTask);
                }
            }
        }

        // Preview Object State
        void SetObject(ObjectGuid objectGuid)
        {
            // Any temporary randomized preset belongs to the old target, so it is deleted first.
            ClearRandomPreset();
            // Picking the same object again only resumes forwarding with a final mouse-up when the
            // user changed the pattern; no rebuild is queued.
            if (objectGuid != mTargetObjectGuid)
            {
                mTargetObjectGuid = objectGuid;
                // A valid object replaces a store or set preview. Clearing with InvalidObjectGuid
                // keeps them, so a store or set preview survives DelayedShow calling SetObject
                // with no pending object.
                if (mTargetObjectGuid != ObjectGuid.InvalidObjectGuid)
                {
                    mStoreItem = null;
                    mCollectionItem = null;
                }
                if (mSetWorkingObjectTask == null)
                {
                    mSetWorkingObjectTask = new OneShotFunctionTask(SetWorkingObject);
                    Simulator.AddObject(mSetWorkingObjectTask);
                }
                // A valid object ends any product change started by BackToSet.
                if (objectGuid != ObjectGuid.InvalidObjectGuid)
                {
                    mbProductChangeInProgress = false;
                }
            }
            else
            {
                ResumeForwarding(true);
            }
        }

        // Preview Object State
        void SetProduct(BuildBuyProduct product, BuildController.ItemState itemState)
        {
            // Store and set previews are dropped even when the same product is chosen again; the
            // rebuild is queued only when the product reference changes.
            ClearRandomPreset();
            mStoreItem = null;
            mCollectionItem = null;
            if (mTargetProduct != product)
            {
                mTargetProduct = product;
                mItemState = itemState;
                if (mSetWorkingProductTask == null)
                {
                    mSetWorkingProductTask = new OneShotFunctionTask(SetWorkingProduct);
                    Simulator.AddObject(mSetWorkingProductTask);
                }
            }
        }

        // Preview Object State
        void SetPreset(BuildBuyPreset preset, BuildController.ItemState itemState)
        {
            // Clears every object field so the rebuild describes the preset's product and no
            // placed object.
            ClearRandomPreset();
            mbPatternDirty = false;
            mStoreItem = null;
            mCollectionItem = null;
            mObjectGuid = ObjectGuid.InvalidObjectGuid;
            mObjectProductKey = ResourceKey.kInvalidResourceKey;
            mTargetObjectGuid = ObjectGuid.InvalidObjectGuid;
            if (mTargetPreset != preset)
            {
                mTargetPreset = preset;
                mItemState = itemState;
                // A pending object rebuild is killed so it cannot run after this and show an
                // object again.
                KillTimerTask(ref mSetWorkingObjectTask);
                if (mSetWorkingProductTask == null)
                {
                    mSetWorkingProductTask = new OneShotFunctionTask(SetWorkingProduct);
                    Simulator.AddObject(mSetWorkingProductTask);
                }
            }
        }

        /// <summary>
        /// The click event is sent and a rebuild queued only when a different store item is chosen;
        /// the pending hand-tool object is dropped so DelayedShow will not replace the store
        /// preview.
        /// </summary>
        void SetStoreItem(IFeaturedStoreItem storeItem, WindowBase win)
        {
            if (mStoreItem != storeItem)
            {
                //post call
                Responder.Instance.SendFeaturedItemClickedEvent(storeItem);
                mStoreItem = storeItem;
                mStoreWindow = win;
                mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;
                if (mSetWorkingObjectTask == null)
                {
                    mSetWorkingObjectTask = new OneShotFunctionTask(SetWorkingObject);
                    Simulator.AddObject(mSetWorkingObjectTask);
                }
            }
        }

        /// <summary>
        /// Same pattern as SetStoreItem for collection sets, without the click event.
        /// </summary>
        void SetCollectionSetItem(IBBCollectionData collectionItem, WindowBase win)
        {
            if (mCollectionItem != collectionItem)
            {
                mCollectionItem = collectionItem;
                mStoreWindow = win;
                mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;
                if (mSetWorkingObjectTask == null)
                {
                    mSetWorkingObjectTask = new OneShotFunctionTask(SetWorkingObject);
                    Simulator.AddObject(mSetWorkingObjectTask);
                }
            }
        }

        /// <summary>
        /// Drops the target preset and any store or set preview but leaves the target product and
        /// object alone.
        /// </summary>
        public void ClearTargetPreset()
        {
            mTargetPreset = null;
            mStoreItem = null;
            mCollectionItem = null;
        }

        /// <summary>
        /// Also drops store and set previews, so the object rebuild that loads this preset
        /// describes the object alone.
        /// </summary>
        public void SetPresetToLoad(BuildBuyPreset preset)
        {
            mStoreItem = null;
            mCollectionItem = null;
            mPresetToLoad = preset;
        }

        /// <summary>
        /// Task body that fills the panel for a catalog product or preset that has no placed
        /// object: title, price, description, static thumbnail and preset grid, then a vertical
        /// layout pass. Moodlets are hidden, and nothing is done when both targets are null.
        /// </summary>
        void SetWorkingProduct()
        {
            // Nulled first so a new SetProduct or SetPreset can queue another run.
            mSetWorkingProductTask = null;

            // The blueprint flag must be set before SetDefaultCameraValues, which chooses top-down
            // angles for blueprints.
            mbIsBlueprint = (mTargetProduct != null && mTargetProduct.IsBlueprint);
            SetDefaultCameraValues();
            ClearRandomPreset();
            if (mCatalogPreviewWindow != null)
            {
                if (mTargetProduct != null || mTargetPreset != null)
                {
                    // Moves the panel left so its right edge sits no more than 150 pixels past the
                    // catalog window's right edge. Example: base left 700, width 400, catalog
                    // right edge at 900 in the panel's parent gives 900 - 400 + 150 = 650, so x
                    // becomes 650.
                    float x = mBaseWindowArea.TopLeft.x;
                    WindowBase catalogWin = BuildController.GetCurrentCatalogWindow();
                    //shift left
                    if (catalogWin != null)
                    {
                        Vector2 catalogWinBottomRightCorner = catalogWin.WindowToScreen(catalogWin.Area.BottomRight);
                        Vector2 previewWinBottomRightCornerRelative = mCatalogPreviewWindow.Parent.ScreenToWindow(catalogWinBottomRightCorner);
                        float shiftedCornerX = previewWinBottomRightCornerRelative.x - mBaseWindowArea.Width + 150;
                        x = Math.Min(x, shiftedCornerX);
                    }

                    mCatalogPreviewWindow.Position = new Vector2(x, mCatalogPreviewWindow.Position.y);

                    // True shows the product's own data, false shows the data of the preset's
                    // product.
                    bool bProduct = (mTargetProduct != null ? true : false);

                    // Products and presets have no featured-store chrome, so both buy buttons and
                    // the border are hidden.
                    mFeaturedStoreBuyButton.Visible = false;
                    mFeaturedStoreBuyButton2.Visible = false;
                    mFeaturedStoreItemBorder.Visible = false;

                    // With zero cost or no-charge play, mbCanAfford keeps its previous value.
                    if (mCost != 0 && !mbNoCharge)
                    {
                        int availableFunds = Responder.Instance.BuyModel.AvailableFunds;
                        mbCanAfford = (mCost <= availableFunds);
                    }

                    if (mTitleText != null)
                    {
                        // No-charge play also keeps the default title color even when the funds
                        // check failed earlier.
                        if (mbCanAfford || mbNoCharge)
                        {
                            mTitleText.TextColor = mDefaultTitleTextColor;
                        }
                        else
                        {
                            mTitleText.TextColor = mCantAffordTextColor;
                        }
                        string newString = bProduct ? mTargetProduct.CatalogName : mTargetPreset.Product.CatalogName;
                        // Fills tokens in the catalog name before it is shown.
                        newString = Responder.Instance.LocalizationModel.FillInTokens(false, newString);
                        mTitleText.Caption = newString;
                        mTitleText.AutoSize();
                    }

                    if (mMoneyText != null)
                    {
                        // The money color takes the sale color only for an unaffordable store
                        // item; otherwise unaffordable items get the can't-afford color.
                        if (mbCanAfford)
                        {
                            mMoneyText.TextColor = mDefaultMoneyTextColor;
                        }
                        else if (mStoreItem != null)
                        {
                            mMoneyText.TextColor = mOnSaleTextColor;
                        }
                        else
                        {
                            mMoneyText.TextColor = mCantAffordTextColor;
                        }
                        mMoneyText.Caption = EAText.GetMoneyString(mCost);
                    }

                    if (mDescriptionText != null)
                    {
                        string newString = bProduct ? mTargetProduct.Description : mTargetPreset.Product.Description;
                        mDescriptionText.Caption = newString;
                        mDescriptionText.AutoSize();
                        // The description background is hidden for empty text.
                        mDescriptionBackground.Visible = !string.IsNullOrEmpty(newString);
                    }

                    if (mObjectThumbnailStaticWindow != null)
                    {
                        mObjectThumbnailStaticWindow.Visible = true;
                        Window win = mObjectThumbnailStaticWindow.GetChildByIndex(0) as Window;
                        ImageDrawable drawable = win.Drawable as ImageDrawable;
                        // Foundations, stairs, decks and roofs use the medium thumbnail; other
                        // products use the large one. Presets use the large thumbnail of their
                        // thumbnail key.
                        if (bProduct)
                        {
                            ThumbnailSize size = ThumbnailSize.Large;
                            switch (mItemState)
                            {
                                case BuildController.ItemState.Foundation:
                                case BuildController.ItemState.Stairs:
                                case BuildController.ItemState.Deck:
                                case BuildController.ItemState.Roof:
                                    size = ThumbnailSize.Medium;
                                    break;
                            } 
                            drawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(mTargetProduct.ProductResourceKey, size));
                        }
                        else
                        {
                            drawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(mTargetPreset.KeyForThumbnail, ThumbnailSize.Large));
                        }
                        win.Invalidate();
                    }

                    // Moodlet icon and effect text are cleared and hidden, since this path has no
                    // moodlet data.
                    if (mMoodletIconDegree != null)
                    {
                        mMoodletIconDegree.Caption = "";
                        mMoodletIconImageBase.Visible = false;
                        mMoodletIconImage.IgnoreMouse = true;
                        mMoodletIconImage.TooltipText = "";
                    }

                    if (mMoodletEffectText != null)
                    {
                        mMoodletEffectText.Caption = " ";
                        mMoodletEffectText.AutoSize();
                        mMoodletHolder.Visible = false;
                    }

                    // Both grids start hidden; the branch below shows the one that fits.
                    mGridHolder.Visible = false;
                    if (mGridPatternHolder != null)
                    {
                        mGridPatternHolder.Visible = false;
                    }

                    mTitleText.AutoSize();
                    mMoneyText.AutoSize();
                    mDescriptionText.AutoSize();

                    mMoneyText.Position = new Vector2(mMoneyText.Position.x, mTitleText.Area.BottomRight.y + 10);
                    mDescriptionBackground.Position = new Vector2(mDescriptionBackground.Position.x, mMoneyText.Area.BottomRight.y + 10);

                    // When the desc text is really big SHRINK the grid or the confetti will fall off the visible area
                    float descBottom = Math.Max(93, mDescriptionBackground.Position.y + mDescriptionText.Area.Height + 10);

                    // Preset grid source: the product's presets, the preset's product presets only
                    // for Fixed pattern types, otherwise an empty grid.
                    if (mTargetProduct != null)
                    {
                        PopulatePresetsGrid(mTargetProduct);
                    }
                    else if (mTargetPreset != null)
                    {
                        BuildBuyProduct product = mTargetPreset.Product;
                        if (product.PatternType == BuildBuyProduct.ePatternType.Fixed)
                        {
                            PopulatePresetsGrid(mTargetPreset.Product);
                        }
                        else
                        {
                            mPresetItemGrid.Clear();
                        }
                    }
                    else
                    {
                        mPresetItemGrid.Clear();
                    }

                    // Specify the scroll bar space in the grid height - only when one is needed. Update the panel height also.
                    if (mPresetItemGrid.Count != 0)
                    {
                        // Example: 4 visible columns by 2 visible rows gives 8 cells, so 9 presets
                        // need a scrollbar and 8 do not.
                        mGridHolder.Visible = true;
                        bool scrollbarNeeded = (mPresetItemGrid.VisibleColumns * mPresetItemGrid.VisibleRows) < mPresetItemGrid.Count;

                        // The description background is stretched to descBottom, which is at least
                        // 93, so the grid starts no higher than 103.
                        Rect rct = mDescriptionBackground.Area;
                        rct.BottomRight = new Vector2(rct.BottomRight.x, descBottom);
                        mDescriptionBackground.Area = rct;

                        mGridHolder.Position = new Vector2(mGridHolder.Position.x, mDescriptionBackground.Area.BottomRight.y + 10);

                        rct = mGridButtonHolder.Area;
                        // The grid's button backdrop grows by the scrollbar height when a
                        // scrollbar is needed.
                        rct.Height = mGridHolder.Area.Height + (scrollbarNeeded ? kScrollbarOffset : 0f);
                        mGridButtonHolder.Area = rct;

                        // Example: grid bottom at 200 with a scrollbar gives 200 + 25 + 20 = 245,
                        // so the panel gets height 245 and top mOffset.y - 5 - 245, which puts its
                        // bottom at mOffset.y - 5.
                        float bottomOffset = mGridHolder.Area.BottomRight.y + 25f + (scrollbarNeeded ? kScrollbarOffset : 0f);
                        rct = mCatalogPreviewWindow.Area;
                        rct.TopLeft = new Vector2(rct.TopLeft.x, (-1f * 5f) + this.mOffset.y - bottomOffset); // -5 is main window bottom padding
                        rct.Height = bottomOffset;
                        mCatalogPreviewWindow.Area = rct;

                        rct = mMouseTrapWindow.Area;
                        // The mouse trap's right edge follows the panel's right edge so it covers
                        // the panel's width.
                        rct.BottomRight = new Vector2(mCatalogPreviewWindow.Area.BottomRight.x, rct.BottomRight.y);
                        mMouseTrapWindow.Area = rct;
                        mMouseTrapWindow.Visible = true;

                    }
                    else
                    {
                        // With no presets, the pattern area is shown instead of the grid, and the
                        // description is at least as tall as the thumbnail base.
                        if (mGridPatternHolder != null)
                        {
                            mGridPatternHolder.Visible = true;
                        }

                        descBottom = Math.Max(descBottom, mObjectThumbnailWindowBase.Area.BottomRight.y);
                        Rect rct = mDescriptionBackground.Area;
                        rct.BottomRight = new Vector2(rct.BottomRight.x, descBottom);
                        mDescriptionBackground.Area = rct;

                        if (mGridPatternHolder != null)
                        {
                            mGridPatternHolder.Position = new Vector2(mGridPatternHolder.Position.x, mDescriptionBackground.Area.BottomRight.y + 10);
                            rct = mGridPatternButtonHolder.Area;
                            rct.Height = mGridPatternHolder.Area.Height;
                            mGridPatternButtonHolder.Area = rct;
                        }
                        // Without a pattern area the panel ends 25 pixels under the description.
                        float bottomOffset = (mGridPatternHolder != null ? mGridPatternHolder.Area.BottomRight.y : mDescriptionBackground.Area.BottomRight.y) + 25f;
                        rct = mCatalogPreviewWindow.Area;
                        rct.TopLeft = new Vector2(rct.TopLeft.x, (-1f * 5f) + this.mOffset.y - bottomOffset); // -5 is main window bottom padding
                        rct.Height = bottomOffset;
                        mCatalogPreviewWindow.Area = rct;

                        rct = mMouseTrapWindow.Area;
                        rct.BottomRight = new Vector2(mCatalogPreviewWindow.Area.BottomRight.x, rct.BottomRight.y);
                        mMouseTrapWindow.Area = rct;
                        mMouseTrapWindow.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Task body that switches the panel to mTargetObjectGuid or to a store or set preview. It
        /// saves the old object's design, tears down the old preview, sets blueprint sizing,
        /// refreshes every text, moodlet and grid widget, lays the panel out and queues
        /// SetupApplyPresetTask.
        /// </summary>
        private void SetWorkingObject()
        {
            // Nulled before the flush below, so FlushAllTimerTasks does not call this method
            // again.
            mSetWorkingObjectTask = null;
            ObjectGuid oldObjectGuid = mObjectGuid;
            // The previous affordability decides below whether the active tool must be cancelled.
            bool bWasCanAfford = mbCanAfford;
            // Runs any other queued task now, so nothing queued for the old object runs after the
            // switch.
            FlushAllTimerTasks();

            // If recustomizing an existing object and another has been selected, we'd better save out its design preset
            if (mObjectGuid != ObjectGuid.InvalidObjectGuid && ObjectDesigner.OriginalObject == mObjectGuid)
            {
                // Writes the design edited for the old object back before it is replaced.
                ApplyActivePresetToObject();
            }

            // Clear forwarding, so we lose any user tool register events for removing the object
            ResumeForwarding(true);

            ClearRandomPreset();
            if (mCatalogPreviewWindow != null)
            {
                // The old preview object is removed from the scene before the new one is chosen.
                if (mPreviewObject.IsValid)
                {
                    SceneWindow.RemoveObject(mPreviewObject);
                    mPreviewObject = ObjectGuid.InvalidObjectGuid;
                }

                if (mObjectGuid != ObjectGuid.InvalidObjectGuid)
                {
                    // The object has likely been destroyed, so we want to clear
                    // the designer state before we start up new stuff.
                    ObjectDesigner.SetObject(ObjectGuid.InvalidObjectGuid);
                    mObjectGuid = ObjectGuid.InvalidObjectGuid;
                }
            }

            // The requested object becomes the shown object even when it is InvalidObjectGuid,
            // which is how store and set previews run with no object.
            mObjectGuid = mTargetObjectGuid;
            mbCanAfford = true;

            // Blueprint state comes from the new object's product and must be known before the
            // camera defaults are chosen.
            BuildBuyProduct product = mBuildBuyModel.GetObjectProduct(mObjectGuid);
            mbIsBlueprint = (product != null && product.IsBlueprint);
            SetDefaultCameraValues();
            // Moving from an unaffordable object to no object cancels the user tool.
            if (!bWasCanAfford && oldObjectGuid != ObjectGuid.InvalidObjectGuid && mObjectGuid == ObjectGuid.InvalidObjectGuid)
            {
                UserToolUtils.UserToolGeneric((uint)UserToolUtils.UserToolType.CancelUserTool, new ResourceKey(0, 0, 0));
            }

            // Default preset data is reset here and filled again by PopulatePresetsGrid below.
            mDefaultPreset = null;
            mDefaultPresetId = uint.MaxValue;
            mCurrentPresetString = null;
            if (mObjectGuid != ObjectGuid.InvalidObjectGuid)
            {
                mObjectProductKey = mBuildBuyModel.GetObjectProductKey(mObjectGuid);
                if (mPresetToLoad != null)
                {
                    // Example: a preset with ID 5 ORs 5 into the product key's GroupId, so the
                    // following SetCurrentPresetResourceKey points at that preset. The preset is
                    // then dropped so it loads only once.
                    mObjectProductKey.GroupId |= mPresetToLoad.ID;
                    mPresetToLoad = null;
                }
                if(mbIsBlueprint)
                {
                    Vector2 min, max;
                    sbyte level;

                    // Blueprint thumbnails use the footprint's aspect ratio.
                    World.ObjectGetFootprintExtents(mObjectGuid, 0, out min, out max, out level);
                    Vector2 footprint = max - min;   //it's just a height
                    Rect wArea = mDefaultThumbnailWindowBaseArea;
                    // Example: footprint 10 by 5 and base width 200 give height round(5 / 10 *
                    // 200) = 100.
                    wArea.Height = (float)Math.Round(Math.Abs(footprint.y / footprint.x * wArea.Width));//if you don't round, it causes blurring
                    mObjectThumbnailWindowBase.Area = wArea;

                    // The scene window is reset to a 1-by-1 rectangle and centred; OnThumbTick
                    // sizes it properly a few ticks later while the hider covers it.
                    Rect area = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                    mObjectThumbnailWindow.Area = area;

                    mObjectThumbnailWindow.CenterInParent();

                    // Zoom grows 0.03 per unit of the larger footprint side beyond 5. Example:
                    // sides 10 and 5 give 0.8 + (10 - 5) * 0.03 = 0.95.
                    mZoom = 0.8f;
                    float blueprintDim = Math.Max(Math.Abs(footprint.y), Math.Abs(footprint.x));
                    if (blueprintDim > 5)
                    {
                        mZoom += (blueprintDim - 5) * (0.03f);
                    }

                    if (mObjectThumbnailWindowHider != null)
                    {
                        mObjectThumbnailWindowHider.Visible = true;
                        // Removed before adding so OnThumbTick is attached once even when this
                        // runs repeatedly.
                        mObjectThumbnailWindow.Tick -= OnThumbTick;
                        mObjectThumbnailWindow.Tick += OnThumbTick;
                    }
                }
                else
                {
                    mObjectThumbnailWindowBase.Area = mDefaultThumbnailWindowBaseArea;
                }
            }
            else
            {
                mObjectThumbnailWindowBase.Area = mDefaultThumbnailWindowBaseArea;
                mObjectProductKey = ResourceKey.kInvalidResourceKey;
            }

            // The product key itself is never deletable, so this disables delete and share until a
            // custom preset is chosen.
            SetCurrentPresetResourceKey(mObjectProductKey);

            if (mCatalogPreviewWindow != null)
            {
                // Nothing is drawn when there is no object, store item or set.
                if (mObjectGuid != ObjectGuid.InvalidObjectGuid || mStoreItem != null || mCollectionItem != null)
                {
                    float x = mBaseWindowArea.TopLeft.x;
                    WindowBase catalogWin = BuildController.GetCurrentCatalogWindow();
                    //shift left
                    if (catalogWin != null)
                    {
                        Vector2 catalogWinBottomRightCorner = catalogWin.WindowToScreen(catalogWin.Area.BottomRight);
                        Vector2 previewWinBottomRightCornerRelative = mCatalogPreviewWindow.Parent.ScreenToWindow(catalogWinBottomRightCorner);
                        float shiftedCornerX = previewWinBottomRightCornerRelative.x - mBaseWindowArea.Width + 150;
                        x = Math.Min(x, shiftedCornerX);
                    }

                    mCatalogPreviewWindow.Position = new Vector2(x, mCatalogPreviewWindow.Position.y);

                    // Only plain objects are checked against funds; store and set previews keep
                    // mbCanAfford true.
                    if (mCost != 0 && !mbNoCharge && mStoreItem == null && mCollectionItem == null)
                    {
                        int availableFunds = Responder.Instance.BuyModel.AvailableFunds;
                        mbCanAfford = (mCost <= availableFunds);
                    }
                    // Blueprints cannot be added to collections.
                    mAddToCollectionButton.Visible = !mbIsBlueprint;
                    mAddPatternToCollectionButton.Visible = !mbIsBlueprint;

                    if (mStoreItem != null)
                    {
                        mFeaturedStoreBuyButton.Visible = true;
                        string priceString = mStoreItem.PriceString;
                        mFeaturedStoreBuyButton.Caption = priceString;
                        //check if disabled
                        WindowBase disabledWin = mStoreWindow != null ? mStoreWindow.GetChildByID(49, true) : null;
                        // The price is kept in the first child's Tag so OnBuyButtonFocusLost can
                        // restore the caption.
                        WindowBase buyWin = mFeaturedStoreBuyButton.GetChildByIndex(0);
                        buyWin.Tag = priceString;
                        buyWin.Visible = false;

                        // Store items hide the grid's button backdrop and disable randomize and
                        // add-to-collection.
                        mGridButtonHolder.Visible = false;

                        if (disabledWin != null)
                        {
                            mFeaturedStoreBuyButton.Enabled = !disabledWin.Visible;
                            mFeaturedStoreBuyButton2.Enabled = !disabledWin.Visible;
                        }
                        else
                        {
                            mFeaturedStoreBuyButton.Enabled = true;
                            mFeaturedStoreBuyButton2.Enabled = true;
                        }

                        mFeaturedStoreBuyButton2.Visible = true;
                        mFeaturedStoreBuyButton2.Caption = priceString;
                        buyWin = mFeaturedStoreBuyButton2.GetChildByIndex(0);
                        buyWin.Tag = priceString;
                        buyWin.Visible = false;
                        mFeaturedStoreItemBorder.Visible = true;
                        mFeaturedStoreSaleIcon.Visible = mStoreItem.IsSale;

                        mRandomizeButton.Enabled = false;
                        mAddToCollectionButton.Enabled = false;
                        mAddPatternToCollectionButton.Visible = false;
                    }
                    else
                    {
                        mFeaturedStoreBuyButton.Visible = false;
                        mFeaturedStoreBuyButton2.Visible = false;
                        mFeaturedStoreItemBorder.Visible = false;
                        mGridButtonHolder.Visible = true;
                    }


                    // The static image shows the store thumbnail or the set icon; for a plain
                    // object it is hidden and the 3D scene view is used.
                    if (mObjectThumbnailStaticWindow != null)
                    {
                        if (mStoreItem != null)
                        {
                            mObjectThumbnailStaticWindow.Visible = true;
                            Window win = mObjectThumbnailStaticWindow.GetChildByIndex(0) as Window;
                            ImageDrawable drawable = win.Drawable as ImageDrawable;
                            drawable.Image = UIUtils.GetUIImageFromThumbnailKey(mStoreItem.ThumbKey);
                            win.Invalidate();
                        }
                        else if (mCollectionItem != null)
                        {
                            mObjectThumbnailStaticWindow.Visible = true;
                            Window win = mObjectThumbnailStaticWindow.GetChildByIndex(0) as Window;
                            if (win != null)
                            {
                                win.SetImage(mCollectionItem.IconKey);
                            }
                        }
                        else
                        {
                            mObjectThumbnailStaticWindow.Visible = false;
                        }
                    }

                    if (mTitleText != null)
                    {
                        if (mbCanAfford || mbNoCharge)
                        {
                            mTitleText.TextColor = mDefaultTitleTextColor;
                        }
                        else
                        {
                            mTitleText.TextColor = mCantAffordTextColor;
                        }

                        if (mStoreItem != null)
                        {
                            mTitleText.Caption = mStoreItem.Name;
                        }
                        else if (mCollectionItem != null)
                        {
                            mTitleText.Caption = mCollectionItem.CollectionName;
                        }
                        else
                        {
                            string title = mBuildBuyModel.GetObjectCatalogName(mObjectGuid);
                            mTitleText.Caption = title;
                        }
                    }

                    if (mDescriptionText != null)
                    {
                        if (mStoreItem != null)
                        {
                            mDescriptionText.Caption = mStoreItem.Description;
                        }
                        else if (mCollectionItem != null)
                        {
                            mDescriptionText.Caption = mCollectionItem.CollectionDesc;
                        }
                        else
                        {
                            string desc = mBuildBuyModel.GetObjectDescription(mObjectGuid);
                            mDescriptionText.Caption = desc;
                        }
                        mDescriptionText.AutoSize();
                        mDescriptionBackground.Visible = !string.IsNullOrEmpty(mDescriptionText.Caption);
                        // The background is reset to its original size before the layout below
                        // stretches it.
                        mDescriptionBackground.Area = mDescriptionBackgroundOriginalArea;
                    }

                    if (mMoneyText != null)
                    {
                        // Store items always use the sale color; other items use the default color
                        // when affordable and the can't-afford color otherwise.
                        if (mbCanAfford && mStoreItem == null)
                        {
                            mMoneyText.TextColor = mDefaultMoneyTextColor;
                        }
                        else if (mStoreItem != null)
                        {
                            mMoneyText.TextColor = mOnSaleTextColor;
                        }
                        else
                        {
                            mMoneyText.TextColor = mCantAffordTextColor;
                        }
                        if (mStoreItem != null)
                        {
                            // Store items show sale text in place of a price, and sets show no
                            // price line.
                            mMoneyText.Caption = mStoreItem.SaleInfo;
                        }
                        else if (mCollectionItem != null)
                        {
                            mMoneyText.Caption = "";
                        }
                        else
                        {
                            mMoneyText.Caption = EAText.GetMoneyString(mCost);
                        }
                        mMoneyText.Position = mMoneyTextOriginalPos;
                    }

                    if (mMoodletIconDegree != null)
                    {
                        // Sets provide no moodlet icon, so the icon is cleared for them.
                        uint polarity = 0;
                        uint degree = 0;
                        bool result = false;

                        if (mStoreItem != null)
                        {
                            result = mStoreItem.GetMoodletIconInfo(ref polarity, ref degree);
                        }
                        else if (mCollectionItem != null)
                        {
                            //don't support just yet
                            result = false;
                        }
                        else
                        {
                            result = mBuildBuyModel.GetMoodletIconInfo(mObjectGuid, ref polarity, ref degree);
                        }

                        // A polarity of 0 means no moodlet icon. Degrees 1 to 3 become "+", "++"
                        // and "+++", and other degrees show no marks.
                        if (result && polarity > 0)
                        {
                            string moodletDegree = "";
                            switch (degree)
                            {
                                case 1: moodletDegree = "+"; break;
                                case 2: moodletDegree = "++"; break;
                                case 3: moodletDegree = "+++"; break;
                            }
                            mMoodletIconDegree.Caption = moodletDegree;

                            string moodletDescription = "";
                            ResourceKey imageKey;
                            // The icon is shown only when the model has data for this polarity,
                            // and the tooltip is set only for a non-empty description.
                            if (mBuildBuyModel.MoodletIconData(polarity, out moodletDescription, out imageKey))
                            {
                                mMoodletIconImageBase.Visible = true;
                                ImageDrawable moodletIconImageDrawable = mMoodletIconImage.Drawable as ImageDrawable;
                                if (moodletIconImageDrawable != null)
                                {
                                    moodletIconImageDrawable.Image = UIManager.LoadUIImage(imageKey);
                                    mMoodletIconImage.Invalidate();
                                }

                                if (!string.IsNullOrEmpty(moodletDescription))
                                {
                                    mMoodletIconImage.IgnoreMouse = false;
                                    mMoodletIconImage.TooltipText = moodletDescription;
                                }
                            }
                        }
                        else
                        {
                            mMoodletIconDegree.Caption = "";
                            mMoodletIconImageBase.Visible = false;
                            mMoodletIconImage.IgnoreMouse = true;
                            mMoodletIconImage.TooltipText = "";
                        }
                    }

                    if (mMoodletEffectText != null)
                    {
                        uint[] moodlets = null;
                        // Effect text comes from the store item or the object; sets get none.
                        if (mStoreItem != null)
                        {
                            moodlets = mStoreItem.GetMoodletEffectTextIds();
                        }
                        else if (mCollectionItem != null)
                        {
                            //just don't support yet
                            moodlets = null;
                        }
                        else
                        {
                            moodlets = mBuildBuyModel.GetMoodletEffectTextIds(mObjectGuid);
                        }

                        string moodletsDescription = "";

                        if (moodlets != null && moodlets.Length > 0)
                        {
                            uint[] moodletValues = null;
                            if (mStoreItem != null)
                            {
                                moodletValues = mStoreItem.GetMoodletEffectTextValues();
                            }
                            else
                            {
                                moodletValues = mBuildBuyModel.GetMoodletEffectTextValues(mObjectGuid);
                            }

                            // Names and values must pair up; when the counts differ the effect
                            // text and holder are left as they were.
                            if (moodlets.Length == moodletValues.Length)
                            {
                                for (uint i = 0; i < moodlets.Length; i++)
                                {
                                    string moodletDescription = "";
                                    mBuildBuyModel.MoodletEffectData(moodlets[i], out moodletDescription);
                                    // Example: values 0, 11 and 3 with effect names A, B and C
                                    // produce "A", "+ B" and "C: 3" on three lines.
                                    if (moodletValues[i] == 0)
                                    {
                                        moodletsDescription += moodletDescription;
                                    }
                                    else if (moodletValues[i] == 11)
                                    {
                                        moodletsDescription += "+ " + moodletDescription;
                                    }
                                    else
                                    {
                                        moodletsDescription += moodletDescription + ": " + moodletValues[i].ToString();
                                    }

                                    // Lines are joined with newlines, with none after the last.
                                    if (i < moodlets.Length - 1)
                                    {
                                        moodletsDescription += "\n";
                                    }
                                }
                               
                                mMoodletEffectText.Caption = moodletsDescription;
                                mMoodletEffectText.AutoSize();
                                mMoodletHolder.Visible = true;
                            }
                        }
                        else
                        {
                            mMoodletEffectText.Caption = " ";
                            mMoodletEffectText.AutoSize();
                            mMoodletHolder.Visible = false;
                        }
                    }

                    if (mBackToSetButton != null)
                    {
                        // The back button shows only while a set is remembered and no set is on
                        // show.
                        mBackToSetButton.Visible = (mLastSetItem != null && mCollectionItem == null);
                    }

                    // The designer must hold the new object before PopulatePresetsGrid reads its
                    // default preset id.
                    ObjectDesigner.SetObject(mObjectGuid);
                    // Grid source: set members for store sets, preset thumbnails for other store
                    // items, presets of the set for collections, otherwise the object's own
                    // presets.
                    if (mStoreItem != null)
                    {
                        if (UserToolUtils.GetFeatureItemProductIsASet(mStoreItem.InstanceID) != 0)
                        {
                            PopulateStoreSetPresetsGrid(mStoreItem);
                        }
                        else
                        {
                            PopulateStoreItemPresetsGrid(mStoreItem);
                        }
                    }
                    else if (mCollectionItem != null)
                    {
                        PopulateCollectionSetObjects(mCollectionItem);
                    }
                    else
                    {
                        PopulatePresetsGrid(mObjectGuid, true);
                    }

                    // Exactly one of the preset grid and the pattern area is visible after this.
                    mGridHolder.Visible = (mPresetItemGrid.Count == 0 ? false : true);
                    if (mGridPatternHolder != null)
                    {
                        mGridPatternHolder.Visible = (mPresetItemGrid.Count == 0 ? true : false);
                    }

                    mTitleText.AutoSize();
                    mMoneyText.AutoSize();
                    mDescriptionText.AutoSize();

                    mMoneyText.Position = new Vector2(mMoneyText.Position.x, mTitleText.Area.BottomRight.y + 10);
                    mDescriptionBackground.Position = new Vector2(mDescriptionBackground.Position.x, mMoneyText.Area.BottomRight.y + 10);

                    // When the desc text is really big SHRINK the grid or the confetti will fall off the visible area
                    float descBottom = Math.Max(93, mDescriptionBackground.Position.y + mDescriptionText.Area.Height + 10);
                    if (mGridHolder.Visible)
                    {
                        bool scrollbarNeeded = (mPresetItemGrid.VisibleColumns * mPresetItemGrid.VisibleRows) < mPresetItemGrid.Count;
                        if (mMoodletHolder.Visible)
                        {
                            // With moodlets, the description reaches at least 117 (or 97 with a
                            // scrollbar) plus the effect text height. Example: text 40 high, no
                            // scrollbar, gives at least 157.
                            float moodletsBottom = (117 - (scrollbarNeeded ? kScrollbarOffset : 0));
                            descBottom = Math.Max(descBottom, moodletsBottom + mMoodletEffectText.Area.Height);
                        }

                        Rect rct = mDescriptionBackground.Area;
                        rct.BottomRight = new Vector2(rct.BottomRight.x, descBottom);
                        mDescriptionBackground.Area = rct;

                        mGridHolder.Position = new Vector2(mGridHolder.Position.x, mDescriptionBackground.Area.BottomRight.y + 10);

                        rct = this.mGridButtonHolder.Area;
                        rct.Height = mGridHolder.Area.Height + (scrollbarNeeded ? kScrollbarOffset : 0f);
                        this.mGridButtonHolder.Area = rct;

                        float bottomOffset = mGridHolder.Area.BottomRight.y + 25f + (scrollbarNeeded ? kScrollbarOffset : 0f);
                        rct = mCatalogPreviewWindow.Area;
                        rct.TopLeft = new Vector2(rct.TopLeft.x, (-1f * 5f) + this.mOffset.y - bottomOffset); // -5 is main window bottom padding
                        rct.Height = bottomOffset;
                        mCatalogPreviewWindow.Area = rct;

                        rct = mMouseTrapWindow.Area;
                        rct.BottomRight = new Vector2(mCatalogPreviewWindow.Area.BottomRight.x, rct.BottomRight.y);
                        mMouseTrapWindow.Area = rct;
                        mMouseTrapWindow.Visible = true;
                    }
                    else
                    {
                        if (mGridPatternHolder != null)
                        {
                            mGridPatternHolder.Visible = true;
                        }

                        // Without a grid the description reaches at least the thumbnail bottom,
                        // and with moodlets at least 193 plus the effect text height.
                        descBottom = Math.Max(descBottom, mObjectThumbnailWindowBase.Area.BottomRight.y);
                        if (mMoodletHolder.Visible)
                        {
                            descBottom = Math.Max(descBottom, 193f + mMoodletEffectText.Area.Height);
                        }

                        Rect rct = mDescriptionBackground.Area;
                        rct.BottomRight = new Vector2(rct.BottomRight.x, descBottom);
                        mDescriptionBackground.Area = rct;

                        if (mGridPatternHolder != null)
                        {
                            mGridPatternHolder.Position = new Vector2(mGridPatternHolder.Position.x, mDescriptionBackground.Area.BottomRight.y + 10);

                            rct = mGridPatternButtonHolder.Area;
                            rct.Height = mGridPatternHolder.Area.Height;
                            mGridPatternButtonHolder.Area = rct;
                        }
                        // Blueprints end the panel 25 pixels under the description even when a
                        // pattern area exists.
                        float bottomOffset = ((mGridPatternHolder != null && !mbIsBlueprint) ? mGridPatternHolder.Area.BottomRight.y : this.mDescriptionBackground.Area.BottomRight.y) + 25f;
                        rct = mCatalogPreviewWindow.Area;
                        rct.TopLeft = new Vector2(rct.TopLeft.x, (-1f * 5f) + this.mOffset.y - bottomOffset); // -5 is main window bottom padding
                        rct.Height = bottomOffset;
                        mCatalogPreviewWindow.Area = rct;

                        rct = mMouseTrapWindow.Area;
                        rct.BottomRight = new Vector2(mCatalogPreviewWindow.Area.BottomRight.x, rct.BottomRight.y);
                        mMouseTrapWindow.Area = rct;
                        mMouseTrapWindow.Visible = true;
                    }

                    // Applying the object's preset to the designer waits for a simulator task.
                    if (mSetupApplyPresetTask == null)
                    {
                        mSetupApplyPresetTask = new OneShotFunctionTask(SetupApplyPresetTask);
                        Simulator.AddObject(mSetupApplyPresetTask);
                    }
                }
            }
            // A product change for a set ends once the set's rebuild is done.
            if (mCollectionItem != null && mbProductChangeInProgress)
            {
                mbProductChangeInProgress = false;
            }
            // Grid clicks, blocked while a set member was being loaded, are accepted again.
            changingToSetObject = false;
        }

        /// <summary>
        /// Shrinks the grid upward to make room for a scrollbar when one is needed, starting from
        /// the stored no-scrollbar area, and moves the panel top by the same amount.
        /// </summary>
        private void AdjustForGridScrollbar()
        {
            bool scrollbarNeeded = (mPresetItemGrid.VisibleColumns * mPresetItemGrid.VisibleRows) < mPresetItemGrid.Count;

            Rect rct = mGridHolderAreaNoScrollbar;
            if (scrollbarNeeded)
            {
                rct.TopLeft = new Vector2(rct.TopLeft.x, rct.TopLeft.y - kScrollbarOffset);
                rct.Height = rct.Height - kScrollbarOffset;
            }

            // Adjust the panel height
            float scrollbarDelta = scrollbarNeeded ? -kScrollbarOffset : kScrollbarOffset;
            Rect area = mCatalogPreviewWindow.Area;
            area.TopLeft = new Vector2(area.TopLeft.x, area.TopLeft.y + scrollbarDelta);
            mCatalogPreviewWindow.Area = area;

            if (scrollbarNeeded != mAdjustedForScrollbar)
            {
               mAdjustedForScrollbar = scrollbarNeeded;
            }
            mGridHolder.Area = rct;
        }

        /// <summary>
        /// Moves the panel top down by 76 while adjust is set, but not below -186.
        /// </summary>
        private void AdjustForHiddenPanels(bool adjust)
        {
            if ((adjust != mAdjustedForHiddenPanels) && adjust == false)
            {
                mAdjustedForScrollbar = false; // We can clobber the scrollbar state, we will be doing a full update after this call, it will be recalculated.
            }

            // Adjust the panel height IF any panels are hidden. Adjust once, don't repeate this because of pref changes.
            if (adjust)
            {
                // Example: top -300 becomes min(-300 + 76, -186) = -224; top -200 becomes
                // min(-124, -186) = -186.
                float yOffsetForHiddenPanels = -76f;
                Rect area = mCatalogPreviewWindow.Area;
                float yLocation = Math.Min(area.TopLeft.y - yOffsetForHiddenPanels, -186);
                area.TopLeft = new Vector2(area.TopLeft.x, yLocation);
                mCatalogPreviewWindow.Area = area;
            }
            mAdjustedForHiddenPanels = adjust;
        }

        /// <summary>
        /// Saves featured-item view counts, kills every queued task, deletes any temporary preset,
        /// then detaches the button, scene, world, command and scene-manager handlers that Init
        /// attached.
        /// </summary>
        public void Dispose()
        {
            UserToolUtils.SaveViewCountStoreFeaturedItem();
            // Tasks are killed before the handlers and fields are released so none runs against a
            // half-torn-down panel.
            KillAllTimerTasks();
            ClearRandomPreset();
            mInfoAreaWindow = null;
            if (mPresetItemGrid != null)
            {
                mPresetItemGrid.ItemClicked -= OnPresetsGridClicked;
            }
            mPresetItemGrid = null;
            if (mDeleteButton != null)
            {
                mDeleteButton.Click -= OnDeleteClick;
            }
            mDeleteButton = null;
            if (mRandomizeButton != null)
            {
                mRandomizeButton.Click -= OnRandomizeClick;
            }
            mRandomizeButton = null;
            if (mAddToCollectionButton != null)
            {
                mAddToCollectionButton.Click -= OnAddToCollectionClick;
            }
            mAddToCollectionButton = null;

            if (mShareButton != null)
            {
                mShareButton.Click -= OnShareClick;
            }
            mShareButton = null;

            if (mBackToSetButton != null)
            {
                mBackToSetButton.Click -= OnBackButtonClicked;
            }

            if (SceneWindow != null)
            {
                if (mPreviewObject.IsValid)
                {
                    SceneWindow.RemoveObject(mPreviewObject);
                    mPreviewObject = ObjectGuid.InvalidObjectGuid;
                }

                SceneWindow.MouseDown -= OnMouseDown;
                SceneWindow.MouseUp -= OnMouseUp;
                SceneWindow.MouseMove -= OnMouseMove;
                SceneWindow.MouseWheel -= OnMouseWheel;
                SceneWindow.FocusLost -= OnMouseOut;
                SceneWindow.Tick -= OnTick;

                // Removes the hook added by SetupSceneWindow.
                SceneWindow.RemoveTriggerHook(mTriggerHookHandle);
            }

            World.OnHandToolPickupCallback -= this.OnHandToolPickup;
            World.OnHandToolEditCallback -= this.OnHandToolEdit;

            CommandSystem.UnregisterCommand(kPresetExportDoneCheat);

            SceneMgrWindow sceneMgrWin = UIManager.GetSceneWindow();
            if (sceneMgrWin != null)
            {
                sceneMgrWin.FocusAcquired -= OnNavigationFocusAcquired;
                sceneMgrWin.MouseDown -= OnSceneWindowMouseDown;
            }
        }

        /// <summary>
        /// Tick handler attached for blueprints. It lets six ticks pass, then on the seventh makes
        /// the scene window a centred square sized to the footprint, detaches itself and hides the
        /// hider.
        /// </summary>
        private void OnThumbTick(WindowBase sender, UIEventArgs args)
        {
            
            if (mDelayThumbCount > 5)
            {
                Vector2 min, max;
                sbyte level;

                World.ObjectGetFootprintExtents(mObjectGuid, 0, out min, out max, out level);
                Vector2 footprint = max - min;   //it's just a height
                Rect wArea = mDefaultThumbnailWindowBaseArea;
                wArea.Height = Math.Abs(footprint.y / footprint.x * wArea.Width);
                Rect area = mObjectThumbnailWindow.Area;
                // Example: base width 200 and footprint 10 by 5 give height 100, so the side is
                // max(100, 200) = 200.
                area.Height = Math.Max(wArea.Height, wArea.Width);
                area.Width = area.Height;
                mObjectThumbnailWindow.Area = area;
                mObjectThumbnailWindow.CenterInParent();

                this.mObjectThumbnailWindow.Tick -= OnThumbTick;
                mObjectThumbnailWindowHider.Visible = false;
                // Reset so the next blueprint waits the full count again.
                mDelayThumbCount = 0;
            }
            else
            {
                mDelayThumbCount++;
            }
        }

        /// <summary>
        /// Task body that deletes the selected custom preset, rebuilds the grid, selects the
        /// nearest remaining cell and replays the click logic.
        /// </summary>
        private void DeleteCustomPreset()
        {
            mDeleteCustomPresetTask = null;

            object search = GetSelectedPresetGridItemTag();
            if (search == null)
            {
                return;
            }

            uint deleteID = 0;
            int oldIndex = mPresetItemGrid.SelectedItem;

            // Catalog presets are deleted from the database. Object presets, which are ResourceKey
            // tags, are only removed from the object.
            BuildBuyPreset customPreset = search as BuildBuyPreset;
            if (customPreset != null)
            {
                // Only custom presets are deleted; other presets return with the grid untouched.
                if (customPreset.ContentCategory != ResourceKeyContentCategory.Custom)
                {
                    return;
                }
                customPreset.Delete();

                WaitForObjectDesigner();
                // Refresh the grid from database, should pull out the custom CAS now
                PopulatePresetsGrid(mTargetProduct);
            }
            else
            {
                // For object presets, permission comes from the current preset key, which
                // SetCurrentPresetResourceKey set when the cell was chosen.
                ResourceKey search2 = (ResourceKey)search;

                // Make sure this is a unique preset and not the original design
                ResourceKeyContentCategory type = GetPresetContentCategory(mPresetResourceKey);
                bool canDelete = (type == ResourceKeyContentCategory.Custom);
                if (!canDelete)
                {
                    return;
                }

                // The preset id is the low 24 bits of the group id; 0 and 0xFFFFFF are not treated
                // as deletable ids, so nothing is removed for them.
                deleteID = search2.GroupId & 0xFFFFFF;
                if (deleteID != 0 && deleteID != 0xFFFFFF)
                {
                    WaitForObjectDesigner();
                    // Only delete this preset from the object - leave it in DB.
                    ObjectDesigner.RemoveDesignPresetById(deleteID);
                    WaitForObjectDesigner();
                    // Refresh the grid from database, should pull out the custom CAS now
                    PopulatePresetsGrid(mObjectGuid, false);
                }
            }

            // Example: deleting the last of three cells (index 2) leaves two cells, so index 1 is
            // selected. An empty grid gives -1.
            int newIndex = oldIndex;
            if (newIndex >= mPresetItemGrid.Count)
            {
                newIndex = mPresetItemGrid.Count - 1;
            }

            // Set the Grid to the previously selected locale (may reapply the recustomizables again
            mPresetItemGrid.SelectedItem = newIndex;
            mPresetItemGrid.ShowSelectedItem();
            // Replays the click with a null sender so the new selection is applied as if the user
            // had clicked it.
            OnPresetsGridClicked(null, new ItemGridCellClickEvent());

            WaitForObjectDesigner();
        }

        /// <summary>
        /// Shows the login prompt and runs BuyTask after a successful login.
        /// </summary>
        void OnBuyButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            LoginDialog.PromptIfSuccessCall(BuyTask);
        }

        /// <summary>
        /// Starts the purchase of the featured item. While it runs both buy buttons are disabled
        /// and the store window's child 49 is shown.
        /// </summary>
        void BuyTask()
        {
            WindowBase win = null;
            if (mStoreWindow != null)
            {
                win = mStoreWindow.GetChildByID(49, true);
            }
            if (mStoreItem != null &&
                Responder.Instance.StoreUI.PurchaseFeaturedStoreItem(mStoreItem, null, win, OnFeatureItemPurchaseResult))
            {
                mFeaturedStoreBuyButton.Enabled = false;
                mFeaturedStoreBuyButton2.Enabled = false;
                if (win != null)
                {
                    win.Visible = true;
                }
            }
        }

        /// <summary>
        /// Ignores results for other items. Success closes the panel; failure re-enables the buy
        /// buttons. Sim points are refreshed in every case.
        /// </summary>
        void OnFeatureItemPurchaseResult(ulong instanceID, bool success)
        {
            if (mStoreItem != null &&
                mStoreItem.InstanceID == instanceID)
            {
                if (success)
                {
                    CloseCalatogPreviewAndStopDesigning();
                }
                else
                {
                    mFeaturedStoreBuyButton.Enabled = true;
                    mFeaturedStoreBuyButton2.Enabled = true;
                }
            }
            Responder.Instance.BuyModel.SimPointsChanged();
        }

        /// <summary>
        /// While an enabled buy button has focus, its price caption is hidden and its first child
        /// is shown.
        /// </summary>
        private void OnBuyButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender &&
                    sender.Enabled)
            {
                sender.Caption = string.Empty;
                WindowBase win = sender.GetChildByIndex(0);
                win.Visible = true;
            }
        }

        /// <summary>
        /// Restores the price caption from the first child's Tag, set in SetWorkingObject.
        /// </summary>
        private void OnBuyButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                WindowBase win = sender.GetChildByIndex(0);
                sender.Caption = win.Tag as string;
                win.Visible = false;
            }
        }

        /// <summary>
        /// A second click while a deletion is queued is ignored, sound included.
        /// </summary>
        private void OnDeleteClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mDeleteCustomPresetTask == null)
            {
                Audio.StartSound("ui_style_delete");
                mDeleteCustomPresetTask = new OneShotFunctionTask(DeleteCustomPreset);
                Simulator.AddObject(mDeleteCustomPresetTask);
            }
        }

        /// <summary>
        /// Marks the pattern dirty, then, when the grid has a first cell, clears the selection and
        /// queues the randomizer. An empty grid gets only the sound and the dirty flag.
        /// </summary>
        private void OnRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mbPatternDirty = true;
            Audio.StartSound("ui_cas_randomize_mup");
            object tempTag = mPresetItemGrid.InternalGrid.CellTags[0, 0];
            if (tempTag != null)
            {
                // Make sure the interface is always reflected for the current pattern id
                if (tempTag is ResourceKey)
                {
                    // Object in the scene
                    SetCurrentPresetResourceKey((ResourceKey)tempTag);
                }
                else
                {
                    // Everything else - random pattern or placeholder
                    mShareButton.Enabled = false;
                    mDeleteButton.Enabled = false;
                }

                // Set the Grid to the previously selected locale (may reapply the recustomizables again
                mPresetItemGrid.SelectedItem = -1;
                mAddToCollectionButton.Enabled = false;

                if (mSetupApplyRandomizePresetTask == null)
                {
                    mSetupApplyRandomizePresetTask = new OneShotFunctionTask(SetupApplyRandomizePresetTask);
                    Simulator.AddObject(mSetupApplyRandomizePresetTask);
                }
            }
        }

        /// <summary>
        /// Called when the collection dialog closes. It sends the chosen collection the product
        /// key, with the group id cut to its top 8 bits, and the preset id to store.
        /// </summary>
        void EditEndedCallback(ulong collectId)
        {
            // Tag fallback: the grid's first cell, then the target preset, then the target
            // product, then the object's product key.
            object tempTag = mPresetItemGrid.InternalGrid.CellTags[0, 0];
            if (tempTag == null)
            {
                tempTag = mTargetPreset;
            }
            if (tempTag == null)
            {
                tempTag = mTargetProduct;
            }
            if (tempTag == null)
            {
                tempTag = mObjectProductKey;
            }

            if (tempTag == null)
            {
                return;
            }

            uint presetId = 0;
            int lastSelected = this.mPresetItemGrid.SelectedItem;
            BuildBuyPreset preset = tempTag as BuildBuyPreset;
            if (preset != null)
            {
                // Fixed-pattern products use the selected cell's preset. Example: four presets
                // with cell 2 selected send preset 2's ID; a selection past the end sends the tag
                // preset's own ID.
                if (preset.Product != null && preset.Product.PatternType == BuildBuyProduct.ePatternType.Fixed && lastSelected >= 0)
                {
                    ResourceKey key2 = preset.Product.ProductResourceKey;
                    presetId = preset.Product.NumPresets > lastSelected ? preset.Product.PresetAtIndex((uint)lastSelected).ID : preset.ID;
                    UserToolUtils.UpdateItemInCollection(true, collectId, new ResourceKey(key2.InstanceId, key2.TypeId, key2.GroupId & 0xFF000000), (uint)presetId);
                }
                else
                {
                    UserToolUtils.UpdateItemInCollection(true, collectId, preset.Product.ProductResourceKey, (uint)preset.ID);
                }
            }
            else
            {
                BuildBuyProduct buildBuyProduct = tempTag as BuildBuyProduct;
                ResourceKey key2 = buildBuyProduct != null ? buildBuyProduct.ProductResourceKey : (ResourceKey)tempTag;
                uint[] myPresets = mBuildBuyModel.GetObjectPresetIdList(CurrentObject);
                if (myPresets.Length > 0)
                {
                    // The selected cell's preset id is used when it is in range, otherwise the
                    // first id; an object with no presets sends 0.
                    presetId = (lastSelected >= 0 && lastSelected < myPresets.Length) ? myPresets[lastSelected] : myPresets[0];
                }
                UserToolUtils.UpdateItemInCollection(true, collectId, new ResourceKey(key2.InstanceId, key2.TypeId, key2.GroupId & 0xFF000000), presetId);
            }
        }

        /// <summary>
        /// Uses the same tag fallback as EditEndedCallback, then opens the collection dialog with
        /// that callback.
        /// </summary>
        private void OnAddToCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            object tempTag = mPresetItemGrid.InternalGrid.CellTags[0, 0];
            if (tempTag == null)
            {
                tempTag = mTargetPreset;
            }
            if (tempTag == null)
            {
                tempTag = mTargetProduct;
            }
            if (tempTag == null)
            {
                tempTag = mObjectProductKey;
            }

            if (tempTag == null)
            {
                return;
            }
            else
            {
                EditCollectionsDialog.Show(EditEndedCallback, true);
            }
        }

        /// <summary>
        /// Queues one share task at a time.
        /// </summary>
        private void OnShareClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mSharePresetTask == null)
            {
                mSharePresetTask = new OneShotFunctionTask(SharePresetTask);
                Simulator.AddObject(mSharePresetTask);
            }
        }

        /// <summary>
        /// A click in the world closes store and set previews.
        /// </summary>
        void OnSceneWindowMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            if (this.mStoreItem != null || this.mCollectionItem != null)
            {
                CloseCalatogPreviewAndStopDesigning();
            }
        }

        /// <summary>
        /// The world getting focus closes ordinary object and product previews.
        /// </summary>
        void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if ((eventArgs.FocusChangeWindow == sender) && (this.mStoreItem == null && this.mCollectionItem == null))
            {
                CloseCalatogPreviewAndStopDesigning();
            }
        }

        void OnVisibilityChanged(bool bIsVisible)
        {
            // Removed first so the fade handler is never attached twice.
            mCatalogPreviewWindow.EffectFinished -= OnCatalogPreviewWindowFadeFinished;
            if (bIsVisible == false)
            {
                // Hiding stops forwarding when the pattern is dirty, hides the mouse trap and
                // scene, and leaves teardown to the end of the fade.
                StopForwarding();
                mMouseTrapWindow.Visible = false;
                SceneWindow.Visible = false;
                mCatalogPreviewWindow.EffectFinished += OnCatalogPreviewWindowFadeFinished;
                SceneWindow.DeactivateTriggerHook(mTriggerHookHandle);
            }
            else
            {
                // Showing resumes forwarding without a final mouse-up and turns the turntable hook
                // on.
                ResumeForwarding(false);
                SceneWindow.Visible = true;
                SceneWindow.ActivateTriggerHook(mTriggerHookHandle);
            }
        }

        /// <summary>
        /// Runs when the panel's fade ends. After fading out it ends designing without saving and
        /// clears the object, product and preset targets; after fading in it resumes forwarding.
        /// </summary>
        void OnCatalogPreviewWindowFadeFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (eventArgs.SourceWindow == mCatalogPreviewWindow)
            {
                mCatalogPreviewWindow.EffectFinished -= OnCatalogPreviewWindowFadeFinished;
                if (sender.Visible == false)
                {
                    if (mObjectGuid != ObjectGuid.InvalidObjectGuid && ObjectDesigner.OriginalObject == mObjectGuid)
                    {
                        ObjectDesigner.EndDesigning(false);
                    }
                    SetObject(ObjectGuid.InvalidObjectGuid);
                    mTargetProduct = null;
                    mTargetPreset = null;
                }
                else
                {
                    ResumeForwarding(false);
                }
            }
        }

        /// <summary>
        /// Pickups for placing an object queue a delayed show for it, and pickups for destroying
        /// close the panel. Nothing happens during blueprint preview.
        /// </summary>
        private void OnHandToolPickup(object sender, World.HandToolEventArgs eventArgs)
        {
            mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;

            if (eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                if (BlueprintController.IsPreviewing)
                {
                }
                else
                {
                    World.HandToolPickupEventArgs args = eventArgs as World.HandToolPickupEventArgs;
                    if (args != null)
                    {
                        if (args.PickupType == ePickupTypeHandTool.kPickUpTypeBuildPlace)
                        {
                            mPendingObjectGuid = eventArgs.ObjectId;
                            StartDelayedShowTask();
                        }
                        else if (args.PickupType == ePickupTypeHandTool.kPickUpTypeBuildDestroy)
                        {
                            CloseCalatogPreviewAndStopDesigning();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects a product, hides the pattern add-to-collection button for foundations, decks,
        /// roofs and ground cover or for blueprints, and restarts the show delay.
        /// </summary>
        public void OnNonObjectCatalogItemSelected(BuildBuyProduct product, BuildController.ItemState itemState)
        {
            this.SetProduct(product, itemState);
            switch (itemState)
            {
                case BuildController.ItemState.Foundation:
                case BuildController.ItemState.Deck:
                case BuildController.ItemState.Roof:
                case BuildController.ItemState.GroundCover:
                    mAddPatternToCollectionButton.Visible = false;
                    break;
                default:
                    mAddPatternToCollectionButton.Visible = !product.IsBlueprint;
                    break;
            }
            this.StartDelayedShowTask();
        }

        /// <summary>
        /// Selects a featured store item and restarts the show delay.
        /// </summary>
        public void OnSetStoreItem(IFeaturedStoreItem storeItem, WindowBase win)
        {
            SetStoreItem(storeItem, win);
            this.StartDelayedShowTask();
        }

        /// <summary>
        /// Selects a collection set and restarts the show delay.
        /// </summary>
        public void OnCollectionSetItem(IBBCollectionData collectionItem, WindowBase win)
        {
            SetCollectionSetItem(collectionItem, win);
            this.StartDelayedShowTask();
        }

        /// <summary>
        /// Selects a catalog preset, shows the pattern add-to-collection button and restarts the
        /// show delay.
        /// </summary>
        public void OnNonObjectCatalogItemSelected(BuildBuyPreset preset, BuildController.ItemState itemState)
        {
            this.SetPreset(preset, itemState);
            mAddPatternToCollectionButton.Visible = true;
            this.StartDelayedShowTask();
        }

        /// <summary>
        /// Editing an object closes the panel without the cost check that would cancel the tool.
        /// </summary>
        private void OnHandToolEdit(object sender, World.HandToolEventArgs eventArgs)
        {
            if (eventArgs != null && eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                CloseCalatogPreviewAndStopDesigning(false);
            }
        }

       

        /// <summary>
        /// Task body that initialises the 3D scene, frames the preview object, hooks the mouse
        /// handlers and adds the turntable trigger hook.
        /// </summary>
        private void SetupSceneWindow()
        {
            mSetupSceneWindowTask = null;

            SceneWindow.InitScene();
            this.FrameObject(mPreviewObject);

            SceneWindow.MouseDown += OnMouseDown;
            SceneWindow.MouseUp += OnMouseUp;
            SceneWindow.MouseMove += OnMouseMove;
            SceneWindow.MouseWheel += OnMouseWheel;
            SceneWindow.FocusLost += OnMouseOut;

            // Add a trigger hook for selecting a different cell preview window for catalog
            // product and blueprint editing.
            mTriggerHookHandle = SceneWindow.AddTriggerHook("BBCatalogPreviewPanel",
                TriggerActivationMode.kManual, 200);
            // The hook starts inactive; OnVisibilityChanged turns it on and off with the panel.
            SceneWindow.DeactivateTriggerHook(mTriggerHookHandle);

            SceneWindow.SetCameraOrientation(this.mYaw, this.mPitch, this.mRoll, this.mZoom);
        }

        /// <summary>
        /// Task body that builds a random pattern set. For an object being designed it edits the
        /// object's current preset and applies it live. For a fence, railing, stairs or foundation
        /// product it loads the first preset into the designer and saves the randomized result as a
        /// new preset.
        /// </summary>
        private void SetupApplyRandomizePresetTask()
        {
            WaitForObjectDesigner();
            mSetupApplyRandomizePresetTask = null;

            string presetString = string.Empty;
            bool bHasCustomPreset = false;
            // If this preset already has a pattern, don't randomize as we choose - otherwise use the static fallback presets
            KeyValuePair<string, Dictionary<string, Complate>> targetPreset;

            //Only differnence for random pattern generation is whether this preset is saved.
            if (mObjectGuid != ObjectGuid.InvalidObjectGuid && ObjectDesigner.OriginalObject == mObjectGuid)
            {
                // Preset fallback: the stored preset string, then the cached default. When neither
                // parses, only the thumbnail is refreshed.
                presetString = mBuildBuyModel.GetPresetString(mPresetResourceKey);

                bool bUseCachedDefaultPreset = string.IsNullOrEmpty(presetString);
                targetPreset = CompositorUtil.GetPresetEntry(bUseCachedDefaultPreset ? mDefaultPreset : presetString, 0, false);
                if (targetPreset.Value == null)
                {
                    targetPreset = CompositorUtil.GetPresetEntry(mDefaultPreset, 0, false);
                    if (targetPreset.Value == null)
                    {
                        UpdateThumbnail();
                        return;
                    }
                }
                bHasCustomPreset = true;
            }
            else
            {
                // Products with no presets or with other item states return without changes.
                if (mTargetProduct.NumPresets > 0)
                {
                    ResourceKey productKey = mTargetProduct.ProductResourceKey;
                    // Just grab the key of the first preset (all Random items should have a default key)
                    ResourceKey previewSpec = mTargetProduct.PresetAtIndex(0).KeyForThumbnail;
                    switch (mItemState)
                    {
                        case BuildController.ItemState.Fence:
                            ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeFence, productKey, previewSpec);
                            break;
                        case BuildController.ItemState.Railing:
                            ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeRailing, productKey, previewSpec);
                            break;
                        case BuildController.ItemState.Stairs:
                            ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeStairs, productKey, previewSpec);
                            break;
                        case BuildController.ItemState.Foundation:
                            ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeDeckFoundation, productKey, previewSpec);
                            break;
                        default:
                            return;
                    }
                    WaitForObjectDesigner();

                    // The designer must finish loading the product before the first preset's XML
                    // is read.
                    presetString = ObjectDesigner.GetDesignPreset(ObjectDesigner.GetDesignPresetIndexFromId(mTargetProduct.PresetAtIndex(0).ID));
                    if (string.IsNullOrEmpty(presetString))
                    {
                        return;
                    }
                    targetPreset = CompositorUtil.GetPresetEntry(presetString, 0, false);
                    if (targetPreset.Value == null)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            //Go through all patterns and randomize.
            List<Complate> patterns = new List<Complate>();
            List<Complate> solidColors = new List<Complate>();
            Dictionary<string, int> patternVariableNames = new Dictionary<string, int>();
            Complate metaData;

            // The entry named by the preset's key holds the variable list; each Pattern variable
            // names another entry in the same dictionary.
            if (targetPreset.Value.TryGetValue(targetPreset.Key, out metaData))
            {
                // Go through all the complates and Find out which AreaPaint is used. Then pick a random pattern.
                foreach (Complate.Variable var in metaData.Variables)
                {
                    if (var.Type == Complate.Variable.Types.Pattern)
                    {
                        Complate patternData;
                        if (targetPreset.Value.TryGetValue(var.Name, out patternData))
                        {
                            ResourceKey[] allCategory = Pattern.GetPatternsForCategory(patternData.Category);
                            // Remembers which list slot holds each variable's new pattern so the
                            // results can be written back by name.
                            patternVariableNames[var.Name] = patterns.Count;
                            // This should yield a random pattern.
                            Complate randomPattern = Complate.FromXml(allCategory[(int)(allCategory.Length * RandomGen.NextDouble())]);
                            patterns.Add(randomPattern);

                            // Variables whose current pattern is one of the four solid-colour
                            // patterns are also kept as clones.
                            if (patternData.Name == "solidColor_1" ||
                                patternData.Name == "solidColorS1_1" ||
                                patternData.Name == "solidColorS2_1" ||
                                patternData.Name == "solidColorS3_1")
                            {
                                solidColors.Add(patternData.Clone() as Complate);
                            }
                        }
                    }
                }

                // If this preset is a solid color, make it random too
                if (solidColors.Count == patterns.Count)
                {
                    // When every pattern is a solid colour (or there are none), the clones are
                    // recoloured instead of the random picks: about a third get a narrow hue
                    // shift, most of the rest a wide shift, and the last tenth a monochrome
                    // palette.
                    patterns = solidColors;
                    float randomType = (float)RandomGen.NextDouble();

                    // Realistic solid color palette
                    if (randomType < 0.33)
                    {
                        Vector3 range = new Vector3(.03f, .1f, .1f);
                        Pattern.RandomHueShiftColors(patterns, range);
                    }
                    // Completely randomized everything palette
                    else if (randomType < 0.9)
                    {
                        Vector3 range = new Vector3(0.5f, 0.5f, 0.2f);
                        Pattern.RandomHueShiftColors(patterns, range);
                    }
                    // Monochromatic palette
                    else
                    {
                        Pattern.RandomizeColors(patterns, 0.028f);
                    }
                }
                else
                {
                    Pattern.RandomizeColors(patterns, 0.028f);
                }

                // Each variable's entry is replaced by the new pattern chosen for it.
                foreach (string patternVarName in patternVariableNames.Keys)
                {
                    targetPreset.Value.Remove(patternVarName);
                    int index = patternVariableNames[patternVarName];
                    targetPreset.Value[patternVarName] = patterns[index];
                }
            }

            if (bHasCustomPreset)
            {
                // For the object being designed, the new preset is kept as the active string,
                // applied, passed to the held object's listener and drawn.
                mCurrentPresetString = CompositorUtil.GetPresetString(targetPreset);

                CompositorUtil.ApplyPreset(targetPreset);
                IBBCatalogPreviewPanelListener listener = World.HandToolGetObjectHeld().ObjectFromId<IBBCatalogPreviewPanelListener>();
                if (listener != null)
                {
                    listener.OnBBCatalogPreviewPanelApplyPreset(targetPreset.Value);
                }
                UpdateThumbnail();

            }
            else
            {
                string presetString2 = CompositorUtil.GetPresetString(targetPreset);
                // For a product, the preset string is added to the designer, and the returned
                // value is passed to PresetAtIndex. The preset found there becomes the selection
                // and the temporary preset deleted by the next ClearRandomPreset.
                uint presetId = ObjectDesigner.AddDesignPreset(presetString2);

                BuildBuyPreset preset = mTargetProduct.PresetAtIndex(presetId);

                SelectPreset(preset);
                ClearRandomPreset();
                mTempRandomPreset = preset;
            }
        }

        /// <summary>
        /// Task body that applies the current preset, or the cached default, to the object being
        /// designed and refreshes the 3D thumbnail. It returns early when the object is not the one
        /// in the designer.
        /// </summary>
        private void SetupApplyPresetTask()
        {
            if (mObjectGuid == ObjectGuid.InvalidObjectGuid || ObjectDesigner.OriginalObject != mObjectGuid)
            {
                mSetupApplyPresetTask = null;
                return;
            }

            WaitForObjectDesigner();
            mSetupApplyPresetTask = null;

            string presetString = mBuildBuyModel.GetPresetString(mPresetResourceKey);
            bool bUseCachedDefaultPreset = string.IsNullOrEmpty(presetString);
            if (bUseCachedDefaultPreset)
            {
                presetString = mDefaultPreset;
            }
            KeyValuePair<string, Dictionary<string, Complate>> targetPreset = CompositorUtil.GetPresetEntry(presetString, 0, false);
            if (targetPreset.Value == null)
            {
                targetPreset = CompositorUtil.GetPresetEntry(mDefaultPreset, 0, false);
                if (targetPreset.Value == null)
                {
                    UpdateThumbnail();
                    return;
                }
            }

            // Merges the preset into mCurrentPreset before applying it.
            SelectPreset(targetPreset);
            mCurrentPresetString = CompositorUtil.GetPresetString(targetPreset);

            CompositorUtil.ApplyPreset(targetPreset);
            // The object held by the hand tool, when it listens, gets the applied preset entries.
            IBBCatalogPreviewPanelListener listener = World.HandToolGetObjectHeld().ObjectFromId<IBBCatalogPreviewPanelListener>();
            if (listener != null)
            {
                listener.OnBBCatalogPreviewPanelApplyPreset(targetPreset.Value);
            }
            UpdateThumbnail();
        }

        /// <summary>
        /// Handler for the export-done command: it closes the progress dialog and, when param[0] is
        /// a bool, reports success or failure. It returns 1 in every case.
        /// </summary>
        private static int OnPresetExportComplete(object[] param)
        {
            ProgressDialog.Close();

            if (param != null && param.Length > 0)
            {
                string msg;
                bool success = (bool)param[0];
                if (success)
                {
                    msg = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:ExportSuccessMsg", new object[0]);
                    Audio.StartSound("ui_cas_save_success");

                    SimpleMessageDialog.Show("", msg, ModalDialog.PauseMode.PauseTask);
                }
                else
                {
                    msg = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:ExportFailedMsg", new object[0]);
                    SimpleMessageDialog.Show("", msg, ModalDialog.PauseMode.PauseTask, new Vector2(-1, -1), "ui_error", "ui_hardwindow_close");
                }
            }

            return 1;
        }

        /// <summary>
        /// Task body that shares the selected catalog preset or the object's current preset. It
        /// asks for a name and description, then starts the share with a progress dialog.
        /// </summary>
        private void SharePresetTask()
        {
            mSharePresetTask = null;

            object tempTag = GetSelectedPresetGridItemTag();
            BuildBuyPreset preset = tempTag as BuildBuyPreset;

            string presetXMLString = string.Empty;
            uint presetId = 0;

            if (preset != null)
            {
                // Fence, railing, stairs and foundation presets are loaded into the designer
                // first; other states read the designer as it is.
                switch (mItemState)
                {
                    case BuildController.ItemState.Fence:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeFence, preset.Product.ProductResourceKey, preset.KeyForThumbnail);
                        break;
                    case BuildController.ItemState.Railing:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeRailing, preset.Product.ProductResourceKey, preset.KeyForThumbnail);
                        break;
                    case BuildController.ItemState.Stairs:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeStairs, preset.Product.ProductResourceKey, preset.KeyForThumbnail);
                        break;
                    case BuildController.ItemState.Foundation:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.kDesignModeDeckFoundation, preset.Product.ProductResourceKey, preset.KeyForThumbnail);
                        break;
                    default:
                        break;
                }

                WaitForObjectDesigner();
                presetXMLString = ObjectDesigner.GetDesignPreset(ObjectDesigner.GetDesignPresetIndexFromId(preset.ID));
                presetId = preset.ID;
            }
            else
            {
                if (mObjectGuid != ObjectGuid.InvalidObjectGuid)
                {
                    WaitForObjectDesigner();
                    presetXMLString = GetConvertedActivePresetString();
                    // The flag bits in the top byte are dropped, leaving the 24-bit preset id.
                    presetId = (mPresetResourceKey.GroupId & 0xFFFFFF);    // Remove any potential flags we got back from IF
                }
            }

            // Nothing is shared when there is no preset XML.
            if (presetXMLString.Length == 0)
            {
                return;
            }

            ILocalizationModel localization = Responder.Instance.LocalizationModel;
            string title = localization.LocalizeString("Ui/Caption/Global:Share");
            string message1 = localization.LocalizeString("Ui/Caption/Global:ShareDialogPrompt");
            string message2 = localization.LocalizeString("Ui/Caption/Global:ShareSecondDialogPrompt");
            string ok = localization.LocalizeString("Ui/Caption/Global:Share");
            string cancel = localization.LocalizeString("Ui/Caption/Global:Cancel");
            // A null result means the dialog was cancelled; otherwise item 0 is the name and item
            // 1 the description.
            List<string> nameAndDescription = TwoStringInputDialog.Show(title, message1, message2, "", "", ok, cancel, true);
            if (nameAndDescription != null)
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));
                // On failure the progress dialog closes and a message shows. On success it stays
                // open until the export-done command runs OnPresetExportComplete.
                if (!ObjectDesigner.ShareDesignPreset(nameAndDescription[0], presetXMLString, nameAndDescription[1], presetId))
                {
                    ProgressDialog.Close();
                    string msg = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:ExportFailedMsg", new object[0]);
                    SimpleMessageDialog.Show("", msg, ModalDialog.PauseMode.PauseTask);
                }
            }
        }

        /// <summary>
        /// Ends designing the current object and saves the converted preset string to it; does
        /// nothing unless that object is the one in the designer.
        /// </summary>
        private void ApplyActivePresetToObject()
        {
            if (mObjectGuid == ObjectGuid.InvalidObjectGuid || ObjectDesigner.OriginalObject != mObjectGuid)
            {
                return;
            }

            WaitForObjectDesigner(); // Make sure this is called 'after' we call ResumeForwarding

            string newString = GetConvertedActivePresetString();
            ObjectDesigner.EndDesigning(true, newString);

            WaitForObjectDesigner(); // Make sure one of the other tasks can't jump the queue and call EndDesigning
        }

        /// <summary>
        /// Returns the preset XML for the shown object: the last applied string, then the stored
        /// preset, then the cached default, with resource keys converted. Returns an empty string
        /// when there is no object or no preset.
        /// </summary>
        private string GetConvertedActivePresetString()
        {
            if (mObjectGuid != ObjectGuid.InvalidObjectGuid)
            {
                string presetString = (mCurrentPresetString != null) ? mCurrentPresetString
                     : mBuildBuyModel.GetPresetString(mPresetResourceKey);
                bool bUseCachedDefaultPreset = string.IsNullOrEmpty(presetString);
                if (bUseCachedDefaultPreset)
                {
                    presetString = mDefaultPreset;
                }
                if (!string.IsNullOrEmpty(presetString))
                {
                    // Replace any LocalOnly resource keys with the group id of our own product, this is a valid place
                    // to modify the IDs.
                    XmlDocument presetXml = new XmlDocument();
                    // A null resolver stops LoadXml from fetching external resources.
                    presetXml.XmlResolver = null;
                    presetXml.LoadXml(presetString);
                    Complate.ConvertPresetToResourceKeys(presetXml, null);
                    return presetXml.OuterXml;
                }
            }
            return "";
        }

        /// <summary>
        /// The instance and type come from the argument, while the group's top byte and the 24-bit
        /// preset id come from mPresetResourceKey.
        /// </summary>
        private ResourceKeyContentCategory GetPresetContentCategory(ResourceKey presetKey)
        {
            ResourceKey productKey = presetKey;
            productKey.GroupId = mPresetResourceKey.GroupId & 0xFF000000;
            uint presetId = mPresetResourceKey.GroupId & 0xFFFFFF;
            return UIUtils.GetCustomContentType(productKey, presetId);
        }

        /// <summary>
        /// Returns the tag of the selected cell; this is null for an empty cell.
        /// </summary>
        private object GetSelectedPresetGridItemTag()
        {
            int cell = 0, cell2 = 0;
            mPresetItemGrid.InternalGrid.GetSelection(ref cell, ref cell2);
            return mPresetItemGrid.InternalGrid.CellTags[cell, cell2];
        }

        /// <summary>
        /// Stores the preset key and enables delete and share only for custom presets that are not
        /// the product key itself.
        /// </summary>
        private void SetCurrentPresetResourceKey(ResourceKey presetKey)
        {
            mPresetResourceKey = presetKey;
            bool canDelete = false;

            if (mPresetResourceKey != mObjectProductKey && mPresetResourceKey != ResourceKey.kInvalidResourceKey)
            {
                canDelete = GetPresetContentCategory(mPresetResourceKey) == ResourceKeyContentCategory.Custom;
            }

            if (mDeleteButton != null)
            {
                mDeleteButton.Enabled = canDelete;
            }

            if (mShareButton != null)
            {
                mShareButton.Enabled = canDelete;
            }
        }

        /// <summary>
        /// Grid click handler. Set members switch the buy product, catalog presets are applied at
        /// once, object preset keys queue SetupApplyPresetTask, and store tags swap the thumbnail.
        /// An empty cell restores the previous selection.
        /// </summary>
        private void OnPresetsGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // Ignored while a set member is loading, until SetWorkingObject clears the flag.
            if (changingToSetObject)
               return;

            Audio.StartSound("ui_tertiary_button");
            mbPatternDirty = true;

            object gridItemTag = GetSelectedPresetGridItemTag();
            BuildBuyPreset preset = gridItemTag as BuildBuyPreset;

            // A set member starts a product change: the cost is set, affordability checked, the
            // product selected, and the preset recorded for SetWorkingObject to load.
            if(mCollectionItem != null && preset != null)
            {
                changingToSetObject = true;
                ObjectCost = (int)preset.Product.Price;
                int availableFunds = Responder.Instance.BuyModel.AvailableFunds;
                mbCanAfford = (mCost <= availableFunds);
                Responder.Instance.BuyModel.SelectBuyProduct(preset.Product, !mbCanAfford);
                this.SetPresetToLoad(preset);
            }
            else if (preset != null)
            {
                // Overwrite whatever is there as we may be removing all the patterns/textures from the object
                SelectPreset(preset);
                ClearRandomPreset();
                // Delete and share follow the chosen preset's category.
                bool canDelete = (preset.ContentCategory == ResourceKeyContentCategory.Custom);
                if (mDeleteButton != null)
                {
                    mDeleteButton.Enabled = canDelete;
                }
                if (mShareButton != null)
                {
                    mShareButton.Enabled = canDelete;
                }
                mCurrentPresetSelection = mPresetItemGrid.SelectedItem;
            }
            else if (gridItemTag != null)
            {
                // A ResourceKey tag is an object preset; applying it needs the designer, so it is
                // queued.
                if (gridItemTag is ResourceKey)
                {
                    SetCurrentPresetResourceKey((ResourceKey)gridItemTag);
                    if (mSetupApplyPresetTask == null)
                    {
                        mSetupApplyPresetTask = new OneShotFunctionTask(SetupApplyPresetTask);
                        Simulator.AddObject(mSetupApplyPresetTask);
                    }
                    mCurrentPresetSelection = mPresetItemGrid.SelectedItem;
                }
                else
                {
                    // Get the object thumbnail for the collection again (and replace it with the pattern)
                    if (mStoreItem != null && UserToolUtils.GetFeatureItemProductIsASet(mStoreItem.InstanceID) != 0)
                    {
                        mObjectThumbnailStaticWindow.Visible = true;
                        Window win = mObjectThumbnailStaticWindow.GetChildByIndex(0) as Window;
                        ImageDrawable drawable = win.Drawable as ImageDrawable;
                        drawable.Image = UIUtils.GetUIImageFromThumbnailKey(new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey((ulong)gridItemTag, 0), ThumbnailSize.Medium));
                        win.Invalidate();

                        if (mDescriptionText != null)
                        {
                            mDescriptionText.Caption = UserToolUtils.GetFeatureItemProductDescription((ulong)gridItemTag);
                        }

                        if (mTitleText != null)
                        {
                            mTitleText.Caption = UserToolUtils.GetFeatureItemProductName((ulong)gridItemTag);
                        }

                        ResizePreviewForItem();
                        return;
                    }

                    // Other store items carry a ThumbnailKey tag, which only changes the static
                    // image.
                    mObjectThumbnailStaticWindow.Visible = true;
                    Window win2 = mObjectThumbnailStaticWindow.GetChildByIndex(0) as Window;
                    ImageDrawable drawable2 = win2.Drawable as ImageDrawable;
                    drawable2.Image = UIUtils.GetUIImageFromThumbnailKey((ThumbnailKey)gridItemTag);
                    win2.Invalidate();
                    return;
                }
            }
            else if (mPresetItemGrid.Count == 0)
            {
                // With an empty grid, delete and share are disabled.
                if (mDeleteButton != null)
                {
                    mDeleteButton.Enabled = false;
                }
                if (mShareButton != null)
                {
                    mShareButton.Enabled = false;
                }
            }
            else
            {
                // A click on a cell with no tag selects the previous cell again.
                mPresetItemGrid.SelectedItem = mCurrentPresetSelection;
            }


            // Add-to-collection is enabled only for an in-range selection.
            if (mPresetItemGrid.SelectedItem >= 0 && mPresetItemGrid.SelectedItem < mPresetItemGrid.Count)
            {
                mAddToCollectionButton.Enabled = true;
            }
        }

        /// <summary>
        /// Lays the panel out again after the text changes, using the same grid and pattern-area
        /// rules as the end of SetWorkingObject.
        /// </summary>
        void ResizePreviewForItem()
        {
            mTitleText.AutoSize();
            mMoneyText.AutoSize();
            mDescriptionText.AutoSize();

            mMoneyText.Position = new Vector2(mMoneyText.Position.x, mTitleText.Area.BottomRight.y + 10);
            mDescriptionBackground.Position = new Vector2(mDescriptionBackground.Position.x, mMoneyText.Area.BottomRight.y + 10);

            // When the desc text is really big SHRINK the grid or the confetti will fall off the visible area
            float descBottom = Math.Max(93, mDescriptionBackground.Position.y + mDescriptionText.Area.Height + 10);
            // Specify the scroll bar space in the grid height - only when one is needed. Update the panel height also.
            if (mGridHolder.Visible)
            {
                bool scrollbarNeeded = (mPresetItemGrid.VisibleColumns * mPresetItemGrid.VisibleRows) < mPresetItemGrid.Count;
                if (mMoodletHolder.Visible)
                {
                    float moodletsBottom = (117 - (scrollbarNeeded ? kScrollbarOffset : 0));
                    descBottom = Math.Max(descBottom, moodletsBottom + mMoodletEffectText.Area.Height);
                }
                Rect rct = mDescriptionBackground.Area;
                rct.BottomRight = new Vector2(rct.BottomRight.x, descBottom);
                mDescriptionBackground.Area = rct;

                mGridHolder.Position = new Vector2(mGridHolder.Position.x, mDescriptionBackground.Area.BottomRight.y + 10);

                rct = mGridButtonHolder.Area;
                rct.Height = mGridHolder.Area.Height + (scrollbarNeeded ? kScrollbarOffset : 0f);
                mGridButtonHolder.Area = rct;

                float bottomOffset = mGridHolder.Area.BottomRight.y + 25f + (scrollbarNeeded ? kScrollbarOffset : 0f);
                rct = mCatalogPreviewWindow.Area;
                rct.TopLeft = new Vector2(rct.TopLeft.x, (-1f * 5f) + this.mOffset.y - bottomOffset); // -5 is main window bottom padding
                rct.Height = bottomOffset;
                mCatalogPreviewWindow.Area = rct;

                rct = mMouseTrapWindow.Area;
                rct.BottomRight = new Vector2(mCatalogPreviewWindow.Area.BottomRight.x, rct.BottomRight.y);
                mMouseTrapWindow.Area = rct;
                mMouseTrapWindow.Visible = true;
            }
            else
            {
                if (mGridPatternHolder != null)
                {
                    mGridPatternHolder.Visible = true;
                }

                descBottom = Math.Max(descBottom, mObjectThumbnailWindowBase.Area.BottomRight.y);
                if (mMoodletHolder.Visible)
                {
                    descBottom = Math.Max(descBottom, 193f + mMoodletEffectText.Area.Height);
                }

                Rect rct = mDescriptionBackground.Area;
                rct.BottomRight = new Vector2(rct.BottomRight.x, descBottom);
                mDescriptionBackground.Area = rct;

                if (mGridPatternHolder != null)
                {
                    mGridPatternHolder.Position = new Vector2(mGridPatternHolder.Position.x, mDescriptionBackground.Area.BottomRight.y + 10);

                    rct = mGridPatternButtonHolder.Area;
                    rct.Height = mGridPatternHolder.Area.Height;
                    mGridPatternButtonHolder.Area = rct;
                }

                float bottomOffset = (mGridPatternHolder != null ? mGridPatternHolder.Area.BottomRight.y : mDescriptionBackground.Area.BottomRight.y) + 25f;
                rct = mCatalogPreviewWindow.Area;
                rct.TopLeft = new Vector2(rct.TopLeft.x, (-1f * 5f) + this.mOffset.y - bottomOffset); // -5 is main window bottom padding
                rct.Height = bottomOffset;
                mCatalogPreviewWindow.Area = rct;

                rct = mMouseTrapWindow.Area;
                rct.BottomRight = new Vector2(mCatalogPreviewWindow.Area.BottomRight.x, rct.BottomRight.y);
                mMouseTrapWindow.Area = rct;
                mMouseTrapWindow.Visible = true;
            }
        }

        /// <summary>
        /// Shows the moodlet icon and effect text of one member of the featured store set, with the
        /// same formatting as SetWorkingObject; returns when the id is not in the set.
        /// </summary>
        private void SetFeaturedSetItemMoodletDisplay(ulong selectedItemId)
        {
            IFeaturedStoreItem selectedItem = mStoreItem.GetItemFromSet(selectedItemId);

            if (selectedItem == null)
                return;

            if (mMoodletIconDegree != null)
            {
                uint polarity = 0;
                uint degree = 0;
                bool result = selectedItem.GetMoodletIconInfo(ref polarity, ref degree);

                if (result && polarity > 0)
                {
                    string moodletDegree = "";
                    switch (degree)
                    {
                        case 1: moodletDegree = "+"; break;
                        case 2: moodletDegree = "++"; break;
                        case 3: moodletDegree = "+++"; break;
                    }
                    mMoodletIconDegree.Caption = moodletDegree;

                    string moodletDescription = "";
                    ResourceKey imageKey;
                    if (mBuildBuyModel.MoodletIconData(polarity, out moodletDescription, out imageKey))
                    {
                        mMoodletIconImageBase.Visible = true;
                        ImageDrawable moodletIconImageDrawable = mMoodletIconImage.Drawable as ImageDrawable;
                        if (moodletIconImageDrawable != null)
                        {
                            moodletIconImageDrawable.Image = UIManager.LoadUIImage(imageKey);
                            mMoodletIconImage.Invalidate();
                        }

                        if (!string.IsNullOrEmpty(moodletDescription))
                        {
                            mMoodletIconImage.IgnoreMouse = false;
                            mMoodletIconImage.TooltipText = moodletDescription;
                        }
                    }
                }
                else
                {
                    mMoodletIconDegree.Caption = "";
                    mMoodletIconImageBase.Visible = false;
                    mMoodletIconImage.IgnoreMouse = true;
                    mMoodletIconImage.TooltipText = "";
                }
            }

            if (mMoodletEffectText != null)
            {
                uint[] moodlets = selectedItem.GetMoodletEffectTextIds();
                string moodletsDescription = "";

                if (moodlets != null && moodlets.Length > 0)
                {
                    uint[] moodletValues = selectedItem.GetMoodletEffectTextValues();

                    if (moodlets.Length == moodletValues.Length)
                    {
                        for (uint i = 0; i < moodlets.Length; i++)
                        {
                            string moodletDescription = "";
                            mBuildBuyModel.MoodletEffectData(moodlets[i], out moodletDescription);
                            if (moodletValues[i] == 0)
                            {
                                moodletsDescription += moodletDescription;
                            }
                            else if(moodletValues[i] == 11)
                            {
                                moodletsDescription += "+ " + moodletDescription;
                            }
                            else
                            {
                                moodletsDescription += moodletDescription + ": " + moodletValues[i].ToString();
                            }

                            if (i < moodlets.Length - 1)
                            {
                                moodletsDescription += "\n";
                            }
                        }
                        mMoodletEffectText.Caption = moodletsDescription;
                        mMoodletEffectText.AutoSize();
                        mMoodletHolder.Visible = true;
                    }
                }
                else
                {
                    mMoodletEffectText.Caption = " ";
                    mMoodletEffectText.AutoSize();
                    mMoodletHolder.Visible = false;
                }
            }
        }

        /// <summary>
        /// Copies every entry of the chosen preset into mCurrentPreset, overwriting matching keys
        /// and keeping keys it lacks.
        /// </summary>
        private void SelectPreset(KeyValuePair<string, Dictionary<string, Complate>> selectedPreset)
        {
            foreach (string key in selectedPreset.Value.Keys)
            {
                mCurrentPreset.Value[key] = selectedPreset.Value[key];
            }
        }

        /// <summary>
        /// Applies a catalog preset: picks the tool message for the item state (Fence by default),
        /// shows its large thumbnail, selects it in the build model and resets the tool mode.
        /// </summary>
        private void SelectPreset(BuildBuyPreset preset)
        {
            ToolMessageID fenceID = ToolMessageID.Fence;
            switch (mItemState)
            {
                case BuildController.ItemState.Fence:
                    fenceID = ToolMessageID.Fence;
                    break;
                case BuildController.ItemState.Railing:
                    fenceID = ToolMessageID.ModularRailings;
                    break;
                case BuildController.ItemState.Stairs:
                    fenceID = ToolMessageID.ModularStairs;
                    break;
                case BuildController.ItemState.HalfWall:
                    fenceID = ToolMessageID.HalfWall;
                    break;
                case BuildController.ItemState.Foundation:
                    fenceID = ToolMessageID.DeckFoundation;
                    break;
                default: break;
            }

            Window win = mObjectThumbnailStaticWindow.GetChildByIndex(0) as Window;
            ImageDrawable drawable = win.Drawable as ImageDrawable;
            drawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(preset.KeyForThumbnail, ThumbnailSize.Large));
            win.Invalidate();

            Responder.Instance.BuildModel.SelectBuildPreset((uint)fenceID, preset);
            BuildController.SetupToolModeStatic();
        }

        /// <summary>
        /// Starts a drag on the left button only, saving both positions and showing the rotate
        /// cursor.
        /// </summary>
        private void OnMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            if (!mDragging && args.MouseKey == MouseKeys.kMouseLeft)
            {
                mDragging = true;
                mDragPos = args.MousePosition;
                mStartDragPos = UIManager.GetCursorPosition();
                UIManager.SetOverrideCursor(GangCursorID.Rotate);
            }
        }

        /// <summary>
        /// Ends a drag and clears the cursor override; args is not read, so OnMouseOut can pass
        /// null.
        /// </summary>
        private void OnMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            if (mDragging)
            {
                mDragging = false;
                UIManager.SetOverrideCursor(0);
            }
        }

        /// <summary>
        /// Adds delta and snaps past either bound to the opposite bound. Example: 3.0 + 0.2 = 3.2
        /// is above pi, so the result is -pi; -3.0 - 0.2 gives pi.
        /// </summary>
        float IncrementAngle(float angle, float delta)
        {
            float angleNew = angle + delta;
            if (angleNew < -MathUtils.kPI)
                angleNew = MathUtils.kPI;
            if (angleNew > MathUtils.kPI)
                angleNew = -MathUtils.kPI;
            return angleNew;
        }

        /// <summary>
        /// The cursor is put back at the drag start after each move, so each event's x offset from
        /// the start is a fresh delta. Example: 10 pixels right turns yaw by -0.18.
        /// </summary>
        private void OnMouseMove(WindowBase sender, UIMouseEventArgs args)
        {
            if (mDragging)
            {
                float delta = args.MousePosition.x - mDragPos.x;

                if (0f != delta)
                {
                    mYaw = IncrementAngle(mYaw, -delta * kMouseMoveSensitivity);
                    SceneWindow.SetCameraOrientation(mYaw, mPitch, mRoll, mZoom);
                    UIManager.SetCursorPosition(mStartDragPos);
                }
            }
        }

        private void OnMouseWheel(WindowBase sender, UIMouseEventArgs args)
        {
            // Example: zoom 0.92 with wheel delta 120 becomes 0.80; values outside 0.3 to 2.5 are
            // clamped.
            float delta = args.MouseWheelDelta * -kMouseWheelSensitivity;
            mZoom += delta;
            if (mZoom < kMouseZoomMin)
                mZoom = kMouseZoomMin;
            else if (mZoom > kMouseZoomMax)
                mZoom = kMouseZoomMax;
            SceneWindow.SetCameraOrientation(mYaw, mPitch, mRoll, mZoom);
        }

        /// <summary>
        /// Losing focus ends any drag so the rotate cursor does not stay.
        /// </summary>
        private void OnMouseOut(WindowBase sender, UIFocusChangeEventArgs args)
        {
            OnMouseUp(null, null);
        }

        /// <summary>
        /// Hook handle from SetupSceneWindow, switched on and off with the panel.
        /// </summary>
        uint mTriggerHookHandle;
        /// <summary>
        /// Current turntable state: 0 for stopped, or one of the PreviewTriggers codes.
        /// </summary>
        uint mCameraEvent;

        /// <summary>
        /// Pressing the active trigger stops the turntable, and pressing the other trigger switches
        /// direction. Example: while CCW runs, CW starts clockwise and a second CW stops it.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs args)
        {

            if (args.TriggerCode == mCameraEvent)
            {
                mCameraEvent = 0;
            }
            else if (args.TriggerCode == (uint)PreviewTriggers.RotatePreviewObjectCCW)
            {
                mCameraEvent = (uint)PreviewTriggers.RotatePreviewObjectCCW;
            }
            else if (args.TriggerCode == (uint)PreviewTriggers.RotatePreviewObjectCW)
            {
                mCameraEvent = (uint)PreviewTriggers.RotatePreviewObjectCW;
            }
        }

        /// <summary>
        /// Turns non-blueprint previews by one step per tick: clockwise adds 0.018 to yaw and
        /// counter-clockwise subtracts it.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs args)
        {
            float angleDelta = 0.0f;
            switch (mCameraEvent)
            {
                case (uint)PreviewTriggers.RotatePreviewObjectCW:
                    angleDelta = -1.0f;
                    break;
                case (uint)PreviewTriggers.RotatePreviewObjectCCW:
                    angleDelta = 1.0f;
                    break;
            }
            if (!this.mbIsBlueprint)
            {
                if (angleDelta != 0.0f)
                {
                    this.mYaw = IncrementAngle(this.mYaw, -angleDelta * kKeyRotationSensitivity);
                    this.SceneWindow.SetCameraOrientation(this.mYaw, this.mPitch, this.mRoll, this.mZoom);
                }
            }
        }

        /// <summary>
        /// Command name that the export completion uses to notify the panel.
        /// </summary>
        private const string kPresetExportDoneCheat = "presetexportdone";

        private CommandHandler mPresetExportCompleteHandler;

        /// <summary>
        /// Ticks counted by OnThumbTick before it sizes a blueprint preview.
        /// </summary>
        private int mDelayThumbCount = 0;
        /// <summary>
        /// Set while a set member loads, blocking grid clicks.
        /// </summary>
        private bool changingToSetObject;

        /// <summary>
        /// Frames the object's stored preview bounds when the thumbnail manager has them;
        /// otherwise, or for an invalid object, frames the whole scene.
        /// </summary>
        private void FrameObject(ObjectGuid objectGuid)
        {
            if (mObjectThumbnailWindow != null)
            {
                if (objectGuid.IsValid)
                {
                    Vector3 minCorner, maxCorner;
                    if (ThumbnailManager.LookupBBPreviewBound(objectGuid, out minCorner, out maxCorner))
                    {
                        SceneWindow.FrameBound(minCorner, maxCorner);
                    }
                    else
                    {
                        SceneWindow.FrameAll();
                    }
                }
                else
                {
                    SceneWindow.FrameAll();
                }
            }
        }

        /// <summary>
        /// When the pattern is dirty, scene events are forwarded to user tools again. A final call
        /// also sends a mouse-up at the current pick position and clears the dirty flag.
        /// </summary>
        public void ResumeForwarding(bool final)
        {
            if (mbPatternDirty)
            {
                UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
                if (final)
                {
                    ScenePickArgs mouse = UIManager.GetSceneWindow().GetPickArgs();
                    UserToolUtils.ForwardUserToolMouseEvent(UserToolUtils.UserToolMouseEventType.MouseUp, (float)mouse.mX, (float)mouse.mY, 0, 0);
                    mbPatternDirty = false;
                }
            }
        }

        /// <summary>
        /// Forwarding is stopped only when the user changed the pattern.
        /// </summary>
        public void StopForwarding()
        {
             if (mbPatternDirty)
             {    // Don't stop forwarding until the user really wanted to change the preset
                UIManager.GetSceneWindow().StopForwardingAllEvents();
             }
        }

        public void CloseCalatogPreviewAndStopDesigning()
        {
            CloseCalatogPreviewAndStopDesigning(true);
        }

        /// <summary>
        /// Closes the panel. A pending hand-tool object that costs more than the available funds
        /// makes the tool cancel after the delay task is killed, but only when allowReset is set. A
        /// hidden panel also forgets its product and preset targets.
        /// </summary>
        public void CloseCalatogPreviewAndStopDesigning(bool allowReset)
        {
            bool kill = false;
            if (mDelayedShowTask != null)
            {
                //check if this is too expensive
                if (mPendingObjectGuid != ObjectGuid.InvalidObjectGuid && !mBuildBuyModel.NoCharge())
                {
                    // Example: value 500 with 300 available and allowReset set cancels the tool; a
                    // value of 0 never does.
                    int value = mBuildBuyModel.GetObjectValue(mPendingObjectGuid);
                    if (value != 0 && value > Responder.Instance.BuyModel.AvailableFunds && allowReset)
                    {
                        kill = true;
                    }
                }
                if (!Visible)
                {
                    mTargetProduct = null;
                    mTargetPreset = null;
                }
            }

            if (!mbProductChangeInProgress)
            {
                // The panel stays open during a product change.
                ShowHide(false);
            }

            KillDelayedShowTask();

            if (kill)
            {
                UserToolUtils.UserToolGeneric((uint)UserToolUtils.UserToolType.CancelUserTool, new ResourceKey(0, 0, 0));
            }
        }

        /// <summary>
        /// Puts the designer's current object in the scene, resets the camera and frames it;
        /// without a shown object it hides the 3D view and stops any pending blueprint sizing.
        /// </summary>
        private void UpdateThumbnail()
        {
            if (mObjectThumbnailWindow != null)
            {
                if (mObjectGuid.IsValid)
                {
                    if (mPreviewObject.IsValid)
                    {
                        SceneWindow.RemoveObject(mPreviewObject);
                        mPreviewObject = ObjectGuid.InvalidObjectGuid;
                    }
                    ObjectGuid finishedCustomized = ObjectDesigner.CurrentObject;
                    if (finishedCustomized.IsValid)
                    {
                        SceneWindow.AddObject(finishedCustomized);
                        mPreviewObject = finishedCustomized;

                        ResetCamera();
                        FrameObject(mPreviewObject);
                    }
                    mObjectThumbnailWindow.Visible = true;
                }
                else
                {
                    mObjectThumbnailWindow.Visible = false;
                    if (mObjectThumbnailWindowHider != null)
                    {
                        mObjectThumbnailWindowHider.Visible = false;
                        mDelayThumbCount = 0;
                        mObjectThumbnailWindow.Tick -= OnThumbTick;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one grid cell from the cell layout with a thumbnail and a data tag, marking
        /// ResourceKey and BuildBuyPreset cells with their content icon. Cells of disabled content
        /// types are skipped.
        /// </summary>
        private void AddPresetsGridItem(ItemGrid grid, ResourceKey layoutKey, object data, UIImage thumbnailA, ResourceKeyContentCategory contentType)
        {
            if (UIUtils.IsContentTypeDisabled(contentType))
            {
                return;
            }
            WindowBase itemWin = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
            if (itemWin != null)
            {
                CustomContentIcon icon = itemWin.GetChildByID((uint)ControlIDs.GridCustomContentIcon, true) as CustomContentIcon;
                if (icon != null)
                {
                    icon.Visible = true;
                    if (data is ResourceKey)
                    {
                        icon.ContentType = contentType;
                    }

                    if (data is BuildBuyPreset)
                    {
                        icon.ContentType = contentType;
                    }
                }

                Window win = itemWin.GetChildByID((uint)ControlIDs.GridThumbnailImage, true) as Window;
                if (win != null)
                {
                    ImageDrawable drawable = win.Drawable as ImageDrawable;
                    if (drawable != null)
                    {
                        drawable.Image = thumbnailA;
                    }
                }

                grid.AddItem(new ItemGridCellItem(itemWin, data));
            }
        }
#region PopulatePresetsGrid
        /// <summary>
        /// Lists the set's member ids, each with its first preset's medium thumbnail; sets of one
        /// member leave the grid empty.
        /// </summary>
        internal void PopulateStoreSetPresetsGrid(IFeaturedStoreItem storeItem)
        {
            mPresetItemGrid.Clear();

            List<ulong> setItems = storeItem.SetItems;
            if (setItems.Count > 1)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);
                foreach (ulong selectedKey in setItems)
                {
                    UIImage thumbnailA = UIUtils.GetUIImageFromThumbnailKey(new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(selectedKey, 0), ThumbnailSize.Medium));
                    AddPresetsGridItem(mPresetItemGrid, layoutKey, selectedKey, thumbnailA, ResourceKeyContentCategory.None);
                }
            }
        }

        /// <summary>
        /// Lists the store item's preset thumbnails, tagged by their thumbnail keys; a single
        /// thumbnail leaves the grid empty.
        /// </summary>
        internal void PopulateStoreItemPresetsGrid(IFeaturedStoreItem storeItem)
        {
            mPresetItemGrid.Clear();

            List<ThumbnailKey> setItems = storeItem.PresetThumbs;
            if (setItems.Count > 1)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);

                foreach (ThumbnailKey selectedKey in setItems)
                {
                    UIImage thumbnailA = UIUtils.GetUIImageFromThumbnailKey(selectedKey);
                    AddPresetsGridItem(mPresetItemGrid, layoutKey, selectedKey, thumbnailA, ResourceKeyContentCategory.None);
                }
            }
        }

        /// <summary>
        /// Lists every preset of the collection with its category and pack icon; other entries are
        /// skipped, and randomize and add-to-collection are disabled.
        /// </summary>
        internal void PopulateCollectionSetObjects(IBBCollectionData collectionItem)
        {
            mPresetItemGrid.Clear();

            List<object> setItems = UserToolUtils.GetCollectionPresetList(collectionItem.CollectionId);

            if (setItems.Count > 0)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);
                foreach (object setItem in setItems)
                {
                    BuildBuyPreset curPreset = setItem as BuildBuyPreset;
                    if (curPreset != null)
                    {
                        ResourceKeyContentCategory iconCategory = curPreset.ContentCategory;
                        iconCategory |= UIUtils.GetEPContentType(curPreset.Product.ProductResourceKey);

                        UIImage thumbnailA = UIManager.GetThumbnailImage(new ThumbnailKey(curPreset.KeyForThumbnail, ThumbnailSize.Small));
                        AddPresetsGridItem(mPresetItemGrid, layoutKey, curPreset, thumbnailA, iconCategory);
                    }
                }
            }
            mRandomizeButton.Enabled = false;
            mAddToCollectionButton.Enabled = false;
            mPresetItemGrid.Invalidate();
        }

        /// <summary>
        /// For a designable non-blueprint object, fills the grid with its presets. When the
        /// designer has no default preset id, the product key is added as a first cell. Optionally
        /// caches the default preset string. Randomize is enabled only for designable objects.
        /// </summary>
        internal void PopulatePresetsGrid(ObjectGuid currentObject, bool bOverrideDefualtPreset)
        {
            mPresetItemGrid.Clear();

            if (CompositorUtil.CanObjectBeDesigned(currentObject) && !mbIsBlueprint)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);
                uint defaultPresetId = ObjectDesigner.DefaultPresetId;

                bool bUsePreset = !(defaultPresetId == uint.MaxValue);
                ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(mBuildBuyModel.GetObjectProductKey(currentObject));
                // With no default preset id, the object's current design is cached as the default
                // and the product key is added as an extra first cell.
                if (!bUsePreset)
                {
                    if (bOverrideDefualtPreset)
                    {
                        mDefaultPreset = ObjectDesigner.GetObjectDesignPreset(currentObject);
                        mDefaultPresetId = uint.MaxValue;
                    }
                    ThumbnailKey thumbKey = mBuildBuyModel.GetObjectProductThumbnailKey(currentObject, ThumbnailSize.Small);
                    if (thumbKey.mDescKey != ResourceKey.kInvalidResourceKey)
                    {
                        UIImage thumbnailA = UIManager.GetThumbnailImage(thumbKey);
                        AddPresetsGridItem(mPresetItemGrid, layoutKey, thumbKey.mDescKey, thumbnailA, contentType);
                    }
                }
                else
                {
                    if (bOverrideDefualtPreset)
                    {
                        uint index = ObjectDesigner.GetDesignPresetIndexFromId(defaultPresetId);
                        mDefaultPreset = ObjectDesigner.GetDesignPreset(index);
                        mDefaultPresetId = defaultPresetId;
                    }
                }

                ResourceKey productResourceKey = mBuildBuyModel.GetObjectProductKey(mObjectGuid);
                uint[] myPresets = mBuildBuyModel.GetObjectPresetIdList(currentObject);
                for (int i = 0; i < myPresets.Length; i++)
                {
                    ThumbnailKey thumbKey = mBuildBuyModel.GetObjectProductThumbnailKey(currentObject, ThumbnailSize.Small);
                    if (thumbKey.mDescKey != ResourceKey.kInvalidResourceKey)
                    {
                        //append the file id
                        uint presetId = myPresets[i];
                        // The preset id replaces the low 24 bits of the thumbnail key's group,
                        // keeping its top byte, so each cell's tag identifies its preset.
                        thumbKey.mDescKey.GroupId = (thumbKey.mDescKey.GroupId & 0xFF000000) | (presetId & 0x00FFFFFF);
                        ResourceKeyContentCategory iconCategory = ResourceKeyContentCategory.None;
                        // Preset ids 0 and 0xFFFFFF get no custom-content icon.
                        if (presetId != 0x00FFFFFF && presetId != 0)
                        {
                            iconCategory = UIUtils.GetCustomContentType(productResourceKey, presetId);
                        }
                        UIImage thumbnailA = UIManager.GetThumbnailImage(thumbKey);
                        AddPresetsGridItem(mPresetItemGrid, layoutKey, thumbKey.mDescKey, thumbnailA, iconCategory);
                    }
                }
                mPresetItemGrid.SelectedItem = 0;
                mRandomizeButton.Enabled = true;
            }
            else
            {
                mRandomizeButton.Enabled = false;
            }
            mAddToCollectionButton.Enabled = true;
            mPresetItemGrid.Invalidate();
        }

        /// <summary>
        /// Lists a product's presets with their category and pack icons; a product with one preset
        /// leaves the grid empty and the selection cleared.
        /// </summary>
        internal void PopulatePresetsGrid(BuildBuyProduct product)
        {
            mPresetItemGrid.SelectedItem = -1;
            mPresetItemGrid.Clear();

            uint numPresets = product.NumPresets;
            if (numPresets > 1)    // Just one default - don't bother with the selector
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);
                ResourceKeyContentCategory iconCategory = ResourceKeyContentCategory.None;
                for (uint i = 0; i < numPresets; i++)
                {
                    BuildBuyPreset preset = product.PresetAtIndex(i);

                    ThumbnailKey key = new ThumbnailKey(preset.KeyForThumbnail, ThumbnailSize.Small);
                    UIImage thumbnailA = UIManager.GetThumbnailImage(key);

                    iconCategory = preset.ContentCategory;

                    iconCategory |= UIUtils.GetEPContentType(preset.Product.ProductResourceKey);

                    AddPresetsGridItem(mPresetItemGrid, layoutKey, preset, thumbnailA, iconCategory);
                }
                mPresetItemGrid.SelectedItem = 0;
                mRandomizeButton.Enabled = true;
            }
            mPresetItemGrid.Invalidate();
        }
#endregion PopulatePresetsGrid

        /// <summary>
        /// Loops until the designer is idle, yielding through Simulator.Sleep(0) between checks;
        /// the task callers use it before reading or changing designer state.
        /// </summary>
        private void WaitForObjectDesigner()
        {
            while (ObjectDesigner.IsProcessing)
            {
                Simulator.Sleep(0);
            }
        }

        /// <summary>
        /// Pushes the stored angles and zoom to the scene window.
        /// </summary>
        public void ResetCamera()
        {
            SceneWindow.SetCameraOrientation(this.mYaw, this.mPitch, this.mRoll, this.mZoom);
        }

        /// <summary>
        /// Blueprints look straight down with yaw 0 and keep their zoom, which SetWorkingObject
        /// sets from the footprint; other items get a fixed three-quarter view and zoom.
        /// </summary>
        private void SetDefaultCameraValues()
        {
            if (mbIsBlueprint)
            {
                mPitch = -MathUtils.kHalfPI;   //look straight down the Z-axis
                mYaw = 0.0f;
            }
            else
            {
                this.mPitch = -.25f;
                this.mYaw = .36f;
                this.mZoom = .92f;
            }
            this.mRoll = 0.0f;
        }

        // ------------------------------------------------------------------
        #region Timer Tasks

        void KillTimerTask(ref OneShotFunctionTask task)
        {
            // Destroys the queued task and nulls the caller's field, so the matching scheduler can
            // queue a new one.
            if (task != null)
            {
                Simulator.DestroyObject(task.ObjectId);
                task = null;
            }
        }

        /// <summary>
        /// Cancels every queued task without running it.
        /// </summary>
        void KillAllTimerTasks()
        {
            KillTimerTask(ref mDelayedShowTask);
            KillTimerTask(ref mSetupApplyPresetTask);
            KillTimerTask(ref mSetupSceneWindowTask);
            KillTimerTask(ref mDeleteCustomPresetTask);
            KillTimerTask(ref mSetupApplyRandomizePresetTask);
            KillTimerTask(ref mSetWorkingObjectTask);
            KillTimerTask(ref mSetWorkingProductTask);
            KillTimerTask(ref mSharePresetTask);
        }

        /// <summary>
        /// Runs each queued task now, in a fixed order, after killing its queued copy. The setup,
        /// delete and random tasks run before the object, product and share tasks.
        /// </summary>
        void FlushAllTimerTasks()
        {
            if (mSetupApplyPresetTask != null)
            {
                KillTimerTask(ref mSetupApplyPresetTask);
                SetupApplyPresetTask();
            }
            if (mSetupSceneWindowTask != null)
            {
                KillTimerTask(ref mSetupSceneWindowTask);
                SetupSceneWindow();
            }
            if (mDeleteCustomPresetTask != null)
            {
                KillTimerTask(ref mDeleteCustomPresetTask);
                DeleteCustomPreset();
            }
            if (mSetupApplyRandomizePresetTask != null)
            {
                KillTimerTask(ref mSetupApplyRandomizePresetTask);
                SetupApplyRandomizePresetTask();
            }
            if (mSetWorkingObjectTask != null)
            {
                KillTimerTask(ref mSetWorkingObjectTask);
                SetWorkingObject();
            }
            if (mSetWorkingProductTask != null)
            {
                KillTimerTask(ref mSetWorkingProductTask);
                SetWorkingProduct();
            }
            if (mSharePresetTask != null)
            {
                KillTimerTask(ref mSharePresetTask);
                SharePresetTask();
            }
        }
        #endregion Timer Tasks
        // ------------------------------------------------------------------

        private void DelayedShow()
        {
            // Shows the panel when anything is pending: it sets the hand-tool object
            // (InvalidObjectGuid keeps store and set previews) and calls ShowHide(true).
            if (mPendingObjectGuid != ObjectGuid.InvalidObjectGuid || mTargetProduct != null || mTargetPreset != null || mStoreItem != null || mCollectionItem != null)
            {
                SetObject(mPendingObjectGuid);
                mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;
                ShowHide(true);
            }
            // Clears the pending object and its own field in every case.
            mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;
            mDelayedShowTask = null;
        }

        /// <summary>
        /// Cancels the delayed show and forgets the pending hand-tool object.
        /// </summary>
        private void KillDelayedShowTask()
        {
            KillTimerTask(ref mDelayedShowTask);
            mPendingObjectGuid = ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Replaces any running delay with a new one of kDelayBeforeShowTime seconds, so quick
        /// changes of selection show only the last one.
        /// </summary>
        private void StartDelayedShowTask()
        {
            KillTimerTask(ref mDelayedShowTask);
            mDelayedShowTask = new OneShotFunctionTask(DelayedShow, StopWatch.TickStyles.TicksOneScSimMayNotRun, kDelayBeforeShowTime);
            Simulator.AddObject(mDelayedShowTask);
        }
    }
}
