using System;
using System.Collections.Generic;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Store;

namespace Sims3.UI
{
    /// <summary>
    /// Defines a base interface for all UI Responders.
    /// </summary>
    public interface IResponder
    {
        /// <summary>
        /// Access to the model that controls the Content Manager.
        /// </summary>
        IContentManagerModel ContentManagerModel { get; }
        /// <summary>
        /// Access to the model that controls the Sim clock speed.
        /// </summary>
        ISimClockSpeedModel ClockSpeedModel { get; }
        /// <summary>
        /// Access to the model that controls Build/Buy Mode.
        /// </summary>
        IBuildModel BuildModel { get; }
        /// <summary>
        /// Access to the model that controls Build/Buy Mode.
        /// </summary>
        IBuyModel BuyModel { get; }
        /// <summary>
        /// Access to the model that controls Shopping mode.
        /// </summary>
        IShoppingModel ShoppingModel { get; }
        /// <summary>
        /// Access to the model that controls the Career Selection UI
        /// </summary>
        ICareerSelectionModel CareerSelectionModel { get; }
        /// <summary>
        /// Access to the model that controls CAS.
        /// </summary>
        ICASModel CASModel { get; }

        /// <summary>
        /// Access to the model that controls Services.
        /// </summary>
        IServicesModel ServicesModel { get; }
        /// <summary>
        /// Access to the Opportunity Tracker.
        /// </summary>
        IOpportunityTrackerModel OpportunityTrackerModel { get; }
        /// <summary>
        /// Access to the localization model.
        /// </summary>
        ILocalizationModel LocalizationModel { get; }
        /// <summary>
        /// Access to the model that controls the In-Game Store.
        /// </summary>
        IStoreUIModel StoreUI { get; }
        /// <summary>
        /// Creates and registers the Sim Tracking Model with the game flow.
        /// </summary>
        /// <returns>The model.</returns>
        IMapTagsModel CreateMapTagsModel();
        /// <summary>
        /// Destroys and unregisters the Sim Tracking Model with the game flow.
        /// </summary>
        void DestroyMapTagsModel();
        /// <summary>
        /// The registered Sim Tracking Model of the game flow.
        /// </summary>
        IMapTagsModel MapTagsModel { get; }
        /// <summary>
        /// Access to the model that controls the UI Camera.
        /// </summary>
        ICameraModel CameraModel { get; }
        /// <summary>
        /// Access to the model that controls tutorials.
        /// </summary>
        ITutorialModel TutorialModel { get; }
        /// <summary>
        /// Access to the HUD Model.
        /// </summary>
        IHudModel HudModel { get; }
        /// <summary>
        /// Creates and registers the Dreams And Promises Tracking Model with the game flow.
        /// </summary>
        /// <returns>The model.</returns>
        IDreamsAndPromisesModel CreateDreamsAndPromisesModel();
        /// <summary>
        /// Destroys and unregisters the Dreams and Promises Model with the game flow.
        /// </summary>
        void DestroyDreamsAndPromisesModel();
        /// <summary>
        /// The registered Dreams and Promises Model of the game flow.
        /// </summary>
        IDreamsAndPromisesModel DreamsAndPromisesModel { get; }
        /// <summary>
        /// Access to the Game Entry model.
        /// </summary>
        IPlayFlowModel PlayFlowModel { get; }
        /// <summary>
        /// Access to the model that controls the Main Menu.
        /// </summary>
        IMainMenuModel MainMenuModel { get; }
        /// <summary>
        /// Access to the model that controls the Edit Town state.
        /// </summary>
        IEditTownModel EditTownModel { get; }
        /// <summary>
        /// Access to the bin model.
        /// </summary>
        IBinModel BinModel { get; }
        /// <summary>
        /// Access to the options model that controls the UI state of various options in the game.
        /// </summary>
        IOptionsModel OptionsModel { get; }
        /// <summary>
        /// Access to the model that controls the live drag helper.
        /// </summary>
        ILiveDragHelperModel LiveDragHelperModel { get; }
        /// <summary>
        /// Access to the model that controls photography
        /// </summary>
        IPhotographyModel PhotographyModel { get; }
        /// <summary>
        /// Access to the model that controls real estate
        /// </summary>
        IRealEstateModel RealEstateModel { get; }
        /// <summary>
        /// Access to the model that controls passport
        /// </summary>
        IPassportModel PassportModel { get; }
        /// <summary>
        /// Access to the model that controls online gifting
        /// </summary>
        IOnlineGiftingWizardModel OnlineGiftingWizardModel { get; }
        /// <summary>
        /// Access to the model that controls online gifting
        /// </summary>
        IOnlineGiftingModel OnlineGiftingModel { get; }
        /// <summary>
        /// Access to the model that controls the passort wizard
        /// </summary>
        IPassportWizardModel PassportWizard { get; }
        /// <summary>
        /// Access to the model that controls the connected dialog.
        /// </summary>
        IConnectedDialogModel ConnectedDialogModel { get; }
        /// <summary>
        /// Access to the model that controls the challenges tab.
        /// </summary>
        IChallengesTabModel ChallengesTabModel { get; }
        /// <summary>
        /// Access to the Adjust Trait Chip Model.
        /// </summary>
        IAdjustTraitChipModel AdjustTraitChipModel { get; }
        /// <summary>
        /// Access to the smart phone model.
        /// </summary>
        ISmartphoneModel SmartphoneModel { get; }
        /// <summary>
        /// Access to the blog app model.
        /// </summary>
        IBlogAppModel BlogAppModel { get; }
        /// <summary>
        /// Access to the transmorgifier app model.
        /// </summary>
        ITransmorgrifierAppModel TransmorgrifierAppModel { get; }
        /// <summary>
        /// Access to the Sim finder model.
        /// </summary>
        ISimFinderAppModel SimFinderAppModel { get; }
        /// <summary>
        /// Access to the expense dialog model.
        /// </summary>
        IExpenseDialogModel ExpenseDialogModel { get; }
        /// <summary>
        /// Access to the customize baby dna model.
        /// </summary>
        ICustomizeBabyDNAModel CustomizeBabyDNAModel { get; }

