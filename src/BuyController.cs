/*
 * Hosts the build/buy catalog window as one shared instance that the static members create, show,
 * hide, query and tear down. Load builds the layout, keeps the window whose export ID is 1 in
 * sController and records the lot id; Unload clears it again. Every static accessor checks
 * sController first, so calls made before Load or after Unload fall back to defaults instead of
 * touching a window. The tooltip members look up the catalog grid cell under the cursor and choose
 * what to show from the type of the cell's tag. CreateTooltip also moves the tooltip so it stays
 * inside the UI area above the grid.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Rect = Sims3.SimIFace.Rect;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        /// <summary>
        /// Flags read and written by other parts of this partial class; they start enabled.
        /// </summary>
        private bool mbHandtoolResetEnabled = true;
        private bool mClearGridSelectionOnDelete = true;
        private const float PREVIEW_PANEL_SHOW_TIME = 0.3f;
        private const float PREVIEW_PANEL_HIDE_TIME = 0.75f;
        /// <summary>
        /// Layout constants for the concise catalog panels and the pucks around them; the sizes are
        /// in UI units.
        /// </summary>
        private const int kNumberNotableItemsToShow = 18;
        private const float ITEM_CONCISE_WIDTH = 54f;
        private const float kTabWidth = 43f;
        private const float kTabContainerPadding = 30f;
        private readonly Vector2 GRID_CATEGORY_CONCISE_DIMENSIONS = new Vector2(9f, 2f);
        private readonly Vector2 GRID_ROOM_CONCISE_DIMENSIONS = new Vector2(9f, 2f);
        private readonly Vector2 GRID_INVENTORY_CONCISE_DIMENSIONS = new Vector2(9f, 2f);
        private readonly uint SCROLL_BAR_WIDTH = 17;
        private readonly uint PUCK_EXTRA = 30;
        private readonly uint PUCK_EXTRA_INVENTORY = 50;
        private readonly uint MIDDLE_PUCK_MIN_SIZE = 400;
        private readonly uint MIDDLE_PUCK_PADDING = 12;
        /// <summary>
        /// Masks that stand for "every category" in each filter; the sub-category masks use all 64
        /// bits set.
        /// </summary>
        private readonly uint ROOM_CATEGORY_ALL = uint.MaxValue;
        private readonly uint BUILD_CATEGORY_ALL = 4026531839;
        private readonly uint BUY_CATEGORY_ALL = 3221225471;
        private readonly ulong BUY_SUBCATEGORY_ALL = ulong.MaxValue;
        private readonly ulong BUY_SUBCATEGORY2_ALL = ulong.MaxValue;
        private readonly ulong BUY_ROOM_SUBCATEGORY_ALL = ulong.MaxValue;
        /// <summary>
        /// Index of the top bit in the 64-bit sub-category masks above.
        /// </summary>
        private readonly byte BUY_SUBCATEGORY_HIGHEST_BIT = 63;
        private uint[] mCatalogueExceptions = new uint[3]
    {
      115926747U,
      115926748U,
      115926753U
    };
        /// <summary>
        /// Starts true; IsSimless reports this value while a controller is loaded.
        /// </summary>
        private bool mbInSimlessBuildMode = true;
        /// <summary>
        /// Layout keys and caches for the catalog cell windows, so cell windows built from these
        /// layouts can be kept and reused.
        /// </summary>
        private static readonly ResourceKey kBuyCatalogItemKey = ResourceKey.CreateUILayoutKey("BuyCatalogItem", 0U);
        private static readonly ResourceKey kBuildCatalogPatternItemKey = ResourceKey.CreateUILayoutKey("BuildCatalogPatternItem", 0U);
        private List<WindowBase> mBuyCatalogGridItemCache = new List<WindowBase>();
        private List<WindowBase> mBuildCatalogPatternGridItemCache = new List<WindowBase>();
        /// <summary>
        /// Starts at -1, and ObjectGuid.InvalidObjectGuid marks the task fields, so each means
        /// "none yet" until another part of the class sets it.
        /// </summary>
        private int mLastItemPlaced = -1;
        private ObjectGuid mManualPlaceTask = ObjectGuid.InvalidObjectGuid;
        private ObjectGuid mManualAutoPlaceTask = ObjectGuid.InvalidObjectGuid;
        public bool mIsBuildModeAllowed = true;
        public bool mIsBuyModeAllowed = true;

        /// <summary>
        /// UseDefaultTiming reads these tunables; the three timing values below are used only when
        /// this flag is false.
        /// </summary>
        [Tunable]
        [TunableComment("Set to false if Buy Controller is going to use these tunable values.")]
        private static bool kToolTip_Use_ToolTipManager_Defaults = true;
        [Tunable]
        [TunableComment("Time before tooltip show up.")]
        private static float kToolTip_BuyController_StartTime = 1.5f;
        [Tunable]
        [TunableComment("Timeout time, when tooltip will go away. Set to -1 if tooltip should always display when on")]
        private static float kToolTip_BuyController_TimeoutTime = 15f;
        [Tunable]
        [TunableComment("Transition Time when to use start time after rolling off another tooltip item. Set to -1 if transition time will use Tooltip Manager Default")]
        private static float kToolTip_BuyController_TransitionTime = -1f;
        private Hud.PuckController mPuckController;
        private BBSellPanelController mSellPanelController;
        private BBCatalogPreviewPanelController mCatalogPreviewController;
        private WindowBase mCatalogPreviewPanelReshowWin;
        private Rect mOriginalCatalogPreviewPanelReshowWinArea;
        private WindowBase mWindowSortByRoom;
        private WindowBase mWindowSortByRoomEmpty;
        private WindowBase mWindowSortByFunction;
        private WindowBase mWindowFamilyInventory;
        private WindowBase mWindowStoreNotable;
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
        private ExpandableCatalogGrid mGridSortByRoom;
        private ExpandableCatalogGrid mGridSortByFunction;
        private ExpandableCatalogGrid mGridInventory;
        private ExpandableCatalogGrid mGridStoreNotable;
        private ItemGrid mGridDebug;
        /// <summary>
        /// Current catalog filter state: category, two sub-category levels and room masks.
        /// </summary>
        private uint mCurrCategoryFilter;
        private ulong mCurrSubCategoryFilter;
        private ulong mCurrSubCategory2Filter;
        private ulong mCurrRoomSubCategoryFilter;
        private List<ulong> mCurrRoomSubCategoryFilterParts;
        private uint mCurrRoomFilter;
        private uint mRoomCategoryFlagsToExclude;
        private Button mCurrSelectedByRoomButton;
        private Button mButtonFilterSortByRoom;
        private Button mButtonFilterSortByFunction;
        private CatalogProductFilter mCatalogProductFilter;
        private Button mButtonShopModeSortByRoom;
        private Button mButtonShopModeSortByFunction;
        private Button mButtonShopModeNotable;
        private Button mButtonShopModeEmpty;
        private Window mShopModeByRoomBorder;
        private Window mShopModeByFunctionBorder;
        private Window mShopModeNotableBorder;
        private Window mShopModeEmptyBorder;
        private bool mbNoCharge;
        public int CollectionIndex;
        public ulong CollectionId;
        private Text mSimPointBalance;
        private Button mBuySimPointsButton;
        private Window mSimPointsWindow;
        private TabContainer mTabContainerSortByRoom;
        private TabContainer mTabContainerSortByFunction;
        private WindowBase mFamilyInventoryDragDropWindow;
        private TabContainer mTabContainer;
        private ItemGrid mCatalogGrid;
        private ExpandableCatalogGrid mExpandableCatalogGrid;
        private Text mFamilyInventoryInstructionText;
        private Button mFamilyInventorySellAllButton;
        private Button mFamilyInventorySellButton;
        private Rect mOriginalCatalogGridArea;
        private IBuyModel mBuyModel;
        private Button mFilterAllButton;
        private Button mUndoButton;
        private Button mRedoButton;
        private Text mTotalValueText;
        private Text mUnfurnishedValueText;
        private bool mbUseBackButton;
        private EventArgs mOptionalInitArgs;
        /// <summary>
        /// Current page and catalog type; CreateTooltip checks mCurrCatalogType to pick the
        /// inventory tooltip layout.
        /// </summary>
        private BuyController.CatalogPageState mCatalogPageState;
        private bool mbTriggersCallbackConnected;
        private BuyController.CatalogType mCurrCatalogType;
        /// <summary>
        /// Shared statics: the loaded layout and the controller found in it, both set by Load and
        /// cleared by Unload.
        /// </summary>
        private static Layout sLayout;
        private static BuyController sController;
        private static List<BuyController.Category> sCategoryList;
        private static List<BuyController.Catalog> sCatalogList;
        private static Dictionary<uint, BuyController.RoomCatalogButtonInfo> mRoomCatalogButtonInfoDict;
        private static bool sBuyDebug;
        internal static bool sbShowDebugAssetNames;
        private Window mToolsPuckWin;
        private Window mToolsPuckNormalBackgroundWin;
        private Window mToolsPuckUndoRedoBackgroundWin;
        private Window mToolsPuckCAStyleBackgroundWin;
        private Button mDesignButton;
        private Button mHandButton;
        private Button mSellButton;
        private Button mCloneButton;
        private Button mDayNightToggleButton;
        private Button mIndoorGridToggleButton;
        private Button mCollectionButton;
        private Window mCatalogDivider;
        private Window mCategorySelectionPanel;
        private Window mMiddlePuckWin;
        private Window mCatalogSubsetSelectionWin;
        private Window mMiddlePuckDivider;
        private Window mMiddlePuckControlsStartMarker;
        private Button mCatalogCategoryModeButton;
        private Button mCatalogRoomModeButton;
        private Button mCatalogInventoryModeButton;
        private Button mCatalogStoreNotableModeButton;
        /// <summary>
        /// Lot id recorded by Load; it is not reset when Load fails or when Unload runs.
        /// </summary>
        private static ulong mLotId;
        private IHudModel mHudModel;
        private bool mbFilter;
        private float mDefaultSortByRoomWidth;
        private uint mDefaultSortByRoomGridColumns;
        private float mDefaultSortByFunctionWidth;
        private uint mDefaultSortByFunctionGridColumns;
        private float mDefaultInventoryWidth;
        private uint mDefaultInventoryGridColumns;
        private float mDefaultCollectionsWidth;
        private uint mDefaultCollectionsGridColumns;
        private float mDefaultStoreNotableWidth;
        private uint mDefaultStoreNotableGridColumns;
        private IInventory mFamilyInventory;
        private bool mbBuyModeHandToolEventsRegistered;
        private bool mbInventoryEventsRegistered;
        private InventoryItemWin mClickedItemWin;
        private InventoryItemWin mLastHighlightedItemWin;
        private InventoryItemWin mLastDragHighlightedWin;
        private bool mbLastDragCanStack;
        private InventoryItemWin.InsertionType mInsertionType;
        private bool mbDragging;
        private SceneMgrWindow mLiveDragHelper;
        private InventoryPanel.InventoryDragInfo mDragInfo;
        private InventoryItemWin mZoopWindow;
        private const float kZoopDuration = 0.2f;
        private const float kZoopDurationPlusDelta = 0.25f;
        private BuyController.PopulateGridTaskHelper mPopulateGridTaskHelper;
        /// <summary>
        /// Sorts featured store items by descending Score. For scores 5 and 3,
        /// fsi2.Score.CompareTo(fsi1.Score) is 3.CompareTo(5), a negative result, so the 5 goes
        /// first. A non-featured first argument returns -1, and a featured first argument with a
        /// non-featured second returns 1.
        /// </summary>
        private static readonly Comparison<object> FSIComparer = new Comparison<object>((obj1, obj2) => {
            IFeaturedStoreItem fsi1 = obj1 as IFeaturedStoreItem;
            if (fsi1 != null)
            {
                IFeaturedStoreItem fsi2 = obj2 as IFeaturedStoreItem;
                if (fsi2 != null)
                    return fsi2.Score.CompareTo(fsi1.Score);
                else
                    return 1;
            }
            else
                return -1;
        });
        /// <summary>
        /// Static flag shared by every instance, where other instance fields are per window.
        /// </summary>
        private static bool changingShopMode = false;
        private float mPreDesignZoom;
        private bool mbCompositorActive;
        private bool mbCompositorSaveMiddlePuckVisibility;
        private List<object> mFailedAutoPlaceProducts;
        private StyledNotification mManualAutoPlaceNotification;
        private bool mIsEp6RestrictionEnabled;
        private uint mNumObjectsInGrid;
        private CommandHandler mShowAssetNamesHandler;

        /// <summary>
        /// Camera step sizes and timing; yaw moves in 45-degree ticks by default.
        /// </summary>
        [Tunable]
        [TunableComment("Zoom Tick amount.")]
        internal static int kZoomIncrement = 10;
        [TunableComment("Pitch Tick amount.")]
        [Tunable]
        internal static int kPitchIncrement = 10;
        [Tunable]
        [TunableComment("Yaw Tick amount.")]
        internal static int kYawIncrement = 45;
        [Tunable]
        [TunableComment("Time to determine a click (in seconds).")]
        internal static float kClickTime = 0.3f;
        [TunableComment("Camera Lerp time on click (in seconds)")]
        [Tunable]
        internal static float kLerpTime = 0.5f;

        /// <summary>
        /// The HUD model and the puck, sell panel and preview controllers exist from construction
        /// onward, before Load's caller does anything with the window.
        /// </summary>
        public BuyController(uint winHandle)
            : base(winHandle)
        {
            this.mHudModel = HudController.Instance.Model;
            this.mPuckController = new Hud.PuckController();
            this.mSellPanelController = new BBSellPanelController();
            this.mCatalogPreviewController = new BBCatalogPreviewPanelController();
        }

        /// <summary>
        /// Runs once, before the type is first used. It puts the statics into their unloaded state
        /// and then loads the category data with LoadCategoryXML, so the category lists are filled
        /// before any Load call.
        /// </summary>
        static BuyController()
        {
            BuyController.sLayout = (Layout)null;
            BuyController.sController = (BuyController)null;
            BuyController.mRoomCatalogButtonInfoDict = (Dictionary<uint, BuyController.RoomCatalogButtonInfo>)null;
            BuyController.sBuyDebug = false;
            BuyController.sbShowDebugAssetNames = false;
            BuyController.mLotId = 0UL;
            BuyController.LoadCategoryXML();
        }

        /// <summary>
        /// Returns a nonzero id for the grid cell under the mouse, and 0 when the grid is missing
        /// or hidden, the mouse is over no cell, or the tag is of no known type. The mouse position
        /// is converted from parent-window space to screen space and then to grid space. Tag types
        /// are checked in order: product, preset with a product, inventory stack, featured item,
        /// then collection.
        /// </summary>
        ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            ItemGridCellItem tooltipItem = new ItemGridCellItem();
            if (this.mCatalogGrid != (WindowBase)null && this.mCatalogGrid.Visible && this.mCatalogGrid.GetItemAtPosition(this.mCatalogGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref tooltipItem))
            {
                BuildBuyProduct buildBuyProduct = tooltipItem.mTag as BuildBuyProduct;
                if (buildBuyProduct != (BuildBuyProduct)null)
                    return buildBuyProduct.ProductResourceKey.InstanceId;
                BuildBuyPreset buildBuyPreset = tooltipItem.mTag as BuildBuyPreset;
                if (buildBuyPreset != null && buildBuyPreset.Product != (BuildBuyProduct)null)
                    return buildBuyPreset.Product.ProductResourceKey.InstanceId;
                IInventoryItemStack inventoryItem = tooltipItem.mTag as IInventoryItemStack;
                // Inventory stacks use the cell window's InstanceID instead of a product key, so
                // two cells holding the same product still give different ids.
                if (inventoryItem != null)
                    return tooltipItem.mWin.InstanceID;
                IFeaturedStoreItem featuredStoreItem = tooltipItem.mTag as IFeaturedStoreItem;
                if (featuredStoreItem != null)
                    return featuredStoreItem.InstanceID;
                IBBCollectionData bbCollectionData = tooltipItem.mTag as IBBCollectionData;
                if (bbCollectionData != null)
                    return bbCollectionData.CollectionId;
            }
            return 0UL;
        }

        /// <summary>
        /// Builds the tooltip for the cell under the mouse and sets tooltipPosition to a clamped
        /// screen position. A preset stands in for its product. Inventory stacks with at least one
        /// item, featured items and collections each get their own tooltip type. Null is returned
        /// when the mouse is over no cell or the tag matches no type.
        /// </summary>
        Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            ItemGridCellItem tooltipItem = new ItemGridCellItem();
            if (this.mCatalogGrid.GetItemAtPosition(this.mCatalogGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref tooltipItem))
            {
                BuildBuyProduct product = tooltipItem.mTag as BuildBuyProduct;
                if (product == (BuildBuyProduct)null)
                {
                    BuildBuyPreset preset = tooltipItem.mTag as BuildBuyPreset;
                    if (preset != null)
                        product = preset.Product;
                }
                Tooltip tooltip = (Tooltip)null;
                if (product != (BuildBuyProduct)null)
                {
                    // Outside the inventory catalog, the tooltip gets name, price and a flag that
                    // is true only when the cell's shade colour ARGB equals uint.MaxValue. With
                    // sbShowDebugAssetNames on, the name is the object's instance name when that
                    // name is non-empty.
                    if (this.mCurrCatalogType != BuyController.CatalogType.Inventory)
                    {
                        if (BuyController.sbShowDebugAssetNames && !string.IsNullOrEmpty(product.ObjectInstanceName))
                            tooltip = (Tooltip)new BuyController.BuyItemTooltip(product.ObjectInstanceName, product.Price, tooltipItem.mWin.ShadeColor.ARGB == uint.MaxValue);
                        else
                            tooltip = (Tooltip)new BuyController.BuyItemTooltip(Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName), product.Price, tooltipItem.mWin.ShadeColor.ARGB == uint.MaxValue);
                    }
                    else
                        tooltip = (Tooltip)new BuyController.BuyItemTooltip(Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName), product.Description, product.Price);
                }
                else
                {
                    IInventoryItemStack inventoryItem = tooltipItem.mTag as IInventoryItemStack;
                    if (inventoryItem != null && inventoryItem.Count > 0)
                    {
                        // The HUD model builds this tooltip and may change tooltipPosition through
                        // the ref. NotifyTooltipHidden later tells the same model when the tooltip
                        // is hidden.
                        tooltip = Responder.Instance.HudModel.GetTooltipForInventoryItem(mousePosition, mousedOverWindow, inventoryItem.TopObject, ref tooltipPosition);
                    }
                    else
                    {
                        IFeaturedStoreItem featuredStoreItem = tooltipItem.mTag as IFeaturedStoreItem;
                        if (featuredStoreItem != null)
                        {
                            tooltip = (Tooltip)new FeaturedStoreItemTooltip(featuredStoreItem);
                        }
                        else
                        {
                            IBBCollectionData bbCollectionData = tooltipItem.mTag as IBBCollectionData;
                            if (bbCollectionData != null)
                                tooltip = (Tooltip)new CollectionsSetTooltip(bbCollectionData);
                        }
                    }
                }
                if (tooltip != null)
                {
                    // The allowed area is the top UI window's rectangle with its bottom moved up
                    // to the grid's top edge, so the tooltip never covers the grid.
                    float GridWindowTop = this.mCatalogGrid.WindowToScreen(new Vector2(0f, 0f)).y;

                    // Places the tooltip's top-left at the offset cursor position, raised by the
                    // tooltip's own height, so by default it sits above the cursor.
                    Vector2 tooltip_screenpos = tooltip.TooltipWindow.Parent.ScreenToWindow(tooltipPosition + TooltipManager.TOOLTIP_OFFSET) - new Vector2(0f, tooltip.TooltipWindow.Area.Height);

                    Vector2 uiTopArea_topLeft = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.TopLeft);
                    Vector2 uiTopArea_bottomRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
                    uiTopArea_bottomRight.y = GridWindowTop;

                    Rect uiTopArea = new Rect(uiTopArea_topLeft, uiTopArea_bottomRight);

                    Vector2 tooltipWindow_topLeft = tooltip.TooltipWindow.Parent.WindowToScreen(tooltip_screenpos);

                    Vector2 tooltipWindow_btmRight = tooltip.TooltipWindow.Parent.WindowToScreen(tooltip_screenpos + new Vector2(tooltip.TooltipWindow.Area.Width, tooltip.TooltipWindow.Area.Height));

                    Rect tooltipWindow = new Rect(tooltipWindow_topLeft, tooltipWindow_btmRight);

                    // Clamps in screen space. A right-edge overflow moves the tooltip left by that
                    // amount: with the area's right edge at 1000 and the tooltip spanning 900 to
                    // 1100, x becomes 800. The bottom check runs last, so it wins over the top
                    // check when the tooltip is taller than the area.
                    Vector2 newTopLeft = tooltipWindow.TopLeft;
                    if (tooltipWindow.BottomRight.x > uiTopArea.BottomRight.x)
                        newTopLeft.x = tooltipWindow.TopLeft.x - (tooltipWindow.BottomRight.x - uiTopArea.BottomRight.x);
                    if (tooltipWindow.TopLeft.y < uiTopArea.TopLeft.y)
                        newTopLeft.y = uiTopArea.TopLeft.y;
                    if (tooltipWindow.BottomRight.y > uiTopArea.BottomRight.y)
                        newTopLeft.y = tooltipWindow.TopLeft.y - (tooltipWindow.BottomRight.y - uiTopArea.BottomRight.y);

                    // The value written back is in screen coordinates, because the rectangle was
                    // converted with WindowToScreen.
                    tooltipPosition = newTopLeft;

                    return tooltip;
                }
            }
            return (Tooltip)null;
        }

        /// <summary>
        /// Pairs with the inventory branch of CreateTooltip. It looks up the cell under the current
        /// cursor position, and for a non-empty inventory stack it tells the HUD model that its top
        /// object's tooltip was hidden.
        /// </summary>
        void ITooltippable.NotifyTooltipHidden()
        {
            ItemGridCellItem tooltipItem = new ItemGridCellItem();
            if (this.mCatalogGrid.GetItemAtPosition(this.mCatalogGrid.ScreenToWindow(UIManager.GetCursorPosition()), ref tooltipItem))
            {
                IInventoryItemStack inventoryItem = tooltipItem.mTag as IInventoryItemStack;
                if (inventoryItem != null && inventoryItem.Count > 0)
                    Responder.Instance.HudModel.NotifyTooltipHidden(inventoryItem.TopObject);
            }
        }

        /// <summary>
        /// Returns true to keep the tooltip manager's defaults; in that case the ref values stay
        /// unchanged. When the flag is false, the tunables overwrite all three values and false is
        /// returned.
        /// </summary>
        bool ITooltippable.UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
        {
            if (!BuyController.kToolTip_Use_ToolTipManager_Defaults)
            {
                startTime = BuyController.kToolTip_BuyController_StartTime;
                timeoutTime = BuyController.kToolTip_BuyController_TimeoutTime;
                transitionTime = BuyController.kToolTip_BuyController_TransitionTime;
            }
            return BuyController.kToolTip_Use_ToolTipManager_Defaults;
        }

        /// <summary>
        /// Records the lot id, loads the "Buy" layout into the BuildBuy UI category and takes the
        /// window with export ID 1 as the controller. Returns true only when that window is a
        /// BuyController. Otherwise the layout is shut down, disposed and cleared, so Active stays
        /// false, although mLotId keeps the new value.
        /// </summary>
        public static bool Load(ulong lotId)
        {
            BuyController.mLotId = lotId;
            ResourceKey key = ResourceKey.CreateUILayoutKey("Buy", 0U);
            BuyController.sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.BuildBuy);
            if (BuyController.sLayout != null)
            {
                // The tutorial mask switches to buy as soon as the layout loads, even if the
                // controller lookup below then fails.
                TutorialControlMask.ShowBuy();
                TutorialBubbleDialog.HideArrow();
                BuyController.sController = BuyController.sLayout.GetWindowByExportID(1U) as BuyController;
                if (BuyController.sController != (WindowBase)null)
                    return true;
                BuyController.sLayout.Shutdown();
                BuyController.sLayout.Dispose();
                BuyController.sLayout = (Layout)null;
            }
            return false;
        }

        /// <summary>
        /// Clears sController before the layout is torn down, so Active and the other static
        /// accessors report "not loaded" from here on. With no layout loaded, only the tutorial
        /// calls and the reset of sController take effect.
        /// </summary>
        public static void Unload()
        {
            TutorialBubbleDialog.ShowDelayedArrow();
            TutorialControlMask.ShowLive();
            BuyController.sController = (BuyController)null;
            if (BuyController.sLayout == null)
                return;
            BuyController.sLayout.Shutdown();
            BuyController.sLayout.Dispose();
            BuyController.sLayout = (Layout)null;
        }

        /// <summary>
        /// Makes two child windows of the top UI window visible first, then the controller when one
        /// is loaded. The child windows are found by ID with a recursive search.
        /// </summary>
        public static void Show()
        {
            WindowBase windowBase = UIManager.GetUITopWindow();
            if (windowBase != (WindowBase)null)
            {
                WindowBase windowById1 = windowBase.GetChildByID(57857284U, true);
                WindowBase windowById2 = windowBase.GetChildByID(57857297U, true);
                windowById1.Visible = true;
                windowById2.Visible = true;
            }
            if (!(BuyController.sController != (WindowBase)null))
                return;
            BuyController.sController.Visible = true;
        }

        /// <summary>
        /// Does nothing when no controller is loaded.
        /// </summary>
        public static void Hide()
        {
            if (!(BuyController.sController != (WindowBase)null))
                return;
            BuyController.sController.Visible = false;
        }

        /// <summary>
        /// Stores setup arguments on the loaded controller. Calls made before Load, or with null
        /// arguments, are dropped and not queued.
        /// </summary>
        public static void ProcessOptionalSetupArg(EventArgs optionalArgs)
        {
            if (!(BuyController.sController != (WindowBase)null) || optionalArgs == null)
                return;
            BuyController.sController.mOptionalInitArgs = optionalArgs;
        }

        /// <summary>
        /// True from a successful Load until Unload.
        /// </summary>
        public static bool Active
        {
            get
            {
                return BuyController.sController != (WindowBase)null;
            }
        }

        /// <summary>
        /// Reports false when nothing is loaded, whatever the last controller's mode was.
        /// </summary>
        public static bool IsSimless
        {
            get
            {
                if (BuyController.sController != (WindowBase)null)
                    return BuyController.sController.mbInSimlessBuildMode;
                return false;
            }
        }

        /// <summary>
        /// The flag is stored and the world debug mode is set even when no controller is loaded.
        /// The grid's debug items are updated only on a loaded controller.
        /// </summary>
        public static void BuyDebug(bool bEnabled)
        {
            BuyController.sBuyDebug = bEnabled;
            if (BuyController.sController != (WindowBase)null)
                BuyController.sController.ShowDebugItems(BuyController.sBuyDebug);
            World.EnableBuyDebugMode(BuyController.sBuyDebug);
        }

        public static bool IsBuyDebugEnabled()
        {
            return BuyController.sBuyDebug;
        }

        /// <summary>
        /// Forwards the old and new funds to the puck controller; it does nothing when no
        /// controller or puck controller exists.
        /// </summary>
        public static void ShowHouseholdFundsChanged(int oldFunds, int newFunds)
        {
            if (!(BuyController.sController != (WindowBase)null) || BuyController.sController.mPuckController == null)
                return;
            BuyController.sController.mPuckController.ShowHouseholdFundsChanged(oldFunds, newFunds);
        }

        /// <summary>
        /// Returns the loaded controller's CollectionId, or 0 when nothing is loaded.
        /// </summary>
        public static ulong CollectionID()
        {
            if (BuyController.sController != (WindowBase)null)
                return BuyController.sController.CollectionId;
            return 0UL;
        }
    }
}
