/*
 * One stage of an interaction; completion, portion done and time remaining are each queried
 * against a given interaction instance.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    public interface IStage
    {
        bool IsComplete(IInteractionInstance instance);
        float TotalTime();
        float PortionComplete(IInteractionInstance instance);
        bool VisibleProgress { get; }
        bool Selectable { get; }
        float TimeRemaining(IInteractionInstance instance);
        ResourceKey GetIconKey();
    }
}
