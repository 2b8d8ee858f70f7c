/*
 * Runs the plastic-surgery body navigation sheet: one button opens the CASPlasticSurgeryBody
 * child, and CAS states received through SetState are passed on to whichever child the mid state
 * names. Load builds the layout and publishes the instance in gSingleton. SetState lazily loads
 * children, and Activate runs DoTransition. A transition is two chained effects, the back panel's
 * glide and the text panel's fade, whose finished callbacks start one another. mTransitionOut
 * gives the direction, and mFading and mGliding record which effect is in flight. The input
 * blocker goes up on clicks and comes down when a transition completes.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.CAS
{
	public class CASPlasticSurgeryBodySheet : Window, ICASUINode
	{
		/// <summary>
		/// Takes the window with export ID 1 from the loaded layout as the singleton; gSingleton
		/// ends up null if that window is not of this type.
		/// </summary>
		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASPlasticSurgeryBodySheet", 0);
			sPlasticSurgeryBodySheetLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

			gSingleton = sPlasticSurgeryBodySheetLayout.GetWindowByExportID(1)
				as CASPlasticSurgeryBodySheet;
		}

		/// <summary>
		/// Called from SetState when the top or mid state is None. The layout field is
		/// null-checked, so a second call does nothing more, and a later Load starts from a fresh
		/// layout.
		/// </summary>
		static void Unload()
		{
			gSingleton = null;
			if(sPlasticSurgeryBodySheetLayout != null)
			{
				sPlasticSurgeryBodySheetLayout.Shutdown();
				sPlasticSurgeryBodySheetLayout.Dispose();
				sPlasticSurgeryBodySheetLayout = null;
			}
		}

		#region Construction
		public CASPlasticSurgeryBodySheet(uint winHandle)
			: base(winHandle)
		{
		}
		#endregion Construction

		#region Overrides from Window

		public override void Init()
		{
			for(uint i = 0; i < kNumButtons; i++)
			{
				mButtons[i] = GetChildByID((uint)ControlIDs.Button1 + i, true) as Button;
				mButtons[i].Click += OnNavigationButtonClick;
				mButtons[i].FocusAcquired += OnNavigationFocusAcquired;
				mButtons[i].FocusLost += OnNavigationFocusLost;

				// The layout's tooltip is kept in Tag and cleared. DoTransition copies it back
				// when the text panel hides, and it is emptied whenever the text panel shows, so
				// tooltips appear only while the text is hidden.
				mButtons[i].Tag = mButtons[i].TooltipText;
				mButtons[i].TooltipText = "";

				mButtonText[i] = GetChildByID((uint)ControlIDs.Button1Text + i, true) as Text;

				if(Responder.Instance.CASModel.CASMode == CASMode.PlasticSurgeryBody)
					mButtons[i].Enabled = false;
			}

			// Captured from the first caption only, and put back on a caption when it loses focus.
			mBaseColor = mButtonText[0].TextColor.ARGB;

			mTextWindow = GetChildByID((uint)ControlIDs.TextPanel, true) as Window;
			mTextWindow.FadeTransitionFinished += OnTextFadeFinished;

			// get the fade time from this window
			foreach(EffectBase effect in mTextWindow.EffectList)
			{
				// mFadeEffect is reassigned on every pass, so it ends as the first FadeEffect, or
				// null if the list holds none. Its duration is saved because fast transitions zero
				// it and OnPanelGlideFinished restores it.
				mFadeEffect = effect as FadeEffect;
				if(mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}

			mInputBlocker = GetChildByID((uint)ControlIDs.InputBlocker, true);
			mInputBlocker.Visible = false;

			Window backPanel = GetChildByID((uint)ControlIDs.BackPanel, true) as Window;
			backPanel.EffectFinished += OnPanelGlideFinished;

			// get the glide time from this window
			foreach(EffectBase effect in backPanel.EffectList)
			{
				// As with the fade, the first GlideEffect wins, and its duration is kept so it can
				// be restored after a fast transition.
				mGlideEffect = effect as GlideEffect;
				if(mGlideEffect != null)
				{
					mGlideTime = mGlideEffect.Duration;
					break;
				}
			}
		}
		#endregion Overrides from Window

		#region UI Callbacks

		private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button senderButton = sender as Button;

			if(mPrevNavigationButton != null)
				mPrevNavigationButton.Selected = false;

			if(senderButton != null)
			{
				// A second click on the selected button clears the selection, so the next
				// DoTransition transitions back in, and requests the Summary mid state.
				if(senderButton == mPrevNavigationButton)
				{
					mInputBlocker.Visible = true;
					mPrevNavigationButton = null;

					// go back up a layer, changing screens
					CASController.Singleton.SetCurrentState(new CASState(CASTopState.PlasticSurgeryBody,
										CASMidState.Summary,
										CASPhysicalState.None,
										CASClothingState.None));
				}
				else
				{
					// playGlide is true only when moving from the summary view (no selection) into
					// a panel. In that case the controller's Activate(false) runs the full-length
					// transition out behind the input blocker.
					bool playGlide = mPrevNavigationButton == null;
					mPrevNavigationButton = senderButton;
					SetStateFromID((ControlIDs)sender.ID);

					// fast forward the transition; we didn't see anything before this.
					if(playGlide)
					{
						mInputBlocker.Visible = true;
						CASController.Singleton.Activate(false);
					}
				}

				eventArgs.Handled = true;
			}
		}

		/// <summary>
		/// After a fade out (mTransitionOut), the back panel now glides out. After a fade in, the
		/// transition has ended, so input is unblocked.
		/// </summary>
		void OnTextFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			mFading = false;
			if(mTransitionOut)
			{
				mGliding = true;
				mGlideEffect.TriggerEffect(false);
			}
			else
			{
				mInputBlocker.Visible = false;
			}
		}

		void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			// Sanity, not sure why it couldn't be something else
			if(eventArgs.FocusChangeWindow == sender)
			{
				Text text = null;
				uint senderID = sender.ID;
				// The subtraction is unsigned. A sender equal to Button1 gives 0 and picks the
				// first caption, while an ID below Button1 wraps to a huge value and fails the
				// upper bound, so the 0 <= test is always true.
				uint delta = senderID - (uint)ControlIDs.Button1;
				if(0 <= delta && delta < kNumButtons)
					text = mButtonText[delta];

				if(text != null)
				{
					text.TextColor = new Color(kHighlightColor);
					text.Invalidate();
				}
			}
		}

		void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			// Sanity, not sure why it couldn't be something else
			if(eventArgs.FocusChangeWindow == sender)
			{
				Text text = null;
				uint senderID = sender.ID;
				uint delta = senderID - (uint)ControlIDs.Button1;
				if(0 <= delta && delta < kNumButtons)
					text = mButtonText[delta];

				if(text != null)
				{
					text.TextColor = new Color(mBaseColor);
					text.Invalidate();
				}
			}
		}

		/// <summary>
		/// Second step after a fade out, or first step of a transition in. Going in, it shows the
		/// text panel, which runs its fade, and flags mFading so DoTransition can reverse it.
		/// </summary>
		private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
		{
			mGliding = false;
			if(mTransitionOut)
			{
				// turn off transition for all but the last component
				if(mFadeEffect.Duration != 0)
					mActiveChild.Activate(false);

				// Undoes the zeroing done by a fast transition so the next transition animates at
				// full length.
				mFadeEffect.Duration = mFadeTime;
				mGlideEffect.Duration = mGlideTime;
				Visible = true;
				mInputBlocker.Visible = false;
			}
			else
			{
				mTextWindow.Visible = true;

				// Clear the tooltips out
				for(int i = 0; i < kNumButtons; i++)
					mButtons[i].TooltipText = string.Empty;

				mFading = true;
			}
		}
		#endregion UI Callbacks

		#region Helper functions
		/// <summary>
		/// Maps a clicked button to the CAS state it opens. Only Button1 is mapped; any other ID
		/// changes nothing.
		/// </summary>
		void SetStateFromID(ControlIDs id)
		{
			switch(id)
			{
				case ControlIDs.Button1:
					CASController.Singleton.SetCurrentState(new CASState(CASTopState.PlasticSurgeryBody,
											CASMidState.PlasticSurgeryBody,
											CASPhysicalState.None,
											CASClothingState.Summary));
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// A null argument clears the selection, which DoTransition reads as the summary view.
		/// </summary>
		void ActivateButton(Button newActiveButton)
		{
			// assume it's different
			if(mPrevNavigationButton != newActiveButton)
			{
				if(mPrevNavigationButton != null)
					mPrevNavigationButton.Selected = false;

				mPrevNavigationButton = newActiveButton;
				if(mPrevNavigationButton != null)
					mPrevNavigationButton.Selected = true;
			}
		}

		/// <summary>
		/// With a button selected, transitions out: it hides a visible text panel to start the
		/// fade, reverses a glide still in flight, or, when nothing animates and the transition is
		/// not fast, activates the child at once. Durations are zeroed only if the text panel is
		/// still visible. With no selection and the text hidden, transitions in: it re-shows the
		/// text if a fade is under way, otherwise it glides the back panel in. With no selection
		/// and the text visible, nothing happens.
		/// </summary>
		void DoTransition(bool fastTransition)
		{
			if(mPrevNavigationButton != null)
			{
				mTransitionOut = true;
				if(fastTransition && mTextWindow.Visible)
				{
					mGlideEffect.Duration = 0;
					mFadeEffect.Duration = 0;
				}

				if(mTextWindow.Visible)
				{
					mFading = true;
					mTextWindow.Visible = false;

					// Restore the tooltips
					for(int i = 0; i < kNumButtons; i++)
						mButtons[i].TooltipText = mButtons[i].Tag as string;
				}
				else if(mGliding)
				{
					mGlideEffect.TriggerEffect(false);
				}
				else if(!mFading && !fastTransition && mActiveChild != null)
				{
					mActiveChild.Activate(false);
				}
			}
			else if(!mTextWindow.Visible)
			{
				mTransitionOut = false;
				if(mFading)
				{
					mTextWindow.Visible = true;

					// Clear the tooltips out
					for(int i = 0; i < kNumButtons; i++)
						mButtons[i].TooltipText = string.Empty;
				}
				else
				{
					mGliding = true;
					mGlideEffect.TriggerEffect(true);
				}
			}
		}
		#endregion Helper functions

		#region ICASUINode

		public void SetState(CASState state)
		{
			// Reset first so it names a child only when this state routes to one.
			mActiveChild = null;

			switch(state.mTopState)
			{
				case CASTopState.None:
					if(UINodeShutdown != null)
						UINodeShutdown(state);
					Unload();
					break;

				case CASTopState.PlasticSurgeryBody:
					Responder.Instance.CASModel.SimsVisible(true);
					CASPuck.Instance.ShowSkewer(true, false);
					gSingleton.Visible = true;

					switch(state.mMidState)
					{
						case CASMidState.None:
							if(UINodeShutdown != null)
								UINodeShutdown(state);
							Unload();
							break;

						case CASMidState.Summary:
							// Registers as the controller's current UI node; clearing the
							// selection makes the next Activate transition in.
							CASController.Singleton.mCurrUINode = this;
							CASController.Singleton.SetFaceCam(true);
							ActivateButton(null);
							break;

						case CASMidState.PlasticSurgeryBody:
							ActivateButton(mButtons[0]);
							// The child is loaded on first use, and its shutdown is hooked to this
							// SetState only then, so each loaded instance is subscribed once.
							if(CASPlasticSurgeryBody.gSingleton == null)
							{
								CASPlasticSurgeryBody.Load();
								CASPlasticSurgeryBody.gSingleton.UINodeShutdown += SetState;
							}

							mActiveChild = CASPlasticSurgeryBody.gSingleton;
							CASPlasticSurgeryBody.gSingleton.SetState(state);
							break;
							
						case CASMidState.FacialDetails:
							ActivateButton(mButtons[0]);
							if(CASFacialDetails.gSingleton == null)
							{
								CASFacialDetails.Load();
								CASFacialDetails.gSingleton.UINodeShutdown += SetState;
							}

							mActiveChild = CASFacialDetails.gSingleton;
							CASFacialDetails.gSingleton.SetState(state);
							break;

						default:
							break;
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// With fastTransition, DoTransition zeroes the effect durations and the child is activated
		/// at once instead of waiting for the glide to finish.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			DoTransition(fastTransition);

			// If we're fast forwarding the transition, activate the active child (to 'complete' the transition)
			if(fastTransition && mActiveChild != null)
				mActiveChild.Activate(true);

			// make sure we're visible
			Visible = true;
		}

		/// <summary>
		/// Raised with the incoming state just before unloading on a None state; this sheet hooks
		/// its children's event to its own SetState.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown;

		#endregion ICASUINode

		#region Child Controls
		/// <summary>
		/// IDs of child windows in the layout; button i and its caption sit at Button1 + i and
		/// Button1Text + i.
		/// </summary>
		enum ControlIDs : uint
		{
			Button1 = 0x0B985F50,
			Button1Text = 0x0B985E50,
			TextPanel = 0x0B985E10,
			BackPanel = 0x0B985F60,
			InputBlocker = 0x0B985F20,
		}
		#endregion Child Controls

		#region Implementation
		Button[] mButtons = new Button[kNumButtons];
		Text[] mButtonText = new Text[kNumButtons];
		Window mTextWindow;
		FadeEffect mFadeEffect;
		GlideEffect mGlideEffect;
		/// <summary>
		/// Durations read in Init, restored after fast transitions set the effects to zero.
		/// </summary>
		float mFadeTime;
		float mGlideTime;
		uint mBaseColor;
		/// <summary>
		/// The selected navigation button; null means the summary view and decides between
		/// transitioning out and in.
		/// </summary>
		Button mPrevNavigationButton;
		/// <summary>
		/// Direction of the running transition, read by both effect-finished callbacks.
		/// </summary>
		bool mTransitionOut;
		bool mFading;
		bool mGliding;
		WindowBase mInputBlocker;
		ICASUINode mActiveChild;

		private static Layout sPlasticSurgeryBodySheetLayout;
		internal static CASPlasticSurgeryBodySheet gSingleton;
		#endregion Implementation


		private const uint kHighlightColor = 0xFFFFFFFF;
		/// <summary>
		/// Sizes both arrays and bounds the ID offset checks in the focus handlers.
		/// </summary>
		private const int kNumButtons = 1;
	}
}
