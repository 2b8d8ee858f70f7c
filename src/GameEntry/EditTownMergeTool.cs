/*
 * Implements the edit-town tool that merges one household into another. A caller stores the source
 * with SetHouseholdToMergeFrom; a later maptag click or lot pick looks up the target's bin info.
 * If the pair is valid, the tool centres the camera on the target and asks the controller to
 * merge; otherwise it schedules a warning dialog. Selecting the tool sets the edit cursor, enables
 * cancel, disables the puck filter buttons and shows the mergeable households. The single lazily
 * built instance is cleared on Dispose, so the next Instance access creates a fresh one.
 */
using System;

using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.GameEntry
{
    public class EditTownMergeTool : EditTownTool
    {
        static EditTownMergeTool sInstance;
        public static EditTownMergeTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new EditTownMergeTool();
                }
                return sInstance;
            }
        }
        public EditTownMergeTool()
            : base(Type.Merge)
        {
            mModel = Responder.Instance.EditTownModel;
        }

        /// <summary>
        /// Source household for the merge; while it is null, every selection produces the warning
        /// instead of a merge.
        /// </summary>
        UIBinInfo mFrom;
        public void SetHouseholdToMergeFrom(UIBinInfo info)
        {
            mFrom = info;
        }

        public override void Dispose(bool fromDtor)
        {
            sInstance = null;
            base.Dispose(fromDtor);
        }

        public override void OnToolSelected()
        {
            EditTownTool.SetCursor(EditTownTool.CursorIDs.Edit);
            EnableCancel(true);
            EditTownPuck.Instance.EnableFilterButtons(false);
            EditTownMaptagController.Instance.ShowMergableHouseholds();
        }

        public override void OnToolDeselected()
        {
            EditTownTool.SetCursor(EditTownTool.CursorIDs.Default);
            EnableCancel(false);
        }

        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            UIBinInfo info = FindBinInfoForLot(id, maptagType);
            if (info != null)
                OnSelection(info);
        }

        /// <summary>
        /// Returns true only when the picked lot has bin info, which tells the caller the pick was
        /// consumed.
        /// </summary>
        public override bool OnLotPick(ulong id)
        {
            UIBinInfo info = FindBinInfoForLot(id, MaptagTypes.None);
            if (info != null)
            {
                OnSelection(info);
                return true;
            }
            return false;
        }

        public override void OnLotMouseOver(ulong id)
        {
        }

        void OnSelection(UIBinInfo info)
        {
            // A merge needs a source, a target that is a different UIBinInfo object, and a target
            // HouseholdId other than UInt64.MaxValue. Picking the source itself, or a lot carrying
            // that id, falls to the warning.
            if (mFrom != null && mFrom != info && info.HouseholdId != UInt64.MaxValue)
            {
                // center on Location before merging
                mModel.CenterCamera(info.LotId);
                EditTownController.Instance.MergeHouseholds(mFrom, info);
            }
            else
            {
                // The warning is queued as a one-shot simulator object rather than shown inline;
                // the info argument is passed along but WarnCantMergeHouseholds does not read it.
                Simulator.AddObject(new OneShotFunctionWithParams(WarnCantMergeHouseholds, info));
            }
        }

        void WarnCantMergeHouseholds(object obj)
        {
            ILocalizationModel textModel = Responder.Instance.LocalizationModel;
            string msg = textModel.LocalizeString("Ui/Caption/GameEntry/EditTown:MergeWarning");
            SimpleMessageDialog.Show(null, msg, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1, -1), "ui_error", "ui_hardwindow_close");
        }
    }
}
