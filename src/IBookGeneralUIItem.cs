/*
 * Book shop item that adds a genre string to the common book fields.
 */
using Sims3.SimIFace.BuildBuy;

namespace Sims3.UI
{
	public interface IBookGeneralUIItem : IBookUIItem, IShoppingUIItem, IShopItem
	{
		string Genre
		{
			get;
		}
	}
}
