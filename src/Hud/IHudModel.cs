/*
 * Declares only interfaces, with no method bodies or state. The central contract is a heads-up
 * display model covering mode changes, game time, lot levels, sims, motives, traits, skills,
 * relationships, interactions, careers, inventories, travel, seasons and competitions. It hands
 * out the smaller contracts declared alongside it. An IHudModel yields IInventory and
 * IInteractionInstance objects and an ILifeEventManager, an IInventory yields IInventoryItemStack
 * values, and the manager yields ILifeEvent values. Changes reach callers mostly through the many
 * events declared here, which subscribers attach handlers to; any required call order is left to
 * implementations.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Gameflow;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Controller.HUD;
using Sims3.SimIFace.Enums;
using Sims3.UI.HUD;
using static Sims3.UI.Hud.AdventureJournalDialog;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// Being an interface, it holds no state, and every member must be supplied by each
    /// implementing class, so adding a member here breaks every existing implementation until they
    /// add it too.
    /// </summary>
    public interface IHudModel
    {
        /// <summary>
        /// Declared next to Shutdown, but nothing in the interface itself enforces that one is
        /// called before the other.
        /// </summary>
        void Initialize();

        void Shutdown();
        /// <summary>
        /// Get-only, so callers can read this flag through the interface but cannot change it.
        /// </summary>
        bool CheatsEnabled { get; }
        void TransitionToLiveMode();
        void TransitionToBuildMode();
        bool IsGameSpeedLocked();
        bool IsBuildBuyMode();
        void TransitionToBuyMode();
        void TransitionToCASMode();
        bool IsCasState();
        bool IsGameEntryState();
        bool IsPlayFlowState();
        void DisableQuit();
        void EnableQuit();
        void RestoreUIVisibility();
        /// <summary>
        /// Paired in name with UnDelayNextStateStartup; the interface does not count or balance
        /// calls between the two.
        /// </summary>
        void DelayNextStateStartup();
        void UnDelayNextStateStartup();
        bool CanEnableBuildBuy { get; }
        // Time controls
        GameSpeed CurrentGameSpeed { get; set; }
        string TimeString { get; }
        int TimeStringChangeCounter { get; }
        int CurrentDay { get; }
        float CurrentTime { get; }
        string TimeTooltipString { get; }
        /// <summary>
        /// Subscribers attach with += and detach with -=; while attached, the event source keeps a
        /// reference to each handler's target object.
        /// </summary>
        event MinuteChangedCallback MinuteChanged;
        event VoidEventHandler TwelveHourClockSettingChanged;
        // Lunar Display
        event LunarCycleUpdateCallback LunarUpdate;
        // Lot Events
        event LotChangedCallback LotChanged;
        //Build/Buy Controls
        void LotLevelUp(bool all, bool noRoof);
        void LotLevelDown(bool all);
        event WallModeChangedCallback WallModeChanged;
        WallMode WallMode { get; set; }
        int LotLevel { get; }
        int RoofLevel { get; }
        FloorGridMode FloorGridMode { get; set; }
        BuildBuyDayNightMode BuildBuyDayNightMode { get; set; }
        void SetBestDisplayLevelForSelectedSim();
        /// <summary>
        /// The fogEnabled argument lets the answer differ for the same lot, whereas LotLevelUp and
        /// LotLevelDown themselves take no fog flag.
        /// </summary>
        bool CanLevelDown(bool fogEnabled);
        bool CanLevelUp(bool fogEnabled);
        bool CanChangeWallMode();
        event SimChangedCallback SimChanged;
        /// <summary>
        /// Shares the SimChangedCallback delegate type with SimChanged, SimAgeChanged,
        /// SimNameChanged, SimFavoritesChanged and LifeEventUpdate, so one handler method can be
        /// attached to any of them.
        /// </summary>
        event SimChangedCallback SimAppearanceChanged;
        event HouseholdChangedCallback HouseholdChanged;
        event VisitorsChangedCallback VisitorsChanged;
        // Sim Info
        event SimStateChangedCallback SimMoodChanged;
        event SimStateChangedCallback SimMoodValueChanged;
        event SimStateChangedCallback SimMotivesChanged;
        event SimStateChangedCallback SimCelebrityInfoChanged;
        event SimChangedCallback SimAgeChanged;
        event SimChangedCallback SimNameChanged;
        event RefreshCurrentSimInfoSkewerCallback RefreshCurrentSimInfoSkewer;
        event SimWorldChangedCallback SimCurrentWorldChanged;
        event VoidEventHandler SimDaysPerAgingYearChanged;
        event SimStateChangedCallback SimBuffsChanged;
        event HouseholdFundsChangedCallback HouseholdFundsChanged;
        /// <summary>
        /// Uses the same delegate type as HouseholdFundsChanged even though it concerns the ancient
        /// coin count.
        /// </summary>
        event HouseholdFundsChangedCallback HouseholdAncientCoinCountChanged;
        event SimLotChangedCallback SimLotChanged;
        event SimRoomChangedCallback SimRoomChanged;
        event SimChangedCallback SimFavoritesChanged;
        event SimChangedCallback LifeEventUpdate;
        event UpdatePhoneIconCallback UpdatePhoneIcon;
        event UpdateTimeAlmanacCallback UpdateTimeAlmanac;
        void InitializeSimInfo();
        bool CurrentHouseholdExists { get; }
        SimInfo GetSimInfo(ObjectGuid objectGuid);
        void UpdateSimInfo(SimInfo info, SimUpdateContext context);
        void RequestRefreshCurrentSimInfoSkewer();
        SimInfo GetCurrentSimInfo();
        bool IsValidFutureWorldCareer();
        bool isSelectedSimAnEP11Robot();
        /// <summary>
        /// All three levels are ref parameters, so C# requires the caller to initialize each
        /// variable before the call, and the implementation may overwrite any of them; one call
        /// yields three results without a return value.
        /// </summary>
        void GetCurrentSimInfluence(SimInfo info, ref int nerdLevel,
            ref int rebelLevel, ref int socialiteLevel);
        /// <summary>
        /// Settable, so callers can write the funds value, not just read it.
        /// </summary>
        int HouseholdFunds { get; set; }
        int MoodValueMin { get; }
        int MoodValueMax { get; }
        int MoodValueLifetimeRewards { get; }
        /// <summary>
        /// Arrays are mutable reference types, and nothing in this signature says whether the array
        /// returned is a copy, so a caller writing into it should not assume the change stays
        /// private.
        /// </summary>
        float[] MotiveValueMins { get; }
        float[] MotiveValueMaxs { get; }
        /// <summary>
        /// Takes a MotiveID, whereas GetCurrentMotiveName, GetCurrentMotiveDescription,
        /// IncreaseMotiveState and DecreaseMotiveState take a plain uint motive.
        /// </summary>
        void SetMotiveValue(MotiveID motive, float value);
        bool SelectSim(ObjectGuid objectGuid);
        string GetCurrentMotiveName(uint motive);
        string GetCurrentMotiveDescription(uint motive);
        void PickGameObject(UIMouseEventArgs eventArgs, ObjectGuid objectGuid);
        void MoveCameraToSim(ObjectGuid objectGuid);
        /// <summary>
        /// Unlike MoveCameraToSim, which returns nothing, this variant returns a bool the caller
        /// can test.
        /// </summary>
        bool CheckAndMoveCameraToSim(ObjectGuid objectGuid);
        void CenterCameraOnSim(ObjectGuid objectGuid);
        void ChangeVisibilityToSimsLevel(ObjectGuid objectGuid);
        void AttachCameraToSim(ObjectGuid objectGuid);
        /// <summary>
        /// Overloaded with a ulong lot id form, so a caller holding either an ObjectGuid or a lot
        /// id can move the camera without converting.
        /// </summary>
        void MoveCameraToLot(ObjectGuid objectGuid);
        void MoveCameraToLot(ulong lotId);

        /// <summary>
        /// Four separate list getters: all household sims, humans only, pets only, and visitors,
        /// each returned as a List the caller receives by reference.
        /// </summary>
        List<SimInfo> GetHouseholdSims();
        List<SimInfo> GetHouseholdHumanSims();
        List<SimInfo> GetHouseholdPets();
        List<SimInfo> GetHouseholdVisitors();
        ISimDescription GetSimDescription();
        /// <summary>
        /// Returns a PushInteractionErrorCode rather than a bool, unlike PushGoWork, PushGoSchool
        /// and PushGoToActiveJob.
        /// </summary>
        PushInteractionErrorCode PushGoHome();
        /// <summary>
        /// The parameter is spelled postion here and in PushGoSchool; parameter names do not affect
        /// positional callers, only named arguments.
        /// </summary>
        bool PushGoWork(Vector2 postion);
        bool PushGoSchool(Vector2 postion);
        bool PushGoToActiveJob(Vector2 position);
        Route CreateEmptyRouteForCurrentSim();
        bool IsObjectTerrainMimic(ObjectGuid objectGuid);
        void ShowCellPhoneInteractions(UIMouseEventArgs eventArgs);
        void UpdateCellPhoneIcon(PhoneType phoneType, int colorNum, bool isBroken);
        /// <summary>
        /// The warning is a ref string, so the caller must pass an initialized string and the
        /// implementation may replace it alongside the bool result.
        /// </summary>
        bool CheckForEmergency(ref string emergencyWarning);
        void ShowGreyedOutTooltip(string textKey, Vector2 position);
        /// <summary>
        /// Overload with an extra flag; the interface does not say the two-argument form delegates
        /// to this one.
        /// </summary>
        void ShowGreyedOutTooltip(string textKey, Vector2 position, bool overridePieMenuLayerVisibility);
        bool ShouldShowGoHomeButtonForSim(ObjectGuid sim);
        string GoHomeButtonTooltip { get; }
        string ViewHomeButtonTooltip { get; }

        bool ShouldShowFollowNotificationForSim(ObjectGuid sim);
        float GetSimCurrentAgeInDays(ObjectGuid simGuid);
        bool ShouldShowGroupButton(ObjectGuid simGuid);
        bool ShouldShowDateButton(ObjectGuid simGuid);
        void GroupingButtonClicked(ObjectGuid simGuid, UIMouseEventArgs eventArgs);
        /// <summary>
        /// These lot queries all key on a ulong lot id, the same type the ulong MoveCameraToLot
        /// overload takes.
        /// </summary>
        bool IsResidentialLotID(ulong lotID);
        bool IsLotUnoccupied(ulong lotID);
        bool IsCelebrityLot(ulong lotID);
        bool LotHasValidInteractions(ulong lotID, ScenePickArgs eventArgs);
        ObjectGuid TerrainObjectGuid { get; }
    

        void IncreaseMotiveState(uint motive);

        void DecreaseMotiveState(uint motive);
        void MaxMotiveStates();

        void NextMoodState();

        string GetBuffName(IBuff inBuff);
        string GetBuffDescription(IBuff inBuff);

        IBuff CurrentMotiveBuff(IBuff inBuff);

        void RemoveBuff(IBuff inBuff);
        bool TrySolveBuff(IBuff buff);

        void IncreaseLifetimeHappiness();
        void ChangeRelationship(ISimDescription simDesc, float value);
        event SkewerEventChangedCallback SkewerNotificationChanged;
        /// <summary>
        /// The method name is spelled SendSkewerNotfication, and implementations must match that
        /// spelling exactly to satisfy the interface.
        /// </summary>
        void SendSkewerNotfication(SkewerNotificationType type,
            ObjectGuid simGuid, bool bShow);
        /// <summary>
        /// Declared as a method rather than a property, so each access is a call.
        /// </summary>
        HUDSimImageCache SimImageCache();
        event TraitsChangedCallback TraitsChanged;
        void SimTraitsChanged(ObjectGuid simGuid);
        event TraitUseUpdatedCallback TraitUseUpdated;

        CASAgeGenderFlags SimAge { get; }
        Zodiac SimZodiacSign { get; }
        List<string> SimFavorites { get; }
        List<UIImage> SimFavoritesImages { get; }
        List<ITraitEntryInfo> SimTraits { get; }
        ITraitEntryInfo SimUniversityGraduateTrait { get; }
        ITraitEntryInfo SimSocialGroupTrait { get; }
        /// <summary>
        /// RobotChips is a list of ITraitEntryInfo, the same entry type used by SimTraits and the
        /// single graduate and social group trait properties.
        /// </summary>
        List<ITraitEntryInfo> RobotChips { get; }
        bool RobotSkillsEnabled { get; }
        bool RobotCareerEnabled { get; }
        bool RobotOpportunitiesEnabled { get; }
        bool RobotSocialMotiveEnabled { get; }
        bool RobotFunMotiveEnabled { get; }
        /// <summary>
        /// SimDaysTillAgeUp and SimDaysRemainingInAge are floats, while DaysTillAgingUp is a
        /// string.
        /// </summary>
        float SimDaysTillAgeUp { get; }
        float SimDaysRemainingInAge { get; }
        string DaysTillAgingUp { get; }
        ulong SimCurrentActiveTrait { get; }

        //Skills Info:
        List<ISkillJournalEntry> SkillPanelEntries { get; }
        List<ISkillJournalEntry> SkillJournalEntries { get; }
        event SkillChangedCallback SkillChanged;
        /// <summary>
        /// Skill ids are passed as ulong together with the sim's ObjectGuid.
        /// </summary>
        int GetSimSkillLevel(ObjectGuid simGuid, ulong SkillGuid);
        string GetLocalizedSkillName(ObjectGuid simGuid, ulong SkillGuid);

        //Collectibles Info:
        List<CollectionRowInfo> GetCollectingInfo(CollectionType type);
        bool HasActiveSimStartedCollections();
        /// <summary>
        /// Returns an int, while GetSimSkillLevel and GetLocalizedSkillName take their skill id as
        /// ulong.
        /// </summary>
        int GetCollectionSkillGuid();

        //Opportunities, Facebook, & Celebrity Connections
        ICelebrityJournalEntry CelebrityJournalEntry { get; }
        uint LowestVisibleCelebrityLevel { get; }
        bool ShowCelebrityButtonGlow { get; }
        void GlowClicked();
        /// <summary>
        /// Accept and reject take the same pair of sim ObjectGuid and ulong opportunity id.
        /// </summary>
        void AcceptOpportunity(ObjectGuid simID, ulong oppID);
        void RejectOpportunity(ObjectGuid simID, ulong oppID);
        event SimRelationshipsChangedCallback RelationshipsChanged;
        /// <summary>
        /// Lookups in this dictionary use the key objects' Equals and GetHashCode, so finding an
        /// entry depends on how IMiniSimDescription implementations define equality.
        /// </summary>
        Dictionary<IMiniSimDescription, IRelationship> CurrentRelationships { get; }
        ISimDescription TalkedToSimDesc { get; }
        ThumbnailKey TalkedToSimThumbnail { get; }
        List<KnownInfo> GetKnownInfo(IMiniSimDescription simDesc);
        /// <summary>
        /// Overloads: one sim description alone, or a current sim and another sim;
        /// GetKnownInfoAboutSelf is a separate name rather than a third overload.
        /// </summary>
        List<KnownInfo> GetKnownInfo(IMiniSimDescription curSimDesc, IMiniSimDescription otherSimDesc);
        List<KnownInfo> GetKnownInfoAboutSelf(IMiniSimDescription simDescription);
        string GetLTRRelationshipString(IMiniSimDescription curSimDesc, IMiniSimDescription otherSimDesc);
        IRelationship GetRelationshipWith(ISimDescription simDesc);
        event RewardTraitsChangedCallback RewardTraitsChanged;
        event LifetimePointsChangedCallback LifetimePointsChanged;
        List<IUIRewardTrait> CurrentSimsRewardTraits { get; }
        Dictionary<string, List<IUIRewardTrait>> AllAvailableRewardTraits { get; }
        /// <summary>
        /// CurrentLifetimePoints has a setter but TotalLifetimePoints is get-only.
        /// </summary>
        int CurrentLifetimePoints { get; set; }
        int TotalLifetimePoints { get; }
        RewardTraitAdditionResult AddRewardTraits(IUIRewardTrait traitsToAdd);
        /// <summary>
        /// The second overload adds an explicit trait cost; the first takes none.
        /// </summary>
        RewardTraitAdditionResult AddRewardTraits(IUIRewardTrait traitsToAdd, int traitCost);
        bool IsTraitReinforced(ITraitEntryInfo traitInfo);
        bool IsUniversityGraduateTrait(ITraitEntryInfo traitInfo);
        bool IsSocialGroupTrait(ITraitEntryInfo traitInfo);
        /// <summary>
        /// Interaction ids are ulong, the same type as IInteractionInstance.Id, so an instance's Id
        /// can be passed straight in.
        /// </summary>
        bool IsInteractionCancellableByPlayer(ulong interactionID);
        bool CancelInteraction(ulong interactionID);
        void CancelPosture();
        void CancelSocializing();
        List<IInteractionInstance> GetInteractionList();
        IInteractionInstance GetCurrentInteraction();
        /// <summary>
        /// Despite its prefix this is a get-only instance property, not a constant, so each
        /// implementation supplies its own value.
        /// </summary>
        int kAdditionalInteractionsDisplayed { get; }
        string PostureName { get; }
        bool PostureImplicit { get; }
        UIImage PostureIcon { get; }
        bool IsPostureSocializing { get; }
        bool IsSocializing { get; }
        bool HasPostureBeenCanceled { get; }
        bool IsNestedInteractionForCurrentPosture(IInteractionInstance instance);
        float CareerLastPerformanceChange { get; }
        bool CurrentSimHasValidInteractionsOn(ObjectGuid objGuid, ScenePickArgs eventArgs);
        bool CurrentSimScubaLotTest(Vector3 worldPos);
        bool CurrentSimHasValidInventoryInteractionsOn(ObjectGuid objGuid, bool isStack);
        void ForwardGameplayClickEvent(ScenePickArgs eventArgs);
        event InteractionQueueDirtyCallback InteractionQueueDirtied;
        event PostureChangeCallback PostureChanged;
        /// <summary>
        /// Outside code can only add and remove handlers on the PostureChanged event, never invoke
        /// it; this public method is the member callers can call, and what it does is up to the
        /// implementation.
        /// </summary>
        void OnPostureChanged();
        event AutonomousInteractionCancelledFromUICallback
            AutonomousInteractionCancelledFromUI;
        /// <summary>
        /// Same arrangement as OnPostureChanged: the event can only be subscribed to from outside,
        /// and this method is the callable counterpart.
        /// </summary>
        void OnAutonomousInteractionCancelledFromUI();
        IOccupationEntry CurrentOccupation { get; }
        IOccupationEntry CurrentSchool { get; }
        GraduationType GraduationType { get; }
        List<IOccupationEntry> CareerHistoryEntries { get; }
        event CareerPerformanceCallback CareerPerformanceChanged;
        event CareerUpdatedCallback CareerUpdated;
        /// <summary>
        /// JobTrackingUpdated reuses the CareerUpdatedCallback delegate type of CareerUpdated.
        /// </summary>
        event CareerUpdatedCallback JobTrackingUpdated;
        bool SimOnJobLot { get; }
        float CareerHoursTillWork { get; }
        ///
        /// True if an active career is installed
        /// 
        bool ActiveCareerInstalled { get; }
        string RandomStageName { get; }

        void ShowClassScheduleWindow();
        List<UIAcademicCourseInfo> GetClassScheduleForActiveSim();
        List<IDegreeEntry> DegreeHistoryEntries { get; }
        void ShowGigScheduleButtonWindow();
        List<UiGigInfo> GetScheduledGigsForActiveSim();
        event OccultUpdatedCallback OccultUpdated;
        event OccultUpdatedCallback MagicMotiveChanged;

        /// <summary>
        /// Four overloads differ only by which of size, index and the sim-description flag are
        /// given.
        /// </summary>
        ThumbnailKey GetThumbnailForGameObject(ObjectGuid objGuid);
        ThumbnailKey GetThumbnailForGameObject(ObjectGuid objGuid,
            bool bForceUseSimDescription);
        ThumbnailKey GetThumbnailForGameObject(ObjectGuid objGuid,
             ThumbnailSize size, int index);
        ThumbnailKey GetThumbnailForGameObject(ObjectGuid objGuid, ThumbnailSize size, int index,bool bForceUseSimDescription);
        ThumbnailKey GetThumbnailForSimDescriptionId(ulong simDescriptionId, ThumbnailSize size, int index);
        /// <summary>
        /// The tooltip position is a ref Vector2, so the caller passes a starting position and the
        /// implementation may change it.
        /// </summary>
        Tooltip GetTooltipForInventoryItem(Vector2 mousePosition,
            WindowBase currMousedOverWindow, ObjectGuid obj, ref Vector2 tooltipPosition);
        void NotifyTooltipHidden(ObjectGuid objGuid);
        IInventory CurrentSimInventory { get; }
        IInventory SecondaryInventory { get; }
        IInventory FamilyInventory { get; }
        void CloseSecondaryInventory();
        event InventoryOwnerChangedCallback CurrentSimInventoryOwnerChanged;
        event InventoryOwnerChangedCallback SecondaryInventoryOwnerChanged;
        void PickObjectFromInventory(UIMouseEventArgs eventArgs, ObjectGuid objGuid,
            bool isStackOfItems);
        /// <summary>
        /// Because price is an out parameter, the implementation must assign it on every return
        /// path, so price holds a value even when false is returned.
        /// </summary>
        bool CanSellObjs(List<ObjectGuid> objGuids, out int price);
        /// <summary>
        /// Two different lookups: the inventory belonging to the object, and the inventory holding
        /// the object.
        /// </summary>
        IInventory GetInventoryForObject(ObjectGuid objGuid);
        IInventory GetInventoryContainingObject(ObjectGuid objGuid);
        bool OpenInventoryContainingObject(ObjectGuid objGuid);

        void RefreshMapTags();


        int MaxTripDays { get; }
        int CurrentTripDay { get; }

        string LocationIconName(WorldName world);

        string SmallLocationIconName(WorldName world);
        string LocationName(WorldName world);
        /// <summary>
        /// Overload that adds a fullName flag.
        /// </summary>
        string LocationName(WorldName world, bool fullName);
        int CurrentAncientCoins { get; set; }
        IAdventureJournalRelicPageInfo AdventureJournalRelicPageInfo { get; }
        IAdventureJournalRelicCollectionPageInfo AdventureJournalRelicCollectionPageInfo { get; }
        List<IAdventureJournalAboutPageInfo> AdventureJournalAboutPages { get; }
        IAdventureJournalTombStatsPageInfo AdventureJournalTombStatsPageInfo { get; }
        List<IUIAdventureReward> AllAvailableAdventureRewards { get; }
        /// <summary>
        /// The ObjectGuid is passed by ref, so the implementation may replace the caller's value.
        /// </summary>
        bool PurchaseAdventureReward(IUIAdventureReward reward, ref ObjectGuid guid);
        int GetVisaLevel(WorldName world);
        void PlayLoadLoopAudio(WorldName world);
        void StopLoadLoopAudio();
        /// <summary>
        /// By signature the two calls pair up: Start returns an int and Stop takes an int named
        /// prevMusicMode, so a caller can hold Start's result to pass to Stop.
        /// </summary>
        int StartInGameStoreMusicLoopAudio();
        void StopInGameStoreMusicLoopAudio(int prevMusicMode);

        ILifeEventManager LifeEventManager { get; }
        void CaptureLifeEvent();
        
        List<ITraitEntryInfo> GetAdoptPetTraits(IMiniSimDescription petDesc);
        string GetPetBreedName(IMiniSimDescription petDesc);
        int GetBuyHorseCost(IMiniSimDescription petDesc);
        int GetBreedCost(IMiniSimDescription petDesc);
        void CheckPassportForRecall(SimInfo info);
        void CheckPassportForRecallFromBook(SimInfo info, PASSPORTSLOT slot, bool wasPaused);
        bool HasSimsAvailableForPassport();
        /// <summary>
        /// The TNS ids are long, not the ulong used for lot and sim ids elsewhere in this
        /// interface.
        /// </summary>
        void SendTNSComment(long nucleusId, long postId, string commentText);
        void SendTNSPost(long nucleusId, string commentText);
        void SendTNSPassportMsg(long msgId, string postText);
        /// <summary>
        /// Each of these three takes a plain int code and returns display text.
        /// </summary>
        string GetPassportPerformTrickText(int trick);
        string GetPassportRespondToShowText(int respondToShowAction);
        string GetPassportGivenGiftText(int gift);

        void ShowIGMTutorial();
        //Competition
        ICompetitionInteractionInstance GetCurrentSimCompetitionInteraction();
        IBotCompetitionInteractionInstance GetCurrentBotCompetitionInteraction();
        event VoidEventHandler ShowCompetitionPanelEvent;
        event VoidEventHandler ShowBotCompetitionPanelEvent;
        event VoidEventHandler HideCompetitionPanelEvent;
        event VoidEventHandler HideBotCompetitionPanelEvent;
        event CompetitionStandingsChanged CompetitionStandingEvent;
        event BotCompetitionStandingsChanged BotCompetitionStandingEvent;
        /// <summary>
        /// The glow events reuse the standings delegate types, so a handler written for a standings
        /// event also fits the matching glow event.
        /// </summary>
        event CompetitionStandingsChanged TriggerCompetitionProgressBarGlowEvent;
        event BotCompetitionStandingsChanged TriggerBotCompetitionProgressBarGlowEvent;

        void ShowCompetitionPanel();
        void ShowBotCompetitionPanel();
        void HideCompetitionPanel();
        void HideBotCompetitionPanel();
        void UpdateCompetitionStanding(ICompetitionInteractionInstance competitionInstance);
        void UpdateBotCompetitionStanding(IBotCompetitionInteractionInstance competitionInstance);
        void TriggerProgressBarGlow(ICompetitionInteractionInstance competitionInstance);
        void TriggerBotProgressBarGlow(IBotCompetitionInteractionInstance competitionInstance);

        /// <summary>
        /// Returns a rectangular array; its row and column counts come from GetLength(0) and
        /// GetLength(1), not from Length, which counts every cell.
        /// </summary>
        string[,] GetPacesText(string location);
        void ValidateThumbnail(ThumbnailKey thumbKey);
        /// <summary>
        /// Follows the Try pattern: value is an out parameter the implementation must assign on
        /// every path, and a default is supplied for that assignment.
        /// </summary>
        bool TryParseProductVersion(string name, out ProductVersion value, 
            ProductVersion defaultValue);
        void LoadingScreenDisposed();
        /// <summary>
        /// Counterpart to the LunarUpdate event, which outside code can only subscribe to.
        /// </summary>
        void OnLunarUpdate();
        bool GetIsShareableFromObjectGuid(ObjectGuid guid);

        event TemperatureWaveChanged TemperatureWaveChanged;
        event VoidEventHandler SeasonTransitioned;
        SimDisplay.WaveTypes GetTemperatureWaveType();
        string GetTemperatureString();
        string GetSeasonDaysLeftString();
        string GetSeasonName(Season season, bool isLower);
        Season GetCurrentSeason();
        /// <summary>
        /// Keyed by int, with a Season per entry.
        /// </summary>
        Dictionary<int, Season> ThisWeeksHolidays { get; }
        int CurrentFestivalTickets { get; set; }
        List<IUIFestivalTicketReward> AllAvailableFestivalTicketRewards { get; }
        bool PurchaseFestivalTicketReward(IUIFestivalTicketReward reward,
            ref ObjectGuid guid);
        /// <summary>
        /// Four separate float getters, one per grade from A to D.
        /// </summary>
        float GradeAPercent();
        float GradeBPercent();
        float GradeCPercent();
        float GradeDPercent();

        bool ShouldShowTimeAlmanacButton();
        void ShowTimeAlmanacDialog();
        void PauseMusic();
        void RestartMusic();

        /// <summary>
        /// Overloads accept the sim either as a ulong id or as an ObjectGuid.
        /// </summary>
        bool IsRobotMoodEnabled(ulong SimID);
        bool IsRobotMoodEnabled(ObjectGuid guid);

        /// <summary>
        /// The int level returned here has the type of the argument the int overload of
        /// GetRobotCurrentQualityLevelString takes.
        /// </summary>
        int GetRobotCurrentQualityLevelInt(ObjectGuid simGuid);
        string GetRobotCurrentQualityLevelString(int botLevel);
        string GetRobotCurrentQualityLevelString(ObjectGuid simGuid);
    }

    /// <summary>
    /// The text methods take an ISimDescription, so their results can vary per sim, while the two
    /// icon keys and PrimitiveId take no sim.
    /// </summary>
    public interface IInitialMajorWish
    {
        string GetMajorWishName(ISimDescription sim);
        string GetMajorWishDescription(ISimDescription sim);
        string GetMajorWishBullet1(ISimDescription sim);
        string GetMajorWishBullet2(ISimDescription sim);
        ResourceKey PrimaryIconKey { get; }
        ResourceKey SecondaryIconKey { get; }
        uint PrimitiveId { get; }
    }

    /// <summary>
    /// Id is a ulong, the type that IHudModel.CancelInteraction and
    /// IsInteractionCancellableByPlayer take.
    /// </summary>
    public interface IInteractionInstance
    {
        ulong Id { get; }
        ulong GroupId { get; }
        /// <summary>
        /// Both CurrentITone and ActiveIStage are settable, so callers can change them, not only
        /// read them.
        /// </summary>
        ITone CurrentITone { get; set; }
        List<InteractionToneDisplay> AvailableTonesForDisplay();
        string GetInteractionNameForUI();
        bool Cancelled { get; }
        bool Autonomous { get; }
        bool Hidden { get; set; }
        List<IStage> IStages { get; }
        IStage ActiveIStage { get; set; }
        bool StandardEntryCalled { get; }

        void RemoveInteractionByRef();
        /// <summary>
        /// Typed as object, so callers must cast to use anything beyond the object members.
        /// </summary>
        object IInstanceActor { get; }
        ThumbnailKey GetIconKey();
        bool IsWorkingInCareerInteraction { get; }
        bool IsSocialInteraction { get; }
        string DefaultToneText { get; }
        string DefaultToneDescription { get; }
        ISimDescription TargetActorSimDescription { get; }
        ObjectGuid InstanceActorGuid { get; }
        /// <summary>
        /// if true, the UI will attempt to update the caption text found in the interaction
        /// queue information area. This will clear the cache of what the currently
        /// displayed caption is.
        /// </summary>
        bool UpdateCaption { get; set; }
    }

    public interface IInventory
    {
        List<IInventoryItemStack> InventoryItems { get; }
        bool CanAddObjectToInventory(ObjectGuid objectGuid);
        bool CanAddStackToInventory(IInventoryItemStack stack);
        /// <summary>
        /// The Can members are queries, and the matching Try members attempt the change and report
        /// success as a bool.
        /// </summary>
        bool CanAddObjectToStack(ObjectGuid objectGuid,
            IInventoryItemStack stack);
        bool CanAddObjectsToStack(List<ObjectGuid> objectGuids,
            IInventoryItemStack stack);
        bool CanAddNewStackToInventory(List<ObjectGuid> objectGuids);
        bool TryAddObjectToInventory(ObjectGuid objectGuid);
        bool TryAddNewStackToInventory(List<ObjectGuid> objectGuids);
        /// <summary>
        /// Insertion takes a target index and a combineStack flag.
        /// </summary>
        bool TryInsertObjectAt(ObjectGuid objGuid, int index, bool combineStack);
        bool TryAddObjectToStack(ObjectGuid objGuid, IInventoryItemStack stack);
        bool TryInsertNewStackAt(List<ObjectGuid> objectGuids, int index,
            bool combineStack);
        /// <summary>
        /// Same arguments as TryInsertNewStackAt but returns an int instead of a bool.
        /// </summary>
        int MaxInsertNewStackAt(List<ObjectGuid> objectGuids, int index,
            bool combineStack);
        bool TryAddObjectsToStack(List<ObjectGuid> objectGuids,
            IInventoryItemStack stack);
        bool Contains(ObjectGuid objectGuid);
        bool Contains(List<ObjectGuid> objectGuids);
        bool TryRemoveObjectFromInventory(ObjectGuid objectGuid);
        /// <summary>
        /// Overload adding an addToScene flag.
        /// </summary>
        bool TryRemoveObjectFromInventory(ObjectGuid objectGuid, bool addToScene);
        bool TryRemoveStackFromInventory(IInventoryItemStack stack);
        bool TryRemoveTopObjectFromStack(IInventoryItemStack stack);
        UserToolUtils.UnparentingStyle UnparentingStyle { get; set; }
        List<ObjectGuid> GetChildrenAsList(ObjectGuid parent);
        bool TryUnparentAndAddObjectToInventory(ObjectGuid objectGuid);
        bool IsItemInUse(ObjectGuid objGuid);
        void SetItemInUse(ObjectGuid objGuid, bool inUse);
        /// <summary>
        /// Takes a uint stack number, the same type as IInventoryItemStack.StackId.
        /// </summary>
        void SetStackInUse(uint stackNumber, bool inUse);
        String OwnerName { get; }
        event InventoryChangedCallback InventoryChanged;
        ObjectGuid Owner { get; }
        ThumbnailKey OwnerThumb { get; }
        /// <summary>
        /// Count and Capacity are both ints; nothing here ties one to the other.
        /// </summary>
        int Count { get; }
        int Capacity { get; }
        bool HeldBySim { get; }
    }

    public interface IInventoryItemStack
    {
        List<ObjectGuid> StackObjects { get; }
        ObjectGuid TopObject { get; }
        int Count { get; }
        bool InUse { get; }
        string ItemName { get; }
        int Capacity { get; }
        uint StackId { get; }
        /// <summary>
        /// The list is an out parameter, so the implementation must assign it before returning.
        /// </summary>
        void GetExpandedStackInfo(out List<ExpandedStackItem> items);
        string StackTooltip { get; }
    }

    /// <summary>
    /// As IComparable&lt;ILifeEvent&gt;, List&lt;ILifeEvent&gt;.Sort() with no comparer orders
    /// events by each implementation's CompareTo, where a negative result puts this event first.
    /// </summary>
    public interface ILifeEvent : IComparable<ILifeEvent> {
        uint Id { get; }
        bool IsVisible { get; }
        bool IsShared { get; }
        LifeEventNature Nature { get; }
        bool HasSnapshot { get; }
        void Forget(ISimDescription actor);
        /// <summary>
        /// The sharing service is a uint, passed along with the acting sim's description.
        /// </summary>
        void Share(uint sharingService, ISimDescription actor);
        string GetLocalizedAge();
        string GetLocalizedName(ISimDescription actor);
        string GetLocalizedDescription(ISimDescription actor);

        void UpdateName(string name);
        /// <summary>
        /// The parameter is spelled decription; only callers using named arguments see that name.
        /// </summary>
        void UpdateDescription(string decription);
        void UpdateNature(LifeEventNature nature);

        ResourceKey Snapshot { get; }

    }

    public interface ILifeEventManager {
        List<ILifeEvent> GetVisibleLifeEvents();
        /// <summary>
        /// Both take an int count and return an icon name.
        /// </summary>
        string GetIconNameForTotalMemories(int numberOfTotalMemories);
        string GetIconNameForUniqueMemories(int numberOfUniqueMemories);
        bool HasReachedMaximumLimit();
        string GetLimitText();
    }

    /// <summary>
    /// IsNew is the only member with a setter; every other member is read-only.
    /// </summary>
    public interface ILifetimeOpportunity
    {
        string Title { get; }
        bool Completed { get; }
        string RewardDescription { get; }
        string AchievedDescription { get; }
        bool IsNew { get; set; }
    }


}
