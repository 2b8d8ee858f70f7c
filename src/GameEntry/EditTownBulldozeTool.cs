/*
 * An Edit Town tool removes lots: while it is selected, picking a lot or its map tag leads, after
 * confirmation, either to a plain bulldoze or to evicting the household and bulldozing. One shared
 * instance is created lazily and forgotten on Dispose. A pick goes through FindBinInfoForLot, then
 * OnSelection checks the lot's validity and schedules the matching confirmation dialog as a
 * one-shot simulator task, and that dialog's callback makes the change.
 */
using Sims3.SimIFace;
using System;

namespace Sims3.UI.GameEntry {
    public class EditTownBulldozeTool : EditTownTool {
        private static EditTownBulldozeTool sInstance;

        public static EditTownBulldozeTool Instance {
            get {
                if (sInstance == null) {
                    sInstance = new EditTownBulldozeTool();
                }
                return sInstance;
            }
        }

        public EditTownBulldozeTool() : base(Type.Bulldoze) {
            mModel = Responder.Instance.EditTownModel;
        }

        /// <summary>
        /// Clearing the static lets the Instance getter build a fresh tool after this one is
        /// disposed.
        /// </summary>
        public override void Dispose(bool fromDtor) {
            sInstance = null;
            base.Dispose(fromDtor);
        }

        public override void OnToolSelected() {
            EditTownTool.SetCursor(EditTownTool.CursorIDs.Bulldoze);
            EnableCancel(true);
            // Travel-based worlds also show vacation lot tags; elsewhere only premade and legacy
            // ones are shown.
            if (GameUtils.IsAnyTravelBasedWorld()) {
                EditTownMaptagController.Instance.ShowFilteredMaptags(GameEntryFilter.Premade | GameEntryFilter.Legacy | GameEntryFilter.Vacation);
            } else {
                EditTownMaptagController.Instance.ShowFilteredMaptags(GameEntryFilter.Premade | GameEntryFilter.Legacy);
            }
            // Locked lots are allowed through the model here, and OnLotPick applies its own lock
            // rule instead.
            mModel.AllowLockedLots = true;
            EditTownPuck.Instance.EnableFilterButtons(false);
        }

        public override void OnToolDeselected() {
            EditTownTool.SetCursor(EditTownTool.CursorIDs.Default);
            EnableCancel(false);
        }

        /// <summary>
        /// Unlike OnLotPick, no lock check is made on this path.
        /// </summary>
        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen) {
            UIBinInfo info = FindBinInfoForLot(id, maptagType);
            if (info != null) {
                OnSelection(info);
            }
        }

        public override bool OnLotPick(ulong id) {
            UIBinInfo info = FindBinInfoForLot(id, MaptagTypes.None);
            if (info != null) {
                // A locked lot is refused unless editing in game from world builder mode. The
                // message is shown from a separate one-shot task, and returning false reports the
                // pick as not taken.
                if (mModel.IsLotLocked(info.LotId) && !World.IsEditInGameFromWBMode()) {
                    Simulator.AddObject(new OneShotFunctionTask(delegate {
                        SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked", new object[0]), ModalDialog.PauseMode.PauseTask);
                    }));
                    return false;
                }
                OnSelection(info);
                return true;
            }
            return false;
        }

        public override void OnLotMouseOver(ulong id) {
            // Empty method
        }

        private void OnSelection(UIBinInfo info) {
            LotValidity valid = mModel.GetLotValidity(info.LotId);
            if (valid == LotValidity.Valid) {
                // ulong.MaxValue in HouseholdId is treated as an empty lot: the camera centres on
                // it and a plain bulldoze confirmation follows, while any other value routes to
                // the household warning.
                if (info.HouseholdId == ulong.MaxValue) {
                    mModel.CenterCamera(info.LotId);
                    Simulator.AddObject(new OneShotFunctionWithParams(ConfirmBulldozeSelection, info));
                } else {
                    Simulator.AddObject(new OneShotFunctionWithParams(ConfirmHouseholdOnLot, info));
                }
            }
        }

        private void ConfirmBulldozeSelection(object obj) {
            UIBinInfo info = obj as UIBinInfo;
            ILocalizationModel lm = Responder.Instance.LocalizationModel;
            string caption = lm.LocalizeString("Ui/Caption/GameEntry/EditTown:BulldozeConfirm", new object[0]);
            if (AcceptCancelDialog.Show(caption)) {
                mModel.BulldozeLot(info.LotId);
                // Map tags are reset only when the player accepts and the lot has been bulldozed.
                EditTownMaptagController.Instance.ResetMaptags();
            }
        }

        private void ConfirmHouseholdOnLot(object obj) {
            UIBinInfo info = obj as UIBinInfo;
            ILocalizationModel lm = Responder.Instance.LocalizationModel;
            // The warning names the household; accepting hands the whole bin info to
            // EvictAndBulldoze rather than calling BulldozeLot directly.
            string caption = lm.LocalizeString("Ui/Caption/GameEntry/EditTown:BulldozeWarning", new object[] { info.HouseholdName });
            if (AcceptCancelDialog.Show(caption)) {
                EditTownController.Instance.EvictAndBulldoze(info);
            }
        }
    }
}
