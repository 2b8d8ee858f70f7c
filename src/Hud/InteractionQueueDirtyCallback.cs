/*
 * Parameterless callback type for when the interaction queue is marked dirty.
 */
namespace Sims3.UI.Hud
{
    public delegate void InteractionQueueDirtyCallback();
}
