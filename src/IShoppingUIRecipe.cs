using System.Collections.Generic;

namespace Sims3.UI
{
    /// <summary>
    /// The interface for the shopping UI recipe item.
    /// </summary>
    public interface IShoppingUIRecipe : IShopItem
    {
        /// <summary>
        /// The ingredients for the recipe.
        /// </summary>
        List<IShoppingUIItem> ItemsForRecipe { get; }
    }
}
