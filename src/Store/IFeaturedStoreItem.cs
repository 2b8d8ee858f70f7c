/*
 * A store item offered for purchase, with price and sale info, thumbnails, moodlet effect data,
 * set membership and world details; FeatureItemPurchaseResult reports success for an item's
 * InstanceID.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI.Store
{
    public delegate void FeatureItemPurchaseResult(ulong InstanceID, bool success);

    public interface IFeaturedStoreItem
    {
        string Name { get; }
        string Description { get; }
        string OFBId { get; }
        string SaleInfo { get;}
        ThumbnailKey ThumbKey { get;}
        int Price { get; }
        int Score { get; }
        string PriceString { get; }
        ulong InstanceID { get; }
        bool IsSale { get; }
        /// <summary>
        /// Fills the icon id and degree through its ref parameters and returns a bool.
        /// </summary>
        bool GetMoodletIconInfo(ref uint iconId, ref uint iconDegree);
        uint[] GetMoodletEffectTextIds();
        uint[] GetMoodletEffectTextValues();
        List<ThumbnailKey> PresetThumbs { get; }
        /// <summary>
        /// Ids of the items in a set; GetItemFromSet looks one up by its id.
        /// </summary>
        List<ulong> SetItems { get; }
        IFeaturedStoreItem GetItemFromSet(ulong itemId);
        string CustomTNSHeader { get; }
        uint CategoryFlags { get; }
        ThumbnailKey WorldBannerKey { get; }
        string WorldFileName { get; }
        uint NumberOfLots { get; }
        string MainMenuSetURLPathName { get; }
        bool IsMainMenuSetItem();
    }
}
