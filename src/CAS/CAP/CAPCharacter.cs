/*
 * Drives the pet character panel of the create screen, where the user edits the bio, picks traits
 * and previews and tunes the voice. Load builds the layout and stores the panel in gSingleton; the
 * window system then calls Init, which wires the bio controls and calls InitTraits and InitVoice.
 * Every edit goes to the shared CAS model reached through Responder, and the panel refreshes
 * itself from that model's TraitsUpdated, UndoSelected and RedoSelected events. Leaving the
 * Character mid state through SetState either unloads at once or hides the panel and finishes the
 * teardown in OnFadeFinished once the fade ends.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Xml.Serialization;

namespace Sims3.UI.CAS.CAP
{
    public class CAPCharacter : Window, ICASUINode
    {
        const string kHorseSpeechName = "vo_cas_playera_ha";
        const string kCatSpeechName   = "vo_cas_playera_ra";
        const string kDogSpeechName   = "vo_cas_playera_da";
        const string kLittleDogSpeechName = "vo_cas_playera_sa";
        internal const int kDefaultNumTraits = 3;

        private Button mDoneButton;
        private Window mTraitsWindow = null;
        private Window mVoicesWindow = null;
        private Window mBioWindow = null;

        /// <summary>
        /// The first FadeEffect found in EffectList, and its authored duration, which is kept so
        /// Activate can zero the duration for a fast transition and it can be restored later.
        /// </summary>
        private FadeEffect mFadeEffect = null;
        private float mFadeTime;
        /// <summary>
        /// The state passed to SetState on exit, held until OnFadeFinished can forward it to
        /// UINodeShutdown.
        /// </summary>
        private CASState mTargetState = CASState.None;
        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// Handle of the voice preview now playing; 0 means none is playing.
        /// </summary>
        private uint mCurrentPlayingSound = 0;
        /// <summary>
        /// These three fields track one slider drag: the mouse-down flag, whether the value moved
        /// during the drag, and the model pitch from before the drag.
        /// </summary>
        private bool mSliderMouseDown = false;
        private bool mValueChanged = false;
        private float mOldPitchSliderValue = 0.0f;
        private Slider mPitchSlider = null;

        private Button voiceButtonA = null;

        /// <summary>
        /// Controls on UI layout.
        /// </summary>
        public enum ControlIDs : uint
        {
            TraitsWindow = 0x05DB8000,
            VoicesWindow = 0x05DB8001,
            DoneButton = 0x05DB9900,
            BioButton = 0x00004000,
            BioWindow = 0x00004001,
            BioTextEdit = 0x00004002,
            BioTextLabel = 0x00004003,
        };

        private enum TraitsControlId : uint
        {
            TraitEntryIcon = 0x00000020,
            TraitEntryText = 0x00000022,
            TraitsPopupWindow = 0x05E53402,
            TraitsInstructionText = 0x05000001,
            ShowAddTraitsButton = 0x05E53401,
            /// <summary>
            /// The five icon IDs must stay consecutive, because the code reaches icon i as
            /// ExternalTraitIcon1 + i.
            /// </summary>
            ExternalTraitIcon1 = 0x05001001,
            ExternalTraitIcon2 = 0x05001002,
            ExternalTraitIcon3 = 0x05001003,
            ExternalTraitIcon4 = 0x05001004,
            ExternalTraitIcon5 = 0x05001005,
            Randomize = 0xAAAAAAAA,
        };

        /// <summary>
        /// Replaced by the model's MaxTraits in InitTraits; it bounds the slot loops and the icon
        /// layout.
        /// </summary>
        private int mMaxTraits = 5;
        private Text mTraitsInstructionText = null;

        private Button mShowAddTraitsButton = null;

        static Layout sCharacterLayout = null;
        internal static CAPCharacter gSingleton = null;
        internal static readonly Color kTraitAvailableTextColor = new Color(25, 96, 117);
        internal static readonly Color kTraitUnavailableTextColor = new Color(144, 160, 180);
        internal static readonly Color kShadeColor1 = new Color(225, 236, 255);
        internal static readonly Color kShadeColor2 = new Color(206, 226, 249);

        private enum VoiceControlId : uint
        {
            VoiceButtonOne = 0x08000001,
            VoiceSlider = 0x08000004,
        };

        internal static void Load()
        {
            ResourceKey rootKey = ResourceKey.CreateUILayoutKey("CAPCharacter", 0);
            sCharacterLayout = UIManager.LoadLayoutAndAddToWindow(rootKey, UICategory.CAS);
            // The panel is the layout's window with export ID 1; gSingleton stays null if that
            // window is not a CAPCharacter.
            gSingleton = sCharacterLayout.GetWindowByExportID(1) as CAPCharacter;
        }

        private static void Unload()
        {
            // Clearing the singleton before the layout is shut down means nothing reaches this
            // panel through gSingleton during teardown.
            gSingleton = null;

            if (sCharacterLayout != null)
            {
                sCharacterLayout.Shutdown();
                sCharacterLayout.Dispose();
                sCharacterLayout = null;
            }
        }

        public CAPCharacter(uint winHandle) : base(winHandle)
        {
            mTraitsWindow = GetChildByID( (uint)ControlIDs.TraitsWindow, false ) as Window;
            mVoicesWindow = GetChildByID( (uint)ControlIDs.VoicesWindow, false ) as Window;
            // mBioWindow is still null here, so the panel takes the height of the voices window.
            UpdatePanelHeight();
        }

        public override void Init()
        {
            // Only the first FadeEffect is used; if there is none, mFadeEffect stays null and
            // SetState unloads without a fade.
            foreach(object e in EffectList)
            {
                mFadeEffect = e as FadeEffect;
                if(mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

            // Define and add UI event handlers
            mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
            mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

            // Bio Stuff
            mBioWindow = GetChildByID((uint)ControlIDs.BioWindow, true) as Window;
            // The bio caption is filled once from the sim's full name and is not updated
            // afterward.
            string bioLabelText = Responder.Instance.CASModel.CurrentSimDescription.FullName;
            Text caption = mBioWindow.GetChildByID((uint)ControlIDs.BioTextLabel, false) as Text;
            caption.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Character:About", bioLabelText);

            Button bioButton = GetChildByID((uint)ControlIDs.BioButton, true) as Button;
            bioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBioButtonClick);

            TextEdit bioTextEdit = GetChildByID((uint)ControlIDs.BioTextEdit, true) as TextEdit;
            bioTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnBioTextAccept);
            bioTextEdit.Caption = Responder.Instance.CASModel.Bio;

            bioTextEdit.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnBioTextEditFocusChanged);
            bioTextEdit.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnBioTextEditFocusChanged);
            bioTextEdit.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnBioTextEditMouseMove);

            //Traits
            InitTraits();

            //Voice
            InitVoice();
        }

        public override void Dispose()
        {
            // Removes the TraitsUpdated handler added in InitTraits, so the model does not call
            // back into a disposed window.
            Responder.Instance.CASModel.TraitsUpdated -= OnTraitsChanged;

            base.Dispose();
        }

        private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));

            eventArgs.Handled = true;
        }

        private void OnBioButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The bio button acts as a toggle; its selected state shows or hides the bio window,
            // and the panel height is then recomputed to match.
            mBioWindow.Visible = eventArgs.ButtonSelected;
            UpdatePanelHeight();
        }

        private void OnBioTextAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            TextEdit te = sender as TextEdit;
            // The bio is written to the model only when the edit is accepted, not on each
            // keystroke.
            Responder.Instance.CASModel.Bio = te.Caption;
        }

        private void OnBioTextEditFocusChanged(WindowBase sender, UIFocusChangeEventArgs args)
        {
            if (args.FocusAcquired)
            {
                UIManager.SetOverrideCursor(0x1002u);
            }
            else
            {
                UIManager.SetOverrideCursor(0u);
            }
        }

        private void OnBioTextEditMouseMove(WindowBase sender, UIMouseEventArgs args)
        {
            // check if mouse is in a height listing section that doesn't have text (excluding 20px on scroll bar)
            Rect textArea = new Rect(2.0f,4.0f,sender.Area.Width-40,sender.Area.Height-4);
            // The inner area is inset 2 pixels on the left, 4 at the top and 40 on the right, with
            // 4 taken off the height. Inside it the override cursor is cleared, and outside it
            // 0x1002 is set, as the focus handler does.
            if (textArea.Contains(args.MousePosition))
            {
                UIManager.SetOverrideCursor(0u);
            }
            else
            {
                UIManager.SetOverrideCursor(0x1002u);
            }
        }

        private void OnUndo()
        {
            UpdateTraitsUIFromModel();
        }

        private void OnRedo()
        {
            UpdateTraitsUIFromModel();
        }

        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // The same event comes at the end of both fade-out and fade-in; Visible tells them
            // apart.
            if(!Visible)
            {
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }

                CASController.Singleton.Activate(false);
                // Unload is queued as a one-shot simulator task instead of being called from
                // inside this fade event handler.
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                // After a fade-in, this puts back the normal duration that Activate may have set
                // to 0 for a fast transition.
                mFadeEffect.Duration = mFadeTime;
            }
        }

        private void UpdatePanelHeight()
        {
            Rect rect = this.Area;
            Rect voiceArea = mVoicesWindow.Area;
            // By default the panel is as tall as the voices window; while the bio window is shown
            // it grows to the traits window's height.
            rect.Height = voiceArea.Height;
            // if bio exists and is visible
            if ((mBioWindow != null) && (mBioWindow.Visible))
            {
                rect.Height = mTraitsWindow.Area.Height;
            }
            Area = rect;
        }

        #region ICASUINode Members

        public void SetState(CASState state)
        {
            CASMidState m = state.mMidState;
            if (m == CASMidState.Character)
            {
                // doing this makes sure that when you go back to the Character panel from the Custom panel, the Character panel
                // will have the proper buttons visible.
                CASController.Singleton.mCurrUINode = this;
                // Removing before adding keeps one subscription each, however many times the panel
                // re-enters the Character state.
                Responder.Instance.CASModel.UndoSelected -= OnUndo;
                Responder.Instance.CASModel.RedoSelected -= OnRedo;
                Responder.Instance.CASModel.UndoSelected += OnUndo;
                Responder.Instance.CASModel.RedoSelected += OnRedo;
            }
            else
            {
                Sims3.SimIFace.Audio.StartSound("ui_hardwindow_close");
                // unhook the undo and redo selected events
                Responder.Instance.CASModel.UndoSelected -= OnUndo;
                Responder.Instance.CASModel.RedoSelected -= OnRedo;

                // in case we jumped right here to the Custom mode from the Summary screen
                // we need to make sure to unhook all of our stuff in case we come back to the Character mode
                Responder.Instance.CASModel.UndoSelected -= UndoPitchSliderChange;
                // The pitch undo and redo handlers added in InitVoice are removed here as well, so
                // a later reload of the panel does not leave stale subscriptions behind.
                Responder.Instance.CASModel.RedoSelected -= RedoPitchSliderChange;

                mTargetState = state;

                // With no fade effect, or if the panel is already hidden, no fade-finished event
                // would arrive, so shutdown, deactivation and unload all happen right away.
                if ((mFadeEffect == null) || (Visible == false))
                {
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }

                    // Deactivate the controller so the 3D models will be released.
                    CASController.Singleton.Activate(false);

                    Unload();
                }
                else
                {
                    // Hiding starts the fade-out; OnFadeFinished then does the shutdown using
                    // mTargetState.
                    Visible = false;
                }
            }
        }

        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                {
                    // A zero duration makes the fade-in instant; OnFadeFinished restores mFadeTime
                    // afterward.
                    mFadeEffect.Duration = 0;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }

            this.Visible = true;
            Sims3.SimIFace.Audio.StartSound("ui_hardwindow_open");
        }

        #endregion

        private void InitVoice()
        {
            ICASModel model = Responder.Instance.CASModel;
            voiceButtonA = GetChildByID((uint)VoiceControlId.VoiceButtonOne, true) as Button;
            voiceButtonA.Click += OnVoiceButtonClick;

            // The slider used to set the voicePitch ranges from 0-100, so add the field to the keyframe, and then UI sends up a 0-100 
            // value which needs to be converted to 0.0-1.0
            mPitchSlider = GetChildByID((uint)VoiceControlId.VoiceSlider, true) as Slider;
            mPitchSlider.SliderValueChange += OnPitchSliderValueChanged;
            mPitchSlider.MouseUp += OnPitchSliderMouseUp;
            mPitchSlider.MouseDown += OnPitchSliderMouseDown;

            // The model keeps pitch from 0.0 to 1.0 and the slider works in integers, so the value
            // is scaled and truncated. For example, with MaxValue 100, a pitch of 0.375 gives 37.
            mPitchSlider.Value = (int)(model.VoicePitchModifier * mPitchSlider.MaxValue);
            Responder.Instance.CASModel.UndoSelected += UndoPitchSliderChange;
            Responder.Instance.CASModel.RedoSelected += RedoPitchSliderChange;
        }

        private string GetVoiceName()
        {
            // Each species has its own preview sound; any species not listed, Dog included, falls
            // back to the dog sound.
            switch (Responder.Instance.CASModel.Species)
            {
                case CASAgeGenderFlags.Horse:
                    return kHorseSpeechName;
                case CASAgeGenderFlags.Cat:
                    return kCatSpeechName;
                case CASAgeGenderFlags.LittleDog:
                    return kLittleDogSpeechName;
                default:
                case CASAgeGenderFlags.Dog:
                    return kDogSpeechName;
            }
        }

        private float GetAgeValue(CASAgeGenderFlags age)
        {
            // Maps a life stage to its position, 0 for Baby up to 6 for Elder, which is passed as
            // a float sound property. Any other flag value gives 0, the same as Baby.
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

        private void PlayVoicePreview(float voicePitchModifier, float ageVal)
        {
            // Stopping the previous preview first means clicks and drags never stack overlapping
            // voices.
            if (mCurrentPlayingSound != 0)
            {
                Sims3.SimIFace.Audio.StopSound(mCurrentPlayingSound);
                mCurrentPlayingSound = 0;
            }

            // We must set up the aging flag
            mCurrentPlayingSound = Sims3.SimIFace.Audio.CreateSound(GetVoiceName());
            // The age value and pitch are set on the new sound before it starts, so the first
            // syllable already uses them.
            Sims3.SimIFace.Audio.SetSoundProperty(mCurrentPlayingSound, 0x489C3762u, ageVal);
            Sims3.SimIFace.Audio.SetSoundProperty(mCurrentPlayingSound, 0x779A5FF4u, voicePitchModifier);
            Sims3.SimIFace.Audio.StartSoundById(mCurrentPlayingSound);
        }

        private void UndoPitchSliderChange()
        {
            // Undo and redo change the model's pitch, and these handlers copy it back to the
            // slider with the same scale as InitVoice.
            mPitchSlider.Value = (int)(Responder.Instance.CASModel.VoicePitchModifier * mPitchSlider.MaxValue);
        }

        private void RedoPitchSliderChange()
        {
            mPitchSlider.Value = (int)(Responder.Instance.CASModel.VoicePitchModifier * mPitchSlider.MaxValue);
        }

        private void OnPitchSliderValueChanged(WindowBase sender, UIValueChangedEventArgs args)
        {
            // This is the reverse of the scaling in InitVoice; slider 37 of 100 gives 0.37. The
            // model is updated live on each change while the drag runs.
            float sliderVal = (float)mPitchSlider.Value / (float)mPitchSlider.MaxValue;

            Responder.Instance.CASModel.VoicePitchModifier = sliderVal;
            mValueChanged = true;
        }

        private void OnPitchSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            // The commit and preview happen only when a drag that began on the slider also moved
            // it, so a plain click on the slider plays nothing.
            if (mSliderMouseDown && mValueChanged)
            {
                ICASModel model = Responder.Instance.CASModel;
                // RequestSetPitch gets the pitch captured at mouse-down, not the new value, which
                // the model already holds from the live updates.
                model.RequestSetPitch(mOldPitchSliderValue);
                PlayVoicePreview(model.VoicePitchModifier, GetAgeValue(model.Age));
            }
            mSliderMouseDown = false;
            mValueChanged = false;

        }

        private void OnPitchSliderMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            // Records the pitch before the drag so the mouse-up handler can pass it to
            // RequestSetPitch.
            mOldPitchSliderValue = Responder.Instance.CASModel.VoicePitchModifier;
            mSliderMouseDown = true;
        }

        private void OnVoiceButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            ICASModel model = Responder.Instance.CASModel;
            PlayVoicePreview(model.VoicePitchModifier, GetAgeValue(model.Age));
        }

        #region Traits Stuff

        #region Comparison Methods

        internal static int CompareTraits(ITraitEntryInfo traitA, ITraitEntryInfo traitB)
        {
            // Get some Strings
            bool isFemale = Responder.Instance.CASModel.Gender == CASAgeGenderFlags.Female;
            // Trait names are localized using the current sim's gender, so the sort order follows
            // the text the user sees.
            string traitALocal = Responder.Instance.LocalizationModel.LocalizeString(isFemale, traitA.TraitNameInfo);
            string traitBLocal = Responder.Instance.LocalizationModel.LocalizeString(isFemale, traitB.TraitNameInfo);

            return traitALocal.CompareTo(traitBLocal);
        }

        internal static UIImage GetTraitIcon(ITraitEntryInfo trait)
        {
            // A trait without an icon key shows as an empty slot image and no load is tried.
            if (trait.IconKey == ResourceKey.kInvalidResourceKey)
            {
                return null;
            }

            return UIManager.LoadUIImage(trait.IconKey);
        }

        #endregion

        #region Init

        private void InitTraits()
        {
            mShowAddTraitsButton = GetChildByID((uint)TraitsControlId.ShowAddTraitsButton, true) as Button;
            mShowAddTraitsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);

            mTraitsInstructionText = mTraitsWindow.GetChildByID((uint)TraitsControlId.TraitsInstructionText, true) as Text;

            Button traitsRandomizeButton = GetChildByID((uint)TraitsControlId.Randomize, true) as Button;
            traitsRandomizeButton.Click += OnTraitsRandomizeClick;

            ICASModel model = Responder.Instance.CASModel;
            model.TraitsUpdated += OnTraitsChanged;

            mMaxTraits = model.MaxTraits;
            // Only the first MaxTraits slot buttons are wired; each one opens the same picker as
            // the add-traits button.
            for (int i = 0; i < mMaxTraits; ++i)
            {
                Button traitButton = mTraitsWindow.GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)i, 
                    true) as Button;
                if (traitButton != null)
                {
                    // Bring up the scrollable traits dialog
                    traitButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
                    traitButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);
                }
            }

            // Layout runs before filling, so slots beyond MaxTraits are already hidden when the
            // grid is drawn.
            UpdateTraitIconPositions();
            UpdateExternalGrid();

            Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TraitsOpened);
        }

        #endregion

        #region Main Window

        private void UpdateExternalTraitIcon(int index, ITraitEntryInfo trait)
        {
            Button traitButton = mTraitsWindow.GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)index, 
                true) as Button;
            if (traitButton != null)
            {
                MultiDrawable baseD = traitButton.Drawable as MultiDrawable;
                // Layer 1 of the button's drawable holds the trait image; if that layer is not an
                // IconDrawable, the image is left unchanged but the tag and tooltip are still set.
                IconDrawable icon = baseD[1] as IconDrawable;
                if(icon != null)
                {
                    icon.Image = (trait == null) ? null : GetTraitIcon(trait);
                    traitButton.Invalidate();
                }

                ////////// Tooltips ///////////////
                traitButton.Tag = trait;
                if (trait == null)
                {
                    traitButton.CreateTooltipCallbackFunction = null;
                }
                else
                {
                    traitButton.CreateTooltipCallbackFunction = CreateExternalTraitsTooltip;
                }
            }
        }

        private void UpdateExternalGrid()
        {
            List<ITraitEntryInfo> traitsList = Responder.Instance.CASModel.GetCurrentTraits();

            // The traits are sorted by localized name, so slots fill in alphabetical order and not
            // in model order.
            traitsList.Sort(CompareTraits);

            int i = 0;
            foreach (ITraitEntryInfo traitInfo in traitsList)
            {
                UpdateExternalTraitIcon(i, traitInfo);
                i++;
            }

            // Slots left after the current traits are cleared, so traits the sim no longer has do
            // not leave icons behind. For example, 2 traits with MaxTraits 5 fill slots 0 and 1
            // and clear 2 to 4.
            for (int j = i; j < mMaxTraits; j++)
            {
                UpdateExternalTraitIcon(j, null);
            }

            mTraitsInstructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString((traitsList.Count == 0) ? "Ui/Caption/CAS/Traits:AddTraits" : "Ui/Caption/CAS/Traits:ChangeTraits");
        }

        private void UpdateTraitIconPositions()
        {
            // Icon 3 is the anchor and icon 2 gives the gap between neighbouring icons; the row of
            // MaxTraits icons is centred on icon 3's centre. For example, with width 40, spacing
            // 10 and icon 3 at x 200, the centre is 220; 5 icons start at 100 and keep icon 3 at
            // 200, while 3 icons start at 150.
            WindowBase icon1 = GetChildByID((uint)TraitsControlId.ExternalTraitIcon3, true);
            WindowBase iconName = GetChildByID((uint)TraitsControlId.ExternalTraitIcon2, true);

            float iconSize = icon1.Area.Width;
            float centerX = icon1.Position.x + iconSize * 0.5f;
            float spacing = icon1.Position.x - iconName.Position.x - iconSize;
            float y = icon1.Position.y;

            float x = centerX - mMaxTraits * 0.5f * iconSize - (mMaxTraits * 0.5f - 0.5f) * spacing;

            int i = 0;
            for (; i < mMaxTraits; ++i)
            {
                WindowBase icon = GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)i, true);
                icon.Position = new Vector2(x + i*(iconSize + spacing), y);
            }

            // The slots from MaxTraits up to the fixed five are hidden; the bound of 5 matches the
            // five icon IDs.
            for (; i < 5; ++i)
            {
                WindowBase icon = GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)i, true);
                icon.Visible = false;
            }
        }

        private void UpdateTraitsUIFromModel()
        {
            UpdateExternalGrid();
        }

        private Tooltip CreateExternalTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
        {
            // The tooltip is placed at the button's top-right corner, and the point is converted
            // to screen space through the button's parent.
            tooltipPosition = new Vector2(parent.Area.BottomRight.x, parent.Area.TopLeft.y);
            tooltipPosition = parent.Parent.WindowToScreen(tooltipPosition);

            bool isFemale = Responder.Instance.CASModel.Gender == CASAgeGenderFlags.Female;

            ITraitEntryInfo trait;
            if (parent.Tag is ITraitEntryInfo)
            {
                trait = (ITraitEntryInfo)parent.Tag;
                // The tooltip gets the sim's full current trait list along with the hovered trait.
                return new CASTraitsTooltip(trait, Responder.Instance.CASModel.GetCurrentTraits(), isFemale);
            }

            return null;
        }


        void OnTraitsRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.RandomizeTraits();
        }

        #endregion

        #region Model Change Handler

        void OnTraitsChanged()
        {
            UpdateExternalGrid();
        }

        #endregion

        #region DO IT BUTTON Dialog removal

        void OnTraitsIconMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Both handlers queue the picker as a one-shot simulator task and do not open it
            // inside the UI event.
            Simulator.AddObject(new OneShotFunctionTask(ShowTraitsDialogTask));
        }

        void OnShowTraitsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowTraitsDialogTask));
        }

        void ShowTraitsDialogTask()
        {
            ICASModel model = Responder.Instance.CASModel;
            CASAgeGenderFlags age = model.Age;

            // The Done button stays disabled while the picker is open, so the user cannot leave
            // the panel in the middle of a choice.
            mDoneButton.Enabled = false;

            // Current sim's traits if they have any
            Dictionary<ulong, ITraitEntryInfo> currentSimTraits = new Dictionary<ulong, ITraitEntryInfo>();
            foreach (ITraitEntryInfo trait in model.GetCurrentTraits())
            {
                // The traits are keyed by GUID; two current traits with the same GUID would make
                // Add throw.
                currentSimTraits.Add(trait.TraitGuid, trait);
            }

            // All the available traits for this sim
            List<ITraitEntryInfo> availableTraits = new List<ITraitEntryInfo>();
            // Age and species flags are combined and converted once, and only traits valid for
            // that combination are offered.
            CASAGSAvailabilityFlags theCasAgsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(age | model.Species);
            foreach (ITraitEntryInfo trait in model.GetDictionaryTraits())
            {
                if (trait.TraitValidForAgeSpecies(theCasAgsFlags))
                {
                    availableTraits.Add(trait);
                }
            }

            // Call the picker dialog
            List<ulong> pickedTraits = null;
            // The background panels are darkened only for as long as the picker is open.
            CASController.DarkenBackgroundPanels(true);

            // Show returns only after the user closes the picker, and it returns the chosen trait
            // GUIDs or null.
            pickedTraits = TraitsPickerDialog.Show(model.CurrentSimDescription, model.MaxTraits, currentSimTraits, availableTraits, null, true, true, false, true);

            CASController.DarkenBackgroundPanels(false);

            // Add the picked traits
            if (pickedTraits != null)
            {
                // The result goes to the model, which raises TraitsUpdated, and OnTraitsChanged
                // then redraws the grid.
                Responder.Instance.CASModel.RequestSetTraits(pickedTraits, false);
            }
            else
            {
                // A null result is sent on as an empty GUID list, not skipped.
                Responder.Instance.CASModel.RequestSetTraits(new List<ulong>(), false);
            }

            mDoneButton.Enabled = true;
        }

        #endregion

        #endregion
    }
}
