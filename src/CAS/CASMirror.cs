/*
 * Runs the Create a Sim mirror panel, whose buttons switch between hair, eyebrow, beard, tattoo
 * and body hair editing. SetState routes the hair, eyebrow, beard and body hair states to child
 * nodes, loading each child on demand and subscribing the mirror's SetState to the child's
 * UINodeShutdown so the child's exit state comes back here. A static last physical state survives
 * unloads and drives both the highlighted button and the redirect from BasicsSummary. Any other
 * state shuts the mirror down, either at once or after a fade-out that OnFadeFinished completes.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public class CASMirror : Window, ICASUINode
    {
        /// <summary>
        /// Long panel heights chosen by SetLongPanelHeight, with and without room for scrollbars.
        /// </summary>
        private const float kLongPanelHeightWithScrollbars = 616.0f;
        private const float kLongPanelHeightWithNoScrollbars = 595.0f;
        private static Layout sLayout = null;
        /// <summary>
        /// Set from the layout's export ID 1 in Load and nulled by Unload, so a null value means
        /// the mirror is not loaded.
        /// </summary>
        internal static CASMirror gSingleton = null;

        private Button mDoneButton;
        private Button mHairButton;
        private Button mEyebrowButton;
        private Button mBeardButton;
        private Button mBodyHairButton;

        private Window mLongPanel;
        private Window mShortPanel;

        /// <summary>
        /// Child node the last SetState routed to; Activate forwards to it. Null when the last
        /// state was handled without a child.
        /// </summary>
        private ICASUINode mActiveNode;

        private FadeEffect mFadeEffect;
        private float mFadeTime;

        /// <summary>
        /// Static so it survives Unload and a later Load; it starts at Hair, so BasicsSummary leads
        /// to hair editing if nothing else was visited.
        /// </summary>
        private static CASPhysicalState sLastPhysicalState =
            CASPhysicalState.Hair;

        /// <summary>
        /// State saved by the shutdown branch of SetState so OnFadeFinished can report it once the
        /// fade-out ends.
        /// </summary>
        private CASState mTargetState;

        public Button DoneButton
        {
            get { return mDoneButton; }
        }

        /// <summary>
        /// TattoosButton has no field here; it is matched only by ID in the click and highlight
        /// code.
        /// </summary>
        enum ControlIDs : uint
        {
            LongPanel = 0x5DB9D00,
            ShortPanel = 0x5DB9D01,
            DoneButton = 0x5DB9C00,
            HairButton = 0x5DB9C03,
            EyebrowButton = 0x5DB9C09,
            BeardButton = 0x5DB9C0A,
            TattoosButton = 0x5DB9C0B,
            BodyHairButton = 0x5DB9C0C
        }

        internal static void Load()
        {
            ResourceKey layoutKey =
                ResourceKey.CreateUILayoutKey(
                    "CASMirror", 0);

            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sLayout.GetWindowByExportID(1) as CASMirror;
        }

        private static void Unload()
        {
            gSingleton = null;

            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        public CASMirror(uint winHandle) : base(winHandle) { }

        public override void Init()
        {
            // If no FadeEffect is present the loop leaves mFadeEffect null, and SetState and
            // Activate then skip fading.
            foreach (object effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += OnFadeFinished;

            mDoneButton =
                GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
            mHairButton =
                GetChildByID((uint)ControlIDs.HairButton, true) as Button;
            mEyebrowButton =
                GetChildByID((uint)ControlIDs.EyebrowButton, true) as Button;
            mBeardButton =
                GetChildByID((uint)ControlIDs.BeardButton, true) as Button;
            mBodyHairButton =
                GetChildByID((uint)ControlIDs.BodyHairButton, true) as Button;

            mLongPanel =
                GetChildByID(
                    (uint)ControlIDs.LongPanel, true) as
                    Window;
            mShortPanel =
                GetChildByID(
                    (uint)ControlIDs.ShortPanel, true) as
                    Window;

            mDoneButton.Click += OnDoneButtonClick;
            mHairButton.Click += OnPhysicalNavigationButtonClick;
            mEyebrowButton.Click += OnPhysicalNavigationButtonClick;
            mBeardButton.Click += OnPhysicalNavigationButtonClick;
            mBodyHairButton.Click += OnPhysicalNavigationButtonClick;

            // Hide detail menus for invalid parts
            CASAgeGenderFlags age =
                Responder.Instance.CASModel.Age &
                CASAgeGenderFlags.AgeMask;
            bool isChild =
                age == CASAgeGenderFlags.Toddler ||
                age == CASAgeGenderFlags.Child;

            // Toddlers and children get no beard button.
            if (isChild)
            {
                mBeardButton.Visible = false;
            }

            // Body hair is offered only from teen through elder; every other age hides the button.
            bool hideBodyHair = true;
            switch (age)
            {
                case CASAgeGenderFlags.Teen:
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                case CASAgeGenderFlags.Elder:
                    {
                        hideBodyHair = false;
                    }
                    break;
            }
            if (hideBodyHair)
            {
                mBodyHairButton.Visible = false;
            }
        }

        public float SetHeight(float newHeight)
        {
            // Keeps the long panel's top-left corner and right edge and moves the bottom to top +
            // newHeight; e.g. top at 40 with newHeight 500 puts the bottom at 540. The value
            // returned is newHeight unchanged.
            Vector2 v =
                new Vector2(
                    mLongPanel.Area.BottomRight.x,
                    mLongPanel.Area.TopLeft.y + newHeight);
            mLongPanel.Area = new Rect(mLongPanel.Area.TopLeft, v);

            return newHeight;
        }

        public void SetShortPanelHeight(float height)
        {
            // The area is read, its height changed, and written back through the Area setter.
            Rect r = mShortPanel.Area;
            r.Height = height;
            mShortPanel.Area = r;
        }

        public void SetLongPanelHeight(bool withScrollBars)
        {
            Rect r = mLongPanel.Area;
            r.Height =
                (withScrollBars ?
                kLongPanelHeightWithScrollbars : kLongPanelHeightWithNoScrollbars);
            mLongPanel.Area = r;
        }

        /// <summary>
        /// Shows exactly one of the two panels.
        /// </summary>
        public void SetLongPanel(bool use)
        {
            mLongPanel.Visible = use;
            mShortPanel.Visible = !use;
        }

        private void OnDoneButtonClick(
            WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            // Done leaves the mirror for the Create a Sim summary with no physical state.
            CASController.Singleton.SetCurrentState(
                new CASState(
                    CASTopState.CreateASim,
                    CASMidState.Summary,
                    CASPhysicalState.None,
                    CASClothingState.None));

            eventArgs.Handled = true;
        }

        private void OnPhysicalNavigationButtonClick(
            WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            // A sender ID matched by no case leaves the state at None.
            CASPhysicalState physicalState = CASPhysicalState.None;

            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.HairButton:
                    {
                        physicalState = CASPhysicalState.Hair;
                    }
                    break;
                case ControlIDs.EyebrowButton:
                    {
                        physicalState = CASPhysicalState.Eyebrows;
                    }
                    break;
                case ControlIDs.BeardButton:
                    {
                        physicalState = CASPhysicalState.Beard;
                    }
                    break;
                case ControlIDs.TattoosButton:
                    {
                        physicalState = CASPhysicalState.Tattoos;
                    }
                    break;
                case ControlIDs.BodyHairButton:
                    {
                        physicalState = CASPhysicalState.BodyHair;
                    }
                    break;
            }

            CASController.Singleton.SetCurrentState(
                new CASState(
                    CASTopState.CreateASim,
                    CASMidState.Physical,
                    physicalState,
                    CASClothingState.None));

            // keep camera active to move between mirror controls
            CASController.Singleton.Activate(true);

            eventArgs.Handled = true;
        }

        private void OnFadeFinished(
            WindowBase sender,
            UIHandledEventArgs args)
        {
            // Hidden means the shutdown branch of SetState started a fade-out: report the saved
            // target state, deactivate the controller and defer Unload. Otherwise a fade-in ended
            // and the duration zeroed by a fast Activate is restored.
            if (Visible == false)
            {
                if (UINodeShutdown != null)
                {
                    this.UINodeShutdown(mTargetState);
                }
                CASController.Singleton.Activate(false);
                // Unload this node AFTER all other events have completed
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        public void SetState(CASState state)
        {
            // Cleared first so only a branch that routes to a child sets it again; the summary
            // redirect and the shutdown branch leave it null.
            mActiveNode = null;

            // Enable highlight for last active button (even when this grid is not visible)
            ControlIDs tmp;
            // None and the two summary states change neither the remembered state nor the
            // highlight.
            if (state.mPhysicalState != CASPhysicalState.None &&
                state.mPhysicalState != CASPhysicalState.FacialDetailsSummary &&
                state.mPhysicalState != CASPhysicalState.BasicsSummary)
            {
                sLastPhysicalState = state.mPhysicalState;

                // HairButton is the fallback: Eyes and any state without a case here highlight the
                // hair button. Example: state Eyes is stored in sLastPhysicalState, yet HairButton
                // is selected.
                tmp = ControlIDs.HairButton;
                switch (sLastPhysicalState)
                {
                    case CASPhysicalState.Hair: tmp = ControlIDs.HairButton; break;
                    case CASPhysicalState.Eyebrows: tmp = ControlIDs.EyebrowButton; break;
                    case CASPhysicalState.Beard: tmp = ControlIDs.BeardButton; break;
                    case CASPhysicalState.Tattoos: tmp = ControlIDs.TattoosButton; break;
                    case CASPhysicalState.BodyHair: tmp = ControlIDs.BodyHairButton; break;
                    case CASPhysicalState.Eyes: break;
                }

                Button b = GetChildByID((uint)tmp, true) as Button;
                if (b != null)
                {
                    b.Selected = true;
                }
            }

            switch (state.mPhysicalState)
            {
                case CASPhysicalState.BasicsSummary:
                    {
                        // The full-body camera is set only when the mirror is already the
                        // controller's current node.
                        if (CASController.Singleton.mCurrUINode == this)
                        {
                            CASController.Singleton.SetFullbodyCam(true);
                        }

                        CASPhysicalState targetState = sLastPhysicalState;
                        {
                            // A remembered Beard or BodyHair whose button is hidden for this age
                            // falls back to Hair; e.g. a toddler or child sim with Beard
                            // remembered goes to hair editing.
                            bool targetStateInvalid = false;
                            switch (targetState)
                            {
                                case CASPhysicalState.Beard:
                                    targetStateInvalid = !mBeardButton.Visible;
                                    break;
                                case CASPhysicalState.BodyHair:
                                    targetStateInvalid = !mBodyHairButton.Visible;
                                    break;
                            }

                            if (targetStateInvalid)
                            {
                                targetState = CASPhysicalState.Hair;
                            }
                        }

                        // Instead of showing a summary, the controller is asked for the remembered
                        // physical state.
                        CASController.Singleton.SetCurrentState(
                            new CASState(
                            CASTopState.CreateASim,
                            CASMidState.Physical,
                            targetState,
                            CASClothingState.None));
                    }
                    break;

                case CASPhysicalState.Hair:
                    {
                        // The child is loaded on first use, and SetState is subscribed right after
                        // Load, so each loaded child gets one subscription and its shutdown state
                        // comes back here.
                        if (CASHair.gSingleton == null)
                        {
                            CASHair.Load();
                            CASHair.gSingleton.UINodeShutdown += SetState;
                        }

                        mActiveNode = CASHair.gSingleton;

                        CASHair.gSingleton.SetState(state);
                    }
                    break;
                case CASPhysicalState.Eyebrows:
                    {
                        if (CASEyebrows.gSingleton == null)
                        {
                            CASEyebrows.Load();
                            CASEyebrows.gSingleton.UINodeShutdown += SetState;
                        }

                        mActiveNode = CASEyebrows.gSingleton;

                        CASEyebrows.gSingleton.SetState(state);
                    }
                    break;
                case CASPhysicalState.Beard:
                    {
                        if (CASBeard.gSingleton == null)
                        {
                            CASBeard.Load();
                            CASBeard.gSingleton.UINodeShutdown += SetState;
                        }

                        mActiveNode = CASBeard.gSingleton;

                        CASBeard.gSingleton.SetState(state);
                    }
                    break;
                case CASPhysicalState.BodyHair:
                    {
                        if (CASBodyHair.gSingleton == null)
                        {
                            CASBodyHair.Load();
                            CASBodyHair.gSingleton.UINodeShutdown += SetState;
                        }

                        mActiveNode = CASBodyHair.gSingleton;

                        CASBodyHair.gSingleton.SetState(state);
                    }
                    break;
                default:
                    {
                        // Saved so OnFadeFinished can report it if the shutdown waits for a fade.
                        mTargetState = state;
                        // With no fade effect, or when already hidden, shut down at once: notify,
                        // deactivate the controller and unload. Otherwise hiding starts the
                        // fade-out and OnFadeFinished does the same steps.
                        if (mFadeEffect == null || Visible == false)
                        {
                            if (UINodeShutdown != null)
                            {
                                this.UINodeShutdown(state);
                            }
                            CASController.Singleton.Activate(false);
                            Unload();
                        }
                        else
                        {
                            Visible = false;
                        }
                    }
                    break;
            }
        }

        public void Activate(bool fastTransition)
        {
            // Shows the mirror only if hidden, with the fade zeroed for a fast transition
            // (OnFadeFinished restores it), then activates the child node from the last SetState,
            // if any.
            if (Visible == false)
            {
                if (fastTransition && mFadeEffect != null)
                {
                    mFadeEffect.Duration = 0f;
                }
                Visible = true;
            }

            if (null != mActiveNode)
            {
                mActiveNode.Activate(fastTransition);
            }
        }

        /// <summary>
        /// Raised with the new state when the mirror shuts down, either from SetState directly or
        /// from OnFadeFinished after a fade.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
    }
}
