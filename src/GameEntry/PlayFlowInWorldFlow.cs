/*
 * Runs the play-flow stage for playing a household that already lives in the world. In
 * WelcomeState only available household lots are tagged; a click selects one and opens its info
 * panel. HouseholdSelectApproved, given an approved lot or null, zooms the household and lot
 * images into the household panel and moves to ChosenState, where Play starts that lot's
 * household. The model's SelectedLotId holds the clicked lot and ActiveLotId the approved one, and
 * the map tags are drawn from both.
 */
using System.Xml.Serialization;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.UI.Controller;
using Sims3.UI.CAS;

namespace Sims3.UI.GameEntry
{
	internal class PlayFlowInWorldFlow : PlayFlowController.IFlow
	{
		private enum Substate
		{
			WelcomeState,
			ChosenState
		}

		private PlayFlowInWorldFlow.Substate mCurrSubState;

		private UIBinInfo mChosenLotInfo;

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

		/// <summary>
		/// Clears SelectedBinContentId before entering WelcomeState.
		/// </summary>
		public void Startup()
		{
			this.Model.SelectedBinContentId = 18446744073709551615uL;
			PlayFlowHouseholdPanel.Singleton.Show(true);
			this.GotoWelcomeState();
		}

		public void Shutdown()
		{
			PlayFlowHouseholdPanel.Singleton.Show(false);
			PlayFlowInfoPanel.Singleton.Reset();
			PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);
		}

