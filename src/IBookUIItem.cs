/*
 * Shared book fields (author, title and page count) layered over a shop item.
 */
using Sims3.SimIFace.BuildBuy;

namespace Sims3.UI
{
	public interface IBookUIItem : IShoppingUIItem, IShopItem
	{
		string Author
		{
			get;
		}

		string Title
		{
			get;
		}

		int PageCount
		{
			get;
		}
	}
}
