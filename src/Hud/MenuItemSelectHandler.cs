/*
 * Handler type that receives the menu item that was selected.
 */
namespace Sims3.UI.Hud
{
    public delegate void MenuItemSelectHandler(MenuItem item);
}
