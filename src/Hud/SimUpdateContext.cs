/*
 * Scope of a sim info update, from All to a single area such as mood.
 */
namespace Sims3.UI.Hud
{
    public enum SimUpdateContext
    {
        All,
        MoodChange,
        MotivesChange,
        BuffsChange,
        RelationshipsChange,
        CelebrityInfoChange
    }
}
