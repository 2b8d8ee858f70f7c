/*
 * Drives the town editor's neighborhood ploppables catalog: a tabbed grid of fixed lot sizes or
 * world-builder objects, plus a sell view for a picked-up object. Load adds the layout. Init
 * caches child controls, hooks the grid, tab and sell events and the world hand-tool callbacks,
 * fills the grid and registers the drag cursor; Dispose removes the hooks and the cursor. Clicking
 * a cell arms a user tool for that lot or object. A Move pickup swaps the grid for the sell view,
 * and an Okay, DestroyStack or Cancel edit swaps it back.
 */
namespace Sims3.UI.GameEntry
{
    using Sims3.SimIFace;
    using Sims3.SimIFace.BuildBuy;
    using Sims3.SimIFace.CustomContent;
    using System;
    using System.Collections.Generic;

    internal class EditTownNeighborhoodPloppablesPanel : Window, ITooltippable
    {
        /// <summary>
        /// Fourteen fixed lot sizes, all City type with subtype 0, shown on the Lots tab. Each
        /// entry's constructor loads its PNG when the type is first initialised, and grid cells and
        /// tooltips read Width and Height from here.
        /// </summary>
        private static LotData[] sLotDatas = new LotData[] 
        { 
            new LotData(10, 10, "lot_10x10", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(15, 10, "lot_15x10", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(20, 15, "lot_20x15", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(20, 20, "lot_20x20", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(25, 20, "lot_25x20", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(25, 25, "lot_25x25", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(30, 20, "lot_30x20", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(30, 30, "lot_30x30", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(35, 25, "lot_35x25", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(40, 20, "lot_40x20", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(40, 40, "lot_40x40", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(50, 25, "lot_50x25", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(50, 50, "lot_50x50", LotType.City, 0, ProductVersion.BaseGame, false, ""),
            new LotData(64, 64, "lot_64x64", LotType.City, 0, ProductVersion.BaseGame, false, "")
        };

        /// <summary>
        /// Starts on the Lots tab, so the first PopulateGrid call in Init fills the grid with lot
        /// sizes.
        /// </summary>
        private ControlID mTabSelection = ControlID.LotsTab;
        private IEditTownModel mModel;
        private static Layout sLayout = null;
        private static EditTownNeighborhoodPloppablesPanel sInstance = null;
        private Window mCatalogWindow;
        private Window mItemGridParentWindow;
        private ItemGrid mItemGrid;
        private TabContainer mTabContainer;
        private Window mSellWindow;
        private Button mSellButton;
        private Text mSellName;

        /// <summary>
        /// ValidDragCursorBB is the ID under which RegisterDragCursors registers the sell cursor,
        /// and ValidDragCursorWindow is the export ID of its window in the cursors layout.
        /// </summary>
        public enum DragCursorIds
        {
            ValidDragCursorWindow = 0x6780a40,
            ValidDragCursorBB = 0x6780a42
        }
        private enum ControlID
        {
            CatalogWindow = 0x1000,
            ItemGrid = 0x1001,
            ItemGridParentWindow = 0x1002,
            TabContaner = 0x1100,
            LotsTab = 0x1101,
            TreesTab = 0x1102,
            RocksTab = 0x1103,
            DecorationsTab = 0x1104,
            SellControllerWindow = 0x6d777d0,
            SellButton = 0x6d777d2,
            SellName = 0x6d777d3
        }
        /// <summary>
        /// One catalog entry for a lot size. It is boxed into a grid cell's tag, which is why
        /// readers test its exact type before unboxing it.
        /// </summary>
        private struct LotData
        {
            public readonly uint Width;
            public readonly uint Height;
            public UIImage Image;
            public LotType mLotType;
            public uint mLotSubType;
            public ProductVersion mProduct;
            public bool mbIsDebug;
            public string mDebugTooltip;
            public LotData(uint width, uint height, string image, LotType lotType, uint lotSubType, ProductVersion product, bool bIsDebug, string debugTooltip)
            {
                this.mProduct = product;
                this.Width = width;
                this.Height = height;
                // The image key's group comes from the product version, so every entry here uses
                // the BaseGame group.
                this.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(image, ResourceUtils.ProductVersionToGroupId(this.mProduct)));
                this.mLotType = lotType;
                this.mLotSubType = lotSubType;
                this.mbIsDebug = bIsDebug;
                this.mDebugTooltip = debugTooltip;
            }
        }

        public EditTownNeighborhoodPloppablesPanel(uint winHandle) : base(winHandle)
        {
            this.mModel = Responder.Instance.EditTownModel;
        }

        /// <summary>
        /// Clears the static instance first, then removes the world hand-tool handlers and the drag
        /// cursor that Init added.
        /// </summary>
        public override void Dispose()
        {
            sInstance = null;
            base.Dispose();
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(this.OnHandToolEdit);
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(this.OnHandToolPickup);
            this.UnregisterDragCursors();
        }

        public override void Init()
        {
            sInstance = this;
            base.Init();
            this.mCatalogWindow = this.GetChildByID(0x1000, true) as Window;
            this.mItemGridParentWindow = this.GetChildByID(0x1002, true) as Window;
            this.mItemGrid = this.GetChildByID(0x1001, true) as ItemGrid;
            this.mItemGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mTabContainer = this.GetChildByID(0x1100, true) as TabContainer;
            this.mTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnTabSelect);
            this.mSellWindow = this.GetChildByID(0x6d777d0, true) as Window;
            this.mSellButton = this.GetChildByID(0x6d777d2, true) as Button;
            this.mSellButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSellButtonClick);
            // Focus gain and focus loss share one handler, which reads the event args to set or
            // clear the override cursor.
            this.mSellButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnSellButtonFocusChanged);
            this.mSellButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnSellButtonFocusChanged);
            this.mSellName = this.GetChildByID(0x6d777d3, true) as Text;
            World.OnHandToolEditCallback += new World.HandToolEventHandler(this.OnHandToolEdit);
            World.OnHandToolPickupCallback += new World.HandToolEventHandler(this.OnHandToolPickup);
            // PopulateGrid reads mTabSelection, which is still LotsTab at this point.
            this.PopulateGrid();
            this.RegisterDragCursors();
        }

        private void OnCatalogGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // Disabled cells are ignored, so no tool is armed for them.
            if (!itemClicked.mWin.Enabled)
            {
                return;
            }
            BuildBuyProduct mTag = itemClicked.mTag as BuildBuyProduct;
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null)
            {
                // A product arms tool 0x1c with its resource key in all three key slots and
                // returns, so the lot branch below is reached only for other tags.
                if (mTag != null)
                {
                    sceneWindow.StartForwardingEventsToUserTools();
                    ResourceKey key = mTag.ProductResourceKey;
                    UserToolUtils.SetCurrentUserTool(0x1c, key, key, key, null, 0);
                    return;
                }
                // A lot entry arms tool 0x1d with keys built from its fields. For example, the
                // 30x20 entry gives (0, 30, 20) as the first key and (0, lot type, subtype) as the
                // second.
                if ((itemClicked.mTag != null) && (itemClicked.mTag.GetType() == typeof(LotData)))
                {
                    sceneWindow.StartForwardingEventsToUserTools();
                    LotData data = (LotData) itemClicked.mTag;
                    ResourceKey key2 = new ResourceKey(0UL, data.Width, data.Height);
                    ResourceKey genericSpawnerKey = new ResourceKey(0UL, (uint) data.mLotType, data.mLotSubType);
                    ResourceKey key4 = new ResourceKey(0UL, 0, 0);
                    UserToolUtils.SetCurrentUserTool(0x1d, key2, genericSpawnerKey, key4, null, 0);
                }
            }
        }

        /// <summary>
        /// Handles three edit outcomes, each returning the panel from the sell view to the grid.
        /// Other edit types, and arguments that are not edit events, leave the panel as it is.
        /// </summary>
        private void OnHandToolEdit(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolEditEventArgs args = eventArgs as World.HandToolEditEventArgs;
            if (args != null)
            {
                switch (args.EditType)
                {
                    case World.eEditTypeHandTool.Okay:
                        this.mSellWindow.Visible = false;
                        this.mItemGridParentWindow.Visible = true;
                        return;

                    case World.eEditTypeHandTool.DestroyStack:
                        // DestroyStack also queues SethandToolToDefault as a one-shot simulator
                        // task, so the default tool is set later rather than inside this callback.
                        Simulator.AddObject(new OneShotFunctionTask(new Function(this.SethandToolToDefault)));
                        this.mSellWindow.Visible = false;
                        this.mItemGridParentWindow.Visible = true;
                        return;

                    case World.eEditTypeHandTool.Cancel:
                        // Cancel also clears the grid's selection by setting it to -1.
                        this.mItemGrid.SelectedItem = -1;
                        this.mSellWindow.Visible = false;
                        this.mItemGridParentWindow.Visible = true;
                        return;
                }
            }
        }

        /// <summary>
        /// Only Move pickups switch to the sell view. The view shows the picked object's catalog
        /// name, or an empty caption when the key resolves to no product.
        /// </summary>
        private void OnHandToolPickup(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolPickupEventArgs args = eventArgs as World.HandToolPickupEventArgs;
            if (args != null && args.PickupType == ePickupTypeHandTool.Move)
            {         
                BuildBuyProduct product = (BuildBuyProduct)UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, args.ProductKey);
                if (product != null)
                {
                    mSellName.Caption = Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName, new object[0]);
                }
                else
                {
                    mSellName.Caption = string.Empty;
                }
                mSellWindow.Visible = true;
                mItemGridParentWindow.Visible = false;
            }
        }

        private void OnSellButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Sends the sell request as generic tool input, with every numeric argument set to
            // zero.
            UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.SellNeighborhoodPloppable, 0f, 0f, 0, 0);
        }

        private void OnSellButtonFocusChanged(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusAcquired)
            {
                // Shows the cursor registered under ValidDragCursorBB while the sell button has
                // focus, and resets the override to 0 when focus leaves.
                UIManager.SetOverrideCursor(0x6780a42);
            }
            else
            {
                UIManager.SetOverrideCursor(0);
            }
        }

        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            // Tab changes are ignored while the sell view hides the grid, and in that case
            // mTabSelection is not updated either.
            if (this.mItemGridParentWindow.Visible)
            {
                this.mTabSelection = (ControlID) newTab.ID;
                // A null oldTab counts as a change; reselecting the same tab neither repopulates
                // the grid nor resets the tool.
                if ((oldTab == null) || (oldTab.ID != newTab.ID))
                {
                    this.PopulateGrid();
                    // When the panel is visible, the current user tool is reset to tool 0x1c with
                    // zero keys, which is the same call SethandToolToDefault makes.
                    if (this.Visible)
                    {
                        SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
                        if (sceneWindow != null)
                        {
                            sceneWindow.StartForwardingEventsToUserTools();
                            ResourceKey genericSpawnerKey = new ResourceKey(0UL, 0, 0);
                            UserToolUtils.SetCurrentUserTool(0x1c, genericSpawnerKey, genericSpawnerKey, genericSpawnerKey, null, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both branches size the grid for the item count, clear it and begin filling it with the
        /// BuildCatalogItem layout. The Lots tab uses sLotDatas and PopulateLotCallback; the other
        /// tabs use a filtered object product list and PopulateObjectCallback.
        /// </summary>
        private void PopulateGrid()
        {
            if (this.mTabSelection == ControlID.LotsTab)
            {
                ResourceKey itemKey = ResourceKey.CreateUILayoutKey("BuildCatalogItem", 0);
                BuildController.ResizeCatalogGrid(this.mItemGrid, sLotDatas.Length, this.mItemGridParentWindow, this.mCatalogWindow, true);
                this.mItemGrid.Clear();
                this.mItemGrid.BeginPopulating(new ItemGridPopulateCallback(this.PopulateLotCallback), sLotDatas, 10, itemKey, null);
            }
            else
            {
                List<object> objs;
                // Each object tab maps to one subcategory filter value; a tab outside these three
                // keeps the filter at 0.
                uint subFilter = 0;
                 switch (this.mTabSelection)
                {                
                    case ControlID.TreesTab:
                        subFilter = 0x800;
                        break;

                    case ControlID.RocksTab:
                        subFilter = 0x2000;
                        break;

                    case ControlID.DecorationsTab:
                        subFilter = 0x8000;
                        break;
                }
                objs = UserToolUtils.GetObjectProductListFiltered(uint.MaxValue, subFilter, ulong.MaxValue, ulong.MaxValue, ulong.MaxValue, 0UL, uint.MaxValue, 0, 0);
                // Drops entries that are not BuildBuyProduct or are hidden in the world builder,
                // before the count is used to size the grid.
                objs.RemoveAll(delegate(object product) {
                    BuildBuyProduct product2 = product as BuildBuyProduct;
                    return (product2 == null) || !product2.IsVisibleInWorldBuilder;
                });
                ResourceKey key2 = ResourceKey.CreateUILayoutKey("BuildCatalogItem", 0);
                BuildController.ResizeCatalogGrid(this.mItemGrid, objs.Count, this.mItemGridParentWindow, this.mCatalogWindow, true);
                this.mItemGrid.Clear();
                this.mItemGrid.BeginPopulating(new ItemGridPopulateCallback(this.PopulateObjectCallback), objs, 10, key2, null);
            }
        }

        /// <summary>
        /// Builds one grid cell for a boxed LotData. It loads a fresh copy of the item layout, puts
        /// the lot's image on the drawable of child 0x20, and tags the cell with the lot data that
        /// later clicks and tooltips read. It returns true for every item, including ones it skips.
        /// </summary>
        private bool PopulateLotCallback(ItemGrid grid, object current, ResourceKey itemKey, object context)
        {
            if ((current != null) && (current.GetType() == typeof(LotData)))
            {
                LotData mTag = (LotData) current;
                WindowBase windowByExportID = UIManager.LoadLayout(itemKey).GetWindowByExportID(1);
                if (windowByExportID != null)
                {
                    Window child = windowByExportID.GetChildByID(0x20, true) as Window;
                    if (child != null)
                    {
                        ImageDrawable drawable = child.Drawable as ImageDrawable;
                        if (drawable != null)
                        {
                            drawable.Image = mTag.Image;
                            child.Invalidate();
                        }
                    }
                    grid.AddItem(new ItemGridCellItem(windowByExportID, mTag));
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one object cell in the same way, but takes its image from the product's medium
        /// thumbnail. It also sets up the custom-content icon, child 0x23, from the product's
        /// resource key.
        /// </summary>
        private bool PopulateObjectCallback(ItemGrid grid, object current, ResourceKey itemKey, object context)
        {
            BuildBuyProduct mTag = current as BuildBuyProduct;
            if (mTag != null)
            {
                WindowBase windowByExportID = UIManager.LoadLayout(itemKey).GetWindowByExportID(1);
                if (windowByExportID != null)
                {
                    CustomContentIcon child = windowByExportID.GetChildByID(0x23, true) as CustomContentIcon;
                    child.Visible = true;
                    child.ContentType = UIUtils.GetCustomContentType(mTag.ProductResourceKey);
                    bool isCustomContent = child.IsCustomContent;
                    // When the icon does not already mark custom content and the product has user
                    // presets, the loop stops at the first preset whose category is
                    // custom-filtered and sets isCustomContent.
                    if (!isCustomContent && mTag.HasUserPreset)
                    {
                        uint numPresets = mTag.NumPresets;
                        for (uint i = 0; i < numPresets; i++)
                        {
                            if (UIUtils.IsCustomFiltered(mTag.PresetAtIndex(i).ContentCategory))
                            {
                                isCustomContent = true;
                                break;
                            }
                        }
                    }
                    Window window2 = windowByExportID.GetChildByID(0x20, true) as Window;
                    if (window2 != null)
                    {
                        ImageDrawable drawable = window2.Drawable as ImageDrawable;
                        if (drawable != null)
                        {
                            drawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(mTag.ProductResourceKey, ThumbnailSize.Medium));
                            window2.Invalidate();
                        }
                    }
                    grid.AddItem(new ItemGridCellItem(windowByExportID, mTag));
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the inventory-item window with export ID ValidDragCursorWindow from the
        /// HudInventoryCursors layout. It shows the crumpled paper image in that window's thumbnail
        /// with a stack count of 0, and registers the window as the ValidDragCursorBB cursor at the
        /// position of its cursor child.
        /// </summary>
        private void RegisterDragCursors()
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HudInventoryCursors", 0));
            Sims3.UI.Hud.InventoryItemWin windowByExportID = layout.GetWindowByExportID(0x6780a40) as Sims3.UI.Hud.InventoryItemWin;
            windowByExportID.StackItemCount = 0;
            ImageDrawable drawable = windowByExportID.ThumbnailWindow.Drawable as ImageDrawable;
            if (drawable != null)
            {
                drawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cp_nhp_crumpledpaper", 0));
                windowByExportID.ThumbnailWindow.Invalidate();
                windowByExportID.ThumbnailWindow.Visible = true;
            }
            UIManager.RegisterWindowCursor(0x6780a42, windowByExportID, windowByExportID.CursorWin.Position);
        }

        /// <summary>
        /// Identifies the tooltip target by the instance ID of the grid cell under the mouse. It
        /// returns 0 when the catalog grid is hidden or no cell is there. The mouse position is
        /// converted from the parent's coordinates to screen coordinates, then to grid coordinates.
        /// </summary>
        private ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            if (((this.mItemGrid != null) && (this.mItemGrid.Visible && this.mItemGridParentWindow.Visible)) && (this.mCatalogWindow.Visible && (this.mItemGrid != null)))
            {
                ItemGridCellItem item = default(ItemGridCellItem);
                if (this.mItemGrid.GetItemAtPosition(this.mItemGrid.ScreenToWindow(base.Parent.WindowToScreen(mousePosition)), ref item))
                {
                    return item.mWin.InstanceID;
                }
            }
            return 0L;
        }

        /// <summary>
        /// Uses the same visibility check and hit test as ShouldShowTooltip. A product shows its
        /// catalog name, and a lot shows the LotSizeFormat string filled with its width and height,
        /// so the 40x20 entry passes 40 and 20. Any other tag gives no tooltip.
        /// </summary>
        private Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            if (((this.mItemGrid != null) && (this.mItemGrid.Visible && this.mItemGridParentWindow.Visible)) && (this.mCatalogWindow.Visible && (this.mItemGrid != null)))
            {
                ItemGridCellItem item = default(ItemGridCellItem);
                if (this.mItemGrid.GetItemAtPosition(this.mItemGrid.ScreenToWindow(base.Parent.WindowToScreen(mousePosition)), ref item))
                {
                    BuildBuyProduct mTag = item.mTag as BuildBuyProduct;
                    if (mTag != null)
                    {
                        return new SimpleTextTooltip(Responder.Instance.LocalizationModel.FillInTokens(false, mTag.CatalogName, new object[0]));
                    }
                    if ((item.mTag != null) && (item.mTag.GetType() == typeof(LotData)))
                    {
                        LotData data = (LotData) item.mTag;
                        return new SimpleTextTooltip(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:LotSizeFormat", new object[] { data.Width, data.Height }));
                    }
                    return null;
                }
            }
            return null;
        }

        private void UnregisterDragCursors()
        {
            UIManager.DeRegisterWindowCursor(0x6780a42);
        }

        /// <summary>
        /// Null before Init and after Dispose or Unload.
        /// </summary>
        internal static EditTownNeighborhoodPloppablesPanel Instance
        {
            get
            {
                return sInstance;
            }
        }

        /// <summary>
        /// Called later from the DestroyStack edit; arms tool 0x1c with zero keys.
        /// </summary>
        private void SethandToolToDefault()
        {
            ResourceKey genericSpawnerKey = new ResourceKey(0UL, 0, 0);
            UserToolUtils.SetCurrentUserTool(0x1c, genericSpawnerKey, genericSpawnerKey, genericSpawnerKey, null, 0);
        }

        /// <summary>
        /// Adds the panel layout to the GameEntry category and keeps the Layout so that Unload can
        /// shut it down and dispose it.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("EditTownNeighborhoodPloppablesPanel", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.GameEntry);
        }

        internal static void Unload()
        {
            // Clears the instance even when no layout was loaded; the layout is shut down before
            // it is disposed.
            sInstance = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        /// <summary>
        /// Both interface members forward to the private methods above.
        /// </summary>
        System.UInt64 ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            return this.ShouldShowTooltip(mousePosition, mousedOverWindow);
        }

        Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            return this.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
        }
    }
}
