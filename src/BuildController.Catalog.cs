using System;
using System.Collections.Generic;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.UI
{
	public partial class BuildController : Window, ITooltippable
	{
		/// <summary>
		/// Product-type ids compared with a BuildBuyProductType cast to uint in PopulateCatalog,
		/// GetProductList and GetColummOfSizeFromProductSet; kColumnBuildCategory is compared with
		/// the construction filter in UpdateGridItemTint.
		/// </summary>
		private const uint kBuildCategoryProductType = 4u;
		private const uint kTerrainPaintProductType = 18u;
		private const uint kFireplaceProductType = 19u;
		private const uint kColumnProductType = 20u;
		private const uint kCollectionProductType = 51u;
		private const uint kColumnBuildCategory = 16u;
		private const int kStoreItemContentCategory = 5;
		private const int kCatalogThumbnailSize = 1;

		/// <summary>
		/// Membership sets read through IsProductTypeIn: the first three choose a cell layout in
		/// PopulateCatalog, sAlwaysRefreshedProductTypes makes PopulateCatalog report a refresh
		/// even when nothing was rebuilt, and sUnfilteredProductTypes skips the product filter in
		/// PopulateCatalogGrid. A type can sit in several sets, as 6 does in three of them.
		/// </summary>
		private static readonly uint[] sStructureItemProductTypes = new uint[] { 0u, 15u };
		private static readonly uint[] sPatternItemProductTypes = new uint[] { 1u, 2u, 7u };
		private static readonly uint[] sGridItemProductTypes = new uint[] { 3u, 6u, 8u, 16u, 17u, kFireplaceProductType, kColumnProductType, 26u, 31u, 32u };
		private static readonly uint[] sAlwaysRefreshedProductTypes = new uint[] { 6u, 15u, kTerrainPaintProductType, 23u };
		private static readonly uint[] sUnfilteredProductTypes = new uint[] { 3u, 6u };

		private static bool IsProductTypeIn (uint[] productTypes, Sims3.SimIFace.UserToolUtils.BuildBuyProductType productType)
		{
			// Linear search on the numeric value of the enum.
			return Array.IndexOf(productTypes, (uint)productType) >= 0;
		}
		/// <summary>
		/// Chooses the catalogue source from the tool, not from the product type alone; several
		/// tools ignore productType or category. For Object, ObjDesignMode, Fireplace, Fence and
		/// ModularStairs the featured store items are fetched first and the regular products are
		/// appended, so store items lead the grid order.
		/// </summary>
		private List<object> GetProductList (ToolMessageID toolID, Sims3.SimIFace.UserToolUtils.BuildBuyProductType productType, uint category)
		{
			List<object> productList = null;
			switch (toolID)
			{
			case ToolMessageID.Wallpaper:
				productList = UserToolUtils.GetWallPatternProductListByType(category);
				break;
			case ToolMessageID.FloorPattern:
				productList = UserToolUtils.GetFloorPatternProductListByType(category);
				break;
			case ToolMessageID.DeckFoundation:
				// Both foundation deck types ignore category and merge the lists of a fixed set of
				// deck types, in that order. Orientation is 0 for Foundation and 1 for
				// DiagonalFoundation; every other deck type uses category with orientation -1.
				if (this.mDeckType == DeckType.Foundation || this.mDeckType == DeckType.DiagonalFoundation)
				{
					int orientation = (this.mDeckType == DeckType.Foundation) ? 0 : 1;
					uint[] foundationDeckTypes = new uint[] { 2u, 1u, 5u, 7u, 8u, 9u };
					productList = new List<object>();
					foreach (uint deckType in foundationDeckTypes)
					{
						productList.AddRange(UserToolUtils.GetDeckProductListByType(deckType, orientation));
					}
				}
				else
				{
					productList = UserToolUtils.GetDeckProductListByType(category, -1);
				}
				break;
			case ToolMessageID.Roof:
			case ToolMessageID.AutoRoof:
				// Only whether the roof type is diagonal matters here; productType and category
				// are not used.
				productList = UserToolUtils.GetRoofProductList(this.mRoofType == RoofType.Diagonal);
				break;
			case ToolMessageID.Object:
			case ToolMessageID.ObjDesignMode:
				// Both calls get identical arguments, including the room include and exclude
				// flags, so the store items and the regular objects are filtered alike.
				productList = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(uint.MaxValue, category, ulong.MaxValue, ulong.MaxValue, ulong.MaxValue, 0ul, this.mRoomCategoryFlags, this.mRoomCategoryFlagsToExclude, 0u);
				productList.AddRange(UserToolUtils.GetObjectProductListFiltered(uint.MaxValue, category, ulong.MaxValue, ulong.MaxValue, ulong.MaxValue, 0ul, this.mRoomCategoryFlags, this.mRoomCategoryFlagsToExclude, 0u));
				break;
			case ToolMessageID.Fireplace:
			{
				// Uses the fixed fireplace type instead of the productType argument.
				Sims3.SimIFace.UserToolUtils.BuildBuyProductType fireplaceType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)kFireplaceProductType;
				productList = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(fireplaceType);
				productList.AddRange(UserToolUtils.GetProductList(fireplaceType));
				break;
			}
			case ToolMessageID.PaintBrush:
				// A nonzero category selects terrain paints by category; zero falls back to the
				// plain product-type list.
				if (category != 0u)
				{
					productList = UserToolUtils.GetTerrainProductListByCategory(category);
				}
				else
				{
					productList = UserToolUtils.GetProductList(productType);
				}
				break;
			case ToolMessageID.Fence:
			case ToolMessageID.ModularStairs:
				productList = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(productType);
				productList.AddRange(UserToolUtils.GetProductList(productType));
				break;
			default:
				productList = UserToolUtils.GetProductList(productType);
				break;
			}
			return productList;
		}
		/// <summary>
		/// Returns null for every tool except Wallpaper, FloorPattern and Collections.
		/// RebuildCatalog treats a non-null preset list as preset mode, so a null result here moves
		/// the next rebuild into product mode.
		/// </summary>
		private List<object> GetPresetList (ToolMessageID toolID, Sims3.SimIFace.UserToolUtils.BuildBuyProductType productType, uint category)
		{
			List<object> presetList = null;
			switch (toolID)
			{
			case ToolMessageID.Wallpaper:
				presetList = UserToolUtils.GetWallPatternPresetListByType(category);
				break;
			case ToolMessageID.FloorPattern:
				presetList = UserToolUtils.GetFloorPatternPresetListByType(category);
				break;
			case ToolMessageID.Collections:
			{
				List<IBBCollectionData> collections = this.mBuildModel.CollectionInfo.CollectionData;
				// Collections yields presets only when the data is loaded, CollectionIndex is
				// below the count and the selected collection has at least one item; otherwise the
				// result stays null.
				if (collections != null && collections.Count > this.CollectionIndex && collections[this.CollectionIndex].Items.Count > 0)
				{
					presetList = UserToolUtils.GetCollectionPresetList(collections[this.CollectionIndex].CollectionId);
				}
				break;
			}
			}
			return presetList;
		}
		/// <summary>
		/// Redraws the grid only when the product type or category differs from mCatalogProduct and
		/// mCatalogFilter, or when mCatalogNeedsARefresh is set. It reports true in that case even
		/// with a null grid, and also for always-refreshed types. The grid is filled from
		/// mProductList and mPresetList, so these must be loaded before the call.
		/// </summary>
		private bool PopulateCatalog (ItemGrid catalogGrid, Sims3.SimIFace.UserToolUtils.BuildBuyProductType productType, uint category)
		{
			bool bRepopulated = false;
			if (this.mCatalogProduct != productType || category != this.mCatalogFilter || this.mCatalogNeedsARefresh)
			{
				bRepopulated = true;
				if (catalogGrid != null)
				{
					string itemLayout = null;
					uint productTypeId = (uint)productType;
					// For the build category type the passed category is replaced by the filter of
					// the current item state (Construction, Gardening or RabbitHole); other states
					// keep the argument. The replaced value is what reaches the grid context.
					if (productTypeId == kBuildCategoryProductType)
					{
						itemLayout = this.mGridItemLayout;
						if (this.mItemState == BuildController.ItemState.Construction)
						{
							category = (uint)this.mConstructionFilter;
						}
						else if (this.mItemState == BuildController.ItemState.Gardening)
						{
							category = (uint)this.mGardeningFilter;
						}
						else if (this.mItemState == BuildController.ItemState.RabbitHole)
						{
							category = (uint)this.mCommunityFilter;
						}
					}
					else if (productTypeId == kCollectionProductType)
					{
						itemLayout = "BuildCatalogPatternItem";
						// Counts the unfiltered preset and product entries together; one preset
						// and no products gives 1, which leaves the organize button disabled.
						int itemCount = 0;
						if (this.mPresetList != null)
						{
							itemCount += this.mPresetList.Count;
						}
						if (this.mProductList != null)
						{
							itemCount += this.mProductList.Count;
						}
						this.mOrganizeCollectionItemsButton.Enabled = itemCount > 1;
					}
					else if (productTypeId == kTerrainPaintProductType)
					{
						itemLayout = "BuildCatalogTerrainPaintItem";
					}
					else if (BuildController.IsProductTypeIn(sStructureItemProductTypes, productType))
					{
						itemLayout = "BuildStructureItem";
					}
					else if (BuildController.IsProductTypeIn(sPatternItemProductTypes, productType))
					{
						itemLayout = "BuildCatalogPatternItem";
					}
					else if (BuildController.IsProductTypeIn(sGridItemProductTypes, productType))
					{
						itemLayout = this.mGridItemLayout;
					}
					// Cleared before populating, so a failed or empty population does not
					// retrigger a redraw on the next call.
					this.mCatalogNeedsARefresh = false;
					// With no list, or with a product type that matched no layout, the grid is
					// emptied instead of populated.
					if ((this.mProductList != null || this.mPresetList != null) && itemLayout != null)
					{
						this.PopulateCatalogGrid(catalogGrid, itemLayout, this.mProductList, this.mPresetList, productType, category);
					}
					else
					{
						this.mDeleteItemFromCollectionButton.Enabled = false;
						catalogGrid.Clear();
					}
				}
			}
			return bRepopulated | BuildController.IsProductTypeIn(sAlwaysRefreshedProductTypes, productType);
		}
		/// <summary>
		/// Reloads the lists for the current tool while keeping the current mode: presets stay
		/// presets and products stay products. mUnfilteredProductList is a separate copy taken
		/// before mProductList is handed to the product filter. PopulateCatalog still compares
		/// against mCatalogProduct and mCatalogFilter, so the grid is redrawn only when those
		/// differ or mCatalogNeedsARefresh is set.
		/// </summary>
		private void RebuildCatalog ()
		{
			if (this.mCurrentCatalogGrid == null)
			{
				return;
			}
			if (this.mPresetList != null)
			{
				this.mPresetList = this.GetPresetList(this.mCurrentCatalogTool, this.mCurrentCatalogProduct, this.mCatalogFilter);
				this.mProductList = null;
				this.mUnfilteredProductList = null;
			}
			else
			{
				this.mProductList = this.GetProductList(this.mCurrentCatalogTool, this.mCurrentCatalogProduct, this.mCatalogFilter);
				this.mUnfilteredProductList = new List<object>(this.mProductList);
				this.mPresetList = null;
			}
			// Clears the selection before the grid is refilled, so the old index cannot point at a
			// different item.
			this.mCurrentCatalogGrid.SelectedItem = -1;
			this.PopulateCatalog(this.mCurrentCatalogGrid, this.mCurrentCatalogProduct, this.mCatalogFilter);
		}
		/// <summary>
		/// Rebuilds the grid with the grid hidden, then restores its earlier visibility. Cells are
		/// created asynchronously through AddGridItem, which receives the type and category in
		/// CatalogGridContext. The product list takes precedence over the preset list for both
		/// filtering and display.
		/// </summary>
		private void PopulateCatalogGrid (ItemGrid catalogGrid, string itemLayout, List<object> productList, List<object> presetList, Sims3.SimIFace.UserToolUtils.BuildBuyProductType type, uint category)
		{
			if (catalogGrid == null)
			{
				return;
			}
			bool bWasVisible = catalogGrid.Visible;
			catalogGrid.Visible = false;
			catalogGrid.Clear();
			this.mDeleteItemFromCollectionButton.Enabled = false;
			BuildController.CatalogGridContext context = new BuildController.CatalogGridContext();
			context.mType = type;
			context.mCategory = category;
			// Gives the grid at least one column before it is sized and filled; ResizeCatalogGrid
			// later sets the final count.
			if (catalogGrid.VisibleColumns == 0u)
			{
				catalogGrid.VisibleColumns = 1u;
			}
			bool bCanFilter = false;
			// Products are filtered unless their type is unfiltered; presets are filtered only
			// when there is no product list. bCanFilter stays false whenever no filtering ran.
			if (productList != null)
			{
				if (!BuildController.IsProductTypeIn(sUnfilteredProductTypes, type))
				{
					this.mCatalogProductFilter.FilterObjects(productList, out bCanFilter);
				}
			}
			else if (presetList != null)
			{
				this.mCatalogProductFilter.FilterObjects(presetList, out bCanFilter);
			}
			// The grid's Tag holds its filter button. The button is disabled here, and its own Tag
			// stores whether filtering is possible, for UpdateFilterButtonState to read later.
			Button filterButton = catalogGrid.Tag as Button;
			if (filterButton != null)
			{
				filterButton.Enabled = false;
				filterButton.Tag = bCanFilter;
			}
			List<object> items = (productList != null) ? productList : presetList;
			if (items != null)
			{
				ResourceKey itemKey = ResourceKey.CreateUILayoutKey(itemLayout, 0u);
				// Sized for the whole list count, although AddGridItem may still skip entries
				// while populating.
				this.ResizeCatalogGrid(catalogGrid, items.Count, this.mCurrentCatalogWindow, this.mMiddlePuckWin);
				catalogGrid.BeginPopulating(new ItemGridPopulateCallback(this.AddGridItem), items, 10, itemKey, context);
			}
			catalogGrid.Visible = bWasVisible;
		}
		/// <summary>
		/// Refills the collection picker from freshly loaded BuyModel collection data, skipping
		/// collections whose RoomTypeFlag is nonzero. The entry whose id matches the controller's
		/// CollectionId is selected as it is added. The panels and buttons are then switched on
		/// whether any entry exists and whether one was selected.
		/// </summary>
		private void PopulateCollectionGrid ()
		{
			// Clears only when the internal grid exists.
			if (this.mCollectionGrid.InternalGrid != null)
			{
				this.mCollectionGrid.Clear();
			}
			ResourceKey entryKey = ResourceKey.CreateUILayoutKey("CollectionsPickerEntry", 0u);
			Responder.Instance.BuyModel.CollectionInfo.LoadCollectionsInfo();
			List<IBBCollectionData> collections = Responder.Instance.BuyModel.CollectionInfo.CollectionData;
			bool bCollectionSelected = false;
			foreach (IBBCollectionData collection in collections)
			{
				if (collection.RoomTypeFlag != 0u)
				{
					continue;
				}
				WindowBase entry = UIManager.LoadLayout(entryKey).GetWindowByExportID(1);
				if (entry == null)
				{
					continue;
				}
				Window icon = entry.GetChildByID(1u, false) as Window;
				if (icon != null)
				{
					icon.SetImage(collection.IconKey);
				}
				entry.TooltipText = collection.CollectionName;
				this.mCollectionGrid.AddItem(new ItemGridCellItem(entry, collection));
				if (BuildController.sController.CollectionId == collection.CollectionId)
				{
					bCollectionSelected = true;
					// The matching entry was just appended, so its index is Count - 1.
					this.mCollectionGrid.SelectedItem = this.mCollectionGrid.Count - 1;
				}
			}
			this.mNoCollectionWindow.Visible = this.mCollectionGrid.Count == 0;
			this.mCollectionBackgroundWindow.Visible = !bCollectionSelected;
			this.mCollectionCatalogWindow.Visible = bCollectionSelected;
			// Organizing needs at least two entries; delete and edit need a selected collection.
			this.mOrganizeCollectionsButton.Enabled = this.mCollectionGrid.Count > 1;
			this.mDeleteCollectionButton.Enabled = bCollectionSelected;
			this.mEditCollectionButton.Enabled = bCollectionSelected;
		}
		/// <summary>
		/// Returns the product itself when its level count equals size. Otherwise it returns the
		/// first member of its column product set with that level count, or null when there is no
		/// set (id 0) or no member matches. Example: a 1-level column with size 3 whose set holds
		/// 1-, 2- and 3-level columns yields the 3-level one.
		/// </summary>
		private Sims3.SimIFace.BuildBuy.BuildBuyProduct GetColummOfSizeFromProductSet (Sims3.SimIFace.BuildBuy.BuildBuyProduct product, uint size)
		{
			if (product == null)
			{
				return null;
			}
			if (product.NumLevels == size)
			{
				return product;
			}
			uint productSetId = product.ProductSetID;
			if (productSetId == 0u)
			{
				return null;
			}
			List<object> productSet = UserToolUtils.GetProductSet((Sims3.SimIFace.UserToolUtils.BuildBuyProductType)kColumnProductType, productSetId);
			foreach (object item in productSet)
			{
				BuildBuyProduct column = item as BuildBuyProduct;
				if (column != null && column.NumLevels == size)
				{
					return column;
				}
			}
			return null;
		}
		/// <summary>
		/// Enables the grid's filter button from the flag PopulateCatalogGrid stored in the
		/// button's Tag; a null Tag counts as false. When filtering is not possible the button is
		/// deselected and the filter panel is hidden and reset, so no stale filter stays active.
		/// </summary>
		private void UpdateFilterButtonState (ItemGrid catalogGrid)
		{
			if (catalogGrid == null)
			{
				return;
			}
			Button filterButton = catalogGrid.Tag as Button;
			if (filterButton == null)
			{
				return;
			}
			bool bCanFilter = filterButton.Tag != null && (bool)filterButton.Tag;
			filterButton.Enabled = bCanFilter;
			if (!bCanFilter)
			{
				filterButton.Selected = false;
				this.mCatalogProductFilter.Visible = false;
				this.mCatalogProductFilter.Reset();
			}
		}
		/// <summary>
		/// Forces the resize when the one-shot mbForceResizeCatalogGrid flag is set, or when the
		/// filter panel is neither visible nor applied. The flag is cleared on every call; the
		/// static overload can still force the resize itself.
		/// </summary>
		public void ResizeCatalogGrid(ItemGrid catalogGrid, int numItems, Window currentCatalogWindow, Window middlePuckWindow)
		{
			bool filterShown = this.mCatalogProductFilter.Visible || this.mCatalogProductFilter.Filtered;
			bool force = this.mbForceResizeCatalogGrid || !filterShown;
			this.mbForceResizeCatalogGrid = false;
			BuildController.ResizeCatalogGrid(catalogGrid, numItems, currentCatalogWindow, middlePuckWindow, force);
		}
		/// <summary>
		/// Computes the width that shows every item, then adds or removes whole columns so the grid
		/// fits between its left edge and the space right of the middle puck. The grid and catalog
		/// window are resized when forced or when the grid is no wider than the target. Its column
		/// count is then recomputed.
		/// </summary>
		public static void ResizeCatalogGrid(ItemGrid catalogGrid, int numItems, Window currentCatalogWindow, Window middlePuckWindow, bool forceResize)
		{
			if (catalogGrid != null)
			{
				if (currentCatalogWindow != null)
				{
					float catalogWidthToDisplayAllItems = BuildController.GetCatalogWidthToDisplayAllItems(catalogGrid, numItems);
					// Converts the puck's left edge into scene coordinates by adding its parent's
					// offset; spaceRightOfPuck is the scene width to the right of it.
					float middlePuckLeft = (float)middlePuckWindow.Position.x + middlePuckWindow.Parent.Position.x;
					Rect area = UIManager.GetSceneWindow().Area;
					float spaceRightOfPuck = area.Width - middlePuckLeft;
					float availableWidth = spaceRightOfPuck - (float)currentCatalogWindow.Area.TopLeft.x;
					float gridLeft = (float)catalogGrid.Area.TopLeft.x;
					// Sums offsets from the grid's parent up to the catalog window's parent,
					// giving the grid's left edge in the same frame as the catalog window's
					// position.
					for (WindowBase windowBase = catalogGrid.Parent; windowBase != null && windowBase != currentCatalogWindow.Parent; windowBase = windowBase.Parent)
					{
						gridLeft += (float)windowBase.Area.TopLeft.x;
					}
					float catalogWidth = CATALOG_MIN_WINDOW_WIDTH;
					if (currentCatalogWindow != null)
					{
						catalogWidth = (float)currentCatalogWindow.Area.Width;
					}
					float rightGutter = CATALOG_RIGHT_GUTTER_WIDTH;
					if (currentCatalogWindow.ID == 1040u)
					{
						rightGutter = CATALOG_RIGHT_GUTTER_COLLECTION_WIDTH;
					}
					// availableWidth plus the catalog window's left equals spaceRightOfPuck, so
					// maxGridWidth is that space minus gridLeft and the gutter. Example: scene
					// 1600, puck left 600, gridLeft 120, gutter 20 gives 860.
					float maxGridWidth = availableWidth + (float)currentCatalogWindow.Area.TopLeft.x - gridLeft - rightGutter;
					float cellSpacing = (float)(catalogGrid.CellPadding.Width + catalogGrid.CellPadding.TopLeft.x * 2);
					// A column's width is the cell width plus the padding width plus twice the
					// left padding.
					float columnWidth = (float)catalogGrid.CellArea.x + cellSpacing;
					if (catalogWidthToDisplayAllItems > maxGridWidth)
					{
						// Too wide: removes floor(diff / columnWidth) + 1 columns. Example: 1000
						// needed, 860 allowed, 100 per column: diff 140 removes 2 columns, giving
						// 800.
						int widthDifference = (int)(catalogWidthToDisplayAllItems - maxGridWidth);
						int columnCount = widthDifference / (int)columnWidth + 1;
						catalogWidthToDisplayAllItems -= (float)columnCount * columnWidth;
						forceResize = true;
					}
					else
					{
						// Otherwise grows past the current catalog width by whole columns.
						// Example: catalog 500, needed 300, column 100: diff 200 adds 3 columns,
						// giving 600. This is shrunk again below if it exceeds maxGridWidth.
						int widthDifference = (int)(catalogWidth - catalogWidthToDisplayAllItems);
						int columnCount = widthDifference / (int)columnWidth + 1;
						catalogWidthToDisplayAllItems += (float)columnCount * columnWidth;
						if (catalogWidthToDisplayAllItems > maxGridWidth)
						{
							widthDifference = (int)(catalogWidthToDisplayAllItems - maxGridWidth);
							columnCount = widthDifference / (int)columnWidth + 1;
							catalogWidthToDisplayAllItems -= (float)columnCount * columnWidth;
							forceResize = true;
						}
					}
					// The catalog window's right edge follows the grid: gridLeft plus the grid
					// width plus the gutter.
					if (forceResize || (float)catalogGrid.Area.Width <= catalogWidthToDisplayAllItems)
					{
						catalogGrid.Area = new Rect(catalogGrid.Area.TopLeft.x, (float)catalogGrid.Area.TopLeft.y, catalogGrid.Area.TopLeft.x + catalogWidthToDisplayAllItems, (float)catalogGrid.Area.BottomRight.y);
						currentCatalogWindow.Area = new Rect(currentCatalogWindow.Area.TopLeft.x, (float)currentCatalogWindow.Area.TopLeft.y, gridLeft + catalogWidthToDisplayAllItems + rightGutter, (float)currentCatalogWindow.Area.BottomRight.y);
					}
				}
				// The selected index is saved before VisibleColumns changes and written back
				// afterwards. This step runs even without a catalog window.
				int selectedItem = catalogGrid.SelectedItem;
				catalogGrid.VisibleColumns = BuildController.GetNumColumnsToDisplay(catalogGrid);
				catalogGrid.SelectedItem = selectedItem;
			}
		}
		/// <summary>
		/// Selects the cell whose tag compares equal to the product and returns whether it was
		/// found. With bProcessChange a synthetic click, with no mouse keys or modifiers, runs
		/// OnCatalogGridSelect as a real click would.
		/// </summary>
		private bool SelectCatalogGridItem(ItemGrid catalogGrid, BuildBuyProduct productToSelect, bool bProcessChange)
		{
			if (catalogGrid != null && productToSelect != null && catalogGrid.SelectByComparableTag(productToSelect, true))
			{
				if (bProcessChange)
				{
					this.OnCatalogGridSelect(catalogGrid, new ItemGridCellClickEvent(catalogGrid, productToSelect, MouseKeys.kNone, Modifiers.kModifierMaskNone, false));
				}
				return true;
			}
			return false;
		}
		private bool SelectCatalogGridItem(ItemGrid catalogGrid, BuildBuyPreset presetToSelect, bool bProcessChange)
		{
			// Casting to object makes the null test a reference comparison, independent of any ==
			// operator BuildBuyPreset may define.
			if (catalogGrid != null && (object)presetToSelect != null && catalogGrid.SelectByComparableTag(presetToSelect, true))
			{
				if (bProcessChange)
				{
					this.OnCatalogGridSelect(catalogGrid, new ItemGridCellClickEvent(catalogGrid, presetToSelect, MouseKeys.kNone, Modifiers.kModifierMaskNone, false));
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Shades each cell by its product, or by the product behind a preset. Room-excluded items
		/// are disabled first, whatever the funds; the others get the plain shade when affordable
		/// or when no charge applies, and the other tint when not. A second pass, for the column
		/// build filter only, shades columns that have no set member of the slider's size.
		/// </summary>
		private void UpdateGridItemTint(ItemGrid catalogGrid, int funds)
		{
			if (catalogGrid != null)
			{
				foreach (ItemGridCellItem itemGridCellItem in catalogGrid.Items)
				{
					if (itemGridCellItem.mWin != null)
					{
						BuildBuyProduct buildBuyProduct = itemGridCellItem.mTag as BuildBuyProduct;
						if (buildBuyProduct == null)
						{
							BuildBuyPreset buildBuyPreset = itemGridCellItem.mTag as BuildBuyPreset;
							if ((object)buildBuyPreset != null)
							{
								buildBuyProduct = buildBuyPreset.Product;
							}
						}
						if (buildBuyProduct != null)
						{
							bool canAfford = buildBuyProduct.Price <= funds;
							if ((buildBuyProduct.RoomTypeFlags & this.mRoomCategoryFlagsToExclude) != 0u)
							{
								// This method never re-enables a cell it disables.
								itemGridCellItem.mWin.Enabled = false;
								itemGridCellItem.mWin.ShadeColor = new Color(4288256409u);
							}
							else if (canAfford || this.mbNoCharge)
							{
								itemGridCellItem.mWin.ShadeColor = new Color(uint.MaxValue);
							}
							else
							{
								itemGridCellItem.mWin.ShadeColor = new Color(4294932343u);
							}
						}
					}
				}
			}
			if (this.mItemState == BuildController.ItemState.Construction && (uint)this.mConstructionFilter == kColumnBuildCategory && catalogGrid != null && this.mColumnSizeSlider != null)
			{
				uint columnSize = (uint)this.mColumnSizeSlider.Value;
				foreach (ItemGridCellItem itemGridCellItem2 in catalogGrid.Items)
				{
					if (itemGridCellItem2.mWin != null)
					{
						BuildBuyProduct buildBuyProduct2 = itemGridCellItem2.mTag as BuildBuyProduct;
						// Only columns shorter than the slider size are checked. Example: slider
						// 3, a 2-level column with no 3-level set member gets the excluded shade.
						// When a member is found and a charge applies, the shade from the first
						// pass is kept.
						if (buildBuyProduct2 != null && buildBuyProduct2.NumLevels < columnSize)
						{
							BuildBuyProduct columnOfSizeFromProductSet = this.GetColummOfSizeFromProductSet(buildBuyProduct2, columnSize);
							if (itemGridCellItem2.mWin.Enabled)
							{
								if (columnOfSizeFromProductSet == null)
								{
									itemGridCellItem2.mWin.ShadeColor = new Color(4288256409u);
								}
								else if (this.mbNoCharge)
								{
									itemGridCellItem2.mWin.ShadeColor = new Color(uint.MaxValue);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Per-item callback for ItemGrid.BeginPopulating. It returns true when it handled the
		/// item, including products it passes to AddGridProductItem (which may still skip a
		/// disabled content type) and store items skipped for a disabled category. It returns false
		/// for filtered-out or unrecognised items. A null item hooks GridCleanupTick onto Tick.
		/// </summary>
		private bool AddGridItem(ItemGrid grid, object current, ResourceKey itemKey, object context)
		{
			if (current == null)
			{
				base.Tick += new UIEventHandler<UIEventArgs>(this.GridCleanupTick);
			}
			else
			{
				BuildController.CatalogGridContext catalogGridContext = (BuildController.CatalogGridContext)context;
				BuildBuyProduct buildBuyProduct = current as BuildBuyProduct;
				if (buildBuyProduct != null)
				{
					if (this.mBuildModel.GetShowBuildProduct(buildBuyProduct, this.mCatalogProductionFilters))
					{
						this.AddGridProductItem(grid, itemKey, buildBuyProduct, catalogGridContext.mType, catalogGridContext.mCategory);
						return true;
					}
				}
				else
				{
					BuildBuyPreset buildBuyPreset = current as BuildBuyPreset;
					if ((object)buildBuyPreset != null)
					{
						// In the Collections state presets skip the build-product visibility
						// check.
						if (this.mItemState == BuildController.ItemState.Collections || this.mBuildModel.GetShowBuildProduct(buildBuyPreset.Product, this.mCatalogProductionFilters))
						{
							this.AddGridPresetItem(grid, itemKey, buildBuyPreset, catalogGridContext.mType, catalogGridContext.mCategory);
							return true;
						}
					}
					else
					{
						IFeaturedStoreItem featuredStoreItem = current as IFeaturedStoreItem;
						if (featuredStoreItem != null)
						{
							WindowBase windowByExportID = UIManager.LoadLayout(itemKey).GetWindowByExportID(1);
							if (windowByExportID != null)
							{
								// Store items use one fixed content category rather than one
								// derived from a resource key.
								ResourceKeyContentCategory resourceKeyContentCategory = (ResourceKeyContentCategory)kStoreItemContentCategory;
								if (UIUtils.IsContentTypeDisabled(resourceKeyContentCategory))
								{
									return true;
								}
								CustomContentIcon customContentIcon = windowByExportID.GetChildByID(35u, true) as CustomContentIcon;
								customContentIcon.Visible = true;
								customContentIcon.ContentType = resourceKeyContentCategory;
								Text text = windowByExportID.GetChildByID(33u, true) as Text;
								if (text != null)
								{
									text.Caption = featuredStoreItem.Name;
								}
								text = (windowByExportID.GetChildByID(34u, true) as Text);
								if (text != null)
								{
									text.Caption = featuredStoreItem.PriceString;
								}
								Window window = windowByExportID.GetChildByID(32u, true) as Window;
								if (window != null)
								{
									ImageDrawable characterHead = window.Drawable as ImageDrawable;
									if (characterHead != null)
									{
										characterHead.Image = UIUtils.GetUIImageFromThumbnailKey(featuredStoreItem.ThumbKey);
										window.Invalidate();
									}
								}
								WindowBase childByID = windowByExportID.GetChildByID(48u, true);
								childByID.Visible = true;
								WindowBase childByID2 = windowByExportID.GetChildByID(50u, true);
								childByID2.Visible = featuredStoreItem.IsSale;
								grid.AddItem(new ItemGridCellItem(windowByExportID, featuredStoreItem));
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Builds a catalogue cell from the layout and fills its name (after token fill-in), price
		/// and thumbnail, tagging it with the product for later selection and tinting. Products
		/// whose content type is disabled get no cell.
		/// </summary>
		private void AddGridProductItem(ItemGrid catalogGrid, ResourceKey itemKey, BuildBuyProduct product, Sims3.SimIFace.UserToolUtils.BuildBuyProductType type, uint category)
		{
			WindowBase windowByExportID = UIManager.LoadLayout(itemKey).GetWindowByExportID(1);
			if (windowByExportID != null)
			{
				ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(product.ProductResourceKey);
				if (UIUtils.IsContentTypeDisabled(customContentType))
				{
					return;
				}
				CustomContentIcon customContentIcon = windowByExportID.GetChildByID(35u, true) as CustomContentIcon;
				customContentIcon.Visible = true;
				customContentIcon.ContentType = customContentType;
				Text text = windowByExportID.GetChildByID(33u, true) as Text;
				if (text != null)
				{
					if (category == kInvalidCategory)
					{
						category = product.GetProductCategory(type);
					}
					text.Caption = Sims3.UI.Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName, new object[0]);
				}
				text = (windowByExportID.GetChildByID(34u, true) as Text);
				if (text != null)
				{
					text.Caption = Sims3.SimIFace.EAText.GetMoneyString((long)product.Price);
				}
				Window window = windowByExportID.GetChildByID(32u, true) as Window;
				if (window != null)
				{
					ImageDrawable characterHead = window.Drawable as ImageDrawable;
					if (characterHead != null)
					{
						characterHead.Image = UIManager.GetThumbnailImage(new ThumbnailKey(product.ProductResourceKey, (ThumbnailSize)kCatalogThumbnailSize));
						window.Invalidate();
					}
				}
				catalogGrid.AddItem(new ItemGridCellItem(windowByExportID, product));
				// Pagoda roof cells forward wheel events to the grid. While auto-roof is active
				// and enabled they are disabled, but IgnoreMouse is set false so the cell still
				// takes part in mouse handling.
				if (product.IsPagodaRoof)
				{
					windowByExportID.MouseWheel += new UIEventHandler<UIMouseEventArgs>(catalogGrid.OnGridMouseWheel);
					if (this.mbAutoRoofActive && this.mbAutoRoofEnabled)
					{
						windowByExportID.Enabled = false;
						windowByExportID.DrawState = 1u;
						windowByExportID.IgnoreMouse = false;
					}
				}
			}
		}
	}
}
