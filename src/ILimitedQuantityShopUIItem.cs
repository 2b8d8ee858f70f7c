/*
 * Shop item with a limited quantity and a flag that hides that count.
 */
namespace Sims3.UI
{
	public interface ILimitedQuantityShopUIItem
	{
		int Quantity
		{
			get;
		}

		bool HideQuantity
		{
			get;
		}
	}
}
