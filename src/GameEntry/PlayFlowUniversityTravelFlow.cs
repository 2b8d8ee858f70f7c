/*
 * Runs the play-flow stage in which a travelling household picks a university lot to live on. The
 * tagged lots are empty houses, dormitories and, depending on the household's gender flags,
 * fraternity or sorority houses. A click shows the lot's info panel and a rent panel with the
 * travel household's funds. HouseholdSelectApproved zooms the travel household's thumbnail into
 * the household panel and moves to ChosenState, where Play calls PlayWithTravelHousehold on the
 * chosen lot. The household panel is always filled from the model's travel household, never from
 * the lot.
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
	internal class PlayFlowUniversityTravelFlow : PlayFlowController.IFlow
	{
		private enum Substate
		{
			WelcomeState,
			ChosenState
		}

		private PlayFlowUniversityTravelFlow.Substate mCurrSubState;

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
			PlayFlowUniversityRentPanel.Singleton.Reset();
			PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);
		}

		/// <summary>
		/// Cancel only acts in ChosenState, returning to WelcomeState; in WelcomeState it does
		/// nothing.
		/// </summary>
		public void OnNavigation(PlayFlowController.NavigationType navType)
		{
			switch (navType)
			{
				case PlayFlowController.NavigationType.Play:
					PlayFlowInstructions.Singleton.EnableNavButtons(false);
					Simulator.AddObject(new OneShotFunctionTask(new Function(this.PlayGame), true));
					break;
				case PlayFlowController.NavigationType.Cancel:
					if (this.mCurrSubState == PlayFlowUniversityTravelFlow.Substate.ChosenState)
					{
						this.GotoWelcomeState();
					}
					break;
			}
		}

		/// <summary>
		/// Only the unset id is ignored, so clicking the already active lot shows its panels again.
		/// The rent panel opens with the first argument true.
		/// </summary>
		public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
			if (lotId != 18446744073709551615uL)
			{
				Audio.StartSound("ui_tertiary_button");
				this.Model.SelectedLotId = lotId;
				PlayFlowController.Singleton.ShowMaptags(MaptagTypes.SelectedHousehold | MaptagTypes.AvailableEmptyHouse | MaptagTypes.Dormitory | MaptagTypes.SelectedDormitory | this.GetGenderBasedMaptags());
				UIBinInfo lotInfo = this.BinModel.GetLotInfo(lotId);
				PlayFlowInfoPanel.Singleton.Show(false, lotInfo, InfoSource.UniversityTravel);
				PlayFlowUniversityRentPanel.Singleton.Show(true, lotInfo, this.Model.GetTravelHouseholdFunds());
			}
		}

		public void BinSelection(IExportBinContents binItem)
		{
		}

		/// <summary>
		/// The household image comes from a large thumbnail keyed by the travel household id rather
		/// than from the info panel's household image. The type number in the key is used as it
		/// stands. Null drops the selection and shows the active lot's panels with the first
		/// argument false.
		/// </summary>
		public void HouseholdSelectApproved(UIBinInfo lotInfo)
		{
			if (lotInfo != null)
			{
				PlayFlowInfoPanel singleton = PlayFlowInfoPanel.Singleton;
				ResourceKey key = new ResourceKey(this.Model.GetTravelHouseholdId(), 188367198u, 0u);
				ThumbnailKey thumbKey = new ThumbnailKey(key, ThumbnailSize.Large);
				UIImage thumb = UIManager.GetThumbnailImage(thumbKey);
				PlayFlowController.Singleton.ZoopUpdateHouseholdLotPanel(lotInfo, thumb, singleton.HouseholdSrcRect, singleton.LotImage, singleton.LotSrcRect, new FunctionWithParam(this.UpdateHouseholdPanelFunc), new FunctionWithParam(this.UpdateLotInfoFunc));
				this.GotoLotChosenState(lotInfo);
				return;
			}
			this.Model.SelectedLotId = 18446744073709551615uL;
			PlayFlowController.Singleton.RefreshMaptags();
			if (this.Model.ActiveLotId != 18446744073709551615uL)
			{
				lotInfo = this.BinModel.GetLotInfo(this.Model.ActiveLotId);
				PlayFlowInfoPanel.Singleton.Show(false, lotInfo, InfoSource.UniversityTravel);
				PlayFlowUniversityRentPanel.Singleton.Show(false, lotInfo, this.Model.GetTravelHouseholdFunds());
			}
		}

		/// <summary>
		/// Shows the active lot's rent panel with the first argument true after clearing the
		/// selection.
		/// </summary>
		public void ShowActiveHouseholdInfo()
		{
			this.Model.SelectedLotId = 18446744073709551615uL;
			PlayFlowController.Singleton.RefreshMaptags();
			if (this.Model.ActiveLotId != 18446744073709551615uL)
			{
				UIBinInfo lotInfo = this.BinModel.GetLotInfo(this.Model.ActiveLotId);
				PlayFlowInfoPanel.Singleton.Show(false, lotInfo, InfoSource.UniversityTravel);
				PlayFlowUniversityRentPanel.Singleton.Show(true, lotInfo, this.Model.GetTravelHouseholdFunds());
			}
		}

		/// <summary>
		/// Passing null to UpdateHouseholdPanel is harmless, because that method reads the travel
		/// household from the model and ignores its argument.
		/// </summary>
		private void GotoWelcomeState()
		{
			this.mChosenLotInfo = null;
			this.Model.SelectedLotId = 18446744073709551615uL;
			this.Model.ActiveLotId = 18446744073709551615uL;
			PlayFlowHouseholdPanel.Singleton.ResetState();
			PlayFlowInfoPanel.Singleton.Reset();
			PlayFlowUniversityRentPanel.Singleton.Reset();
			PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.InUniversityWorld);
			PlayFlowController.Singleton.ShowMaptags(MaptagTypes.AvailableEmptyHouse | MaptagTypes.Dormitory | this.GetGenderBasedMaptags());
			this.mCurrSubState = PlayFlowUniversityTravelFlow.Substate.WelcomeState;
			this.UpdateHouseholdPanel(null);
		}

		/// <summary>
		/// Only needs a set lot id, with no household id check, since the travel household is the
		/// one that moves in. ActiveLotId is set before RefreshMaptags.
		/// </summary>
		private void GotoLotChosenState(UIBinInfo lotInfo)
		{
			if (lotInfo != null && lotInfo.LotId != 18446744073709551615uL)
			{
				this.Model.ActiveLotId = lotInfo.LotId;
				this.Model.RefreshMaptags();
				this.AssertValidPlayable(lotInfo);
				this.mChosenLotInfo = lotInfo;
				this.UpdateHouseholdLotInfo(lotInfo);
				PlayFlowHouseholdPanel.Singleton.ShowInfoButton(true);
				PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.InWorldPlay);
				PlayFlowInstructions.Singleton.ShowNavButtons(16u);
				PlayFlowInfoPanel.Singleton.Show(false, lotInfo, InfoSource.InWorldInfo);
				PlayFlowUniversityRentPanel.Singleton.Show(false, lotInfo, this.Model.GetTravelHouseholdFunds());
				PlayFlowController.Singleton.ShowMaptags(MaptagTypes.SelectedHousehold | MaptagTypes.AvailableEmptyHouse | MaptagTypes.Dormitory | MaptagTypes.SelectedDormitory | this.GetGenderBasedMaptags());
				this.mCurrSubState = PlayFlowUniversityTravelFlow.Substate.ChosenState;
			}
		}

		private void AssertValidPlayable(UIBinInfo lotInfo)
		{
		}

		private void CancelFlow()
		{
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
		/// Skipped during a household zoop. The difficulty value is always 0.
		/// </summary>
		private void UpdateHouseholdPanel(UIBinInfo lotInfo)
		{
			if (PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsHouseholdZooping)
			{
				PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(this.Model.GetTravelHouseholdId(), this.Model.GetTravelHouseholdName(), this.Model.GetTravelHouseholdFunds(), 0);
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
		/// Always passes 0 as the price; rent is shown in the rent panel instead.
		/// </summary>
		private void UpdateLotInfo(UIBinInfo lotInfo)
		{
			if (PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsLotZooping)
			{
				PlayFlowHouseholdPanel.Singleton.SetLotInfo(lotInfo.LotId, lotInfo.LotAddress, 0);
			}
		}

		/// <summary>
		/// Runs as a queued task and does nothing once the HUD has left the play-flow state or no
		/// lot with a set id is chosen.
		/// </summary>
		private void PlayGame()
		{
			if (!Responder.Instance.HudModel.IsPlayFlowState())
			{
				return;
			}
			if (this.mChosenLotInfo != null && this.mChosenLotInfo.LotId != 18446744073709551615uL)
			{
				this.Model.PlayWithTravelHousehold(this.mChosenLotInfo.LotId);
			}
		}

		/// <summary>
		/// Compares for exact equality. An all-male household gets the fraternity tags and an
		/// all-female household gets the sorority tags. Any other value, such as both flags set
		/// together, adds no tags.
		/// </summary>
		private MaptagTypes GetGenderBasedMaptags()
		{
			if (this.Model.GetTravelHouseholdGenders() == Sims3.SimIFace.CAS.CASAgeGenderFlags.Male)
			{
				return MaptagTypes.Fraternity | MaptagTypes.SelectedFraternity;
			}
			if (this.Model.GetTravelHouseholdGenders() == Sims3.SimIFace.CAS.CASAgeGenderFlags.Female)
			{
				return MaptagTypes.Sorority | MaptagTypes.SelectedSorority;
			}
			return MaptagTypes.None;
		}
	}
}
