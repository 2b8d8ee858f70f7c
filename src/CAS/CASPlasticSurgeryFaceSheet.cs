/*
 * Runs the plastic-surgery face panel in CAS: one navigation button, a text panel that fades and a
 * back panel that glides. Load builds the layout and the singleton. SetState routes CAS states: a
 * None top or mid state raises UINodeShutdown and unloads; Summary makes this the current node;
 * FacialDetails loads CASFacialDetails as the active child and forwards the state. Activate calls
 * DoTransition, which chains the animations. Going out hides the text, then OnTextFadeFinished
 * starts the glide and OnPanelGlideFinished activates the child. Going back in glides the panel,
 * then shows the text. mInputBlocker stays visible while a transition runs.
 */
using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
    public class CASPlasticSurgeryFaceSheet : Window, ICASUINode
    {
        private enum ControlIDs : uint
        {
            /// <summary>
            /// Button n and its label are looked up at Button1 + n and Button1Text + n.
            /// </summary>
            Button1Text = 0x0B985E60,
            Button1 = 0x0B985EF0,
            TextPanel = 0x0B985E20,
            BackPanel = 0x0B985F00,
            InputBlocker = 0x0B985EE0
        };

        /// <summary>
        /// Label colour while a button has focus; mBaseColor is restored when focus is lost.
        /// </summary>
        private const uint kHighlightColor = 0xFFFFFFFF;

        const int kNumButtons = 1;

        private Window mTextWindow = null;
        private FadeEffect mFadeEffect = null;
        private GlideEffect mGlideEffect = null;

        /// <summary>
        /// Effect durations saved in Init, because a fast transition sets both to zero and
        /// OnPanelGlideFinished writes these back.
        /// </summary>
        private float mFadeTime = 0;
        private float mGlideTime = 0;

        private Button[] mButtons = new Button[kNumButtons];
        private Text[] mButtonText = new Text[kNumButtons];

        private uint mBaseColor = 0;

        private Button mPrevNavigationButton = null;
        /// <summary>
        /// mTransitionOut tells the fade and glide finish handlers which direction is running;
        /// mFading and mGliding let DoTransition pick up an animation already under way.
        /// </summary>
        private bool mTransitionOut = false;
        private bool mFading = false;
        private bool mGliding = false;
        private WindowBase mInputBlocker = null;
        private ICASUINode mActiveChild = null;

        private static Layout sPlasticSurgeryFaceSheetLayout = null;

        internal static CASPlasticSurgeryFaceSheet gSingleton = null;

        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASPlasticSurgeryFaceSheet", 0);

            sPlasticSurgeryFaceSheetLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);

            // The panel window is the layout element exported with ID 1.
            gSingleton = sPlasticSurgeryFaceSheetLayout.GetWindowByExportID(1) as CASPlasticSurgeryFaceSheet;
        }

        /// <summary>
        /// Clears the singleton before disposing, so a later SetState on FacialDetails finds no
        /// instance until Load runs again.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;

            if (sPlasticSurgeryFaceSheetLayout != null)
            {
                sPlasticSurgeryFaceSheetLayout.Shutdown();
                sPlasticSurgeryFaceSheetLayout.Dispose();
                sPlasticSurgeryFaceSheetLayout = null;
            }
        }
					 
        public CASPlasticSurgeryFaceSheet(uint winHandle)
            : base(winHandle)
        {
        }

        public override void Init()
        {
            for (uint i = 0; i < kNumButtons; ++i)
            {
                // Cast with as, so a missing or wrong-type child leaves null and the event hookup
                // on the next line throws.
                mButtons[i] = GetChildByID((uint)(ControlIDs.Button1 + i), true) as Button;
                mButtons[i].Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
                mButtons[i].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusAcquired);
                mButtons[i].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusLost);

                // Replace original tooltip text with empty string, and save original tooltip text.
                mButtons[i].Tag = mButtons[i].TooltipText;
                mButtons[i].TooltipText = "";

                mButtonText[i] = GetChildByID((uint)(ControlIDs.Button1Text + i), true) as Text;

                // In plastic-surgery face mode the navigation buttons start disabled.
                if (Responder.Instance.CASModel.CASMode == CASMode.PlasticSurgeryFace)
                {
                    mButtons[i].Enabled = false;
                }
            }
            // The colour of the first label is taken as the normal colour for every label.
            mBaseColor = mButtonText[0].TextColor.ARGB;

            mTextWindow = GetChildByID((uint)ControlIDs.TextPanel, true) as Window;
            mTextWindow.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnTextFadeFinished);
            
            

            // Keeps the first FadeEffect on the text panel; if there is none, mFadeEffect stays
            // null.
            foreach (EffectBase e in mTextWindow.EffectList)
            {
                mFadeEffect = e as FadeEffect;

                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            mInputBlocker = GetChildByID((uint)ControlIDs.InputBlocker, true);
            mInputBlocker.Visible = false;

            Window backPanel = GetChildByID((uint)ControlIDs.BackPanel, true) as Window;
            backPanel.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnPanelGlideFinished);

            foreach (EffectBase e in backPanel.EffectList)
            {
                mGlideEffect = e as GlideEffect;

                if (mGlideEffect != null)
                {
                    mGlideTime = mGlideEffect.Duration;
                    break;
                }
            }
        }

        /// <summary>
        /// The first click on a new button sets the Summary state and deactivates the controller;
        /// clicking the selected button again clears the selection and sets a FacialDetails state
        /// with no clothing state.
        /// </summary>
        void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;

            if (mPrevNavigationButton != null)
            {
                // The previous selection is cleared before the comparison, so it drops even when
                // the same button is clicked again.
                mPrevNavigationButton.Selected = false;
            }

            if (button != null)
            {
                if (button == mPrevNavigationButton)
                {
                    mInputBlocker.Visible = true;
                    mPrevNavigationButton = null;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.PlasticSurgeryFace, CASMidState.FacialDetails, CASPhysicalState.None, CASClothingState.None));
                }
                else
                {
                    bool first = (mPrevNavigationButton == null);
                    mPrevNavigationButton = button;

                    SetStateFromID((ControlIDs)sender.ID);

                    if (first)
                    {
                        mInputBlocker.Visible = true;
                        CASController.Singleton.Activate(false);
                    }
                }
                // Marked handled only when the sender was a Button.
                eventArgs.Handled = true;
            }
        }

        void OnTextFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mFading = false;

            // The outward fade is done, so the back panel now glides out; on the way in, the fade
            // is the last step, so input is unblocked.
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

        void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text text = null;
                // Unsigned subtraction: an ID below Button1 wraps to a huge value and fails the
                // upper bound, so only Button1 maps to a label here.
                uint index = sender.ID - (uint)ControlIDs.Button1;
                if (0 <= index && index < kNumButtons)
                {
                    text = mButtonText[index];
                }

                if (text != null)
                {
                    text.TextColor = new Sims3.SimIFace.Color(kHighlightColor);
                    text.Invalidate();
                }
            }
        }

        void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text text = null;
                uint index = sender.ID - (uint)ControlIDs.Button1;
                if (0 <= index && index < kNumButtons)
                {
                    text = mButtonText[index];
                }

                if (text != null)
                {
                    text.TextColor = new Sims3.SimIFace.Color(mBaseColor);
                    text.Invalidate();
                }
            }
        }

        void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mGliding = false;

            if (mTransitionOut)
            {
                // A zero fade duration means a fast transition, where Activate has already
                // activated the child, so the child is activated only on the slow path.
                if (mFadeEffect.Duration != 0)
                {
                    mActiveChild.Activate(false);
                }

                mFadeEffect.Duration = mFadeTime;
                mGlideEffect.Duration = mGlideTime;

                Visible = true;
                mInputBlocker.Visible = false;
            }
            else
            {
                // Inward glide finished: showing the text panel starts its fade, and tooltips stay
                // blank while the text is shown.
                mTextWindow.Visible = true;
                for (int i = 0; i < kNumButtons; ++i)
                {
                    mButtons[i].TooltipText = string.Empty;
                }
                mFading = true;
            }
        }

        /// <summary>
        /// Only Button1 maps to a state; any other ID changes nothing.
        /// </summary>
        void SetStateFromID(ControlIDs id)
        {
            switch (id)
            {
                case ControlIDs.Button1:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.PlasticSurgeryFace, CASMidState.FacialDetails, CASPhysicalState.None, CASClothingState.Summary));
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the button is already active; passing null clears the selection.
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
        /// With a selected button this runs the outward sequence from whichever stage is current.
        /// With none selected and the text hidden, it runs the inward sequence.
        /// </summary>
        void DoTransition(bool fastTransition)
        {
            if (mPrevNavigationButton != null)
            {
                mTransitionOut = true;

                if (fastTransition && mTextWindow.Visible)
                {
                    // Zero durations make the fade and glide finish at once.
                    mGlideEffect.Duration = 0;
                    mFadeEffect.Duration = 0;
                }

                if (mTextWindow.Visible)
                {
                    mFading = true;
                    mTextWindow.Visible = false;
                    for (int i = 0; i < kNumButtons; ++i)
                    {
                        // Restores the tooltips saved in Tag by Init while the text panel is
                        // hidden.
                        mButtons[i].TooltipText = mButtons[i].Tag as string;
                    }
                }
                else if (mGliding)
                {
                    mGlideEffect.TriggerEffect(false);
                }
                else if (!mFading && !fastTransition)
                {
                    // Neither animation is running, so the child is activated directly.
                    if(mActiveChild!= null)
                        mActiveChild.Activate(false);
                }
            }
            if (mPrevNavigationButton == null &&  !mTextWindow.Visible)
            {
                mTransitionOut = false;

                // If a fade is still running, the text is shown again; otherwise the panel glides
                // back in first.
                if (mFading)
                {
                    mTextWindow.Visible = true;
                    for (int i = 0; i < kNumButtons; ++i)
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

        public event UINodeShutdownCallback UINodeShutdown;

        public void SetState(CASState state)
        {
            // Cleared on every call and set again only for FacialDetails, so other states leave no
            // active child.
            mActiveChild = null;

            switch (state.mTopState)
            {
                case CASTopState.None:
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    Unload();
                    break;
                case CASTopState.PlasticSurgeryFace:

                    Responder.Instance.CASModel.SimsVisible(true);
                    CASPuck.Instance.ShowSkewer(true,false);
                    gSingleton.Visible = true;
                    switch (state.mMidState)
                    {
                        case CASMidState.None:
                            if (UINodeShutdown != null)
                            {
                                UINodeShutdown(state);
                            }
                            Unload();
                            break;
                        case CASMidState.Summary:
                            CASController.Singleton.mCurrUINode = this;
                            CASController.Singleton.SetFaceCam(true);
                            ActivateButton(null);
                            break;
                        case CASMidState.FacialDetails:
                            ActivateButton(mButtons[0]);

                            if (CASFacialDetails.gSingleton == null)
                            {
                                CASFacialDetails.Load();
                                // Subscribed only when the child is loaded, so the child's
                                // shutdown feeds its state back into this SetState.
                                CASFacialDetails.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                            }
                            mActiveChild = CASFacialDetails.gSingleton;

                            CASFacialDetails.gSingleton.SetState(state);
                            break;
                    }
                    break;
            }
        }

        public void Activate(bool fastTransition)
        {
            DoTransition(fastTransition);

            // A fast transition activates the child here with true, after DoTransition has zeroed
            // the durations.
            if (fastTransition && mActiveChild != null)
            {
                mActiveChild.Activate(true);
            }
            Visible = true;
        }
    }
}
