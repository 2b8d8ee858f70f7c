/*
 * Drives the sound and music pages of the options dialog, and declares control IDs and setting
 * snapshots used by its other pages. Sound settings are read through GetSettingValue into a
 * SoundData snapshot and shown on sliders, buttons and an output menu. The control handlers edit
 * only the pending copy mNewSoundData, and ApplySoundChanges writes the fields that differ from
 * mOldSoundData to DeviceConfig, then makes the two equal. The music page merges a base XML file
 * and one file per installed product into per-filter dictionaries of genre to song list, adds a
 * grid button for each new genre, and appends the player's custom songs. The song table shows
 * either every song of a non-stereo filter or one stereo genre; previews save the game's music
 * mode, set it to 0 and restore it when stopped.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using System.Xml;

namespace Sims3.UI
{
    public partial class OptionsDialog : ModalDialog
    {
        // What tab is selected
        static ControlIDs mSelectedTab = ControlIDs.GraphicsTab;

        /// <summary>
        /// Numeric IDs of the dialog's tabs, container and bottom buttons, used to find windows in
        /// the layout. Several numbers recur in the enums below; for instance SeasonsTab has the
        /// same value as ExtendedGamePlayIDs.EnableAgingButton. An ID therefore names a control
        /// only together with its enum and the window it is looked up in.
        /// </summary>
        enum ControlIDs : uint
        {
            TabContainer = 0xA83F6200,

            GraphicsTab = 0xA83F6201,
            SoundTab = 0xA83F6202,
            GamePlayTab = 0xA83F6203,
            VideoTab = 0xA83F6204,
            MusicTab = 0xA83F6205,
            NetworkTab = 0x0C8858D0,

            ContainerWindow = 0xA83F6206,

            OkButton = 0xA83F6208,
            CancelButton = 0xA83F6209,
            ApplyButton = 0xA83F620A,

            ExpandedGamePlayTab = 0xA83F6255,
            SeasonsTab = 0xA83F6256,
            EnvironmentTab = 0xA83F6257,
            SeasonsEnvironmentTab = 0xA83F6258,

            DemographicsTab = 0x0DC34FD0,

            FacebookUnlinkButton = 0x0B345260
        };

        /// <summary>
        /// IDs of the demographics page controls. EnableStoryProgressionButton has the same value
        /// as ControlIDs.EnvironmentTab, so the two are told apart only by where they are looked
        /// up.
        /// </summary>
        enum DemographicsIDs : uint
        {
            EnableStoryProgressionButton = 0xA83F6257,
            VampiresButton = 0x0DC36F80,
            WerewolvesButton = 0x0DC36F90,
            PetsButton = 0x0DC36FA0,
            CelebritiesButton = 0x0DC36FC0,
            FairiesButton = 0x0DC36FD0,
            WitchesButton = 0x0DC36FE0,
            HorsesButton = 0x0DC36FF0,

            OptOutCelebButton = 0x0DC4A080,

            DemographicsDefaultButton = 0x0DC37410,

            DemographicsWindow = 0x0DC255B0,
            PopulateWorldWindow = 0x0DC8C8B0,
            OptOutCelebsWindow = 0x0DC8B0D0,
        };

        /// <summary>
        /// IDs of the extended gameplay page. Each human life stage has a slider, a value text and
        /// a description, numbered consecutively in that order.
        /// </summary>
        enum ExtendedGamePlayIDs : uint
        {
            EnableAgingButton = 0xA83F6256,
            AutonomySlider = 0xA83F625A,
            AutonomyText = 0xA83F625B,
            AgingIntervalSlider = 0xA83F625C,
            AgingIntervalText = 0xA83F625D,
            AgingIntervalDesc = 0xA83F625E,
            SuppressOpportunitiesDialogsButton = 0xA83F6266,

            AgingStageLengthBabySlider = 0xB4B9F801,
            AgingStageLengthBabyText = 0xB4B9F802,
            AgingStageLengthBabyDesc = 0xB4B9F803,
            AgingStageLengthToddlerSlider = 0xB4B9F804,
            AgingStageLengthToddlerText = 0xB4B9F805,
            AgingStageLengthToddlerDesc = 0xB4B9F806,
            AgingStageLengthChildSlider = 0xB4B9F807,
            AgingStageLengthChildText = 0xB4B9F808,
            AgingStageLengthChildDesc = 0xB4B9F809,
            AgingStageLengthTeenSlider = 0xB4B9F80A,
            AgingStageLengthTeenText = 0xB4B9F80B,
            AgingStageLengthTeenDesc = 0xB4B9F80C,
            AgingStageLengthYoungAdultSlider = 0xB4B9F80D,
            AgingStageLengthYoungAdultText = 0xB4B9F80E,
            AgingStageLengthYoungAdultDesc = 0xB4B9F80F,
            AgingStageLengthAdultSlider = 0xB4B9F810,
            AgingStageLengthAdultText = 0xB4B9F811,
            AgingStageLengthAdultDesc = 0xB4B9F812,
            AgingStageLengthElderMinimumSlider = 0xB4B9F813,
            AgingStageLengthElderMinimumText = 0xB4B9F814,
            AgingStageLengthElderMinimumDesc = 0xB4B9F815,
            ExtendedGamePlayWindow = 0xB4B9F816,
            ExtendedGameplayRestoreDefaultsButton = 0xB4B9F817,
            AgingStageLengthSpeciesCombo = 0xB4B9F818,

            DisableAutonomyForSelectedSim = 0xB4B9F820,
            PetAutonomyHolder = 0xB4B9F821,
            PetAutonomySlider = 0xB4B9F822,
            PetAutonomyText = 0xB4B9F823,
            CheckBoxHolder = 0xB4B9F824,
            HumanAgeSliderPanel = 0xB4B9F830,
            PetAgeSliderPanel = 0xB4B9F831,
        };

        /// <summary>
        /// IDs of the basic gameplay page's toggles, combos and restore-defaults button; Unused has
        /// the same value as ControlIDs.ExpandedGamePlayTab.
        /// </summary>
        enum GamePlayIDs : uint
        {
            GamePlayWindow = 0xA83F6250,

            EdgeScrollingButton = 0xA83F6251,
            RunSimMinimizedButton = 0xA83F6252,
            TwelveHourclockButton = 0xA83F6253,
            ContentWarningButton = 0xA83F6254,

            Unused = 0xA83F6255,

            EnableTutorialButton = 0xA83F6258,
            GameplayRestoreDefaultsButton = 0xA83F6259,
            InvertHorizontalCameraButton = 0xA83F625F,
            InvertVerticalCameraButton = 0xA83F6260,
            ResetTutorialButton = 0xA83F6261,
            EnableTombResetsButton = 0xA83F6262,
            TutorialToResetCombo = 0xA83F6263,
            EnableInGameStoreButton = 0xA83F6264,
            EnableTelemetryButton = 0xA83F6265,
            EnableMemoriesCombo = 0x0B303980,
            EnableInteractiveLoading = 0x0FDC2830,
        };

        /// <summary>
        /// Slider handlers copy the value into the pending mNewSoundData only, and nothing reaches
        /// DeviceConfig until ApplySoundChanges runs. A sender that is not a Slider is ignored.
        /// </summary>
        void OnMusicSliderChanged(WindowBase sender,
            UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                mNewSoundData.mMusicLevel = (uint)slider.Value;
            }
        }                

        /// <summary>
        /// Same pattern for the ambient level: the int slider value is cast to uint and stored
        /// unchanged, with no offset.
        /// </summary>
        void OnAmbientSliderChanged(WindowBase sender,
            UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                mNewSoundData.mAmbientLevel = (uint)slider.Value;
            }
        }

        /// <summary>
        /// Mute handlers copy the button's Selected state into the pending flag. ApplySoundChanges
        /// later writes that flag as 1 or 0.
        /// </summary>
        protected void OnVoiceMuteClick(WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                mNewSoundData.mVoiceMute = btn.Selected;
            }
        }

        /// <summary>
        /// Same copy of Selected into the pending sound-effects mute flag.
        /// </summary>
        protected void OnSoundEffectsMuteClick(WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                mNewSoundData.mSoundFXMute = btn.Selected;
            }
        }

        /// <summary>
        /// Same copy of Selected into the pending music mute flag.
        /// </summary>
        protected void OnMusicMuteClick(WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                mNewSoundData.mMusicMute = btn.Selected;
            }
        }         

        /// <summary>
        /// Same copy of Selected into the pending ambient mute flag.
        /// </summary>
        protected void OnAmbientMuteClick(WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                mNewSoundData.mAmbientMute = btn.Selected;
            }
        }

        /// <summary>
        /// Unlike the level sliders, audio quality also passes mAudioQualityText to SetSliderState
        /// so the caption is refreshed with the same value. The stored slider value is zero-based,
        /// and ApplySoundChanges adds one when writing it.
        /// </summary>
        void OnAudioQualitySliderChanged(WindowBase sender,
            UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                mNewSoundData.mAudioQuality = (uint)slider.Value;
                SetSliderState(mAudioQualitySlider, mAudioQualityText,
                    slider.Value);
            }
        }

        /// <summary>
        /// Focus mute follows the same pattern and is applied as 1 or 0.
        /// </summary>
        void OnFocusMuteClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                mNewSoundData.mFocusMute = btn.Selected;
            }
        }

        /// <summary>
        /// Fills the output-mode dropdown with three localized captions and selects the stored
        /// mode. The order of the three Add calls fixes each caption's menu index, so it must match
        /// the stored numbering after the shift below. fromDefault is passed straight through to
        /// GetSettingValue.
        /// </summary>
        private void SetupAudioOutputMenu(bool fromDefault, ref SoundData soundDataToChange)
        {
            mAudioOutputModeMenu.ValueList.Clear();
            


            mAudioOutputModeMenu.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:AudioOutputMode2"));
            mAudioOutputModeMenu.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:AudioOutputMode4"));
            mAudioOutputModeMenu.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:AudioOutputMode5"));



            UInt32 value1 = 0;
            GetSettingValue(kAudioOutputModeKey, out value1, fromDefault);

            // The stored output mode is one-based while the menu index is zero-based. A stored 2
            // becomes index 1, the second caption, and ApplySoundChanges adds 1 back before
            // writing.
            value1--;
            soundDataToChange.mAudioOutputMode = value1;
            mAudioOutputModeMenu.CurrentSelection = value1;


        }

        /// <summary>
        /// Reads every sound setting through GetSettingValue, passing fromDefault along, stores it
        /// in soundDataToChange and sets the matching control. After the call, each control shows
        /// the value held in that snapshot. The output menu is set up last.
        /// </summary>
        void SetupSoundControls(bool fromDefault, ref SoundData soundDataToChange)
        {
            UInt32 value1 = 0;
            // Audio quality is stored one-based, like the output mode, and is decremented only
            // when GetSettingValue reports success. A stored 3 puts the slider on step 2, and
            // ApplySoundChanges writes the step plus one.
            if (GetSettingValue(kAudioQualityKey, out value1, fromDefault))
            {
                value1--;
            }
            SetSliderState(mAudioQualitySlider, mAudioQualityText, (int)value1);

            soundDataToChange.mAudioQuality = value1;

            // Voice
            value1 = 0;
            // Level settings have no offset: the number read goes straight into the snapshot and
            // onto the slider.
            GetSettingValue(kVoiceLevelKey, out value1, fromDefault);
            soundDataToChange.mVoiceLevel = value1;
            mVoiceSlider.Value = (int)value1;           

            // SoundEffects
            value1 = 0;
            GetSettingValue(kSoundFXLevelKey, out value1, fromDefault);
            soundDataToChange.mSoundFXLevel = value1;
            mSoundEffectsSlider.Value = (int)value1;

            // Music
            value1 = 0;
            GetSettingValue(kMusicLevelKey, out value1, fromDefault);
            soundDataToChange.mMusicLevel = value1;
            mMusicSlider.Value = (int)value1;
          
            // Ambient
            value1 = 0;
            GetSettingValue(kAmbientLevelKey, out value1, fromDefault);
            soundDataToChange.mAmbientLevel = value1;
            mAmbientSlider.Value = (int)value1;           

            // Voice Mute
            value1 = 0;
            // Mute settings are stored as integers, and any nonzero value counts as muted.
            // ApplySoundChanges writes them back as exactly 1 or 0.
            GetSettingValue(kVoiceMuteKey, out value1, fromDefault);
            soundDataToChange.mVoiceMute = (value1 == 0) ? false : true;          
            mVoiceMuteButton.Selected = soundDataToChange.mVoiceMute;

            // SoundEffects Mute
            value1 = 0;
            GetSettingValue(kSoundFXMuteKey, out value1, fromDefault);
            soundDataToChange.mSoundFXMute = (value1 == 0) ? false : true;            
            mSoundEffectsMuteButton.Selected = soundDataToChange.mSoundFXMute;

            // Music Mute
            value1 = 0;
            GetSettingValue(kMusicMuteKey, out value1, fromDefault);
            soundDataToChange.mMusicMute = (value1 == 0) ? false : true;           
            mMusicMuteButton.Selected = soundDataToChange.mMusicMute;

            // Ambient Mute
            value1 = 0;
            GetSettingValue(kAmbientMuteKey, out value1, fromDefault);
            soundDataToChange.mAmbientMute = (value1 == 0) ? false : true;
            mAmbientMuteButton.Selected = soundDataToChange.mAmbientMute;

            value1 = 0;
            // Focus mute uses the same rule that nonzero means true.
            GetSettingValue(kFocusMuteKey, out value1, fromDefault);
            soundDataToChange.mFocusMute = (value1 == 0) ? false : true;
            mFocusMuteButton.Selected = soundDataToChange.mFocusMute;

            // The output menu is filled with the same target snapshot, so mAudioOutputMode lands
            // in the same structure as the other fields.
            SetupAudioOutputMenu(fromDefault, ref soundDataToChange);
            // When the current settings are loaded, the pending snapshot is set equal to the saved
            // one. ApplySoundChanges then finds no difference until a handler changes a field.
            // When fromDefault is true, the pending snapshot is left as it is.
            if (!fromDefault)
            {
                mNewSoundData = mOldSoundData;              
            }

        }

        /// <summary>
        /// Writes back only the fields in which the pending snapshot differs from the saved one,
        /// each under the key it was read from. The load offsets are undone on the way: quality and
        /// output mode get +1, and mutes are written as 1 or 0. Each write sets mOptionsDirty, and
        /// one OptionsChanged telemetry event is posted if the flag is set, including when it was
        /// already set before this call. The saved snapshot then takes the pending values, so a
        /// second apply with no edits in between writes nothing.
        /// </summary>
        void ApplySoundChanges()
        {
            if (mNewSoundData.mAudioQuality != mOldSoundData.mAudioQuality)
            {
                // The +1 reverses the decrement in SetupSoundControls, so slider step 0 is written
                // as 1.
                DeviceConfig.SetOption(kAudioQualityKey,
                    mNewSoundData.mAudioQuality + 1);
                mOptionsDirty = true;
            }

            if (mNewSoundData.mVoiceLevel != mOldSoundData.mVoiceLevel)
            {
                DeviceConfig.SetOption(kVoiceLevelKey,
                    mNewSoundData.mVoiceLevel);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mSoundFXLevel != mOldSoundData.mSoundFXLevel)
            {               
                DeviceConfig.SetOption(kSoundFXLevelKey,
                    mNewSoundData.mSoundFXLevel);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mMusicLevel != mOldSoundData.mMusicLevel)
            {                
                DeviceConfig.SetOption(kMusicLevelKey,
                    mNewSoundData.mMusicLevel);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mAmbientLevel != mOldSoundData.mAmbientLevel)
            {                
                DeviceConfig.SetOption(kAmbientLevelKey,
                    mNewSoundData.mAmbientLevel);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mVoiceMute != mOldSoundData.mVoiceMute)
            {
                DeviceConfig.SetOption(kVoiceMuteKey,
                    mNewSoundData.mVoiceMute ? (UInt32)1 : (UInt32)0);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mSoundFXMute != mOldSoundData.mSoundFXMute)
            {
                DeviceConfig.SetOption(kSoundFXMuteKey,
                    mNewSoundData.mSoundFXMute ? (UInt32)1 : (UInt32)0);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mMusicMute != mOldSoundData.mMusicMute)
            {
                DeviceConfig.SetOption(kMusicMuteKey,
                    mNewSoundData.mMusicMute ? (UInt32)1 : (UInt32)0);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mAmbientMute != mOldSoundData.mAmbientMute)
            {
                DeviceConfig.SetOption(kAmbientMuteKey,
                    mNewSoundData.mAmbientMute ? (UInt32)1 : (UInt32)0);
                mOptionsDirty = true;
            }
            if (mNewSoundData.mFocusMute != mOldSoundData.mFocusMute)
            {
                DeviceConfig.SetOption(kFocusMuteKey,
                    mNewSoundData.mFocusMute ? (UInt32)1 : (UInt32)0);
                mOptionsDirty = true;
            }           
            if (mNewSoundData.mAudioOutputMode != mOldSoundData.mAudioOutputMode)
            {
                // Same shift back for the output mode: menu index 2 is written as 3.
                DeviceConfig.SetOption(kAudioOutputModeKey,
                    mNewSoundData.mAudioOutputMode + 1);
                mOptionsDirty = true;
            }

            if (mOptionsDirty)
            {
                World.PostTelemetryEvent(World.TelemetryEventID.OptionsChanged, 0, 0);
            }
            mOldSoundData = mNewSoundData;
        }

        #region Music

        /// <summary>
        /// Holds one song: the key passed to Audio for preview, plus the title and artist shown in
        /// the table. The empty constructor lets LoadCustomSongData hand a blank object to
        /// GetCustomMusicInfo by ref.
        /// </summary>
        public class SongData
        {
            public string mSongKey = null;
            public string mSongName = null;
            public string mArtist = null;

            public SongData(string sKey, string sName, string sArtist)
            {
                mSongKey = sKey;
                mSongName = sName;
                mArtist = sArtist;
            }

            public SongData()
            {
            }
        }

        /// <summary>
        /// Binds a SongData to one table row. It creates a text cell controller for each of the two
        /// columns and keeps the song key, so OnPreviewClicked can read it back through
        /// row.RowController.
        /// </summary>
        public class SongDataRowController
        {
            /// <summary>
            /// Column positions in the row's cell windows. The Title and Artist setters read
            /// controllers 0 and 1, which line up only because the constructor adds the controllers
            /// in this order.
            /// </summary>
            enum ColumnIds
            {
                kTitle = 0,
                kArtist,
            };
            private TableRow mRow;
            private TableContainer mTable;
            /// <summary>
            /// Starts empty and is replaced by the entry's key in the constructor.
            /// </summary>
            private string mAudioKey = string.Empty;
            
            public SongDataRowController(TableRow row, TableContainer table, SongData entry)
            {
                mRow = row;
                mTable = table;

                List<CellController> newCellControllers = mRow.CellControllers;
                List<WindowBase> newCellWindows = mRow.CellWindows;

                newCellControllers.Add(new TableTextController(newCellWindows[(int)ColumnIds.kTitle]));
                newCellControllers.Add(new TableTextController(newCellWindows[(int)ColumnIds.kArtist]));

                // The controllers must be added before Title and Artist are set, because each
                // setter does nothing while the row has too few controllers for its index.
                this.Title = entry.mSongName;
                this.Artist = entry.mArtist;

                mAudioKey = entry.mSongKey;
            }

            /// <summary>
            /// Write-only property. It writes into the first cell controller if one exists and is a
            /// TableTextController; otherwise it silently does nothing.
            /// </summary>
            public string Title
            {
                set
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 0)
                    {
                        TableTextController tableTextController = cellControllers[0] as TableTextController;
                        if (tableTextController != null)
                        {
                            tableTextController.Entry = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Same as Title for the second column, so the row needs at least two controllers.
            /// </summary>
            public string Artist
            {
                set
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 1)
                    {
                        TableTextController tableTextController = cellControllers[1] as TableTextController;
                        if (tableTextController != null)
                        {
                            tableTextController.Entry = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Key used to start the preview; OnPreviewClicked checks it against string.Empty
            /// before playing.
            /// </summary>
            public string SoundKey
            {
                get
                {
                    return mAudioKey;
                }
            }
        }

        /// <summary>
        /// Finds the music page's windows by ID and wires the genre grid, song table, preview
        /// button and five music-selection buttons. Only then does it call SetupMusicControls,
        /// which needs the genre grid and song table already assigned, because loading adds genre
        /// buttons and fills the table.
        /// </summary>
        private void InitMusicOptions()
        {
            mMusicWindow = mModalDialogWindow.GetChildByID(0xA83F6290, true) as Window;

            mButtonHolderWindow = mModalDialogWindow.GetChildByID(0xA83F6298, true) as Window;

            mItemGridGenreButtons = mModalDialogWindow.GetChildByID(0xA83F6299, true) as ItemGrid;

            mItemGridGenreButtons.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnItemSelectionChanged);

            mSongTable = mModalDialogWindow.GetChildByID(0xA83F6296, true) as TableContainer;

            mSongTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnSongTableSelectionChanged);

            mPreviewButton = mModalDialogWindow.GetChildByID(0xA83F6297, true) as Button;

            mPreviewButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPreviewClicked);

            // All five selection buttons share one handler, which tells them apart by sender.ID.
            Button button = mModalDialogWindow.GetChildByID(0xA83F6291, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                        OnMusicSelectionClicked);

            button = mModalDialogWindow.GetChildByID(0xA83F6292, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                        OnMusicSelectionClicked);

            button = mModalDialogWindow.GetChildByID(0xA83F6293, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                        OnMusicSelectionClicked);

            button = mModalDialogWindow.GetChildByID(0xA83F6294, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                        OnMusicSelectionClicked);

            button = mModalDialogWindow.GetChildByID(0xA83F6295, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                        OnMusicSelectionClicked);

            SetupMusicControls();
        }

        /// <summary>
        /// Sets the filter from the clicked selection button and rebuilds the table. Only the
        /// stereo filter shows the genre button holder, because only that view lists one genre at a
        /// time; the other filters list every genre together. An ID that matches no case leaves the
        /// filter unchanged.
        /// </summary>
        private void OnMusicSelectionClicked(WindowBase sender,
            UIButtonClickEventArgs eventArgs)
        {
            switch ((MusicSelectIDs)sender.ID)
            {
                case MusicSelectIDs.ButtonStereo:
                    mButtonHolderWindow.Visible = true;
                    mCurrentFilterIndex = MusicTypeIndex.kStereo;                    
                    break;

                case MusicSelectIDs.ButtonBuild:
                    mButtonHolderWindow.Visible = false;
                    mCurrentFilterIndex = MusicTypeIndex.kBuild;
                    break;

                case MusicSelectIDs.ButtonBuy:
                    mButtonHolderWindow.Visible = false;
                    mCurrentFilterIndex = MusicTypeIndex.kBuy;
                    break;

                case MusicSelectIDs.ButtonMap:
                    mButtonHolderWindow.Visible = false;
                    mCurrentFilterIndex = MusicTypeIndex.kMap;                    
                    break;

                case MusicSelectIDs.ButtonCAS:
                    mButtonHolderWindow.Visible = false;
                    mCurrentFilterIndex = MusicTypeIndex.kCAS;                   
                    break;
            }

            // Runs even when the filter did not change, so clicking the current button rebuilds
            // the same list.
            UpdateTable();
        }

        /// <summary>
        /// Any running preview is stopped first and the saved music mode restored. Then, if a row
        /// is selected, the current music mode is saved, set to 0 and the row's key is started.
        /// Clicking while a song plays with a row still selected therefore restarts that row's song
        /// rather than only stopping it. With no selection (SelectedItem below 0), the click only
        /// stops the preview.
        /// </summary>
        private void OnPreviewClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // mSongPlaying holds the handle returned by StartSound or StartSoundMP3, and 0 means
            // no preview is playing; StopPreview uses the same convention.
            if (mSongPlaying != 0)
            {
                Audio.StopSound(mSongPlaying);
                mSongPlaying = 0;
                mOptionsModel.CurMusicMode = mCurrentMusicMode;
            }

            if (mSongTable.SelectedItem >= 0)
            {
                TableRow row = mSongTable.GetRow(mSongTable.SelectedItem);
                SongDataRowController controller = row.RowController as SongDataRowController;

                if (row != null && controller.SoundKey != string.Empty)
                {
                    mCurrentMusicMode = mOptionsModel.CurMusicMode;
                    mOptionsModel.CurMusicMode = 0;

                    // Custom songs are added only to the stereo filter under the Custom genre, and
                    // only that combination plays through StartSoundMP3. Every other combination
                    // uses StartSound with a regular sound key.
                    if (mCurrentGenre != kCustomGenreString ||
                        mCurrentFilterIndex != MusicTypeIndex.kStereo)
                    {
                        mSongPlaying = Audio.StartSound(controller.SoundKey);
                    }
                    else
                    {
                        mSongPlaying = Audio.StartSoundMP3(controller.SoundKey);
                    }
                }
            }

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Selecting a row only plays the UI click sound; OnPreviewClicked reads the selection
        /// later.
        /// </summary>
        private void OnSongTableSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {           
            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// Reads the genre from the selected grid cell's tag, which AddGenreButton and
        /// LoadCustomSongData set to the genre name. A null or empty tag is ignored, leaving the
        /// current genre and table unchanged, though the event is still marked handled.
        /// </summary>
        private void OnItemSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            object tag = mItemGridGenreButtons.SelectedTag;
            string genre = tag as string;

            if (genre != null && genre != string.Empty)
            {
                Audio.StartSound("ui_tertiary_button");
                mCurrentGenre = genre;
                UpdateTable();
            }

            eventArgs.Handled = true;
            return;
        }

        /// <summary>
        /// Builds the music catalog. It starts on the stereo filter and loads the base MusicEntries
        /// file, then one file per installed product named MusicEntries followed by the
        /// ProductVersion enum name, and finally the user's custom songs.
        /// </summary>
        private void SetupMusicControls()
        {
            mCurrentFilterIndex = MusicTypeIndex.kStereo;

            LoadXmlData("MusicEntries");

            // We need to build the complete entry name.
            List<string> mLoadOrderedFileList = new List<string>();
            string fileName = null;
            // Enum.GetValues returns the values sorted by value, so the list is built in that
            // order and then loaded in reverse below.
            foreach (ProductVersion version in (ProductVersion[])Enum.GetValues(typeof(ProductVersion)))
            {
                if (GameUtils.IsInstalled(version))
                {
                    fileName = Enum.GetName(typeof(ProductVersion), version);
                    fileName = "MusicEntries" + fileName;
                    mLoadOrderedFileList.Add(fileName);
                }
            }

            // Loading from the end matters because LoadSongData appends to an existing genre's
            // list and adds a genre button only the first time it sees a genre. With products A
            // and B installed, A having the lower value, files load as base, B, A. B's songs
            // therefore follow the base songs in a shared genre, and B's new genres get buttons
            // before A's.
            for (int i = mLoadOrderedFileList.Count - 1; i >= 0; i--)
            {
                LoadXmlData(mLoadOrderedFileList[i]);
            }

            // Custom songs are loaded last, so the Custom button comes after every genre button
            // from the XML files.
            LoadCustomSongData();
        }

        /// <summary>
        /// Loads one music XML by name and merges its MusicSelection section into mMusicData. It
        /// returns false only when the simulator returns no document. Any exception while reading,
        /// such as a missing attribute, is swallowed and the method still returns true, keeping the
        /// songs added before the failure.
        /// </summary>
        private bool LoadXmlData(string xmlFileName)
        {            
            {
                try
                {
                    XmlDocument xmlDocument = Simulator.LoadXML(xmlFileName);
                    if (xmlDocument == null)
                    {
                        return false;
                    }

                    // The outer list is created once, by the first file that loads, with one
                    // dictionary per filter slot. The indices used below come from MusicTypeIndex
                    // casts, so the five Add calls must cover every index used.
                    if (mMusicData == null)
                    {
                        // we should support at least as many build/buy filters as declared in MusicTypeIndex enum.
                        mMusicData = new List<Dictionary<string, List<SongData>>>(6);
                        mMusicData.Add(new Dictionary<string, List<SongData>>());
                        mMusicData.Add(new Dictionary<string, List<SongData>>());
                        mMusicData.Add(new Dictionary<string, List<SongData>>());
                        mMusicData.Add(new Dictionary<string, List<SongData>>());
                        mMusicData.Add(new Dictionary<string, List<SongData>>());
                    }

                    // Only the first MusicSelection element is read. If there is none, nothing is
                    // merged and the genre selection is left alone.
                    XmlElement topLevel = xmlDocument.GetElementsByTagName("MusicSelection")[0] as XmlElement;

                    if (topLevel != null)
                    {
                        // Each section name maps to one filter slot. A file may omit any section,
                        // in which case LoadSongData adds nothing for it.
                        LoadSongData(topLevel, "Stereo", (int)MusicTypeIndex.kStereo);
                        LoadSongData(topLevel, "Build", (int)MusicTypeIndex.kBuild);
                        LoadSongData(topLevel, "Buy", (int)MusicTypeIndex.kBuy);
                        LoadSongData(topLevel, "Map", (int)MusicTypeIndex.kMap);
                        LoadSongData(topLevel, "CAS", (int)MusicTypeIndex.kCAS);

                        // After each file that has a MusicSelection element, the first genre
                        // button is selected and the table rebuilt for its tag. After all loads,
                        // the first grid genre is therefore the one shown.
                        if (mItemGridGenreButtons.Count > 0)
                        {
                            mItemGridGenreButtons.SelectedItem = 0;
                            string genre = mItemGridGenreButtons.InternalGrid.CellTags[0, 0] as string;
                            if (genre != null && genre != string.Empty)
                            {
                                mCurrentGenre = genre;
                                UpdateTable();
                            }
                        }
                    }
                }
                catch (Exception)
                {                    
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the first element named tagName, then every Genre element below it that has at
        /// least one Entry; GetElementsByTagName searches all descendants, not just children. A
        /// genre name seen for the first time in this filter gets a new list and a button, and
        /// later files append to the existing list.
        /// </summary>
        private void LoadSongData(XmlElement topLevel, string tagName, int musicInfoIndex)
        {
            XmlNodeList optionList = topLevel.GetElementsByTagName(tagName);
            if (optionList.Count > 0)
            {
                XmlNodeList genreList = (optionList[0] as XmlElement).GetElementsByTagName("Genre");
                if (genreList.Count > 0)
                {
                    foreach (XmlElement indivGenre in genreList)
                    {                       
                        XmlNodeList songList = indivGenre.GetElementsByTagName("Entry");

                        if (songList.Count > 0)
                        {
                            // A Genre without a name attribute makes GetNamedItem return null, so
                            // the access here throws. LoadXmlData catches it, and the rest of that
                            // file is not loaded.
                            string genreName = indivGenre.Attributes.GetNamedItem("name").Value;
                            List<SongData> genreSongDataList = null;
                          
                            if (!mMusicData[musicInfoIndex].TryGetValue(genreName, out genreSongDataList))
                            {
                                AddGenreButton(indivGenre);

                                genreSongDataList = new List<SongData>();
                                mMusicData[musicInfoIndex].Add(genreName, genreSongDataList);
                            }

                            foreach (XmlElement song in songList)
                            {
                                string key = song.Attributes.GetNamedItem("songkey").Value;
                                
                                string title = string.Empty;
                                string artist = string.Empty;
                                
                                // ToBeLocalized is parsed as a base-10 byte. 0 means title and
                                // artist are literal text; any other number means they are
                                // localization keys passed through Localize. A value that is not a
                                // number from 0 to 255 throws and ends loading of the file.
                                if (Convert.ToByte(song.Attributes.GetNamedItem("ToBeLocalized").Value.Trim(), 10) == 0)
                                {
                                    title = song.Attributes.GetNamedItem("title").Value;
                                    artist = song.Attributes.GetNamedItem("artist").Value;
                                }
                                else
                                {
                                    // localized strings
                                    title = Localize(song.Attributes.GetNamedItem("title").Value);
                                    artist = Localize(song.Attributes.GetNamedItem("artist").Value);
                                }
                                
                                // Song order within a genre follows file load order, then entry
                                // order within each file.
                                genreSongDataList.Add(new SongData(key, title, artist));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the options model for custom songs by index, starting at 0, until it returns false.
        /// A new SongData is created for each call because the list keeps a reference to every
        /// filled object, so reusing one would make all entries the same song. The songs go into
        /// the stereo filter under kCustomGenreString, and a Custom button tagged with that string
        /// is added. With no custom songs, neither is created.
        /// </summary>
        private void LoadCustomSongData()
        {
            List<SongData> songList = new List<SongData>();
            SongData songData = new SongData();
            uint index = 0;
            while (mOptionsModel.GetCustomMusicInfo(index, ref songData))
            {
                songList.Add(songData);
                songData = new SongData();
                index++;
            }

            if (index > 0)
            {
                mMusicData[(int)MusicTypeIndex.kStereo].Add(kCustomGenreString, songList);

                // The button comes from the OptionsMusicButton layout's window with export ID 1,
                // the same template AddGenreButton uses.
                ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("OptionsMusicButton", 0);
                Layout layout = UIManager.LoadLayout(resourceKey);
                if (layout != null)
                {
                    Button button = layout.GetWindowByExportID(1) as Button;
                    if (button != null)
                    {
                        button.Caption = Localize("Ui/Caption/Options/MusicSelection:Custom");
                        mItemGridGenreButtons.AddItem(new ItemGridCellItem(button, kCustomGenreString));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a genre button only when the Genre element has a localizedName attribute. The
        /// caption is the localized name and the tag is the raw name attribute, which is the
        /// dictionary key OnItemSelectionChanged later uses. A genre without localizedName still
        /// has its songs stored but gets no button, so they appear only in the combined listings of
        /// the non-stereo filters.
        /// </summary>
        private void AddGenreButton(XmlElement xmlEntry)
        {
            // We save most of this data in the xml, but we don't show it.
            XmlNode localizedNameNode = xmlEntry.Attributes.GetNamedItem("localizedName");
            if (localizedNameNode != null)
            {
                ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("OptionsMusicButton", 0);
                Layout layout = UIManager.LoadLayout(resourceKey);
                if (layout != null)
                {
                    Button button = layout.GetWindowByExportID(1) as Button;
                    if (button != null)
                    {
                        button.Caption = Localize(localizedNameNode.Value);

                        mItemGridGenreButtons.AddItem(new ItemGridCellItem(button, xmlEntry.Attributes.GetNamedItem("name").Value));
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand used for genre captions, song fields and the Custom caption.
        /// </summary>
        private string Localize(string stringVal)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(stringVal);
        }

        /// <summary>
        /// Rebuilds the song table for the current filter, doing nothing if mMusicData is missing
        /// or has no slot for the index. Non-stereo filters list every song of every genre, in the
        /// dictionary's enumeration order, and enable the preview button. The stereo filter lists
        /// only mCurrentGenre, so that genre must be a key in the stereo dictionary.
        /// </summary>
        private void UpdateTable()
        {
            int index = (int)mCurrentFilterIndex;

            if (mMusicData != null && mMusicData.Count > 0
             && index < mMusicData.Count && mMusicData[index] != null)
            {
                // The old rows are cleared and flushed before new ones are added, so switching
                // filter or genre replaces the list rather than adding to it.
                mSongTable.Clear();
                mSongTable.Flush();

                Dictionary<string, List<SongData>> genreList = mMusicData[(int)mCurrentFilterIndex];

                

                if (mCurrentFilterIndex != MusicTypeIndex.kStereo)
                {
                    foreach (List<SongData> songList in genreList.Values)
                    {
                        foreach (SongData songData in songList)
                        {
                            TableRow row = mSongTable.CreateRow();
                            SongDataRowController controller = new SongDataRowController(row, mSongTable, songData);
                            row.RowController = controller;
                            mSongTable.AddRow(row);
                        }
                    }

                    mPreviewButton.Enabled = true;
                }
                else
                {                    
                    List<SongData> currentSongData = genreList[mCurrentGenre];
                    foreach (SongData songData in currentSongData)
                    {
                        TableRow row = mSongTable.CreateRow();
                        SongDataRowController controller = new SongDataRowController(row, mSongTable, songData);
                        row.RowController = controller;
                        mSongTable.AddRow(row);
                    }
                }
            }                      
        }

        /// <summary>
        /// Stops a running preview, unselects and redraws the preview button, and restores the
        /// music mode saved when the preview started. Does nothing when no preview is playing.
        /// </summary>
        private void StopPreview()
        {
            if (mSongPlaying != 0)
            {                
                mPreviewButton.Selected = false;
                mPreviewButton.Invalidate();
                Audio.StopSound(mSongPlaying);
                mSongPlaying = 0;

                mOptionsModel.CurMusicMode = mCurrentMusicMode;
            }
        }

        /// <summary>
        /// Delegates to StopPreview, so closing the music page stops any preview and restores the
        /// music mode.
        /// </summary>
        private void MusicSelectionClose()
        {
            StopPreview();
        }
        #endregion

        /// <summary>
        /// Shared key for the custom genre: it is the stereo dictionary key, the grid button's tag,
        /// and the value OnPreviewClicked compares to choose MP3 playback. Being static, one string
        /// serves every dialog instance.
        /// </summary>
        static string kCustomGenreString = "Custom";

        #region Demographics

        /// <summary>
        /// One flag per toggle on the demographics page, matching the buttons in DemographicsIDs
        /// apart from the defaults button and the windows.
        /// </summary>
        struct DemographicsOptionsData
        {
            public bool mEnableStoryProgression;
            public bool mVampires;
            public bool mWerewolves;
            public bool mPets;
            public bool mCelebrities;
            public bool mFairies;
            public bool mWitches;
            public bool mHorses;
            public bool mOptOutCeleb;
        }
        #endregion

        #region Extended GamePlay

        /// <summary>
        /// Snapshot of the extended gameplay page: autonomy levels, aging switches and interval,
        /// and one stage length per human life stage. It also holds three stage lengths for each of
        /// three pet species.
        /// </summary>
        struct ExtendedGamePlayData
        {
            public uint mAutonomyLevel;
            public uint mPetAutonomyLevel;
            public uint mAgingInterval;
            public bool mDisableAutonomyForSelectedSim;
            public bool mEnableAging;
            public bool mSuppressOpportunitiesDialogs;

            public uint mAgingStageLengthBaby;
            public uint mAgingStageLengthToddler;
            public uint mAgingStageLengthChild;
            public uint mAgingStageLengthTeen;
            public uint mAgingStageLengthYoungAdult;
            public uint mAgingStageLengthAdult;
            public uint mAgingStageLengthElderMinimum;

            public uint mAgingStageLengthPuppy;
            public uint mAgingStageLengthDogAdult;
            public uint mAgingStageLengthDogElderMinimum;
            public uint mAgingStageLengthKitten;
            public uint mAgingStageLengthCatAdult;
            public uint mAgingStageLengthCatElderMinimum;
            public uint mAgingStageLengthFoal;
            public uint mAgingStageLengthHorseAdult;
            public uint mAgingStageLengthHorseElderMinimum;
        }
        #endregion

        #region GamePlay

        /// <summary>
        /// Snapshot of the basic gameplay page: a flag per toggle, plus the selected memories mode
        /// as a number.
        /// </summary>
        struct GamePlayData
        {
            public bool mEdgeScrolling;
            public bool mRunSimMinimized;
            public bool mTwelveHourClock;
            public bool mContentWarning;
            public bool mEnableTutorial;
            public bool mEnableInvertHorizontalCameraRotation;
            public bool mEnableInvertVerticalCameraRotation;
            public bool mEnableTombResets;
            public bool mEnableInGameStore;
            public bool mEnableTelemetry;
            public uint mMemoriesMode;
            public bool mEnableInteractiveLoading;
        }
        #endregion

        #region Graphics

        /// <summary>
        /// Snapshot of the graphics page: numeric levels for resolution, refresh and each detail
        /// setting, and flags for the on/off options.
        /// </summary>
        struct GraphicsData
        {
            public uint mResolution;
            public uint mRefresh;
            public uint mGraphicEffects;
            public uint mEdgeSmoothing;
            public uint mTextureDetail;
            public uint mLightingDetail;
            public uint mSimDetail;
            public uint mTreeDetail;
            public uint mDrawDistance;
            public uint mHighDetailLots;
            public uint mReflectionQuality;
            public bool mFullScreen;
            public bool mEnableObjectHiding;
            public bool mEnableAnimationSmoothing;
            public bool mEnabledAdvancedRendering;
        }
        #endregion
    }
}
