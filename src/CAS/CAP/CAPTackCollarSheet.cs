/*
 * A Create-a-Pet panel with two navigation buttons that switch between a coat view and an
 * accessory view. It works under a Tack or Collar top state, chosen from the CAS mode, and
 * animates between an expanded layout and a collapsed one. Load builds the layout and sets
 * gSingleton; Init then picks the species panel, wires the buttons, and caches the fade and glide
 * effects with their durations. A button click requests a new CAS state. SetState then loads the
 * matching child panel, makes it mActiveChild and forwards the state to it. Activate runs
 * DoTransition, which uses mTransitionOut, mFading and mGliding to chain the text fade and the
 * panel glide, and the effect-finished handlers continue each sequence.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

using StringTable = Sims3.UI.LocalizedStringService;

namespace Sims3.UI.CAS.CAP
{
    public class CAPTackCollarSheet : Window, ICASUINode
    {
        /// <summary>
        /// When true, a Tack or Collar state makes the sheet visible; SetState resets it to true
        /// each time, so clearing it suppresses showing the sheet only once.
        /// </summary>
        public static bool AutoVisible = true;
        private const int kNumButtons = 2;
        /// <summary>
        /// Opaque white ARGB, used for the text of a focused button.
        /// </summary>
        private const uint kHighlightColor = 0xffffffff;

        private static Layout sTackCollarSheetLayout = null;
        /// <summary>
        /// Set by Load and cleared by Unload; SetState reaches the sheet through this.
        /// </summary>
        internal static CAPTackCollarSheet gSingleton = null;

        private enum ControlIDs : uint
        {
            BackPanel = 0x054CA201,
            InputBlocker = 0x054CA202,
            TextPanel = 0x054CA210,
            Button1Text = 0x054CA211,
            Button2Text = 0x054CA212,
            Button1 = 0x054CA221,
            Button2 = 0x054CA222,
            HorsePanel = 0x054CA320,
            CatPanel = 0x054CA321,
            DogPanel = 0x054CA322
        }

        /// <summary>
        /// Index 0 is Button1, the coat button, and index 1 is Button2, the clothing button;
        /// SetState and SetStateFromID rely on this order.
        /// </summary>
        private Button[] mButtons = new Button[kNumButtons];
        private Text[] mButtonText = new Text[kNumButtons];

        private Window mTextWindow;
        private FadeEffect mFadeEffect;
        private GlideEffect mGlideEffect;
        
        /// <summary>
        /// Durations read from the effects in Init; DoTransition zeroes the live durations for a
        /// fast transition, and OnPanelGlideFinished restores them from these.
        /// </summary>
        private float mFadeTime;
        private float mGlideTime;
        /// <summary>
        /// Color of the first button label at Init, restored to a label when its button loses
        /// focus.
        /// </summary>
        private uint mBaseColor;

        /// <summary>
        /// The selected navigation button, or null in summary; DoTransition chooses the outgoing or
        /// incoming sequence by whether this is null.
        /// </summary>
        private Button mPrevNavigationButton;

        /// <summary>
        /// True on the outgoing sequence: the text fades, then the back panel glides, then the
        /// child panel is activated.
        /// </summary>
        private bool mTransitionOut;
        private bool mFading; 
        private bool mGliding;

        /// <summary>
        /// Shown to swallow clicks while a state change or transition runs, and hidden when the
        /// sequence ends.
        /// </summary>
        private WindowBase mInputBlocker;

        /// <summary>
        /// Child panel for the current mid state; SetState clears it before choosing a new one.
        /// </summary>
        private ICASUINode mActiveChild;
        private CASTopState mTopState;

        /// <summary>
        /// Must run before gSingleton is used; the sheet is the window exported with ID 1 in the
        /// layout.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPTackCollarSheet", 0);
            sTackCollarSheetLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sTackCollarSheetLayout.GetWindowByExportID(1) as CAPTackCollarSheet;
        }

        public CAPTackCollarSheet(uint winHandle) : base(winHandle) { }

        public override void Init()
        {
            // The top state follows the CAS mode, not the species: any mode other than Tack counts
            // as Collar.
            mTopState = (Responder.Instance.CASModel.CASMode == CASMode.Tack) ?
                CASTopState.Tack : CASTopState.Collar;
            #region Panels
            WindowBase panel = null;

            // Horse and cat have their own panels; every other species uses the dog panel.
            switch (Responder.Instance.CASModel.Species)
            {
                case CASAgeGenderFlags.Horse:
                    panel = GetChildByID((uint)ControlIDs.HorsePanel, true);
                    break;
                case CASAgeGenderFlags.Cat:
                    panel = GetChildByID((uint)ControlIDs.CatPanel, true);
                    break;
                default:
                    panel = GetChildByID((uint)ControlIDs.DogPanel, true);
                    break;
            }

            panel.Visible = true;
            #endregion Panels

            #region Navigation
            for (uint i = 0; i < kNumButtons; i++)
            {
                // Button IDs are consecutive from Button1, so i = 0 finds Button1 and i = 1 finds
                // Button2; buttons are searched inside the species panel, labels on the whole
                // sheet.
                mButtons[i] = panel.GetChildByID(0x054CA221 + i, true) as Button;
                mButtons[i].Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
                mButtons[i].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusAcquired);
                mButtons[i].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnNavigationButtonMouseDown);
                mButtons[i].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusLost);
                // The tooltip is moved into Tag and cleared; DoTransition restores it from Tag
                // when the text panel hides, and OnPanelGlideFinished clears it again when the
                // text shows.
                mButtons[i].Tag = mButtons[i].TooltipText;
                mButtons[i].TooltipText = "";

                mButtonText[i] = GetChildByID((uint)(0x054CA211 + i), true) as Text;
            }

            // Only the first label's color is sampled, and focus loss restores either label to it.
            mBaseColor = mButtonText[0].TextColor.ARGB;
            mTextWindow = GetChildByID((uint)ControlIDs.TextPanel, true) as Window;
            mTextWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnTextFadeFinished);
            // Keeps the first FadeEffect found on the text panel, with its duration as the normal
            // fade time; the glide loop below does the same for the back panel.
            foreach (EffectBase effect in mTextWindow.EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            #endregion Navigation

            // Starts hidden so the buttons accept input.
            mInputBlocker = GetChildByID((uint)ControlIDs.InputBlocker, true);
            mInputBlocker.Visible = false;
            #region Glide

            Window backPanel = GetChildByID((uint)ControlIDs.BackPanel, true) as Window;
            backPanel.Visible = true;
            backPanel.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnPanelGlideFinished);
            foreach (EffectBase effect in backPanel.EffectList)
            {
                mGlideEffect = effect as GlideEffect;
                if (mGlideEffect != null)
                {
                    mGlideTime = mGlideEffect.Duration;
                    break;
                }
            }
            #endregion Glide

            // Handles the sheet's own fade-out, which completes the unload path that SetState
            // starts for CCMAdvanced.
            this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
        }

        /// <summary>
        /// While the CAS puck is busy, the press is marked handled.
        /// </summary>
        private void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Clicking the selected button again returns to the summary state with nothing selected.
        /// Clicking another button selects it and requests its state, and only a first selection
        /// from summary also shows the input blocker and calls CASController.Activate(false).
        /// </summary>
        private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                eventArgs.Handled = true;
            }

            Button button = sender as Button;
            if (mPrevNavigationButton != null)
            {
                // The previous button is deselected first, so a repeated click leaves nothing
                // selected.
                mPrevNavigationButton.Selected = false;
            }

            if (button != null)
            {
                if (button == mPrevNavigationButton)
                {
                    mInputBlocker.Visible = true;
                    mPrevNavigationButton = null;
                    CASController.Singleton.SetCurrentState
                    (
                        new CASState(mTopState, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None)
                    );
                }
                else
                {
                    bool firstClick = (mPrevNavigationButton == null);
                    mPrevNavigationButton = button;
                    // The sender's ID is cast to ControlIDs; SetStateFromID acts only on Button1
                    // and Button2.
                    SetStateFromID((ControlIDs)sender.ID);

                    if (firstClick)
                    {
                        this.mInputBlocker.Visible = true;
                        CASController.Singleton.Activate(false);
                    }
                }

                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// On the outgoing sequence, a finished text fade starts the back panel glide; on the
        /// incoming sequence the fade is the last step, so the blocker comes down.
        /// </summary>
        private void OnTextFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            args.Handled = true;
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

        private void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text text = null;
                // Subtracting Button1's ID gives the button index, e.g. Button2 gives 1; as uint,
                // a lower ID wraps to a large value and fails the upper-bound check.
                uint i = sender.ID - 0x054CA221;
                if (0 <= i && i < kNumButtons)
                {
                    text = mButtonText[i];
                }

                if (text != null)
                {
                    text.TextColor = new Color(kHighlightColor);
                    text.Invalidate();
                }
            }
        }

        private void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text text = null;
                uint i = sender.ID - 0x054CA221;
                if (0 <= i && i < kNumButtons)
                {
                    text = mButtonText[i];
                }

                if (text != null)
                {
                    text.TextColor = new Color(mBaseColor);
                    text.Invalidate();
                }
            }
        }

        /// <summary>
        /// On the outgoing sequence the glide is the last animation, so the child activates,
        /// durations are restored and the blocker is hidden. On the incoming sequence the glide
        /// comes first, then the text panel is shown and mFading stays set until
        /// OnTextFadeFinished.
        /// </summary>
        private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
        {
            args.Handled = true;
            mGliding = false;
            if (mTransitionOut)
            {
                // A zero duration marks a fast transition, where Activate already activated the
                // child with true, so it is not activated again here.
                if (mFadeEffect.Duration != 0.0f)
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
                mTextWindow.Visible = true;
                for (int i = 0; i < kNumButtons; i++)
                {
                    mButtons[i].TooltipText = string.Empty;
                }

                mFading = true;
            }
        }

        #region State
        /// <summary>
        /// Button1 requests the coat state and Button2 the clothing state under the current top
        /// state; other IDs request nothing.
        /// </summary>
        private void SetStateFromID(ControlIDs id)
        {
            switch (id)
            {
                case ControlIDs.Button1:
                    CASController.Singleton.SetCurrentState
                    (
                        new CASState(mTopState, CASMidState.Coat, CASPhysicalState.CCMSummary, CASClothingState.None)
                    );
                    break;
                case ControlIDs.Button2:
                    CASController.Singleton.SetCurrentState
                    (
                        new CASState(mTopState, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Summary)
                    );
                    break;
            }
        }

        /// <summary>
        /// Acts only after the sheet itself finished fading out, which SetState starts for
        /// CCMAdvanced by hiding a visible sheet.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible && sender == this)
            {
                CASController.Singleton.Activate(false);

                // This must be in a separate task or we will stall on top of the fade callback function
                Simulator.AddObject(new OneShotFunctionTask(new Function(Unload)));
            }
        }

        /// <summary>
        /// Runs once after the sheet's incoming effect: it unsubscribes itself, then activates the
        /// current child.
        /// </summary>
        private void OnInTransitionFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (sender == this && Visible)
            {
                this.EffectFinished -= OnInTransitionFinished;

                if (mActiveChild != null)
                {
                    mActiveChild.Activate(false);
                }
            }
        }

        /// <summary>
        /// Moves the selection to the given button, or clears it for null; giving the already
        /// selected button changes nothing.
        /// </summary>
        private void ActivateButton(Button newActiveButton)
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
        /// With a button selected, this continues the outgoing sequence from its current step. It
        /// fades the text if still shown, resumes a running glide, or activates the child directly
        /// when neither is pending. With no button selected and the text hidden, it runs the
        /// incoming sequence: it reshows the text if a fade is in progress, or starts the glide
        /// otherwise.
        /// </summary>
        private void DoTransition(bool fastTransition)
        {
            if (mPrevNavigationButton != null)
            {
                mTransitionOut = true;
                // A fast transition or a hidden sheet zeroes both durations while the text is
                // shown, so the animations end at once; OnPanelGlideFinished puts the saved
                // durations back.
                if (fastTransition || !Visible)
                {
                    if (mTextWindow.Visible)
                    {
                        mGlideEffect.Duration = 0.0f;
                        mFadeEffect.Duration = 0.0f;
                    }
                }

                if (mTextWindow.Visible)
                {
                    mFading = true;
                    // OnTextFadeFinished then continues the sequence with the glide.
                    mTextWindow.Visible = false;
                    for (int i = 0; i < kNumButtons; i++)
                    {
                        mButtons[i].TooltipText = mButtons[i].Tag as string;
                    }
                }
                else if (mGliding)
                {
                    mGlideEffect.TriggerEffect(false);
                }
                else if (!mFading && !fastTransition && mActiveChild != null)
                {
                    // Reached when no animation is pending, e.g. when the sheet is already
                    // collapsed and only the child panel changed.
                    mActiveChild.Activate(false);
                }
            }

            // Evaluated after the block above, so only a null selection with the text hidden
            // starts the incoming steps.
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

        /// <summary>
        /// Static so it can run from a queued task; when already unloaded it only clears gSingleton
        /// again.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if (sTackCollarSheetLayout != null)
            {
                sTackCollarSheetLayout.Shutdown();
                sTackCollarSheetLayout.Dispose();
                sTackCollarSheetLayout = null;
            }
        }

        /// <summary>
        /// None and Designer shut down and unload at once; CCMAdvanced fades a visible sheet out,
        /// unloading after the fade, or unloads a hidden one. Tack or Collar shows the sheet and,
        /// by mid state, unloads, returns to summary, or loads the coat or accessory child and
        /// forwards the state. mActiveChild is cleared first in every case.
        /// </summary>
        public void SetState(CASState state)
        {
            mActiveChild = null;
            switch (state.mTopState)
            {
                case CASTopState.None:
                case CASTopState.Designer:
                    {
                        if (state.mTopState == CASTopState.Designer)
                        {
                            Responder.Instance.CASModel.SimsVisible(true);
                            CASPuck.Instance.ShowSkewer(false, false);
                        }

                        // Subscribers receive the new state before the sheet unloads.
                        if (UINodeShutdown != null)
                        {
                            UINodeShutdown(state);
                        }

                        CAPTackCollarSheet.Unload();
                        break;
                    }
                case CASTopState.CCMAdvanced:
                    {
                        Responder.Instance.CASModel.SimsVisible(true);

                        if (UINodeShutdown != null)
                        {
                            UINodeShutdown(state);
                        }

                        if (Visible)
                        {
                            Visible = false;
                        }
                        else
                        {
                            CAPTackCollarSheet.Unload();
                        }
                        break;
                    }
                case CASTopState.Collar:
                case CASTopState.Tack:
                    {
                        Responder.Instance.CASModel.SimsVisible(true);
                        CASPuck.Instance.ShowSkewer(true, false);
                        if (CAPTackCollarSheet.AutoVisible)
                        {
                            CAPTackCollarSheet.gSingleton.Visible = true;
                        }
                        CAPTackCollarSheet.AutoVisible = true;
                        switch (state.mMidState)
                        {
                            case CASMidState.None:
                                {
                                    if (UINodeShutdown != null)
                                    {
                                        UINodeShutdown(state);
                                    }

                                    CAPTackCollarSheet.Unload();
                                    break;
                                }
                            case CASMidState.Summary:
                                {
                                    // In summary the sheet becomes CASController's current UI node
                                    // with the full-body camera, and no button stays selected.
                                    CASController.Singleton.mCurrUINode = this;
                                    CASController.Singleton.SetFullbodyCam(true);
                                    ActivateButton(null);
                                    break;
                                }
                            case CASMidState.Coat:
                                {
                                    ActivateButton(mButtons[0]);
                                    // The child is loaded once and reused; its shutdown event is
                                    // wired back to SetState so a state change inside it reaches
                                    // this sheet.
                                    if (CAPCCMBasic.gSingleton == null)
                                    {
                                        CAPCCMBasic.Load();
                                        CAPCCMBasic.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                                    }

                                    mActiveChild = CAPCCMBasic.gSingleton;
                                    CAPCCMBasic.gSingleton.SetState(state);
                                    break;
                                }
                            case CASMidState.Clothing:
                                {
                                    ActivateButton(mButtons[1]);
                                    if (CAPAccessories.gSingleton == null)
                                    {
                                        CAPAccessories.Load();
                                        CAPAccessories.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
                                    }

                                    mActiveChild = CAPAccessories.gSingleton;
                                    CAPAccessories.gSingleton.SetState(state);
                                    break;
                                }
                        }
                        break;
                    }
                case CASTopState.FBDAdvanced:
                    break;
            }
        }

        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// Runs the transition and activates the child at once when the transition is fast. If the
        /// sheet is hidden, it shows the sheet and waits for OnInTransitionFinished; removing
        /// before adding keeps that handler subscribed at most once.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            DoTransition(fastTransition);

            if (fastTransition && mActiveChild != null)
            {
                mActiveChild.Activate(true);
            }

            if (!Visible)
            {
                Visible = true;
                this.EffectFinished -= OnInTransitionFinished;
                this.EffectFinished += OnInTransitionFinished;
            }
        }
        #endregion State
    }
}
