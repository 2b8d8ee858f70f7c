/*
 * Wraps a native UI manager, fetched from the application domain in the static constructor, behind
 * one static class. It loads layouts and images, turns native window handles into managed wrapper
 * objects, and routes native window events to managed handlers. WrapperFromHandle and
 * RetrieveWindowInstance find or build wrappers from a capped cache, per-type pools, a
 * custom-control registry and the event registry. Native events enter through
 * ProcessEventCallback, are matched in mEventRegistry and are dispatched through glue objects,
 * while RegisterEvent and DeRegisterEvent keep the native registrations in step. Shared static
 * state also covers background darkening, resolution rollback, drag and drop, hot-installed data
 * and a controller modal stack.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.GameEntry;

namespace Sims3.UI
{
	/// <summary>
	/// Has no instance state: every member is static and shares the one native manager in gUIMgr.
	/// The static constructor therefore has to run, and succeed, before any other member can work.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class UIManager
	{
		/// <summary>
		/// GetSceneWindow looks this ID up only among the main window's direct children, not
		/// recursively.
		/// </summary>
		private const uint SceneWindowID = 0x034b248b;        // ID of the scene window
		private const uint UserToolHelperWindowID = 0x0397b562;        // ID of the user tool helper window
		/// <summary>
		/// Caps how many ordinary wrappers mControlInstanceCache holds at once.
		/// GetColorPickerSwatches also uses it as the exact number of swatch values it accepts.
		/// </summary>
		private const int CONTROL_INSTANCE_CACHE_MAXSIZE = 100;
		/// <summary>
		/// Native event types that LoadCustomControls registers on the main window. Every custom
		/// control's preload and load therefore arrive at OnCustomControlPreLoad and
		/// OnCustomControlLoad.
		/// </summary>
		private const uint LoadCustomControlEventType = 0x036997e6;
		private const uint PreLoadCustomControlEventType = 0x036997e5;
		public const uint HourGlassCursorID = 0x1003;

		/// <summary>
		/// UINewHotInstallData splits its text into groups on the newline and each group into
		/// fields on the comma. The first field is a logical group number and the rest are resource
		/// key strings.
		/// </summary>
		private const char kGroupDelimeter = '\n';
		private const char kKeysDelimeter = ',';

		/// <summary>
		/// The modal stack array has kMaxModalStack + 1 slots. Slot 0 holds the base controller
		/// focus, and PushModal stops once the pointer reaches this value, so at most six modals
		/// are stacked.
		/// </summary>
		private const int kMaxModalStack = 7;

		/// <summary>
		/// Because the value is a square, the default of 50 corresponds to a distance of about
		/// 7.07.
		/// </summary>
		[Tunable, TunableComment("Square of the distance before a click can become a drag")]
		public static float kMouseDragDistanceSquared = 50.0f;

		/// <summary>
		/// Wrappers for ordinary (non-custom) windows, keyed by native handle.
		/// RetrieveWindowInstance adds to it, OnWinDetach removes from it, and
		/// OnControlCacheEntryErased unhooks the Detach handler when the cache erases an entry.
		/// </summary>
		private static Cache<uint, WindowBase> mControlInstanceCache;
		/// <summary>
		/// Wrappers for custom controls, keyed by native handle and not capped. Entries leave it
		/// only when OnCustomDetach disposes the control or when ClearEventRegistry clears
		/// everything.
		/// </summary>
		private static Dictionary<uint, WindowBase> mCustomControlInstanceDict = new Dictionary<uint, WindowBase>();
		/// <summary>
		/// Per-window tags and tooltip-creation callbacks. A window in either dictionary is
		/// subscribed once to InternalWindowShutdown, and OnInternalWindowShutdown then removes it
		/// from both.
		/// </summary>
		private static Dictionary<WindowBase, object> mTagRegistry = new Dictionary<WindowBase, object>();
		private static Dictionary<WindowBase, WindowBase.CreateTooltipCallback> mCreateTooltipCallbackRegistry = new Dictionary<WindowBase, WindowBase.CreateTooltipCallback>();
		/// <summary>
		/// Maps a native class ID to the wrapper type used for non-custom windows. A class ID
		/// missing from this map makes WrapperFromHandle destroy the handle and return null.
		/// </summary>
		private static Dictionary<uint, Type> mClassIDTypeMap = new Dictionary<uint, Type>();
		/// <summary>
		/// Per-type stacks of disposed wrappers. ReturnToPool pushes onto them and
		/// RetrieveWindowInstance pops from them, reviving each one with a new handle instead of
		/// constructing a new object.
		/// </summary>
		private static Dictionary<Type, Stack<WindowBase>> mInstancePools = new Dictionary<Type, Stack<WindowBase>>();

		/// <summary>
		/// The native manager every call goes through. It is set only in the static constructor,
		/// from the application domain data slot named "UIManager".
		/// </summary>
		private static IUIManager gUIMgr = null;

		/// <summary>
		/// These fields keep a reference to each delegate handed to SetUICallbacks for as long as
		/// the class lives.
		/// </summary>
		private static UIEventCallback mUIEventCallbackDelegate;
		private static UILocaleChangedCallback mUILocaleChangedCallbackDelegate;
		private static UIResolutionChangedCallback mUIResolutionChangedCallbackDelegate;
		private static UIWindowShutdownCallback mUIWindowShutdownCallbackDelegate;
		private static UINewContentInstalledCallback mUINewContentInstalledDelegate;
		private static UIInGameStoreCallback mUIInGameStoreDelegate;
		private static UINewHotInstallDataCallback mUINewHotInstallDataCallback;

		/// <summary>
		/// Delegates built in LoadCustomControls and registered on the main window for the two
		/// custom-control event types.
		/// </summary>
		private static UIEventHandler<UIEventArgs> CustomControlLoad;
		private static UIEventHandler<UIEventArgs> CustomControlPreLoad;

		/// <summary>
		/// Signatures of the static factory methods found by reflection: an event-args type's
		/// public static Create(), and a window type's non-public static Create(uint).
		/// </summary>
		private delegate UIEventArgs EventCreator();
		private delegate WindowBase WindowCreator(uint winHandle);

		/// <summary>
		/// Caches filled lazily by ProcessEvent and RetrieveWindowInstance, so each reflection
		/// lookup happens once per event type or window type. The custom-control registry maps a
		/// custom control ID to the wrapper constructor that takes a uint handle.
		/// </summary>
		private static Dictionary<uint, EventCreator> mEventArgsConstructors = new Dictionary<uint, EventCreator>();
		private static Dictionary<Type, WindowCreator> mWindowConstructors = new Dictionary<Type, WindowCreator>();
		private static Dictionary<uint, ConstructorInfo> mCustomControlConstructorRegistry = new Dictionary<uint, ConstructorInfo>();
		/// <summary>
		/// Handle to registered window, with its handlers grouped per event type. A handle is
		/// present only while at least one event type has a handler, except between RegisterEvent's
		/// first add and a later DeRegisterAllEvents or native shutdown.
		/// </summary>
		private static Dictionary<uint, WindowEventData> mEventRegistry;

		/// <summary>
		/// Holds the tooltip and the handle it belongs to. GetCurrentWindowBaseTooltip hands out
		/// the tooltip only to that same handle.
		/// </summary>
		private static Tooltip mCurrentWindowBaseTooltip;
		private static uint mCurrentWindowBaseTooltipWinHandle;

		public delegate void LocaleChangedCallback();
		public delegate void NewContentInstalledCallback(string message);

		public delegate void NewHotInstallInteractionTuningDataCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreBuffCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreSkillsCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreTraitsCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreDreamsAndPromisesCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreSetObjectsCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallInsectsDataCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreIngredientsDataCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreRecipeMasterListDataCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStorePlantsDataCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallStoreTextBlobCallback(ResourceKey[] keyList);
		public delegate void NewHotInstallDynamicChallengeCallback(ResourceKey[] keyList);

		public static event LocaleChangedCallback LocaleChanged;
		public static event NewContentInstalledCallback NewContentInstalled;

		/// <summary>
		/// Raised by UINewHotInstallData, each with the resource keys for one kind of hot-installed
		/// data. Each event fires once per group that contains matching keys.
		/// </summary>
		public static event NewHotInstallInteractionTuningDataCallback NewHotInstallTuningInteractionData;
		public static event NewHotInstallStoreBuffCallback NewHotInstallStoreBuffData;
		public static event NewHotInstallStoreSkillsCallback NewHotInstallStoreSkillsData;
		public static event NewHotInstallStoreTraitsCallback NewHotInstallStoreTraitsData;
		public static event NewHotInstallStoreDreamsAndPromisesCallback NewHotInstallStoreDreamAndPromisesData;
		public static event NewHotInstallStoreSetObjectsCallback NewHotInstallStoreSetObjectsData;
		public static event NewHotInstallInsectsDataCallback NewHotInstallInsectsData;
		public static event NewHotInstallStoreIngredientsDataCallback NewHotInstallStoreIngredientsData;
		public static event NewHotInstallStoreRecipeMasterListDataCallback NewHotInstallStoreRecipeMasterListData;
		public static event NewHotInstallStorePlantsDataCallback NewHotInstallStorePlantsData;
		public static event NewHotInstallStoreTextBlobCallback NewHotInstallStoreTextBlob;
		public static event NewHotInstallDynamicChallengeCallback NewHotInstallDynamicChallenge;

		/// <summary>
		/// Null gives false. Otherwise the window is custom when the native manager reports a
		/// nonzero custom control ID for its handle.
		/// </summary>
		public static bool IsCustomControl(WindowBase win)
		{
			return (win != null) && ((GetCustomControlID(win) != 0u));
		}

		/// <summary>
		/// Undoes the static constructor's registrations. It unregisters each custom control
		/// factory natively, empties every registry, cache and pool, resets the current tooltip and
		/// detaches all native callbacks. Afterwards mClassIDTypeMap is empty, so WrapperFromHandle
		/// returns null for every non-custom handle.
		/// </summary>
		public static void ClearEventRegistry()
		{
			if (mEventRegistry != null)
			{
				mEventRegistry.Clear();
			}
			if (mCustomControlInstanceDict != null)
			{
				mCustomControlInstanceDict.Clear();
			}
			if (mControlInstanceCache != null)
			{
				mControlInstanceCache.Clear();
			}
			if (mClassIDTypeMap != null)
			{
				mClassIDTypeMap.Clear();
			}
			if (mInstancePools != null)
			{
				mInstancePools.Clear();
			}
			if (mCustomControlConstructorRegistry != null)
			{
				// Tells the native side to stop creating each custom control type before the
				// managed constructor table is emptied.
				foreach (uint key in mCustomControlConstructorRegistry.Keys)
				{
					gUIMgr.RegisterCustomControlFactory(key, false);
				}
				mCustomControlConstructorRegistry.Clear();
			}
			// uint.MaxValue is stored as the owner handle, so GetCurrentWindowBaseTooltip returns
			// null for any handle other than uint.MaxValue.
			UIManager.SetCurrentWindowBaseTooltip(null, uint.MaxValue);
			// reset all UI callbacks
			gUIMgr.SetUICallbacks(null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Each call wraps a new native layout handle in a new Layout object. The overloads differ
		/// only in whether the layout is attached under a window handle or under the window for a
		/// UICategory.
		/// </summary>
		public static Layout LoadLayout(ResourceKey resKey)
		{
			return new Layout(gUIMgr.LoadLayout(resKey));
		}

		public static Layout LoadLayoutAndAddToWindow(ResourceKey resKey, WindowBase parentWin)
		{
			return new Layout(gUIMgr.LoadLayoutAndAddToWindow(resKey, parentWin.WinHandle));
		}
		
		public static Layout LoadLayoutAndAddToWindow(ResourceKey resKey, UICategory category)
		{
			return new Layout(gUIMgr.LoadLayoutAndAddToWindowByID(resKey, (uint)category));
		}
		
		/// <summary>
		/// Returns null for the invalid resource key without calling the native side, and also
		/// returns null when the native load yields handle 0.
		/// </summary>
		public static UIImage LoadUIImage(ResourceKey resKey)
		{
			UIImage image = null;

			if (!resKey.Equals(ResourceKey.kInvalidResourceKey))
			{
				uint imageHandle = gUIMgr.LoadUIImage(resKey);
				if (imageHandle != 0)
				{
					image = new UIImage(imageHandle);
				}
			}

			return image;
		}
		
		/// <summary>
		/// A native handle of 0 means the load failed and gives null. Otherwise the handle is
		/// wrapped in a new UIHitMask.
		/// </summary>
		public static UIHitMask LoadUIHitMask(ResourceKey resKey)
		{
			uint hitMaskHandle = gUIMgr.LoadUIHitMask(resKey);
			if (hitMaskHandle == 0)
			{
				return null;
			}

			return new UIHitMask(hitMaskHandle);
		}

		/// <summary>
		/// The style enum is passed to the native call as its uint value, and a zero handle gives
		/// null.
		/// </summary>
		public static UIImage CaptureSceneAsImage(PaintingStyle style, uint x, uint y, uint width, uint height, uint skill)
		{
			uint imageHandle = gUIMgr.CaptureSceneAsImage((uint)style, x, y, width, height, skill);
			if (imageHandle == 0)
			{
				return null;
			}

			return new UIImage(imageHandle);
		}

		public static void AddToTopWindow(WindowBase win, UICategory category)
		{
			gUIMgr.AddToTopWindow(win.WinHandle, (uint)category);
		}

		public static void RemoveFromTopWindow(WindowBase win, UICategory category)
		{
			gUIMgr.RemoveFromTopWindow(win.WinHandle, (uint)category);
		}

		public static Window GetMainWindow() 
		{
			return WrapperFromHandle(gUIMgr.GetMainWindow()) as Window;
		}

		public static SceneMgrWindow GetSceneWindow()
		{
			// Goes through GetMainWindow, so a missing main window throws here instead of
			// returning null. The child must wrap as a SceneMgrWindow, or the cast gives null.
			return WrapperFromHandle(gUIMgr.GetChildByID(GetMainWindow().WinHandle, SceneWindowID, false)) as SceneMgrWindow;
		}

		public static Window GetUITopWindow() 
		{
			return WrapperFromHandle(gUIMgr.GetChildByID(GetMainWindow().WinHandle, 0x0372d500, false)) as Window; 
		}

		/// <summary>
		/// State shared by DarkenBackground and BlackBackground: a count of outstanding darken
		/// requests, the layout's original fill colour, and the one backdrop window both methods
		/// load on first use.
		/// </summary>
		private static uint sDarkenCount = 0;
		private static Sims3.SimIFace.Color sDarkenFillColor;
		private static Window sDarkenBackground = null;

		public static void DarkenBackground(bool darken)
		{
			DarkenBackground(darken, false);
		}

		/// <summary>
		/// Reference-counts darken requests so that nested callers share one backdrop. For example,
		/// darken(true) twice gives a count of 2. darken(false) then drops it to 1 and the backdrop
		/// stays shown, and a second darken(false) reaches 0 and hides it. With force, a single
		/// false call zeroes the count and hides the backdrop at once. A false call at count 0 just
		/// hides it.
		/// </summary>
		public static void DarkenBackground(bool darken, bool force)
		{
			// The backdrop is loaded once into the Dialogs category, and its layout fill colour is
			// saved so that later darkening can undo BlackBackground's black fill.
			if (sDarkenBackground == null)
			{
				ResourceKey key = ResourceKey.CreateUILayoutKey("DarkenBackground", 0);
				Layout layout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Dialogs);
				sDarkenBackground = layout.GetWindowByExportID(0x1234) as Window;
				sDarkenFillColor = sDarkenBackground.FillColor;
			}
			
			if (sDarkenBackground != null)
			{
				if (darken)
				{
					++sDarkenCount;
				}
				else if (sDarkenCount > 0)
				{
					// A release keeps the backdrop visible unless this release brings the count to
					// zero.
					darken = true;
					--sDarkenCount;
					if (force)
					{
						sDarkenCount = 0;
					}
					if (sDarkenCount == 0)
					{
						darken = false;
					}
				}

				sDarkenBackground.Visible = darken;

				if (darken)
				{
					// Changing the color here because the UI seems to lose it sometimes.
					sDarkenBackground.FillColor = sDarkenFillColor;
					
					// Sending the backdrop to the back of its category keeps it behind the dialogs
					// it darkens.
					sDarkenBackground.MoveToBack();
				}
			}
		}

		/// <summary>
		/// Ignores sDarkenCount. Setting paints the shared backdrop opaque black and moves it to
		/// the front. Clearing hides it even while darken requests are outstanding, and the next
		/// DarkenBackground call restores the saved fill colour.
		/// </summary>
		public static void BlackBackground(bool set)
		{
			if (sDarkenBackground == null)
			{
				ResourceKey key = ResourceKey.CreateUILayoutKey("DarkenBackground", 0);
				Layout layout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Dialogs);
				sDarkenBackground = layout.GetWindowByExportID(0x1234) as Window;
				sDarkenFillColor = sDarkenBackground.FillColor;
			}

			if (sDarkenBackground != null)
			{
				sDarkenBackground.Visible = set;

				if (set)
				{
					sDarkenBackground.FillColor = new Sims3.SimIFace.Color(0xff000000);
					sDarkenBackground.MoveToFront();
				}
			}
		}

		public static void WinAttachToObj(WindowBase window, ObjectGuid scriptHandle, Vector3 effect3DOffset, Vector2 effect2DOffset, bool mapTag, bool simThread, bool stickToScreenBounds)
		{
			World.WinAttachToObj(window.WinHandle, scriptHandle, effect3DOffset, effect2DOffset, mapTag, simThread, stickToScreenBounds);
		}

		/// <summary>
		/// Short overload: no 2D offset, and map tag, sim thread and screen-bound sticking all off.
		/// </summary>
		public static void WinAttachToObj(WindowBase window, ObjectGuid scriptHandle, Vector3 effectOffset)
		{
			World.WinAttachToObj( window.WinHandle, scriptHandle, effectOffset, new Vector2(0, 0), false, false, false);
		}

		public static void WinDetachFromObj(WindowBase window, bool simThread, bool mapTag)
		{
			World.WinDetachFromObj( window.WinHandle, simThread, mapTag);
		}

		/// <summary>
		/// The only detach overload that tolerates a null window.
		/// </summary>
		public static void WinDetachFromObj(WindowBase window)
		{
			if (window != null) {
				World.WinDetachFromObj( window.WinHandle, false, false);
			}
		}


		///--------------------------------------------------------------------------
		///		
		///  maptags
		///  Attach a window to a world position.  Similar to window attaching to an object.
		///--------------------------------------------------------------------------
		public static void WinAttachToWorldPosition(WindowBase window, Vector3 worldPos, Vector2 effect2DOffset, bool mapTag, bool simThread, bool stickToScreenBounds)
		{
			World.WinAttachToWorldPosition(window.WinHandle, worldPos, effect2DOffset, mapTag, simThread, stickToScreenBounds, false);
		}


		///--------------------------------------------------------------------------
		///		
		///  maptags
		///  Attach a window to a world position.  Similar to window attaching to an object.
		///--------------------------------------------------------------------------
		public static void WinAttachToWorldPosition(WindowBase window, Vector3 worldPos)
		{		
			World.WinAttachToWorldPosition(window.WinHandle, worldPos, new Vector2(0, 0), false, false, false, false);	
		}
		
		///--------------------------------------------------------------------------
		///		
		///  maptags
		///  Attach a window to a world position.  Similar to window attaching to an object.
		///--------------------------------------------------------------------------
		public static void WinAttachToWorldPosition(WindowBase window, Vector3 worldPos, bool round)
		{		
			World.WinAttachToWorldPosition(window.WinHandle, worldPos, new Vector2(0, 0), false, false, false, round);	
		}

		///--------------------------------------------------------------------------
		///		
		///  maptags
		///  Attach a window to a world position.  Similar to window attaching to an object.
		///--------------------------------------------------------------------------
		public static void WinAttachToWorldPosition(WindowBase window, Vector3 worldPos, Vector2 effect2DOffset, bool stickToScreenBounds, bool round)
		{		
			// This overload always passes false for map tag and sim thread, and forwards the
			// caller's choices only for screen bounds and rounding.
			World.WinAttachToWorldPosition(window.WinHandle, worldPos, effect2DOffset, false, false, stickToScreenBounds, round);	
		}

		///--------------------------------------------------------------------------
		///		
		///  maptags
		///  Deatach a window to a world position.  Similar to window attaching to an object.
		///--------------------------------------------------------------------------
		public static void WinDetachFromWorldPosition(WindowBase window, bool simThread, bool mapTag)
		{
			World.WinDetachFromWorldPosition(window.WinHandle, simThread, mapTag);
		}


		///--------------------------------------------------------------------------
		///		
		///  maptags
		///  Deatach a window to a world position.  Similar to window attaching to an object.
		///--------------------------------------------------------------------------
		public static void WinDetachFromWorldPosition(WindowBase window)
		{
			World.WinDetachFromWorldPosition(window.WinHandle, false, false);
		}

		public static void SetMapTagStickToScreenBounds(WindowBase window, bool stickToScreenBounds)
		{
			World.SetMapTagStickToScreenBounds(window.WinHandle, stickToScreenBounds);
		}

		internal static void ForceMaptagTick(MapTagWin win)
		{
			World.ForceMaptagTick(win.WinHandle);
		}
		
		// !Attaches a window to cycle for attach/detach effect update.
		public static void WinAttachToCycle(WindowBase window, float secondsPerFrame)
		{
			gUIMgr.WinAttachToCycle(window.WinHandle, secondsPerFrame);
		}

		// !Detaches the window from the cycle to stop effect updates.
		public static void WinDetachFromCycle(WindowBase window)
		{
			gUIMgr.WinDetachFromCycle(window.WinHandle);
		}
		
		public static WindowBase GetFocus(InputContext context)
		{
			return WrapperFromHandle(gUIMgr.GetFocus((uint) context));
		}

		public static void SetFocus(InputContext context, WindowBase newFocus)
		{
			// A null window is sent as handle 0, which clears focus for that input context.
			gUIMgr.SetFocus((uint) context, (uint)((newFocus!=null) ? newFocus.WinHandle : 0));
		}

		public static WindowBase GetCaptureTarget(InputContext context)
		{
			return WrapperFromHandle(gUIMgr.GetCaptureTarget((uint) context));
		}

		public static void SetCaptureTarget(InputContext context, WindowBase newCapture)
		{
			// Uses the default of capturing all input, not only mouse buttons.
			gUIMgr.SetCaptureTarget((uint)context, newCapture.WinHandle, false);
		}

		public static void SetCaptureTarget(InputContext context, WindowBase newCapture, bool captureOnlyMouseButtons)
		{
			gUIMgr.SetCaptureTarget((uint)context, newCapture.WinHandle, captureOnlyMouseButtons);
		}

		public static void ReleaseCapture(InputContext context, WindowBase oldCapture)
		{
			gUIMgr.ReleaseCapture((uint)context, oldCapture.WinHandle);
		}

		public static Vector2 GetCursorPosition()
		{
			return gUIMgr.GetCursorPosition();
		}

		public static void SetCursorPosition(Vector2 pos)
		{
			gUIMgr.SetCursorPosition(pos);
		}

		public static void FreezeMouse(bool freeze)
		{
			gUIMgr.FreezeMouse(freeze);
		}

		public static WindowBase GetWindowFromPoint(Vector2 pos)
		{
			return WrapperFromHandle(gUIMgr.GetWindowFromPoint(pos));
		}

		public static void SetOverrideCursor(uint cursorID)
		{
			gUIMgr.SetOverrideCursor(cursorID);
		}

		public static void RegisterWindowCursor(uint cursorID, WindowBase win, Vector2 pickPoint)
		{
			gUIMgr.RegisterWindowCursor(cursorID, win.WinHandle, pickPoint, true);
		}

		public static WindowBase GetWindowCursor(uint cursorID)
		{
			return WrapperFromHandle(gUIMgr.GetWindowCursor(cursorID));
		}

		public static void DeRegisterWindowCursor(uint cursorID)
		{
			// Deregistering goes through the same native call with handle 0, pick point (-1, -1)
			// and the register flag false.
			gUIMgr.RegisterWindowCursor(cursorID, 0, new Vector2(-1, -1), false);
		}

		/// <summary>
		/// Set by a successful BeginModal and cleared by EndModal only once the native side reports
		/// no modal window left. IsModal() reads this flag, while IsModal(win) asks the native side
		/// about one window.
		/// </summary>
		private static bool mIsModal = false;

		public static bool BeginModal(WindowBase win)
		{
			bool result = gUIMgr.BeginModal(win.WinHandle);
			if (result)
			{
				mIsModal = true;
			}
			return result;
		}

		/// <summary>
		/// The flag is recomputed after every end, successful or not. With two nested modals,
		/// ending the inner one leaves mIsModal true because the outer one is still returned by
		/// GetModalWindow.
		/// </summary>
		public static bool EndModal(WindowBase win)
		{
			bool result = gUIMgr.EndModal(win.WinHandle);
			if (GetModalWindow() == null)
			{
				mIsModal = false;
			}
			return result;
		}

		public static bool IsModal(WindowBase win)
		{
			return gUIMgr.IsModal(win.WinHandle);
		}

		public static bool IsModal()
		{
			return mIsModal;
		}

		public static WindowBase GetModalWindow()
		{
			return WrapperFromHandle(gUIMgr.GetModalWindow());
		}

		/// <summary>
		/// Falls back to an all-default Rect when the UI top window cannot be wrapped.
		/// </summary>
		public static Rect ScreenArea
		{
			get 
			{
				Window topWin = GetUITopWindow();
				if (topWin != null)
				{
					return topWin.Area;
				}

				return default(Rect);
			}
		}

		public static void ChangeResolution(Resolution res, bool fullScreen)
		{
			gUIMgr.SetResolution(res.mWidth, res.mHeight, res.mRefresh, fullScreen);
		}

		/// <summary>
		/// Persists the new options and clears mRollbackRes, so the next resolution change again
		/// asks the user to confirm.
		/// </summary>
		public static void AcceptResolutionChange()
		{
			DeviceConfig.SaveOptions();
			mRollbackRes = false;
		}

		/// <summary>
		/// The resolution to go back to if the user rejects a change, captured on each
		/// resolution-changed callback. The two flags mark a change that is itself a rollback and a
		/// full-screen toggle still waiting for its dialog.
		/// </summary>
		private static Resolution mRestoreRes;
		private static bool mRestoreFullScreen;
		private static bool mRollbackRes = false;
		private static bool mIsTogglingFullScreen = false;

		/// <summary>
		/// Ignores further toggles until RollbackDialogTask clears the flag after the confirm
		/// dialog closes.
		/// </summary>
		public static void ToggleFullScreen()
		{
			if (!mIsTogglingFullScreen)
			{
				mIsTogglingFullScreen = true;
				CommandSystem.ExecuteCommandString("fullscreen");
			}
		}

		/// <summary>
		/// Native callback after a resolution change. It updates the native UI size, stretches the
		/// scene window to the new UI area and records the old settings for rollback.
		/// </summary>
		private static void UIResolutionChangedCallback(uint oldWidth, uint oldHeight, uint oldRefresh, bool oldFullScreen, uint newWidth, uint newHeight, uint newRefresh, bool newFullScreen, uint newUIWidth, uint newUIHeight)
		{
			gUIMgr.UpdateResolution(newUIWidth, newUIHeight, newRefresh, newFullScreen);

			SceneMgrWindow window = GetSceneWindow();
			if (window != null)
			{
				window.Area = new Rect(0.0f, 0.0f, (float)newUIWidth, (float)newUIHeight);
			}

			mRestoreRes = new Resolution();
			mRestoreRes.mWidth = oldWidth;
			mRestoreRes.mHeight = oldHeight;
			mRestoreRes.mRefresh = oldRefresh;
			mRestoreFullScreen = oldFullScreen;

			// A normal change schedules the confirm dialog as a simulator task. A change caused by
			// a rollback (mRollbackRes set by RollbackDialogTask) is just saved, with no further
			// dialog, which stops a revert from asking again.
			if (!mRollbackRes)
			{
				Simulator.AddObject(new OneShotFunctionTask(RollbackDialogTask));
			}
			else
			{
				DeviceConfig.SaveOptions();
			}

			mRollbackRes = false;
		}

		/// <summary>
		/// A rejected or timed-out dialog (Show returning false) sets mRollbackRes and re-applies
		/// the saved resolution, whose own callback then saves options and clears the flag.
		/// Acceptance saves at once. Either way the full-screen toggle lock is released.
		/// </summary>
		private static void RollbackDialogTask()
		{
			if (!ResolutionRollback.Show())
			{
				mRollbackRes = true;
				ChangeResolution(mRestoreRes, mRestoreFullScreen);
			}
			else
			{
				AcceptResolutionChange();
			}

			mIsTogglingFullScreen = false;
		}

		public static void InitMapTagSystem(Vector2 default2DOffset, float outsideBounds, float radius, float pushForce,
                                            float collisionDamping, float mass, float pullDamping, float pullForce, float timeStep,
                                            float idealSeparation, Rect innerBorder, float minFadeDistance, float maxFadeDistance, uint maxFade)
		{
			gUIMgr.InitMapTagSystem(default2DOffset, outsideBounds, radius, pushForce, collisionDamping, mass, pullDamping,
                                    pullForce, timeStep, idealSeparation, innerBorder, minFadeDistance, maxFadeDistance, maxFade);
		}

		public static void UpdateMapTagCamera()
		{
			gUIMgr.UpdateMapTagCamera();
		}

		public static bool CullMapTagByPosition(Vector3 position)
		{
			return gUIMgr.CullMapTagByPosition(position);
		}

		public static void UpdateMapTags()
		{
			gUIMgr.UpdateMapTags();
		}

		public static void ShutdownMapTagSystem()
		{
			gUIMgr.ShutdownMapTagSystem();
		}

		/// <summary>
		/// Entry point for native events. Whatever ProcessEvent returns or throws, the finally
		/// block destroys the nonzero window handle the native side passed in.
		/// </summary>
		public static bool ProcessEventCallback(uint winHandle, uint eventType, uint srcHandle, uint dstHandle, int arg1, int arg2, int arg3, float f1, float f2, float f3, float f4, ref bool result, string text)
		{
			try 
			{
				return ProcessEvent(winHandle, eventType, srcHandle, dstHandle, arg1, arg2, arg3, f1, f2, f3, f4, ref result, text);
			}
			finally 
			{
				if (winHandle != 0)
				{
					gUIMgr.DestroyWindow(winHandle);
				}
			}
		}

		public static bool ProcessEvent(uint winHandle, uint eventType, uint srcHandle, uint dstHandle, int arg1, int arg2, int arg3, float f1, float f2, float f3, float f4, ref bool result, string text)
		{
			// Turns the source and destination handles into wrappers, with 0 giving null. The ref
			// arg2 here refers to this method's own parameter.
			return ProcessEvent(winHandle, eventType, srcHandle != 0 ? WrapperFromHandle(srcHandle) : null, dstHandle != 0 ? WrapperFromHandle(dstHandle) : null, arg1, ref arg2, arg3, f1, f2, f3, f4, ref result, text);
		}

		public static void UILocaleChangedCallback()
		{
			if (LocaleChanged != null)
			{
				LocaleChanged();
			}
		}

		public static void UINewContentInstalled(string message)
		{
			if (NewContentInstalled != null)
			{
				NewContentInstalled(message);
			}
		}

		// Windows of the UI top window, numbered on from the UICategory layers beside them.
		public enum ControlIDs : uint
		{
			PreviewBar = 0x0372D515,
			HoverInfo
		}

		private enum LogicalDataGroup
		{
			kLogicalGroupDefault = 1,
			kLogicalGroupInteractionTuning = 2,
			kLogicalGroupSpreadSheetData = 3,
			kLogicalGroupTextBlob = 4,
			kLogicalGroupDynamicChallenge = 5,
		};

		/// <summary>
		/// Example: "2,keyA,keyB\n3,keyC" gives a group of logical type 2 with two keys and a group
		/// of type 3 with one key. Type 1 and unknown numbers are parsed but raise nothing.
		/// </summary>
		public static void UINewHotInstallData(string textData)
		{
			if (string.IsNullOrEmpty(textData))
			{
				return;
			}

			string storeBlob = textData;
			string[] groups = storeBlob.Split(kGroupDelimeter);

			if (groups.Length > 0)
			{
				// each "group" is separated by a newline character
				foreach (string group in groups)
				{
					//we don't want an empty key, that would be BaD.  So we'll just do nothing for empty groups...
					if (!string.IsNullOrEmpty(group.Trim()))
					{
						string[] groupKeys = group.Split(kKeysDelimeter);
						// A group without a comma has only a type field and is skipped.
						if (groupKeys.Length > 1) //if there's more than 1, we have some keys...well...we should
						{
							string type = groupKeys[0];
							int logicalGroup;
							// A group whose first field is not an integer is skipped. Blank key
							// fields are dropped before ResourceKey.FromString runs.
							if (int.TryParse(type.Trim(), out logicalGroup))
							{
								List<ResourceKey> keys = new List<ResourceKey>();

								for (int i = 1; i < groupKeys.Length; i++)
								{
									string key = groupKeys[i];
									//we don't want an empty key, that would be BaD.  So we'll just do nothing for empty groups...
									if (string.IsNullOrEmpty(key.Trim()))
									{
										continue;
									}
									ResourceKey resKey = ResourceKey.FromString(key);
									keys.Add(resKey);
								}
								switch ((LogicalDataGroup)logicalGroup)
								{
									// Unlike the other groups, interaction tuning raises its event
									// even when the key list is empty.
									case LogicalDataGroup.kLogicalGroupInteractionTuning:
										if (NewHotInstallTuningInteractionData != null)
										{
											NewHotInstallTuningInteractionData(keys.ToArray());
										}
										break;
									case LogicalDataGroup.kLogicalGroupSpreadSheetData:
										List<ResourceKey> buffKeys = new List<ResourceKey>();
										List<ResourceKey> skillKeys = new List<ResourceKey>();
										List<ResourceKey> traitKeys = new List<ResourceKey>();
										List<ResourceKey> dreamPromiseKeys = new List<ResourceKey>();
										List<ResourceKey> objectKeys = new List<ResourceKey>();
										List<ResourceKey> insectKeys = new List<ResourceKey>();
										List<ResourceKey> ingredientKeys = new List<ResourceKey>();
										List<ResourceKey> recipeMasterListKeys = new List<ResourceKey>();
										List<ResourceKey> plantKeys = new List<ResourceKey>();
										// Spreadsheet keys are sorted by TypeId into one list per
										// event. Several type IDs can feed one list, and keys with
										// unlisted type IDs are dropped.
										foreach (ResourceKey key in keys)
										{
											uint typeId = key.TypeId;
											switch (typeId)
											{
												case 0xdd3223a7: 
													buffKeys.Add(key);
													break;
												case 0xa8d58be5: 
													skillKeys.Add(key);
													break;
												case 0xe5105060: 
													traitKeys.Add(key);
													break;
												case 0xbc7ce2bf:
												case 0x0604abda: 
													dreamPromiseKeys.Add(key);
													break;
												case 0xe5105061:
													objectKeys.Add(key);
													break;
												case 0xe5105062:
												case 0xe5105063:
												case 0xe5105064:
												case 0x0c7f0acf: 
													insectKeys.Add(key);
													break;
												case 0xe5105066: 
													ingredientKeys.Add(key);
													break;
												case 0xe5105067: 
													recipeMasterListKeys.Add(key);
													break;
												case 0xe5105068: 
													plantKeys.Add(key);
													break;
												default:
													break;
											}
										}

										// The events fire in a fixed order, each at most once per
										// group and only when its list is non-empty.
										if (buffKeys.Count > 0 && NewHotInstallStoreBuffData != null)
										{
											NewHotInstallStoreBuffData(buffKeys.ToArray());
										}

										if (skillKeys.Count > 0 && NewHotInstallStoreSkillsData != null)
										{
											NewHotInstallStoreSkillsData(skillKeys.ToArray());
										}

										if (traitKeys.Count > 0 && NewHotInstallStoreTraitsData != null)
										{
											NewHotInstallStoreTraitsData(traitKeys.ToArray());
										}

										if (dreamPromiseKeys.Count > 0 && NewHotInstallStoreDreamAndPromisesData != null)
										{
											NewHotInstallStoreDreamAndPromisesData(dreamPromiseKeys.ToArray());
										}

										if (objectKeys.Count > 0 && NewHotInstallStoreSetObjectsData != null)
										{
											NewHotInstallStoreSetObjectsData(objectKeys.ToArray());
										}
										if (insectKeys.Count > 0 && NewHotInstallInsectsData != null)
										{
											NewHotInstallInsectsData(insectKeys.ToArray());
										}

										if (ingredientKeys.Count > 0 && NewHotInstallStoreIngredientsData != null)
										{
											NewHotInstallStoreIngredientsData(ingredientKeys.ToArray());
										}

										if (recipeMasterListKeys.Count > 0 && NewHotInstallStoreRecipeMasterListData != null)
										{
											NewHotInstallStoreRecipeMasterListData(recipeMasterListKeys.ToArray());
										}

										if (plantKeys.Count > 0 && NewHotInstallStorePlantsData != null)
										{
											NewHotInstallStorePlantsData(plantKeys.ToArray());
										}

										break;
									case LogicalDataGroup.kLogicalGroupTextBlob:
										if (keys.Count > 0 && NewHotInstallStoreTextBlob != null)
										{
											NewHotInstallStoreTextBlob(keys.ToArray());
										}
										break;
									case LogicalDataGroup.kLogicalGroupDynamicChallenge:
										if (keys.Count > 0 && NewHotInstallDynamicChallenge != null)
										{
											NewHotInstallDynamicChallenge(keys.ToArray());
										}
										break;
									default:
										break;
								}
							}
						}
					}
				}
			}
		}

		public static void UIInGameStoreMessageCallback(int messageId, string text)
		{
			InGameBrowser.InGameStoreMessageHandler(messageId, text);
		}

		private static uint mTaskCount = 0;

		public static uint TaskCount
		{
			get { return mTaskCount; }
			set { mTaskCount = value; }
		}

		/// <summary>
		/// Simulator task that runs a custom control's Init at most once, guarded by InitCalled,
		/// and then removes itself from the simulator.
		/// </summary>
		private class InitCustomControlTask : Task
		{
			private WindowBase mWinToInit;

			public InitCustomControlTask(WindowBase winToInit)
			{
				mWinToInit = winToInit;
			}

			public override void Simulate()
			{
				if (UIManager.IsCustomControl(mWinToInit) && !mWinToInit.InitCalled)
				{
					mWinToInit.Init();
					mWinToInit.InitCalled = true;
				}
				Simulator.DestroyObject(ObjectId);
			}
		}

		/// <summary>
		/// The wrapper that owns a handle's registrations, with one handler glue per event type.
		/// ProcessEvent dispatches to this stored wrapper, and RetrieveWindowInstance can restore
		/// it into the cache.
		/// </summary>
		private class WindowEventData
		{
			public readonly WindowBase Window;
			public readonly Dictionary<uint, UIEventHandlerGlueBase> EventTypesAndCallbacks;

			public WindowEventData(WindowBase win, Dictionary<uint, UIEventHandlerGlueBase> typesAndCallbacks)
			{
				Window = win;
				EventTypesAndCallbacks = typesAndCallbacks;
			}
		}

		/// <summary>
		/// The order matters. The cache, class-ID map and pools must exist before
		/// LoadCustomControls, because it calls GetMainWindow (through WrapperFromHandle and
		/// RetrieveWindowInstance) and RegisterEvent, which needs mEventRegistry.
		/// </summary>
		static UIManager()
		{
			gUIMgr = (IUIManager) AppDomain.CurrentDomain.GetData("UIManager");

			bool needInitUI = !InitUIManagerTask.sIsRunningUTFDesigner;
			// Shutdown, and with it ClearEventRegistry, runs when the native manager shuts down.
			gUIMgr.RegisterShutdownCallback(new UIShuttingDownCallback(Shutdown));

			// The delegates are built once and stored in static fields before being handed to the
			// native side together.
			mUIEventCallbackDelegate = new UIEventCallback(ProcessEventCallback);
			mUILocaleChangedCallbackDelegate = new UILocaleChangedCallback(UILocaleChangedCallback);
			mUIResolutionChangedCallbackDelegate = new UIResolutionChangedCallback(UIResolutionChangedCallback);
			mUIWindowShutdownCallbackDelegate = new UIWindowShutdownCallback(UIWindowShutdownCallback);
			mUINewContentInstalledDelegate = new UINewContentInstalledCallback(UINewContentInstalled);
			mUIInGameStoreDelegate = new UIInGameStoreCallback(UIInGameStoreMessageCallback);
			mUINewHotInstallDataCallback = new UINewHotInstallDataCallback(UINewHotInstallData);

			gUIMgr.SetUICallbacks(mUIEventCallbackDelegate, mUILocaleChangedCallbackDelegate, mUIResolutionChangedCallbackDelegate, mUIWindowShutdownCallbackDelegate, mUINewContentInstalledDelegate, mUIInGameStoreDelegate, mUINewHotInstallDataCallback);

			// When the capped cache erases a wrapper, OnControlCacheEntryErased unhooks the Detach
			// handler that RetrieveWindowInstance attached.
			mControlInstanceCache = new Cache<uint, WindowBase>(CONTROL_INSTANCE_CACHE_MAXSIZE);
			mControlInstanceCache.CacheEntryErased += OnControlCacheEntryErased;
			InitInstancePools();

			mEventRegistry = new Dictionary<uint, WindowEventData>();
			LoadCustomControls();

			// Under the designer, the UI hierarchy, user tool helper and the tooltip and feedback
			// balloon managers are not created.
			if (needInitUI)
			{
				gUIMgr.InitUIHierarchy();
				gUIMgr.InitUserToolHelper();
				Simulator.AddObject( new TooltipManager() );
				Simulator.AddObject( new FeedbackBalloonManager() );
			}
		}

		/// <summary>
		/// The empty body is enough: calling any static member forces the static constructor to run
		/// first.
		/// </summary>
		public static void ForceStaticConstructionForUTFDesigner()
		{ }

		public static void Shutdown()
		{
			ClearEventRegistry();
		}

		/// <summary>
		/// Subscribed by SetWindowTag and SetCreateTooltipCallback. It drops the window from both
		/// registries so they do not keep a shut-down wrapper alive.
		/// </summary>
		private static void OnInternalWindowShutdown(WindowBase sender, UIEventArgs eventArgs)
		{
			mTagRegistry.Remove(sender);
			mCreateTooltipCallbackRegistry.Remove(sender);
		}

		/// <summary>
		/// Does nothing for windows that are not custom controls.
		/// </summary>
		internal static void RegisterCustomControlDelegates(WindowBase window, uint propID, ushort typeID, Delegate getDelegate, Delegate setDelegate)
		{
			if (IsCustomControl(window))
			{
				gUIMgr.RegisterCustomControlDelegates(window.WinHandle, propID, typeID, getDelegate, setDelegate);
			}
		}

		internal static bool IsRunningDesigner
		{
			get { return InitUIManagerTask.sIsRunningUTFDesigner; }
		}

		/// <summary>
		/// Reads the "CustomControls" XML resource. Each CustomControl element needs a typeName
		/// that resolves to a type with a constructor taking a uint handle, and a typeID in hex,
		/// such as " 1A2B " read as 0x1A2B. Entries that fail to resolve, parse to 0 or lack that
		/// constructor are skipped. A missing XML resource returns before any event is registered.
		/// </summary>
		private static void LoadCustomControls()
		{
			XmlDocument doc = Simulator.LoadXML("CustomControls");
			if (doc == null)
			{
				return;
			}

			XmlNodeList customControlList = doc.GetElementsByTagName("CustomControls");
			foreach (XmlElement item in customControlList)
			{
				XmlNodeList customControlElements = item.GetElementsByTagName("CustomControl");
				foreach (XmlElement element in customControlElements)
				{
					string typeName = element.Attributes.GetNamedItem("typeName").Value;
					Type type = null;
					uint typeID = 0u;

					string typeIDAsString = null;
					try 
					{
						type = Type.GetType(typeName, false);
						typeIDAsString = element.Attributes.GetNamedItem("typeID").Value;
						// A bad hex string throws and the catch skips this element. Type.GetType
						// with false returns null for an unknown name instead of throwing, which
						// the check below then filters out.
						typeID = Convert.ToUInt32(typeIDAsString.Trim(), 16);
					} 
					catch (Exception)
					{
						continue;
					}

					if (type != null && typeID != 0 && type.GetConstructors().Length > 0)
					{
						ConstructorInfo customConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(uint) }, null);
						if (customConstructor != null)
						{
							// Dictionary.Add throws ArgumentException if two entries share a
							// typeID.
							mCustomControlConstructorRegistry.Add(typeID, customConstructor);
							gUIMgr.RegisterCustomControlFactory(typeID, true);
						}
					}
				}
			}

			// The handlers are added to the static delegates before registration, so RegisterEvent
			// stores the combined delegate.
			CustomControlPreLoad += new UIEventHandler<UIEventArgs>(OnCustomControlPreLoad);
			CustomControlLoad += new UIEventHandler<UIEventArgs>(OnCustomControlLoad);
			
			Window mainWindow = GetMainWindow();
			RegisterEvent<UIEventArgs>(mainWindow, PreLoadCustomControlEventType, CustomControlPreLoad);
			RegisterEvent<UIEventArgs>(mainWindow, LoadCustomControlEventType, CustomControlLoad);
		}

		private static void InitTestBeds()
		{
			ColorPickerDialog.InitClass();
			EditTownController.InitClass();
		}

		/// <summary>
		/// Lets a custom control register its native property delegates before it loads. Under the
		/// designer InitCalled is reset, so a reloaded control is initialised again.
		/// </summary>
		private static void OnCustomControlPreLoad( WindowBase sender, UIEventArgs args )
		{
			if (IsCustomControl(args.SourceWindow))
			{

				args.SourceWindow.RegisterCustomDelegates();
				if (IsRunningDesigner)
				{
					args.SourceWindow.InitCalled = false;
				}

			}
		}

		/// <summary>
		/// Runs PreInit, then defers Init to OnCustomAttach. If the window is already attached when
		/// it loads, it runs Init straight away, because no later Attach may come. OnCustomDetach
		/// is hooked so the control can be disposed on detach.
		/// </summary>
		private static void OnCustomControlLoad( WindowBase sender, UIEventArgs args )
		{
			if (IsCustomControl(args.SourceWindow))
			{
				//If the InitCalled got set during RegisterCustomDelegates we don't 
				//need to do any more work
				if ( !args.SourceWindow.InitCalled )
				{
					args.SourceWindow.PreInit();
					
					args.SourceWindow.Attach += OnCustomAttach;
					//Here we check to see if the window has already been attached to the screen.  If so
					//we want to actually complete the init process right away instead of waiting.
					if ( !args.SourceWindow.InitCalled &&
						gUIMgr.IsWindowAttached(args.SourceWindow.WinHandle))
					{
						// Any handler from RegisterCustomDelegates or PreInit that already set
						// InitCalled prevents this second call.
						OnCustomAttach(sender, args);
					}
                    
					args.SourceWindow.Detach += OnCustomDetach;
				}
			}
		}

		/// <summary>
		/// Init runs at most once per wrapper, because InitCalled is set right after it.
		/// </summary>
		private static void OnCustomAttach( WindowBase sender, UIEventArgs args )
		{
			if (IsCustomControl(args.SourceWindow) &&
				!args.SourceWindow.InitCalled)
			{
				args.SourceWindow.Init();
			    args.SourceWindow.InitCalled = true;
			}
		}

		/// <summary>
		/// Set only inside Reparent, so the detach raised while moving a window between parents
		/// does not dispose it or drop its cache entry and events.
		/// </summary>
		private static bool DisableDisposeOnDetatch = false;

		/// <summary>
		///This method will take the child and remove it from its current parent and assign it to a new parent.
		///You have the option of preserving the original window's area or not.
		/// </summary>
		public static void Reparent(WindowBase child, WindowBase newParent, bool preserveArea)
		{
			// When both parents exist, DisableDisposeOnDetatch is raised around the
			// remove-and-add, so OnCustomDetach and OnWinDetach keep the wrapper, its cache entry
			// and its event registrations. The finally block lowers it even if AddChild throws.
			// When the area is preserved, it is read before removal and written back after
			// AddChild.
			WindowBase oldParent = child.Parent;
			
			//If the old parent is null, all we need to do is add the child to the new window
			if (oldParent == null)
			{
				if (newParent == null)
				{
					//If they are both null, just return out, since we have nothing to do.
					return;
				}

				newParent.AddChild(child);
				return;
			}

			//If the oldParent is not null, but the new parent is null, just remove the child
			//from the oldParent, as there is nothing to add it to
			if (newParent == null)
			{
				// The flag stays clear on this path, so removing a custom control with
				// DisposeOnDetach set can dispose it here.
				oldParent.RemoveChild(child);
				return;
			}

			//If both are not null, we need to move the child from one parent window to another
			try
			{
				//Disable disposing
				DisableDisposeOnDetatch = true;
				//If the area is to be preserved, copy it so we can re-assign it later
				Rect area = preserveArea ? child.Area : Rect.Empty;
				//Remove the child from the old parent
				oldParent.RemoveChild(child);
				//Add the child to the new parent
				newParent.AddChild(child);
				//If the area was to be preserved, then re-assign it
				if (preserveArea)
				{
					child.Area = area;
				}
			}
			finally
			{
				//Re-enable disposing.
				DisableDisposeOnDetatch = false;
			}
		}

		/// <summary>
		/// Disposal happens only when the control wants it, is custom and is still in
		/// mCustomControlInstanceDict. The Remove call also means a second detach of the same
		/// handle does nothing. Events are dropped first, and under the designer the wrapper is
		/// kept undisposed.
		/// </summary>
		private static void OnCustomDetach( WindowBase sender, UIEventArgs args )
		{
			//Do not dispose if the DisableDisposeOnDetatch flag has been set.
			if ( DisableDisposeOnDetatch )
			{
				return;
			}

			if (args.SourceWindow.DisposeOnDetach && 
				IsCustomControl(args.SourceWindow) && 
				mCustomControlInstanceDict.Remove(args.SourceWindow.WinHandle))
			{
				DeRegisterAllEvents(args.SourceWindow);
				if (!IsRunningDesigner)
				{
					args.SourceWindow.Dispose();
				}
			}
		}

		/// <summary>
		/// The counterpart for cached ordinary wrappers. It drops the cache entry and all event
		/// registrations unless Reparent has suppressed it.
		/// </summary>
		private static void OnWinDetach(WindowBase sender, UIEventArgs args)
		{
			//Do not dispose if the DisableDisposeOnDetatch flag has been set.
			if ( DisableDisposeOnDetatch )
			{
				return;
			}

			if ( mControlInstanceCache.ContainsKey(args.SourceWindow.WinHandle))
			{
				mControlInstanceCache.Remove(args.SourceWindow.WinHandle);
				DeRegisterAllEvents(args.SourceWindow);
			}
		}

		/// <summary>
		/// Native notice that a window is gone. Only its entry in the event registry is dropped,
		/// with no native deregister call.
		/// </summary>
		private static void UIWindowShutdownCallback(uint winHandle)
		{
			if (mEventRegistry.ContainsKey(winHandle))
			{
				mEventRegistry.Remove(winHandle);
			}
		}

		/// <summary>
		/// Any WindowBase subclass counts, but pooling happens only for types that also have a
		/// stack in mInstancePools.
		/// </summary>
		private static bool IsPoolableType(Type type)
		{
			return type.IsSubclassOf(typeof(WindowBase));
		}

		/// <summary>
		/// Unhooks the OnWinDetach handler added when the wrapper entered the cache, so the erased
		/// wrapper no longer reacts to its window's detach.
		/// </summary>
		private static void OnControlCacheEntryErased(uint key, WindowBase value)
		{
			value.Detach -= OnWinDetach;
		}

		/// <summary>
		/// Lookup order: the cache; then a wrapper in mEventRegistry of exactly this type, which
		/// goes back into the cache; then a pooled disposed wrapper revived with the handle; and
		/// last a new one from the type's static Create(uint). When an existing wrapper is reused,
		/// DestroyWindow is called on it, as WrapperFromHandle also does for an existing custom
		/// control.
		/// </summary>
		private static WindowBase RetrieveWindowInstance(uint winHandle, Type type)
		{
			WindowBase window = null;
			mControlInstanceCache.TryGetValue(winHandle, out window);
			// A wrapper that the cache dropped while it still takes the window's events comes back, with
			// its state, instead of a second one.
			WindowEventData registered;
			if (window == null && mEventRegistry.TryGetValue(winHandle, out registered) && registered.Window.GetType() == type)
			{
				window = registered.Window;
				mControlInstanceCache.Add(winHandle, window);
				window.Detach += OnWinDetach;
			}

			if (window == null && IsPoolableType(type))
			{
				Stack<WindowBase> pool = null;
				mInstancePools.TryGetValue(type, out pool);

				if (pool != null)
				{
					// Null entries in the pool are popped and discarded until a real wrapper turns
					// up or the stack is empty.
					while (window == null && pool.Count > 0)
					{
						window = pool.Pop();
					}

					if (window != null)
					{
						window.Revive(winHandle);
					}
					else
					{
						WindowCreator windowCreator;
						// The type's non-public static Create(uint) is bound once and cached per
						// type for later misses.
						if (!mWindowConstructors.TryGetValue(type, out windowCreator))
						{
							MethodInfo windowCreatorInfo = type.GetMethod("Create", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(uint) }, null);
							windowCreator = (WindowCreator)Delegate.CreateDelegate(typeof(WindowCreator), windowCreatorInfo);
							mWindowConstructors.Add(type, windowCreator);
						}
						window = windowCreator(winHandle);
					}

					if (window != null)
					{
						mControlInstanceCache.Add(winHandle, window);
						window.Detach += OnWinDetach;
					}
				}
			}
			else
			{
				UIManager.DestroyWindow(window);
			}

			return window;
		}

		/// <summary>
		/// The twelve wrapper types are listed in both tables. Calling it again without clearing
		/// first throws, because Dictionary.Add rejects duplicate keys.
		/// </summary>
		internal static void InitInstancePools()
		{
			mClassIDTypeMap.Add(0x4ec19ad8, typeof(Window));
			mClassIDTypeMap.Add(0xeeeed8c3, typeof(Button));
			mClassIDTypeMap.Add(0x6f15d11b, typeof(Text));
			mClassIDTypeMap.Add(0x6f4270f0, typeof(TextEdit));
			mClassIDTypeMap.Add(0x8ef3e36d, typeof(Scrollbar));
			mClassIDTypeMap.Add(0x0f0b8a73, typeof(Dialog));
			mClassIDTypeMap.Add(0x6f37e92b, typeof(MessageDialog));
			mClassIDTypeMap.Add(0x2f00dab3, typeof(Slider));
			mClassIDTypeMap.Add(0x4f0624b3, typeof(Spinner));
			mClassIDTypeMap.Add(0xaf550d4b, typeof(ComboBox));
			mClassIDTypeMap.Add(0x6f1ee0a6, typeof(Grid));
			mClassIDTypeMap.Add(0x0396200b, typeof(SceneMgrWindow));

			mInstancePools.Add(typeof(Window), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Button), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Text), new Stack<WindowBase>());
			mInstancePools.Add(typeof(TextEdit), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Scrollbar), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Dialog), new Stack<WindowBase>());
			mInstancePools.Add(typeof(MessageDialog), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Slider), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Spinner), new Stack<WindowBase>());
			mInstancePools.Add(typeof(ComboBox), new Stack<WindowBase>());
			mInstancePools.Add(typeof(Grid), new Stack<WindowBase>());
			mInstancePools.Add(typeof(SceneMgrWindow), new Stack<WindowBase>());
		}

		internal static object GetWindowTag(WindowBase win)
		{
			object tag = null;
			mTagRegistry.TryGetValue(win, out tag);
			return tag;
		}

		/// <summary>
		/// The shutdown handler is subscribed only when the window is in neither registry yet, and
		/// unsubscribed only when it leaves both. For example, a window given a tag and then a
		/// tooltip callback is subscribed once, and clearing just the tag keeps the subscription.
		/// Passing a null tag removes the entry.
		/// </summary>
		internal static void SetWindowTag(WindowBase win, object tag)
		{
			if (tag != null)
			{
				if (!mTagRegistry.ContainsKey(win) && !mCreateTooltipCallbackRegistry.ContainsKey(win))
				{
					win.InternalWindowShutdown += OnInternalWindowShutdown;
				}
				
				mTagRegistry[win] = tag;
			}
			else
			{
				mTagRegistry.Remove(win);

				if (!mCreateTooltipCallbackRegistry.ContainsKey(win))
				{
					win.InternalWindowShutdown -= OnInternalWindowShutdown;
				}
			}
		}

		internal static WindowBase.CreateTooltipCallback GetCreateTooltipCallback(WindowBase win)
		{
			WindowBase.CreateTooltipCallback callback = null;
			mCreateTooltipCallbackRegistry.TryGetValue(win, out callback);
			return callback;
		}

		/// <summary>
		/// Mirrors SetWindowTag, with the roles of the two registries swapped, so one subscription
		/// covers both.
		/// </summary>
		internal static void SetCreateTooltipCallback(WindowBase win, WindowBase.CreateTooltipCallback function)
		{
			if (function != null)
			{
				if (!mTagRegistry.ContainsKey(win) && !mCreateTooltipCallbackRegistry.ContainsKey(win))
				{
					win.InternalWindowShutdown += OnInternalWindowShutdown;
				}

				mCreateTooltipCallbackRegistry[win] = function;
			}
			else
			{
				mCreateTooltipCallbackRegistry.Remove(win);

				if (!mTagRegistry.ContainsKey(win))
				{
					win.InternalWindowShutdown -= OnInternalWindowShutdown;
				}
			}
		}

		internal static void SetCurrentWindowBaseTooltip(Tooltip tooltip, uint winHandle)
		{
			mCurrentWindowBaseTooltip = tooltip;
			mCurrentWindowBaseTooltipWinHandle = winHandle;
		}

		/// <summary>
		/// A handle other than the stored owner gets null, even if a tooltip is set.
		/// </summary>
		internal static Tooltip GetCurrentWindowBaseTooltip(uint winHandle)
		{
			if (mCurrentWindowBaseTooltipWinHandle == winHandle)
			{
				return mCurrentWindowBaseTooltip;
			}
			return null;
		}

		/// <summary>
		/// A new drag starts only if no drag exists or PreShutdownDragDrop has flagged the old one.
		/// Otherwise the call is ignored. The new DragDrop is added to the simulator before
		/// StartDrag runs.
		/// </summary>
		internal static void StartDragDrop(WindowBase win, object data, uint validCursorID, uint invalidCursorID, bool dragRelease)
		{
			if (sbPreShutdown || (sDragDrop == null))
			{
				sbPreShutdown = false;
				sDragDrop = new DragDrop(win, data);
				Simulator.AddObject(sDragDrop);
				sDragDrop.StartDrag(validCursorID, invalidCursorID, dragRelease);
			}
		}

		internal static void StartDragDrop(WindowBase win, object data, uint validCursorID, uint invalidCursorID)
		{
			StartDragDrop(win, data, validCursorID, invalidCursorID, true);
		}

		internal static void CancelDragDrop(WindowBase win)
		{
			if (sDragDrop != null)
			{
				sDragDrop.ForceEndDrag(win);
			}
		}

		public static void CancelAnyDragDrop()
		{
			if (sDragDrop != null)
			{
				sDragDrop.ForceEndDrag();
			}
		}

		/// <summary>
		/// Unlike CancelAnyDragDrop, this runs the drag's Simulate at once, so the forced end takes
		/// effect inside this call.
		/// </summary>
		public static void CancelAnyDragDropNow()
		{
			if (sDragDrop != null)
			{
				sDragDrop.ForceEndDrag();
				sDragDrop.Simulate();
			}
		}

		private static DragDrop sDragDrop = null;
		private static bool sbPreShutdown = false;

		/// <summary>
		/// Two-step teardown. PreShutdown marks the current drag so that StartDragDrop may replace
		/// it, and ShutdownDragDrop clears it only if that mark is still set.
		/// </summary>
		internal static void PreShutdownDragDrop()
		{
			sbPreShutdown = true;
		}

		internal static void ShutdownDragDrop()
		{
			if (sbPreShutdown)
			{
				sDragDrop = null;
				sbPreShutdown = false;
			}
		}

		internal static object DragData
		{
			get
			{
				if (sDragDrop != null)
				{
					return sDragDrop.DragData;
				}
				return null;
			}
		}

		/// <summary>
		/// Write-only. It is dropped silently when no drag exists.
		/// </summary>
		internal static bool DragDropResult
		{
			set
			{
				if (sDragDrop != null)
				{
					sDragDrop.DragResult = value;
				}
			}
		}
    
		internal static void DestroyLayout(Layout layout)
		{
      		gUIMgr.DestroyLayout(layout.LayoutHandle);
		}

		internal static void ShutdownLayout(Layout layout)
		{
			gUIMgr.ShutdownLayout(layout.LayoutHandle);
		}

		public static void ToggleDebugLayoutNamesVisible()
		{
			gUIMgr.ToggleDebugLayoutNamesVisible();
		}

		internal static void DestroyDrawable(DrawableBase drawable)
		{
			gUIMgr.DestroyDrawable(drawable.DrawableHandle);
		}

		internal static void DestroyUIImage(UIImage image)
		{
			gUIMgr.DestroyUIImage(image.UIImageHandle);
		}
		
		internal static void DestroyUIHitMask(UIHitMask hitMask)
		{
			gUIMgr.DestroyUIHitMask(hitMask.UIHitMaskHandle);
		}

		public static UIImage GetThumbnailImage(ThumbnailKey key)
		{
			uint imageHandle = gUIMgr.GetThumbnailImage(key, 0);
			if (imageHandle == 0)
			{
				return null;
			}
			return new UIImage(imageHandle);
		}

		/// <summary>
		/// A null placeholder falls back to the overload that passes handle 0 as the placeholder.
		/// </summary>
		public static UIImage GetThumbnailImage(ThumbnailKey key, UIImage placeholder)
		{
			if (placeholder != null)
			{
				uint imageHandle = gUIMgr.GetThumbnailImage(key, placeholder.UIImageHandle);
				if (imageHandle == 0)
				{
					return null;
				}
				return new UIImage(imageHandle);
			}
			return GetThumbnailImage(key);
		}

		public static UIImage GetCASThumbnailImage(ThumbnailKey key)
		{
			uint imageHandle = gUIMgr.GetCASThumbnailImage(key);
			if (imageHandle == 0)
			{
				return null;
			}
			return new UIImage(imageHandle);
		}

		/// <summary>
		/// Only disposed wrappers whose exact runtime type has a pool are pushed. Subclasses of
		/// pooled types, and anything after ClearEventRegistry, return false.
		/// </summary>
		internal static bool ReturnToPool(WindowBase win)
		{
			Stack<WindowBase> pool = null;

			if (mInstancePools != null)
			{
				mInstancePools.TryGetValue(win.GetType(), out pool);
				if (pool != null && win.Disposed)
				{
					pool.Push(win);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Non-custom handles map through the class ID to RetrieveWindowInstance, and an unknown
		/// class ID destroys the handle and gives null. Custom handles reuse the wrapper in
		/// mCustomControlInstanceDict, or build one with the registered constructor. Failing that,
		/// they fall back to a plain Window, Button or Dialog by class ID.
		/// </summary>
		internal static WindowBase WrapperFromHandle(uint winHandle)
		{
			uint customControlID = gUIMgr.GetCustomControlID(winHandle);
			if (customControlID == 0)
			{
				Type controlType = null;
				if (mClassIDTypeMap.TryGetValue(gUIMgr.GetClassID(winHandle), out controlType))
				{
					return RetrieveWindowInstance(winHandle, controlType);
				}

				gUIMgr.DestroyWindow(winHandle);
				return null;
			}

			WindowBase window = null;
            mCustomControlInstanceDict.TryGetValue(winHandle, out window);
			if (window == null)
			{
				ConstructorInfo customConstructor;
				// A registered constructor that yields a WindowBase is stored under its handle and
				// returned at once, skipping the class-ID fallback.
				if (mCustomControlConstructorRegistry.TryGetValue(customControlID, out customConstructor))
				{
					window = customConstructor.Invoke(new object[]{ winHandle }) as WindowBase;
					if (window != null)
					{
						mCustomControlInstanceDict.Add(window.WinHandle, window);
						return window;
					}
				}

				// A class ID outside these three gives null, and nothing is stored for the handle.
				WindowBase wrapper=null;
				switch (gUIMgr.GetClassID(winHandle))
				{
					case (uint)UIWindowType.kWindowUndefined:
						wrapper = new Window(winHandle);
						break;
					case (uint)UIWindowType.kWindowButton:
						wrapper = new Button(winHandle);
						break;
					case (uint)UIWindowType.kWindowDialogTopLevel:
						wrapper = new Dialog(winHandle);
						break;
				}
				if (wrapper != null)
				{
					mCustomControlInstanceDict.Add(wrapper.WinHandle, wrapper);
				}
				return wrapper;
			}
			else
			{
				// An existing custom wrapper is returned after DestroyWindow is called on it, as
				// RetrieveWindowInstance does for a reused ordinary wrapper.
				UIManager.DestroyWindow(window);
				return window;
			}
		}

		internal static uint GetInstanceID(WindowBase win)
		{
			return gUIMgr.GetInstanceID(win.WinHandle);
		}

		internal static uint GetCustomControlID(WindowBase win)
		{
			return (win != null) ? gUIMgr.GetCustomControlID(win.WinHandle) : 0;
		}

		internal static bool IsCustomProxyControl(WindowBase win)
		{
			return (win != null) ? gUIMgr.IsCustomProxyControl(win.WinHandle) : false;
		}

		internal static WindowBase GetWindowByExportID(Layout layout, int exportID)
		{
			return WrapperFromHandle(gUIMgr.GetWindowByExportID(layout.LayoutHandle, exportID));
		}

		internal static WindowBase GetParentWindow(WindowBase child)
		{
			return WrapperFromHandle(gUIMgr.GetParentWindow(child.WinHandle));
		}

		internal static WindowBase GetChildByID(WindowBase parent, uint id, bool recursive)
		{
			return WrapperFromHandle(gUIMgr.GetChildByID(parent.WinHandle, id, recursive));
		}

		internal static WindowBase GetChildByIndex(WindowBase parent, uint index)
		{
			uint childHandle = gUIMgr.GetChildByIndex(parent.WinHandle, index);
			if (childHandle != 0)
			{
				return WrapperFromHandle(childHandle);
			}
			return null;
		}

		internal static void DestroyWindow(WindowBase win)
		{
			gUIMgr.DestroyWindow(win.WinHandle);
		}

		internal static void AddChild(WindowBase parentWin, WindowBase childWin)
		{
			gUIMgr.AddChild(parentWin.WinHandle, childWin.WinHandle);
		}

		internal static void RemoveChild(WindowBase parentWin, WindowBase childWin)
		{
			gUIMgr.RemoveChild(parentWin.WinHandle, childWin.WinHandle);
		}

		internal static void DestroyAllChildren(WindowBase parentWin)
		{
			gUIMgr.DestroyAllChildren(parentWin.WinHandle);
		}

		internal static void MoveDrawOrder(WindowBase win, bool front)
		{
			gUIMgr.MoveDrawOrder(win.WinHandle, front);
		}

		internal static Vector2 WindowScreenTransform(WindowBase win, Vector2 inPos, bool winToScreen)
		{
			return gUIMgr.WindowScreenTransform(win.WinHandle, inPos, winToScreen);
		}

		internal static Rect GetPhysicalArea(WindowBase win)
		{
			return gUIMgr.GetPhysicalArea(win.WinHandle);
		}

		internal static void Invalidate(WindowBase win)
		{
			gUIMgr.Invalidate(win.WinHandle);
		}

		internal static void InvalidateCursor(WindowBase win)
		{
			gUIMgr.InvalidateCursor(win.WinHandle);
		}

		/// <summary>
		/// Returns false when the handle or event type has no registration. Otherwise it builds the
		/// event args, invokes the handlers on the registered wrapper and copies the outcome back.
		/// The result comes from hit-test, text-validate and drag args, arg2 from
		/// query-continue-drag args, and the return value from Handled.
		/// </summary>
		internal static bool ProcessEvent(uint winHandle, uint eventType, WindowBase srcWin, WindowBase dstWin, int arg1, ref int arg2, int arg3, float f1, float f2, float f3, float f4, ref bool result, string text)
		{
			WindowEventData winEvent;
			if (!mEventRegistry.TryGetValue(winHandle, out winEvent))
			{
				return false;
			}

			WindowBase win = winEvent.Window;

			// Lookup the callback for this event type, which when
			// invoked will (indirectly) call the logic for the event
			UIEventHandlerGlueBase eventTypeAndCallback;
			if (!winEvent.EventTypesAndCallbacks.TryGetValue(eventType, out eventTypeAndCallback))
			{
				return false;
			}

			EventCreator creator;
			// The args factory is cached by event type, so the first registered handler's
			// EventArgsType fixes the args class for that event type from then on.
			if (!mEventArgsConstructors.TryGetValue(eventType, out creator))
			{
				MethodInfo methodInfo = eventTypeAndCallback.EventArgsType.GetMethod("Create", BindingFlags.Static | BindingFlags.Public);
				creator = (EventCreator) Delegate.CreateDelegate(typeof(EventCreator), methodInfo);
				mEventArgsConstructors.Add(eventType, creator);
			}

			if (creator != null)
			{
				UIEventArgs args = creator();
				args.Init(eventType, srcWin, dstWin, arg1, arg2, arg3, f1, f2, f3, f4, result, text);

				eventTypeAndCallback.Invoke(win, args);

				// Several of these casts can match the same args object. Checks made later in this
				// sequence overwrite result set by earlier ones.
				UIHitTestEventArgs hitTestEventArgs = args as UIHitTestEventArgs;
				if (hitTestEventArgs != null)
				{
					result = hitTestEventArgs.HitTestResult;
				}

				UITextValidateEventArgs textValidateEventArgs = args as UITextValidateEventArgs;
				if (textValidateEventArgs != null)
				{
					result = textValidateEventArgs.TextValidated;
				}
				UIDragEventArgs dragEventArgs = args as UIDragEventArgs;
				if (dragEventArgs != null)
				{
					result = dragEventArgs.Result;
				}

				UIQueryContinueDragEventArgs queryDragEventArgs = args as UIQueryContinueDragEventArgs;
				if (queryDragEventArgs != null)
				{
					arg2 = (int)queryDragEventArgs.Action;
				}

				// Args types without a Handled flag fall through to false even after their
				// handlers ran.
				UIHandledEventArgs handledEventArgs = args as UIHandledEventArgs;
				if (handledEventArgs != null)
				{
					return handledEventArgs.Handled;
				}
			}

			return false;
		}

		/// <summary>
		/// Only the first handler for a window and event type registers natively. Later ones join
		/// the existing glue. Every handler for one window and event type must use the same
		/// ArgsType, because the stored glue is cast to UIEventHandlerGlue&lt;ArgsType&gt;.
		/// </summary>
		internal static void RegisterEvent<ArgsType>(WindowBase window, uint eventType, UIEventHandler<ArgsType> callback)
			where ArgsType : UIEventArgs
		{
			WindowEventData data;
			UIEventHandlerGlueBase callbackGroup;

			if (mEventRegistry.TryGetValue(window.WinHandle, out data))
			{
				if (!data.EventTypesAndCallbacks.TryGetValue(eventType, out callbackGroup))
				{
					data.EventTypesAndCallbacks.Add(eventType, new UIEventHandlerGlue<ArgsType>(callback));
					gUIMgr.RegisterEvent(window.WinHandle, eventType);
				}
				else
				{
					(callbackGroup as UIEventHandlerGlue<ArgsType>).AddDelegate(callback);
				}
			}
			else
			{
				Dictionary<uint, UIEventHandlerGlueBase> eventTypeAndCallback = new Dictionary<uint, UIEventHandlerGlueBase>();
				eventTypeAndCallback.Add(eventType, new UIEventHandlerGlue<ArgsType>(callback));
				mEventRegistry.Add(window.WinHandle, new WindowEventData(window, eventTypeAndCallback));
				gUIMgr.RegisterEvent(window.WinHandle, eventType);
			}
		}

		/// <summary>
		/// Unknown windows or event types are ignored. The native registration is dropped when the
		/// last handler for a type goes, and the window's entry goes with its last type.
		/// </summary>
		internal static void DeRegisterEvent<ArgsType>(WindowBase window, uint eventType, UIEventHandler<ArgsType> callback)
			where ArgsType : UIEventArgs
		{
			WindowEventData data;
			if (!mEventRegistry.TryGetValue(window.WinHandle, out data))
			{
				return;
			}

			UIEventHandlerGlueBase callbackGroup;
			if (!data.EventTypesAndCallbacks.TryGetValue(eventType, out callbackGroup))
			{
				return;
			}

			(callbackGroup as UIEventHandlerGlue<ArgsType>).RemoveDelegate(callback);

			if (callbackGroup.IsEmpty)
			{
				data.EventTypesAndCallbacks.Remove(eventType);
				gUIMgr.DeRegisterEvent(window.WinHandle, eventType);

				if (data.EventTypesAndCallbacks.Count == 0)
				{
					mEventRegistry.Remove(window.WinHandle);
				}
			}
		}

		/// <summary>
		/// Clears every native and managed registration of the window in one step, and only if it
		/// has any.
		/// </summary>
		internal static void DeRegisterAllEvents(WindowBase window)
		{
			if (mEventRegistry.ContainsKey(window.WinHandle))
			{
				gUIMgr.DeRegisterAllEvents(window.WinHandle);
				mEventRegistry.Remove(window.WinHandle);
			}
		}

		internal static void SetupScrollbars(Window window, uint hScrollbarSetting, uint vScrollbarSetting)
		{
			gUIMgr.SetupScrollbars(window.WinHandle, hScrollbarSetting, vScrollbarSetting);
		}

		/// <summary>
		/// Read-modify-write of one bit set. For example, flags 0101 with mask 0010 and value true
		/// give 0111, and flags 0101 with mask 0100 and value false give 0001.
		/// </summary>
		internal static void SetFlagProperty(uint handle, uint flagsetPropID, uint flagMask, bool value)
		{
			uint flagset = gUIMgr.GetUInt32Property(handle, flagsetPropID);
			uint newflagset = (value) ? (flagset |  flagMask) : (flagset & ~flagMask);
   			gUIMgr.SetUInt32Property(handle, flagsetPropID, newflagset);
		}

		internal static bool GetFlagProperty(uint handle, uint flagsetPropID, uint flagMask)
		{
			uint flagset = gUIMgr.GetUInt32Property(handle, flagsetPropID);
			return ((flagset & flagMask) != 0);
		}

		internal static void SetColorProperty(uint handle, uint propID, Color value)
		{
			gUIMgr.SetUInt32Property(handle, propID, value.ARGB);
		}

		internal static Color GetColorProperty(uint handle, uint propID)
		{
			return new Color(gUIMgr.GetUInt32Property(handle, propID));
		}

		internal static void SetUInt32Property(uint handle, uint propID, uint value)
		{
			gUIMgr.SetUInt32Property(handle, propID, value);
		}   
    
		internal static uint GetUInt32Property(uint handle, uint propID)
		{
			return gUIMgr.GetUInt32Property(handle, propID);
		}

		internal static void SetFloatProperty(uint handle, uint propID, float value)
		{
			gUIMgr.SetFloatProperty(handle, propID, value);
		}

		internal static float GetFloatProperty(uint handle, uint propID)
		{
			return gUIMgr.GetFloatProperty(handle, propID);
		}

		internal static void SetRectProperty(uint handle, uint propID, Rect value)
		{
			gUIMgr.SetRectFloatProperty(handle, propID, value);
		}

		internal static Rect GetRectProperty(uint handle, uint propID)
		{
			return gUIMgr.GetRectFloatProperty(handle, propID);
		}
   
		internal static void SetVector2Property(uint handle, uint propID, Vector2 value)
		{
			gUIMgr.SetVector2FloatProperty(handle, propID, value);
		}

		internal static Vector2 GetVector2Property(uint handle, uint propID)
		{
			return gUIMgr.GetVector2FloatProperty(handle, propID);
		}
   
		internal static void SetStringProperty(uint handle, uint propID, string value)
		{
			gUIMgr.SetStringProperty(handle, propID, value);
		}

		internal static string GetStringProperty(uint handle, uint propID)
		{
			return gUIMgr.GetStringProperty(handle, propID);
		}

		internal static void SetImageProperty(uint handle, uint imagePropID, uint componentID, UIImage image)
		{
			gUIMgr.SetImageProperty(handle, imagePropID, componentID, (uint)((image != null)? image.UIImageHandle : 0));
		}

		internal static UIImage GetImageProperty(uint handle, uint imagePropID, uint componentID)
		{
			uint imageHandle = gUIMgr.GetImageProperty(handle, imagePropID, componentID);
			if (imageHandle == 0)
			{
				return null;
			}
			return new UIImage( imageHandle );
		}
		
		/// <summary>
		/// Hit masks are stored and read through the native image property calls, with the hit mask
		/// handle in place of an image handle and 0 for null.
		/// </summary>
		internal static void SetHitMaskProperty(uint handle, uint hitMaskPropID, uint componentID, UIHitMask hitMask)
		{
			gUIMgr.SetImageProperty(handle, hitMaskPropID, componentID, (uint)((hitMask != null)? hitMask.UIHitMaskHandle : 0));
		}

		internal static UIHitMask GetHitMaskProperty(uint handle, uint hitMaskPropID, uint componentID)
		{
			uint hitMaskHandle = gUIMgr.GetImageProperty(handle, hitMaskPropID, componentID);
			if (hitMaskHandle == 0)
			{
				return null;
			}
			return new UIHitMask( hitMaskHandle );
		}

		internal static DrawableBase GetDrawableProperty(uint handle, uint drawablePropID, uint componentID)
		{
			return UIManager.DrawableWrapperFromHandle(gUIMgr.GetDrawableProperty(handle, drawablePropID, componentID));
		}

		internal static string GridGetCellTextValue(Grid grid, int column, int row)
		{
			return gUIMgr.GridGetCellTextValue(grid.WinHandle, column, row);
		}

		internal static void GridSetCellTextValue(Grid grid, int column, int row, string text)
		{
			gUIMgr.GridSetCellTextValue(grid.WinHandle, column, row, text);
		}

		internal static bool GridGeneric(Grid grid, Grid.GridGenericID funcID, ref int int1, ref int int2, ref uint uint1, ref float float1)
		{
			return gUIMgr.GridGeneric(grid.WinHandle, (uint) funcID, ref int1, ref int2, ref uint1, ref float1);
		}    

		internal static int ComboBoxGeneric(ComboBox comboBox, ComboBox.ComboBoxGenericID funcID, int index, string value)
		{
			return gUIMgr.ComboBoxGeneric(comboBox.WinHandle, (uint)funcID, index, value);
		}

		internal static string ComboBoxGetValue(ComboBox comboBox, int index)
		{
			return gUIMgr.ComboBoxGetValue(comboBox.WinHandle, index);
		}

		internal static uint AddTriggerHook(WindowBase window, string map, TriggerActivationMode mode, int priority, bool modal)
		{
			return gUIMgr.AddTriggerHook(window.WinHandle, map, (int) mode, priority, modal);
		}

		internal static bool RemoveTriggerHook(uint triggerHandle)
		{
			return gUIMgr.RemoveTriggerHook(triggerHandle);
		}

		internal static bool ActivateTriggerHook(uint triggerHandle)
		{
			return gUIMgr.ActivateTriggerHook(triggerHandle);
		}

		internal static bool DeactivateTriggerHook(uint triggerHandle)
		{
			return gUIMgr.DeactivateTriggerHook(triggerHandle);
		}

		internal static uint NewEffect(EffectBase.EffectType type)
		{
			return gUIMgr.NewEffect((uint) type);
		}
		
		internal static void DestroyEffect(EffectBase effect)
		{
			gUIMgr.DestroyEffect(effect.EffectHandle);
		}

		internal static void TriggerEffect(EffectBase effect, bool reverse)
		{
			gUIMgr.TriggerEffect(effect.EffectHandle, reverse);
		}

		internal static void ResetEffect(EffectBase effect, bool reverse)
		{
			gUIMgr.ResetEffect(effect.EffectHandle, reverse);
		}

		internal static int EffectListGeneric(WindowBase win, WindowBase.EffectListGenericID funcID, int index, EffectBase effect)
		{
			return gUIMgr.EffectListGeneric(win.WinHandle, (uint) funcID, index, (uint) ((effect != null)? effect.EffectHandle : 0));
		}

		internal static uint FrameDrawableGeneric(FrameDrawable drawable, FrameDrawable.FrameDrawableGenericID funcID, DrawableBase.ControlStates state, uint value)
		{
			return gUIMgr.FrameDrawableGeneric(drawable.DrawableHandle, (uint) funcID, (uint) state, value);
		}

		internal static void ButtonAutoSize(Button button)
		{
			gUIMgr.ButtonAutoSize(button.WinHandle);
		}

		internal static void TextAutoSize(Text text, bool vertical)
		{
			gUIMgr.TextAutoSize(text.WinHandle, vertical);
		}

		internal static void GetPickInfo(SceneMgrWindow win, ref int x, ref int y, ref ulong objectId, ref uint objectType, ref Vector3 worldPos, ref Vector3 displayPos, ref int CASId)
		{
			gUIMgr.GetPickInfo(win.WinHandle, ref x, ref y, ref objectId, ref objectType, ref worldPos, ref displayPos, ref CASId);
		}

		internal static bool GetMapTagInfo(ulong objectId, ref Vector3 bbMin, ref Vector3 bbMax)
		{
			return gUIMgr.GetMapTagInfo(objectId, ref bbMin, ref bbMax);
		}

		/// <summary>
		/// Only an array of exactly CONTROL_INSTANCE_CACHE_MAXSIZE (100) values is converted to
		/// colours. A null array or any other length gives null.
		/// </summary>
		public static Color[] GetColorPickerSwatches(ulong id)
		{
			uint[] unsignedVals = gUIMgr.GetColorPickerSwatches(id);
			if (unsignedVals != null && unsignedVals.Length == CONTROL_INSTANCE_CACHE_MAXSIZE)
			{
				Color[] outVals = new Color[CONTROL_INSTANCE_CACHE_MAXSIZE];
				for (int i = 0; i < CONTROL_INSTANCE_CACHE_MAXSIZE; i++)
				{
					outVals[i].ARGB = unsignedVals[i];
				}
				return outVals;
			}
			return null;
		}

		internal static void AttachCameraFlashWinProc(WindowBase cameraFlashWin)
		{
			gUIMgr.AttachCameraFlashWinProc(cameraFlashWin.WinHandle);
		}

		/// <summary>
		/// Builds a new wrapper on each call, with no cache or pool. An unknown class ID gives
		/// null.
		/// </summary>
		internal static EffectBase EffectWrapperFromHandle(uint effectHandle)
		{
			switch (gUIMgr.GetClassID(effectHandle))
			{
				case (uint)UIEffectType.kFadeEffect:
					return new FadeEffect(effectHandle);
				case (uint)UIEffectType.kInflateEffect:
					return new InflateEffect(effectHandle);
				case (uint)UIEffectType.kModulateEffect:
					return new ModulateEffect(effectHandle);
				case (uint)UIEffectType.kGrowEffect:
					return new GrowEffect(effectHandle);
				case (uint)UIEffectType.kGlideEffect:
					return new GlideEffect(effectHandle);
				case (uint)UIEffectType.kGlowModulateEffect:
					return new GlowModulateEffect(effectHandle);
				case (uint) UIEffectType.kRotateEffect:
					return new RotateEffect(effectHandle);
                case (uint)UIEffectType.kBiStateControllerEffect:
                    return new BiStateControllerEffect(effectHandle);
			}
			return null;
		}

		/// <summary>
		/// Like EffectWrapperFromHandle, it creates a new wrapper per call and returns null for
		/// unknown class IDs.
		/// </summary>
		internal static DrawableBase DrawableWrapperFromHandle(uint drawableHandle)
		{
			switch (gUIMgr.GetClassID(drawableHandle))
			{
				case (uint)UIDrawableType.kStdDrawable:
					return new StdDrawable(drawableHandle);
				case (uint)UIDrawableType.kImageDrawable:
					return new ImageDrawable(drawableHandle);
				case (uint)UIDrawableType.kFrameDrawable:
					return new FrameDrawable(drawableHandle);
				case (uint)UIDrawableType.kButtonDrawable:
                    return new Button.ButtonDrawable(drawableHandle);
				case (uint)UIDrawableType.kComboBoxDrawable:
					return new ComboBox.ComboBoxDrawable(drawableHandle);
				case (uint)UIDrawableType.kScrollbarDrawable:
					return new Scrollbar.ScrollbarDrawable(drawableHandle);
				case (uint)UIDrawableType.kSliderDrawableWin:
					return new Slider.SliderDrawable(drawableHandle);
				case (uint)UIDrawableType.kMultiDrawable:
					return new MultiDrawable(drawableHandle);
				case (uint)UIDrawableType.kIconDrawable:
					return new IconDrawable(drawableHandle);
			}
			return null;
		}

		////////////////////////////////
		// Modal Dialog Interface     //
		////////////////////////////////
		private static WindowBase[] mModalStack = new WindowBase[kMaxModalStack + 1];
		/// <summary>
		/// The index of the next free slot. It starts at 1 because slot 0 holds the base focus set
		/// by SetControllerFocus.
		/// </summary>
		private static int mModalStackPtr = 1;

		/// <summary>
		/// Acts only on console-featured environments. A push beyond the sixth modal is ignored,
		/// and focus is not moved in that case.
		/// </summary>
		public static void PushModal(WindowBase modalDialog)
		{
			if (Sims3.SimIFace.Environment.HasConsoleFeatures && mModalStackPtr < kMaxModalStack)
			{
				mModalStack[mModalStackPtr++] = modalDialog;
				SetFocus(InputContext.kICController0, modalDialog);
			}
		}

		/// <summary>
		/// Searches from the top, shifts the later entries down and refocuses the new top. For
		/// example, with [base, A, B] and pointer 3, popping A leaves [base, B] with pointer 2, and
		/// focus goes to B. A dialog not found on the stack leaves everything unchanged.
		/// </summary>
		public static void PopModal(WindowBase modalDialog)
		{
			if (Sims3.SimIFace.Environment.HasConsoleFeatures && mModalStackPtr > 1) // stack 0 is reserved
			{
				int i;
				
				for (i=mModalStackPtr-1; i>0; i--)
				{
					if (mModalStack[i] == modalDialog)
					{
						break;
					}
				}

				if (i > 0)
				{
					for (; i<mModalStackPtr; i++)
					{
						mModalStack[i] = mModalStack[i+1];
					}

					mModalStack[--mModalStackPtr] = null;

					WindowBase newFocus = mModalStack[mModalStackPtr-1];
					if (newFocus != null)
					{
						SetFocus(InputContext.kICController0, newFocus);
					}
				}
				
			}
		}

		/// <summary>
		/// Slot 0 is always updated, but focus moves only when no modal is stacked. Otherwise
		/// PopModal hands focus back to this window once the stack empties.
		/// </summary>
		public static void SetControllerFocus(WindowBase focusWindow)
		{
			mModalStack[0] = focusWindow;
			if (mModalStackPtr == 1)
			{
				SetFocus(InputContext.kICController0, focusWindow);
			}
		}

		public static void ApplyOptions()
		{
			DeviceConfig.ApplyOptions();
		}

		/// <summary>
		/// Returns true when the native side returned household data. A missing household thumbnail
		/// sets that argument to null, but a missing lot thumbnail leaves lotThumbnail as the
		/// caller passed it.
		/// </summary>
		public static bool GetSaveGameMetadata(string saveFile, ref string householdDelimitedData, ref UIImage householdThumbnail, ref UIImage lotThumbnail)
		{
			uint houseThumb = 0;
			uint lotThumb = 0;

			householdDelimitedData = gUIMgr.GetSaveGameMetadata(saveFile, ref houseThumb, ref lotThumb);

			if (houseThumb != 0)
			{
				householdThumbnail = new UIImage(houseThumb);
			}
			else
			{
				householdThumbnail = null;
			}

			if (lotThumb != 0)
			{
				lotThumbnail = new UIImage(lotThumb);

			}

			return (householdDelimitedData != null);
		}

		public static void SetSaveGameMetadata(string saveFile, string householdName, string householdBio, string homeworldName, ulong householdId, ulong lotId, bool travelSave)
		{
			gUIMgr.SetSaveGameMetadata(saveFile, householdName, householdBio, homeworldName, householdId, lotId, travelSave);
		}

		/// <summary>
		/// The native type and name values are cast straight to WorldType and WorldName. A missing
		/// thumbnail leaves worldThumbnail unchanged.
		/// </summary>
		public static string GetWorldMetadata(string worldFile, ref uint lotCount, ref UIImage worldThumbnail, ref ulong worldNameKey, ref WorldType worldType, ref WorldName worldName)
		{
			uint worldThumb = 0;
			uint type = 0;
			uint name = 0;
			string description = gUIMgr.GetWorldMetadata(worldFile, ref lotCount, ref worldThumb, ref worldNameKey, ref type, ref name);
			if (worldThumb != 0)
			{
				worldThumbnail = new UIImage(worldThumb);
			}

			worldType = (WorldType) type;
			worldName = (WorldName) name;

			return description;
		}

		public static string GetWorldNameMetadata(string worldFile)
		{
			string worldName = gUIMgr.GetWorldNameMetadata(worldFile);
			return worldName;
		}

		/// <summary>
		/// Splits the native info on '|'. For example, "key|Title|Singer" gives all three fields,
		/// while "key|Title" or an empty artist field gives the localized unknown-artist caption.
		/// Split always yields at least one element, so stringKey is always set when info exists.
		/// </summary>
		public static bool GetCustomMusicInfo(uint songNumber, ref string stringKey, ref string name, ref string artist)
		{
			string songInfo = gUIMgr.GetCustomMusicInfo(songNumber);
			if (songInfo != null)
			{
				char[] delim = {'|'};
				string[] splitInfo = songInfo.Split(delim);
				
				if (splitInfo.Length > 0)
				{
					stringKey = splitInfo[0];
				}
				else
				{
					stringKey = null;
				}

				if (splitInfo.Length > 1)
				{
					name = splitInfo[1];
				}
				else
				{
					name = "";
				}
				
				if (splitInfo.Length > 2)
				{
					artist = splitInfo[2];
				}

				if ((splitInfo.Length <= 2) || String.IsNullOrEmpty(artist))
				{
					artist = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/MusicSelection:UnknownArtist", new object[0]);
				}

				return true;
			}
			
			return false;
		}

		// maptags
		public static void WinAttachToCycle(uint windowHandle, float secondsPerFrame)
		{
			// Handle-based form of the WindowBase overload, for callers that hold only a native
			// window handle.
			gUIMgr.WinAttachToCycle(windowHandle, secondsPerFrame);
		}

		// maptags
		public static void WinDetachFromCycle(uint windowHandle)
		{
			gUIMgr.WinDetachFromCycle(windowHandle);
		}

		public static bool SendBrowserCommand(uint command)
		{
			return gUIMgr.SendBrowserCommand (command);
		}
	}
}
