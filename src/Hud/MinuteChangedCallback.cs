/*
 * Parameterless callback type for a change of minute.
 */
namespace Sims3.UI.Hud
{
    public delegate void MinuteChangedCallback();
}
