/*
 * Drives the dresser sheet of Create-a-Sim: a row of up to eight outfit-category buttons over a
 * sliding back panel, a text panel and an input blocker. Load creates the layout and singleton,
 * and Init wires the buttons and hides those that the current sim, tunable and install state rule
 * out. Clicking a button pushes a Dresser/Clothing state through CASController, which calls back
 * into SetState; SetState selects the button and hands the state to the CASDresserClothing child.
 * Activate then runs DoTransition, which fades the text panel and glides the back panel out or in.
 * The fade and glide finish handlers advance that sequence through the shared mFading, mGliding
 * and mTransitionOut flags.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
    public class CASDresserSheet : Window, ICASUINode
    {
        /// <summary>
        /// Init finds each button as Button1 plus its index and each label as Button1Text plus its
        /// index, so both runs must stay consecutive and in the same order as the outfit categories
        /// used in SetStateFromID and SetState.
        /// </summary>
        private enum ControlIDs : uint
        {
            Button1 = 7827456u,
            Button2,
            Button3,
            Button4,
            Button5,
            Button6,
            Button7,
            Button8,
            Button1Text = 7827472u,
            Button2Text,
            Button3Text,
            Button4Text,
            Button5Text,
            Button6Text,
            Button7Text,
            Button8Text,
            TextPanel = 7827488u,
            BackPanelSmall,
            BackPanelBig,
            BackButton,
            /// <summary>
            /// This value is set explicitly, so the back-button ID just above is not followed by it
            /// in sequence.
            /// </summary>
            BackPanelSmallLong = 7827493u,
            BackPanelBigLong,
            InputBlocker = 7831551u
        }


        /// <summary>
        /// Named highlight value for focused labels; OnNavigationFocusAcquired uses the same value
        /// as a literal.
        /// </summary>
        private const uint kHighlightColor = 4294967295u;
        /// <summary>
        /// Size of the button and label arrays; mNumButtons holds how many of them count as in use
        /// after Init.
        /// </summary>
        private const int kNumButtons = 8;
        private const int kBackPanelHeightAdditionForOuterwear = 66;

        /// <summary>
        /// Zero hides the eighth (naked) button in Init; any other value keeps it and lets toddlers
        /// drop it through the toddler branch.
        /// </summary>
        [Tunable, TunableComment("CAS Edit Naked Outfit")]
        public static int kEditNaked;

        /// <summary>
        /// Panel whose visibility marks the summary layout: DoTransition hides it to start the
        /// outward fade and shows it again when gliding back in.
        /// </summary>
        private Window mTextWindow;
        /// <summary>
        /// First FadeEffect on the text panel; a fast transition sets its duration to zero, and
        /// mFadeTime holds the value to restore.
        /// </summary>
        private FadeEffect mFadeEffect;
        /// <summary>
        /// First GlideEffect on the chosen back panel; a fast transition zeroes its duration, and
        /// mGlideTime holds the value to restore.
        /// </summary>
        private GlideEffect mGlideEffect;
        /// <summary>
        /// First GlideEffect on the sheet itself; its x offset is rewritten after each panel glide,
        /// with mMainGlideOffset as the base.
        /// </summary>
        private GlideEffect mMainGlideEffect;

        private float mFadeTime;
        private float mGlideTime;
        private float mMainGlideOffset;
        /// <summary>
        /// Colour read from the first label in Init and restored when a button loses focus.
        /// </summary>
        private uint mBaseColor;

        private Button[] mButtons = new Button[8];
        private Text[] mButtonText = new Text[8];
        /// <summary>
        /// Currently selected category button, or null while the summary is shown; DoTransition
        /// uses null against non-null to choose gliding in or out.
        /// </summary>
        private Button mPrevNavigationButton;

        /// <summary>
        /// True from the time DoTransition starts moving away from the summary until it next glides
        /// back in; the fade and glide handlers read it to choose their next step.
        /// </summary>
        private bool mTransitionOut;

        /// <summary>
        /// mFading and mGliding say whether a text fade or a panel glide is in progress, so
        /// DoTransition can reverse a transition midway instead of starting a new one.
        /// </summary>
        private bool mFading;
        private bool mGliding;
        /// <summary>
        /// Buttons counted as in use; loops over buttons and the focus handlers stop at this count.
        /// </summary>
        private int mNumButtons;
        /// <summary>
        /// Set on a category click and cleared when the clothing grid reports that it is done, so
        /// the input blocker stays up until both the grid and the glide are finished.
        /// </summary>
        private bool mClothingGridIsPopulating;
        private WindowBase mInputBlocker;
        /// <summary>
        /// Child node for the open clothing category; SetState clears it and sets it again only for
        /// a known clothing state.
        /// </summary>
        private ICASUINode mActiveChild;
        /// <summary>
        /// Stylist state saved while the sheet hides, so OnMainGlideFinished can finish the
        /// teardown once the hide glide ends.
        /// </summary>
        private CASState mTargetState;

        private static Layout sLayout;

        internal static CASDresserSheet gSingleton;

        public CASDresserSheet(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Must run before any handler, since every other method relies on the arrays, effects and
        /// blocker found here.
        /// </summary>
        public override void Init()
        {
            for (uint i = 0u; i < 8u; i++)
            {
                mButtons[i] = (GetChildByID(7827456u + i, true) as Button);
                mButtons[i].Click += OnNavigationButtonClick;
                mButtons[i].FocusAcquired += OnNavigationFocusAcquired;
                mButtons[i].MouseDown += OnNavigationButtonMouseDown;
                mButtons[i].FocusLost += OnNavigationFocusLost;
                // The tooltip is kept in Tag and cleared; DoTransition copies it back while the
                // text panel is hidden, and the glide-in path clears it again.
                mButtons[i].Tag = mButtons[i].TooltipText;
                mButtons[i].TooltipText = "";
                mButtonText[i] = (GetChildByID(7827472u + i, true) as Text);
            }
            mBaseColor = mButtonText[0].TextColor.ARGB;

            mTextWindow = (GetChildByID(7827488u, true) as Window);
            mTextWindow.FadeTransitionFinished += OnTextFadeFinished;
            // Only the first FadeEffect is kept; if the list has none, mFadeEffect ends null.
            foreach (object o in mTextWindow.EffectList)
            {
                mFadeEffect = (o as FadeEffect);

                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            mInputBlocker = GetChildByID(7831551u, true);
            mInputBlocker.Visible = false;

            // Static event, so Dispose removes the handler again to release this sheet.
            CASClothingCategory.OnClothingGridFinishedPopulating += OnClothingGridFinishedPopulating;

            // numVisible counts shown buttons for choosing the back panel, while mNumButtons
            // bounds the loops; the two are adjusted separately below.
            mNumButtons = 8;
            int numVisible;

            if (kEditNaked == 0)
            {
                mButtons[7].Visible = false;
                mButtonText[7].Visible = false;
                mNumButtons = 7;
                numVisible = 7;
            }
            else
            {
                numVisible = 8;
            }
            // Example: with kEditNaked at zero and this check failing, both counts drop from 7 to
            // 6 and buttons 6 and 7 are hidden.
            if (!GameUtils.IsInstalled(ProductVersion.EP8))
            {
                mNumButtons--;
                mButtons[6].Visible = false;
                mButtonText[6].Visible = false;
                numVisible--;
            }

            // Uniform editing keeps only the sixth (career) button and moves it into the first
            // button's slot; mNumButtons is left unchanged.
            if (Responder.Instance.CASModel.IsEditingUniform)
            {
                for (int i = 0; i < numVisible; i++)
                {
                    if (i != 5)
                    {
                        mButtons[i].Visible = false;
                        mButtonText[i].Visible = false;
                    }
                    else
                    {
                        mButtons[i].Area = mButtons[0].Area;
                        mButtonText[i].Area = mButtonText[0].Area;
                    }
                }
            }
            else if (Responder.Instance.CASModel.Age == CASAgeGenderFlags.Toddler)
            {
                numVisible -= 3;

                mButtons[3].Visible = false;
                mButtons[4].Visible = false;
                mButtons[5].Visible = false;
                mButtons[7].Visible = false;

                mButtonText[3].Visible = false;
                mButtonText[4].Visible = false;
                mButtonText[5].Visible = false;
                mButtonText[7].Visible = false;

                if (kEditNaked != 0)
                {
                    numVisible--;
                    mNumButtons--;
                }
                mNumButtons -= 3;

                if (mButtons[6].Visible)
                {
                    mButtons[6].Area = mButtons[3].Area;
                    mButtonText[6].Area = mButtonText[3].Area;
                }
            }
            else if ((!Responder.Instance.CASModel.IsEditingUniform && Responder.Instance.HudModel.CurrentOccupation == null) || Responder.Instance.CASModel.Age == CASAgeGenderFlags.Teen)
            {
                // Only counts down when the button was still shown, so an earlier branch that
                // already hid it is not counted twice.
                if (mButtons[5].Visible)
                {
                    numVisible--;
                }
                mButtons[5].Visible = false;
                mButtonText[5].Visible = false;

                if (mButtons[6].Visible)
                {
                    mButtons[6].Area = mButtons[5].Area;
                    mButtonText[6].Area = mButtonText[5].Area;
                }
            }

            // Mannequins also drop the career button, guarded the same way so it is never
            // subtracted twice.
            if (Responder.Instance.CASModel.IsEditingMannequin)
            {
                if (mButtons[5].Visible)
                {
                    numVisible--;
                }
                mButtons[5].Visible = false;
                mButtonText[5].Visible = false;

                if (mButtons[6].Visible)
                {
                    mButtons[6].Area = mButtons[5].Area;
                    mButtonText[6].Area = mButtonText[5].Area;
                }
            }

            // Big panels are chosen for every locale other than "en-us", and the Long variant when
            // more than six buttons show; for example, seven buttons under "en-us" load
            // BackPanelSmallLong.
            if (StringTable.GetLocale() != "en-us")
            {
                loadBackPanel(numVisible > 6 ? ControlIDs.BackPanelBigLong : ControlIDs.BackPanelBig);
            }
            else
            {
                loadBackPanel(numVisible > 6 ? ControlIDs.BackPanelSmallLong : ControlIDs.BackPanelSmall);
            }
        }

        /// <summary>
        /// Shows one back panel and hooks its effects. Init calls it exactly once, after all button
        /// visibility is settled.
        /// </summary>
        private void loadBackPanel(ControlIDs panel)
        {
            Window window = GetChildByID((uint)panel, true) as Window;
            window.Visible = true;
            window.EffectFinished += OnPanelGlideFinished;

            // Only the stylist mode gets a working back button and shows the panel's child with ID
            // 1.
            if (Responder.Instance.CASModel.CASMode == CASMode.Stylist)
            {
                Button button = window.GetChildByID((uint)ControlIDs.BackButton, true) as Button;
                button.Click += OnBackButtonClick;
                Window stylistWindow = window.GetChildByID(1u, false) as Window;
                stylistWindow.Visible = true;
            }

            foreach (object o in window.EffectList)
            {
                mGlideEffect = (o as GlideEffect);

                if (mGlideEffect != null)
                {
                    mGlideTime = mGlideEffect.Duration;
                    break;
                }
            }

            // Searches the sheet's own effects, not the panel's, for the glide whose x offset
            // OnPanelGlideFinished later adjusts.
            foreach (object o in EffectList)
            {
                mMainGlideEffect = (o as GlideEffect);

                if (mMainGlideEffect != null)
                {
                    mMainGlideOffset = mMainGlideEffect.Offset.x;
                    break;
                }
            }

            EffectFinished += OnMainGlideFinished;
        }

        public override void Dispose()
        {
            CASClothingCategory.OnClothingGridFinishedPopulating -= OnClothingGridFinishedPopulating;
            base.Dispose();
        }

        /// <summary>
        /// Completes a stylist exit that SetState deferred: when the sheet's own hide glide ends
        /// and the sheet is no longer visible, it runs the same teardown as the immediate stylist
        /// path.
        /// </summary>
        private void OnMainGlideFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            // EffectFinished can be raised for other windows as well, so only events whose source
            // is this sheet are acted on.
            if (this == eventArgs.SourceWindow && Responder.Instance.CASModel.CASMode == CASMode.Stylist && mTargetState.mTopState != CASTopState.None)
            {
                if (!Visible)
                {
                    Responder.Instance.CASModel.SimsVisible(true);
                    CASPuck.Instance.ShowSkewer(false, false);

                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(mTargetState);
                    }

                    // Unload clears the static singleton and disposes the layout, so no members
                    // should be used after this call.
                    Unload();
                    CASController.Singleton.Activate(false);
                }
            }
        }

        private void OnBackButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (Responder.Instance.CASModel.CASMode == CASMode.Stylist)
            {
                CASController.Singleton.SetCurrentState(new CASState(CASTopState.Stylist, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
            }
        }

        /// <summary>
        /// Marking the press handled while the puck is busy consumes it before a click can follow.
        /// </summary>
        private void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// A second click on the selected button returns to the summary, and a click on another
        /// button opens that category; both paths show the input blocker until the transition and
        /// grid work are done.
        /// </summary>
        private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                return;
            }
            Button button = (sender as Button);

            if (mPrevNavigationButton != null)
            {
                // The old selection is cleared here; the new one is set later through SetState and
                // ActivateButton.
                mPrevNavigationButton.Selected = false;
            }

            if (button != null)
            {
                mInputBlocker.Visible = true;
                if (button == mPrevNavigationButton)
                {
                    mPrevNavigationButton = null;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
                }
                else
                {
                    mClothingGridIsPopulating = true;
                    // Only the first selection from the summary starts the sheet transition;
                    // switching between categories leaves the panel where it is.
                    bool wasUnselected = mPrevNavigationButton == null;
                    mPrevNavigationButton = button;
                    SetStateFromID((ControlIDs)sender.ID);
                    if (wasUnselected)
                    {
                        CASController.Singleton.Activate(false);
                    }
                }
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Second step of leaving the summary: once the text fade ends, the panel glide is played
        /// (TriggerEffect with false); outside a transition out, only the blocker is hidden.
        /// </summary>
        private void OnTextFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mFading = false;
            if (mTransitionOut)
            {
                mGliding = true;
                mGlideEffect.TriggerEffect(false);
                return;
            }
            SetDelayedInputBlockerHide();
        }

        /// <summary>
        /// Highlights the label of the focused button. The unsigned subtraction maps Button3 to
        /// index 2, and an ID below Button1 wraps to a large value that fails the range check.
        /// </summary>
        private void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text buttonText = null;
                uint buttonIndex = sender.ID - 7827456u;

                // Indices at or above mNumButtons get no label change.
                if (buttonIndex <= 8u && buttonIndex < mNumButtons)
                {
                    buttonText = mButtonText[buttonIndex];
                }

                if (buttonText != null)
                {
                    buttonText.TextColor = new Color(4294967295u);
                    buttonText.Invalidate();
                }
            }
        }

        /// <summary>
        /// Restores the colour read in Init, using the same index mapping and bounds as the focus
        /// handler above.
        /// </summary>
        private void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text buttonText = null;
                uint buttonIndex = sender.ID - 7827456u;

                if (buttonIndex <= 8u && buttonIndex < mNumButtons)
                {
                    buttonText = mButtonText[buttonIndex];
                }

                if (buttonText != null)
                {
                    buttonText.TextColor = new Color(mBaseColor);
                    buttonText.Invalidate();
                }
            }
        }

        /// <summary>
        /// Final step of either direction of the panel glide. Effects that finish on buttons raise
        /// this event as well and are skipped.
        /// </summary>
        private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (args.SourceWindow is Button)
            {
                return;
            }
            mGliding = false;

            if (mTransitionOut)
            {
                // A zero fade duration means DoTransition took the fast path, where Activate
                // starts the child itself, so the child is only started here on the slow path.
                if (mFadeEffect.Duration != 0f)
                {
                    mActiveChild.Activate(false);
                }
                // Restores durations that a fast transition may have zeroed, so the next
                // transition runs at full speed.
                mFadeEffect.Duration = mFadeTime;
                mGlideEffect.Duration = mGlideTime;
                // Example: with a base offset of 100 and a panel glide offset of 40, the sheet's
                // glide offset becomes 60; the glide-in path below sets it back to 100.
                mMainGlideEffect.Offset = new Vector2(mMainGlideOffset - mGlideEffect.Offset.x, mMainGlideEffect.Offset.y);
                Visible = true;

                // If the grid is still filling, OnClothingGridFinishedPopulating hides the blocker
                // instead.
                if (!mClothingGridIsPopulating)
                {
                    SetDelayedInputBlockerHide();
                }
            }
            else
            {
                // Glide back in is finished: the summary text returns and mFading is set, as the
                // fade-in now under way is expected to clear it in OnTextFadeFinished.
                mTextWindow.Visible = true;
                for (int i = 0; i < mNumButtons; i++)
                {
                    mButtons[i].TooltipText = string.Empty;
                }
                mFading = true;
                mMainGlideEffect.Offset = new Vector2(mMainGlideOffset, mMainGlideEffect.Offset.y);
            }
        }

        /// <summary>
        /// Whichever of this and the glide handler finishes last hides the input blocker.
        /// </summary>
        private void OnClothingGridFinishedPopulating()
        {
            mClothingGridIsPopulating = false;
            if (!mGliding)
            {
                SetDelayedInputBlockerHide();
            }
        }

        /// <summary>
        /// Maps a category button ID to its outfit category and asks the controller for the
        /// matching Dresser/Clothing state; any other ID does nothing.
        /// </summary>
        private void SetStateFromID(ControlIDs id)
        {
            ControlIDs controlIDs = id;
            switch (controlIDs)
            {
                case ControlIDs.Button1:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Everyday));
                    return;
                case ControlIDs.Button2:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Formalwear;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Formal));
                    return;
                case ControlIDs.Button3:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Sleepwear;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Sleepwear));
                    return;
                case ControlIDs.Button4:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Athletic;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Exercise));
                    return;
                case ControlIDs.Button5:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Swimwear;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Swimwear));
                    return;
                case ControlIDs.Button6:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Career;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Career));
                    return;
                case ControlIDs.Button7:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Outerwear;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Outerwear));
                    return;
                case ControlIDs.Button8:
                    Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Naked;
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Naked));
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Hides the input blocker about 500 ms later from a one-shot simulator task, calling
        /// Simulator.Sleep(0) on each pass of the wait so the delay runs in that task and not in
        /// the caller.
        /// </summary>
        private void SetDelayedInputBlockerHide()
        {
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(delegate
            {
                Sims3.SimIFace.StopWatch stopWatch = Sims3.SimIFace.StopWatch.Create(Sims3.SimIFace.StopWatch.TickStyles.Milliseconds);
                stopWatch.Start();
                while (stopWatch.GetElapsedTime() < 500u)
                {
                    Sims3.SimIFace.Simulator.Sleep(0u);
                }
                mInputBlocker.Visible = false;
            }));
        }

        /// <summary>
        /// Moves the Selected flag from the old button to the new one; passing null deselects all,
        /// and passing the current button changes nothing.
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
        /// Runs one step of the sheet's two-way transition. With a button selected it moves away
        /// from the summary: it fades the text, reverses a glide still running, or directly starts
        /// the child once both are done. With no selection and the text hidden it moves back: it
        /// reverses a fade still under way, or else plays the panel glide.
        /// </summary>
        private void DoTransition(bool fastTransition)
        {
            if (mPrevNavigationButton != null)
            {
                mTransitionOut = true;
                // A fast transition zeroes both durations so the fade and glide that follow finish
                // at once.
                if (fastTransition && mTextWindow.Visible)
                {
                    mGlideEffect.Duration = 0f;
                    mFadeEffect.Duration = 0f;
                }
                if (mTextWindow.Visible)
                {
                    mFading = true;
                    mTextWindow.Visible = false;
                    // While the labels are hidden, the original tooltips saved in Tag are shown
                    // instead.
                    for (int i = 0; i < mNumButtons; i++)
                    {
                        mButtons[i].TooltipText = (mButtons[i].Tag as string);
                    }
                }
                else
                {
                    if (mGliding)
                    {
                        mGlideEffect.TriggerEffect(false);
                    }
                    else if (!mFading && !fastTransition && mActiveChild != null)
                    {
                        // Nothing is left to animate, so the child is started here on the slow
                        // path.
                        mActiveChild.Activate(false);
                    }
                }
            }
            if (mPrevNavigationButton == null && !mTextWindow.Visible)
            {
                mTransitionOut = false;
                // A fade that is still running is turned back by showing the text again, and no
                // glide is started.
                if (mFading)
                {
                    mTextWindow.Visible = true;
                    for (int i = 0; i < mNumButtons; i++)
                    {
                        mButtons[i].TooltipText = string.Empty;
                    }
                    return;
                }
                mGliding = true;
                mGlideEffect.TriggerEffect(true);
            }
        }

        /// <summary>
        /// Entry point the controller and the clothing child call for each state change; it decides
        /// whether the sheet stays, hands off to the clothing child, or shuts down.
        /// </summary>
        public void SetState(CASState state)
        {
            // Cleared first, so only a known clothing state below leaves a child for Activate and
            // DoTransition.
            mActiveChild = null;

            switch (state.mTopState)
            {
                case CASTopState.None:
                case CASTopState.Designer:
                    Responder.Instance.CASModel.SimsVisible(true);
                    CASPuck.Instance.ShowSkewer(false, false);
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    Unload();
                    break;
                // If already hidden the stylist teardown runs now; otherwise the target is saved
                // and hiding the sheet leaves the rest to OnMainGlideFinished.
                case CASTopState.Stylist:
                    if (!Visible)
                    {
                        Responder.Instance.CASModel.SimsVisible(true);
                        CASPuck.Instance.ShowSkewer(false, false);

                        if (UINodeShutdown != null)
                        {
                            UINodeShutdown(state);
                        }

                        Unload();
                        CASController.Singleton.Activate(false);
                    }
                    else
                    {
                        mTargetState = state;
                        Visible = false;
                    }
                    break;
                case CASTopState.Dresser:
                    Responder.Instance.CASModel.SimsVisible(true);
                    CASPuck.Instance.ShowSkewer(true, false);
                    // Uses the static singleton instead of this instance, so the sheet shown is
                    // the one Load created.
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
                            // Becoming the controller's current node again, with no button
                            // selected, sets up DoTransition to glide back to the summary.
                            CASController.Singleton.mCurrUINode = this;
                            CASController.Singleton.SetTopCam(false);
                            ActivateButton(null);
                            break;
                        case CASMidState.Clothing:
                            int buttonIndex = -1;

                            switch (state.mClothingState)
                            {
                                case CASClothingState.Outerwear:
                                    buttonIndex = 6;
                                    break;
                                case CASClothingState.Everyday:
                                    buttonIndex = 0;
                                    break;
                                case CASClothingState.Formal:
                                    buttonIndex = 1;
                                    break;
                                case CASClothingState.Sleepwear:
                                    buttonIndex = 2;
                                    break;
                                case CASClothingState.Exercise:
                                    buttonIndex = 3;
                                    break;
                                case CASClothingState.Swimwear:
                                    buttonIndex = 4;
                                    break;
                                case CASClothingState.Career:
                                    buttonIndex = 5;
                                    break;
                                case CASClothingState.Naked:
                                    buttonIndex = 7;
                                    break;
                                default:
                                    // An unmatched clothing state asks the controller again with
                                    // the state for the current outfit category; buttonIndex stays
                                    // -1, so this call does nothing else.
                                    CASClothingState state2 = CASClothing.CASClothingStateFromOutfitCategory(Responder.Instance.CASModel.OutfitCategory);
                                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, state2));
                                    break;
                            }

                            if (buttonIndex != -1)
                            {
                                ActivateButton(mButtons[buttonIndex]);
                                // The clothing child is loaded the first time it is needed, and
                                // its shutdown callback routes back into this SetState.
                                if (CASDresserClothing.gSingleton == null)
                                {
                                    CASDresserClothing.Load();
                                    CASDresserClothing.gSingleton.UINodeShutdown += SetState;
                                }
                                mActiveChild = CASDresserClothing.gSingleton;
                                CASDresserClothing.gSingleton.SetState(state);
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// DoTransition runs first; on a fast transition the child is started here, since
        /// OnPanelGlideFinished only starts it when the fade duration is not zero.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            DoTransition(fastTransition);
            if (fastTransition && mActiveChild != null)
            {
                mActiveChild.Activate(true);
            }
            Visible = true;
        }

        /// <summary>
        /// Clears the singleton before shutting down the layout, so UpdateCategory and other
        /// singleton checks see null from here on.
        /// </summary>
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

        /// <summary>
        /// Loads the sheet's UI layout into the CAS window category and takes the window with
        /// export ID 1 as the singleton; Init must have run on it before its handlers fire.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASDresserSheet", 0u);
            sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
            gSingleton = (sLayout.GetWindowByExportID(1) as CASDresserSheet);
        }

        /// <summary>
        /// Moves the highlighted button to match an outfit category without changing the CAS state;
        /// categories with no button map to index 0, and nothing happens while the sheet is not
        /// loaded.
        /// </summary>
        public static void UpdateCategory(OutfitCategories category)
        {
            if (gSingleton != null)
            {
                int buttonIndex = 0;

                switch (category)
                {
                    case OutfitCategories.Naked:
                        buttonIndex = 7;
                        break;
                    case OutfitCategories.Everyday:
                        buttonIndex = 0;
                        break;
                    case OutfitCategories.Formalwear:
                        buttonIndex = 1;
                        break;
                    case OutfitCategories.Sleepwear:
                        buttonIndex = 2;
                        break;
                    case OutfitCategories.Athletic:
                        buttonIndex = 3;
                        break;
                    case OutfitCategories.Swimwear:
                        buttonIndex = 4;
                        break;
                    case OutfitCategories.Career:
                        buttonIndex = 5;
                        break;
                    case OutfitCategories.Outerwear:
                        buttonIndex = 6;
                        break;
                }
                gSingleton.ActivateButton(gSingleton.mButtons[buttonIndex]);
            }
        }

        /// <summary>
        /// Raised with the new state just before the sheet unloads; CASController or the parent
        /// uses it to learn that this node is gone.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
    }
}
