/*
 * Declares the contract the options and game-menu UI uses for saving, quitting, passport challenge
 * bookkeeping and reading or changing game settings. Settings are reached in two ways: read-only
 * string properties that name option entries, and typed properties and methods that get or set
 * values directly. Several setters have no getter, such as UIDisableSave, AgingEnabled,
 * StoryProgressionEnabled and the autonomy levels, so callers cannot read those values back
 * through this interface. Change notification comes through the OptionsChanged event, and the
 * interface also exposes OnOptionsChanged as a separate method.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;

namespace Sims3.UI
{
    public interface IOptionsModel
    {
        /// <summary>
        /// Nothing in the interface ties this event to OnOptionsChanged, so whether that call
        /// raises it depends on the implementation.
        /// </summary>
        event OptionsChangedHandler OptionsChanged;

        string SaveName { get; set; }
        /// <summary>
        /// This is read-only, so callers can observe the flag but cannot clear it through this
        /// interface.
        /// </summary>
        bool SaveGameInProgress { get; }

        /// <summary>
        /// The overloads add one flag each. Only the parameterless form returns void, and the
        /// others report a bool result.
        /// </summary>
        void SaveGame();
        bool SaveGame(bool synchronous);
        bool SaveGame(bool synchronous, bool forceUseSaveName);
        bool SaveGame(bool synchronous, bool forceUseSaveName, bool forceSaveAs);
        void QuitToMainMenu();
        void QuitToMainMenuNoCancelLogout();
        void QuitToLauncher();
        void QuitToWindowsAndSave();
        void QuitToWindows();
        void QuitToWindowsNoCheck();
        void EditTown();
        void TriggerPassportTutorial();
        /// <summary>
        /// Challenge ids are uint throughout. The job id comes back as uint, but the career comes
        /// back as ulong, which matches the type that career-based lookups elsewhere take.
        /// </summary>
        bool IsOutboundChallenge(uint challengeID);
        uint GetJobIdFromChallengeId(uint challengeID);
        ulong GetCareerFromChallengeId(uint challengeID);
        /// <summary>
        /// The outbound flag has to be supplied by the caller; IsOutboundChallenge takes the same
        /// challenge id and returns a bool of the same shape.
        /// </summary>
        void MarkChallengeAsComplete(uint challengeID, string simWhoCompleted, string friendWhoCompleted, bool isOutbound);
        bool PlayFlow();
        void DisplayOptions();
        void OptionsOpened();
        bool IsInSaveGameState();
        bool CanSaveGame();
        bool InMainMenuState();

        #region accessors for options

        /// <summary>
        /// Each of these returns a string that names an option entry rather than the option's
        /// value.
        /// </summary>
        string AutonomyLevelKey { get; }
        string PetAutonomyLevelKey { get; }
        string DisableAutonomyForSelectedSimKey { get; }
        string AgingIntervalKey { get; }
        string EnableAgingKey { get; }
        string EnableStoryProgressionKey { get; }
        string EnableTutorialKey { get; }
        string EnableInGameStoreKey { get; }
        string EnableTwelveHourClockKey { get; }
        string EnableTombResetsKey { get; }
        string EnableTelemetryKey { get; }

        /// <summary>
        /// The key to access the model that will determine whether or not the user
        /// wishes to send memories.
        /// </summary>
        string EnableMemoriesKey { get; }

        /// <summary>
        /// The key to access the model that will determine whether or not the the user
        /// wishes to enable interactive loading(IL), an improved method of loading neighborhoods
        /// in the background to reduce lot/household loading time.
        /// </summary>
        string EnableInteractiveLoadingKey { get; }
        string SuppressOpportunitiesDialogsKey { get; }
        string AgingStageLengthBabyKey { get; }
        string AgingStageLengthToddlerKey { get; }
        string AgingStageLengthChildKey { get; }
        string AgingStageLengthTeenKey { get; }
        string AgingStageLengthYoungAdultKey { get; }
        string AgingStageLengthAdultKey { get; }
        string AgingStageLengthElderKey { get; }
        string EnableLunarCycleKey { get; }
        string EnableLunarPhaseKey { get; }
        string LunarCycleLengthKey { get; }
        string LunarPhaseLengthKey { get; }
        /// <summary>
        /// These are string-typed like the Key properties above, even though the names lack the Key
        /// suffix.
        /// </summary>
        string EnableVampires { get; }
        string EnableWerewolves { get; }
        string EnablePets { get; }
        string EnableCelebrities { get; }
        string EnableFairies { get; }
        string EnableWitches { get; }
        string EnableHorses { get; }
        string EnableCelebOpt { get; }
        string AgingStageLengthPuppyKey { get; }
        string AgingStageLengthDogAdultKey { get; }
        string AgingStageLengthDogElderKey { get; }
        string AgingStageLengthKittenKey { get; }
        string AgingStageLengthCatAdultKey { get; }
        string AgingStageLengthCatElderKey { get; }
        string AgingStageLengthFoalKey { get; }
        string AgingStageLengthHorseAdultKey { get; }
        string AgingStageLengthHorseElderKey { get; }
        string SummerEnabledKey { get; }
        string SummerLengthKey { get; }
        string FallEnabledKey { get; }
        string FallLengthKey { get; }
        string WinterEnabledKey { get; }
        string WinterLengthKey { get; }
        string SpringEnabledKey { get; }
        string SpringLengthKey { get; }
        string TemperatureKey { get; }
        string FogEnabledKey { get; }
        string RainEnabledKey { get; }
        string SnowEnabledKey { get; }
        string HailEnabledKey { get; }
        void ResetTutorial();
        void ResetTutorial(ProductVersion version);
        void OnOptionsChanged();

        int CurMusicMode { get; set; }
        /// <summary>
        /// The song details are written into the caller's SongData through ref, and the bool result
        /// reports whether that succeeded.
        /// </summary>
        bool GetCustomMusicInfo(uint songNumber, ref OptionsDialog.SongData info);

        bool TwelveHourClock { get; set; }
        bool UIDisableSave { set; }

        bool AllowAgingOptions { get; }
        int CurSimDaysPerYear { get; set; }
        string GetSimDayPerYearForLevelString(int level);
        string GetSliderDays(int value);
        string LocalizeAgingIntervalDescCaption(int value);

        /// <summary>
        /// The stage length is set as a float but read back as a uint, and the getters also take an
        /// int span level.
        /// </summary>
        void SetAgingStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age, float value);
        uint GetAgingStageLength(CASAgeGenderFlags species, CASAgeGenderFlags age, int spanLevel);
        uint GetAgingStageLengthDefault(CASAgeGenderFlags species, CASAgeGenderFlags age, int spanLevel);

        /// <summary>
        /// This is a uint, while the season bounds below are int and season lengths are uint, so
        /// comparing them needs a cast.
        /// </summary>
        uint MinAgingDays { get; }

        // Season Length Options
        int MinSeasonDays { get; }
        int MaxSeasonDays { get; }
        bool SummerEnabled { get; set; }
        bool FallEnabled { get; set; }
        bool WinterEnabled { get; set; }
        bool SpringEnabled { get; set; }
        uint GetSeasonLength(Season season);
        uint GetSeasonLengthDefault(Season season);
        void SetSeasonLength(Season season, uint newLength);

        // Temperature units
        bool IsCelcius { get; set; }

        // Weather
        bool IsWeatherEnabled(Weather weather);
        /// <summary>
        /// This is a separate query from IsWeatherEnabled, and the two take the same Weather
        /// argument, so they should not be treated as the same value.
        /// </summary>
        bool IsWeatherEnabledInConfig(Weather weather);
        void SetWeatherEnabled(Weather weather, bool enabled);
        void ResetWeatherQueue();
        /// <summary>
        /// The age-option event carries the change as a float difference rather than as the new
        /// length.
        /// </summary>
        void SendAgeOptionEvent(CASAgeGenderFlags species, CASAgeGenderFlags age, float diff);

        bool CanShowConnectedTNS();

        /// <summary>
        /// Both autonomy levels are write-only uint values. Reads go through the string keys above
        /// instead.
        /// </summary>
        uint AutonomySetLevel { set; }
        uint AutonomySetPetLevel { set; }

        bool DisableAutonomyForSelectedSim { get; set; }
        bool AgingEnabled { set; }
        bool StoryProgressionEnabled { set; }
        int LunarCycle { get; set; }
        int LunarPhase { get; set; }

        string LocalizeYearLengthTextCaption(int value);

        #endregion
    }
}
