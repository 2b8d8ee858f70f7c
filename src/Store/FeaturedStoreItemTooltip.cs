/*
 * Fills a featured store item tooltip layout with the item's name, price, description and sale
 * info, then has the layout's autosize controller fit the fields to the new text.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.UI.Store
{
	public class FeaturedStoreItemTooltip : Tooltip
	{
		// Nested Types
		private enum TooltipControlIDs : uint
		{
			ItemNameText = 0x05DB9911,
			ItemDescriptionText = 0x05DB9914,
			PriceText = 0x05DB9912,
			SaleText = 0x05DB9913,
			AutoSizer = 0x05DB9915,
		}
		
		// Fields
		private const string kLayoutName = "CASFeaturedItemTooltip";
		private const int kTooltipWinExportID = 1;
		
		// Methods
		public FeaturedStoreItemTooltip(IFeaturedStoreItem storeItem) : base("CASFeaturedItemTooltip", 1)
		{
			Text text1 = (this.mTooltipWindow.GetChildByID(0x05DB9911, true) as Text);
			// The name field's color is captured here and applied to the sale field below, so both
			// draw in the same color.
			Color color = text1.TextColor;
			text1.Caption = storeItem.Name;
			text1 = (this.mTooltipWindow.GetChildByID(0x05DB9912, true) as Text);
			text1.Caption = storeItem.PriceString;
			text1 = (this.mTooltipWindow.GetChildByID(0x05DB9914, true) as Text);
			text1.Caption = storeItem.Description;
			text1 = (this.mTooltipWindow.GetChildByID(0x05DB9913, true) as Text);
			text1.Caption = storeItem.SaleInfo;
			text1.TextColor = color;
			AutosizeBaseController controller1 = (this.mTooltipWindow.GetChildByID(0x05DB9915, true) as AutosizeBaseController);
			// Runs after every caption is set, so the sizes are computed from the final text.
			controller1.AutosizeFields();
		}
	}
}
