/*
 * Nature of a life event: Neutral is 0, Positive 1 and Negative 2.
 */
namespace Sims3.UI.Hud
{
    public enum LifeEventNature : int
    {
        Neutral,
        Positive,
        Negative
    }
}
