/*
 * Sellable shop item that also reports how many days remain.
 */
using Sims3.SimIFace.BuildBuy;

namespace Sims3.UI
{
	public interface ICancelSellableUIItem : ISellableUIItem, IShopItem
	{
		int DaysRemaining
		{
			get;
		}
	}
}
