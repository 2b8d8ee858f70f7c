/*
 * Runs a Create-a-Sim navigation sheet. The sheet has a row of navigation buttons with matching
 * captions, a text panel that fades, a back panel that glides, and an optional secondary button
 * that stands in for the first button depending on the sim's gender. Init finds the controls by
 * the ID ranges from the overridable properties, caches both effect durations, and subscribes to
 * controller and model events, which Dispose removes. A button click records the selected button
 * and passes its ID to SetStateFromID; clicking it again returns to the summary state.
 * DoTransition chains text fade, panel glide and child activation through the effect-finished
 * handlers, using mTransitionOut, mFading and mGliding as shared state.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public class CASSheetWindow : Window
    {
        private enum ControlIDs : uint
        {
            TextPanel = 0X777020,
            BackPanel = 0X777021,
            RandomizeButton = 0X7770B2,
            RandomizeFaceButton = 0X7770B4,
            TempDesignButton = 0X7770B3
        }

        #region Members

        private const uint kHighlightColor = 0xffffffff;

        public static bool AutoVisible = true;

        /// <summary>
        /// Optional alternate for mButtons[0]. Exactly one of the pair is visible, chosen by
        /// gender, and both mirror each other's Selected state so the pair behaves as one button.
        /// </summary>
        protected Button mSecondaryButton;

        private Window mTextWindow;
        /// <summary>
        /// First FadeEffect and first GlideEffect found on the text and back panels. DoTransition
        /// can zero their durations; the saved mFadeTime and mGlideTime restore them afterwards.
        /// </summary>
        private FadeEffect mFadeEffect;
        private GlideEffect mGlideEffect;
        private float mFadeTime;
        private float mGlideTime;
        private uint mBaseColor;
        /// <summary>
        /// Compared against incoming ages so voice settings are reset only on a real age change,
        /// not on a gender-only change.
        /// </summary>
        private CASAgeGenderFlags mCurrentAge;
        /// <summary>
        /// Currently selected navigation button, or null when none is selected. Null means the
        /// sheet should show its text panel; non-null means it should transition out.
        /// </summary>
        protected Button mPrevNavigationButton;
        /// <summary>
        /// Direction of the running transition: true while moving out towards the active child,
        /// false while moving back in. The effect-finished handlers branch on it.
        /// </summary>
        private bool mTransitionOut;
        /// <summary>
        /// mFading is true while the text panel's fade is running; mGliding is true while the back
        /// panel's glide is running.
        /// </summary>
        private bool mFading;
        private bool mGliding;

        internal ICASUINode mActiveChild;

        /// <summary>
        /// One entry per ID from ButtonStart to ButtonEnd. Entries may be null when a child is
        /// missing or is not a Button, so loops over it check for null.
        /// </summary>
        protected List<Button> mButtons = new List<Button>();
        /// <summary>
        /// Indexed in parallel with the button IDs: the caption for button ID n is at n minus
        /// ButtonStart.
        /// </summary>
        private List<Text> mCaptions = new List<Text>();
        /// <summary>
        /// Every notification shown here is kept so Dispose can close it with the window.
        /// </summary>
        private List<StyledNotification> mNotifications = new List<StyledNotification>();
        /// <summary>
        /// Cleared after the user deselects a button and set again when the text fade or panel
        /// glide finishes. While it is false, navigation presses, clicks and focus highlights are
        /// ignored.
        /// </summary>
        private bool mEnableInput = true;

        public bool UnloadOnHide = true;

        public bool EnableInput
        {
            get
            {
                return mEnableInput;
            }
            set
            {
                mEnableInput = value;
            }
        }
        #endregion

        #region Construction / Destruction

        public CASSheetWindow(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Requires the text panel, the back panel and the first caption to exist, because each is
        /// dereferenced without a null check.
        /// </summary>
        public override void Init()
        {
            // The loop is inclusive. With the base values of 0, each range covers only the single
            // ID 0.
            for (uint i = ButtonStart; i <= ButtonEnd; ++i)
            {
                Button button = GetChildByID(i, true) as Button;
                InitButton(button);
                mButtons.Add(button);
            }

            mSecondaryButton = GetChildByID(SecondaryButton, true) as Button;
            if (mSecondaryButton != null)
            {
                InitButton(mSecondaryButton);
            }

            for (uint i = CaptionStart; i <= CaptionEnd; ++i)
            {
                mCaptions.Add(GetChildByID(i, true) as Text);
            }
            // The first caption's colour becomes the colour restored on focus loss for every
            // caption.
            mBaseColor = mCaptions[0].TextColor.ARGB;

            mTextWindow = GetChildByID((uint)ControlIDs.TextPanel, true) as Window;
            mTextWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnTextFadeFinished);
            // Only the first FadeEffect counts. If there is none, mFadeEffect stays null and the
            // transition code would fail on it.
            foreach (EffectBase effect in mTextWindow.EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            Window backPanel = GetChildByID((uint)ControlIDs.BackPanel, true) as Window;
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

            // Each subscription here is mirrored in Dispose. Removing a freshly built delegate
            // works because delegates compare equal by target and method.
            CASController controller = CASController.Singleton;
            controller.OnSimFirstNameChanged += new SimNameChanged(OnSimNameChanged);
            controller.OnSimLastNameChanged += new SimNameChanged(OnSimNameChanged);

            ICASModel casModel = Responder.Instance.CASModel;
            casModel.OnSimDeleted += new SimDeletedDelegate(OnSimDeleted);
            casModel.OnSimLoaded += new SimLoadedDelegate(OnSimLoaded);
            casModel.OnSimPreviewChange += new SimPreviewChangeDelegate(OnSimPreviewChange);
            // Households gaining a sim and sim replacement reuse the preview handler, so button
            // visibility and the cached age are refreshed in every case.
            casModel.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(OnSimPreviewChange);
            casModel.OnSimReplaced += new SimReplacedDelegate(OnSimPreviewChange);
            casModel.OnSimAgeGenderChanged += new SimAgeGenderChanged(OnSimAgeGenderChange);
            casModel.TraitsValidatedOnAgeChange += new ValidateTraitsOnAgeChangeDelegate(OnTraitsValidatedOnAgeChange);
            mCurrentAge = casModel.Age;

            CASAgeGenderFlags gender = casModel.Gender;
            // With a secondary button, gender picks which of the two is shown: male shows button 0
            // and female shows the secondary one. Without it, button 0 is always shown.
            if (mSecondaryButton != null)
            {
                mButtons[0].Visible = gender == CASAgeGenderFlags.Male;
                mSecondaryButton.Visible = gender == CASAgeGenderFlags.Female;
            }
            else
            {
                mButtons[0].Visible = true;
            }

            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
        }

        protected void InitButton(Button button)
        {
            if (button != null)
            {
                button.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnNavigationButtonMouseDown);
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
                button.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusAcquired);
                button.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnNavigationFocusLost);
                // The real tooltip is stashed in Tag and cleared. DoTransition restores it from
                // Tag when the text panel hides, and it is cleared again when the panel is shown.
                button.Tag = button.TooltipText;
                button.TooltipText = "";
            }
        }

        public override void Dispose()
        {
            // Closed before the event subscriptions are removed, so no notification from this
            // sheet outlives it.
            foreach (StyledNotification styleNotif in mNotifications)
            {
                styleNotif.CloseNow();
            }

            CASController controller = CASController.Singleton;
            controller.OnSimFirstNameChanged -= new SimNameChanged(OnSimNameChanged);
            controller.OnSimLastNameChanged -= new SimNameChanged(OnSimNameChanged);

            ICASModel casModel = Responder.Instance.CASModel;
            casModel.OnSimDeleted -= new SimDeletedDelegate(OnSimDeleted);
            casModel.OnSimLoaded -= new SimLoadedDelegate(OnSimLoaded);
            casModel.OnSimPreviewChange -= new SimPreviewChangeDelegate(OnSimPreviewChange);
            casModel.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(OnSimPreviewChange);
            casModel.OnSimReplaced -= new SimReplacedDelegate(OnSimPreviewChange);
            casModel.OnSimAgeGenderChanged -= new SimAgeGenderChanged(OnSimAgeGenderChange);
            casModel.TraitsValidatedOnAgeChange -= new ValidateTraitsOnAgeChangeDelegate(OnTraitsValidatedOnAgeChange);

            FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
            base.Dispose();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Marking the press handled while input is off or the puck is busy stops the button from
        /// reacting to the press.
        /// </summary>
        private void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            if (!mEnableInput || CASPuck.gSingleton.AttemptingToAdd || CASPuck.gSingleton.UiBusy)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the selection pair consistent. The previous button is deselected first; a click on
        /// the secondary button is redirected to mButtons[0] after mirroring its Selected state.
        /// </summary>
        protected void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mEnableInput || CASPuck.gSingleton.AttemptingToAdd || CASPuck.gSingleton.UiBusy)
            {
                return;
            }

            Button button = sender as Button;
            // When the previous selection was button 0, its gender twin is deselected too, since
            // the two share one selection.
            if (mPrevNavigationButton != null)
            {
                mPrevNavigationButton.Selected = false;
                if (mPrevNavigationButton == mButtons[0] && mSecondaryButton != null)
                {
                    mSecondaryButton.Selected = false;
                }
            }

            if (button == mButtons[0])
            {
                if (mSecondaryButton != null)
                {
                    mSecondaryButton.Selected = button.Selected;
                }
            }
            else if (button == mSecondaryButton && mSecondaryButton != null)
            {
                mButtons[0].Selected = button.Selected;
                button = mButtons[0];
            }

            if (button != null)
            {
                // A second click on the selected button clears the selection and blocks input
                // until a transition handler re-enables it. It then returns the controller to the
                // summary state of this sheet's TopState.
                if (button == mPrevNavigationButton)
                {
                    mPrevNavigationButton = null;
                    mEnableInput = false;
                    CASController.Singleton.SetCurrentState(new CASState(TopState, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
                }
                else
                {
                    // True only when nothing was selected before, meaning this click opens the
                    // first section from the sheet's text view.
                    bool fadingInText = (mPrevNavigationButton == null);
                    mPrevNavigationButton = button;
                    // sender.ID is passed rather than the redirected button, so a click on the
                    // secondary button reports the secondary button's own ID.
                    SetStateFromID(sender.ID);
                    if (fadingInText)
                    {
                        CASController.Singleton.Activate(false);
                    }
                }
                eventArgs.Handled = true;
            }

        }

        /// <summary>
        /// End of a text fade. Going out, it starts the reverse glide of the back panel; coming in,
        /// the sequence is complete and input is turned back on.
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
                mEnableInput = true;
            }
        }

        /// <summary>
        /// Highlights the caption of the focused button when focus arrives on the button itself.
        /// The secondary button maps to caption 0 via mButtons[0].
        /// </summary>
        private void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (!mEnableInput || CASPuck.gSingleton.AttemptingToAdd || CASPuck.gSingleton.UiBusy)
            {
                eventArgs.Handled = true;
                return;
            }

            if (eventArgs.FocusChangeWindow == sender)
            {
                Text caption = null;
                if (sender == mSecondaryButton)
                {
                    sender = mButtons[0];
                }
                // For example, with ButtonStart at 0x100 a button with ID 0x102 gives offset 2,
                // which selects the third caption.
                int offset = (int)(sender.ID - ButtonStart);
                caption = mCaptions[offset];
                if (caption != null)
                {
                    caption.TextColor = new Color(kHighlightColor);
                    caption.Invalidate();
                }
            }
        }

        /// <summary>
        /// Mirror of the focus-acquired handler that restores mBaseColor. It runs even while input
        /// is disabled, so a highlight never stays stuck.
        /// </summary>
        private void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text caption = null;
                if (sender == mSecondaryButton)
                {
                    sender = mButtons[0];
                }
                int offset = (int)(sender.ID - ButtonStart);
                caption = mCaptions[offset];
                if (caption != null)
                {
                    caption.TextColor = new Color(mBaseColor);
                    caption.Invalidate();
                }
            }
        }

        /// <summary>
        /// The base sheet defines no controls. A working sheet overrides these ranges to its own ID
        /// values, and each caption range must line up with its button range.
        /// </summary>
        protected virtual uint ButtonStart
        {
            get
            {
                return 0;
            }
        }

        protected virtual uint ButtonEnd
        {
            get
            {
                return 0;
            }
        }

        protected virtual uint CaptionStart
        {
            get
            {
                return 0;
            }
        }

        protected virtual uint CaptionEnd
        {
            get
            {
                return 0;
            }
        }

        protected virtual uint SecondaryButton
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// State passed to the controller when a selected button is clicked again to return to the
        /// summary.
        /// </summary>
        protected virtual CASTopState TopState
        {
            get { return CASTopState.CreateASim; }
        }

        /// <summary>
        /// Called from OnFadeFinished through a one-shot simulator task once the hidden sheet
        /// should release its resources.
        /// </summary>
        protected virtual void InternalUnload()
        {
        }

        /// <summary>
        /// Receives the ID of the clicked control so an overriding sheet can switch the controller
        /// to the matching state.
        /// </summary>
        protected virtual void SetStateFromID(uint id)
        {
        }

        /// <summary>
        /// End of a panel glide. Going out, it hands off to the active child and restores the
        /// cached durations; coming in, it shows the text panel, clears tooltips, marks the text
        /// fade as running and enables input.
        /// </summary>
        private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
        {
            args.Handled = true;

            mGliding = false;

            if (mTransitionOut)
            {
                if (mActiveChild != null)
                {
                    // A zero fade duration means a fast transition was requested, and the child is
                    // not activated from here in that case.
                    if (mFadeEffect.Duration != 0)
                    {
                        mActiveChild.Activate(false);
                    }

                    mFadeEffect.Duration = mFadeTime;
                    mGlideEffect.Duration = mGlideTime;
                    Visible = true;
                }
            }
            else
            {
                // Showing the text panel starts its fade-in. OnTextFadeFinished then sees
                // mTransitionOut false and finishes the sequence.
                mTextWindow.Visible = true;

                foreach (Button button in mButtons)
                {
                    if (button != null)
                    {
                        button.TooltipText = string.Empty;
                    }
                }

                if (mSecondaryButton != null)
                {
                    mSecondaryButton.TooltipText = string.Empty;
                }
                mFading = true;
                mEnableInput = true;
            }
        }

        /// <summary>
        /// Loaded and deleted sims both funnel into UpdateButtonInfo, which re-reads the current
        /// sim from the model.
        /// </summary>
        private void OnSimDeleted(int newSimIndex)
        {
            UpdateButtonInfo();
        }

        private void OnSimLoaded(ResourceKey key)
        {
            UpdateButtonInfo();
        }

        /// <summary>
        /// Re-reads gender and age from the model rather than using the index, so the visible
        /// button and cached age always follow the previewed sim.
        /// </summary>
        protected virtual void OnSimPreviewChange(int index)
        {
            if (mSecondaryButton != null)
            {
                CASAgeGenderFlags gender = Responder.Instance.CASModel.Gender;
                mButtons[0].Visible = gender == CASAgeGenderFlags.Male;
                mSecondaryButton.Visible = gender == CASAgeGenderFlags.Female;
            }

            mCurrentAge = Responder.Instance.CASModel.Age;
        }

        private void OnSimNameChanged(string firstName, string lastName, CASAgeGenderFlags age, CASAgeGenderFlags gender, string astrologySign)
        {
        }

        /// <summary>
        /// Voices are reset only when the age actually differs from mCurrentAge. The gender-driven
        /// button swap runs on every call.
        /// </summary>
        private void OnSimAgeGenderChange(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            if (mCurrentAge != age)
            {
                mCurrentAge = age;
                UpdateTraitsAndVoicesOnAgeChange(age);
            }

            if (mSecondaryButton != null)
            {
                mButtons[0].Visible = gender == CASAgeGenderFlags.Male;
                mSecondaryButton.Visible = gender == CASAgeGenderFlags.Female;
            }
        }

        /// <summary>
        /// Joins the localized names of the removed traits with ", ", localized for a female sim
        /// when the model's gender is female. It then picks one of three captions from the two
        /// counts.
        /// </summary>
        private void OnTraitsValidatedOnAgeChange(List<ITraitEntryInfo> removedTraits, int traitsOverLimit, int numInvalidTraits)
        {
            ICASModel casModel = Responder.Instance.CASModel;
            string localizedRemovedTraits = null;
            foreach (ITraitEntryInfo trait in removedTraits)
            {
                if (localizedRemovedTraits == null)
                {
                    localizedRemovedTraits = Responder.Instance.LocalizationModel.LocalizeString(casModel.Gender == CASAgeGenderFlags.Female, trait.TraitNameInfo);
                }
                else
                {
                    localizedRemovedTraits += ", " + Responder.Instance.LocalizationModel.LocalizeString(casModel.Gender == CASAgeGenderFlags.Female, trait.TraitNameInfo);
                }
            }

            string stringIdentifier = null;
            // For example, traitsOverLimit 2 with numInvalidTraits 0 picks TraitsRemoved1, and
            // both counts positive pick TraitsRemoved3. When both counts are zero or below, no
            // caption is chosen and nothing is shown.
            if (traitsOverLimit > 0 && numInvalidTraits <= 0)
            {
                stringIdentifier = "Ui/Caption/CAS/Traits:TraitsRemoved1";
            }
            else if (numInvalidTraits > 0 && traitsOverLimit <= 0)
            {
                stringIdentifier = "Ui/Caption/CAS/Traits:TraitsRemoved2";
            }
            else if (numInvalidTraits > 0 && traitsOverLimit > 0)
            {
                stringIdentifier = "Ui/Caption/CAS/Traits:TraitsRemoved3";
            }
            StyledNotification.Format format;

            if (stringIdentifier != null)
            {
                // If removedTraits is empty, the joined name list is null, and C# concatenates it
                // as an empty string.
                format = new StyledNotification.Format(Responder.Instance.LocalizationModel.LocalizeString(stringIdentifier) + " " + localizedRemovedTraits, StyledNotification.NotificationStyle.kSystemMessage);
                mNotifications.Add(StyledNotification.Show(format));
            }
        }

        /// <summary>
        /// Acts only when this window itself finished fading to hidden and UnloadOnHide is set. The
        /// unload is queued as a simulator task instead of running inside the event handler.
        /// </summary>
        protected virtual void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible && sender == this && UnloadOnHide)
            {
                CASController.Singleton.Activate(false);
                Simulator.AddObject(new OneShotFunctionTask(InternalUnload));
            }
        }

        #endregion

        /// <summary>
        /// Gathers name, age, gender and zodiac from the model and forwards them through the same
        /// handler the controller's name-change events use.
        /// </summary>
        protected virtual void UpdateButtonInfo()
        {
            ICASModel casModel = Responder.Instance.CASModel;
            string firstName = casModel.FirstName;
            string lastName = casModel.LastName;
            CASAgeGenderFlags age = casModel.Age;
            CASAgeGenderFlags gender = casModel.Gender;
            string astrologySign = casModel.Zodiac.ToString();
            OnSimNameChanged(firstName, lastName, age, gender, astrologySign);
        }


        /// <summary>
        /// Puts the voice back to the default variation with a pitch modifier of 0.5. The new age
        /// itself is not read.
        /// </summary>
        private void UpdateTraitsAndVoicesOnAgeChange(CASAgeGenderFlags newAge)
        {
            ICASModel casModel = Responder.Instance.CASModel;
            casModel.VoiceVariation = default(VoiceVariationType);
            casModel.VoicePitchModifier = 0.5f;
        }

        /// <summary>
        /// Moves the selection without changing controller state or input, keeping the gender pair
        /// in step. Passing null clears the selection, and passing the current button does nothing.
        /// </summary>
        protected void ActivateButton(Button newActiveButton)
        {
            if (mPrevNavigationButton != newActiveButton)
            {
                if (mPrevNavigationButton != null)
                {
                    mPrevNavigationButton.Selected = false;
                    if (mPrevNavigationButton == mButtons[0] && mSecondaryButton != null)
                    {
                        mSecondaryButton.Selected = false;
                    }
                }
                
                mPrevNavigationButton = newActiveButton;

                if (mPrevNavigationButton != null)
                {
                    mPrevNavigationButton.Selected = true;
                    if (mPrevNavigationButton == mButtons[0] && mSecondaryButton != null)
                    {
                        mSecondaryButton.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts moving towards whatever mPrevNavigationButton implies: out to the active child
        /// when a button is selected, or back to the text panel when none is selected and the panel
        /// is hidden.
        /// </summary>
        protected void DoTransition(bool fastTransition)
        {
            if (mPrevNavigationButton != null)
            {
                mTransitionOut = true;

                // For a fast transition, or when the sheet is not visible, both effect durations
                // drop to zero so the fade and glide chain completes at once. OnPanelGlideFinished
                // restores them.
                if (fastTransition || !Visible)
                {
                    if (mTextWindow.Visible)
                    {
                        mGlideEffect.Duration = 0;
                        mFadeEffect.Duration = 0;
                    }
                }

                // Hiding the text starts the fade-out and puts the real tooltips back, since the
                // captions are no longer readable.
                if (mTextWindow.Visible)
                {
                    mFading = true;
                    mTextWindow.Visible = false;
                    foreach (Button button in mButtons)
                    {
                        if (button != null)
                        {
                            button.TooltipText = button.Tag as string; 
                        }
                    }
                    if (mSecondaryButton != null)
                    {
                        mSecondaryButton.TooltipText = mSecondaryButton.Tag as string;
                    }
                }
                else if (mGliding)
                {
                    // A glide still running inward is retriggered outward so the panel reverses
                    // mid-way.
                    mGlideEffect.TriggerEffect(false);
                }
                else if (!mFading && !fastTransition && mActiveChild != null)
                {
                    // With the panel already out and nothing animating, the child is activated
                    // directly. The fast path skips this.
                    mActiveChild.Activate(false);
                }
            }

            if(mPrevNavigationButton == null && !mTextWindow.Visible)
            {
                mTransitionOut = false;
                // If the fade-out is still running, the text panel is simply shown again so it
                // reverses. Otherwise the panel glides back in first, and the text appears when
                // the glide finishes.
                if (mFading)
                {
                    mTextWindow.Visible = true;

                    foreach (Button button in mButtons)
                    {
                        if (button != null)
                        {
                            button.TooltipText = string.Empty;
                        }
                    }

                    if (mSecondaryButton != null)
                    {
                        mSecondaryButton.TooltipText = string.Empty;
                    }
                }
                else
                {
                    mGliding = true;
                    mGlideEffect.TriggerEffect(true);
                }
            }
        }
    }
}
