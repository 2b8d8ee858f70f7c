/*
 * Callback types for an inventory change and for a switch to a new inventory.
 */
namespace Sims3.UI.Hud
{
    public delegate void InventoryChangedCallback();
    public delegate void InventoryOwnerChangedCallback(IInventory newInventory);
}
