using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// The interface for all shop items.
    /// </summary>
    public interface IShopItem
    {
        /// <summary>
        /// The display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The store item ID.
        /// </summary>
        string StoreUIItemID { get; }

        /// <summary>
        /// The original price.
        /// </summary>
        int OrigPrice { get; }

        /// <summary>
        /// The actual price.
        /// </summary>
        int ActualPrice { get; }

        /// <summary>
        /// The thumbnail.
        /// </summary>
        ThumbnailKey Thumbnail { get; }
    }
}
