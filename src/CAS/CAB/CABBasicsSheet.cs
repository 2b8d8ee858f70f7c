/*
 * Builds the basics panel of the bot-creation flow and keeps it in sync with the shared CAS model.
 * The panel holds the name box, the gender buttons, the three voice buttons and the pitch slider.
 * Load creates the layout and stores the sheet in gSingleton, and Init wires control events and
 * model events. Edits in the UI write to the model, while model notifications and undo/redo pull
 * values back through UpdateFromModel or the voice refresh helpers. SetState either registers the
 * sheet as the controller's current node or fades it out. When the fade-out finishes, the shutdown
 * callback fires and Unload detaches handlers and disposes the layout.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAB
{
    using Audio = Sims3.SimIFace.Audio;
    using Manager = Sims3.UI.UIManager;

    /// <summary>
    /// One live instance is kept in gSingleton, and Unload reads it to detach handlers, so Load
    /// must have set it before Unload runs.
    /// </summary>
    public class CABBasicsSheet
        : Window, ICASUINode
    {
        public CABBasicsSheet(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Takes the window with export ID 1 as the sheet; if that window is not a CABBasicsSheet
        /// the as-cast leaves gSingleton null.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CABBasicsSheet", 0);

            sBasicsLayout = Manager.LoadLayoutAndAddToWindow(key, UICategory.CAS);

            gSingleton = sBasicsLayout.GetWindowByExportID(1) as CABBasicsSheet;
        }

        /// <summary>
        /// Detaches the handlers Init and InitVoice attached to the model. Removal matches
        /// delegates by target and method, so building new delegate instances here still removes
        /// the earlier subscriptions.
        /// </summary>
        private static void Unload()
        {
            ICASModel model = Responder.Instance.CASModel;

            model.OnSimPreviewChange -= new SimPreviewChangeDelegate(gSingleton.OnSimPreviewChange);
            model.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(gSingleton.OnSimAddedToHousehold);
            model.OnSimDeleted -= new SimDeletedDelegate(gSingleton.OnSimDeleted);
            model.OnSimLoaded -= new SimLoadedDelegate(gSingleton.OnSimLoaded);
            model.OnSimRandomized -= new SimRandomizedDelegate(gSingleton.OnSimRandomized);
            model.OnSimAgeGenderChanged -= new SimAgeGenderChanged(gSingleton.OnSimAgeGenderChanged);
            model.UndoSelected -= new UndoRedoSelected(gSingleton.UndoVoiceVariation);
            model.RedoSelected -= new UndoRedoSelected(gSingleton.RedoVoiceVariation);
            model.UndoSelected -= new UndoRedoSelected(gSingleton.UndoPitchSliderChange);
            model.RedoSelected -= new UndoRedoSelected(gSingleton.RedoPitchSliderChange);

            // The singleton is released first, then the layout is shut down before it is disposed
            // and its reference dropped.
            gSingleton = null;
            if (sBasicsLayout != null)
            {
                sBasicsLayout.Shutdown();
                sBasicsLayout.Dispose();
                sBasicsLayout = null;
            }
        }

        public event UINodeShutdownCallback UINodeShutdown;

        public override void Init()
        {
            // Keeps the first FadeEffect in the list and its duration. If none matches, the last
            // failed cast leaves mFadeEffect null, and SetState then unloads at once instead of
            // fading.
            foreach (object effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // OnFadeFinished runs after both fade-in and fade-out and tells them apart by Visible.
            FadeTransitionFinished += OnFadeFinished;

            mInvalidCharacterWindow = GetChildByID((uint)ControlIDs.InvalidCharacterWindow, true);

            mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;

            mBotNameTextEdit = GetChildByID((uint)ControlIDs.BotNameTextEdit, true) as TextEdit;

            Button randomizeNameButton = GetChildByID((uint)ControlIDs.RandomizeNameButton, true) as Button;
            randomizeNameButton.Click += OnRandomizeNameClick;

            mGenderMaleButton = GetChildByID((uint)ControlIDs.GenderMaleButton, true) as Button;
            mGenderFemaleButton = GetChildByID((uint)ControlIDs.GenderFemaleButton, true) as Button;

            ICASModel casModel = Responder.Instance.CASModel;

            // The length cap is applied before the starting name is placed in the box.
            uint maxNameLength = (uint)CASBasics.GetMaxNameLength();
            mBotNameTextEdit.MaxTextLength = maxNameLength;
            
            // A non-empty first name enables and fills the box now; an empty or null one leaves it
            // to be enabled on the first mouse press.
            SetupTextEdit(mBotNameTextEdit, casModel.FirstName);
            mBotNameTextEdit.TextAccept += OnNameTextEditAccept;
            mBotNameTextEdit.TextChange += OnNameTextEditChange;
            mBotNameTextEdit.TextEditTab += OnNameTextEditTab;
            mBotNameTextEdit.TextValidate += OnNameTextEditValidate;

            mGenderMaleButton.Click += OnGenderButtonClick;
            mGenderFemaleButton.Click += OnGenderButtonClick;

            mDoneButton.Click += OnDoneButtonClick;

            // Button selection is set before model events are attached, so the sheet starts out
            // showing the model's current gender.
            SetupControlValues();

            // Each of these notifications re-reads the model; Unload removes this same set.
            casModel.OnSimPreviewChange += new SimPreviewChangeDelegate(OnSimPreviewChange);
            casModel.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(OnSimAddedToHousehold);
            casModel.OnSimDeleted += new SimDeletedDelegate(OnSimDeleted);
            casModel.OnSimLoaded += new SimLoadedDelegate(OnSimLoaded);
            casModel.OnSimRandomized += new SimRandomizedDelegate(OnSimRandomized);
            casModel.OnSimAgeGenderChanged += new SimAgeGenderChanged(OnSimAgeGenderChanged);
            // InitVoice also attaches the voice and pitch undo/redo handlers that Unload removes.
            InitVoice();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Static so other sheets can reuse it. With a starting value it runs the enabling routine
        /// at once; otherwise it arms that routine as a one-shot MouseDown handler. The caption
        /// must be set after the call, because the routine clears the caption when it enables the
        /// box.
        /// </summary>
        public static void SetupTextEdit(TextEdit textEdit, string startingValue)
        {
            if (startingValue != string.Empty && startingValue != null)
            {
                OnTextEditFirstMouseDown(textEdit, null);

                textEdit.Caption = startingValue;
            }
            else
            {
                textEdit.MouseDown += OnTextEditFirstMouseDown;
            }
        }

        private void SetupControlValues()
        {
            ICASModel casModel = Responder.Instance.CASModel;

            // A button is selected only when the gender equals its flag exactly; any other value
            // leaves both unselected.
            mGenderMaleButton.Selected = (casModel.Gender == CASAgeGenderFlags.Male);
            mGenderFemaleButton.Selected = (casModel.Gender == CASAgeGenderFlags.Female);
        }

        /// <summary>
        /// Requests the Summary mid-state; when SetState later receives a state other than Basics,
        /// this sheet fades out and unloads.
        /// </summary>
        private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot,
                CASMidState.Summary,
                CASPhysicalState.None,
                CASClothingState.None));

            eventArgs.Handled = true;
        }

        /// <summary>
        /// One-shot handler. A disabled box is enabled, cleared, restyled and given keyboard focus,
        /// then the handler unsubscribes itself so later presses reach the box normally. eventArgs
        /// is never read, so callers pass null. If sender is not a TextEdit or is already enabled,
        /// nothing changes and the handler stays subscribed.
        /// </summary>
        private static void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit textEdit = sender as TextEdit;

            if (textEdit != null && !textEdit.Enabled)
            {
                textEdit.Enabled = true;
                textEdit.Caption = string.Empty;
                textEdit.TextStyle = 103722498u;

                UIManager.SetFocus(InputContext.kICKeyboard, textEdit);

                textEdit.MouseDown -= OnTextEditFirstMouseDown;
            }
        }

        private void OnRandomizeNameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The box is enabled first so the randomized name lands in an active, restyled box.
            if (!mBotNameTextEdit.Enabled)
            {
                OnTextEditFirstMouseDown(mBotNameTextEdit, null);
            }

            // Subscribes just for this request and before the request is made; OnSimNameChanged
            // removes itself on its first call, so each click leads to one refresh.
            CASController.Singleton.OnSimFirstNameChanged += OnSimNameChanged;

            Responder.Instance.CASModel.RequestRandomizeName();
        }

        /// <summary>
        /// Reacts to whichever first-name change arrives first, not only the randomized one; it
        /// then unsubscribes and refreshes the sheet from the model.
        /// </summary>
        void OnSimNameChanged(string firstName, string lastName, CASAgeGenderFlags age, CASAgeGenderFlags gender, string astrologySign)
        {
            CASController.Singleton.OnSimFirstNameChanged -= OnSimNameChanged;
            UpdateFromModel();
        }        

        private void OnGenderButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Any sender other than the male button is treated as female.
            CASAgeGenderFlags gender = CASAgeGenderFlags.Male;

            if (sender.ID == (uint)ControlIDs.GenderMaleButton)
            {
                gender = CASAgeGenderFlags.Male;
            }
            else
            {
                gender = CASAgeGenderFlags.Female;
            }

            ICASModel model = Responder.Instance.CASModel;

            // Clicking the button that is already selected raises nothing and shows no blocker.
            if (model.Gender != gender)
            {
                // The blocker shown here is hidden in OnSimAgeGenderChanged once the model reports
                // the age or gender change.
                CASPuck.ShowInputBlocker();

                model.Gender = gender;

                CASController.Singleton.OnSimFirstNameChanged.Invoke(model.FirstName, model.LastName, model.Age, gender, "Gemini");
            }
        }

        /// <summary>
        /// Writes each keystroke's caption to the model. The ID test sends the bot name box to
        /// FirstName and any other sender to LastName, though only the bot name box is wired to
        /// this handler.
        /// </summary>
        private void OnNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            ICASModel model = Responder.Instance.CASModel;
            CASController controller = CASController.Singleton;

            if (sender.ID == (uint)ControlIDs.BotNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }

            // The controller event is raised only for the bot name box and only when it has
            // subscribers.
            if (sender == mBotNameTextEdit &&
                controller.OnSimFirstNameChanged != null)
            {
                controller.OnSimFirstNameChanged(mBotNameTextEdit.Caption, model.LastName, model.Age, model.Gender, model.Zodiac.ToString());
            }
        }

        private void OnNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            // Surrounding whitespace is trimmed and written back to both the box and the model, so
            // "  Robo " becomes "Robo".
            sender.Caption = sender.Caption.Trim();

            ICASModel model = Responder.Instance.CASModel;

            if (sender.ID == (uint)ControlIDs.BotNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }

            CASController controller = CASController.Singleton;

            controller.OnSimFirstNameChanged(model.FirstName, model.LastName, model.Age, model.Gender, "Gemini");
        }

        private void OnNameTextEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            // The controller's name check judges the changed text; the invalid-character window is
            // shown exactly while that text is rejected.
            eventArgs.TextValidated = CASController.IsNameValid(eventArgs.TextChange);
            eventArgs.Handled = true;

            mInvalidCharacterWindow.Visible = !eventArgs.TextValidated;
        }

        /// <summary>
        /// These model notifications only trigger a refresh; the index or key they carry is not
        /// used.
        /// </summary>
        private void OnSimPreviewChange(int simIndex)
        {
            UpdateFromModel();
        }

        private void OnSimAddedToHousehold(int simIndex)
        {
            UpdateFromModel();
        }

        private void OnSimDeleted(int newSimIndex)
        {
            UpdateFromModel();
        }

        private void OnSimLoaded(ResourceKey key)
        {
            UpdateFromModel();
        }

        private void OnSimRandomized()
        {
            UpdateFromModel();
        }

        private void OnSimAgeGenderChanged(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            // Pairs with ShowInputBlocker in OnGenderButtonClick, and hides the blocker only once
            // it is ready to rather than at once.
            CASPuck.HideInputBlockerWhenReady();
        }

        private void OnNameTextEditTab(WindowBase sender, UIEventArgs args)
        {
            bool mNameFocused = (sender == mBotNameTextEdit);
        }

        /// <summary>
        /// OnUndo and OnRedo are attached only while the sheet is in the Basics mid-state and are
        /// detached on fade-out.
        /// </summary>
        private void OnUndo()
        {
            UpdateFromModel();
        }

        private void OnRedo()
        {
            UpdateFromModel();
        }

        /// <summary>
        /// After a fade-out it detaches undo/redo, reports mTargetState to the shutdown listener,
        /// deactivates the controller and schedules Unload as a one-shot simulator task instead of
        /// calling it from within this fade callback. After a fade-in it restores the authored
        /// duration, which Activate may have set to zero.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!this.Visible)
            {
                Responder.Instance.CASModel.UndoSelected -= OnUndo;
                Responder.Instance.CASModel.RedoSelected -= OnRedo;

                if (UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }

                CASController.Singleton.Activate(false);

                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        /// <summary>
        /// Refreshes only the name and the gender buttons; the voice controls have their own
        /// undo/redo handlers.
        /// </summary>
        private void UpdateFromModel()
        {
            ICASModel casModel = Responder.Instance.CASModel;

            mBotNameTextEdit.Caption = casModel.FirstName;

            SetupControlValues();
        }

        public void SetState(CASState state)
        {
            switch (state.mMidState)
            {
                case CASMidState.Basics:
                    // Removing before adding keeps one subscription each when Basics is entered
                    // repeatedly.
                    Responder.Instance.CASModel.UndoSelected -= OnUndo;
                    Responder.Instance.CASModel.RedoSelected -= OnRedo;
                    Responder.Instance.CASModel.UndoSelected += OnUndo;
                    Responder.Instance.CASModel.RedoSelected += OnRedo;

                    // Register the active bot sheet with the controller.

                    CASController.Singleton.mCurrUINode = this;

                    CASController.Singleton.SetFullbodyCam(true);
                    break;

                default:
                    // Fade this node out
                    Audio.StartSound("ui_hardwindow_close");

                    // The target state is kept so OnFadeFinished can pass it to the shutdown
                    // listener later.
                    mTargetState = state;

                    // With no fade effect, or when the sheet is already hidden, no fade will
                    // finish, so teardown happens here and synchronously; otherwise hiding starts
                    // the fade and OnFadeFinished finishes the job.
                    if (mFadeEffect == null ||
                        !this.Visible)
                    {
                        Responder.Instance.CASModel.UndoSelected -= OnUndo;
                        Responder.Instance.CASModel.RedoSelected -= OnRedo;

                        if (UINodeShutdown != null)
                        {
                            UINodeShutdown(state);
                        }

                        CASController.Singleton.Activate(false);

                        Unload();
                    }
                    else
                    {
                        Visible = false;
                    }
                    break;
            }
        }

        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                // A fast transition uses a zero-length fade; OnFadeFinished puts mFadeTime back
                // once the fade-in completes.
                if (fastTransition)
                {
                    mFadeEffect.Duration = 0;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }                
            }

            this.Visible = true;

            Audio.StartSound("ui_hardwindow_open");
        }

        #region Voice

        /// <summary>
        /// Passed to each preview sound as one of its properties in PlayVoicePreview.
        /// </summary>
        [Tunable]
        [TunableComment("Ring mod frequency property value: float")]
        protected static float kPropertyRingModFreq = 150.0f;

        private void InitVoice()
        {
            ICASModel model = Responder.Instance.CASModel;

            VoiceVariationType variationType = model.VoiceVariation;

            voiceButtonA = GetChildByID((uint)(VoiceControlId.VoiceButtonOne), true) as Button;
            voiceButtonA.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVoiceButtonClick);
            // Each button is selected when the model's variation matches it: A for Distorted, B
            // for Normal, C for High.
            voiceButtonA.Selected = (variationType == VoiceVariationType.Distorted);

            voiceButtonB = GetChildByID((uint)(VoiceControlId.VoiceButtonTwo), true) as Button;
            voiceButtonB.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVoiceButtonClick);
            voiceButtonB.Selected = (variationType == VoiceVariationType.Normal);

            voiceButtonC = GetChildByID((uint)(VoiceControlId.VoiceButtonThree), true) as Button;
            voiceButtonC.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVoiceButtonClick);
            voiceButtonC.Selected = (variationType == VoiceVariationType.High);

            // Removes buttons for ages with fewer voices and moves the remaining ones toward each
            // other. With A, B and C at 0, 40 and 80 along one axis, two voices move A to 20 (from
            // B's old 40) and then B to 60; one voice moves A onto B's spot. Counts of 0 or 3
            // leave the layout as authored.
            int numVoices = GetNumVoiceTypes(model.Age);

            // hide buttons for voice types that don't exist for this age
            switch (numVoices)
            {
                case 1: // toddler
                    voiceButtonA.Position = voiceButtonB.Position;
                    voiceButtonB.Visible = false;
                    voiceButtonC.Visible = false;
                    break;

                case 2: // child
                    voiceButtonA.Position = (voiceButtonB.Position + voiceButtonA.Position) / 2.0f;
                    voiceButtonB.Position = (voiceButtonC.Position + voiceButtonB.Position) / 2.0f;
                    voiceButtonC.Visible = false;
                    break;
            }

            mPitchSlider = GetChildByID((uint)(VoiceControlId.VoiceSlider), true) as Slider;
            mPitchSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnPitchSliderValueChanged);
            mPitchSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnPitchSliderMouseUp);
            mPitchSlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnPitchSliderMouseDown);

            // The pitch modifier is a fraction of the slider range: 0.5 with MaxValue 100 gives
            // 50, and the cast truncates any remainder.
            mPitchSlider.Value = (int)(model.VoicePitchModifier * mPitchSlider.MaxValue);

            Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(UndoVoiceVariation);
            Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(RedoVoiceVariation);

            Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(UndoPitchSliderChange);
            Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(RedoPitchSliderChange);
        }

        /// <summary>
        /// Builds the sound name from a fixed prefix, an age suffix (with gender for teen and
        /// older), and a letter for the variation. A male adult with variation value 1 gives
        /// "vo_cas_playera_mb". Ages outside the listed ones, including combined flags, add no
        /// suffix.
        /// </summary>
        private string GetVoiceName(VoiceVariationType variationType)
        {
            string voiceName = "vo_cas_playera";
            CASAgeGenderFlags curAgeGender = Responder.Instance.CASModel.Age | Responder.Instance.CASModel.Gender;

            CASAgeGenderFlags ageFlags = curAgeGender & CASAgeGenderFlags.AgeMask;
            CASAgeGenderFlags curGender = curAgeGender & CASAgeGenderFlags.GenderMask;

            switch (ageFlags)
            {
                case CASAgeGenderFlags.Baby:
                    voiceName = voiceName + "_b";
                    break;

                case CASAgeGenderFlags.Toddler:
                    voiceName = voiceName + "_p";
                    break;

                case CASAgeGenderFlags.Child:
                    voiceName = voiceName + "_c";
                    break;

                case CASAgeGenderFlags.Teen:
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                case CASAgeGenderFlags.Elder:
                    voiceName = voiceName + ((curGender == CASAgeGenderFlags.Male) ? "_m" : "_f");
                    break;

                default:
                    break;
            }

            // 'a' plus the enum's numeric value: value 0 gives 'a', 2 gives 'c'.
            voiceName = voiceName + (char)('a' + (ushort)variationType);
            return voiceName;
        }

        /// <summary>
        /// Maps an exact age flag to an ordinal from 0 to 6; anything else, including combined
        /// flags, gives 0, the same as Baby.
        /// </summary>
        private float GetAgeValue(CASAgeGenderFlags age)
        {
            switch (age)
            {
                case CASAgeGenderFlags.Baby:
                    return 0.0f;

                case CASAgeGenderFlags.Toddler:
                    return 1.0f;

                case CASAgeGenderFlags.Child:
                    return 2.0f;

                case CASAgeGenderFlags.Teen:
                    return 3.0f;

                case CASAgeGenderFlags.YoungAdult:
                    return 4.0f;

                case CASAgeGenderFlags.Adult:
                    return 5.0f;

                case CASAgeGenderFlags.Elder:
                    return 6.0f;

                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// Masks off gender so a combined value works: Child|Female gives 2. Baby and unknown ages
        /// give 0, which InitVoice leaves unhandled, so all three buttons stay visible.
        /// </summary>
        public static int GetNumVoiceTypes(CASAgeGenderFlags ageGender)
        {
            CASAgeGenderFlags age = ageGender & CASAgeGenderFlags.AgeMask;

            switch (age)
            {
                case CASAgeGenderFlags.Toddler:
                    return 1;

                case CASAgeGenderFlags.Teen:
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                case CASAgeGenderFlags.Elder:
                    return 3;

                case CASAgeGenderFlags.Child:
                    return 2;

                default:
                    return 0;
            }
        }

        private void PlayVoicePreview(VoiceVariationType voiceType, float voicePitchModifier, float ageVal)
        {
            // Only the latest preview plays; zero means no sound has been created yet.
            if (mCurrentPlayingSound != 0)
            {
                Audio.StopSound(mCurrentPlayingSound);
            }                

            mCurrentPlayingSound = Audio.CreateSound(GetVoiceName(voiceType));

            // Sets three properties before starting the sound: first the age ordinal, then the
            // pitch modifier, then kPropertyRingModFreq.
            Audio.SetSoundProperty(mCurrentPlayingSound, 1218197346u, ageVal);
            Audio.SetSoundProperty(mCurrentPlayingSound, 2006605812u, voicePitchModifier);
            Audio.SetSoundProperty(mCurrentPlayingSound, 1883072555u, kPropertyRingModFreq);

            Audio.StartSoundById(mCurrentPlayingSound);
        }

        private void UndoVoiceVariation()
        {
            UpdateVoiceVariationUI();
        }

        private void RedoVoiceVariation()
        {
            UpdateVoiceVariationUI();
        }

        /// <summary>
        /// Re-reads the pitch after the model applies undo, using the same fraction-to-slider
        /// scaling as InitVoice.
        /// </summary>
        private void UndoPitchSliderChange()
        {
            mPitchSlider.Value = (int)(Responder.Instance.CASModel.VoicePitchModifier *
                mPitchSlider.MaxValue);
        }

        private void RedoPitchSliderChange()
        {
            mPitchSlider.Value = (int)(Responder.Instance.CASModel.VoicePitchModifier *
                mPitchSlider.MaxValue);
        }

        /// <summary>
        /// Selects the button for the model's current variation; other variations return without
        /// touching the buttons.
        /// </summary>
        private void UpdateVoiceVariationUI()
        {
            ICASModel model = Responder.Instance.CASModel;

            switch (model.VoiceVariation)
            {
                case VoiceVariationType.Distorted:
                    voiceButtonA.Selected = true;
                    break;

                case VoiceVariationType.Normal:
                    voiceButtonB.Selected = true;
                    break;

                case VoiceVariationType.High:
                    voiceButtonC.Selected = true;
                    break;

                default:
                    return;
            }
        }

        private void OnPitchSliderValueChanged(WindowBase sender, UIValueChangedEventArgs args)
        {
            // Stores the slider position as a fraction, so 30 of 100 gives 0.3, and flags that a
            // change happened during this press.
            float newPitchVal = (float)mPitchSlider.Value / (float)mPitchSlider.MaxValue;

            Responder.Instance.CASModel.VoicePitchModifier = newPitchVal;

            mValueChanged = true;
        }

        private void OnPitchSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            // Commits only when a press began on the slider and moved it. The model already holds
            // the new pitch, and it is handed the value saved on mouse-down before the new pitch
            // is previewed. Both flags reset on every release.
            if (mSliderMouseDown && mValueChanged)
            {
                ICASModel model = Responder.Instance.CASModel;

                model.RequestSetPitch(mOldPitchSliderValue);

                PlayVoicePreview(model.VoiceVariation, model.VoicePitchModifier, GetAgeValue(model.Age));
            }

            mSliderMouseDown = false;
            mValueChanged = false;
        }

        private void OnPitchSliderMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            // Saves the pitch before the drag so that mouse-up can pass it on.
            mOldPitchSliderValue = Responder.Instance.CASModel.VoicePitchModifier;
            mSliderMouseDown = true;
        }

        private void OnVoiceButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            VoiceVariationType newVariation = VoiceVariationType.Distorted;

            ICASModel model = Responder.Instance.CASModel;

            // The model is handed the variation held before this click; the new one is assigned
            // afterward.
            model.RequestSetVoiceVariation(model.VoiceVariation);

            // An unmatched sender ID keeps the Distorted default.
            switch ((VoiceControlId)sender.ID)
            {
                case VoiceControlId.VoiceButtonOne:
                    newVariation = VoiceVariationType.Distorted;
                    break;

                case VoiceControlId.VoiceButtonTwo:
                    newVariation = VoiceVariationType.Normal;
                    break;

                case VoiceControlId.VoiceButtonThree:
                    newVariation = VoiceVariationType.High;
                    break;
            }

            model.VoiceVariation = newVariation;

            PlayVoicePreview(newVariation, model.VoicePitchModifier, GetAgeValue(model.Age));
        }

        #endregion

        /// <summary>
        /// The values run on consecutively from the first, so the slider follows button three.
        /// </summary>
        private enum VoiceControlId : uint
        {
            VoiceButtonOne = 0x8000001,
            VoiceButtonTwo,
            VoiceButtonThree,
            VoiceSlider
        }

        /// <summary>
        /// Child IDs looked up in Init; the gender and name handlers compare sender IDs against
        /// these.
        /// </summary>
        private enum ControlIDs : uint
        {
            InvalidCharacterWindow = 0x10,
            BotNameTextEdit = 0x5db9701,
            RandomizeNameButton = 0x5db970b,
            GenderMaleButton = 0x5db9703,
            GenderFemaleButton = 0x5db9704,
            DoneButton = 0x5db9700
        }

        private WindowBase mInvalidCharacterWindow;

        private TextEdit mBotNameTextEdit;
        private Button mGenderMaleButton;
        private Button mGenderFemaleButton;
        private FadeEffect mFadeEffect;
        /// <summary>
        /// The authored fade duration, restored after a fast transition has zeroed it.
        /// </summary>
        private float mFadeTime;
        /// <summary>
        /// The state handed to UINodeShutdown when a fade-out completes.
        /// </summary>
        private CASState mTargetState;
        private Button mDoneButton;

        /// <summary>
        /// Drag-tracking flags, set by mouse-down and by value change and cleared on mouse-up.
        /// </summary>
        private bool mSliderMouseDown = false;
        private bool mValueChanged = false;
        private float mOldPitchSliderValue;
        private Slider mPitchSlider;

        private Button voiceButtonA;
        private Button voiceButtonB;
        private Button voiceButtonC;

        /// <summary>
        /// Handle of the current preview sound; it stays zero until the first preview is played.
        /// </summary>
        private uint mCurrentPlayingSound;

        /// <summary>
        /// Owned by Load and released by Unload.
        /// </summary>
        private static Layout sBasicsLayout = null;
        internal static CABBasicsSheet gSingleton = null;
    }
}
