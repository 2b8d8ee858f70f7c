/*
 * Names three wizard flows: HostFlow at 0, SendFlow at 1, AcceptSendFlow at 2.
 */
namespace Sims3.UI
{
    public enum PassportWizardFlow
    {
        HostFlow,
        SendFlow,
        AcceptSendFlow
    }        
}
