/*
 * Parameterless delegate whose subscribers are notified that options changed.
 */
namespace Sims3.UI
{
    #region delegate

    public delegate void OptionsChangedHandler();

    #endregion
}
