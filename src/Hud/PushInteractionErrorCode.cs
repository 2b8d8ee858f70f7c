/*
 * Outcome of pushing an interaction: NoError at 0, or the reason it failed.
 */
namespace Sims3.UI.Hud
{
    public enum PushInteractionErrorCode : int
    {
        NoError,
        TooManyInteractions,
        AlreadyInQueue,
    }
}
