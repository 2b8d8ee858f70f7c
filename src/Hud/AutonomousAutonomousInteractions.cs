/*
 * Declares a parameterless callback for an autonomous interaction cancelled from the UI.
 */
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public delegate void AutonomousInteractionCancelledFromUICallback();
}
