// Stand-in for the host: the game world (hand tool, lots, roofs, windows on objects, telemetry); nothing loaded, events never raised
// but the hand tool's (placement validity where the start gives it, pickup of the product the game hands it, lift, drop and
// sale, and the undo step of a product placed) and design mode's start (the design tool's click); a window attached to an
// object goes to the object's place on screen where the start gives it.
using System;
using System.Collections.Concurrent;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.SimIFace
{
	public static class World
	{
		public enum TelemetryEventID
		{
			CameraZoom,
			CameraRotate,
			CameraPitch,
			HUD_InfoStateSelected,
			ItemsPlaced,
			OptionsChanged,
			TutorialSelection
		}

		public enum eEditTypeHandTool
		{
			kEditType_Default,
			kEditType_Place,
			kEditType_Delete,
			kEditType_Sell,
			kEditType_Rotate,
			kEditType_Escape,
			Okay,
			Cancel,
			DestroyStack,
			// The same edits spelt another way by some callers.
			kEditTypePlace = kEditType_Place,
			kEditTypeDelete = kEditType_Delete,
			HTEDT_SELL = kEditType_Sell
		}

		public enum InventoryOperation
		{
			kInventoryOpAdded,
			kInventoryOpRemoved,
			kInventoryOpDestroyed,
			kInventoryOpChaChing,
			kInventoryOpWasDeleted,
			kInventoryOpUsed,
			kBuyModeReserved,
			kBuy,
			kBuyInCatalog,
			kSell,
			kSellReserved,
			kSellInInventoryPanel,
			kOpSimAddToHand,
			kOpSimGetFromInventory,
			kOpSimPlaceInInventory,
			kOpSimUndoInvGhost,
			kOpSimPlaceInInventoryKeepOpen,
			kOpSimDeleteFromInventory
		}

		public class HandToolEventArgs : EventArgs
		{
			public ObjectGuid ObjectId { get; set; }
		}

		public class HandToolEditEventArgs : HandToolEventArgs
		{
			public eEditTypeHandTool EditType { get; set; }
		}

		public class HandToolPickupEventArgs : HandToolEventArgs
		{
			public ePickupTypeHandTool PickupType { get; set; }
			public ResourceKey ProductKey { get; set; }
		}

		public class HandToolPlacementValidityEventArgs : HandToolEventArgs
		{
			public uint Valid { get; set; }
		}

		public class InventoryEventArgs : EventArgs
		{
			public ObjectGuid ObjectId { get; set; }
			public InventoryOperation ChangeDir { get; set; }
		}

		public class EyedropperPickpEventArgs : EventArgs
		{
			public uint ToolID { get; set; }
			public ResourceKey Arg1 { get; set; }
			public ResourceKey Arg2 { get; set; }
			public ResourceKey Arg3 { get; set; }
			public string Arg4 { get; set; }
		}

		public class UndoRedoStateChangeEventArgs : EventArgs
		{
			public uint UndoListLen { get; set; }
			public uint RedoListLen { get; set; }
		}

		public class OnLotEditZonesChangedEventArgs : EventArgs
		{
			public ulong LotId { get; set; }
		}

		public class DesignModePatternEventArgs : EventArgs
		{
			public ResourceKey PatternKey { get; set; }
			public ResourceKey PresetKey { get; set; }
		}

		public class StoreFeaturedItemPurchaseResultEventArgs : EventArgs
		{
			public ulong ItemId { get; set; }
			public uint Type { get; set; }
			public string FeedbackString { get; set; }
		}

		public class FindGoodLocationParams
		{
			public FindGoodLocationParams(Vector3 startPosition)
			{
			}
		}

		public delegate void HandToolEventHandler(object sender, HandToolEventArgs eventArgs);
		public delegate void InventoryEventHandler(object sender, InventoryEventArgs eventArgs);
		public delegate void OnLotEditZonesChangedEventHandler(object sender, OnLotEditZonesChangedEventArgs eventArgs);
		public delegate void DesignModeFoundPatternEventHandler(object sender, DesignModePatternEventArgs eventArgs);
		public delegate bool IsInLiveDragModeEventHandler(object sender, EventArgs eventArgs);

		private static ObjectGuid sHandToolObject = ObjectGuid.InvalidObjectGuid;
		private static BuildBuyProduct sHandToolProduct;
		private static uint sUndoListLen;
		private static readonly ConcurrentDictionary<uint, ObjectGuid> sWindowObjects = new ConcurrentDictionary<uint, ObjectGuid>();

		public static event HandToolEventHandler OnHandToolEditCallback;
		public static event HandToolEventHandler OnHandToolPickupCallback;
		public static event HandToolEventHandler OnHandToolRotateToMoveCallback;
		public static event HandToolEventHandler OnHandToolPlacementValidityChangedCallback;
		public static event InventoryEventHandler OnPlaceObjectIntoInventoryCallback;
		public static event OnLotEditZonesChangedEventHandler OnLotEditZonesChangedCallback;
		public static event DesignModeFoundPatternEventHandler OnDesignModeFoundPatternEventHandler;
		public static event IsInLiveDragModeEventHandler IsInLiveDragModeCallback;
		public static event EventHandler OnAddLotPostLoadCallback;
		public static event EventHandler OnDesignModeStartEventHandler;
		public static event EventHandler OnEyedropperPickCallback;
		public static event EventHandler OnUndoRedoStateChangeCallback;
		public static event EventHandler RefreshRoofPitchButtonVisibilityCallback;
		public static event EventHandler StoreFeaturedItemPurchaseResultCallback;

		// The design tool starts designing what the mouse goes down on (UserToolUtils passes the click on).
		internal static void StartDesignMode()
		{
			OnDesignModeStartEventHandler?.Invoke(null, EventArgs.Empty);
		}

		// The hand tool holds one object at a time: the one attached last, until it is detached.
		public static bool HandToolAttach(ObjectGuid objectId, bool liveDrag)
		{
			sHandToolObject = objectId;
			sHandToolProduct = null;
			return true;
		}

		public static ObjectGuid HandToolDetach()
		{
			ObjectGuid held = sHandToolObject;
			sHandToolObject = ObjectGuid.InvalidObjectGuid;
			sHandToolProduct = null;
			return held;
		}

		// The game hands the hand tool the catalog product it picked (as its SelectBuyProduct does), made as the object
		// of that id: the hand tool holds it and reports the pickup to place it.
		public static void HandToolPickUpProduct(BuildBuyProduct product, ObjectGuid objectId)
		{
			sHandToolObject = objectId;
			sHandToolProduct = product;
			OnHandToolPickupCallback?.Invoke(null, new HandToolPickupEventArgs { ObjectId = objectId, PickupType = ePickupTypeHandTool.kPickUpTypeBuildPlace, ProductKey = product.ProductResourceKey });
		}

		// A press on a placed object that then moves lifts it: the hand tool holds it and reports the rotate turned into a move.
		internal static void HandToolLift(ObjectGuid objectId)
		{
			HandToolAttach(objectId, false);
			OnHandToolRotateToMoveCallback?.Invoke(null, new HandToolEventArgs { ObjectId = objectId });
		}

		// The button let go where the hand tool finds room ("World.HandToolPlacementValid") drops what it holds: a product
		// is placed (one more step to undo; a blueprint stays on the lot), an object lifted is dropped.
		internal static void HandToolDrop()
		{
			object valid = UserToolUtils.Catalog?.Invoke("World.HandToolPlacementValid", typeof(bool));
			BuildBuyProduct product = sHandToolProduct;
			if (valid is bool && (bool)valid && HandToolEdit(product != null ? eEditTypeHandTool.kEditType_Place : eEditTypeHandTool.kEditType_Default) && product != null)
			{
				UserToolUtils.BlueprintOnLot |= product.IsBlueprint;
				OnUndoRedoStateChangeCallback?.Invoke(null, new UndoRedoStateChangeEventArgs { UndoListLen = ++sUndoListLen });
			}
		}

		// What the hand tool holds is placed, dropped or sold: it lets go of it and reports the edit (false: it held nothing).
		internal static bool HandToolEdit(eEditTypeHandTool editType)
		{
			ObjectGuid held = HandToolDetach();
			if (held == ObjectGuid.InvalidObjectGuid)
			{
				return false;
			}
			OnHandToolEditCallback?.Invoke(null, new HandToolEditEventArgs { ObjectId = held, EditType = editType });
			return true;
		}

		public static ObjectGuid HandToolGetObjectHeld()
		{
			return sHandToolObject;
		}

		// Shown at the cursor, the object held is tested for placement there: the hand tool reports
		// what the start set under "World.HandToolPlacementValid" (nothing set: no report).
		public static void HandToolShow()
		{
			object valid = UserToolUtils.Catalog?.Invoke("World.HandToolPlacementValid", typeof(bool));
			if (valid != null && sHandToolObject != ObjectGuid.InvalidObjectGuid && OnHandToolPlacementValidityChangedCallback != null)
			{
				OnHandToolPlacementValidityChangedCallback(null, new HandToolPlacementValidityEventArgs { ObjectId = sHandToolObject, Valid = (bool)valid ? 1u : 0u });
			}
		}

		public static void HandToolHide()
		{
		}

		public static void AddObjectToScene(ObjectGuid objectId)
		{
		}

		public static void RemoveObjectFromObjectManager(ObjectGuid objectId)
		{
		}

		public static bool FindGoodLocation(ObjectGuid objectId, FindGoodLocationParams location, out Vector3 position, out Vector3 forward)
		{
			position = default(Vector3);
			forward = default(Vector3);
			return false;
		}

		public static void ObjectSetHiddenFlags(ObjectGuid objectId, uint flags)
		{
		}

		public static ResourceKey ObjectGetProductKey(ObjectGuid objectId)
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public static void ObjectGetFootprintExtents(ObjectGuid objectId, int level, out Vector2 min, out Vector2 max, out sbyte objectLevel)
		{
			min = default(Vector2);
			max = default(Vector2);
			objectLevel = 0;
		}

		public static void SetObjectHighlight(ObjectGuid objectId, bool highlight)
		{
		}

		public static void OnObjectSoundMaterialUpdated(ObjectGuid objectId, uint materialIndex, uint soundMaterial)
		{
		}

		public static int GetLotWorth(ulong lotId)
		{
			return 0;
		}

		public static int GetUnfurnishedLotWorth(ulong lotId)
		{
			return 0;
		}

		public static bool LotIsEmpty(ulong lotId)
		{
			return false;
		}

		public static void LotSetHighlightColor(ulong lotId, float red, float green, float blue)
		{
		}

		public static void WaitForLot(ulong lotId, bool clearLotOnWait, bool restoreFocus)
		{
		}

		public static void UnloadHeightMapRelatedData(bool animationBufferOnly)
		{
		}

		public static bool HasAnyRoofWithAdjustableSlope(ulong lotId)
		{
			return false;
		}

		public static bool HasPagodaRoofs()
		{
			return false;
		}

		public static bool HasRoofsWhoseSlopesCannotBeChanged()
		{
			return false;
		}

		public static uint GetRoofSlopeAngle()
		{
			return 0;
		}

		public static void SetRoofSlopeAngle(uint angle)
		{
		}

		public static uint GetPagodaRoofCurveChoice()
		{
			return 0;
		}

		public static void SetPagodaRoofCurveChoice(uint choice)
		{
		}

		public static void RemoveAllRoofs(ulong lotId)
		{
		}

		public static bool PickFloorAtWindowPoint(int x, int y, ref Vector3 position)
		{
			return false;
		}

		public static bool PickWallAtWindowPoint(int x, int y, ref Vector3 position, ref Vector3 normal, ref Vector3 other)
		{
			return false;
		}

		public static void EnableBuyDebugMode(bool enable)
		{
		}

		public static bool IsEditInGameFromWBMode()
		{
			return false;
		}

		public static bool IsOnMainMenu()
		{
			return false;
		}

		public static string GetWorldFileName()
		{
			return string.Empty;
		}

		public static string GetWorldNameKey()
		{
			return string.Empty;
		}

		public static uint GetLunarPhase()
		{
			return 0;
		}

		public static int GetNumDaysUntilFullMoon()
		{
			return 0;
		}

		public static void PostTelemetryEvent(TelemetryEventID eventId, int arg1, int arg2)
		{
		}

		// A window attached to an object follows it on screen until it is detached: it goes to the object's
		// place on screen that the start set under "World.ObjectScreenPosition.ID" (x, y), if any.
		public static void WinAttachToObj(uint winHandle, ObjectGuid objectId, Vector3 effect3DOffset, Vector2 effect2DOffset, bool mapTag, bool simThread, bool stickToScreenBounds)
		{
			sWindowObjects[winHandle] = objectId;
			object spot = UserToolUtils.Catalog?.Invoke("World.ObjectScreenPosition." + objectId.Value, typeof(Vector2));
			IUIManager ui = AppDomain.CurrentDomain.GetData("UIManager") as IUIManager;
			if (spot != null && ui != null)
			{
				Rect area = ui.GetRectFloatProperty(winHandle, 0xEEC1B005);
				Vector2 at = (Vector2)spot;
				ui.SetRectFloatProperty(winHandle, 0xEEC1B005, new Rect(at.x, at.y, at.x + area.Width, at.y + area.Height));
			}
		}

		public static void WinDetachFromObj(uint winHandle, bool simThread, bool mapTag)
		{
			ObjectGuid objectId;
			sWindowObjects.TryRemove(winHandle, out objectId);
		}

		// The object a window follows, if any.
		internal static bool WinGetAttachedObj(uint winHandle, out ObjectGuid objectId)
		{
			return sWindowObjects.TryGetValue(winHandle, out objectId);
		}

		public static void WinAttachToWorldPosition(uint winHandle, Vector3 worldPos, Vector2 effect2DOffset, bool mapTag, bool simThread, bool stickToScreenBounds, bool round)
		{
		}

		public static void WinDetachFromWorldPosition(uint winHandle, bool simThread, bool mapTag)
		{
		}

		public static void SetMapTagStickToScreenBounds(uint winHandle, bool stickToScreenBounds)
		{
		}

		public static void ForceMaptagTick(uint winHandle)
		{
		}
	}
}
