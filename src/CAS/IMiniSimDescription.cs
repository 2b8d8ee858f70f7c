/*
 * Declares a persistable, lightweight view of a sim. It covers identity and names through
 * INameProxy, age, species and occult flags, home and household tests, traits, death and marriage
 * state, genealogy and relationships. Age, species and gender come both as CASAgeGenderFlags
 * values and as bool shortcuts such as ChildOrBelow, so callers can test either form.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    [Persistable]
    public interface IMiniSimDescription : INameProxy
    {
        ulong SimDescriptionId { get; }

        /// <summary>
        /// Both thumbnail getters take the same size and thumbIndex arguments; the deceased variant
        /// serves the image for a dead sim.
        /// </summary>
        ThumbnailKey GetThumbnailKey(ThumbnailSize size, int thumbIndex);

        ThumbnailKey GetDeceasedThumbnailKey(ThumbnailSize size, int thumbIndex);

        CASAgeGenderFlags Age
        {
            get;
        }

        CASAgeGenderFlags Species
        {
            get;
        }

        CASAgeGenderFlags Gender
        {
            get;
        }

        bool IsMale
        {
            get;
        }

        bool Baby
        {
            get;
        }

        bool Child
        {
            get;
        }

        bool Teen
        {
            get;
        }

        bool ToddlerOrBelow
        {
            get;
        }

        bool ChildOrBelow
        {
            get;
        }

        bool TeenOrBelow
        {
            get;
        }

        bool AdultOrBelow
        {
            get;
        }

        bool ChildOrAbove
        {
            get;
        }

        bool TeenOrAbove
        {
            get;
        }

        bool YoungAdultOrAbove
        {
            get;
        }

        bool IsCelebrity
        {
            get;
        }

        /// <summary>
        /// CelebrityLevel is a uint kept alongside the IsCelebrity flag.
        /// </summary>
        uint CelebrityLevel
        {
            get;
        }

        bool IsPregnant
        {
            get;
        }
        bool IsMummy
        {
            get;
        }
        bool IsFrankenstein
        {
            get;
        }
        bool IsVampire
        {
            get;
        }
        bool IsUnicorn
        {
            get;
        }
        bool IsGenie
        {
            get;
        }
        bool IsWerewolf
        {
            get;
        }
        bool IsWitch
        {
            get;
        }
        bool IsFairy
        {
            get;
        }
        bool IsAlien
        {
            get;
        }
        bool IsMermaid
        {
            get;
        }
        bool IsEP11Bot
        {
            get;
        }
        bool IsRobot
        {
            get;
        }

        bool IsHuman
        {
            get;
        }

        bool IsPet
        {
            get;
        }

        bool IsStray
        {
            get;
        }

        bool IsHorse
        {
            get;
        }

        bool IsCat
        {
            get;
        }

        bool IsFullSizeDog
        {
            get;
        }

        bool IsLittleDog
        {
            get;
        }

        bool IsADogSpecies { get; }

        bool IsPuppy { get; }

        bool IsKitten { get; }

        bool IsFoal { get; }

        float YearsSinceLastAgeTransition { get; }

        WorldName HomeWorld
        {
            get;
        }

        ulong LotHomeId
        {
            get;
        }

        /// <summary>
        /// HasSameHomeLot and IsMemberOfMyHousehold take another description, so they compare two
        /// sims rather than describing just one.
        /// </summary>
        bool HasSameHomeLot(IMiniSimDescription desc);

        bool IsMemberOfMyHousehold(IMiniSimDescription desc);

        bool HasTrait(ulong guid);

        bool HasConflictingTrait(ulong guid);

        int CountVisibleTraits();

        bool IsDead
        {
            get;
        }

        bool IsContactable
        {
            get;
        }

        bool IsPlayableGhost
        {
            get;
        }

        bool IsMarried
        {
            get;
        }

        bool IsServicePerson
        {
            get;
        }

        /// <summary>
        /// Settable, so a description can be linked to its IGenealogy node. GetMiniRelationship
        /// returns the IMiniRelationship held with another description.
        /// </summary>
        IGenealogy CASGenealogy
        {
            get; set;
        }

        IMiniRelationship GetMiniRelationship(IMiniSimDescription otherSim);

        void OnPickFromPanel(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit);

        /// <summary>
        /// A ulong like SimDescriptionId, so it can be compared directly against another
        /// description's id.
        /// </summary>
        ulong PartnerId { get; }
    }
}
