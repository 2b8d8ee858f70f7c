/*
 * Defines the base for edit-town tools. It keeps a single static current tool. Assigning
 * CurrentTool deselects the old tool, which unhooks its model and scene-window handlers, then
 * selects the new one, raises ToolChanged with its Type and may clear the lot highlight. While a
 * tool is selected, scene mouse events and maptag focus are mapped to a lot id, tinted by lot
 * validity through HighlightLot, and passed to the abstract hooks that subclasses implement. A
 * shared cursor window, loaded by InitCursors and released by ShutdownCursors, shows a thumbnail
 * while dragging, and ulong.MaxValue stands for no lot throughout.
 */
using System;
using Sims3.SimIFace;
using System.Runtime.CompilerServices;

namespace Sims3.UI.GameEntry
{
	public abstract class EditTownTool : IDisposable
	{
		/// <summary>
		/// Both accessors are synchronized, and because the event is static they lock on the type,
		/// so handlers added or removed from different threads are serialized.
		/// </summary>
		public static event EditTownToolChange ToolChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				sToolChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				sToolChanged -= value;
			}
		}

		/// <summary>
		/// Passes true so that Dispose does not call GC.SuppressFinalize while finalization is
		/// already running.
		/// </summary>
		~EditTownTool()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only drops the static reference. Unlike assigning CurrentTool, this raises no
		/// ToolChanged, calls no SelectTool(false) and does not reset the highlight.
		/// </summary>
		public virtual void Dispose(bool fromDtor)
		{
			if (sCurrentTool == this)
			{
				sCurrentTool = null;
			}
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public void Dispose()
		{
			Dispose(false);
		}

		public static EditTownTool CurrentTool
		{
			get
			{
				return sCurrentTool;
			}
			set
			{
				// Assigning the tool that is already current does nothing, so its handlers are
				// never subscribed twice.
				if (sCurrentTool != value)
				{
					if (sCurrentTool != null)
					{
						sCurrentTool.SelectTool(selected: false);
					}
					sCurrentTool = value;
					if (sCurrentTool != null)
					{
						sCurrentTool.SelectTool(selected: true);
					}
					// Listeners receive Type.None when the current tool is cleared to null.
					if (sToolChanged != null)
					{
						if (sCurrentTool != null)
						{
							sToolChanged(sCurrentTool.mType);
						}
						else
						{
							sToolChanged(Type.None);
						}
					}
					// The highlight is kept while the new tool is a place tool with a nonzero
					// CurrentlyForceLocatingCategory; in every other case the lot is set back to
					// white and forgotten.
					if (sHighlightedLot != ulong.MaxValue)
					{
						EditTownPlaceTool editTownPlaceTool = sCurrentTool as EditTownPlaceTool;
						if (editTownPlaceTool == null || editTownPlaceTool.CurrentlyForceLocatingCategory == 0)
						{
							World.LotSetHighlightColor(sHighlightedLot, 1f, 1f, 1f);
							sHighlightedLot = ulong.MaxValue;
						}
					}
				}
			}
		}

		private static EditTownToolChange sToolChanged;

		/// <summary>
		/// Only left clicks on an object that belongs to a lot reach OnLotPick, and its result
		/// decides whether the click counts as handled.
		/// </summary>
		private bool OnSceneMouseDown(WindowBase w, ref ScenePickArgs args)
		{
			if (args.mMouseEvent.MouseKey == MouseKeys.kMouseLeft)
			{
				ulong lotForObject = mModel.GetLotForObject(args.mObjectId);
				if (lotForObject != ulong.MaxValue)
				{
					return OnLotPick(lotForObject);
				}
			}
			return false;
		}

		/// <summary>
		/// With no lot under the cursor the id is ulong.MaxValue and validity stays Invalid, so
		/// HighlightLot clears the highlight and OnLotMouseOver receives ulong.MaxValue. Red tints
		/// Unavailable lots and green tints Valid ones, each at a strength of 2. This handler
		/// always returns false.
		/// </summary>
		private bool OnSceneMouseMove(WindowBase w, ref ScenePickArgs args)
		{
			ulong lotForObject = mModel.GetLotForObject(args.mObjectId);
			LotValidity lotValidity = LotValidity.Invalid;
			if (lotForObject != ulong.MaxValue)
			{
				lotValidity = mModel.GetLotValidity(lotForObject);
			}
			switch (lotValidity)
			{
				case LotValidity.Invalid:
					HighlightLot(lotForObject, 1f, 1f, 1f);
					break;
				case LotValidity.Unavailable:
					HighlightLot(lotForObject, 2f, 0f, 0f);
					break;
				case LotValidity.Valid:
					HighlightLot(lotForObject, 0f, 2f, 0f);
					break;
			}
			OnLotMouseOver(lotForObject);
			return false;
		}

		/// <summary>
		/// Applies the same tinting as a mouse move, driven by maptag focus. The tint depends only
		/// on lotId, not on maptagType or hasFocus.
		/// </summary>
		private void OnMaptagFocused(ulong lotId, MaptagTypes maptagType, bool hasFocus)
		{
			LotValidity lotValidity = LotValidity.Invalid;
			if (lotId != ulong.MaxValue)
			{
				lotValidity = mModel.GetLotValidity(lotId);
			}
			switch (lotValidity)
			{
				case LotValidity.Invalid:
					HighlightLot(lotId, 1f, 1f, 1f);
					break;
				case LotValidity.Unavailable:
					HighlightLot(lotId, 2f, 0f, 0f);
					break;
				case LotValidity.Valid:
					HighlightLot(lotId, 0f, 2f, 0f);
					break;
			}
			OnLotMouseOver(lotId);
		}

		/// <summary>
		/// The puck's cancel button goes back to the default tool through the CurrentTool setter,
		/// which deselects this tool.
		/// </summary>
		private void OnCancel()
		{
			CurrentTool = EditTownDefaultTool.Instance;
		}

		/// <summary>
		/// Subscription and unsubscription mirror each other. If no scene window exists, only the
		/// model events are hooked. On deselect, OnToolDeselected runs before the model's selection
		/// is cleared.
		/// </summary>
		private void SelectTool(bool selected)
		{
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			if (selected)
			{
				mModel.MaptagSelected += OnMaptagSelection;
				mModel.MaptagFocused += OnMaptagFocused;
				if (sceneWindow != null)
				{
					sceneWindow.GameMouseDown += OnSceneMouseDown;
					sceneWindow.GameMouseMove += OnSceneMouseMove;
					sceneWindow.FocusLost += OnSceneWindowFocusLost;
				}
				OnToolSelected();
			}
			else
			{
				mModel.MaptagSelected -= OnMaptagSelection;
				mModel.MaptagFocused -= OnMaptagFocused;
				if (sceneWindow != null)
				{
					sceneWindow.GameMouseDown -= OnSceneMouseDown;
					sceneWindow.GameMouseMove -= OnSceneMouseMove;
					sceneWindow.FocusLost -= OnSceneWindowFocusLost;
				}
				OnToolDeselected();
				mModel.SetCurrentSelection(null, InfoSource.Unknown);
			}
		}

		/// <summary>
		/// Only a loss of mouse focus clears the highlight, because ulong.MaxValue means no lot.
		/// </summary>
		private void OnSceneWindowFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			if (args.InputContext == InputContext.kICMouse)
			{
				HighlightLot(ulong.MaxValue, 1f, 1f, 1f);
			}
		}

		/// <summary>
		/// The model is captured once, at construction, from Responder.Instance.
		/// </summary>
		public EditTownTool(Type type)
		{
			mType = type;
			mModel = Responder.Instance.EditTownModel;
		}

		public Type ToolType
		{
			get
			{
				return mType;
			}
		}

		/// <summary>
		/// Must run before SetThumbnailCursor, which dereferences sCursorThumbnail and
		/// sCursorWindow. The child id matches ControlIDs.CursorThumbId, and the registered cursor
		/// id matches CursorIDs.DragThumbnail, with a hotspot offset of (20, 22).
		/// </summary>
		public static void InitCursors()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("GameEntryCursors", 0u);
			sCursorLayout = UIManager.LoadLayout(key);
			WindowBase windowByExportID = sCursorLayout.GetWindowByExportID(1);
			windowByExportID.Visible = true;
			sCursorWindow = (windowByExportID.GetChildByID(88005892u, true) as Window);
			sCursorThumbnail = (sCursorWindow.Drawable as ImageDrawable);
			UIManager.RegisterWindowCursor(4016882181u, windowByExportID, new Vector2(20f, 22f));
		}

		/// <summary>
		/// Resets the cursor to Default before deregistering the thumbnail cursor id.
		/// </summary>
		public static void ShutdownCursors()
		{
			ResetCursor();
			UIManager.DeRegisterWindowCursor(4016882181u);
			sCursorThumbnail = null;
			sCursorWindow = null;
			sCursorLayout.Shutdown();
		}

		/// <summary>
		/// Sets the cursor on the scene window and on a child of the top window found by id. Either
		/// one may be missing and is then skipped.
		/// </summary>
		protected static void SetCursor(CursorIDs cursorID)
		{
			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			if (sceneWindow != null)
			{
				sceneWindow.CursorID = (uint)cursorID;
			}
			WindowBase childByID = UIManager.GetUITopWindow().GetChildByID(57857292u, true);
			if (childByID != null)
			{
				childByID.CursorID = (uint)cursorID;
			}
		}

		/// <summary>
		/// An InstanceId of 0 clears the image and restores the default cursor. Any other key loads
		/// its thumbnail and switches to the DragThumbnail cursor registered in InitCursors.
		/// </summary>
		protected static void SetThumbnailCursor(ResourceKey imageKey, ThumbnailSize size)
		{
			if (imageKey.InstanceId == 0)
			{
				sCursorThumbnail.Image = null;
				sCursorWindow.Invalidate();
				SetCursor(CursorIDs.Default);
				return;
			}
			ThumbnailKey key = new ThumbnailKey(imageKey, size);
			sCursorThumbnail.Image = UIManager.GetThumbnailImage(key);
			sCursorWindow.Invalidate();
			SetCursor(CursorIDs.DragThumbnail);
		}

		protected static void ResetCursor()
		{
			SetCursor(CursorIDs.Default);
		}

		/// <summary>
		/// With MaptagTypes.None, the lookup tries household, then lot, then community-lot info, in
		/// that order. Otherwise the maptag category chooses a single lookup, and dorms always use
		/// lot info. Afterwards the result is discarded for base camps when lot locking is off, for
		/// a vacationing family's home and for Invalid lots. For example, an Apartment tag uses
		/// FindLotBinInfo but returns null if the lot is Invalid.
		/// </summary>
		protected UIBinInfo FindBinInfoForLot(ulong id, MaptagTypes maptagType)
		{
			UIBinInfo uIBinInfo = null;
			if (maptagType == MaptagTypes.None)
			{
				uIBinInfo = mModel.FindHouseholdBinInfo(id);
				if (uIBinInfo == null)
				{
					uIBinInfo = mModel.FindLotBinInfo(id);
				}
				if (uIBinInfo == null)
				{
					uIBinInfo = mModel.FindCommunityLotBinInfo(id);
				}
			}
			else
			{
				if (maptagType == MaptagTypes.SelectedHousehold || maptagType == MaptagTypes.ActiveHousehold || maptagType == MaptagTypes.AvailableHousehold || maptagType == MaptagTypes.UnavailableHousehold)
				{
					uIBinInfo = mModel.FindHouseholdBinInfo(id);
				}
				else if (maptagType == MaptagTypes.SelectedEmptyLot || maptagType == MaptagTypes.SelectedEmptyHouse || maptagType == MaptagTypes.AvailableEmptyLot || maptagType == MaptagTypes.AvailableEmptyHouse || maptagType == MaptagTypes.UnavailableEmptyLot || maptagType == MaptagTypes.UnavailableEmptyHouse || maptagType == MaptagTypes.SelectedOwnableHouse || maptagType == MaptagTypes.OwnableHouse || maptagType == MaptagTypes.SelectedOwnableLot || maptagType == MaptagTypes.OwnableLot || maptagType == MaptagTypes.SelectedOwnedLot || maptagType == MaptagTypes.OwnedLot || maptagType == MaptagTypes.SelectedFraternity || maptagType == MaptagTypes.Fraternity || maptagType == MaptagTypes.SelectedSorority || maptagType == MaptagTypes.Sorority || maptagType == MaptagTypes.SelectedDormitory || maptagType == MaptagTypes.Dormitory || maptagType == MaptagTypes.SelectedApartment || maptagType == MaptagTypes.Apartment)
				{
					uIBinInfo = mModel.FindLotBinInfo(id);
				}
				else if (maptagType == MaptagTypes.SelectedCommunity || maptagType == MaptagTypes.CommunityLot || maptagType == MaptagTypes.EmptyCommunityLot || maptagType == MaptagTypes.DivingLot || maptagType == MaptagTypes.SelectedBaseCamp || maptagType == MaptagTypes.BaseCamp || maptagType == MaptagTypes.UnoccupiedPort || maptagType == MaptagTypes.SelectedBaseCampFuture || maptagType == MaptagTypes.BaseCampFuture)
				{
					uIBinInfo = mModel.FindCommunityLotBinInfo(id);
				}
				if (mModel.IsLotDorm(id))
				{
					uIBinInfo = mModel.FindLotBinInfo(id);
				}
			}
			if (uIBinInfo != null && !EditTownInfoPanel.LotLockingEnabled && uIBinInfo.CommercialLotSubType == CommercialLotSubType.kSubType_Home_BaseCamp)
			{
				uIBinInfo = null;
			}
			if (mModel.LotIsHomeOfVacationingFamily(id))
			{
				uIBinInfo = null;
			}
			if (mModel.GetLotValidity(id) == LotValidity.Invalid)
			{
				uIBinInfo = null;
			}
			return uIBinInfo;
		}

		/// <summary>
		/// The mCancelEnabled flag prevents a second subscription. On disable the puck may already
		/// be gone, yet the flag is still reset.
		/// </summary>
		protected void EnableCancel(bool enable)
		{
			if (enable)
			{
				if (!mCancelEnabled)
				{
					EditTownPuck.Instance.CancelClicked += OnCancel;
					EditTownPuck.Instance.ShowCancelButton(show: true);
					mCancelEnabled = true;
				}
			}
			else if (mCancelEnabled)
			{
				if (EditTownPuck.Instance != null)
				{
					EditTownPuck.Instance.CancelClicked -= OnCancel;
					EditTownPuck.Instance.ShowCancelButton(show: false);
				}
				mCancelEnabled = false;
			}
		}

		/// <summary>
		/// Does nothing while a place tool is force-locating. Only a change of lot has an effect:
		/// highlighting A green and then B red sets A back to (1, 1, 1) and B to red. Calling again
		/// for B with another colour changes nothing, because the id is the same.
		/// </summary>
		protected virtual void HighlightLot(ulong lotId, float red, float green, float blue)
		{
			EditTownPlaceTool editTownPlaceTool = sCurrentTool as EditTownPlaceTool;
			if (editTownPlaceTool == null || editTownPlaceTool.CurrentlyForceLocatingCategory == 0)
			{
				if (sHighlightedLot != lotId)
				{
					if (sHighlightedLot != ulong.MaxValue)
					{
						World.LotSetHighlightColor(sHighlightedLot, 1f, 1f, 1f);
					}
					sHighlightedLot = lotId;
					if (sHighlightedLot != ulong.MaxValue)
					{
						World.LotSetHighlightColor(sHighlightedLot, red, green, blue);
					}
				}
			}
		}

		protected Type mType;
		protected IEditTownModel mModel;
		/// <summary>
		/// Records whether OnCancel is currently subscribed to the puck's CancelClicked.
		/// </summary>
		protected bool mCancelEnabled;
		private static EditTownTool sCurrentTool;
		/// <summary>
		/// Holds the one lot tinted across all tools, or ulong.MaxValue for none.
		/// </summary>
		private static ulong sHighlightedLot;
		protected static ImageDrawable sCursorThumbnail;
		protected static Window sCursorWindow;
		protected static Layout sCursorLayout;

		/// <summary>
		/// Called by SelectTool after its handlers are hooked; OnToolDeselected is called after
		/// they are unhooked.
		/// </summary>
		public abstract void OnToolSelected();

		public abstract void OnToolDeselected();

		public abstract void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen);

		public abstract bool OnLotPick(ulong id);

		public abstract void OnLotMouseOver(ulong id);

		/// <summary>
		/// Matches the literal child id looked up in InitCursors.
		/// </summary>
		private enum ControlIDs : uint
		{
			CursorThumbId = 88005892u
		}

		public enum CursorIDs : uint
		{
			Default = 4098u,
			Bulldoze = 401195009u,
			Edit = 401195010u,
			Merge = 401195011u,
			MoveRotate = 115135085u,
			/// <summary>
			/// Same id as the window cursor that InitCursors registers.
			/// </summary>
			DragThumbnail = 4016882181u
		}

		public enum Type
		{
			/// <summary>
			/// Reported through ToolChanged when CurrentTool becomes null.
			/// </summary>
			None = 0,
			Default = 1,
			Bulldoze = 2,
			Edit = 3,
			Place = 4,
			MoveRotate = 5,
			Merge = 6,
			Split = 7,
			NeighborhoodPloppables = 8
		}
	}
}
