/*
 * Kinds of sim info that can be known, from traits to social group, numbered from 0 upward with
 * Unknown and None last.
 */
namespace Sims3.UI.Hud
{
    public enum KnownInfoType : int
    {
        Trait,
        TraitUnknown,
        TraitChip,
        TraitChipUnknown,
        Partner,
        School,
        Career,
        AcademicCareer,
        FavoriteMusic,
        FavoriteFood,
        FavoriteColor,
        Rich,
        Zodiac,
        CelebrityLevel,
        Degree,
        AlmaMater,
        SocialGroup,
        Unknown,
        None
    }
}
