/*
 * Motion bits for camera zoom, rotate and pitch, each a distinct power of two.
 */
namespace Sims3.UI
{
    #region MotionFlags
    public enum MotionFlags : uint
    {
        None = 0,
        ZoomIn = 1,
        ZoomOut = 2,
        RotateClockwise = 4,
        RotateCClockwise = 8,
        PitchUp = 16,
        PitchDown = 32,
        /// <summary>
        /// All is 0xff, setting the six named bits plus two unnamed ones.
        /// </summary>
        All = 0xff
    }
    #endregion
}