		/// <summary>
		/// Play disables the nav buttons and queues PlayGame. Cancel in ChosenState returns to
		/// WelcomeState, and in WelcomeState it leaves to the main menu flow.
		/// </summary>
		public void OnNavigation(PlayFlowController.NavigationType navType)
		{
			switch (navType)
			{
				case PlayFlowController.NavigationType.Play:
					PlayFlowInstructions.Singleton.EnableNavButtons(false);
					Simulator.AddObject(new OneShotFunctionTask(new Function(this.PlayGame), true));
					break;
				case PlayFlowController.NavigationType.EditTown:
					Responder.Instance.OptionsModel.EditTown();
					break;
				case PlayFlowController.NavigationType.Cancel:
					switch (this.mCurrSubState)
					{
						case PlayFlowInWorldFlow.Substate.WelcomeState:
							this.CancelFlow();
							break;
						case PlayFlowInWorldFlow.Substate.ChosenState:
							this.GotoWelcomeState();
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Ignores the unset id and the already active lot. Any other click selects the lot and
		/// opens its info panel with the first argument true.
		/// </summary>
		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
			if (lotId != 18446744073709551615uL && lotId != this.Model.ActiveLotId)
			{
				Audio.StartSound("ui_tertiary_button");
				this.Model.SelectedLotId = lotId;
				PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedHousehold | MaptagTypes.AvailableHousehold);
				UIBinInfo lotInfo = this.BinModel.GetLotInfo(lotId);
				PlayFlowInfoPanel.Singleton.Show(true, lotInfo, InfoSource.World);
			}
		}

		public void BinSelection(IExportBinContents binItem)
		{
		}

		/// <summary>
		/// A non-null lot starts the zoop using the info panel's current images and enters
		/// ChosenState. Null drops the selection and, if a household is already active, shows its
		/// info again with the first argument false.
		/// </summary>
		public void HouseholdSelectApproved(UIBinInfo lotInfo)
		{
			if (lotInfo != null)
			{
				PlayFlowInfoPanel singleton = PlayFlowInfoPanel.Singleton;
				PlayFlowController.Singleton.ZoopUpdateHouseholdLotPanel(lotInfo, singleton.HouseholdImage, singleton.HouseholdSrcRect, singleton.LotImage, singleton.LotSrcRect, new FunctionWithParam(this.UpdateHouseholdPanelFunc), new FunctionWithParam(this.UpdateLotInfoFunc));
				this.GotoLotChosenState(lotInfo);
				return;
			}
			this.Model.SelectedLotId = 18446744073709551615uL;
			PlayFlowController.Singleton.RefreshMaptags();
			if (this.Model.ActiveLotId != 18446744073709551615uL)
			{
				lotInfo = this.BinModel.GetLotInfo(this.Model.ActiveLotId);
				PlayFlowInfoPanel.Singleton.Show(false, lotInfo, InfoSource.InWorldInfo);
			}
		}

		/// <summary>
		/// Clears any pending selection and shows the active household's info, if one is active.
		/// </summary>
		public void ShowActiveHouseholdInfo()
		{
			this.Model.SelectedLotId = 18446744073709551615uL;
			PlayFlowController.Singleton.RefreshMaptags();
			if (this.Model.ActiveLotId != 18446744073709551615uL)
			{
				UIBinInfo lotInfo = this.BinModel.GetLotInfo(this.Model.ActiveLotId);
				PlayFlowInfoPanel.Singleton.Show(true, lotInfo, InfoSource.InWorldInfo);
			}
		}

		/// <summary>
		/// Resets both lot ids, the chosen lot and both panels, leaving Cancel as the only nav
		/// button.
		/// </summary>
		private void GotoWelcomeState()
		{
			this.mChosenLotInfo = null;
			this.Model.SelectedLotId = 18446744073709551615uL;
			this.Model.ActiveLotId = 18446744073709551615uL;
			PlayFlowHouseholdPanel.Singleton.ResetState();
			PlayFlowInfoPanel.Singleton.Reset();
			PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.Cancel);
			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.InWorldWelcome);
			PlayFlowController.Singleton.ShowMaptags(MaptagTypes.AvailableHousehold);
			this.mCurrSubState = PlayFlowInWorldFlow.Substate.WelcomeState;
		}

		/// <summary>
		/// Requires a lot with both a household id and a lot id set; otherwise nothing changes.
		/// ActiveLotId is set before RefreshMaptags so the refreshed tags mark the approved lot.
		/// </summary>
		private void GotoLotChosenState(UIBinInfo lotInfo)
		{
			if (lotInfo != null && lotInfo.HouseholdId != 18446744073709551615uL && lotInfo.LotId != 18446744073709551615uL)
			{
				this.Model.ActiveLotId = lotInfo.LotId;
				this.Model.RefreshMaptags();
				this.AssertValidPlayable(lotInfo);
				this.mChosenLotInfo = lotInfo;
				this.UpdateHouseholdLotInfo(lotInfo);
				PlayFlowHouseholdPanel.Singleton.ShowInfoButton(true);
				PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.InWorldPlay);
				PlayFlowInstructions.Singleton.ShowNavButtons(24u);
				PlayFlowInfoPanel.Singleton.Show(false, lotInfo, InfoSource.InWorldInfo);
				PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedHousehold | MaptagTypes.AvailableHousehold);
				this.mCurrSubState = PlayFlowInWorldFlow.Substate.ChosenState;
			}
		}

		private void AssertValidPlayable(UIBinInfo lotInfo)
		{
		}

		private void CancelFlow()
		{
			PlayFlowController.Singleton.ActivateFlow(PlayFlowController.Singleton.MenuFlow);
		}

		private void UpdateHouseholdPanelFunc(object lotInfoObj)
		{
			UIBinInfo lotInfo = lotInfoObj as UIBinInfo;
			if (lotInfo != null)
			{
				this.UpdateHouseholdPanel(lotInfo);
			}
		}

		/// <summary>
		/// Skipped while a household zoop is in progress; UpdateHouseholdPanelFunc is handed to the
		/// zoop as its callback.
		/// </summary>
		private void UpdateHouseholdPanel(UIBinInfo lotInfo)
		{
			if (PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsHouseholdZooping)
			{
				PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(lotInfo.HouseholdId, lotInfo.HouseholdName, lotInfo.HouseholdFunds, lotInfo.HouseholdDifficulty);
			}
		}

		private void UpdateHouseholdLotInfo(UIBinInfo householdLotInfo)
		{
			this.UpdateHouseholdPanel(householdLotInfo);
			this.UpdateLotInfo(householdLotInfo);
		}

		private void UpdateLotInfoFunc(object lotInfoObj)
		{
			UIBinInfo lotInfo = lotInfoObj as UIBinInfo;
			if (lotInfo != null)
			{
				this.UpdateLotInfo(lotInfo);
			}
		}

		/// <summary>
		/// Always passes 0 as the lot price.
		/// </summary>
		private void UpdateLotInfo(UIBinInfo lotInfo)
		{
			if (PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsLotZooping)
			{
				PlayFlowHouseholdPanel.Singleton.SetLotInfo(lotInfo.LotId, lotInfo.LotAddress, 0);
			}
		}

		/// <summary>
		/// Runs as a queued task and returns at once if the HUD is no longer in the play-flow
		/// state. It then plays only a chosen lot that has both a household id and a lot id set.
		/// </summary>
		private void PlayGame()
		{
			if (!Responder.Instance.HudModel.IsPlayFlowState())
			{
				return;
			}
			this.AssertValidPlayable(this.mChosenLotInfo);
			if (this.mChosenLotInfo != null && this.mChosenLotInfo.HouseholdId != 18446744073709551615uL && this.mChosenLotInfo.LotId != 18446744073709551615uL)
			{
				this.Model.PlayExisting(this.mChosenLotInfo.LotId);
			}
		}
	}
}
