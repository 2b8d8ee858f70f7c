/*
 * Mood colour levels run from ReallyBad at 0 to ReallyGood at 5; Invalid is -1.
 */
namespace Sims3.UI.Hud
{
    public enum MoodColor : sbyte
    {
        Invalid = -1,
        ReallyBad,
        Bad,
        Warning,
        Fair,
        Good,
        ReallyGood,
        Count
    }
}
