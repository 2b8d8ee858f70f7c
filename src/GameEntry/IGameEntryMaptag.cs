/*
 * Declares what a game entry maptag shows: household and lot names, address, wealth, furnished and
 * unfurnished costs with show and afford flags, and lock, dorm, apartment and port flags.
 */
using System;

namespace Sims3.UI.GameEntry
{
    public interface IGameEntryMaptag
    {
        bool ShowFurnishedCost { get; }
        bool ShowUnfurnishedCost { get; }
        bool CanAffordFurnished { get; }
        string HouseholdName { get; }
        string LotName { get; }
        string LotAddress { get; }
        int HouseholdWealth { get; }
        int FurnishedCost { get; }
        int UnfurnishedCost { get; }
        Boolean ShowHousehold { get; }
        Boolean IsLocked { get; }
        Boolean IsDormLot { get; }
        Boolean IsApartmentLot { get; }
        Boolean IsPortLot { get; }
        Boolean CanCurrentBinSelectionMoveIn();
    }
}
