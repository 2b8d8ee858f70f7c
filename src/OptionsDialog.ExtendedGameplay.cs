/*
 * Runs the extended-gameplay page of the options dialog against two copies of its settings data.
 * mOldExtendedGamePlayData is filled from the stored settings when the page is set up.
 * mNewExtendedGamePlayData is the working copy that every control handler edits. Controls are
 * found by numeric ID, and the restore-defaults button reruns SetupExtendedGamePlayControls on the
 * working copy only. Child, adult and elder-minimum controls exist in both a human and a pet
 * panel; their fields follow the species last picked, and mCurrentSpecies decides which stage
 * field a slider edit writes to.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public partial class OptionsDialog : ModalDialog
	{
		/// <summary>
		/// Every handler below uses fields assigned here, so this must run before any of them can
		/// fire; it ends by loading the current settings into the old copy.
		/// </summary>
		private void InitExtendedGamePlayOptions()
		{
			// Each control is found by ID under this window or one of its two age panels; the
			// as-casts give null instead of throwing if an ID is missing or names another control
			// type.
			mExtendedGamePlayWindow = (mModalDialogWindow.GetChildByID(0xB4B9F816u, true) as Window);
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			// The four autonomy captions and five aging-interval captions are stored in index
			// order and attached below as their sliders' Tag.
			mAutonomyStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:Off");
			mAutonomyStrings[1] = localizationModel.LocalizeString("Ui/Caption/Options:LowFreeWill");
			mAutonomyStrings[2] = localizationModel.LocalizeString("Ui/Caption/Options:HighFreeWill");
			mAutonomyStrings[3] = localizationModel.LocalizeString("Ui/Caption/Options:DisableAutonomyForSelectedSim");
			mAgingStrings[0] = localizationModel.LocalizeString("Ui/Caption/Options:Short");
			mAgingStrings[1] = localizationModel.LocalizeString("Ui/Caption/Options:Medium");
			mAgingStrings[2] = localizationModel.LocalizeString("Ui/Caption/Options:Normal");
			mAgingStrings[3] = localizationModel.LocalizeString("Ui/Caption/Options:Long");
			mAgingStrings[4] = localizationModel.LocalizeString("Ui/Caption/Options:Epic");
			mAutonomySlider = (mExtendedGamePlayWindow.GetChildByID(0xA83F625Au, true) as Slider);
			mAutonomySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAutonomySliderChanged);
			mAutonomySlider.Tag = mAutonomyStrings;
			mAgingIntervalSlider = (mExtendedGamePlayWindow.GetChildByID(0xA83F625Cu, true) as Slider);
			mAgingIntervalSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingIntervalSliderChanged);
			mAgingIntervalSlider.Tag = mAgingStrings;
			mAutonomyText = (mExtendedGamePlayWindow.GetChildByID(0xA83F625Bu, true) as Text);
			mAgingIntervalText = (mExtendedGamePlayWindow.GetChildByID(0xA83F625Du, true) as Text);
			mAgingIntervalDesc = (mExtendedGamePlayWindow.GetChildByID(0xA83F625Eu, true) as Text);
			mDisableAutonomyForSelectedSimButton = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F820u, true) as Button);
			mDisableAutonomyForSelectedSimButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDisableAutonomyForSelectedSimClick);
			mEnableAgingButton = (mExtendedGamePlayWindow.GetChildByID(0xA83F6256u, true) as Button);
			mEnableAgingButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnableAgingClick);
			mSuppressOpportunitiesDialogsButton = (mExtendedGamePlayWindow.GetChildByID(0xA83F6266u, true) as Button);
			mSuppressOpportunitiesDialogsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSuppressOpportunitiesDialogsButtonClick);
			mHumanAgeSliderPanel = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F830u, true) as Window);
			mPetAgeSliderPanel = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F831u, true) as Window);
			// Baby, toddler, teen and young-adult stages exist only in the human panel, so these
			// fields are bound once here and never rebound.
			mAgingStageLengthBabySlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F801u, true) as Slider);
			mAgingStageLengthBabySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthBabySliderChanged);
			mAgingStageLengthToddlerSlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F804u, true) as Slider);
			mAgingStageLengthToddlerSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthToddlerSliderChanged);
			// Child, adult and elder-minimum sliders share IDs across both panels. The pet-panel
			// slider is bound and subscribed first, then the field is overwritten with the
			// human-panel slider, which is subscribed too. Both sliders keep the handler, while
			// the field ends on the human panel to match the initial Human selection.
			mAgingStageLengthChildSlider = (mPetAgeSliderPanel.GetChildByID(0xB4B9F807u, true) as Slider);
			mAgingStageLengthChildSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthChildSliderChanged);
			mAgingStageLengthChildSlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F807u, true) as Slider);
			mAgingStageLengthChildSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthChildSliderChanged);
			mAgingStageLengthTeenSlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F80Au, true) as Slider);
			mAgingStageLengthTeenSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthTeenSliderChanged);
			mAgingStageLengthYoungAdultSlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F80Du, true) as Slider);
			mAgingStageLengthYoungAdultSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthYoungAdultSliderChanged);
			mAgingStageLengthAdultSlider = (mPetAgeSliderPanel.GetChildByID(0xB4B9F810u, true) as Slider);
			mAgingStageLengthAdultSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthAdultSliderChanged);
			mAgingStageLengthAdultSlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F810u, true) as Slider);
			mAgingStageLengthAdultSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthAdultSliderChanged);
			mAgingStageLengthElderMinimumSlider = (mPetAgeSliderPanel.GetChildByID(0xB4B9F813u, true) as Slider);
			mAgingStageLengthElderMinimumSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthElderMinimumSliderChanged);
			mAgingStageLengthElderMinimumSlider = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F813u, true) as Slider);
			mAgingStageLengthElderMinimumSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnAgingStageLengthElderMinimumSliderChanged);
			// All captions are taken from the human panel here; SpeciesComboBox_SelectionChange
			// rebinds the shared-ID ones when a pet species is picked.
			mAgingStageLengthBabyText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F802u, true) as Text);
			mAgingStageLengthBabyDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F803u, true) as Text);
			mAgingStageLengthToddlerText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F805u, true) as Text);
			mAgingStageLengthToddlerDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F806u, true) as Text);
			mAgingStageLengthChildText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F808u, true) as Text);
			mAgingStageLengthChildDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F809u, true) as Text);
			mAgingStageLengthTeenText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F80Bu, true) as Text);
			mAgingStageLengthTeenDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F80Cu, true) as Text);
			mAgingStageLengthYoungAdultText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F80Eu, true) as Text);
			mAgingStageLengthYoungAdultDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F80Fu, true) as Text);
			mAgingStageLengthAdultText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F811u, true) as Text);
			mAgingStageLengthAdultDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F812u, true) as Text);
			mAgingStageLengthElderMinimumText = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F814u, true) as Text);
			mAgingStageLengthElderMinimumDesc = (mHumanAgeSliderPanel.GetChildByID(0xB4B9F815u, true) as Text);
			mExtendedGameplayRestoreDefaultsButton = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F817u, true) as Button);
			mExtendedGameplayRestoreDefaultsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnExtendedGameplayRestoreDefaultsButtonClick);
			mCheckBoxHolder = mExtendedGamePlayWindow.GetChildByID(0xB4B9F824u, true);
			mPetAutonomyHolder = mExtendedGamePlayWindow.GetChildByID(0xB4B9F821u, true);
			mPetAutonomyText = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F823u, true) as Text);
			mPetAutonomySlider = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F822u, true) as Slider);
			// With EP5 installed, the species selector and pet autonomy slider are live. Otherwise
			// the pet autonomy row is hidden, the checkbox group moves up into its position, and
			// the pet autonomy slider gets no value-change handler.
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				mSpeciesComboBox = (mExtendedGamePlayWindow.GetChildByID(0xB4B9F818u, true) as ComboBox);
				// Without this combo box, mSpeciesComboBox stays null, mCurrentSpecies never
				// changes here, and only the human panel is driven.
				if (mSpeciesComboBox != null)
				{
					mSpeciesComboBox.Visible = true;
					mSpeciesComboBox.ValueList.Clear();
					// Entries go in as Human, Dog, Cat, Horse, each tagged with its species flag,
					// which SpeciesComboBox_SelectionChange reads back by index. Selection 0 is
					// therefore Human, matching the human-panel binding above.
					mSpeciesComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Tooltip/CAS/Load:SpeciesSim"), CASAgeGenderFlags.Human);
					mSpeciesComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Tooltip/CAS/Load:SpeciesDog"), CASAgeGenderFlags.Dog);
					mSpeciesComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Tooltip/CAS/Load:SpeciesCat"), CASAgeGenderFlags.Cat);
					mSpeciesComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Tooltip/CAS/Load:SpeciesHorse"), CASAgeGenderFlags.Horse);
					// The selection is set before the handler is attached, so this initial choice
					// does not run SpeciesComboBox_SelectionChange.
					mSpeciesComboBox.CurrentSelection = 0u;
					mSpeciesComboBox.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(SpeciesComboBox_SelectionChange);
				}
				mPetAutonomySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnPetAutonomySliderChanged);
				mDisableAutonomyForSelectedSimButton.Caption = localizationModel.LocalizeString("Ui/Caption/Options:DisableAutonomyForSelectedSimOrPet");
			}
			else
			{
				mPetAutonomyHolder.Visible = false;
				mCheckBoxHolder.Position = mPetAutonomyHolder.Position;
				mDisableAutonomyForSelectedSimButton.Caption = localizationModel.LocalizeString("Ui/Caption/Options:DisableAutonomyForSelectedSim");
			}
			// Tag is set on both branches, so the pet autonomy slider carries the autonomy
			// captions even while its row is hidden.
			mPetAutonomySlider.Tag = mAutonomyStrings;
			// Passing false reads the current settings into the old copy;
			// SetupExtendedGamePlayControls then makes the working copy match it.
			SetupExtendedGamePlayControls(false, ref mOldExtendedGamePlayData);
		}

		/// <summary>
		/// Passing true with the working copy loads defaults into the controls and the new data
		/// only; the old copy keeps the values read at setup.
		/// </summary>
		private void OnExtendedGameplayRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			SetupExtendedGamePlayControls(true, ref mNewExtendedGamePlayData);
		}

		/// <summary>
		/// Enables or disables every aging slider to follow the checkbox, after storing its state
		/// in the working copy.
		/// </summary>
		protected void OnEnableAgingClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				mNewExtendedGamePlayData.mEnableAging = button.Selected;
				mAgingIntervalSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthBabySlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthToddlerSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthChildSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthTeenSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthYoungAdultSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthAdultSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				mAgingStageLengthElderMinimumSlider.Enabled = mNewExtendedGamePlayData.mEnableAging;
				// The child, adult and elder-minimum fields point at only one panel at a time, so
				// the pet panel's three sliders are fetched by ID and toggled as well.
				WindowBase childByID = mPetAgeSliderPanel.GetChildByID(0xB4B9F807u, true);
				childByID.Enabled = mNewExtendedGamePlayData.mEnableAging;
				childByID = mPetAgeSliderPanel.GetChildByID(0xB4B9F810u, true);
				childByID.Enabled = mNewExtendedGamePlayData.mEnableAging;
				childByID = mPetAgeSliderPanel.GetChildByID(0xB4B9F813u, true);
				childByID.Enabled = mNewExtendedGamePlayData.mEnableAging;
			}
		}

		protected void OnDisableAutonomyForSelectedSimClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				mNewExtendedGamePlayData.mDisableAutonomyForSelectedSim = button.Selected;
			}
		}

		/// <summary>
		/// The slider value becomes the stored level through a plain uint cast; SetSliderState gets
		/// the same value to update the shown caption.
		/// </summary>
		private void OnAutonomySliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			SetSliderState(mAutonomySlider, mAutonomyText, mAutonomySlider.Value);
			mNewExtendedGamePlayData.mAutonomyLevel = (uint)mAutonomySlider.Value;
		}

		/// <summary>
		/// Same as the human autonomy slider, but this handler is only attached when EP5 is
		/// installed.
		/// </summary>
		private void OnPetAutonomySliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			SetSliderState(mPetAutonomySlider, mPetAutonomyText, mPetAutonomySlider.Value);
			mNewExtendedGamePlayData.mPetAutonomyLevel = (uint)mPetAutonomySlider.Value;
		}

		/// <summary>
		/// Also called directly by SetupExtendedGamePlayControls with null event args, which this
		/// method never reads. It always writes into the working copy. Slider bounds are recomputed
		/// first. The stage lengths are then reloaded with the same true flag the restore-defaults
		/// path uses, and only after that are captions, slider positions and lifespan text redrawn
		/// from the result.
		/// </summary>
		private void OnAgingIntervalSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			SetSliderState(mAgingIntervalSlider, mAgingIntervalText, mAgingIntervalSlider.Value);
			mNewExtendedGamePlayData.mAgingInterval = (uint)mAgingIntervalSlider.Value;
			FixSlidersMaxAndMinValue();
			LoadAgingStageLengthDefaults(true, ref mNewExtendedGamePlayData);
			ReshreshAgeStageDescriptions();
			UpdateSimLifeSpanDesc();
		}

		private void OnSuppressOpportunitiesDialogsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				mNewExtendedGamePlayData.mSuppressOpportunitiesDialogs = button.Selected;
			}
		}

		/// <summary>
		/// Human-only stage: stores the sender's value, redraws its day caption and recomputes the
		/// lifespan total. A non-Slider sender is ignored.
		/// </summary>
		private void OnAgingStageLengthBabySliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				mNewExtendedGamePlayData.mAgingStageLengthBaby = (uint)slider.Value;
				mAgingStageLengthBabyText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthBaby);
				UpdateSimLifeSpanDesc();
			}
		}

		private void OnAgingStageLengthToddlerSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				mNewExtendedGamePlayData.mAgingStageLengthToddler = (uint)slider.Value;
				mAgingStageLengthToddlerText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthToddler);
				UpdateSimLifeSpanDesc();
			}
		}

		/// <summary>
		/// Both panels' child sliders route here, so mCurrentSpecies picks the target, not the
		/// slider that fired. Cat writes kitten, Horse writes foal and Dog writes puppy. Any other
		/// value, including Human, writes the human child length.
		/// </summary>
		private void OnAgingStageLengthChildSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				uint days = (uint)slider.Value;
				switch (mCurrentSpecies)
				{
				case CASAgeGenderFlags.Cat:
					mNewExtendedGamePlayData.mAgingStageLengthKitten = days;
					break;
				case CASAgeGenderFlags.Horse:
					mNewExtendedGamePlayData.mAgingStageLengthFoal = days;
					break;
				// The default label sitting before the Dog case does not change which case matches
				// in C#.
				default:
					mNewExtendedGamePlayData.mAgingStageLengthChild = days;
					break;
				case CASAgeGenderFlags.Dog:
					mNewExtendedGamePlayData.mAgingStageLengthPuppy = days;
					break;
				}
				// The caption goes through the field, which SpeciesComboBox_SelectionChange keeps
				// on the visible panel.
				mAgingStageLengthChildText.Caption = mOptionsModel.GetSliderDays((int)days);
				UpdateSimLifeSpanDesc();
			}
		}

		private void OnAgingStageLengthTeenSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				mNewExtendedGamePlayData.mAgingStageLengthTeen = (uint)slider.Value;
				mAgingStageLengthTeenText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthTeen);
				UpdateSimLifeSpanDesc();
			}
		}

		private void OnAgingStageLengthYoungAdultSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				mNewExtendedGamePlayData.mAgingStageLengthYoungAdult = (uint)slider.Value;
				mAgingStageLengthYoungAdultText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthYoungAdult);
				UpdateSimLifeSpanDesc();
			}
		}

		/// <summary>
		/// Same species dispatch as the child slider: cat, horse and dog adult lengths, with the
		/// human adult length as the fallback.
		/// </summary>
		private void OnAgingStageLengthAdultSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				uint days = (uint)slider.Value;
				switch (mCurrentSpecies)
				{
				case CASAgeGenderFlags.Cat:
					mNewExtendedGamePlayData.mAgingStageLengthCatAdult = days;
					break;
				case CASAgeGenderFlags.Horse:
					mNewExtendedGamePlayData.mAgingStageLengthHorseAdult = days;
					break;
				default:
					mNewExtendedGamePlayData.mAgingStageLengthAdult = days;
					break;
				case CASAgeGenderFlags.Dog:
					mNewExtendedGamePlayData.mAgingStageLengthDogAdult = days;
					break;
				}
				mAgingStageLengthAdultText.Caption = mOptionsModel.GetSliderDays((int)days);
				UpdateSimLifeSpanDesc();
			}
		}

		/// <summary>
		/// Same dispatch for the minimum elder length; the fallback, which covers Human, writes the
		/// human elder minimum.
		/// </summary>
		private void OnAgingStageLengthElderMinimumSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				uint days = (uint)slider.Value;
				switch (mCurrentSpecies)
				{
				case CASAgeGenderFlags.Cat:
					mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum = days;
					break;
				case CASAgeGenderFlags.Horse:
					mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum = days;
					break;
				default:
					mNewExtendedGamePlayData.mAgingStageLengthElderMinimum = days;
					break;
				case CASAgeGenderFlags.Dog:
					mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum = days;
					break;
				}
				mAgingStageLengthElderMinimumText.Caption = mOptionsModel.GetSliderDays((int)days);
				UpdateSimLifeSpanDesc();
			}
		}

		/// <summary>
		/// Reads the species flag stored as the tag of the newly selected entry and shows only the
		/// matching panel. It then rebinds the shared-ID child, adult and elder-minimum sliders,
		/// captions and descriptions to that panel, so later updates reach the visible controls.
		/// The baby, toddler, teen and young-adult fields stay on the human panel.
		/// </summary>
		private void SpeciesComboBox_SelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			mCurrentSpecies = (CASAgeGenderFlags)mSpeciesComboBox.EntryTags[(int)eventArgs.NewIndex];
			bool visible = mCurrentSpecies == CASAgeGenderFlags.Human;
			mHumanAgeSliderPanel.Visible = visible;
			mPetAgeSliderPanel.Visible = !visible;
			Window window = visible ? mHumanAgeSliderPanel : mPetAgeSliderPanel;
			mAgingStageLengthChildSlider = (window.GetChildByID(0xB4B9F807u, true) as Slider);
			mAgingStageLengthAdultSlider = (window.GetChildByID(0xB4B9F810u, true) as Slider);
			mAgingStageLengthElderMinimumSlider = (window.GetChildByID(0xB4B9F813u, true) as Slider);
			mAgingStageLengthChildText = (window.GetChildByID(0xB4B9F808u, true) as Text);
			mAgingStageLengthChildDesc = (window.GetChildByID(0xB4B9F809u, true) as Text);
			mAgingStageLengthAdultText = (window.GetChildByID(0xB4B9F811u, true) as Text);
			mAgingStageLengthAdultDesc = (window.GetChildByID(0xB4B9F812u, true) as Text);
			mAgingStageLengthElderMinimumText = (window.GetChildByID(0xB4B9F814u, true) as Text);
			mAgingStageLengthElderMinimumDesc = (window.GetChildByID(0xB4B9F815u, true) as Text);
			// Bounds are refreshed for the new species before ReshreshAgeStageDescriptions writes
			// that species' stored lengths into the rebound sliders.
			FixSlidersMaxAndMinValue();
			ReshreshAgeStageDescriptions();
			UpdateSimLifeSpanDesc();
		}

		/// <summary>
		/// Adds up the current species' stage lengths from the working copy, counting elder at its
		/// minimum, and passes the total to the localized description. Example: human stages of 1,
		/// 3, 7, 7, 14, 21 and 10 days give 63. Pets add only their three stages, and each uint is
		/// cast to int before adding.
		/// </summary>
		private void UpdateSimLifeSpanDesc()
		{
			int lifeSpan = 0;
			switch (mCurrentSpecies)
			{
			case CASAgeGenderFlags.Cat:
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthKitten;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthCatAdult;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum;
				break;
			case CASAgeGenderFlags.Horse:
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthFoal;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthHorseAdult;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum;
				break;
			case CASAgeGenderFlags.Dog:
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthPuppy;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthDogAdult;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum;
				break;
			default:
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthBaby;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthToddler;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthChild;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthTeen;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthYoungAdult;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthAdult;
				lifeSpan += (int)mNewExtendedGamePlayData.mAgingStageLengthElderMinimum;
				break;
			}
			mAgingIntervalDesc.Caption = mOptionsModel.LocalizeAgingIntervalDescCaption(lifeSpan);
		}

		/// <summary>
		/// Writes the current species' stored stage lengths from the working copy into the captions
		/// and slider positions.
		/// </summary>
		private void ReshreshAgeStageDescriptions()
		{
			// Human falls to the default case and keeps this child-stage key; each pet case swaps
			// in its own young-stage label.
			string childStageKey = "Ui/Caption/Options/ExtendedGameplay:AgingStageChild";
			int childDays;
			int adultDays;
			int elderDays;
			switch (mCurrentSpecies)
			{
			case CASAgeGenderFlags.Cat:
				childStageKey = "Ui/Caption/Pets/Ages:Kitten";
				childDays = (int)mNewExtendedGamePlayData.mAgingStageLengthKitten;
				adultDays = (int)mNewExtendedGamePlayData.mAgingStageLengthCatAdult;
				elderDays = (int)mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum;
				break;
			case CASAgeGenderFlags.Horse:
				childStageKey = "Ui/Caption/Pets/Ages:Foal";
				childDays = (int)mNewExtendedGamePlayData.mAgingStageLengthFoal;
				adultDays = (int)mNewExtendedGamePlayData.mAgingStageLengthHorseAdult;
				elderDays = (int)mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum;
				break;
			default:
				childDays = (int)mNewExtendedGamePlayData.mAgingStageLengthChild;
				adultDays = (int)mNewExtendedGamePlayData.mAgingStageLengthAdult;
				elderDays = (int)mNewExtendedGamePlayData.mAgingStageLengthElderMinimum;
				break;
			case CASAgeGenderFlags.Dog:
				childStageKey = "Ui/Caption/Pets/Ages:Puppy";
				childDays = (int)mNewExtendedGamePlayData.mAgingStageLengthPuppy;
				adultDays = (int)mNewExtendedGamePlayData.mAgingStageLengthDogAdult;
				elderDays = (int)mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum;
				break;
			}
			mAgingStageLengthChildDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString(childStageKey);
			mAgingStageLengthChildText.Caption = mOptionsModel.GetSliderDays(childDays);
			mAgingStageLengthAdultText.Caption = mOptionsModel.GetSliderDays(adultDays);
			mAgingStageLengthElderMinimumText.Caption = mOptionsModel.GetSliderDays(elderDays);
			// These fields point at the panel chosen in SpeciesComboBox_SelectionChange, so only
			// that panel's sliders move.
			mAgingStageLengthChildSlider.Value = childDays;
			mAgingStageLengthAdultSlider.Value = adultDays;
			mAgingStageLengthElderMinimumSlider.Value = elderDays;
			if (mCurrentSpecies == CASAgeGenderFlags.Human)
			{
				mAgingStageLengthBabyText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthBaby);
				mAgingStageLengthToddlerText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthToddler);
				mAgingStageLengthTeenText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthTeen);
				mAgingStageLengthYoungAdultText.Caption = mOptionsModel.GetSliderDays((int)mNewExtendedGamePlayData.mAgingStageLengthYoungAdult);
				mAgingStageLengthBabySlider.Value = (int)mNewExtendedGamePlayData.mAgingStageLengthBaby;
				mAgingStageLengthToddlerSlider.Value = (int)mNewExtendedGamePlayData.mAgingStageLengthToddler;
				mAgingStageLengthTeenSlider.Value = (int)mNewExtendedGamePlayData.mAgingStageLengthTeen;
				mAgingStageLengthYoungAdultSlider.Value = (int)mNewExtendedGamePlayData.mAgingStageLengthYoungAdult;
			}
			else
			{
				// For a pet, the human-only captions are blanked and their sliders are set to
				// MinAgingDays. No pet stage maps to them, and their panel is hidden.
				mAgingStageLengthBabyText.Caption = string.Empty;
				mAgingStageLengthToddlerText.Caption = string.Empty;
				mAgingStageLengthTeenText.Caption = string.Empty;
				mAgingStageLengthYoungAdultText.Caption = string.Empty;
				int minDays = (int)mOptionsModel.MinAgingDays;
				mAgingStageLengthBabySlider.Value = minDays;
				mAgingStageLengthToddlerSlider.Value = minDays;
				mAgingStageLengthTeenSlider.Value = minDays;
				mAgingStageLengthYoungAdultSlider.Value = minDays;
			}
		}

		/// <summary>
		/// Loads each setting into both its control and the given data, from the current or the
		/// default value as fromDefault says. A nonzero setting becomes true for the checkbox
		/// options. Setup passes false with the old copy; restore defaults passes true with the
		/// working copy.
		/// </summary>
		private void SetupExtendedGamePlayControls(bool fromDefault, ref OptionsDialog.ExtendedGamePlayData extendedGameplayDataToChange)
		{
			uint settingValue = 0u;
			// settingValue is reset to zero before each read, so the value stays zero if a read
			// leaves it unset.
			GetSettingValue(mOptionsModel.AutonomyLevelKey, out settingValue, fromDefault);
			SetSliderState(mAutonomySlider, mAutonomyText, (int)settingValue);
			extendedGameplayDataToChange.mAutonomyLevel = settingValue;
			settingValue = 0u;
			GetSettingValue(mOptionsModel.PetAutonomyLevelKey, out settingValue, fromDefault);
			SetSliderState(mPetAutonomySlider, mPetAutonomyText, (int)settingValue);
			extendedGameplayDataToChange.mPetAutonomyLevel = settingValue;
			settingValue = 0u;
			GetSettingValue(mOptionsModel.DisableAutonomyForSelectedSimKey, out settingValue, fromDefault);
			extendedGameplayDataToChange.mDisableAutonomyForSelectedSim = (settingValue != 0u);
			mDisableAutonomyForSelectedSimButton.Selected = extendedGameplayDataToChange.mDisableAutonomyForSelectedSim;
			settingValue = 0u;
			GetSettingValue(mOptionsModel.EnableAgingKey, out settingValue, fromDefault);
			extendedGameplayDataToChange.mEnableAging = (settingValue != 0u);
			mEnableAgingButton.Selected = extendedGameplayDataToChange.mEnableAging;
			// The aging checkbox is clickable only when the model allows aging options, whatever
			// its stored state.
			mEnableAgingButton.Enabled = mOptionsModel.AllowAgingOptions;
			settingValue = 0u;
			GetSettingValue(mOptionsModel.AgingIntervalKey, out settingValue, fromDefault);
			SetSliderState(mAgingIntervalSlider, mAgingIntervalText, (int)settingValue);
			extendedGameplayDataToChange.mAgingInterval = settingValue;
			// Running the interval handler here recomputes bounds and stage data, but it writes
			// into the working copy whichever copy this call was given.
			OnAgingIntervalSliderChanged(mAgingIntervalSlider, null);
			// The interval slider is live only when aging is both checked and allowed by the
			// model.
			mAgingIntervalSlider.Enabled = (mEnableAgingButton.Selected && mEnableAgingButton.Enabled);
			settingValue = 0u;
			GetSettingValue(mOptionsModel.SuppressOpportunitiesDialogsKey, out settingValue, fromDefault);
			extendedGameplayDataToChange.mSuppressOpportunitiesDialogs = (settingValue != 0u);
			mSuppressOpportunitiesDialogsButton.Selected = extendedGameplayDataToChange.mSuppressOpportunitiesDialogs;
			// AllowAgingOptions gates the species selector, which may be null without EP5, and the
			// stage sliders. The human-only sliders are touched only while Human is selected.
			bool enabled = mOptionsModel.AllowAgingOptions;
			if (mSpeciesComboBox != null)
			{
				mSpeciesComboBox.Enabled = enabled;
			}
			mAgingStageLengthChildSlider.Enabled = enabled;
			mAgingStageLengthAdultSlider.Enabled = enabled;
			mAgingStageLengthElderMinimumSlider.Enabled = enabled;
			if (mCurrentSpecies == CASAgeGenderFlags.Human)
			{
				mAgingStageLengthBabySlider.Enabled = enabled;
				mAgingStageLengthToddlerSlider.Enabled = enabled;
				mAgingStageLengthTeenSlider.Enabled = enabled;
				mAgingStageLengthYoungAdultSlider.Enabled = enabled;
			}
			// Bounds are set before the stage lengths are loaded into the given data with the
			// caller's flag.
			FixSlidersMaxAndMinValue();
			LoadAgingStageLengthDefaults(fromDefault, ref extendedGameplayDataToChange);
			// At setup, the working copy is then set to the freshly loaded old copy, replacing
			// what the interval handler wrote into it above. On restore defaults, the working copy
			// was the target all along, so this step is skipped.
			if (!fromDefault)
			{
				mNewExtendedGamePlayData = mOldExtendedGamePlayData;
			}
			// Redraws captions, slider positions and the lifespan text from the working copy,
			// which now holds the loaded values on either path.
			ReshreshAgeStageDescriptions();
			UpdateSimLifeSpanDesc();
		}
	}
}
