/*
 * Manages the bot body-editing sheet. The static Load creates the layout and publishes the window
 * as gSingleton, and SetState either opens the part-selection child for the CABBody mid state or
 * closes the sheet. Closing stores the target state and hides the window; when the hide fade ends,
 * OnFadeFinished unhooks undo and redo, raises UINodeShutdown with that state, deactivates the
 * controller and queues Unload. Activate shows the window, optionally with a zero-length fade, and
 * passes the call on to the active child.
 */
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAB
{
	public class CABBodySheet : Window, ICASUINode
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

		/// <summary>
		/// Set by Load from export id 1 of the layout and cleared by Unload; callers check it for
		/// null to decide whether to load.
		/// </summary>
		internal static CABBodySheet gSingleton;

		private UINodeShutdownCallback lm;

		public event UINodeShutdownCallback UINodeShutdown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				lm += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				lm -= value;
			}
		}

		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CABBodySheet", 0u);
			sBasicsLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			gSingleton = (sBasicsLayout.GetWindowByExportID(1) as CABBodySheet);
		}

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

		public CABBodySheet(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			mDoneButton = (GetChildByID(98277120u, true) as Button);
			mDoneButton.Click += OnDoneButtonClick;
			mGridPositionWindow = (GetChildByID(255098448u, true) as Window);
			// Takes the first FadeEffect in the effect list and remembers its designed duration,
			// so Activate can shorten it to zero and OnFadeFinished can restore it. If there is
			// none, mFadeEffect ends up null and SetState closes without fading.
			foreach (object item in EffectList)
			{
				mFadeEffect = (item as FadeEffect);
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;
		}

		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				if (lm != null)
				{
					lm(mTargetState);
				}
				CASController.Singleton.Activate(false);
				// Unload runs as a separate one-shot simulator task rather than inside this
				// window's own fade event.
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				// Puts back the designed fade length after a fast Activate set it to zero, so the
				// next hide fades normally.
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

		public void SetState(CASState state)
		{
			if (mActiveNode != null)
			{
				// The previous child receives an all-None state and the reference is dropped, so
				// each call starts with no active child.
				mActiveNode.SetState(new CASState(CASTopState.None, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
			}
			mActiveNode = null;
			switch (state.mMidState)
			{
			// Any mid state other than CABBody closes the sheet: it keeps the state and hides the
			// sheet; the end of the hide fade notifies listeners, reactivates the controller and unloads.
			// Without a fade effect, or when already hidden, no fade ends, so this is done at once.
			default:
			{
				Audio.StartSound("ui_hardwindow_close");
				mTargetState = state;
				if (mFadeEffect != null && base.Visible)
				{
					base.Visible = false;
					break;
				}
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				if (lm != null)
				{
					lm(state);
				}
				CASController.Singleton.Activate(false);
				Unload();
				break;
			}
			case CASMidState.CABBody:
				// Removing before adding keeps exactly one undo handler and one redo handler when
				// SetState is called with CABBody more than once.
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				Responder.Instance.CASModel.UndoSelected += OnUndo;
				Responder.Instance.CASModel.RedoSelected += OnRedo;
				CASController.Singleton.mCurrUINode = this;
				CASController.Singleton.SetFullbodyCam(true);
				// Part selection is loaded lazily with this sheet as its parent. It is then placed
				// at the grid window's position and given the same state.
				if (CABPartSelection.gSingleton == null)
				{
					CABPartSelection.Load(this);
				}
				mActiveNode = CABPartSelection.gSingleton;
				CABPartSelection.gSingleton.Position = mGridPositionWindow.Position;
				CABPartSelection.gSingleton.Invalidate();
				CABPartSelection.gSingleton.SetState(state);
				break;
			}
		}

		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				if (fastTransition)
				{
					// A fast transition makes the fade instant; otherwise the duration recorded in
					// Init is restored.
					mFadeEffect.Duration = 0f;
				}
				else
				{
					mFadeEffect.Duration = mFadeTime;
				}
			}
			base.Visible = true;
			Audio.StartSound("ui_hardwindow_open");
			if (mActiveNode != null)
			{
				mActiveNode.Activate(fastTransition);
			}
		}
	}
}
