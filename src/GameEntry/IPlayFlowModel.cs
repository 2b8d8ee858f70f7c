/*
 * Declares the play-flow model: selected and active lots, selected bin content, the maptag filter
 * and wall mode, and calls that start play from an existing lot, a bin household or a travel
 * household. Placing lot contents to start a game runs BeginPlaceLotContents, PlaceLotContents,
 * then EndPlaceStartGame or CancelPlaceStartGame. Houseboat creation keeps its own state, read
 * through CreatedHouseboatSize, CreatedHouseboatLotId and SelectedPortLotId.
 */
using Sims3.UI.Hud;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.GameEntry
{
	public interface IPlayFlowModel
	{
		void Initialize();
		void Shutdown();

		void ForwardTrigger(WindowBase sender, UITriggerEventArgs eventArgs);

		// maptag filter property
		MaptagTypes CurrentMaptagFilter { get; set; }
		void RefreshMaptags();

		// active/selected lots
		ulong SelectedLotId { get; set; }
		ulong ActiveLotId { get; set; }
		ulong SelectedBinContentId { get; set; }

		WallMode WallMode { get; set; }
		void SetWallMode(ulong lotId, WallMode wallMode);

		/// <summary>
		/// Changes the display level by a signed delta; the second overload also takes a lot id.
		/// </summary>
		void ChangeDisplayLevel(int delta);
		void ChangeDisplayLevel(ulong lotId, int delta);
		LotAvailability CheckLotAvailability(IExportBinContents binHousehold);

		void GotoCAS();

		// maps
		void ZoomOnLot(ulong lotId);
		void ExitLotZoom();

		void ShowSims(ulong lotId, bool show);

		UIImage ScreenGrab();

		// start a game
		void PlayExisting(ulong lotId);
		void PlayBinHousehold(IExportBinContents binHousehold, ulong lotId, bool buyFurnished);
		void PlayWithTravelHousehold(ulong lotId);
		ulong GetTravelHouseholdId();
		string GetTravelHouseholdName();
		SimIFace.CAS.CASAgeGenderFlags GetTravelHouseholdGenders();
		int GetTravelHouseholdFunds();
		bool BeginPlaceLotContents(IExportBinContents contentInfo, ulong lotId, out int rotationCount);
		bool PlaceLotContents(ref LotRotationAngle angle, ref LotPosition position, bool bShowProcessingDialog);
		/// <summary>
		/// Returns a PlaceResult, unlike the Begin and Place steps, which return bool.
		/// </summary>
		PlaceResult EndPlaceStartGame();
		void CancelPlaceStartGame();

		// moving
		void LoadMovingWorldSave();

		bool ActivateSimScreenMaskedFunc(ulong householdId);

		// events
		event ModelInitCompleteDelegate OnModelInitComplete;
		event MaptagSelection MaptagSelected;
		event MaptagFocused MaptagFocused;

		ulong GetLotForObject(ulong objectId);
		LotValidity GetLotValidity(ulong lotId);
		/// <summary>
		/// Both prices come back through ref ints, which C# requires the caller to initialize
		/// before the call; the bool is returned separately.
		/// </summary>
		bool GetLotPrice(ulong lotId, ref int unfurnishedPrice, ref int furnishedPrice);
		bool GetUniversityLotRentalPrice(ulong lotId, ref int unfurnishedPrice, ref int furnishedPrice);

		SimIFace.Enums.HouseboatSize CreatedHouseboatSize { get; }
		ulong CreatedHouseboatLotId { get; }
		ulong SelectedPortLotId { get; }
		/// <summary>
		/// Takes the port lot id and the houseboat size.
		/// </summary>
		ulong CreateHouseboatLot(ulong portLotId, SimIFace.Enums.HouseboatSize size);
		void RemoveCreatedHouseboat();
		void ResetCreatedHouseboatState();
	}
}
