/*
 * Runs the blueprint catalog panel of build/buy mode: a window subclass that the static Load call
 * creates from the "Blueprint" layout and keeps as a static singleton, which the static accessors
 * read. Init wires controls and engine callbacks and defers the rest to a one-shot tick that calls
 * SelectCatalog. SelectCatalog builds one tab per room read from XML, and each tab selection
 * repopulates an item grid whose tint follows household funds. Clicking an item passes the product
 * to the buy model. Leaving the mode is queued as a simulator task that may ask whether to realize
 * or delete the blueprint, may enter preview mode, and ends in DoExit; Dispose removes the
 * subscriptions made during setup.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;
using VideoRecording = Sims3.SimIFace.VideoRecording;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
namespace Sims3.UI
{
	public class BlueprintController : Window, ITooltippable
	{
		/// <summary>
		/// Child control IDs for this window; Init passes the same numbers as literals to
		/// GetChildByID, so changing a value here alone has no effect.
		/// </summary>
		private enum ControlID : uint
		{
			WindowSortByRoom = 8192u,
			ItemGridSortByRoom = 8449u,
			ButtonFilterSortByRoom = 8705u,
			ButtonFilterSortByFunction = 8706u,
			TabContainerSortByRoom = 8961u,
			UndoButton = 95163661u,
			RedoButton = 95163662u,
			ItemThumbnailWindow = 95163904u,
			ItemNameText = 95163905u,
			ItemPriceText = 95163906u,
			MiddlePuckWin = 95163911u,
			/// <summary>
			/// Implicitly numbered from MiddlePuckWin, so PreviewButton is 95163912, PreviewPanel
			/// 95163913, CancelPreviewButton 95163914 and AcceptPreviewButton 95163915, the IDs
			/// Init looks up.
			/// </summary>
			PreviewButton,
			PreviewPanel,
			CancelPreviewButton,
			AcceptPreviewButton,
			ToolsPuckWin = 115496792u,
			HandButton = 95880768u,
			SellButton = 95881000u,
			ToggleDayNightButton = 95880896u,
			ToggleIndoorGridButton = 95880912u,
			ToolsPuckNormalBackgroundWin = 117032920u,
			ToolsPuckUndoRedoBackgroundWin = 117032968u,
			ToolsPuckCAStyleBackgroundWin = 117032969u,
			BlueprintButton = 117032970u,
			CatalogProductFilter = 189723984u,
			ContentIcon = 35u
		}
		/// <summary>
		/// IDs on the mode puck; Base is the root handed to PuckController.Init, and the three
		/// buttons are fetched in Init to show which mode is selected.
		/// </summary>
		private enum PuckControlIDs : uint
		{
			Base = 2413817856u,
			LiveButton = 2413820420u,
			BuyModeButton = 2413820419u,
			BuildModeButton = 2413820418u
		}
		/// <summary>
		/// Base is the root passed to the preview panel controller, and ReshowWin is the small
		/// window that can bring the panel back after it fades out.
		/// </summary>
		private enum CatalogPreviewPanelControlIDs : uint
		{
			Base = 115487584u,
			ReshowWin = 146252624u
		}
		/// <summary>
		/// FirstRoom and LivingRoom share the value 1, and the following members count up to
		/// Outdoors = 8, which equals LastRoom.
		/// </summary>
		private enum RoomType
		{
			FirstRoom = 1,
			LivingRoom = 1,
			DiningRoom,
			Kitchen,
			KidsRoom,
			Bathroom,
			BedRoom,
			Study,
			Outdoors,
			LastRoom = 8
		}
		private enum SellPanelControlIDs : uint
		{
			Base = 115393648u
		}
		/// <summary>
		/// Trigger codes compared in OnTriggerDown. Unnumbered members follow their predecessor, so
		/// GotoBuildMode is 38010882, GotoBuyMode 38010883, DayNightToggle 39129094, TakeSnapshot
		/// 39129345 and TopDownCamToggle 39129346.
		/// </summary>
		public enum UITrigger: uint
		{
			DesignTool = 39125003u,
			EyedropperTool = 39125014u,
			HandTool = 39125017u,
			OpenLotFloorUp = 71937810u,
			OpenLotFloorDown = 71937828u,
			GotoLiveMode = 38010881u,
			GotoBuildMode,
			GotoBuyMode,
			GotoInGameStore = 38010885u,
			SledgeTool = 39125004u,
			GridToggle = 39129093u,
			DayNightToggle,
			ToggleVideoRecorder = 39129344u,
			TakeSnapshot,
			TopDownCamToggle,
			DeleteProductFromInventoryWhileDragging = 39129092u
		}
		/// <summary>
		/// Tooltip for a catalog item that shows its title and price, with the price coloured by
		/// whether the household can afford it.
		/// </summary>
		public class BlueprintItemTooltip : Tooltip
		{
			private enum TooltipControlIDs : uint
			{
				ItemNameText = 99484672u,
				ItemDescriptionText,
				PriceText = 99484678u,
				BigPriceText = 117147912u,
				AutoSizer = 99484679u
			}

			private const string kLayoutName = "BuyItemTooltip";

			private const string kLayoutNameMoneyOnly = "BuildBuyMoneyTooltip";

			private const int kTooltipWinExportID = 1;

			private const int BOTTOM_GUTTER = 15;

			private const int SIDE_BOTTOM_GUTTER = 30;

			/// <summary>
			/// Builds the tooltip from the money-only layout (export ID 1) rather than kLayoutName.
			/// It fills the name and the large price text, picks one of two fixed colours from
			/// bCanAfford, and then autosizes the layout so the window fits the new captions.
			/// </summary>
			public BlueprintItemTooltip(string titleText, float price, bool bCanAfford)
				: base("BuildBuyMoneyTooltip", 1)
			{
				Text titleLabel = mTooltipWindow.GetChildByID(99484672u, true) as Text;
				titleLabel.Caption = titleText;
				Text priceLabel = mTooltipWindow.GetChildByID(117147912u, true) as Text;
				priceLabel.Visible = true;
				priceLabel.Caption = EAText.GetMoneyString((long)price);
				priceLabel.TextColor = new Color((uint)((!bCanAfford) ? (-4259696) : (-16736246)));
				AutosizeBaseController baseController = mTooltipWindow.GetChildByID(99484679u, true) as AutosizeBaseController;
				baseController.AutosizeFields();
			}
		}
		/// <summary>
		/// One room tab read from the BlueprintCatalog XML. mFlagBit is a bit index that becomes
		/// the grid's room filter mask, and mIsResort decides whether the room appears on resort
		/// lots or on other lots.
		/// </summary>
		private struct Room
		{
			public string mName;

			public string mLocalizedName;

			public byte mFlagBit;

			public ResourceKey mImageKey;

			public bool mIsResort;
		}
		private const float PREVIEW_PANEL_SHOW_TIME = 0.3f;
		private const float PREVIEW_PANEL_HIDE_TIME = 0.75f;
		/// <summary>
		/// These three grid sizes are 9 columns by 2 rows; of them, only the room grid's row count
		/// is read, in ResizeGrid.
		/// </summary>
		private readonly Vector2 GRID_CATEGORY_CONCISE_DIMENSIONS = new Vector2(9f, 2f);
		private readonly Vector2 GRID_ROOM_CONCISE_DIMENSIONS = new Vector2(9f, 2f);
		private readonly Vector2 GRID_INVENTORY_CONCISE_DIMENSIONS = new Vector2(9f, 2f);
		private const float ITEM_CONCISE_WIDTH = 54f;
		/// <summary>
		/// Width added to a grid window when it needs room for a vertical scroll bar.
		/// </summary>
		private readonly uint SCROLL_BAR_WIDTH = 17u;
		/// <summary>
		/// Extra width added around the middle puck contents by UpdateMiddlePuckSize and
		/// ResizeGrid.
		/// </summary>
		private readonly uint PUCK_EXTRA = 30u;
		private readonly uint MIDDLE_PUCK_MIN_SIZE = 400u;
		private readonly uint MIDDLE_PUCK_PADDING = 12u;
		private bool mbHandtoolResetEnabled = true;
		/// <summary>
		/// Set to false when a product is chosen while the hand tool holds an object, so that the
		/// next delete edit keeps the grid selection; every delete edit sets it back to true.
		/// </summary>
		private bool mClearGridSelectionOnDelete = true;
		/// <summary>
		/// Category masks passed to the product query; the build category selects blueprint
		/// products, and the all-ones subcategory masks leave those filters open.
		/// </summary>
		private readonly uint BUILD_CATEGORY_BLUEPRINT = 268435456u;
		private readonly uint BUY_CATEGORY_ALL = 3221225471u;
		private readonly ulong BUY_SUBCATEGORY_ALL = ulong.MaxValue;
		private readonly ulong BUY_SUBCATEGORY2_ALL = ulong.MaxValue;
		private readonly ulong BUY_ROOM_SUBCATEGORY_ALL = ulong.MaxValue;
		private const float kTabWidth = 43f;
		private const float kTabContainerPadding = 30f;
		[Tunable]
		[TunableComment("Set to false if Blueprint Controller is going to use these tunable values.")]
		private static bool kToolTip_Use_ToolTipManager_Defaults = true;
		[TunableComment("Time before tooltip show up.")]
		[Tunable]
		private static float kToolTip_BlueprintController_StartTime = 1.5f;
		[Tunable]
		[TunableComment("Timeout time, when tooltip will go away. Set to -1 if tooltip should always display when on")]
		private static float kToolTip_BlueprintController_TimeoutTime = 15f;
		[TunableComment("Transition Time when to use start time after rolling off another tooltip item. Set to -1 if transition time will use Tooltip Manager Default")]
		[Tunable]
		private static float kToolTip_BlueprintController_TransitionTime = -1f;
		[Tunable]
		[TunableComment("Zoom Tick amount.")]
		internal static int kZoomIncrement = 10;
		[TunableComment("Pitch Tick amount.")]
		[Tunable]
		internal static int kPitchIncrement = 10;
		[TunableComment("Yaw Tick amount.")]
		[Tunable]
		internal static int kYawIncrement = 45;
		[Tunable]
		[TunableComment("Time to determine a click (in seconds).")]
		internal static float kClickTime = 0.3f;
		[TunableComment("Camera Lerp time on click (in seconds)")]
		[Tunable]
		internal static float kLerpTime = 0.5f;
		private bool mbInSimlessBuildMode = true;
		/// <summary>
		/// Grid index of the product that was selected when the last object was placed, or -1.
		/// OnHandToolPickup uses it to reselect that product if the same product is picked up
		/// again.
		/// </summary>
		private int mLastItemPlaced = -1;
		private PuckController mPuckController;
		private BBSellPanelController mSellPanelController;
		private BBCatalogPreviewPanelController mCatalogPreviewController;
		private WindowBase mCatalogPreviewPanelReshowWin;
		private Rect mOriginalCatalogPreviewPanelReshowWinArea;
		private WindowBase mWindowSortByRoom;
		private ItemGrid mGridSortByRoom;
		private Button mButtonFilterSortByRoom;
		private CatalogProductFilter mCatalogProductFilter;
		private TabContainer mTabContainerSortByRoom;
		private TabContainer mTabContainer;
		private ItemGrid mCatalogGrid;
		private IBuyModel mBuyModel;
		private Button mUndoButton;
		private Button mRedoButton;
		private bool mIsBuyMode;
		private Window mToolsPuckWin;
		private Window mToolsPuckNormalBackgroundWin;
		private Window mToolsPuckUndoRedoBackgroundWin;
		private Window mToolsPuckPreviewBackgroundWin;
		private Button mPreviewButton;
		private WindowBase mPreviewPanel;
		private Button mHandButton;
		private Button mSellButton;
		private Button mDayNightToggleButton;
		private Button mIndoorGridToggleButton;
		private Window mMiddlePuckWin;
		private Button mBackButton;
		private Button mBuyButton;
		private Button mBuildButton;
		/// <summary>
		/// Target mode chosen when leaving blueprint mode; DoExit acts on it, and None means stay.
		/// </summary>
		private PuckController.Mode mNewMode = PuckController.Mode.None;
		private static Layout sLayout = null;
		/// <summary>
		/// Singleton set by Load and cleared by Unload; the static members do nothing or return
		/// false when it is null.
		/// </summary>
		private static BlueprintController sController = null;
		internal static bool sbShowDebugAssetNames = false;
		/// <summary>
		/// Single-bit room mask of the selected tab, sent to the product query.
		/// </summary>
		private uint mCurrRoomFilter;
		/// <summary>
		/// Handle of the scene-window trigger hook used in preview mode; uint.MaxValue means there
		/// is no hook.
		/// </summary>
		private uint mTriggerHandleBlueprintPreview = uint.MaxValue;
		/// <summary>
		/// Room-type flags that grey out and disable catalog items. Init picks 1024 for community
		/// lots and 512 otherwise.
		/// </summary>
		private uint mRoomCategoryFlagsToExclude;
		private bool mbNoCharge;
		private bool mbTriggersCallbackConnected;
		private static ulong mLotId = 0uL;
		private IHudModel mHudModel;
		private bool mbFilter;
		private float mDefaultSortByRoomWidth;
		private uint mDefaultSortByRoomGridColumns;
		private static List<Room> sRoomList = null;
		/// <summary>
		/// Guards the register/unregister pair so that the hand tool and drag callbacks are never
		/// added twice or removed when absent.
		/// </summary>
		private bool mbBuyModeHandToolEventsRegistered;
		private SceneMgrWindow mLiveDragHelper;
		private bool mbPreviewModeActive;
		private bool mbPreviewModeSaveMiddlePuckVisibility;
		private WallMode mPreviewModeSaveWallMode;
		/// <summary>
		/// Count of items actually added by AddGridItem during the current population;
		/// RepopulateCatalogGrid resets it to zero.
		/// </summary>
		private uint mNumObjectsInGrid;
		private CommandHandler mShowAssetNamesHandler;

		/// <summary>
		/// Returns the hovered product's instance ID as the tooltip identity, so moving to another
		/// product gives a new tooltip. Returns 0 (no tooltip) when the grid is missing or hidden,
		/// or the cell holds no product. The mouse position is converted from parent space to
		/// screen space and then into grid space.
		/// </summary>
		ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			ItemGridCellItem outItem = default(ItemGridCellItem);
			if (mCatalogGrid != null && mCatalogGrid.Visible && mCatalogGrid.GetItemAtPosition(mCatalogGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref outItem))
			{
				BuildBuyProduct buildBuyProduct = outItem.mTag as BuildBuyProduct;
				if (buildBuyProduct != null)
				{
					return buildBuyProduct.ProductResourceKey.InstanceId;
				}
			}
			return 0uL;
		}

		/// <summary>
		/// Builds the product tooltip and moves it so it stays inside the UI top window, but above
		/// the top of the catalog grid. Affordability is read back from the cell's shade colour:
		/// only the full shade that UpdateGridItemTint gives to affordable or no-charge items
		/// counts as affordable. With the debug flag on and a non-empty instance name, that name
		/// replaces the localized catalog name.
		/// </summary>
		Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			ItemGridCellItem outItem = default(ItemGridCellItem);
			if (mCatalogGrid.GetItemAtPosition(mCatalogGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref outItem))
			{
				BuildBuyProduct buildBuyProduct = outItem.mTag as BuildBuyProduct;
				Tooltip result = null;
				if (buildBuyProduct != null)
				{
					if (sbShowDebugAssetNames && !string.IsNullOrEmpty(buildBuyProduct.ObjectInstanceName))
					{
						result = new BlueprintItemTooltip(buildBuyProduct.ObjectInstanceName, buildBuyProduct.Price, outItem.mWin.ShadeColor.ARGB == uint.MaxValue);
					}
					else
					{
						result = new BlueprintItemTooltip(Responder.Instance.LocalizationModel.FillInTokens(false, buildBuyProduct.CatalogName), buildBuyProduct.Price, outItem.mWin.ShadeColor.ARGB == uint.MaxValue);
					}
				}
				if (result != null)
				{
					// The screen y of the grid's top edge becomes the lower limit of the allowed
					// area, so the tooltip cannot cover the grid itself.
					float y = mCatalogGrid.WindowToScreen(new Vector2(0f, 0f)).y;
					// Starts the tooltip above the cursor: the offset point minus the tooltip
					// height gives the top-left corner.
					Vector2 topLeft = result.TooltipWindow.Parent.ScreenToWindow(tooltipPosition + TooltipManager.TOOLTIP_OFFSET) - new Vector2(0f, result.TooltipWindow.Area.Height);
					Vector2 uiTopLeft = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.TopLeft);
					Vector2 bottomRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
					bottomRight.y = y;
					Rect uiTopArea = new Rect(uiTopLeft, bottomRight);
					Vector2 tooltipTopLeft = result.TooltipWindow.Parent.WindowToScreen(topLeft);
					Vector2 tooltipBottomRight = result.TooltipWindow.Parent.WindowToScreen(topLeft + new Vector2(result.TooltipWindow.Area.Width, result.TooltipWindow.Area.Height));
					Rect tooltipArea = new Rect(tooltipTopLeft, tooltipBottomRight);
					Vector2 newTopLeft = tooltipArea.TopLeft;
					// Clamps each edge separately. For example, a tooltip whose right edge is at
					// 1300 inside an area ending at 1280 moves left by 20. The bottom check runs
					// after the top check, so when the tooltip is taller than the area, the bottom
					// limit wins.
					if (tooltipArea.BottomRight.x > uiTopArea.BottomRight.x)
					{
						newTopLeft.x = tooltipArea.TopLeft.x - (tooltipArea.BottomRight.x - uiTopArea.BottomRight.x);
					}
					if (tooltipArea.TopLeft.y < uiTopArea.TopLeft.y)
					{
						newTopLeft.y = uiTopArea.TopLeft.y;
					}
					if (tooltipArea.BottomRight.y > uiTopArea.BottomRight.y)
					{
						newTopLeft.y = tooltipArea.TopLeft.y - (tooltipArea.BottomRight.y - uiTopArea.BottomRight.y);
					}
					tooltipPosition = newTopLeft;
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true to let the tooltip manager use its own timings. When the tunable is false,
		/// it writes the three tunables into the ref values and returns false.
		/// </summary>
		bool ITooltippable.UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
		{
			if (!kToolTip_Use_ToolTipManager_Defaults)
			{
				startTime = kToolTip_BlueprintController_StartTime;
				timeoutTime = kToolTip_BlueprintController_TimeoutTime;
				transitionTime = kToolTip_BlueprintController_TransitionTime;
			}
			return kToolTip_Use_ToolTipManager_Defaults;
		}

		public BlueprintController(uint winHandle)
			: base(winHandle)
		{
			// Only creates the helper controllers here; they are wired to the layout later, in
			// Init and InitTick.
			mHudModel = HudController.Instance.Model;
			mPuckController = new PuckController();
			mSellPanelController = new BBSellPanelController();
			mCatalogPreviewController = new BBCatalogPreviewPanelController();
		}

		/// <summary>
		/// Room data is static and loaded once, before first use of the class; OnLocaleChange
		/// reloads it so localized tab names follow the new language.
		/// </summary>
		static BlueprintController()
		{
			LoadCategoryXML();
		}

		/// <summary>
		/// Remembers the lot, then loads the layout and expects export ID 1 to be a
		/// BlueprintController. If it is not, the layout is shut down and disposed straight away,
		/// so a failed Load leaves no layout behind and returns false.
		/// </summary>
		public static bool Load(ulong lotId)
		{
			mLotId = lotId;
			ResourceKey key = ResourceKey.CreateUILayoutKey("Blueprint");
			sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.BuildBuy);
			if (sLayout != null)
			{
				sController = (sLayout.GetWindowByExportID(1) as BlueprintController);
				if (sController != null)
				{
					return true;
				}
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
			return false;
		}

		public static void Unload()
		{
			sController = null;
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		/// <summary>
		/// Makes two fixed children of the UI top window visible before showing the controller,
		/// when a top window exists.
		/// </summary>
		public static void Show()
		{
			WindowBase uITopWindow = UIManager.GetUITopWindow();
			if (uITopWindow != null)
			{
				WindowBase childByID = uITopWindow.GetChildByID(57857284u);
				WindowBase childByID2 = uITopWindow.GetChildByID(57857297u);
				childByID.Visible = true;
				childByID2.Visible = true;
			}
			if (sController != null)
			{
				sController.Visible = true;
			}
		}

		public static void Hide()
		{
			if (sController != null)
			{
				sController.Visible = false;
			}
		}

		public static void SetIsBuyMode(bool isBuyMode)
		{
			if (sController != null)
			{
				sController.mIsBuyMode = isBuyMode;
			}
		}

		public static bool Active
		{
			get
			{
				return sController != null;
			}
		}

		public static bool IsPreviewing
		{
			get
			{
				if (sController != null)
				{
					return sController.mbPreviewModeActive;
				}
				return false;
			}
		}

		/// <summary>
		/// Queues a leave-to-Live request as a simulator task rather than running it here, since
		/// the leave path may show a modal dialog.
		/// </summary>
		internal static void OptionsToEditTown()
		{
			if (sController != null)
			{
				Simulator.AddObject(new OneShotFunctionWithParams(sController.OnLeaveBlueprintCallbackTask, PuckController.Mode.Live));
			}
		}

		public static bool IsSimless
		{
			get
			{
				if (sController != null)
				{
					return sController.mbInSimlessBuildMode;
				}
				return false;
			}
		}

		public static void ShowHouseholdFundsChanged(int oldFunds, int newFunds)
		{
			if (sController != null && sController.mPuckController != null)
			{
				sController.mPuckController.ShowHouseholdFundsChanged(oldFunds, newFunds);
			}
		}

		/// <summary>
		/// Runs the layout-dependent setup in a fixed order: the puck first (it needs the buy
		/// model), then the child controls and callbacks, then entry into blueprint mode through
		/// the buy model. Work that needs a fully built layout, such as the sell and preview panels
		/// and the catalog, is deferred to InitTick on the first tick.
		/// </summary>
		public override void Init()
		{
			mBuyModel = Responder.Instance.BuyModel;
			InitBuyPuck();
			mbHandtoolResetEnabled = true;
			base.AreaChange += OnAreaChange;
			CameraController.OnCameraControllerSwitchCallback += OnCameraControllerSwitch;
			World.OnPlaceObjectIntoInventoryCallback += OnPlaceObjectIntoInventory;
			UIManager.NewContentInstalled += OnNewContentInstalled;
			// Chooses which room flags to exclude from the lot type. Items with these flags stay
			// visible but are greyed out and cannot be clicked.
			bool isCommunityLot = mBuyModel.IsCommunityLot(mLotId);
			if (isCommunityLot)
			{
				mRoomCategoryFlagsToExclude = 1024u;
			}
			else
			{
				mRoomCategoryFlagsToExclude = 512u;
			}
			mbPreviewModeActive = false;
			mbPreviewModeSaveMiddlePuckVisibility = true;
			mWindowSortByRoom = GetChildByID(8192u);
			mGridSortByRoom = (ItemGrid)GetChildByID(8449u);
			mGridSortByRoom.ItemClicked += OnCatalogGridSelect;
			// The grid window's starting width and column count are kept as the base that
			// ResizeCatalogGrid widens from.
			mDefaultSortByRoomWidth = mWindowSortByRoom.Area.Width;
			mDefaultSortByRoomGridColumns = mGridSortByRoom.VisibleColumns;
			mButtonFilterSortByRoom = (Button)GetChildByID(8705u);
			mButtonFilterSortByRoom.Click += OnFilterButtonClick;
			mCatalogProductFilter = (CatalogProductFilter)mButtonFilterSortByRoom.GetChildByID(189723984u);
			mCatalogProductFilter.FiltersChanged += CatalogProductFilterChanged;
			mTabContainerSortByRoom = (TabContainer)GetChildByID(8961u);
			mTabContainerSortByRoom.TabSelect += OnTabSelect;
			mMiddlePuckWin = (GetChildByID(95163911u) as Window);
			mPreviewButton = (GetChildByID(95163912u) as Button);
			mPreviewButton.Click += OnPreviewButtonClick;
			mPreviewButton.Enabled = UserToolUtils.IsBlueprintOnLot();
			mPreviewPanel = GetChildByID(95163913u);
			Button button = GetChildByID(95163914u) as Button;
			button.Click += OnPreviewCancelClick;
			button = (GetChildByID(95163915u) as Button);
			button.Click += OnPreviewAcceptClick;
			mToolsPuckWin = (GetChildByID(115496792u) as Window);
			mToolsPuckPreviewBackgroundWin = (GetChildByID(117032969u) as Window);
			if (mToolsPuckWin != null)
			{
				mToolsPuckNormalBackgroundWin = (mToolsPuckWin.GetChildByID(117032920u) as Window);
				mToolsPuckUndoRedoBackgroundWin = (mToolsPuckWin.GetChildByID(117032968u) as Window);
				mHandButton = (mToolsPuckWin.GetChildByID(95880768u) as Button);
				if (mHandButton != null)
				{
					mHandButton.Click += OnHandTool;
				}
				mSellButton = (mToolsPuckWin.GetChildByID(95881000u) as Button);
				if (mSellButton != null)
				{
					mSellButton.Click += OnSellTool;
				}
				mDayNightToggleButton = (mToolsPuckWin.GetChildByID(95880896u) as Button);
				if (mDayNightToggleButton != null)
				{
					mDayNightToggleButton.Click += OnDayNightToggleClick;
					mDayNightToggleButton.Selected = (mHudModel.BuildBuyDayNightMode == BuildBuyDayNightMode.Flipped);
				}
				mIndoorGridToggleButton = (mToolsPuckWin.GetChildByID(95880912u) as Button);
				if (mIndoorGridToggleButton != null)
				{
					mIndoorGridToggleButton.Click += OnIndoorGridToggleClick;
					mIndoorGridToggleButton.Selected = (mHudModel.FloorGridMode != FloorGridMode.Normal);
				}
				button = (mToolsPuckWin.GetChildByID(117032970u) as Button);
				if (button != null)
				{
					button.Click += OnBlueprintToggleClick;
				}
			}
			mUndoButton = (GetChildByID(95163661u) as Button);
			mUndoButton.Click += OnUndoButtonClick;
			mRedoButton = (GetChildByID(95163662u) as Button);
			mRedoButton.Click += OnRedoButtonClick;
			mBackButton = (GetChildByID(2413820420u) as Button);
			mBuyButton = (GetChildByID(2413820419u) as Button);
			mBuildButton = (GetChildByID(2413820418u) as Button);
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			if (sceneWindow != null)
			{
				sceneWindow.TriggerDown += OnTriggerDown;
				sceneWindow.MouseUp += OnMouseUp;
				mbTriggersCallbackConnected = true;
			}
			UserToolUtils.BuildBuyGenericEvent += OnBuildBuyGenericEvent;
			UIManager.LocaleChanged += OnLocaleChange;
			IBuildModel buildModel = Responder.Instance.BuildModel;
			// Turns on automatic roofing only for an empty lot, and, when coming from game entry,
			// only if the lot also has no objects.
			if (World.LotIsEmpty(mLotId) && (!buildModel.FromGameEntry || buildModel.IsLotEmptyOfObjects(mLotId)))
			{
				buildModel.SetAutoroofActive(true, buildModel.GetAutoRoofProduct());
			}
			if (mBuyModel != null)
			{
				mBuyModel.FundsChanged += OnFundsChanged;
				mBuyModel.EnterBlueprintMode(mLotId);
			}
			mbInSimlessBuildMode = (Responder.Instance.HudModel.GetCurrentSimInfo() == null);
			// Purchases are free when the buy model says so or when no sim is active (simless
			// build).
			mbNoCharge = (mBuyModel.NoCharge() || mbInSimlessBuildMode);
			// Registers a manually activated trigger hook; EnterPreviewMode activates it and
			// ExitPreviewMode deactivates it.
			mTriggerHandleBlueprintPreview = UIManager.GetSceneWindow().AddTriggerHook("blueprintPreview", TriggerActivationMode.kManual, 1);
			mLiveDragHelper = UIManager.GetSceneWindow();
			sceneWindow.AreaChange += OnResolutionChanged;
			ResizeCatalogGrids(forceResize: false);
			Tick += InitTick;
			UIManager.SetOverrideCursor(0u);
		}

		/// <summary>
		/// One-shot first-tick setup: it removes itself at the end, so it runs only once. The
		/// undo/redo callback, the panels, the catalog tabs and the debug command are set up here,
		/// and the hand tool is selected last so the tools puck starts in hand mode.
		/// </summary>
		private void InitTick(WindowBase sender, UIEventArgs eventArgs)
		{
			World.OnUndoRedoStateChangeCallback += OnUndoRedoStateChange;
			UserToolUtils.UserToolGeneric(502u, new ResourceKey(0uL, 0u, 0u));
			InitSellPanel();
			InitCatalogPreview();
			mCatalogPreviewPanelReshowWin = GetChildByID(146252624u);
			mCatalogPreviewPanelReshowWin.FocusAcquired += OnCatalogPreviewPanelReshowWinFocusAcquired;
			mOriginalCatalogPreviewPanelReshowWinArea = mCatalogPreviewPanelReshowWin.Area;
			mBuyModel.LoadMoodletXML();
			SelectCatalog();
			RegisterDebugCommand();
			mToolsPuckWin.Visible = true;
			mMiddlePuckWin.Visible = true;
			SelectHandTool();
			ResetHandTool();
			UpdateModeButtons();
			Tick -= InitTick;
		}

		/// <summary>
		/// Shows the Back button as unselected and selects Buy or Build according to mIsBuyMode,
		/// which SetIsBuyMode sets from outside.
		/// </summary>
		private void UpdateModeButtons()
		{
			mBackButton.Selected = false;
			if (mIsBuyMode)
			{
				mBuildButton.Selected = false;
				mBuyButton.Selected = true;
			}
			else
			{
				mBuyButton.Selected = false;
				mBuildButton.Selected = true;
			}
		}

		/// <summary>
		/// Initializes the mode puck with the camera tunables and subscribes to its mode changes.
		/// When entered from game entry, the return button gets an edit-town tooltip and map-view
		/// images for all of its drawable states.
		/// </summary>
		public void InitBuyPuck()
		{
			mPuckController.Init(this, 2413817856u, true, true, true, false, kZoomIncrement, kPitchIncrement, kYawIncrement, kClickTime, kLerpTime);
			PuckController.OnModeChangeCallback += OnModeChangeHandler;
			if (mBuyModel.FromGameEntry)
			{
				mPuckController.SetReturnButtonTooltip(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:ReturnTo"));
				Button returnButton = GetChildByID(2413820420u) as Button;
				StdDrawable stdDrawable = returnButton.Drawable as StdDrawable;
				if (stdDrawable != null)
				{
					stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_normal_r2"));
					stdDrawable[DrawableBase.ControlStates.kDisabled] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_di_r2"));
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_hi_r2"));
					stdDrawable[DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2"));
					stdDrawable[DrawableBase.ControlStates.kCheckedActive] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2"));
					stdDrawable[DrawableBase.ControlStates.kCheckedDisabled] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2"));
					stdDrawable[DrawableBase.ControlStates.kCheckedNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2"));
					stdDrawable[DrawableBase.ControlStates.kCheckedHighlighted] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2"));
				}
			}
		}

		/// <summary>
		/// Tears down in reverse of setup: it disposes the helper controllers, then detaches every
		/// engine, scene and model callback added in Init and InitTick. The trigger hook is removed
		/// only when a valid handle exists, and the handle is reset to the sentinel.
		/// </summary>
		public override void Dispose()
		{
			mPuckController.Dispose();
			mPuckController = null;
			DisposeSellPanel();
			mCatalogPreviewPanelReshowWin.FocusAcquired -= OnCatalogPreviewPanelReshowWinFocusAcquired;
			DisposeCatalogPreview();
			mHudModel = null;
			UnregisterDebugCommand();
			CameraController.OnCameraControllerSwitchCallback -= OnCameraControllerSwitch;
			UIManager.NewContentInstalled -= OnNewContentInstalled;
			if (mbTriggersCallbackConnected)
			{
				SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
				if (sceneWindow != null)
				{
					sceneWindow.AreaChange -= OnResolutionChanged;
					sceneWindow.TriggerDown -= OnTriggerDown;
					sceneWindow.AreaChange -= OnResolutionChanged;
					sceneWindow.MouseUp -= OnMouseUp;
				}
				mbTriggersCallbackConnected = false;
			}
			if (mTriggerHandleBlueprintPreview != uint.MaxValue)
			{
				SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
				if (sceneWindow != null)
				{
					UIManager.GetSceneWindow().RemoveTriggerHook(mTriggerHandleBlueprintPreview);
					mTriggerHandleBlueprintPreview = uint.MaxValue;
				}
			}
			PuckController.OnModeChangeCallback -= OnModeChangeHandler;
			World.OnUndoRedoStateChangeCallback -= OnUndoRedoStateChange;
			UnregisterBuyModeHandToolEvents();
			UserToolUtils.BuildBuyGenericEvent -= OnBuildBuyGenericEvent;
			UIManager.LocaleChanged -= OnLocaleChange;
			mBuyModel.FundsChanged -= OnFundsChanged;
			World.OnPlaceObjectIntoInventoryCallback -= OnPlaceObjectIntoInventory;
			World.UnloadHeightMapRelatedData(animationBufferOnly: false);
			base.Dispose();
		}

		/// <summary>
		/// Subscribes the hand tool pickup/edit callbacks, the sell panel events and the live-drag
		/// end; the flag makes repeat calls do nothing.
		/// </summary>
		private void RegisterBuyModeHandToolEvents()
		{
			if (!mbBuyModeHandToolEventsRegistered)
			{
				World.OnHandToolPickupCallback += OnHandToolPickup;
				World.OnHandToolEditCallback += OnHandToolEdit;
				if (mSellPanelController != null)
				{
					mSellPanelController.RegisterEvents();
				}
				mLiveDragHelper.LiveDragEnded += OnSellPanelLiveDragEnded;
				mbBuyModeHandToolEventsRegistered = true;
			}
		}

		private void UnregisterBuyModeHandToolEvents()
		{
			if (mbBuyModeHandToolEventsRegistered)
			{
				World.OnHandToolPickupCallback -= OnHandToolPickup;
				World.OnHandToolEditCallback -= OnHandToolEdit;
				if (mSellPanelController != null)
				{
					mSellPanelController.UnregisterEvents();
				}
				mLiveDragHelper.LiveDragEnded -= OnSellPanelLiveDragEnded;
				mbBuyModeHandToolEventsRegistered = false;
			}
		}

		/// <summary>
		/// Widens or narrows the grid window to fit as many extra columns as fit right of the
		/// window's default right edge. The item count is raised to at least 4 first. Example: 20
		/// items, 9 default columns, 300 pixels free and 60-pixel columns give floor(300/60) = 5
		/// extra, under the limit of 11, so width grows by 300. With 4 items the limit is 4 - 9 =
		/// -5, so the window shrinks by five columns.
		/// </summary>
		private void ResizeCatalogGrid(WindowBase window, ItemGrid exGrid, float defaultWidth, uint defaultColumns, int gridCount, bool forceResize)
		{
			gridCount = Math.Max(4, gridCount);
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			Vector2 defaultRightOnScreen = window.WindowToScreen(new Vector2(defaultWidth, 0f));
			float spaceRight = sceneWindow.Area.Width - defaultRightOnScreen.x;
			float columnWidth = exGrid.CellArea.x + (float)exGrid.CellPadding.Width;
			int extraColumns = (int)Math.Floor(spaceRight / columnWidth);
			int maxExtraColumns = (int)((long)gridCount - (long)((ulong)defaultColumns));
			extraColumns = Math.Min(extraColumns, maxExtraColumns);
			float extraWidth = (float)extraColumns * columnWidth;
			float newWidth = defaultWidth + extraWidth;
			Rect area = window.Area;
			// The window's Tag holds a boxed bool saying a scroll bar is needed; a null Tag counts
			// as false.
			bool needsScrollBar = window.Tag != null && (bool)window.Tag;
			if (needsScrollBar)
			{
				newWidth += (float)SCROLL_BAR_WIDTH;
			}
			// Applies the new size when forced, when it is at least as wide as the current one, or
			// when the product filter is neither open nor active. Otherwise it keeps the wider
			// current width while the filter is in use.
			if (forceResize || area.Width <= newWidth || (!mCatalogProductFilter.Visible && !mCatalogProductFilter.Filtered))
			{
				area.Width = newWidth;
				window.Area = area;
				exGrid.VisibleColumns = (uint)((ulong)defaultColumns + (ulong)extraColumns);
			}
		}

		/// <summary>
		/// Uses the grid's own count when -1 is passed, then always resizes the room-sorted grid
		/// without forcing.
		/// </summary>
		private void ResizeCatalogGrid(ItemGrid grid, int count)
		{
			if (grid != null && count == -1)
			{
				count = grid.Count;
			}
			ResizeCatalogGrid(mWindowSortByRoom, mGridSortByRoom, mDefaultSortByRoomWidth, mDefaultSortByRoomGridColumns, count, forceResize: false);
		}

		private void ResizeCatalogGrids(bool forceResize)
		{
			ResizeCatalogGrid(mWindowSortByRoom, mGridSortByRoom, mDefaultSortByRoomWidth, mDefaultSortByRoomGridColumns, mGridSortByRoom.Count, forceResize);
		}

		/// <summary>
		/// A scene-window area change (resolution change) forces the resize even if the grid would
		/// shrink.
		/// </summary>
		private void OnResolutionChanged(WindowBase sender, UIAreaChangeEventArgs args)
		{
			ResizeCatalogGrids(forceResize: true);
		}

		/// <summary>
		/// Rebuilds sRoomList from the BlueprintCatalog XML, one Room per Room element. flagBit is
		/// parsed as a trimmed decimal byte, and isResort is optional, defaulting to false. An
		/// empty image attribute gives an all-zero key instead of a PNG key. If the XML cannot be
		/// loaded, sRoomList is left unchanged.
		/// </summary>
		private static void LoadCategoryXML()
		{
			XmlDocument xmlDocument = Simulator.LoadXML("BlueprintCatalog");
			if (xmlDocument != null)
			{
				XmlElement xmlElement = xmlDocument.GetElementsByTagName("BlueprintCatalog")[0] as XmlElement;
				XmlNodeList elementsByTagName = xmlElement.GetElementsByTagName("Room");
				sRoomList = new List<Room>();
				foreach (XmlElement item in elementsByTagName)
				{
					Room room = default(Room);
					room.mName = item.Attributes.GetNamedItem("name").Value;
					room.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(item.Attributes.GetNamedItem("localizedName").Value);
					room.mFlagBit = Convert.ToByte(item.Attributes.GetNamedItem("flagBit").Value.Trim(), 10);
					XmlNode namedItem = item.Attributes.GetNamedItem("isResort");
					if (namedItem != null)
					{
						room.mIsResort = Convert.ToBoolean(namedItem.Value.Trim());
					}
					string value = item.Attributes.GetNamedItem("image").Value;
					room.mImageKey = ((!(value != string.Empty)) ? new ResourceKey(0uL, 0u, 0u) : ResourceKey.CreatePNGKey(value));
					sRoomList.Add(room);
				}
			}
		}

		/// <summary>
		/// Attaches the sell panel controller to its layout root and follows its show/hide
		/// requests.
		/// </summary>
		public void InitSellPanel()
		{
			mSellPanelController.Init(this, mBuyModel, 115393648u);
			mSellPanelController.ShowHide += OnSellPanelShowHide;
		}

		public void DisposeSellPanel()
		{
			if (mSellPanelController != null)
			{
				mSellPanelController.ShowHide -= OnSellPanelShowHide;
				mSellPanelController.Dispose();
				mSellPanelController = null;
			}
		}

		/// <summary>
		/// The sell panel and the middle puck take turns: showing one hides the other, and the
		/// visibility checks make repeat calls do nothing.
		/// </summary>
		private void ShowSellPanel()
		{
			if (!mSellPanelController.Visible)
			{
				mSellPanelController.Visible = true;
				mMiddlePuckWin.Visible = false;
			}
		}

		private void HideSellPanel()
		{
			if (mSellPanelController.Visible)
			{
				mSellPanelController.Visible = false;
				mMiddlePuckWin.Visible = true;
			}
		}

		public void OnSellPanelShowHide(bool b)
		{
			if (b)
			{
				ShowSellPanel();
			}
			else
			{
				HideSellPanel();
			}
		}

		/// <summary>
		/// When a live drag ends, the hand tool is selected and reset.
		/// </summary>
		private void OnSellPanelLiveDragEnded()
		{
			SelectHandTool();
			ResetHandTool();
		}

		/// <summary>
		/// Attaches the preview panel controller to its layout root and follows its show/hide
		/// requests.
		/// </summary>
		public void InitCatalogPreview()
		{
			mCatalogPreviewController.Init(this, mBuyModel, 115487584u);
			if (mCatalogPreviewController != null)
			{
				mCatalogPreviewController.ShowHide += OnCatalogPreviewPanelShowHide;
			}
		}

		public void DisposeCatalogPreview()
		{
			if (mCatalogPreviewController != null)
			{
				mCatalogPreviewController.ShowHide -= OnCatalogPreviewPanelShowHide;
				mCatalogPreviewController.Dispose();
				mCatalogPreviewController = null;
			}
		}

		/// <summary>
		/// Fades the panel in over 0.3 seconds and hides the reshow window right away. Any pending
		/// fade-out handler is removed first, so an earlier hide finishing later cannot hide the
		/// reshow window.
		/// </summary>
		private void ShowCatalogPreviewPanel()
		{
			if (mCatalogPreviewController != null && !mCatalogPreviewController.Visible)
			{
				mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= OnCatalogPreviewWindowFadeTransitionFinished;
				Audio.StartSound("ui_softwindow_open");
				mCatalogPreviewPanelReshowWin.Visible = false;
				mCatalogPreviewController.FadeTime = 0.3f;
				mCatalogPreviewController.Visible = true;
			}
		}

		/// <summary>
		/// Fades the panel out over 0.75 seconds. The reshow window appears during the fade if the
		/// controller asks for it, and the effect-finished handler hides it again once the fade
		/// ends.
		/// </summary>
		private void HideCatalogPreviewPanel()
		{
			if (mCatalogPreviewController != null && mCatalogPreviewController.Visible)
			{
				mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= OnCatalogPreviewWindowFadeTransitionFinished;
				Audio.StartSound("ui_softwindow_close");
				if (mCatalogPreviewController.ShouldShowReshowWin)
				{
					mCatalogPreviewPanelReshowWin.Visible = true;
				}
				mCatalogPreviewController.FadeTime = 0.75f;
				mCatalogPreviewController.CatalogPreviewWindow.EffectFinished += OnCatalogPreviewWindowFadeTransitionFinished;
				mCatalogPreviewController.Visible = false;
			}
		}

		/// <summary>
		/// Reacts only to the preview window's own effect, then unsubscribes, so each fade-out
		/// hides the reshow window at most once.
		/// </summary>
		private void OnCatalogPreviewWindowFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
		{
			if (eventArgs.SourceWindow == mCatalogPreviewController.CatalogPreviewWindow)
			{
				mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= OnCatalogPreviewWindowFadeTransitionFinished;
				mCatalogPreviewPanelReshowWin.Visible = false;
			}
		}

		/// <summary>
		/// Showing the preview panel also closes the product filter popup and deselects the filter
		/// button, so the two never show together.
		/// </summary>
		public void OnCatalogPreviewPanelShowHide(bool b)
		{
			if (b)
			{
				ShowCatalogPreviewPanel();
				mCatalogProductFilter.Visible = false;
				Button button = mCatalogGrid.Tag as Button;
				if (button != null)
				{
					button.Selected = false;
				}
			}
			else
			{
				HideCatalogPreviewPanel();
			}
		}

		/// <summary>
		/// Only mouse focus brings the panel back, so keyboard focus moving through the reshow
		/// window does nothing.
		/// </summary>
		private void OnCatalogPreviewPanelReshowWinFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.InputContext == InputContext.kICMouse)
			{
				ShowCatalogPreviewPanel();
			}
		}

		/// <summary>
		/// When the window area changes while the grid is shown, tint, filter and sizing are redone
		/// on the next tick.
		/// </summary>
		private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
		{
			if (mCatalogGrid.Visible)
			{
				Tick += GridCleanupTick;
			}
		}

		/// <summary>
		/// Showing repopulates the grid before making it visible. Hiding clears the grid and
		/// shrinks the middle puck to the tab strip.
		/// </summary>
		private void ShowCatalogGrid(bool bShow)
		{
			if (bShow)
			{
				mTabContainer.Visible = true;
				mWindowSortByRoom.Visible = true;
				RepopulateCatalogGrid();
				mCatalogGrid.Visible = true;
				return;
			}
			mTabContainer.Visible = true;
			mWindowSortByRoom.Visible = false;
			mCatalogGrid.Visible = false;
			mCatalogGrid.Clear();
			UpdateMiddlePuckSize(bUseProdidedSize: false, 0f);
		}

		/// <summary>
		/// When no size is given, the width is the tab container's right edge plus 30 and 12 of
		/// padding. For example, a right edge of 300 gives a width of 342. The puck keeps its left,
		/// top and bottom edges.
		/// </summary>
		private void UpdateMiddlePuckSize(bool bUseProdidedSize, float providedSize)
		{
			float puckWidth = providedSize;
			if (!bUseProdidedSize)
			{
				float contentRight = 0f;
				if (mTabContainer.Visible)
				{
					Rect area = mTabContainer.Area;
					float x = area.BottomRight.x;
					if (x > contentRight)
					{
						contentRight = x;
					}
				}
				puckWidth = contentRight + PUCK_EXTRA + MIDDLE_PUCK_PADDING;
			}
			mMiddlePuckWin.Area = new Rect(mMiddlePuckWin.Area.TopLeft.x, mMiddlePuckWin.Area.TopLeft.y, mMiddlePuckWin.Area.TopLeft.x + puckWidth, mMiddlePuckWin.Area.BottomRight.y);
		}

		/// <summary>
		/// Clears the grid, queries blueprint products for the current room mask (with excluded
		/// room flags passed on), runs them through the product filter and starts populating in
		/// batches. The filter button is disabled here, and its Tag records whether any items were
		/// filtered; GridCleanupTick later enables it from that Tag.
		/// </summary>
		private void RepopulateCatalogGrid()
		{
			if (mCatalogGrid != null)
			{
				mNumObjectsInGrid = 0u;
				mCatalogGrid.Clear();
				ResourceKey itemKey = ResourceKey.CreateUILayoutKey("BlueprintCatalogItem");
				uint flags = 0u;
				List<object> objs = UserToolUtils.GetObjectProductListFiltered(BUY_CATEGORY_ALL, BUILD_CATEGORY_BLUEPRINT, BUY_SUBCATEGORY_ALL, BUY_SUBCATEGORY2_ALL, BUY_ROOM_SUBCATEGORY_ALL, 0uL, mCurrRoomFilter, mRoomCategoryFlagsToExclude, flags);
				// Guarantees at least one column before sizing and populating.
				if (mCatalogGrid.VisibleColumns == 0)
				{
					mCatalogGrid.VisibleColumns = 1u;
				}
				mCatalogProductFilter.FilterObjects(objs, out var hasFilteredItems);
				Button button = mCatalogGrid.Tag as Button;
				if (button != null)
				{
					button.Enabled = false;
					button.Tag = hasFilteredItems;
				}
				ResizeCatalogGrid(mCatalogGrid, objs.Count);
				mCatalogGrid.BeginPopulating(AddGridItem, objs, 10, itemKey, null);
			}
		}

		/// <summary>
		/// Population callback for each entry. It returns false without adding when the buy model
		/// hides the product, no item layout loads, or its content type is disabled. Any entry that
		/// is not a BuildBuyProduct (null included) schedules GridCleanupTick for the next tick.
		/// Added cells are 54 wide and carry the product as their tag for selection and tooltips.
		/// </summary>
		private bool AddGridItem(ItemGrid grid, object current, ResourceKey itemKey, object context)
		{
			if (current is BuildBuyProduct buildBuyProduct)
			{
				if (!mBuyModel.GetShowBuyProduct(buildBuyProduct, 32u))
				{
					return false;
				}
				WindowBase windowByExportID = UIManager.LoadLayout(itemKey).GetWindowByExportID(1);
				if (windowByExportID != null)
				{
					ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(buildBuyProduct.ProductResourceKey);
					if (UIUtils.IsContentTypeDisabled(contentType))
					{
						return false;
					}
					CustomContentIcon customContentIcon = windowByExportID.GetChildByID(35u) as CustomContentIcon;
					if (customContentIcon != null)
					{
						customContentIcon.Visible = true;
						customContentIcon.ContentType = contentType;
					}
					mNumObjectsInGrid++;
					float itemWidth = 54f;
					windowByExportID.Area = new Rect(windowByExportID.Area.TopLeft.x, windowByExportID.Area.TopLeft.y, windowByExportID.Area.TopLeft.x + itemWidth, windowByExportID.Area.BottomRight.y);
					Text label = windowByExportID.GetChildByID(95163905u) as Text;
					if (label != null)
					{
						label.Caption = Responder.Instance.LocalizationModel.FillInTokens(false, buildBuyProduct.CatalogName);
					}
					label = (windowByExportID.GetChildByID(95163906u) as Text);
					if (label != null)
					{
						label.Caption = EAText.GetMoneyString((long)buildBuyProduct.Price);
					}
					Window window = windowByExportID.GetChildByID(95163904u) as Window;
					if (window != null)
					{
						ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
						if (imageDrawable != null)
						{
							imageDrawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(buildBuyProduct.ProductResourceKey, ThumbnailSize.Large));
							window.Invalidate();
						}
					}
					grid.AddItem(new ItemGridCellItem(windowByExportID, buildBuyProduct));
					return true;
				}
			}
			else
			{
				Tick += GridCleanupTick;
			}
			return false;
		}

		/// <summary>
		/// Runs once after population or an area change, then unsubscribes. An active custom
		/// content filter that leaves the grid empty is switched off, which repopulates; otherwise
		/// the filter button state and grid width are refreshed.
		/// </summary>
		private void GridCleanupTick(WindowBase sender, UIEventArgs eventArgs)
		{
			int availableFunds = Responder.Instance.BuyModel.AvailableFunds;
			UpdateGridItemTint(availableFunds);
			if (mbFilter && mCatalogGrid.Count == 0)
			{
				SetCustomContentFilter(filter: false);
			}
			else
			{
				UpdateFilterButtonState();
				ResizeCatalogGrid(mCatalogGrid, mCatalogGrid.Count);
			}
			Tick -= GridCleanupTick;
		}

		/// <summary>
		/// Sizes the grid in two rows, so it needs (items + 1) / 2 columns. For example, 7 items
		/// need 4 columns. Columns are capped by the width right of the puck, and the scroll bar is
		/// added when the cap is reached. The puck width is at least the tab strip and at least
		/// 400, and at most the space to the right of the puck.
		/// </summary>
		private void ResizeGrid(uint numItems)
		{
			Rect cellPadding = mCatalogGrid.CellPadding;
			float x = cellPadding.Width + mCatalogGrid.CellPadding.TopLeft.x * 2f;
			Rect gridPadding = mCatalogGrid.GridPadding;
			float gridPaddingWidth = gridPadding.TopLeft.x + mCatalogGrid.GridPadding.BottomRight.x;
			float columnWidth = mCatalogGrid.CellArea.x + x;
			float gridLeft = 0f;
			if (!(mMiddlePuckWin == null) && !(mMiddlePuckWin.Parent == null))
			{
				float puckLeft = mMiddlePuckWin.Position.x + mMiddlePuckWin.Parent.Position.x;
				float puckExtra = PUCK_EXTRA;
				Rect area = UIManager.GetSceneWindow().Area;
				float spaceRightOfPuck = area.Width - puckLeft;
				float availableWidth = spaceRightOfPuck - gridLeft - SCROLL_BAR_WIDTH - puckExtra;
				uint maxColumns = (uint)((availableWidth - gridPaddingWidth) / columnWidth);
				if (maxColumns < 1)
				{
					maxColumns = 1u;
				}
				uint rowCount = 0u;
				rowCount = (uint)GRID_ROOM_CONCISE_DIMENSIONS.y;
				if (rowCount < 1)
				{
					rowCount = 1u;
				}
				uint columnsNeeded = (numItems + 1) / 2;
				uint visibleColumns = columnsNeeded;
				if (columnsNeeded > maxColumns)
				{
					visibleColumns = (columnsNeeded = maxColumns);
				}
				uint visibleRows = rowCount;
				bool needsScrollBar = visibleColumns == maxColumns;
				uint gridWidth = (uint)((float)visibleColumns * columnWidth + gridPaddingWidth + (float)(uint)(needsScrollBar ? SCROLL_BAR_WIDTH : 0));
				uint puckWidth = (uint)(gridLeft + (float)gridWidth + puckExtra);
				if (mTabContainer != null)
				{
					uint tabsWidth = (uint)(mTabContainer.Area.BottomRight.x + puckExtra);
					if (tabsWidth > puckWidth)
					{
						puckWidth = tabsWidth;
					}
				}
				if (puckWidth < MIDDLE_PUCK_MIN_SIZE)
				{
					puckWidth = MIDDLE_PUCK_MIN_SIZE;
				}
				if ((float)puckWidth > spaceRightOfPuck)
				{
					puckWidth = (uint)spaceRightOfPuck;
				}
				mCatalogGrid.VisibleColumns = visibleColumns;
				mCatalogGrid.VisibleRows = visibleRows;
				UpdateMiddlePuckSize(bUseProdidedSize: true, puckWidth);
			}
		}

		/// <summary>
		/// Enables the filter button only when the last population found filterable items. Without
		/// any, the filter popup is closed and reset.
		/// </summary>
		private void UpdateFilterButtonState()
		{
			if (mCatalogGrid == null)
			{
				return;
			}
			Button button = mCatalogGrid.Tag as Button;
			if (button == null)
			{
				return;
			}
			bool hasFilteredItems = button.Tag != null && (bool)button.Tag;
			button.Enabled = hasFilteredItems;
			if (!hasFilteredItems)
			{
				button.Selected = false;
				mCatalogProductFilter.Visible = false;
				mCatalogProductFilter.Reset();
			}
		}

		/// <summary>
		/// Selects the grid cell whose tag matches the product and, when asked, replays a left
		/// click so the buy model receives the selection too.
		/// </summary>
		private bool SelectCatalogGridItem(BuildBuyProduct productToSelect, bool bProcessChange)
		{
			if (mCatalogGrid != null && productToSelect != null && mCatalogGrid.SelectByComparableTag(productToSelect, processChange: true) && bProcessChange)
			{
				OnCatalogGridSelect(mCatalogGrid, new ItemGridCellClickEvent(mCatalogGrid, productToSelect, MouseKeys.kMouseLeft, Modifiers.kModifierMaskNone, doubleClick: false));
			}
			return false;
		}

		/// <summary>
		/// Gives each product cell one of three states. An item with an excluded room flag gets a
		/// grey shade and is disabled. An item within funds, or any item when there is no charge,
		/// gets the full shade that CreateTooltip treats as affordable. Any other item gets a third
		/// shade but stays clickable.
		/// </summary>
		private bool UpdateGridItemTint(int funds)
		{
			if (mCatalogGrid != null)
			{
				foreach (ItemGridCellItem current in mCatalogGrid.Items)
				{
					BuildBuyProduct buildBuyProduct = current.mTag as BuildBuyProduct;
					if (buildBuyProduct != null && current.mWin != null)
					{
						bool canAfford = buildBuyProduct.Price <= funds;
						if ((mRoomCategoryFlagsToExclude & buildBuyProduct.RoomTypeFlags) != 0)
						{
							current.mWin.ShadeColor = new Color(4288256409u);
							current.mWin.Enabled = false;
						}
						else if (canAfford || mbNoCharge)
						{
							current.mWin.ShadeColor = new Color(uint.MaxValue);
						}
						else
						{
							current.mWin.ShadeColor = new Color(4294932343u);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Refreshes the mode buttons at once, but defers the leave to a simulator task, since it
		/// may block on a dialog.
		/// </summary>
		private void OnModeChangeHandler(PuckController.Mode newMode)
		{
			UpdateModeButtons();
			Simulator.AddObject(new OneShotFunctionWithParams(OnLeaveBlueprintCallbackTask, newMode));
		}

		/// <summary>
		/// A mouse-up outside the open product filter closes it and deselects its button.
		/// </summary>
		private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Button button = mCatalogGrid.Tag as Button;
			if (button != null && mCatalogProductFilter.Visible && !mCatalogProductFilter.Area.Contains(eventArgs.MousePosition))
			{
				button.Selected = false;
				mCatalogProductFilter.Visible = false;
			}
		}

		/// <summary>
		/// Opening the filter moves it under the filter button and closes the preview panel.
		/// Without a filter button on the grid, the filter is always hidden.
		/// </summary>
		private void OnFilterButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (!(mCatalogGrid.Tag is Button button))
			{
				mCatalogProductFilter.Visible = false;
			}
			else if (button.Selected)
			{
				UIManager.Reparent(mCatalogProductFilter, button, true);
				mCatalogProductFilter.Visible = true;
				HideCatalogPreviewPanel();
			}
			else
			{
				mCatalogProductFilter.Visible = false;
			}
		}

		/// <summary>
		/// Repopulates under the new filter, then sets the button icon on layer 1 of its drawable
		/// to the "_ac" variant while a filter is active.
		/// </summary>
		private void CatalogProductFilterChanged()
		{
			RepopulateCatalogGrid();
			if (!(mCatalogGrid.Tag is Button button))
			{
				return;
			}
			string resourceName = "glb_i_cc_product_filter";
			if (mCatalogProductFilter.Filtered)
			{
				resourceName += "_ac";
			}
			ResourceKey.CreatePNGKey(resourceName);
			UIImage image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(resourceName));
			MultiDrawable multiDrawable = button.Drawable as MultiDrawable;
			(multiDrawable[1] as IconDrawable).Image = image;
		}

		private void OnNewContentInstalled(string message)
		{
			RepopulateCatalogGrid();
		}

		private void SetCustomContentFilter(bool filter)
		{
			mbFilter = filter;
			mButtonFilterSortByRoom.Selected = mbFilter;
			RepopulateCatalogGrid();
		}

		/// <summary>
		/// Binds the room grid, its filter button and tab container as the active catalog, then
		/// rebuilds the tabs: only rooms with a name whose resort flag matches this lot's resort
		/// status get a tab. It then reselects the last used room, registers the hand tool events,
		/// resets the hand tool and shows the grid.
		/// </summary>
		private void SelectCatalog()
		{
			mCatalogGrid = mGridSortByRoom;
			mCatalogGrid.Tag = mButtonFilterSortByRoom;
			mButtonFilterSortByRoom.Selected = mbFilter;
			mTabContainer = mTabContainerSortByRoom;
			mTabContainer.RemoveAllTabs();
			mCatalogGrid.Visible = false;
			mTabContainer.Visible = true;
			uint lastRoomFilter = mBuyModel.GetLastRoomFilter();
			bool isResort = mBuyModel.IsResort(mLotId);
			foreach (Room item in sRoomList)
			{
				if (!(item.mName == string.Empty) && isResort == item.mIsResort)
				{
					AddTabControl(item);
				}
			}
			mTabContainer.Flush();
			SelectTabMatchingFilter(lastRoomFilter);
			RegisterBuyModeHandToolEvents();
			SelectHandTool();
			ResetHandTool();
			ShowCatalogGrid(bShow: true);
			UpdateMiddlePuckSize(bUseProdidedSize: false, 0f);
		}

		/// <summary>
		/// Turns the room's bit index into a one-bit mask, using the low five bits so the shift
		/// stays within 32 bits. For example, flag bit 3 gives 8, and so does 35. The buy model
		/// stores it as the last filter.
		/// </summary>
		private void OnRoomTabSelected(Room room)
		{
			mCurrRoomFilter = (uint)(1 << (int)(room.mFlagBit & 0x1Fu));
			mBuyModel.SetLastRoomFilter(mCurrRoomFilter);
		}

		/// <summary>
		/// Each tab comes from its own copy of the TabControlInstance layout and carries its Room
		/// in Tag, which OnTabSelect reads back. Tabs whose image key has a zero instance ID get no
		/// icon.
		/// </summary>
		private void AddTabControl(Room room)
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("TabControlInstance");
			Layout layout = UIManager.LoadLayout(key);
			TabControl tab = (TabControl)layout.GetWindowByExportID(1u);
			tab.Tag = room;
			tab.TooltipText = room.mLocalizedName;
			mTabContainer.AddTab(tab);
			tab.SoundGroup = 4u;
			if (room.mImageKey.InstanceId != 0)
			{
				tab.Icon = UIManager.LoadUIImage(room.mImageKey);
			}
		}

		/// <summary>
		/// Returns false at once for a zero filter. Otherwise it walks the container's children by
		/// index until GetChildByIndex returns null, selects the first room tab whose one-bit mask
		/// equals filter, and returns true.
		/// </summary>
		private bool SelectTabMatchingFilter(ulong filter)
		{
			if (filter == 0L)
			{
				return false;
			}
			filter = 2uL;
			uint ID = 0u;
			for (WindowBase childByIndex = mTabContainer.GetChildByIndex(ID); childByIndex != null; childByIndex = mTabContainer.GetChildByIndex(++ID))
			{
				if (childByIndex is TabControl tabControl && tabControl.Tag is Room)
				{
					Room room = (Room)tabControl.Tag;
					if ((long)filter == 1L << room.mFlagBit)
					{
						mTabContainer.SelectTab(tabControl);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Tabs without a Room tag are ignored. For a room tab it updates the filter, resets the
		/// hand tool and repopulates the grid.
		/// </summary>
		private void OnTabSelect(TabControl oldTab, TabControl newTab)
		{
			if (newTab.Tag is Room)
			{
				Room room = (Room)newTab.Tag;
				OnRoomTabSelected(room);
				SelectHandTool();
				ResetHandTool();
				ShowCatalogGrid(bShow: true);
			}
		}

		private void ExitBlueprintMode()
		{
			mBuyModel.ExitBlueprintMode();
		}

		private static void InGameStoreTask()
		{
			InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");
		}

		/// <summary>
		/// The mode and tool triggers work only outside preview mode. The store, grid, day/night,
		/// video and snapshot triggers always work. Mode changes are queued as simulator tasks
		/// because the leave path can show a modal dialog.
		/// </summary>
		private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			if (!mbPreviewModeActive)
			{
				switch((UITrigger)eventArgs.TriggerCode)
				{
				case UITrigger.GotoLiveMode:
					// Going to Live is ignored when the game was entered from game entry and the
					// map camera is active.
					if (!mBuyModel.FromGameEntry || CameraController.GetControllerType() != CameraControllerType.Map)
					{
						Simulator.AddObject(new OneShotFunctionWithParams(OnLeaveBlueprintCallbackTask, PuckController.Mode.Live));
					}
					break;
				case UITrigger.GotoBuildMode:
					Simulator.AddObject(new OneShotFunctionWithParams(OnLeaveBlueprintCallbackTask, PuckController.Mode.Build));
					break;
				case UITrigger.GotoBuyMode:
					Simulator.AddObject(new OneShotFunctionWithParams(OnLeaveBlueprintCallbackTask, PuckController.Mode.Buy));
					break;
				case UITrigger.HandTool:
					Audio.StartSound("ui_primary_button");
					OnHandTool(sender, new UIButtonClickEventArgs());
					break;
				case UITrigger.SledgeTool:
					Audio.StartSound("ui_primary_button");
					OnSellTool(sender, new UIButtonClickEventArgs());
					break;
				}
			}
			switch((UITrigger)eventArgs.TriggerCode)
			{
			case UITrigger.GotoInGameStore:
				if (InGameBrowser.Enable)
				{
					Simulator.AddObject(new OneShotFunctionTask(InGameStoreTask));
				}
				break;
			case UITrigger.GridToggle:
				// Keyboard toggles flip the button first, so the click handler reads the new
				// Selected state just as after a real click.
				mIndoorGridToggleButton.Selected = !mIndoorGridToggleButton.Selected;
				OnIndoorGridToggleClick(sender, new UIButtonClickEventArgs());
				break;
			case UITrigger.DayNightToggle:
				mDayNightToggleButton.Selected = !mDayNightToggleButton.Selected;
				OnDayNightToggleClick(sender, new UIButtonClickEventArgs());
				break;
			case UITrigger.ToggleVideoRecorder:
			{
				Audio.StartSound("ui_primary_button");
				VideoRecording.Status status = VideoRecording.VideoRecorder.Status;
				if (status == VideoRecording.Status.RECORDING)
				{
					UIUtils.StopVideoRecorder();
				}
				else
				{
					UIUtils.StartVideoRecorder();
				}
				break;
			}
			case UITrigger.TakeSnapshot:
				Audio.StartSound("ui_camera_photo");
				VideoRecording.VideoRecorder.SnapshotFileName = "Screenshot";
				CameraFlash.Flash();
				VideoRecording.VideoRecorder.TakeSnapshot();
				break;
			}
		}

		/// <summary>
		/// While the hand tool holds an object, undo/redo is replaced by a cancel of the current
		/// operation and the click counts as handled.
		/// </summary>
		private bool UndoRedoCanceledBecauseObjectIsHeld(UIButtonClickEventArgs eventArgs)
		{
			if (World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid)
			{
				UserToolUtils.ForwardUserToolTriggerEvent(UserToolUtils.TriggerAction.kAcceptCancelOperation, 39129091u);
				eventArgs.Handled = true;
				return true;
			}
			return false;
		}

		private void OnUndoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (!UndoRedoCanceledBecauseObjectIsHeld(eventArgs))
			{
				UserToolUtils.UserToolGeneric(100u, new ResourceKey(0uL, 0u, 0u));
				eventArgs.Handled = true;
			}
		}

		private void OnRedoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (!UndoRedoCanceledBecauseObjectIsHeld(eventArgs))
			{
				UserToolUtils.UserToolGeneric(101u, new ResourceKey(0uL, 0u, 0u));
				eventArgs.Handled = true;
			}
		}

		/// <summary>
		/// A disabled cell only shows the commercial-in-residential warning when its room flags are
		/// excluded. For an enabled product, the buy model receives the product plus a flag that is
		/// true only when purchases are charged and the price exceeds available funds. The preview
		/// controller's change flag brackets the selection, and its cost is set afterwards.
		/// </summary>
		private void OnCatalogGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (!itemClicked.mWin.Enabled)
			{
				if (itemClicked.mTag is BuildBuyProduct buildBuyProduct && (buildBuyProduct.RoomTypeFlags & mRoomCategoryFlagsToExclude) != 0)
				{
					Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Caption/BuildBuy:CommercialInResidentialWarning", itemClicked.mWin.WindowToScreen(new Vector2(0f, 0f)));
				}
				return;
			}
			else if (itemClicked.mTag is BuildBuyProduct buildBuyProduct2)
			{
				bool bIgnoreFunds = true;
				if (!mbNoCharge)
				{
					int availableFunds = Responder.Instance.BuyModel.AvailableFunds;
					bIgnoreFunds = (buildBuyProduct2.Price <= availableFunds);
				}
				if (mCatalogPreviewController != null)
				{
					mCatalogPreviewController.ProductChangeInProgress = true;
				}
				// Choosing a product while holding an object keeps the next delete edit from
				// clearing the selection.
				if (World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid)
				{
					mClearGridSelectionOnDelete = false;
				}
				Audio.StartSound("ui_tertiary_button");
				mBuyModel.SelectBuyProduct(buildBuyProduct2, !bIgnoreFunds);
				if (mCatalogPreviewController != null)
				{
					mCatalogPreviewController.ProductChangeInProgress = false;
					mCatalogPreviewController.ObjectCost = (int)buildBuyProduct2.Price;
				}
			}
			// This runs for enabled cells of any kind, so the tool buttons are cleared even when
			// the cell has no product.
			ClearTools();
			mHandButton.Selected = false;
		}

		/// <summary>
		/// Shows the progress dialog, switches the UI into preview mode and then queues the realize
		/// step as a simulator task.
		/// </summary>
		private void OnPreviewButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Blueprint:ProcessingText"), delay: false, sleep: true);
			EnterPreviewMode();
			Simulator.AddObject(new OneShotFunctionTask(RealizeTask));
		}

		/// <summary>
		/// Sends tool commands 100 (the undo command) and 102, then sets the target mode to None so
		/// DoExit stays in blueprint mode after the preview closes.
		/// </summary>
		private void OnPreviewCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			UserToolUtils.UserToolGeneric(100u, new ResourceKey(0uL, 0u, 0u));
			UserToolUtils.UserToolGeneric(102u, new ResourceKey(0uL, 0u, 0u));
			mNewMode = PuckController.Mode.None;
			ExitPreviewMode();
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Accepting leaves the preview with the current target mode, so DoExit either transitions
		/// to the chosen mode or stays when it is None.
		/// </summary>
		private void OnPreviewAcceptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ExitPreviewMode();
		}

		/// <summary>
		/// Selects the hand tool directly, without the held-object check and enable flag used by
		/// ResetHandTool.
		/// </summary>
		private void OnHandTool(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ClearTools();
			mHandButton.Selected = true;
			mCatalogGrid.SelectedItem = -1;
			UserToolUtils.UserToolGeneric(4u, new ResourceKey(0uL, 0u, 0u));
			UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
		}

		private void OnSellTool(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ClearTools();
			mSellButton.Selected = true;
			mCatalogGrid.SelectedItem = -1;
			UserToolUtils.UserToolGeneric(12u, new ResourceKey(0uL, 0u, 0u));
			UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
		}

		/// <summary>
		/// Fetches the HUD model again if Dispose cleared it, then sets day/night mode from the
		/// button's Selected state, Flipped when selected.
		/// </summary>
		private void OnDayNightToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mHudModel == null)
			{
				mHudModel = HudController.Instance.Model;
			}
			if (mDayNightToggleButton.Selected)
			{
				Audio.StartSound("ui_build_daynight");
				if (mHudModel != null)
				{
					mHudModel.BuildBuyDayNightMode = BuildBuyDayNightMode.Flipped;
				}
			}
			else
			{
				Audio.StartSound("ui_build_daynight");
				if (mHudModel != null)
				{
					mHudModel.BuildBuyDayNightMode = BuildBuyDayNightMode.Normal;
				}
			}
		}

		private void OnIndoorGridToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mHudModel == null)
			{
				mHudModel = HudController.Instance.Model;
			}
			if (mIndoorGridToggleButton.Selected)
			{
				Audio.StartSound("ui_build_grid_on");
				if (mHudModel != null)
				{
					mHudModel.FloorGridMode = FloorGridMode.Inside;
				}
			}
			else
			{
				Audio.StartSound("ui_build_grid_off");
				if (mHudModel != null)
				{
					mHudModel.FloorGridMode = FloorGridMode.Normal;
				}
			}
		}

		/// <summary>
		/// Runs as a simulator task with the requested mode. With a blueprint on the lot it asks
		/// whether to realize, delete or cancel. Realize enters preview and returns without DoExit;
		/// the preview's accept or cancel button finishes the exit later. Delete removes the
		/// blueprints and exits. Cancel sets the mode to None and reselects the blueprint toggle,
		/// so DoExit stays.
		/// </summary>
		private void OnLeaveBlueprintCallbackTask(object argObject)
		{
			mNewMode = (PuckController.Mode)argObject;
			ResetHandTool(startForwarding: false);
			if (UserToolUtils.IsBlueprintOnLot())
			{
				ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
				switch (ThreeButtonDialog.Show(localizationModel.LocalizeString("Ui/Caption/Blueprint/LeaveDialog:Title"), localizationModel.LocalizeString("Ui/Caption/Blueprint/LeaveDialog:Realize"), localizationModel.LocalizeString("Ui/Caption/Blueprint/LeaveDialog:Delete"), localizationModel.LocalizeString("Ui/Caption/Blueprint/LeaveDialog:Cancel")))
				{
				case ThreeButtonDialog.ButtonPressed.FirstButton:
					EnterPreviewMode();
					ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/Blueprint:ProcessingText"));
					RealizeTask();
					return;
				case ThreeButtonDialog.ButtonPressed.SecondButton:
					UserToolUtils.DeleteBlueprintsOnLot();
					break;
				case ThreeButtonDialog.ButtonPressed.ThirdButton:
				{
					mNewMode = PuckController.Mode.None;
					Button button = mToolsPuckWin.GetChildByID(117032970u) as Button;
					button.Selected = true;
					break;
				}
				}
			}
			DoExit();
		}

		/// <summary>
		/// Build and Buy transition on the lot, None stays in blueprint mode, and any other mode
		/// (such as Live) exits blueprint mode.
		/// </summary>
		private void DoExit()
		{
			switch (mNewMode)
			{
			case PuckController.Mode.Build:
				mBuyModel.TransitionToBuildMode(mLotId, null);
				break;
			case PuckController.Mode.Buy:
				mBuyModel.TransitionToBuyMode(mLotId, null);
				break;
			default:
				mBuyModel.ExitBlueprintMode();
				break;
			case PuckController.Mode.None:
				break;
			}
		}

		/// <summary>
		/// Runs inside a simulator task. It covers the screen, sends tool command 103, saves the
		/// wall mode, raises walls when the HUD allows it, then yields until the object designer is
		/// idle and the lot has loaded. ExitPreviewMode restores the saved wall mode.
		/// </summary>
		private void RealizeTask()
		{
			ScreenCaptureOverlay.Display(true, true);
			UserToolUtils.UserToolGeneric(103u, new ResourceKey(0uL, 0u, 0u));
			mPreviewModeSaveWallMode = mHudModel.WallMode;
			if (mHudModel.CanLevelUp(false))
			{
				mHudModel.WallMode = WallMode.WallsUp;
			}
			do
			{
				Simulator.Sleep(0u);
			}
			while (ObjectDesigner.IsProcessing);
			World.WaitForLot(mLotId, clearLotOnWait: false, restoreFocus: true);
			ProgressDialog.Close();
			ScreenCaptureOverlay.Display(false);
		}

		/// <summary>
		/// The toggle leaves blueprint mode for whichever of Buy or Build was active when it was
		/// entered.
		/// </summary>
		private void OnBlueprintToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(OnLeaveBlueprintCallbackTask, mIsBuyMode ? PuckController.Mode.Buy : PuckController.Mode.Build));
		}

		private void ClearTools()
		{
			mHandButton.Selected = false;
			mSellButton.Selected = false;
		}

		private void SelectHandTool()
		{
			mHandButton.Selected = true;
		}

		private void UnselectHandTool()
		{
			mHandButton.Selected = false;
		}

		private void ResetHandTool()
		{
			ResetHandTool(startForwarding: true);
		}

		/// <summary>
		/// Does nothing while resets are disabled. While an object is held, it only clears the grid
		/// and the buy model's product so the held object is not dropped. Otherwise it selects the
		/// hand tool (tool command 4) and, unless told not to, resumes forwarding scene events to
		/// user tools.
		/// </summary>
		private void ResetHandTool(bool startForwarding)
		{
			if (mbHandtoolResetEnabled)
			{
				if (World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid)
				{
					mCatalogGrid.SelectedItem = -1;
					mBuyModel.SelectBuyProduct(null, bHide: false);
					return;
				}
				ClearTools();
				mHandButton.Selected = true;
				mCatalogGrid.SelectedItem = -1;
				UserToolUtils.UserToolGeneric(4u, new ResourceKey(0uL, 0u, 0u));
				if (startForwarding)
				{
					UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
				}
			}
		}

		/// <summary>
		/// Inventory pickups are ignored. When nothing is selected and the picked-up product
		/// matches the one last placed, that grid cell is selected again. Any other valid pickup
		/// just forgets the remembered index.
		/// </summary>
		private void OnHandToolPickup(object sender, World.HandToolEventArgs eventArgs)
		{
			if (eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
			{
				World.HandToolPickupEventArgs handToolPickupEventArgs = eventArgs as World.HandToolPickupEventArgs;
				if (handToolPickupEventArgs.PickupType == ePickupTypeHandTool.kPickupFromInventory)
				{
					return;
				}
				if (mLastItemPlaced >= 0 && mCatalogGrid.SelectedItem < 0 && mLastItemPlaced < mCatalogGrid.Items.Count)
				{
					BuildBuyProduct buildBuyProduct = mCatalogGrid.Items[mLastItemPlaced].mTag as BuildBuyProduct;
					if (buildBuyProduct.ProductResourceKey == handToolPickupEventArgs.ProductKey)
					{
						mCatalogGrid.SelectedItem = mLastItemPlaced;
					}
				}
				mLastItemPlaced = -1;
			}
		}

		/// <summary>
		/// Placing remembers the selected cell and clears the selection. Deleting clears it unless
		/// a product was chosen while an object was held.
		/// </summary>
		private void OnHandToolEdit(object sender, World.HandToolEventArgs eventArgs)
		{
			if (eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
			{
				World.HandToolEditEventArgs handToolEditEventArgs = eventArgs as World.HandToolEditEventArgs;
				if (handToolEditEventArgs.EditType == World.eEditTypeHandTool.kEditTypePlace)
				{
					mLastItemPlaced = mCatalogGrid.SelectedItem;
					mCatalogGrid.SelectedItem = -1;
				}
				else if (handToolEditEventArgs.EditType == World.eEditTypeHandTool.kEditTypeDelete)
				{
					if (mClearGridSelectionOnDelete)
					{
						mCatalogGrid.SelectedItem = -1;
					}
					mClearGridSelectionOnDelete = true;
				}
			}
		}

		/// <summary>
		/// Keeps the family inventory in step with world inventory operations: adding to hand,
		/// undoing a ghost and deleting add the object; getting from or placing into inventory
		/// removes it and clears its hidden flags. Skipped when entered from game entry.
		/// </summary>
		public void OnPlaceObjectIntoInventory(object sender, World.InventoryEventArgs args)
		{
			if (sController != null && !mBuyModel.FromGameEntry)
			{
				IInventory familyInventory = Responder.Instance.HudModel.FamilyInventory;
				switch ((World.InventoryOperation)args.ChangeDir)
				{
				case World.InventoryOperation.kOpSimAddToHand:
					familyInventory.TryAddObjectToInventory(args.ObjectId);
					break;
				case World.InventoryOperation.kOpSimGetFromInventory:
					familyInventory.TryRemoveObjectFromInventory(args.ObjectId);
					World.ObjectSetHiddenFlags(args.ObjectId, 0u);
					break;
				case World.InventoryOperation.kOpSimPlaceInInventory:
					familyInventory.TryRemoveObjectFromInventory(args.ObjectId);
					World.ObjectSetHiddenFlags(args.ObjectId, 0u);
					break;
				case World.InventoryOperation.kOpSimUndoInvGhost:
					familyInventory.TryAddObjectToInventory(args.ObjectId);
					break;
				case World.InventoryOperation.kOpSimPlaceInInventoryKeepOpen:
					familyInventory.TryRemoveObjectFromInventory(args.ObjectId);
					World.ObjectSetHiddenFlags(args.ObjectId, 0u);
					break;
				case World.InventoryOperation.kOpSimDeleteFromInventory:
					familyInventory.TryAddObjectToInventory(args.ObjectId);
					break;
				}
			}
		}

		/// <summary>
		/// For generic function 1, the tool buttons are cleared, and unless the tool ID is 1 the
		/// hand tool is selected and reset.
		/// </summary>
		private void OnBuildBuyGenericEvent(object sender, UserToolUtils.BuildBuyGenericEventArgs eventArgs)
		{
			if (eventArgs.FuncID == 1u)
			{
				ClearTools();
				if (eventArgs.ToolID != 1u)
				{
					SelectHandTool();
					ResetHandTool();
				}
			}
		}

		private void OnFundsChanged(int funds)
		{
			if (!mbNoCharge)
			{
				UpdateGridItemTint(funds);
			}
		}

		private void OnLocaleChange()
		{
			LoadCategoryXML();
			RepopulateCatalogGrid();
		}

		/// <summary>
		/// Enables undo and redo from the list lengths. The preview button follows whether a
		/// blueprint is on the lot, and the placed event is sent on every state change while one
		/// is.
		/// </summary>
		private void OnUndoRedoStateChange(object sender, EventArgs eventArgs)
		{
			if (eventArgs is World.UndoRedoStateChangeEventArgs undoRedoStateChangeEventArgs)
			{
				mUndoButton.Enabled = (undoRedoStateChangeEventArgs.UndoListLen != 0);
				mRedoButton.Enabled = (undoRedoStateChangeEventArgs.RedoListLen != 0);
			}
			mPreviewButton.Enabled = UserToolUtils.IsBlueprintOnLot();
			if (mPreviewButton.Enabled)
			{
				Responder.Instance.SendBlueprintPlacedEvent();
			}
		}

		/// <summary>
		/// Hides the panel when the map camera becomes active and shows it again when another
		/// camera controller takes over.
		/// </summary>
		private void OnCameraControllerSwitch(CameraControllerType type)
		{
			if (type == CameraControllerType.Map)
			{
				if (Visible)
				{
					BlueprintController.Hide();
				}
			}
			else if (!Visible)
			{
				BlueprintController.Show();
			}
		}

		/// <summary>
		/// Runs only when not already in preview. It resets the hand tool without forwarding, swaps
		/// the tools puck for the preview controls, saves the middle puck visibility, disables
		/// undo/redo, the mode puck and border treatments, stops scene event forwarding and
		/// activates the preview trigger hook.
		/// </summary>
		private void EnterPreviewMode()
		{
			if (!mbPreviewModeActive)
			{
				ResetHandTool(startForwarding: false);
				mbPreviewModeActive = true;
				if (mToolsPuckWin != null)
				{
					mToolsPuckWin.Visible = false;
				}
				if (mToolsPuckPreviewBackgroundWin != null)
				{
					mToolsPuckPreviewBackgroundWin.Visible = true;
				}
				if (mPreviewButton != null)
				{
					mPreviewButton.Visible = false;
				}
				if (mPreviewPanel != null)
				{
					mPreviewPanel.Visible = true;
				}
				if (mMiddlePuckWin != null)
				{
					mbPreviewModeSaveMiddlePuckVisibility = mMiddlePuckWin.Visible;
					mMiddlePuckWin.Visible = false;
				}
				mUndoButton.Enabled = false;
				mRedoButton.Enabled = false;
				mPuckController.BuildModeEnabled = false;
				mPuckController.BuyModeEnabled = false;
				mPuckController.LiveModeEnabled = false;
				mPuckController.mIsBuildModeDisabled = true;
				mPuckController.mIsBuyModeDisabled = true;
				BorderTreatmentsController.SetButtonEnabled(enabled: false);
				UIManager.GetSceneWindow().StopForwardingAllEvents();
				if (mTriggerHandleBlueprintPreview != uint.MaxValue)
				{
					UIManager.GetSceneWindow().ActivateTriggerHook(mTriggerHandleBlueprintPreview);
				}
			}
		}

		/// <summary>
		/// Reverses EnterPreviewMode and sends tool commands 502 and 104. The steps after the
		/// guarded block run even when preview was not active: they reset the tools, repopulate the
		/// grid and call DoExit with the current target mode.
		/// </summary>
		private void ExitPreviewMode()
		{
			if (mbPreviewModeActive)
			{
				mbPreviewModeActive = false;
				if (mToolsPuckWin != null)
				{
					mToolsPuckWin.Visible = true;
				}
				if (mToolsPuckPreviewBackgroundWin != null)
				{
					mToolsPuckPreviewBackgroundWin.Visible = false;
				}
				if (mPreviewButton != null)
				{
					mPreviewButton.Visible = true;
				}
				if (mPreviewPanel != null)
				{
					mPreviewPanel.Visible = false;
				}
				if (mMiddlePuckWin != null)
				{
					mMiddlePuckWin.Visible = mbPreviewModeSaveMiddlePuckVisibility;
				}
				mHudModel.WallMode = mPreviewModeSaveWallMode;
				UserToolUtils.UserToolGeneric(502u, new ResourceKey(0uL, 0u, 0u));
				UserToolUtils.UserToolGeneric(104u, new ResourceKey(0uL, 0u, 0u));
				mPuckController.mIsBuildModeDisabled = false;
				mPuckController.mIsBuyModeDisabled = false;
				mPuckController.BuildModeEnabled = true;
				mPuckController.BuyModeEnabled = true;
				mPuckController.LiveModeEnabled = true;
				BorderTreatmentsController.SetButtonEnabled(enabled: true);
				if (mTriggerHandleBlueprintPreview != uint.MaxValue)
				{
					UIManager.GetSceneWindow().DeactivateTriggerHook(mTriggerHandleBlueprintPreview);
				}
				UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
			}
			ClearTools();
			ResetHandTool();
			RepopulateCatalogGrid();
			DoExit();
		}

		private void RegisterDebugCommand()
		{
			mShowAssetNamesHandler = OnShowAssetNames;
			// The console command calls OnShowAssetNames; the handler is kept in a field for the
			// registration.
			CommandSystem.RegisterCommand("objectassetnames", "Shows a special tooltip on object assets in buy/build modes with their asset name", mShowAssetNamesHandler, true);
		}

		private void UnregisterDebugCommand()
		{
			CommandSystem.UnregisterCommand("objectassetnames");
		}

		/// <summary>
		/// Sets the debug flag read by CreateTooltip when the first argument is a bool; other
		/// arguments leave it unchanged. Always returns 1.
		/// </summary>
		private int OnShowAssetNames(object[] param)
		{
			if (param.Length > 0 && param[0] is bool)
			{
				sbShowDebugAssetNames = (bool)param[0];
			}
			return 1;
		}
	}
}
