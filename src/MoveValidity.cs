/*
 * Values start at 1, so a default MoveValidity of 0 matches no name.
 */
namespace Sims3.UI
{
    #region MoveValidity

    public enum MoveValidity : uint
    {
        All = 1,
        None = 2,
        PlayerOnly = 3
    }

    #endregion
}
