using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    /// <summary>
    /// An interface to define the SimFinder model.
    /// </summary>
    public interface ISimFinderAppModel : ISmartPhoneBaseModel
    {
        /// <summary>
        /// The have the phone do the searching for the hiddend sim and show stats about the sim.
        /// </summary>
        void FindASim(ObjectGuid simGuid);
        /// <summary>
        /// The user has change the gender update the UI source.
        /// </summary>
        void ChangeGenderForFinder(ref ComboBox genderTypes);
        /// <summary>
        /// Changes out the traits for the UI.
        /// </summary>
        void ChangeGendersOfTraits(ref ComboBox traitTypes);
        /// <summary>
        /// Change the avatar age for the UI.
        /// </summary>
        void ChangeAgesForFinder(ref ComboBox agesTypes);
        /// <summary>
        /// Change the avatars gender for the UI.
        /// </summary>
        void ChangeGendersOfAges(ref ComboBox agesTypes);
        /// <summary>
        /// Change the avatar astrology sign for the UI.
        /// </summary>
        void ChangeAstrologicalSignForFinder(ref ComboBox astrologyTypes);
        /// <summary>
        /// Change the avatar personality traits for the UI.
        /// </summary>
        void ChangeTraitsForFinder(ref ComboBox traitTypes);
        /// <summary>
        /// Clear the current search for Sim UI
        /// </summary>
        void ClearSearchFortraitList();
        /// <summary>
        /// Populates the gender combo box for Ui usage.
        /// </summary>
        void PopulateGenderComboBox(ref ComboBox genderTypes);
        /// <summary>
        /// Populate age for Ui usage.
        /// </summary>
        void PopulateAgeComboBox(ref ComboBox ageTypes);
        /// <summary>
        /// Populate the signs for Ui usage.
        /// </summary>
        void PopulateSignComboBox(ref ComboBox astrologyTypes);
        /// <summary>
        /// Populates the traits for Ui usage.
        /// </summary>
        void PopulateTraitComboBox(ref ComboBox traitTypes);
    }
}