        /// <summary>
        /// Returns true if the game is in Live Mode.
        /// </summary>
        bool InLiveMode { get; }
        /// <summary>
        /// Returns true if the game is in the Main Menu state.
        /// </summary>
        bool IsInMainMenuState { get; }
        /// <summary>
        /// Returns true if the game is in Build Mode.
        /// </summary>
        bool InBuildMode { get; }
        /// <summary>
        /// Returns true if the game is in Buy Mode.
        /// </summary>
        bool InBuyMode { get; }
        /// <summary>
        /// Returns true if the game is in Blueprint Mode.
        /// </summary>
        bool InBlueprintMode { get; }
        /// <summary>
        /// Returns true if the game is in CAS.
        /// </summary>
        bool InCasMode { get; }
        /// <summary>
        /// In Edit Town Mode.
        /// </summary>
        bool InEditTownMode { get; }
        /// <summary>
        /// Returns true if the game is switching to a new game state (i.e. while a loading bar state is ongoing).
        /// </summary>
        bool IsGameStatePending { get; }
        /// <summary>
        /// Returns true if the game is in the process of shutting down (i.e. after "Quit to ... " is picked).
        /// </summary>
        bool IsGameStateShuttingDown { get; }
        /// <summary>
        /// Returns true if the game is performing a post-travel function.  Used by the picture album.
        /// </summary>
        bool IsTravelInProgress { get; }
        /// <summary>
        /// Returns true if the game is currently in the middle of updating a newly loaded thumbnail.  IsTravelInProgress may not
        /// be defined when this is called.
        /// </summary>
        bool IsVideoGrabInProgress { get; }
        /// <summary>
        /// In all states.
        /// </summary>
        bool IsQuitting { get; }
        /// <summary>
        /// Suppresses the display of the Pie Menu.
        /// </summary>
        bool SuppressPieMenu { get; set; }
        /// <summary>
        /// Random number geneator for lists
        /// </summary>
        E GetRandomObjectFromList<E>(List<E> list);

        /// <summary>
        /// Get the product version for Stereo favorite songs
        /// </summary>
        ProductVersion GetProductVersionForStereoStation(FavoriteMusicType type);

        /// <summary>
        /// Provides what should be displayed in the relationship text box
        /// </summary>
        string GetRelationshipTextForPhonePickerDialog(IMiniSimDescription actorDesc, IMiniSimDescription otherDesc, LongTermRelationshipTypes currentLTR);

        /// <summary>
        /// Event raised on Game Speed Change. 
        /// Note: Is raised before UI change is commited.
        /// so that old speed is allways prev speed.
        /// </summary>
        event GameSpeedChangedCallback GameSpeedChanged;

        /// <summary>
        /// Event fired every Sim Minute. For long listeners.
        /// </summary>
        event VoidEventHandler SimMinuteChanged;

        /// <summary>
        /// Event fired when the game state is changing.
        /// </summary>
        event GameStateChangingDelegate GameStateChanging;

        /// <summary>
        /// DisableQuit and EnableQuit toggle QuitDisabled.
        /// </summary>
        void DisableQuit();

        void EnableQuit();

        bool QuitDisabled { get; }

        void SendFeaturedItemClickedEvent(IFeaturedStoreItem itemName);

        void SendFeaturedItemViewedEvent(IFeaturedStoreItem itemName);

        void SendSharedHolidayGreetingCardPhotoEvent();

        void SendBlueprintPlacedEvent();

        /// <summary>
        /// Tries to spawn a weather stone.
        /// </summary>
        void TrySpawnWeatherStone();
    }
}
