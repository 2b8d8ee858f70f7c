namespace Sims3.UI
{
    /// <summary>
    /// The interface for the shopping UI item.
    /// </summary>
    public interface IShoppingUIItem : IShopItem
    {
        /// <summary>
        /// If <c>true</c>, we're selling this item at a discounted price.
        /// </summary>
        bool HasCoupon { get; }
    }
}
