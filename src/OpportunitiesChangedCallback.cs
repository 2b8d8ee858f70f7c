/*
 * Parameterless callback whose subscribers are notified that opportunities changed.
 */
namespace Sims3.UI
{
    #region attributes
    public delegate void OpportunitiesChangedCallback();
    #endregion
}
