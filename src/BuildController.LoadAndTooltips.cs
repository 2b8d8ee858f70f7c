/*
 * Holds the build-mode controller's starting state and the static entry points that load, show,
 * hide and unload its single instance, which is kept in static fields set by the constructor and
 * by Load. It also fills catalog grid cells for presets, works out catalog grid widths from cell
 * metrics, and maps product types and subsort values to localization keys for catalog headings.
 * Two Tick handlers refresh or tidy the current grid and then unhook themselves, so each runs once
 * per subscription. Catalog tooltips come through ITooltippable: the cell under the mouse is
 * found, a tooltip is built from its product, preset or featured store item, and the tooltip is
 * moved to stay above the catalog grid. The static calls reach the instance only while it exists,
 * so they do nothing before construction or after Unload.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using BuildBuyProductType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType;

namespace Sims3.UI
{
	public partial class BuildController : Window, ITooltippable
	{
		private string mGridItemLayout = "BuildCatalogItem";
		/// <summary>
		/// Starts as -1 cast into the enum in an unchecked context; the current and
		/// catalog-associated product type fields use the same starting value.
		/// </summary>
		private BuildBuyProductType mCatalogProduct = unchecked((BuildBuyProductType)(-1));

		private BuildBuyProductType mCurrentCatalogProduct = unchecked((BuildBuyProductType)(-1));

		private bool mbUseBackButton = true;

		private bool mbSellPanelToolPuckVisibitySave = true;

		private bool mbSellPanelMiddlePuckVisibitySave = true;

		private bool mbSellPanelModePuckVisibitySave = true;

		private bool mbSellPanelTabHolderVisibilitySave = true;

		private bool mbInSimlessBuildMode = true;

		private BuildController.ToolState mToolState = BuildController.ToolState.Unknown;

		private BuildController.ToolState mBrushSizeSelectorState = BuildController.ToolState.Unknown;

		private BuildController.ItemState mItemState = BuildController.ItemState.Unknown;

		private BuildController.WallToolState mFenceToolState = BuildController.WallToolState.Wall;

		/// <summary>
		/// 24 entries, the same count as mItemStateStringIds.
		/// </summary>
		private BuildController.ToolState[] mItemToolStates = new BuildController.ToolState[0x18];

		private ToolMessageID mToolID = ToolMessageID.Unknown;

		private ToolMessageID mToolAssociatedWithCatalog = ToolMessageID.Unknown;

		private BuildController.ToolState mToolStateAssociatedWithCatalog = BuildController.ToolState.Unknown;

		private BuildBuyProductType mProductTypeAssociatedWithCatalog = unchecked((BuildBuyProductType)(-1));

		private BuildBuyProduct.eWallPatternSubsort mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Paint;

		private BuildBuyProduct.eFloorPatternSubsort mFloorPatternType = BuildBuyProduct.eFloorPatternSubsort.Carpet;

		private DeckType mDeckType = DeckType.Deck;

		private TerrainBrushSort mTerrainTypeFilter = TerrainBrushSort.Grass;

		private BuildBuyProduct.eBuildCategory mConstructionFilter = BuildBuyProduct.eBuildCategory.Window;

		private BuildBuyProduct.eBuildCategory mGardeningFilter = BuildBuyProduct.eBuildCategory.Flower;

		private BuildBuyProduct.eBuildCategory mCommunityFilter = BuildBuyProduct.eBuildCategory.Misc;

		private bool mbAutoRoofEnabled = true;

		private bool mbAutoRoofActive = true;

		private bool mbRoofChangesAllowed = true;

		private float mTerrainBrushRadius = 1f;

		private float mTerrainBrushSoftness = 5f;

		/// <summary>
		/// The two adjustable curved-pool dimensions, both starting at 1.
		/// </summary>
		private int[] mCurvedPoolAdjustableDims = new int[]
		{
			1,
			1
		};

		/// <summary>
		/// Starts with all 32 bits set.
		/// </summary>
		private uint mRoomCategoryFlags = 4294967295u;

		private string[] mItemStateStringIds = new string[24];

		private string[] mToolStateStringIds = new string[20];

		/// <summary>
		/// ProductCatalogName indexes this table by the product type cast to int, so any type
		/// reaching its default branch must be below 52.
		/// </summary>
		private string[] mProductTypeStringIds = new string[52];

		/// <summary>
		/// 0x30 sets the two bits with values 0x10 and 0x20.
		/// </summary>
		private uint mCatalogProductionFilters = 0x30u;

		private bool mbCompositorSaveModePuckVisibility = true;

		/// <summary>
		/// True from the moment the constructor or Load stores the instance until Unload clears it.
		/// </summary>
		public static bool Active
		{
			get
			{
				return BuildController.sController != null;
			}
		}

		/// <summary>
		/// Loads a new cell layout on each call, fills its icon, name, price and thumbnail from the
		/// preset, and adds it to the grid tagged with the preset, which the tooltip code later
		/// reads back. Nothing is added if the layout has no window with export ID 1 or if the
		/// combined content category is disabled.
		/// </summary>
		private void AddGridPresetItem(ItemGrid catalogGrid, ResourceKey itemKey, BuildBuyPreset preset, BuildBuyProductType type, uint category)
		{
			WindowBase windowBase = UIManager.LoadLayout(itemKey).GetWindowByExportID(1u);
			if (windowBase != null)
			{
				ResourceKeyContentCategory resourceKeyContentCategory = preset.ContentCategory;
				// Merges the preset's own content flags with the expansion content type of its
				// product key, so a disabled flag from either source keeps the item out of the
				// grid.
				resourceKeyContentCategory |= UIUtils.GetEPContentType(preset.Product.ProductResourceKey);
				if (UIUtils.IsContentTypeDisabled(resourceKeyContentCategory))
				{
					return;
				}
				CustomContentIcon windowByUITypeID = windowBase.GetChildByID(35u, true) as CustomContentIcon;
				windowByUITypeID.Visible = true;
				windowByUITypeID.ContentType = resourceKeyContentCategory;

				Text captionText = windowBase.GetChildByID(33u, true) as Text;
				if (captionText != null)
				{
					// When the caller passes 0xFFFFFFFF, the category is looked up from the
					// product for the given type.
					if (category == 0xFFFFFFFFu)
					{
						category = preset.Product.GetProductCategory(type);
					}
					// FillInTokens with an empty argument list resolves the tokens in the
					// product's catalog name.
					captionText.Caption = Responder.Instance.LocalizationModel.FillInTokens(false, preset.Product.CatalogName, new object[0]);
				}

				captionText = (windowBase.GetChildByID(34u, true) as Text);
				if (captionText != null)
				{
					captionText.Caption = EAText.GetMoneyString((long)preset.Product.Price);
				}

				Window window = windowBase.GetChildByID(32u, true) as Window;
				if (window != null)
				{
					ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						// The thumbnail is requested at medium size and the window invalidated so
						// the new image is drawn.
						imageDrawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(preset.KeyForThumbnail, ThumbnailSize.Medium));
						window.Invalidate();
					}
				}
				catalogGrid.AddItem(new ItemGridCellItem(windowBase, preset));
			}
		}

		/// <summary>
		/// True only for the eight tool states listed; Unknown and every other state give false.
		/// </summary>
		private bool IsGenericToolState(BuildController.ToolState state)
		{
			switch (state)
			{
			case BuildController.ToolState.Hand:
			case BuildController.ToolState.Sell:
			case BuildController.ToolState.SledgeHammer:
			case BuildController.ToolState.Eyedropper:
			case BuildController.ToolState.Design:
			case BuildController.ToolState.Flatten:
			case BuildController.ToolState.Level:
			case BuildController.ToolState.RoofPitchTool:
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fits as many cells as the grid width allows after reserving 16 units and the grid
		/// padding. Example: width 400, padding 8+8, cell 64 wide, cell padding width 4 with left 2
		/// gives spacing 8, available 368, and (368-64)/72+1 = 5.2, truncated to 5. Never fewer
		/// than 2.
		/// </summary>
		private static uint GetNumColumnsToDisplay(ItemGrid grid)
		{
			float cellSpacing = grid.CellPadding.Width + grid.CellPadding.TopLeft.x * 2f;
			float availableWidth = grid.Area.Width - 16f;
			availableWidth -= grid.GridPadding.TopLeft.x + grid.GridPadding.BottomRight.x;
			uint columnCount = (uint)((availableWidth - grid.CellArea.x) / (cellSpacing + grid.CellArea.x) + 1f);
			return Math.Max(2u, columnCount);
		}

		/// <summary>
		/// Lays items in two rows, so columns are the item count halved and rounded up, at least 1,
		/// and the width allows one column more than that. Example: 5 items give 3 columns; with a
		/// 72-unit column and 16 of padding the width is 4*72+16 = 304. Zero items give 2*72+16 =
		/// 160.
		/// </summary>
		private static float GetCatalogWidthToDisplayAllItems(ItemGrid grid, int numItems)
		{
			float cellSpacing = grid.CellPadding.Width + grid.CellPadding.TopLeft.x * 2f;
			float gridPadding = grid.GridPadding.TopLeft.x + grid.GridPadding.BottomRight.x;
			float columnWidth = grid.CellArea.x + cellSpacing;
			int columnCount = (numItems == 0) ? 1 : (1 + (numItems - 1) / 2);
			return (1 + columnCount) * columnWidth + gridPadding;
		}

		/// <summary>
		/// Wall pattern, floor pattern, deck and object types turn the category into a key of their
		/// own; all other types take their key from mProductTypeStringIds.
		/// </summary>
		private string ProductCatalogName(BuildBuyProductType productType, uint category)
		{
			switch (productType)
			{
			case BuildBuyProductType.WallPattern:
				return Responder.Instance.LocalizationModel.LocalizeString(WallPaperCatalogNameId(category), new object[0]);
			case BuildBuyProductType.FloorPattern:
				return Responder.Instance.LocalizationModel.LocalizeString(FloorCatalogNameId(category), new object[0]);
			case BuildBuyProductType.Deck:
				return Responder.Instance.LocalizationModel.LocalizeString(DeckCatalogNameId(category), new object[0]);
			case BuildBuyProductType.Object:
				return Responder.Instance.LocalizationModel.LocalizeString(ObjectCatalogNameId(category), new object[0]);
			default:
				return Responder.Instance.LocalizationModel.LocalizeString(mProductTypeStringIds[(int)productType], new object[0]);
			}
		}

		/// <summary>
		/// Only single-bit subsort values from 4 to 0x200 get a named key; 2, 3 and any other
		/// value, including combined bits such as 0x30, fall through to Misc.
		/// </summary>
		private string WallPaperCatalogNameId(uint pattern)
		{
			string prefix = "Ui/Caption/Build/CatalogName/Wallpaper:";
			switch (pattern)
			{
			case 2u:
			case 3u:
				break;
			case 4u:
				return prefix + "Masonry";
			case 8u:
				return prefix + "Paint";
			default:
				switch (pattern)
				{
				case 0x10u:
					return prefix + "Paneling";
				case 0x20u:
					return prefix + "Rock_Stone";
				default:
					switch (pattern)
					{
					case 0x40u:
						return prefix + "Siding";
					case 0x80u:
						return prefix + "Tile";
					case 0x100u:
						return prefix + "Wallpaper";
					case 0x200u:
						return prefix + "WallSets";
					}
					break;
				}
				break;
			}
			return prefix + "Misc";
		}

		/// <summary>
		/// Same shape as the wallpaper mapping: single-bit values from 4 to 0x200 get a floor key,
		/// everything else gives Misc.
		/// </summary>
		private string FloorCatalogNameId(uint pattern)
		{
			string prefix = "Ui/Caption/Build/CatalogName/Floor:";
			switch (pattern)
			{
			case 2u:
			case 3u:
				break;
			case 4u:
				return prefix + "Carpet";
			case 8u:
				return prefix + "Linoleum";
			default:
				switch (pattern)
				{
				case 0x10u:
					return prefix + "Masonry";
				case 0x20u:
					return prefix + "Metal";
				default:
					switch (pattern)
					{
					case 0x40u:
						return prefix + "Rock_Stone";
					case 0x80u:
						return prefix + "Tile";
					case 0x100u:
						return prefix + "Wood";
					case 0x200u:
						return prefix + "CeilingTile";
					}
					break;
				}
				break;
			}
			return prefix + "Misc";
		}

		/// <summary>
		/// The value is cast to DeckType; any value other than Deck, Foundation or Pool gives Misc.
		/// </summary>
		private string DeckCatalogNameId(uint deck)
		{
			string prefix = "Ui/Caption/Build/CatalogName/Deck:";
			switch ((DeckType)deck)
			{
			case DeckType.Deck:
				return prefix + "Deck";
			case DeckType.Foundation:
				return prefix + "Foundation";
			case DeckType.Pool:
				return prefix + "Pool";
			default:
				return prefix + "Misc";
			}
		}

		/// <summary>
		/// Only the eight listed bit values are named; values such as 8, 0x20 or combined bits give
		/// Misc.
		/// </summary>
		private string ObjectCatalogNameId(uint filter)
		{
			string prefix = "Ui/Caption/Build/CatalogName/Object:";
			switch (filter)
			{
			case 2u:
				return prefix + "Door";
			case 4u:
				return prefix + "Window";
			case 0x10u:
				return prefix + "Column";
			case 0x40u:
				return prefix + "Fireplace";
			case 0x100u:
				return prefix + "Arch";
			case 0x200u:
				return prefix + "Flower";
			case 0x400u:
				return prefix + "Shrub";
			case 0x800u:
				return prefix + "Tree";
			default:
				return prefix + "Misc";
			}
		}

		/// <summary>
		/// The preview controller is marked as changing product and given the new cost before the
		/// model call, and the mark is cleared afterwards. A null product skips the preview update
		/// but is still passed to the model.
		/// </summary>
		private void SelectBuildProduct(uint toolID, BuildBuyProduct product)
		{
			if (this.mCatalogPreviewController != null && product != null)
			{
				this.mCatalogPreviewController.ProductChangeInProgress = true;
				this.mCatalogPreviewController.ObjectCost = (int)product.Price;
			}
			this.mBuildModel.SelectBuildProduct(toolID, product);
			if (this.mCatalogPreviewController != null)
			{
				this.mCatalogPreviewController.ProductChangeInProgress = false;
			}
		}

		/// <summary>
		/// A pagoda-roof cell is disabled only when auto roof is both enabled and active; every
		/// other product cell is enabled, and cells whose tag is not a product are left as they
		/// are.
		/// </summary>
		private void UpdatePagodaRoofsCatalog()
		{
			if (this.mCurrCatalogGrid != null)
			{
				foreach (ItemGridCellItem item in this.mCurrCatalogGrid.Items)
				{
					BuildBuyProduct product = item.mTag as BuildBuyProduct;
					if (product != null)
					{
						item.mWin.Enabled = !this.mbAutoRoofActive || !this.mbAutoRoofEnabled || !product.IsPagodaRoof;
						item.mWin.IgnoreMouse = item.mWin.Enabled;
						if (!item.mWin.Enabled)
						{
							// The lowest DrawState bit is set for disabled cells and cleared for
							// enabled ones.
							item.mWin.DrawState |= 1u;
						}
						else
						{
							item.mWin.DrawState &= 0xFFFFFFFEu;
						}
					}
				}
			}
		}

		private void SelectBuildPreset(uint toolID, BuildBuyPreset preset)
		{
			this.mBuildModel.SelectBuildPreset(toolID, preset);
		}

		/// <summary>
		/// Marks the catalog for refresh and re-applies the current tool state only while the grid
		/// is visible, then removes itself from Tick.
		/// </summary>
		private void RefreshCatalogTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (this.mCurrCatalogGrid != null && this.mCurrCatalogGrid.Visible)
			{
				this.mCatalogNeedsARefresh = true;
				this.ResetToolState(this.mToolState);
			}
			this.Tick -= new UIEventHandler<UIEventArgs>(this.RefreshCatalogTick);
		}

		private void GridCleanupTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (this.mCurrCatalogGrid != null)
			{
				// With no-charge on, the grid is tinted as if funds were 0.
				int funds = this.mbNoCharge ? 0 : Responder.Instance.BuildModel.AvailableFunds;
				this.UpdateGridItemTint(this.mCurrCatalogGrid, funds);
				// A filtered grid left empty switches the custom content filter off through the
				// button stored in the grid's tag; otherwise the filter button is updated and the
				// grid resized to its item count.
				if (this.mbFilter && this.mCurrCatalogGrid.Count == 0)
				{
					this.SetCustomContentFilter(false, this.mCurrCatalogGrid.Tag as Button);
				}
				else
				{
					this.UpdateFilterButtonState(this.mCurrCatalogGrid);
					this.ResizeCatalogGrid(this.mCurrCatalogGrid, this.mCurrCatalogGrid.Count, this.mCurrentCatalogWindow, this.mMiddlePuckWin);
				}
			}
			this.Tick -= new UIEventHandler<UIEventArgs>(this.GridCleanupTick);
		}

		/// <summary>
		/// The lot id is stored even when loading fails. Success needs the layout's export-ID-1
		/// window to be a BuildController; otherwise the layout is shut down, disposed and cleared,
		/// and false is returned.
		/// </summary>
		public static bool Load(ulong lotId)
		{
			BuildController.sLotId = lotId;
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("Build", 0u);
			BuildController.sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.BuildBuy);
			if (BuildController.sLayout != null)
			{
				BuildController.sController = BuildController.sLayout.GetWindowByExportID(1u) as BuildController;
				if (BuildController.sController != null)
				{
					return true;
				}
				BuildController.sLayout.Shutdown();
				BuildController.sLayout.Dispose();
				BuildController.sLayout = null;
			}
			return false;
		}

		/// <summary>
		/// Hides and drops the controller, then shuts down and disposes the layout; both fields are
		/// nulled, so a second call does nothing.
		/// </summary>
		public static void Unload()
		{
			if (BuildController.sController != null)
			{
				BuildController.sController.Visible = false;
				BuildController.sController = null;
			}
			if (BuildController.sLayout != null)
			{
				BuildController.sLayout.Shutdown();
				BuildController.sLayout.Dispose();
				BuildController.sLayout = null;
			}
		}

		/// <summary>
		/// Makes two windows found by ID under the UI top window visible before showing the
		/// controller itself.
		/// </summary>
		public static void Show()
		{
			WindowBase topWindow = UIManager.GetUITopWindow();
			if (topWindow != null)
			{
				WindowBase firstChild = topWindow.GetChildByID(57857284u, true);
				WindowBase secondChild = topWindow.GetChildByID(57857297u, true);
				firstChild.Visible = true;
				secondChild.Visible = true;
			}
			if (BuildController.sController != null)
			{
				BuildController.sController.Visible = true;
			}
		}

		public static void Hide()
		{
			if (BuildController.sController != null)
			{
				BuildController.sController.Visible = false;
			}
		}

		/// <summary>
		/// Routes the argument by its runtime type with a null sender; the eyedropper case returns
		/// first, and any other type is ignored.
		/// </summary>
		public static void ProcessOptionalSetupArg(EventArgs optionalArgs)
		{
			if (BuildController.sController != null && optionalArgs != null)
			{
				if (optionalArgs is Sims3.SimIFace.World.EyedropperPickpEventArgs)
				{
					BuildController.sController.OnEyedropperPick(null, optionalArgs);
					return;
				}
				if (optionalArgs is Sims3.SimIFace.World.UndoRedoStateChangeEventArgs)
				{
					BuildController.sController.OnUndoRedoStateChange(null, optionalArgs);
				}
			}
		}

		public static bool IsCustomFilter()
		{
			return false;
		}

		public static void SetupToolModeStatic()
		{
			if (BuildController.sController != null)
			{
				BuildController.sController.SetupToolMode();
			}
		}

		public static void ShowHouseholdFundsChanged(int oldFunds, int newFunds)
		{
			if (BuildController.sController != null && BuildController.sController.mPuckController != null)
			{
				BuildController.sController.mPuckController.ShowHouseholdFundsChanged(oldFunds, newFunds);
			}
		}

		/// <summary>
		/// Returns 0 when no controller exists.
		/// </summary>
		public static ulong CollectionID()
		{
			if (BuildController.sController != null)
			{
				return BuildController.sController.CollectionId;
			}
			return 0uL;
		}

		/// <summary>
		/// Stores itself as the static instance at construction, so Active is already true while
		/// Load is still running, and creates the puck, sell panel and catalog preview controllers.
		/// </summary>
		public BuildController(uint winHandle)
			: base(winHandle)
		{
			BuildController.sController = this;
			this.mHudModel = HudController.Instance.Model;
			this.mPuckController = new PuckController();
			this.mSellPanelController = new BBSellPanelController();
			this.mCatalogPreviewController = new BBCatalogPreviewPanelController();
		}

		#region ITooltippable interface

		/// <summary>
		/// Returns the instance ID of the cell window under the mouse, or 0, and only when the
		/// grid, the catalog puck and the middle puck are all visible. The mouse position goes from
		/// parent space to screen space to grid space.
		/// </summary>
		ulong ITooltippable.ShouldShowTooltip(Sims3.SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			if (this.mCurrCatalogGrid != null && this.mCurrCatalogGrid.Visible && this.mCatalogPuckWindow.Visible && this.mMiddlePuckWin.Visible)
			{
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (this.mCurrCatalogGrid != null && this.mCurrCatalogGrid.GetItemAtPosition(this.mCurrCatalogGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref itemGridCellItem))
				{
					return itemGridCellItem.mWin.InstanceID;
				}
			}
			return 0uL;
		}

		Tooltip ITooltippable.CreateTooltip(Sims3.SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow, ref Sims3.SimIFace.Vector2 tooltipPosition)
		{
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			if (this.mCurrCatalogGrid != null && this.mCurrCatalogGrid.Visible && this.mCatalogPuckWindow.Visible && this.mMiddlePuckWin.Visible)
			{
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (this.mCurrCatalogGrid.GetItemAtPosition(this.mCurrCatalogGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref itemGridCellItem))
				{
					Tooltip tooltip = null;
					// A cell tag may be a product, a preset whose product is used, or a featured
					// store item.
					BuildBuyProduct buildBuyProduct = itemGridCellItem.mTag as BuildBuyProduct;
					BuildBuyPreset buildBuyPreset;
					if (buildBuyProduct == null)
					{
						buildBuyPreset = (itemGridCellItem.mTag as BuildBuyPreset);
						if (buildBuyPreset != null)
						{
							buildBuyProduct = buildBuyPreset.Product;
						}
					}
					if (buildBuyProduct != null)
					{
						// With debug asset names on, the object instance name replaces the
						// caption.
						if (BuyController.sbShowDebugAssetNames && !string.IsNullOrEmpty(buildBuyProduct.ObjectInstanceName))
						{
							tooltip = new BuildController.BuildItemTooltip(buildBuyProduct.ObjectInstanceName, buildBuyProduct.Price, itemGridCellItem.mWin.ShadeColor.ARGB == 4294967295u);
						}
						else
						{
							string tooltipText = localizationModel.FillInTokens(false, buildBuyProduct.CatalogName, new object[0]);
							// Floor and wallpaper catalogs blank the name, so their tooltips carry
							// only the price and any line added below.
							if (this.mToolAssociatedWithCatalog == ToolMessageID.FloorPattern || this.mToolAssociatedWithCatalog == ToolMessageID.Wallpaper)
							{
								tooltipText = string.Empty;
							}
							// The pagoda-roof note needs only auto roof to be active, while the
							// grid also checks that it is enabled.
							if (buildBuyProduct.IsPagodaRoof && this.mbAutoRoofActive)
							{
								tooltipText = tooltipText + '\n' + localizationModel.LocalizeString("UI/Feedback/BuildBuy/Errors:NoAutoroofForPagodaRoofs", new object[0]);
							}
							// For columns the cell's shade value chooses the tooltip: one value
							// gives a priced tooltip with true, a second adds a size-not-available
							// line and drops the price, any other gives a priced tooltip with
							// false.
							if (buildBuyProduct.IsAColumn)
							{
								if (itemGridCellItem.mWin.ShadeColor.ARGB == 4294967295u)
								{
									tooltip = new BuildController.BuildItemTooltip(tooltipText, buildBuyProduct.Price, true);
								}
								else
								{
									Sims3.SimIFace.Color color = itemGridCellItem.mWin.ShadeColor;
									if (color.ARGB == 4288256409u)
									{
										tooltipText = tooltipText + '\n' + localizationModel.LocalizeString("UI/Caption/BuildBuy/BuildCatalog:ColumnSizeNotAvailable", new object[0]);
										tooltip = new BuildController.BuildItemTooltip(tooltipText);
									}
									else
									{
										tooltip = new BuildController.BuildItemTooltip(tooltipText, buildBuyProduct.Price, false);
									}
								}
							}
							else
							{
								tooltip = new BuildController.BuildItemTooltip(tooltipText, buildBuyProduct.Price, itemGridCellItem.mWin.ShadeColor.ARGB == 4294967295u);
							}
						}
					}
					else
					{
						IFeaturedStoreItem featuredStoreItem = itemGridCellItem.mTag as IFeaturedStoreItem;
						if (featuredStoreItem != null)
						{
							tooltip = new FeaturedStoreItemTooltip(featuredStoreItem);
						}
					}
					if (tooltip != null)
					{
						// The allowed region runs from the top window's top-left across to its
						// right edge and down to the grid's top edge, so the tooltip is kept above
						// the catalog.
						float y = this.mCurrCatalogGrid.WindowToScreen(new Sims3.SimIFace.Vector2(0f, 0f)).y;
						// The tooltip's top-left is placed its own height above the offset mouse
						// point, so it opens upward.
						Sims3.SimIFace.Vector2 tooltipTopLeft = tooltip.TooltipWindow.Parent.ScreenToWindow(tooltipPosition + TooltipManager.TOOLTIP_OFFSET) - new Sims3.SimIFace.Vector2(0f, tooltip.TooltipWindow.Area.Height);
						Sims3.SimIFace.Vector2 topLeft = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.TopLeft);
						Sims3.SimIFace.Vector2 bottomRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
						bottomRight.y = y;
						Sims3.SimIFace.Rect valid_REGION = new Sims3.SimIFace.Rect(topLeft, bottomRight);
						Sims3.SimIFace.Vector2 topLeft2 = tooltip.TooltipWindow.Parent.WindowToScreen(tooltipTopLeft);
						Sims3.SimIFace.Vector2 bottomRight2 = tooltip.TooltipWindow.Parent.WindowToScreen(tooltipTopLeft + new Sims3.SimIFace.Vector2(tooltip.TooltipWindow.Area.Width, tooltip.TooltipWindow.Area.Height));
						Sims3.SimIFace.Rect rect = new Sims3.SimIFace.Rect(topLeft2, bottomRight2);
						Sims3.SimIFace.Vector2 topLeft3 = rect.TopLeft;
						// Shifted left by its overhang past the right edge.
						if (rect.BottomRight.x > valid_REGION.BottomRight.x)
						{
							topLeft3.x = rect.TopLeft.x - (rect.BottomRight.x - valid_REGION.BottomRight.x);
						}
						if (rect.TopLeft.y < valid_REGION.TopLeft.y)
						{
							topLeft3.y = valid_REGION.TopLeft.y;
						}
						// Checked after the top check, so a tooltip taller than the region ends up
						// aligned to the bottom. Example: a bottom at 520 against a limit of 500
						// moves the top up by 20.
						if (rect.BottomRight.y > valid_REGION.BottomRight.y)
						{
							topLeft3.y = rect.TopLeft.y - (rect.BottomRight.y - valid_REGION.BottomRight.y);
						}
						// The adjusted point is handed back through the ref parameter.
						tooltipPosition = topLeft3;
						return tooltip;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Nothing needs undoing when a tooltip is hidden.
		/// </summary>
		void ITooltippable.NotifyTooltipHidden()
		{
		}

		#endregion
	}
}
