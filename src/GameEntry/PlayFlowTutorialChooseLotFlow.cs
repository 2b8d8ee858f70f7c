/*
 * Tutorial flow in which the player picks a lot on the map. Startup shows the household panel with
 * its state cleared. Clicking a maptag for a real lot stores it as the model's selected lot, loads
 * its bin info into the panel, and enters LotChosen with Cancel and Resume Tutorial buttons and a
 * set of maptags shown. Cancel from LotChosen clears the panel again, and Shutdown hides the panel
 * and every maptag.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	/// <summary>
	/// This is a custom flow chart for play flows that beging with Choose Lot after the intro movie
	/// Only used in tutorial choose lot which takes a lot of asumptions to simplify the giant overkill flows
	/// </summary>
	class PlayFlowTutorialChooseLotFlow : PlayFlowController.IFlow
	{
		public void Startup()
		{
			PlayFlowHouseholdPanel.Singleton.Show(true);

			GotoChooseHouseState();
		}

		public void Shutdown()
		{
			PlayFlowHouseholdPanel.Singleton.Show(false);

			// The maptags turned on in LotChosen are hidden here, so the next flow starts with
			// none.
			PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);
		}

		public void OnNavigation(PlayFlowController.NavigationType navType)
		{
			if (navType == PlayFlowController.NavigationType.Cancel)
			{
				// Cancel before any lot is chosen does nothing.
				if (mCurrSubState == Substate.LotChosen)
					GotoChooseHouseState();
			}
			else if (navType == PlayFlowController.NavigationType.ResumeTutorial)
			{
				ResumeTutorial();
			}
			else if (navType == PlayFlowController.NavigationType.EditTown)
			{
				Responder.Instance.OptionsModel.EditTown();
			}
		}

		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
			// ulong.MaxValue stands for a click that hit no lot, which is ignored.
			if (lotId != ulong.MaxValue)
			{
				// continue on with the game
				Audio.StartSound("ui_tertiary_button");
				// The model's selected lot is set before the lookup, even when GetLotInfo then
				// returns nothing usable.
				Model.SelectedLotId = lotId;
				GotoLotChosenState(lotId);
			}
		}

		public void BinSelection(IExportBinContents binItem)
		{
			
		}

#region States
		private void GotoChooseHouseState()
		{
			PlayFlowHouseholdPanel.Singleton.ResetState();
		}

		private void GotoLotChosenState(ulong lotId)
		{
			UIBinInfo lotInfo = BinModel.GetLotInfo(lotId);
			// A null result, or an info that carries the MaxValue no-lot ID, leaves both the state
			// and the UI unchanged.
			if(lotInfo != null && lotInfo.LotId != ulong.MaxValue)
			{
				mLotInfo = lotInfo;
				PlayFlowHouseholdPanel.Singleton.SetLotInfo(lotInfo.LotId, lotInfo.LotAddress, 0);

				PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.TutorialImportStart);
				PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.Cancel | PlayFlowInstructions.NavButtons.ResumeTutorial));

				// Maptags for the active household, empty lots and empty houses are combined into
				// one flag set.
				MaptagTypes maptags = MaptagTypes.ActiveHousehold | MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse;
				PlayFlowController.Singleton.ShowMaptags(maptags);

				mCurrSubState = Substate.LotChosen;
			}
		}
#endregion

		#region Utilities

		private IPlayFlowModel Model
		{
			get
			{
				return Responder.Instance.PlayFlowModel;
			}
		}

		private IBinModel BinModel
		{
			get
			{ 
				return Responder.Instance.BinModel;
			}
		}

		private PlayFlowController Controller
		{
			get
			{
				return PlayFlowController.Singleton;
			}
		}

		private void AssertValidPlayable(UIBinInfo householdInfo, UIBinInfo lotInfo)
		{
			PlayFlowImportFlow.AssertValidPlayableLot(lotInfo);
		}

		private void ResumeTutorial()
		{
		}
		#endregion

		/// <summary>
		/// Starts in ChooseHouse, so a Cancel before any maptag click has no effect.
		/// </summary>
		private Substate mCurrSubState = Substate.ChooseHouse;
		private UIBinInfo mLotInfo;

		private enum Substate
		{
			ChooseHouse,
			LotChosen,
		}

	}
}
