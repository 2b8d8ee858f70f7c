/*
 * Parameterless delegate whose subscribers are asked to refresh the current thumbnail.
 */
namespace Sims3.UI.CAS
{
    public delegate void DynamicUpdateCurrentSimThumbnailDelegate();
}
