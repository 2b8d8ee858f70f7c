/*
 * Implements the edit-town tool that lets the player pick a lot and start building on it. Map tag
 * clicks and lot picks both look up the lot's bin info and pass it to OnSelection. OnSelection
 * queues either BuildOnLot or a warning about the household living there as a simulator task. Lot
 * picks are refused first, with a queued message dialog, when the lot is locked and
 * IsEditInGameFromWBMode is false, or when the lot is owned.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class EditTownBuildTool : EditTownTool
    {
        static EditTownBuildTool sInstance = null;

        /// <summary>
        /// Created on first access. Dispose clears it, so the next access builds a new tool.
        /// </summary>
        public static EditTownBuildTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new EditTownBuildTool();
                }
                return sInstance;
            }
        }

        public EditTownBuildTool()
            : base(Type.Edit)
        {
            mModel = Responder.Instance.EditTownModel;
        }

        public override void Dispose(bool fromDtor)
        {
            sInstance = null;
            base.Dispose(fromDtor);
        }

        /// <summary>
        /// Turns on the edit cursor and cancel, shows empty houses and community lots, allows
        /// locked lots in the model and enables the puck filter buttons.
        /// </summary>
        public override void OnToolSelected()
        {
            EditTownTool.SetCursor(CursorIDs.Edit);
            EnableCancel(true);
            EditTownMaptagController.Instance.ShowEmptyHousesAndCommunityLots();
            mModel.AllowLockedLots = true;
            EditTownPuck.Instance.EnableFilterButtons(true);
        }

        public override void OnToolDeselected()
        {
            EditTownTool.SetCursor(CursorIDs.Default);
            EnableCancel(false);
        }

        /// <summary>
        /// Unlike OnLotPick, map tag selection skips the locked and owned checks.
        /// </summary>
        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            UIBinInfo info = FindBinInfoForLot(id, maptagType);

            if (info != null)
            {
                OnSelection(info);
            }
        }

        /// <summary>
        /// Returns true only when the lot was found and selection started. Locked or owned lots
        /// return false and queue a message instead.
        /// </summary>
        public override bool OnLotPick(ulong id)
        {
            UIBinInfo info = FindBinInfoForLot(id, MaptagTypes.None);

            if (info != null)
            {
                //If this lot is locked
                if (mModel.IsLotLocked(info.LotId) && !Sims3.SimIFace.World.IsEditInGameFromWBMode())
                {
                    // The message dialog is shown from a simulator task rather than inside this
                    // pick callback.
                    Function LotLockedDelegate = new Function(() =>
                    {
                        ILocalizationModel resLoc = Responder.Instance.LocalizationModel;
                        string strLotLocked = resLoc.LocalizeString("Ui/Tooltip/Maptag:Locked");
                        SimpleMessageDialog.Show(null, strLotLocked, ModalDialog.PauseMode.PauseTask);

                    });
                    Simulator.AddObject(new OneShotFunctionTask(LotLockedDelegate));
                    return false;
                }
                else if ( mModel.IsLotOwned( info.LotId ) )
                {
                    Function LotLockedDelegate = new Function(() =>
                    {
                        ILocalizationModel resLoc = Responder.Instance.LocalizationModel;
                        string strLotLocked = resLoc.LocalizeString("Ui/Tooltip/GameEntry/EditTown:LotOwned");
                        SimpleMessageDialog.Show(null, strLotLocked, ModalDialog.PauseMode.PauseTask);

                    });
                    Simulator.AddObject(new OneShotFunctionTask(LotLockedDelegate));
                    return false;

                }
                OnSelection(info);

                return true;
            }

            return false;
        }

        public override void OnLotMouseOver(ulong id)
        {
        }

        /// <summary>
        /// A household ID of ulong.MaxValue marks a lot with no household. Only such lots are built
        /// on; any other lot gets a warning that names the household.
        /// </summary>
        void OnSelection(UIBinInfo info)
        {
            if (info.HouseholdId == ulong.MaxValue)
            {
                Simulator.AddObject(new OneShotFunctionWithParams(BuildOnLot, info));
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionWithParams(WarnHouseholdOnLot, info));
            }
        }

        void BuildOnLot(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info != null)
            {
                // Centres the camera on the lot before entering build mode on it.
                mModel.CenterCamera(info.LotId);
                mModel.BuildOnLot(info.LotId);
            }
        }

        void WarnHouseholdOnLot(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string str = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:BuildWarning", info.HouseholdName);
            SimpleMessageDialog.Show(null, str);
        }
    }
}
