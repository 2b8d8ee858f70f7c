/*
 * Delegate that produces a string from an interaction instance.
 */
namespace Sims3.UI.Hud
{
    public delegate string StringDelegate(IInteractionInstance inst);
}
