/*
 * Handler type given a menu item and whether its highlight was acquired or lost.
 */
namespace Sims3.UI.Hud
{
    public delegate void MenuItemHighlightHandler(MenuItem item, bool bAcquired);
}
