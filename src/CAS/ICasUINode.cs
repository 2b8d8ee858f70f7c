using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
    internal interface ICASUINode
    {
        // CASController calls this to set the desired state of this UINode and it's parent nodes (crumbs)
        // this function can be overridden by its parent, so always call SetState on UIParent and return if not null
        void SetState(CASState state);
        // Parent calls this on it's child UINode to actually do the state change
        void Activate(bool fastTransition);
        event UINodeShutdownCallback UINodeShutdown;
    }
}
