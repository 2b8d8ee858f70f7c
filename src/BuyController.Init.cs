using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public partial class BuyController : Window, ITooltippable
	{
        // -----------------------------------------------------------------------
		// STARTUP
		// -----------------------------------------------------------------------
		public override void Init()
		{
			//Set reference to Buy Model. Any time events happen that need
			//to communicate with game backend, we now use the BuyModel class for this.
			mBuyModel = Responder.Instance.BuyModel;

			// must do this very early, scene camera sets it as well to do its thing
			InitBuyPuck();
			// The hand tool is not allowed to reset until InitTick has set up the catalogs.
			mbHandtoolResetEnabled = false;

			FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusChange);
			FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusChange);
			AreaChange += new UIEventHandler<UIAreaChangeEventArgs>(OnAreaChange);
			Sims3.SimIFace.CameraController.OnCameraControllerSwitchCallback
				+= new Sims3.SimIFace.CameraController.CameraControllerSwitchHandler(OnCameraControllerSwitch);
			UIManager.NewContentInstalled += new UIManager.NewContentInstalledCallback(OnNewContentInstalled);
			Responder.Instance.StoreUI.OnFeaturedItemRemoveError +=
								new Sims3.UI.Store.OnFeaturedItemRemoveErrorDelegate(OnFeaturedItemRemoveErrorHandler);


			//The list of buyable items excludes the room categories that are
			//not allowed on the current kind of lot.
			if (mBuyModel.IsCommunityLot(mLotId) == true)
			{
				// The lot kind is checked once during Init, so mRoomCategoryFlagsToExclude keeps
				// this value for the whole session.
				mRoomCategoryFlagsToExclude = 1024u;
			}
			else
			{
				mRoomCategoryFlagsToExclude = 512u;
			}

			// Initialize compositor state
			mbCompositorActive = false;
			mbCompositorSaveMiddlePuckVisibility = true;

			// Get main window references
			mWindowSortByRoom = GetChildByID(8192u, true);
			mWindowSortByFunction = GetChildByID(8193u, true);
			mWindowFamilyInventory = GetChildByID(8194u, true);
			mWindowSortByRoomEmpty = GetChildByID(8195u, true);
			mWindowStoreNotable = GetChildByID(8196u, true);

			// Get collection window references
			mCollectionWindow = GetChildByID(1040u, true) as Window;
			mCollectionGrid = GetChildByID(1042u, true) as ItemGrid;
			mCollectionGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCollectionGridItemClick);
			mNoCollectionWindow = GetChildByID(1066u, true);

			mCollectionBackgroundWindow = GetChildByID(1041u, true) as Window;
			mOrganizeCollectionsButton = GetChildByID(1043u, true) as Button;
			mOrganizeCollectionsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOrganizeCollectionsClick);
			mDeleteCollectionButton = GetChildByID(1044u, true) as Button;
			mDeleteCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteCollectionClick);
			mEditCollectionButton = GetChildByID(1045u, true) as Button;
			mEditCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEditCollectionClick);
			Button newCollectionButton = GetChildByID(1065u, true) as Button;
			newCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNewCollectionClick);

			mCollectionCatalogWindow = GetChildByID(1056u, true) as Window;
			mGridCollection = GetChildByID(1059u, true) as ExpandableCatalogGrid;
			if(mGridCollection != null)
			{
				mGridCollection.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCatalogGridSelect);
			}
			mDeleteItemFromCollectionButton = GetChildByID(1063u, true) as Button;
			mDeleteItemFromCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteItemFromCollectionClick);
			mOrganizeCollectionItemsButton = GetChildByID(1064u, true) as Button;
			mOrganizeCollectionItemsButton.Click+= new UIEventHandler<UIButtonClickEventArgs>(OnOrganizeCollectionItemsClick);

			// Get catalog references
			mGridSortByRoom = GetChildByID(8449u, true) as ExpandableCatalogGrid;
			mGridSortByRoom.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCatalogGridSelect);
			mGridSortByFunction = GetChildByID(8450u, true) as ExpandableCatalogGrid;
			mGridSortByFunction.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCatalogGridSelect);
			mGridInventory = GetChildByID(8451u, true) as ExpandableCatalogGrid;
			mGridInventory.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCatalogGridSelect);
			mGridStoreNotable = GetChildByID(8452u, true) as ExpandableCatalogGrid;
			mGridStoreNotable.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCatalogGridSelect);

			// Remember the default catalog dimensions for restoring after zooming
			mDefaultSortByRoomWidth = mWindowSortByRoom.Area.Width;
			mDefaultSortByRoomGridColumns = mGridSortByRoom.Grid.VisibleColumns;
			mDefaultSortByFunctionWidth = mWindowSortByFunction.Area.Width;
			mDefaultSortByFunctionGridColumns = mGridSortByFunction.VisibleColumns;
			mDefaultInventoryWidth = mWindowFamilyInventory.Area.Width;
			mDefaultInventoryGridColumns = mGridInventory.VisibleColumns;
			mDefaultCollectionsWidth = mCollectionCatalogWindow.Area.Width;
			// mGridCollection is checked for null above but not here, so a missing collection grid
			// still fails at this line.
			mDefaultCollectionsGridColumns = mGridCollection.VisibleColumns;
			mDefaultStoreNotableWidth = mWindowStoreNotable.Area.Width;
			mDefaultStoreNotableGridColumns = mGridStoreNotable.VisibleColumns;

            // Set up filter button callbacks for sort by room
            mButtonFilterSortByRoom = GetChildByID(8705u, true) as Button;
            mButtonFilterSortByRoom.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterButtonClick);

            // Set up filter button callbacks for sort by function
            mButtonFilterSortByFunction = GetChildByID(8706u, true) as Button;
            mButtonFilterSortByFunction.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterButtonClick);

            // Set up filter button callbacks for collections
            mButtonFilterCollection = GetChildByID(1062u, true) as Button;
            mButtonFilterCollection.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterButtonClick);
            
            // The product filter is a child of the sort-by-function filter button, so it is looked
            // up under that button and not under this window.
            mCatalogProductFilter = mButtonFilterSortByFunction.GetChildByID(189723984u, true) as CatalogProductFilter;
			mCatalogProductFilter.FiltersChanged += new VoidEventHandler(CatalogProductFilterChanged);
			
			mButtonShopModeSortByRoom = GetChildByID(230226832u, true) as Button;
			mButtonShopModeSortByRoom.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopModeButtonClick);
			mButtonShopModeSortByFunction = GetChildByID(230226833u, true) as Button;
			mButtonShopModeSortByFunction.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopModeButtonClick);
			mButtonShopModeNotable = GetChildByID(231946624u, true) as Button;
			mButtonShopModeNotable.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopModeButtonClick);
			mButtonShopModeEmpty = GetChildByID(231946864u, true) as Button;
			mButtonShopModeEmpty.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopModeButtonClick);
			
			// if the online store service is unreachable, set Store mode buttons not visible 
			if ( Sims3.SimIFace.OnlineFeatures.IsSims3ServiceUnreachable() )
			{
				mButtonShopModeSortByRoom.Enabled = false;
				mButtonShopModeSortByRoom.Visible = false;
				mButtonShopModeSortByFunction.Enabled = false;
				mButtonShopModeSortByFunction.Visible = false;
				mButtonShopModeNotable.Enabled = false;
				mButtonShopModeNotable.Visible = false;
				mButtonShopModeEmpty.Enabled = false;
				mButtonShopModeEmpty.Visible = false;
			}

			mShopModeByFunctionBorder = GetChildByID(230307216u, true) as Window;
			mShopModeByRoomBorder = GetChildByID(230306240u, true) as Window;
			mShopModeEmptyBorder = GetChildByID(231946528u, true) as Window;
			mShopModeNotableBorder = GetChildByID(231946192u, true) as Window;

			mSimPointBalance = GetChildByID(230381488u, true) as Text;
			// The balance is read once here. Any later change to the caption has to come from
			// elsewhere.
			mSimPointBalance.Caption = Sims3.SimIFace.UserToolUtils.GetSimPointBalance().ToString();
			mSimPointsWindow = GetChildByID(230384576u, true) as Window;
			
			mBuySimPointsButton = GetChildByID(230383648u, true) as Button;
			mBuySimPointsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBuySimPointsClicked);
			mBuySimPointsButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnBuyButtonFocusAcquired);
			mBuySimPointsButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnBuyButtonFocusLost);

			// Set up tab sections callbacks for sort by room
			mTabContainerSortByRoom = GetChildByID(8961u, true) as TabContainer;
			mTabContainerSortByRoom.TabSelect += new TabContainer.TabSelectHandler(OnTabSelect);

			// Set up tab sections callbacks for sort by function
			mTabContainerSortByFunction = GetChildByID(8962u, true) as TabContainer;
			mTabContainerSortByFunction.TabSelect += new TabContainer.TabSelectHandler(OnTabSelect);

			// Set up family inventory drag and drop target
			mFamilyInventoryDragDropWindow = mGridInventory;

			// Catalog elements
			mCatalogDivider = GetChildByID(95163656u, true) as Window;

			mMiddlePuckWin = GetChildByID(95163911u, true) as Window;
			mMiddlePuckDivider = GetChildByID(116175736u, true) as Window;
			mMiddlePuckControlsStartMarker = GetChildByID(116192432u, true) as Window;

			mCatalogSubsetSelectionWin = GetChildByID(115998872u, true) as Window;

			// identify the containing window and assign handlers to all of its button children
			mCategorySelectionPanel = GetChildByID(115818680u, true) as Window;

			if (mCategorySelectionPanel != null)
			{
				uint index = 0;
				// This walks the children by increasing index until GetChildByIndex returns null.
				// Only children that are Buttons get the category click handler.
				WindowBase child = mCategorySelectionPanel.GetChildByIndex(index);
				while (child != null)
				{
					Button button = child as Button;
					if (button != null)
					{
						button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCategoryButtonClick);
					}
					child = mCategorySelectionPanel.GetChildByIndex(++index);
				}
			}

			if (sBuyDebug)
			{
				// mCategorySelectionPanel is null-checked above but used here and in the expansion
				// checks without a guard, so those checks need the panel to be present.
				Button debugButton = mCategorySelectionPanel.GetChildByID(115926755u, true) as Button;
				debugButton.Visible = true;
			}

			// This counts only the expansion-dependent category buttons that end up visible: the
			// default, outdoor and CAS buttons.
			int buttonsVisible = 0;

			// don't show default button unless the expansion is installed
			if (!Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP5))
			{
				Button defaultButton = mCategorySelectionPanel.GetChildByID(115926747u, true) as Button;
				defaultButton.Visible = false;
				Button moreObjButton = GetChildByID(130097264u, true) as Button;
				moreObjButton.Visible = false;
			}
			else
			{
				Button defaultButton = mCategorySelectionPanel.GetChildByID(115926747u, true) as Button;
				defaultButton.Visible = true;
				Button moreObjButton = GetChildByID(130097264u, true) as Button;
				moreObjButton.Visible = true;
				buttonsVisible++;
			}
			// don't show outdoor button unless the expansion is installed
			if (!Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP6))
			{
				Button outdoorButton = mCategorySelectionPanel.GetChildByID(115926748u, true) as Button;
				outdoorButton.Visible = false;
			}
			else
			{
				Button outdoorButton = mCategorySelectionPanel.GetChildByID(115926748u, true) as Button;
				outdoorButton.Visible = true;
				buttonsVisible++;
			}

			// Don't show CAS button unless the expansion is installed and the lot is a resort
			if (!Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP10))
			{
				Button casButton = mCategorySelectionPanel.GetChildByID(115926753u, true) as Button;
				casButton.Visible = false;
			}
			else
			{
				Button casButton = mCategorySelectionPanel.GetChildByID(115926753u, true) as Button;

				if (!mBuyModel.IsResort(mLotId))
				{
					casButton.Visible = false;
				}
				else
				{
					casButton.Visible = true;
					buttonsVisible++;
				}
				
			}

		
			// Paging is set up only when at least two expansion-dependent buttons are visible.
			// With zero or one, the panel stays a single page, the pagination button stays hidden,
			// and OnTogglePageClicked is never hooked.
			if (buttonsVisible > 1)
			{
				InitPagination();
			}


			// identify the containing window and assign handlers to all of its button children
			mFilterAllButton = GetChildByID(95163663u, true) as Button;

			if (mFilterAllButton != null)
			{
				mFilterAllButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAllButtonClick);
			}

			// set up tool puck callbacks
			///////////////////////////////////////////////

			mToolsPuckWin = GetChildByID(115496792u, true) as Window;
			mToolsPuckCAStyleBackgroundWin = GetChildByID(117032969u, true) as Window;

			if (mToolsPuckWin != null)
			{
				mToolsPuckNormalBackgroundWin = mToolsPuckWin.GetChildByID(117032920u, true) as Window;
				mToolsPuckUndoRedoBackgroundWin = mToolsPuckWin.GetChildByID(117032968u, true) as Window;

				mDesignButton = mToolsPuckWin.GetChildByID(95881056u, true) as Button;
				if (mDesignButton != null)
				{
					mDesignButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDesignTool);
				}

				mHandButton = mToolsPuckWin.GetChildByID(95880768u, true) as Button;
				if (mHandButton != null)
				{
					mHandButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnHandTool);
				}

				mSellButton = mToolsPuckWin.GetChildByID(95881000u, true) as Button;
				if (mSellButton != null)
				{
					mSellButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSellTool);
				}

				mCloneButton = mToolsPuckWin.GetChildByID(95880880u, true) as Button;
				if (mCloneButton != null)
				{
					mCloneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloneTool);
				}

				mDayNightToggleButton = mToolsPuckWin.GetChildByID(95880896u, true) as Button;
				if (mDayNightToggleButton != null)
				{
					mDayNightToggleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDayNightToggleClick);
					mDayNightToggleButton.Selected = (mHudModel.BuildBuyDayNightMode == Hud.BuildBuyDayNightMode.Flipped);
				}

				mIndoorGridToggleButton = mToolsPuckWin.GetChildByID(95880912u, true) as Button;
				if (mIndoorGridToggleButton != null)
				{
					mIndoorGridToggleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnIndoorGridToggleClick);
					mIndoorGridToggleButton.Selected = (mHudModel.FloorGridMode != Hud.FloorGridMode.Normal);
				}

                Button drawingPadToggleButton = mToolsPuckWin.GetChildByID(117032970u, true) as Button;
                if (drawingPadToggleButton != null)
                {
                    // The blueprint toggle is disabled under the EP6 restriction or when an
                    // interior-designer model exists, but its click handler is still attached.
                    if (mIsEp6RestrictionEnabled || Responder.Instance.BuildModel.InteriorDesignerModel != null)
                    {
                        drawingPadToggleButton.Enabled = false;
                    }
                    drawingPadToggleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBlueprintToggleClick);
                }
			}
	
			// Get simple catalog widget (single grid, no tabs or categories)
			mGridDebug = GetChildByID(95163652u, true) as ItemGrid;

			if (mGridDebug != null)
			{
				// Set up debug catalog (if any)
				mExpandableCatalogGrid = null;
				// The debug grid becomes the active catalog grid and has no expandable wrapper.
				mCatalogGrid = mGridDebug;
				mCatalogGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnCatalogGridSelect);
		
				// Don't let any catalog fill entire stretch of screen
				mCatalogGrid.VisibleColumns = (uint)GRID_ROOM_CONCISE_DIMENSIONS.x;
				mCatalogGrid.VisibleRows = (uint)GRID_ROOM_CONCISE_DIMENSIONS.y;

				// Need to hide this normally. The catalog window is coupled to it.
				// WARNING: If we ever make this window visible, we have to handle it
				// and treat it like the catalog window!
				mCatalogGrid.Visible = false;
				// The area is recorded after the grid is resized to the concise dimensions, so it
				// stores that resized area.
				mOriginalCatalogGridArea = mCatalogGrid.Area;
			}

			// Get family inventory elements
			mFamilyInventoryInstructionText = mWindowFamilyInventory.GetChildByID(118440160u, true) as Text;
			mFamilyInventorySellAllButton = mWindowFamilyInventory.GetChildByID(118440161u, true) as Button;
			if (mFamilyInventorySellAllButton != null)
			{
				mFamilyInventorySellAllButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSellAllButtonClicked);
			}
			mFamilyInventorySellButton = mWindowFamilyInventory.GetChildByID(118440162u, true) as Button;
			if (mFamilyInventorySellButton != null)
			{
				mFamilyInventorySellButton.DragEnter += new UIEventHandler<UIDragEventArgs>(OnInventorySellButtonDragEnter);
				mFamilyInventorySellButton.DragDrop += new UIEventHandler<UIDragEventArgs>(OnInventorySellButtonDragDrop);
			}

			// Get catalog "See Objects" window buttons
			mCatalogCategoryModeButton = GetChildByID(95515393u, true) as Button;
			if (mCatalogCategoryModeButton != null)
			{
				mCatalogCategoryModeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCatalogButtonClick);
			}
			mCatalogRoomModeButton = GetChildByID(95515392u, true) as Button;
			if (mCatalogRoomModeButton != null)
			{
				mCatalogRoomModeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCatalogButtonClick);
			}
			mCatalogInventoryModeButton = GetChildByID(95515394u, true) as Button;
			if (mCatalogInventoryModeButton != null)
			{
				mCatalogInventoryModeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCatalogButtonClick);
			}
			//Collection button/window references.
            mCollectionButton = GetChildByID(95880913u, true) as Button;
			if (mCollectionButton != null)
			{
                mCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCatalogButtonClick);
				mCollectionButton.Selected = false;
			}
			//Init Collection
			Sims3.SimIFace.UserToolUtils.OnCollectionChanged += UserToolUtils_OnCollectionChanged;

			mCatalogStoreNotableModeButton = GetChildByID(231935088u, true) as Button;
			if (mCatalogStoreNotableModeButton != null)
			{
				mCatalogStoreNotableModeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCatalogButtonClick);
			}
			//Back button for collection window
			Button backButton = GetChildByID(115904816u,true) as Button;
			if(backButton!=null)
			{
				backButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCatalogBackButtonClick);
			}
			// Set up undo and redo buttons
			mUndoButton = GetChildByID(95163661u, true) as Button;
			mUndoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUndoButtonClick);
			
			mRedoButton = GetChildByID(95163662u, true) as Button;
			mRedoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRedoButtonClick);

			// Total and unfurnished lot value text
			mTotalValueText = GetChildByID(1024u, true) as Text;
			mUnfurnishedValueText = GetChildByID(1025u, true) as Text;
			// The lot worth is cast to long for formatting, and it is shown only once at Init.
			mTotalValueText.Caption = Sims3.SimIFace.EAText.GetMoneyString((long)Sims3.SimIFace.World.GetLotWorth(mLotId));
			mUnfurnishedValueText.Caption = Sims3.SimIFace.EAText.GetMoneyString((long)Sims3.SimIFace.World.GetUnfurnishedLotWorth(mLotId));

			// Roomcentric catalog buttons.
			if (mRoomCatalogButtonInfoDict != null)
			{
				// mRoomCatalogButtonInfoDict maps window IDs to room button info. Keys that do not
				// resolve to a Button are skipped.
				Dictionary<uint, RoomCatalogButtonInfo>.Enumerator enumerator = mRoomCatalogButtonInfoDict.GetEnumerator();
				while (enumerator.MoveNext())
				{
					// Callbacks for catalog window room category buttons
					KeyValuePair<uint, RoomCatalogButtonInfo> current = enumerator.Current;
					RoomCatalogButtonInfo info = current.Value;

					Button roomButton = GetChildByID(current.Key, true) as Button;
					if (roomButton != null)
					{
						roomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnByRoomObjectButtonClick);

						// Set tooltips on roomcentric category buttons.
						if (mRoomCatalogButtonInfoDict != null)
						{
							roomButton.TooltipText = info.mLocalizedName;
						}
					}
				}
			}

			// Mouse click/drag callbacks and related objects
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			if (sceneWindow != null)
			{
				// For click/drag events on the terrain other than a click on
				// something else like an object you already placed
				sceneWindow.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
				sceneWindow.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnMouseUp);
				// This records that the scene trigger handlers are attached, so they can be
				// detached later only if they were connected.
				mbTriggersCallbackConnected = true;
			}

			// Callback for debug event
			Sims3.SimIFace.UserToolUtils.BuildBuyGenericEvent += new Sims3.SimIFace.UserToolUtils.BuildBuyGenericEventHandler(OnBuildBuyGenericEvent);

			// Locale change callbacks
			UIManager.LocaleChanged += new UIManager.LocaleChangedCallback(OnLocaleChange);

			if (mBuyModel != null)
			{
				mBuyModel.FundsChanged += new FundsChangedDelegate(OnFundsChanged);

				// notify the backend that we're starting a build/buy session
				mBuyModel.EnterBuyMode(mLotId);
			}

			// A session with no current sim is treated as simless build mode, and simless mode is
			// also free of charge on the next line.
			mbInSimlessBuildMode = (Responder.Instance.HudModel.GetCurrentSimInfo() == null);
			// mBuyModel is used here without a null check, so the null guard above does not let
			// Init run to the end when mBuyModel is null.
			mbNoCharge = mBuyModel.NoCharge() || mbInSimlessBuildMode;

			// Register callback to catch and handle buying TNS items
			mBuyModel.StoreTNSItemSelected += new Sims3.UI.Store.StoreTNSItemSelected(OnStoreTNSItemSelected);

			// When editing from game entry there is no family inventory. Its button is disabled,
			// and a saved inventory catalog selection is changed to sort-by-room so the first view
			// does not open an unusable catalog.
			if (!mBuyModel.FromGameEntry)
			{
				// Gather family inventory for this household (SimData.mInstanceId used to identify a household)
				mFamilyInventory = Responder.Instance.BuyModel.FamilyInventory;
			}
			else
			{
				mFamilyInventory = null;

				Button mInventoryButton = GetChildByID(95515394u, true) as Button;
				if (mInventoryButton != null)
				{
					mInventoryButton.Enabled = false;
				}

				// 95515394u is the ID of the inventory catalog button, the same one disabled just
				// above.
				if (mBuyModel.GetBuildCurrCatalogButtonId() == 95515394u)
				{
					// Select sort-by-room as default view
					mBuyModel.SetBuildCurrCatalogButtonId(95515392u);
				}
			}


			// Get a callback when a puck object goes into our inventory
			// Can happen if the user gets in an infinite loop of dropping an object onto a tool
			// puck and then collecting it back to our inventory
			Sims3.SimIFace.World.OnPlaceObjectIntoInventoryCallback +=
				new Sims3.SimIFace.World.InventoryEventHandler(OnPlaceObjectIntoInventory);

			// Initialize input device mapping
			mLiveDragHelper = UIManager.GetSceneWindow();

			// The compositor data is loaded before the CAS compositor edit-mode events are hooked
			// and before the hand tool is selected.
			BBCompositorManager.Load();

			if (CASCompositorController.Instance != null)
			{
				CASCompositorController.Instance.EnterFullEditMode += new CASCompositorController.EnterFullEditModeHandler(OnEnterFullEditMode);
				CASCompositorController.Instance.ExitFullEditMode += new CASCompositorController.ExitFullEditModeHandler(OnExitFullEditMode);
			}

			mBuyModel.CollectionInfo.LoadCollectionsInfo();

			// Enter hand tool mode by default
			SelectHandTool();

			// Resetting hand tool has more side effects pre-init of the catalog, so wait
			// until this tick to do it. Other Init code needs to get run before resetting
			// the hand tool.
			ResetHandTool();

			// Register resolution changed callbacks
			sceneWindow.AreaChange += OnResolutionChanged;
			ResizeCatalogGrids(false);

			UIManager.SetOverrideCursor(0u);

			// Set up only a temporary tick callback to let some events settle
			Tick += new UIEventHandler<UIEventArgs>(InitTick);
		}

        private void InitPagination()
        {
            // and, by default, hide a number of buttons from the catalog
            foreach (uint catalogueExceptions in mCatalogueExceptions)
            {
                Button catalogueButton = mCategorySelectionPanel.GetChildByID(catalogueExceptions, true) as Button;
                catalogueButton.Visible = false;
            }

            mCatalogPageState = CatalogPageState.PageTwo;

            // display the pagination button
            Button paginationButton = mCategorySelectionPanel.GetChildByID(208529760u, true) as Button;
            paginationButton.Visible = true;
            paginationButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTogglePageClicked);         
            // Starting from PageTwo, this toggle flips the state to PageOne and shows the page-one
            // buttons, so the panel always opens on the first page.
            OnTogglePageClicked(null, null); // just do a toggle event to move to the first page 
        }

        private void OnTogglePageClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // bShowPageOne is read before the flip, so it reflects the page being switched to:
            // PageTwo now means PageOne is about to be shown.
            bool bShowPageOne = (mCatalogPageState == CatalogPageState.PageTwo);
            mCatalogPageState = mCatalogPageState == CatalogPageState.PageOne ? CatalogPageState.PageTwo : CatalogPageState.PageOne;

            // Only buttons below 115926747u are paged here; IDs from 115926747u up to 115926754u
            // are placed individually below, and any ID listed in mCatalogueExceptions is skipped
            // and keeps the hidden state set in InitPagination.
            for (uint i = 115926736u; i < 115926755u; i++)
            {
                if (!CheckCategoryException(i))
                {
                    Button catalogueButton = mCategorySelectionPanel.GetChildByID(i, true) as Button;
                    if (catalogueButton != null && i < 115926747u)
                    {
                        catalogueButton.Visible = bShowPageOne;
                    }
                }

            }
            
            // set up the new catalogue positions for the filters
            Button paginationButton = mCategorySelectionPanel.GetChildByID(115926751u, true) as Button;
            // The position of button 115926751u is the anchor for the expansion buttons; each
            // button that is shown takes the current position, and the next one moves 51 units to
            // the right.
            Vector2 toggleButtonPosition = paginationButton.Position;
            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP5))
            {
                paginationButton = mCategorySelectionPanel.GetChildByID(115926751u, true) as Button;
                paginationButton.Visible = !bShowPageOne;
                paginationButton.Position = toggleButtonPosition;
                
                // Advancing the position only when a button is actually placed means the visible
                // expansion buttons sit next to each other without gaps.
                toggleButtonPosition.x += 51;
            }
            else
            {
                paginationButton = mCategorySelectionPanel.GetChildByID(115926751u, true) as Button;
                paginationButton.Visible = false;
            }

            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP6))
            {
                paginationButton = mCategorySelectionPanel.GetChildByID(115926752u, true) as Button;
                paginationButton.Visible = !bShowPageOne;
                paginationButton.Position = toggleButtonPosition;

                toggleButtonPosition.x += 51;
            }
            else
            {
                paginationButton = mCategorySelectionPanel.GetChildByID(115926752u, true) as Button;
                paginationButton.Visible = false;
            }

            // This test must match the one in Init that counts the CAS button, or that button
            // could be shown on page two even though it was not counted in the page decision.
            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP10) && mBuyModel.IsResort(mLotId))
            {
                paginationButton = mCategorySelectionPanel.GetChildByID(115926754u, true) as Button;
                paginationButton.Visible = !bShowPageOne;
                paginationButton.Position = toggleButtonPosition;

                toggleButtonPosition.x += 51;
            }
            else
            {
                paginationButton = mCategorySelectionPanel.GetChildByID(115926754u, true) as Button;
                paginationButton.Visible = false;
            }
          
        }

        /// <summary>
        /// This returns true when the ID appears in mCatalogueExceptions. It is a linear scan, and
        /// an empty list always returns false.
        /// </summary>
        private bool CheckCategoryException(uint index)
        {
            foreach (uint catalogueExceptions in mCatalogueExceptions)
            {
                if (catalogueExceptions == index) return true;
            }

            return false;
        }


        /// <summary>
        /// This runs once on the first tick after Init and then unregisters itself at the end.
        /// </summary>
        private void InitTick(WindowBase sender, UIEventArgs eventArgs)
        {
            InitCatalogs();

            Sims3.SimIFace.World.OnEyedropperPickCallback += new EventHandler(OnEyedropperPick);
            Sims3.SimIFace.World.OnUndoRedoStateChangeCallback += new EventHandler(OnUndoRedoStateChange);
            Sims3.SimIFace.World.OnLotEditZonesChangedCallback += new Sims3.SimIFace.World.OnLotEditZonesChangedEventHandler(OnLotEditZonesChanged);
			Sims3.SimIFace.World.StoreFeaturedItemPurchaseResultCallback += new EventHandler(OnStoreFeaturedItemPurchaseResult);
            
            // A square-tool request is sent with an empty resource key once the catalogs exist.
            Sims3.SimIFace.UserToolUtils.UserToolGeneric((uint)ToolRequest.RequestSquare, new Sims3.SimIFace.ResourceKey());

            InitSellPanel();

            InitCatalogPreview();
            mCatalogPreviewPanelReshowWin = GetChildByID(146252624u, true);
            mCatalogPreviewPanelReshowWin.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnCatalogPreviewPanelReshowWinFocusAcquired);
            mOriginalCatalogPreviewPanelReshowWinArea = mCatalogPreviewPanelReshowWin.Area;

            mBuyModel.LoadMoodletXML();

            // The default catalog is selected only when the inventory events are not already
            // registered.
            if (!mbInventoryEventsRegistered)
            {
                Button defaultCatalogButton = null;
                if ((mBuyModel != null) && (mBuyModel.IsCurrCatalogButtonIdSet()))
                {
                    defaultCatalogButton = GetChildByID(mBuyModel.GetBuildCurrCatalogButtonId(), true) as Button;
                    // The store-notable catalog button (231935088u) is never restored as the
                    // starting view; sort-by-room is used in its place. A saved ID that is not a
                    // Button would make the ID check fail here.
                    if (defaultCatalogButton.ID == 231935088u)
                    {
                        defaultCatalogButton = GetChildByID(95515392u, true) as Button;
                    }
                }
                else
                {
                    defaultCatalogButton = GetChildByID(95515392u, true) as Button;
                }
                
                if (defaultCatalogButton != null)
                {
                    defaultCatalogButton.Selected = true;
                    // The click handler is called directly with null event args so the chosen
                    // catalog opens as if it had been clicked.
                    OnCatalogButtonClick(defaultCatalogButton, null);
                }
            }

            RegisterDebugCommand();

            // Make sure we have ToolsPuck/MiddlePuck visible
            mToolsPuckWin.Visible = true;
            mMiddlePuckWin.Visible = true;

            // Start the hand tool after we have everything set up
            mbHandtoolResetEnabled = true;
            SelectHandTool();
            // The hand tool is selected and reset again now that the catalogs and pucks exist,
            // which repeats the steps done in Init.
            ResetHandTool();

            HandleOptionalInitArg();

            // Temporary tick is no longer needed after some time
            Tick -= new UIEventHandler<UIEventArgs>(InitTick);
        }

		/// <summary>
		/// This is called from the start of Init. It sets up the puck with both mode flags and the
		/// camera tuning constants, and replaces the return button's art with the map-view images
		/// when the edit started from game entry.
		/// </summary>
		public void InitBuyPuck()
		{
			mPuckController.Init(this, 2413817856u, mIsBuildModeAllowed, mIsBuyModeAllowed, true, false,
				kZoomIncrement, kPitchIncrement, kYawIncrement, kClickTime, kLerpTime);

			Sims3.UI.Hud.PuckController.OnModeChangeCallback += new Sims3.UI.Hud.PuckController.ModeChangeHandler(OnModeChangeHandler);

			if (mBuyModel.FromGameEntry)
			{
				mPuckController.SetReturnButtonTooltip(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:ReturnTo", new object[] { }));

				// Swap in the map view art for the return button.
				Button returnToMainMenuButton = GetChildByID(2413820420u, true) as Button;
				// If the button's drawable is not a StdDrawable, the tooltip still changes but the
				// default art stays.
				StdDrawable stdDrawable = returnToMainMenuButton.Drawable as StdDrawable;
				if (stdDrawable != null)
				{
					stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_normal_r2", 0u));
					stdDrawable[DrawableBase.ControlStates.kDisabled] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_di_r2", 0u));
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_hi_r2", 0u));
					stdDrawable[DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0u));
					// All checked states use the active image, so a selected return button looks
					// the same whether it is normal, disabled or highlighted.
					stdDrawable[DrawableBase.ControlStates.kCheckedActive] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0u));
					stdDrawable[DrawableBase.ControlStates.kCheckedDisabled] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0u));
					stdDrawable[DrawableBase.ControlStates.kCheckedNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0u));
					stdDrawable[DrawableBase.ControlStates.kCheckedHighlighted] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0u));
				}
			}
			

		}
	}
}
