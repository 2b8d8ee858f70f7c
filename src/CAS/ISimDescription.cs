using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// This is needed to provide the same interface for the game and CAS.
    /// </summary>
    [Persistable]
    public interface ISimDescription : IMiniSimDescription, INameProxy
    {
        /// <summary>
        /// Trait access goes through this manager; the description itself exposes only the count
        /// and a comparison.
        /// </summary>
        ITraitManager ITraitManager { get; }
        Sims3.UI.Hud.ILifeEventManager LifeEventManager { get; }

        string Bio
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the 'age' of a sim in UI Localized form.
        /// </summary>
        string AgeLocalizedText { get; }
        /// <summary>
        /// The age a sim moves to next, as an age flag value.
        /// </summary>
        CASAgeGenderFlags NextOlderAge { get; }
        bool Toddler { get; }
        bool YoungAdult { get; }
        bool Adult { get; }
        bool Elder { get; }
        /// <summary>
        /// True for young adults and every younger age, so one check covers the whole lower range.
        /// </summary>
        bool YoungAdultOrBelow { get; }

        ISimDescription GetPartner();

        IEnumerable<ISimDescription> GetHouseholdSims();
        IEnumerable<ISimDescription> GetAllHouseholdPetAndHumanSimDescriptions();
        /// <summary>
        /// Sets the partner that GetPartner returns.
        /// </summary>
        void SetPartner(ISimDescription other);

        bool IsGhost { get; }

        /// <summary>
        /// Kept as a plain int rather than an enum, so callers compare raw values.
        /// </summary>
        int DeathStyleVal { get; }

        FavoriteMusicType FavoriteMusic { get; }
        FavoriteFoodType FavoriteFood { get; }
        Sims3.SimIFace.Color FavoriteColor { get; }

        /// <summary>
        /// Get the profile selected body type
        /// </summary>
        BodyshapeType Bodyshape { get; }
        /// <summary>
        /// Get the profile selected skin tone.
        /// </summary>
        SkintoneIndexType Skintone { get; }

        /// <summary>
        /// Used to set/get the current sim's lifetime wish.
        /// </summary>
        uint SimLifetimeWish { get; set; }

        IDreamAndPromise LifetimeWishNode { get; }
        bool HasCompletedLifetimeWish { get; }

        /// <summary>
        /// Relatedness test against another description; used where kinship rules apply.
        /// </summary>
        bool IsBloodRelated(ISimDescription sim);

        int NumTraits { get; }
        bool IsValid { get; }

        bool IsVegetarian { get; }

        /// <summary>
        /// Comparison for sorting traits: negative, zero or positive, as for a list sort.
        /// </summary>
        int CompareTraits(ITraitEntryInfo traitA, ITraitEntryInfo traitB);

        SimOutfit GetOutfit(OutfitCategories category, int index);
        int GetOutfitCount(OutfitCategories category);
        /// <summary>
        /// Removes the outfit at index in the category and returns it; release controls whether its
        /// resources are also freed.
        /// </summary>
        SimOutfit RemoveOutfit(OutfitCategories category, int index, bool release);

        string GetReputationIconName();
        string GetReputationStatistics();

        bool HasAfterschoolActivity { get; }
        List<IAfterschoolActivity> GetAfterschoolActivities { get; }

        float SchoolFinishTime { get; }
        string SchoolFinishTimeText { get; }

        bool IsEnrolledInBoardingSchool();
        bool HasGraduatedBoardingSchool { get; }

        string BoardingSchoolCareerPanelIconName { get; }
        string BoardingSchoolCareerPanelText { get; }
        string AlmaMaterName { get; }
        ulong LastStudiedDegree { get; }

        /// <summary>
        /// The name is spelled "Roomate"; implementers must match it exactly.
        /// </summary>
        bool HasRoomate(ulong simID);
    }
}
