/*
 * Parameterless callback, so handlers get no sim point data from the call itself.
 */
namespace Sims3.UI.GameEntry
{
    public delegate void UpdateSimPointsCallback();
}
