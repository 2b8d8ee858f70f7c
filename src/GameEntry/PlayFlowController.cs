/*
 * Runs the game-entry screen where the player picks a household and a lot. It holds a set of flow
 * objects and sends navigation, bin selections and lot clicks to whichever flow is active. Load
 * creates the single instance, and Initialize builds the flows and panels, hooks the play-flow
 * model's events and then initializes the model; the model's init-complete event picks the first
 * flow from the startup state. The zoop methods animate an image into the household panel and then
 * pass the data to a caller-supplied callback, calling it at once when no animation can run. Lot
 * zoom hides the panels, saving their visibility and maptag filter, and restores them on cancel,
 * while library actions are queued on the simulator as one-shot tasks that show blocking dialogs.
 */
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// One instance, reached through Singleton, exists between Load and Unload; instance members
    /// reach into panel singletons such as PlayFlowHouseholdPanel.Singleton, so they expect those
    /// panels to be loaded.
    /// </summary>
    public class PlayFlowController
    {
        /// <summary>
        /// Built in Initialize: the menu flow comes from PlayFlowMenuPanel.Load, while the CAS,
        /// in-world, import and university flows are constructed directly.
        /// </summary>
        private PlayFlowController.IFlow mMenuFlow;

        private PlayFlowController.IFlow mCASFlow;

        private PlayFlowController.IFlow mInWorldFlow;

        private PlayFlowController.IFlow mImportFlow;

        private PlayFlowController.IFlow mUniversityTravelFlow;

        /// <summary>
        /// The four tutorial flows are created only when the tutorial model reports IsDoTutorial,
        /// and stay null otherwise, so their getters can return null.
        /// </summary>
        private PlayFlowController.IFlow mTutorialMenuFlow;

        private PlayFlowController.IFlow mTutorialCASFlow;

        private PlayFlowController.IFlow mTutorialImportFlow;

        private PlayFlowController.IFlow mTutorialChooseLotFlow;

        /// <summary>
        /// The flow that receives navigation, bin picks and maptag clicks; only ActivateFlow
        /// assigns it, and only ever to a non-null flow.
        /// </summary>
        private PlayFlowController.IFlow mCurrentFlow;

        private ImageDrawable mCursorImage;

        /// <summary>
        /// Lot being zoomed on, or kInvalidId when there is none; OnTriggerDown checks it to send
        /// triggers to the zoom puck instead of the model.
        /// </summary>
        private ulong mZoomLotId = kInvalidId;

        /// <summary>
        /// Lot currently tinted by HighlightLot, or kInvalidId; it is kept so the previous lot can
        /// be reset to white (1, 1, 1) before another lot is tinted.
        /// </summary>
        private ulong mHighlightedLot = kInvalidId;

        /// <summary>
        /// True while the scene mouse handlers are attached, which keeps EnableLotSelection from
        /// adding or removing them twice.
        /// </summary>
        private bool mLotSelectionEnabled;

        /// <summary>
        /// Callbacks saved by the zoop methods and invoked from the matching ...ZoopFinished
        /// handler; starting a new zoop of the same kind overwrites the saved one.
        /// </summary>
        private FunctionWithParam mHouseholdUpdateFunc;

        private FunctionWithParam mLotUpdateFunc;

        /// <summary>
        /// True from the start of a zoop until its finish handler runs, including the immediate
        /// fallback call, which clears it again right away.
        /// </summary>
        private bool mIsHouseholdZooping;

        private bool mIsLotZooping;

        /// <summary>
        /// Handle returned by UIManager.AddTriggerHook; zero means no hook, which Shutdown checks
        /// before removing it.
        /// </summary>
        private uint mTriggerHandle;

        private static PlayFlowController gSingleton;

        /// <summary>
        /// Exit callback given to ZoomOnLot; CancelLotZoom calls it, while ForceCancelZoom drops it
        /// without calling it.
        /// </summary>
        private Function mExitZoomFunc;

        private bool mZoomed;

        /// <summary>
        /// Bin and household panel visibility and the maptag filter, captured by HidePlayFlowUI and
        /// restored by ShowPlayFlowUI; they are only meaningful after a hide.
        /// </summary>
        private bool mBinPanelVisible;

        private bool mHouseholdPanelVisible;

        private MaptagTypes mCurrentMaptagFilter;

        private bool mIsLoaded;

        /// <summary>
        /// Passed as two of FocusOnLot's arguments when MaptagSelected moves the camera to a
        /// clicked lot.
        /// </summary>
        private const float kUseCurrentCameraValue = -100f;

        /// <summary>
        /// Means "none" for every lot, bin-content and highlight id in this class, and is compared
        /// against results such as GetLotForObject and ExportHouseholdFromWorld.
        /// </summary>
        public const ulong kInvalidId = ulong.MaxValue;

        /// <summary>
        /// Bundles a lot click (lot id, maptag type, screen position) with the chosen household;
        /// every value is fixed in the constructor and exposed read-only.
        /// </summary>
        public class ConfirmParams
        {
            private ulong mLotId;

            private MaptagTypes mMaptagType;

            private Vector2 mMouseClickScreen;

            private IExportBinContents mChosenHouseholdInfo;

            public ulong LotId
            {
                get
                {
                    return mLotId;
                }
            }

            public MaptagTypes MaptagType
            {
                get
                {
                    return mMaptagType;
                }
            }

            public Vector2 MouseClickScreen
            {
                get
                {
                    return mMouseClickScreen;
                }
            }

            public IExportBinContents ChosenHouseholdInfo
            {
                get
                {
                    return mChosenHouseholdInfo;
                }
            }

            public ConfirmParams(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen, IExportBinContents chosenHouseholdInfo)
            {
                mLotId = lotId;
                mMaptagType = maptagType;
                mMouseClickScreen = mouseClickScreen;
                mChosenHouseholdInfo = chosenHouseholdInfo;
            }
        }

        /// <summary>
        /// Pairs a target lot id with a chosen household; both values are set once in the
        /// constructor.
        /// </summary>
        public class MergeParams
        {
            private ulong mLotId;

            private IExportBinContents mChosenHouseholdInfo;

            public ulong LotId
            {
                get
                {
                    return mLotId;
                }
            }

            public IExportBinContents ChosenHouseholdInfo
            {
                get
                {
                    return mChosenHouseholdInfo;
                }
            }

            public MergeParams(ulong lotId, IExportBinContents chosenHouseholdInfo)
            {
                mLotId = lotId;
                mChosenHouseholdInfo = chosenHouseholdInfo;
            }
        }
        
        /// <summary>
        /// Passed unchanged through OnNavigation to the current flow, which decides what each value
        /// does.
        /// </summary>
        public enum NavigationType
        {
            Next,
            Back,
            Cancel,
            Play,
            StartTutorial,
            ResumeTutorial,
            EditTown
        }

        /// <summary>
        /// One stage of game entry. ActivateFlow calls Shutdown on the old flow before Startup on
        /// the new one, and the controller forwards navigation, bin picks and maptag clicks to
        /// whichever flow is current.
        /// </summary>
        public interface IFlow
        {
            void Startup();

            void Shutdown();

            void OnNavigation(PlayFlowController.NavigationType navType);

            void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen);

            void BinSelection(IExportBinContents binItem);
        }

        /// <summary>
        /// ID of the cursor thumbnail child that InitCursors looks up inside the cursor layout
        /// window.
        /// </summary>
        private enum ControlId : int
        {
            CursorThumb = 88005892
        }

        /// <summary>
        /// ID under which InitCursors registers the merge cursor window; ShowCursor sets it as the
        /// override cursor and Dispose deregisters it.
        /// </summary>
        private enum CursorId : uint
        {
            CursorMerge = 95343104u
        }

        /// <summary>
        /// This and the other flow getters return null for flows that were never built, such as the
        /// tutorial flows when the tutorial is off, and for the five flows Shutdown clears.
        /// </summary>
        public PlayFlowController.IFlow MenuFlow
        {
            get
            {
                return mMenuFlow;
            }
        }

        public PlayFlowController.IFlow CASFlow
        {
            get
            {
                return mCASFlow;
            }
        }

        public PlayFlowController.IFlow InWorldFlow
        {
            get
            {
                return mInWorldFlow;
            }
        }

        public PlayFlowController.IFlow ImportFlow
        {
            get
            {
                return mImportFlow;
            }
        }

        public PlayFlowController.IFlow TutorialMenuFlow
        {
            get
            {
                return mTutorialMenuFlow;
            }
        }

        public PlayFlowController.IFlow TutorialCASFlow
        {
            get
            {
                return mTutorialCASFlow;
            }
        }

        public PlayFlowController.IFlow TutorialImportFlow
        {
            get
            {
                return mTutorialImportFlow;
            }
        }

        public PlayFlowController.IFlow TutorialChooseLotFlow
        {
            get
            {
                return mTutorialChooseLotFlow;
            }
        }

        public PlayFlowController.IFlow UniversityTravelFlow
        {
            get
            {
                return mUniversityTravelFlow;
            }
        }

        /// <summary>
        /// Shutdown of the old flow always runs before Startup of the new one. Passing null shuts
        /// the current flow down but leaves it as mCurrentFlow, so later navigation still reaches
        /// it; passing the flow that is already current runs its Shutdown and then its Startup.
        /// </summary>
        public void ActivateFlow(PlayFlowController.IFlow newFlow)
        {
            if (mCurrentFlow != null)
            {
                mCurrentFlow.Shutdown();
            }

            if (newFlow != null)
            {
                mCurrentFlow = newFlow;
                newFlow.Startup();
            }
        }

        /// <summary>
        /// Does nothing until some flow has been activated.
        /// </summary>
        public void OnNavigation(PlayFlowController.NavigationType navType)
        {
            if (mCurrentFlow != null)
            {
                mCurrentFlow.OnNavigation(navType);
            }
        }

        /// <summary>
        /// Like OnNavigation, this does nothing until a flow has been activated.
        /// </summary>
        public void BinSelection(IExportBinContents binItem)
        {
            if (mCurrentFlow != null)
            {
                mCurrentFlow.BinSelection(binItem);
            }
        }

        /// <summary>
        /// Filter what maptags to show based upon the value provided.
        /// </summary>
        /// <param name="maptagFilter">MaptagTypes.None disables lot selection, any other value enables it</param>
        public void ShowMaptags(MaptagTypes maptagFilter)
        {
            Model.CurrentMaptagFilter = maptagFilter;
            // EnableLotSelection ignores repeat requests, so calling this twice with non-None
            // filters attaches the scene mouse handlers only once.
            this.EnableLotSelection(maptagFilter != MaptagTypes.None);
        }

        /// <summary>
        /// With what is currently selected, refresh the maptags with the new validities based upon selection
        /// </summary>
        public void RefreshMaptags()
        {
            Model.RefreshMaptags();
        }

        public bool IsHouseholdZooping
        {
            get
            {
                return mIsHouseholdZooping;
            }
        }

        public bool IsLotZooping
        {
            get
            {
                return mIsLotZooping;
            }
        }

        /// <summary>
        /// Zoop the household panel from where the currently selected bin item is located to the petal
        /// </summary>
        /// <param name="householdInfo">The newly selected bin item</param>
        /// <param name="finishedFunc">Function to execute when Zoop is done</param>
        public void ZoopUpdateHouseholdPanel(IExportBinContents householdInfo, FunctionWithParam finishedFunc)
        {
            // The image comes from the bin panel while the start area comes from the info panel;
            // if the image is null or the area is Rect.Empty, the overload below skips the
            // animation and delivers the data at once.
            UIImage srcImage = PlayFlowBinPanel.Singleton.SelectedItemImage;
            Rect srcRect = PlayFlowInfoPanel.Singleton.SelectedItemArea;

            ZoopUpdateHouseholdPanel(srcImage, srcRect, householdInfo, finishedFunc);
        }

        /// <summary>
        /// Zoop the household from where the mouse click screen position is and then continue to zoop the selected information from there
        /// </summary>
        public void ZoopUpdateHouseholdLotPanel(UIBinInfo lotInfo, Vector2 mouseClickScreen, FunctionWithParam householdUpdateFunc, FunctionWithParam lotUpdateFunc)
        {
            // The household image is made from the lot's household id, and the zoop starts from a
            // zero-size rectangle at the click point. The lot zoop is started right after the
            // household one without waiting for it. The household zoop goes first because it also
            // clears the panel's lot info, so running it second could erase an update the lot
            // callback had already made on the immediate fallback path.
            UIImage srcImage = PlayFlowHouseholdPanel.Singleton.CreateHouseholdImageHide(lotInfo.HouseholdId);

            ZoopUpdateHouseholdPanel(srcImage, new Rect(mouseClickScreen, mouseClickScreen), lotInfo, householdUpdateFunc);
            ZoopUpdateLotInfo(lotInfo, mouseClickScreen, lotUpdateFunc);
        }
        
        /// <summary>
        /// Zoop the household panel from where the currently selected bin item is located to the petal
        /// and afterwards continue to zoop to the selected lot
        /// </summary>
        /// <param name="lotInfo">The newly selected lot information</param>
        /// <param name="householdImage">The image to be used for zooping the household bin item</param>
        /// <param name="householdRect">The starting location of the household zoop</param>
        /// <param name="lotImage">The image to be used for zooping the lot info</param>
        /// <param name="lotRect">The location of the lot image</param>
        /// <param name="householdUpdateFunc">Function to execute when Household Zoop is done</param>
        /// <param name="lotUpdateFunc">Function to execute when Lot Zoop is done</param>
        public void ZoopUpdateHouseholdLotPanel(UIBinInfo lotInfo, UIImage householdImage, Rect householdRect, UIImage lotImage, Rect lotRect, FunctionWithParam householdUpdateFunc, FunctionWithParam lotUpdateFunc)
        {            
            // Same order as the click-based overload: the household zoop, which also clears the
            // lot slot, is started before the lot zoop.
            ZoopUpdateHouseholdPanel(householdImage, householdRect, lotInfo, householdUpdateFunc);
            ZoopUpdateLotInfo(lotImage, lotRect, lotInfo, lotUpdateFunc);
        }

        /// <summary>
        /// Take a bin item as the actual export data and zoop it to the position in the petal
        /// </summary>
        /// <param name="householdInfo">The export bin item that was selected.</param>
        private void ZoopUpdateHouseholdPanel(UIImage zoopImage, Rect srcRect, object householdInfo, FunctionWithParam finishedFunc)
        {
            // Cleared again by HouseholdZoopFinished; on the fallback path that happens before
            // this method returns.
            mIsHouseholdZooping = true;

            // Clear the data first
            PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(kInvalidId, null, 0, 0);
            // Both the household and lot slots are emptied before the new data arrives, so the
            // panel shows no stale entries while the image is in flight.
            PlayFlowHouseholdPanel.Singleton.SetLotInfo(kInvalidId, null, 0);

            // Saved here because HouseholdZoopFinished, not this method, calls it; the payload is
            // passed on as an object, either an export bin item or a UIBinInfo.
            mHouseholdUpdateFunc = finishedFunc;

            Rect dstRect = PlayFlowHouseholdPanel.Singleton.HouseholdIconArea;

            // The animation runs only when there is an image, both rectangles are non-empty and
            // PlayFlowZoop.Zoop accepts the request; a false return from Zoop also falls through
            // to the direct call.
            if  ((zoopImage != null) && 
                 (srcRect != Rect.Empty) && 
                 (dstRect != Rect.Empty) &&
                 PlayFlowZoop.Zoop(zoopImage, srcRect, dstRect, householdInfo, HouseholdZoopFinished))
            {
                return;
            }                   

            // Invalid source for the zoop, just send off the thing directly
            HouseholdZoopFinished(householdInfo);
        }

        /// <summary>
        /// Take a lot info as the actual lot info and zoop it to the position in the petal
        /// </summary>
        /// <param name="lotInfo">The lot info that was selected.</param>
        public void ZoopUpdateLotInfo(UIBinInfo lotInfo, Vector2 mouseClickScreen, FunctionWithParam finishedFunc)
        {
            // A zero-size rectangle at the click point; a click at (300, 200) gives a start
            // rectangle from (300, 200) to (300, 200).
            Rect srcRect = new Rect(mouseClickScreen, mouseClickScreen);
            UIImage lotImage = PlayFlowHouseholdPanel.Singleton.CreateLotImageHide(lotInfo.LotId);

            ZoopUpdateLotInfo(lotImage, srcRect, lotInfo, finishedFunc);
        }

        public void ZoopUpdateLotInfo(UIImage lotImage, Rect srcRect, UIBinInfo lotInfo, FunctionWithParam finishedFunc)
        {
            // Reset in LotZoopFinished; on the fallback path that happens before this method
            // returns.
            mIsLotZooping = true;

            // Clear the data first
            PlayFlowHouseholdPanel.Singleton.SetLotInfo(kInvalidId, null, 0);

            // Only LotZoopFinished calls this callback, and it passes the lot info payload.
            mLotUpdateFunc = finishedFunc;

            Rect dstRect = PlayFlowHouseholdPanel.Singleton.LotIconArea;

            // Same guards as the household zoop, with the panel's lot icon area as the target.
            if  ((srcRect != Rect.Empty) && 
                 (lotImage != null) &&
                 (dstRect != Rect.Empty) && 
                 PlayFlowZoop.Zoop(lotImage, srcRect, dstRect, lotInfo, LotZoopFinished))
            {
                return;
            }

            // Invalid source for the zoop, just send off the thing directly
            LotZoopFinished(lotInfo);
        }

        /// <summary>
        /// Runs when PlayFlowZoop finishes, or directly on fallback. The payload is tried as an
        /// export bin item first and then as a UIBinInfo, and the callback gets whichever matches;
        /// any other payload, including null, clears the flag but calls nothing.
        /// </summary>
        private void HouseholdZoopFinished(object binItemParam)
        {
            mIsHouseholdZooping = false;

            IExportBinContents binItem = binItemParam as IExportBinContents;
            if (binItem != null)
            {
                mHouseholdUpdateFunc(binItem);
                return;
            }

            UIBinInfo lotInfo = binItemParam as UIBinInfo;
            if (lotInfo != null)
            {
                mHouseholdUpdateFunc(lotInfo);
            }
        }

        /// <summary>
        /// Only a UIBinInfo payload reaches the callback; anything else just clears the flag.
        /// </summary>
        private void LotZoopFinished(object lotInfoParam)
        {
            mIsLotZooping = false;

            UIBinInfo lotInfo = lotInfoParam as UIBinInfo;
            if (lotInfo != null)
            {
                mLotUpdateFunc(lotInfo);
            }
        }

        /// <summary>
        /// Calls made while already zoomed are ignored, which keeps the first lot and exit
        /// callback. Saving stays off until ForceCancelZoom turns it back on. The panels are hidden
        /// before the zoom puck appears so their state can be restored later, and the lot's sims
        /// are hidden with ShowSims(lot, false) until the zoom ends.
        /// </summary>
        public void ZoomOnLot(ulong lotId, Function exitFunc)
        {
            if (!mZoomed)
            {
                // Disable saving while doing the zoom
                Responder.Instance.OptionsModel.UIDisableSave = true;

                mExitZoomFunc = exitFunc;
                mZoomLotId = lotId;

                HidePlayFlowUI();

                ZoomPuck.Singleton.Show(true, lotId);
                Model.ShowSims(mZoomLotId, false);
                Model.ZoomOnLot(lotId);

                mZoomed = true;
            }
        }

        public void CancelLotZoom()
        {
            if (mZoomed)
            {
                // Copied before ForceCancelZoom nulls mExitZoomFunc. The callback therefore runs
                // after the UI has been restored and mZoomed is false, so it may start a new zoom.
                Function savedExitFunc = mExitZoomFunc;
                ForceCancelZoom();

                 if (savedExitFunc != null)
                 {
                     savedExitFunc();
                 }                
            }
        }

        /// <summary>
        /// Ends a zoom without calling the exit callback, and does nothing when not zoomed. It
        /// undoes ZoomOnLot: it leaves the model zoom, restores the saved panels and filter, hides
        /// the zoom puck, shows the lot's sims again and re-enables saving.
        /// </summary>
        public void ForceCancelZoom()
        {
            if (mZoomed)
            {
                mZoomed = false;
                mExitZoomFunc = null;

                Model.ExitLotZoom();

                ShowPlayFlowUI();
                ZoomPuck.Singleton.Show(false, 0);

                // Resetting mZoomLotId here sends triggers back to the model in OnTriggerDown.
                if (mZoomLotId != kInvalidId)
                {
                    Model.ShowSims(mZoomLotId, true);
                    mZoomLotId = kInvalidId;
                }

                // Enable saving after doing this zoom
                Responder.Instance.OptionsModel.UIDisableSave = false;
            }
        }

        /// <summary>
        /// The bin and household panel visibility and the current filter are saved first, because
        /// ShowPlayFlowUI restores those three from the saved copies. The instructions, puck and
        /// info panel are not saved: ShowPlayFlowUI always shows the puck and instructions and
        /// leaves the info panel hidden. A second hide without a show in between saves the
        /// already-hidden state.
        /// </summary>
        public void HidePlayFlowUI()
        {
            mBinPanelVisible = PlayFlowBinPanel.Singleton.Visible;
            mHouseholdPanelVisible = PlayFlowHouseholdPanel.Singleton.Visible;
            mCurrentMaptagFilter = Model.CurrentMaptagFilter;

            PlayFlowBinPanel.Singleton.Visible = false;
            PlayFlowHouseholdPanel.Singleton.Visible = false;
            // A filter of None also detaches the scene mouse handlers, so lot clicks and hover
            // tinting stop while the UI is hidden.
            Singleton.ShowMaptags(MaptagTypes.None);
            PlayFlowInstructions.Singleton.Visible = false;
            PlayFlowPuck.gSingleton.Visible = false;
            PlayFlowInfoPanel.Singleton.Visible = false;
        }

        public void ShowPlayFlowUI()
        {
            PlayFlowBinPanel.Singleton.Visible = mBinPanelVisible;
            PlayFlowHouseholdPanel.Singleton.Visible = mHouseholdPanelVisible;

            PlayFlowPuck.gSingleton.Visible = true;
            PlayFlowInstructions.Singleton.Visible = true;

            // Re-applying the saved filter reattaches the scene handlers unless the saved filter
            // was None.
            Singleton.ShowMaptags(mCurrentMaptagFilter);
        }

        /// <summary>
        /// The load-save button appears only when the moving world was saved. The bin item is
        /// looked up by content id; if it is found, it is selected in the grid and, when the import
        /// flow is a PlayFlowImportFlow, approved with the bin model's export info for the same id.
        /// If it is not found, both steps are skipped.
        /// </summary>
        public void TriggerMovingArrival(ulong binID, bool wasMovingWorldSaved)
        {
            if (wasMovingWorldSaved)
            {
                PlayFlowPuck.gSingleton.ShowLoadSaveFromMoveButton();
            }
            IExportBinContents binItem = PlayFlowBinPanel.Singleton.FindGridItemByContentId(binID);
            if (binItem != null)
            {
                PlayFlowBinPanel.Singleton.SelectMatchingGridItem(binItem);

                PlayFlowImportFlow importFlow = ImportFlow as PlayFlowImportFlow;
                if (importFlow != null)
                {
                    importFlow.HouseholdSelectApproved(Responder.Instance.BinModel.FindExportBinInfo(binID));
                }
            }
        }
        
        /// <summary>
        /// Each library action is queued on the simulator instead of running here; the queued task
        /// shows dialogs whose Show calls return the player's choice.
        /// </summary>
        public void ShareFromLibrary(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(this.ShareConfirmTask, info));
        }

        public void ShareFromWorld(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(this.ShareFromWorldTask, info));
        }

        public void DeleteFromLibrary(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(this.DeleteFromLibraryConfirmTask, info));
        }

        public void HideLibraryPackage(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(this.HideLibraryPackageConfirmTask, info));
        }

        public void UnhideAllLibraryPackages()
        {
            Simulator.AddObject(new OneShotFunctionTask(this.UnhideAllLibraryPackagesTask));
        }

        /// <summary>
        /// Takes two strings from an input dialog, shares the export bin item with them and reports
        /// success or failure; a payload that is not a UIBinInfo does nothing.
        /// </summary>
        private void ShareConfirmTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string caption = localizationModel.LocalizeString("Ui/Caption/Global:Share", new object[0]);
            string prompt = localizationModel.LocalizeString("Ui/Caption/Global:ShareDialogPrompt", new object[0]);
            string help = localizationModel.LocalizeString("Ui/Caption/Global:ShareSecondDialogPrompt", new object[0]);
            // A null result skips sharing entirely; otherwise result[0] and result[1] are passed
            // to the share call.
            List<string> result = TwoStringInputDialog.Show(caption, prompt, help, "", "", "", "", true);
            if (result != null)
            {
                
                // The overlay and progress dialog bracket the share call and are closed in reverse
                // order before any message is shown.
                ScreenCaptureOverlay.Display(true);
                ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/Global:Processing", new object[0]), false);
                bool shared = Responder.Instance.EditTownModel.ShareFromExportBin(info, result[0], result[1]);
                ProgressDialog.Close();
                ScreenCaptureOverlay.Display(false);

                string caption2 = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemShare", new object[0]);
                // The first entered string fills the message parameter in both the success and
                // failure texts.
                string message = localizationModel.LocalizeString(shared ? "Ui/Caption/GameEntry/EditTown:ShareSuccess" : "Ui/Caption/GameEntry/EditTown:ShareFailed", new object[]{result[0]});
                
                if (shared)
                {
                    SimpleMessageDialog.Show(caption2, message, ModalDialog.PauseMode.PauseSimulator, new Vector2 (-1, -1), "ui_cas_save_success", "ui_hardwindow_close");
                    // Only a successful share marks the bin for an update.
                    PlayFlowBinPanel.Singleton.BinNeedsUpdate();
                }
                else
                {
                    SimpleMessageDialog.Show(caption2, message, ModalDialog.PauseMode.PauseSimulator, new Vector2 (-1, -1), "ui_error", "ui_hardwindow_close");
                }
            }
           
        }
        

        /// <summary>
        /// Unlike ShareConfirmTask, this first exports the household from the world and then shares
        /// the new export bin entry it produced.
        /// </summary>
        private void ShareFromWorldTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            EditTownConfirmExport.Result cancelExportDialogResult = EditTownConfirmExport.Show(info);

            // Cancel stops here; any other result continues, and ExportWithLot decides whether the
            // lot is exported along with the household.
            if (cancelExportDialogResult == EditTownConfirmExport.Result.Cancel)
            {
                return;
            }

            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;


            string caption = localizationModel.LocalizeString("Ui/Caption/Global:Share", new object[0]);
            string prompt = localizationModel.LocalizeString("Ui/Caption/Global:ShareDialogPrompt", new object[0]);
            string help = localizationModel.LocalizeString("Ui/Caption/Global:ShareSecondDialogPrompt", new object[0]);
            List<string> result = TwoStringInputDialog.Show(caption, prompt, help, "", "", "", "", true);
            if (result != null)
            {
                // Stays false if the export returns kInvalidId or the new entry cannot be found,
                // so both cases show the failure message.
                bool shareFlag = false;
                ScreenCaptureOverlay.Display(true);
                ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/Global:Processing", new object[0]), false);
                IEditTownModel model = Responder.Instance.EditTownModel;
                ulong id = model.ExportHouseholdFromWorld(info, cancelExportDialogResult == EditTownConfirmExport.Result.ExportWithLot);
                if (id != kInvalidId)
                {
                    // info is replaced by the exported entry, since ShareFromExportBin works on
                    // export bin items.
                    info = model.FindExportBinInfo(id);
                    if (info != null)
                    {
                        shareFlag = model.ShareFromExportBin(info, result[0], result[1]);
                    }
                }
                ProgressDialog.Close();
                ScreenCaptureOverlay.Display(false);

                string caption2 = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemShare", new object[0]);
                string message = localizationModel.LocalizeString(shareFlag ? "Ui/Caption/GameEntry/EditTown:ShareSuccess" : "Ui/Caption/GameEntry/EditTown:ShareFailed", new object[]{result[0]});
                
                if (shareFlag)
                {
                    SimpleMessageDialog.Show(caption2, message, ModalDialog.PauseMode.PauseSimulator, new Vector2 (-1, -1), "ui_cas_save_success", "ui_hardwindow_close");
                    PlayFlowBinPanel.Singleton.BinNeedsUpdate();
                }
                else
                {
                    SimpleMessageDialog.Show(caption2, message, ModalDialog.PauseMode.PauseSimulator, new Vector2 (-1, -1), "ui_error", "ui_hardwindow_close");
                }
            }
        }

        /// <summary>
        /// The confirmation text names the item by household name, else lot address, else an empty
        /// string.
        /// </summary>
        private void DeleteFromLibraryConfirmTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            string id = "";
            if (info.HouseholdName != null)
            {
                id = info.HouseholdName;
            }
            else if (info.LotAddress != null)
            {
                id = info.LotAddress;
            }

            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            string dialogText = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ExportConfirmDelete", new object[]{id});

            // On accept, the item is deleted, the selection is cleared to kInvalidId, the info
            // panel is reset and the bin refreshed. Then the import flow's Startup runs directly
            // rather than through ActivateFlow, so mCurrentFlow is unchanged and no Shutdown runs
            // first.
            bool deleteFlag = AcceptCancelDialog.Show(dialogText);
            if (deleteFlag)
            {
                Responder.Instance.EditTownModel.DeleteFromExportBin(info);
                Model.SelectedBinContentId = kInvalidId;
                PlayFlowInfoPanel.Singleton.Reset();
                PlayFlowBinPanel.Singleton.BinNeedsUpdate();
                Singleton.ImportFlow.Startup();
            }
        }

        /// <summary>
        /// Uses the same naming and refresh steps as the delete task, but hides the package instead
        /// of deleting it.
        /// </summary>
        private void HideLibraryPackageConfirmTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            string id = "";
            if (info.HouseholdName != null)
            {
                id = info.HouseholdName;
            }
            else if (info.LotAddress != null)
            {
                id = info.LotAddress;
            }

            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string dialogText = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmHideLibraryFamily", new object[]{id});

            bool deleteFlag = AcceptCancelDialog.Show(dialogText);
            if (deleteFlag)
            {
                Responder.Instance.EditTownModel.HidePackegeFromExportBin(info);
                Model.SelectedBinContentId = kInvalidId;
                PlayFlowInfoPanel.Singleton.Reset();
                PlayFlowBinPanel.Singleton.BinNeedsUpdate();
                Singleton.ImportFlow.Startup();
            }
        }

        /// <summary>
        /// Needs no item. On accept it unhides every package, resets the info panel, refreshes the
        /// bin and restarts the import flow; unlike delete and hide, it leaves the selected bin id
        /// as it is.
        /// </summary>
        private void UnhideAllLibraryPackagesTask()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string dialogText = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmShowHiddenLibraryItems", new object[0]);

            bool deleteFlag = AcceptCancelDialog.Show(dialogText);
            if (deleteFlag)
            {
                Responder.Instance.EditTownModel.UnhideAllExportBinPackages();
                PlayFlowInfoPanel.Singleton.Reset();
                PlayFlowBinPanel.Singleton.BinNeedsUpdate();
                Singleton.ImportFlow.Startup();
            }
        }

        /// <summary>
        /// Handles the model's MaptagSelected event. The camera moves to the lot before the flow
        /// hears about the click, and neither happens while no flow is active.
        /// </summary>
        private void MaptagSelected(ulong lotId, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {

            if (mCurrentFlow != null)
            {
                CameraController.FocusOnLot(lotId, kUseCurrentCameraValue, kUseCurrentCameraValue, 1);
                mCurrentFlow.MaptagSelected(lotId, maptagType, mouseClickScreen);
            }

        }

        /// <summary>
        /// Raised by the model once initialization completes; it shows the puck and the welcome
        /// instruction, then chooses and starts the first flow.
        /// </summary>
        public void OnModelInitComplete(PlayFlowStartupState startupState)
        {
            PlayFlowPuck.Show(true);
            PlayFlowInstructions.Singleton.ShowInstruction(PlayFlowInstructions.InstructionType.Welcome);
            this.InitControllerState(startupState);
        }

        /// <summary>
        /// Acts only on left clicks and only when a flow is active. The clicked object is mapped to
        /// its lot, and any lot whose validity is not Invalid goes to the flow with
        /// MaptagTypes.None and the click position; returning true marks the click as handled, and
        /// every other case returns false.
        /// </summary>
        private bool OnSceneMouseDown(WindowBase w, ref ScenePickArgs args)
        {
            if ((mCurrentFlow != null) && (args.mMouseEvent.MouseKey == MouseKeys.kMouseLeft))
            {
                ulong lotId = Responder.Instance.PlayFlowModel.GetLotForObject(args.mObjectId);
                if (lotId != kInvalidId)
                {                    
                    LotValidity validity = LotValidity.Invalid;
                    if (lotId != kInvalidId)
                    {
                        validity = Model.GetLotValidity(lotId);
                    }

                    if (validity != LotValidity.Invalid)
                    {
                        mCurrentFlow.MaptagSelected(lotId, MaptagTypes.None, args.mMouseEvent.MousePosition);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tints the lot under the mouse: white (1, 1, 1) for Invalid, red (2, 0, 0) for
        /// Unavailable and green (0, 2, 0) for Valid. Over empty ground lotId is kInvalidId, so the
        /// Invalid case calls HighlightLot(kInvalidId, ...), which resets the previously tinted lot
        /// to white. The method always returns false.
        /// </summary>
        private bool OnSceneMouseMove(WindowBase w, ref ScenePickArgs args)
        {
            IPlayFlowModel model = Responder.Instance.PlayFlowModel;
            ulong lotId = model.GetLotForObject(args.mObjectId);
            LotValidity validity = LotValidity.Invalid;
            if (lotId != kInvalidId)
            {
                validity = model.GetLotValidity(lotId);
            }

            switch (validity)
            {
                case LotValidity.Invalid:
                    HighlightLot(lotId, 1.0f, 1.0f, 1.0f);
                    break;
                case LotValidity.Unavailable:
                    HighlightLot(lotId, 2.0f, 0.0f, 0.0f);
                    break;
                case LotValidity.Valid:
                    HighlightLot(lotId, 0.0f, 2.0f, 0.0f);
                    break;
            }

            return false;
        }

        /// <summary>
        /// Applies the same colour mapping as OnSceneMouseMove to the lot of a focused map tag.
        /// </summary>
        private void OnMaptagFocused(ulong lotId, MaptagTypes maptagType, bool hasFocus)
        {
            IPlayFlowModel model = Responder.Instance.PlayFlowModel;

            LotValidity validity = LotValidity.Invalid;
            if (lotId != kInvalidId)
            {
                validity = model.GetLotValidity(lotId);
            }

            switch (validity)
            {
                case LotValidity.Invalid:
                    HighlightLot(lotId, 1.0f, 1.0f, 1.0f);
                    break;
                case LotValidity.Unavailable:
                    HighlightLot(lotId, 2.0f, 0.0f, 0.0f);
                    break;
                case LotValidity.Valid:
                    HighlightLot(lotId, 0.0f, 2.0f, 0.0f);
                    break;
            }
        }

        /// <summary>
        /// Read from Responder on each access rather than stored in a field.
        /// </summary>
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
        /// Based upon the startup state, choose the flow controller for what comes
        /// back next.  This is to check to resume the proper flow
        /// </summary>
        /// <param name="state">The initial startup state of this model</param>
        private void InitControllerState(PlayFlowStartupState state)
        {
            // States with no case leave newFlow null, as does a tutorial state when its flow was
            // not built; ActivateFlow then shuts down any current flow and starts nothing.
            PlayFlowController.IFlow newFlow = null;

            switch (state)
            {
                case PlayFlowStartupState.MainMenuNewGame:
                case PlayFlowStartupState.InWorldChangeHousehold:
                case PlayFlowStartupState.EditTownChangeHousehold:
                    newFlow = this.MenuFlow;
                    break;

                case PlayFlowStartupState.MainMenuNewGameRunTutorial:
                    newFlow = this.TutorialMenuFlow;
                    break;

                case PlayFlowStartupState.TutorialChooseLot:
                    newFlow = TutorialChooseLotFlow;
                    break;

                case PlayFlowStartupState.CancelTutorial:
                case PlayFlowStartupState.MovingToNewWorld:
                    newFlow = this.ImportFlow;
                    break;

                case PlayFlowStartupState.ReturnFromCAS:
                    newFlow = this.CASFlow;
                    break;

                case PlayFlowStartupState.ReturnFromCASTutorial:
                    newFlow = this.TutorialCASFlow;
                    break;

                case PlayFlowStartupState.UniversityTravel:
                    newFlow = this.UniversityTravelFlow;
                    break;
            }

            ActivateFlow(newFlow);
        }

        /// <summary>
        /// Does nothing when the lot is already highlighted, even if a different colour is asked
        /// for, so a lot keeps its first tint until the highlight moves. Otherwise the previous lot
        /// is reset to (1, 1, 1) and the new one tinted; for example, moving from green lot A onto
        /// empty ground resets A to white and records kInvalidId.
        /// </summary>
        protected void HighlightLot(ulong lotId, float red, float green, float blue)
        {
            if (mHighlightedLot != lotId)
            {
                if (mHighlightedLot != kInvalidId)
                {
                    World.LotSetHighlightColor(mHighlightedLot, 1.0f, 1.0f, 1.0f);
                }

                mHighlightedLot = lotId;
                if (mHighlightedLot != kInvalidId)
                {
                    World.LotSetHighlightColor(mHighlightedLot, red, green, blue);
                }
            }
        }

        /// <summary>
        /// When there is no scene window, nothing changes and the flag keeps its value, so a later
        /// call can still attach or detach the handlers.
        /// </summary>
        private void EnableLotSelection(bool enable)
        {
            SceneMgrWindow window = UIManager.GetSceneWindow();

            if (enable)
            {
                if ((!mLotSelectionEnabled) && (window != null))
                {
                    window.GameMouseDown += OnSceneMouseDown;
                    window.GameMouseMove += OnSceneMouseMove;
                    mLotSelectionEnabled = true;
                }
            }
            else
            {
                if ((mLotSelectionEnabled) && (window != null))
                {
                    window.GameMouseDown -= OnSceneMouseDown;
                    window.GameMouseMove -= OnSceneMouseMove;
                    mLotSelectionEnabled = false;
                }
            }
        }

        /// <summary>
        /// The export bin is populated before the panels load, and the flows and panels exist
        /// before the model events are hooked. Model.Initialize comes last, so OnModelInitComplete,
        /// which activates a flow, runs after everything it uses has been set up.
        /// </summary>
        private void Initialize()
        {
            BinModel.PopulateExportBin();

            this.mCASFlow = new PlayFlowCASFlow();
            this.mInWorldFlow = new PlayFlowInWorldFlow();
            this.mImportFlow = new PlayFlowImportFlow();
            this.mUniversityTravelFlow = new PlayFlowUniversityTravelFlow();

            this.mMenuFlow = PlayFlowMenuPanel.Load();
            PlayFlowInstructions.Load();
            PlayFlowPuck.Load();
            PlayFlowHouseholdPanel.Load();
            PlayFlowBinPanel.Load();
            ZoomPuck.Load();
            PlayFlowZoop.Load();
            PlayFlowInfoPanel.Load();
            PlayFlowUniversityRentPanel.Load();

            if (Responder.Instance.TutorialModel.IsDoTutorial)
            {
                mTutorialCASFlow = new PlayFlowTutorialCASFlow();
                mTutorialImportFlow = new PlayFlowTutorialImportFlow();
                mTutorialChooseLotFlow = new PlayFlowTutorialChooseLotFlow();
                mTutorialMenuFlow = PlayFlowTutorialMenuPanel.Load();
            }
            InitCursors();

            mIsLoaded = true;

            Model.MaptagSelected += this.MaptagSelected;
            Model.MaptagFocused += OnMaptagFocused;
            Model.OnModelInitComplete += OnModelInitComplete;

            MapTagController.Instance.MapTagFilter = MapTagFilterType.All;

            // A permanent trigger hook on the puck; OnTriggerDown sends its triggers to the zoom
            // puck during a zoom and to the model otherwise.
            mTriggerHandle = UIManager.AddTriggerHook(PlayFlowPuck.gSingleton, "gameEntry", TriggerActivationMode.kPermanent, 0, true);
            PlayFlowPuck.gSingleton.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);

            Model.Initialize();
        }

        /// <summary>
        /// First leaves any zoom, which also re-enables saving. It then removes the trigger hook,
        /// shuts down the current flow, detaches lot selection, resets the highlight, unloads the
        /// panels and unhooks the model events before shutting the model down.
        /// </summary>
        private void Shutdown()
        {
            ForceCancelZoom();

            if (mTriggerHandle != 0)
            {
                UIManager.RemoveTriggerHook(mTriggerHandle);
                mTriggerHandle = 0;
            }

            if (mCurrentFlow != null)
            {
                CancelLotZoom();
                mCurrentFlow.Shutdown();
            }

            // Clean up highlighted lot, no matter which flow was in effect or active
            ShowMaptags(MaptagTypes.None);

            // Resets the last tinted lot to white, regardless of which flow was active.
            if (mHighlightedLot != kInvalidId)
            {
                World.LotSetHighlightColor(mHighlightedLot, 1.0f, 1.0f, 1.0f);
            }

            PlayFlowPuck.Show(false);

            PlayFlowInstructions.Unload();
            PlayFlowMenuPanel.Unload();
            PlayFlowPuck.Unload();
            PlayFlowHouseholdPanel.Unload();
            PlayFlowBinPanel.Unload();
            PlayFlowTutorialMenuPanel.Unload();
            ZoomPuck.Unload();
            PlayFlowZoop.Unload();
            PlayFlowInfoPanel.Unload();
            PlayFlowUniversityRentPanel.Unload();
            

            mMenuFlow = null;
            mCASFlow = null;
            mInWorldFlow = null;
            mImportFlow = null;
            mUniversityTravelFlow = null;

            Model.MaptagSelected -= MaptagSelected;
            Model.MaptagFocused -= OnMaptagFocused;
            Model.OnModelInitComplete -= OnModelInitComplete;
            Model.Shutdown();

            mIsLoaded = false;
        }

        /// <summary>
        /// Loads the cursor layout, makes its first exported window visible and registers that
        /// window as the merge cursor with offset (20, 22). The thumbnail child's drawable is kept
        /// in mCursorImage.
        /// </summary>
        private void InitCursors()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("GameEntryCursors", 0u);

            Layout layout = UIManager.LoadLayout(key);

            WindowBase cursorWindow = layout.GetWindowByExportID(1);
            cursorWindow.Visible = true;

            Window cursorThumb = cursorWindow.GetChildByID((uint)ControlId.CursorThumb, true) as Window;
            this.mCursorImage = (cursorThumb.Drawable as ImageDrawable);

            UIManager.RegisterWindowCursor((uint)CursorId.CursorMerge, cursorWindow, new Vector2(20f, 22f));
        }

        /// <summary>
        /// Runs from Unload after Shutdown has already unloaded the puck, which is why the puck
        /// singleton is checked before unhooking.
        /// </summary>
        private void Dispose()
        {
            if (PlayFlowPuck.gSingleton != null)
            {
                PlayFlowPuck.gSingleton.TriggerDown -= OnTriggerDown;
            }

            UIManager.DeRegisterWindowCursor((uint)CursorId.CursorMerge);
        }

        public static PlayFlowController Singleton
        {
            get
            {
                return gSingleton;
            }
        }

        /// <summary>
        /// gSingleton is assigned before Initialize, so code reached from Initialize, including the
        /// ShowMaptags call made through Singleton, sees the new instance. Any existing instance is
        /// replaced without being unloaded.
        /// </summary>
        public static void Load()
        {
            gSingleton = new PlayFlowController();
            gSingleton.Initialize();
        }

        /// <summary>
        /// Does nothing when no instance is loaded; otherwise it runs Shutdown before Dispose and
        /// then drops the instance.
        /// </summary>
        public static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton.Shutdown();
                gSingleton.Dispose();
                gSingleton = null;
            }
        }

        /// <summary>
        /// Uses the cursor registered in InitCursors; HideCursor passes 0 to remove the override.
        /// </summary>
        public static void ShowCursor()
        {
            UIManager.SetOverrideCursor((uint)CursorId.CursorMerge);
        }

        public static void HideCursor()
        {
            UIManager.SetOverrideCursor(0);
        }

        /// <summary>
        /// During a lot zoom, keyed on mZoomLotId rather than mZoomed, triggers go only to the zoom
        /// puck.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            if (mZoomLotId != kInvalidId)
            {
                ZoomPuck.Singleton.ForwardTrigger(sender, eventArgs);
                return;
            }

            Model.ForwardTrigger(sender, eventArgs);
        }

        /// <summary>
        /// Returns false when no controller is loaded; otherwise it compares the current flow with
        /// the university travel flow by reference.
        /// </summary>
        public static bool IsCurrentFlowUniversity()
        {
            if (gSingleton != null && gSingleton.mCurrentFlow == gSingleton.mUniversityTravelFlow)
            {
                return true;
            }
            return false;
        }
    }
}
