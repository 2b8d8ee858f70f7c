using System.Collections.Generic;

namespace Sims3.UI
{
    /// <summary>
    /// An interface to define the shopping model.
    /// </summary>
    public interface IShoppingModel
    {
        /// <summary>
        /// allows UI to control camera.  called when shopping mode is entered 
        /// </summary>
        void EnterShoppingMode();
        /// <summary>
        /// allows UI to control camera.  called when shopping mode is exited
        /// </summary>
        void ExitShoppingMode();

        /// <summary>
        /// buys multiple items in one transaction
        /// </summary>
        /// <param name="bothList">Dictionary containing all items to be purchased and the amounts to purchase</param>
        /// <returns>The result of the purchase</returns>
        BuyResult BuyMultipleItems(Dictionary<IShopItem, int> bothList);

        /// <summary>
        /// Holds the result of the most recent recipe purchase or item purchase.
        /// </summary>
        BuyResult BuyRecipeResult { get; }

        BuyResult BuyItemResult { get; }

        /// <summary>
        /// Creates a list of sellable objects.
        /// </summary>
        /// <returns>The list.</returns>
        List<ISellableUIItem> CreateSellableObjectsList();

        /// <summary>
        /// Sells items to the store.
        /// </summary>
        /// <param name="items">The items.</param>
        void SellItems(List<ISellableUIItem> items);

        /// <summary>
        /// Saves a shopping cart externally so that the same cart will pop up when he enters the store again.
        /// </summary>
        void SaveCart(List<IShopItem> loadedCart);

        /// <summary>
        /// The total funds available to the household.
        /// </summary>
        int TotalFunds { get; }

        /// <summary>
        /// The name of the store.
        /// </summary>
        string StoreName { get; }

        /// <summary>
        /// If true, the UI should hide the sell tab.
        /// </summary>
        bool HideSellTab { get; }

        /// <summary>
        /// Is there a sale in progress?
        /// </summary>
        bool SaleActive { get; }

        /// <summary>
        /// Is the current store open for consignment business?
        /// </summary>
        bool IsConsignment { get; }
    }
}
