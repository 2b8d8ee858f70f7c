/*
 * Runs the play-flow path where the player imports a household from the library bin and puts it
 * into the town, either buying a house or lot for it or placing its saved lot contents onto an
 * empty lot. A private substate drives which panels, instructions, nav buttons and map tags are
 * shown. The controller feeds in bin picks, map-tag clicks and nav presses, and each Goto method
 * resets the shared model ids (selected bin content, active lot, selected lot) that later steps
 * read. Purchases, merges, play and placement run as one-shot simulator tasks, and each task
 * checks the flow state again before acting.
 */
#region

using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using ButtonColours = System.Collections.Generic.KeyValuePair<string, string>;

using Responder = Sims3.UI.Responder;

#endregion

namespace Sims3.UI.GameEntry
{
    class PlayFlowImportFlow : PlayFlowController.IFlow
    {
        /// <summary>
        /// The steps of the import flow. ChooseHouse is used for a household without its own lot
        /// and leads to ReadyToPlay through the purchase dialog. ChooseEmptyLot is used for a
        /// household saved with a lot and leads to ReadyToPlace through a map click. Error follows
        /// a failed lot-availability check.
        /// </summary>
        private enum Substate
        {
            ChooseHousehold,
            ChooseHouse,
            ChooseEmptyLot,
            ReadyToPlay,
            ReadyToPlace,
            PlaceLot,
            Error,
        };

        /// <summary>
        /// The furnish choice from the last confirmed purchase. It starts as ConfirmUnfurnished and
        /// is kept across state changes, because only a confirmed purchase in ConfirmPurchaseTask
        /// overwrites it. It picks the lot price shown in the panel and the furnished flag passed
        /// to PlayBinHousehold.
        /// </summary>
        PlayFlowConfirmPurchaseLot.Result mFurnishResult = PlayFlowConfirmPurchaseLot.Result.ConfirmUnfurnished;

        private Substate mCurrSubState;
        /// <summary>
        /// The lot the household will play on or be placed onto, set by a map click or a confirmed
        /// purchase and cleared when returning to household selection.
        /// </summary>
        private UIBinInfo mChosenLotInfo;
        /// <summary>
        /// The picked household, stored only when the model reports lots available for it, and read
        /// by every later substate.
        /// </summary>
        private IExportBinContents mChosenHouseholdInfo;

        /// <summary>
        /// Fetched from the responder on each access rather than cached.
        /// </summary>
        private IPlayFlowModel Model { get { return Responder.Instance.PlayFlowModel; } }
        private IBinModel BinModel { get { return Responder.Instance.BinModel; } }

        #region IPlayFlow Implementation

        public void Startup()
        {
            PlayFlowBinPanel.Singleton.BinFilter = 3u;
            GotoChooseHouseholdState();
        }

        public void Shutdown()
        {
            PlayFlowInstructions.Singleton.ShowTutorialInstruction(false);

            PlayFlowBinPanel.Singleton.Show(false);
            PlayFlowHouseholdPanel.Singleton.Show(false);
            PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);
            PlayFlowInfoPanel.Singleton.Reset();
            Model.ResetCreatedHouseboatState();
        }

        /// <summary>
        /// Cancel steps back one stage: a ready state returns to its choosing state, the choosing
        /// and error states return to household selection, and household selection leaves the flow.
        /// Play disables the nav buttons before dispatching. They are enabled again only when a
        /// placement is cancelled.
        /// </summary>
        public void OnNavigation(PlayFlowController.NavigationType navType)
        {
            if (navType == PlayFlowController.NavigationType.Cancel)
            {
                switch (mCurrSubState)
                {
                    case Substate.ChooseHousehold:
                        CancelFlow();
                        break;

                    case Substate.ChooseHouse:
                    case Substate.ChooseEmptyLot:
                    case Substate.Error:
                        GotoChooseHouseholdState();
                        break;

                    case Substate.ReadyToPlay:
                        GotoChooseHouseState();
                        break;

                    case Substate.ReadyToPlace:
                        GotoChooseLotState();
                        break;

                    case Substate.PlaceLot:
                        GotoChooseHouseholdState();
                        break;
                }
            }
            else if (navType == PlayFlowController.NavigationType.Play)
            {
                PlayFlowInstructions.Singleton.EnableNavButtons(false);

                switch (mCurrSubState)
                {
                    case Substate.ReadyToPlay:
                        PlayGame();
                        break;

                    case Substate.ReadyToPlace:
                        PlaceLotContents();
                        break;
                }
            }
            else if (navType == PlayFlowController.NavigationType.EditTown)
            {
                Responder.Instance.OptionsModel.EditTown();
            }
        }

