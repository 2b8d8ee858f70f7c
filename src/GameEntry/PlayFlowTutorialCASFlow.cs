/*
 * Tutorial flow that shows the household panel filled with the household the play-flow model marks
 * as selected in the bin. With a valid household it offers Cancel and Start Tutorial. If there is
 * no selection or the bin lookup fails, it returns at once to the tutorial menu flow. Cancel also
 * returns to the menu, and Edit Town is forwarded to the options model.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.GameEntry
{
	/// <summary>
	/// This is a custom flow chart for play flows that begin with CAS after the intro movie
	/// </summary>
	class PlayFlowTutorialCASFlow : PlayFlowController.IFlow
	{
		public void Startup()
		{
			PlayFlowHouseholdPanel.Singleton.Show(true);

			GotoHouseholdCreatedState();
		}

		public void Shutdown()
		{
			PlayFlowHouseholdPanel.Singleton.Show(false);
		}

		public void OnNavigation(PlayFlowController.NavigationType navType)
		{
			if (navType == PlayFlowController.NavigationType.Cancel)
			{
				switch (mCurrSubState)
				{
					case Substate.HouseholdCreated:
						CancelFlow();
						break;
				}
			}
			else if (navType == PlayFlowController.NavigationType.StartTutorial)
			{
				StartTutorial();
			}
			else if (navType == PlayFlowController.NavigationType.EditTown)
			{
				Responder.Instance.OptionsModel.EditTown();
			}
		}

		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
			
		}

		public void BinSelection(IExportBinContents binItem)
		{

		}

#region States
		private void GotoHouseholdCreatedState()
		{
			// The previous household and panel state are cleared first, so an early cancel leaves
			// nothing stale on screen.
			mHouseholdInfo = null;
			PlayFlowHouseholdPanel.Singleton.ResetState();

			// ulong.MaxValue marks that no bin item is selected; with nothing to show, the flow
			// goes back to the tutorial menu.
			if (Model.SelectedBinContentId == ulong.MaxValue)
			{
				CancelFlow();
				return;
			}

			mHouseholdInfo = BinModel.FindExportBinInfo(Model.SelectedBinContentId);

			if (mHouseholdInfo != null)
			{
				PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(mHouseholdInfo.HouseholdId, mHouseholdInfo.HouseholdName, mHouseholdInfo.HouseholdFunds, mHouseholdInfo.HouseholdDifficulty);
				// The two nav buttons lead back into the Cancel and StartTutorial branches of
				// OnNavigation.
				PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.Cancel | PlayFlowInstructions.NavButtons.StartTutorial));
				PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.TutorialCASStart);
				mCurrSubState = Substate.HouseholdCreated;
				return;
			}

			// Reached when FindExportBinInfo returns null.
			CancelFlow();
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

		private void AssertValidPlayable(IExportBinContents householdInfo)
		{
			PlayFlowImportFlow.AssertValidPlayableHousehold(householdInfo);
		}

		private void CancelFlow()
		{
			// Cancelling here always lands on the tutorial menu flow.
			Controller.ActivateFlow(Controller.TutorialMenuFlow);
		}

		private void StartTutorial()
		{
		}
		#endregion

		/// <summary>
		/// HouseholdCreated is the only substate, so Cancel in OnNavigation always cancels the
		/// flow.
		/// </summary>
		private Substate mCurrSubState = Substate.HouseholdCreated;
		private IExportBinContents mHouseholdInfo;

		private enum Substate
		{
			HouseholdCreated
		}

	}
}
