/*
 * Handles the demographics and seasons pages of the options dialog. The click, slider and combo
 * handlers only record edits in mNewDemographicData and mNewSeasonData. ApplyDemographicsChanges
 * compares the new demographic data with mOldDemographicData, writes each changed value to
 * DeviceConfig, saves, and then treats the new data as the baseline. InitSeasonOptions finds the
 * season, weather and lunar controls by ID and fills the per-season and per-weather dictionaries,
 * so it must run before SetupSeasonControls or any season handler. SetupSeasonControls loads
 * values either from the options model or from defaults, and the restore-defaults buttons call it
 * again with fromDefault set.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	public partial class OptionsDialog : ModalDialog
	{
		/// <summary>
		/// Writes each demographic flag that differs from the last applied state to DeviceConfig as
		/// 1 or 0, and marks the options dirty. For example, turning pets on writes 1 under
		/// EnablePets. Story progression also updates the model's StoryProgressionEnabled so the
		/// model matches the stored option. SaveOptions runs even when no flag changed. Assigning
		/// old = new at the end means the next call only writes edits made after this one.
		/// </summary>
		private void ApplyDemographicsChanges()
		{
			bool populationChanged = false;
			if (this.mNewDemographicData.mEnableStoryProgression != this.mOldDemographicData.mEnableStoryProgression)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableStoryProgressionKey, (uint)(this.mNewDemographicData.mEnableStoryProgression ? 1 : 0));
				this.mOptionsModel.StoryProgressionEnabled = this.mNewDemographicData.mEnableStoryProgression;
				this.mOptionsDirty = true;
			}
			if (this.mNewDemographicData.mVampires != this.mOldDemographicData.mVampires)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableVampires, (uint)(this.mNewDemographicData.mVampires ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mWerewolves != this.mOldDemographicData.mWerewolves)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableWerewolves, (uint)(this.mNewDemographicData.mWerewolves ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mPets != this.mOldDemographicData.mPets)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnablePets, (uint)(this.mNewDemographicData.mPets ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mCelebrities != this.mOldDemographicData.mCelebrities)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableCelebrities, (uint)(this.mNewDemographicData.mCelebrities ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mFairies != this.mOldDemographicData.mFairies)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableFairies, (uint)(this.mNewDemographicData.mFairies ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mWitches != this.mOldDemographicData.mWitches)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableWitches, (uint)(this.mNewDemographicData.mWitches ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mHorses != this.mOldDemographicData.mHorses)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableHorses, (uint)(this.mNewDemographicData.mHorses ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			if (this.mNewDemographicData.mOptOutCeleb != this.mOldDemographicData.mOptOutCeleb)
			{
				DeviceConfig.SetOption(this.mOptionsModel.EnableCelebOpt, (uint)(this.mNewDemographicData.mOptOutCeleb ? 1 : 0));
				this.mOptionsDirty = true;
				populationChanged = true;
			}
			DeviceConfig.SaveOptions();
			this.mOldDemographicData = this.mNewDemographicData;
		}

		/// <summary>
		/// The eight population buttons first follow the story-progression toggle. The install
		/// checks run afterwards, so a button whose expansion is missing stays disabled and shows
		/// the "not installed" tooltip even when toggle is true.
		/// </summary>
		private void TurnOffSpecificDemographicOptions(bool toggle)
		{
			this.mVampiresButton.Enabled = toggle;
			this.mWerewolvesButton.Enabled = toggle;
			this.mPetsButton.Enabled = toggle;
			this.mCelebritiesButton.Enabled = toggle;
			this.mFairiesButton.Enabled = toggle;
			this.mWitchesButton.Enabled = toggle;
			this.mHorsesButton.Enabled = toggle;
			this.mOptOutCelebButton.Enabled = toggle;
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			// The populate-world group is hidden only when none of EP3, EP5 and EP7 is installed.
			// Any one of them keeps it visible.
			if (!GameUtils.IsInstalled(ProductVersion.EP3) && !GameUtils.IsInstalled(ProductVersion.EP5) && !GameUtils.IsInstalled(ProductVersion.EP7))
			{
				this.mPopulateWorldWindow.Visible = false;
				this.mPopulateWorldWindow.Enabled = false;
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP3))
			{
				this.mOptOutCelebsWindow.Visible = false;
				this.mOptOutCelebsWindow.Enabled = false;
				this.mCelebritiesButton.Enabled = false;
				this.mCelebritiesButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP5))
			{
				this.mPetsButton.Enabled = false;
				this.mPetsButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
				this.mHorsesButton.Enabled = false;
				this.mHorsesButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
			}
			// Vampires are allowed when either EP3 or EP7 is installed. The button is disabled
			// only when both are absent.
			if (!GameUtils.IsInstalled(ProductVersion.EP7) && !GameUtils.IsInstalled(ProductVersion.EP3))
			{
				this.mVampiresButton.Enabled = false;
				this.mVampiresButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP7))
			{
				this.mWerewolvesButton.Enabled = false;
				this.mWerewolvesButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
				this.mFairiesButton.Enabled = false;
				this.mFairiesButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
				this.mWitchesButton.Enabled = false;
				this.mWitchesButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip:EPNotInstalled", new object[0]);
			}
		}

		/// <summary>
		/// Records the story-progression choice and enables or disables all dependent population
		/// buttons to match it, still subject to the install checks in
		/// TurnOffSpecificDemographicOptions.
		/// </summary>
		protected void OnEnableStoryProgressionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mEnableStoryProgression = button.Selected;
			}
			this.TurnOffSpecificDemographicOptions(button.Selected);
		}

		/// <summary>
		/// Each population handler below only updates mNewDemographicData. Nothing is written until
		/// ApplyDemographicsChanges runs.
		/// </summary>
		protected void OnVampireClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mVampires = button.Selected;
			}
		}

		protected void OnWerewolvesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mWerewolves = button.Selected;
			}
		}

		protected void OnPetsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mPets = button.Selected;
			}
		}

		protected void OnCelebritiesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mCelebrities = button.Selected;
			}
		}

		protected void OnFairiesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mFairies = button.Selected;
			}
		}

		protected void OnWitchesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mWitches = button.Selected;
			}
		}

		protected void OnHorsesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mHorses = button.Selected;
			}
		}

		protected void OnOptOutCelebClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewDemographicData.mOptOutCeleb = button.Selected;
			}
		}

		/// <summary>
		/// Reloads the controls from defaults into the pending data only. mOldDemographicData keeps
		/// the applied values, so ApplyDemographicsChanges still sees the difference.
		/// </summary>
		private void OnDemographicRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.SetupDemographicsControls(true, ref this.mNewDemographicData);
		}

		/// <summary>
		/// Looks up the season controls, tags each control with its Season or Weather value, and
		/// registers it in the dictionaries the handlers use. Groups whose expansion is missing are
		/// hidden. It ends by loading the saved state into mOldSeasonData.
		/// </summary>
		private void InitSeasonOptions()
		{
			this.mSeasonWindow = (this.mModalDialogWindow.GetChildByID(221930239u, true) as Window);
			this.mYearLengthText = (this.mSeasonWindow.GetChildByID(221930001u, true) as Text);
			WindowBase windowBase = this.mModalDialogWindow.GetChildByID(221930015u, true);
			WindowBase windowBase2 = this.mModalDialogWindow.GetChildByID(226496720u, true);
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			if (!GameUtils.IsInstalled(ProductVersion.EP8))
			{
				windowBase.Visible = false;
			}
			else
			{
				// The caption of the seasons section depends on whether EP7 is also installed.
				Text text = this.mSeasonWindow.GetChildByID(221930016u, true) as Text;
				if (!GameUtils.IsInstalled(ProductVersion.EP7))
				{
					text.Caption = localizationModel.LocalizeString("Ui/Caption/Options:SeasonsReal", new object[0]);
				}
				else
				{
					text.Caption = localizationModel.LocalizeString("Ui/Caption/Options:SeasonsEnvironment", new object[0]);
				}
				string travelTooltip = localizationModel.LocalizeString("Ui/Tooltip/Options:SeasonsDisabledDuringTravel", new object[0]);
				// Moves the lunar group so its top edge sits at the bottom edge of the seasons
				// group, keeping its x position.
				Rect area = windowBase.Area;
				Rect area2 = windowBase2.Area;
				area2.SetPosition(area2.TopLeft.x, area.BottomRight.y);
				windowBase2.Area = area2;
				// While on vacation, every season, temperature and weather control is disabled and
				// shows the travel tooltip instead.
				bool canChangeSeasons = !GameUtils.IsOnVacation();
				foreach (Season season in Enum.GetValues(typeof(Season)))
				{
					Button button = null;
					Slider slider = null;
					// Each Season value maps to a toggle button, a length slider and a length
					// label. The Tag stores the season so the shared handlers can tell which
					// control fired.
					switch (season)
					{
					case Season.Summer:
						button = (this.mSeasonWindow.GetChildByID(221930004u, true) as Button);
						slider = (this.mSeasonWindow.GetChildByID(221930002u, true) as Slider);
						this.mSeasonLengthTexts.Add(season, this.mSeasonWindow.GetChildByID(221930003u, true) as Text);
						break;
					case Season.Fall:
						button = (this.mSeasonWindow.GetChildByID(221930010u, true) as Button);
						slider = (this.mSeasonWindow.GetChildByID(221930008u, true) as Slider);
						this.mSeasonLengthTexts.Add(season, this.mSeasonWindow.GetChildByID(221930009u, true) as Text);
						break;
					case Season.Winter:
						button = (this.mSeasonWindow.GetChildByID(221930007u, true) as Button);
						slider = (this.mSeasonWindow.GetChildByID(221930005u, true) as Slider);
						this.mSeasonLengthTexts.Add(season, this.mSeasonWindow.GetChildByID(221930006u, true) as Text);
						break;
					case Season.Spring:
						button = (this.mSeasonWindow.GetChildByID(221930013u, true) as Button);
						slider = (this.mSeasonWindow.GetChildByID(221930011u, true) as Slider);
						this.mSeasonLengthTexts.Add(season, this.mSeasonWindow.GetChildByID(221930012u, true) as Text);
						break;
					}
					button.Tag = season;
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSeasonEnabledClick);
					this.mEnabledSeasonButtons.Add(season, button);
					slider.Tag = season;
					slider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnSeasonSliderChanged);
					this.mSeasonLengthSliders.Add(season, slider);
					button.Enabled = canChangeSeasons;
					slider.Enabled = canChangeSeasons;
					if (!canChangeSeasons)
					{
						button.TooltipText = travelTooltip;
						slider.TooltipText = travelTooltip;
					}
				}
				this.mFahrenheitRadio = (this.mSeasonWindow.GetChildByID(233060175u, true) as Button);
				this.mFahrenheitRadio.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTemperatureRadioClick);
				this.mFahrenheitRadio.Enabled = canChangeSeasons;
				this.mCelciusRadio = (this.mSeasonWindow.GetChildByID(233060188u, true) as Button);
				this.mCelciusRadio.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTemperatureRadioClick);
				this.mCelciusRadio.Enabled = canChangeSeasons;
				if (!canChangeSeasons)
				{
					this.mCelciusRadio.TooltipText = travelTooltip;
					this.mFahrenheitRadio.TooltipText = travelTooltip;
				}
				// Only Hail, Fog, Rain and Snow have buttons. Any other Weather value is skipped
				// by the continue, so it never enters mEnabledWeatherButtons.
				foreach (Weather weather in Enum.GetValues(typeof(Weather)))
				{
					Button button2 = null;
					switch (weather)
					{
					case Weather.Hail:
						button2 = (this.mSeasonWindow.GetChildByID(233866688u, true) as Button);
						break;
					case Weather.Fog:
						button2 = (this.mSeasonWindow.GetChildByID(233866691u, true) as Button);
						break;
					case Weather.Rain:
						button2 = (this.mSeasonWindow.GetChildByID(233866689u, true) as Button);
						break;
					case Weather.Snow:
						button2 = (this.mSeasonWindow.GetChildByID(233866690u, true) as Button);
						break;
					default:
						continue;
					}
					button2.Tag = weather;
					button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWeatherEnabledClick);
					button2.Enabled = canChangeSeasons;
					if (!canChangeSeasons)
					{
						button2.TooltipText = travelTooltip;
					}
					this.mEnabledWeatherButtons.Add(weather, button2);
				}
			}
			if (!GameUtils.IsInstalled(ProductVersion.EP7))
			{
				windowBase2.Visible = false;
			}
			else
			{
				this.mLunarCycleRadioBtn = (this.mSeasonWindow.GetChildByID(226496640u, true) as Button);
				this.mLunarCycleSldr = (this.mSeasonWindow.GetChildByID(226496672u, true) as Slider);
				this.mLunarPhaseRadioBtn = (this.mSeasonWindow.GetChildByID(226496688u, true) as Button);
				this.mLunarPhasesCbs = (this.mSeasonWindow.GetChildByID(226496704u, true) as ComboBox);
				this.mLunarPhasesCbs.ValueList.Add(kVoiceLevelKey);
				this.mLunarCycleRadioBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLunarCycleEnabledClick);
				this.mLunarCycleSldr.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnLunarCycleSliderChanged);
				this.mLunarPhaseRadioBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLunarPhaseEnabledClick);
				this.mLunarPhasesCbs.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnLunarPhaseComboChange);
				// The combo is cleared and refilled with eight localized phase names, MoonString1
				// to MoonString8. Combo index i therefore shows string i + 1, and
				// OnLunarPhaseComboChange stores that index, from 0 to 7.
				this.mLunarPhasesCbs.ValueList.Clear();
				for (int i = 0; i < 8; i++)
				{
					this.mLunarPhasesCbs.ValueList.Add(localizationModel.LocalizeString("UI/LunarCycle:MoonString" + (i + 1), new object[0]));
				}
				// This starting state, with the phase radio on, the slider off and the combo on,
				// is replaced by SetupSeasonControls below when it reads the saved lunar settings.
				this.mLunarPhaseRadioBtn.Selected = true;
				this.mLunarCycleSldr.Enabled = false;
				this.mLunarPhasesCbs.Enabled = true;
			}
			this.mSeasonRestoreDefaultsButton = (this.mSeasonWindow.GetChildByID(221930014u, true) as Button);
			this.mSeasonRestoreDefaultsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSeasonRestoreDefaultsButtonClick);
			this.SetupSeasonControls(false, ref this.mOldSeasonData);
		}

		/// <summary>
		/// Resets only the pending season data and controls to defaults. mOldSeasonData is left
		/// alone.
		/// </summary>
		private void OnSeasonRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.SetupSeasonControls(true, ref this.mNewSeasonData);
		}

		/// <summary>
		/// Stores the toggle state for the clicked season and updates the year total. When a season
		/// is turned on, every season button is re-enabled. When one is turned off, its slider is
		/// disabled and the selected buttons are counted. If exactly one is still selected, that
		/// button is disabled so the last season cannot be switched off. For example, with summer
		/// and fall on, turning fall off leaves summer on and locked. With two or more still
		/// selected, the method returns early.
		/// </summary>
		private void OnSeasonEnabledClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Slider slider = this.mSeasonLengthSliders[(Season)sender.Tag];
			switch ((Season)sender.Tag)
			{
			case Season.Summer:
				this.mNewSeasonData.mSummerEnabled = eventArgs.ButtonSelected;
				break;
			case Season.Fall:
				this.mNewSeasonData.mFallEnabled = eventArgs.ButtonSelected;
				break;
			case Season.Winter:
				this.mNewSeasonData.mWinterEnabled = eventArgs.ButtonSelected;
				break;
			case Season.Spring:
				this.mNewSeasonData.mSpringEnabled = eventArgs.ButtonSelected;
				break;
			}
			this.UpdateYearLengthText();
			if (eventArgs.ButtonSelected)
			{
				foreach (KeyValuePair<Season, Button> current in this.mEnabledSeasonButtons)
				{
					current.Value.Enabled = true;
				}
				slider.Enabled = true;
			}
			else
			{
				slider.Enabled = false;
				Button button = null;
				foreach (KeyValuePair<Season, Button> current2 in this.mEnabledSeasonButtons)
				{
					Button value = current2.Value;
					if (value.Selected)
					{
						if (button != null)
						{
							return;
						}
						button = value;
					}
				}
				if (button != null)
				{
					button.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Converts the slider value to a whole day count, stores it for the tagged season, and
		/// updates both that season's label and the year total.
		/// </summary>
		private void OnSeasonSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				uint days = (uint)slider.Value;
				Season season = (Season)sender.Tag;
				switch (season)
				{
				case Season.Summer:
					this.mNewSeasonData.mSummerLength = days;
					break;
				case Season.Fall:
					this.mNewSeasonData.mFallLength = days;
					break;
				case Season.Winter:
					this.mNewSeasonData.mWinterLength = days;
					break;
				case Season.Spring:
					this.mNewSeasonData.mSpringLength = days;
					break;
				}
				this.mSeasonLengthTexts[season].Caption = this.mOptionsModel.GetSliderDays((int)days);
				this.UpdateYearLengthText();
			}
		}

		/// <summary>
		/// Picks the unit by comparing the clicked button's ID with the IDs used in
		/// InitSeasonOptions: 233060188 is the Celsius radio and 233060175 is the Fahrenheit radio.
		/// Any other ID leaves mIsCelcius unchanged.
		/// </summary>
		private void OnTemperatureRadioClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			uint buttonID = eventArgs.ButtonID;
			switch (buttonID)
			{
			case 233060188:
				this.mNewSeasonData.mIsCelcius = true;
				break;
			case 233060175:
				this.mNewSeasonData.mIsCelcius = false;
				break;
			}
		}

		/// <summary>
		/// The Tag set in InitSeasonOptions tells this handler which weather flag the button
		/// controls.
		/// </summary>
		private void OnWeatherEnabledClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				Weather weather = (Weather)button.Tag;
				switch (weather)
				{
				case Weather.Fog:
					this.mNewSeasonData.mFogEnabled = eventArgs.ButtonSelected;
					break;
				case Weather.Rain:
					this.mNewSeasonData.mRainEnabled = eventArgs.ButtonSelected;
					break;
				case Weather.Snow:
					this.mNewSeasonData.mSnowEnabled = eventArgs.ButtonSelected;
					break;
				case Weather.Hail:
					this.mNewSeasonData.mHailEnabled = eventArgs.ButtonSelected;
					break;
				}
			}
		}

		/// <summary>
		/// The cycle and phase radios work as a pair. Choosing cycle enables the slider, disables
		/// the combo and stores opposite values in the two flags, so only one of them is true.
		/// </summary>
		private void OnLunarCycleEnabledClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mLunarCycleSldr.Enabled = true;
			this.mLunarPhasesCbs.Enabled = false;
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewSeasonData.mLunarCycleEnabled = button.Selected;
				this.mNewSeasonData.mLunarPhaseEnabled = !button.Selected;
			}
		}

		private void OnLunarPhaseEnabledClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mLunarCycleSldr.Enabled = false;
			this.mLunarPhasesCbs.Enabled = true;
			Button button = sender as Button;
			if (button != null)
			{
				this.mNewSeasonData.mLunarPhaseEnabled = button.Selected;
				this.mNewSeasonData.mLunarCycleEnabled = !button.Selected;
			}
		}

		/// <summary>
		/// NewIndex is the combo row, 0 to 7, in the order the phase names were added in
		/// InitSeasonOptions.
		/// </summary>
		private void OnLunarPhaseComboChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			this.mNewSeasonData.mLunarPhaseVal = (int)eventArgs.NewIndex;
		}

		private void OnLunarCycleSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				this.mNewSeasonData.mLunarCycleLength = slider.Value;
			}
		}

		/// <summary>
		/// Sums the lengths of the enabled seasons only. For example, summer 7, fall 7, spring 7 on
		/// and winter 7 off gives 21, which the options model then turns into the caption.
		/// </summary>
		private void UpdateYearLengthText()
		{
			int yearLength = 0;
			if (this.mNewSeasonData.mSummerEnabled)
			{
				yearLength += (int)this.mNewSeasonData.mSummerLength;
			}
			if (this.mNewSeasonData.mFallEnabled)
			{
				yearLength += (int)this.mNewSeasonData.mFallLength;
			}
			if (this.mNewSeasonData.mWinterEnabled)
			{
				yearLength += (int)this.mNewSeasonData.mWinterLength;
			}
			if (this.mNewSeasonData.mSpringEnabled)
			{
				yearLength += (int)this.mNewSeasonData.mSpringLength;
			}
			this.mYearLengthText.Caption = this.mOptionsModel.LocalizeYearLengthTextCaption(yearLength);
		}

		/// <summary>
		/// Reads mNewSeasonData, not the struct passed to SetupSeasonControls, so it must run after
		/// mNewSeasonData holds the loaded values.
		/// </summary>
		private void RefreshSeasonLengthText()
		{
			this.mSeasonLengthTexts[Season.Summer].Caption = this.mOptionsModel.GetSliderDays((int)this.mNewSeasonData.mSummerLength);
			this.mSeasonLengthTexts[Season.Fall].Caption = this.mOptionsModel.GetSliderDays((int)this.mNewSeasonData.mFallLength);
			this.mSeasonLengthTexts[Season.Winter].Caption = this.mOptionsModel.GetSliderDays((int)this.mNewSeasonData.mWinterLength);
			this.mSeasonLengthTexts[Season.Spring].Caption = this.mOptionsModel.GetSliderDays((int)this.mNewSeasonData.mSpringLength);
		}

		/// <summary>
		/// Fills SeasonDataToChange and the matching controls. With fromDefault true, each value
		/// comes from GetSettingValue with true passed as its third argument. Otherwise the season,
		/// temperature and weather values come from the options model. The season and weather parts
		/// run only when EP8 is installed, and the lunar part only when EP7 is.
		/// </summary>
		private void SetupSeasonControls(bool fromDefault, ref OptionsDialog.SeasonData SeasonDataToChange)
		{
			uint settingValue = 0u;
			int enabledSeasonCount = 0;
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				foreach (Season season in Enum.GetValues(typeof(Season)))
				{
					bool seasonEnabled = false;
					switch (season)
					{
					case Season.Summer:
						if (fromDefault)
						{
							this.GetSettingValue(this.mOptionsModel.SummerEnabledKey, out settingValue, true);
							seasonEnabled = (settingValue != 0u);
							SeasonDataToChange.mSummerEnabled = seasonEnabled;
						}
						else
						{
							seasonEnabled = this.mOptionsModel.SummerEnabled;
							SeasonDataToChange.mSummerEnabled = seasonEnabled;
						}
						break;
					case Season.Fall:
						if (fromDefault)
						{
							this.GetSettingValue(this.mOptionsModel.FallEnabledKey, out settingValue, true);
							seasonEnabled = (settingValue != 0u);
							SeasonDataToChange.mFallEnabled = seasonEnabled;
						}
						else
						{
							seasonEnabled = this.mOptionsModel.FallEnabled;
							SeasonDataToChange.mFallEnabled = seasonEnabled;
						}
						break;
					case Season.Winter:
						if (fromDefault)
						{
							this.GetSettingValue(this.mOptionsModel.WinterEnabledKey, out settingValue, true);
							seasonEnabled = (settingValue != 0u);
							SeasonDataToChange.mWinterEnabled = seasonEnabled;
						}
						else
						{
							seasonEnabled = this.mOptionsModel.WinterEnabled;
							SeasonDataToChange.mWinterEnabled = seasonEnabled;
						}
						break;
					case Season.Spring:
						if (fromDefault)
						{
							this.GetSettingValue(this.mOptionsModel.SpringEnabledKey, out settingValue, true);
							seasonEnabled = (settingValue != 0u);
							SeasonDataToChange.mSpringEnabled = seasonEnabled;
						}
						else
						{
							seasonEnabled = this.mOptionsModel.SpringEnabled;
							SeasonDataToChange.mSpringEnabled = seasonEnabled;
						}
						break;
					}
					// Slider enabling is skipped while on vacation, so the disabled state set in
					// InitSeasonOptions remains.
					this.mEnabledSeasonButtons[season].Selected = seasonEnabled;
					if (!GameUtils.IsOnVacation())
					{
						this.mSeasonLengthSliders[season].Enabled = seasonEnabled;
					}
					if (seasonEnabled)
					{
						enabledSeasonCount++;
					}
				}
				if (fromDefault)
				{
					// The default unit is Fahrenheit only for the en-us locale. Every other locale
					// defaults to Celsius.
					if (StringTable.GetLocale() == "en-us")
					{
						SeasonDataToChange.mIsCelcius = false;
						this.mFahrenheitRadio.Selected = true;
						this.mCelciusRadio.Selected = false;
					}
					else
					{
						SeasonDataToChange.mIsCelcius = true;
						this.mFahrenheitRadio.Selected = false;
						this.mCelciusRadio.Selected = true;
					}
				}
				else
				{
					bool isCelsius = Responder.Instance.OptionsModel.IsCelcius;
					SeasonDataToChange.mIsCelcius = isCelsius;
					this.mCelciusRadio.Selected = isCelsius;
					this.mFahrenheitRadio.Selected = !isCelsius;
				}
				if (!GameUtils.IsOnVacation())
				{
					// This keeps the rule from OnSeasonEnabledClick. With one season on, that
					// button is disabled and the others stay enabled. With zero seasons on, every
					// button stays enabled.
					if (enabledSeasonCount <= 1)
					{
						foreach (KeyValuePair<Season, Button> current in this.mEnabledSeasonButtons)
						{
							Button value = current.Value;
							value.Enabled = !value.Selected;
						}
					}
					else
					{
						foreach (KeyValuePair<Season, Button> current2 in this.mEnabledSeasonButtons)
						{
							Button value2 = current2.Value;
							value2.Enabled = true;
						}
					}
				}
				// These two calls come after the toggle states are set and before the length
				// labels are refreshed at the end.
				this.FixSeasonSlidersMaxAndMinValue();
				this.LoadSeasonLengthDefaults(fromDefault, ref SeasonDataToChange);
				// Weather values other than the four with buttons are skipped by the continue.
				// Without it, the dictionary lookup at the end of the loop would have no entry for
				// them.
				foreach (Weather weather in Enum.GetValues(typeof(Weather)))
				{
					bool weatherEnabled = false;
					string settingKey = string.Empty;
					switch (weather)
					{
					case Weather.Hail:
						settingKey = this.mOptionsModel.HailEnabledKey;
						if (fromDefault)
						{
							this.GetSettingValue(settingKey, out settingValue, true);
							weatherEnabled = (settingValue != 0u);
						}
						else
						{
							weatherEnabled = this.mOptionsModel.IsWeatherEnabled(weather);
						}
						SeasonDataToChange.mHailEnabled = weatherEnabled;
						break;
					case Weather.Fog:
						settingKey = this.mOptionsModel.FogEnabledKey;
						if (fromDefault)
						{
							this.GetSettingValue(settingKey, out settingValue, true);
							weatherEnabled = (settingValue != 0u);
						}
						else
						{
							weatherEnabled = this.mOptionsModel.IsWeatherEnabled(weather);
						}
						SeasonDataToChange.mFogEnabled = weatherEnabled;
						break;
					case Weather.Rain:
						settingKey = this.mOptionsModel.RainEnabledKey;
						if (fromDefault)
						{
							this.GetSettingValue(settingKey, out settingValue, true);
							weatherEnabled = (settingValue != 0u);
						}
						else
						{
							weatherEnabled = this.mOptionsModel.IsWeatherEnabled(weather);
						}
						SeasonDataToChange.mRainEnabled = weatherEnabled;
						break;
					case Weather.Snow:
						settingKey = this.mOptionsModel.SnowEnabledKey;
						if (fromDefault)
						{
							this.GetSettingValue(settingKey, out settingValue, true);
							weatherEnabled = (settingValue != 0u);
						}
						else
						{
							weatherEnabled = this.mOptionsModel.IsWeatherEnabled(weather);
						}
						SeasonDataToChange.mSnowEnabled = weatherEnabled;
						break;
					default:
						continue;
					}
					this.mEnabledWeatherButtons[weather].Selected = weatherEnabled;
				}
			}
			if (GameUtils.IsInstalled(ProductVersion.EP7))
			{
				// Here fromDefault is passed straight through, so the same calls read either the
				// default or the current lunar settings.
				this.GetSettingValue(this.mOptionsModel.EnableLunarCycleKey, out settingValue, fromDefault);
				SeasonDataToChange.mLunarCycleEnabled = (settingValue != 0u);
				this.mLunarCycleRadioBtn.Selected = SeasonDataToChange.mLunarCycleEnabled;
				this.GetSettingValue(this.mOptionsModel.LunarCycleLengthKey, out settingValue, fromDefault);
				SeasonDataToChange.mLunarCycleLength = (int)settingValue;
				this.mLunarCycleSldr.Value = SeasonDataToChange.mLunarCycleLength;
				// When loading current values, the options model's LunarCycle + 1 replaces the
				// stored length. For example, a LunarCycle of 4 sets the slider to 5.
				if (!fromDefault && SeasonDataToChange.mLunarCycleLength != this.mOptionsModel.LunarCycle + 1)
				{
					SeasonDataToChange.mLunarCycleLength = this.mOptionsModel.LunarCycle + 1;
					this.mLunarCycleSldr.Value = this.mOptionsModel.LunarCycle + 1;
				}
				this.GetSettingValue(this.mOptionsModel.EnableLunarPhaseKey, out settingValue, fromDefault);
				SeasonDataToChange.mLunarPhaseEnabled = (settingValue != 0u);
				this.mLunarPhaseRadioBtn.Selected = SeasonDataToChange.mLunarPhaseEnabled;
				this.GetSettingValue(this.mOptionsModel.LunarPhaseLengthKey, out settingValue, fromDefault);
				SeasonDataToChange.mLunarPhaseVal = (int)settingValue;
				this.mLunarPhasesCbs.CurrentSelection = (uint)SeasonDataToChange.mLunarPhaseVal;
			}
			// On the initial load the pending data starts as a copy of the loaded baseline, so
			// unchanged fields compare equal to mOldSeasonData.
			if (!fromDefault)
			{
				this.mNewSeasonData = this.mOldSeasonData;
			}
			if (GameUtils.IsInstalled(ProductVersion.EP7))
			{
				// Matches the slider and combo enable state to the selected radio. If both radios
				// report selected, the phase block runs last and its state wins.
				if (this.mLunarCycleRadioBtn.Selected)
				{
					this.mLunarCycleRadioBtn.Selected = true;
					this.mLunarCycleSldr.Enabled = true;
					this.mLunarPhasesCbs.Enabled = false;
				}
				if (this.mLunarPhaseRadioBtn.Selected)
				{
					this.mLunarCycleSldr.Enabled = false;
					this.mLunarPhasesCbs.Enabled = true;
				}
			}
			// Both refreshes read mNewSeasonData. By this point it holds the loaded values in
			// either path: directly when fromDefault is true, and through the copy above when it
			// is false.
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				this.RefreshSeasonLengthText();
				this.UpdateYearLengthText();
			}
		}
	}
}
