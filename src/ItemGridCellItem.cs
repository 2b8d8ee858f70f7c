/*
 * Pairs a grid cell's window with an arbitrary tag object.
 */
namespace Sims3.UI
{
    public struct ItemGridCellItem
    {
        public WindowBase mWin;
        public object mTag;

        public ItemGridCellItem(WindowBase win, object tag)
        {
            mWin = win;
            mTag = tag;
        }
    }
}
