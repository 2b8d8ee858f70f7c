/*
 * Builds a tooltip for a featured store set. It fills the same text fields as the single-item
 * tooltip, shows the set's thumbnail, and fills a grid with one thumbnail cell per set item,
 * capped at 40. Once the grid has its final height, the whole tooltip window grows or shrinks by
 * the same amount. AddPresetsGridItem loads one cell layout per item and enforces the cap.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI.Store
{
	public class FeaturedStoreSetTooltip : Tooltip
	{
		// Nested Types
		private enum TooltipControlIDs : uint
		{
			ItemNameText = 0x05DB9911,
			ItemDescriptionText = 0x05DB9914,
			PriceText = 0x05DB9912,
			SaleText = 0x05DB9913,
			AutoSizer = 0x05DB9915,
			ImageWindow = 0x0F7E4F40,
			ItemsInSetGrid = 0x0F7E4F41,
			MoreItemsText = 0x0F7E4F42,
		}
		
		// Fields
		private const string kLayoutName = "CASFeaturedSetTooltip";
		private const int kTooltipWinExportID = 1;
		/// <summary>
		/// The literal 40 below, used for the more-items check, the localized caption and the cell
		/// cap, matches this value.
		/// </summary>
		private const int kMaxItems = 40;
		
		// Methods
		public FeaturedStoreSetTooltip(IFeaturedStoreItem storeItem) : base("CASFeaturedSetTooltip", 1)
		{
			Text fieldText = (this.mTooltipWindow.GetChildByID(0x05DB9911, true) as Text);
			Color color = fieldText.TextColor;
			fieldText.Caption = storeItem.Name;
			fieldText = (this.mTooltipWindow.GetChildByID(0x05DB9912, true) as Text);
			fieldText.Caption = storeItem.PriceString;
			fieldText = (this.mTooltipWindow.GetChildByID(0x05DB9914, true) as Text);
			fieldText.Caption = storeItem.Description;
			fieldText = (this.mTooltipWindow.GetChildByID(0x05DB9913, true) as Text);
			fieldText.Caption = storeItem.SaleInfo;
			fieldText.TextColor = color;
			// With no sale info, the sale field collapses to zero height before the fields are
			// autosized.
			if (string.IsNullOrEmpty(fieldText.Caption))
			{
				Rect area = fieldText.Area;
				area.Height = 0f;
				fieldText.Area = area;
			}
			Window setImageWindow = (this.mTooltipWindow.GetChildByID(0x0F7E4F40, true) as Window);
			ImageDrawable setImage = (setImageWindow.Drawable as ImageDrawable);
			if (setImage != null)
			{
				setImage.Image = UIUtils.GetUIImageFromThumbnailKey(storeItem.ThumbKey);
			}
			List<ulong> setItems = storeItem.SetItems;
			// Example: a 55-item set shows the caption with 40 and 55, and AddPresetsGridItem
			// stops after 40 cells.
			if (setItems.Count > 40)
			{
				fieldText = (this.mTooltipWindow.GetChildByID(0x0F7E4F42, true) as Text);
				fieldText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:MoreItemsAvailable", new object[] {
					40,
					setItems.Count});
			}
			AutosizeBaseController autosizeController = (this.mTooltipWindow.GetChildByID(0x05DB9915, true) as AutosizeBaseController);
			autosizeController.AutosizeFields();
			ItemGrid setItemsGrid = (this.mTooltipWindow.GetChildByID(0x0F7E4F41, true) as ItemGrid);
			setItemsGrid.Clear();
			// The height is measured after Clear and before any cells are added, as the baseline
			// for the later resize.
			float originalGridHeight = setItemsGrid.Area.Height;
			// A set with zero or one item gets no cells, so the grid and tooltip heights stay
			// unchanged.
			if (setItems.Count > 1)
			{
				ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);
				foreach (ulong setItemId in setItems)
				{
					// Each cell's thumbnail is built from the item's product preset key at Large
					// size.
					UIImage thumbnail = UIUtils.GetUIImageFromThumbnailKey(new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(setItemId, 0), ThumbnailSize.Large));
					this.AddPresetsGridItem(setItemsGrid, layoutKey, setItemId, thumbnail, ResourceKeyContentCategory.kInstalled);
				}
				// Rounds up the row count. Example: 10 cells in 4 columns gives 10/4 = 2, with a
				// remainder of 2, so 3 rows.
				setItemsGrid.VisibleRows = (uint)setItemsGrid.Count / setItemsGrid.VisibleColumns;
				if ((uint)setItemsGrid.Count % setItemsGrid.VisibleColumns != 0)
				{
					setItemsGrid.VisibleRows++;
				}
				// Each row takes one cell height plus padding, so 3 rows of 60 with 4 padding
				// gives 192.
				float gridHeight = (setItemsGrid.CellArea.y + setItemsGrid.CellPadding.Height) * (float) setItemsGrid.VisibleRows;
				Rect area = setItemsGrid.Area;
				area.Height = gridHeight;
				setItemsGrid.Area = area;
			}
			float newGridHeight = setItemsGrid.Area.Height;
			// Example: a grid going from 100 to 192 makes the tooltip 92 taller, so the other
			// fields keep their space.
			if (originalGridHeight != newGridHeight)
			{
				Rect tooltipArea = this.mTooltipWindow.Area;
				tooltipArea.Height += newGridHeight - originalGridHeight;
				this.mTooltipWindow.Area = tooltipArea;
			}
		}
		
		/// <summary>
		/// Returns without adding anything when the content type is disabled or the grid already
		/// holds 40 cells.
		/// </summary>
		private void AddPresetsGridItem(ItemGrid grid, ResourceKey layoutKey, object data, UIImage thumbnailA, ResourceKeyContentCategory contentType)
		{
			if (UIUtils.IsContentTypeDisabled(contentType))
			{
				return;
			}
			if (grid.Count >= 40)
			{
				return;
			}
			WindowBase cellWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
			if (cellWindow != null)
			{
				// The same child ID is looked up twice, once as a CustomContentIcon and once as a
				// Window for the thumbnail.
				CustomContentIcon icon = (cellWindow.GetChildByID(0x05AC1600, true) as CustomContentIcon);
				if (icon != null)
				{
					icon.Visible = true;
					// The only caller passes a boxed ulong, so these calls never set ContentType.
					if (data is ResourceKey)
					{
						icon.ContentType = contentType;
					}
				}
				Window thumbWindow = (cellWindow.GetChildByID(0x05AC1600, true) as Window);
				if (thumbWindow != null)
				{
					ImageDrawable thumbDrawable = (thumbWindow.Drawable as ImageDrawable);
					if (thumbDrawable != null)
					{
						thumbDrawable.Image = thumbnailA;
					}
				}
				// The cell keeps the item id as its data alongside the loaded window.
				grid.AddItem(new ItemGridCellItem(cellWindow, data));
			}
		}
	}
}
