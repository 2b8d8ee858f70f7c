/*
 * Defines trigger, key and visibility event-argument types, and a base class that drives a modal
 * dialog loaded from a UI layout. InitDialog loads the layout, finds the dialog window and records
 * settings. StartModal shows the window, takes keyboard focus, hooks a trigger map, pushes
 * modality and can suspend the calling task or the whole simulator. A trigger such as OK or Cancel
 * reaches EndDialog, which asks OnEnd and then runs StopModal and Dispose. StopModal undoes the
 * StartModal steps in roughly reverse order, and Resume wakes whatever Pause suspended. Subclasses
 * override the OnTrigger and OnEnd hooks to react to input.
 */
using System;
using Sims3.SimIFace;
using Gameflow = Sims3.SimIFace.Gameflow;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	public class UIKeyEventArgs : UIEventArgs
	{
		public static UIEventArgs Create()
		{
			return new UIKeyEventArgs();
		}
	}

	/// <summary>
	/// Exposes the raw native arguments under names: mArg1 is the input context, mArg2 the trigger
	/// code, mArg3 the input code, and mF1 an analogue value that OnTriggerDown reads for stick
	/// input.
	/// </summary>
	public class UITriggerEventArgs : UIHandledEventArgs
	{
		public InputContext Context
		{
			get
			{
				return (InputContext) ((uint) this.mArg1);
			}
		}

		public uint TriggerCode
		{
			get
			{
				return (uint) this.mArg2;
			}
		}

		public uint InputCode
		{
			get
			{
				return (uint) this.mArg3;
			}
		}

		public float InputValue
		{
			get
			{
				return this.mF1;
			}
		}

		public static UIEventArgs Create()
		{
			return new UITriggerEventArgs();
		}
	}

	public class UIVisibilityChangeEventArgs : UIHandledEventArgs
	{
		public bool Visible
		{
			get
			{
				// Any nonzero first argument counts as visible.
				return this.mArg1 != 0U;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIVisibilityChangeEventArgs();
		}
	}

	/// <summary>
	///  Encapsulates some basic UI stuff related to dialogs with Ok and Cancel buttons.
	/// </summary>
	public abstract class ModalDialog : IDisposable
	{
		public Dialog ModalDialogWindow
		{
			get
			{
				return this.mModalDialogWindow;
			}
		}

		public uint OkayID
		{
			get
			{
				return this.mOkayID;
			}
			set
			{
				this.mOkayID = value;
			}
		}

		public uint CancelID
		{
			get
			{
				return this.mCancelID;
			}
			set
			{
				this.mCancelID = value;
			}
		}

		public string OpenSound
		{
			get
			{
				return this.mOpenSound;
			}
			set
			{
				this.mOpenSound = value;
				// When the dialog has a glide effect, the two hard-window sounds are swapped for
				// drop sounds; any other name is stored unchanged.
				if (this.mGlideWindow)
				{
					if (this.mOpenSound == "ui_hardwindow_open")
					{
						this.mOpenSound = "ui_window_drop";
					}
					if (this.mOpenSound == "ui_error")
					{
						this.mOpenSound = "ui_window_drop_error";
					}
				}
			}
		}

		public string CloseSound
		{
			get
			{
				return this.mCloseSound;
			}
			set
			{
				this.mCloseSound = value;
			}
		}

		public uint SelectedID
		{
			get
			{
				return this.mSelectedID;
			}
			set
			{
				// Setting the same ID again has no effect. Otherwise the old control is
				// un-highlighted and the new one highlighted, and kBadControlID is skipped on
				// either side, so it can be used to mean no selection.
				if (this.mSelectedID != value)
				{
					if (this.mSelectedID != 4294967295U)
					{
						this.SetHighlightState(this.mSelectedID, false);
					}
					this.mSelectedID = value;
					if (this.mSelectedID != 4294967295U)
					{
						this.SetHighlightState(this.mSelectedID, true);
					}
				}
			}
		}

		/// <summary>
		///  If true, window modality will be used instead of the less-restrictive widget modality for this dialog.
		/// </summary>
		protected bool mbWindowModal = true;

		public static bool EnableModalDialogs = true;

		/// <summary>
		/// With no trigger map name the map falls back to OKCancelDialog, and the two-parameter
		/// InitDialog supplies the hard-window open and close sounds.
		/// </summary>
		public ModalDialog(string layoutName, int modalDialogExportID, bool windowModal = true, ModalDialog.PauseMode pauseMode = ModalDialog.PauseMode.PauseSimulator, string triggerMapName = null)
		{
			this.InitDialog(layoutName, modalDialogExportID, windowModal, pauseMode, triggerMapName, true, UICategory.Dialogs);
		}

		public ModalDialog(string layoutName, int modalDialogExportID, bool windowModal, ModalDialog.PauseMode pauseMode, string triggerMapName, UICategory category)
		{
			this.InitDialog(layoutName, modalDialogExportID, windowModal, pauseMode, triggerMapName, true, category);
		}

		public ModalDialog(string layoutName, int modalDialogExportID, bool windowModal, ModalDialog.PauseMode pauseMode, string triggerMapName, bool triggersModal, UICategory category)
		{
			this.InitDialog(layoutName, modalDialogExportID, windowModal, pauseMode, triggerMapName, triggersModal, category);
		}

		public ModalDialog(string layoutName, int modalDialogExportID, bool windowModal, ModalDialog.PauseMode pauseMode, string triggerMapName, string openSound, string closeSound)
		{
			this.InitDialog(layoutName, modalDialogExportID, windowModal, pauseMode, triggerMapName, true, UICategory.Dialogs, openSound, closeSound);
		}

		public void InitDialog(string layoutName, int modalDialogExportID, bool windowModal, ModalDialog.PauseMode pauseMode, string triggerMapName, bool triggersModal, UICategory category)
		{
			this.InitDialog(layoutName, modalDialogExportID, windowModal, pauseMode, triggerMapName, triggersModal, category, "ui_hardwindow_open", "ui_hardwindow_close");
		}

		/// <summary>
		/// If the layout fails to load, or the export ID does not resolve to a Dialog, no fields
		/// are set and mModalDialogWindow stays null; StartModal and StopModal then skip all window
		/// work.
		/// </summary>
		public void InitDialog(string layoutName, int modalDialogExportID, bool windowModal, ModalDialog.PauseMode pauseMode, string triggerMapName, bool triggersModal, UICategory category, string openSound, string closeSound)
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(layoutName, 0u);
			this.mLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, category);
			if (this.mLayout != null)
			{
				this.mWasGamePausedPriorToOpeningModal = (Responder.Instance.ClockSpeedModel.CurrentGameSpeed == Gameflow.GameSpeed.Pause);
				// If the game is already paused, a simulator pause becomes a task pause, so Resume
				// will not unlock a game speed that this dialog did not lock.
				if (pauseMode == ModalDialog.PauseMode.PauseSimulator && Responder.Instance.ClockSpeedModel.CurrentGameSpeed == Gameflow.GameSpeed.Pause)
				{
					pauseMode = ModalDialog.PauseMode.PauseTask;
				}
				this.mModalDialogWindow = (this.mLayout.GetWindowByExportID(modalDialogExportID) as Dialog);
				if (this.mModalDialogWindow != null)
				{
					// Hidden until StartModal shows it.
					this.mModalDialogWindow.Visible = false;
					this.mbWindowModal = windowModal;
					this.mPauseMode = pauseMode;
					if (triggerMapName == null)
					{
						triggerMapName = "OKCancelDialog";
					}
					this.mTriggerMapName = triggerMapName;
					this.mTriggersModal = triggersModal;
					// Any one GlideEffect among the window's effects is enough to mark the window
					// as gliding.
					foreach (EffectBase current in this.mModalDialogWindow.EffectList)
					{
						GlideEffect glideEffect = current as GlideEffect;
						if (glideEffect != null)
						{
							this.mGlideWindow = true;
						}
					}
					// Must follow the glide scan, because the OpenSound setter reads mGlideWindow
					// to remap the sound.
					this.OpenSound = openSound;
					this.CloseSound = closeSound;
				}
			}
		}

		protected virtual void StartModal()
		{
			this.StartModal(true);
		}

		protected virtual void StartModal(bool pause)
		{
			// Sim highlighting is turned off while the dialog opens. When Pause suspends the task,
			// the re-enable at the end runs only after Resume wakes it, that is, after the dialog
			// closes.
			CAS.CASController singleton = CAS.CASController.Singleton;
			if (singleton != null)
			{
				singleton.AllowSimHighlight = false;
			}
			if (this.mModalDialogWindow != null)
			{
				if (this.mOpenSound != null)
				{
					Audio.StartSound(this.mOpenSound);
				}
				// A ProgressDialog is neither darkened behind nor made visible here.
				if (!(this is ProgressDialog))
				{
					if (this.mEnableBackgroundDarkening && !this.mDarkenedBackground)
					{
						UIManager.DarkenBackground(true);
						this.mDarkenedBackground = true;
					}
					this.mModalDialogWindow.Visible = true;
				}
				// The previous keyboard focus is saved and watched for detaching, so that
				// StopModal can give focus back. Focus moves to the dialog only when some window
				// already held it.
				this.mPrevFocus = UIManager.GetFocus(InputContext.kICKeyboard);
				if (this.mPrevFocus != null)
				{
					this.mPrevFocus.Detach += new UIEventHandler<UIEventArgs>(this.OnPrevFocusDetach);
					UIManager.SetFocus(InputContext.kICKeyboard, this.mModalDialogWindow);
				}
				// Window modality and widget modality each pass their own activation-mode value to
				// the trigger hook.
				int activationMode = 18;
				if (!this.mbWindowModal)
				{
					activationMode = 17;
				}
				if (this.mTriggersModal)
				{
					this.mTriggerHandle = this.mModalDialogWindow.AddModalTriggerHook(this.mTriggerMapName, TriggerActivationMode.kPermanent, activationMode);
				}
				else
				{
					this.mTriggerHandle = this.mModalDialogWindow.AddTriggerHook(this.mTriggerMapName, TriggerActivationMode.kPermanent, activationMode);
				}
				this.AddTriggerEvents();
				// Every dialog is pushed on the modal stack, but only window-modal dialogs also
				// call BeginModal; StopModal pairs PopModal and EndModal the same way.
				UIManager.PushModal(this.mModalDialogWindow);
				if (this.mbWindowModal)
				{
					UIManager.BeginModal(this.mModalDialogWindow);
				}
				// Pausing comes last because it can block the current task until Resume wakes it.
				if (pause)
				{
					this.Pause();
				}
			}
			if (singleton != null)
			{
				singleton.AllowSimHighlight = true;
			}
		}

		protected virtual void Pause()
		{
			// Both pause modes record the current task and put it to sleep for the largest
			// possible duration when the task is valid. PauseSimulator also locks the game speed
			// at Pause. NoPause does nothing.
			switch (this.mPauseMode)
			{
			case ModalDialog.PauseMode.PauseTask:
				this.mCurrentTask = Simulator.CurrentTask;
				if (this.mCurrentTask.IsValid)
				{
					Simulator.Sleep(uint.MaxValue);
				}
				break;
			case ModalDialog.PauseMode.PauseSimulator:
				this.mCurrentTask = Simulator.CurrentTask;
				Responder.Instance.ClockSpeedModel.LockGameSpeed(Gameflow.GameSpeed.Pause);
				if (this.mCurrentTask.IsValid)
				{
					Simulator.Sleep(uint.MaxValue);
				}
				break;
			}
		}

		protected virtual void StopModal()
		{
			if (this.mModalDialogWindow != null)
			{
				UIManager.PopModal(this.mModalDialogWindow);
				this.mModalDialogWindow.Visible = false;
				if (this.mCloseSound != null)
				{
					Audio.StartSound(this.mCloseSound);
				}
				this.RemoveTriggerEvents();
				if (this.mTriggerHandle != 0U)
				{
					if (this.mModalDialogWindow != null)
					{
						this.mModalDialogWindow.RemoveTriggerHook(this.mTriggerHandle);
					}
					this.mTriggerHandle = 0U;
				}
				if (this.mbWindowModal)
				{
					UIManager.EndModal(this.mModalDialogWindow);
				}
				// The background darkening is removed immediately only if no other modal window
				// remains.
				bool immediate = UIManager.GetModalWindow() == null;
				UIManager.DarkenBackground(false, immediate);
				this.mDarkenedBackground = false;
			}
			// Wakes the task suspended in Pause. StartModal then continues past its Pause call on
			// that task.
			this.Resume();
			// mPrevFocus is null if the saved window detached, because OnPrevFocusDetach clears
			// it; focus is then left where it is.
			if (this.mPrevFocus != null)
			{
				this.mPrevFocus.Detach -= new UIEventHandler<UIEventArgs>(this.OnPrevFocusDetach);
				UIManager.SetFocus(InputContext.kICKeyboard, this.mPrevFocus);
			}
		}

		protected virtual void EndDialog(uint endID)
		{
			// An override of OnEnd that returns false keeps the dialog open and undisposed.
			if (this.OnEnd(endID))
			{
				this.StopModal();
				this.Dispose();
			}
		}

		protected virtual bool OnEnd(uint endID)
		{
			return true;
		}

		private void OnPrevFocusDetach(WindowBase sender, UIEventArgs eventArgs)
		{
			this.mPrevFocus = null;
		}

		protected virtual void SetHighlightState(uint controlID, bool highlight)
		{
			WindowBase childByID = this.mModalDialogWindow.GetChildByID(controlID, false);
			if (childByID != null)
			{
				// Only the control's first effect is used; highlighting plays it forward, and
				// un-highlighting plays it in reverse.
				EffectBase effectBase = childByID.EffectList[0] as EffectBase;
				if (effectBase != null)
				{
					effectBase.TriggerEffect(!highlight);
				}
			}
		}

		public virtual void AddTriggerEvents()
		{
			this.mModalDialogWindow.TriggerDown += new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
		}

		public virtual void RemoveTriggerEvents()
		{
			this.mModalDialogWindow.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
		}

		/// <summary>
		/// Trigger codes outside the Triggers enum fall through unhandled. Every recognised code
		/// marks the event handled, even when it causes no action.
		/// </summary>
		protected void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			switch ((ModalDialog.Triggers)eventArgs.TriggerCode)
			{
			case ModalDialog.Triggers.kOKTrigger:
				// OK acts on the current selection: if the OK control is selected the dialog ends
				// with mOkayID, and otherwise the selected control is passed to OnTriggerControl.
				if (this.mSelectedID == this.mOkayID)
				{
					Audio.StartSound("ui_secondary_button");
					this.OnTriggerOk();
				}
				else
				{
					this.OnTriggerControl(this.mSelectedID);
				}
				eventArgs.Handled = true;
				break;
			case ModalDialog.Triggers.kCancelTrigger:
				// With no cancel ID set, the cancel trigger is swallowed without closing the
				// dialog.
				if (this.mCancelID != 4294967295U)
				{
					Audio.StartSound("ui_secondary_button");
					this.OnTriggerCancel();
				}
				eventArgs.Handled = true;
				break;
			case ModalDialog.Triggers.kForwardTrigger:
				this.OnTriggerForward();
				eventArgs.Handled = true;
				break;
			case ModalDialog.Triggers.kBackwardTrigger:
				this.OnTriggerBackward();
				eventArgs.Handled = true;
				break;
			case ModalDialog.Triggers.kPrevious:
				this.OnTriggersPrevious();
				eventArgs.Handled = true;
				break;
			case ModalDialog.Triggers.kForwardBackward:
			{
				ModalDialog.Triggers triggers = ModalDialog.Triggers.kUnknown;
				float inputValue = eventArgs.InputValue;
				// Stick deflection beyond ±0.5 maps to backward or forward, and anything between
				// maps to kUnknown. An action fires only when this mapped state changes. Example:
				// values 0.8 then 0.9 fire forward once; 0.2 resets the state to kUnknown; 0.7
				// then fires forward again.
				if (inputValue < -0.5f)
				{
					triggers = ModalDialog.Triggers.kBackwardTrigger;
				}
				else if (inputValue > 0.5f)
				{
					triggers = ModalDialog.Triggers.kForwardTrigger;
				}
				if (triggers != this.mLastStickTrigger)
				{
					this.mLastStickTrigger = triggers;
					if (triggers == ModalDialog.Triggers.kForwardTrigger)
					{
						this.OnTriggerForward();
					}
					else if (triggers == ModalDialog.Triggers.kBackwardTrigger)
					{
						this.OnTriggerBackward();
					}
				}
				eventArgs.Handled = true;
				break;
			}
			case ModalDialog.Triggers.kNOP:
				eventArgs.Handled = true;
				break;
			}
		}

		public virtual void OnTriggerOk()
		{
			this.EndDialog(this.mOkayID);
		}

		public virtual void OnTriggerCancel()
		{
			this.EndDialog(this.mCancelID);
		}

		public virtual void OnTriggerForward()
		{
		}

		public virtual void OnTriggerBackward()
		{
		}

		public virtual void OnTriggersPrevious()
		{
		}

		/// <summary>
		/// By default only the cancel control ends the dialog when selected; other control IDs are
		/// ignored.
		/// </summary>
		public virtual void OnTriggerControl(uint controlID)
		{
			if (controlID == this.mCancelID)
			{
				this.EndDialog(this.mCancelID);
			}
		}

		~ModalDialog()
		{
			this.Dispose(true);
		}

		private void Dispose(bool fromDtor)
		{
			// Removes the trigger hook if StopModal has not already done so, then shuts the layout
			// down and wakes any suspended task. mLayout is cleared, so later calls skip this
			// block.
			if (this.mTriggerHandle != 0U)
			{
				if (this.mModalDialogWindow != null)
				{
					this.mModalDialogWindow.RemoveTriggerHook(this.mTriggerHandle);
				}
				this.mTriggerHandle = 0U;
			}
			if (this.mLayout != null)
			{
				this.mModalDialogWindow = null;
				this.Resume();
				this.mLayout.Shutdown();
				this.mLayout = null;
			}
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		protected void Resume()
		{
			switch (this.mPauseMode)
			{
			case ModalDialog.PauseMode.PauseTask:
				if (this.mCurrentTask.IsValid)
				{
					Simulator.Wake(this.mCurrentTask);
					this.mCurrentTask = ObjectGuid.InvalidObjectGuid;
				}
				break;
			case ModalDialog.PauseMode.PauseSimulator:
				if (this.mCurrentTask.IsValid)
				{
					Simulator.Wake(this.mCurrentTask);
					this.mCurrentTask = ObjectGuid.InvalidObjectGuid;
				}
				Responder.Instance.ClockSpeedModel.UnlockGameSpeed();
				break;
			}
		}

		public virtual void Dispose()
		{
			this.Dispose(false);
		}

		private const string kTriggerMapName = "OKCancelDialog";

		protected const uint kBadControlID = 4294967295U;

		protected const uint kDefaultOkayID = 1U;

		private bool mDarkenedBackground = false;

		/// <summary>
		/// Task suspended by Pause; InvalidObjectGuid means that no task is sleeping.
		/// </summary>
		private ObjectGuid mCurrentTask = ObjectGuid.InvalidObjectGuid;

		protected Dialog mModalDialogWindow;

		private Layout mLayout;

		private ModalDialog.PauseMode mPauseMode;

		protected uint mTriggerHandle = 0U;

		private uint mOkayID = 1U;

		/// <summary>
		/// Defaults to kBadControlID, which means the dialog has no cancel action until a subclass
		/// sets one.
		/// </summary>
		private uint mCancelID = 4294967295U;

		/// <summary>
		/// Starts equal to the default OK ID, so OK is selected initially.
		/// </summary>
		private uint mSelectedID = 1U;

		/// <summary>
		/// Last direction mapped from stick input, used to fire forward or backward once per
		/// change.
		/// </summary>
		private ModalDialog.Triggers mLastStickTrigger = ModalDialog.Triggers.kUnknown;

		protected WindowBase mPrevFocus = null;

		private string mOpenSound;

		private string mCloseSound;

		protected bool mEnableBackgroundDarkening = true;

		private bool mTriggersModal;

		private string mTriggerMapName;

		private bool mGlideWindow;

		protected bool mWasGamePausedPriorToOpeningModal;

		public enum PauseMode
		{
			NoPause,
			PauseTask,
			PauseSimulator
		}

		public enum ControlIDs : uint
		{
			ModalDialogScanLines
		}

		protected enum Triggers : uint
		{
			kUnknown,
			/// <summary>
			/// The codes that follow are implicitly numbered upward by one from kOKTrigger;
			/// kUnknown stays 0.
			/// </summary>
			kOKTrigger = 69926912U,
			kCancelTrigger,
			kForwardTrigger,
			kBackwardTrigger,
			kForwardBackward,
			kNOP,
			kPrevious
		}
	}
}
