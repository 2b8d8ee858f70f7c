/*
 * Shows one of three border overlays around the game view, for video recording, pause and map
 * view, and wires their buttons to stop recording, pause, and toggle map view. Init stores the
 * single instance, caches the border windows and subscribes to game-speed, map-view and recorder
 * events. Each event sets or clears one bit in mType and calls UpdateVisibility, which shows only
 * the lowest set bit, so Record outranks Pause and Pause outranks MapView. The static Show, Hide
 * and SetButtonEnabled do nothing until Init has run.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Gameflow;
using Sims3.SimIFace.VideoRecording;

namespace Sims3.UI.Hud
{
	public class BorderTreatmentsController : Window
	{
		/// <summary>
		/// Window and button IDs each run in the same order (Record, Pause, MapView), and each
		/// Count member ends its loop, so the three border windows map to indices 0 to 2.
		/// </summary>
		private enum ControlIDs : uint
		{
			BorderWinStart = 114544641u,
			RecordBorderWin = BorderWinStart,
			PauseBorderWin,
			MapViewBorderWin,
			BorderWinCount,
			BorderButtonStart = 114544657u,
			RecordBorderButton = BorderButtonStart,
			PauseBorderButton,
			MapViewBorderButton,
			BorderButtonCount,
			BorderCantPauseWarning
		}

		/// <summary>
		/// Each bit value is a power of two whose base-2 log is the matching index in mBorderWins:
		/// Record 0, Pause 1, MapView 2.
		/// </summary>
		[Flags]
		private enum BorderTreatmentType : uint
		{
			None = 0u,
			Record = 1u,
			Pause = 2u,
			MapView = 4u,
			LastBorder = 4u
		}

		private static Layout sLayout;

		private static BorderTreatmentsController sInstance;

		private IHudModel mHudModel;

		/// <summary>
		/// Set when a pause click in build/buy with a locked speed switched to live mode instead of
		/// pausing; OnExitBuildBuyMode reads it and then clears it.
		/// </summary>
		private static bool mbUnPauseOnTransition;

		private Window[] mBorderWins;

		private BorderTreatmentType mType;

		private Text mCantPauseWarningText;

		internal static BorderTreatmentsController Instance
		{
			get
			{
				return sInstance;
			}
		}

		internal static void Load()
		{
			ResourceKey layoutId = ResourceKey.CreateUILayoutKey("HUDBorderTreatments", 0u);
			sLayout = UIManager.LoadLayoutAndAddToWindow(layoutId, UICategory.BorderTreatment);
		}

		/// <summary>
		/// The instance is cleared first so the static helpers stop reaching into the window while
		/// the layout shuts down.
		/// </summary>
		internal static void Unload()
		{
			sInstance = null;
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		public static void Show()
		{
			if (sInstance != null)
			{
				sInstance.Visible = true;
			}
		}

		public static void Hide()
		{
			if (sInstance != null)
			{
				sInstance.Visible = false;
			}
		}

		public static void SetButtonEnabled(bool enabled)
		{
			if (sInstance != null)
			{
				// Relies on the three button IDs being consecutive.
				for (ControlIDs controlIDs = ControlIDs.BorderButtonStart; controlIDs < ControlIDs.BorderButtonCount; controlIDs++)
				{
					(sInstance.GetChildByID((uint)controlIDs, true) as Button).Enabled = enabled;
				}
			}
		}

		public BorderTreatmentsController(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			sInstance = this;
			mHudModel = Responder.Instance.HudModel;
			// The cache is filled only on the first Init, indexed by ID offset from
			// BorderWinStart.
			if (mBorderWins == null)
			{
				mBorderWins = new Window[3];
				for (ControlIDs controlIDs = ControlIDs.BorderWinStart; controlIDs < ControlIDs.BorderWinCount; controlIDs++)
				{
					mBorderWins[controlIDs - ControlIDs.BorderWinStart] = (GetChildByID((uint)controlIDs, true) as Window);
				}
			}
			Button button = GetChildByID((uint)ControlIDs.PauseBorderButton, true) as Button;
			button.Click += OnPauseButtonClick;
			button = (GetChildByID((uint)ControlIDs.MapViewBorderButton, true) as Button);
			button.Click += OnMapViewButtonClick;
			button = (GetChildByID((uint)ControlIDs.RecordBorderButton, true) as Button);
			button.Click += OnRecordButtonClick;
			mCantPauseWarningText = (GetChildByID((uint)ControlIDs.BorderCantPauseWarning, true) as Text);
			mCantPauseWarningText.FocusLost += OnCantPauseWarningTextFocusLost;
			// Keeps the right edge fixed while auto-sizing: if the width grows from 100 to 140,
			// the text moves 40 to the left.
			Rect area = mCantPauseWarningText.Area;
			mCantPauseWarningText.AutoSize(false);
			Vector2 position = mCantPauseWarningText.Position;
			position.x -= mCantPauseWarningText.Area.Width - area.Width;
			mCantPauseWarningText.Position = position;
			Responder.Instance.GameSpeedChanged += OnGameSpeedChanged;
			CameraController.OnCameraMapViewEnabledCallback += OnMapViewModeChanged;
			VideoRecorder.StatusChanged += OnVideoModeStatusChanged;
		}

		public override void Dispose()
		{
			sInstance = null;
			// Unsubscribes from the static events, which would otherwise keep calling into this
			// disposed window.
			Responder.Instance.GameSpeedChanged -= OnGameSpeedChanged;
			CameraController.OnCameraMapViewEnabledCallback -= OnMapViewModeChanged;
			VideoRecorder.StatusChanged -= OnVideoModeStatusChanged;
			base.Dispose();
		}

		private void OnRecordButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			UIUtils.StopVideoRecorder();
		}

		private void OnMapViewButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Responder.Instance.CameraModel.ToggleMapView();
		}

		private void OnPauseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// When the tutorial hides the time controls, or hides the live button while in
			// build/buy, only the warning is shown; it hides itself again on focus loss.
			if (!TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.Time))
			{
				mCantPauseWarningText.Visible = true;
				return;
			}
			if (mHudModel.IsBuildBuyMode() && !TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.LiveButton))
			{
				mCantPauseWarningText.Visible = true;
				return;
			}
			mbUnPauseOnTransition = false;
			// With a locked speed in build/buy, the game moves to live mode instead of pausing
			// directly, and the flag records this.
			if (mHudModel.IsGameSpeedLocked() && mHudModel.IsBuildBuyMode())
			{
				mbUnPauseOnTransition = true;
				mHudModel.TransitionToLiveMode();
			}
			else
			{
				mHudModel.CurrentGameSpeed = GameSpeed.Pause;
			}
		}

		private void OnMapViewModeChanged(bool enabled)
		{
			if (enabled)
			{
				mType |= BorderTreatmentType.MapView;
			}
			else
			{
				mType &= ~BorderTreatmentType.MapView;
			}
			UpdateVisibility();
		}

		private void OnGameSpeedChanged(GameSpeed newSpeed, bool locked)
		{
			if (newSpeed == GameSpeed.Pause)
			{
				mType |= BorderTreatmentType.Pause;
			}
			else
			{
				mType &= ~BorderTreatmentType.Pause;
			}
			// Entry into buy or build from game entry clears the pause bit even at pause speed.
			if (Responder.Instance.BuyModel != null && Responder.Instance.BuyModel.FromGameEntry)
			{
				mType &= ~BorderTreatmentType.Pause;
			}
			if (Responder.Instance.BuildModel != null && Responder.Instance.BuildModel.FromGameEntry)
			{
				mType &= ~BorderTreatmentType.Pause;
			}
			UpdateVisibility();
		}

		private void OnVideoModeStatusChanged()
		{
			if (VideoRecorder.Status == Status.Recording)
			{
				mType |= BorderTreatmentType.Record;
			}
			else
			{
				mType &= ~BorderTreatmentType.Record;
			}
			UpdateVisibility();
		}

		private void UpdateVisibility()
		{
			// Checks bits 1, 2 and 4 in order; with mType = Pause|MapView (6), i=1 fails, i=2
			// matches, and the pause border shows.
			for (int i = 1; i <= 4; i <<= 1)
			{
				if ((mType & (BorderTreatmentType)i) != 0)
				{
					ShowBorderTreatment((BorderTreatmentType)i);
					return;
				}
			}
			ShowBorderTreatment(BorderTreatmentType.None);
		}

		private void ShowBorderTreatment(BorderTreatmentType type)
		{
			// Hiding all borders first keeps at most one visible; None leaves all of them hidden.
			for (int i = 0; i < mBorderWins.Length; i++)
			{
				mBorderWins[i].Visible = false;
			}
			if (type != 0)
			{
				// Log2 maps 1, 2 and 4 to indices 0, 1 and 2.
				mBorderWins[(int)Math.Log((uint)type, 2.0)].Visible = true;
			}
		}

		public static void OnExitBuildBuyMode()
		{
			if (mbUnPauseOnTransition && sInstance.mHudModel.CurrentGameSpeed == GameSpeed.Pause)
			{
				sInstance.mHudModel.CurrentGameSpeed = GameSpeed.Pause;
			}
			// Cleared on every exit, so the flag covers a single transition.
			mbUnPauseOnTransition = false;
		}

		public void OnCantPauseWarningTextFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			// Hides whichever window lost focus, here the warning text.
			sender.Visible = false;
		}
	}
}
