/*
 * Drives the in-game zoom puck, a hidden overlay window with buttons for cancelling lot zoom,
 * opening the options menu, changing the floor shown, moving the camera and choosing a wall mode.
 * Load builds the layout and publishes the window through Singleton, and Unload tears both down.
 * Init looks up child controls and hooks their events, and Dispose unhooks most of them. Camera
 * presses go straight to a shared PuckCommon helper. The wall-mode controls share the mWallMode
 * field and mLotId, and ChangeWallModeState keeps the buttons and icons in step with the chosen
 * mode.
 */
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.UI.GameEntry
{
	class ZoomPuck : Window
	{
		#region Ids

		/// <summary>
		/// Child control IDs inside the layout. The three WallMode* buttons and the three
		/// Walls*Trigger icons are consecutive, so Init and the wall-mode handlers find them by
		/// adding an offset of 0, 1 or 2 to the first ID.
		/// </summary>
		enum ControlIDs : uint
		{
			CancelZoom = 0xBB001,
			OptionsButton = 0xBB101,
			FloorUp = 0xBB201,
			FloorDown = 0xBB202,

			WallsTrigger = 0xBB500,
			WallModeGroup = 0xBB501,

			WallModeUp = 0xBB502,
			WallModeCutaway = 0xBB503,
			WallModeDown = 0xBB504,

			WallsUpTrigger = 0xBB505,
			WallsCutawayTrigger = 0xBB506,
			WallsDownTrigger = 0xBB507,
		}
		#endregion

		#region Trigger Codes
		/// <summary>
		/// Trigger codes that ForwardTrigger turns into the same actions as the matching button
		/// clicks.
		/// </summary>
		enum TriggerCode : uint
		{
			GotoOptionsMode = 0x2440004,
			OpenLotFloorUp = 0x449AF12,
			OpenLotFloorDown = 0x449AF24,
			NextWallMode = 0x2430001,
			PrevWallMode = 0x2430002,
		}
		#endregion

		#region Members
		Button mCancelZoom;
		Button mOptionsButton;
		Button mFloorUp;
		Button mFloorDown;
		Button mCameraRotateLeft;
		Button mCameraRotateRight;
		Button mCameraPitchUp;
		Button mCameraPitchDown;
		Button mCameraZoomOut;
		Button mCameraZoomIn;

		Window mWallModeGroup;
		Button mWallsTrigger;
		/// <summary>
		/// Indexed by wall mode value. Only the entry for the current mode is visible.
		/// </summary>
		Window[] mWallModeTriggers = new Window[3];
		/// <summary>
		/// Indexed the same way: entry i holds the button with ID WallModeUp + i.
		/// </summary>
		Button[] mWallModes = new Button[3];

		/// <summary>
		/// Last mode passed to ChangeWallModeState, reused to redraw the group when it is opened.
		/// </summary>
		WallMode mWallMode;
		/// <summary>
		/// Zero means "no specific lot". UpdateWallMode then writes the model's current wall mode
		/// instead of setting it for a lot.
		/// </summary>
		ulong mLotId;
		PuckCommon mPuckCommon;

		/// <summary>
		/// Shared layout that owns the puck window. Set by Load and released by Unload.
		/// </summary>
		static Layout sZoomPuckLayout;
		static ZoomPuck gSingleton;
		#endregion

		public ZoomPuck(uint winHandle)
			: base(winHandle)
		{
			// The puck starts hidden until Show is called.
			Visible = false;
		}

		/// <summary>
		/// Finds each child control and hooks its handlers. The wall-mode controls are hooked only
		/// when found, while the other buttons are used without a check. It ends by setting the
		/// floor buttons' enabled state and listening for lot changes.
		/// </summary>
		public override void Init()
		{
			mPuckCommon = new PuckCommon();

			mCancelZoom = GetChildByID((uint)ControlIDs.CancelZoom, true) as Button;
			mOptionsButton = GetChildByID((uint)ControlIDs.OptionsButton, true) as Button;
			mWallsTrigger = GetChildByID((uint)ControlIDs.WallsTrigger, true) as Button;
			if (mWallsTrigger != null)
			{
				mWallsTrigger.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWallModeTriggerClick);
			}

			mWallModeGroup = GetChildByID((uint)ControlIDs.WallModeGroup, true) as Window;
			if (mWallModeGroup != null)
			{
				mWallModeGroup.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnWallModeCancelClick);
			}

			// For i = 1, this looks up button 0xBB503 and icon 0xBB506, which both belong to wall
			// mode value 1.
			for (uint i = 0; i < 3; i++)
			{
				mWallModes[i] = GetChildByID((uint)ControlIDs.WallModeUp + i, true) as Button;
				if (mWallModes[i] != null)
				{
					mWallModes[i].Click += new UIEventHandler<UIButtonClickEventArgs>(OnWallModeClick);;
				}

				mWallModeTriggers[i] = GetChildByID((uint)ControlIDs.WallsUpTrigger + i, true) as Window;
			}

			// Camera controls
			mCameraRotateLeft = GetChildByID(0xF9AA0000, true) as Button;
			mCameraRotateRight = GetChildByID(0xF9AA0001, true) as Button;
			mCameraPitchUp = GetChildByID(0xF9AA0004, true) as Button;
			mCameraPitchDown = GetChildByID(0xF9AA0005, true) as Button;
			mCameraZoomIn = GetChildByID(0xF9AA0003, true) as Button;
			mCameraZoomOut = GetChildByID(0xF9AA0002, true) as Button;

			// Floor controls
			mFloorUp = GetChildByID((uint)ControlIDs.FloorUp, true) as Button;
			mFloorDown = GetChildByID((uint)ControlIDs.FloorDown, true) as Button;

			mCancelZoom.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelZoom);
			mOptionsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOptionsClick);
			mFloorUp.Click += new UIEventHandler<UIButtonClickEventArgs>(OnChangeFloorLevel);
			mFloorDown.Click += new UIEventHandler<UIButtonClickEventArgs>(OnChangeFloorLevel);

			mCameraRotateLeft.MouseDown += OnCameraButtonMouseDown;
			mCameraRotateLeft.MouseUp += OnCameraButtonMouseUp;
			mCameraRotateRight.MouseDown += OnCameraButtonMouseDown;
			mCameraRotateRight.MouseUp += OnCameraButtonMouseUp;
			mCameraPitchUp.MouseDown += OnCameraButtonMouseDown;
			mCameraPitchUp.MouseUp += OnCameraButtonMouseUp;
			mCameraPitchDown.MouseDown += OnCameraButtonMouseDown;
			mCameraPitchDown.MouseUp += OnCameraButtonMouseUp;
			mCameraZoomOut.MouseDown += OnCameraButtonMouseDown;
			mCameraZoomOut.MouseUp += OnCameraButtonMouseUp;
			mCameraZoomIn.MouseDown += OnCameraButtonMouseDown;
			mCameraZoomIn.MouseUp += OnCameraButtonMouseUp;

			// Runs after mFloorUp and mFloorDown are assigned, since it writes their Enabled
			// flags.
			UpdateEnabledLevel();
			Responder.Instance.HudModel.LotChanged += new LotChangedCallback(OnLotChanged);
		}

		/// <summary>
		/// Releases the PuckCommon helper first, then removes the handlers that Init added and the
		/// lot-change listener, so the HUD model no longer calls into this window.
		/// </summary>
		public override void Dispose()
		{
			mPuckCommon.Dispose();
			mPuckCommon = null;

			// Remove Handlers
			mCancelZoom.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCancelZoom);
			mOptionsButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnOptionsClick);
			mFloorUp.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnChangeFloorLevel);
			mFloorDown.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnChangeFloorLevel);

			mCameraRotateLeft.MouseDown -= OnCameraButtonMouseDown;
			mCameraRotateLeft.MouseUp -= OnCameraButtonMouseUp;
			mCameraRotateRight.MouseDown -= OnCameraButtonMouseDown;
			mCameraRotateRight.MouseUp -= OnCameraButtonMouseUp;
			mCameraPitchUp.MouseDown -= OnCameraButtonMouseDown;
			mCameraPitchUp.MouseUp -= OnCameraButtonMouseUp;
			mCameraPitchDown.MouseDown -= OnCameraButtonMouseDown;
			mCameraPitchDown.MouseUp -= OnCameraButtonMouseUp;
			mCameraZoomOut.MouseDown -= OnCameraButtonMouseDown;
			mCameraZoomOut.MouseUp -= OnCameraButtonMouseUp;
			mCameraZoomIn.MouseDown -= OnCameraButtonMouseDown;
			mCameraZoomIn.MouseUp -= OnCameraButtonMouseUp;

			Responder.Instance.HudModel.LotChanged -= new LotChangedCallback(OnLotChanged);

			base.Dispose();
		}

		public static ZoomPuck Singleton
		{
			get
			{
				return gSingleton;
			}
		}

		/// <summary>
		/// Loads the layout, adds it to the game-entry UI category and stores the window with
		/// export ID 1 as the singleton, hidden.
		/// </summary>
		internal static ZoomPuck Load()
		{
			ResourceKey lZoomPuckKey = ResourceKey.CreateUILayoutKey("ZoomPuck", 0);
			sZoomPuckLayout = UIManager.LoadLayoutAndAddToWindow(lZoomPuckKey, UICategory.GameEntry);
			WindowBase w = sZoomPuckLayout.GetWindowByExportID(1);
			gSingleton = w as ZoomPuck;
			gSingleton.Visible = false;
			return gSingleton;
		}

		/// <summary>
		/// Hides and forgets the singleton, then shuts down and disposes the layout. Each step is
		/// skipped when it was never loaded, so calling this twice is harmless.
		/// </summary>
		internal static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton.Visible = false;
				gSingleton = null;
			}
			if (sZoomPuckLayout != null)
			{
				sZoomPuckLayout.Shutdown();
				sZoomPuckLayout.Dispose();
				sZoomPuckLayout = null;
			}
		}

		/// <summary>
		/// Shows or hides the puck for a lot and redraws the wall-mode controls from the model's
		/// current mode.
		/// </summary>
		public void Show(bool show, ulong lotId)
		{
			Visible = show;
			mLotId = lotId;
			ChangeWallModeState(Model.WallMode);
		}

		/// <summary>
		/// Maps forwarded trigger codes onto the click handlers. The matching button is passed as
		/// sender so that OnChangeFloorLevel can tell up from down. Passing null event arguments
		/// works because those handlers never read them. Unknown codes are ignored.
		/// </summary>
		public void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			switch ((TriggerCode)eventArgs.TriggerCode)
			{
				case TriggerCode.GotoOptionsMode:
					OnOptionsClick(mOptionsButton, null);
					break;
				case TriggerCode.NextWallMode:
					Audio.StartSound("ui_wall_view_select");
					// NextWallMode lowers the mode value by one and stops at WallsUp. PrevWallMode
					// below raises it and stops at WallsDown.
					if (Model.WallMode != WallMode.WallsUp)
					{
						UpdateWallMode(Model.WallMode - 1);
					}
					break;
				case TriggerCode.PrevWallMode:
					Audio.StartSound("ui_wall_view_select");
					if (Model.WallMode != WallMode.WallsDown)
					{
						UpdateWallMode(Model.WallMode + 1);
					}
					break;
				case TriggerCode.OpenLotFloorUp:
					Audio.StartSound("ui_secondary_button");
					OnChangeFloorLevel(mFloorUp, null);
					break;
				case TriggerCode.OpenLotFloorDown:
					Audio.StartSound("ui_secondary_button");
					OnChangeFloorLevel(mFloorDown, null);
					break;
			}
		}

		/// <summary>
		/// The university flow offers only Tutorials and Options. Every other flow also offers the
		/// main-menu and quit entries. PuckCommon then shows the menu anchored to the sender.
		/// </summary>
		private void OnOptionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			List<PuckCommon.OptionsMenuItems> addmenuItems = new List<PuckCommon.OptionsMenuItems>();
			if (PlayFlowController.IsCurrentFlowUniversity())
			{
				addmenuItems.AddRange(new PuckCommon.OptionsMenuItems[]{
					PuckCommon.OptionsMenuItems.Tutorials,
					PuckCommon.OptionsMenuItems.Options 
				});
			}
			else
			{
				addmenuItems.AddRange(new PuckCommon.OptionsMenuItems[]{
					PuckCommon.OptionsMenuItems.Tutorials,
					PuckCommon.OptionsMenuItems.Options,
					PuckCommon.OptionsMenuItems.MainMenu,
					PuckCommon.OptionsMenuItems.QuitToWindows,
					PuckCommon.OptionsMenuItems.QuitToLauncher 
				});
			}
			mPuckCommon.OptionsMenu(sender, addmenuItems);
		}

		private void OnCancelZoom(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Don't allow the sims to override the cancel zoom while toggleing lots.
			if (!Responder.Instance.EditTownModel.IsLoading)
			{
				// The cancel runs later as a one-shot simulator task rather than inside the click
				// handler.
				Simulator.AddObject(new OneShotFunctionTask(CancelZoomTask));
			}
		}

		/// <summary>
		/// The sender decides the step: mFloorDown gives -1 and any other sender gives +1. Both
		/// branches pass mLotId through unchanged.
		/// </summary>
		private void OnChangeFloorLevel(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			int delta = 1;
			if (sender == mFloorDown)
			{
				delta = -1;
			}
			if (mLotId != 0)
			{
				Model.ChangeDisplayLevel(mLotId, delta);
			}
			else
			{
				// Target lot
				Model.ChangeDisplayLevel(mLotId, delta);
			}
		}

		/// <summary>
		/// The trigger button toggles the wall-mode dropdown open or closed.
		/// </summary>
		private void OnWallModeTriggerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ShowWallModeGroup(!mWallModeGroup.Visible);
		}

		private void OnWallModeCancelClick(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			ShowWallModeGroup(!mWallModeGroup.Visible);
		}

		/// <summary>
		/// Derives the mode from the button's offset. For example, button 0xBB504 minus 0xBB502
		/// gives 2. The dropdown is then closed and the click is marked handled.
		/// </summary>
		private void OnWallModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			WallMode mode = (WallMode)(int)(sender.ID - (uint)ControlIDs.WallModeUp);
			UpdateWallMode(mode);

			eventArgs.Handled = true;
			ShowWallModeGroup(false);
			Audio.StartSound("ui_wall_view_select");
		}

		/// <summary>
		/// A new lot can change which floors and wall modes are allowed, so both are refreshed. The
		/// new lot id itself is not used here.
		/// </summary>
		private void OnLotChanged(ulong newLotId)
		{
			UpdateEnabledLevel();
			UpdateEnabledWallMode();
		}

		private void CancelZoomTask()
		{
			PlayFlowController.Singleton.CancelLotZoom();
		}

		private void UpdateEnabledLevel()
		{
			IHudModel model = Responder.Instance.HudModel;
			// The negated live-mode flag is passed to both checks, so the answer depends on
			// whether the game is in live mode.
			mFloorUp.Enabled = model.CanLevelUp(!Responder.Instance.InLiveMode);
			mFloorDown.Enabled = model.CanLevelDown(!Responder.Instance.InLiveMode);
		}

		private IPlayFlowModel Model
		{
			get { return Responder.Instance.PlayFlowModel; }
		}

		private void UpdateEnabledWallMode()
		{
			IHudModel model = Responder.Instance.HudModel;
			mWallModeGroup.Enabled = model.CanChangeWallMode();
			mWallsTrigger.Enabled = model.CanChangeWallMode();
		}

		/// <summary>
		/// Does nothing when the group is already in the requested state, so the focus handlers are
		/// never added twice or removed twice. Opening redraws from mWallMode and plays a sound.
		/// Closing also deselects the trigger button.
		/// </summary>
		private void ShowWallModeGroup(bool show)
		{
			if (mWallModeGroup.Visible != show)
			{
				mWallModeGroup.Visible = show;
				if (show)
				{
					ChangeWallModeState(mWallMode);

					// Setup Handler so we can hide the puck if the focus leaves our controls.
					mWallModeGroup.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					mWallModeGroup.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					foreach (Button mode in mWallModes)
					{
						mode.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					}
					foreach (Window triggers in mWallModeTriggers)
					{
						triggers.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					}

					Audio.StartSound("ui_wall_view_panel_open");
				}
				else
				{
					// Remove Handlers
					mWallModeGroup.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					mWallModeGroup.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					foreach (Button mode in mWallModes)
					{
						mode.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					}
					foreach (Window triggers in mWallModeTriggers)
					{
						triggers.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnWallModeFocusChange);
					}

					if (mWallsTrigger != null)
					{
						mWallsTrigger.Selected = false;
					}
				}
			}
		}

		/// <summary>
		/// A non-zero mLotId sets the mode for that lot. Zero sets the model's current mode. Either
		/// way the controls are redrawn.
		/// </summary>
		private void UpdateWallMode(WallMode mode)
		{
			if (mLotId != 0)
			{
				Model.SetWallMode(mLotId, mode);
			}
			else
			{
				// Current Lot
				Model.WallMode = mode;
			}

			ChangeWallModeState(mode);
		}

		/// <summary>
		/// Hides every mode icon, disables only the button for the active mode so it cannot be
		/// chosen again, and shows the one matching icon. For example, mode 1 disables button
		/// 0xBB503 and shows icon 0xBB506.
		/// </summary>
		private void ChangeWallModeState(WallMode mode)
		{
			// Rotate Symbols to show correct wall mode
			foreach (Window win in mWallModeTriggers)
			{
				if (win != null)
				{
					win.Visible = false;
				}
			}

			foreach (Button btn in mWallModes)
			{
				if (btn != null)
				{
					WallMode thisMode = (WallMode)(int)(btn.ID - (uint)ControlIDs.WallModeUp);

					if (thisMode == mode)
					{
						btn.Enabled = false;
					}
					else
					{
						btn.Enabled = true;
					}
				}
			}

			if (mWallModeTriggers[(int)mode] != null)
			{
				mWallModeTriggers[(int)mode].Visible = true;
			}

			mWallMode = mode;
		}

		/// <summary>
		/// Only mouse focus matters here. Gaining focus on any wall control opens the dropdown.
		/// Losing it closes the dropdown unless the new focus is another wall control.
		/// </summary>
		private void OnWallModeFocusChange(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.InputContext == InputContext.kICMouse)
			{
				if (eventArgs.FocusAcquired == true)
				{
					// Force open dropdown when we gain focus.
					ShowWallModeGroup(true);
				}
				else
				{
					WindowBase focused = UIManager.GetFocus(InputContext.kICMouse);

					// All wall control IDs are at or above WallsTrigger, so lower IDs, such as the
					// floor buttons, skip the switch and close the group.
					if (focused.ID >= (uint)ControlIDs.WallsTrigger)
					{
						switch ((ControlIDs)focused.ID)
						{
							case ControlIDs.WallsTrigger:
							case ControlIDs.WallModeGroup:
							case ControlIDs.WallModeUp:
							case ControlIDs.WallModeCutaway:
							case ControlIDs.WallModeDown:
							case ControlIDs.WallsUpTrigger:
							case ControlIDs.WallsCutawayTrigger:
							case ControlIDs.WallsDownTrigger:
								return; // Don't close them
						}
					}

					// Focus left the Wall Group Window, close it.
					ShowWallModeGroup(false);
				}
			}
		}

		/// <summary>
		/// Both camera handlers pass the event straight to PuckCommon, which handles the
		/// press-and-release behaviour shared by the puck's camera buttons.
		/// </summary>
		private void OnCameraButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			mPuckCommon.OnCameraButtonMouseDown(sender, eventArgs);
		}

		private void OnCameraButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			mPuckCommon.OnCameraButtonMouseUp(sender, eventArgs);
		}
	}

}
