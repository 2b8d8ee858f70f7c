/*
 * A reward with a cost in ancient coins, a required visa level and a required world.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IUIAdventureReward
    {
        string Guid { get; }
        string Name { get; }
        string Description { get; }
        ThumbnailKey ThumbKey { get; }        
        int AncientCoinCost { get; }
        int VisaLevelRequired { get; }
        WorldName WorldRequired { get; }
    }
}
