/*
 * Drives the stylist sheet in Create-a-Sim: a panel with three navigation buttons that opens the
 * hair, makeup and dresser screens and animates between its summary view and those child screens.
 * Button clicks call CASController, and the sheet's own SetState then selects a button and loads
 * or forwards to a child node. Moving between summary and a child uses two chained effects on
 * shared flags: the text panel fades, then the back panel glides. Their finish handlers continue
 * the sequence and hide the input blocker when it ends. Load must run before Init and SetState,
 * and Unload clears the singleton.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;


namespace Sims3.UI.CAS
{
    public class CASStylistSheet : Window, ICASUINode
    {
        /// <summary>
        /// The three buttons and their three labels use consecutive IDs, so Init and the focus
        /// handlers find them as Button1 + index and Button1Text + index, with index 0 to 2.
        /// </summary>
        private enum ControlIDs : uint
        {
            Button1			= 156272384,
            Button2			= 156272385,
            Button3			= 156272386,
            Button1Text		= 156272400,
            Button2Text		= 156272401,
            Button3Text		= 156272402,
            TextPanel		= 156272416,
            BackPanel		= 156272417,
            InputBlocker	= 156274687,
		}

        #region Constructors
        public CASStylistSheet(UInt32 winHandle)
			: base(winHandle)
		{ }
        #endregion Constructors

        #region Members
        /// <summary>
        /// Label color for a focused navigation button; mBaseColor, read from the first label in
        /// Init, restores it when focus leaves.
        /// </summary>
        const UInt32 kHighlightColor = 0xffffffff;

        /// <summary>
        /// Text panel whose hiding and showing runs the fade; DoTransition also reads its
        /// visibility to tell whether the sheet is expanded or collapsed.
        /// </summary>
        Window mTextWindow;

        /// <summary>
        /// First fade and glide effects found in Init. DoTransition sets their durations to zero
        /// for a fast transition, and OnPanelGlideFinished restores them from mFadeTime and
        /// mGlideTime.
        /// </summary>
        FadeEffect mFadeEffect;
        GlideEffect mGlideEffect;

        float mFadeTime;
        float mGlideTime;

        UInt32 mBaseColor;

        const Int32 kNumButtons = 3;
        Button[] mButtons = new Button[kNumButtons];
        Text[] mButtonText = new Text[kNumButtons];

        /// <summary>
        /// Selected navigation button; null means the sheet is on its summary view, and
        /// DoTransition uses this to choose between collapsing and expanding.
        /// </summary>
        Button mPrevNavigationButton;

        /// <summary>
        /// mTransitionOut is true while collapsing toward a child screen and false while returning
        /// to summary; mFading and mGliding mark effects in flight, so a transition started midway
        /// can resume or reverse from them.
        /// </summary>
        Boolean mTransitionOut;
        Boolean mFading;
        Boolean mGliding;

        /// <summary>
        /// Shown while a transition or state change is under way and hidden when it completes, so
        /// clicks cannot start a second one.
        /// </summary>
        WindowBase mInputBlocker;

        /// <summary>
        /// Child node (physical or facial details) that gets activated once the collapse ends;
        /// SetState clears it on every call. mTargetState holds the Dresser state that
        /// OnMainGlideFinished passes on after the hide.
        /// </summary>
        ICASUINode mActiveChild;
        CASState mTargetState;

        private static Layout sStylistSheetLayout = null;

        /// <summary>
        /// Set by Load and cleared by Unload; other code tests it for null to know whether the
        /// sheet is loaded.
        /// </summary>
        internal static CASStylistSheet gSingleton = null;
        #endregion Members
        #region Methods
        /// <summary>
        /// Loads the sheet layout into the CAS UI category and keeps the window with export ID 1 as
        /// the singleton.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASStylistSheet", 0);

            sStylistSheetLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

            gSingleton = sStylistSheetLayout.GetWindowByExportID(1) as CASStylistSheet;
        }
        /// <summary>
        /// Clears the singleton before disposing the layout; the null check makes a second call do
        /// nothing.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if (sStylistSheetLayout != null)
            {
                sStylistSheetLayout.Shutdown();
                sStylistSheetLayout.Dispose();
                sStylistSheetLayout = null;
            }
        }

        /// <summary>
        /// Binds the three buttons and their labels, then finds the fade and glide effects and
        /// hooks their finish events, which carry the transition sequence forward.
        /// </summary>
        public override void Init()
        {
            for (UInt32 i = 0; i < kNumButtons; i++)
            {
                mButtons[i] = GetChildByID((UInt32)ControlIDs.Button1 + i, true) as Button;
                mButtons[i].Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
                mButtons[i].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusAcquired);
                mButtons[i].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusLost);
                mButtons[i].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnNavigationButtonMouseDown);

                // The layout's tooltip text is kept in Tag and cleared. DoTransition restores it
                // from Tag when the text panel hides, and it is cleared again when the panel
                // shows.
                mButtons[i].Tag = mButtons[i].TooltipText;
                mButtons[i].TooltipText = "";

                mButtonText[i] = GetChildByID((UInt32)ControlIDs.Button1Text + i, true) as Text;
            }

            mBaseColor = mButtonText[0].TextColor.ARGB;

            mTextWindow = GetChildByID((UInt32)ControlIDs.TextPanel, true) as Window;
            mTextWindow.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnTextFadeFinished);

            // Takes the first FadeEffect on the text panel and remembers its duration so a fast
            // transition can zero it and later restore it.
            foreach (EffectBase effect in mTextWindow.EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // Starts hidden; click and state handlers show it to block input during transitions.
            mInputBlocker = GetChildByID((UInt32)ControlIDs.InputBlocker, true);
            mInputBlocker.Visible = false;
            {
                Window glideHolder = GetChildByID((UInt32)ControlIDs.BackPanel, true) as Window;
                glideHolder.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnPanelGlideFinished);
                // The glide runs on the back panel, so its end reaches OnPanelGlideFinished. This
                // window's own effect end, seen after SetState hides it for Dresser, goes to
                // OnMainGlideFinished.
                EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnMainGlideFinished);

                foreach (EffectBase effect in glideHolder.EffectList)
                {
                    mGlideEffect = effect as GlideEffect;
                    if (mGlideEffect != null)
                    {
                        mGlideTime = mGlideEffect.Duration;
                        break;
                    }
                }
            }
        }

        private void OnMainGlideFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            // Finish events from other windows also arrive here, so only effects on the sheet
            // itself are handled.
            if (this != eventArgs.SourceWindow)
                return;

            // Hidden means SetState(Dresser) hid the sheet. The stored target state is handed on
            // through UINodeShutdown and the controller is deactivated.
            if (!Visible)
            {
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }
                CASController.Singleton.Activate(false);
            }
        }

        /// <summary>
        /// Marking the press handled while the puck is busy keeps the button from reacting to it.
        /// </summary>
        void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Toggles navigation: clicking the selected button returns to summary, and clicking
        /// another selects it and sets the matching CAS state.
        /// </summary>
        void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                return;
            }

            Button activatedButton = sender as Button;
            // The old selection is cleared first; SetState selects the new button again through
            // ActivateButton.
            if (mPrevNavigationButton != null)
            {
                mPrevNavigationButton.Selected = false;
            }

            if (activatedButton != null)
            {
                // Second click on the same button: block input and go back to the Stylist summary.
                if (activatedButton == mPrevNavigationButton)
                {
                    mInputBlocker.Visible = true;
                    mPrevNavigationButton = null;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Stylist, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
                }
                else
                {
					// A Career outfit category is switched to Formal before another screen opens.
					if (Responder.Instance.CASModel.OutfitCategory == Sims3.SimIFace.CAS.OutfitCategories.Career)
					{
						Responder.Instance.CASModel.OutfitCategory = Sims3.SimIFace.CAS.OutfitCategories.Formal;
					}
                    // Read before mPrevNavigationButton changes: null means the click came from
                    // the summary view.
                    Boolean wasSummary = mPrevNavigationButton == null;
                    mPrevNavigationButton = activatedButton;
                    SetStateFromID((ControlIDs)sender.ID);

                    if (wasSummary)
                    {
                        mInputBlocker.Visible = true;
                        // The third button maps to the Dresser state, which SetState handles by
                        // hiding the sheet, so the controller is deactivated here only for the
                        // first two.
                        if (activatedButton != mButtons[2])
                        {
                            CASController.Singleton.Activate(false);
                        }
                    }
                }

                eventArgs.Handled = true;
            }
        }
        /// <summary>
        /// Fade finished: while collapsing, the glide out starts next; while expanding, the fade
        /// was the last step, so input is released.
        /// </summary>
        private void OnTextFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mFading = false;
            if (mTransitionOut)
            {
                mGliding = true;
                mGlideEffect.TriggerEffect(false);
            }
            else
            {
                mInputBlocker.Visible = false;
            }
        }

        /// <summary>
        /// Highlights the label of the button that gained focus; the ID offset picks the label,
        /// e.g. Button2 gives 156272385 − 156272384 = 1, which is mButtonText[1].
        /// </summary>
        private void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text buttonText = null;
                // The subtraction is unsigned, so an ID below Button1 wraps to a large value and
                // fails the < kNumButtons check.
                UInt32 pos = (sender.ID - (UInt32)ControlIDs.Button1);
                if ((pos >= 0) && (pos < kNumButtons))
                {
                    buttonText = mButtonText[pos];
                }
                if (buttonText != null)
                {
                    buttonText.TextColor = new Sims3.SimIFace.Color(kHighlightColor);
                    buttonText.Invalidate();
                }
            }
        }

        private void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text buttonText = null;
                UInt32 pos = (sender.ID - (UInt32)ControlIDs.Button1);
                if ((pos >= 0) && (pos < kNumButtons))
                {
                    buttonText = mButtonText[pos];
                }
                if (buttonText != null)
                {
                    buttonText.TextColor = new Sims3.SimIFace.Color(mBaseColor);
                    buttonText.Invalidate();
                }
            }
        }

        /// <summary>
        /// Glide finished: while collapsing, the child screen is activated and the sheet settles;
        /// while expanding, the text panel is shown to start the fade back in.
        /// </summary>
        private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mGliding = false;
            if (mTransitionOut)
            {
                // A zero fade duration marks a fast transition, in which Activate has already
                // activated the child, so it is skipped here.
                if (mFadeEffect.Duration != 0f)
                {
                    mActiveChild.Activate(false);
                }
                // Restores the durations that a fast transition set to zero, so the next
                // transition animates normally.
                mFadeEffect.Duration = mFadeTime;
                mGlideEffect.Duration = mGlideTime;

                Visible = true;
                mInputBlocker.Visible = false;
            }
            else
            {
                // Showing the text panel starts the fade in, and tooltips are cleared while it is
                // visible. mFading stays set until OnTextFadeFinished.
                mTextWindow.Visible = true;
                for (int i = 0; i < kNumButtons; i++)
                {
                    mButtons[i].TooltipText = string.Empty;
                }

                mFading = true;
            }
        }

        /// <summary>
        /// Maps a button ID to its CAS state: Button1 to Stylist hair, Button2 to Stylist makeup,
        /// Button3 to the Dresser summary. Any other ID does nothing.
        /// </summary>
        void SetStateFromID(ControlIDs id)
        {
            switch(id)
            {
                case ControlIDs.Button1:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Stylist, CASMidState.Physical, CASPhysicalState.Hair, CASClothingState.None));
                    break;
                case ControlIDs.Button2:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Stylist, CASMidState.FacialDetails, CASPhysicalState.Makeup, CASClothingState.None));
                    break;
                case ControlIDs.Button3:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
                    break;
            }
        }

        /// <summary>
        /// Moves the Selected mark to the given button; null clears it, and passing the current
        /// button does nothing.
        /// </summary>
        void ActivateButton(Button newActiveButton)
        {
            if (mPrevNavigationButton != newActiveButton)
            {
                if (mPrevNavigationButton != null)
                {
                    mPrevNavigationButton.Selected = false;
                }
                mPrevNavigationButton = newActiveButton;
                if (mPrevNavigationButton != null)
                {
                    mPrevNavigationButton.Selected = true;
                }
            }
        }

        /// <summary>
        /// Starts or continues the animation. With a button selected it collapses toward the child
        /// (fade, then glide out); with none selected and the text panel hidden it expands back
        /// (glide in, then fade).
        /// </summary>
        void DoTransition(Boolean fastTransition)
        {
            if (mPrevNavigationButton != null)
            {
                mTransitionOut = true;
                if (fastTransition)
                {
                    // Zero durations make a fast transition finish at once; OnPanelGlideFinished
                    // restores them.
                    if (mTextWindow.Visible)
                    {
                        mGlideEffect.Duration = 0f;
                        mFadeEffect.Duration = 0f;
                    }                    
                }
                // Expanded: hiding the text starts the fade out and brings back the tooltips kept
                // in Tag.
                if (mTextWindow.Visible)
                {
                    mFading = true;
                    mTextWindow.Visible = false;
                    for (int i = 0; i < kNumButtons; i++)
                    {
                        mButtons[i].TooltipText = mButtons[i].Tag as String;
                    }
                }
                else if (mGliding)
                {
                    // The panel is mid-glide, so the glide out is triggered again to continue the
                    // collapse.
                    mGlideEffect.TriggerEffect(false);
                }
                else if (!mFading && !fastTransition && mActiveChild != null)
                {
                    // Already collapsed with nothing animating, so the child is activated directly
                    // instead of waiting for OnPanelGlideFinished.
                    mActiveChild.Activate(false);
                }
            }

            // Expanding back to summary; if a fade out was in progress it is reversed by showing
            // the text panel, and otherwise the glide in starts.
            if (mPrevNavigationButton == null && !mTextWindow.Visible)
            {
                mTransitionOut = false;
                if (mFading)
                {
                    mTextWindow.Visible = true;
                    for (int i = 0; i < kNumButtons; i++)
                    {
                        mButtons[i].TooltipText = string.Empty;
                    }
                }
                else
                {
                    mGliding = true;
                    mGlideEffect.TriggerEffect(true);
                }
            }
        }
        #endregion Methods
        #region ICASUINode Members

        /// <summary>
        /// Applies a CAS state: leaving states notify UINodeShutdown and unload; Dresser hides the
        /// sheet; Stylist sub-states select a button and forward to a child node, which reports
        /// back through this method.
        /// </summary>
        public void SetState(CASState state)
        {
            mActiveChild = null;
            switch(state.mTopState)
            {
                case CASTopState.None:
                {
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASStylistSheet.Unload();
                    break;
                }
                case CASTopState.Designer:
                {
                    Responder.Instance.CASModel.SimsVisible(true);
                    CASPuck.Instance.ShowSkewer(false, false);
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASStylistSheet.Unload();
                    break;
                }
                case CASTopState.Dresser:
                {
                    // The third button stays selected for the Dresser state.
                    ActivateButton(mButtons[2]);

                    // Already hidden, so no effect will finish: the hand-off happens at once
                    // instead of in OnMainGlideFinished.
                    if (!Visible)
                    {
                        if (UINodeShutdown != null)
                        {
                            UINodeShutdown(state);
                        }
                        CASController.Singleton.Activate(false);
                        break;
                    }

                    // Stored for OnMainGlideFinished, which passes it on once hiding finishes.
                    mTargetState = state;
                    Visible = false;
                    break;
                }
                case CASTopState.Stylist:
                {
                    Visible = true;
                    Responder.Instance.CASModel.SimsVisible(true);
                    CASPuck.Instance.ShowSkewer(true, false);
                    switch (state.mMidState)
                    {
                        case CASMidState.Mirror:
                        {
                            break;
                        }
                        case CASMidState.None:
                        {
                            if (UINodeShutdown != null)
                            {
                                UINodeShutdown(state);
                            }
                            CASStylistSheet.Unload();
                            break;
                        }
                        // Summary makes this sheet the controller's current node, clears the
                        // selection and releases input.
                        case CASMidState.Summary:
                        {
                            CASController.Singleton.mCurrUINode = this;
                            CASController.Singleton.SetFaceCam(true);
                            ActivateButton(null);
                            mInputBlocker.Visible = false;
                            break;
                        }
                        case CASMidState.FacialDetails:
                        {
                            ActivateButton(mButtons[1]);
                            // The child is loaded on first use, and its shutdown is routed back
                            // into SetState only then, so repeated visits do not subscribe the
                            // handler twice.
                            if (CASFacialDetails.gSingleton == null)
                            {
                                CASFacialDetails.Load();
                                CASFacialDetails.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                            }
                            mActiveChild = CASFacialDetails.gSingleton;
                            CASFacialDetails.gSingleton.SetState(state);
                            break;
                        }
                        case CASMidState.Physical:
                        {
                            ActivateButton(mButtons[0]);
                            if (CASPhysical.gSingleton == null)
                            {
                                CASPhysical.Load();
                                CASPhysical.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                            }
                            mActiveChild = CASPhysical.gSingleton;
                            CASPhysical.gSingleton.SetState(state);
                            break;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the transition and shows the sheet; on a fast transition the child is activated
        /// immediately with fastTransition true, because the zero-length effects leave no animation
        /// to wait for.
        /// </summary>
        public void Activate(Boolean fastTransition)
        {
            DoTransition(fastTransition);
            if ((fastTransition) && (mActiveChild != null))
            {
                mActiveChild.Activate(true);
            }
            Visible = true;
        }

        public event UINodeShutdownCallback UINodeShutdown;
        #endregion ICASUINode Members
    }
}
