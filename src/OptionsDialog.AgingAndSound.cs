/*
 * Loads, bounds and commits the aging stage lengths for humans and pets, and sets up the sound tab
 * of the options dialog. LoadAgingStageLengthDefaults fills an ExtendedGamePlayData with either
 * default or current stage lengths, all looked up through GetStageLength at the aging interval
 * slider's value. FixSlidersMaxAndMinValue resets each stage slider's range for the current
 * species and that same interval. ApplyExtendedGamePlayChanges compares the pending
 * mNewExtendedGamePlayData against mOldExtendedGamePlayData, writes only the fields that differ to
 * DeviceConfig and the options model, saves, and then makes the new data the baseline. The sound
 * controls write user edits into mNewSoundData, while mOldSoundData is filled when the tab is set
 * up.
 */
using System;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    public partial class OptionsDialog : ModalDialog
    {
        /// <summary>
        /// Fills the given data with one length per species and stage, taken from the defaults when
        /// fromDefault is true and from the model's current values otherwise. The slider values
        /// themselves are not set here, only their enabled state. Every slider, human or pet, is
        /// enabled only while the aging button is both selected and enabled. Because GetStageLength
        /// reads mAgingIntervalSlider, that slider must already hold the wanted interval before
        /// this runs.
        /// </summary>
        private void LoadAgingStageLengthDefaults(bool fromDefault, ref OptionsDialog.ExtendedGamePlayData extendedGameplayDataToChange)
        {
            // Human stages pass the Human species flag together with the age flag; the same
            // pattern repeats for each of the seven human stages.
            uint agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Baby, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthBaby = agingStageLength;
            this.mAgingStageLengthBabySlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Toddler, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthToddler = agingStageLength;
            this.mAgingStageLengthToddlerSlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Child, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthChild = agingStageLength;
            this.mAgingStageLengthChildSlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Teen, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthTeen = agingStageLength;
            this.mAgingStageLengthTeenSlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.YoungAdult, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthYoungAdult = agingStageLength;
            this.mAgingStageLengthYoungAdultSlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthAdult = agingStageLength;
            this.mAgingStageLengthAdultSlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            // The Elder lookup is stored in the ElderMinimum field, and the elder slider of the
            // same name is the one enabled.
            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Elder, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthElderMinimum = agingStageLength;
            this.mAgingStageLengthElderMinimumSlider.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            // The pet sliders are not held as fields. Instead, three children of
            // mPetAgeSliderPanel are fetched by ID and given the same enabled rule as the human
            // sliders.
            WindowBase petSliderPanel = this.mPetAgeSliderPanel.GetChildByID(3032086535u, true);
            petSliderPanel.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            petSliderPanel = this.mPetAgeSliderPanel.GetChildByID(3032086544u, true);
            petSliderPanel.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            petSliderPanel = this.mPetAgeSliderPanel.GetChildByID(3032086547u, true);
            petSliderPanel.Enabled = this.mEnableAgingButton.Selected && this.mEnableAgingButton.Enabled;

            // Pets have three stages each. The Child age flag gives the young stage (puppy,
            // kitten, foal), and Adult and Elder give the rest. The enabling of the panels above
            // covers these stages, so none is enabled here.
            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Child, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthPuppy = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Adult, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthDogAdult = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Elder, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthDogElderMinimum = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Child, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthKitten = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Adult, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthCatAdult = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Elder, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthCatElderMinimum = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Child, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthFoal = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Adult, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthHorseAdult = agingStageLength;

            agingStageLength = this.GetStageLength(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Elder, fromDefault);
            extendedGameplayDataToChange.mAgingStageLengthHorseElderMinimum = agingStageLength;
        }
        /// <summary>
        /// Sets the slider's lower bound to the model's MinAgingDays and raises the current value
        /// to that bound if it falls below it. MinValue is assigned first so the comparison uses
        /// the new bound. The upper bound is twice the default length for mCurrentSpecies at the
        /// given interval. The species comes from the field, not from a parameter, so the same
        /// slider is bounded differently depending on which species is being shown.
        /// </summary>
        private void FixSliderValue(Slider slider, CASAgeGenderFlags age, int intervalSliderValue)
        {
            slider.MinValue = (int)mOptionsModel.MinAgingDays;
            if (slider.Value < slider.MinValue)
                slider.Value = slider.MinValue;
            // Worked example: if the default length for this species, age and interval is 7,
            // MaxValue becomes 14. The uint default is cast to int before doubling.
            slider.MaxValue = (int)mOptionsModel.GetAgingStageLengthDefault(mCurrentSpecies, age, intervalSliderValue) * 2;
        }
        /// <summary>
        /// The baby, toddler, teen and young adult sliders are bounded only while humans are the
        /// current species. The child, adult and elder sliders are bounded for every species, so
        /// these three slider objects serve whichever species is current.
        /// </summary>
        private void FixSlidersMaxAndMinValue()
        {
            // The interval is read once, so every slider in this pass is bounded against the same
            // interval value.
            int intervalSliderValue = mAgingIntervalSlider.Value;

            if (mCurrentSpecies == CASAgeGenderFlags.Human)
            {
                FixSliderValue(mAgingStageLengthBabySlider, CASAgeGenderFlags.Baby, intervalSliderValue);
                FixSliderValue(mAgingStageLengthToddlerSlider, CASAgeGenderFlags.Toddler, intervalSliderValue);
                FixSliderValue(mAgingStageLengthTeenSlider, CASAgeGenderFlags.Teen, intervalSliderValue);
                FixSliderValue(mAgingStageLengthYoungAdultSlider, CASAgeGenderFlags.YoungAdult, intervalSliderValue);
            }

            FixSliderValue(mAgingStageLengthChildSlider, CASAgeGenderFlags.Child, intervalSliderValue);
            FixSliderValue(mAgingStageLengthAdultSlider, CASAgeGenderFlags.Adult, intervalSliderValue);
            FixSliderValue(mAgingStageLengthElderMinimumSlider, CASAgeGenderFlags.Elder, intervalSliderValue);
        }
        /// <summary>
        /// Chooses between the model's default and its stored length for one species and age. Both
        /// lookups are keyed by the live aging interval slider value, so the result changes when
        /// that slider moves, even with the same species and age.
        /// </summary>
        private uint GetStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age, bool fromDefault)
        {
            if (fromDefault)
                return mOptionsModel.GetAgingStageLengthDefault(species, age, mAgingIntervalSlider.Value);
            return mOptionsModel.GetAgingStageLength(species, age, mAgingIntervalSlider.Value);
        }
        /// <summary>
        /// Each option follows the same pattern. When the new value differs from the old one, it is
        /// written to DeviceConfig under the model's key, pushed into the model where the model has
        /// a matching member, and mOptionsDirty is set. Unchanged options are never written.
        /// </summary>
        private void ApplyExtendedGamePlayChanges()
        {
            // Tracks whether the Simology aging bar needs redrawing. Only changes to the aging
            // interval and to the stage lengths set it; autonomy, enable-aging and
            // opportunity-dialog changes do not.
            bool gameplayExtendedHudUpdate = false;
            if (mNewExtendedGamePlayData.mAutonomyLevel != mOldExtendedGamePlayData.mAutonomyLevel)
            {
                DeviceConfig.SetOption(mOptionsModel.AutonomyLevelKey, mNewExtendedGamePlayData.mAutonomyLevel);
                mOptionsModel.AutonomySetLevel = mNewExtendedGamePlayData.mAutonomyLevel;
                mOptionsDirty = true;
            }

            if (mNewExtendedGamePlayData.mPetAutonomyLevel != mOldExtendedGamePlayData.mPetAutonomyLevel)
            {
                DeviceConfig.SetOption(mOptionsModel.PetAutonomyLevelKey, mNewExtendedGamePlayData.mPetAutonomyLevel);
                mOptionsModel.AutonomySetPetLevel = mNewExtendedGamePlayData.mPetAutonomyLevel;
                mOptionsDirty = true;
            }

            if (mNewExtendedGamePlayData.mDisableAutonomyForSelectedSim != mOldExtendedGamePlayData.mDisableAutonomyForSelectedSim)
            {
                // Booleans are stored in DeviceConfig as the uint 1 or 0, the same encoding used
                // for the enable-aging and suppress-dialogs options below.
                DeviceConfig.SetOption(mOptionsModel.DisableAutonomyForSelectedSimKey, (UInt32)(mNewExtendedGamePlayData.mDisableAutonomyForSelectedSim ? 1 : 0));
                mOptionsModel.DisableAutonomyForSelectedSim = mNewExtendedGamePlayData.mDisableAutonomyForSelectedSim;
                mOptionsDirty = true;
            }

            if (mNewExtendedGamePlayData.mAgingInterval != mOldExtendedGamePlayData.mAgingInterval)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingIntervalKey, mNewExtendedGamePlayData.mAgingInterval);
                // The interval is stored in DeviceConfig as given but handed to the model as an
                // int for CurSimDaysPerYear.
                mOptionsModel.CurSimDaysPerYear = (int)mNewExtendedGamePlayData.mAgingInterval;
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mEnableAging != mOldExtendedGamePlayData.mEnableAging)
            {
                DeviceConfig.SetOption(mOptionsModel.EnableAgingKey, (uint)(mNewExtendedGamePlayData.mEnableAging ? 1 : 0));
                mOptionsModel.AgingEnabled = mNewExtendedGamePlayData.mEnableAging;
                mOptionsDirty = true;
            }

            // This option is only persisted to DeviceConfig; unlike the others, no model member is
            // updated here.
            if (mNewExtendedGamePlayData.mSuppressOpportunitiesDialogs != mOldExtendedGamePlayData.mSuppressOpportunitiesDialogs)
            {
                DeviceConfig.SetOption(mOptionsModel.SuppressOpportunitiesDialogsKey, (UInt32)(mNewExtendedGamePlayData.mSuppressOpportunitiesDialogs ? 1 : 0));
                mOptionsDirty = true;
            }

            // Each stage-length block persists the value, sets it on the model for its species and
            // age, and sends an age option event carrying the signed change. Both values are cast
            // to float before subtracting, so a shorter stage gives a negative delta instead of a
            // wrapped uint. For example, old 14 and new 10 gives -4, while 10u - 14u would wrap to
            // a huge positive value.
            if (mNewExtendedGamePlayData.mAgingStageLengthBaby != mOldExtendedGamePlayData.mAgingStageLengthBaby)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthBabyKey, mNewExtendedGamePlayData.mAgingStageLengthBaby);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Baby, mNewExtendedGamePlayData.mAgingStageLengthBaby);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.Baby, (float)mNewExtendedGamePlayData.mAgingStageLengthBaby - (float)mOldExtendedGamePlayData.mAgingStageLengthBaby);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthToddler != mOldExtendedGamePlayData.mAgingStageLengthToddler)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthToddlerKey, mNewExtendedGamePlayData.mAgingStageLengthToddler);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Toddler, mNewExtendedGamePlayData.mAgingStageLengthToddler);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.Toddler, (float)mNewExtendedGamePlayData.mAgingStageLengthToddler - (float)mOldExtendedGamePlayData.mAgingStageLengthToddler);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthChild != mOldExtendedGamePlayData.mAgingStageLengthChild)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthChildKey, mNewExtendedGamePlayData.mAgingStageLengthChild);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Child, mNewExtendedGamePlayData.mAgingStageLengthChild);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.Child, (float)mNewExtendedGamePlayData.mAgingStageLengthChild - (float)mOldExtendedGamePlayData.mAgingStageLengthChild);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthTeen != mOldExtendedGamePlayData.mAgingStageLengthTeen)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthTeenKey, mNewExtendedGamePlayData.mAgingStageLengthTeen);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Teen, mNewExtendedGamePlayData.mAgingStageLengthTeen);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.Teen, (float)mNewExtendedGamePlayData.mAgingStageLengthTeen - (float)mOldExtendedGamePlayData.mAgingStageLengthTeen);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthYoungAdult != mOldExtendedGamePlayData.mAgingStageLengthYoungAdult)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthYoungAdultKey, mNewExtendedGamePlayData.mAgingStageLengthYoungAdult);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.YoungAdult, mNewExtendedGamePlayData.mAgingStageLengthYoungAdult);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.YoungAdult, (float)mNewExtendedGamePlayData.mAgingStageLengthYoungAdult - (float)mOldExtendedGamePlayData.mAgingStageLengthYoungAdult);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthAdult != mOldExtendedGamePlayData.mAgingStageLengthAdult)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthAdultKey, mNewExtendedGamePlayData.mAgingStageLengthAdult);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult, mNewExtendedGamePlayData.mAgingStageLengthAdult);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult, (float)mNewExtendedGamePlayData.mAgingStageLengthAdult - (float)mOldExtendedGamePlayData.mAgingStageLengthAdult);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            // The field is named ElderMinimum but is saved under AgingStageLengthElderKey and set
            // on the model as the Elder stage; the dog, cat and horse elder blocks follow the same
            // pairing.
            if (mNewExtendedGamePlayData.mAgingStageLengthElderMinimum != mOldExtendedGamePlayData.mAgingStageLengthElderMinimum)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthElderKey, mNewExtendedGamePlayData.mAgingStageLengthElderMinimum);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Human, CASAgeGenderFlags.Elder, mNewExtendedGamePlayData.mAgingStageLengthElderMinimum);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Human, CASAgeGenderFlags.Elder, (float)mNewExtendedGamePlayData.mAgingStageLengthElderMinimum - (float)mOldExtendedGamePlayData.mAgingStageLengthElderMinimum);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            // From here the pet stages follow. Puppy, kitten and foal use their species flag with
            // Child, matching how LoadAgingStageLengthDefaults reads them.
            if (mNewExtendedGamePlayData.mAgingStageLengthPuppy != mOldExtendedGamePlayData.mAgingStageLengthPuppy)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthPuppyKey, mNewExtendedGamePlayData.mAgingStageLengthPuppy);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Child, mNewExtendedGamePlayData.mAgingStageLengthPuppy);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Child, (float)mNewExtendedGamePlayData.mAgingStageLengthPuppy - (float)mOldExtendedGamePlayData.mAgingStageLengthPuppy);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthDogAdult != mOldExtendedGamePlayData.mAgingStageLengthDogAdult)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthDogAdultKey, mNewExtendedGamePlayData.mAgingStageLengthDogAdult);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Adult, mNewExtendedGamePlayData.mAgingStageLengthDogAdult);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Adult, (float)mNewExtendedGamePlayData.mAgingStageLengthDogAdult - (float)mOldExtendedGamePlayData.mAgingStageLengthDogAdult);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum != mOldExtendedGamePlayData.mAgingStageLengthDogElderMinimum)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthDogElderKey, mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Elder, mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Dog, CASAgeGenderFlags.Elder, (float)mNewExtendedGamePlayData.mAgingStageLengthDogElderMinimum - (float)mOldExtendedGamePlayData.mAgingStageLengthDogElderMinimum);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthKitten != mOldExtendedGamePlayData.mAgingStageLengthKitten)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthKittenKey, mNewExtendedGamePlayData.mAgingStageLengthKitten);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Child, mNewExtendedGamePlayData.mAgingStageLengthKitten);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Child, (float)mNewExtendedGamePlayData.mAgingStageLengthKitten - (float)mOldExtendedGamePlayData.mAgingStageLengthKitten);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthCatAdult != mOldExtendedGamePlayData.mAgingStageLengthCatAdult)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthCatAdultKey, mNewExtendedGamePlayData.mAgingStageLengthCatAdult);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Adult, mNewExtendedGamePlayData.mAgingStageLengthCatAdult);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Adult, (float)mNewExtendedGamePlayData.mAgingStageLengthCatAdult - (float)mOldExtendedGamePlayData.mAgingStageLengthCatAdult);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum != mOldExtendedGamePlayData.mAgingStageLengthCatElderMinimum)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthCatElderKey, mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Elder, mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Cat, CASAgeGenderFlags.Elder, (float)mNewExtendedGamePlayData.mAgingStageLengthCatElderMinimum - (float)mOldExtendedGamePlayData.mAgingStageLengthCatElderMinimum);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthFoal != mOldExtendedGamePlayData.mAgingStageLengthFoal)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthFoalKey, mNewExtendedGamePlayData.mAgingStageLengthFoal);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Child, mNewExtendedGamePlayData.mAgingStageLengthFoal);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Child, (float)mNewExtendedGamePlayData.mAgingStageLengthFoal - (float)mOldExtendedGamePlayData.mAgingStageLengthFoal);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthHorseAdult != mOldExtendedGamePlayData.mAgingStageLengthHorseAdult)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthHorseAdultKey, mNewExtendedGamePlayData.mAgingStageLengthHorseAdult);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Adult, mNewExtendedGamePlayData.mAgingStageLengthHorseAdult);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Adult, (float)mNewExtendedGamePlayData.mAgingStageLengthHorseAdult - (float)mOldExtendedGamePlayData.mAgingStageLengthHorseAdult);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            if (mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum != mOldExtendedGamePlayData.mAgingStageLengthHorseElderMinimum)
            {
                DeviceConfig.SetOption(mOptionsModel.AgingStageLengthHorseElderKey, mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum);
                mOptionsModel.SetAgingStageLength(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Elder, mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum);
                mOptionsModel.SendAgeOptionEvent(CASAgeGenderFlags.Horse, CASAgeGenderFlags.Elder, (float)mNewExtendedGamePlayData.mAgingStageLengthHorseElderMinimum - (float)mOldExtendedGamePlayData.mAgingStageLengthHorseElderMinimum);
                mOptionsDirty = true;
                gameplayExtendedHudUpdate = true;
            }

            // Saving runs on every call, even when no option differed and nothing was written
            // above.
            DeviceConfig.SaveOptions();

            // The aging bar is refreshed only if a HUD controller exists and its current
            // info-state panel is a SimologyPanel. In any other state the refresh is skipped.
            if (gameplayExtendedHudUpdate)
            {
                HudController sHudController = HudController.Instance;
                if (sHudController != null)
                {
                    SimologyPanel panel = sHudController.GetCurrentInfoStatePanel() as SimologyPanel;
                    if (panel != null)
                        panel.UpdateAgingBar();
                }
            }

            // The pending data becomes the new baseline, so a later apply compares against what
            // was just committed. Without this, the next apply would rewrite every earlier change
            // and send the same stage-length deltas again.
            mOldExtendedGamePlayData = mNewExtendedGamePlayData;
        }
        /// <summary>
        /// Locates the sound window under the modal dialog, then each slider, mute button, text and
        /// menu inside it by ID, and hooks their handlers. The final SetupSoundControls call passes
        /// false and mOldSoundData, while restore defaults passes true and mNewSoundData. All
        /// controls are found and assigned before that call runs.
        /// </summary>
        private void InitSoundOptions()
        {
            this.mSoundWindow = this.mModalDialogWindow.GetChildByID(2822726192u, true) as Window;
            this.mVoiceSlider = this.mSoundWindow.GetChildByID(2822726193u, true) as Slider;
            this.mVoiceSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnVoiceSliderChanged);
            this.mSoundEffectsSlider = this.mSoundWindow.GetChildByID(2822726195u, true) as Slider;
            this.mSoundEffectsSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnSoundEffectsSliderChanged);
            this.mMusicSlider = this.mSoundWindow.GetChildByID(2822726197u, true) as Slider;
            this.mMusicSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnMusicSliderChanged);
            this.mAmbientSlider = this.mSoundWindow.GetChildByID(2822726199u, true) as Slider;
            this.mAmbientSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnAmbientSliderChanged);
            this.mAudioQualitySlider = this.mSoundWindow.GetChildByID(2822726201u, true) as Slider;
            this.mAudioQualitySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnAudioQualitySliderChanged);
            // The quality slider's Tag holds the low/medium/high string set. The quality text
            // control fetched below gets no handler of its own here.
            this.mAudioQualitySlider.Tag = this.mLowMedHighFemaleStrings;
            this.mVoiceMuteButton = this.mSoundWindow.GetChildByID(2822726194u, true) as Button;
            this.mVoiceMuteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnVoiceMuteClick);
            this.mSoundEffectsMuteButton = this.mSoundWindow.GetChildByID(2822726196u, true) as Button;
            this.mSoundEffectsMuteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSoundEffectsMuteClick);
            this.mMusicMuteButton = this.mSoundWindow.GetChildByID(2822726198u, true) as Button;
            this.mMusicMuteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnMusicMuteClick);
            this.mAmbientMuteButton = this.mSoundWindow.GetChildByID(2822726200u, true) as Button;
            this.mAmbientMuteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAmbientMuteClick);
            this.mAudioQualityText = this.mSoundWindow.GetChildByID(2822726202u, true) as Text;
            this.mFocusMuteButton = this.mSoundWindow.GetChildByID(2822726203u, true) as Button;
            this.mFocusMuteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFocusMuteClick);
            this.mAudioRestoreDefaultsButton = this.mSoundWindow.GetChildByID(2822726204u, true) as Button;
            this.mAudioRestoreDefaultsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAudioRestoreDefaultsButtonClick);
            this.mAudioOutputModeMenu = this.mSoundWindow.GetChildByID(2822726205u, true) as ComboBox;
            this.mAudioOutputModeMenu.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnAudioOutputModeSelectionChanged);
            // On Mac only the menu's visibility changes. Its selection handler stays attached, but
            // the user cannot reach the hidden control.
            if (DeviceConfig.IsMac()) // We don't support output mode on mac so just hide the control.
                this.mAudioOutputModeMenu.Visible = false;
            this.SetupSoundControls(false, ref mOldSoundData);
        }
        /// <summary>
        /// Defaults are loaded into the pending mNewSoundData rather than the baseline, so they act
        /// like unapplied user edits and mOldSoundData is left as it was.
        /// </summary>
        private void OnAudioRestoreDefaultsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.SetupSoundControls(true, ref mNewSoundData);
        }
        /// <summary>
        /// The raw item index of the menu is stored as the output mode, so the order of the menu's
        /// items defines the values that end up in mNewSoundData.
        /// </summary>
        private void OnAudioOutputModeSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            ComboBox selector = sender as ComboBox;
            if (selector != null)
            {
                this.mNewSoundData.mAudioOutputMode = eventArgs.NewIndex;
            }
        }
        /// <summary>
        /// The handler ignores a sender that is not a Slider. Otherwise the slider's int value is
        /// cast to uint and recorded as the pending voice level; nothing is applied until the sound
        /// changes are committed elsewhere.
        /// </summary>
        private void OnVoiceSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                this.mNewSoundData.mVoiceLevel = (uint)slider.Value;
            }
        }
        /// <summary>
        /// Same pattern as the voice handler: the slider value is cast to uint and stored as the
        /// pending sound effects level in mNewSoundData.
        /// </summary>
        private void OnSoundEffectsSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                this.mNewSoundData.mSoundFXLevel = (uint)slider.Value;
            }
        }
    }
}
