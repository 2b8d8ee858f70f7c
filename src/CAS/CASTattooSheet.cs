/*
 * Runs the tattoo navigation sheet: its single button opens the CASFacialDetails child in the
 * Tattoos physical state. Load, SetState and Activate work as in the other navigation sheets.
 * SetState handles the Summary and FacialDetails mid states. Clicks and DoTransition play a glide
 * on the back panel and a fade on the text panel in turn. The effect-finished callbacks advance
 * each step and restore effect durations after a fast transition.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.CAS
{
	public class CASTattooSheet : Window, ICASUINode
	{
		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASTattooSheet", 0);
			sTattooSheetLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

			// gSingleton stays null if the window exported as 1 is not a CASTattooSheet.
			gSingleton = sTattooSheetLayout.GetWindowByExportID(1)
				as CASTattooSheet;
		}

		/// <summary>
		/// Clears the singleton and releases the layout; safe to repeat because the layout field is
		/// null-checked.
		/// </summary>
		static void Unload()
		{
			gSingleton = null;
			if(sTattooSheetLayout != null)
			{
				sTattooSheetLayout.Shutdown();
				sTattooSheetLayout.Dispose();
				sTattooSheetLayout = null;
			}
		}

		#region Construction
		public CASTattooSheet(uint winHandle)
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

				// The tooltip lives in Tag while hidden; it is shown only when the text panel is
				// hidden and emptied again when the panel shows.
				mButtons[i].Tag = mButtons[i].TooltipText;
				mButtons[i].TooltipText = "";

				mButtonText[i] = GetChildByID((uint)ControlIDs.Button1Text + i, true) as Text;

				// In tattoo mode every navigation button is disabled.
				if(Responder.Instance.CASModel.CASMode == CASMode.Tattoo)
					mButtons[i].Enabled = false;
			}

			mBaseColor = mButtonText[0].TextColor.ARGB;

			mTextWindow = GetChildByID((uint)ControlIDs.TextPanel, true) as Window;
			mTextWindow.FadeTransitionFinished += OnTextFadeFinished;

			// get the fade time from this window
			foreach(EffectBase effect in mTextWindow.EffectList)
			{
				// Ends as the first FadeEffect in the list, or null if there is none; the saved
				// duration lets fast transitions zero it temporarily.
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
				// Ends as the first GlideEffect, or null if the back panel has none.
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
				// Clicking the already selected button returns to the Tattoo Summary state and
				// clears the selection.
				if(senderButton == mPrevNavigationButton)
				{
					mInputBlocker.Visible = true;
					mPrevNavigationButton = null;

					// go back up a layer, changing screens
					CASController.Singleton.SetCurrentState(new CASState(CASTopState.Tattoo,
										CASMidState.Summary,
										CASPhysicalState.None,
										CASClothingState.None));
				}
				else
				{
					// Only the first selection from the summary view starts the full-length
					// transition out, with input blocked until it ends.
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
		/// Chains the effects: a finished fade out starts the glide out, and a finished fade in
		/// ends the transition and unblocks input.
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
			if(eventArgs.FocusChangeWindow == sender)
			{
				Text text = null;
				uint senderID = sender.ID;
				// The unsigned subtraction makes any ID other than Button1 through Button1 +
				// kNumButtons - 1 fall outside the bound, including IDs below Button1, which wrap.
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

		/// <summary>
		/// Restores the caption color captured in Init when its button loses focus.
		/// </summary>
		void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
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
		/// Going out, activates the child unless a fast transition zeroed the fade, then restores
		/// both durations and unblocks input. Going in, shows the text panel, which runs its fade,
		/// and clears tooltips.
		/// </summary>
		private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
		{
			mGliding = false;
			if(mTransitionOut)
			{
				if(mFadeEffect.Duration != 0)
					mActiveChild.Activate(false);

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
		/// Button1 requests the Tattoo top state with the FacialDetails mid state and the Tattoos
		/// physical state; other IDs are ignored.
		/// </summary>
		void SetStateFromID(ControlIDs id)
		{
			switch(id)
			{
				case ControlIDs.Button1:
					CASController.Singleton.SetCurrentState(new CASState(CASTopState.Tattoo,
											CASMidState.FacialDetails,
											CASPhysicalState.Tattoos,
											CASClothingState.None));
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Moves the Selected highlight; null clears it and marks the summary view.
		/// </summary>
		void ActivateButton(Button newActiveButton)
		{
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
		/// The selection decides direction. With one, the text fades out, a running glide reverses,
		/// or an idle, slow transition activates the child directly. Without one, and only while
		/// the text is hidden, a running fade is reversed or the back panel glides in.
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
			// Cleared up front so it is set only when the FacialDetails case routes to the child.
			mActiveChild = null;

			switch(state.mTopState)
			{
				case CASTopState.None:
					if(UINodeShutdown != null)
						UINodeShutdown(state);
					Unload();
					break;

				case CASTopState.Tattoo:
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
							// Becomes the controller's current UI node; clearing the selection
							// makes the next Activate transition in.
							CASController.Singleton.mCurrUINode = this;
							CASController.Singleton.SetFaceCam(true);
							ActivateButton(null);
							break;

						case CASMidState.FacialDetails:
							ActivateButton(mButtons[0]);
							// The child's shutdown is wired to this SetState only when it is first
							// loaded.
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
		/// A fast transition activates the child immediately after DoTransition has zeroed the
		/// effect durations.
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

		public event UINodeShutdownCallback UINodeShutdown;

		#endregion ICASUINode

		#region Child Controls
		/// <summary>
		/// Layout child IDs; button i and its caption are found at Button1 + i and Button1Text + i.
		/// </summary>
		enum ControlIDs : uint
		{
			Button1 = 0x09506100,
			Button1Text = 0x09506110,
			TextPanel = 0x09506120,
			BackPanel = 0x09506121,
			InputBlocker = 0x09506FFF,
		}
		#endregion Child Controls

		#region Implementation
		Button[] mButtons = new Button[kNumButtons];
		Text[] mButtonText = new Text[kNumButtons];
		Window mTextWindow;
		FadeEffect mFadeEffect;
		GlideEffect mGlideEffect;
		float mFadeTime;
		float mGlideTime;
		uint mBaseColor;
		/// <summary>
		/// Selected button, or null for the summary view; DoTransition branches on it.
		/// </summary>
		Button mPrevNavigationButton;
		bool mTransitionOut;
		/// <summary>
		/// mFading and mGliding record which effect is in flight so DoTransition can reverse it.
		/// </summary>
		bool mFading;
		bool mGliding;
		WindowBase mInputBlocker;
		ICASUINode mActiveChild;

		private static Layout sTattooSheetLayout;
		internal static CASTattooSheet gSingleton;
		#endregion Implementation


		private const uint kHighlightColor = 0xFFFFFFFF;
		/// <summary>
		/// Sizes both arrays and bounds the ID offset in the focus handlers.
		/// </summary>
		private const int kNumButtons = 1;
	}
}
