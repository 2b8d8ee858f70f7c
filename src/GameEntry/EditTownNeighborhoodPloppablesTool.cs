/*
 * Supplies the town-editor tool for placing neighborhood ploppables as a lazily created singleton.
 * Selecting it sets the default cursor, enables the puck's filter buttons, shows all maptags and
 * tells the controller that ploppable mode is on. Deselecting it tells the controller the mode is
 * off.
 */
namespace Sims3.UI.GameEntry
{
    using Sims3.SimIFace;
    using System;
    using System.Runtime.CompilerServices;

    internal class EditTownNeighborhoodPloppablesTool : EditTownTool
    {
        private static EditTownNeighborhoodPloppablesTool sInstance;

        public EditTownNeighborhoodPloppablesTool() : base(EditTownTool.Type.NeighborhoodPloppables)
        {
        }

        public override void OnToolDeselected()
        {
            EditTownController.Instance.OnNeighborhoodPloppableChange(false);
        }

        public override void OnToolSelected()
        {
            EditTownTool.SetCursor(EditTownTool.CursorIDs.Default);
            EditTownPuck.Instance.EnableFilterButtons(true);
            EditTownMaptagController.Instance.ShowFilteredMaptags(GameEntryFilter.All);
            EditTownController.Instance.OnNeighborhoodPloppableChange(true);
        }

        /// <summary>
        /// Lot highlight, lot hover and maptag selection do nothing for this tool, and a lot pick
        /// reports true without acting.
        /// </summary>
        protected override void HighlightLot(ulong lotId, float red, float green, float blue)
        {
        }

        public override void OnLotMouseOver(ulong id)
        {
        }

        public override bool OnLotPick(ulong id)
        {
            return true;
        }

        public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
        {
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static EditTownNeighborhoodPloppablesTool Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new EditTownNeighborhoodPloppablesTool();
                }
                return sInstance;
            }
        }
    }
}
