/*
 * Declares the callback signatures the CAS screens use to report events, plus two trait enums.
 * Most delegates carry nothing, an int sim index, a ResourceKey, or the new age, gender, species,
 * outfit, name or favorites values themselves, so a handler gets the changed data without asking
 * for it. TraitGroup and TraitSlot are plain sequential enums, not bit flags.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public delegate void NewCASContentInstalled();
    public delegate void OccultTypeChosenDelegate(Hud.OccultTypes currentType);
    public delegate void OutfitSavedDelegate();
    /// <summary>
    /// The delegate used to apply preset to a CAS part
    /// </summary>
    public delegate void PresetAppliedToPart(CASPart part, string preset);

    public delegate void SetHairColorDelegate(BodyTypes bodyType);
    public delegate void ShowUIDelegate(bool toShow);
    public delegate void SignUpdatedDelegate(Zodiac zodiac);
    public delegate void SimAddedToHouseholdDelegate(int simIndex);
    public delegate void SimAgeGenderChanged(CASAgeGenderFlags age, CASAgeGenderFlags gender);
    public delegate void SimDeletedDelegate(int simIndex);
    public delegate void SimFavoritesChanged(string favoriteMusic, string favoriteFood, string favoriteColorName);

    public delegate void SimLoadedDelegate(ResourceKey key);
    public delegate void SimMouseClick(CASPickData casPickData);
    public delegate void SimMouseHover(CASPickData casPickData);
    /// <summary>
    /// Passes age and gender as two separate CASAgeGenderFlags values and the astrology sign as a
    /// string, unlike SignUpdatedDelegate, which uses the Zodiac type.
    /// </summary>
    public delegate void SimNameChanged(string firstName, string lastName, CASAgeGenderFlags age, CASAgeGenderFlags gender, string AstrologySign);

    public delegate void SimOutfitCategoryChanged(OutfitCategories outfitCategory);
    public delegate void SimOutfitIndexChanged(int index);
    public delegate void SimOutfitRemoved();
    public delegate void SimPreviewChangeDelegate(int simIndex);
    public delegate void SimPreviewLoadFinished();
    public delegate void SimRandomizedDelegate();
    public delegate void SimReplacedDelegate(int simIndex);
    public delegate void SimSavedDelegate(ResourceKey key);
    public delegate void SimSpeciesChanged(CASAgeGenderFlags species);
    /// <summary>
    /// Has the same three string parameters as SimFavoritesChanged, so one handler method can be
    /// bound to both delegate types.
    /// </summary>
    public delegate void SimTraitsChanged(string favoriteMusic, string favoriteFood, string favoriteColorName);
    public delegate void SimUpdatedDelegate(int simIndex);
    /// <summary>
    /// Values run from None = 0 to All = 11 in declaration order; All is an ordinary member, not a
    /// union of the others, so it can only be tested by equality.
    /// </summary>
    public enum TraitGroup
    {
        None,

        // Sub groups of 'Rewards'
        RewardMisc,
        RewardMotive,
        RewardShop,
        RewardSkill,
        RewardSocial,
        RewardWork,

        // UI Categories of traits

        Intellect,
        Social,
        Lifestyle,
        Physical,

        All,

    };


    public enum TraitSlot
    {
        Normal,
        UniversityGraduate,
        SocialGroup
    }


    public delegate void TraitsUpdatedDelegate();
    public delegate void UINodeShutdownCallback(CASState newState);
    public delegate void UndoRedoSelected();
    /// <summary>
    /// Passes the current position and the total number of operations as two separate ints.
    /// </summary>
    public delegate void UndoRedoStackChangedDelegate(int index, int numOperations);
    public delegate void UpdateSingleThumbnailDelegate(int index);
    public delegate void UpdateThumbnailsDelegate();
    /// <summary>
    /// Passes the removed traits as a list, then two separate counts: traits over the limit and
    /// invalid traits.
    /// </summary>
    public delegate void ValidateTraitsOnAgeChangeDelegate(List<ITraitEntryInfo> traitsRemoved, int traitsOverLimit, int numInvalidTraits);
    public delegate void VoiceUpdatedDelegate();

}
