/*
 * Buy-mode model contract layered on IBuildBuyModel, covering mode entry and exit, product
 * filtering and selection, selling, and shop mode. It also keeps catalog browsing state: the
 * current catalog button id and the last room, category and subcategory filters, set and read per
 * key.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using System.Collections.Generic;
using System;

namespace Sims3.UI
{
	public interface IBuyModel : IBuildBuyModel
	{
		void EnterBuyMode(ulong lotId);

		void ExitBuyMode();

		void TransitionToBuildMode(ulong lotId, EventArgs optionalArgs);

		bool GetShowBuyProduct(BuildBuyProduct product, uint categoryFlags);

		void SelectBuyProduct(BuildBuyProduct product, bool bHide);

		void SelectBuyPreset(BuildBuyPreset preset, bool bHide);

		bool CanObjectBeSold(ObjectGuid obj);

		string ActorsUsingObject(ObjectGuid obj);

		uint GetBuildCurrCatalogButtonId();
		void SetBuildCurrCatalogButtonId(uint id);
		bool IsCurrCatalogButtonIdSet();

		uint GetLastRoomFilter();

		void SetLastRoomFilter(uint filter);

		/// <summary>
		/// Paired with SetLastRoomSubCategoryFilter, which takes the same key and value types; the
		/// value is a ref parameter, so the caller must assign it before the call.
		/// </summary>
		bool GetLastRoomSubCategoryFilter(uint key, ref int value);

		void SetLastRoomSubCategoryFilter(uint key, int value);

		bool GetLastCategoryFilter(uint key, ref uint value);

		void SetLastCategoryFilter(uint key, uint value);

		/// <summary>
		/// Returns two ulong values through ref parameters, matching the two values that
		/// SetLastSubCategoryFilter takes.
		/// </summary>
		bool GetLastSubCategoryFilter(uint key, ref ulong value, ref ulong value2);

		void SetLastSubCategoryFilter(uint key, ulong value, ulong value2);

		void SellAllItems(List<ObjectGuid> itemsToSell);

		/// <summary>
		/// Shop mode is switched with a callback, and IsInShopMode reads the flag back.
		/// </summary>
		void SetShopMode(bool enabled, Function updateCallback);

		bool IsInShopMode();

		void SimPointsChanged();
	}
}
