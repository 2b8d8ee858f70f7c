/*
 * Wall display modes valued 0 to 2; Count is 3.
 */
namespace Sims3.UI.Hud
{
    public enum WallMode : int
    {
        WallsUp,
        WallsCutaway,
        WallsDown,

        Count
    }
}
