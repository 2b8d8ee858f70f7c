/*
 * Parameterless callback type for a change of the sim's room.
 */
namespace Sims3.UI.Hud
{
    public delegate void SimRoomChangedCallback();
}
