/*
 * Places a lot or household chosen from a bin onto a lot the player picks on the town map, and
 * also runs a step-by-step wizard that places commercial lots one subtype at a time.
 * SetItemToPlace stores the item and its source. Map picks go through OnLotPick or
 * OnMaptagSelection to OnSelection, which either warns or queues a simulator task such as
 * PlaceLotTask, ConfirmPurchaseTask or PlaceHouseholdTask. In the wizard, mPlacingLot indexes
 * mLotTypesToPrompt, and GetWizardLotToPlace either selects the next lot to place or highlights a
 * fixed target lot that waits for AutoPlace, ManualPlace or a skip. mPlacing blocks new picks
 * while a queued task runs, and the houseboat helpers create a houseboat lot on a port before
 * placement and remove it again when placement is abandoned.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.GameEntry
{
    public class EditTownPlaceTool : EditTownTool
    {
        /// <summary>
        /// Created lazily by Instance and cleared by Dispose, so the next access to Instance builds
        /// a fresh tool.
        /// </summary>
        private static EditTownPlaceTool sInstance;
        /// <summary>
        /// Source of mInfo. OnSelection acts on an empty lot only when this is not
        /// InfoSource.Unknown and mInfo is set; OnToolDeselected resets both.
        /// </summary>
        private InfoSource mFrom;
        private UIBinInfo mInfo;
        /// <summary>
        /// True while a queued placement or purchase task is pending or running. OnLotPick and
        /// OnMaptagSelection ignore picks while it is set, and every task path clears it again.
        /// </summary>
        private bool mPlacing;
        /// <summary>
        /// Records whether OnSkipLot is subscribed to the puck's CancelClicked, so the handler is
        /// added at most once and removed only if it was added.
        /// </summary>
        private bool mLocalCancel;
        /// <summary>
        /// Subtype whose fixed target lot is waiting for AutoPlace or ManualPlace.
        /// GetWizardLotToPlace resets it to the enum's zero value on entry, and AutoPlaceLotTask
        /// resets it after placing.
        /// </summary>
        internal CommercialLotSubType CurrentlyForceLocatingCategory;
        /// <summary>
        /// Wizard steps taken in enumeration order. The Value is the display text passed into the
        /// placement captions.
        /// </summary>
        private Dictionary<CommercialLotSubType, string> mLotTypesToPrompt;
        /// <summary>
        /// Subtypes that must go to a specific target lot. An entry is removed once that subtype is
        /// skipped, manually placed or turned into a normal placement.
        /// </summary>
        private Dictionary<CommercialLotSubType, ForcedPlaceLotInfo> mLotTypesToForcePlace;
        /// <summary>
        /// Index of the current wizard step within mLotTypesToPrompt. It grows on a skip, an auto
        /// placement or an accepted placement, and when it equals the prompt count the wizard ends.
        /// </summary>
        private int mPlacingLot;

        public static EditTownPlaceTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new EditTownPlaceTool();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// Caches the edit-town model at construction; every later model call in this class goes
        /// through this reference.
        /// </summary>
        public EditTownPlaceTool() : base(EditTownTool.Type.Place)
        {
            mModel = Responder.Instance.EditTownModel;
        }

        /// <summary>
        /// If this tool is already current, the cursor and maptags are refreshed at once. Otherwise
        /// the non-wizard branch of OnToolSelected sets them up when the tool is chosen. The wizard
        /// calls this for each commercial lot it selects.
        /// </summary>
        public void SetItemToPlace(UIBinInfo info, InfoSource from)
        {
            mInfo = info;
            mFrom = from;
            if (this == EditTownTool.CurrentTool)
            {
                SetupCursor();
                SetupMapTags();
            }
        }

        public override void Dispose(bool fromDtor)
        {
            sInstance = null;
            mInfo = null;
            base.Dispose(fromDtor);
        }

        /// <summary>
        /// The wizard branch restarts at step 0 and lets GetWizardLotToPlace set up the cursor and
        /// maptags through SetItemToPlace. The normal branch clears the wizard dictionaries and
        /// sets up the stored item directly.
        /// </summary>
        public override void OnToolSelected()
        {
            if (mModel.IsPlaceLotsWizardFlow)
            {
                mLotTypesToPrompt = mModel.LotTypesToPromptFromInterface;
                mLotTypesToForcePlace = mModel.LotTypesToForceLocation;
                mPlacingLot = 0;
                GetWizardLotToPlace();
                // The puck's cancel button acts as skip during the wizard. The flag keeps repeated
                // selection from adding the handler twice.
                if (!mLocalCancel)
                {
                    mLocalCancel = true;
                    EditTownPuck.Instance.CancelClicked += new EditTownPuck.CancelClickHandler(OnSkipLot);
                }
            }
            else
            {
                mLotTypesToPrompt = null;
                mLotTypesToForcePlace = null;
                SetupCursor();
                SetupMapTags();
                EnableCancel(true);
            }
            // Filter buttons are disabled in both flows while this tool is active.
            EditTownPuck.Instance.EnableFilterButtons(false);
        }

        public override void OnToolDeselected()
        {
            SetCursor(EditTownTool.CursorIDs.Default);
            EnableCancel(false);
            // The puck instance may be null at this point, so removal happens only when it exists
            // and the handler was added. The flag is cleared either way.
            if (mLocalCancel && (EditTownPuck.Instance != null))
            {
                EditTownPuck.Instance.CancelClicked -= new EditTownPuck.CancelClickHandler(OnSkipLot);
            }
            mLocalCancel = false;
            mInfo = null;
            mFrom = InfoSource.Unknown;
        }

        /// <summary>
        /// Unlike OnLotPick, this path does no locked-lot check before passing the lot on.
        /// </summary>
        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            if (mPlacing)
            {
                return;
            }
            UIBinInfo lotInfo = FindBinInfoForLot(id, maptagType);
            if (lotInfo != null)
            {
                OnSelection(lotInfo);
            }
        }

        /// <summary>
        /// Returns true only when the picked lot is handed to OnSelection. A busy tool, an unknown
        /// lot or a blocked locked lot all return false.
        /// </summary>
        public override bool OnLotPick(ulong id)
        { 
            if (mPlacing)
            {
                return false;
            }
            UIBinInfo lotInfo = FindBinInfoForLot(id, MaptagTypes.None);
            if (lotInfo != null)
            {
                // Locked lots are blocked unless editing in game from WB mode. Outside the wizard
                // a locked port lot still passes, but in the wizard any locked lot is blocked.
                // Example: a locked non-port lot with the wizard off gives true && (false ||
                // true), so it is blocked.
                if ((mModel.IsLotLocked(lotInfo.LotId) && (Sims3.SimIFace.World.IsEditInGameFromWBMode() == false)) &&
                    (mModel.IsPlaceLotsWizardFlow || (!lotInfo.IsPortLot)))
                {
                    // The message is queued as a simulator task, so this method returns false at
                    // once without waiting for the dialog.
                    Simulator.AddObject(new OneShotFunctionTask(() =>
                    {
                        SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked"), ModalDialog.PauseMode.PauseTask);
                    }));
                    return false;
                }
                OnSelection(lotInfo);
                return true;
            }
            return false;
        }

        public override void OnLotMouseOver(ulong id)
        { 
        }

        /// <summary>
        /// Moves to the next wizard step and drops the current forced entry. Removing the
        /// zero-value category when nothing was being forced only removes such a key if one is
        /// present. If no further lot can be set up, the default tool takes over.
        /// </summary>
        internal void OnSkipLot()
        {
            mPlacingLot++;
            if (mLotTypesToForcePlace != null)
            {
                mLotTypesToForcePlace.Remove(CurrentlyForceLocatingCategory);
            }
            if (!GetWizardLotToPlace())
            {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
        }

        /// <summary>
        /// CurrentlyForceLocatingCategory must be a key in mLotTypesToForcePlace, or the indexer
        /// throws KeyNotFoundException. UI, background and quit are locked here and restored at the
        /// end of AutoPlaceLotTask.
        /// </summary>
        internal void AutoPlace()
        {
            mPlacing = true;
            EditTownController.Instance.ShowUI(false);
            UIManager.DarkenBackground(true);
            Responder.Instance.DisableQuit();
            Simulator.AddObject(new OneShotFunctionWithParams(AutoPlaceLotTask, mLotTypesToForcePlace[CurrentlyForceLocatingCategory]));
        }

        /// <summary>
        /// Keeps mPlacingLot on the same step but removes the forced entry first.
        /// GetWizardLotToPlace then skips the highlight path for this subtype and places the forced
        /// LotToPlace through the normal pick-a-lot flow.
        /// </summary>
        internal void ManualPlace()
        {
            ForcedPlaceLotInfo forcedInfo = mLotTypesToForcePlace[CurrentlyForceLocatingCategory];
            mLotTypesToForcePlace.Remove(CurrentlyForceLocatingCategory);
            Responder.Instance.EditTownModel.UnlockCamera();
            if (!GetWizardLotToPlace(forcedInfo.LotToPlace))
            {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
        }

        private bool GetWizardLotToPlace()
        {
            return GetWizardLotToPlace(null);
        }

        /// <summary>
        /// Returns true when a step is ready, either a forced target highlighted or a lot selected
        /// for manual placement. It returns false when the wizard is off, has run out of steps or
        /// finds nothing to place, and every caller then switches to the default tool.
        /// </summary>
        private bool GetWizardLotToPlace(UIBinInfo lotToPlace)
        {
            CurrentlyForceLocatingCategory = 0;
            if (mModel.IsPlaceLotsWizardFlow && (mLotTypesToPrompt.Count > 0))
            {
                // All steps are done. Example: with 3 prompt entries, the third skip or placement
                // makes mPlacingLot 3. The wizard flag is then cleared, the library comes back,
                // the selection and caption are cleared, and the method still returns false.
                if (mPlacingLot == mLotTypesToPrompt.Count)
                {
                    mModel.IsPlaceLotsWizardFlow = false;
                    EditTownLibraryPanel.Instance.Visible = true;
                    mModel.SetCurrentSelection(null, InfoSource.Unknown);
                    EditTownPuck.Instance.SetPlacementCaption(null);
                    if (mModel.ValidActiveHousehold)
                    {
                        // The return to live mode is queued only when the model reports a valid
                        // active household.
                        Simulator.AddObject(new OneShotFunctionTask(EditTownPuck.Instance.ReturnToLive));
                    }
                }
                else
                {
                    EditTownLibraryPanel.Instance.Visible = false;
                    List<UIBinInfo> exportBinInfoList = mModel.GetExportBinInfoList();
                    int promptIndex = 0;
                    // Counts through the dictionary to the entry at index mPlacingLot. This relies
                    // on the enumeration order staying the same between calls.
                    foreach (KeyValuePair<CommercialLotSubType, string> pair in mLotTypesToPrompt)
                    {
                        if (promptIndex++ == mPlacingLot)
                        {
                            ForcedPlaceLotInfo info;
                            if ((mLotTypesToForcePlace != null) && mLotTypesToForcePlace.TryGetValue(pair.Key, out info))
                            {
                                // A target lot whose HouseholdId is ulong.MaxValue takes the
                                // forced-location path. Any other target turns the entry into a
                                // normal placement of its LotToPlace, and the entry is removed.
                                if (info.TargetLot.HouseholdId == ulong.MaxValue)
                                {
                                    // AutoPlaceLotTask later calls HighlightLot on the same lot
                                    // with 1, 1, 1.
                                    HighlightLot(info.TargetLot.LotId, 0f, 2f, 0f);
                                    CurrentlyForceLocatingCategory = pair.Key;
                                    mModel.LockCameraOnLot(info.TargetLot.LotId, true);
                                    // A caption specific to the subtype is used when its key
                                    // exists. Otherwise a generic caption is built from the prompt
                                    // text and the lot name.
                                    string key = "Ui/Caption/GameEntry/PlaceEPLotsWizard:LocationSpecificPlacementCaption" + CurrentlyForceLocatingCategory.ToString();
                                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                                    string lotName = info.TargetLot.LotName;
                                    // When the target lot has no name, its address is shown
                                    // instead.
                                    if (string.IsNullOrEmpty(lotName))
                                    {
                                        lotName = info.TargetLot.LotAddress;
                                    }
                                    if (localizationModel.HasLocalizationString(key))
                                    {
                                        EditTownPuck.WizardPlacementText = localizationModel.LocalizeString(key, new object[] { lotName });
                                    }
                                    else
                                    {
                                        EditTownPuck.WizardPlacementText = localizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:LocationSpecificPlacementCaptionGeneric", new object[] { pair.Value, lotName });
                                    }
                                    EditTownPuck.Instance.SetPlacementCaption(null);
                                    // Maptags are hidden and the default cursor is set. The step
                                    // then waits for AutoPlace, ManualPlace or a skip rather than
                                    // a map pick.
                                    mModel.ShowMaptags(MaptagTypes.None);
                                    EditTownPuck.WizardPlacementVisible = true;
                                    SetCursor(EditTownTool.CursorIDs.Default);
                                    return true;
                                }
                                else
                                {
                                    lotToPlace = info.LotToPlace;
                                    mLotTypesToForcePlace.Remove(pair.Key);
                                }
                            }
                            // With no forced lot, the first Commercial export bin entry with a
                            // matching subtype is used.
                            if (lotToPlace == null)
                            {
                                foreach (UIBinInfo binInfo in exportBinInfoList)
                                {
                                    if ((binInfo.LotType == LotType.Commercial) && (binInfo.CommercialLotSubType == pair.Key))
                                    {
                                        lotToPlace = binInfo;
                                        break;
                                    }
                                }
                            }
                            // If no lot is found, the loop finds no other matching index. The
                            // method then unlocks the camera and returns false without clearing
                            // the wizard flag.
                            if (lotToPlace != null)
                            {
                                mModel.SetSilentCurrentSelection(lotToPlace, InfoSource.Library);
                                EditTownPuck.Instance.SetPlacementCaption(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:PlacementCaption", new object[] { pair.Value }));
                                Responder.Instance.EditTownModel.UnlockCamera();
                                SetItemToPlace(lotToPlace, InfoSource.Library);
                                return true;
                            }
                        }
                    }
                }
            }
            Responder.Instance.EditTownModel.UnlockCamera();
            return false;
        }

        /// <summary>
        /// A picked lot with HouseholdId ulong.MaxValue takes the empty-lot branch: a lot item is
        /// placed or warned about, and a household item is bought. Any other picked lot is used
        /// only when the item has no lot, giving a merge from the clipboard or a move-in otherwise.
        /// </summary>
        private void OnSelection(UIBinInfo lotInfo)
        {
            if (lotInfo.HouseholdId == ulong.MaxValue)
            {
                if ((mInfo != null) && (mFrom != InfoSource.Unknown))
                {
                    LotValidity lotValidity = mModel.GetLotValidity(lotInfo.LotId);
                    // The camera is centered on the picked lot before any check result is acted
                    // on, even when only a warning follows.
                    mModel.CenterCamera(lotInfo.LotId);
                    if (mInfo.LotId != ulong.MaxValue)
                    {
                        if (lotValidity == LotValidity.Valid)
                        {
                            // mPlacing is set before the task is queued, so picks made before the
                            // task runs are ignored.
                            mPlacing = true;
                            EditTownController.Instance.ShowUI(false);
                            UIManager.DarkenBackground(true);
                            Responder.Instance.DisableQuit();
                            Simulator.AddObject(new OneShotFunctionWithParams(PlaceLotTask, lotInfo));
                        }
                        else if (mModel.LotContentsWillFit(mInfo, lotInfo.LotId))
                        {
                            Simulator.AddObject(new OneShotFunctionWithParams(WarnLotGeneric, lotInfo));
                        }
                        else
                        {
                            Simulator.AddObject(new OneShotFunctionWithParams(WarnTooBig, lotInfo));
                        }
                    }
                    else if (mInfo.HouseholdId != ulong.MaxValue)
                    {
                        // Validity values other than Valid and Unavailable do nothing here.
                        switch (lotValidity)
                        {
                            case LotValidity.Valid:
                                mPlacing = true;
                                ConfirmPurchase(lotInfo);
                                return;

                            case LotValidity.Unavailable:
                                // Unavailable warns only when funds fall short. Example: funds
                                // 5000 and worth 8000 give the warning, while funds 9000 return
                                // silently.
                                if (mInfo.HouseholdFunds >= lotInfo.LotWorth)
                                {
                                    return;
                                }
                                Simulator.AddObject(new OneShotFunctionWithParams(WarnInsufficientFunds, lotInfo));
                                return;
                        }
                    }
                }
            }
            else if (mInfo.LotId == ulong.MaxValue)
            {
                if (mFrom == InfoSource.Clipboard)
                {
                    mModel.CenterCamera(lotInfo.LotId);
                    // The merge runs directly, not as a task, and mPlacing is not set.
                    EditTownController.Instance.MergeHouseholds(mInfo, lotInfo);
                }
                else
                {
                    mModel.CenterCamera(lotInfo.LotId);
                    Simulator.AddObject(new OneShotFunctionWithParams(PlaceHouseholdTask, lotInfo));
                }
            }
        }

        /// <summary>
        /// Places the forced lot on its fixed target at the stored angle, centered, with no accept
        /// dialog. It then shows the placed message, advances the step, resets the highlight and
        /// sets up the next step before unlocking the UI.
        /// </summary>
        private void AutoPlaceLotTask(object obj)
        {
            ForcedPlaceLotInfo info = (ForcedPlaceLotInfo)obj;
            int rotationCount;
            // rotationCount is required by the out parameter; the placement below uses the stored
            // LotAngle instead.
            mModel.BeginPlaceLotContents(info.LotToPlace, info.TargetLot.LotId, out rotationCount);
            mModel.UpdateRoutingData();
            LotRotationAngle angle = info.LotAngle;
            LotPosition position = LotPosition.Center;
            mModel.PlaceLotContents(ref angle, ref position, true, true);
            mModel.EndPlaceLotContents();
            // The message key reads CurrentlyForceLocatingCategory, so this must come before the
            // reset two lines below.
            SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:Placed_" + CurrentlyForceLocatingCategory.ToString(), new object[0]));
            mPlacingLot++;
            CurrentlyForceLocatingCategory = 0;
            HighlightLot(info.TargetLot.LotId, 1f, 1f, 1f);
            if (!GetWizardLotToPlace())
            {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
            mPlacing = false;
            EditTownController.Instance.ShowUI(true);
            EditTownLibraryPanel.Instance.Visible = false;
            UIManager.DarkenBackground(false);
            Responder.Instance.EnableQuit();
        }

        /// <summary>
        /// lotId and lotWorth start as the picked lot's values. When the pick is a port,
        /// CreateHouseboatLotIfNecessary replaces lotId with the new houseboat lot.
        /// </summary>
        private void PlaceLotTask(object obj)
        {
            UIBinInfo lotInfo = obj as UIBinInfo;
            if (lotInfo != null)
            {
                LotRotationAngle angle = LotRotationAngle.Angle0;
                LotPosition position = LotPosition.Center;
                ulong lotId = lotInfo.LotId;
                int lotWorth = lotInfo.LotWorth;
                // If houseboat creation fails or the size dialog is cancelled, the UI is restored
                // and the wizard is not advanced.
                if (!CreateHouseboatLotIfNecessary(lotInfo, ref lotId, ref lotWorth))
                {
                    mPlacing = false;
                    EditTownController.Instance.ShowUI(true);
                    UIManager.DarkenBackground(false);
                    Responder.Instance.EnableQuit();
                    return;
                }
                
                int bins = 0;
                // The bulldoze prompt appears only for a lot that is not empty. Declining it
                // removes any houseboat that was just created.
                if (!mModel.LotIsEmpty(lotId) && !AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:BulldozePrompt", new object[0])))
                {
                    DestroyHouseboatLotIfNecessary(lotInfo);
                    mPlacing = false;
                    EditTownController.Instance.ShowUI(true);
                    EditTownLibraryPanel.Instance.Visible = false;
                    UIManager.DarkenBackground(false);
                    Responder.Instance.EnableQuit();
                    return;
                }
                // If BeginPlaceLotContents fails, the code goes straight to the wizard check at
                // the end with the step unchanged.
                if (mModel.BeginPlaceLotContents(mInfo, lotId, out bins))
                {
                    // Payment applies only when the lot comes with a household. On failure the
                    // placement is cancelled, the warning is shown, the UI is restored and the
                    // method returns early, so the wizard is left as it is.
                    if ((mInfo.HouseholdId != ulong.MaxValue) && !mModel.PayForLot(mInfo, lotId))
                    {
                        mModel.CancelPlaceLotContents();
                        DestroyHouseboatLotIfNecessary(lotInfo);
                        WarnInsufficientFunds(lotInfo);
                        mPlacing = false;
                        EditTownController.Instance.ShowUI(true);
                        EditTownLibraryPanel.Instance.Visible = false;
                        UIManager.DarkenBackground(false);
                        Responder.Instance.EnableQuit();
                        return;
                    }
                    mModel.UpdateRoutingData();
                    // The first placement uses angle 0, centered. Each Rotate result from the
                    // dialog places again with the updated angle and position, and any other
                    // result ends the loop.
                    mModel.PlaceLotContents(ref angle, ref position, true);
                    EditTownPlaceDialog.Show(lotId, bins, true, lotInfo.IsHouseboatLot || lotInfo.IsPortLot);
                    EditTownPlaceDialog.ReturnType type = EditTownPlaceDialog.Update(ref angle, ref position);
                    while (type == EditTownPlaceDialog.ReturnType.Rotate)
                    {
                        mModel.PlaceLotContents(ref angle, ref position, true);
                        type = EditTownPlaceDialog.Update(ref angle, ref position);
                    }
                    if (type == EditTownPlaceDialog.ReturnType.Accept)
                    {
                        // A lot that comes with a household moves it in, from the game bin when it
                        // came from the clipboard and from the export bin otherwise.
                        if (mInfo.HouseholdId != ulong.MaxValue)
                        {
                            if (mFrom == InfoSource.Clipboard)
                            {
                                mModel.PlaceFromGameBin(mInfo, lotId, PlaceAction.MoveIn);
                            }
                            else
                            {
                                mModel.PlaceFromExportBin(mInfo, lotId, PlaceAction.MoveIn);
                            }
                        }
                        mModel.EndPlaceLotContents();
                        if (mModel.IsPlaceLotsWizardFlow)
                        {
                            SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:Placed_" + mInfo.CommercialLotSubType.ToString(), new object[0]));
                        }
                        // The step advances only on Accept. A cancel leaves mPlacingLot unchanged,
                        // so the next wizard check offers the same subtype again.
                        mPlacingLot++;
                    }
                    else
                    {
                        mModel.CancelPlaceLotContents();
                        DestroyHouseboatLotIfNecessary(lotInfo);
                    }
                    mModel.SetCurrentSelection(null, InfoSource.Unknown);
                    EditTownPlaceDialog.Hide();
                }
            }
            // Outside the wizard this always returns false, so a finished or cancelled single
            // placement always switches back to the default tool.
            if (!GetWizardLotToPlace())
            {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
            mPlacing = false;
        }

        /// <summary>
        /// Sets up the purchase dialog as a simulator task so that it does not run inside the pick
        /// handler.
        /// </summary>
        private void ConfirmPurchase(UIBinInfo lotInfo)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(ConfirmPurchaseTask), lotInfo));
        }

        /// <summary>
        /// Any dialog result other than Cancel buys the lot and moves the household in. A cancel,
        /// or a lot without a valid id, removes any houseboat created for this pick.
        /// </summary>
        private void ConfirmPurchaseTask(object lotInfoParam)
        {
            UIBinInfo lotInfo = lotInfoParam as UIBinInfo;
            if ((lotInfo != null) && (lotInfo.LotId != ulong.MaxValue))
            {
                ulong lotId = lotInfo.LotId;
                int lotWorth = lotInfo.LotWorth;
                if (!CreateHouseboatLotIfNecessary(lotInfo, ref lotId, ref lotWorth))
                {
                    mPlacing = false;
                    return;
                }
                
                // lotWorth here is the houseboat's unfurnished price when a houseboat was created,
                // and the picked lot's worth otherwise.
                EditTownConfirmPurchaseLot.Result result = EditTownConfirmPurchaseLot.Show(lotId, lotWorth, mInfo.HouseholdFunds);
                if (result != EditTownConfirmPurchaseLot.Result.Cancel)
                {
                    PlaceHousehold(mInfo, lotId);
                    mPlacing = false;
                    return;
                }
            }
            DestroyHouseboatLotIfNecessary(lotInfo);
            mPlacing = false;
        }

        /// <summary>
        /// Reached only for an occupied lot when the item is not from the clipboard, so it always
        /// moves in from the export bin.
        /// </summary>
        private void PlaceHouseholdTask(object lotInfoParam)
        {
            UIBinInfo lotInfo = lotInfoParam as UIBinInfo;
            if ((lotInfo != null) && (lotInfo.LotId != ulong.MaxValue))
            {
                mModel.PlaceFromExportBin(mInfo, lotInfo.LotId, PlaceAction.MoveIn);
                mModel.SetCurrentSelection(null, InfoSource.Unknown);
                mPlacing = false;
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
            else
            {
                mPlacing = false;
            }
        }

        /// <summary>
        /// Payment comes first. On failure a warning is shown and the method returns before the
        /// tool switch, so this tool stays active.
        /// </summary>
        private void PlaceHousehold(UIBinInfo householdInfo, ulong lotId)
        {
            if (householdInfo != null)
            {
                if (!mModel.PayForLot(householdInfo, lotId))
                {
                    WarnInsufficientFunds(householdInfo);
                    return;
                }
                if (mFrom == InfoSource.Clipboard)
                {
                    mModel.PlaceFromGameBin(householdInfo, lotId, PlaceAction.MoveIn);
                }
                else
                {
                    mModel.PlaceFromExportBin(householdInfo, lotId, PlaceAction.MoveIn);
                }
                mModel.SetCurrentSelection(null, InfoSource.Unknown);
            }
            EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
        }

        /// <summary>
        /// Each warning takes an object so it fits the single-parameter callback used with
        /// OneShotFunctionWithParams, and each shows a modal dialog that pauses the simulator with
        /// the same position and sound arguments.
        /// </summary>
        private void WarnHouseholdOnLot(object obj)
        {
            UIBinInfo householdInfo = obj as UIBinInfo;
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string message = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:BuildWarning", new object[] { householdInfo.HouseholdName });
            SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
        }

        /// <summary>
        /// Reads HouseholdName from whichever UIBinInfo is passed: the picked lot from OnSelection
        /// or PlaceLotTask, or the household item from PlaceHousehold.
        /// </summary>
        private void WarnInsufficientFunds(object obj)
        {
            UIBinInfo householdInfo = obj as UIBinInfo;
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string message = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:FundsWarning", new object[] { householdInfo.HouseholdName });
            SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
        }

        /// <summary>
        /// The argument is ignored; the size message has no parameters.
        /// </summary>
        private void WarnTooBig(object obj)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string message = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LotTooBigWarning", new object[0]);
            SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
        }

        private void WarnLotGeneric(object obj)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string message = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LotGenericWarning", new object[0]);
            SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
        }

        private void WarnHouseholdGeneric(object obj)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string message = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:HouseholdWarningGeneric", new object[0]);
            SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
        }

        /// <summary>
        /// Picks the maptag set by item kind, checked in this order: household only, wizard, filter
        /// value 8, lot with no household, and lot with a household. Because the wizard is checked
        /// first, its community-lot set overrides the filter branch. Locked lots are then allowed
        /// so that OnLotPick can apply its own lock rule.
        /// </summary>
        private void SetupMapTags()
        {
            if (mInfo != null)
            {
                if (mInfo.LotId == ulong.MaxValue)
                {
                    // Vacation, university and future worlds add dorm, fraternity, sorority and
                    // apartment tags and use DontShowActiveEver. Other worlds show the active
                    // household and use DontShowOwnedEver.
                    if ((GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld()) || GameUtils.IsFutureWorld())
                    {
                        mModel.ShowMaptags(MaptagTypes.SelectedEmptyHouse | MaptagTypes.SelectedHousehold | MaptagTypes.AvailableEmptyHouse | MaptagTypes.AvailableHousehold | MaptagTypes.UnavailableEmptyHouse | MaptagTypes.UnavailableHousehold | MaptagTypes.Dormitory | MaptagTypes.Fraternity | MaptagTypes.Sorority | MaptagTypes.Apartment | MaptagTypes.SelectedApartment | MaptagTypes.DontShowActiveEver | MaptagTypes.UnoccupiedPort);
                    }
                    else
                    {
                        mModel.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedEmptyHouse | MaptagTypes.SelectedHousehold | MaptagTypes.AvailableEmptyHouse | MaptagTypes.AvailableHousehold | MaptagTypes.UnavailableEmptyHouse | MaptagTypes.UnavailableHousehold | MaptagTypes.Apartment | MaptagTypes.SelectedApartment | MaptagTypes.DontShowOwnedEver | MaptagTypes.UnoccupiedPort);
                    }
                }
                else if (mModel.IsPlaceLotsWizardFlow)
                {
                    mModel.ShowMaptags(MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedCommunity | MaptagTypes.AvailableEmptyLot | MaptagTypes.CommunityLot | MaptagTypes.EmptyCommunityLot | MaptagTypes.OwnableLot | MaptagTypes.SelectedOwnableLot | MaptagTypes.Apartment | MaptagTypes.SelectedApartment | MaptagTypes.DontShowDivingOrPortLots);
                }
                else if (mInfo.LotTypeFilter == 8)
                {
                    // The diving subtype shows only diving lots. Any other lot with this filter
                    // value shows empty community lots through the maptag controller.
                    if (mInfo.CommercialLotSubType == CommercialLotSubType.kEP13_DivingLot)
                    {
                        mModel.ShowMaptags(MaptagTypes.DivingLot);
                    }
                    else
                    {
                        EditTownMaptagController.Instance.ShowEmptyCommunityLots();
                    }
                }
                else if (mInfo.HouseholdId == ulong.MaxValue)
                {
                    MaptagTypes types = ((MaptagTypes.SelectedEmptyLot | MaptagTypes.AvailableEmptyLot | MaptagTypes.UnavailableEmptyLot | MaptagTypes.OwnableLot | MaptagTypes.SelectedOwnableLot | MaptagTypes.UnavailableOwnableLot | MaptagTypes.DontShowOwnedEver) | MaptagTypes.DontShowMismatchedHouseboatLots);
                    // Houseboat items also show unoccupied ports, which
                    // CreateHouseboatLotIfNecessary turns into houseboat lots.
                    if (mInfo.IsHouseboatLot)
                    {
                        types |= MaptagTypes.UnoccupiedPort;
                    }
                    mModel.ShowMaptags(types);
                }
                else
                {
                    MaptagTypes types2 = (MaptagTypes.SelectedEmptyLot | MaptagTypes.AvailableEmptyLot | MaptagTypes.UnavailableEmptyLot | MaptagTypes.DontShowOwnedEver) | MaptagTypes.DontShowMismatchedHouseboatLots;
                    if (mInfo.IsHouseboatLot)
                    {
                        types2 |= MaptagTypes.UnoccupiedPort;
                    }
                    mModel.ShowMaptags(types2);
                }
                mModel.AllowLockedLots = true;
            }
        }

        /// <summary>
        /// The household thumbnail takes precedence over the lot thumbnail. An item with neither
        /// id, a household-only item from the clipboard merge path, gets the Merge cursor.
        /// </summary>
        private void SetupCursor()
        {
            if (mInfo.HouseholdId != ulong.MaxValue)
            {
                SetThumbnailCursor(new ResourceKey(mInfo.HouseholdId, 0xb3a415eu, 0), ThumbnailSize.Normal);
            }
            else if (mInfo.LotId != ulong.MaxValue)
            {
                SetThumbnailCursor(new ResourceKey(mInfo.LotId, 0x436fee4c, 0), ThumbnailSize.Normal);
            }
            else
            {
                SetCursor(EditTownTool.CursorIDs.Merge);
            }
        }

        /// <summary>
        /// True when the picked lot is a port but the item being placed is not itself a port lot.
        /// </summary>
        private bool IsHouseboatOperation(UIBinInfo lotInfo)
        {
            return (lotInfo.IsPortLot && !mInfo.IsPortLot);
        }

        /// <summary>
        /// Returns true without change when no houseboat is involved. A household-only item asks
        /// the player for a size; a lot item derives the size from its dimensions. The cast of -1
        /// marks that no size was chosen. It returns false on cancel or when the model returns id
        /// 0.
        /// </summary>
        private bool CreateHouseboatLotIfNecessary(UIBinInfo portLotInfo, ref ulong houseboatLotId, ref int lotWorth)
        {
            if (!IsHouseboatOperation(portLotInfo))
            {
                return true;
            }
            HouseboatSize size = (HouseboatSize)(-1);
            if (mInfo.LotId == ulong.MaxValue)
            {
                if (!ChangeHouseboatDialog.Show(false, ref size))
                {
                    size = (HouseboatSize)(-1);
                }
            }
            else
            {
                size = HouseboatUtils.GetHouseboatSizeForLot(mInfo.LotSizeX, mInfo.LotSizeY);
            }
            if (size != ((HouseboatSize)(-1)))
            {
                houseboatLotId = mModel.ChangeHouseboatSizeOnPort(portLotInfo.LotId, size);
                if (houseboatLotId != 0L)
                {
                    // The worth is replaced by the new houseboat lot's unfurnished price, and
                    // maptags are refreshed so the port shows the new lot.
                    lotWorth = mModel.GetLotUnfurnishedPrice(houseboatLotId);
                    mModel.RefreshMaptags();
                    return true;
                }
            }
            return false;
        }

        private void DestroyHouseboatLotIfNecessary(UIBinInfo portLotInfo)
        {
            if (IsHouseboatOperation(portLotInfo) && portLotInfo.IsPortLot)
            {
                // Passing the same -1 size marker removes the houseboat from the port, undoing
                // CreateHouseboatLotIfNecessary.
                mModel.ChangeHouseboatSizeOnPort(portLotInfo.LotId, (HouseboatSize)(-1));
                mModel.RefreshMaptags();
            }
        }

        /// <summary>
        /// One forced wizard entry: the lot to place, the fixed target lot, and the angle
        /// AutoPlaceLotTask uses. As a struct, each value read from the dictionary is a copy.
        /// </summary>
        public struct ForcedPlaceLotInfo
        {
            public UIBinInfo LotToPlace;
            public UIBinInfo TargetLot;
            public LotRotationAngle LotAngle;
            public ForcedPlaceLotInfo(UIBinInfo lotToPlace, UIBinInfo targetLot, LotRotationAngle lotAngle)
            {
                this.LotToPlace = lotToPlace;
                this.TargetLot = targetLot;
                this.LotAngle = lotAngle;
            }
        }
    }
}
