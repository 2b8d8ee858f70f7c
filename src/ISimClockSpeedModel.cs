using Sims3.SimIFace.Gameflow;

namespace Sims3.UI
{
    /// <summary>
    /// Defines the interface for the Sim clock model.
    /// </summary>
    public interface ISimClockSpeedModel
    {
        /// <summary>
        /// The current game speed.
        /// </summary>
        GameSpeed CurrentGameSpeed { get; set; }
        /// <summary>
        /// Returns true if the game speed is currently locked.
        /// </summary>
        bool GameSpeedLocked { get; }
        /// <summary>
        /// Lock the game speed at a given timeslice.
        /// </summary>
        void LockGameSpeed(GameSpeed speed);
        /// <summary>
        /// Unlock the game speed.
        /// </summary>
        void UnlockGameSpeed();
        /// <summary>
        /// Unlock the game speed (without resetting to the previous game speed).
        /// </summary>
        void JustUnlockGameSpeed();
    }
}
