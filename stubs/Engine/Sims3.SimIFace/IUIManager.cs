// Stand-in for the host: the native UI manager's interface, as the UI calls it. Windows, layouts,
// images, drawables and effects are named by numeric handles.
using System;

namespace Sims3.SimIFace
{
	public interface IUIManager
	{
		// Lifecycle, callbacks, custom-control factory
		void SetUICallbacks(UIEventCallback eventCallback, UILocaleChangedCallback localeChangedCallback, UIResolutionChangedCallback resolutionChangedCallback, UIWindowShutdownCallback windowShutdownCallback, UINewContentInstalledCallback newContentInstalledCallback, UIInGameStoreCallback inGameStoreCallback, UINewHotInstallDataCallback newHotInstallDataCallback);
		void RegisterShutdownCallback(UIShuttingDownCallback callback);
		void InitUIHierarchy();
		void InitUserToolHelper();
		void RegisterCustomControlFactory(uint customControlID, bool register);
		void RegisterCustomControlDelegates(uint winHandle, uint propID, ushort typeID, Delegate getDelegate, Delegate setDelegate);

		// Event subscription
		void RegisterEvent(uint winHandle, uint eventType);
		void DeRegisterEvent(uint winHandle, uint eventType);
		void DeRegisterAllEvents(uint winHandle);

		// Layouts, images, thumbnails
		uint LoadLayout(ResourceKey key);
		uint LoadLayoutAndAddToWindow(ResourceKey key, uint parentHandle);
		uint LoadLayoutAndAddToWindowByID(ResourceKey key, uint parentID);
		void DestroyLayout(uint layoutHandle);
		void ShutdownLayout(uint layoutHandle);
		uint LoadUIImage(ResourceKey key);
		uint LoadUIHitMask(ResourceKey key);
		void DestroyUIImage(uint imageHandle);
		void DestroyUIHitMask(uint hitMaskHandle);
		uint GetThumbnailImage(ThumbnailKey key, uint placeholderImageHandle);
		uint GetCASThumbnailImage(ThumbnailKey key);
		uint CaptureSceneAsImage(uint style, uint x, uint y, uint width, uint height, uint skill);
		void ToggleDebugLayoutNamesVisible();

		// Window tree and identity
		uint GetMainWindow();
		uint GetChildByID(uint parentHandle, uint id, bool recursive);
		uint GetChildByIndex(uint parentHandle, uint index);
		uint GetParentWindow(uint winHandle);
		uint GetWindowByExportID(uint layoutHandle, int exportID);
		void AddChild(uint parentHandle, uint childHandle);
		void RemoveChild(uint parentHandle, uint childHandle);
		void DestroyAllChildren(uint parentHandle);
		void DestroyWindow(uint winHandle);
		void MoveDrawOrder(uint winHandle, bool front);
		void AddToTopWindow(uint winHandle, uint category);
		void RemoveFromTopWindow(uint winHandle, uint category);
		uint GetClassID(uint handle);
		uint GetCustomControlID(uint winHandle);
		bool IsCustomProxyControl(uint winHandle);
		uint GetInstanceID(uint winHandle);
		bool IsWindowAttached(uint winHandle);

		// Typed properties by property id
		uint GetUInt32Property(uint handle, uint propID);
		void SetUInt32Property(uint handle, uint propID, uint value);
		float GetFloatProperty(uint handle, uint propID);
		void SetFloatProperty(uint handle, uint propID, float value);
		Rect GetRectFloatProperty(uint handle, uint propID);
		void SetRectFloatProperty(uint handle, uint propID, Rect value);
		Vector2 GetVector2FloatProperty(uint handle, uint propID);
		void SetVector2FloatProperty(uint handle, uint propID, Vector2 value);
		string GetStringProperty(uint handle, uint propID);
		void SetStringProperty(uint handle, uint propID, string value);
		uint GetImageProperty(uint handle, uint imagePropID, uint componentID);
		void SetImageProperty(uint handle, uint imagePropID, uint componentID, uint imageHandle);
		uint GetDrawableProperty(uint handle, uint drawablePropID, uint componentID);

		// Geometry, layout helpers, redraw
		Vector2 WindowScreenTransform(uint winHandle, Vector2 inPos, bool winToScreen);
		Rect GetPhysicalArea(uint winHandle);
		void Invalidate(uint winHandle);
		void InvalidateCursor(uint winHandle);
		void SetupScrollbars(uint winHandle, uint hScrollbarSetting, uint vScrollbarSetting);
		void ButtonAutoSize(uint winHandle);
		void TextAutoSize(uint winHandle, bool vertical);

