// Stand-in for the host: the engine's build/buy user tools and product catalog.
using System;
using System.Collections.Generic;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.SimIFace
{
	public static class UserToolUtils
	{
		// Product type numbers as BuildController's caption table and catalog lists use them
		// (0 wall, 1 wall pattern, 2 floor pattern, 3 deck, 4 object, 6 roof, 7 roof pattern,
		// 8 fence, 15 sculpt brush, 16 stairs, 17 railings, 18 paint brush, 19 fireplace,
		// 20 column, 26 half wall, 31 curved pool, 51 collections); -1 is no product.
		public enum BuildBuyProductType : uint
		{
			Wall = 0,
			WallPattern = 1,
			WallPatternProduct = WallPattern,
			Walls = WallPattern,
			FloorPattern = 2,
			FloorPatternProduct = FloorPattern,
			Floor = FloorPattern,
			Deck = 3,
			Foundation = Deck,
			FoundationProduct = Deck,
			FoundationEdge = Deck,
			Object = 4,
			ObjectProduct = Object,
			Basement = 5,
			Roof = 6,
			RoofProduct = Roof,
			SlopedRoof = Roof,
			RoofPattern = 7,
			RoofPatternProduct = RoofPattern,
			Fence = 8,
			SlotPreset = 9,
			PoolRequiredObject = 10,
			StairRailing = 11,
			TerrainBrush = 15,
			ModularStairs = 16,
			Stairs = ModularStairs,
			StairwayProduct = ModularStairs,
			ModularRailings = 17,
			Railing = ModularRailings,
			RailingProduct = ModularRailings,
			GroundCover = 18,
			BUILDBUY_PRODUCT_COLUMN = 20,
			WaterBrush = 23,
			HalfWall = 26,
			WallFacing = HalfWall,
			BUILDBUY_PRODUCT_POOL_CURVEDADJUSTABLE = 31,
			CurvedPoolsAdjustable = BUILDBUY_PRODUCT_POOL_CURVEDADJUSTABLE,
			BUILDBUY_PRODUCT_FOUNTAIN_CURVEDADJUSTABLE = 32,
			CurvedFountainsAdjustable = BUILDBUY_PRODUCT_FOUNTAIN_CURVEDADJUSTABLE,
			Collections = 51,
			None = 0xFFFFFFFF
		}

		public enum ToolInputID : uint
		{
			EditTerrainRadiusSlider,
			EditTerrainFalloffSlider,
			SetSoftness = EditTerrainFalloffSlider,
			ModularStairsSlider,
			ModularStairsRailing,
			POOL_ARCRAD_ALL,
			SellNeighborhoodPloppable,
			buildbuy_click_AcceptBuySell,
			kObjectPickupOrTransferId,
			kObjectPlacementIsFromInventoryId,
			kTIDClearUserToolData
		}

		public enum TriggerAction : uint
		{
			TriggerPressed,
			TriggerReleased,
			kAcceptCancelOperation,
			kBeginMouseOver = kAcceptCancelOperation,
			kPieMenuHorizontal
		}

		public enum UserToolMouseEventType : uint
		{
			MOUSEEVENT_LEFT_BUTTON_DOWN,
			MOUSEEVENT_LEFT_BUTTON_UP,
			MOUSEEVENT_MOVED,
			MOUSEEVENT_LOST_FOCUS,
			kMouseMoveToPosition,
			MouseUp
		}

		public enum UserToolType : uint
		{
			CancelUserTool
		}

		public enum LiveDragCallbacks
		{
			IsFromInventorySingleObj,
			IsFromInventoryMultipleObjs
		}

		public enum UnparentingStyle
		{
		}

		public class BuildBuyGenericEventArgs : EventArgs
		{
			private uint mFuncID;
			private uint mToolID;

			public BuildBuyGenericEventArgs(uint funcID, uint toolID, uint param)
			{
				mFuncID = funcID;
				mToolID = toolID;
			}

			public uint FuncID
			{
				get { return mFuncID; }
			}

			public uint ToolID
			{
				get { return mToolID; }
			}
		}

		public delegate void BuildBuyGenericEventHandler(object sender, BuildBuyGenericEventArgs eventArgs);

		public delegate void CollectionChangedDelegate();

		public static event BuildBuyGenericEventHandler BuildBuyGenericEvent;

		public static event CollectionChangedDelegate OnCollectionChanged;

		// The user tool in use: the last generic message below 100 (4 is the hand tool, 11 the design tool); the higher
		// messages are requests to it, 100 the undo.
		private const uint kHandTool = 4;
		private const uint kDesignTool = 11;
		private const uint kUndo = 100;
		private static uint sUserTool;
		// The placed object the hand tool's button went down on, to lift once the mouse moves.
		private static ObjectGuid sPressed = ObjectGuid.InvalidObjectGuid;

		public static void UserToolGeneric(uint message, ResourceKey key)
		{
			if (message < kUndo)
			{
				sUserTool = message;
			}
			else if (message == kUndo)
			{
				ObjectDesigner.UndoDesign();
			}
		}

		public static void SetCurrentUserTool(uint toolID, ResourceKey arg1, ResourceKey arg2, ResourceKey arg3, string arg4, uint flags)
		{
		}

		public static void SetUserToolMode(uint mode)
		{
		}

		// Accepting a sale sells what the hand tool holds.
		public static void ToolInputGeneric(ToolInputID id, float value1, float value2, int data1 = 0, int data2 = 0)
		{
			if (id == ToolInputID.buildbuy_click_AcceptBuySell)
			{
				World.HandToolEdit(World.eEditTypeHandTool.kEditType_Sell);
			}
		}

		// The design tool designs what the button goes down on; the empty hand tool lifts the object under the cursor
		// (the scene pick the start gives) once the mouse moves; letting go drops what the hand tool holds.
		public static void ForwardUserToolMouseEvent(UserToolMouseEventType type, float x, float y, uint mouseKey, uint modifiers)
		{
			if (type == UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_DOWN && sUserTool == kDesignTool)
			{
				World.StartDesignMode();
			}
			else if (type == UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_DOWN && sUserTool == kHandTool && World.HandToolGetObjectHeld() == ObjectGuid.InvalidObjectGuid)
			{
				sPressed = new ObjectGuid(CatalogAnswer("UIManager.GetPickInfo.objectId", 0ul));
			}
			else if (type == UserToolMouseEventType.MOUSEEVENT_MOVED && sPressed != ObjectGuid.InvalidObjectGuid)
			{
				World.HandToolLift(sPressed);
				sPressed = ObjectGuid.InvalidObjectGuid;
			}
			else if (type == UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_UP)
			{
				sPressed = ObjectGuid.InvalidObjectGuid;
				World.HandToolDrop();
			}
		}

		public static void ForwardUserToolTriggerEvent(TriggerAction action, uint triggerCode)
		{
		}

		public static void CheckAndForwardUserToolTriggerEvent(TriggerAction action, uint triggerCode)
		{
		}

		// Closing the user tools lets go of what the hand tool holds.
		public static void OnClose()
		{
			sPressed = ObjectGuid.InvalidObjectGuid;
			World.HandToolDetach();
		}

		public static bool TerrainPaintToolActive()
		{
			return false;
		}

		public static bool TerrainSculptToolActive()
		{
			return false;
		}

		// Null: no reason found that stops the object from being deleted.
		public static string CheckDeleteObject(ObjectGuid objectGuid)
		{
			return null;
		}

		public static bool IsBlueprintOnLot()
		{
			return BlueprintOnLot;
		}

		public static void DeleteBlueprintsOnLot()
		{
			BlueprintOnLot = false;
		}

		public static BuildBuyProduct GetProduct(BuildBuyProductType type, ResourceKey key)
		{
			return null;
		}

		public static List<object> GetProductList(BuildBuyProductType type)
		{
			return new List<object>();
		}

		public static List<object> GetProductSet(BuildBuyProductType type, uint productSetId)
		{
			return new List<object>();
		}

		// The object products the engine has loaded (none unless a test adds some, or the start answers
		// them under "UserToolUtils.Products"), as the category masks pick them.
		public static readonly List<BuildBuyProduct> Products = new List<BuildBuyProduct>();
		public static Func<string, Type, object> Catalog;

		// What the start answers under the name (through Catalog), else the plain answer.
		internal static T CatalogAnswer<T>(string name, T plain)
		{
			object answer = Catalog?.Invoke(name, typeof(T));
			return answer != null ? (T)answer : plain;
		}

		// Whether the lot holds a placed blueprint (the hand tool placed one, not deleted since).
		public static bool BlueprintOnLot;

		// A product is listed when it shares a bit with each mask: the buy and build categories, the subcategory, the second
		// subcategory and the room subcategory; a mask of every bit lists every product.
		public static List<object> GetObjectProductListFiltered(uint buyCategoryFlags, uint buildCategoryFlags, ulong buySubCategoryFlags, ulong buySubCategory2Flags, ulong buyRoomSubCategoryFlags, ulong filterFlags, uint roomTypeFlags, uint roomTypeFlagsToExclude, uint flags)
		{
			return CatalogAnswer("UserToolUtils.Products", Products).FindAll(p => InMask(p.BuyCategoryFlags, buyCategoryFlags, uint.MaxValue) && InMask(p.BuildCategoryFlags, buildCategoryFlags, uint.MaxValue)
				&& InMask(p.BuySubCategoryFlags, buySubCategoryFlags, ulong.MaxValue) && InMask(p.BuySubCategory2Flags, buySubCategory2Flags, ulong.MaxValue)
				&& InMask(p.BuyRoomSubCategoryFlags, buyRoomSubCategoryFlags, ulong.MaxValue)).ConvertAll(p => (object)p);
		}

		private static bool InMask(ulong productFlags, ulong mask, ulong every)
		{
			return mask == every || (productFlags & mask) != 0;
		}

		public static uint[] GetObjectProductPresetIdList(ResourceKey productKey)
		{
			return new uint[0];
		}

		public static List<object> GetDeckProductListByType(uint deckType, int orientation)
		{
			return new List<object>();
		}

		public static List<object> GetFloorPatternProductListByType(uint category)
		{
			return new List<object>();
		}

		public static List<object> GetFloorPatternPresetListByType(uint category)
		{
			return new List<object>();
		}

		public static List<object> GetWallPatternProductListByType(uint category)
		{
			return new List<object>();
		}

		// The wall pattern presets the engine has loaded: what the start answers under "UserToolUtils.WallPatterns".
		public static List<object> GetWallPatternPresetListByType(uint category)
		{
			return CatalogAnswer("UserToolUtils.WallPatterns", new List<BuildBuyPreset>()).ConvertAll(p => (object)p);
		}

		public static List<object> GetRoofProductList(bool diagonal)
		{
			return new List<object>();
		}

		public static List<object> GetTerrainProductListByCategory(uint category)
		{
			return new List<object>();
		}

		public static List<object> GetCollectionPresetList(ulong collectionId)
		{
			return new List<object>();
		}

		// The collections the engine was given: their names by id, and the order last set.
		public static readonly Dictionary<ulong, string> CollectionNames = new Dictionary<ulong, string>();
		public static ulong[] CollectionOrder = new ulong[0];
		private static ulong sLastCollectionId = 0x1000;

		// A change asked with notify is reported to those listening (the game's collection info, the catalogs).
		public static ulong CreateNewCollection(string name, uint productVersion, ResourceKey iconKey, bool notify)
		{
			CollectionNames[++sLastCollectionId] = name;
			CollectionChanged(notify);
			return sLastCollectionId;
		}

		public static void ModifyCollectionInfo(ulong collectionId, string name, uint productVersion, ResourceKey iconKey, bool notify)
		{
			CollectionNames[collectionId] = name;
			CollectionChanged(notify);
		}

		public static void DeleteCollection(ulong collectionId, bool notify)
		{
			CollectionNames.Remove(collectionId);
			CollectionChanged(notify);
		}

		private static void CollectionChanged(bool notify)
		{
			if (notify)
			{
				OnCollectionChanged?.Invoke();
			}
		}

		public static void SetCollectionOrder(ulong[] collectionIds)
		{
			CollectionOrder = collectionIds;
		}

		public static void SetItemOrderInCollection(ulong collectionId, byte[] objectData, uint[] presetIds)
		{
		}

		public static void UpdateItemInCollection(bool add, ulong collectionId, ResourceKey productKey, uint presetId)
		{
		}

		public static uint GetFeatureItemProductIsASet(ulong instanceId)
		{
			return 0;
		}

		public static string GetFeatureItemProductName(ulong instanceId)
		{
			return string.Empty;
		}

		public static string GetFeatureItemProductDescription(ulong instanceId)
		{
			return string.Empty;
		}

		public static ResourceKey GetFeatureItemProductPresetKey(ulong instanceId, uint presetIndex)
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public static void IncViewCountStoreFeaturedItem(ulong instanceId)
		{
		}

		public static void SaveViewCountStoreFeaturedItem()
		{
		}

		public static void MainMenuFeaturedSetUpdate(ulong setInstanceId)
		{
		}

		public static int GetSimPointBalance()
		{
			return 0;
		}
	}
}
