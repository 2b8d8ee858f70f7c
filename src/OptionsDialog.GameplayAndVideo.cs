/*
 * Runs the gameplay, video-capture and demographics pages of the options dialog by keeping two
 * copies of each page's settings: an old copy holding what is stored and a new copy edited by the
 * controls. Setup methods read each value through GetSettingValue, either current or default,
 * convert or clamp it, mirror it into the controls and, on a load of current values, make the new
 * copy equal to the old one. Event handlers write only into the new copy. Apply methods compare
 * new with old field by field, write changed values to DeviceConfig and set mOptionsDirty, which
 * ApplyVideoChanges checks before rebuilding the recorder settings. Restore-defaults buttons
 * reload defaults into the new copy only, so nothing is stored until an apply finds a difference.
 */
using System;
using Sims3.SimIFace;
using VideoRecording = Sims3.SimIFace.VideoRecording;

namespace Sims3.UI
{
    public partial class OptionsDialog : ModalDialog
    {
        /// <summary>
        /// Loads defaults into mNewGamePlayData and the controls only; mOldGamePlayData keeps the
        /// stored values, so defaults are written only if ApplyGamePlayChanges later finds them
        /// different.
        /// </summary>
        private void OnGameplayRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            //Now setting things up from the default values.
            SetupGamePlayControls(true, ref mNewGamePlayData);
        }

