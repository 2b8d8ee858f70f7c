/*
 * A reward listed with a name, description, thumbnail and cost in tickets.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IUIFestivalTicketReward
    {   
        string MedatorName { get; }
        string LocName { get; }
        string Description { get; }
        ThumbnailKey ThumbKey { get; }        
        int TicketCost { get; }
    }
}
