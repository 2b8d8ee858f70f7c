/*
 * Lists the map tag icon kinds as implicit values counted from zero, ending in a Count sentinel.
 */
namespace Sims3.UI
{
    #region MapTagType

    /// <summary>
    /// Icons for map tags.
    /// </summary>
    public enum MapTagType
    {
        /// <summary>
        /// Values follow declaration order starting at 0, so a member inserted or removed mid-list
        /// renumbers every later tag and changes Count, and any number held as a MapTagType would
        /// then name a different icon.
        /// </summary>
        NeighborLot,
        HomeLot,
        Venue,
        NPCSim,
        FamilySim,
        SelectedSim,
        Work,
        Opportunity,
        Car,
        RabbitHole,
        ActiveHousehold,
        SelectedEmptyLot,
        SelectedEmptyHouse,
        SelectedHousehold,
        SelectedCommunity,
        AvailableEmptyLot,
        AvailableEmptyHouse,
        AvailableHousehold,
        UnavailableEmptyLot,
        UnavailableEmptyHouse,
        UnavailableHousehold,
        CommunityLot,
        EmptyCommunityLot,
        BaseCamp,
        OwnableLot,
        OwnedLot,
        SelectedBaseCamp,
        SelectedOwnableLot,
        SelectedOwnedLot,
        UnavailableOwnableLot,
        OpportunityDisabled,
        SimOfInterest,
        Adventure,
        AdventureDisabled,
        ActiveCareerJob,
        SpiritHidden,
        SpiritRevealed,
        PrivateEyeCase,
        Spawner,
        OccupationReward,
        VampirePrey,
        Celebrity,
        UnknownCelebrityLot,
        NpcParty,
        CelebrityLot,
        PetAdoption,
        CatHunting,
        DogHunting,
        SingAGram,
        NPCShow,
        SimFest,
        PassportShow,
        Proprietor,
        ActiveSingagram,
        AlienVisitor,
        WeatherStone,
        Dormitory,
        SelectedDormitory,
        Fraternity,
        SelectedFraternity,
        Sorority,
        SelectedSorority,
        JuiceKeggerParty,
        TailgatingParty,
        BonfireParty,
        VideoGameLanParty,
        MasqueradeBall,
        VictoryParty,
        NPCJuiceKeggerParty,
        NPCTailgatingParty,
        NPCBonfireParty,
        NPCVideoGameLanParty,
        NPCMasqueradeBall,
        NPCVictoryParty,
        Apartment,
        SelectedApartment,
        Orientation,
        PrivateLot,
        DivingLot,
        PortLot,
        TimePortal,
        BaseCampFuture,
        SelectedBaseCampFuture,
        DescendantFamily,
        FutureFireworks,
        Friend,
        ForSale,
        /// <summary>
        /// Count is not an icon: with 87 tags before it, NeighborLot at 0 through ForSale at 86,
        /// its value is 87, so it can size an array indexed by tag or bound a loop over all tags.
        /// </summary>
        Count
    }

    #endregion
}
