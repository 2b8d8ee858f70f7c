/*
 * Store model behind the UI. It lists featured items filtered for create-a-sim or build-buy
 * categories, returns main menu and TNS lists, and handles purchases. PurchaseFeaturedStoreItem
 * takes a button to enable, a window to hide and a result callback. PurchaseResult takes an item
 * id together with an error code and message.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Store
{
    public interface IStoreUIModel
    {
        int MaxFSI { get; }
        int MaxCASFSI { get; }

        event OnFeaturedItemRemoveErrorDelegate OnFeaturedItemRemoveError;

        List<object> GetCASFeaturedStoreItems(BodyTypes bodyType, OutfitCategories outfitCategory, CASAgeGenderFlags flags, bool isHat);
        List<object> GetBBFeaturedStoreItems(UserToolUtils.BuildBuyProductType type);
        /// <summary>
        /// Filters by several category bit masks, with separate include and exclude masks for room
        /// subcategories and rooms.
        /// </summary>
        List<object> GetBBFeaturedStoreItems(UInt32 buyCategoryFlag, UInt32 buildCategoryFlag, UInt64 buySubCategoryFlag, UInt64 buySubCategory2Flag, UInt64 buyRoomSubCategoryFlag, UInt64 excludeBuyRoomSubCategoryFlag, UInt32 includeRoomFlag, UInt32 excludeRoomFlag, UInt32 showAllInCatFlag);
        //Returns the main menu items
        List<IFeaturedStoreItem> GetMainMenuFeaturedStoreItems();
        bool PurchaseFeaturedStoreItem(IFeaturedStoreItem item, Button buttonToEnable, WindowBase windowToHide, FeatureItemPurchaseResult resultFunc);
        void PurchaseResult(ulong itemID, uint errorCode, string errorMessage);
        void LoginDialogEvent(bool bAccept);
        //TNS items
        List<IFeaturedStoreItem> GetFeaturedTNSItems();
        List<IFeaturedStoreItem> GetFeaturedTNSListItems();
        bool IsSims4Launched();
    }
}
