/*
 * Declares the interface that UI panels use to read and change the sim being edited, along with
 * its household, outfits and appearance. Properties and Get methods return current values. Request
 * methods ask for changes, and the events declared in several groups report changes back to
 * subscribers. Many setters carry a finalize or forceNewOp flag beside the value, and separate
 * RequestFinalize methods exist, so one edit can be sent as several calls and then closed by a
 * finalizing call. Undo and redo are requested through the same interface, and their outcome
 * arrives through the UndoSelected, RedoSelected and OnUndoRedoStackChanged events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;
using Sims3.UI.Controller;

namespace Sims3.UI.CAS
{
    public interface ICASModel
    {
        // Ui callbacks
        event ShowUIDelegate ShowUI;
        /// <summary>
        /// ClosingDown sits beside ShowUI, so a panel can react to both ends of the UI's life. With
        /// standard events, each subscribed handler keeps its target object reachable for as long
        /// as the model lives, so panels that subscribe here should unsubscribe when they are torn
        /// down.
        /// </summary>
        event ClosingDownDelegate ClosingDown;
        event FacialBlendComponentsUpdateDelegate FacialBlendComponentsUpdate;
        event TraitsUpdatedDelegate TraitsUpdated;
        event FavoritesUpdatedDelegate FavoritesUpdated;
        event SignUpdatedDelegate SignUpdated;
        event ValidateTraitsOnAgeChangeDelegate TraitsValidatedOnAgeChange;
        event VoiceUpdatedDelegate VoiceUpdated;
        event OccultTypeChosenDelegate OccultTypeSelected;
        /// <summary>
        /// Exposed as a method returning bool, and this interface declares no event for when it
        /// changes. A caller that waits for processing to end has to check it again itself.
        /// </summary>
        bool IsProcessing();
        void SetUIInitialized(bool initialized);
        /// <summary>
        /// Takes two named poses, a base pose and a close-up pose, plus zoom and zoomDelta;
        /// ZoomLevel below reads a zoom value back. bUseSitPosture matches the flag UpdateSimOffset
        /// takes, so a sit camera and a sit offset can be requested with the same value.
        /// </summary>
        void RequestLerpCamera(string basePose, string closeUpPose, float zoom, float zoomDelta, CASCameraLerp lerp, bool bUseSitPosture);
        float ZoomLevel { get; }
        bool OrientSimToward(float newAngle);
        void UpdateSimOffset(bool bSitPosture);
        /// <summary>
        /// A read-only progress flag with no completion event in this interface. Code that must
        /// wait for the offset change started by UpdateSimOffset checks this flag repeatedly.
        /// </summary>
        bool SimOffsetLerpInProgress { get; }
        /// <summary>
        /// Splits one pick value into a body type and a part region through two ref ints. As with
        /// any ref argument, both variables must be assigned before the call, and the method's
        /// writes replace them. GetPickDataFromBodyTypeAndRegion goes the other way and returns the
        /// two ints as one uint.
        /// </summary>
        void GetBodyTypeAndRegionFromPickData(int casId, ref int bodyType, ref int partRegion);
        uint GetPickDataFromBodyTypeAndRegion(int bodyType, int partRegion);
        /// <summary>
        /// Pairs with DetachWindowFromSim, which takes only the window. The same WindowBase
        /// instance is therefore what identifies the attachment when it is undone.
        /// </summary>
        void AttachWindowToSimRelativePosition(WindowBase win, float horizontalOffset, float height);
        void DetachWindowFromSim(WindowBase win);

        // Ui properties
        CASMode CASMode { get; }
        /// <summary>
        /// Both preview creators take a description and return an ObjectGuid rather than the object
        /// itself, so callers keep the guid to refer to the created preview later.
        /// </summary>
        ObjectGuid CreateGeneticsPreviewSim(ISimDescription simDesc);
        ObjectGuid CreateGeneticsOffspringPreviewSim(ISimDescription simDesc);
        /// <summary>
        /// Builds a child description from dad and mom. The random source is a System.Random passed
        /// in by the caller, so the caller controls its seed. interactive, updateGenealogy and
        /// setName are independent switches passed through to the implementation, and averageMood
        /// is a plain float.
        /// </summary>
        ISimDescription MakeDescendant(ISimDescription dad, ISimDescription mom, CASAgeGenderFlags age, CASAgeGenderFlags gender, float averageMood, System.Random pregoRandom, bool interactive, bool updateGenealogy, bool setName);
        ISimDescription CurrentSimDescription { get; }
        bool IsEditingUniform { get; }
        bool IsEditingMannequin { get; }
        /// <summary>
        /// Returns a List typed by the nested CASController.BreedOutfit for the species flags
        /// passed in.
        /// </summary>
        List<CASController.BreedOutfit> GetPetBreeds(CASAgeGenderFlags species);
        string FirstName { get; set; }
        string LastName { get; set; }
        void RandomizeName();
        string GetLocalizedFullName(string firstName, string lastName);
        string HouseholdName { get; set; }
        /// <summary>
        /// Takes no argument, so it can only judge model state such as HouseholdName above.
        /// HasValidName, by contrast, works on any description passed to it.
        /// </summary>
        bool IsValidHouseholdName();
        bool HasValidName(ISimDescription desc);

        string Bio { get; set; }
        Zodiac Zodiac { get; set; }

        // Favorites properties
        IRecipe GetRecipe(FavoriteFoodType food);
        /// <summary>
        /// Sim-level counterpart to IRecipe.IsVegetarian and HasVegetarianAlternative. A food
        /// picker can combine the two when choosing between a recipe's GenericName and
        /// GenericVegetarianName.
        /// </summary>
        bool IsVegetarian();
        bool IsMusicTypeInstalled(FavoriteMusicType music);
        bool IsUnicorn();
        FavoriteMusicType FavoriteMusicType { get; set; }
        FavoriteFoodType FavoriteFoodType { get; set; }
        Color FavoriteColor { get; set; }
        CASAgeGenderFlags Gender { get; set; }
        CASAgeGenderFlags Age { get; set; }
        CASAgeGenderFlags Species { get; set; }
        VoiceVariationType VoiceVariation { get; set; }
        float VoicePitchModifier { get; set; }
        ResKeyTable SimDescriptions { get; }

        /// <summary>
        /// Takes a key and a ref content category. Because the category is passed by ref, it must
        /// be assigned before the call and may be overwritten by it, so callers read it afterwards
        /// rather than relying on the value they passed in.
        /// </summary>
        ISimDescription GetSimDescription(ResourceKey key, ref ResourceKeyContentCategory category);
        OccultTypes GetOccultTypeFromKey(ResourceKey key);
        SimOutfit GetSimOutfitFromSimDescriptionKey(ResourceKey key, OutfitCategories outfitCategory);
        SimOutfit GetSimOutfitFromTitle(string title);
        /// <summary>
        /// ExportSim and DeleteSimFromContent report their outcome through a bool return, which
        /// callers should check.
        /// </summary>
        bool ExportSim(string name, string description);
        bool DeleteSimFromContent(ResourceKey key);
        void RequestSaveSim();
        void RequestReplaceSim(int index);
        bool CurrentSimHasRacingOutfit();
        bool CurrentSimHasJumpingOutfit();
        List<ITraitEntryInfo> GetDictionaryTraits();
        List<ITraitEntryInfo> GetTraitsOfSets(ITraitEntryInfo[] sets);
        List<ITraitEntryInfo> GetCurrentTraits();
        /// <summary>
        /// AddTrait and RemoveTrait change one trait by guid. RequestSetTraits sends a whole list
        /// of guids, and one overload adds a flag for the trait animation that PlayTraitAnimation
        /// can also trigger on its own.
        /// </summary>
        void AddTrait(ulong traitGuid);
        void RemoveTrait(ulong traitGuid);
        void RequestSetTraits(List<ulong> traits);
        void RequestSetTraits(List<ulong> traits, bool playTraitAnimation);
        void RequestSetFavoriteFood(FavoriteFoodType favoriteFood);
        void RequestSetFavoriteMusic(FavoriteMusicType favoriteMusic);
        void RequestSetFavoriteColor(Color favoriteColor);
        void RequestSetSign(Zodiac zodiac);
        void RequestRandomFavorites(FavoriteFoodType food, FavoriteMusicType music, Color color);
        void RequestSetVoiceVariation(VoiceVariationType voice);
        void RequestSetPitch(float value);
        void RandomizeTraits();
        /// <summary>
        /// MaxTraits has no age parameter, while GetMaxTraitsFor answers for any age flags. A
        /// caller can therefore check a trait list against an age before requesting that age.
        /// </summary>
        int MaxTraits { get; }
        int GetMaxTraitsFor(CASAgeGenderFlags age);
        void PlayTraitAnimation(ulong traitGuid);
        void TriggerAdvancedModeAnimation();
        List<PersonaInfo> GetAvailablePersonas(CASAgeGenderFlags age);
        List<IInitialMajorWish> GetLifetimeWishes();
        List<IInitialMajorWish> GetAllLifetimeWishes();
        IInitialMajorWish GetLifetimeWish(uint nodeId);

        /// <summary>
        /// Stored as a uint, the same type GetLifetimeWish takes as nodeId, so the stored value can
        /// be passed straight to it to fetch the wish.
        /// </summary>
        uint LifetimeWish { get; set; }

        // Hair Color interface
        Color GetHairColor(BodyTypes bodyType, int index);
        /// <summary>
        /// Of the three hair-colour links, only BeardUsesHairColor has a setter. In this interface,
        /// EyebrowsUseHairColor and BodyHairUseHairColor can be changed only through their Request
        /// methods.
        /// </summary>
        bool BeardUsesHairColor { get; set; }
        bool EyebrowsUseHairColor { get; }
        bool BodyHairUseHairColor { get; }
        void RequestBeardUsesHairColor(bool value);
        void RequestEyebrowsUseHairColor(bool value);
        void RequestBodyHairUseHairColor(bool value);
        void RequestSetAllHairColor(BodyTypes bodyType, List<Color> colors, bool includeEyeBrow, Color eyeBrowColor, bool finalize);
        void RequestSetHairColor(BodyTypes bodyType, int index, Color color, bool finalize);

        // FacialBlend Controller Interface
        void InitializeEyeColor();
        /// <summary>
        /// Returns one blend's amount. The single and dual Request methods set one or two blends,
        /// and RequestFinalizeBlendChanges takes two blends, so an edit made on a pair can be
        /// closed on that same pair.
        /// </summary>
        float GetBlendAmount(BaseBlend blend);
        void RequestSetBlendAmount(BaseBlend blend, float amount);
        void RequestSetDualBlendAmount(BaseBlend blend1, BaseBlend blend2, float amount1, float amount2);
        void RequestFinalizeBlendChanges(BaseBlend blend1, BaseBlend blend2);
        /// <summary>
        /// Returns an untyped ArrayList for one preset region and species. The signature fixes no
        /// element type, so callers cast each entry.
        /// </summary>
        ArrayList GetPresetBlendsForRegion(FacialBlend.PresetFacialRegions region, CASAgeGenderFlags species);
        ResourceKey MakeFacialBlendKey(string name);
        ResourceKey MakeCompoundBlendKey(string name);
        void ExtractOutfitHairColor();
        void SaveBlendPreset(string packageName);

        void SavePartPreset(CASPart part, string presetName);

        float GetMorphFit();
        float GetMorphFat();
        float GetMorphThin();
        void RequestMorphFit(float value, bool forceNewOp);
        void RequestMorphThin(float value, bool forceNewOp);
        void RequestMorphFat(float value, bool forceNewOp);
        /// <summary>
        /// Fit, fat and thin are read separately, while this method sends thin and fat together in
        /// one call. Each morph setter carries its own forceNewOp flag.
        /// </summary>
        void RequestMorphThinFat(float thin, float fat, bool forceNewOp);

        float GetNumCurls();
        float GetCurlSize();
        ResourceKey GetFurMap();
        void RequestSetNumCurls(float numCurls, bool finalize);
        void RequestSetFurMap(ResourceKey furMap, bool finalize);
        void RequestSetCurlSize(float size, bool finalize);
        List<FacialBlend> GetFurBlends();
        /// <summary>
        /// Sets many blend amounts in one call from a dictionary keyed by FacialBlend, so each
        /// blend can appear at most once per request.
        /// </summary>
        void RequestSetBlendAmounts(Dictionary<FacialBlend, float> blends, bool finalize);

        // Tone Interface
        float GetSkinTone();
        /// <summary>
        /// The skin tone is set as a float with forceNewOp. GetSkinToneRamp, GetSkinToneKey and
        /// ExecuteSetSkinTone work with ResourceKey values, so the tone has both a numeric form and
        /// a keyed form.
        /// </summary>
        void RequestSkinTone(float value, bool forceNewOp);
        ResourceKey GetSkinToneRamp();
        ResourceKey GetSkinToneKey();
        List<ResourceKey> GetSkinToneRamps();

        // Worn Normal Map Strength Interface
        float[] SecondaryNormalMapWeights { get; }
        void RequestSecondaryNormalMapWeight(uint index, float value, bool appendToFacialBlend);
        ArrayList GetSkinTonePresets();
        /// <summary>
        /// The plain and Force variants take the same SkinTonePreset. Choosing between them is the
        /// caller's only control over how the preset is applied.
        /// </summary>
        void RequestSetSkinTonePreset(SkinTonePreset preset);
        void RequestForceSetSkinTonePreset(SkinTonePreset preset);

        // Hair Color
        List<object> GetHairColorPresets();
        void RequestSetHairColorPreset(BodyTypes bodyType, ResourceKey hairPresetKey);
        /// <summary>
        /// Returns an int position. GetHairColorPresets returns a List of object, so callers cast
        /// the entries there.
        /// </summary>
        int FindCurrentHairColorPresetIndex(BodyTypes bodyType, bool filterUserOnly);

        // Pelts
        void RequestPeltHueShift(Vector3 targetHSV, CASPart basePart, List<CASPart> partsToShift, bool finalize);

        List<ResourceKey> GetMakeupColorPresets();
        void CreateHousehold();

        ThumbnailKey GetHouseholdThumbnailKey();
        bool HiddenInCAS { get; set; }

        bool ActiveWardrobeContains(CASPart part);

        // Wardrobe
        OutfitCategories OutfitCategory { get; set; }
        /// <summary>
        /// OutfitCategory and OutfitIndex together pick one outfit, and separate change events are
        /// declared for each of them below.
        /// </summary>
        int OutfitIndex { get; set; }

        // Save
        void RequestSaveHousehold();
        int NumSimsInHousehold { get; }
        int NumInHousehold { get; }
        int NumPetsInHousehold { get; }
        /// <summary>
        /// HighlightMode, HighlightIndex and SelectionIndex are independent settable values, so
        /// highlight and selection can point at different entries.
        /// </summary>
        CASHighlightModes HighlightMode { get; set; }
        uint HighlightIndex { get; set; }
        uint SelectionIndex { get; set; }
        void FixSims(OutfitSources outfitSources, SimFixes simFixes);
        void SaveSimFacesData(List<BlendUnit> blendUnits, int tryCount, string dataDirName);
        void ReportBrokenOutfits(OutfitSources outfitSources);
        /// <summary>
        /// Both propagate flags are plain settable bools with no Request method, unlike the
        /// hair-colour links above.
        /// </summary>
        bool PropagateHairStyles { get; set; }

        bool PropagateMakeUpStyles { get; set; }
        void LinkMaterials(BodyTypes bodyType, int flag);

        // Ui controlling events
        event SimOutfitCategoryChanged OnSimOutfitCategoryChanged;
        event SimOutfitIndexChanged OnSimOutfitIndexChanged;
        event SimOutfitRemoved OnSimOutfitRemoved;
        event PresetAppliedToPart OnPresetAppliedToPart;
        event FacialBlendApplied OnFacialBlendApplied;
        event CASPartAdded OnCASPartAdded;
        event CASPartRemoved OnCASPartRemoved;
        event SimAgeGenderChanged OnSimAgeGenderChanged;
        event SimSpeciesChanged OnSimSpeciesChanged;
        event SimAddedToHouseholdDelegate OnSimAddedToHousehold;
        event SimPreviewChangeDelegate OnSimPreviewChange;
        event SimReplacedDelegate OnSimReplaced;
        event SimDeletedDelegate OnSimDeleted;
        event SimLoadedDelegate OnSimLoaded;
        event SimSavedDelegate OnSimSaved;
        event SimUpdatedDelegate OnSimUpdated;
        event OutfitSavedDelegate OnOutfitSavedDeleted;
        event SimRandomizedDelegate OnSimRandomized;
        /// <summary>
        /// Reuses SimRandomizedDelegate, so one handler method can serve both whole-sim and face
        /// randomisation.
        /// </summary>
        event SimRandomizedDelegate OnSimFaceRandomized;
        event HouseholdSavedDelegate OnHouseholdSaved;
        event UpdateThumbnailsDelegate OnUpdateThumbnails;
        event DynamicUpdateCurrentSimThumbnailDelegate OnDynamicUpdateCurrentSimThumbnail;
        event CASErrorDelegate OnCASError;
        event NewCASContentInstalled OnCASContentAdded;
        event SimPreviewLoadFinished OnSimPreviewLoadFinished;
        event HairPresetAppliedDelegate OnHairPresetApplied;
        event SetHairColorDelegate OnSetHairColor;

        // All these requests to controller can be inplemented by ui by listening to updates
        void RequestCreateNewSim();
        /// <summary>
        /// Takes one CASAgeGenderFlags value that carries age, gender and species together, whereas
        /// RequestCreateNewSim takes no argument.
        /// </summary>
        void RequestCreateNewPet(CASAgeGenderFlags ageGenderSpecies);
        void RequestCloneSim(int index);
        void RequestAddSimToHousehold(bool clearNameAndTraits);
        void RequestUpdateCurrentSim(bool bAllCategories);
        void RequestSaveSimToWorld();
        /// <summary>
        /// Three RequestLoadSim overloads exist: one by resource key, one by description with
        /// inHousehold, and one that adds isRobotRestore.
        /// </summary>
        void RequestLoadSim(ResourceKey key);
        void RequestLoadSim(ISimDescription simDesc, bool inHousehold);
        void RequestLoadSim(ISimDescription simDesc, bool inHousehold, bool isRobotRestore);
        void RequestRandomizeSim();
        void RequestRandomizeRobot();
        void RequestRandomizeFace();
        void RequestRandomizePet();
        void RequestRandomizePetShape();
        void RequestRandomizePetCoat();
        void RequestRandomizeName();
        /// <summary>
        /// RequestSetPreviewSim and RequestSetPreviewSimNoSave take the same index, and
        /// PreviewSimIndex reads the current index back.
        /// </summary>
        void RequestSetPreviewSim(int index);
        void RequestSetPreviewSimNoSave(int index);
        void RequestDeleteSimFromHousehold(int index);
        void RequestSaveUniform(string title, ulong components);
        void RequestSaveUserUniform(ulong components);
        void RequestDeleteUserUniform(ResourceKey key);
        void RequestSpeciesAndBreed(CASAgeGenderFlags newSpecies, SimOutfit newOutfit);
        void RequestSetBreed(SimOutfit newOutfit);
        void RequestSetOutfit(SimOutfit newOutfit);
        void RequestStateOutfit(OutfitCategories category, int index, SimOutfit newOutfit);
        /// <summary>
        /// Takes an undoable flag, while RemoveOutfit below instead takes newOutfitIndex. The two
        /// are separate entry points with different arguments.
        /// </summary>
        void RequestRemoveOutfit(OutfitCategories category, int index, bool undoable);
        void RequestAddSelectOutfit(OutfitCategories category);
        void RequestSetCoat(SimOutfit newOutfit, bool colorationOnly);
        void DumpCASData();
        void RequestExportSupernaturalData(int simSpreadsheetID);
        int PreviewSimIndex { get; }
        SimOutfit GetLastBuiltOutfit();
        SimOutfit GetCurrentOutfit();
        SimOutfit GetCurrentCachedOutfit(string instanceName);
        ArrayList GetOutfits(OutfitCategories category);
        void AddOutfit(OutfitCategories category);
        void RemoveOutfit(OutfitCategories category, int index, int newOutfitIndex);
        void DumpHousehold();
        List<ISimDescription> GetSimsInHousehold();
        bool SetHouseholdStartingFunds();
        void ResetPreviewSim();
        void RequestUndo();
        void RequestRedo();
        void RequestClearRedoOperations();
        void RequestClearStack();
        /// <summary>
        /// The Set and Clear undo-block calls come as a pair, and callers should balance them.
        /// </summary>
        void RequestSetUndoBlock();
        void RequestClearUndoBlock();
        void RequestClearChangeReport();
        event UndoRedoSelected UndoSelected;
        event UndoRedoSelected RedoSelected;
        event UndoRedoStackChangedDelegate OnUndoRedoStackChanged;

        void Done();
        void Quit();
        /// <summary>
        /// GetDesignPreset returns the preset as a string, and GetDesignPresetEntry returns it as a
        /// name mapped to Complate dictionaries. RequestCommitPresetToPart has overloads for each
        /// form, both with and without finalize.
        /// </summary>
        string GetDesignPreset(CASPart part);
        KeyValuePair<string, Dictionary<string, Complate>> GetDesignPresetEntry(CASPart part);
        /// <summary>
        /// randomizeDesign is optional and defaults to false, so RequestAddCASPart(part) adds the
        /// part without randomising. Because the other overload takes a string, a call that passes
        /// a bool literal binds to this overload.
        /// </summary>
        void RequestAddCASPart(CASPart part, bool randomizeDesign = false);
        void RequestAddCASPart(CASPart part, string preset);
        void RequestAddCASPartAndApplyBlend(CASPart part, BaseBlend blend, float blendAmount);
        void RequestRemoveCASPart(CASPart part);
        void RequestRemoveCASParts(CASPart[] parts);
        void RequestCommitPresetToPart(CASPart part, string preset);
        void RequestCommitPresetToPart(CASPart part, string preset, bool finalize);
        void RequestCommitPresetToPart(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> presetEntry);
        void RequestCommitPresetToPart(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> presetEntry, bool finalize);
        void RequestAddPeltLayer(CASPart part, string preset);
        void RequestMovePeltLayer(CASPart part, CASPart newLocationPart);
        void RequestChangePeltLayerPart(CASPart newPart, CASPart oldPart, string preset);
        /// <summary>
        /// Pelt layer edits take the edited part plus a list of linked parts, and they carry a
        /// finalize flag. The translation-scale call takes both the new and the old centre point.
        /// </summary>
        void RequestSetPeltLayersOpacity(CASPart part, List<CASPart> mLinkedParts, float newOpacity, bool finalize);
        void RequestSetPeltLayersRotation(CASPart part, List<CASPart> mLinkedParts, Vector2 centerPoint, float newRotation, bool finalize);
        void RequestSetPeltLayersTranslationScale(CASPart part, List<CASPart> mLinkedParts, float scaleScaleX, float scaleScaleY, Vector2 newCenterPoint, Vector2 oldCenterPoint, bool finalize);
        void RequestFinalizeCommitPresetToPart();
        void RequestAddPartAndCommitPreset(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> presetEntry);
        void RequestFinalizePeltHueShift();
        ArrayList PartDataGetPresets(CASPart part);
        void RequestRandomDesign(CASPart part);

        // Batuu
        List<CASPart> GetWornParts(BodyTypes bodyType);
        /// <summary>
        /// There are two GetVisibleCASParts overloads, and the one taking uint categories adds a
        /// filter. These return ArrayList, so entries need casting, whereas GetWornParts returns a
        /// typed List of CASPart.
        /// </summary>
        ArrayList GetVisibleCASParts(BodyTypes bodyType);
        ArrayList GetUnicornCASParts(BodyTypes bodyType, bool isChild);
        ArrayList GetVisibleCASParts(BodyTypes bodyType, uint categories);
        void RegisterPatternKeys(CASPart part, Complate topComplate);

        /// <summary>
        /// uniformComponents is a ulong, like the components argument of RequestSaveUniform and
        /// RequestSaveUserUniform, so the same value can be passed to all three.
        /// </summary>
        bool ShareOutfit(string packageName, string description, ulong uniformComponents);
        void EditCASPart();
        void SimsVisible(bool value);
        bool EditingExistingSim();

        void LTRForceChangeState(ISimDescription simDesc1, ISimDescription simDesc2, LongTermRelationshipTypes relation);
        void LTRSetDefaultLiking(ISimDescription simDesc1, ISimDescription simDesc2);

        /// <summary>
        /// Read-only; in this interface it can be changed only through RequestSetOccultType.
        /// SetVisualOverride takes the same OccultTypes type.
        /// </summary>
        OccultTypes CurrentOccultType { get; }
        void RequestSetOccultType(OccultTypes newType);
        List<string> GetDeathTypeNames();
        List<string> GetFairyWingNames();
        void SetVisualOverride(OccultTypes type);
        string GhostDeathTypeString { get; set; }
        int GhostDeathTypeIndex { get; }

        /// <summary>
        /// SetupEditWerewolfMode and ExitEditWerewolfMode form an enter and exit pair around
        /// werewolf editing.
        /// </summary>
        void SetupEditWerewolfMode();
        void ExitEditWerewolfMode();
        void UpdateWerewolfOutfit();
        void RequestReapplyOfWerewolfTransformedOutfit();

        /// <summary>
        /// Wing type and colour can each be set through a property, through SetFairyWingType or
        /// SetFairyWingColor, or through the RequestSetFairyWings overloads. The colour overload of
        /// RequestSetFairyWings takes both the new and the old colour.
        /// </summary>
        WingTypes CurrentWingType { get; set; }
        void SetFairyWingType(WingTypes newType);
        void SetFairyWingColor(Vector3 newColor, float perceivedLuminance);
        Vector3 CurrentWingColor { get; set; }
        void UpdateVisualsToCurrent();
        void ExecuteSetSkinTone(ResourceKey key);
        bool CurrentlyEditingTransformedWerewolf();
        void RequestSetFairyWings(WingTypes newType, Vector3 newColor);
        void RequestSetFairyWings(Vector3 newColor, Vector3 oldColor);
        void RequestSetFairyWings(WingTypes newType);

        SimOutfit GetOutfitByIndex(int index);

        bool Active { get; }

        CASAgeGenderFlags GetFlagsByIndex(int index);

        void RequestSetOriginalRobot();
        void RequestRestoreOriginalRobot();

        /// <summary>
        /// The Start and Stop calls form a pair with no arguments, so each start needs a matching
        /// stop.
        /// </summary>
        void StartTalkingRobotFaceVFX();
        void StopTalkingRobotFaceVFX();

        string GetRobotHoverVFX(CASPart part);
    }
}
