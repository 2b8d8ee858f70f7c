using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI.Store
{
	/// <summary>
	/// Tooltip for a featured store set: the item texts, a thumbnail, and a grid of up to 40 set
	/// items that resizes the tooltip.
	/// </summary>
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
			// An empty sale note is collapsed to zero height so it takes no room.
			if (string.IsNullOrEmpty(fieldText.Caption))
			{
				Rect area = fieldText.Area;
				area.Height = 0f;
				fieldText.Area = area;
			}
			Window window1 = (this.mTooltipWindow.GetChildByID(0x0F7E4F40, true) as Window);
			ImageDrawable drawable1 = (window1.Drawable as ImageDrawable);
			if (drawable1 != null)
			{
				drawable1.Image = UIUtils.GetUIImageFromThumbnailKey(storeItem.ThumbKey);
			}
			List<ulong> setItems = storeItem.SetItems;
			// With more than 40 items, e.g. 55, the note reports that 40 of 55 are shown.
			if (setItems.Count > 40)
			{
				fieldText = (this.mTooltipWindow.GetChildByID(0x0F7E4F42, true) as Text);
				fieldText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:MoreItemsAvailable", new object[] {
					40,
					setItems.Count});
			}
			AutosizeBaseController controller1 = (this.mTooltipWindow.GetChildByID(0x05DB9915, true) as AutosizeBaseController);
			controller1.AutosizeFields();
			ItemGrid grid1 = (this.mTooltipWindow.GetChildByID(0x0F7E4F41, true) as ItemGrid);
			grid1.Clear();
			float single1 = grid1.Area.Height;
			// The grid is filled only for sets of two or more items, otherwise it stays cleared at
			// its layout height.
			if (setItems.Count > 1)
			{
				ResourceKey key1 = ResourceKey.CreateUILayoutKey("CatalogPreviewPresetItem", 0);
				foreach (ulong setItemId in setItems)
				{
					UIImage image1 = UIUtils.GetUIImageFromThumbnailKey(new ThumbnailKey(UserToolUtils.GetFeatureItemProductPresetKey(setItemId, 0), ThumbnailSize.Large));
					this.AddPresetsGridItem(grid1, key1, setItemId, image1, ResourceKeyContentCategory.kInstalled);
				}
				// Rows are rounded up: 10 items over 4 columns gives 2 rows plus 1 for the
				// remainder, so 3.
				grid1.VisibleRows = (uint)grid1.Count / grid1.VisibleColumns;
				if ((uint)grid1.Count % grid1.VisibleColumns != 0)
				{
					grid1.VisibleRows++;
				}
				float single2 = (grid1.CellArea.y + grid1.CellPadding.Height) * (float) grid1.VisibleRows;
				Rect area = grid1.Area;
				area.Height = single2;
				grid1.Area = area;
			}
			float single3 = grid1.Area.Height;
			// The tooltip grows or shrinks by exactly the change in grid height.
			if (single1 != single3)
			{
				Rect area1 = this.mTooltipWindow.Area;
				area1.Height += single3 - single1;
				this.mTooltipWindow.Area = area1;
			}
		}
		
		private void AddPresetsGridItem(ItemGrid grid, ResourceKey layoutKey, object data, UIImage thumbnailA, ResourceKeyContentCategory contentType)
		{
			if (UIUtils.IsContentTypeDisabled(contentType))
			{
				return;
			}
			// Never adds more than 40 items, matching the limit in the "more items" note.
			if (grid.Count >= 40)
			{
				return;
			}
			WindowBase window1 = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
			if (window1 != null)
			{
				CustomContentIcon icon1 = (window1.GetChildByID(0x05AC1600, true) as CustomContentIcon);
				if (icon1 != null)
				{
					icon1.Visible = true;
					if (data is ResourceKey)
					{
						icon1.ContentType = contentType;
					}
				}
				// The same child id is looked up as a Window to set the thumbnail drawable.
				Window window2 = (window1.GetChildByID(0x05AC1600, true) as Window);
				if (window2 != null)
				{
					ImageDrawable drawable1 = (window2.Drawable as ImageDrawable);
					if (drawable1 != null)
					{
						drawable1.Image = thumbnailA;
					}
				}
				grid.AddItem(new ItemGridCellItem(window1, data));
			}
		}
	}
}