        /// <summary>
        /// Only previews the highlighted item in the info panel; a null item is ignored and the
        /// substate is unchanged.
        /// </summary>
        public void BinSelection(IExportBinContents binItem)
        {
            if (binItem != null)
            {
                PlayFlowInfoPanel.Singleton.Show(true, binItem.BinInfo, InfoSource.Library);
            }
        }

        /// <summary>
        /// Ignores clicks that carry no lot (ulong.MaxValue) and clicks on the lot that is already
        /// active. In the house-choosing states, a household with no human Sims is merged into the
        /// clicked household, and any other household goes through the purchase dialog. In the
        /// lot-placing states the clicked lot becomes the active lot at once. This relies on
        /// mChosenHouseholdInfo having been set by HouseholdSelectApproved before those states are
        /// entered.
        /// </summary>
        public void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            // While the remembered furnish result is Zoom, map clicks are dropped.
            if (mFurnishResult == PlayFlowConfirmPurchaseLot.Result.Zoom)
                return;

            if ((lotId != ulong.MaxValue) && (lotId != Model.ActiveLotId))
            {
                Audio.StartSound("ui_tertiary_button");

                if ((mCurrSubState == Substate.ChooseHouse) || (mCurrSubState == Substate.ReadyToPlay))
                {
                    if (mChosenHouseholdInfo.HasHumanSims() == false)
                        MergeHousheold(lotId, mChosenHouseholdInfo);
                    else
                        ConfirmPurchase(lotId, maptagType, mouseClickScreen, mChosenHouseholdInfo);
                }
                else if ((mCurrSubState == Substate.ChooseEmptyLot) || (mCurrSubState == Substate.ReadyToPlace))
                {
                    ulong activeLotId = lotId;
                    // On a free port, a houseboat lot is created with a size derived from the
                    // bin's lot dimensions. If that size is Disallow, the port's own id is used
                    // unchanged.
                    if (maptagType == MaptagTypes.UnoccupiedPort)
                    {
                        HouseboatSize size = HouseboatUtils.GetHouseboatSizeForLot(mChosenHouseholdInfo.BinInfo.LotSizeX,
                                                                                  mChosenHouseholdInfo.BinInfo.LotSizeY);
                        if (size != HouseboatSize.Disallow)
                        {
                            activeLotId = Model.CreateHouseboatLot(lotId, size);
                        }

                    }

                    mChosenLotInfo = BinModel.GetLotInfo(activeLotId);
                    AssertValidPlayable(mChosenHouseholdInfo, mChosenLotInfo);

                    Model.ActiveLotId = activeLotId;
                    // The zoop animation calls UpdateLotInfoFunc with the lot info when it
                    // finishes, so the panel fills in after the animation.
                    PlayFlowController.Singleton.ZoopUpdateLotInfo(mChosenLotInfo, mouseClickScreen, new FunctionWithParam(this.UpdateLotInfoFunc));
                    GotoReadyToPlaceState();
                }
            }
        }

        /// <summary>
        /// Records the pick in the model, animates it into the household panel and hides the bin.
        /// It then checks lot availability. Only LotsAvailable stores the household: one with no
        /// lot of its own (LotId is MaxValue) goes on to choose a house, and one with a lot goes on
        /// to choose an empty lot. Any other availability shows the matching error state.
        /// </summary>
        public void HouseholdSelectApproved(IExportBinContents binItem)
        {
            if (binItem != null)
            {
                Model.SelectedBinContentId = binItem.ContentId;
                PlayFlowController.Singleton.ZoopUpdateHouseholdPanel(binItem, new FunctionWithParam(this.UpdateHouseholdPanelFunc));
                PlayFlowBinPanel.Singleton.Show(false);

                // A household saved with its lot also animates the lot into the panel, starting
                // from the info panel's icon position, and then clears the info panel.
                if (binItem.Type == ExportBinType.HouseholdLot)
                {
                    PlayFlowController.Singleton.ZoopUpdateLotInfo(binItem.BinInfo, PlayFlowInfoPanel.Singleton.IconPos, new FunctionWithParam(this.UpdateLotInfoFunc));
                    PlayFlowInfoPanel.Singleton.Reset();
                }

                LotAvailability lotAvailability = Model.CheckLotAvailability(binItem);
                if (lotAvailability == LotAvailability.LotsAvailable)
                {
                    mChosenHouseholdInfo = binItem;

                    if (binItem.LotId == UInt64.MaxValue)
                    {
                        GotoChooseHouseState();
                    }
                    else
                    {
                        GotoChooseLotState();
                    }
                }
                else
                {
                    GotoErrorState(lotAvailability);
                }
            }
        }

        public void ResumeWithSelectedHousehold(UInt64 householdId)
        {
            PlayFlowBinPanel.Singleton.SelectMatchingHousehold(householdId);
        }

        #endregion

        #region State Transition Functions

        /// <summary>
        /// Full reset: it drops both chosen items and sets the model's bin-content, active-lot and
        /// selected-lot ids back to the MaxValue "none" value, so no earlier selection carries into
        /// the next pick.
        /// </summary>
        private void GotoChooseHouseholdState()
        {
            PlayFlowBinPanel.Singleton.Reset();
            mChosenHouseholdInfo = null;
            mChosenLotInfo = null;
            Model.SelectedBinContentId = UInt64.MaxValue;
            Model.ActiveLotId = UInt64.MaxValue;
            Model.SelectedLotId = UInt64.MaxValue;

            PlayFlowHouseholdPanel.Singleton.ResetState();
            PlayFlowHouseholdPanel.Singleton.Show(true);
            PlayFlowBinPanel.Singleton.Show(true);
            PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.Cancel);
            PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ImportWelcome);
            PlayFlowInstructions.Singleton.ShowTutorialInstruction(false);
            PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);

            mCurrSubState = Substate.ChooseHousehold;
        }

        /// <summary>
        /// Removing the created houseboat and clearing the lot ids here means backing out of
        /// ReadyToPlay discards any temporary houseboat lot and purchase selection.
        /// </summary>
        private void GotoChooseHouseState()
        {
            PlayFlowBinPanel.Singleton.Show(false);
            UpdateHouseholdPanel(mChosenHouseholdInfo);
            PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.Cancel);
            PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.TutorialChooseLot);
            PlayFlowInstructions.Singleton.ShowTutorialInstruction(true);
            Model.RemoveCreatedHouseboat();
            Model.SelectedLotId = UInt64.MaxValue;
            Model.ActiveLotId = UInt64.MaxValue;

            // The tutorial limits choices to empty houses.
            if (Responder.Instance.TutorialModel.IsDoTutorial)
            {
                PlayFlowController.Singleton.ShowMaptags(MaptagTypes.SelectedEmptyHouse | MaptagTypes.AvailableEmptyHouse);
            }
            else
            {
                MaptagTypes maptagTypes = MaptagTypes.None;
                // A household without human Sims can only merge, so only household tags are
                // offered. Any other household can pick from empty lots and houses, apartments and
                // free ports.
                if (mChosenHouseholdInfo.HasHumanSims() == false)
                {
                    // NOTE - only select the maptag for the original lot.  At the moment, nowhere allows a
                    // non-singleLot bin to be selected, which otherwise means we could select an apartment
                    // housing the Sims.  Which doesn't make a lot of sense from our current UI.
                    maptagTypes = MaptagTypes.AvailableHousehold | MaptagTypes.UnavailableHousehold;
                }
                else
                {
                    maptagTypes = MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse |
                                  MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse |
                                  MaptagTypes.Apartment | MaptagTypes.SelectedApartment |
                                  MaptagTypes.UnoccupiedPort;
                }

                PlayFlowController.Singleton.ShowMaptags(maptagTypes);
            }

            mCurrSubState = Substate.ChooseHouse;
        }

        /// <summary>
        /// Map tags are limited to empty lots, and free ports are added only when the saved lot is
        /// a houseboat lot. The mismatched-houseboat flag is always included in the mask. Any
        /// created houseboat and lot selection is discarded, as in GotoChooseHouseState.
        /// </summary>
        private void GotoChooseLotState()
        {
            PlayFlowBinPanel.Singleton.Show(false);
            UpdateHouseholdPanel(mChosenHouseholdInfo);
            PlayFlowInstructions.Singleton.ShowNavButton(PlayFlowInstructions.NavButtons.Cancel);
            PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ImportChooseLot);
            PlayFlowInstructions.Singleton.ShowTutorialInstruction(true);

            MaptagTypes maptagMask = MaptagTypes.SelectedEmptyLot | MaptagTypes.AvailableEmptyLot
                | MaptagTypes.DontShowMismatchedHouseboatLots;

            if (mChosenHouseholdInfo.BinInfo.IsHouseboatLot)
                maptagMask |= MaptagTypes.UnoccupiedPort;

            PlayFlowController.Singleton.ShowMaptags(maptagMask);

            Model.RemoveCreatedHouseboat();

            Model.SelectedLotId = UInt64.MaxValue;
            Model.ActiveLotId = UInt64.MaxValue;

            mCurrSubState = Substate.ChooseEmptyLot;
        }

        /// <summary>
        /// Shows the Play button next to Cancel. Map tags stay visible with the active household
        /// added, so the player can click a different lot and go back through the purchase dialog
        /// from this state.
        /// </summary>
        private void GotoReadyToPlayState()
        {
            PlayFlowBinPanel.Singleton.Show(false);
            PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.Cancel |
                                                          PlayFlowInstructions.NavButtons.Play));
            PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ImportPlay);

            if (Responder.Instance.TutorialModel.IsDoTutorial)
            {
                PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyHouse | MaptagTypes.AvailableEmptyHouse);
            }
            else
            {
                PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse |
                                                         MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse |
                                                         MaptagTypes.Apartment | MaptagTypes.SelectedApartment |
                                                         MaptagTypes.UnoccupiedPort);
            }

            mCurrSubState = Substate.ReadyToPlay;
        }

        /// <summary>
        /// Shows the Play button next to Cancel. The lot chosen in MaptagSelected stays active, and
        /// the map tags allow a different empty lot to be clicked.
        /// </summary>
        private void GotoReadyToPlaceState()
        {
            PlayFlowBinPanel.Singleton.Show(false);
            PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.Cancel |
                                                          PlayFlowInstructions.NavButtons.Play));
            PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.ImportPlay);

            if (mChosenHouseholdInfo.LotId != UInt32.MaxValue)
            {
                // This is an empty lot that we're placing Sims on.  Hide any showing ports, since we already have one
                // selected.

                PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse |
                                                         MaptagTypes.AvailableEmptyLot | MaptagTypes.Apartment | MaptagTypes.SelectedApartment);
            }
            else
            {
                // We're selecting sims, but haven't selected a lot yet.  Go ahead and show all possible selections.

                PlayFlowController.Singleton.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse |
                                                         MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse |
                                                         MaptagTypes.Apartment | MaptagTypes.SelectedApartment);
            }

            mCurrSubState = Substate.ReadyToPlace;
        }

        /// <summary>
        /// Clears the map tags and shows the error text for the reported availability. An
        /// availability value not listed below leaves the current instruction in place. Cancel and
        /// Edit Town are offered; Edit Town is handled in OnNavigation.
        /// </summary>
        private void GotoErrorState(LotAvailability lotAvailability)
        {
            PlayFlowController.Singleton.ShowMaptags(MaptagTypes.None);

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

            PlayFlowInstructions.Singleton.ShowNavButtons((uint)(PlayFlowInstructions.NavButtons.Cancel |
                                                          PlayFlowInstructions.NavButtons.EditTown));

            PlayFlowInstructions.Singleton.ShowTutorialInstruction(false);

            mCurrSubState = Substate.Error;
        }

        #endregion

        #region Assertion Helper Functions

        internal static void AssertValidPlayable(IExportBinContents householdInfo, UIBinInfo lotInfo)
        {
            AssertValidPlayableLot(lotInfo);
            AssertValidPlayableHousehold(householdInfo);
        }

        internal static void AssertValidPlayableLot(UIBinInfo lotInfo)
        {
        }

        internal static void AssertValidPlayableHousehold(IExportBinContents householdInfo)
        {
        }

        #endregion

        #region Navigation Functions

        /// <summary>
        /// Leaves the import flow for the tutorial menu when the tutorial is running, and for the
        /// main menu otherwise.
        /// </summary>
        private void CancelFlow()
        {
            if (Responder.Instance.TutorialModel.IsDoTutorial)
            {
                PlayFlowController.Singleton.ActivateFlow(PlayFlowController.Singleton.TutorialMenuFlow);
            }
            else
            {
                PlayFlowController.Singleton.ActivateFlow(PlayFlowController.Singleton.MenuFlow);
            }
        }

        #endregion

        #region Update Lot/Household UI

        /// <summary>
        /// Zoop callback for the household panel. Arguments that are not household bin contents are
        /// ignored.
        /// </summary>
        private void UpdateHouseholdPanelFunc(Object householdInfoObj)
        {
            IExportBinContents householdInfo = householdInfoObj as IExportBinContents;
            if (householdInfo != null)
            {
                UpdateHouseholdPanel(householdInfo);
            }
        }

        /// <summary>
        /// Skipped while a household zoop is running, so the callback at the end of the zoop fills
        /// the panel instead. A household saved with a lot shows that lot's id and address with a
        /// price of 0. Any other household clears the lot fields with MaxValue and a null address.
        /// </summary>
        private void UpdateHouseholdPanel(IExportBinContents householdInfo)
        {
            if ((householdInfo != null) && (PlayFlowController.Singleton != null) && (!PlayFlowController.Singleton.IsHouseholdZooping))
            {
                PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(householdInfo.HouseholdId, householdInfo.HouseholdName, householdInfo.HouseholdFunds, householdInfo.HouseholdDifficulty);

                if (householdInfo.Type == ExportBinType.HouseholdLot)
                {
                    PlayFlowHouseholdPanel.Singleton.SetLotInfo(householdInfo.LotId, householdInfo.LotAddress, 0);
                }
                else
                {
                    PlayFlowHouseholdPanel.Singleton.SetLotInfo(UInt64.MaxValue, null, 0);
                }
            }
        }

        private void UpdateLotInfoFunc(Object lotInfoObj)
        {
            UIBinInfo lotInfo = lotInfoObj as UIBinInfo;
            if (lotInfo != null)
            {
                UpdateLotInfo(lotInfo);
            }
        }

        /// <summary>
        /// Skipped while a lot zoop is running. The panel is updated only when the model can price
        /// the lot. For example, with a current value of 20000 and a transfer value of 35000, a
        /// ConfirmFurnished choice shows 35000 and any other choice shows 20000.
        /// </summary>
        private void UpdateLotInfo(UIBinInfo lotInfo)
        {
            if ((PlayFlowController.Singleton != null) && (!PlayFlowController.Singleton.IsLotZooping))
            {
                int currentLotValue = 0;
                int transferLotValue = 0;
                if (Model.GetLotPrice(lotInfo.LotId, ref currentLotValue, ref transferLotValue))
                {
                    int price = (mFurnishResult == PlayFlowConfirmPurchaseLot.Result.ConfirmFurnished) ? transferLotValue : currentLotValue;
                    PlayFlowHouseholdPanel.Singleton.SetLotInfo(lotInfo.LotId, lotInfo.LotAddress, price);
                }
            }
        }

        #endregion

        #region Send Import/Save Request To Sim3

        /// <summary>
        /// Queued as a simulator one-shot task rather than run inside the UI callback.
        /// </summary>
        private void PlayGame()
        {
            Simulator.AddObject(new OneShotFunctionTask(new Function(PlayGameTask), true));
        }

        private void PlayGameTask()
        {
            // The game may have left the play-flow state between queueing and running, in which
            // case nothing happens.
            if (Responder.Instance.HudModel.IsPlayFlowState())
            {
                AssertValidPlayable(mChosenHouseholdInfo, mChosenLotInfo);
                if (mChosenLotInfo != null && mChosenHouseholdInfo != null)
                {
                    // Play starts only when a real lot id was chosen, and it is furnished only if
                    // the purchase dialog returned ConfirmFurnished.
                    if (mChosenLotInfo.LotId != UInt64.MaxValue)
                        Model.PlayBinHousehold(mChosenHouseholdInfo, mChosenLotInfo.LotId, (mFurnishResult == PlayFlowConfirmPurchaseLot.Result.ConfirmFurnished));
                }
            }
        }

        /// <summary>
        /// Both chosen items must be non-null here. When both ids are real, the puck, household
        /// panel and instruction text are hidden and quitting is disabled. The placement itself
        /// runs later as a simulator task that receives the chosen lot info.
        /// </summary>
        private void PlaceLotContents()
        {
            if ((mChosenHouseholdInfo.HouseholdId != ulong.MaxValue) && (mChosenLotInfo.LotId != ulong.MaxValue))
            {
                PlayFlowPuck.Show(false);
                PlayFlowHouseholdPanel.Singleton.Visible = false;
                PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.None);

                Responder.Instance.DisableQuit();

                Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(PlaceLotTask), mChosenLotInfo, true));
            }
        }

        /// <summary>
        /// Every path out of this task enables quitting again, which balances the DisableQuit in
        /// PlaceLotContents.
        /// </summary>
        private void PlaceLotTask(object obj)
        {
            if (Responder.Instance.HudModel.IsPlayFlowState() == false)
            {
                Responder.Instance.EnableQuit();
                return;
            }

            UIBinInfo lotInfo = obj as UIBinInfo;
            IExportBinContents householdInfo = mChosenHouseholdInfo;

            if ((lotInfo != null) && (householdInfo != null))
            {
                LotRotationAngle lotRotation = LotRotationAngle.NoAngle;
                LotPosition lotPosition = LotPosition.NoPosition;
                int entireLotValue = 0;

                // When the model refuses to begin placing the contents, the flow returns to the
                // menu.
                if (Model.BeginPlaceLotContents(householdInfo, lotInfo.LotId, out entireLotValue) == true)
                {
                    Model.PlaceLotContents(ref lotRotation, ref lotPosition, true);
                    EditTownPlaceDialog.ShowFromPlayFlow(lotInfo, entireLotValue);

                    EditTownPlaceDialog.ReturnType result = EditTownPlaceDialog.Update(ref lotRotation, ref lotPosition);
                    // Each Rotate answer from the dialog re-places the contents with the updated
                    // rotation and position, and then waits for the next answer. The loop ends on
                    // any other answer.
                    while (result == EditTownPlaceDialog.ReturnType.Rotate)
                    {
                        Model.PlaceLotContents(ref lotRotation, ref lotPosition, true);
                        result = EditTownPlaceDialog.Update(ref lotRotation, ref lotPosition);
                    }

                    EditTownPlaceDialog.HideFromPlayflow();
                    Responder.Instance.EnableQuit();

                    // Accept starts the game. Any other answer cancels the placement, restores the
                    // hidden UI, enables the nav buttons that Play disabled, and returns to
                    // ReadyToPlace so the player can try again.
                    if (result == EditTownPlaceDialog.ReturnType.Accept)
                    {
                        Model.EndPlaceStartGame();
                    }
                    else
                    {
                        Model.CancelPlaceStartGame();

                        PlayFlowPuck.Show(true);
                        PlayFlowHouseholdPanel.Singleton.Visible = true;
                        PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.None);
                        PlayFlowInstructions.Singleton.EnableNavButtons(true);

                        GotoReadyToPlaceState();
                    }
                }
                else
                {
                    Responder.Instance.EnableQuit();
                    CancelFlow();
                }
            }
            else
            {
                Responder.Instance.EnableQuit();
                CancelFlow();
            }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Queues the merge as a simulator task that receives the clicked lot id and the household.
        /// </summary>
        private void MergeHousheold(UInt64 lotId, IExportBinContents chosenHouseholdInfo)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(MergeHouseholdTask,
                                                               new PlayFlowController.MergeParams(lotId, chosenHouseholdInfo)));
        }

        private void MergeHouseholdTask(object parameters)
        {
            PlayFlowController.MergeParams mergeParams = parameters as PlayFlowController.MergeParams;
            if ((mergeParams != null) && (mergeParams.ChosenHouseholdInfo != null))
            {
                UIBinInfo binInfo = BinModel.GetLotInfo(mergeParams.LotId);
                // If the clicked lot's household cannot take the incoming Sims, a warning is shown
                // and nothing is placed.
                if (binInfo.CanMerge(mergeParams.ChosenHouseholdInfo.BinInfo) == false)
                {
                    SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:MergeWarning", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:TooManySims", new object[0]));
                    return;
                }

                // The move-in runs only when this confirmation returns true. A placement result of
                // Success or HouseholdPresent then plays the existing lot.
                bool showMsg = PlayFlowConfirmMergePetHousehold.Show(binInfo, mergeParams.ChosenHouseholdInfo.BinInfo);

                if (showMsg)
                {
                    PlaceResult result = Responder.Instance.EditTownModel.PlaceFromExportBin(mergeParams.ChosenHouseholdInfo.BinInfo, mergeParams.LotId, PlaceAction.MoveInActivate, false);
                    if (result == PlaceResult.Success || result == PlaceResult.HouseholdPresent)
                    {
                        Model.PlayExisting(mergeParams.LotId);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the purchase dialog as a simulator task with the click details bundled together.
        /// </summary>
        private void ConfirmPurchase(UInt64 lotId, MaptagTypes maptagType, Vector2 mouseClickScreen,
                                     IExportBinContents chosenHouseholdInfo)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ConfirmPurchaseTask,
                                                               new PlayFlowController.ConfirmParams(lotId, maptagType, mouseClickScreen, chosenHouseholdInfo)));
        }

        private void ConfirmPurchaseTask(object confirmParamsParam)
        {
            PlayFlowController.ConfirmParams confirmParams = confirmParamsParam as PlayFlowController.ConfirmParams;
            if ((confirmParams != null) && (confirmParams.ChosenHouseholdInfo != null))
            {
                UInt64 lotId = confirmParams.LotId;
                // If a houseboat was created for a port other than the one just clicked, it is
                // removed before the new selection.
                UInt64 existingCreatedHouseboatId = Model.SelectedPortLotId;
                if ((existingCreatedHouseboatId != UInt64.MaxValue) && (existingCreatedHouseboatId != lotId))
                {
                    Model.RemoveCreatedHouseboat();
                }

                // Marks the clicked lot as selected and refreshes the tags so it is highlighted
                // while the dialog is open.
                Model.SelectedLotId = lotId;
                Model.RefreshMaptags();

                PlayFlowConfirmPurchaseLot.Result result = PlayFlowConfirmPurchaseLot.Result.ConfirmFurnished;

                int currentLotValue = 0;
                int transferLotValue = 0;

                int houseHoldFunds = confirmParams.ChosenHouseholdInfo.HouseholdFunds;
                // Starts as true, so lots that are not ports go straight to pricing. For a free
                // port with no houseboat created yet, it takes the result of the size dialog, and
                // a false result skips pricing and falls through to the cleanup at the end.
                bool isCensoredHouseboatSize = true;
                if (confirmParams.MaptagType == MaptagTypes.UnoccupiedPort)
                {
                    UInt64 createdHouseboatLotId = Model.CreatedHouseboatLotId;
                    if (createdHouseboatLotId == UInt64.MaxValue)
                    {
                        HouseboatSize newSize = HouseboatSize.Disallow;
                        isCensoredHouseboatSize = ChangeHouseboatDialog.Show(false, ref newSize, true);
                        if (isCensoredHouseboatSize && newSize != HouseboatSize.Disallow)
                        {
                            createdHouseboatLotId = Model.CreateHouseboatLot(lotId, newSize);
                        }
                    }

                    if (isCensoredHouseboatSize)
                    {
                        // From here on, the price and dialog refer to the created houseboat lot
                        // instead of the port.
                        lotId = createdHouseboatLotId;
                        Model.SelectedLotId = createdHouseboatLotId;
                        Model.RefreshMaptags();
                    }
                }

                if (isCensoredHouseboatSize && Model.GetLotPrice(lotId, ref currentLotValue, ref transferLotValue))
                {
                    UIBinInfo lotInfo = BinModel.GetLotInfo(lotId);
                    // The dialog is given this method and its original parameter object as well as
                    // the prices and the household's funds.
                    result = PlayFlowConfirmPurchaseLot.Show(lotId,
                                                             currentLotValue, transferLotValue,
                                                             houseHoldFunds,
                                                             this.ConfirmPurchaseTask, confirmParamsParam);

                    // A Zoom answer only clears the selection and returns, keeping any created
                    // houseboat, and does not change the remembered furnish choice.
                    if (result == PlayFlowConfirmPurchaseLot.Result.Zoom)
                    {
                        Model.SelectedLotId = UInt64.MaxValue;
                        Model.RefreshMaptags();
                        return;
                    }
                    else if (result != PlayFlowConfirmPurchaseLot.Result.Cancel && lotInfo != null)
                    {
                        // Any answer other than Cancel or Zoom, with lot info found, is stored as
                        // the furnish choice. That lot then becomes active and the flow moves to
                        // ReadyToPlay.
                        mFurnishResult = result;
                        mChosenLotInfo = BinModel.GetLotInfo(lotId);
                        AssertValidPlayable(mChosenHouseholdInfo, mChosenLotInfo);

                        Model.ActiveLotId = lotId;
                        PlayFlowController.Singleton.ZoopUpdateLotInfo(lotInfo, confirmParams.MouseClickScreen, new FunctionWithParam(this.UpdateLotInfoFunc));
                        GotoReadyToPlayState();

                        return;
                    }
                }
                
                // Reached on Cancel, a refused size, missing lot info or a lot that cannot be
                // priced. Any created houseboat and the lot selection are dropped.
                Model.RemoveCreatedHouseboat();
                Model.SelectedLotId = UInt64.MaxValue;
                Model.RefreshMaptags();
            }
        }

        #endregion
    }
}
