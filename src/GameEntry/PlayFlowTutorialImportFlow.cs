/*
 * Tutorial import flow in which the player picks a household from the bin panel. Each bin
 * selection goes through the model's lot availability check. When lots are available, the
 * household becomes the model's selected bin content and fills the household panel. A household
 * with a real ID then moves the flow to HouseholdChosen, which offers Start Tutorial. Any other
 * availability result enters an Error substate whose message depends on that result. Cancel steps
 * back once: from HouseholdChosen or Error to choosing a household, and from choosing to the
 * tutorial menu flow.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	/// <summary>
	/// This is a custom flow chart for the play flows that start with Import after the intro movie
	/// </summary>
	class PlayFlowTutorialImportFlow : PlayFlowController.IFlow
	{
		public void Startup()
		{
			// The filter is set before the state change, which resets the bin panel and shows it.
			PlayFlowBinPanel.Singleton.BinFilter = 1u;

			GotoChooseHouseholdState();
		}

		public void Shutdown()
		{
			// Both panels shown in the choose state are hidden only here.
			PlayFlowBinPanel.Singleton.Show(false);
			PlayFlowHouseholdPanel.Singleton.Show(false);
		}

		public void OnNavigation(PlayFlowController.NavigationType navType)
		{
			if (navType == PlayFlowController.NavigationType.Cancel)
			{
				switch (mCurrSubState)
				{
					case Substate.ChooseHousehold:
						CancelFlow();
						break;

					case Substate.HouseholdChosen:
					case Substate.Error:
						GotoChooseHouseholdState();
						break;
				}
			}
			else if (navType == PlayFlowController.NavigationType.StartTutorial)
			{
				StartTutorial();
			}
			else if(navType == PlayFlowController.NavigationType.EditTown)
			{
				Responder.Instance.OptionsModel.EditTown();
			}
		}

		public void BinSelection(IExportBinContents binItem)
		{
			// A null item is ignored and the substate does not change.
			if (binItem != null)
			{
				// Any result other than LotsAvailable goes to the error state, and the selection
				// is not stored.
				LotAvailability lotAvailability = Model.CheckLotAvailability(binItem);
				if (lotAvailability == LotAvailability.LotsAvailable)
				{
					AssertValidPlayable(binItem);

					// Both the callback handed to the controller and the direct call below go
					// through UpdateHouseholdPanel, which does nothing while IsHouseholdZooping is
					// true.
					PlayFlowController.Singleton.ZoopUpdateHouseholdPanel(binItem, new FunctionWithParam(UpdateHouseholdPanelFunc));

					// continue on with the game
					mChosenHouseholdInfo = binItem;
					Model.SelectedBinContentId = binItem.ContentId;

					UpdateHouseholdPanel(mChosenHouseholdInfo);

					// An item whose HouseholdId is MaxValue is still stored and shown, but the
					// flow keeps its current substate.
					if (binItem.HouseholdId != ulong.MaxValue)
					{
						GotoHouseholdChosenState();
					}
				}
				else
				{
					GotoErrorState(lotAvailability);
				}
			}
		}

		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
		
		}

#region States
		private void GotoChooseHouseholdState()
		{
			// Resets both panels and forgets the chosen household, so returning here from
			// HouseholdChosen or Error discards the earlier pick.
			PlayFlowBinPanel.Singleton.Reset();
			mChosenHouseholdInfo = null;
			PlayFlowHouseholdPanel.Singleton.ResetState();

			PlayFlowHouseholdPanel.Singleton.Show(true);
			PlayFlowBinPanel.Singleton.Show(true);

			// Only Cancel is offered until a household is chosen.
			PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.Cancel);

			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.TutorialImportWelcome);

			mCurrSubState = Substate.ChooseHousehold;
		}

		private void GotoHouseholdChosenState()
		{
			PlayFlowBinPanel.Singleton.Show(true);
			PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.Cancel | PlayFlowInstructions.NavButtons.StartTutorial));
			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.TutorialImportStart);
			mCurrSubState = Substate.HouseholdChosen;
		}

		private void GotoErrorState(LotAvailability lotAvailability)
		{
			// For any value not listed, the previous instruction text stays, but the error nav
			// buttons and substate still apply.
			switch (lotAvailability)
			{
				case LotAvailability.NoLots:
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ErrorNoLots);
					break;
				case LotAvailability.NoneAffordable:
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ErrorNoneAffordable);
					break;
				case LotAvailability.NoneFit:
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ErrorNoneFit);
					break;
			}

			// Edit Town is forwarded to the options model in OnNavigation; Cancel returns to
			// choosing a household.
			PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.EditTown | PlayFlowInstructions.NavButtons.Cancel));
			mCurrSubState = Substate.Error;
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

		private void AssertValidPlayable(IExportBinContents householdInfo)
		{
		}

		private void CancelFlow()
		{
			PlayFlowController.Singleton.ActivateFlow(PlayFlowController.Singleton.TutorialMenuFlow);
		}

		/// <summary>
		/// Adapter for FunctionWithParam's object argument; an argument that is not
		/// IExportBinContents is ignored.
		/// </summary>
		private void UpdateHouseholdPanelFunc(object householdInfoObj)
		{
			IExportBinContents householdInfo = householdInfoObj as IExportBinContents;
			if (householdInfo != null)
				UpdateHouseholdPanel(householdInfo);
		}

		private void UpdateHouseholdPanel(IExportBinContents householdInfo)
		{
			// Skipped when the controller is missing or is zooping the household panel.
			if (householdInfo != null && PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsHouseholdZooping)
			{
				PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(householdInfo.HouseholdId, householdInfo.HouseholdName, householdInfo.HouseholdFunds, householdInfo.HouseholdDifficulty);
				// The lot part of the panel is cleared by passing the MaxValue no-lot ID and a
				// null address.
				PlayFlowHouseholdPanel.Singleton.SetLotInfo(ulong.MaxValue, null, 0);
			}
		}

		private void StartTutorial()
		{
		}
		#endregion

		/// <summary>
		/// Cancel behaves differently in each substate; each Goto method sets this field as its
		/// last step.
		/// </summary>
		private Substate mCurrSubState = Substate.ChooseHousehold;
		private IExportBinContents mChosenHouseholdInfo;

		private enum Substate
		{
			ChooseHousehold,
			HouseholdChosen,
			Error
		}

	}
}
