/*
 * Runs the play-flow stage that follows creating a household in Create-a-Sim. It loads the bin
 * household named by the model's SelectedBinContentId and shows the map tags where that household
 * may go. A click on a tag either merges the household into a lot (when it has no human Sims) or
 * opens a purchase confirmation, and Play then starts the household on the confirmed lot. The flow
 * moves between HouseholdCreated, where no lot is confirmed, and LotChosen, and Cancel steps back
 * one stage. The fields mHouseholdInfo, mChosenLotInfo and mFurnishResult are shared between UI
 * callbacks and tasks queued with Simulator.AddObject; those tasks run the dialogs and model calls
 * later.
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
	internal class PlayFlowCASFlow : PlayFlowController.IFlow
	{
		/// <summary>
		/// HouseholdCreated means a household is loaded and no lot is confirmed yet. LotChosen
		/// means a lot was accepted and Play is offered. OnNavigation's Cancel branch chooses its
		/// target from this value.
		/// </summary>
		private enum Substate
		{
			HouseholdCreated,
			LotChosen
		}

		private PlayFlowCASFlow.Substate mCurrSubState;

		private IExportBinContents mHouseholdInfo;

		private UIBinInfo mChosenLotInfo;

		/// <summary>
		/// Set from the purchase dialog's result once a lot is accepted. UpdateLotInfo uses it to
		/// pick between the furnished and unfurnished price, and PlayGameTask passes furnished=true
		/// only for ConfirmFurnished.
		/// </summary>
		private PlayFlowConfirmPurchaseLot.Result mFurnishResult = PlayFlowConfirmPurchaseLot.Result.ConfirmUnfurnished;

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

		/// <summary>
		/// Shows the panels and then loads the household. GotoHouseholdCreatedState may switch
		/// straight to a menu flow if no bin item is selected or it cannot be found.
		/// </summary>
		public void Startup()
		{
			PlayFlowHouseholdPanel.Singleton.Show(true);
			PlayFlowInstructions.Singleton.ShowTutorialInstruction(true);
			GotoHouseholdCreatedState();
		}

		/// <summary>
		/// Hides what Startup showed and clears all map tags.
		/// </summary>
		public void Shutdown()
		{
			PlayFlowInstructions.Singleton.ShowTutorialInstruction(false);
			PlayFlowHouseholdPanel.Singleton.Show(false);
			PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);
		}

		/// <summary>
		/// The literal 18446744073709551615uL used throughout is ulong.MaxValue, and this code
		/// treats it as the unset id. Cancel in LotChosen returns to HouseholdCreated, which also
		/// removes any created houseboat and reloads the household; Cancel in HouseholdCreated
		/// leaves to the menu.
		/// </summary>
		public void OnNavigation(PlayFlowController.NavigationType navType)
		{
			switch (navType)
			{
				case PlayFlowController.NavigationType.Play:
					PlayFlowInstructions.Singleton.EnableNavButtons(false);
					this.PlayGame();
					break;
				case PlayFlowController.NavigationType.Cancel:
					switch (this.mCurrSubState)
					{
						case PlayFlowCASFlow.Substate.HouseholdCreated:
							this.CancelFlow();
							break;
						case PlayFlowCASFlow.Substate.LotChosen:
							this.GotoHouseholdCreatedState();
							this.Model.SelectedLotId = 18446744073709551615uL;
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Ignores the unset id, a click on the lot that is already selected, and lots the bin
		/// model does not know. A household with no human Sims takes the merge path, and any other
		/// household takes the purchase path. Both paths only queue a task, so no dialog opens
		/// inside this callback.
		/// </summary>
		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
			if (this.mFurnishResult == PlayFlowConfirmPurchaseLot.Result.Zoom)
			{
				return;
			}
			if (lotId != 18446744073709551615uL && lotId != this.Model.SelectedLotId)
			{
				UIBinInfo lotInfo = this.BinModel.GetLotInfo(lotId);
				if (lotInfo != null)
				{
					Audio.StartSound("ui_tertiary_button");
					if (!this.mHouseholdInfo.HasHumanSims())
					{
						this.MergeHousheold(lotId, this.mHouseholdInfo);
						return;
					}
					this.ConfirmPurchase(lotId, maptagType, mouseClickScreen, this.mHouseholdInfo);
				}
			}
		}

		public void BinSelection(IExportBinContents binItem)
		{
		}

		/// <summary>
		/// Clears the chosen lot, the household, any created houseboat, and the selected and active
		/// lot ids before reading SelectedBinContentId. If that id is unset, or the bin lookup
		/// returns null, the flow cancels to a menu. Tags: the tutorial shows only empty houses; a
		/// household without human Sims sees household lots as merge targets; other households see
		/// empty lots, empty houses and unoccupied ports.
		/// </summary>
		private void GotoHouseholdCreatedState()
		{
			this.mChosenLotInfo = null;
			this.mHouseholdInfo = null;
			this.Model.RemoveCreatedHouseboat();
			this.Model.SelectedLotId = 18446744073709551615uL;
			this.Model.ActiveLotId = 18446744073709551615uL;
			PlayFlowHouseholdPanel.Singleton.ResetState();
			if (this.Model.SelectedBinContentId == 18446744073709551615uL)
			{
				this.CancelFlow();
				return;
			}
			this.mHouseholdInfo = this.BinModel.FindExportBinInfo(this.Model.SelectedBinContentId);
			if (this.mHouseholdInfo != null)
			{
				PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(this.mHouseholdInfo.HouseholdId, this.mHouseholdInfo.HouseholdName, this.mHouseholdInfo.HouseholdFunds, this.mHouseholdInfo.HouseholdDifficulty);
				PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.Cancel);
				PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.CASChooseLot);
				if (Responder.Instance.TutorialModel.IsDoTutorial)
				{
					PlayFlowController.Singleton.ShowMaptags(MaptagTypes.SelectedEmptyHouse | MaptagTypes.AvailableEmptyHouse);
				}
				else
				{
					MaptagTypes tags = MaptagTypes.None;
					if (!this.mHouseholdInfo.HasHumanSims())
					{
						tags = (MaptagTypes.AvailableHousehold | MaptagTypes.UnavailableHousehold);
					}
					else
					{
						tags = (MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse | MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse | MaptagTypes.UnoccupiedPort);
					}
					PlayFlowController.Singleton.ShowMaptags(tags);
				}
				this.mCurrSubState = PlayFlowCASFlow.Substate.HouseholdCreated;
				return;
			}
			this.CancelFlow();
		}

		/// <summary>
		/// Acts only for a known lot with a set id that differs from the lot already chosen. A
		/// second confirm on the same lot therefore leaves the panel, tags and substate untouched.
		/// ActiveHousehold is added to the tags so the confirmed lot stays marked.
		/// </summary>
		private void GotoLotChosenState(ulong lotId)
		{
			UIBinInfo lotInfo = this.BinModel.GetLotInfo(lotId);
			this.AssertValidPlayable(this.mHouseholdInfo, lotInfo);
			if (lotInfo != null && lotInfo.LotId != 18446744073709551615uL)
			{
				if (this.mChosenLotInfo == null || lotId != this.mChosenLotInfo.LotId)
				{
					this.mChosenLotInfo = lotInfo;
					this.UpdateLotInfo(lotInfo);
					PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.InWorldPlay);
					PlayFlowInstructions.Singleton.ShowNavButtons(24u);
					if (Responder.Instance.TutorialModel.IsDoTutorial)
					{
						PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyHouse | MaptagTypes.AvailableEmptyHouse);
					}
					else
					{
						PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse | MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse | MaptagTypes.UnoccupiedPort);
					}
					this.mCurrSubState = PlayFlowCASFlow.Substate.LotChosen;
				}
			}
		}

		/// <summary>
		/// Callback form of UpdateLotInfo, handed to ZoopUpdateLotInfo. Arguments that are not a
		/// UIBinInfo are ignored.
		/// </summary>
		private void UpdateLotInfoFunc(object lotInfoObj)
		{
			UIBinInfo lotInfo = lotInfoObj as UIBinInfo;
			if (lotInfo != null)
			{
				this.UpdateLotInfo(lotInfo);
			}
		}

		/// <summary>
		/// Does nothing while the controller reports a lot zoop in progress, or if GetLotPrice
		/// fails. The shown price is the unfurnished one unless mFurnishResult is ConfirmFurnished.
		/// For example, price 20000 and furnishedPrice 35000 with ConfirmFurnished shows 35000.
		/// </summary>
		private void UpdateLotInfo(UIBinInfo lotInfo)
		{
			if (PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsLotZooping)
			{
				int price = 0;
				int furnishedPrice = 0;
				if (this.Model.GetLotPrice(lotInfo.LotId, ref price, ref furnishedPrice))
				{
					int lotPrice = (this.mFurnishResult != PlayFlowConfirmPurchaseLot.Result.ConfirmFurnished) ? price : furnishedPrice;
					PlayFlowHouseholdPanel.Singleton.SetLotInfo(lotInfo.LotId, lotInfo.LotAddress, lotPrice);
				}
			}
		}

		private void AssertValidPlayable(IExportBinContents householdInfo, UIBinInfo lotInfo)
		{
			PlayFlowImportFlow.AssertValidPlayable(householdInfo, lotInfo);
		}

		private void CancelFlow()
		{
			if (Responder.Instance.TutorialModel.IsDoTutorial)
			{
				this.Controller.ActivateFlow(this.Controller.TutorialMenuFlow);
			}
			else
			{
				this.Controller.ActivateFlow(this.Controller.MenuFlow);
			}
		}

		/// <summary>
		/// Defers the play call to a simulator task rather than running it inside the navigation
		/// callback.
		/// </summary>
		private void PlayGame()
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.PlayGameTask)));
		}

		/// <summary>
		/// Starts only when both the household and a lot with a set id are present. Furnishing
		/// follows the earlier purchase choice.
		/// </summary>
		private void PlayGameTask()
		{
			this.AssertValidPlayable(this.mHouseholdInfo, this.mChosenLotInfo);
			if (this.mChosenLotInfo != null && this.mHouseholdInfo != null && this.mChosenLotInfo.LotId != 18446744073709551615uL)
			{
				this.Model.PlayBinHousehold(this.mHouseholdInfo, this.mChosenLotInfo.LotId, this.mFurnishResult == PlayFlowConfirmPurchaseLot.Result.ConfirmFurnished);
			}
		}

		private void MergeHousheold(ulong lotId, IExportBinContents chosenHouseholdInfo)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.MergeHouseholdTask), new PlayFlowController.MergeParams(lotId, chosenHouseholdInfo)));
		}

		/// <summary>
		/// If the lot cannot take the household, shows a too-many-Sims warning and stops. Otherwise
		/// it asks the user to confirm. On confirmation it places the bin household on the lot with
		/// MoveInActivate and then plays that existing lot.
		/// </summary>
		private void MergeHouseholdTask(object parameters)
		{
			PlayFlowController.MergeParams mergeParams = parameters as PlayFlowController.MergeParams;
			if (mergeParams != null && mergeParams.ChosenHouseholdInfo != null)
			{
				UIBinInfo lotInfo = this.BinModel.GetLotInfo(mergeParams.LotId);
				if (!lotInfo.CanMerge(mergeParams.ChosenHouseholdInfo.BinInfo))
				{
					string localized = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:MergeWarning", new object[0]);
					string localized2 = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:TooManySims", new object[0]);
					SimpleMessageDialog.Show(localized, localized2);
					return;
				}
				bool cont = false;
				cont = PlayFlowConfirmMergePetHousehold.Show(lotInfo, mergeParams.ChosenHouseholdInfo.BinInfo);
				if (cont)
				{
					PlaceResult result = Responder.Instance.EditTownModel.PlaceFromExportBin(mergeParams.ChosenHouseholdInfo.BinInfo, mergeParams.LotId, PlaceAction.MoveInActivate, false);
					// HouseholdPresent is treated as success as well.
					if (result == PlaceResult.Success || result == PlaceResult.HouseholdPresent)
					{
						this.Model.PlayExisting(mergeParams.LotId);
					}
				}
			}
		}

		private void ConfirmPurchase(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen, IExportBinContents chosenHouseholdInfo)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.ConfirmPurchaseTask), new PlayFlowController.ConfirmParams(lotId, maptagType, mouseClickScreen, chosenHouseholdInfo)));
		}

		/// <summary>
		/// First drops a houseboat created for a different lot and selects the clicked lot. For an
		/// unoccupied port, it reuses the already created houseboat lot or asks for a size and
		/// creates one, then works on that lot's id instead. The purchase dialog gets this method
		/// and its parameters back. A Zoom result clears the selection and returns early. An
		/// accepted result stores the furnish choice, makes the lot active, zooms its info into the
		/// panel and enters LotChosen. Every other outcome falls through to the cleanup at the end.
		/// </summary>
		private void ConfirmPurchaseTask(object confirmParamsParam)
		{
			PlayFlowController.ConfirmParams confirmParams = confirmParamsParam as PlayFlowController.ConfirmParams;
			if (confirmParams != null && confirmParams.ChosenHouseholdInfo != null)
			{
				ulong lotId = confirmParams.LotId;
				ulong createdHouseboatLotId = this.Model.SelectedPortLotId;
				if (createdHouseboatLotId != 18446744073709551615uL && createdHouseboatLotId != lotId)
				{
					this.Model.RemoveCreatedHouseboat();
				}
				this.Model.SelectedLotId = lotId;
				this.Model.RefreshMaptags();
				PlayFlowConfirmPurchaseLot.Result result = PlayFlowConfirmPurchaseLot.Result.ConfirmFurnished;
				int price = 0;
				int furnishedPrice = 0;
				bool shouldContinue = true;
				if (confirmParams.MaptagType == MaptagTypes.UnoccupiedPort)
				{
					createdHouseboatLotId = this.Model.CreatedHouseboatLotId;
					if (createdHouseboatLotId == 18446744073709551615uL)
					{
						// (HouseboatSize)(-1) marks "no size picked"; a houseboat lot is created
						// only when the dialog continues and a real size comes back.
						HouseboatSize houseboatLotSize = (HouseboatSize)(-1);
						shouldContinue = ChangeHouseboatDialog.Show(false, ref houseboatLotSize, true);
						if (shouldContinue && houseboatLotSize != (HouseboatSize)(-1))
						{
							createdHouseboatLotId = this.Model.CreateHouseboatLot(lotId, houseboatLotSize);
						}
					}
					if (shouldContinue)
					{
						lotId = createdHouseboatLotId;
						this.Model.SelectedLotId = createdHouseboatLotId;
						this.Model.RefreshMaptags();
					}
				}
				// A failed price lookup skips the dialog and reaches the cleanup below.
				if (shouldContinue && this.Model.GetLotPrice(lotId, ref price, ref furnishedPrice))
				{
					result = PlayFlowConfirmPurchaseLot.Show(lotId, price, furnishedPrice, confirmParams.ChosenHouseholdInfo.HouseholdFunds, new FunctionWithParam(this.ConfirmPurchaseTask), confirmParamsParam);
					if (result == PlayFlowConfirmPurchaseLot.Result.Zoom)
					{
						this.Model.SelectedLotId = 18446744073709551615uL;
						this.Model.RefreshMaptags();
						return;
					}
					UIBinInfo lotInfo = this.BinModel.GetLotInfo(lotId);
					if (result != PlayFlowConfirmPurchaseLot.Result.Cancel && lotInfo != null)
					{
						this.mFurnishResult = result;
						this.Model.ActiveLotId = lotId;
						this.Controller.ZoopUpdateLotInfo(lotInfo, confirmParams.MouseClickScreen, new FunctionWithParam(this.UpdateLotInfoFunc));
						this.GotoLotChosenState(lotId);
						return;
					}
				}
			}
			// Reached on cancel, a declined houseboat dialog, a failed price lookup, an unknown
			// lot or bad parameters. It undoes the houseboat and the selection made at the start
			// of the task.
			this.Model.RemoveCreatedHouseboat();
			this.Model.SelectedLotId = 18446744073709551615uL;
			this.Model.RefreshMaptags();
		}
	}
}
