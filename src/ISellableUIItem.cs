using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// The interface for all sellable UI items.
    /// </summary>
    public interface ISellableUIItem : IShopItem
    {
        /// <summary>
        /// The number in the player's inventory.
        /// </summary>
        int NumInInventory { get; set; }

        /// <summary>
        /// The GUID of the inventory item.
        /// </summary>
        ObjectGuid ItemRef { get; }
    }
}
