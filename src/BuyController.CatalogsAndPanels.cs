/*
 * Tears down the buy and build controller and sets up its catalog UI. It loads catalog, category
 * and room-button definitions from the "BuyCatalog" XML into static lists, and tags the catalog
 * and category buttons from those lists. It sizes the expandable catalog grids against the free
 * screen width and applies an optional restriction mode passed in at init. It also switches the
 * sell panel and the catalog preview panel on and off. LoadCategoryXML must run before
 * InitCatalogs, because InitCatalogs reads sCatalogList by position: entries 0–2 go to the three
 * mode buttons, entry 1 supplies the category buttons, entry 3 the collections button and entry 4
 * the store-notable button. Resizing runs from OnResolutionChanged through ResizeCatalogGrids into
 * the per-grid ResizeCatalogGrid. Panel visibility follows the controllers' ShowHide events, and a
 * registration flag keeps the hand-tool handlers from being attached twice.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.CAS;
    using Sims3.UI.Hud;
    using Sims3.UI.Store;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public partial class BuyController : Window, ITooltippable
    {
        /// <summary>
        /// Releases native icon children first, then controllers, then detaches every event handler
        /// this controller hooked, and calls base.Dispose last so no callback can reach a
        /// half-disposed window.
        /// </summary>
        public override void Dispose()
        {
            // The cached buy and pattern cells are assumed to each hold a CustomContentIcon under
            // child ID 0x23; only the live grid loop below tolerates cells without one.
            foreach (WindowBase base2 in this.mBuyCatalogGridItemCache)
            {
                CustomContentIcon child = base2.GetChildByID(0x23, true) as CustomContentIcon;
                child.Dispose();
            }
            foreach (WindowBase base3 in this.mBuildCatalogPatternGridItemCache)
            {
                CustomContentIcon icon2 = base3.GetChildByID(0x23, true) as CustomContentIcon;
                icon2.Dispose();
            }
            // Live grid cells may hold other content, so a missing icon is skipped rather than
            // disposed.
            foreach (ItemGridCellItem item in this.mCatalogGrid.Items)
            {
                CustomContentIcon icon3 = item.mWin.GetChildByID(0x23, true) as CustomContentIcon;
                if (icon3 != null)
                {
                    icon3.Dispose();
                }
            }
            // The puck controller is nulled after disposal, so anything touching mPuckController
            // after Dispose sees null.
            this.mPuckController.Dispose();
            this.mPuckController = null;
            // Detaches ShowHide before disposing the sell panel controller and clears the field.
            this.DisposeSellPanel();
            UserToolUtils.OnCollectionChanged -= new UserToolUtils.CollectionChangedDelegate(this.UserToolUtils_OnCollectionChanged);
            this.mCatalogPreviewPanelReshowWin.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(this.OnCatalogPreviewPanelReshowWinFocusAcquired);
            this.DisposeCatalogPreview();
            this.mHudModel = null;
            this.UnregisterDebugCommand();
            CameraController.OnCameraControllerSwitchCallback -= new CameraController.CameraControllerSwitchHandler(this.OnCameraControllerSwitch);
            UIManager.NewContentInstalled -= new UIManager.NewContentInstalledCallback(this.OnNewContentInstalled);
            Responder.Instance.StoreUI.OnFeaturedItemRemoveError -= new OnFeaturedItemRemoveErrorDelegate(this.OnFeaturedItemRemoveErrorHandler);
            // Scene window handlers are only removed if they were attached, and the flag is
            // cleared so a later reconnect starts from a known state.
            if (this.mbTriggersCallbackConnected)
            {
                SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
                if (sceneWindow != null)
                {
                    sceneWindow.AreaChange -= new UIEventHandler<UIAreaChangeEventArgs>(this.OnResolutionChanged);
                    sceneWindow.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
                    sceneWindow.AreaChange -= new UIEventHandler<UIAreaChangeEventArgs>(this.OnResolutionChanged);
                    sceneWindow.MouseUp -= new UIEventHandler<UIMouseEventArgs>(this.OnMouseUp);
                }
                this.mbTriggersCallbackConnected = false;
            }
            PuckController.OnModeChangeCallback -= new PuckController.ModeChangeHandler(this.OnModeChangeHandler);
            base.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(this.OnFocusChange);
            base.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(this.OnFocusChange);
            World.OnEyedropperPickCallback -= new EventHandler(this.OnEyedropperPick);
            World.OnUndoRedoStateChangeCallback -= new EventHandler(this.OnUndoRedoStateChange);
            World.OnLotEditZonesChangedCallback -= new World.OnLotEditZonesChangedEventHandler(this.OnLotEditZonesChanged);
            World.StoreFeaturedItemPurchaseResultCallback -= new EventHandler(this.OnStoreFeaturedItemPurchaseResult);
            this.UnregisterBuyModeHandToolEvents();
            UserToolUtils.BuildBuyGenericEvent -= new UserToolUtils.BuildBuyGenericEventHandler(this.OnBuildBuyGenericEvent);
            UIManager.LocaleChanged -= new UIManager.LocaleChangedCallback(this.OnLocaleChange);
            this.mBuyModel.StoreTNSItemSelected -= new StoreTNSItemSelected(this.OnStoreTNSItemSelected);
            this.mBuyModel.FundsChanged -= new FundsChangedDelegate(this.OnFundsChanged);
            // The compositor singleton may not exist at this point, so its full-edit handlers are
            // only detached when there is an instance.
            if (CASCompositorController.Instance != null)
            {
                CASCompositorController.Instance.EnterFullEditMode -= new CASCompositorController.EnterFullEditModeHandler(this.OnEnterFullEditMode);
                CASCompositorController.Instance.ExitFullEditMode -= new CASCompositorController.ExitFullEditModeHandler(this.OnExitFullEditMode);
            }
            BBCompositorManager.Unload();
            this.SetInventoryMode(false);
            World.OnPlaceObjectIntoInventoryCallback -= new World.InventoryEventHandler(OnPlaceObjectIntoInventory);
            World.UnloadHeightMapRelatedData(false);
            // The auto-place task is destroyed only while its handle is still valid, so a task
            // that already ended is left alone.
            if (this.mManualAutoPlaceTask.IsValid)
            {
                Simulator.DestroyObject(this.mManualAutoPlaceTask);
            }
            // Any pending auto-place notification is closed immediately and dropped so it cannot
            // outlive this window.
            if (this.mManualAutoPlaceNotification != null)
            {
                this.mManualAutoPlaceNotification.CloseNow();
                this.mManualAutoPlaceNotification = null;
            }
            base.Dispose();
        }
        /// <summary>
        /// The flag makes this idempotent: a second call attaches nothing, so the pickup and edit
        /// handlers never fire twice per event. The sell panel's own events are only registered
        /// when its controller exists.
        /// </summary>
        private void RegisterBuyModeHandToolEvents()
        {
            if (!this.mbBuyModeHandToolEventsRegistered)
            {
                World.OnHandToolPickupCallback += new World.HandToolEventHandler(this.OnHandToolPickup);
                World.OnHandToolEditCallback += new World.HandToolEventHandler(this.OnHandToolEdit);
                if (this.mSellPanelController != null)
                {
                    this.mSellPanelController.RegisterEvents();
                }
                this.mLiveDragHelper.LiveDragEnded += new VoidEventHandler(this.OnSellPanelLiveDragEnded);
                this.mbBuyModeHandToolEventsRegistered = true;
            }
        }

        /// <summary>
        /// Mirror of the registration above; it does nothing unless the handlers are currently
        /// attached, so it can be called from Dispose and from mode changes alike.
        /// </summary>
        private void UnregisterBuyModeHandToolEvents()
        {
            if (this.mbBuyModeHandToolEventsRegistered)
            {
                World.OnHandToolPickupCallback -= new World.HandToolEventHandler(this.OnHandToolPickup);
                World.OnHandToolEditCallback -= new World.HandToolEventHandler(this.OnHandToolEdit);
                if (this.mSellPanelController != null)
                {
                    this.mSellPanelController.UnregisterEvents();
                }
                this.mLiveDragHelper.LiveDragEnded -= new VoidEventHandler(this.OnSellPanelLiveDragEnded);
                this.mbBuyModeHandToolEventsRegistered = false;
            }
        }

        /// <summary>
        /// Widens a catalog window by whole grid columns to use the screen space right of its
        /// default edge. Extra columns are the free width divided by the column stride (cell width
        /// plus padding), rounded down, then capped so the total column count does not exceed half
        /// the item count rounded up. Example: gridCount 10, 3 default columns, 500 px free, stride
        /// 100 gives floor(5)=5 extra, capped at (11/2)-3=2, so the window grows by 200 px.
        /// </summary>
        private void ResizeCatalogGrid(WindowBase window, ExpandableCatalogGrid exGrid, float defaultWidth, uint defaultColumns, int gridCount, bool forceResize)
        {
            // Small grids are treated as holding at least 4 items so the half-count cap is
            // computed from a floor of 4.
            gridCount = Math.Max(4, gridCount);
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            // Without a scene window there is no screen width to measure against, so the window is
            // left unchanged.
            if (sceneWindow == null)
            {
                return;
            }
            // The default right edge is converted to screen coordinates so it can be compared with
            // the scene window's width.
            Vector2 defaultRightOnScreen = window.WindowToScreen(new Vector2(defaultWidth, 0f));
            float spaceRight = sceneWindow.Area.Width - defaultRightOnScreen.x;
            float width = exGrid.CellArea.x + exGrid.CellPadding.Width;
            int extraColumns = (int) Math.Floor((double) (spaceRight / width));
            int maxExtraColumns = (gridCount + 1) / 2 - ((int) defaultColumns);
            extraColumns = Math.Min(extraColumns, maxExtraColumns);
            float extraWidth = extraColumns * width;
            float newWidth = defaultWidth + extraWidth;
            // In the category catalog the grid must also reach the right end of the tab buttons
            // (tab count times kTabWidth plus padding), limited to the tab container's own right
            // edge. This loop adds one column at a time until it does, and it can go past the
            // half-count cap above.
            if ((this.mCurrCatalogType == CatalogType.ByCategory) && (this.mTabContainer != null))
            {
                float tabStripRight = (this.mTabContainer.Position.x + this.mTabContainer.Area.Width) + kTabContainerPadding;
                float tabsRight = (this.mTabContainer.Position.x + (this.mTabContainer.Count * kTabWidth)) + kTabContainerPadding;
                if (tabsRight > tabStripRight)
                {
                    tabsRight = tabStripRight;
                }
                while (newWidth < tabsRight)
                {
                    extraColumns++;
                    extraWidth = extraColumns * width;
                    newWidth = defaultWidth + extraWidth;
                }
            }
            Rect area = window.Area;
            // The window's Tag, when set, is read as a bool saying the grid shows a scroll bar;
            // true adds SCROLL_BAR_WIDTH to the target width.
            bool needsScrollBar = (window.Tag != null) && ((bool) window.Tag);
            if (needsScrollBar)
            {
                newWidth += (float) SCROLL_BAR_WIDTH;
            }
            // Apply the new width when forced, when it does not make the window narrower, or when
            // the product filter is neither shown nor active. While the filter is shown or active,
            // an unforced call never shrinks the window.
            if ((forceResize || (area.Width <= newWidth)) || (!this.mCatalogProductFilter.Visible && !this.mCatalogProductFilter.Filtered))
            {
                area.Width = newWidth;
                window.Area = area;
                exGrid.VisibleColumns = defaultColumns + ((uint) extraColumns);
            }
        }

        /// <summary>
        /// Maps an inner ItemGrid back to its window, expandable grid and default size, and resizes
        /// without forcing. A count of -1 means use the grid's current item count. A grid that
        /// matches none of the five known grids is left untouched.
        /// </summary>
        private void ResizeCatalogGrid(ItemGrid grid, int count)
        {
            if ((grid != null) && (count == -1))
            {
                count = grid.Count;
            }
            if (grid == this.mGridSortByRoom.Grid)
            {
                this.ResizeCatalogGrid(this.mWindowSortByRoom, this.mGridSortByRoom, (float) this.mDefaultSortByRoomWidth, this.mDefaultSortByRoomGridColumns, count, false);
            }
            else if (grid == this.mGridSortByFunction.Grid)
            {
                this.ResizeCatalogGrid(this.mWindowSortByFunction, this.mGridSortByFunction, (float) this.mDefaultSortByFunctionWidth, this.mDefaultSortByFunctionGridColumns, count, false);
            }
            else if (grid == this.mGridInventory.Grid)
            {
                this.ResizeCatalogGrid(this.mWindowFamilyInventory, this.mGridInventory, (float) this.mDefaultInventoryWidth, this.mDefaultInventoryGridColumns, count, false);
            }
            else if (grid == this.mGridCollection.Grid)
            {
                this.ResizeCatalogGrid(this.mCollectionCatalogWindow, this.mGridCollection, (float) this.mDefaultCollectionsWidth, this.mDefaultCollectionsGridColumns, count, false);
            }
            else if (grid == this.mGridStoreNotable.Grid)
            {
                this.ResizeCatalogGrid(this.mWindowStoreNotable, this.mGridStoreNotable, (float) this.mDefaultStoreNotableWidth, this.mDefaultStoreNotableGridColumns, count, false);
            }
        }

        /// <summary>
        /// Resizes the room, function, inventory and collection windows together, then adjusts for
        /// scroll bars. The store-notable grid is not included here.
        /// </summary>
        private void ResizeCatalogGrids(bool forceResize)
        {
            this.ResizeCatalogGrid(this.mWindowSortByRoom, this.mGridSortByRoom, (float) this.mDefaultSortByRoomWidth, this.mDefaultSortByRoomGridColumns, this.mGridSortByRoom.Grid.Count, forceResize);
            this.ResizeCatalogGrid(this.mWindowSortByFunction, this.mGridSortByFunction, (float) this.mDefaultSortByFunctionWidth, this.mDefaultSortByFunctionGridColumns, this.mGridSortByFunction.Grid.Count, forceResize);
            // Inventory and collections pass 0x7ffffffe so the half-count cap becomes
            // (0x7fffffff/2) minus the default columns, far above any real column count. Their
            // width is then limited only by screen space, and the addition stays just inside int
            // range.
            this.ResizeCatalogGrid(this.mWindowFamilyInventory, this.mGridInventory, (float) this.mDefaultInventoryWidth, this.mDefaultInventoryGridColumns, 0x7ffffffe, forceResize);
            this.ResizeCatalogGrid(this.mCollectionCatalogWindow, this.mGridCollection, (float) this.mDefaultCollectionsWidth, this.mDefaultCollectionsGridColumns, 0x7ffffffe, forceResize);
            this.AdjustForGridScrollbars();
        }

        private void OnResolutionChanged(WindowBase sender, UIAreaChangeEventArgs args)
        {
            // A resolution change can make the previous widths too large, so the resize is forced
            // and may shrink windows.
            this.ResizeCatalogGrids(true);
            // The inventory is rebuilt only while inventory events are registered, that is, while
            // inventory content is being tracked.
            if (this.mbInventoryEventsRegistered)
            {
                this.RepopulateInventory();
            }
        }

        /// <summary>
        /// Attaches the loaded catalog definitions to their buttons. The result depends on
        /// sCatalogList already being filled and kept in its XML order.
        /// </summary>
        private void InitCatalogs()
        {
            // A stored room filter of 0 is replaced with ROOM_CATEGORY_ALL so later room filtering
            // always starts from a real selection.
            if (this.mBuyModel.GetLastRoomFilter() == 0)
            {
                this.mBuyModel.SetLastRoomFilter(ROOM_CATEGORY_ALL);
            }
            // The three mode buttons have consecutive IDs. Subtracting 95515392 (0x5b17300) maps
            // them to catalog indices 0, 1 and 2, and an index past the end of the list leaves
            // that button untagged.
            for (uint i = 0x5b17300; i <= 0x5b17302; i++)
            {
                int index = ((int) i) - 95515392;
                if (index < sCatalogList.Count)
                {
                    Catalog catalog = sCatalogList[index];
                    Button button = this.GetChildByID(i, true) as Button;
                    if (button != null)
                    {
                        button.Tag = catalog;
                        button.TooltipText = catalog.mLocalizedName;
                        // A zero instance ID is what LoadCategoryXML stores for an empty image
                        // attribute, so those buttons keep their default image.
                        if (catalog.mImageKey.InstanceId != 0L)
                        {
                            Window window = button.GetChildByID(1, true) as Window;
                            if (window != null)
                            {
                                (window.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(catalog.mImageKey);
                                window.Invalidate();
                            }
                        }
                    }
                }
            }
            // Catalog 1 is expected to be the category catalog. Its category names are laid onto
            // the category panel buttons 0x6e8e6d0 through 0x6e8e6e3, which are 20 slots in list
            // order.
            if ((sCatalogList.Count >= 2) && (this.mCategorySelectionPanel != null))
            {
                Catalog catalog2 = sCatalogList[1];
                if (catalog2.mCatalogType == CatalogType.ByCategory)
                {
                    uint buttonId = 0x6e8e6d0;
                    foreach (string categoryName in catalog2.mCategoryList)
                    {
                        Category categoryFromName = this.GetCategoryFromName(categoryName);
                        // A result with an empty mName is not tagged onto any button, but it still
                        // uses up its button slot below.
                        if (categoryFromName.mName != string.Empty)
                        {
                            if (buttonId <= 0x6e8e6e3)
                            {
                                Button button2 = this.mCategorySelectionPanel.GetChildByID(buttonId, true) as Button;
                                if (button2 != null)
                                {
                                    button2.Tag = categoryFromName;
                                    button2.TooltipText = categoryFromName.mLocalizedName;
                                }
                            }
                        }
                        // The ID advances for every listed name, skipped or not, so a name's
                        // position in the XML fixes its button. Names past the twentieth slot are
                        // ignored.
                        buttonId++;
                    }
                }
            }
            // Catalog 3 is bound to the collections button and catalog 4 to the store-notable
            // button, each only if the list is long enough and the button exists.
            if (sCatalogList.Count > 3)
            {
                Catalog catalog3 = sCatalogList[3];
                if (this.mCollectionButton != null)
                {
                    this.mCollectionButton.Tag = catalog3;
                }
            }
            if (sCatalogList.Count > 4)
            {
                Catalog catalog4 = sCatalogList[4];
                if (this.mCatalogStoreNotableModeButton != null)
                {
                    this.mCatalogStoreNotableModeButton.Tag = catalog4;
                }
            }
            // The collection grid is filled after the tags are set.
            this.PopulateCollectionGrid();
        }

        /// <summary>
        /// Consumes the one-shot argument stored at init; it is cleared at the end whatever its
        /// type, so it is applied only once.
        /// </summary>
        private void HandleOptionalInitArg()
        {
            if (this.mOptionalInitArgs != null)
            {
                if (this.mOptionalInitArgs is World.EyedropperPickpEventArgs)
                {
                    // Eyedropper and undo/redo arguments are replayed through the static
                    // controller instance as if the world had just raised them, with a null
                    // sender.
                    sController.OnEyedropperPick(null, this.mOptionalInitArgs);
                }
                else if (this.mOptionalInitArgs is World.UndoRedoStateChangeEventArgs)
                {
                    sController.OnUndoRedoStateChange(null, this.mOptionalInitArgs);
                }
                else if (this.mOptionalInitArgs is Ep6PerformanceBuyRestrictionEventArgs)
                {
                    Ep6PerformanceBuyRestrictionEventArgs mOptionalInitArgs = this.mOptionalInitArgs as Ep6PerformanceBuyRestrictionEventArgs;
                    // The performance restriction locks the controller to buy mode. It turns off
                    // build mode, the room catalog, sell and clone, and hides and disables every
                    // Button on the category panel.
                    if (mOptionalInitArgs.RestrictionMode == BuildBuyRestrictionEventArgs.eRestrictionMode.RestrictionEp6Performance)
                    {
                        this.mIsEp6RestrictionEnabled = true;
                        this.mPuckController.BuildModeEnabled = this.mIsBuildModeAllowed = false;
                        this.mPuckController.mIsBuildModeDisabled = true;
                        this.mCatalogRoomModeButton.Enabled = false;
                        this.mSellButton.Enabled = false;
                        this.mCloneButton.Enabled = false;
                        uint index = 0;
                        WindowBase childByIndex = this.mCategorySelectionPanel.GetChildByIndex(index);
                        Button button = childByIndex as Button;
                        while (childByIndex != null)
                        {
                            button = childByIndex as Button;
                            if (button != null)
                            {
                                button.Enabled = false;
                                button.Visible = false;
                            }
                            childByIndex = this.mCategorySelectionPanel.GetChildByIndex(++index);
                        }
                        // Then only category button 0x6e8e6dc is restored and selected. That is
                        // slot 12 of the range filled in InitCatalogs, counting from 0.
                        button = this.mCategorySelectionPanel.GetChildByID(0x6e8e6dc, true) as Button;
                        if (button != null)
                        {
                            button.Enabled = true;
                            button.Visible = true;
                            button.Selected = true;
                        }
                        button = this.mToolsPuckWin.GetChildByID(0x6f9c80a, true) as Button;
                        if (button != null)
                        {
                            button.Enabled = false;
                        }
                        // The inventory source is swapped to the performer's inventory before
                        // repopulating, so the inventory grid shows that inventory instead of the
                        // family's.
                        this.mFamilyInventory = mOptionalInitArgs.PerformerInventory;
                        this.RepopulateInventory();
                        // The category catalog is stored as current, selected, and its mode button
                        // highlighted, with the other two mode buttons cleared, before the
                        // "ShowStage" category is opened.
                        this.mBuyModel.SetBuildCurrCatalogButtonId(this.mCatalogCategoryModeButton.ID);
                        this.SelectCatalog((Catalog) this.mCatalogCategoryModeButton.Tag);
                        this.mCatalogCategoryModeButton.Selected = true;
                        this.mCatalogInventoryModeButton.Selected = false;
                        this.mCatalogRoomModeButton.Selected = false;
                        this.OnSelectCategory(this.GetCategoryFromName("ShowStage"));
                    }
                }
                this.mOptionalInitArgs = null;
            }
        }

        /// <summary>
        /// Parses the "BuyCatalog" XML into the static category list, catalog list and room button
        /// dictionary. If the document fails to load, all three keep their previous values.
        /// </summary>
        private static void LoadCategoryXML()
        {
            XmlDocument document = Simulator.LoadXML("BuyCatalog");
            if (document != null)
            {
                XmlElement element = document.GetElementsByTagName("BuyCatalog")[0] as XmlElement;
                sCategoryList = new List<Category>();
                XmlElement element2 = element.GetElementsByTagName("Categories")[0] as XmlElement;
                foreach (XmlElement element3 in element2.GetElementsByTagName("Category"))
                {
                    Category item = new Category();
                    // Every attribute read with GetNamedItem(...).Value here is required: a
                    // missing one returns null and throws NullReferenceException. Only
                    // showAllInCategory is optional.
                    item.mName = element3.Attributes.GetNamedItem("name").Value;
                    item.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(element3.Attributes.GetNamedItem("localizedName").Value, new object[0]);
                    // Flag bits are parsed as decimal bytes, so values outside 0–255 throw
                    // OverflowException.
                    item.mFlagBit = Convert.ToByte(element3.Attributes.GetNamedItem("flagBit").Value.Trim(), 10);
                    string imageName = element3.Attributes.GetNamedItem("image").Value;
                    // An empty image name gives an all-zero key, which InitCatalogs checks before
                    // loading any image.
                    item.mImageKey = (imageName != string.Empty) ? ResourceKey.CreatePNGKey(imageName, 0) : new ResourceKey(0L, 0, 0);
                    item.mSubCategoryList = new List<SubCategory>();
                    foreach (XmlElement element4 in element3.GetElementsByTagName("SubCategory"))
                    {
                        SubCategory subCategory = new SubCategory();
                        subCategory.mName = element4.Attributes.GetNamedItem("name").Value;
                        subCategory.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(element4.Attributes.GetNamedItem("localizedName").Value, new object[0]);
                        subCategory.mFlagBit = Convert.ToByte(element4.Attributes.GetNamedItem("flagBit").Value.Trim(), 10);
                        imageName = element4.Attributes.GetNamedItem("image").Value;
                        subCategory.mImageKey = (imageName != string.Empty) ? ResourceKey.CreatePNGKey(imageName, 0) : new ResourceKey(0L, 0, 0);
                        XmlNode namedItem = element4.Attributes.GetNamedItem("showAllInCategory");
                        // showAllInCategory defaults to false when absent. When present, it must
                        // parse as "true" or "false" (any case) or Convert.ToBoolean throws
                        // FormatException.
                        subCategory.mbShowAllItems = (namedItem != null) ? Convert.ToBoolean(namedItem.Value.Trim()) : false;
                        item.mSubCategoryList.Add(subCategory);
                    }
                    sCategoryList.Add(item);
                }
                sCatalogList = new List<Catalog>();
                XmlElement element5 = element.GetElementsByTagName("Catalogs")[0] as XmlElement;
                foreach (XmlElement element6 in element5.GetElementsByTagName("Catalog"))
                {
                    Catalog item = new Catalog();
                    item.mName = element6.Attributes.GetNamedItem("name").Value;
                    item.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(element6.Attributes.GetNamedItem("localizedName").Value, new object[0]);
                    string catalogType = element6.Attributes.GetNamedItem("type").Value;
                    string imageName = element6.Attributes.GetNamedItem("image").Value;
                    item.mImageKey = (imageName != string.Empty) ? ResourceKey.CreatePNGKey(imageName, 0) : new ResourceKey(0L, 0, 0);
                    // A type string matching none of these leaves mCatalogType at its default
                    // value.
                    if (catalogType == "byCategory")
                    {
                        item.mCatalogType = CatalogType.ByCategory;
                    }
                    else if (catalogType == "byRoom")
                    {
                        item.mCatalogType = CatalogType.ByRoom;
                    }
                    else if (catalogType == "inventory")
                    {
                        item.mCatalogType = CatalogType.Inventory;
                    }
                    else if (catalogType == "collections")
                    {
                        item.mCatalogType = CatalogType.Collections;
                    }
                    else if (catalogType == "storeNotable")
                    {
                        item.mCatalogType = CatalogType.StoreNotable;
                    }
                    if (item.mCatalogType == CatalogType.ByCategory)
                    {
                        item.mCategoryList = new List<string>();
                        foreach (XmlElement element7 in element6.GetElementsByTagName("IncludedCategory"))
                        {
                            item.mCategoryList.Add(element7.Attributes.GetNamedItem("name").Value);
                        }
                    }
                    else if (item.mCatalogType == CatalogType.ByRoom)
                    {
                        // The button dictionary is recreated for each byRoom catalog, so only the
                        // last byRoom catalog's room buttons remain after loading.
                        mRoomCatalogButtonInfoDict = new Dictionary<uint, RoomCatalogButtonInfo>();
                        item.mRoomList = new List<Room>();
                        foreach (XmlElement element8 in element6.GetElementsByTagName("Room"))
                        {
                            Room room = new Room();
                            room.mName = element8.Attributes.GetNamedItem("name").Value;
                            room.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(element8.Attributes.GetNamedItem("localizedName").Value, new object[0]);
                            room.mFlagBit = Convert.ToByte(element8.Attributes.GetNamedItem("flagBit").Value.Trim(), 10);
                            imageName = element8.Attributes.GetNamedItem("image").Value;
                            room.mImageKey = (imageName != string.Empty) ? ResourceKey.CreatePNGKey(imageName, 0) : new ResourceKey(0L, 0, 0);
                            item.mRoomList.Add(room);
                            foreach (XmlElement element16 in element8.GetElementsByTagName("RoomButton"))
                            {
                                RoomCatalogButtonInfo info = new RoomCatalogButtonInfo();
                                info.mRoom = room;
                                info.mName = element16.Attributes.GetNamedItem("name").Value;
                                info.mLocalizedNameKey = element16.Attributes.GetNamedItem("localizedName").Value;
                                info.mLocalizedName = Responder.Instance.LocalizationModel.LocalizeString(info.mLocalizedNameKey, new object[0]);
                                // Button IDs are parsed as hexadecimal, unlike the decimal flag
                                // bits.
                                info.mButtonId = Convert.ToUInt32(element16.Attributes.GetNamedItem("buttonId").Value.Trim(), 0x10);
                                info.mCombinedMask = 0L;
                                info.mMaskParts = null;
                                // Builds a 64-bit room mask from a comma list of bit indices.
                                // Indices of 64 or more are skipped. With one bit, mMaskParts
                                // stays null. With more, it holds each bit separately, for example
                                // "3,5" gives mCombinedMask 40 and mMaskParts [8, 32]. An empty
                                // list leaves mask 0 and parts null.
                                string flagBits = element16.Attributes.GetNamedItem("flagBits").Value;
                                if (flagBits.Length > 0)
                                {
                                    uint bitCount = 0;
                                    foreach (string bit in flagBits.Split(new char[] { ',' }))
                                    {
                                        byte bitIndex = Convert.ToByte(bit.Trim(), 10);
                                        if (bitIndex < 0x40)
                                        {
                                            ulong bitMask = 1UL << bitIndex;
                                            if (bitCount > 0)
                                            {
                                                if (info.mMaskParts == null)
                                                {
                                                    info.mMaskParts = new List<ulong>();
                                                    info.mMaskParts.Add(info.mCombinedMask);
                                                }
                                                info.mMaskParts.Add(bitMask);
                                            }
                                            info.mCombinedMask |= bitMask;
                                            bitCount++;
                                        }
                                    }
                                }
                                // Dictionary.Add throws ArgumentException if two room buttons
                                // share a buttonId.
                                mRoomCatalogButtonInfoDict.Add(info.mButtonId, info);
                            }
                        }
                    }
                    sCatalogList.Add(item);
                }
            }
        }

        /// <summary>
        /// mSellPanelController must already be assigned. ShowHide is subscribed after Init so the
        /// panel is fully set up before it can report visibility changes.
        /// </summary>
        public void InitSellPanel()
        {
            this.mSellPanelController.Init(this, this.mBuyModel, 0x6e0c470);
            this.mSellPanelController.ShowHide += new BBSellPanelController.ShowCallback(this.OnSellPanelShowHide);
        }

        /// <summary>
        /// The controller is nulled after disposal, so a second call does nothing and later null
        /// checks see it as gone.
        /// </summary>
        public void DisposeSellPanel()
        {
            if (this.mSellPanelController != null)
            {
                this.mSellPanelController.ShowHide -= new BBSellPanelController.ShowCallback(this.OnSellPanelShowHide);
                this.mSellPanelController.Dispose();
                this.mSellPanelController = null;
            }
        }

        /// <summary>
        /// The sell panel takes the middle puck's place on screen and is never shown while the
        /// inventory catalog is active.
        /// </summary>
        private void ShowSellPanel()
        {
            if ((this.mCurrCatalogType != CatalogType.Inventory) && !this.mSellPanelController.Visible)
            {
                this.mSellPanelController.Visible = true;
                this.mMiddlePuckWin.Visible = false;
            }
        }

        /// <summary>
        /// Hiding the sell panel brings the middle puck back, undoing ShowSellPanel.
        /// </summary>
        private void HideSellPanel()
        {
            if (this.mSellPanelController.Visible)
            {
                this.mSellPanelController.Visible = false;
                this.mMiddlePuckWin.Visible = true;
            }
        }

        public void OnSellPanelShowHide(bool b)
        {
            if (b)
            {
                this.ShowSellPanel();
            }
            else
            {
                this.HideSellPanel();
            }
        }

        /// <summary>
        /// When a live drag from the sell panel ends, the hand tool is reselected and reset so the
        /// cursor returns to plain hand-tool behaviour.
        /// </summary>
        private void OnSellPanelLiveDragEnded()
        {
            this.SelectHandTool();
            this.ResetHandTool();
        }

        public void InitCatalogPreview()
        {
            this.mCatalogPreviewController.Init(this, this.mBuyModel, 0x6e23360);
            if (this.mCatalogPreviewController != null)
            {
                this.mCatalogPreviewController.ShowHide += new BBCatalogPreviewPanelController.ShowCallback(this.OnCatalogPreviewPanelShowHide);
            }
        }

        public void DisposeCatalogPreview()
        {
            if (this.mCatalogPreviewController != null)
            {
                this.mCatalogPreviewController.ShowHide -= new BBCatalogPreviewPanelController.ShowCallback(this.OnCatalogPreviewPanelShowHide);
                this.mCatalogPreviewController.Dispose();
                this.mCatalogPreviewController = null;
            }
        }

        /// <summary>
        /// Raises the preview panel and its reshow window by the expandable grid's extra height.
        /// The reshow area is computed from the stored original each time, so repeated calls do not
        /// stack: an extra height of 40 moves a top edge at 500 to 460, whatever it was before.
        /// </summary>
        public void UpdateCatalogPreviewHeight()
        {
            if (this.mCatalogPreviewController != null)
            {
                float extraHeight = 0f;
                if (this.mExpandableCatalogGrid != null)
                {
                    extraHeight = this.mExpandableCatalogGrid.ExtraHeight;
                }
                Vector2 offset = new Vector2(0f, -extraHeight);
                this.mCatalogPreviewController.Offset = offset;
                Rect rect2 = this.mOriginalCatalogPreviewPanelReshowWinArea;
                this.mCatalogPreviewPanelReshowWin.Area = new Rect(rect2.TopLeft.x, rect2.TopLeft.y - extraHeight, rect2.BottomRight.x, rect2.BottomRight.y - extraHeight);
            }
        }

        /// <summary>
        /// The fade-finished handler from an earlier hide is detached so a fade that is still
        /// running cannot act after the panel is reopened. The reshow window is hidden because the
        /// panel itself is now showing.
        /// </summary>
        private void ShowCatalogPreviwPanel()
        {
            if (((this.mCurrCatalogType != CatalogType.Inventory) && (this.mCatalogPreviewController != null)) && !this.mCatalogPreviewController.Visible)
            {
                this.mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnCatalogPreviewWindowFadeTransitionFinished);
                Audio.StartSound("ui_softwindow_open");
                this.mCatalogPreviewPanelReshowWin.Visible = false;
                this.mCatalogPreviewController.FadeTime = PREVIEW_PANEL_SHOW_TIME;
                this.mCatalogPreviewController.Visible = true;
            }
        }

        /// <summary>
        /// The fade handler is removed before it is added again so subscriptions never stack. It is
        /// attached before Visible is cleared so the end of this fade is caught.
        /// </summary>
        private void HideCatalogPreviwPanel()
        {
            if ((this.mCatalogPreviewController != null) && this.mCatalogPreviewController.Visible)
            {
                this.mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnCatalogPreviewWindowFadeTransitionFinished);
                Audio.StartSound("ui_softwindow_close");
                if (this.mCatalogPreviewController.ShouldShowReshowWin)
                {
                    this.mCatalogPreviewPanelReshowWin.Visible = true;
                }
                this.mCatalogPreviewController.FadeTime = PREVIEW_PANEL_HIDE_TIME;
                this.mCatalogPreviewController.CatalogPreviewWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(this.OnCatalogPreviewWindowFadeTransitionFinished);
                this.mCatalogPreviewController.Visible = false;
            }
        }

        /// <summary>
        /// EffectFinished can report effects of other windows, so only the preview window's own
        /// fade is handled. The handler detaches itself so it runs once per hide.
        /// </summary>
        private void OnCatalogPreviewWindowFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (eventArgs.SourceWindow == this.mCatalogPreviewController.CatalogPreviewWindow)
            {
                this.mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnCatalogPreviewWindowFadeTransitionFinished);
                this.mCatalogPreviewPanelReshowWin.Visible = false;
            }
        }

        /// <summary>
        /// Showing the preview also hides the product filter and deselects the button kept in the
        /// catalog grid's Tag, because the two panels are not shown together.
        /// </summary>
        public void OnCatalogPreviewPanelShowHide(bool b)
        {
            if (b)
            {
                this.ShowCatalogPreviwPanel();
                this.mCatalogProductFilter.Visible = false;
                Button tag = this.mCatalogGrid.Tag as Button;
                if (tag != null)
                {
                    tag.Selected = false;
                }
            }
            else
            {
                this.HideCatalogPreviwPanel();
            }
        }

        /// <summary>
        /// Only mouse focus reopens the preview; focus arriving through other input contexts is
        /// ignored.
        /// </summary>
        private void OnCatalogPreviewPanelReshowWinFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.InputContext == InputContext.kICMouse)
            {
                this.ShowCatalogPreviwPanel();
            }
        }

        private void OnFocusChange(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            InputContext inputContext = eventArgs.InputContext;
        }

        /// <summary>
        /// Grid cleanup is deferred to GridCleanupTick on a later tick rather than done inside the
        /// area-change callback, and only while the grid is visible.
        /// </summary>
        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            if (this.mCatalogGrid.Visible)
            {
                base.Tick += new UIEventHandler<UIEventArgs>(this.GridCleanupTick);
            }
        }

        /// <summary>
        /// When b is true, the three catalog mode buttons (the same IDs InitCatalogs tags) and
        /// button 0xdd30c70 are hidden and the back button 0x6e89130 is shown. When false, the
        /// reverse applies, except that 0xdd30c70 appears only in shop mode. Buttons that are not
        /// found are skipped.
        /// </summary>
        private void ShowCatalogBackButton(bool b)
        {
            Button button = this.GetChildByID(0x5b17301, true) as Button;
            if (button != null)
            {
                button.Visible = !b;
            }
            button = this.GetChildByID(0x5b17300, true) as Button;
            if (button != null)
            {
                button.Visible = !b;
            }
            button = this.GetChildByID(0x5b17302, true) as Button;
            if (button != null)
            {
                button.Visible = !b;
            }
            button = this.GetChildByID(0xdd30c70, true) as Button;
            if (button != null)
            {
                button.Visible = !b && this.mBuyModel.IsInShopMode();
            }
            button = this.GetChildByID(0x6e89130, true) as Button;
            if (button != null)
            {
                button.Visible = b;
            }
        }
    }
}
