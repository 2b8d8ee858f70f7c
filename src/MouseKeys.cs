/*
 * Mouse button codes run consecutively from 1000, with kNone kept at 0.
 */
namespace Sims3.UI
{
    #region MouseKeys

    public enum MouseKeys : uint
    {
        kNone = 0,
        kMouseLeft = 1000,
        kMouseMiddle = 1001,
        kMouseRight = 1002,
        kMouseX1 = 1003,
        kMouseX2 = 1004,
        kMouseWheel = 1005
    }

    #endregion
}
