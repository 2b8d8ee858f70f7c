/*
 * Drives the facial-details step of Create-a-Sim: a window loaded from a UI layout into a static
 * singleton, with tabs that open sub-panels for head and ears, eyes, mouth, nose, jaw, moles,
 * makeup and tattoos. Load builds the singleton and Init wires the tab buttons, which only push a
 * new CASState to CASController. SetState reacts to a state by lazily loading the matching
 * sub-panel, forwarding the state to it and remembering it in mActiveNode, or by shutting this
 * node down. Shutdown either happens at once or is finished in OnFadeFinished once the fade-out
 * ends, and both paths end in Unload. Activate shows the window and passes activation on to the
 * active sub-panel.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
    public class CASFacialDetails : Window, ICASUINode
    {
        /// <summary>
        /// Short panel heights: the grid height is used when SetShortPanelHeight(false) is called,
        /// the sliders height when it is called with true.
        /// </summary>
        private const float kShortPanelGridHeight = 448f;
        private const float kShortPanelSlidersHeight = 545f;
        // Long panel (with scrollbars)
        private const float kLongPanelHeightWithScrollbars = 616f;
        // Long panel (no scrollbars)
        private const float kLongPanelHeightWithNoScrollbars = 595f;

        private Button mDoneButton;

        /// <summary>
        /// Each tab button below is routed to OnPhysicalNavigationButtonClick, which tells them
        /// apart by control ID.
        /// </summary>
        private Button mHeadEarsButton;
        private Button mEyesButton;
        private Button mMouthButton;
        private Button mNoseButton;
        private Button mMolesButton;
        private Button mMakeupButton;
        private Button mMakeupMirrorButton;
        private Button mTattooButton;

        /// <summary>
        /// The plastic-surgery tabs map to the same physical states as their normal counterparts,
        /// so both sets open the same sub-panels.
        /// </summary>
        private Button mHeadEarsPlasticSurgeryButton;
        private Button mEyesPlasticSurgeryButton;
        private Button mMouthPlasticSurgeryButton;
        private Button mNosePlasticSurgeryButton;
        private Button mMolesPlasticSurgeryButton;

        private Window mLongPanel;
        private Window mShortPanel;
        private Window mTattooPanel;

        /// <summary>
        /// Static, so it survives Unload and reload; a FacialDetailsSummary request reopens this
        /// sub-area, starting at HeadAndEars.
        /// </summary>
        public static CASPhysicalState sLastFacialDetailsState = CASPhysicalState.HeadAndEars;

        /// <summary>
        /// The sub-panel currently shown; cleared at the start of every SetState, so Activate
        /// forwards only to a sub-panel chosen by the latest state.
        /// </summary>
        private ICASUINode mActiveNode;
        private static Layout sPhysicalLayout = null;
        /// <summary>
        /// Set by Load and set back to null by Unload; SetState checks the sub-panels' own
        /// singletons the same way to decide whether to load them.
        /// </summary>
        internal static CASFacialDetails gSingleton = null;

        private FadeEffect mFadeEffect;
        /// <summary>
        /// Original fade duration, kept because Activate may set the duration to zero for a fast
        /// transition and OnFadeFinished puts this value back.
        /// </summary>
        private float mFadeTime;
        /// <summary>
        /// State passed to SetState when a fade-out shutdown starts, handed to UINodeShutdown later
        /// in OnFadeFinished.
        /// </summary>
        private CASState mTargetState;
        private GlideEffect mGlideEffect;

        /// <summary>
        /// Must run before gSingleton is used; if the layout's window with export ID 1 is not a
        /// CASFacialDetails, gSingleton stays null.
        /// </summary>
        internal static void Load()
        {
            Sims3.SimIFace.ResourceKey loKey = ResourceKey.CreateUILayoutKey("CASFacialDetails", 0u);
            sPhysicalLayout = UIManager.LoadLayoutAndAddToWindow(loKey, UICategory.CAS);
            gSingleton = sPhysicalLayout.GetWindowByExportID(1) as CASFacialDetails;
        }

        /// <summary>
        /// The singleton is cleared first, then the layout is shut down and disposed, in that
        /// order.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if (sPhysicalLayout != null)
            {
                sPhysicalLayout.Shutdown();
                sPhysicalLayout.Dispose();
                sPhysicalLayout = null;
            }
        }

        public CASFacialDetails(uint winHandle)
            : base(winHandle)
        { }

        /// <summary>
        /// Each loop assigns the cast result on every pass, so if no FadeEffect is in the list
        /// mFadeEffect ends null and SetState takes its immediate shutdown path.
        /// </summary>
        public override void Init()
        {
            foreach (object o in EffectList)
            {
                mFadeEffect = o as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

            // Every control looked up here must exist in the layout, because the Click
            // subscriptions below dereference each field.
            mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;

            mHeadEarsButton = GetChildByID((uint)ControlIDs.HeadEarsButton, true) as Button;
            mEyesButton = GetChildByID((uint)ControlIDs.EyesButton, true) as Button;
            mMouthButton = GetChildByID((uint)ControlIDs.MouthButton, true) as Button;
            mNoseButton = GetChildByID((uint)ControlIDs.NoseButton, true) as Button;
            mMolesButton = GetChildByID((uint)ControlIDs.MolesButton, true) as Button;
            mMakeupButton = GetChildByID((uint)ControlIDs.MakeupButton, true) as Button;
            mMakeupMirrorButton = GetChildByID((uint)ControlIDs.MakeupMirrorButton, true) as Button;
            mTattooButton = GetChildByID((uint)ControlIDs.TattooButton, true) as Button;

            mHeadEarsPlasticSurgeryButton = GetChildByID((uint)ControlIDs.HeadEarsPlasticSurgeryButton, true) as Button;
            mEyesPlasticSurgeryButton = GetChildByID((uint)ControlIDs.EyesPlasticSurgeryButton, true) as Button;
            mMouthPlasticSurgeryButton = GetChildByID((uint)ControlIDs.MouthPlasticSurgeryButton, true) as Button;
            mNosePlasticSurgeryButton = GetChildByID((uint)ControlIDs.NosePlasticSurgeryButton, true) as Button;
            mMolesPlasticSurgeryButton = GetChildByID((uint)ControlIDs.MolesPlasticSurgeryButton, true) as Button;

            // Tattoos are hidden for Child age and younger by comparing the age flag value.
            if (Responder.Instance.CASModel.Age <= CASAgeGenderFlags.Child)
            {
                mTattooButton.Visible = false;
            }

            mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);
            // PlasticSurgeryFace mode disables Done here too, though the existing comment names
            // only tattooing and plastic surgery as the cases to leave by another route.
            if ((Responder.Instance.CASModel.CASMode == CASMode.Tattoo) ||
                (Responder.Instance.CASModel.CASMode == CASMode.PlasticSurgeryFace))
            {
                // you must apply, cancel, or select another tab to leave tattooing and plastic surgery
                mDoneButton.Enabled = false;
            }

            mHeadEarsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mEyesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mMouthButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mNoseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mMolesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mMakeupButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mMakeupMirrorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mTattooButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);

            mHeadEarsPlasticSurgeryButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mEyesPlasticSurgeryButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mMouthPlasticSurgeryButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mNosePlasticSurgeryButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
            mMolesPlasticSurgeryButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);

            // At most one tab group is shown: Full, Mirror or Stylist, or PlasticSurgeryFace; in
            // any other mode, such as Tattoo, all three groups stay hidden.
            WindowBase fullModeTabs = GetChildByID((uint)ControlIDs.FullModeTabs, true);
            WindowBase mirrorModeTabs = GetChildByID((uint)ControlIDs.MirrorModeTabs, true);
            WindowBase plasticSurgeryFaceTabs = GetChildByID((uint)ControlIDs.PlasticSurgeryFaceTabs, true);
            fullModeTabs.Visible = Responder.Instance.CASModel.CASMode == CASMode.Full;
            mirrorModeTabs.Visible = (Responder.Instance.CASModel.CASMode == CASMode.Mirror) || (Responder.Instance.CASModel.CASMode == CASMode.Stylist);
            plasticSurgeryFaceTabs.Visible = (Responder.Instance.CASModel.CASMode == CASMode.PlasticSurgeryFace);

            mLongPanel = GetChildByID((uint)ControlIDs.LongPanel, true) as Window;
            mShortPanel = GetChildByID((uint)ControlIDs.ShortPanel, true) as Window;
            mTattooPanel = GetChildByID((uint)ControlIDs.TattooPanel, true) as Window;

            // Same last-cast loop as for the fade; with no GlideEffect in the list mGlideEffect
            // stays null and Glide cannot be used.
            foreach (object o in EffectList)
            {
                mGlideEffect = o as GlideEffect;
                if (mGlideEffect != null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Maps the CAS mode to a top state: Mirror, Tattoo and Stylist keep their own, while Full
        /// and PlasticSurgeryFace fall back to CreateASim; the target is always the Summary mid
        /// state with no physical or clothing sub-state.
        /// </summary>
        private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASTopState topState = CASTopState.CreateASim;
            if (Responder.Instance.CASModel.CASMode == CASMode.Mirror)
            {
                topState = CASTopState.Mirror;
            }
            else if (Responder.Instance.CASModel.CASMode == CASMode.Tattoo)
            {
                topState = CASTopState.Tattoo;
            }
            else if (Responder.Instance.CASModel.CASMode == CASMode.Stylist)
            {
                topState = CASTopState.Stylist;
            }
            CASController.Singleton.SetCurrentState(new CASState(topState, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Unlike Done, this always uses the CreateASim top state whatever the mode; a sender ID
        /// that matches no case leaves the physical state None.
        /// </summary>
        private void OnPhysicalNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASPhysicalState physicalState = CASPhysicalState.None;
            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.HeadEarsButton:
                case ControlIDs.HeadEarsPlasticSurgeryButton:
                    physicalState = CASPhysicalState.HeadAndEars;
                    break;
                case ControlIDs.EyesButton:
                case ControlIDs.EyesPlasticSurgeryButton:
                    physicalState = CASPhysicalState.Eyes;
                    break;
                case ControlIDs.MouthButton:
                case ControlIDs.MouthPlasticSurgeryButton:
                    physicalState = CASPhysicalState.Mouth;
                    break;
                case ControlIDs.NoseButton:
                case ControlIDs.NosePlasticSurgeryButton:
                    physicalState = CASPhysicalState.Nose;
                    break;
                case ControlIDs.JawButton:
                    physicalState = CASPhysicalState.Jaw;
                    break;
                case ControlIDs.MolesButton:
                case ControlIDs.MolesPlasticSurgeryButton:
                    physicalState = CASPhysicalState.Moles;
                    break;
                case ControlIDs.MakeupButton:
                case ControlIDs.MakeupMirrorButton:
                    physicalState = CASPhysicalState.Makeup;
                    break;
                case ControlIDs.TattooButton:
                    physicalState = CASPhysicalState.Tattoos;
                    break;
            }

            CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim,
                CASMidState.FacialDetails, physicalState, CASClothingState.None));
            // Activates the controller with a fast transition right after the new state is set.
            CASController.Singleton.Activate(true);

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Fires after both fade-in and fade-out; Visible tells them apart, since SetState hides
        /// the window to start a fade-out and Activate shows it to fade in.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }
                // The controller is left active only when the target top state is Dresser.
                if (mTargetState.mTopState != CASTopState.Dresser)
                {
                    CASController.Singleton.Activate(false);
                }
                // Mirror and Stylist modes keep their current camera; every other mode returns to
                // the full-body camera.
                if ((Responder.Instance.CASModel.CASMode != CASMode.Mirror) &&
                    (Responder.Instance.CASModel.CASMode != CASMode.Stylist))
                {
                    CASController.Singleton.SetFullbodyCam(true);
                }

                // Unload is deferred to a one-shot simulator task instead of running inside this
                // event handler of the layout being disposed.
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                // Fade-in finished: restores the duration that a fast-transition Activate may have
                // set to zero.
                mFadeEffect.Duration = mFadeTime;
            }
            args.Handled = true;
        }

        /// <summary>
        /// Keeps the top-left corner and right edge and moves only the bottom; with TopLeft.y at
        /// 100 and newHeight 448 the bottom lands at y 548, and the argument is returned unchanged.
        /// </summary>
        public float SetHeight(float newHeight)
        {
            Vector2 newBottomRight = new Vector2(Area.BottomRight.x, Area.TopLeft.y + newHeight);
            Area = new Rect(Area.TopLeft, newBottomRight);

            return newHeight;
        }

        public void SetLongPanelHeight(bool withScrollBars)
        {
            SetLongPanelHeight(withScrollBars, 0f);
        }

        /// <summary>
        /// With scrollbars and addedHeight 20 the panel becomes 616 + 20 = 636 high; without
        /// scrollbars it becomes 595 + 20 = 615.
        /// </summary>
        public void SetLongPanelHeight(bool withScrollBars, float addedHeight)
        {
            Rect rect = mLongPanel.Area;

            float newHeight = withScrollBars ? kLongPanelHeightWithScrollbars : kLongPanelHeightWithNoScrollbars;
            newHeight += addedHeight;
            rect.Height = newHeight;

            // The height is set on a local rect, so the rect must be written back to Area for the
            // panel to change.
            mLongPanel.Area = rect;
        }

        /// <summary>
        /// One of the long and short panels is shown, never both, and the tattoo panel is always
        /// hidden.
        /// </summary>
        public void SetLongPanel(bool use)
        {
            mLongPanel.Visible = use;
            mShortPanel.Visible = !use;
            mTattooPanel.Visible = false;
        }

        /// <summary>
        /// The reverse of SetLongPanel: only the tattoo panel is shown.
        /// </summary>
        public void SetTattooPanel()
        {
            mLongPanel.Visible = false;
            mShortPanel.Visible = false;
            mTattooPanel.Visible = true;
        }

        public void SetShortPanelHeight(bool showSliders)
        {
            Rect rect = mShortPanel.Area;
            rect.Height = showSliders ? kShortPanelSlidersHeight : kShortPanelGridHeight;
            mShortPanel.Area = rect;
        }

        /// <summary>
        /// Applies the given height as is, with no limits; the bool overload picks one of the two
        /// fixed heights instead.
        /// </summary>
        public void SetShortPanelHeight(float height)
        {
            Rect rect = mShortPanel.Area;
            rect.Height = height;
            mShortPanel.Area = rect;
        }

        /// <summary>
        /// Write-only, and the plastic-surgery tabs are not touched. Done is enabled only when
        /// value is true and the mode is not Tattoo, so unlike Init, PlasticSurgeryFace mode does
        /// not keep Done disabled here.
        /// </summary>
        public bool TabsEnabled
        {
            set
            {
                mHeadEarsButton.Enabled = value;
                mEyesButton.Enabled = value;
                mMouthButton.Enabled = value;
                mNoseButton.Enabled = value;
                mMolesButton.Enabled = value;
                mMakeupButton.Enabled = value;
                mMakeupMirrorButton.Enabled = value;
                mTattooButton.Enabled = value;
                mDoneButton.Enabled =
                    value && !(Responder.Instance.CASModel.CASMode == CASMode.Tattoo);
                // you must apply, cancel, or select another tab to leave tattooing
            }
        }

        /// <summary>
        /// Passes glideOut straight to the glide effect found in Init.
        /// </summary>
        public void Glide(bool glideOut)
        {
            mGlideEffect.TriggerEffect(glideOut);
        }

        public void SetState(CASState state)
        {
            mActiveNode = null;

            // Summaries and the hair-related states do not belong to a facial sub-area, so they
            // neither overwrite the remembered sub-area nor select a tab.
            if (state.mPhysicalState != CASPhysicalState.None
                && state.mPhysicalState != CASPhysicalState.BasicsSummary
                && state.mPhysicalState != CASPhysicalState.FacialDetailsSummary
                && state.mPhysicalState != CASPhysicalState.Hair
                && state.mPhysicalState != CASPhysicalState.Beard
                && state.mPhysicalState != CASPhysicalState.Eyebrows
                && state.mPhysicalState != CASPhysicalState.BodyHair)
            {
                sLastFacialDetailsState = state.mPhysicalState;
                // Starts at HeadEarsButton, so a state with no case below selects the head and
                // ears tab. Makeup always selects the normal makeup button, not the mirror one.
                ControlIDs controlID = ControlIDs.HeadEarsButton;
                switch (sLastFacialDetailsState)
                {
                    case CASPhysicalState.HeadAndEars:
                        controlID = ControlIDs.HeadEarsButton;
                        break;
                    case CASPhysicalState.Eyes:
                        controlID = ControlIDs.EyesButton;
                        break;
                    case CASPhysicalState.Mouth:
                        controlID = ControlIDs.MouthButton;
                        break;
                    case CASPhysicalState.Nose:
                        controlID = ControlIDs.NoseButton;
                        break;
                    case CASPhysicalState.Jaw:
                        controlID = ControlIDs.JawButton;
                        break;
                    case CASPhysicalState.Moles:
                        controlID = ControlIDs.MolesButton;
                        break;
                    case CASPhysicalState.Makeup:
                        controlID = ControlIDs.MakeupButton;
                        break;
                    case CASPhysicalState.Tattoos:
                        controlID = ControlIDs.TattooButton;
                        break;
                }

                // A button missing from the layout is skipped instead of selected.
                Button b = GetChildByID((uint)controlID, true) as Button;
                if (b != (WindowBase)null)
                {
                    b.Selected = true;
                }
            }
            // The character sheet may not be loaded; when it is, face randomizing is hidden while
            // a transformed werewolf is being edited.
            if ((WindowBase)CASCharacterSheet.gSingleton != (WindowBase)null)
            {
                CASCharacterSheet.gSingleton.RandomizeFaceButton.Visible = !Responder.Instance.CASModel.CurrentlyEditingTransformedWerewolf();
            }
            switch (state.mPhysicalState)
            {
                // The summary opens no panel itself: it takes the controller's current UI node and
                // camera and requests the remembered sub-area as a new state.
                case CASPhysicalState.FacialDetailsSummary:
                    CASController.Singleton.mCurrUINode = this;
                    CASController.Singleton.SetFullbodyCam(true);
                    // A remembered Tattoos area falls back to HeadAndEars for Teen and younger, so
                    // the summary never reopens tattoos for those ages.
                    if (sLastFacialDetailsState == CASPhysicalState.Tattoos &&
                        Responder.Instance.CASModel.Age <= CASAgeGenderFlags.Teen)
                    {
                        sLastFacialDetailsState = CASPhysicalState.HeadAndEars;
                    }
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.FacialDetails,
                        sLastFacialDetailsState, CASClothingState.None));
                    break;

                // Each sub-panel case works the same way: load it on first use and hook its
                // shutdown event to this SetState, so the state it leaves with comes back here.
                // Then make it the active node and pass it the state.
                case CASPhysicalState.HeadAndEars:
                    if (CASHeadEars.gSingleton == (WindowBase)null)
                    {
                        CASHeadEars.Load();
                        CASHeadEars.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASHeadEars.gSingleton as ICASUINode;
                    CASHeadEars.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Eyes:
                    if (CASEyes.gSingleton == (WindowBase)null)
                    {
                        CASEyes.Load();
                        CASEyes.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASEyes.gSingleton as ICASUINode;
                    CASEyes.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Mouth:
                    if (CASMouth.gSingleton == (WindowBase)null)
                    {
                        CASMouth.Load();
                        CASMouth.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASMouth.gSingleton as ICASUINode;
                    CASMouth.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Nose:
                    if (CASNose.gSingleton == (WindowBase)null)
                    {
                        CASNose.Load();
                        CASNose.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASNose.gSingleton as ICASUINode;
                    CASNose.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Jaw:
                    if (CASJaw.gSingleton == (WindowBase)null)
                    {
                        CASJaw.Load();
                        CASJaw.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASJaw.gSingleton as ICASUINode;
                    CASJaw.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Moles:
                    if (CASMoles.gSingleton == (WindowBase)null)
                    {
                        CASMoles.Load();
                        CASMoles.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASMoles.gSingleton as ICASUINode;
                    CASMoles.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Makeup:
                    if (CASMakeup.gSingleton == (WindowBase)null)
                    {
                        CASMakeup.Load();
                        CASMakeup.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASMakeup.gSingleton as ICASUINode;
                    CASMakeup.gSingleton.SetState(state);
                    break;

                case CASPhysicalState.Tattoos:
                    if (CASTattoo.gSingleton == (WindowBase)null)
                    {
                        CASTattoo.Load();
                        CASTattoo.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                    }
                    mActiveNode = CASTattoo.gSingleton as ICASUINode;
                    CASTattoo.gSingleton.SetState(state);
                    break;

                // Any state that is not a facial sub-area or the summary (None, BasicsSummary,
                // Hair, Beard, Eyebrows, BodyHair and others) closes this node.
                default:   // shut down this node
                    Audio.StartSound("ui_hardwindow_close");
                    if ((WindowBase)CASCharacterSheet.gSingleton != (WindowBase)null)
                    {
                        Button randomizeFaceButton = CASCharacterSheet.gSingleton.RandomizeFaceButton;
                        randomizeFaceButton.Visible = false;
                    }
                    mTargetState = state;
                    // With no fade effect, or when the window is already hidden, shutdown runs at
                    // once. Unlike the fade path, it always deactivates the controller and sets
                    // the full-body camera. Otherwise hiding starts the fade-out, and
                    // OnFadeFinished finishes the job using mTargetState.
                    if ((mFadeEffect == (EffectBase)null) || !Visible)
                    {
                        if (UINodeShutdown != null)
                        {
                            UINodeShutdown(state);
                        }
                        CASController.Singleton.Activate(false);
                        CASController.Singleton.SetFullbodyCam(true);
                        Unload();
                    }
                    else
                    {
                        Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// The fade duration is zeroed only when the window is hidden and about to show;
        /// OnFadeFinished restores it after the fade-in. The open sound plays on every call, even
        /// if the window was already visible.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (!Visible)
            {
                if (fastTransition && mFadeEffect != (EffectBase)null)
                {
                    mFadeEffect.Duration = 0.0f;
                }
                Visible = true;
            }
            if (mActiveNode != null)
            {
                mActiveNode.Activate(fastTransition);
            }
            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Raised with the state that caused the shutdown; this class hooks SetState to the same
        /// event on each sub-panel it loads.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// Child control IDs in the loaded layout; the navigation handler casts a sender's ID back
        /// to this enum to pick the physical state.
        /// </summary>
        private enum ControlIDs : uint
        {
            // Panels
            FullModeTabs = 4096u,
            MirrorModeTabs = 4097u,
            PlasticSurgeryFaceTabs = 194527376u,
            LongPanel = 98278656u,
            ShortPanel = 98278657u,
            TattooPanel = 98278658u,

            // Buttons
            DoneButton = 98278400u,
            HeadEarsButton = 98278402u,
            EyesButton = 98278404u,
            MouthButton = 98278405u,
            NoseButton = 98278406u,
            CheeksButton = 98278407u,
            JawButton = 98278408u,
            MolesButton = 98278409u,
            MakeupButton = 98278410u,
            MakeupMirrorButton = 98278411u,
            TattooButton = 154118496u,
            HeadEarsPlasticSurgeryButton = 194534624u,
            EyesPlasticSurgeryButton = 194534656u,
            MouthPlasticSurgeryButton = 194534688u,
            NosePlasticSurgeryButton = 194534704u,
            MolesPlasticSurgeryButton = 194534720u,
        }
    }
}
