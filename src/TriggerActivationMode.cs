/*
 * ComVisible(false) keeps the enum below hidden from COM clients.
 */
using System.Runtime.InteropServices;
namespace Sims3.UI
{
    [ComVisible(false)]
    public enum TriggerActivationMode
    {
        kPermanent,
        kFocus,
        kManual
    }
}
