/*
 * Declares a persistable summary of the relationship between two sims. It covers status checks,
 * the long-term relationship type and liking, romance visibility and known traits, which are
 * queried per sim through IMiniSimDescription or description ids.
 */
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.UI.CAS
{
    [Persistable]
    public interface IMiniRelationship
    {
        bool AreRomantic();

        bool AreFriends();

        bool AreEnemies();

        bool WasRomantic();

        bool AreRoommates();

        LongTermRelationshipTypes CurrentLTR
        {
            get;
        }

        float CurrentLTRLiking
        {
            get;
        }

        bool IsPetRelationship
        {
            get;
        }

        bool IsPetToPetRelationship
        {
            get;
        }

        bool AreAttracted
        {
            get;
        }

        /// <summary>
        /// Takes one side of the pair and returns the other sim's id, so one relationship object
        /// can be read from either sim.
        /// </summary>
        ulong GetOtherSimDescriptionId(IMiniSimDescription d);

        int KnownTraitsCount(IMiniSimDescription s);

        bool KnownTraitsContains(IMiniSimDescription s, ulong traitName);

        bool HasInteractionBitSet(ulong bit);
        string GetDebugTextForRomanceVisibility(ulong simDescriptionId);

        void SetRomanceToCheating(ulong cheaterSimDescriptionId);

        bool TryGetActiveRomanceStartTime(out long startTime);

        float RomanceVisibilityPoints
        {
            get;
        }

        void CleanSlate(ulong simDescriptionId);
    }
}
