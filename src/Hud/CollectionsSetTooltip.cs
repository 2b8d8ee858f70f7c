/*
 * Builds a hover tooltip for a collection from the CASFeaturedItemTooltip layout. The constructor
 * sets the name and description captions from the collection data and disables the price and sale
 * text. It then has the auto-sizer fit the window around the new text.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
	public class CollectionsSetTooltip : Tooltip
	{
		private enum TooltipControlIDs : uint
		{
			ItemNameText = 98277649u,
			ItemDescriptionText = 98277652u,
			PriceText = 98277650u,
			SaleText = 98277651u,
			AutoSizer = 98277653u
		}

		private const string kLayoutName = "CASFeaturedItemTooltip";

		private const int kTooltipWinExportID = 1;

		public CollectionsSetTooltip(IBBCollectionData collectionData)
			: base("CASFeaturedItemTooltip", 1)
		{
			Text text = mTooltipWindow.GetChildByID(98277649u, true) as Text;
			text.Caption = collectionData.CollectionName;
			text = (mTooltipWindow.GetChildByID(98277650u, true) as Text);
			text.Enabled = false;
			text = (mTooltipWindow.GetChildByID(98277652u, true) as Text);
			text.Caption = collectionData.CollectionDesc;
			text = (mTooltipWindow.GetChildByID(98277651u, true) as Text);
			text.Enabled = false;
			// Sizing runs after the captions are set so it measures the collection's text rather
			// than the layout's default text.
			AutosizeBaseController autosizeBaseController = mTooltipWindow.GetChildByID(98277653u, true) as AutosizeBaseController;
			autosizeBaseController.AutosizeFields();
		}
	}
}
