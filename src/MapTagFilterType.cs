using System;

namespace Sims3.UI
{
    /// <summary>
    /// Narrow down the map tags using a mask. More than one can be applied ('|' operator) simultaneously for case use.
    /// </summary>
    [Flags]
    public enum MapTagFilterType : uint
    {
        /// <summary>
        /// These are bit flags. AllOnly overrides every other flag. All sets every bit, so it
        /// includes AllOnly.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// Household and Work (if owned).
        /// </summary>
        HouseholdAndWork = 0x1,
        /// <summary>
        /// Friends, Romantice Partners, Family in the Neighborhood (That aren't in the Household).
        /// </summary>
        FriendsHomes = 0x2,
        /// <summary>
        /// Plexes, Community Lots, Activities (Instanced and Uninstanced), Non-Main Hangouts.
        /// </summary>
        PublicSpacesAndActivities = 0x4,
        /// <summary>
        /// Non-household jobs.
        /// </summary>
        Work = 0x8,
        /// <summary>
        /// Opportunities and Open Jobs.
        /// </summary>
        OpportunitiesAndJobs = 0x10,
        /// <summary>
        /// Real Estate Properties. Will only show properties the player owns.
        /// </summary>
        RealEstate = 0x20,
        /// <summary>
        /// Game Entry Lots.
        /// </summary>
        GameEntry = 0x40,
        /// <summary>
        /// Nightclubs Only.
        /// </summary>
        Nightlife = 0x80,
        /// <summary>
        /// Subways.
        /// </summary>
        Subways = 0x100,
        /// <summary>
        /// All lots in the world or universe if not playing back a save (ex. Game Entry).
        /// If this flag is set it will override all other flags.
        /// </summary>
        AllOnly = 0x200,
        /// <summary>
        /// All Map Tags.
        /// </summary>
        All = 0xFFFFFFFF
    }

}
