/*
 * Handles the buy-mode catalog in a partial BuyController: sizing the middle puck and its item
 * grid, tinting cells by price and lot type, switching between catalog views, shop mode and its
 * tabs, the product filter popup, and user collections. SelectCatalog is the hub. It points the
 * shared fields mCatalogGrid, mExpandableCatalogGrid and mTabContainer at the grid and tab
 * container of the chosen view, and most other methods act through those fields. Filter,
 * collection and content events mostly end in RepopulateCatalogGrid or PopulateCollectionGrid.
 * Dialogs that wait for an answer, and the browser page, are queued as Simulator tasks rather than
 * run inside the click handlers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        #region Methods

        /// <summary>
        /// Fits the catalog grid to the screen width and resizes the middle puck to match.
        /// fCellSize is one cell's width plus its padding, and nRows is how many such cells fit
        /// across the free width. For example, with padding width 4 and TopLeft.x 2, fCellPadAmount
        /// is 8; with a CellArea.x of 64, fCellSize is 72. With 800 free and 10 grid padding, (800
        /// - 10) / 72 truncates to 10.
        /// </summary>
        private void ResizeGrid(uint numItems)
        {
            Rect Padding = mCatalogGrid.CellPadding;
            float fCellPadAmount = Padding.Width + mCatalogGrid.CellPadding.TopLeft.x * 2f;
            Rect Padding2 = mCatalogGrid.GridPadding;
            float fGridPadAmount = Padding2.TopLeft.x + mCatalogGrid.GridPadding.BottomRight.x;
            float fCellSize = mCatalogGrid.CellArea.x + fCellPadAmount;
            float fLeftStart = 0;
            // With the back button or in inventory, the grid starts at the start marker; otherwise
            // it starts after the subset selection window.
            if (mbUseBackButton || mCurrCatalogType == CatalogType.Inventory)
            {
                Rect area = mMiddlePuckControlsStartMarker.Area;
                fLeftStart = area.TopLeft.x;
            }
            else
            {
                Rect area2 = mCatalogSubsetSelectionWin.Area;
                fLeftStart = area2.BottomRight.x;
            }
            // The puck's screen position depends on its parent, so without the puck window or its
            // parent nothing can be sized and the grid is left as it is.
            if (mMiddlePuckWin == null || mMiddlePuckWin.Parent == null)
            {
                return;
            }
            float fStart = mMiddlePuckWin.Position.x + mMiddlePuckWin.Parent.Position.x;
            // Inventory reserves a different extra margin beside the grid than the other catalog
            // types.
            float fExtra = PUCK_EXTRA;
            
            if (mCurrCatalogType == CatalogType.Inventory)
            {
                fExtra = PUCK_EXTRA_INVENTORY;
            }
            Rect area3 = UIManager.GetSceneWindow().Area;
            float fMaxWidth = area3.Width - fStart;
            float fToDivideWidth = fMaxWidth - fLeftStart - SCROLL_BAR_WIDTH - fExtra;
            // Truncating division gives whole cells only; at least one cell is always kept, even
            // when the width is too small for one.
            uint nRows = (uint)((fToDivideWidth - fGridPadAmount) / fCellSize);
            if (nRows < 1)
            {
                nRows = 1;
            }
            // Row count comes from the concise dimensions of the current catalog type; types not
            // listed here fall back to one row.
            uint nDesiredRows = 0;
            if (mCurrCatalogType == CatalogType.ByCategory)
            {
                nDesiredRows = (uint)GRID_CATEGORY_CONCISE_DIMENSIONS.y;
            }
            else if (mCurrCatalogType == CatalogType.ByRoom)
            {
                nDesiredRows = (uint)GRID_ROOM_CONCISE_DIMENSIONS.y;
            }
            else if (mCurrCatalogType == CatalogType.Inventory)
            {
                nDesiredRows = (uint)GRID_INVENTORY_CONCISE_DIMENSIONS.y;
            }
            if (nDesiredRows < 1)
            {
                nDesiredRows = 1;
            }
            // Items are laid out two per column, rounded up: 7 items need (7 + 1) / 2 = 4 columns.
            // With 25 items, 13 columns would be needed, but in the 10-column example they are
            // capped at 10.
            uint nColumns = (numItems + 1) / 2;
            uint nActualColumns = nColumns;
            if (nColumns > nRows)
            {
                nActualColumns = nRows;
                nColumns = nRows;
            }
            uint nActualRows = nDesiredRows;
            // Reaching the width cap means more items exist than fit, so the scroll bar width is
            // added to the grid width.
            bool needsScrollBar = nActualColumns == nRows;
            uint nGridWidth = (uint)((nActualColumns * fCellSize) + fGridPadAmount + (needsScrollBar ? SCROLL_BAR_WIDTH : 0));
            uint nEnd = (uint)(fLeftStart + nGridWidth + fExtra);
            // The puck must also be wide enough to show the tab strip plus the same extra margin.
            if (mTabContainer != null)
            {
                uint nTabContWidth = (uint)(mTabContainer.Area.BottomRight.x + fExtra);
                if (nTabContWidth > nEnd)
                {
                    nEnd = nTabContWidth;
                }
            }
            // The minimum size is applied first and the screen-width cap second, so on a screen
            // narrower than MIDDLE_PUCK_MIN_SIZE the cap wins.
            if (nEnd < MIDDLE_PUCK_MIN_SIZE)
            {
                nEnd = MIDDLE_PUCK_MIN_SIZE;
            }
            if (nEnd > (uint)fMaxWidth)
            {
                nEnd = (uint)fMaxWidth;
            }
            mCatalogGrid.VisibleColumns = nActualColumns;
            mCatalogGrid.VisibleRows = nActualRows;
            UpdateMiddlePuckSize(true, nEnd);
        }
        private void AdjustForGridScrollbars()
        {
        }

        /// <summary>
        /// Enables the current grid's filter button from a bool kept in the button's Tag; a missing
        /// Tag counts as disabled. The grid's Tag holds its filter button (set in SelectCatalog),
        /// and grids without one are left alone.
        /// </summary>
        private void UpdateFilterButtonState()
        {
            if (mCatalogGrid == null)
            {
                return;
            }
            Button filterButton = mCatalogGrid.Tag as Button;
            if (filterButton == null)
            {
                return;
            }
            bool bEnabled = filterButton.Tag != null && (bool)filterButton.Tag;
            filterButton.Enabled = bEnabled;
            if (!bEnabled) // Un-toggle the button if we are going back to no-toggling...
            {
                // Disabling also closes the filter popup and clears its settings, so no hidden
                // filter stays applied to the grid.
                filterButton.Selected = false;
                mCatalogProductFilter.Visible = false;
                mCatalogProductFilter.Reset();
            }
        }

        /// <summary>
        /// Selects the grid cell whose tag matches the product. With bProcessChange, it replays a
        /// left click on that product through OnCatalogGridSelect, so the selection has the same
        /// effect as a user click.
        /// </summary>
        private bool SelectCatalogGridItem(BuildBuyProduct productToSelect, bool bProcessChange)
        {
            if( mCatalogGrid != null && 
                productToSelect != null &&
                mCatalogGrid.SelectByComparableTag(productToSelect, true))
            {
                if (bProcessChange)
                {
                    this.OnCatalogGridSelect(mCatalogGrid, new ItemGridCellClickEvent(mCatalogGrid, productToSelect, MouseKeys.kMouseLeft, Modifiers.kModifierMaskNone, false));
                }
            }
            return false;
        }

        /// <summary>
        /// Shades each catalog cell by whether it can be placed and afforded; inventory grids are
        /// skipped. A cell may hold a product or a preset, and a preset is judged by its product.
        /// </summary>
        private bool UpdateGridItemTint(int funds)
        {
            if (mCatalogGrid != null && mCurrCatalogType != CatalogType.Inventory)
            {
                foreach (ItemGridCellItem cell in mCatalogGrid.Items)
                {
                    BuildBuyProduct product = cell.mTag as BuildBuyProduct;
                    BuildBuyPreset preset = cell.mTag as BuildBuyPreset;
                    if (null != preset)
                    {
                        product = preset.Product;
                    }
                    if (product != null && cell.mWin != null)
                    {
                        // A product that costs exactly the available funds still counts as
                        // affordable.
                        bool bFundsOK = (product.Price <= funds);
                        // The lot-type test comes first, so an excluded room type is dimmed and
                        // disabled even when the item is affordable or free.
                        if ((mRoomCategoryFlagsToExclude & product.RoomTypeFlags) != 0) // Wrong lot type...
                        {
                            cell.mWin.ShadeColor = new Color(0xFF999999); // Even on the hover.
                            cell.mWin.Enabled = false; // Disable not for hover but because mouse click is potential to select items in the grid...
                        }
                        else if (bFundsOK || mbNoCharge)
                        {
                            cell.mWin.ShadeColor = new Color(0xffffffff); // Color to white  (this is not perfect as it messes with color changes when hover...)
                        }
                        else if (!mbNoCharge)
                        {
                            cell.mWin.ShadeColor = new Color(0xFFFF7777);       // Color to Pink shade (this is not perfect as it messes with color changes when hover...)
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reacts to a puck mode change: Build hands the lot over to build mode, Buy keeps the
        /// current state, and any other mode leaves buy mode.
        /// </summary>
        private void OnModeChangeHandler(PuckController.Mode newMode)
        {
            switch (newMode)
            {
                case PuckController.Mode.Build:
                    mBuyModel.TransitionToBuildMode(mLotId, null);
                    break;
                case PuckController.Mode.Buy:
                    break;
                default:
                    mBuyModel.ExitBuyMode();
                    break;
            }
        }

        /// <summary>
        /// Closes the open filter popup when the mouse is released outside its area. It only hides
        /// the popup and unselects the button; unlike UpdateFilterButtonState it does not reset the
        /// filter's settings.
        /// </summary>
        private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            Button filterButton = mCatalogGrid.Tag as Button;
            if (filterButton != null)
            {
                if (mCatalogProductFilter.Visible)
                {
                    if (!mCatalogProductFilter.Area.Contains(eventArgs.MousePosition))
                    {
                        filterButton.Selected = false;
                        mCatalogProductFilter.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens or closes the filter popup to follow the toggle state of the current grid's filter
        /// button. If the grid has no filter button, the popup is simply hidden.
        /// </summary>
        private void OnFilterButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button filterButton = mCatalogGrid.Tag as Button;
            if (filterButton == null)
            {
                mCatalogProductFilter.Visible = false;
                return;
            }

            if (filterButton.Selected)
            {
                // The popup is reparented under the button that opened it, so the one shared
                // filter window can serve each grid's own button.
                UIManager.Reparent(mCatalogProductFilter, filterButton, true);
                mCatalogProductFilter.Visible = true;
                // The preview panel is hidden while the filter popup is open.
                HideCatalogPreviwPanel();
            }
            else
            {
                mCatalogProductFilter.Visible = false;
            }
        }

        /// <summary>
        /// Switches shop mode on or off and sets the related buttons, borders, SimPoints window and
        /// filter controls to match. The new state is the opposite of what the model reports, and
        /// OnSimPointsChanged is passed to the model as the balance callback.
        /// </summary>
        private void OnShopModeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            changingShopMode = true;
            bool newShopMode = !mBuyModel.IsInShopMode();
            mBuyModel.SetShopMode(newShopMode, OnSimPointsChanged);
            mButtonShopModeSortByFunction.Selected = newShopMode;
            mButtonShopModeSortByRoom.Selected = newShopMode;
            mButtonShopModeNotable.Selected = newShopMode;
            mButtonShopModeEmpty.Selected = newShopMode;
            mShopModeByFunctionBorder.Visible = newShopMode;
            mShopModeByRoomBorder.Visible = newShopMode;
            mShopModeEmptyBorder.Visible = newShopMode;
            mShopModeNotableBorder.Visible = newShopMode;
            mSimPointsWindow.Visible = newShopMode;
            mButtonFilterSortByRoom.Visible = !newShopMode;
            mButtonFilterSortByFunction.Visible = !newShopMode;
            mCatalogStoreNotableModeButton.Visible = newShopMode;
            // The filter popup is closed and cleared on each switch, and shop mode then puts it
            // into store mode.
            mCatalogProductFilter.Visible = false;
            mCatalogProductFilter.Reset();
            if (newShopMode)
            {
                mCatalogProductFilter.EnterStoreMode();
            }
            // The notable view only exists in shop mode, so leaving shop mode from it falls back
            // to the first catalog in the list and marks the room-mode button.
            if ((!newShopMode) && (mCurrCatalogType == CatalogType.StoreNotable))
            {
                SelectCatalog(sCatalogList[0]);
                mCatalogRoomModeButton.Selected = true;
            }
            // Tabs are rebuilt last, so they load the layout that matches the new mode.
            RepopulateTabs();
        }

        /// <summary>
        /// Shows the current SimPoint balance as the caption of the balance control.
        /// </summary>
        private void OnSimPointsChanged()
        {
            mSimPointBalance.Caption = UserToolUtils.GetSimPointBalance().ToString();
        }

        /// <summary>
        /// Rebuilds every tab of the current tab container from the layout that matches the shop
        /// mode, keeping each tab's tag, tooltip, sound, icon, panel and selection. The old tabs
        /// are copied into StoreModeTabData first, because RemoveAllTabs drops them.
        /// </summary>
        private void RepopulateTabs()
        {
            List<StoreModeTabData> tabDataList = new List<StoreModeTabData>();
            foreach (TabControl tab in mTabContainer.TabList)
            {
                StoreModeTabData data = new StoreModeTabData(tab);
                tabDataList.Add(data);
            }

            // OnTabSelect is unhooked while tabs are removed, added and selected, so the rebuild
            // does not run it, and it is hooked again at the end.
            mTabContainer.TabSelect -= OnTabSelect;
            mTabContainer.RemoveAllTabs();
            TabControl normalTab = null;
            foreach (StoreModeTabData data in tabDataList)
            {
                // Shop mode loads "StoreTabControlInstance" instead of "TabControlInstance"; the
                // tab control is the window with export id 1 in that layout.
                string instanceName = "TabControlInstance";
                if (mBuyModel.IsInShopMode())
                {
                    instanceName = "Store" + instanceName;
                }
                ResourceKey uiLayoutKey = ResourceKey.CreateUILayoutKey(instanceName, 0);
                WindowBase tabWindow = UIManager.LoadLayout(uiLayoutKey).GetWindowByExportID(1);
                TabControl newTabControl = tabWindow as TabControl;
                newTabControl.Tag = data.Tag;
                newTabControl.TooltipText = data.TooltipText;
                mTabContainer.AddTab(newTabControl);
                newTabControl.SoundGroup = data.SoundGroup;
                newTabControl.Icon = data.Icon;
                newTabControl.Panel = data.Panel;
                // Tag and tooltip are set before the tab is added, and sound, icon and panel after
                // it.
                newTabControl.Invalidate();
                if (data.Selected)
                {
                    normalTab = newTabControl;
                }
            }
            mTabContainer.Invalidate();

            // The tab that was selected before is selected again. If none was selected, normalTab
            // stays null and that null is what gets passed.
            mTabContainer.SelectTab(normalTab);
            mTabContainer.TabSelect += OnTabSelect;
        }

        /// <summary>
        /// Opens the SimPoints purchase page from a one-shot task queued on Simulator, not inside
        /// the click handler.
        /// </summary>
        private void OnBuySimPointsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowBuySimPointsPage));
        }

        /// <summary>
        /// When the buy button gets focus from the mouse, its caption is cleared and its first
        /// child window is shown in its place.
        /// </summary>
        private void OnBuyButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if ((sender == eventArgs.FocusChangeWindow) && (eventArgs.InputContext == InputContext.kICMouse))
            {
                WindowBase buyVisible = sender.GetChildByIndex(0u);
                sender.Caption = "";
                buyVisible.Visible = true;
            }
        }

        /// <summary>
        /// Reverses the focus-acquired swap: the localized SimPoints caption is restored and the
        /// first child is hidden. This runs on any focus loss, whatever the input context.
        /// </summary>
        private void OnBuyButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (sender == eventArgs.FocusChangeWindow)
            {
                WindowBase buyVisible = sender.GetChildByIndex(0u);
                sender.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Buy/Store:SimPoints", new object[0]);
                buyVisible.Visible = false;
            }
        }

        public void UserToolUtils_OnCollectionChanged()
        {
            // This call back will be called when the tool puck is opened in any buildbuy menu, so we are refreshing the collections in any situation
            // where we might have added/deleted/renamed collections.
            PopulateCollectionGrid();
        }

        /// <summary>
        /// Refreshes the collection grid after an edit or organize dialog is accepted; the
        /// collection id is not used.
        /// </summary>
        void OnEditSingleCollectionAccepted(ulong collectionId)
        {
            PopulateCollectionGrid();
        }

        /// <summary>
        /// On a left click with a valid selection, opens the selected collection:
        /// EditCollectionEnded gets its id, the background is swapped for the catalog window, and
        /// delete and edit become available. The index is checked against the item count because
        /// SelectedItem can be negative when nothing is selected.
        /// </summary>
        private void OnCollectionGridItemClick(WindowBase sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mButton == MouseKeys.kMouseLeft)
            {
                if ((mCollectionGrid.SelectedItem >= 0) && (mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count))
                {
                    ItemGridCellItem cell = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                    IBBCollectionData collectionData = cell.mTag as IBBCollectionData;
                    EditCollectionEnded(collectionData.CollectionId);

                    // We are selecting a collection.  Hide the background, show the catalog grid:
                    mCollectionBackgroundWindow.Visible = false;
                    mCollectionCatalogWindow.Visible = true;
                    mDeleteCollectionButton.Enabled = true;
                    mEditCollectionButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Opens the organize dialog for all collections; 0 is passed where
        /// OnOrganizeCollectionItemsClick passes a collection id.
        /// </summary>
        private void OnOrganizeCollectionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            OrganizeCollectionsDialog.EditCallback onAccepted = OnEditSingleCollectionAccepted;
            OrganizeCollectionsDialog.Show(onAccepted, 0, true);
        }

        /// <summary>
        /// Asks to delete the selected collection. The confirmation runs in DeleteConfirmTask,
        /// queued on Simulator with the collection data as its argument.
        /// </summary>
        private void OnDeleteCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((mCollectionGrid.SelectedItem >= 0) && (mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count))
            {
                ItemGridCellItem cell = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                IBBCollectionData collectionData = cell.mTag as IBBCollectionData;
                Simulator.AddObject(new OneShotFunctionWithParams(DeleteConfirmTask, collectionData));
            }
        }

        /// <summary>
        /// TwoButtonDialog.Show returns the user's choice, which is why this runs as a Simulator
        /// task. The collection is deleted only on "Yes"; the grid is then rebuilt and the view
        /// goes back to the no-selection state, with delete and edit disabled and the background
        /// shown.
        /// </summary>
        void DeleteConfirmTask(object arg)
        {
            IBBCollectionData collectionData = arg as IBBCollectionData;
            if (collectionData != null)
            {
                string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/BuildBuy/DeleteCollectionDialog:Title", new object[] {collectionData.CollectionName});
                string yes = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Yes", new object[0]);
                string no = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:No", new object[0]);
                bool deleteCollection = TwoButtonDialog.Show(title, yes, no);
                if (deleteCollection)
                {
                    UserToolUtils.DeleteCollection(collectionData.CollectionId, true);

                    PopulateCollectionGrid();
                    mDeleteCollectionButton.Enabled = false;
                    mEditCollectionButton.Enabled = false;
                    mCollectionBackgroundWindow.Visible = true;
                    mCollectionCatalogWindow.Visible = false;
                }
            }
        }

        /// <summary>
        /// Opens the edit dialog for the selected collection; accepting refreshes the collection
        /// grid, and no cancel handler is given. The event is marked handled even when nothing is
        /// selected.
        /// </summary>
        private void OnEditCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            if ((mCollectionGrid.SelectedItem >= 0) && (mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count))
            {
                ItemGridCellItem cell = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                IBBCollectionData collectionData = cell.mTag as IBBCollectionData;
                EditCollectionDialog.EditCallback onAccepted = OnEditSingleCollectionAccepted;
                EditCollectionDialog.Show(collectionData.CollectionId, onAccepted, null);
            }
        }

        /// <summary>
        /// Opens the edit dialog with id 0 to create a collection. Unlike editing, a cancel handler
        /// is passed, so a cancelled new collection can be removed.
        /// </summary>
        private void OnNewCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;

            EditCollectionDialog.EditCallback onAccepted = OnEditSingleCollectionAccepted;
            EditCollectionDialog.EditCallback onCancel = OnNewSingleCollectionCanceled;
            EditCollectionDialog.Show(0, onAccepted, onCancel);
        }

        /// <summary>
        /// Deletes the collection the dialog created when creation is cancelled, then refreshes the
        /// grid so it no longer shows.
        /// </summary>
        void OnNewSingleCollectionCanceled(ulong collectionId)
        {
            UserToolUtils.DeleteCollection(collectionId, false);

            PopulateCollectionGrid();
        }

        /// <summary>
        /// Removes the selected catalog item from the open collection. Nothing happens without a
        /// selected tag or when CollectionIndex is -1, and only presets are removed; other tag
        /// types are ignored.
        /// </summary>
        private void OnDeleteItemFromCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            object tag = mCatalogGrid.SelectedTag;
            if (tag == null || CollectionIndex == -1)
                return;
            
            BuildBuyPreset Preset = tag as BuildBuyPreset;
            if (Preset != null)
            {
                int cellItem = mCatalogGrid.SelectedItem;
                // The item is identified by its product resource key and preset ID, and passing
                // false to UpdateItemInCollection removes rather than adds it.
                UserToolUtils.UpdateItemInCollection(false, CollectionId, Preset.Product.ProductResourceKey, Preset.ID);
                // The grid is rebuilt so the removed item disappears, and then a generic build/buy
                // event is raised through sController.
                RepopulateCatalogGrid();
                sController.OnBuildBuyGenericEvent(null, new UserToolUtils.BuildBuyGenericEventArgs(1u, 0, 0));
            }

        }

        /// <summary>
        /// Opens the organize dialog for the items of the selected collection; on accept,
        /// OnOrganizeCollectionItemsAccepted reloads the view.
        /// </summary>
        private void OnOrganizeCollectionItemsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((mCollectionGrid.SelectedItem >= 0) && (mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count))
            {
                ItemGridCellItem cell = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                IBBCollectionData collectionData = cell.mTag as IBBCollectionData;
                OrganizeCollectionsDialog.EditCallback onAccepted = OnOrganizeCollectionItemsAccepted;
                OrganizeCollectionsDialog.Show(onAccepted, collectionData.CollectionId, true);
            }
        }

        /// <summary>
        /// Reloads the collection catalog by replaying a click on the collection button with empty
        /// event arguments.
        /// </summary>
        void OnOrganizeCollectionItemsAccepted(ulong collection)
        {
            OnCatalogButtonClick(mCollectionButton, new UIButtonClickEventArgs());
        }

        /// <summary>
        /// Applies a filter change: the grid is rebuilt first, then the filter button's icon is
        /// updated, as long as the grid has a filter button.
        /// </summary>
        private void CatalogProductFilterChanged()
        {
            RepopulateCatalogGrid();
            
            Button filterButton = mCatalogGrid.Tag as Button;
            if (filterButton == null)
            {
                return;
            }

            // The icon name gets an "_ac" suffix while any filter is active, so the button shows
            // whether the grid is filtered.
            string resname = "glb_i_cc_product_filter";
            if (mCatalogProductFilter.Filtered)
            {
                resname += "_ac";
            }

            ResourceKey key = ResourceKey.CreatePNGKey(resname, 0);
            UIImage img = UIManager.LoadUIImage(key);
            // The icon is the second entry of the button's MultiDrawable and is expected to be an
            // IconDrawable.
            IconDrawable drawable = ((MultiDrawable)filterButton.Drawable)[1] as IconDrawable;
            drawable.Image = img;
        }

        /// <summary>
        /// The message is not used; any new content just triggers a grid rebuild.
        /// </summary>
        private void OnNewContentInstalled(string message)
        {
            // Just try to resort/redo our list since a "new" one has been updated.
            RepopulateCatalogGrid();
        }

        /// <summary>
        /// When a featured store item fails to be removed, the grid is rebuilt if that item is
        /// among the cells.
        /// </summary>
        private void OnFeaturedItemRemoveErrorHandler(ulong instanceID)
        {
            if (mCatalogGrid != null)
            {
                foreach (ItemGridCellItem cell in mCatalogGrid.Items)
                {
                    IFeaturedStoreItem storeItem = cell.mTag as IFeaturedStoreItem;
                    if (storeItem == null)
                    {
                        break;
                    }
                    if (storeItem.InstanceID == instanceID)
                    {
                        OnNewContentInstalled(null);
                        break; // only one will have this ID, lets bail as we are done.
                    }
                }
            }
        }

        /// <summary>
        /// Stores the custom-content filter flag, mirrors it on the room and function filter
        /// buttons, and rebuilds the grid under the new flag.
        /// </summary>
        private void SetCustomContentFilter(bool filter)
        {
            mbFilter = filter;
            mButtonFilterSortByRoom.Selected = mbFilter;
            mButtonFilterSortByFunction.Selected = mbFilter;
            RepopulateCatalogGrid();
        }

        /// <summary>
        /// Unselects every button in the category selection panel; other child windows are skipped.
        /// </summary>
        private void ClearCategorySelection()
        {
            if (mCategorySelectionPanel != null)
            {
                // Children are read by index until GetChildByIndex returns null, so the walk ends
                // at the first missing index.
                uint childIndex = 0;
                WindowBase child = mCategorySelectionPanel.GetChildByIndex(childIndex);
                while (child != null)
                {
                    Button categoryButton = child as Button;
                    if (categoryButton != null)
                    {
                        categoryButton.Selected = false;
                    }
                    child = mCategorySelectionPanel.GetChildByIndex(++childIndex);
                }
            }
        }

        /// <summary>
        /// Recomputes the preview height whenever the current expandable grid is expanded or
        /// collapsed.
        /// </summary>
        private void OnCatalogExpandChanged()
        {
            UpdateCatalogPreviewHeight();
        }

        /// <summary>
        /// Switches the buy catalog to another view. It points mCatalogGrid, mExpandableCatalogGrid
        /// and usually mTabContainer at that view's controls, shows only that view's windows, and
        /// sets up the hand tool and inventory mode. ExpandChanged is unhooked from the old
        /// expandable grid at the start and hooked to the new one at the end, so exactly one grid
        /// reports expand changes.
        /// </summary>
        private void SelectCatalog(Catalog catalog)
        {
            if (mExpandableCatalogGrid != null)
            {
                mExpandableCatalogGrid.ExpandChanged -= this.OnCatalogExpandChanged;
                mExpandableCatalogGrid.Expanded = false;
            }
            mWindowSortByRoom.Visible = false;
            mWindowSortByRoomEmpty.Visible = false;
            // Each view window is shown only when its type is chosen, so exactly one of these
            // stays visible for the known types.
            mWindowSortByFunction.Visible = (catalog.mCatalogType == CatalogType.ByCategory);
            mWindowFamilyInventory.Visible = (catalog.mCatalogType == CatalogType.Inventory);
            mCollectionWindow.Visible = (catalog.mCatalogType == CatalogType.Collections);
            mWindowStoreNotable.Visible = (catalog.mCatalogType == CatalogType.StoreNotable);
            if (catalog.mCatalogType == CatalogType.ByCategory)
            {
                mCatalogGrid = mGridSortByFunction.Grid;
                mExpandableCatalogGrid = mGridSortByFunction;
                mGridSortByFunction.Expanded = false;
                // The grid's Tag holds its filter button; UpdateFilterButtonState, OnMouseUp and
                // CatalogProductFilterChanged all find the button through it.
                mCatalogGrid.Tag = mButtonFilterSortByFunction;
                mButtonFilterSortByFunction.Selected = mbFilter;
                mTabContainerSortByRoom.Visible = false;
                mTabContainer = mTabContainerSortByFunction;
                mbUseBackButton = false;
                HideCatalogSubsetSelectionWindowChildren();
                // By-category starts on the category selection panel, with the tab container and
                // grid hidden.
                mCategorySelectionPanel.Visible = true;
                mCatalogSubsetSelectionWin.Visible = true;
                mTabContainer.Visible = false;
                mCatalogGrid.Visible = false;
                mTabContainer.RemoveAllTabs(); // Room tabs will be populated when grids are repopulated.
                ClearCategorySelection();
                // Inventory mode and the hand-tool events are reset only when coming from another
                // catalog type, so choosing by-category again keeps the current state.
                if (mCurrCatalogType != catalog.mCatalogType) // Only change back to default if we changed in from a different catalog type...
                {
                    SetInventoryMode(false);
                    RegisterBuyModeHandToolEvents();
                    mCurrCatalogType = catalog.mCatalogType;
                }
                this.SelectHandTool();
                this.ResetHandTool();
                ShowCatalogGrid(false);
                UpdateMiddlePuckSize(false, 0f);
                // With no particular category chosen (the all filter or 0), the default
                // by-category object is opened.
                if (mCurrCategoryFilter == BUY_CATEGORY_ALL || mCurrCategoryFilter == 0)
                {
                    OpenDefaultByCategoryObject();
                }
            }
            else if (catalog.mCatalogType == CatalogType.ByRoom)
            {
                mCatalogGrid = mGridSortByRoom.Grid;
                mExpandableCatalogGrid = mGridSortByRoom;
                mGridSortByRoom.Expanded = false;
                mCatalogGrid.Tag = mButtonFilterSortByRoom;
                mButtonFilterSortByRoom.Selected = mbFilter;
                mTabContainer = mTabContainerSortByRoom;
                mbUseBackButton = false;
                mTabContainer.RemoveAllTabs(); // Room tabs will be populated when grids are repopulated.
                HideCatalogSubsetSelectionWindowChildren();
                mCategorySelectionPanel.Visible = false;
                mCatalogSubsetSelectionWin.Visible = true;
                mCatalogGrid.Visible = false;
                mTabContainer.Visible = true;
                // The last room filter is read before the tabs are rebuilt, so the previous room
                // tab can be selected again.
                uint pendingRoomFilter = mBuyModel.GetLastRoomFilter();
                foreach (Room room in catalog.mRoomList)
                {
                    // Rooms with an empty name get no tab.
                    if (room.mName != String.Empty)
                    {
                        AddTabControl(room);
                    }
                }
                mTabContainer.Flush();
                // The tabs are flushed before one is selected to match the saved room filter.
                SelectTabMatchingFilter(pendingRoomFilter, 0);
                if (mCurrCatalogType != catalog.mCatalogType) // Only change back to default and UnRegister if we changed in from a different catalog type...
                {
                    mCurrCatalogType = catalog.mCatalogType;
                    SetInventoryMode(false);
                    RegisterBuyModeHandToolEvents();
                }
                this.SelectHandTool();
                this.ResetHandTool();
                ShowCatalogGrid(false);
                UpdateMiddlePuckSize(false, 0f);
            }
            else if (catalog.mCatalogType == CatalogType.Inventory)
            {
                mCatalogGrid = mGridInventory.Grid;
                mExpandableCatalogGrid = mGridInventory;
                mGridInventory.Expanded = false;
                mTabContainerSortByRoom.Visible = false;
                mbUseBackButton = false;
                mCatalogSubsetSelectionWin.Visible = false;
                // Filter all categories.
                mCurrCategoryFilter = BUY_CATEGORY_ALL;
                // Without a tab container yet, the by-function container is used, so later code
                // that reads mTabContainer has one to clear.
                if (mTabContainer == null)
                {
                    mTabContainer = mTabContainerSortByFunction;
                }
                if (mTabContainer != null)
                {
                    mTabContainer.RemoveAllTabs();
                }
                mCurrCatalogType = catalog.mCatalogType;
                UnregisterBuyModeHandToolEvents();
                SetInventoryMode(true);
                UpdateMiddlePuckSize(false, 0f);
                ShowCatalogGrid(true);
            }
            else if (catalog.mCatalogType == CatalogType.Collections)
            {
                mCatalogGrid = mGridCollection.Grid;
                mExpandableCatalogGrid = mGridCollection;
                mGridCollection.Expanded = false;
                // The collection grid has its own filter button, which shows the shared filter
                // flag.
                mCatalogGrid.Tag = mButtonFilterCollection;
                mButtonFilterCollection.Selected = mbFilter;
                mCurrCategoryFilter = BUY_CATEGORY_ALL;
                mTabContainerSortByRoom.Visible = false;
                mbUseBackButton = false;
                mCatalogSubsetSelectionWin.Visible = false;
                mFamilyInventoryInstructionText.Visible = false;
                mFamilyInventorySellAllButton.Enabled = false;
                if (mTabContainer == null)
                {
                    mTabContainer = mTabContainerSortByFunction;
                }
                if (mTabContainer != null)
                {
                    mTabContainer.RemoveAllTabs();
                }
                // Collections leave inventory mode only when coming from another type; unlike the
                // by-category and by-room views, the hand-tool events are left as they are.
                if (mCurrCatalogType != catalog.mCatalogType) // Only change back to default and non-inventory if we changed in from a different catalog type...
                {
                    mCurrCatalogType = catalog.mCatalogType;
                    SetInventoryMode(false);
                }
                UpdateMiddlePuckSize(false, 0f);
                ShowCatalogGrid(true);
            }
            else if (catalog.mCatalogType == CatalogType.StoreNotable)
            {
                mCatalogGrid = mGridStoreNotable.Grid;
                mExpandableCatalogGrid = mGridStoreNotable;
                mGridCollection.Expanded = false;
                mTabContainerSortByRoom.Visible = false;
                mbUseBackButton = false;
                mCatalogSubsetSelectionWin.Visible = false;
                mFamilyInventoryInstructionText.Visible = false;
                mFamilyInventorySellAllButton.Enabled = false;
                // Filter all categories.
                mCurrCategoryFilter = BUY_CATEGORY_ALL;
                if (mTabContainer == null)
                {
                    mTabContainer = mTabContainerSortByFunction;
                }
                if (mTabContainer != null)
                {
                    mTabContainer.RemoveAllTabs();
                }
                if (mCurrCatalogType != catalog.mCatalogType) // Only change back to default and non-inventory if we changed in from a different catalog type...
                {
                    mCurrCatalogType = catalog.mCatalogType;
                    SetInventoryMode(false);
                }
                UpdateMiddlePuckSize(false, 0f);
                ShowCatalogGrid(true);
            }
            // The preview height is recomputed for whichever grid is now current, before
            // ExpandChanged is hooked again.
            UpdateCatalogPreviewHeight();
            if (mExpandableCatalogGrid != null)
            {
                mExpandableCatalogGrid.ExpandChanged += this.OnCatalogExpandChanged;
            }
        }

        /// <summary>
        /// Shows every item of a category on the debug grid. The saved room, category and
        /// subcategory filters are reset to the all values and the choice is recorded in the buy
        /// model.
        /// </summary>
        private void ShowAllItems(uint category, uint buttonId)
        {
            if (mExpandableCatalogGrid != null)
            {
                mExpandableCatalogGrid.ExpandChanged -= this.OnCatalogExpandChanged;
                mExpandableCatalogGrid.Expanded = false;
            }
            // The debug grid is not expandable, so mExpandableCatalogGrid is cleared and no
            // ExpandChanged handler stays hooked.
            mExpandableCatalogGrid = null;
            mCatalogGrid = mGridDebug;
            // The button of the previous catalog is looked up by the id the model stored and
            // unselected before the model's id is replaced.
            Button prevCatalogButton = GetChildByID(mBuyModel.GetBuildCurrCatalogButtonId(), true) as Button;
            prevCatalogButton.Selected = false;
            mTabContainer.RemoveAllTabs(); // Will not need tabs for "show all".
            mCurrCatalogType = CatalogType.ByCategory;
            // With mbUseBackButton set, ResizeGrid measures the grid from the start marker instead
            // of the subset selection window.
            mbUseBackButton = true;
            mBuyModel.SetBuildCurrCatalogButtonId(95515392u);
            mCurrCategoryFilter = category;
            mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
            mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;
            mCurrRoomSubCategoryFilterParts = null;
            mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
            mCurrRoomFilter = ROOM_CATEGORY_ALL;
            mBuyModel.SetLastRoomFilter(mCurrRoomFilter);
            mBuyModel.SetLastCategoryFilter(95515392u, mCurrCategoryFilter);
            mBuyModel.SetLastSubCategoryFilter(mCurrCategoryFilter, mCurrSubCategoryFilter, mCurrSubCategory2Filter);

            RepopulateCatalogGrid();
            ShowCatalogGrid(true);
        }
        /// <summary>
        /// Hides every child of the subset selection window, walking children by index until
        /// GetChildByIndex returns null.
        /// </summary>
        private void HideCatalogSubsetSelectionWindowChildren()
        {
            if (mCatalogSubsetSelectionWin != null)
            {
                uint childIndex = 0;
                WindowBase child = mCatalogSubsetSelectionWin.GetChildByIndex(childIndex);
                while (child != null)
                {
                    child.Visible = false;
                    child = mCatalogSubsetSelectionWin.GetChildByIndex(++childIndex);
                }
            }
        }

        /// <summary>
        /// Opens the catalog through the button with the fixed id, then clicks the first category
        /// button whose flag bit is set in categoryFlag. It returns true when one matched and false
        /// when none did.
        /// </summary>
        private bool SelectSkewerTab(uint categoryFlag)
        {
            Button skewerTab = GetChildByID(95515393u, true) as Button;
            if (skewerTab != null)
            {
                skewerTab.Selected = true;
                OnCatalogButtonClick(skewerTab, null);
            }
            if (mCategorySelectionPanel != null)
            {
                uint childIndex = 0;
                WindowBase child = mCategorySelectionPanel.GetChildByIndex(childIndex);
                while (child != null)
                {
                    Button categoryButton = child as Button;
                    if (categoryButton != null && categoryButton.Tag is Category)
                    {
                        Category category = (Category)categoryButton.Tag;
                        // The category's bit is tested against the mask: with mFlagBit 3 the flag
                        // is 8, and a categoryFlag of 10 (binary 1010) gives 10 & 8 = 8, so that
                        // button matches.
                        uint categoryFlagToTest = 1u << category.mFlagBit;
                        if (categoryFlagToTest == (categoryFlag & categoryFlagToTest))
                        {
                            categoryButton.Selected = true;
                            OnCategoryButtonClick(categoryButton, null);
                            return true;
                        }
                    }
                    child = mCategorySelectionPanel.GetChildByIndex(++childIndex);
                }
            }
            return false;
        }
        #endregion
    }
}
