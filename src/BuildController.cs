/*
 * Tracks which build item category is active, swaps in the tools window that goes with it, and
 * remembers the last tool used in each category. SetItemState is the entry point. It calls
 * SetItemStateNoUpdateTools, which hides the old tools window, saves the outgoing tool state into
 * mItemToolStates and records the new item state. That call also picks the deck or basement type,
 * tools window and puck button from the new state. SetItemState then restores the saved tool for
 * the new category through SetToolState. SetBrushToolState separately records which terrain brush
 * mode the brush size selector follows, and the fields mostly hold UI element handles and mode
 * flags.
 */
using System.Collections.Generic;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        #region Constants
        /// <summary>
        /// Equals uint.MaxValue, the 32-bit value with every bit set.
        /// </summary>
        private const uint kInvalidCategory = 4294967295u;
        /// <summary>
        /// Same all-bits-set value as kInvalidCategory, kept as a separate constant for tool modes.
        /// </summary>
        private const uint kInvalidToolMode = 4294967295u;
        /// <summary>
        /// With details an item is 172 by 54, which is 118 wider than the 54 by 54 size without
        /// details; the height is the same in both cases.
        /// </summary>
        private const uint kCatalogItemDetailsWidth = 172u;
        private const uint kCatalogItemDetailsHeight = 54u;
        private const uint kCatalogItemNoDetailsWidth = 54u;
        private const uint kCatalogItemNoDetailsHeight = 54u;
        private const float kMaxBrushSoftness = 10f;
        private const uint numTerrainBrushPanels = 2u;
        private const uint numTerrainBrushes = 12u;
        /// <summary>
        /// The show time (0.3) is shorter than the hide time (0.75), so the preview panel appears
        /// faster than it goes away.
        /// </summary>
        private const float PREVIEW_PANEL_SHOW_TIME = 0.3f;
        private const float PREVIEW_PANEL_HIDE_TIME = 0.75f;
        private const int CATALOG_MIN_WINDOW_WIDTH = 100;
        private const int CATALOG_POOL_BUTTON_WIDTH = 24;
        private const int CATALOG_RIGHT_GUTTER_WIDTH = 4;
        /// <summary>
        /// The collection gutter (37) is wider than the plain right gutter (4).
        /// </summary>
        private const int CATALOG_RIGHT_GUTTER_COLLECTION_WIDTH = 37;
        private const int CATALOG_SCROLLBAR_WIDTH = 20;
        private const ulong kBuildCategoryRabbitHole = 32UL;
        #endregion

        #region Fields
        private bool mCatalogNeedsARefresh;
        private List<object> mUnfilteredProductList;
        private List<object> mProductList;
        private List<object> mPresetList;
        private uint mCatalogFilter;
        private ItemGrid mCurrCatalogGrid;
        private ExpandableCatalogGrid mCurrExpandableCatalogGrid;
        private ToolMessageID mCurrentCatalogTool;
        private PuckController mPuckController;
        private IHudModel mHudModel;
        private BBCatalogPreviewPanelController mCatalogPreviewController;
        private WindowBase mCatalogPreviewPanelReshowWin;
        private Rect mOriginalCatalogPreviewPanelReshowWinArea;
        private BBSellPanelController mSellPanelController;
        /// <summary>
        /// The tools window shown for the current item state. It is hidden and cleared on every
        /// item-state change, and stays null for states that have no tools window of their own,
        /// such as Foundation or Deck.
        /// </summary>
        private Window mCurrentToolsWindow;
        private Window mCurrentCatalogWindow;
        private ItemGrid mCurrentCatalogGrid;
        private TabContainer mCurrentCatalogTabContainer;
        private Window mToolsPuckCAStyleBackgroundWin;
        private Text mTotalValueText;
        private Text mUnfurnishedValueText;
        private Window mCreateEditPaintToolsWindow;
        private Window mCreateEditToolsWindow;
        private Window mCreateToolsWindow;
        private Window mWallCreateAndPaintWindow;
        private TabContainer mWallPaintTabContainer;
        private ExpandableCatalogGrid mWallPaintCatalogGrid;
        private Window mWallCreateTypesWindow;
        private Window mFloorEditTypesWindow;
        private Window mFloorPaintTypesWindow;
        private TabContainer mFloorPaintTabContainer;
        private ExpandableCatalogGrid mFloorPaintCatalogGrid;
        private Button mFloorPaintCustomContentButton;
        private Window mGenericCatalogWindow;
        private ExpandableCatalogGrid mGenericCatalogGrid;
        private Button mGenericCustomContentButton;
        private TabContainer mGenericCatalogTabContainer;
        private Window mTerrainPaintToolsWindow;
        private Window mTerrainSculptToolsWindow;
        private Window mTerrainBrushesWindow;
        private Button mTerrainRaiseButton;
        private Button mTerrainLowerButton;
        private Button mTerrainLevelButton;
        private Button mTerrainWaterButton;
        private Button mTerrainSoftenTerrainButton;
        private Button mTerrainFlattenLotButton;
        private Window mTerrainPaintTypesWindow;
        private ExpandableCatalogGrid mTerrainPaintCatalogGrid;
        private Window mTerrainPaintBrushHolder;
        private Window mTerrainPaintEraseWindow;
        private Button mTerrainPaintCustomContentButton;
        private TabContainer mTerrainPaintTabContainer;
        private Button mWallCreateSelectWallButton;
        private Button mWallCreateSelectPaintButton;
        private Button mWallPaintSelectWallButton;
        private Button mWallPaintSelectPaintButton;
        private Button mWallCreateWallButton;
        private Button mWallCreateRoomButton;
        private Button mWallCreateDiagonalRoomButton;
        private Button mWallCreateHalfWallButton;
        private Button mWallPaintPanelButton;
        private Button mWallPaintRoomButton;
        private Button mFloorPaintTileButton;
        private Button mFloorPaintFillButton;
        private Button mHalfWallCreateWallButton;
        private Button mHalfWallCreateRoomButton;
        private Button mHalfWallCreateDiagonalRoomButton;
        private Button mHalfWallCreateHalfWallButton;
        private Window mHalfWallCatalogWindow;
        private ExpandableCatalogGrid mHalfWallCatalogGrid;
        private Button mHalfWallCustomContentButton;
        private Button mHalfWallCreateSelectPaintButton;
        private Button mHalfWallCreateSelectWallButton;
        private Window mFenceCatalogWindow;
        private ExpandableCatalogGrid mFenceCatalogGrid;
        private Button mFenceCatalogCreateWallButton;
        private Button mFenceCatalogCreateRoomButton;
        private Button mFenceCustomContentButton;
        private Button mFenceCreateFenceButton;
        private Button mFenceCreateGateButton;
        private Window mGatesCatalogWindow;
        private ExpandableCatalogGrid mGatesCatalogGrid;
        private Button mGatesCustomContentButton;
        private Button mGatesCreateFenceButton;
        private Button mGatesCreateGateButton;
        private Window mConstructionCatalogWindow;
        private ExpandableCatalogGrid mConstructionCatalogGrid;
        private Vector2 mConstructionCatalogGridInitialTopLeft;
        private Button mConstructionCustomContentButton;
        private TabContainer mConstructionCatalogTabContainer;
        private Window mConstructionCatalogColumnSizePanel;
        private Slider mColumnSizeSlider;
        private Text mColumnSizeText;
        private Window mGardeningCatalogWindow;
        private ExpandableCatalogGrid mGardeningCatalogGrid;
        private Button mGardeningCustomContentButton;
        private TabContainer mGardeningCatalogTabContainer;
        /// <summary>
        /// Becomes the current tools window whenever the item state switches to Pool, whether pools
        /// or fountains were chosen.
        /// </summary>
        private Window mPoolsCatalogWindow;
        private Button mPoolsCatalogToolButton;
        private Button mPoolSelectObjectsButton;
        private Window mPoolsMiddleWindow;
        private Button mPoolsCurvedAdjustableButton;
        private Window mPoolsCurvedAdjustableWindow;
        private Button mPoolsCurvedAdjustableConvexButton;
        private Button mPoolsCurvedAdjustableConcaveButton;
        private Slider mPoolsCurvedAdjustableWidthSlider;
        private Slider mPoolsCurvedAdjustableHeightSlider;
        private Text mPoolsCurvedAdjustableWidthText;
        private Text mPoolsCurvedAdjustableHeightText;
        private BuildBuyProduct mActivePoolCurvedAdjustableProduct;
        private Button mToolSelectionPuckPoolsButton;
        private Button mToolSelectionPuckFountainsButton;
        private Window mPoolObjectsCatalogWindow;
        private ExpandableCatalogGrid mPoolObjectsCatalogGrid;
        private Button mPoolObjectsCustomContentButton;
        private Button mPoolObjectsSelectPoolButton;
        private Button mPoolCatalogIconButton;
        private Button mPoolObjectsCatalogPoolObjectsButton;
        private Window mPoolsLeftMiddleWindow;
        private Window mPoolsLeftMiddleContracted;
        private Window mPoolsRightMiddle;
        private Window mPoolsRightMiddleExpanded;
        private Button mFountainCatalogToolButton;
        private Button mFountainSelectObjects;
        private Button mCurvedAdjustableFountainButton;
        private Button mFountainCatalogIconButton;
        private Button mFountainObjectsSelectFountainButton;
        private Button mFountainObjectsCatalogIconButton;
        private Window mRoofCatalogWindow;
        private Window mRoofCatalogSkewerWindow;
        private TabContainer mRoofCatalogTabContainer;
        private ExpandableCatalogGrid mRoofCatalogGrid;
        private Button mRoofCustomContentButton;
        private Slider mRoofPitchSlider;
        private Slider mRoofPagodaCurveSlider;
        private Button mAutoRoofOnButton;
        private Button mRemoveAllRoofsButton;
        private Button mAutoRoofOffButton;
        private Button mRoofPitchButton;
        private Window mFoundationCatalogWindow;
        /// <summary>
        /// Read only at the moment of entering the Foundation state: when selected the deck type
        /// becomes Foundation, otherwise DiagonalFoundation.
        /// </summary>
        private Button mFoundationCatalogSquareButton;
        private Button mFoundationCatalogDiagonalButton;
        private ExpandableCatalogGrid mFoundationCatalogGrid;
        private Button mFoundationCustomContentButton;
        private Window mStairsCatalogWindow;
        private Window mRailingsCatalogWindow;
        private ExpandableCatalogGrid mStairsCatalogGrid;
        private ExpandableCatalogGrid mRailingsCatalogGrid;
        private TabContainer mStairsTabContainer;
        private Button mStairsCatalogStairsButton;
        private Button mRailingsCatalogStairsButton;
        private Button mStairsCatalogRailingsButton;
        private Button mRailingsCatalogRailingsButton;
        private Button mAutoRailingsOnRadioButton;
        private Button mAutoRailingsOffRadioButton;
        private Slider mStairWidthSlider;
        private Button mStairsCustomContentButton;
        private Button mRailingsCustomContentButton;
        private Text mStairWidthNumeric;
        private Text mStairWidthText;
        private Text mAutoRailingText;
        private Text mAutoRailingOnText;
        private Text mAutoRailingOffText;
        private Button mStairsCatalogElevatorsButton;
        private Button mRailingsCatalogElevatorsButton;
        private Window mElevatorsCatalogWindow;
        private ExpandableCatalogGrid mElevatorsCatalogGrid;
        private Button mElevatorsCatalogElevatorsButton;
        private Button mElevatorsCatalogStairsButton;
        private Button mElevatorsCatalogRailingsButton;
        private Button mElevatorsCustomContentButton;
        private Window mBasementCatalogWindow;
        /// <summary>
        /// Read when entering the Basement state: when selected the basement type becomes
        /// ShapeRectangle, otherwise ShapeDiamond.
        /// </summary>
        private Button mBasementCatalogSquareButton;
        private Button mBasementCatalogDiagonalButton;
        private Window mCollectionWindow;
        private ItemGrid mCollectionGrid;
        private Window mCollectionBackgroundWindow;
        private Button mOrganizeCollectionsButton;
        private Button mDeleteCollectionButton;
        private Button mEditCollectionButton;
        private Window mCollectionCatalogWindow;
        private ExpandableCatalogGrid mGridCollection;
        private Button mDeleteItemFromCollectionButton;
        private Button mOrganizeCollectionItemsButton;
        private Button mButtonFilterCollection;
        private WindowBase mNoCollectionWindow;
        private CatalogProductFilter mCatalogProductFilter;
        private Window mCatalogPuckWindow;
        private Window mToolsPuckWin;
        private Window mMiddlePuckWin;
        private Window mModePuckWin;
        private Window mCatalogPuckNormalBackgroundWin;
        private Window mCatalogPuckUndoRedoBackgroundWin;
        private Button mCatalogPuckUndoButton;
        private Button mCatalogPuckRedoButton;
        private Button mMiddlePuckBackButton;
        private Button mCatalogPuckSellButton;
        private Button mCatalogHandToolButton;
        private Button mCatalogDesignToolButton;
        private Button mCatalogEyeDropperToolButton;
        private Button mCatalogDayNightButton;
        private Button mCatalogIndoorGridButton;
        private Button mCatalogCollectionButton;
        private Button mExitCatalogCollectionButton;
        private WindowBase mCollectionsTabHolder;
        private Button mWallPaintCustomContentButton;
        private ControlID mControlSelection;
        private IBuildModel mBuildModel;
        private bool mbNoCharge;
        /// <summary>
        /// Decides, on entering the Pool state, whether the deck type is Fountain or Pool and which
        /// puck button (fountain or pools) gets selected.
        /// </summary>
        private bool mbEnteredThroughFountain;
        private WallToolState mWallToolState;
        private WallToolState mWallPaintToolState;
        private FloorToolState mFloorToolState;
        private uint mCategoryAssociatedWithCatalog;
        private FenceCreateType mFenceCreateType;
        private BasementType mBasementType;
        private RoofType mRoofType;
        private StairType mStairType;
        private BuildBuyProduct mAutoRoofProduct;
        private uint mRoomCategoryFlagsToExclude;
        private bool mSquareBrush;
        private int mLastGroundCoverProductIndex;
        private bool mbTriggersCallbackConnected;
        private float mPreDesignZoom;
        private bool mbCompositorActive;
        private bool mbCompositorSaveMiddlePuckVisibility;
        /// <summary>
        /// Public, so other code can read or set the collection identity and position directly.
        /// </summary>
        public ulong CollectionId;
        public int CollectionIndex;
        /// <summary>
        /// Static, so one collection-mode flag is shared by every BuildController instance rather
        /// than held per window.
        /// </summary>
        private static bool sCollectionMode;
        private bool mbFilter;
        private bool mbChangeBrush;
        private bool mbForceResizeCatalogGrid;
        private CommandHandler mShowAssetNamesHandler;
        #endregion

        #region Methods
        /// <summary>
        /// Switches the item state without choosing a tool and returns whether anything changed. It
        /// proceeds when the state differs, when the current tool is generic, or when the target is
        /// Collections. Collections therefore always re-runs, even if it is already the active
        /// state. On false, nothing is touched and the old window and tool stay as they were.
        /// </summary>
        private bool SetItemStateNoUpdateTools(ItemState state)
        {
            if (mItemState != state || IsGenericToolState(mToolState) || state == ItemState.Collections)
            {
                // The old tools window must be hidden before the switch below may pick a new one.
                // Otherwise going from Land to GroundCover would leave the sculpt and paint
                // windows both visible.
                if (mCurrentToolsWindow != null)
                {
                    mCurrentToolsWindow.Visible = false;
                    mCurrentToolsWindow = null;
                }

                // Saves the outgoing tool only for a real category and a non-generic tool. So
                // leaving Land while using Raise stores Raise in the Land slot (if Raise is not
                // generic), while a generic tool leaves that slot holding whatever was saved
                // before.
                if (mItemState != ItemState.Unknown && IsGenericToolState(mToolState) == false)
                {
                    // This must run before mToolState is reset below. If the order were swapped,
                    // Unknown would be saved and the category would lose its last tool.
                    mItemToolStates[(int)mItemState] = mToolState;
                }

                mItemState = state;
                // Leaves the tool undecided; SetItemState fills it in afterwards from the saved
                // per-category entry, while direct callers of this method keep Unknown.
                mToolState = ToolState.Unknown;

                // Stays Unknown for states that highlight no puck button, which makes the button
                // lookup below skip.
                ControlID id = ControlID.Unknown;
                switch (state)
                {
                    // States not listed here leave the deck and basement types unchanged and get
                    // no tools window or puck button.
                    case ItemState.Foundation:
                        mDeckType = mFoundationCatalogSquareButton.Selected ? DeckType.Foundation : DeckType.DiagonalFoundation;
                        break;
                    case ItemState.Deck:
                        mDeckType = DeckType.Deck;
                        break;
                    case ItemState.Pool:
                        // The same Pool state serves pools and fountains; the flag picks both the
                        // deck type and, two lines down, the matching puck button.
                        mDeckType = mbEnteredThroughFountain ? DeckType.Fountain : DeckType.Pool;
                        mCurrentToolsWindow = mPoolsCatalogWindow;
                        id = mbEnteredThroughFountain ? ControlID.ToolSelectionPuckFountainButton : ControlID.ToolSelectionPuckPoolsButton;
                        break;
                    case ItemState.Land:
                        mCurrentToolsWindow = mTerrainSculptToolsWindow;
                        id = ControlID.ToolSelectionPuckTerrainSculptButton;
                        break;
                    case ItemState.GroundCover:
                        mCurrentToolsWindow = mTerrainPaintToolsWindow;
                        id = ControlID.ToolSelectionPuckTerrainPaintButton;
                        break;
                    case ItemState.Basement:
                        mBasementType = mBasementCatalogSquareButton.Selected ? BasementType.ShapeRectangle : BasementType.ShapeDiamond;
                        break;
                }

                if (id != ControlID.Unknown)
                {
                    // The `as` cast gives null when the child is missing or is not a Button, and
                    // the null check then skips the selection instead of throwing.
                    Button button = GetChildByID((uint)id, true) as Button;
                    if (button != null)
                    {
                        button.Selected = true;
                    }
                }

                // Null for the states without a tools window, so for them nothing is shown and the
                // previous window stays hidden.
                if (mCurrentToolsWindow != null)
                {
                    mCurrentToolsWindow.Visible = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Public-facing form of the switch. When the item state changed, it also restores the tool
        /// last saved for the new category. For example, returning to Land after leaving it with a
        /// stored Raise tool calls SetToolState(Raise).
        /// </summary>
        private void SetItemState(ItemState state)
        {
            if (SetItemStateNoUpdateTools(state))
            {
                // Indexing by (int)mItemState requires mItemToolStates to have a slot for every
                // item state value. Unknown has no saved tool, so it maps to ToolState.Unknown.
                ToolState toolState = mItemState != ItemState.Unknown
                    ? mItemToolStates[(int)mItemState]
                    : ToolState.Unknown;

                SetToolState(toolState);
            }

            // Posted on every call, including calls where the state did not change and no tool was
            // restored.
            World.PostTelemetryEvent(World.TelemetryEventID.ItemsPlaced, (int)state, 0);
        }

        /// <summary>
        /// Records which brush mode the brush size selector follows. Only the six terrain states
        /// listed update it; any other state is ignored, so the previous brush mode stays in
        /// effect.
        /// </summary>
        private void SetBrushToolState(ToolState state)
        {
            switch (state)
            {
                // Painting, erasing, raising, lowering, water and smoothing share one selector
                // state, so switching between them carries the brush size choice across.
                case ToolState.Paint:
                case ToolState.Erase:
                case ToolState.Raise:
                case ToolState.Lower:
                case ToolState.Water:
                case ToolState.Smoothen:
                    {
                        mBrushSizeSelectorState = state;
                        break;
                    }
            }
        }
        #endregion
    }
}
