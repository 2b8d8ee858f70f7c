/*
 * Declares the edit-town model the UI drives: current selection, game, export and in-world bin
 * lists, map camera and maptags, and lot and household actions such as placing, evicting,
 * exporting, changing lot types and houseboat sizes. Placement and rotation of lot contents are
 * each split into a Begin call, one or more Place or Rotate calls, and an End or Cancel call. Lots
 * are addressed by ulong id and bin entries by UIBinInfo.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;


using Sims3.SimIFace.CustomContent;



namespace Sims3.UI.GameEntry
{
	public interface IEditTownModel
	{
		void Initialize();
		void Shutdown();

		void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs);

		/// <summary>
		/// The cancelled flag separates a cancel from a confirmed exit; the bool result is the only
		/// outcome reported back.
		/// </summary>
		bool ExitEditTown(bool cancelled);
		bool TransitionToCAS();
		bool FromGameEntry { get; }
		bool ValidActiveHousehold{ get; }
		bool IsLoading { get; }
		/// <summary>
		/// Write-only: callers can set this flag but can't read it back through the interface.
		/// </summary>
		bool IsSwitchingHouseholds { set; }
		void UpdateRoutingData();

		/// <summary>
		/// Both dictionaries are keyed by CommercialLotSubType, one mapping to a string and the
		/// other to EditTownPlaceTool.ForcedPlaceLotInfo, so a subtype may appear in either, both
		/// or neither.
		/// </summary>
		Dictionary<CommercialLotSubType, string> LotTypesToPromptFromInterface { get; }
		Dictionary<CommercialLotSubType, EditTownPlaceTool.ForcedPlaceLotInfo> LotTypesToForceLocation { get; }
		bool IsPlaceLotsWizardFlow { get; set; }

		void EditOtherWorld(WorldName world);
		List<WorldName> GetAvailableLocations();
		bool IsCurrentWorldActive();
		bool IsValidActiveHouseholdAtHome();
		bool IsNeighborPetAdoption(ulong lotId);
		IMovingModel NewMovingModel(UIBinInfo sourceHousehold);
		void SetDelayDirtyLotThumbnails(bool b);

		// events
		event MaptagSelection MaptagSelected;
		event MaptagFocused MaptagFocused;

		event EventHandler GameBinChanged;
		event EventHandler MapTagsChanged;
		event EditTownItemSelection ItemSelected;

		// Selection Changed
		void SetCurrentSelection(UIBinInfo selected, InfoSource source);
		void SetSilentCurrentSelection(UIBinInfo selected, InfoSource source); // doesn't fire off selected change event.

		UIBinInfo CurrentSelection { get; }

		UIBinInfo FindLotBinInfo(ulong lotId);
		/// <summary>
		/// Looks up a household entry by a lot id, not by a household id.
		/// </summary>
		UIBinInfo FindHouseholdBinInfo(ulong lotId);
		UIBinInfo FindCommunityLotBinInfo(ulong lotId);
		/// <summary>
		/// Takes a content id, the same kind of ulong key IExportBinContents exposes as ContentId.
		/// </summary>
		UIBinInfo FindExportBinInfo(ulong contentId);

		// lists binning
		List<UIBinInfo> GetGameBinInfoList();
		List<UIBinInfo> GetExportBinInfoList();
		List<UIBinInfo> GetInWorldLotBinInfoList();
		List<UIBinInfo> GetInWorldHouseholdBinInfoList();
		List<UIBinInfo> GetInWorldCommunityLotBinInfoList();

		/// <summary>
		/// Takes a household id, unlike the Find methods above, which take lot or content ids.
		/// </summary>
		void RemoveHouseholdFromInWorldBin(ulong householdId);

		// maps
		void ShowMaptags(MaptagTypes filter);
		/// <summary>
		/// Write-only, like IsSwitchingHouseholds.
		/// </summary>
		bool AllowLockedLots { set; }
		void RefreshMaptags();
		void CenterCamera(ulong lotId);
		void LockCameraOnLot(ulong lotId, bool mapView);
		void UnlockCamera();

		/// <summary>
		/// The EvictAction value chooses between SellLotContents (0) and TakeLotContents (1).
		/// </summary>
		void EvictHousehold(UIBinInfo info, EvictAction action);
		void SplitHousehold(UIBinInfo info);
		void CopyLotToClipboard(UIBinInfo info);
		void BulldozeLot(ulong lotId);
		void BuildOnLot(ulong lotId);

		// two part of placement for lot contents
		bool BeginPlaceLotContents(UIBinInfo info, ulong lotId, out int rotationCount);
		/// <summary>
		/// angle and position are passed by ref, so the call can change them and the caller sees
		/// the new values; only this overload takes forceBulldozeSpawners.
		/// </summary>
		bool PlaceLotContents(ref LotRotationAngle angle, ref LotPosition position, bool bShowProgressDialog, bool forceBulldozeSpawners);
		bool PlaceLotContents(ref LotRotationAngle angle, ref LotPosition position, bool bShowProgressDialog);
		/// <summary>
		/// EndPlaceLotContents and CancelPlaceLotContents are the two closing calls for a placement
		/// started with BeginPlaceLotContents.
		/// </summary>
		void EndPlaceLotContents();
		void CancelPlaceLotContents();

		// two part of rotation for lot contents
		bool BeginMoveRotateLotContents(UIBinInfo info, ulong lotId, out int rotationCount);
		/// <summary>
		/// Takes angle and position by ref, like PlaceLotContents.
		/// </summary>
		bool RotateLotContents(ref LotRotationAngle angle, ref LotPosition position);
		void EndMoveRotateLotContents();
		void CancelMoveRotateLotContents();

		// actions
		bool PayForLot(UIBinInfo info, ulong lotId);
		/// <summary>
		/// PlaceAction values combine, e.g. MoveIn | PlaceAndPay gives MoveInAndPay = 3.
		/// </summary>
		PlaceResult PlaceFromGameBin(UIBinInfo info, ulong lotId, PlaceAction action);
		PlaceResult PlaceFromExportBin(UIBinInfo info, ulong lotId, PlaceAction action);
		/// <summary>
		/// Same as the overload above plus showConfirmDialog.
		/// </summary>
		PlaceResult PlaceFromExportBin(UIBinInfo info, ulong lotId, PlaceAction action, bool showConfirmDialog);
		bool ShareFromExportBin(UIBinInfo info, string packageName, string description);
		bool DeleteFromExportBin(UIBinInfo info);
		bool HidePackegeFromExportBin(UIBinInfo info);
		bool UnhideAllExportBinPackages();
		bool IsAnyExportBinPackageHidden();
		bool ExportAndShareInWorldHousehold(UIBinInfo info, bool withLotContents, string shareName, string shareDescription);
		bool IsLotDorm(ulong lotId);
		bool IsAnyLotBaseCamp();
		bool IsAnyLotBaseCampEP1();
		bool IsAnyLotBaseCampFutureEP11();
		bool LotHasRabbitHoles(ulong lotId);
		CommercialLotSubType GetCommercialLotSubType(ulong lotId);
		string CommercialSubTypeLocalizedName(CommercialLotSubType lotType);
		Dictionary<CommercialLotSubType, string> GetCommercialSubTypes(bool bIncludeAutoPlaceable, bool bFilterHouseboatLots);
		Dictionary<ResidentialLotSubType, string> ResidentialSubTypes { get; }
		bool ChangeLotType(ulong lotId, bool deleteInvalidObjects, LotType newType, CommercialLotSubType newCommercialSubType, ResidentialLotSubType newResidentialSubType);
		bool LotIsEmpty(ulong lotId);
		bool LotIsOwned(ulong lotId);
		bool LotIsHomeOfVacationingFamily(ulong lotId);
		void SetLotLocked(ulong lotId, bool locked);
		bool IsLotLocked(ulong lotId);
		bool IsLotOwned(ulong lotId);

		/// <summary>
		/// Each export call here returns a ulong id rather than a bool.
		/// </summary>
		ulong ExportHouseholdFromWorld(UIBinInfo info, bool withLotContents);
		ulong ExportLotFromWorld(UIBinInfo info);
		ulong ExportFromGameBin(UIBinInfo info);
		bool DeleteFromGameBin(UIBinInfo info);

		bool CanModifyHousehold(UIBinInfo info);
		int GetLotUnfurnishedPrice(ulong lotId);
		ulong GetLotForObject(ulong objectId);
		LotValidity GetLotValidity(ulong lotId);
		/// <summary>
		/// Takes the content id and the destination lot id.
		/// </summary>
		int CountRotationsForPlacement(ulong contentId, ulong lotId);
		bool LotContentsWillFit(UIBinInfo info, ulong destinationLot);
		bool IsActiveInfo(UIBinInfo info);
		bool IsDescendantInfo(UIBinInfo info);
		void SetHouseholdDescription(UIBinInfo info, string name, string bio);

		void SetHouseholdLotDescription(UIBinInfo info, string name, string desc, string lotName, string lotDesc);

		void SetLotDescription(UIBinInfo info, string lotName, string lotDesc);
		void SelectNeighborhoodPloppableProduct(uint toolID, Sims3.SimIFace.BuildBuy.BuildBuyProduct product);
		bool HouseholdHasTransformedSims(UIBinInfo info);
		HouseboatSize GetHouseboatSizeOnPort(ulong lotId);
		/// <summary>
		/// Returns a ulong, unlike the other houseboat methods, which return void, bool or a size.
		/// </summary>
		ulong ChangeHouseboatSizeOnPort(ulong lotId, HouseboatSize size);
		void DestroyHouseboatLot(ulong lotId);
		bool IsPortObstructed(ulong lotId);
		bool IsPortOccupied(ulong lotId);
		bool HasGangwayObject(ulong lotId);
	}
}
