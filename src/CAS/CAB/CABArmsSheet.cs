/*
 * Runs the Create-a-Bot arms sheet, a CAS window loaded from a layout and reached through the
 * static gSingleton. SetState with the CABArms mid-state makes the sheet the current UI node and
 * subscribes to undo and redo. It then loads CABPartSelection as the active child, places it over
 * the grid placeholder and forwards the state to it. Any other state closes the sheet: it fades
 * out, and OnFadeFinished notifies shutdown listeners, reactivates the controller and schedules
 * Unload. Activate sets the fade speed, shows the sheet and cascades to the active child.
 */
using Sims3.SimIFace;
using System;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAB
{
	public class CABArmsSheet : Window, ICASUINode
	{
		private enum ControlIDs : uint
		{
			InvalidCharacterWindow = 16u,
			GridPositionWindow = 255098448u,
			DoneButton = 98277120u
		}

		private ICASUINode mActiveNode;

		private FadeEffect mFadeEffect;

		private float mFadeTime;

		private CASState mTargetState;

		private Button mDoneButton;

		private Window mGridPositionWindow;

		private static Layout sBasicsLayout;

		internal static CABArmsSheet gSingleton;

		private UINodeShutdownCallback OnUINodeShutdown;

		/// <summary>
		/// Loads the "CABArmsSheet" layout into the CAS UI category and takes the window with
		/// export ID 1 as the singleton, so gSingleton is null until this runs.
		/// </summary>
		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CABArmsSheet", 0u);
			sBasicsLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			gSingleton = (sBasicsLayout.GetWindowByExportID(1) as CABArmsSheet);
		}

		/// <summary>
		/// The singleton is cleared before the layout is shut down and disposed, and the null check
		/// makes a second call do nothing.
		/// </summary>
		private static void Unload()
		{
			gSingleton = null;
			if (sBasicsLayout != null)
			{
				sBasicsLayout.Shutdown();
				sBasicsLayout.Dispose();
				sBasicsLayout = null;
			}
		}

		public CABArmsSheet(uint winHandle)
			: base(winHandle)
		{
		}

		/// <summary>
		/// The loop assigns every effect through "as", so it stops at the first FadeEffect and
		/// stores its duration in mFadeTime. If no effect is a FadeEffect, mFadeEffect ends null
		/// and SetState closes the sheet without fading.
		/// </summary>
		public override void Init()
		{
			mDoneButton = (GetChildByID(98277120u, true) as Button);
			mDoneButton.Click += OnDoneButtonClick;
			mGridPositionWindow = (GetChildByID(255098448u, true) as Window);
			foreach (EffectBase effect in EffectList)
			{
				mFadeEffect = (effect as FadeEffect);
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;
		}

		/// <summary>
		/// The handler runs after both fade-in and fade-out, and a hidden window means a fade-out
		/// has just ended. Unload is queued as a one-shot simulator task rather than run inside
		/// this window's own fade event.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				if (OnUINodeShutdown != null)
				{
					OnUINodeShutdown(mTargetState);
				}
				CASController.Singleton.Activate(fastTransition: false);
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				// Restores the stored duration after a fade-in, so a fast activation that set it
				// to zero does not also make the next fade-out instant.
				mFadeEffect.Duration = mFadeTime;
			}
		}

		private void OnUndo()
		{
			UpdateFromModel();
		}

		private void OnRedo()
		{
			UpdateFromModel();
		}

		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
			eventArgs.Handled = true;
		}

		private void UpdateFromModel()
		{
		}

		/// <summary>
		/// An active child is closed first by sending it an all-None state, then dropped, so a
		/// child never outlives a state change.
		/// </summary>
		public void SetState(CASState state)
		{
			if (mActiveNode != null)
			{
				mActiveNode.SetState(new CASState(CASTopState.None, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
			}
			mActiveNode = null;
			CASMidState mMidState = state.mMidState;
			if (mMidState == CASMidState.CABArms)
			{
				// The handlers are removed before being added, so repeated CABArms states do not
				// stack a second subscription.
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				Responder.Instance.CASModel.UndoSelected += OnUndo;
				Responder.Instance.CASModel.RedoSelected += OnRedo;
				CASController.Singleton.mCurrUINode = this;
				CASController.Singleton.SetFullbodyCam(true);
				// The part selection panel is loaded only when it does not yet exist, with this
				// sheet passed to it, and it takes the position of the placeholder grid window.
				if (CABPartSelection.gSingleton == null)
				{
					CABPartSelection.Load(this);
				}
				mActiveNode = CABPartSelection.gSingleton;
				CABPartSelection.gSingleton.Position = mGridPositionWindow.Position;
				CABPartSelection.gSingleton.Invalidate();
				CASController.Singleton.Activate(fastTransition: false);
				CABPartSelection.gSingleton.SetState(state);
				return;
			}
			Audio.StartSound("ui_hardwindow_close");
			// The target state is kept for OnFadeFinished, which unloads after the fade-out.
			// Without a fade effect, or when already hidden, no fade ends, so the sheet shuts
			// down at once.
			mTargetState = state;
			if (mFadeEffect != null && Visible)
			{
				Visible = false;
				return;
			}
			Responder.Instance.CASModel.UndoSelected -= OnUndo;
			Responder.Instance.CASModel.RedoSelected -= OnRedo;
			if (OnUINodeShutdown != null)
			{
				OnUINodeShutdown(state);
			}
			CASController.Singleton.Activate(fastTransition: false);
			Unload();
		}

		/// <summary>
		/// A fast transition sets the fade duration to zero, and a normal one restores the stored
		/// duration. The sheet is then shown, the open sound plays and the active child is
		/// activated the same way.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				if (fastTransition)
				{
					mFadeEffect.Duration = 0f;
				}
				else
				{
					mFadeEffect.Duration = mFadeTime;
				}
			}
			Visible = true;
			Audio.StartSound("ui_hardwindow_open");
			if (mActiveNode != null)
			{
				mActiveNode.Activate(fastTransition);
			}
		}

		/// <summary>
		/// The event uses custom accessors over a private delegate field, so SetState and
		/// OnFadeFinished can invoke it directly with the target state.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown
		{
			add
			{
				OnUINodeShutdown = (UINodeShutdownCallback)Delegate.Combine(OnUINodeShutdown, value);
			}
			remove
			{
				OnUINodeShutdown = (UINodeShutdownCallback)Delegate.Remove(OnUINodeShutdown, value);
			}
		}
	}
}
