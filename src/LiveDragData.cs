/*
 * Carries a drag's inventory drag info, if any, so the skewer's drop handler can send it to a
 * Sim's inventory.
 */
using Sims3.UI.Hud;

namespace Sims3.UI
{
    class LiveDragData
    {
        public InventoryPanel.InventoryDragInfo mInventoryDragInfo;

        public LiveDragData()
        {
        }

        public LiveDragData(InventoryPanel.InventoryDragInfo dragInfo)
        {
            mInventoryDragInfo = dragInfo;
        }
    }
}
