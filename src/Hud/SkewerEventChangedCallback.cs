/*
 * Skewer notification kinds, plus a callback that says which kind to show or hide for a given sim.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public enum SkewerNotificationType : int
    {
        None,
        GroupingNotfication,
        DatingNotification,
        FollowNotification,
        EnsorcelNotification,
    }
    public delegate void SkewerEventChangedCallback(SkewerNotificationType type, ObjectGuid simGuid, bool bShow);
}