        /// <summary>
        /// The click queues ResetTutorial as a one-shot simulator task instead of calling it
        /// directly, so the confirmation prompt and the reset happen when that task runs.
        /// </summary>
        private void OnResetTutorialClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(this.ResetTutorial));
        }

        private void OnTutorialToResetComboChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Each combo entry's tag holds a ProductVersion; the selected index picks that tag,
            // and it becomes mCurrentFilter, the category that ResetTutorial asks about and
            // resets.
            mCurrentFilter = (ProductVersion)(sender as ComboBox).EntryTags[(int)eventArgs.NewIndex];
        }

        private void OnMemoriesComboChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            ComboBox cb = sender as ComboBox;

            if (cb != null)
            {
                // Combo indexes start at 0 while memories modes start at 1, so index 0 stores mode
                // 1 and index 2 stores mode 3; SetupGamePlayControls subtracts 1 to go back the
                // other way.
                mNewGamePlayData.mMemoriesMode = eventArgs.NewIndex + 1;
            }
        }

        /// <summary>
        /// Like the other toggle handlers in this file, this copies the button's Selected state
        /// into mNewGamePlayData only; nothing reaches DeviceConfig until ApplyGamePlayChanges
        /// compares it with mOldGamePlayData. A sender that is not a Button is ignored.
        /// </summary>
        protected void OnEdgeScrollingClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEdgeScrolling = b.Selected;
            }
        }

        protected void OnRunSimMinimizedClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mRunSimMinimized = b.Selected;
            }
        }

        protected void OnTwelveHourclockClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mTwelveHourClock = b.Selected;
            }
        }

        protected void OnContentWarningClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mContentWarning = b.Selected;
            }
        }

        protected void OnEnableTutorialClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableTutorial = b.Selected;
            }
        }

        protected void OnEnableInGameStoreClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableInGameStore = b.Selected;
            }
        }

        /// <summary>
        /// The horizontal and vertical camera inversions are separate flags with separate keys, so
        /// each button changes only its own field.
        /// </summary>
        private void OnInvertHorizontalCameraButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableInvertHorizontalCameraRotation = b.Selected;
            }
        }

        private void OnInvertVerticalCameraButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableInvertVerticalCameraRotation = b.Selected;
            }
        }
     
        protected void OnEnableTombResetClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableTombResets = b.Selected;
            }
        }

        /// <summary>
        /// Only the edit copy changes here; ApplyGamePlayChanges later writes telemetry to both the
        /// registry flag and the option key.
        /// </summary>
        private void OnEnableTelemetryButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableTelemetry = b.Selected;
            }
        }

        private void OnEnableInteractiveLoadingClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button b = sender as Button;

            if (b != null)
            {
                mNewGamePlayData.mEnableInteractiveLoading = b.Selected;
            }
        }

        /// <summary>
        /// Asks for confirmation before resetting the tutorials of the category chosen in the
        /// combo; it runs as a task queued by OnResetTutorialClick.
        /// </summary>
        private void ResetTutorial()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            // The prompt is filled with the localized name of mCurrentFilter: Enum.GetName gives
            // the name of the matching ProductVersion member, which LocalizeTutorialCategories
            // appends to the tutorial-categories key path.
            string caption = localizationModel.LocalizeString("Ui/Caption/Options:ResetTutorialPrompt", new object[] { LocalizeTutorialCategories(System.Enum.GetName(typeof(ProductVersion), (uint)mCurrentFilter)) });

            if (AcceptCancelDialog.Show(caption))
            {
                // Cancelling leaves tutorials unchanged; only acceptance calls the model's reset,
                // and only for mCurrentFilter.
                mOptionsModel.ResetTutorial(mCurrentFilter);
            }
        }


        /// <summary>
        /// Builds the lookup key by appending the given name to a fixed prefix and passes no format
        /// arguments.
        /// </summary>
        private string LocalizeTutorialCategories(string inString)
        {
            return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/Gameplay/TutorialCategories:" + inString, new object[0x0]);
        }

        /// <summary>
        /// Same as LocalizeTutorialCategories, but under the memory-categories prefix.
        /// </summary>
        private string LocalizeMemoriesCategories(string inString)
        {
            return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/Gameplay/MemoryCategories:" + inString, new object[0x0]);
        }

        /// <summary>
        /// Each setting follows the same steps: read it with GetSettingValue (defaults when
        /// fromDefault is true, otherwise current values), turn it into a bool by testing for
        /// nonzero, store it in gameplayDataToChange and set the matching button. For example, a
        /// stored 1 for edge scrolling becomes true and selects the button, while 0 clears it. The
        /// memories mode stays a number, and telemetry comes from a different source when current
        /// values are loaded.
        /// </summary>
        private void SetupGamePlayControls(bool fromDefault, ref GamePlayData gameplayDataToChange)
        {
            uint devOptionReturnValue = 0;

            GetSettingValue(kEdgeScrolling, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEdgeScrolling = (devOptionReturnValue != 0);

            mEdgeScrollingButton.Selected = gameplayDataToChange.mEdgeScrolling;

            devOptionReturnValue = 0;
            GetSettingValue(kRunSimMinimized, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mRunSimMinimized = (devOptionReturnValue != 0);

            mRunSimMinimizedButton.Selected = gameplayDataToChange.mRunSimMinimized;

            devOptionReturnValue = 0;
            // The clock, tutorial, in-game store and tomb-reset keys come from mOptionsModel; the
            // others are constants of this class, and ApplyGamePlayChanges writes each setting
            // back under the same key it is read from here, except interactive loading.
            GetSettingValue(mOptionsModel.EnableTwelveHourClockKey, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mTwelveHourClock = (devOptionReturnValue != 0);

            mTwelveHourclockButton.Selected = gameplayDataToChange.mTwelveHourClock;

            devOptionReturnValue = 0;
            GetSettingValue(kContentWarningKey, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mContentWarning = (devOptionReturnValue != 0);

            mContentWarningButton.Selected = gameplayDataToChange.mContentWarning;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableTutorialKey, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEnableTutorial = (devOptionReturnValue != 0);

            mEnableTutorialButton.Selected = gameplayDataToChange.mEnableTutorial;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableInGameStoreKey, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEnableInGameStore = (devOptionReturnValue != 0);

            mEnableInGameStoreButton.Selected = gameplayDataToChange.mEnableInGameStore;

            devOptionReturnValue = 0;
            GetSettingValue(kEnableInvertHorizontalCameraRotation, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEnableInvertHorizontalCameraRotation = (devOptionReturnValue != 0);

            mEnableInvertHorizontalCameraRotationButton.Selected = gameplayDataToChange.mEnableInvertHorizontalCameraRotation;

            devOptionReturnValue = 0;
            GetSettingValue(kEnableInvertVerticalCameraRotation, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEnableInvertVerticalCameraRotation = (devOptionReturnValue != 0);

            mEnableInvertVerticalCameraRotationButton.Selected = gameplayDataToChange.mEnableInvertVerticalCameraRotation;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableTombResetsKey, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEnableTombResets = (devOptionReturnValue != 0);

            mEnableTombResetsButton.Selected = gameplayDataToChange.mEnableTombResets;

            devOptionReturnValue = 0;
            GetSettingValue(kEnableMemories, out devOptionReturnValue, fromDefault);

            // The memories mode is kept as the stored number, not reduced to a bool, because it
            // selects among several combo entries.
            gameplayDataToChange.mMemoriesMode = devOptionReturnValue;

            // The combo index is one less than the stored mode, so a stored 2 selects entry 1;
            // this is the reverse of OnMemoriesComboChange, which adds 1.
            mMemoriesCombo.CurrentSelection = devOptionReturnValue - 1;

            devOptionReturnValue = 0;
            GetSettingValue(kEnableInteractiveLoading, out devOptionReturnValue, fromDefault);

            gameplayDataToChange.mEnableInteractiveLoading = (devOptionReturnValue != 0);

            mEnableInteractiveLoadingButton.Selected = gameplayDataToChange.mEnableInteractiveLoading;

            // When loading defaults, telemetry is read from its option key like the rest; when
            // loading current values it comes from DeviceConfig.IsRegistryTelemetryEnabled, the
            // registry flag that ApplyGamePlayChanges also writes.
            if (fromDefault)
            {
                devOptionReturnValue = 0;
                GetSettingValue(mOptionsModel.EnableTelemetryKey, out devOptionReturnValue, fromDefault);

                gameplayDataToChange.mEnableTelemetry = (devOptionReturnValue != 0);
            }
            else
            {
                gameplayDataToChange.mEnableTelemetry = DeviceConfig.IsRegistryTelemetryEnabled();
            }

            // The button is set after either branch, so it shows whichever source was used.
            mEnableTelemetryButton.Selected = gameplayDataToChange.mEnableTelemetry;

            // Only on a load of current values is mOldGamePlayData assigned to mNewGamePlayData,
            // so the dialog starts with both copies equal and an immediate apply writes nothing;
            // after a restore of defaults the new copy keeps the defaults just loaded.
            if (fromDefault == false)
            {
                mNewGamePlayData = mOldGamePlayData;
            }            
        }

        /// <summary>
        /// Writes only fields that differ between mNewGamePlayData and mOldGamePlayData, storing
        /// booleans as 1 or 0 and the memories mode as its number, and sets mOptionsDirty for each
        /// write. SaveOptions runs afterwards whether or not anything changed, and mOldGamePlayData
        /// then takes the new values so a later apply compares against what was just saved.
        /// </summary>
        private void ApplyGamePlayChanges()
        {
            //Apply the changes we are making to the device config.
            if (mNewGamePlayData.mEdgeScrolling != mOldGamePlayData.mEdgeScrolling)
            {
                //First save the new edge scrolling setting out.
                DeviceConfig.SetOption(kEdgeScrolling, (uint)(mNewGamePlayData.mEdgeScrolling ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mRunSimMinimized != mOldGamePlayData.mRunSimMinimized)
            {
                //Next try to save out the new Play Sim minimized setting.
                DeviceConfig.SetOption(kRunSimMinimized, (uint)(mNewGamePlayData.mRunSimMinimized ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mTwelveHourClock != mOldGamePlayData.mTwelveHourClock)
            {
                //Next Try to save out the Twelve Hour Clock setting.
                DeviceConfig.SetOption(mOptionsModel.EnableTwelveHourClockKey, (uint)(mNewGamePlayData.mTwelveHourClock ? 1 : 0));

                // Besides the stored option, the twelve-hour clock choice is also pushed into
                // mOptionsModel.TwelveHourClock.
                mOptionsModel.TwelveHourClock = mNewGamePlayData.mTwelveHourClock;

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mContentWarning != mOldGamePlayData.mContentWarning)
            {
                //Next try to save out the content Warning setting.
                DeviceConfig.SetOption(kContentWarningKey, (uint)(mNewGamePlayData.mContentWarning ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mEnableTutorial != mOldGamePlayData.mEnableTutorial)
            {
                //Next try to save out the EnableTutorial setting.
                DeviceConfig.SetOption(mOptionsModel.EnableTutorialKey, (uint)(mNewGamePlayData.mEnableTutorial ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mEnableInGameStore != mOldGamePlayData.mEnableInGameStore)
            {
                //Next try to save out the EnableInGameStore setting.
                DeviceConfig.SetOption(mOptionsModel.EnableInGameStoreKey, (uint)(mNewGamePlayData.mEnableInGameStore ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mEnableInvertHorizontalCameraRotation != mOldGamePlayData.mEnableInvertHorizontalCameraRotation)
            {
                //Next try to save out the EnableInvertHorizontalCameraRotation setting.
                DeviceConfig.SetOption(kEnableInvertHorizontalCameraRotation, (uint)(mNewGamePlayData.mEnableInvertHorizontalCameraRotation ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mEnableInvertVerticalCameraRotation != mOldGamePlayData.mEnableInvertVerticalCameraRotation)
            {
                //Next try to save out the EnableInvertVerticalCameraRotation setting.
                DeviceConfig.SetOption(kEnableInvertVerticalCameraRotation, (uint)(mNewGamePlayData.mEnableInvertVerticalCameraRotation ? 1 : 0));

                mOptionsDirty = true;
            }
            
            if (mNewGamePlayData.mEnableTombResets != mOldGamePlayData.mEnableTombResets)
            {
                //Next try to save out the EnableTombResets setting.
                DeviceConfig.SetOption(mOptionsModel.EnableTombResetsKey, (uint)(mNewGamePlayData.mEnableTombResets ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mEnableTelemetry != mOldGamePlayData.mEnableTelemetry)
            {
                // Telemetry is written to two places: the registry flag that SetupGamePlayControls
                // reads for current values, and the option key that it reads when restoring
                // defaults.
                DeviceConfig.EnableRegistryTelemetry(mNewGamePlayData.mEnableTelemetry);

                //Next try to save out the EnableTelemetry setting.
                DeviceConfig.SetOption(mOptionsModel.EnableTelemetryKey, (uint)(mNewGamePlayData.mEnableTelemetry ? 1 : 0));

                mOptionsDirty = true;
            }

            // The memories mode is written as its stored number, for example 3, rather than as 1
            // or 0.
            if (mNewGamePlayData.mMemoriesMode != mOldGamePlayData.mMemoriesMode)
            {
                //Next try to save out the EnableMemories setting.
                DeviceConfig.SetOption(kEnableMemories, mNewGamePlayData.mMemoriesMode);

                mOptionsDirty = true;
            }

            if (mNewGamePlayData.mEnableInteractiveLoading != mOldGamePlayData.mEnableInteractiveLoading)
            {
                //Next try to save out the Enable Interactive Loading data.
                DeviceConfig.SetOption(mOptionsModel.EnableInteractiveLoadingKey, (uint)(mNewGamePlayData.mEnableInteractiveLoading ? 1 : 0));

                mOptionsDirty = true;
            }

            //Save out all the options now.
            DeviceConfig.SaveOptions();

            //Change our variables over now so the user has a new centerpoint to revert back to if they wish, having accepted the options.
            mOldGamePlayData = mNewGamePlayData;
        }
        /// <summary>
        /// Finds the video page and each of its controls by ID, hooks their events, then loads
        /// current values. The three size buttons share one handler, as do the four quality buttons
        /// and the sound and hide-UI pairs; those handlers tell buttons apart by subtracting from
        /// or comparing with these IDs, so the IDs here and there must match.
        /// </summary>
        private void InitVideoOptions()
        {
            //Now, Grab all the variables we need to alter with in the Video section.
            mVideoWindow = mModalDialogWindow.GetChildByID(0xA83F6270, true) as Window;

            mVideoCaptureSmallButton = mVideoWindow.GetChildByID(0xA83F6271, true) as Sims3.UI.Button;
            mVideoCaptureSmallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoCaptureSizeClick);

            mVideoCaptureMediumButton = mVideoWindow.GetChildByID(0xA83F6272, true) as Sims3.UI.Button;
            mVideoCaptureMediumButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoCaptureSizeClick);

            mVideoCaptureLargeButton = mVideoWindow.GetChildByID(0xA83F6273, true) as Sims3.UI.Button;
            mVideoCaptureLargeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoCaptureSizeClick);

            mVideoQualityLowButton = mVideoWindow.GetChildByID(0xA83F6274, true) as Sims3.UI.Button;
            mVideoQualityLowButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoQualityClick);

            mVideoQualityMediumButton = mVideoWindow.GetChildByID(0xA83F6275, true) as Sims3.UI.Button;
            mVideoQualityMediumButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoQualityClick);

            mVideoQualityHighButton = mVideoWindow.GetChildByID(0xA83F6276, true) as Sims3.UI.Button;
            mVideoQualityHighButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoQualityClick);

            mVideoQualityUncompressedButton = mVideoWindow.GetChildByID(0xA83F6277, true) as Sims3.UI.Button;
            mVideoQualityUncompressedButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoQualityClick);

            mVideoSoundEnabledButton = mVideoWindow.GetChildByID(0xA83F6278, true) as Sims3.UI.Button;
            mVideoSoundEnabledButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSoundEnabledClick);

            mVideoSoundDisabledButton = mVideoWindow.GetChildByID(0xA83F6279, true) as Sims3.UI.Button;
            mVideoSoundDisabledButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSoundEnabledClick);

            mVideoHideUIEnabledButton = mVideoWindow.GetChildByID(0xA83F627C, true) as Sims3.UI.Button;
            mVideoHideUIEnabledButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnHideUIEnabledClick);

            mVideoHideUIDisabledButton = mVideoWindow.GetChildByID(0xA83F627D, true) as Sims3.UI.Button;
            mVideoHideUIDisabledButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnHideUIEnabledClick);

            mVideoCaptureTimeEdit = mVideoWindow.GetChildByID(0xA83F627A, true) as Sims3.UI.TextEdit;
            // The time box has three handlers: validation screens typed text, change tracks it as
            // it is typed, and accept settles the final value and syncs the spinner.
            mVideoCaptureTimeEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(this.OnTimeEditAccept);
            mVideoCaptureTimeEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(this.OnTimeEditChange);
            mVideoCaptureTimeEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(this.OnTimeEditValidate);

            mVideoCaptureTimeSpinner = mVideoWindow.GetChildByID(0xA83F627B, true) as Sims3.UI.Spinner;
            mVideoCaptureTimeSpinner.SpinnerValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnTimeValueChange);
            // mMaxVideoRecordingTime must be read from the spinner before SetupVideoControls runs,
            // because that method clamps the stored time to it and OnTimeEditValidate rejects
            // entries above it.
            mMaxVideoRecordingTime = mVideoCaptureTimeSpinner.MaxValue;

            mVideoRestoreDefaultsButton = mVideoWindow.GetChildByID(0xA83F627E, true) as Sims3.UI.Button;
            mVideoRestoreDefaultsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVideoRestoreDefaultsButtonClick);

            // Loads current values into mOldVideoData; SetupVideoControls then assigns them to
            // mNewVideoData, so the page opens with no pending changes.
            SetupVideoControls(false, ref mOldVideoData);
        }
        /// <summary>
        /// Loads defaults into mNewVideoData and the controls only; they are stored only if
        /// ApplyVideoChanges finds them different from mOldVideoData.
        /// </summary>
        private void OnVideoRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetupVideoControls(true, ref mNewVideoData);
        }

        protected void OnVideoCaptureSizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Sims3.UI.Button b = sender as Sims3.UI.Button;

            if (b != null)
            {
                // Subtracting the small button's ID maps the consecutive size buttons to 0, 1 and
                // 2 (small, medium, large), the values SetupVideoControls switches on and
                // ApplyVideoChanges casts to VideoRecording.FrameSize.
                mNewVideoData.mCaptureSize = b.ID - 0xA83F6271;
            }
        }

        protected void OnVideoQualityClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Sims3.UI.Button b = sender as Sims3.UI.Button;

            if (b != null)
            {
                // Same scheme from the low button's ID: low gives 0, medium 1, high 2 and
                // uncompressed 3.
                mNewVideoData.mCaptureQuality = b.ID - 0xA83F6274;
            }
        }

        protected void OnSoundEnabledClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Sims3.UI.Button b = sender as Sims3.UI.Button;

            if (b != null)
            {
                // Both sound buttons share this handler; the enabled button's ID gives true and
                // the disabled button's gives false.
                mNewVideoData.mSoundEnabled = (b.ID == 0xA83F6278);
            }
        }

        protected void OnHideUIEnabledClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Sims3.UI.Button b = sender as Sims3.UI.Button;

            if (b != null)
            {
                // Both hide-UI buttons share this handler; only the enabled button gives true,
                // which ApplyVideoChanges turns into game-only recording.
                mNewVideoData.mHideUIEnabled = (b.ID == 0xA83F627C);
            }
        }

        protected void OnTimeValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Sims3.UI.Spinner sp = sender as Sims3.UI.Spinner;

            if (sp != null)
            {
                // The spinner's value becomes the recording time and is written into the edit box
                // so both controls show the same number.
                mNewVideoData.mRecordingTime = (uint)sp.Value;
                mVideoCaptureTimeEdit.Caption = mNewVideoData.mRecordingTime.ToString();
            }
        }

        /// <summary>
        /// Rejects proposed text that is non-empty and not an int, is zero or negative, exceeds
        /// mMaxVideoRecordingTime, or starts with the digit 0; empty text passes so the box can be
        /// cleared while typing. With a maximum of 300, "45" passes, "0" and "-3" fail the sign
        /// check, "301" fails the maximum, and "045" parses to 45 but fails because its first
        /// character parses to 0.
        /// </summary>
        private void OnTimeEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            int test = 0;

            if ((eventArgs.TextChange.Length != 0) && (!int.TryParse(eventArgs.TextChange, out test)))
            {
                eventArgs.TextValidated = false;
                return;
            }

            if (eventArgs.TextChange.Length > 0)
            {
                string teststr = "";
                // teststr holds only the first character of the proposed text, used for the
                // leading-zero check below.
                teststr += eventArgs.TextChange[0];
                
                if (test <= 0)
                {
                    eventArgs.TextValidated = false;
                    return;
                }

                if (test > mMaxVideoRecordingTime)
                {
                    eventArgs.TextValidated = false;
                    return;
                }

                // TryParse overwrites test here; the whole-number checks have already run, so from
                // this point only the first-digit result matters.
                if ((int.TryParse(teststr, out test) == true) && (test == 0))
                {
                    eventArgs.TextValidated = false;
                }
            }
            
        }

        /// <summary>
        /// Tracks the text while it is typed: an empty box gives a recording time of 0 for now, any
        /// other text is parsed as an int. OnTimeEditAccept later replaces an empty box with 1.
        /// </summary>
        private void OnTimeEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            //First check for the empty string and deal with it.
            if (sender.Caption.Length == 0)
            {
                mNewVideoData.mRecordingTime = 0;
                return;
            }
            else 
            {
                mNewVideoData.mRecordingTime = (uint)int.Parse(sender.Caption);
            }
        }

        private void OnTimeEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            //An empty caption resets the recording time to 1.
            if (sender.Caption.Length == 0)
            {
                mNewVideoData.mRecordingTime = 1;
            }
            else
            {
                mNewVideoData.mRecordingTime = (uint)int.Parse(sender.Caption);
            }

            // The accepted value is pushed to the spinner and written back as the caption, so an
            // empty box ends up showing "1" in both controls.
            mVideoCaptureTimeSpinner.Value = (int)mNewVideoData.mRecordingTime;
            sender.Caption = mNewVideoData.mRecordingTime.ToString();
        }

        /// <summary>
        /// Reads each video setting with GetSettingValue, clamps it to the range its buttons cover,
        /// stores it in videoDataToChange and selects the matching button. For example, a stored
        /// capture size of 5 is clamped to 2 and selects the large button, and a quality of 7
        /// becomes 3 and selects uncompressed. Only the matching button is set Selected; the others
        /// are not touched here.
        /// </summary>
        private void SetupVideoControls(bool fromDefault, ref VideoData videoDataToChange)
        {
            uint devOptionReturnValue = 0;

            GetSettingValue(kVideoCaptureSizeKey, out devOptionReturnValue, fromDefault);

            if (devOptionReturnValue > 0x02)
            {
                devOptionReturnValue = 0x02;
            }

            videoDataToChange.mCaptureSize = devOptionReturnValue;

            switch (devOptionReturnValue)
            {
                case 0x00:
                    mVideoCaptureSmallButton.Selected = true;
                    break;

                case 0x01:
                    mVideoCaptureMediumButton.Selected = true;
                    break;

                case 0x02:
                    mVideoCaptureLargeButton.Selected = true;
                    break;
            }

            GetSettingValue(kVideoCaptureQualityKey, out devOptionReturnValue, fromDefault);

            if (devOptionReturnValue > 0x03)
            {
                devOptionReturnValue = 0x03;
            }

            videoDataToChange.mCaptureQuality = devOptionReturnValue;

            switch (devOptionReturnValue)
            {
                case 0x00:
                    mVideoQualityLowButton.Selected = true;
                    break;

                case 0x01:
                    mVideoQualityMediumButton.Selected = true;
                    break;

                case 0x02:
                    mVideoQualityHighButton.Selected = true;
                    break;

                case 0x03:
                    mVideoQualityUncompressedButton.Selected = true;
                    break;
            }

            GetSettingValue(kVideoCaptureSoundKey, out devOptionReturnValue, fromDefault);

            if (devOptionReturnValue > 0x01)
            {
                devOptionReturnValue = 0x01;
            }

            // Sound and hide-UI are clamped to 0 or 1 before the switch, so a stored 4 counts as
            // enabled and selects the enabled button.
            videoDataToChange.mSoundEnabled = (devOptionReturnValue != 0x00);

            switch (devOptionReturnValue)
            {
                case 0x00:
                    mVideoSoundDisabledButton.Selected = true;
                    break;

                case 0x01:
                    mVideoSoundEnabledButton.Selected = true;
                    break;
            }

            GetSettingValue(kVideoCaptureHideUI, out devOptionReturnValue, fromDefault);

            if (devOptionReturnValue > 0x01)
            {
                devOptionReturnValue = 0x01;
            }

            videoDataToChange.mHideUIEnabled = (devOptionReturnValue != 0x00);

            switch (devOptionReturnValue)
            {
                case 0x00:
                    mVideoHideUIDisabledButton.Selected = true;
                    break;

                case 0x01:
                    mVideoHideUIEnabledButton.Selected = true;
                    break;
            }

            GetSettingValue(kVideoCaptureTimeKey, out devOptionReturnValue, fromDefault);

            // The recording time is clamped to the spinner's maximum read in InitVideoOptions,
            // then written to the edit box, the spinner and the data copy so all three agree.
            if (devOptionReturnValue > mMaxVideoRecordingTime)
            {
                devOptionReturnValue = (uint)mMaxVideoRecordingTime;
            }

            mVideoCaptureTimeEdit.Caption = devOptionReturnValue.ToString();
            mVideoCaptureTimeSpinner.Value = (int)devOptionReturnValue;
            videoDataToChange.mRecordingTime = devOptionReturnValue;

            // As in SetupGamePlayControls, only a load of current values assigns mOldVideoData to
            // mNewVideoData; a restore of defaults leaves the defaults in the new copy.
            if (fromDefault == false)
            {
                mNewVideoData = mOldVideoData;
            }
        }

        /// <summary>
        /// Writes each video field that differs between mNewVideoData and mOldVideoData to
        /// DeviceConfig, using the same keys SetupVideoControls reads, with sound and hide-UI
        /// stored as 1 or 0 and size, quality and time as numbers.
        /// </summary>
        private void ApplyVideoChanges()
        {
            
            //Video Settings////////////////////////////////////////////////////////
            ///////////////////////////////////////////////////////////////////////

            if (mNewVideoData.mCaptureSize != mOldVideoData.mCaptureSize)
            {
                DeviceConfig.SetOption(kVideoCaptureSizeKey, mNewVideoData.mCaptureSize);

                mOptionsDirty = true;
            }

            if (mNewVideoData.mCaptureQuality != mOldVideoData.mCaptureQuality)
            {
                DeviceConfig.SetOption(kVideoCaptureQualityKey, mNewVideoData.mCaptureQuality);

                mOptionsDirty = true;
            }

            if (mNewVideoData.mSoundEnabled != mOldVideoData.mSoundEnabled)
            {
                DeviceConfig.SetOption(kVideoCaptureSoundKey, (uint)(mNewVideoData.mSoundEnabled ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewVideoData.mHideUIEnabled != mOldVideoData.mHideUIEnabled)
            {
                DeviceConfig.SetOption(kVideoCaptureHideUI, (uint)(mNewVideoData.mHideUIEnabled ? 1 : 0));

                mOptionsDirty = true;
            }

            if (mNewVideoData.mRecordingTime != mOldVideoData.mRecordingTime)
            {
                DeviceConfig.SetOption(kVideoCaptureTimeKey, mNewVideoData.mRecordingTime);

                mOptionsDirty = true;
            }

            ///////////////////////////////////////////////////////////////////////
            //End Video Settings///////////////////////////////////////////////////

            //Only update the video right now if we are dirty, which is why you always need to set this flag when you change a variable.
            if (mOptionsDirty)
            {
                // mOptionsDirty is also set by ApplyGamePlayChanges, so when that runs first, a
                // change on the gameplay page alone also rebuilds these recorder settings. The
                // object is filled from the whole of mNewVideoData, not only from changed fields.
                VideoRecording.Settings tempSettings = new VideoRecording.Settings();

                // Quality and size are cast straight to the recorder enums, relying on the
                // numbering set by the button handlers and clamped by SetupVideoControls.
                tempSettings.Quality = (VideoRecording.Quality)mNewVideoData.mCaptureQuality;
                tempSettings.FrameSize = (VideoRecording.FrameSize)mNewVideoData.mCaptureSize;
                tempSettings.AudioEnabled = mNewVideoData.mSoundEnabled;
                // Hide-UI enabled records the game only; disabled records game and UI together.
                tempSettings.Content = mNewVideoData.mHideUIEnabled ? VideoRecording.Content.GameOnly : VideoRecording.Content.GameAndUI;
                tempSettings.TimeLimitSeconds = (int)mNewVideoData.mRecordingTime;
                // The container format is not a choice on this page; every recording is set to
                // AVI.
                tempSettings.ContainerFormat = VideoRecording.ContainerFormat.Avi;

                // Virtual timing is on only when the chosen quality is Uncompressed and off for
                // every other quality.
                tempSettings.VirtualTimingEnabled = (tempSettings.Quality == VideoRecording.Quality.Uncompressed);

                // The finished Settings object is assigned to the recorder in one step, after all
                // fields are filled.
                VideoRecording.VideoRecorder.Settings = tempSettings;
            }
        }
        //Start a long chunk of demographic options.
        private void InitDemographicsOptions()
        {
            // The opt-out button is looked up in its own window, while every other toggle and the
            // restore-defaults button come from the demographics window.
            mDemographicsWindow = mModalDialogWindow.GetChildByID(0x0DC255B0, true) as Window;
            mPopulateWorldWindow = mModalDialogWindow.GetChildByID(0x0DC8C8B0, true) as Window;
            mOptOutCelebsWindow = mModalDialogWindow.GetChildByID(0x0DC8B0D0, true) as Window;

            mEnableStoryProgressionButton = mDemographicsWindow.GetChildByID(0xA83F6257, true) as Sims3.UI.Button;
            mEnableStoryProgressionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnEnableStoryProgressionClick);

            mVampiresButton = mDemographicsWindow.GetChildByID(0x0DC36F80, true) as Sims3.UI.Button;
            mVampiresButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVampireClick);

            mWerewolvesButton = mDemographicsWindow.GetChildByID(0x0DC36F90, true) as Sims3.UI.Button;
            mWerewolvesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWerewolvesClick);

            mPetsButton = mDemographicsWindow.GetChildByID(0x0DC36FA0, true) as Sims3.UI.Button;
            mPetsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPetsClick);

            mCelebritiesButton = mDemographicsWindow.GetChildByID(0x0DC36FC0, true) as Sims3.UI.Button;
            mCelebritiesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCelebritiesClick);

            mFairiesButton = mDemographicsWindow.GetChildByID(0x0DC36FD0, true) as Sims3.UI.Button;
            mFairiesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFairiesClick);

            mWitchesButton = mDemographicsWindow.GetChildByID(0x0DC36FE0, true) as Sims3.UI.Button;
            mWitchesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWitchesClick);

            mHorsesButton = mDemographicsWindow.GetChildByID(0x0DC36FF0, true) as Sims3.UI.Button;
            mHorsesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnHorsesClick);

            mOptOutCelebButton = mOptOutCelebsWindow.GetChildByID(0x0DC4A080, true) as Sims3.UI.Button;
            mOptOutCelebButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnOptOutCelebClick);

            mDemographicsRestoreDefaultsButton = mDemographicsWindow.GetChildByID(0x0DC37410, true) as Sims3.UI.Button;
            mDemographicsRestoreDefaultsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDemographicRestoreDefaultsButtonClick);

            // Loads current values into mOldDemographicData; SetupDemographicsControls then
            // assigns them to mNewDemographicData, so the page opens with no pending changes.
            SetupDemographicsControls(false, ref mOldDemographicData);
        }

        /// <summary>
        /// Same read, test-for-nonzero and select pattern as SetupGamePlayControls, applied to the
        /// nine toggles of this page, each read through a key from mOptionsModel; a stored 0 clears
        /// the button and any other value selects it.
        /// </summary>
        private void SetupDemographicsControls(bool fromDefault, ref DemographicsOptionsData DemographicDataToChange)
        {
            uint devOptionReturnValue = 0;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableStoryProgressionKey, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mEnableStoryProgression = (devOptionReturnValue != 0);

            mEnableStoryProgressionButton.Selected = DemographicDataToChange.mEnableStoryProgression;
           
            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableVampires, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mVampires = (devOptionReturnValue != 0);

            mVampiresButton.Selected = DemographicDataToChange.mVampires;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableWerewolves, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mWerewolves = (devOptionReturnValue != 0);

            mWerewolvesButton.Selected = DemographicDataToChange.mWerewolves;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnablePets, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mPets = (devOptionReturnValue != 0);

            mPetsButton.Selected = DemographicDataToChange.mPets;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableCelebrities, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mCelebrities = (devOptionReturnValue != 0);

            mCelebritiesButton.Selected = DemographicDataToChange.mCelebrities;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableFairies, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mFairies = (devOptionReturnValue != 0);

            mFairiesButton.Selected = DemographicDataToChange.mFairies;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableWitches, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mWitches = (devOptionReturnValue != 0);

            mWitchesButton.Selected = DemographicDataToChange.mWitches;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableHorses, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mHorses = (devOptionReturnValue != 0);

            mHorsesButton.Selected = DemographicDataToChange.mHorses;

            devOptionReturnValue = 0;
            GetSettingValue(mOptionsModel.EnableCelebOpt, out devOptionReturnValue, fromDefault);

            DemographicDataToChange.mOptOutCeleb = (devOptionReturnValue != 0);

            mOptOutCelebButton.Selected = DemographicDataToChange.mOptOutCeleb;

            // Runs after every button has been set, and passes the story-progression flag held in
            // mOldDemographicData, the stored value, rather than the one in
            // DemographicDataToChange.
            TurnOffSpecificDemographicOptions(mOldDemographicData.mEnableStoryProgression);

            // Only a load of current values assigns mOldDemographicData to mNewDemographicData; a
            // restore of defaults keeps the defaults in whichever copy the caller passed.
            if (fromDefault == false)
            {
                mNewDemographicData = mOldDemographicData;
            }
        }

    }
}
