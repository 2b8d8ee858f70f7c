/*
 * Model behind a move-household dialog with two sides. The isSource flag on most getters and
 * setters chooses the side for name, description, funds, sims, lot name, worth and image. Setters
 * record choices such as the target lot, houseboat size, selling the home, furniture handling and
 * moving away. The dialog then ends with Apply or one of two cancel methods.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IMovingModel
	{
		string GetHouseholdName(bool isSource);

		void SetHouseholdName(bool isSource, string newName);

		string GetHouseholdDescription(bool isSource);

		void SetHouseholdDescription(bool isSource, string newName);

		int GetHouseholdFunds(bool isSource);

		int GetHouseholdBuyingPowerFunds(bool isSource);

		/// <summary>
		/// Each sim description maps to a bool flag for the chosen side.
		/// </summary>
		Dictionary<ISimDescription, bool> GetSims(bool isSource);

		void SetHouseboatSize(Sims3.SimIFace.Enums.HouseboatSize size);

		void SetTargetLot(ulong lotId);

		bool SourceIsActiveHousehold();

		bool TargetIsActiveHousehold();

		bool SourceIsSelectedHousehold();

		string GetLotName(bool isSource);

		int GetLotWorth(bool isSource);

		ThumbnailKey GetLotImage(bool isSource);

		bool AllowCancel();

		bool AllowKickOut();

		bool AlwaysShowActiveButton();

		bool HouseholdIsSource(ulong householdId);

		/// <summary>
		/// Returns a MoveValidity and passes a reason back by ref, so the caller must assign the
		/// string before the call.
		/// </summary>
		MoveValidity IsLotValid(bool isSource, ref string reason);

		void SetSellHome(bool sellIt);

		void SetFurnitureHandling(bool packIt);

		int GetHandlingFundsModifier();

		void SetMoveAway(bool moveOut);

		void SetAutoMoveDestination(bool Automatic);

		void SetTargetActiveHousehold(bool isSource);
		
		ThumbnailKey ActiveHouseholdThumb {
			get;
		}
		
		int TargetHouseholdFunds {
			get;
		}

		void Apply();

		void OnCanceled();

		void OnDialogCancelled();

		bool CanSideBeActive(bool isSource);

		bool IsRoommate(ISimDescription sim);
	}
}
