/*
 * Drives the buy-mode catalog grid: showing or hiding it with its side panels, sizing the middle
 * panel, building the item list for the current catalog type, and filling the grid over several
 * simulator steps. RepopulateCatalogGrid first moves the grid's existing cell windows into
 * per-layout caches. It then gathers featured store items, products, presets or collection
 * entries, runs them through the product filter, sizes the grid and passes the list to
 * PopulateGrid. PopulateGrid cancels any earlier fill and schedules PopulateGridTask, which takes
 * cell windows from the caches or loads fresh layouts through GetGridItem and fills each one in
 * AddGridItem. mPopulateGridTaskHelper is the state shared between scheduling and the running
 * task. When a fill ends, GridCleanupTick is hooked onto Tick, updates tints, filter state and
 * grid size on the next tick, then unhooks itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        /// <summary>
        /// Switches between the filled grid and the empty placeholder panel. The expandable grid is
        /// collapsed in both cases. With mbUseBackButton set, the subset selection window and the
        /// grid take turns, so showing the grid hides the selector and hiding the grid brings the
        /// selector back (except for Inventory). Hiding also clears the grid and recomputes the
        /// middle panel width from the remaining layout.
        /// </summary>
        void ShowCatalogGrid(bool bShow)
        {
            if (mExpandableCatalogGrid != null)
            {
                mExpandableCatalogGrid.Expanded = false;
            }

            if (bShow)
            {
                // In back-button mode the back button replaces the middle divider, and only the
                // ByCategory catalog keeps its tab row visible.
                if (mbUseBackButton)
                {
                    if (mCatalogSubsetSelectionWin != null)
                    {
                        mCatalogSubsetSelectionWin.Visible = false;
                    }

                    ShowCatalogBackButton(true);

                    if (mMiddlePuckDivider != null)
                    {
                        mMiddlePuckDivider.Visible = false;
                    }

                    if (mCurrCatalogType == CatalogType.ByCategory)
                    {
                        mTabContainer.Visible = true;
                    }
                    else
                    {
                        mTabContainer.Visible = false;
                    }
                }
                else
                {
                    ShowCatalogBackButton(false);

                    if (mMiddlePuckDivider != null)
                    {
                        mMiddlePuckDivider.Visible = true;
                    }

                    // Inventory and Collections have no tabs; only this branch guards
                    // mTabContainer against null, so every other path expects it to exist.
                    if (mCurrCatalogType == CatalogType.Inventory || mCurrCatalogType == CatalogType.Collections)
                    {
                        if (mTabContainer != null)
                        {
                            mTabContainer.Visible = false;
                        }
                    }
                    else
                    {
                        mTabContainer.Visible = true;
                    }
                }

                // Of the three sort panels, only the one that matches mCurrCatalogType stays
                // visible, and the empty placeholder is hidden while the grid is shown.
                mWindowSortByRoomEmpty.Visible = false;
                mWindowSortByRoom.Visible = (mCurrCatalogType == CatalogType.ByRoom);
                mWindowSortByFunction.Visible = (mCurrCatalogType == CatalogType.ByCategory);
                mCollectionWindow.Visible = (mCurrCatalogType == CatalogType.Collections);

                // Inventory has its own filler; every other catalog type, including StoreNotable
                // and Collections, goes through RepopulateCatalogGrid.
                if (mCurrCatalogType != CatalogType.Inventory)
                {
                    RepopulateCatalogGrid();
                }
                else
                {
                    RepopulateInventory();
                }

                mCatalogGrid.Visible = true;
            }
            else
            {
                if (mbUseBackButton)
                {
                    ShowCatalogBackButton(false);

                    if (mCurrCatalogType != CatalogType.Inventory && mCatalogSubsetSelectionWin != null)
                    {
                        mCatalogSubsetSelectionWin.Visible = true;
                    }
                }

                // With the grid hidden, the tab row is kept only for ByRoom, where the user still
                // has to pick a room.
                if (mCurrCatalogType == CatalogType.ByRoom)
                {
                    mTabContainer.Visible = true;
                }
                else
                {
                    mTabContainer.Visible = false;
                }

                // The placeholder takes the area of its own child for the current type, RoomEmpty
                // for ByRoom and CategoryEmpty for every other type. The child is used without a
                // null check, so the placeholder layout must contain both IDs.
                ControlID cid = (mCurrCatalogType == CatalogType.ByRoom ? ControlID.RoomEmpty : ControlID.CategoryEmpty);
                WindowBase win2 = mWindowSortByRoomEmpty.GetChildByID((uint)cid, false);
                mWindowSortByRoomEmpty.Area = win2.Area;
                mWindowSortByRoomEmpty.Visible = true;
                mWindowSortByRoom.Visible = false;
                mWindowSortByFunction.Visible = false;

                if (mMiddlePuckDivider != null)
                {
                    mMiddlePuckDivider.Visible = false;
                }

                // The grid is cleared without moving its windows into the caches. Only
                // RepopulateCatalogGrid recycles cells, and it reads Items before it clears.
                mCatalogGrid.Visible = false;
                mCatalogGrid.Clear();
                // Passing false makes UpdateMiddlePuckSize derive the width from the now-visible
                // windows instead of a given size.
                UpdateMiddlePuckSize(false, 0.0f);
            }
        }

        /// <summary>
        /// Sets the middle panel width, keeping its left edge, top and bottom. With
        /// bUseProdidedSize the given size is used as is. Otherwise Collections uses
        /// MIDDLE_PUCK_MIN_SIZE. Other non-Inventory types use the right edge of the subset
        /// selector, or of the tab row if that is visible and further right, plus PUCK_EXTRA and
        /// MIDDLE_PUCK_PADDING. Example: selector edge 300 and visible tabs at 420 give 420 plus
        /// both extras.
        /// </summary>
        void UpdateMiddlePuckSize(bool bUseProdidedSize, float providedSize)
        {
            float newWidth = providedSize;

            if (!bUseProdidedSize)
            {
                if (mCurrCatalogType == CatalogType.Collections)
                {
                    newWidth = MIDDLE_PUCK_MIN_SIZE;
                }
                else
                {
                    float winWidth;
                    float winWidth2;
                    float winWidth3;

                    if (mCurrCatalogType != CatalogType.Inventory)
                    {
                        winWidth = mCatalogSubsetSelectionWin.Area.BottomRight.x;

                        if (mTabContainer.Visible)
                        {
                            winWidth2 = mTabContainer.Area.BottomRight.x;

                            if (winWidth2 > winWidth)
                            {
                                winWidth = winWidth2;
                            }
                        }

                        newWidth = winWidth + PUCK_EXTRA + MIDDLE_PUCK_PADDING;
                    }
                    else
                    {
                        // Inventory starts at the minimum and grows only to fit a visible grid, so
                        // a hidden grid always yields MIDDLE_PUCK_MIN_SIZE.
                        newWidth = MIDDLE_PUCK_MIN_SIZE;

                        if (mCatalogGrid.Visible)
                        {
                            winWidth3 = mCatalogGrid.Area.BottomRight.x + PUCK_EXTRA + MIDDLE_PUCK_PADDING;
                            if (winWidth3 > newWidth)
                            {
                                newWidth = winWidth3;
                            }
                        }
                    }
                }
            }

            // Rect takes left, top, right and bottom, so the new right edge is the current left x
            // plus the width, not an absolute position.
            mMiddlePuckWin.Area = new Rect(mMiddlePuckWin.Area.TopLeft.x, mMiddlePuckWin.Area.TopLeft.y, mMiddlePuckWin.Area.TopLeft.x + newWidth, mMiddlePuckWin.Area.BottomRight.y);

            // The preview height depends on the panel just resized, so it is recomputed after
            // every width change.
            UpdateCatalogPreviewHeight();
        }

        /// <summary>
        /// Rebuilds the collection picker from freshly loaded collection data and selects the entry
        /// whose ID matches the controller's CollectionId. The visibility of the empty, background
        /// and catalog windows and the state of the organize, delete and edit buttons follow from
        /// the result.
        /// </summary>
        void PopulateCollectionGrid()
        {
            // Clear is skipped while the picker's internal grid has not been created yet.
            if (mCollectionGrid.InternalGrid != null)
            {
                mCollectionGrid.Clear();
            }

            ResourceKey key = ResourceKey.CreateUILayoutKey("CollectionsPickerEntry", 0);

            // Collection info is reloaded before CollectionData is read, so the picker reflects
            // the current saved collections.
            Responder.Instance.BuyModel.CollectionInfo.LoadCollectionsInfo();
            List<IBBCollectionData> collectionData = Responder.Instance.BuyModel.CollectionInfo.CollectionData;
            bool bFoundChosenOne = false;

            foreach (IBBCollectionData data in collectionData)
            {
                // Only entries with no room type flag are listed here; room-tagged entries are
                // merged into the catalog grid by RepopulateCatalogGrid when a room filter
                // matches.
                if (data.RoomTypeFlag != 0)
                {
                    continue;
                }

                // Each picker cell loads a new layout instance; these cells do not use the grid
                // item caches.
                WindowBase win = UIManager.LoadLayout(key).GetWindowByExportID(1);
                if (win != null)
                {
                    Window imageWin = win.GetChildByID((uint)ControlID.Collection_Image, false) as Window;
                    if (imageWin != null)
                    {
                        imageWin.SetImage(data.IconKey);
                    }

                    win.TooltipText = data.CollectionName;

                    mCollectionGrid.AddItem(new ItemGridCellItem(win, data));

                    // The match is appended just before, so its index is Count - 1. If several
                    // entries shared the ID, the last one would stay selected.
                    if (sController.CollectionId == data.CollectionId)
                    {
                        bFoundChosenOne = true;
                        mCollectionGrid.SelectedItem = mCollectionGrid.Count - 1;
                    }
                }
            }

            mNoCollectionWindow.Visible = (mCollectionGrid.Count == 0);
            mCollectionBackgroundWindow.Visible = (bFoundChosenOne == false);

            mCollectionCatalogWindow.Visible = bFoundChosenOne;

            // Organizing needs at least two collections, while delete and edit need a selected
            // collection.
            mOrganizeCollectionsButton.Enabled = (mCollectionGrid.Count > 1);
            mDeleteCollectionButton.Enabled = bFoundChosenOne;
            mEditCollectionButton.Enabled = bFoundChosenOne;
        }

        /// <summary>
        /// Resets the current helper and drops the reference. PopulateGridTask returns at once when
        /// it finds the field null.
        /// </summary>
        void StopGridPopulation()
        {
            if (mPopulateGridTaskHelper != null)
            {
                mPopulateGridTaskHelper.Reset();
                mPopulateGridTaskHelper = null;
            }
        }

        /// <summary>
        /// Schedules the grid fill instead of doing it inline: any running fill is stopped, a new
        /// helper holds the item list and cell layout key, and PopulateGridTask is added as a
        /// one-shot simulator task whose handle is kept on the helper. Callers size the grid with
        /// ResizeCatalogGrid before calling this.
        /// </summary>
        void PopulateGrid(IEnumerable collection, ResourceKey layoutKey)
        {
            StopGridPopulation();

            mPopulateGridTaskHelper = new PopulateGridTaskHelper(collection, layoutKey);
            mPopulateGridTaskHelper.PopulateGridTaskHandle = Simulator.AddObject(new OneShotFunctionTask(PopulateGridTask));
        }

        /// <summary>
        /// Walks the helper's collection on the simulator, getting a cell window for each object
        /// and handing both to AddGridItem. New layout loads and cache reuses are counted
        /// separately, and the task sleeps after 10 loads or 60 reuses, whichever comes first, then
        /// resets both counts. Example: 25 uncached items yield after items 10 and 20, while 25
        /// cached items never yield.
        /// </summary>
        void PopulateGridTask()
        {
            if (mPopulateGridTaskHelper == null)
            {
                return;
            }

            int popGridIter = 0;
            int cleanupIter = 0;
            // The layout key is read once, so every cell in one fill uses the same layout and the
            // same cache.
            ResourceKey itemKey = mPopulateGridTaskHelper.LayoutKey;

            foreach (object current in mPopulateGridTaskHelper.Collection)
            {
                WindowBase current2;

                if (GetGridItem(itemKey, out current2) == true)
                {
                    ++popGridIter;
                }
                else
                {
                    ++cleanupIter;
                }

                // A window is taken for every object before AddGridItem decides whether that
                // object gets a cell.
                AddGridItem(mCatalogGrid, current, current2, null);

                if (popGridIter >= 10 || cleanupIter >= 60)
                {
                    popGridIter = 0;
                    cleanupIter = 0;
                    Simulator.Sleep(0u);
                }
            }

            // Cleanup runs on the next UI tick after every object has been handled;
            // GridCleanupTick removes itself when it runs.
            Tick += GridCleanupTick;
        }

        /// <summary>
        /// Rebuilds the catalog list for mCurrCatalogType and starts an asynchronous fill. Existing
        /// cells are recycled first, the counters and buttons are reset, and then one of three
        /// branches builds the list: StoreNotable, the general filtered catalog, or the presets of
        /// the selected collection. Each branch ends with ResizeCatalogGrid and PopulateGrid.
        /// </summary>
        void RepopulateCatalogGrid()
        {
            if (mCatalogGrid == null)
            {
                return;
            }

            // Every current cell window goes back to a cache before Clear. Collections cells go to
            // the pattern cache and all others to the buy cache, matching the layout keys that
            // GetGridItem checks.
            foreach (ItemGridCellItem item in mCatalogGrid.Items)
            {
                if (mCurrCatalogType != CatalogType.Collections)
                {
                    mBuyCatalogGridItemCache.Add(item.mWin);
                }
                else
                {
                    mBuildCatalogPatternGridItemCache.Add(item.mWin);
                }
            }

            // mNumObjectsInGrid is rebuilt from zero by AddGridItem, one increment per cell it
            // fills.
            mNumObjectsInGrid = 0u;

            mCatalogGrid.Clear();
            mDeleteItemFromCollectionButton.Enabled = false;

            if (mFamilyInventoryInstructionText != null)
            {
                mFamilyInventoryInstructionText.Visible = false;
                mFamilyInventorySellAllButton.Enabled = false;
            }

            // StoreNotable shows featured items from all categories. Sorting and trimming happen
            // only above kNumberNotableItemsToShow. Example: with a limit of 8 and 20 items, the
            // list is sorted and 12 items are removed from index 8.
            if (mCurrCatalogType == CatalogType.StoreNotable)
            {
                ResourceKey key = kBuyCatalogItemKey;
                List<object> catalogItems = new List<object>();
                IStoreUIModel storeModel = Responder.Instance.StoreUI;
                catalogItems = storeModel.GetBBFeaturedStoreItems(BUY_CATEGORY_ALL, BUILD_CATEGORY_ALL, BUY_SUBCATEGORY_ALL, 0, BUY_ROOM_SUBCATEGORY_ALL, 0, ROOM_CATEGORY_ALL, 0, 0);

                if (catalogItems.Count > kNumberNotableItemsToShow)
                {
                    catalogItems.Sort(FSIComparer);
                    catalogItems.RemoveRange(kNumberNotableItemsToShow, (catalogItems.Count - kNumberNotableItemsToShow));
                }

                ResizeCatalogGrid(mCatalogGrid, catalogItems.Count);
                PopulateGrid(catalogItems, key);
                return;
            }
            else if (mCurrCatalogType != CatalogType.Collections)
            {
                ResourceKey key = kBuyCatalogItemKey;
                uint flags = 0;

                // Show-all flags are computed only when the subcategory, room subcategory and room
                // filters are all specific; otherwise flags stays 0.
                if ((mCurrSubCategoryFilter != BUY_SUBCATEGORY_ALL) && (mCurrRoomSubCategoryFilter != BUY_ROOM_SUBCATEGORY_ALL) && (mCurrRoomFilter != ROOM_CATEGORY_ALL))
                {
                    flags = GetCatFlagForShowAllItemsSubCat(mCurrCategoryFilter, mCurrSubCategoryFilter, mCurrSubCategory2Filter);
                }
                List<object> catalogItems = new List<object>();
                IStoreUIModel storeModel = Responder.Instance.StoreUI;

                // A room subcategory split into several parts is queried part by part. Each query
                // receives the OR of the parts already done, so parts A, B, C are queried with 0,
                // A and A|B.
                if ((mCurrRoomSubCategoryFilterParts != null) && (mCurrRoomSubCategoryFilterParts.Count > 1))
                {
                    ulong filterFlags = 0UL;

                    foreach (ulong part in mCurrRoomSubCategoryFilterParts)
                    {
                        List<object> moreItems = storeModel.GetBBFeaturedStoreItems(mCurrCategoryFilter, BUILD_CATEGORY_ALL, mCurrSubCategoryFilter, mCurrSubCategory2Filter, part
                            , filterFlags, mCurrRoomFilter, mRoomCategoryFlagsToExclude, flags);
                        catalogItems.AddRange(moreItems);
                        filterFlags |= part;
                    }

                    // Only the featured part is capped, and only when MaxFSI is positive. The list
                    // is sorted by FSIComparer before the tail is removed.
                    int maxFSI = storeModel.MaxFSI;

                    if (maxFSI > 0 && catalogItems.Count > maxFSI)
                    {
                        catalogItems.Sort(FSIComparer);
                        catalogItems.RemoveRange(maxFSI, (catalogItems.Count - maxFSI));
                    }

                    // Telemetry runs before regular products are appended, so only featured items
                    // count as viewed.
                    SendFeaturedItemTelemetry(catalogItems);

                    // The accumulator is reset so the product queries walk the parts with the same
                    // 0, A, A|B sequence as the featured queries.
                    filterFlags = 0UL;

                    foreach (ulong part in mCurrRoomSubCategoryFilterParts)
                    {
                        List<object> moreItems = UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter, BUILD_CATEGORY_ALL, mCurrSubCategoryFilter, mCurrSubCategory2Filter, part,
                            filterFlags, mCurrRoomFilter, mRoomCategoryFlagsToExclude, flags);
                        catalogItems.AddRange(moreItems);
                        filterFlags |= part;
                    }
                }
                else
                {
                    // With no subcategory chosen, featured items are gathered per function tab.
                    // Each tab carrying a SubCategory tag gives one query on its single flag bit,
                    // for example mFlagBit 3 gives 1UL << 3 = 8. Results are deduplicated by
                    // InstanceID with a linear scan of the list built so far.
                    if ((mCurrSubCategoryFilter == BUY_SUBCATEGORY_ALL) && (mCurrRoomSubCategoryFilter == BUY_ROOM_SUBCATEGORY_ALL))
                    {
                        catalogItems = new List<object>();
                        uint idx = 0;
                        WindowBase child = mTabContainerSortByFunction.GetChildByIndex(idx);

                        while (child != null)
                        {
                            TabControl tabCtrl = child as TabControl;
                            if ((tabCtrl != null) && (tabCtrl.Tag is SubCategory))
                            {
                                SubCategory subCat = (SubCategory)tabCtrl.Tag;
                                ulong subCatPower = (ulong)(1UL << subCat.mFlagBit);
                                List<object> featuredList = storeModel.GetBBFeaturedStoreItems(mCurrCategoryFilter, BUILD_CATEGORY_ALL, subCatPower, mCurrSubCategory2Filter, mCurrRoomSubCategoryFilter
                                    , 0UL, mCurrRoomFilter, mRoomCategoryFlagsToExclude, flags);

                                foreach (object fsiObj in featuredList)
                                {
                                    IFeaturedStoreItem fsi = fsiObj as IFeaturedStoreItem;
                                    if (fsi != null)
                                    {
                                        bool bFound = false;

                                        foreach (object listFSIObj in catalogItems)
                                        {
                                            IFeaturedStoreItem listFSI = listFSIObj as IFeaturedStoreItem;
                                            if ((listFSI != null) && (listFSI.InstanceID == fsi.InstanceID))
                                            {
                                                bFound = true;
                                                break;
                                            }
                                        }

                                        if (!bFound)
                                        {
                                            catalogItems.Add(fsiObj);
                                        }
                                    }
                                }
                            }

                            // The index walk stops at the first index for which GetChildByIndex
                            // returns null.
                            child = mTabContainerSortByFunction.GetChildByIndex(++idx);
                        }
                    }
                    else
                    {
                        catalogItems = storeModel.GetBBFeaturedStoreItems(mCurrCategoryFilter, BUILD_CATEGORY_ALL, mCurrSubCategoryFilter, mCurrSubCategory2Filter, mCurrRoomSubCategoryFilter
                            , 0UL, mCurrRoomFilter, mRoomCategoryFlagsToExclude, flags);
                    }

                    SendFeaturedItemTelemetry(catalogItems);

                    // When the room subcategory filter is exactly bit 60, collections whose
                    // RoomTypeFlag holds every bit of mCurrRoomFilter are added. Example: a room
                    // filter of 0b0110 accepts the flag 0b1110 but not 0b0100.
                    if (mCurrRoomSubCategoryFilter == (1UL << 60))
                    {
                        List<IBBCollectionData> collectionData = Responder.Instance.BuyModel.CollectionInfo.CollectionData;

                        foreach (IBBCollectionData data in collectionData)
                        {
                            if ((data.RoomTypeFlag & mCurrRoomFilter) == mCurrRoomFilter)
                            {
                                catalogItems.Add(data);
                            }
                        }
                    }

                    // Regular products come after featured items and collections, so they follow
                    // them in the grid.
                    List<object> moreItems = new List<object>();
                    moreItems = UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter, BUILD_CATEGORY_ALL, mCurrSubCategoryFilter, mCurrSubCategory2Filter, mCurrRoomSubCategoryFilter,
                        0, mCurrRoomFilter, mRoomCategoryFlagsToExclude, flags);
                    catalogItems.AddRange(moreItems);
                }

                // The grid is kept at one visible column at least before it is sized for the item
                // count.
                if (mCatalogGrid.VisibleColumns == 0)
                {
                    mCatalogGrid.VisibleColumns = 1;
                }

                bool bListFiltered;
                // bListFiltered tells whether the product filter applied to this list; the buy
                // button keeps it in its Tag.
                mCatalogProductFilter.FilterObjects(catalogItems, out bListFiltered);

                // mCatalogGrid.Tag carries the buy button, which is disabled on every rebuild
                // since the grid's selection is gone.
                Button buyButton = mCatalogGrid.Tag as Button;
                if (buyButton != null)
                {
                    buyButton.Enabled = false;
                    buyButton.Tag = bListFiltered;
                }

                ResizeCatalogGrid(mCatalogGrid, catalogItems.Count);
                PopulateGrid(catalogItems, key);
                return;
            }
            else
            {
                // CollectionIndex must point into CollectionData; -1 means no collection is chosen
                // and leaves the grid empty.
                if ((mBuyModel.CollectionInfo.CollectionData.Count > (uint)CollectionIndex) && (CollectionIndex != -1))
                {
                    List<object> catalogItems = UserToolUtils.GetCollectionPresetList(mBuyModel.CollectionInfo.CollectionData[CollectionIndex].CollectionId);
                    if (catalogItems != null)
                    {
                        bool bListFiltered;
                        mCatalogProductFilter.FilterObjects(catalogItems, out bListFiltered);
                        Button buyButton = mCatalogGrid.Tag as Button;

                        if (buyButton != null)
                        {
                            buyButton.Enabled = false;
                            buyButton.Tag = bListFiltered;
                        }

                        ResourceKey key2 = kBuildCatalogPatternItemKey;
                        ResizeCatalogGrid(mCatalogGrid, catalogItems.Count);
                        PopulateGrid(catalogItems, key2);

                        // Organizing items needs at least two presets in the chosen collection.
                        mOrganizeCollectionItemsButton.Enabled = catalogItems.Count > 1;
                    }
                }
            }
        }

        /// <summary>
        /// For each IFeaturedStoreItem in the list, sends a viewed event and increments that item's
        /// view count by InstanceID. Other objects are skipped, and a null or empty list sends
        /// nothing.
        /// </summary>
        void SendFeaturedItemTelemetry(List<object> list)
        {
            if (list != null && list.Count != 0)
            {
                foreach (object data in list)
                {
                    IFeaturedStoreItem fsi = data as IFeaturedStoreItem;
                    if (fsi != null)
                    {
                        Responder.Instance.SendFeaturedItemViewedEvent(fsi);
                        UserToolUtils.IncViewCountStoreFeaturedItem(fsi.InstanceID);
                    }
                }
            }
        }

        /// <summary>
        /// Supplies a cell window for a layout key and reports whether it was newly loaded (true)
        /// or reused (false). The two known keys each have their own cache, taken from the front;
        /// any other key always loads a new layout. PopulateGridTask uses the result to decide when
        /// to yield.
        /// </summary>
        bool GetGridItem(ResourceKey itemKey, out WindowBase win)
        {
            if (itemKey == kBuyCatalogItemKey)
            {
                if (mBuyCatalogGridItemCache.Count > 0)
                {
                    win = mBuyCatalogGridItemCache[0];
                    mBuyCatalogGridItemCache.Remove(win);
                    return false;
                }
            }
            else if (itemKey == kBuildCatalogPatternItemKey)
            {
                if (mBuildCatalogPatternGridItemCache.Count > 0)
                {
                    win = mBuildCatalogPatternGridItemCache[0];
                    mBuildCatalogPatternGridItemCache.Remove(win);
                    return false;
                }
            }

            // Reached when the matching cache is empty or the key has no cache; export ID 1 is
            // taken as the cell's root window.
            win = UIManager.LoadLayout(itemKey).GetWindowByExportID(1);
            return true;
        }

        /// <summary>
        /// Fills a cell window from one object and adds it to the grid, choosing the branch by
        /// runtime type: BuildBuyProduct, BuildBuyPreset, IFeaturedStoreItem or IBBCollectionData.
        /// Each branch sets width, name, price, thumbnail and badges and increments
        /// mNumObjectsInGrid. Products return true only when a cell is added. Presets and featured
        /// items return true even with no window or a disabled content type. Collections and
        /// unmatched objects return false.
        /// </summary>
        bool AddGridItem(ItemGrid grid, object current, WindowBase window, object context)
        {
            {
                BuildBuyProduct product = current as BuildBuyProduct;
                if (product != null)
                {
                    // Plain products never appear in the Collections catalog; only presets do.
                    if (mCurrCatalogType == CatalogType.Collections)
                    {
                        return false;
                    }

                    // Products that GetShowBuyProduct rejects in merged-object mode are dropped
                    // before any window work.
                    if (!mBuyModel.GetShowBuyProduct(product, (uint)BuyActionMode.BuyActionMergedObject))
                    {
                        return false;
                    }

                    if (window != null)
                    {
                        // A disabled custom content type drops the product before the counter is
                        // incremented.
                        ResourceKeyContentCategory currType = UIUtils.GetCustomContentType(product.ProductResourceKey);
                        if (UIUtils.IsContentTypeDisabled(currType))
                        {
                            return false;
                        }

                        CustomContentIcon ccInidcator = window.GetChildByID((uint)ControlID.CustomContentIndicator, true) as CustomContentIcon;
                        if (ccInidcator != null)
                        {
                            ccInidcator.DisposeOnDetach = false;
                            ccInidcator.Visible = true;
                            ccInidcator.ContentType = currType;
                        }

                        ++mNumObjectsInGrid;

                        float newWidth = ITEM_CONCISE_WIDTH;
                        // The width is reset to ITEM_CONCISE_WIDTH from the current left edge,
                        // which also restores recycled windows.
                        window.Area = new Rect(window.Area.TopLeft.x, window.Area.TopLeft.y, window.Area.TopLeft.x + newWidth, window.Area.BottomRight.y);

                        Text nameText = window.GetChildByID((uint)ControlID.ProductName1, true) as Text;
                        if (nameText != null)
                        {
                            nameText.Caption = Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName);
                        }
                        Text priceText = window.GetChildByID((uint)ControlID.CatalogPrice, true) as Text;
                        if (priceText != null)
                        {
                            priceText.Caption = EAText.GetMoneyString(product.Price);
                        }

                        Window image = window.GetChildByID((uint)ControlID.ThumbImage, true) as Window;
                        if (image != null)
                        {
                            ImageDrawable id = image.Drawable as ImageDrawable;
                            if (id != null)
                            {
                                id.Image = UIManager.GetThumbnailImage(new ThumbnailKey(product.ProductResourceKey, ThumbnailSize.Medium));
                                image.Invalidate();
                            }
                        }

                        WindowBase ne = window.GetChildByID((uint)ControlID.NewItem, true);
                        // The new-item badge appears only for products whose ProductSetID equals
                        // this constant. This lookup is not null-checked, so the layout must
                        // contain the badge.
                        ne.Visible = (product.ProductSetID == 2166151339u);

                        WindowBase saleParent = window.GetChildByID((uint)ControlID.SaleParent, true);
                        // Products never show sale badges; only featured store items turn the sale
                        // parent on.
                        saleParent.Visible = false;

                        WindowBase saleWindow = window.GetChildByID((uint)ControlID.SaleIndicator, true);
                        if (saleWindow != null)
                        {
                            saleWindow.Visible = false;
                        }

                        WindowBase saleIcon = window.GetChildByID((uint)ControlID.SaleIcon, true);
                        saleIcon.Visible = false;

                        grid.AddItem(new ItemGridCellItem(window, product));
                        return true;
                    }
                    return false;
                }
            }

            {
                BuildBuyPreset preset = current as BuildBuyPreset;
                if (preset != null)
                {
                    // In the Collections catalog presets skip the GetShowBuyProduct check, so
                    // collection contents show regardless of it.
                    if ((mCurrCatalogType != CatalogType.Collections) && (!mBuyModel.GetShowBuyProduct(preset.Product, (uint)BuyActionMode.BuyActionMergedObject)))
                    {
                        return false;
                    }

                    if (window != null)
                    {
                        // The preset's own content category is OR-ed with the content type taken
                        // from its product key before the disabled check.
                        ResourceKeyContentCategory currType = preset.ContentCategory;
                        currType |= UIUtils.GetEPContentType(preset.Product.ProductResourceKey);
                        if (UIUtils.IsContentTypeDisabled(currType))
                        {
                            return true;
                        }

                        CustomContentIcon indicator = window.GetChildByID((uint)ControlID.CustomContentIndicator, true) as CustomContentIcon;
                        indicator.DisposeOnDetach = false;
                        indicator.Visible = true;
                        indicator.ContentType = currType;
                        ++mNumObjectsInGrid;
                        float newWidth = ITEM_CONCISE_WIDTH;
                        window.Area = new Rect(window.Area.TopLeft.x, window.Area.TopLeft.y, window.Area.TopLeft.x + newWidth, window.Area.BottomRight.y);

                        Text nameText = window.GetChildByID((uint)ControlID.ProductName1, true) as Text;
                        if (nameText != null)
                        {
                            nameText.Caption = Responder.Instance.LocalizationModel.FillInTokens(false, preset.Product.CatalogName);
                        }
                        Text priceText = window.GetChildByID((uint)ControlID.CatalogPrice, true) as Text;
                        if (priceText != null)
                        {
                            priceText.Caption = EAText.GetMoneyString(preset.Product.Price);
                        }
                        // Presets draw their thumbnail into the pattern image child using
                        // KeyForThumbnail rather than the product key.
                        uint idx = (uint)ControlID.PatternImage;
                        Window image = window.GetChildByID(idx, true) as Window;
                        if (image != null)
                        {
                            ImageDrawable id = image.Drawable as ImageDrawable;
                            if (id != null)
                            {
                                id.Image = UIManager.GetThumbnailImage(new ThumbnailKey(preset.KeyForThumbnail, ThumbnailSize.Medium));
                                image.Invalidate();
                            }
                        }
                        WindowBase ne = window.GetChildByID((uint)ControlID.NewItem, true);

                        if (ne != null)
                        {
                            ne.Visible = false;
                        }

                        WindowBase saleParent = window.GetChildByID((uint)ControlID.SaleParent, true);

                        if (saleParent != null)
                        {
                            saleParent.Visible = false;
                        }

                        WindowBase saleWindow = window.GetChildByID((uint)ControlID.SaleIndicator, true);
                        if (saleWindow != null)
                        {
                            saleWindow.Visible = false;
                        }

                        WindowBase saleIcon = window.GetChildByID((uint)ControlID.SaleIcon, true);

                        if (saleIcon != null)
                        {
                            saleIcon.Visible = false;
                        }

                        grid.AddItem(new ItemGridCellItem(window, preset));
                    }
                    return true;
                }
            }

            {
                IFeaturedStoreItem fsi = current as IFeaturedStoreItem;
                if (fsi != null)
                {
                    if (window != null)
                    {
                        // Featured items all share the Featured content type, so disabling it
                        // removes every featured cell.
                        ResourceKeyContentCategory currType = ResourceKeyContentCategory.Featured;
                        if (UIUtils.IsContentTypeDisabled(currType))
                        {
                            return true;
                        }

                        CustomContentIcon indicator = window.GetChildByID((uint)ControlID.CustomContentIndicator, true) as CustomContentIcon;
                        indicator.DisposeOnDetach = false;
                        indicator.Visible = true;
                        indicator.ContentType = currType;
                        ++mNumObjectsInGrid;
                        float newWidth = ITEM_CONCISE_WIDTH;
                        window.Area = new Rect(window.Area.TopLeft.x, window.Area.TopLeft.y, window.Area.TopLeft.x + newWidth, window.Area.BottomRight.y);

                        Text nameText = window.GetChildByID((uint)ControlID.ProductName1, true) as Text;
                        if (nameText != null)
                        {
                            nameText.Caption = fsi.Name;
                        }

                        nameText = window.GetChildByID((uint)ControlID.CatalogPrice, true) as Text;
                        if (nameText != null)
                        {
                            // Featured items show no price, so the price caption is cleared.
                            nameText.Caption = null;
                        }

                        Window image = window.GetChildByID((uint)ControlID.ThumbImage, true) as Window;
                        if (image != null)
                        {
                            ImageDrawable id = image.Drawable as ImageDrawable;
                            if (id != null)
                            {
                                // The featured thumbnail comes from the item's own ThumbKey
                                // through UIUtils.
                                id.Image = UIUtils.GetUIImageFromThumbnailKey(fsi.ThumbKey);
                                image.Invalidate();
                            }
                        }

                        WindowBase ne = window.GetChildByID((uint)ControlID.NewItem, true);
                        ne.Visible = false;

                        WindowBase saleParent = window.GetChildByID((uint)ControlID.SaleParent, true);
                        // The sale parent is shown for featured items, and the sale icon inside it
                        // follows IsSale.
                        saleParent.Visible = true;

                        WindowBase saleWindow = window.GetChildByID((uint)ControlID.SaleIndicator, true);

                        if (saleWindow != null)
                        {
                            saleWindow.Visible = false;
                        }

                        WindowBase saleIcon = window.GetChildByID((uint)ControlID.SaleIcon, true);
                        saleIcon.Visible = fsi.IsSale;

                        grid.AddItem(new ItemGridCellItem(window, fsi));
                    }
                    return true;
                }
            }

            {
                IBBCollectionData data = current as IBBCollectionData;
                // Only collection entries with at least one item get a cell; any other object that
                // reaches here, including a null one, takes the else branch.
                if ((data != null) && (data.Items.Count != 0))
                {
                    if (window != null)
                    {
                        CustomContentIcon indicator = window.GetChildByID((uint)ControlID.CustomContentIndicator, true) as CustomContentIcon;
                        indicator.DisposeOnDetach = false;
                        indicator.Visible = true;
                        // Collection cells are always marked as CustomContent.
                        indicator.ContentType = ResourceKeyContentCategory.CustomContent;
                        ++mNumObjectsInGrid;
                        float newWidth = ITEM_CONCISE_WIDTH;
                        window.Area = new Rect(window.Area.TopLeft.x, window.Area.TopLeft.y, window.Area.TopLeft.x + newWidth, window.Area.BottomRight.y);

                        Text nameText = window.GetChildByID((uint)ControlID.ProductName1, true) as Text;
                        if (nameText != null)
                        {
                            nameText.Caption = data.CollectionName;
                        }

                        nameText = window.GetChildByID((uint)ControlID.CatalogPrice, true) as Text;
                        if (nameText != null)
                        {
                            nameText.Caption = null;
                        }

                        Window image = window.GetChildByID((uint)ControlID.ThumbImage, true) as Window;
                        if (image != null)
                        {
                            image.SetImage(data.IconKey);
                        }

                        WindowBase ne = window.GetChildByID((uint)ControlID.NewItem, true);
                        ne.Visible = false;

                        WindowBase saleParent = window.GetChildByID((uint)ControlID.SaleParent, true);
                        saleParent.Visible = false;

                        WindowBase saleWindow = window.GetChildByID((uint)ControlID.SaleIndicator, true);

                        if (saleWindow != null)
                        {
                            saleWindow.Visible = false;
                        }

                        WindowBase saleIcon = window.GetChildByID((uint)ControlID.SaleIcon, true);
                        saleIcon.Visible = false;

                        grid.AddItem(new ItemGridCellItem(window, data));
                    }
                }
                else
                {
                    // This hooks GridCleanupTick for the next tick, just as PopulateGridTask does
                    // when it finishes.
                    Tick += GridCleanupTick;
                }
            }

            // Collection entries and unmatched objects end here, whether or not a cell was added.
            return false;
        }

        /// <summary>
        /// Runs once per subscription after grid population: refreshes item tints against the
        /// household's available funds. If the custom content filter is on and left the grid empty,
        /// it turns the filter off. Otherwise it updates the filter button and resizes the grid to
        /// its item count, or to a fixed large count for Inventory, then adjusts the scrollbars.
        /// </summary>
        void GridCleanupTick(WindowBase sender, UIEventArgs eventArgs)
        {
            int funds = Responder.Instance.BuyModel.AvailableFunds;
            UpdateGridItemTint(funds);

            if (mbFilter && mCatalogGrid.Count == 0)
            {
                SetCustomContentFilter(false);
            }
            else
            {
                UpdateFilterButtonState();
                int maxCount = mCurrCatalogType == CatalogType.Inventory ? 0x7ffffffe : mCatalogGrid.Count;
                ResizeCatalogGrid(mCatalogGrid, maxCount);
                AdjustForGridScrollbars();
            }

            Tick -= GridCleanupTick;
        }
    }
}
