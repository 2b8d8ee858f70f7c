/*
 * Mood ids: Normal through Miserable take the values 0 to 5, and ghost moods follow, each with a
 * distinct value.
 */
namespace Sims3.UI.Hud
{
    public enum MoodID : int
    {
        Invalid = -1,

        Normal,
        Happy,
        Sad,
        Angry,
        Tense,
        Miserable,

        /// <summary>
        /// Ghost entries start at 6, and their order fixes each value, so inserting an entry
        /// earlier in the list shifts every value after it.
        /// </summary>
        GhostTypeOldAge,
        GhostTypeDrown,
        GhostTypeStarve,
        GhostTypeElectrocution,
        GhostTypeBurn,
        GhostTypeMummyCurse,
        GhostTypeMeteor,
        GhostTypeThirst,
        GhostTypePetOldAgeGood,
        GhostTypePetOldAgeBad,
        GhostInvisibleSim,
        GhostWateryGrave,
        GhostHumanStatue,
        GhostTransmuted,
        GhostHauntingCurse,
        GhostJellyBeanDeath,
        GhostTypeFreeze,
        GhostBluntForceDeath,
        GhostRanting,
        GhostShark,
        GhostScubaDrown,
        GhostMermaidDehydrated,
        GhostRobot,
        GhostCausality,
        GhostJetPack,
        GhostFutureUrnstoneHologram,
        /// <summary>
        /// GhostTypeLast is 32, one past GhostFutureUrnstoneHologram at 31.
        /// </summary>
        GhostTypeLast
    }
}
