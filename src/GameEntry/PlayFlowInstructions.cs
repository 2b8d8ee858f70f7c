namespace Sims3.UI.GameEntry
{
    using System;
    using System.Collections.Generic;
    using Sims3.SimIFace;

    /// <summary>
    /// Play Flow Instructions window used to display instructions to the player for the new play flow.
    /// These instructions are displayed as speech bubbles next to various buttons on screen depending on the mode
    /// </summary>
    public class PlayFlowInstructions : Window
    {
        /// <summary>
        /// Window IDs for the PlayFlowInstructions.layout file
        /// </summary>
        private enum ControlIDs : uint
        {
            // Speech bubbles
            SpeechBubbleContents = 0xAA101,
            InstructionTitle = 0xAA102,
            InstructionBody = 0xAA103,
            SpeechBubbleNoTail = 0xAA104,
            SpeechBubbleTail = 0xAA105,
            SlideWindow = 0xAA106,

            // Navigation buttons
            CancelButton = 0xAA201,
            BackButton = 0xAA202,
            NextButton = 0xAA203,
            PlayButton = 0xAA204,
            StartTutorialButton = 0xAA205,
            ResumeTutorialButton = 0xAA206,
            EditTownButton = 0xAA207,
            PlayGlowHolderButton = 0xAA208,
            PlayPulseHolderButton = 0xAA20A,

            // Icons
            IconHousehold = 0xAA301,
            IconEmptyHouse = 0xAA302,
            IconEmptyLot = 0xAA303,
            IconGrid = 0xAA304,
            IconFamily = 0xAA305,
            IconFamilyLot = 0xAA306,
            IconError = 0xAA307,
            IconUniversity = 0x0E8545B0,

            // Background
            BlueBackground = 0xAA401,
            GreenBackground = 0xAA402,
            RedBackground = 0xAA403,

            // Tutorial instructions
            TutorialInstructions = 0xAA501,
            TutorialPCInstructions = 0xAA502,
            TutorialMACInstructions = 0xAA503
        }

        /// <summary>
        /// Each flag selects one icon window in ShowIcons. None (0) hides them all.
        /// </summary>
        [Flags]
        public enum Icons : uint
        {
            None = 0x0,
            Household = 0x2,
            EmptyHouse = 0x4,
            EmptyLot = 0x8,
            Grid = 0x10,
            Family = 0x20,
            FamilyLot = 0x40,
            UniversityStuff = 0x80,
            Error = 0x100,
        }

        public enum InstructionType
        {
            Welcome,
            CASButtonTooltip,
            CASChooseLot,
            CASPlay,
            InWorldButtonTooltip,
            InWorldWelcome,
            InWorldPlay,
            InUniversityWorld,
            ImportButtonTooltip,
            ImportWelcome,
            ImportChooseHouse,
            ImportChooseLot,
            ImportPlace,
            ImportPlay,
            ImportLotPlay,
            TutorialCASStart,
            TutorialImportWelcome,
            TutorialImportStart,
            TutorialChooseLot,
            TutorialResume,
            ErrorNoLots,
            ErrorNoneAffordable,
            ErrorNoneFit,
            None
        }

        /// <summary>
        /// These are bit flags so several buttons can be shown at once. ShowNavButtons tests each
        /// bit separately, so the order of combination doesn't matter.
        /// </summary>
        [Flags]
        public enum NavButtons : uint
        {
            None = 0,
            Back = 0x2,
            Next = 0x4,
            Cancel = 0x8,
            Play = 0x10,
            StartTutorial = 0x20,
            ResumeTutorial = 0x40,
            EditTown = 0x80,
        }

        /// <summary>
        /// Maps the instructtion id to instruction data that is displayed for the user 
        /// </summary>
        public class InstructionMapEntry
        {
            private InstructionType mInstructionType;
            private string mTitleText;
            private string mBodyText;

            /// <summary>
            /// Gets the instruction type.
            /// </summary>
            public InstructionType InstructionType
            {
                get { return mInstructionType; }
            }

            /// <summary>
            /// Gets the instruction window caption title based on the type.
            /// </summary>
            public string TitleText
            {
                get { return mTitleText; }
            }

            /// <summary>
            /// Gets the instruction window caption body based on the type.
            /// </summary>
            public string BodyText
            {
                get { return mBodyText; }
            }

            public InstructionMapEntry(InstructionType type, string titleText, string bodyText)
            {
                mInstructionType = type;
                mTitleText = titleText;
                mBodyText = bodyText;
            }
        }

        private List<InstructionMapEntry> mInstructionMap = new List<InstructionMapEntry>();

        // Speech Bubble controls
        private Window mSpeechBubbleContents;
        private Window mSpeechBubbleTail;
        private Window mSpeechBubbleNoTail;
        private Text mInstructionTitle;
        private Text mInstructionBody;

        // Icon Controls
        private Window mIconHousehold;
        private Window mIconEmptyHouse;
        private Window mIconEmptyLot;
        private Window mIconGrid;
        private Window mIconFamily;
        private Window mIconFamilyLot;
        private Window mIconError;
        private Window mUniversityIcons;

        // Background controls
        private Window mBlueBackground;
        private Window mGreenBackground;
        private Window mRedBackground;

        // Navigation buttons
        private Button mCancelButton;
        private Button mBackButton; 
        private Button mNextButton;
        private Button mPlayButton;
        private WindowBase mPlayGlowHolder;
        private WindowBase mPlayPulseHolder;
        private Button mStartTutorialButton;
        private Button mResumeTutorialButton;
        private Button mEditTownButton;

        // Tutorial instruction control
        private Window mTutorialInstructions;
        
        // Timing control for navigation button fade in
        private GlideEffect mGlideEffect;

        /// <summary>
        /// The layout is static and shared by all instances. Load and Unload own its lifetime.
        /// </summary>
        private static Layout sPlayFlowInstructionsLayout;
        private static PlayFlowInstructions gSingleton;

        /// <summary>
        /// Starting at None means the first ShowInstruction call with a real instruction always
        /// passes the change check.
        /// </summary>
        private InstructionType mCurrInstructionId = InstructionType.None;

        /// <summary>
        /// Create a Play Flow Instructions window and associated it with the window provide by the initializer.
        /// </summary>
        /// <param name="winHandle"></param>
        public PlayFlowInstructions(uint winHandle)
            : base(winHandle)
        {
            // The window starts hidden and only appears once ShowInstruction is given an
            // instruction other than None.
            Visible = false;

            // The map is built in the constructor, before Init runs, so that ShowInstruction can
            // index it as soon as the window exists.
            BuildInstructionMap();
        }

        /// <summary>
        /// Initialize the window and associcated event handlers
        /// </summary>
        public override void Init()
        {
            mSpeechBubbleContents = GetChildByID((uint)ControlIDs.SpeechBubbleContents, true) as Window;
            mSpeechBubbleTail = GetChildByID((uint)ControlIDs.SpeechBubbleTail, true) as Window;
            mSpeechBubbleNoTail = GetChildByID((uint)ControlIDs.SpeechBubbleNoTail, true) as Window;
            mUniversityIcons = GetChildByID((uint)ControlIDs.IconUniversity, true) as Window;

            mInstructionTitle = GetChildByID((uint)ControlIDs.InstructionTitle, true) as Text; 
            mInstructionBody = GetChildByID((uint)ControlIDs.InstructionBody, true) as Text;

            mIconHousehold    = GetChildByID((uint)ControlIDs.IconHousehold, true)    as Window;
            mIconEmptyHouse   = GetChildByID((uint)ControlIDs.IconEmptyHouse, true)   as Window;
            mIconEmptyLot     = GetChildByID((uint)ControlIDs.IconEmptyLot, true)     as Window;
            mIconGrid         = GetChildByID((uint)ControlIDs.IconGrid, true)         as Window;
            mIconFamily       = GetChildByID((uint)ControlIDs.IconFamily, true)       as Window;
            mIconFamilyLot    = GetChildByID((uint)ControlIDs.IconFamilyLot, true)    as Window;
            mIconError        = GetChildByID((uint)ControlIDs.IconError, true)        as Window;

            mBlueBackground   = GetChildByID((uint)ControlIDs.BlueBackground, true)  as Window;
            mGreenBackground  = GetChildByID((uint)ControlIDs.GreenBackground, true) as Window;
            mRedBackground    = GetChildByID((uint)ControlIDs.RedBackground, true)   as Window;

            mCancelButton = GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            mBackButton = GetChildByID((uint)ControlIDs.BackButton, true) as Button;
            mNextButton = GetChildByID((uint)ControlIDs.NextButton, true) as Button;
            mPlayButton = GetChildByID((uint)ControlIDs.PlayButton, true) as Button;
            mPlayGlowHolder = GetChildByID((uint)ControlIDs.PlayGlowHolderButton, true) as WindowBase;
            mPlayPulseHolder = GetChildByID((uint)ControlIDs.PlayPulseHolderButton, true) as WindowBase;
            mStartTutorialButton = GetChildByID((uint)ControlIDs.StartTutorialButton, true) as Button;
            mResumeTutorialButton = GetChildByID((uint)ControlIDs.ResumeTutorialButton, true) as Button;
            mEditTownButton = GetChildByID((uint)ControlIDs.EditTownButton, true) as Button;

            mTutorialInstructions = GetChildByID((uint)ControlIDs.TutorialInstructions, true) as Window;

            // Only one platform's tutorial text is made visible. The other stays as the layout
            // left it.
            if (Sims3.SimIFace.DeviceConfig.IsMac())
            {
                WindowBase macInstructions = GetChildByID((uint)ControlIDs.TutorialMACInstructions, true) as WindowBase;

                if (macInstructions != null)
                {
                    macInstructions.Visible = true;
                }
            }
            else
            {
                WindowBase pcInstructions = GetChildByID((uint)ControlIDs.TutorialPCInstructions, true) as WindowBase;

                if (pcInstructions != null)
                {
                    pcInstructions.Visible = true;
                }
            }

            // The first GlideEffect on the slide window is kept for sliding the bubble. If none is
            // found, mGlideEffect stays null and ShowBubbleWithTail skips the trigger.
            WindowBase slideWindow = GetChildByID((uint)ControlIDs.SlideWindow, true);

            foreach(EffectBase effect in slideWindow.EffectList)
            {
                mGlideEffect = effect as GlideEffect;

                if (mGlideEffect != null)
                {
                    break;
                }
            }

            // Initalize the window to hide all icons & Back/Next/Play button by default
            ShowIcons(0u);
            // With the Play bit clear, this also hides the glow and pulse holders and the Play
            // button itself, so no Play effect starts on load.
            ShowNavButton(NavButtons.None);

            // Update the title text color to blue
            UpdateColor(InstructionType.Welcome);

            // Every navigation button shares one handler, which tells them apart by comparing the
            // sender.
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mBackButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mNextButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mPlayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mStartTutorialButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mResumeTutorialButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mEditTownButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);

            // Moving the mouse over Play stops the continuous pulse.
            mPlayButton.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnPlayMouseOver);
        }

        /// <summary>
        /// The button handlers are detached here, one per button that Init subscribed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            mCancelButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mBackButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mNextButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mPlayButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mStartTutorialButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mResumeTutorialButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
            mEditTownButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNavigationButtonClick);
        }

        /// <summary>
        /// Gets the PlayFlowInstructions singleton.
        /// </summary>
        public static PlayFlowInstructions Singleton
        {
            get { return gSingleton; }
        }

        /// <summary>
        /// Loads and initializes the play flow instruction UI layout data
        /// </summary>
        internal static void Load()
        {
            // The layout is loaded and attached under the GameEntry category. The window exported
            // as ID 1 is expected to be this class.
            ResourceKey key = ResourceKey.CreateUILayoutKey("PlayFlowInstructions", 0);
            sPlayFlowInstructionsLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.GameEntry);
            
            WindowBase window = sPlayFlowInstructionsLayout.GetWindowByExportID((uint)1);
            gSingleton = window as PlayFlowInstructions;
            // The singleton is hidden right after loading and appears only through
            // ShowInstruction.
            gSingleton.Visible = false;
        }

        /// <summary>
        /// Unload the play flow instructions UI layout data
        /// </summary>
        internal static void Unload()
        {
            // The reference is cleared before the layout is shut down, so Singleton returns null
            // from here on.
            if (gSingleton != null)
            {
                gSingleton.Visible = false;
                gSingleton = null;
            }

            if (sPlayFlowInstructionsLayout != null)
            {
                sPlayFlowInstructionsLayout.Shutdown();
                sPlayFlowInstructionsLayout.Dispose();
                sPlayFlowInstructionsLayout = null;
            }
        }

        /// <summary>
        /// Event handler for the back/next/cancel/play navigation buttons.
        /// </summary>
        /// <param name="sender">Object that triggered the event (the button clicked)</param>
        /// <param name="eventArgs">Event data</param>
        private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Cancel is the value used when the sender matches none of the known buttons.
            PlayFlowController.NavigationType navType = PlayFlowController.NavigationType.Cancel;

            if (sender == mCancelButton)
            {
                navType = PlayFlowController.NavigationType.Cancel;
            }
            else if (sender == mBackButton)
            {
                navType = PlayFlowController.NavigationType.Back;
            }
            else if (sender == mNextButton)
            {
                navType = PlayFlowController.NavigationType.Next;
            }
            else if (sender == mPlayButton)
            {
                navType = PlayFlowController.NavigationType.Play;
            }
            else if (sender == mStartTutorialButton)
            {
                navType = PlayFlowController.NavigationType.StartTutorial;
            }
            else if (sender == mResumeTutorialButton)
            {
                navType = PlayFlowController.NavigationType.ResumeTutorial;
            }
            else if (sender == mEditTownButton)
            {
                navType = PlayFlowController.NavigationType.EditTown;
            }

            // The choice is passed on to the play flow controller. This window only maps buttons
            // to navigation types.
            PlayFlowController.Singleton.OnNavigation(navType);
        }

        /// <summary>
        /// Event handler for enabling the glow effect on the Play button when the mouse moves over the button.
        /// </summary>
        /// <param name="sender">WindowBase for the button that is getting the mouse move event</param>
        /// <param name="args">mouse event args</param>
        private void OnPlayMouseOver(WindowBase sender, UIMouseEventArgs args)
        {
            // hide the pulse holder so the pulse holder's parent fade effect plays
            mPlayPulseHolder.Visible = false;
        }

        /// <summary>
        /// Event handler called when the play button's parent fade in is complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnFadeInFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // remove the event handler so it doesn't keep firing
            sender.FadeTransitionFinished -= OnFadeInFinished;

            // add the event handler for the glow effect on the button itself
            mPlayButton.EffectFinished += OnButtonFadeInFinished;

            // show the button so the effect on the button plays
            mPlayButton.Visible = true;
        }

        /// <summary>
        /// Event handler called when the glow effect on the play button is complete
        /// </summary>
        /// <param name="sender">WindowBase for the button associated with the event</param>
        /// <param name="args">event args</param>
        private void OnButtonFadeInFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // This one-shot handler is detached first, so later effects on the button don't reshow
            // the pulse.
            mPlayButton.EffectFinished -= OnButtonFadeInFinished;

            // show the pulse holder, to continually pulse the glow button around the play button
            mPlayPulseHolder.Visible = true;

            // hide the glow holder so the fade is no longer run
            mPlayGlowHolder.Visible = false;
        }

        /// <summary>
        /// Show the major navigating instructions as speech bubble for the new play flow user.
        /// </summary>
        /// <param name="instructionId">Instruction ID to display</param>
        public void ShowInstruction(InstructionType instructionId)
        {
            // Asking again for the instruction already shown does nothing, so repeated calls don't
            // retrigger the glide effect or reset icons and colours.
            if (instructionId != mCurrInstructionId)
            {
                // None has no map entry and is never indexed. It only hides the bubble contents
                // and the whole window.
                if (instructionId != InstructionType.None)
                {
                    // The map is indexed by the enum's integer value, so this relies on
                    // BuildInstructionMap having added one entry per InstructionType in
                    // declaration order. For example, CASPlay is value 3 and must sit at index 3.
                    InstructionMapEntry entry = mInstructionMap[(int)instructionId];

                    // Set the title and body based on the Instruction ID
                    mInstructionTitle.Caption = entry.TitleText;
                    mInstructionBody.Caption = entry.BodyText;

                    mSpeechBubbleContents.Visible = true;

                    // The tail choice runs before icons and colour so that the glide effect starts
                    // in the same update as the new text.
                    ShowBubbleWithTail(instructionId);
                    UpdateIcons(instructionId);
                    UpdateColor(instructionId);
                }
                else
                {
                    mSpeechBubbleContents.Visible = false;
                }

                // The window stays visible only while an actual instruction is shown. Choosing
                // None hides both the bubble and any navigation buttons inside it.
                this.Visible = (instructionId != InstructionType.None);

                // The current id is recorded after the update, including for None, so that showing
                // the same instruction again after None redraws it.
                mCurrInstructionId = instructionId;
            }
        }

        /// <summary>
        /// Show the navigation buttons
        /// </summary>
        /// <param name="button">one of NavButton enumeration</param>
        public void ShowNavButton(NavButtons button)
        {
            ShowNavButtons((uint)button);
        }

        /// <summary>
        /// Show a set of navigation buttons as defined by the navButtonFlags bit flags.
        /// </summary>
        /// <param name="navButtonFlags">Bit flags for which navigation buttons to show as defined in the NavButtons enumeration</param>
        public void ShowNavButtons(uint navButtonFlags)
        {
            mBackButton.Visible = ((navButtonFlags & (uint)NavButtons.Back) != 0);
            mNextButton.Visible = ((navButtonFlags & (uint)NavButtons.Next) != 0);
            mCancelButton.Visible = ((navButtonFlags & (uint)NavButtons.Cancel) != 0);
            mStartTutorialButton.Visible = ((navButtonFlags & (uint)NavButtons.StartTutorial) != 0);
            mResumeTutorialButton.Visible = ((navButtonFlags & (uint)NavButtons.ResumeTutorial) != 0);
            mEditTownButton.Visible = ((navButtonFlags & (uint)NavButtons.EditTown) != 0);

            if ((navButtonFlags & (uint)NavButtons.Play) != 0)
            {
                // If the glow holder is already visible, the fade sequence is already running or
                // done. This avoids adding the handler twice and restarting it.
                if (!mPlayGlowHolder.Visible)
                {
                    // add the event handler that will kick off the glow button fade in
                    mPlayGlowHolder.FadeTransitionFinished += OnFadeInFinished;

                    // make the glow holder window visible so it plays the fade in
                    mPlayGlowHolder.Visible = true;
                }
            }
            else
            {
                // Remove the event handlers and hide the windows so the effects don't play
                mPlayGlowHolder.FadeTransitionFinished -= OnFadeInFinished;
                mPlayButton.FadeTransitionFinished -= OnButtonFadeInFinished;
                // All three Play windows are hidden together so that the next time Play is shown,
                // the full fade, glow and pulse sequence starts again from the glow holder.
                mPlayGlowHolder.Visible = false;
                mPlayPulseHolder.Visible = false;
                mPlayButton.Visible = false;
            }
        }

        /// <summary>
        /// Enables or disables the enabled state on all of the nav buttons.
        /// </summary>
        /// <param name="enable"></param>
        public void EnableNavButtons(bool enable)
        {
            // The tutorial buttons are not included here, so they keep their enabled state.
            mCancelButton.Enabled = enable;
            mBackButton.Enabled = enable;
            mNextButton.Enabled = enable;
            mPlayButton.Enabled = enable;
            mEditTownButton.Enabled = enable;
        }

        /// <summary>
        /// Show/hide the tutorial instruction
        /// </summary>
        /// <param name="show"></param>
        public void ShowTutorialInstruction(bool show)
        {
            // The tutorial text changes only while the tutorial is active. Outside it, this call
            // leaves the window as it is.
            if (Responder.Instance.TutorialModel.IsDoTutorial)
            {
                mTutorialInstructions.Visible = show; 
            }
        }

        /// <summary>
        /// Shows the speech bubble with the tail based on the instruction that is being displayed
        /// </summary>
        /// <param name="instructionId">Instruction message to display</param>
        private void ShowBubbleWithTail(InstructionType instructionId)
        {
            // Most instructions use the bubble with a tail. The cases below are the ones that use
            // the tailless bubble.
            bool showTail = true;

            switch (instructionId)
            {
                case InstructionType.Welcome:
                case InstructionType.CASButtonTooltip:
                case InstructionType.CASChooseLot:
                case InstructionType.CASPlay:
                case InstructionType.InWorldButtonTooltip:
                case InstructionType.ImportButtonTooltip:
                    showTail = false;
                    break;
            }

            if (null != mGlideEffect)
            {
                // The glide is triggered with the tail flag, so the slide direction or position
                // follows the bubble shape.
                mGlideEffect.TriggerEffect(showTail);
            }

            // Exactly one of the two bubble frames is visible at any time.
            mSpeechBubbleTail.Visible = showTail;
            mSpeechBubbleNoTail.Visible = !showTail;
        }

        /// <summary>
        /// Update the icons based on the instruction that is being displayed
        /// </summary>
        /// <param name="instructionId">Instruction message to display</param>
        private void UpdateIcons(InstructionType instructionId)
        {
            // Instructions with no case here, such as the tutorial ones, keep whatever icons were
            // shown before.
            switch (instructionId)
            {
                case InstructionType.Welcome:
                case InstructionType.CASButtonTooltip:
                case InstructionType.InWorldButtonTooltip:
                case InstructionType.ImportButtonTooltip:
                    ShowIcons((uint)Icons.Family);
                    break;
                case InstructionType.InWorldWelcome:
                    ShowIcons((uint)Icons.Household);
                    break;
                case InstructionType.ImportWelcome:
                    ShowIcons((uint)Icons.Grid);
                    break;
                case InstructionType.CASChooseLot:
                case InstructionType.ImportChooseHouse:
                case InstructionType.TutorialChooseLot:
                    ShowIcons((uint)(Icons.EmptyLot | Icons.EmptyHouse));
                    break;
                case InstructionType.ImportChooseLot:
                case InstructionType.ImportPlace:
                    ShowIcons((uint)Icons.EmptyLot);
                    break;
                case InstructionType.CASPlay:
                case InstructionType.InWorldPlay:
                case InstructionType.ImportPlay:
                case InstructionType.ImportLotPlay:
                    ShowIcons((uint)Icons.FamilyLot);
                    break;
                case InstructionType.InUniversityWorld:
                    ShowIcons((uint)Icons.UniversityStuff);
                    break;
                case InstructionType.ErrorNoLots:
                case InstructionType.ErrorNoneAffordable:
                case InstructionType.ErrorNoneFit:
                    ShowIcons((uint)Icons.Error);
                    break;
            }
        }
        
        /// <summary>
        /// Update the color on the border and title based on the instruction that is being displayed
        /// </summary>
        /// <param name="instructionId">Instruction message to display</param>
        private void UpdateColor(InstructionType instructionId)
        {
            // Play steps are green, errors are red, and every other instruction, including None,
            // is blue. Exactly one background is visible after each call.
            switch (instructionId)
            {
                case InstructionType.CASPlay:
                case InstructionType.InWorldPlay:
                case InstructionType.ImportPlay:
                case InstructionType.ImportLotPlay:
                    mGreenBackground.Visible = true;
                    mBlueBackground.Visible = false;
                    mRedBackground.Visible = false;
                    break;
                case InstructionType.ErrorNoLots:
                case InstructionType.ErrorNoneAffordable:
                case InstructionType.ErrorNoneFit:
                    mGreenBackground.Visible = false;
                    mBlueBackground.Visible = false;
                    mRedBackground.Visible = true;
                    break;
                default:
                    mGreenBackground.Visible = false;
                    mBlueBackground.Visible = true;
                    mRedBackground.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Show the icons at the top of the speech bubble
        /// </summary>
        /// <param name="iconType">Icon type to show</param>
        private void ShowIcons(Icons iconType)
        {
            ShowIcons((uint)iconType);
        }

        /// <summary>
        /// Show the icons as defined by the icon type bit flags
        /// </summary>
        /// <param name="iconFlags">Bit field defined in the Icons enum</param>
        private void ShowIcons(uint iconFlags)
        {
            // Each window is set from its own bit, so every icon tested here is turned off when
            // its bit is clear.
            mIconHousehold.Visible = (iconFlags & (uint)Icons.Household) != 0;
            mIconEmptyHouse.Visible = (iconFlags & (uint)Icons.EmptyHouse) != 0;
            mIconEmptyLot.Visible = (iconFlags & (uint)Icons.EmptyLot) != 0;
            mIconGrid.Visible = (iconFlags & (uint)Icons.Grid) != 0;
            mIconFamily.Visible = (iconFlags & (uint)Icons.Family) != 0;
            mIconFamilyLot.Visible = (iconFlags & (uint)Icons.FamilyLot) != 0;
            mIconError.Visible = (iconFlags & (uint)Icons.Error) != 0;
            mUniversityIcons.Visible = (iconFlags & (uint)Icons.UniversityStuff) != 0;
        }

        /// <summary>
        /// Build the instruction map with data that is to be displayed for the user
        /// </summary>
        private void BuildInstructionMap()
        {
            ILocalizationModel loc = Responder.Instance.LocalizationModel;
            
            // Enum.GetValues returns the values in ascending numeric order. Because
            // InstructionType has no explicit values, that matches the list indices that
            // ShowInstruction uses.
            foreach(InstructionType type in System.Enum.GetValues(typeof(InstructionType)))
            {
                string typeString = type.ToString();
                // Each entry's localization keys are built from the enum member name, e.g.
                // "...Instructions/Title:CASPlay". Renaming a member therefore changes which
                // string is looked up.
                string titleString = loc.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Instructions/Title:" + typeString);

                // When EP9 is installed, the CAS button hint takes its title from the edit-town
                // library tooltip for creating a household instead of the play-flow caption.
                if ((type == InstructionType.CASButtonTooltip) && (GameUtils.IsInstalled(ProductVersion.EP9) == true))
                {
                    titleString = loc.LocalizeString("Ui/Tooltip/GameEntry/EditTownLibraryPanel:CreateHousehold");
                }

                string bodyString = loc.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Instructions/Body:" + typeString);

                // TutorialChooseLot reuses the ImportChooseHouse body text and has no body string
                // of its own.
                if (type == InstructionType.TutorialChooseLot)
                {
                    bodyString = loc.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Instructions/Body:ImportChooseHouse");
                }

                // An entry is added only when its title is non-null. The map can only be indexed
                // by enum value if every title resolves.
                if (titleString != null)
                {
                    mInstructionMap.Add(new InstructionMapEntry(type, titleString, bodyString));
                }
            }
        }
    }
}
