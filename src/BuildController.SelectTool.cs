/*
 * Switches the build-mode catalog and the active user tool when a tool or category is picked, and
 * handles clicks on catalog cells. SelectTool works out a category filter from the current item
 * and tool state. It reloads the product or preset list only when the product type or filter has
 * changed, repopulates the grid, and then decides which product to pass to SelectBuildProduct.
 * SelectTool and the product and preset paths of OnCatalogGridSelect finish in SetupToolMode,
 * which sends the drawing mode, button highlights and brush settings for the current state. The
 * fields ending in AssociatedWithCatalog record what the grid currently shows, so later refreshes
 * and cell clicks reuse that tool, tool state, product type and filter.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using BuildBuyProductType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType;
using ToolInputID = Sims3.SimIFace.UserToolUtils.ToolInputID;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        /// <summary>
        /// Takes the requested tool, the grid pair to show, a product type and a starting index.
        /// With productType None, all catalog work is skipped and only the generic-tool, mode and
        /// grid-binding steps run. The filter and the tool id may be rewritten below before use. On
        /// return, mCatalogProduct, mCatalogFilter and the current-grid fields hold the values
        /// chosen here.
        /// </summary>
        private void SelectTool(ToolMessageID toolID, ExpandableCatalogGrid expandableCatalogGrid, ItemGrid catalogGrid,
                                BuildBuyProductType productType, int productIndex)
        {
            // Starting from the stored filter means that tools with no filter assignment below
            // keep whatever filter the catalog already had: Sledgehammer, EyeDropper, Collections
            // and the sculpt and water brushes. For those tools the reload test sees no filter
            // change.
            uint catFilter = mCatalogFilter;
            bool updateCatalog = false;
            if (productType != BuildBuyProductType.None)
            {
                // Room flags are reset to all bits whenever a product type is given. Only the
                // rabbit hole and pool object branches narrow them again.
                mRoomCategoryFlags = uint.MaxValue;
                bool isPresetIndex = false;
                switch (toolID)
                {
                    case ToolMessageID.Wallpaper:
                        // Painting in the pool item state lifts the pattern filter to all bits, so
                        // the whole wallpaper set is listed instead of one pattern type.
                        if ((mItemState == ItemState.Pool) && (mToolState == ToolState.Paint))
                        {
                            catFilter = uint.MaxValue;
                        }
                        else
                        {
                            catFilter = (uint)mWallPatternType;
                        }
                        // Patterns are loaded as presets, so the reload below goes through
                        // GetPresetList and leaves both product lists null.
                        isPresetIndex = true;
                        SelectWallCreateTab(mWallPatternType, false);
                        break;
                    case ToolMessageID.FloorPattern:
                        if ((mItemState == ItemState.Pool) && (mToolState == ToolState.Paint))
                        {
                            catFilter = uint.MaxValue;
                        }
                        else
                        {
                            catFilter = (uint)mFloorPatternType;
                        }
                        isPresetIndex = true;
                        SelectFloorCreateTab(mFloorPatternType, false);
                        break;
                    case ToolMessageID.DeckFoundation:
                        // Decks filter by the current deck type and rely on the reload test alone
                        // to decide whether the grid is repopulated.
                        catFilter = (uint)mDeckType;
                        break;
                    case ToolMessageID.Fence:
                        // Fences filter by the fence create type and refresh the create buttons to
                        // match it.
                        catFilter = (uint)mFenceCreateType;
                        UpdateFenceCreateButtonState();
                        break;
                    case ToolMessageID.Roof:
                    case ToolMessageID.AutoRoof:
                        catFilter = (uint)mRoofType;
                        // Roof tools always repopulate the grid, even when the reload test below
                        // finds the product type and filter unchanged.
                        updateCatalog = true;
                        break;
                    case ToolMessageID.Object:
                    case ToolMessageID.ObjDesignMode:
                    case ToolMessageID.Fireplace:
                        // Object, Fireplace and design-mode requests share one branch. The tool id
                        // that later drives the catalog defaults to Object and becomes Fireplace
                        // only when the construction filter is the fireplace category.
                        ToolMessageID tempToolID = ToolMessageID.Object;

                        if (mItemState == ItemState.Construction)
                        {
                            catFilter = (uint)mConstructionFilter;
                            if (mConstructionFilter == BuildBuyProduct.eBuildCategory.Fireplaces)
                                tempToolID = ToolMessageID.Fireplace;
                            SelectConstructionTabSelect(mConstructionFilter, false);
                        }
                        else if (mItemState == ItemState.Gardening)
                        {
                            catFilter = (uint)mGardeningFilter;
                            SelectGardeningTab(mGardeningFilter, false);
                        }
                        else if (mItemState == ItemState.Fence && mFenceCreateType == FenceCreateType.Gates)
                        {
                            catFilter = (uint)mConstructionFilter;
                            UpdateFenceCreateButtonState();
                        }
                        else if (mItemState == ItemState.RabbitHole)
                        {
                            catFilter = (uint)mCommunityFilter;
                            // The community filter is compared with one fixed value to pick the
                            // room flags: that value allows every room category, and any other
                            // filter keeps a single fixed flag.
                            if ((int)mCommunityFilter == 0x20000000)
                            {
                                mRoomCategoryFlags = 0xffffffff;
                            }
                            else
                            {
                                mRoomCategoryFlags = 0x200;
                            }
                            SelectGenericTabSelect(mCommunityFilter, false);
                        }
                        else if (mItemState == ItemState.PoolObjects)
                        {
                            // Pool objects get one of two fixed filters depending on whether the
                            // lot is a resort. Their room flags depend on whether the mode was
                            // entered through the fountain path.
                            if (mBuildModel.IsResort(sLotId))
                            {
                                catFilter = 0xefffffff;
                            }
                            else
                            {
                                catFilter = 0xcfffffff;
                            }
                            mRoomCategoryFlags = mbEnteredThroughFountain ? 0x1000u : 0x800u;
                        }
                        else if (mItemState == ItemState.Elevators || mItemState == ItemState.TubeElevator)
                        {
                            catFilter = 0x10000;
                        }
                        else if (mItemState == ItemState.SpiralStairscase)
                        {
                            catFilter = 0x20000;
                            // Spiral stairs use a fixed filter and also switch the stair tab to
                            // the current stair type.
                            SelectStairCreateTab(mStairType);
                        }
                        // Design mode keeps its own id, so the catalog stays tied to it. The other
                        // two requests are replaced by the Object or Fireplace id chosen above.
                        if (toolID == ToolMessageID.ObjDesignMode)
                        {
                            break;
                        }
                        toolID = tempToolID;
                        break;
                    case ToolMessageID.PaintBrush:
                        updateCatalog = true;
                        // The terrain paint brush filters by terrain type and always repopulates.
                        catFilter = (uint)mTerrainTypeFilter;
                        break;
                    case ToolMessageID.SculptBrush:
                    // Sculpt and water brushes repopulate the grid while keeping the previous
                    // filter.
                    case ToolMessageID.WaterBrush:
                        updateCatalog = true;
                        break;
                    case ToolMessageID.HalfWall:
                        // Half walls and any tool without its own case clear the filter to zero.
                        catFilter = 0;
                        break;
                    case ToolMessageID.ModularStairs:
                        catFilter = 0;
                        SelectStairCreateTab(mStairType);
                        break;
                    case ToolMessageID.Collections:
                        isPresetIndex = true;
                        // Both product fields are set to SlotPreset here. When productType is also
                        // SlotPreset, the outer reload test then passes only if the filter
                        // changed.
                        mCatalogProduct = BuildBuyProductType.SlotPreset;
                        mCurrentCatalogProduct = BuildBuyProductType.SlotPreset;
                        break;
                    // Sledgehammer and EyeDropper leave the filter unchanged and do not force a
                    // repopulate.
                    case ToolMessageID.Sledgehammer:
                    case ToolMessageID.EyeDropper:
                        break;
                    default:
                        catFilter = 0;
                        break;
                }
                // Lists are rebuilt only when the product type or filter differs from the last
                // call. The inner test compares against mCurrentCatalogProduct and always passes
                // for SlotPreset. Example: moving from wallpaper filter 2 to filter 3 with the
                // same product type fails the type comparison but passes the filter comparison, so
                // the preset list is rebuilt.
                if (mCatalogProduct != productType || catFilter != mCatalogFilter)
                {
                    if (mCurrentCatalogProduct != productType || productType == BuildBuyProductType.SlotPreset ||
                        catFilter != mCatalogFilter)
                    {
                        // The loaded tool and product type are recorded as current so that the
                        // next call can compare against them.
                        mCurrentCatalogTool = toolID;
                        mCurrentCatalogProduct = productType;
                        if (isPresetIndex)
                        {
                            // After a reload only one of the two list kinds is kept. The null list
                            // tells the selection code further down whether to pick a product or a
                            // preset.
                            mPresetList = GetPresetList(toolID, productType, catFilter);
                            mProductList = null;
                            mUnfilteredProductList = null;
                        }
                        else
                        {
                            mProductList = GetProductList(toolID, productType, catFilter);
                            // A copy of the full product list is kept; the ground-cover erase
                            // branch reads from this copy instead of mProductList.
                            mUnfilteredProductList = new List<object>(mProductList);
                            mPresetList = null;
                        }
                        // Any reload forces the grid to be repopulated.
                        updateCatalog = true;
                    }
                }
                // Switching into the curved pool tool from another tool forces a repopulate and
                // marks the catalog stale, even if the lists were not rebuilt.
                if (toolID != mToolID && toolID == ToolMessageID.CurvedPool)
                {
                    updateCatalog = true;
                    mCatalogNeedsARefresh = true;
                }
            }
            bool genericToolState = false;
            // Generic tool states bypass the catalog: productType is cleared, the tool id is
            // applied at once and the product is chosen here. The repopulate and restore steps
            // below are then skipped.
            if (IsGenericToolState(mToolState))
            {
                genericToolState = true;
                mToolID = toolID;
                productType = BuildBuyProductType.None;
                if (mToolState == ToolState.PoolTool)
                {
                    // The pool tool requests object products under one of two fixed filters chosen
                    // by the fountain flag, then selects the first entry. A null or empty result
                    // sends no selection.
                    List<object> productList = GetProductList(mToolID, BuildBuyProductType.Object,
                                                              (uint)
                                                              (mbEnteredThroughFountain
                                                                   ? 6
                                                                   : 3));
                    if ((productList != null) && (productList.Count > 0))
                    {
                        SelectBuildProduct((uint)mToolID, productList[0] as BuildBuyProduct);
                    }
                }
                else
                {
                    SelectBuildProduct((uint)mToolID, null);
                }
            }
            // A restore is needed whenever a non-generic tool differs from the active one.
            // PopulateCatalog can also request one through its return value.
            bool restoreProduct = ((toolID != mToolID) && !genericToolState);
            if (updateCatalog && !genericToolState)
            {
                // After a repopulate, the tool, tool state, product type and filter are recorded.
                // OnCatalogGridSelect and the stale-refresh branch read these values instead of
                // the arguments of a later call.
                mbForceResizeCatalogGrid = true;
                restoreProduct |= PopulateCatalog(catalogGrid, productType, catFilter);
                mToolAssociatedWithCatalog = toolID;
                mToolStateAssociatedWithCatalog = mToolState;
                mProductTypeAssociatedWithCatalog = productType;
                mCategoryAssociatedWithCatalog = catFilter;
            }
            else if (mCatalogNeedsARefresh && catalogGrid != null && catalogGrid == mCurrCatalogGrid)
            {
                restoreProduct |= PopulateCatalog(catalogGrid, mProductTypeAssociatedWithCatalog, mCategoryAssociatedWithCatalog);
            }
            if (restoreProduct)
            {
                // Ground cover painting and erasing choose an entry in mProductList offset by the
                // brush shape, rather than using the grid index directly.
                if (((mToolState == ToolState.Paint) || (mToolState == ToolState.Erase)) &&
                    (mItemState == ItemState.GroundCover))
                {
                    if ((mProductList != null) && (mProductList.Count > 0))
                    {
                        BuildBuyProduct buildBuyProduct = null;
                        int groundCoverProductIndex = 0;
                        // With no grid, the search starts from product 0.
                        if (catalogGrid == null)
                        {
                            groundCoverProductIndex = 0;
                        }
                        else if (catalogGrid.SelectedItem == -1)
                        {
                            groundCoverProductIndex = 0;
                            catalogGrid.SelectedItem = 0;
                            // The stored product-list index is halved to find the grid cell to
                            // reselect, falling back to cell 0 when the grid is too short.
                            // Example: a stored index of 10 gives cell 5 if the grid holds at
                            // least six items.
                            int midpoint = mLastGroundCoverProductIndex / 2;
                            if (catalogGrid.Items.Count > midpoint)
                            {
                                groundCoverProductIndex = midpoint;
                                catalogGrid.SelectedItem = midpoint;
                            }
                            if (catalogGrid.Items.Count != 0)
                            {
                                ItemGridCellItem itemGridCellItem = catalogGrid.Items[groundCoverProductIndex];
                                buildBuyProduct = (itemGridCellItem.mTag as BuildBuyProduct);
                            }
                        }
                        else
                        {
                            groundCoverProductIndex = catalogGrid.SelectedItem;
                            ItemGridCellItem itemGridCellItem2 = catalogGrid.Items[groundCoverProductIndex];
                            buildBuyProduct = (itemGridCellItem2.mTag as BuildBuyProduct);
                        }
                        // The chosen product's position in mProductList, plus one for the square
                        // brush, is the entry actually selected. Example: a product found at index
                        // 4 with the square brush on selects index 5; with no product found, the
                        // start is 0.
                        int lotPaintProductIndex = 0;
                        if (buildBuyProduct != null)
                        {
                            lotPaintProductIndex = mProductList.IndexOf(buildBuyProduct);
                        }
                        lotPaintProductIndex += (mSquareBrush ? 1 : 0);
                        BuildBuyProduct productToSelect = mProductList[lotPaintProductIndex] as BuildBuyProduct;
                        SelectBuildProduct((uint)mToolAssociatedWithCatalog, productToSelect);
                        mToolID = mToolAssociatedWithCatalog;
                    }
                    else if ((mUnfilteredProductList.Count >= 2) && (mToolState == ToolState.Erase))
                    {
                        int lotPaintProductIndex2 = mSquareBrush ? 1 : 0;
                        BuildBuyProduct productToSelect2 = mUnfilteredProductList[lotPaintProductIndex2] as BuildBuyProduct;
                        SelectBuildProduct((uint)mToolAssociatedWithCatalog, productToSelect2);
                        mToolID = mToolAssociatedWithCatalog;
                    }
                    else
                    {
                        // Otherwise a fixed tool id is selected with no product, and the tool id
                        // falls back to Object.
                        SelectBuildProduct(4u, null);
                        mToolID = ToolMessageID.Object;
                    }
                }
                else if (productType == BuildBuyProductType.Roof)
                {
                    // The roof grid selection is cleared first. It is set back to the row of the
                    // last auto-roof product only if that exact object is still in the list.
                    mRoofCatalogGrid.Grid.SelectedItem = -1;
                    BuildBuyProduct productToSelect3 = null;
                    BuildBuyProduct product = null;
                    if (mAutoRoofProduct != null)
                    {
                        for (int i = 0; i < mProductList.Count; i++)
                        {
                            product = (mProductList[i] as BuildBuyProduct);
                            if (product == mAutoRoofProduct)
                            {
                                mRoofCatalogGrid.Grid.SelectedItem = i;
                                productToSelect3 = product;
                                break;
                            }
                        }
                    }
                    // With auto roof enabled, only the grid highlight is restored and no product
                    // is sent. With it off and the saved product not found, the product at
                    // productIndex is used, provided the index is in range.
                    if (!mbAutoRoofEnabled)
                    {
                        if (productToSelect3 == null)
                        {
                            product = ((mProductList != null) && (mProductList.Count > 0) && (productIndex >= 0) &&
                                       (productIndex < mProductList.Count))
                                          ? (mProductList[productIndex] as BuildBuyProduct)
                                          : null;
                            if ((product != null) && (catalogGrid != null))
                            {
                                int origProductIndex = productIndex;
                                // Hidden products are skipped forward. The loop stops at the first
                                // visible entry, at an entry that is not a BuildBuyProduct
                                // (leaving product null), or at the end of the list (leaving the
                                // last hidden one). The grid keeps the requested index
                                // highlighted. Example: with entries 2 and 3 hidden and 4 visible,
                                // product 4 is sent while cell 2 stays highlighted.
                                if (!product.ShowInCatalog)
                                {
                                    while (++productIndex < mProductList.Count)
                                    {
                                        product = mProductList[productIndex] as BuildBuyProduct;
                                        if (product != null)
                                        {
                                            if (product.ShowInCatalog)
                                            {
                                                break;
                                            }
                                            continue;
                                        }
                                        break;
                                    }
                                }
                                catalogGrid.SelectedItem = origProductIndex;
                                productToSelect3 = product;
                            }
                        }
                        if (productToSelect3 != null)
                        {
                            // This block runs only while auto roof is disabled, so the expression
                            // below evaluates to false and both auto-roof buttons are left
                            // disabled.
                            mAutoRoofProduct = productToSelect3;
                            mAutoRoofOffButton.Enabled = !mAutoRoofProduct.IsPagodaRoof && mbAutoRoofEnabled;
                            mAutoRoofOnButton.Enabled = mAutoRoofOffButton.Enabled;
                            SelectBuildProduct((uint)mToolAssociatedWithCatalog, productToSelect3);
                        }
                    }
                    // The tool id follows the recorded catalog tool whether or not a roof product
                    // was sent.
                    mToolID = mToolAssociatedWithCatalog;
                }
                else if (productType == BuildBuyProductType.StairRailing)
                {
                    // Stair railings only adopt the recorded catalog tool; no product is sent.
                    mToolID = mToolAssociatedWithCatalog;
                }
                else if (!genericToolState)
                {
                    // Choosing a product moves the hand tool into object placement.
                    if (mToolState == ToolState.Hand)
                    {
                        mToolState = ToolState.Object;
                    }
                    // The same productIndex indexes whichever of the product or preset list is
                    // loaded; a null or empty list yields null for that kind.
                    BuildBuyProduct product2 = ((mProductList != null) && (mProductList.Count > 0))
                                                   ? (mProductList[productIndex] as BuildBuyProduct)
                                                   : null;
                    BuildBuyPreset productPreset = ((mPresetList != null) && (mPresetList.Count > 0))
                                                       ? (mPresetList[productIndex] as BuildBuyPreset)
                                                       : null;
                    if (catalogGrid != null)
                    {
                        if (product2 != null)
                        {
                            int origProductIndex2 = productIndex;
                            // This is the same forward skip over hidden entries as in the roof
                            // branch. The highlighted cell stays at the requested index while
                            // productIndex moves on to the visible entry, and the bound is checked
                            // before each advance.
                            if (!product2.ShowInCatalog)
                            {
                                while (productIndex + 1 < mProductList.Count)
                                {
                                    product2 = (mProductList[++productIndex] as BuildBuyProduct);
                                    if (product2 != null)
                                    {
                                        if (product2.ShowInCatalog)
                                        {
                                            break;
                                        }
                                        continue;
                                    }
                                    break;
                                }
                            }
                            catalogGrid.SelectedItem = origProductIndex2;
                            mDeleteItemFromCollectionButton.Enabled = true;
                        }
                        if (productPreset != null)
                        {
                            int origProductIndex3 = productIndex;
                            // For presets, visibility is read from the wrapped product. The scan
                            // continues from productIndex as the product scan above left it.
                            if (!productPreset.Product.ShowInCatalog)
                            {
                                while (++productIndex < mPresetList.Count)
                                {
                                    productPreset = (mPresetList[productIndex] as BuildBuyPreset);
                                    if (productPreset != null)
                                    {
                                        if (productPreset.Product.ShowInCatalog)
                                        {
                                            break;
                                        }
                                        continue;
                                    }
                                    break;
                                }
                            }
                            catalogGrid.SelectedItem = origProductIndex3;
                            mDeleteItemFromCollectionButton.Enabled = true;
                        }
                    }
                    // With an Unknown catalog tool nothing is sent to the build model; otherwise a
                    // preset takes priority over a product.
                    if (mToolAssociatedWithCatalog != ToolMessageID.Unknown)
                    {
                        if (productPreset != null)
                        {
                            mBuildModel.SelectBuildPreset((uint)mToolAssociatedWithCatalog, productPreset);
                        }
                        else
                        {
                            SelectBuildProduct((uint)mToolAssociatedWithCatalog, product2);
                        }
                    }
                    // The tool id ends up equal to the catalog tool, which a later cell click
                    // reuses.
                    mToolID = mToolAssociatedWithCatalog;
                }
            }
            // This runs on every path, including productType None, so the mode and button
            // highlights match the final tool and item state.
            SetupToolMode();
            // The handler is detached and the old grid collapsed before the fields are
            // overwritten, so the previously shown grid stops reporting expansion changes. This
            // step is skipped only for a Collections call with no product type on the same grid.
            if (mCurrExpandableCatalogGrid != expandableCatalogGrid || toolID != ToolMessageID.Collections ||
                productType != BuildBuyProductType.None)
            {
                if (mCurrExpandableCatalogGrid != null)
                {
                    mCurrExpandableCatalogGrid.ExpandChanged -= OnCatalogExpandChanged;
                    mCurrExpandableCatalogGrid.Expanded = false;
                }
            }
            // These stored values are what the next call compares against when deciding whether to
            // reload.
            mCatalogProduct = productType;
            mCatalogFilter = catFilter;
            mCurrCatalogGrid = catalogGrid;
            mCurrExpandableCatalogGrid = expandableCatalogGrid;
            // The grid field was just assigned, so here only the tool id and product type decide
            // whether the handler is attached and the grid collapsed.
            if (mCurrExpandableCatalogGrid != expandableCatalogGrid || toolID != ToolMessageID.Collections ||
                productType != BuildBuyProductType.None)
            {
                if (mCurrExpandableCatalogGrid != null)
                {
                    mCurrExpandableCatalogGrid.ExpandChanged += OnCatalogExpandChanged;
                    mCurrExpandableCatalogGrid.Expanded = false;
                }
            }
            // The preview height is recomputed after the new grid has been bound.
            UpdateCatalogPreviewHeight();
        }

        /// <summary>
        /// Derives a user tool mode from the item state and its matching sub-state, highlights the
        /// button for that sub-mode and sends the mode to the engine. When no case applies, the
        /// mode stays at uint.MaxValue and nothing is sent, leaving the engine's current mode in
        /// place. It also updates the stair controls and resends terrain brush settings.
        /// </summary>
        private void SetupToolMode()
        {
            uint osMode = uint.MaxValue;
            // Foundations join the wall cases only in Paint state.
            if ((mItemState == ItemState.Wall) || (mItemState == ItemState.WallPaint) ||
                ((mItemState == ItemState.Foundation) && (mToolState == ToolState.Paint)))
            {
                switch (mToolState)
                {
                    case ToolState.Paint:
                        // In paint state the create buttons are null-checked and cleared. The
                        // paint buttons are not null-checked, so they must exist whenever the
                        // panel or room paint state is active.
                        if (mWallCreateWallButton != null)
                        {
                            mWallCreateWallButton.Selected = false;
                        }
                        if (mWallCreateRoomButton != null)
                        {
                            mWallCreateRoomButton.Selected = false;
                        }
                        if (mWallCreateDiagonalRoomButton != null)
                        {
                            mWallCreateDiagonalRoomButton.Selected = false;
                        }
                        switch (mWallPaintToolState)
                        {
                            case WallToolState.Panel:
                                mWallPaintPanelButton.Selected = true;
                                osMode = 0;
                                break;
                            case WallToolState.Room:
                                mWallPaintRoomButton.Selected = true;
                                osMode = 2;
                                break;
                            default:
                                break;
                        }
                        break;
                    case ToolState.WallTool:
                        // Panel, Wall and HalfWall share one mode value, while Room and Diagonal
                        // each get their own. The create buttons here are not null-checked.
                        switch (mWallToolState)
                        {
                            case WallToolState.Panel:
                            case WallToolState.Wall:
                                mWallCreateWallButton.Selected = true;
                                osMode = 0;
                                break;
                            case WallToolState.Room:
                                mWallCreateRoomButton.Selected = true;
                                osMode = 2;
                                break;
                            case WallToolState.Diagonal:
                                mWallCreateDiagonalRoomButton.Selected = true;
                                osMode = 3;
                                break;
                            case WallToolState.HalfWall:
                                mWallCreateHalfWallButton.Selected = true;
                                osMode = 0;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (mItemState == ItemState.Floor)
            {
                // Floors set a mode only in Create state; other tool states leave the engine mode
                // unchanged.
                switch (mToolState)
                {
                    case ToolState.Create:
                        switch (mFloorToolState)
                        {
                            case FloorToolState.Tile:
                                mFloorPaintTileButton.Selected = true;
                                osMode = 0;
                                break;
                            case FloorToolState.Fill:
                                mFloorPaintFillButton.Selected = true;
                                osMode = 2;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (mItemState == ItemState.GroundCover)
            {
                // Ground cover paint and erase each map to one mode without touching any button.
                switch (mToolState)
                {
                    case ToolState.Paint:
                        osMode = 0;
                        break;
                    case ToolState.Erase:
                        osMode = 1;
                        break;
                    default:
                        break;
                }
            }
            else if (mItemState == ItemState.Fence)
            {
                switch (mFenceToolState)
                {
                    case WallToolState.Panel:
                    case WallToolState.Wall:
                        mFenceCatalogCreateWallButton.Selected = true;
                        osMode = 0;
                        break;
                    case WallToolState.Room:
                        mFenceCatalogCreateRoomButton.Selected = true;
                        osMode = 2;
                        break;
                    default:
                        break;
                }
            }
            else if (mItemState == ItemState.Stairs)
            {
                // For straight stairs, the slider value and the railing radio state are sent to
                // the tool before the controls are enabled, so the tool starts in step with the
                // panel. The railing flag is sent as 1 or 0 in the last argument.
                if (mStairWidthSlider != null)
                {
                    UserToolUtils.ToolInputGeneric(ToolInputID.ModularStairsSlider, (float)mStairWidthSlider.Value, 0f);
                    mStairWidthSlider.Enabled = true;
                }
                if (mAutoRailingsOnRadioButton != null)
                {
                    UserToolUtils.ToolInputGeneric(ToolInputID.ModularStairsRailing, 0f, 0f, mAutoRailingsOnRadioButton.Selected ? 1 : 0);
                    mAutoRailingsOnRadioButton.Enabled = true;
                }
                if (mAutoRailingsOffRadioButton != null)
                {
                    mAutoRailingsOffRadioButton.Enabled = true;
                }

                // Labels get one fixed colour while the controls are enabled; the spiral branch
                // below uses a different fixed colour for the disabled look.
                if(mStairWidthText != null)
                {
                    mStairWidthText.TextColor = new Sims3.SimIFace.Color(0xFF0A2366);
                }

                if (mAutoRailingText != null)
                {
                    mAutoRailingText.TextColor = new Sims3.SimIFace.Color(0xFF0A2366);
                }

                if (mStairWidthNumeric != null)
                {
                    mStairWidthNumeric.TextColor = new Sims3.SimIFace.Color(0xFF0A2366);
                }

                if (mAutoRailingOnText != null)
                {
                    mAutoRailingOnText.TextColor = new Sims3.SimIFace.Color(0xFF0A2366);
                }

                if (mAutoRailingOffText != null)
                {
                    mAutoRailingOffText.TextColor = new Sims3.SimIFace.Color(0xFF0A2366);
                }
            }
            else if (mItemState == ItemState.SpiralStairscase)
            {
                // Spiral stairs disable the width and railing controls and set no tool mode.
                if (mStairWidthSlider != null)
                {
                    mStairWidthSlider.Enabled = false;
                }
                if (mAutoRailingsOnRadioButton != null)
                {
                    mAutoRailingsOnRadioButton.Enabled = false;
                }
                if (mAutoRailingsOffRadioButton != null)
                {
                    mAutoRailingsOffRadioButton.Enabled = false;
                }

                if (mStairWidthText != null)
                {
                    mStairWidthText.TextColor = new Sims3.SimIFace.Color(0xFF999999);
                }

                if (mAutoRailingText != null)
                {
                    mAutoRailingText.TextColor = new Sims3.SimIFace.Color(0xFF999999);
                }

                if (mStairWidthNumeric != null)
                {
                    mStairWidthNumeric.TextColor = new Sims3.SimIFace.Color(0xFF999999);
                }

                if (mAutoRailingOnText != null)
                {
                    mAutoRailingOnText.TextColor = new Sims3.SimIFace.Color(0xFF999999);
                }

                if (mAutoRailingOffText != null)
                {
                    mAutoRailingOffText.TextColor = new Sims3.SimIFace.Color(0xFF999999);
                }
            }
            else if (mItemState == ItemState.Basement)
            {
                // The basement mode is the numeric value of mBasementType.
                osMode = (uint)mBasementType;
            }
            else if (mItemState == ItemState.HalfWall)
            {
                osMode = 0;
            }
            else if (mItemState == ItemState.CurvedPoolAdjustable)
            {
                // The adjustable curved pool reselects its active product under a fixed tool id
                // and refreshes its dimensions each time the mode is set up in curved-pool state.
                if (mToolState == ToolState.CurvedPool)
                {
                    SelectBuildProduct(31u, mActivePoolCurvedAdjustableProduct);
                    UpdateCurvedPoolDimensions();
                }
            }
            // The MaxValue sentinel means no case chose a mode, so the engine is not called.
            if (osMode != uint.MaxValue)
            {
                UserToolUtils.SetUserToolMode(osMode);
            }
            // Brush radius and softness are resent for any of these tool states regardless of item
            // state, so wall or floor painting sends them too.
            if (((mToolState == ToolState.Raise) || (mToolState == ToolState.Lower)) ||
                (((mToolState == ToolState.Water) || (mToolState == ToolState.Smoothen)) ||
                 ((mToolState == ToolState.Paint) || (mToolState == ToolState.Erase))))
            {
                UserToolUtils.ToolInputGeneric(ToolInputID.EditTerrainRadiusSlider, mTerrainBrushRadius, 0f);
                UserToolUtils.ToolInputGeneric(ToolInputID.EditTerrainFalloffSlider, mTerrainBrushSoftness, 0f);
            }
        }

        /// <summary>
        /// Handles a click on a catalog cell. The cell's tag decides the path: a preset, a product,
        /// or anything else, which is treated as a store item. A disabled cell never changes the
        /// selection.
        /// </summary>
        private void OnCatalogGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // A disabled cell only explains itself: when the product, or a preset's product, has
            // room flags sharing any bit with the exclusion mask, a tooltip appears at the cell's
            // top-left screen point. Either way, the click ends here.
            if (!itemClicked.mWin.Enabled)
            {
                BuildBuyProduct buildBuyProduct = itemClicked.mTag as BuildBuyProduct;
                BuildBuyPreset buildBuyProductPreset = itemClicked.mTag as BuildBuyPreset;
                if (buildBuyProductPreset != null)
                {
                    buildBuyProduct = buildBuyProductPreset.Product;
                }
                if (buildBuyProduct != null && (buildBuyProduct.RoomTypeFlags & mRoomCategoryFlagsToExclude) != 0u)
                {
                    Responder.Instance.HudModel.ShowGreyedOutTooltip(
                        "Ui/Caption/BuildBuy:CommercialInResidentialWarning",
                        itemClicked.mWin.WindowToScreen(new Vector2(0f, 0f)));
                }
                return;
            }
            Audio.StartSound("ui_tertiary_button");
            // The sound and the compositor change happen before the column check below, which can
            // return without selecting anything.
            BBCompositorManager.Instance.CompositorEnabled = false;
            // A click while a generic tool is active returns to the tool and state recorded when
            // the catalog was last populated.
            if (IsGenericToolState(mToolState))
            {
                mToolState = mToolStateAssociatedWithCatalog;
                mToolID = mToolAssociatedWithCatalog;
            }
            if (itemClicked.mTag is BuildBuyPreset)
            {
                BuildBuyPreset preset = (BuildBuyPreset)itemClicked.mTag;
                mBuildModel.SelectBuildPreset((uint)mToolAssociatedWithCatalog, preset);

                // Non-left clicks on a preset also open the preview and set its cost; a left click
                // only selects.
                if (itemClicked.mButton != MouseKeys.kMouseLeft)
                {
                    mCatalogPreviewController.OnNonObjectCatalogItemSelected(preset, mItemState);
                    mCatalogPreviewController.ObjectCost = (int)preset.Product.Price;
                }
            }
            else if (itemClicked.mTag is BuildBuyProduct)
            {
                BuildBuyProduct product = (BuildBuyProduct)itemClicked.mTag;
                // In ground-cover paint, the clicked product's list index is saved unshifted for
                // later reselection by SelectTool, then shifted by one for the square brush.
                // Example: index 6 saves 6 and selects entry 7 when the square brush is on.
                if ((mItemState == ItemState.GroundCover) && (mToolState == ToolState.Paint))
                {
                    int lotPaintProductIndex = mProductList.IndexOf(product);
                    mLastGroundCoverProductIndex = lotPaintProductIndex;
                    lotPaintProductIndex += mSquareBrush ? 1 : 0;
                    product = mProductList[lotPaintProductIndex] as BuildBuyProduct;
                }

                if (mItemState == ItemState.Roof && mToolState == ToolState.Object)
                {
                    mAutoRoofProduct = product;
                    UpdateAutoRoofButtons();
                    // Switching between Roof and AutoRoof applies only when the catalog tool is
                    // already one of them. AutoRoof requires auto roof to be active, enabled and
                    // to have its on button enabled, which is the same test passed to
                    // SetAutoroofActive.
                    if ((mToolAssociatedWithCatalog == ToolMessageID.AutoRoof) ||
                        (mToolAssociatedWithCatalog == ToolMessageID.Roof))
                    {
                        if (mbAutoRoofActive && mbAutoRoofEnabled && mAutoRoofOnButton.Enabled)
                        {
                            mToolAssociatedWithCatalog = ToolMessageID.AutoRoof;
                        }
                        else
                        {
                            mToolAssociatedWithCatalog = ToolMessageID.Roof;
                        }
                    }
                    mBuildModel.SetAutoroofActive((mbAutoRoofActive && mbAutoRoofEnabled) && mAutoRoofOnButton.Enabled, mAutoRoofProduct);
                    UpdatePagodaSlider();
                }
                else if (mItemState == ItemState.Construction && mColumnSizeSlider != null && mConstructionFilter == BuildBuyProduct.eBuildCategory.Columns)
                {
                    // Columns are matched by level count taken from the slider. If the clicked
                    // column has a different count, the matching product from its set is used;
                    // when none exists, the click is dropped with no product selected.
                    uint numLevels = (uint)mColumnSizeSlider.Value;
                    if (product != null && mColumnSizeSlider != null && product.NumLevels != numLevels)
                    {
                        BuildBuyProduct alternateProduct = GetColummOfSizeFromProductSet(product, numLevels);
                        if (alternateProduct == null)
                            return;
                        else
                            product = alternateProduct;
                    }
                }
                // The product, possibly replaced by the ground-cover or column step above, is sent
                // under the recorded catalog tool.
                SelectBuildProduct((uint)mToolAssociatedWithCatalog, product);

                // The preview opens for non-left clicks except under the Object and Fireplace
                // tools, while the cost is updated on every product click, with the price
                // truncated to an int.
                if (itemClicked.mButton != MouseKeys.kMouseLeft && mToolID != ToolMessageID.Object && mToolID != ToolMessageID.Fireplace)
                {
                    mCatalogPreviewController.OnNonObjectCatalogItemSelected(product, mItemState);
                }
                mCatalogPreviewController.ObjectCost = (int)product.Price;
            }
            else
            {
                IFeaturedStoreItem featuredStoreItem = itemClicked.mTag as IFeaturedStoreItem;
                // Preview visibility is read before switching to the hand tool and, if it was
                // shown, set back to shown after the store item is loaded. Store items return
                // before the button reset below.
                bool previewVisible = mCatalogPreviewController.Visible;
                SetToolState(ToolState.Hand);
                if (mCatalogPreviewController != null)
                {
                    mCatalogPreviewController.ClearTargetPreset();
                    mCatalogPreviewController.OnSetStoreItem(featuredStoreItem, itemClicked.mWin);
                    mCatalogPreviewController.ProductChangeInProgress = false;
                    if (previewVisible)
                    {
                        mCatalogPreviewController.Visible = true;
                    }
                }
                return;
            }

            // A product or preset selection clears the hand, eyedropper, sell and design buttons
            // and enables deleting from a collection. The tool mode is then reapplied for the new
            // state.
            mCatalogHandToolButton.Selected = false;
            mCatalogEyeDropperToolButton.Selected = false;
            mCatalogPuckSellButton.Selected = false;
            mCatalogDesignToolButton.Selected = false;
            mDeleteItemFromCollectionButton.Enabled = true;
            SetupToolMode();
        }
    }
}
