/*
 * Value type carrying one item grid cell click: the window and tag of the cell, the mouse button,
 * the modifier keys and whether it was a double click.
 */
namespace Sims3.UI
{
    public struct ItemGridCellClickEvent
    {
        public WindowBase mWin;
        public object mTag;
        public MouseKeys mButton;
        public Modifiers mModifiers;
        public bool mDoubleClick;

        public ItemGridCellClickEvent(WindowBase win, object tag, MouseKeys button, Modifiers modifiers, bool doubleClick)
        {
            mWin = win;
            mTag = tag;
            mButton = button;
            mModifiers = modifiers;
            mDoubleClick = doubleClick;
        }
    }
}
