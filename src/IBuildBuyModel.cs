/*
 * Base model contract shared by build and buy modes; IBuildModel and IBuyModel both extend it. It
 * answers object queries by ObjectGuid, such as thumbnails, presets, catalog name, description,
 * value and product. Funds are reported through AvailableFunds and the FundsChanged event, and
 * moodlet data is loaded and read. It also moves a lot between blueprint, buy and design modes by
 * lot id.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI.Hud;
using Sims3.UI.InteriorDesigner;
using System;

namespace Sims3.UI
{
	public interface IBuildBuyModel
	{
		bool FromGameEntry
		{
			get;
		}

		event FundsChangedDelegate FundsChanged;

		event Store.StoreTNSItemSelected StoreTNSItemSelected;

		void OnEnteredDesignMode();

		void OnStoreTNSItemSelected(Store.IFeaturedStoreItem product);

		bool IsCommunityLot(ulong lotId);

		bool NoCharge();

		ThumbnailKey GetObjectThumbnailKey(ObjectGuid objGuid, ThumbnailSize size);

		ThumbnailKey GetObjectProductThumbnailKey(ObjectGuid objGuid, ThumbnailSize size);

		uint[] GetObjectPresetIdList(ObjectGuid objGuid);

		string GetPresetString(ResourceKey objKey);

		string GetObjectCatalogName(ObjectGuid objGuid);

		string GetObjectDescription(ObjectGuid objGuid);

		int GetObjectValue(ObjectGuid objGuid);

		void UnhideAndAddToWorld(ObjectGuid objGuid);

		ResourceKey GetObjectProductKey(ObjectGuid objGuid);

		BuildBuyProduct GetObjectProduct(ObjectGuid objGuid);

		void LoadMoodletXML();

		/// <summary>
		/// Returns a bool and hands the localized name back through an out parameter, which is
		/// assigned whenever the method returns normally.
		/// </summary>
		bool MoodletEffectData(uint id, out string localizedName);

		bool MoodletIconData(uint id, out string localizedName, out ResourceKey resourceKey);

		/// <summary>
		/// iconId and iconDegree are ref parameters, so the caller must assign them before the
		/// call, unlike the out parameters of the moodlet lookups above.
		/// </summary>
		bool GetMoodletIconInfo(ObjectGuid objGuid, ref uint iconId, ref uint iconDegree);

		uint[] GetMoodletEffectTextIds(ObjectGuid objGuid);

		uint[] GetMoodletEffectTextValues(ObjectGuid objGuid);

		int AvailableFunds
		{
			get;
		}

		IInventory FamilyInventory
		{
			get;
		}

		IBBCollectionInfo CollectionInfo
		{
			get;
		}

		IRenovationModel InteriorDesignerModel
		{
			get;
		}

		Vector3 GetLotPosition(ulong lotId);

		void EnterBlueprintMode(ulong lotId);

		void ExitBlueprintMode();

		void TransitionToBlueprintMode(ulong lotId, bool isBuyMode);

		void TransitionToBuyMode(ulong lotId, EventArgs optionalArgs);

		bool IsResort(ulong lotId);
	}
}
