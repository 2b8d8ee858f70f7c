/*
 * Builds and runs the options dialog. The constructor finds the OK, Cancel and tab controls in the
 * layout, fills the caption arrays used by the sliders, loads every settings group, hides tabs
 * according to the installed EP8 and EP7 products, and reopens the last selected tab. Each group
 * keeps an old snapshot, loaded when the dialog opens, and a new snapshot that the controls edit.
 * OnOkay runs each Apply step, which writes only the values that differ and marks the options
 * dirty, then applies options, changes resolution if needed, and copies new over old. Cancel paths
 * close the music selection and end the dialog without applying anything. Show schedules
 * DialogTask on the simulator, which keeps the running instance in sDialog so Refresh can update
 * its network tab while it is open.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.VideoRecording;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public partial class OptionsDialog : ModalDialog
    {
        /// <summary>
        /// Passes PauseMode.PauseSimulator to the base ModalDialog along with the layout name and
        /// flags.
        /// </summary>
        public OptionsDialog()
          : base("OptionsDialog", 4097, true, PauseMode.PauseSimulator, null)
        {
            // Caches the options model so the Apply and season helpers can read and write through
            // the same instance.
            this.mOptionsModel = Responder.Instance.OptionsModel;

            // If the layout window failed to load, nothing below runs: no handlers are hooked, no
            // settings are loaded, and the dialog is never made visible.
            if (this.mModalDialogWindow != null)
            {
                // An active video recording is stopped before the dialog starts. It is not
                // restarted when the dialog closes.
                if (VideoRecorder.Status == Status.Recording)
                    UIUtils.StopVideoRecorder();

                // The button is cast with "as" and used at once, so a missing child or one of
                // another type throws a NullReferenceException here.
                Button okButton = this.mModalDialogWindow.GetChildByID(0xA83F6208, true) as Button;
                okButton.Click += OnOkay;

                Button cancelButton = this.mModalDialogWindow.GetChildByID(0xA83F6209, true) as Button;
                cancelButton.Click += OnCancel;
                // OkayID and CancelID record these two button IDs. OnTriggerCancel ends the dialog
                // with CancelID, so it reports the same result as clicking Cancel.
                this.OkayID = 0xA83F6208;
                this.CancelID = 0xA83F6209;

                // OnTabSelect is hooked before the tabs are populated, so the SelectTab call near
                // the end of the constructor also runs it and sets up the window visibility.
                TabContainer tabContainer = this.mModalDialogWindow.GetChildByID(0xA83F6200, true) as TabContainer;
                tabContainer.TabSelect += OnTabSelect;

                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                // Index 0, 1 and 2 hold Low, Medium and High. SetSliderState uses the slider value
                // directly as the index into the array stored in the slider's Tag.
                this.mLowMedHighStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:Low");
                this.mLowMedHighStrings[1] = localizationModel.LocalizeString("Ui/Caption/Options:Medium");
                this.mLowMedHighStrings[2] = localizationModel.LocalizeString("Ui/Caption/Options:High");
                this.mLowMedHighFemaleStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:Low_Female");
                this.mLowMedHighFemaleStrings[1] = localizationModel.LocalizeString("Ui/Caption/Options:Medium_Female");
                this.mLowMedHighFemaleStrings[2] = localizationModel.LocalizeString("Ui/Caption/Options:High_Female");
                this.mLowMedHighLightingDetailStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:Low_LightingDetail");
                this.mLowMedHighLightingDetailStrings[1] = localizationModel.LocalizeString("Ui/Caption/Options:Medium_LightingDetail");
                this.mLowMedHighLightingDetailStrings[2] = localizationModel.LocalizeString("Ui/Caption/Options:High_LightingDetail");
                this.mOffLowHighStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:Off");
                // The composite arrays below reuse entries filled just above, so they must stay
                // after those assignments or they will copy nulls. For example, mOffLowHighStrings
                // becomes {Off, Low, High} and mOffLowMedHighStrings becomes {Off, Low, Medium,
                // High}.
                this.mOffLowHighStrings[1] = this.mLowMedHighStrings[0];
                this.mOffLowHighStrings[2] = this.mLowMedHighStrings[2];
                this.mOffLowMedHighStrings[0] = this.mOffLowHighStrings[0];
                this.mOffLowMedHighStrings[1] = this.mLowMedHighStrings[0];
                this.mOffLowMedHighStrings[2] = this.mLowMedHighStrings[1];
                this.mOffLowMedHighStrings[3] = this.mLowMedHighStrings[2];
                // Indices 0 to 2 repeat Low, Medium and High, and index 3 adds VeryHigh. The
                // four-entry array therefore fits sliders with values 0 to 3.
                this.mLowMedHighVeryHighStrings[0] = this.mLowMedHighStrings[0];
                this.mLowMedHighVeryHighStrings[1] = this.mLowMedHighStrings[1];
                this.mLowMedHighVeryHighStrings[2] = this.mLowMedHighStrings[2];
                this.mLowMedHighVeryHighStrings[3] = localizationModel.LocalizeString("Ui/Caption/Options:VeryHigh");
                this.mReflectionQualityStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:ReflectionQualityOff");
                this.mReflectionQualityStrings[1] = localizationModel.LocalizeString("Ui/Caption/Options:ReflectionQualityLow");
                this.mReflectionQualityStrings[2] = localizationModel.LocalizeString("Ui/Caption/Options:ReflectionQualityMed");
                this.mReflectionQualityStrings[3] = localizationModel.LocalizeString("Ui/Caption/Options:ReflectionQualityHigh");
                // This two-entry array holds Low and High, taken from indices 0 and 2 of the
                // three-level array.
                this.mLowHighStrings[0] = this.mLowMedHighStrings[0];
                this.mLowHighStrings[1] = this.mLowMedHighStrings[2];

                // Each Init step looks up its tab window and controls and loads its settings into
                // its old snapshot. These calls must come after the caption arrays are filled,
                // because the Init steps store those arrays in slider Tags.
                InitGraphicsOptions();
                InitSoundOptions();
                InitGamePlayOptions();
                InitVideoOptions();
                InitMusicOptions();
                InitExtendedGamePlayOptions();
                InitNetworkOptions();
                InitSeasonOptions();
                InitDemographicsOptions();

                // Three tab controls are shown or hidden here. With EP8 and EP7 both installed,
                // only the third (…58) stays visible. With EP8 alone, only the second (…56) stays.
                // With EP7 alone, only the first (…57) stays. With neither installed, all three
                // are hidden.
                if (Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP8))
                {
                    tabContainer.GetChildByID(0xA83F6257, true).Visible = false;
                    if (Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP7))
                        tabContainer.GetChildByID(0xA83F6256, true).Visible = false;
                    else
                        tabContainer.GetChildByID(0xA83F6258, true).Visible = false;
                }
                else if (Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP7))
                {
                    tabContainer.GetChildByID(0xA83F6256, true).Visible = false;
                    tabContainer.GetChildByID(0xA83F6258, true).Visible = false;
                }
                else
                {
                    tabContainer.GetChildByID(0xA83F6257, true).Visible = false;
                    tabContainer.GetChildByID(0xA83F6256, true).Visible = false;
                    tabContainer.GetChildByID(0xA83F6258, true).Visible = false;
                }

                // mSelectedTab is read through the class name, so it is static and carries the
                // last tab chosen into every later opening of the dialog. If that ID does not
                // resolve to a TabControl, the container's default tab stays selected.
                TabControl tab = tabContainer.GetChildByID((uint)OptionsDialog.mSelectedTab, true) as TabControl;
                if (tab != null)
                {
                    // Flush runs before SelectTab on the remembered tab. SelectTab then raises
                    // OnTabSelect, which shows the matching content window.
                    tabContainer.Flush();
                    tabContainer.SelectTab(tab);
                }

                // The window is made visible only after every group has been loaded and the tab
                // state restored.
                this.mModalDialogWindow.Visible = true;
            }
        }

        /// <summary>
        /// Commits every tab's pending edits. Each Apply step compares its new snapshot with its
        /// old one, writes only what changed, and sets mOptionsDirty when it writes. The dialog
        /// then closes with the OK button's ID.
        /// </summary>
        private void OnOkay(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Cleared first so that only writes made by the Apply calls below can trigger
            // UIManager.ApplyOptions.
            this.mOptionsDirty = false;

            // ApplySeasonChanges calls DeviceConfig.SaveOptions whether or not anything changed,
            // so saving happens on every OK.
            ApplyGraphicsChanges();
            ApplySoundChanges();
            ApplyGamePlayChanges();
            ApplyExtendedGamePlayChanges();
            ApplyVideoChanges();
            ApplyNetworkChanges();
            ApplySeasonChanges();
            ApplyDemographicsChanges();

            // A single ApplyOptions call covers all groups, so it must come after every Apply step
            // has run.
            if (this.mOptionsDirty)
                UIManager.ApplyOptions();

            // A change to the resolution index, the refresh index or full-screen mode each leads
            // to one ChangeResolution call with the currently selected mResolution.
            if (this.mNewGraphicsData.mResolution != mOldGraphicsData.mResolution
                || this.mNewGraphicsData.mFullScreen != mOldGraphicsData.mFullScreen
                || this.mNewGraphicsData.mRefresh != mOldGraphicsData.mRefresh)
            {
                UIManager.ChangeResolution(this.mResolution, this.mNewGraphicsData.mFullScreen);

                // Looks up the previous mode at the sum of the stored resolution and refresh
                // indices in mResolutionList.
                Resolution oldResolution = this.mResolutionList[this.mOldGraphicsData.mResolution + this.mOldGraphicsData.mRefresh];

                // Options are applied a second time only when both the old and the new mode are at
                // most 1024 wide or at most 768 high. For example, going from 1024x768 to 800x600
                // triggers it, while going from 1280x1024 to 800x600 does not, because the old
                // mode fails both checks.
                if (oldResolution.mWidth <= 1024 || oldResolution.mHeight <= 768)
                    if (this.mResolution.mWidth <= 1024 || this.mResolution.mHeight <= 768)
                        UIManager.ApplyOptions();
            }

            // Makes the accepted graphics state the baseline for later comparisons and for the
            // resolution lookup above.
            mOldGraphicsData = mNewGraphicsData;

            // The model is notified after every setting has been written and any resolution change
            // has been made.
            mOptionsModel.OnOptionsChanged();

            // Music selection is closed on OK, on Cancel and on trigger-cancel, so no path leaves
            // it open.
            MusicSelectionClose();

            eventArgs.Handled = true;
            this.EndDialog(sender.ID);
        }

        /// <summary>
        /// Discards pending edits by not running any Apply step. The new snapshots are left
        /// unapplied, and the dialog ends with the Cancel button's ID.
        /// </summary>
        private void OnCancel(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            MusicSelectionClose();

            eventArgs.Handled = true;
            this.EndDialog(sender.ID);
        }

        /// <summary>
        /// Cancels without a button event. It ends the dialog with the CancelID recorded in the
        /// constructor, so callers see the same result as a Cancel click.
        /// </summary>
        public override void OnTriggerCancel()
        {
            MusicSelectionClose();
            this.EndDialog(this.CancelID);
        }

        /// <summary>
        /// Stores the chosen tab in the static mSelectedTab so the next opening of the dialog
        /// restores it. Then exactly one content window is shown for each known tab ID.
        /// </summary>
        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            mSelectedTab = (ControlIDs)newTab.ID;

            // Leaving for any tab other than the music tab stops a playing preview. Reselecting
            // the music tab leaves the preview playing.
            if (mSelectedTab != ControlIDs.MusicTab)
                StopPreview();

            // A tab ID that matches none of these cases leaves every window's visibility as it
            // was.
            switch ((ControlIDs)newTab.ID)
            {
                case ControlIDs.GraphicsTab:
                    this.mGraphicsWindow.Visible = true;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.SoundTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = true;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.GamePlayTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = true;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.VideoTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = true;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.MusicTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = true;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.ExpandedGamePlayTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = true;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.NetworkTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = true;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = false;
                    break;

                // Three different tab IDs share the season window. Which of them is visible
                // depends on the product checks in the constructor.
                case ControlIDs.SeasonsTab:
                case ControlIDs.EnvironmentTab:
                case ControlIDs.SeasonsEnvironmentTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = true;
                    this.mDemographicsWindow.Visible = false;
                    break;

                case ControlIDs.DemographicsTab:
                    this.mGraphicsWindow.Visible = false;
                    this.mSoundWindow.Visible = false;
                    this.mGamePlayWindow.Visible = false;
                    this.mVideoWindow.Visible = false;
                    this.mMusicWindow.Visible = false;
                    this.mExtendedGamePlayWindow.Visible = false;
                    this.mNetworkWindow.Visible = false;
                    this.mSeasonWindow.Visible = false;
                    this.mDemographicsWindow.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Returns DeviceConfig's success flag. The out value comes from the stored default when
        /// fromDefault is true and from the current setting otherwise, so callers must check the
        /// result before trusting the value.
        /// </summary>
        private bool GetSettingValue(string key, out uint value, bool fromDefault)
        {
            if (fromDefault)
            {
                return DeviceConfig.GetOptionDefault(key, out value);
            }
            else
            {
                return DeviceConfig.GetOption(key, out value);
            }
        }

        /// <summary>
        /// Moves the slider and shows the matching caption, using the string array placed in the
        /// slider's Tag during Init as the lookup. The value must be a valid index into that array.
        /// For example, a Tag of mLowMedHighStrings allows only 0 to 2.
        /// </summary>
        private void SetSliderState(Slider slider, Text text, int value)
        {
            // A null slider is skipped. The text control is not checked, so a non-null slider
            // needs a non-null text.
            if (slider != null)
            {
                string[] states = (string[])slider.Tag;
                slider.Value = value;
                text.Caption = states[value];
            }
        }

        /// <summary>
        /// Finds every graphics control, hooks the change, mouse-up and click handlers, and
        /// attaches a caption array to each slider that shows labels. It finishes by loading the
        /// current settings into mOldGraphicsData.
        /// </summary>
        private void InitGraphicsOptions()
        {
            this.mGraphicsWindow = this.mModalDialogWindow.GetChildByID(0xA83F6210, true) as Window;
            this.mResolutionMenu = mGraphicsWindow.GetChildByID(0xA83F6211, true) as ComboBox;
            this.mResolutionMenu.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnResolutionChange);
            this.mRefreshMenu = this.mGraphicsWindow.GetChildByID(0xA83F6215, true) as ComboBox;
            this.mRefreshMenu.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnRefreshChange);
            this.mFullScreenButton = this.mGraphicsWindow.GetChildByID(0xA83F6217, true) as Button;
            this.mFullScreenButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OmFullScreenClick);
            this.mFullScreenMacText = this.mGraphicsWindow.GetChildByID(0xA83F6218, true) as Text;

            // On Mac the full-screen button is hidden and a text control is shown in its place.
            if (DeviceConfig.IsMac())
            {
                this.mFullScreenButton.Visible = false;
                this.mFullScreenMacText.Visible = true;
            }

            this.mGraphicEffectsSlider = this.mGraphicsWindow.GetChildByID(0xA83F6220, true) as Slider;
            this.mGraphicEffectsSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnGraphicEffectsSliderChanged);
            // Each slider's Tag decides both its caption labels and, through SetSliderState, how
            // many positions it may take. Graphic effects uses three positions, while edge
            // smoothing uses four that start at Off.
            this.mGraphicEffectsSlider.Tag = mLowMedHighStrings;
            this.mEdgeSmoothingSlider = this.mGraphicsWindow.GetChildByID(0xA83F6222, true) as Slider;
            this.mEdgeSmoothingSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnEdgeSmoothingSliderChanged);
            this.mEdgeSmoothingSlider.Tag = mOffLowMedHighStrings;
            // The edge-smoothing slider is hidden when DeviceConfig reports no AA support. Its
            // handlers are still attached.
            if (!DeviceConfig.IsAASupported())
                this.mEdgeSmoothingSlider.Visible = false;
            this.mTextureDetailSlider = this.mGraphicsWindow.GetChildByID(0xA83F6224, true) as Slider;
            this.mTextureDetailSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnTextureDetailSliderChanged);
            this.mTextureDetailSlider.Tag = this.mLowMedHighStrings;
            this.mTextureDetailSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnTextureDetailMouseUp);
            this.mLightingDetailSlider = this.mGraphicsWindow.GetChildByID(0xA83F6226, true) as Slider;
            this.mLightingDetailSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnLightingDetailSliderChanged);
            this.mLightingDetailSlider.Tag = this.mLowMedHighLightingDetailStrings;
            this.mLightingDetailSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnLightingDetailMouseUp);
            this.mSimDetailSlider = this.mGraphicsWindow.GetChildByID(0xA83F6320, true) as Slider;
            this.mSimDetailSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnSimDetailSliderChanged);
            this.mSimDetailSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSimDetailMouseUp);
            this.mSimDetailSlider.Tag = this.mLowMedHighVeryHighStrings;
            this.mTreeDetailSlider = this.mGraphicsWindow.GetChildByID(0xA83F6228, true) as Slider;
            this.mTreeDetailSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnTreeDetailSliderChanged);
            this.mTreeDetailSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnTreeDetailMouseUp);
            this.mTreeDetailSlider.Tag = this.mLowMedHighVeryHighStrings;
            this.mDrawDistanceSlider = this.mGraphicsWindow.GetChildByID(0xA83F622E, true) as Slider;
            this.mDrawDistanceSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnDrawDistanceSliderChanged);
            this.mDrawDistanceSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnDrawDistanceMouseUp);
            this.mDrawDistanceSlider.Tag = this.mLowMedHighStrings;
            // The high-detail-lots slider gets no Tag here, so SetSliderState cannot be used with
            // it unless a Tag is set somewhere.
            this.mHighDetailLotsSlider = this.mGraphicsWindow.GetChildByID(0xA83F6322, true) as Slider;
            this.mHighDetailLotsSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnHighDetailLotsSliderChanged);
            this.mReflectionDetailSlider = this.mGraphicsWindow.GetChildByID(0x0A5D6FF0, true) as Slider;
            this.mReflectionDetailSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnReflectionDetailSliderChanged);
            this.mReflectionDetailSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnReflectionDetailSliderMouseUp);
            this.mReflectionDetailSlider.Tag = mReflectionQualityStrings;

            this.mGraphicEffectsText = this.mGraphicsWindow.GetChildByID(0xA83F6221, true) as Text;
            this.mEdgeSmoothingText = this.mGraphicsWindow.GetChildByID(0xA83F6223, true) as Text;
            this.mTextureDetailText = this.mGraphicsWindow.GetChildByID(0xA83F6225, true) as Text;
            this.mLightingDetailText = this.mGraphicsWindow.GetChildByID(0xA83F6227, true) as Text;
            this.mSimDetailText = this.mGraphicsWindow.GetChildByID(0xA83F6321, true) as Text;
            this.mTreeDetailText = this.mGraphicsWindow.GetChildByID(0xA83F6229, true) as Text;
            this.mDrawDistanceText = this.mGraphicsWindow.GetChildByID(0xA83F622F, true) as Text;
            this.mHighDetailLotsText = this.mGraphicsWindow.GetChildByID(0xA83F6323, true) as Text;
            this.mReflectionDetailText = this.mGraphicsWindow.GetChildByID(0x0A5D7010, true) as Text;
            this.mEnableObjectHidingButton = this.mGraphicsWindow.GetChildByID(0xA83F622B, true) as Button;
            this.mEnableObjectHidingButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnableObjectHidingClick);
            this.mAnimationSmoothingButton = this.mGraphicsWindow.GetChildByID(0xA83F622C, true) as Button;
            this.mAnimationSmoothingButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAnimationSmoothingClick);
            this.mAdvancedRenderingButton = this.mGraphicsWindow.GetChildByID(0xA83F622D, true) as Button;
            this.mAdvancedRenderingButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAdvancedRenderingClick);
            this.mGraphicsRestoreDefaultsButton = this.mGraphicsWindow.GetChildByID(0xA83F6212, true) as Button;
            this.mGraphicsRestoreDefaultsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGraphicsRestoreDefaultsButtonClick);

            // Reads from current settings (fromDefault false) into the old snapshot, which becomes
            // the baseline that ApplyGraphicsChanges compares against on OK.
            SetupGraphicsControls(false, ref this.mOldGraphicsData);
        }

        /// <summary>
        /// Loads the stored defaults into the new snapshot only. Nothing is written until OK is
        /// pressed, and Cancel drops the defaults.
        /// </summary>
        private void OnGraphicsRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetupGraphicsControls(true, ref this.mNewGraphicsData);
        }

        /// <summary>
        /// Reads all four season lengths, from the defaults or the current values, into the given
        /// snapshot and onto the sliders. mSeasonLengthSliders must contain all four seasons, or
        /// the Dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private void LoadSeasonLengthDefaults(bool fromDefault, ref OptionsDialog.SeasonData SeasonDataToChange)
        {
            uint value = GetSeasonLength(Season.Summer, fromDefault);
            SeasonDataToChange.mSummerLength = value;
            mSeasonLengthSliders[Season.Summer].Value = (int)value;
            value = GetSeasonLength(Season.Fall, fromDefault);
            SeasonDataToChange.mFallLength = value;
            mSeasonLengthSliders[Season.Fall].Value = (int)value;
            value = GetSeasonLength(Season.Winter, fromDefault);
            SeasonDataToChange.mWinterLength = value;
            mSeasonLengthSliders[Season.Winter].Value = (int)value;
            value = GetSeasonLength(Season.Spring, fromDefault);
            SeasonDataToChange.mSpringLength = value;
            mSeasonLengthSliders[Season.Spring].Value = (int)value;

            // Outside vacation, each length slider is enabled only while its season's enable
            // button is selected. On vacation the sliders keep whatever enabled state they already
            // had.
            if (!GameUtils.IsOnVacation())
            {
                mSeasonLengthSliders[Season.Summer].Enabled = this.mEnabledSeasonButtons[Season.Summer].Selected;
                mSeasonLengthSliders[Season.Fall].Enabled = this.mEnabledSeasonButtons[Season.Fall].Selected;
                mSeasonLengthSliders[Season.Winter].Enabled = this.mEnabledSeasonButtons[Season.Winter].Selected;
                mSeasonLengthSliders[Season.Spring].Enabled = this.mEnabledSeasonButtons[Season.Spring].Selected;
            }
        }

        /// <summary>
        /// Sets MinValue before clamping so the clamp uses the model's minimum. For example, with a
        /// minimum of 5 a slider showing 3 becomes 5. MaxValue is set afterward without a matching
        /// clamp.
        /// </summary>
        private void FixSeasonSliderValue(Slider slider)
        {
            slider.MinValue = mOptionsModel.MinSeasonDays;
            if (slider.Value < slider.MinValue)
            {
                slider.Value = slider.MinValue;
            }
            slider.MaxValue = mOptionsModel.MaxSeasonDays;
        }

        /// <summary>
        /// Reapplies the model's day range to every registered season slider, in whatever order the
        /// dictionary enumerates them.
        /// </summary>
        private void FixSeasonSlidersMaxAndMinValue()
        {
            foreach (KeyValuePair<Season, Slider> pair in mSeasonLengthSliders)
            {
                FixSeasonSliderValue(pair.Value);
            }
        }

        /// <summary>
        /// Chooses the model's default length or its current length for the given season, based on
        /// fromDefault.
        /// </summary>
        private uint GetSeasonLength(Season season, bool fromDefault)
        {
            if (!fromDefault)
            {
                return mOptionsModel.GetSeasonLength(season);
            }
            return mOptionsModel.GetSeasonLengthDefault(season);
        }

        /// <summary>
        /// Writes changed season and weather settings to the model and DeviceConfig, then resets
        /// the weather queue if anything relevant changed. Changes to season enables, lengths and
        /// the Celsius flag set weatherEnabledChanged. Changes to individual weather types set
        /// expectWeatherUpdate. Either flag leads to the same reset.
        /// </summary>
        private void ApplySeasonChanges()
        {
            bool weatherEnabledChanged = false;
            bool expectWeatherUpdate = false;

            // Season, temperature-unit and weather settings are compared and written only when EP8
            // is installed. Without it, those fields are ignored on OK.
            if (GameUtils.IsInstalled(ProductVersion.EP8))
            {
                if (this.mNewSeasonData.mSummerEnabled != this.mOldSeasonData.mSummerEnabled)
                {
                    this.mOptionsModel.SummerEnabled = this.mNewSeasonData.mSummerEnabled;
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mSummerLength != this.mOldSeasonData.mSummerLength)
                {
                    this.mOptionsModel.SetSeasonLength(Season.Summer, this.mNewSeasonData.mSummerLength);
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mFallEnabled != this.mOldSeasonData.mFallEnabled)
                {
                    this.mOptionsModel.FallEnabled = this.mNewSeasonData.mFallEnabled;
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mFallLength != this.mOldSeasonData.mFallLength)
                {
                    this.mOptionsModel.SetSeasonLength(Season.Fall, this.mNewSeasonData.mFallLength);
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mWinterEnabled != this.mOldSeasonData.mWinterEnabled)
                {
                    this.mOptionsModel.WinterEnabled = this.mNewSeasonData.mWinterEnabled;
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mWinterLength != this.mOldSeasonData.mWinterLength)
                {
                    this.mOptionsModel.SetSeasonLength(Season.Winter, this.mNewSeasonData.mWinterLength);
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mSpringEnabled != this.mOldSeasonData.mSpringEnabled)
                {
                    this.mOptionsModel.SpringEnabled = this.mNewSeasonData.mSpringEnabled;
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mSpringLength != this.mOldSeasonData.mSpringLength)
                {
                    this.mOptionsModel.SetSeasonLength(Season.Spring, this.mNewSeasonData.mSpringLength);
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mIsCelcius != this.mOldSeasonData.mIsCelcius)
                {
                    Responder.Instance.OptionsModel.IsCelcius = this.mNewSeasonData.mIsCelcius;
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }

                if (this.mNewSeasonData.mHailEnabled != this.mOldSeasonData.mHailEnabled)
                {
                    Responder.Instance.OptionsModel.SetWeatherEnabled(Weather.Hail, this.mNewSeasonData.mHailEnabled);
                    this.mOptionsDirty = true;
                    expectWeatherUpdate = true;
                }
                if (this.mNewSeasonData.mRainEnabled != this.mOldSeasonData.mRainEnabled)
                {
                    Responder.Instance.OptionsModel.SetWeatherEnabled(Weather.Rain, this.mNewSeasonData.mRainEnabled);
                    this.mOptionsDirty = true;
                    expectWeatherUpdate = true;
                }
                if (this.mNewSeasonData.mSnowEnabled != this.mOldSeasonData.mSnowEnabled)
                {
                    Responder.Instance.OptionsModel.SetWeatherEnabled(Weather.Snow, this.mNewSeasonData.mSnowEnabled);
                    this.mOptionsDirty = true;
                    expectWeatherUpdate = true;
                }
                if (this.mNewSeasonData.mFogEnabled != this.mOldSeasonData.mFogEnabled)
                {
                    Responder.Instance.OptionsModel.SetWeatherEnabled(Weather.Fog, this.mNewSeasonData.mFogEnabled);
                    this.mOptionsDirty = true;
                    expectWeatherUpdate = true;
                }
            }
            // Lunar settings are handled only when EP7 is installed. The dialog length is one more
            // than the model's LunarCycle value, so a dialog length of 3 stores LunarCycle 2.
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                if (this.mNewSeasonData.mLunarCycleEnabled != this.mOldSeasonData.mLunarCycleEnabled)
                {
                    DeviceConfig.SetOption(this.mOptionsModel.EnableLunarCycleKey, this.mNewSeasonData.mLunarCycleEnabled ? 1u : 0u);
                    // Toggling the lunar cycle writes the enable key and sets the model's
                    // LunarCycle from the dialog length, whether the toggle turned it on or off.
                    this.mOptionsModel.LunarCycle = this.mNewSeasonData.mLunarCycleLength - 1;
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                // Also runs when the model's LunarCycle no longer equals length minus one, which
                // resyncs the model even if the dialog value is unchanged. The length key is
                // written either way, but the model changes here only while the cycle is enabled.
                if (this.mNewSeasonData.mLunarCycleLength != this.mOldSeasonData.mLunarCycleLength || this.mOptionsModel.LunarCycle != this.mNewSeasonData.mLunarCycleLength - 1)
                {
                    DeviceConfig.SetOption(this.mOptionsModel.LunarCycleLengthKey, (uint)this.mNewSeasonData.mLunarCycleLength);
                    if (this.mNewSeasonData.mLunarCycleEnabled)
                    {
                        this.mOptionsModel.LunarCycle = this.mNewSeasonData.mLunarCycleLength - 1;
                    }
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                if (this.mNewSeasonData.mLunarPhaseEnabled != this.mOldSeasonData.mLunarPhaseEnabled)
                {
                    DeviceConfig.SetOption(this.mOptionsModel.EnableLunarPhaseKey, this.mNewSeasonData.mLunarPhaseEnabled ? 1u : 0u);
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
                // Handles the phase like the cycle length above, but without the minus-one offset.
                // The phase key is written on any mismatch, while the model's LunarPhase changes
                // only when phases are enabled.
                if (this.mNewSeasonData.mLunarPhaseVal != this.mOldSeasonData.mLunarPhaseVal || this.mOptionsModel.LunarPhase != this.mNewSeasonData.mLunarPhaseVal)
                {
                    DeviceConfig.SetOption(this.mOptionsModel.LunarPhaseLengthKey, (uint)this.mNewSeasonData.mLunarPhaseVal);
                    if (this.mNewSeasonData.mLunarPhaseEnabled)
                    {
                        this.mOptionsModel.LunarPhase = this.mNewSeasonData.mLunarPhaseVal;
                    }
                    this.mOptionsDirty = true;
                    weatherEnabledChanged = true;
                }
            }

            // Persists the device options on every call, including when nothing above was written.
            DeviceConfig.SaveOptions();

            // The weather queue is reset only under EP8, so lunar-only changes on an EP7-only
            // install set the flag but reset nothing.
            if (weatherEnabledChanged || expectWeatherUpdate)
            {
                if (GameUtils.IsInstalled(ProductVersion.EP8))
                {
                    Responder.Instance.OptionsModel.ResetWeatherQueue();
                }
            }

            // The applied season state becomes the baseline for the next comparison.
            mOldSeasonData = mNewSeasonData;
        }

        /// <summary>
        /// Baseline snapshots for the remaining groups. Each Apply step compares its new snapshot
        /// with these, and they start out as freshly constructed data objects.
        /// </summary>
        private OptionsDialog.NetworkData mOldNetworkData = new OptionsDialog.NetworkData();
        private OptionsDialog.GamePlayData mOldGamePlayData = new OptionsDialog.GamePlayData();
        private OptionsDialog.VideoData mOldVideoData = new OptionsDialog.VideoData();
        private OptionsDialog.DemographicsOptionsData mOldDemographicData = new OptionsDialog.DemographicsOptionsData();
        private SeasonData mOldSeasonData = new SeasonData();
        /// <summary>
        /// These dictionaries are keyed by season or weather type. LoadSeasonLengthDefaults indexes
        /// the button and slider maps directly, so every season must be present before it runs.
        /// </summary>
        private Dictionary<Season, Button> mEnabledSeasonButtons = new Dictionary<Season, Button>();
        private Dictionary<Season, Slider> mSeasonLengthSliders = new Dictionary<Season, Slider>();
        private Dictionary<Season, Text> mSeasonLengthTexts = new Dictionary<Season, Text>();
        private Dictionary<Weather, Button> mEnabledWeatherButtons = new Dictionary<Weather, Button>();

        /// <summary>
        /// Runs the dialog as a one-shot simulator task. sDialog holds the instance while
        /// StartModal runs and is cleared after StartModal returns, so Refresh sees null once the
        /// dialog has ended.
        /// </summary>
        private static void DialogTask()
        {
            sDialog = new OptionsDialog();
            sDialog.StartModal();
            OptionsDialog.sDialog = null;
        }

        /// <summary>
        /// Safe to call whether or not a dialog is showing. It redraws the network tab only while
        /// sDialog is set.
        /// </summary>
        public static void Refresh()
        {
            if (sDialog != null)
            {
                sDialog.RefreshNetworkTabScreen();
            }
        }

        /// <summary>
        /// Does not build the dialog directly. It queues DialogTask as a OneShotFunctionTask
        /// through Simulator.AddObject, which constructs and runs it.
        /// </summary>
        public static void Show()
        {
            Simulator.AddObject(new OneShotFunctionTask(new Function(OptionsDialog.DialogTask)));
        }

        /// <summary>
        /// Caption arrays whose lengths set how many positions a Tag-linked slider may take. The
        /// constructor fills the ones shown here before any Init step runs.
        /// </summary>
        private string[] mLowHighStrings = new string[2];
        private string[] mLowMedHighStrings = new string[3];
        private string[] mLowMedHighFemaleStrings = new string[3];
        private string[] mLowMedHighLightingDetailStrings = new string[3];
        private string[] mLowMedHighVeryHighStrings = new string[4];
        private string[] mOffLowHighStrings = new string[3];
        private string[] mOffLowMedHighStrings = new string[4];
        private string[] mReflectionQualityStrings = new string[4];
        private GraphicsData mOldGraphicsData = new GraphicsData();
        private ExtendedGamePlayData mOldExtendedGamePlayData = new ExtendedGamePlayData();
        /// <summary>
        /// Sized for four autonomy and five aging captions. These two arrays are not filled in the
        /// constructor.
        /// </summary>
        private string[] mAutonomyStrings = new string[4];
        private string[] mAgingStrings = new string[5];
        /// <summary>
        /// Starts as Human.
        /// </summary>
        private CASAgeGenderFlags mCurrentSpecies = CASAgeGenderFlags.Human;
        private SoundData mOldSoundData = new SoundData();
    }
}
