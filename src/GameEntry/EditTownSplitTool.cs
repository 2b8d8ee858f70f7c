/*
 * An edit-town tool for picking the target of a household split. SetHouseholdToSplitFrom records
 * the source bin. A map tag or lot pick then resolves to a bin, and if it differs from the source,
 * the camera centers on it and it goes to SplitHouseholdLotPick. Otherwise a warning dialog shows.
 * While the tool is selected, Cancel sends null to the same call. A lazily created singleton is
 * cleared on Dispose.
 */
using System;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.UI.GameEntry
{
    public class EditTownSplitTool : EditTownTool
    {
        /// <summary>
        /// Cleared by Dispose so the next Instance access builds a fresh tool.
        /// </summary>
        private static EditTownSplitTool sInstance;
        private UIBinInfo mFrom;

        public static EditTownSplitTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new EditTownSplitTool();
                }
                return sInstance;
            }
        }
        
        public EditTownSplitTool()
            : base(Type.Split)
        {
            mModel = Responder.Instance.EditTownModel;
        }

        public void SetHouseholdToSplitFrom(UIBinInfo info)
        {
            // Must be set before picks; while it is null, every pick only shows the warning.
            mFrom = info;
        }

        public override void Dispose(bool fromDtor)
        {
            sInstance = null;
            base.Dispose(fromDtor);
        }

        public override void OnToolSelected()
        {
            SetCursor(CursorIDs.Edit);

            EnableCancel(true);
            // Subscribed on select and removed on deselect; the two must stay paired.
            EditTownPuck.Instance.CancelClicked += new EditTownPuck.CancelClickHandler(OnCancel);
            EditTownPuck.Instance.EnableFilterButtons(false);

            EditTownMaptagController.Instance.ShowMergableHouseholds();
        }

        public override void OnToolDeselected()
        {
            SetCursor(CursorIDs.Default);

            EnableCancel(false);
            EditTownPuck.Instance.CancelClicked -= new EditTownPuck.CancelClickHandler(OnCancel);
        }

        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            UIBinInfo info = FindBinInfoForLot(id, maptagType);
            if (info != null)
            {
                OnSelection(info);
            }
        }

        public override bool OnLotPick(ulong id)
        {
            // Lot picks resolve with MaptagTypes.None; false means no bin was found for the lot.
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

        private void OnCancel()
        {
            EditTownController.Instance.SplitHouseholdLotPick(null);
        }

        private void OnSelection(UIBinInfo info)
        {
            // performas check here for not allowing to split same house
            if (mFrom != null && !object.ReferenceEquals(mFrom, info))
            {
                mModel.CenterCamera(info.LotId);
                EditTownController.Instance.SplitHouseholdLotPick(info);
            }
            else {
                // The modal, simulator-pausing warning is shown from a simulator task.
                Simulator.AddObject(new OneShotFunctionWithParams(WarnCantMergeHouseholds, info));
            }
        }

        private void WarnCantMergeHouseholds(object obj)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string message = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:MergeWarning", new object[0]);
            SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
        }
    }
}