		// Control-specific calls
		bool GridGeneric(uint winHandle, uint funcID, ref int int1, ref int int2, ref uint uint1, ref float float1);
		string GridGetCellTextValue(uint winHandle, int column, int row);
		void GridSetCellTextValue(uint winHandle, int column, int row, string text);
		int ComboBoxGeneric(uint winHandle, uint funcID, int index, string value);
		string ComboBoxGetValue(uint winHandle, int index);
		uint FrameDrawableGeneric(uint drawableHandle, uint funcID, uint state, uint value);
		void DestroyDrawable(uint drawableHandle);

		// Effects and animation cycles
		uint NewEffect(uint effectType);
		void DestroyEffect(uint effectHandle);
		void TriggerEffect(uint effectHandle, bool reverse);
		void ResetEffect(uint effectHandle, bool reverse);
		int EffectListGeneric(uint winHandle, uint funcID, int index, uint effectHandle);
		void WinAttachToCycle(uint winHandle, float secondsPerFrame);
		void WinDetachFromCycle(uint winHandle);
		void AttachCameraFlashWinProc(uint winHandle);

		// Input: focus, capture, cursor
		uint GetFocus(uint inputContext);
		void SetFocus(uint inputContext, uint winHandle);
		uint GetCaptureTarget(uint inputContext);
		void SetCaptureTarget(uint inputContext, uint winHandle, bool captureOnlyMouseButtons);
		void ReleaseCapture(uint inputContext, uint winHandle);
		Vector2 GetCursorPosition();
		void SetCursorPosition(Vector2 pos);
		void FreezeMouse(bool freeze);
		uint GetWindowFromPoint(Vector2 pos);
		void SetOverrideCursor(uint cursorID);
		void RegisterWindowCursor(uint cursorID, uint winHandle, Vector2 pickPoint, bool register);
		uint GetWindowCursor(uint cursorID);

		// Modality and trigger hooks
		bool BeginModal(uint winHandle);
		bool EndModal(uint winHandle);
		bool IsModal(uint winHandle);
		uint GetModalWindow();
		uint AddTriggerHook(uint winHandle, string map, int activationMode, int priority, bool modal);
		bool RemoveTriggerHook(uint triggerHandle);
		bool ActivateTriggerHook(uint triggerHandle);
		bool DeactivateTriggerHook(uint triggerHandle);

		// Display resolution
		void SetResolution(uint width, uint height, uint refresh, bool fullScreen);
		void UpdateResolution(uint width, uint height, uint refresh, bool fullScreen);

		// Map tags and scene picking
		void InitMapTagSystem(Vector2 default2DOffset, float outsideBounds, float radius, float pushForce, float collisionDamping, float mass, float pullDamping, float pullForce, float timeStep, float idealSeparation, Rect innerBorder, float minFadeDistance, float maxFadeDistance, uint maxFade);
		void UpdateMapTagCamera();
		bool CullMapTagByPosition(Vector3 position);
		void UpdateMapTags();
		void ShutdownMapTagSystem();
		bool GetMapTagInfo(ulong objectId, ref Vector3 bbMin, ref Vector3 bbMax);
		void GetPickInfo(uint winHandle, ref int x, ref int y, ref ulong objectId, ref uint objectType, ref Vector3 worldPos, ref Vector3 displayPos, ref int casId);

		// Save and world metadata, music, swatches, browser, pixel pick
		string GetSaveGameMetadata(string saveFile, ref uint householdThumbnailHandle, ref uint lotThumbnailHandle);
		void SetSaveGameMetadata(string saveFile, string householdName, string householdBio, string homeworldName, ulong householdId, ulong lotId, bool travelSave);
		string GetWorldMetadata(string worldFile, ref uint lotCount, ref uint worldThumbnailHandle, ref ulong worldNameKey, ref uint worldType, ref uint worldName);
		string GetWorldNameMetadata(string worldFile);
		string GetCustomMusicInfo(uint songNumber);
		uint[] GetColorPickerSwatches(ulong id);
		bool SendBrowserCommand(uint command);
		Color PickPixel(ResourceKey imageKey, float x, float y);
	}
}
