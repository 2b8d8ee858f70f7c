/*
 * Lists the partner kinds a sim can have; None is the default value 0.
 */
namespace Sims3.UI.CAS
{
    public enum PartnerType
    {
        None,
        Marriage,
        BGFriend,
        Fiance
    }
}
