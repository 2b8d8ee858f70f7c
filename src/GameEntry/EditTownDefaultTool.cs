/*
 * Provides the default edit-town tool as a lazily created shared instance. When selected, it
 * resets the cursor, enables the puck's filter buttons and shows maptags for a fixed filter.
 * Clicking a maptag or picking a lot looks up that lot's bin info; if found, it plays a click
 * sound, centers the camera on the lot and makes it the model's current selection.
 */
using Sims3.SimIFace;
using System;

namespace Sims3.UI.GameEntry
{
    public class EditTownDefaultTool : EditTownTool
    {
        /// <summary>
        /// Backing field for Instance; Dispose clears it, so the next access to Instance builds a
        /// fresh tool.
        /// </summary>
        private static EditTownDefaultTool sInstance;

        public static EditTownDefaultTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new EditTownDefaultTool();
                }
                return sInstance;
            }
        }

        public EditTownDefaultTool() : base(EditTownTool.Type.Default)
        {
            // The model is read once at construction, so OnSelection keeps using whichever
            // EditTownModel Responder held at that moment.
            mModel = Responder.Instance.EditTownModel;
        }

        public override void Dispose(bool fromDtor)
        {
            sInstance = null;
            base.Dispose(fromDtor);
        }

        public override void OnToolSelected()
        {
            EditTownTool.SetCursor(EditTownTool.CursorIDs.Default);
            EditTownPuck.Instance.EnableFilterButtons(enable: true);
            EditTownMaptagController.Instance.ShowFilteredMaptags((GameEntryFilter)31u);
        }

        public override void OnToolDeselected()
        {
        }

        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
            // When no bin info matches the id and maptag type, the click is ignored with no sound.
            UIBinInfo uIBinInfo = FindBinInfoForLot(id, maptagType);
            if (uIBinInfo != null)
            {
                Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
                OnSelection(uIBinInfo);
            }
        }

        /// <summary>
        /// Returns true only when bin info exists for the picked lot; otherwise nothing happens and
        /// false is returned.
        /// </summary>
        public override bool OnLotPick(ulong id)
        {
            UIBinInfo uIBinInfo = FindBinInfoForLot(id, MaptagTypes.None);
            if (uIBinInfo != null)
            {
                Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
                OnSelection(uIBinInfo);
                return true;
            }
            return false;
        }

        public override void OnLotMouseOver(ulong id)
        {
        }

        private void OnSelection(UIBinInfo info)
        {
            mModel.CenterCamera(info.LotId);
            mModel.SetCurrentSelection(info, InfoSource.World);
        }
    }
}
