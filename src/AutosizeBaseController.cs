/*
 * Grows the parent window to fit autosizing child controls. AutosizeFields asks each child, in
 * index order, to autosize its width and height. It adds up the height bumps and either adds up
 * the width bumps or keeps only the largest, as AccumulateWidthChanges selects. When
 * UpdateParentWindow is true, which is its default, the total is added to the parent's
 * bottom-right corner.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class AutosizeBaseController : Window
    {
        bool mbAccumulateWidthChanges = false;
        public AutosizeBaseController(uint winHandle)
            : base(winHandle)
        {
        }

            bool mbUpdateParentWindow = true;
        [DesignerEditable(0x817EFF5)]
        public bool UpdateParentWindow
        {
        get
        {
        return mbUpdateParentWindow;
    }
    set
            {
                mbUpdateParentWindow = value;
            }
        }

        [DesignerEditable(0x817EFF6)]
        public bool AccumulateWidthChanges
        {
            get
            {
                return mbAccumulateWidthChanges;
            }
            set
            {
                mbAccumulateWidthChanges = value;
            }
        }

        public void AutosizeFields()
        {
            WindowBase pWindow = Parent;

                // X starts at zero when accumulating; otherwise it is replaced by maxWidthBump
                // after the loop, so its start value never reaches the parent.
                Vector2 AdjustAmount = new Vector2(float.MinValue, 0f);
                if (mbAccumulateWidthChanges)
                {
                    AdjustAmount.x = 0f;
                }
                float maxWidthBump = 0f;

                // Keep increasing our idx until there is no child
                // at the specified index
                uint idx = 0;
                while (true)
                {
                    // A missing child, or one that is not an AutosizeControl, ends the scan, so
                    // later children are not measured.
                    AutosizeControl pChild = GetChildByIndex(idx) as AutosizeControl;
                    if (pChild == null)
                    {
                        break;
                    }
                    float fWidthBump = 0f;
                    float fLabelWidthBump = 0f;
                    if (pChild.AutoSizeWidth(out fWidthBump, out fLabelWidthBump))
                    {
                        // Example: width bumps of 10 and 4 give 14 when accumulating, and 10
                        // otherwise.
                        if (mbAccumulateWidthChanges)
                        {
                            AdjustAmount.x += fWidthBump;
                        }
                        else if (fWidthBump > maxWidthBump)
                        {
                            maxWidthBump = fWidthBump;
                        }
                    }
                    float fHeightBump = 0f;
                    if (pChild.AutoSizeHeight(out fHeightBump))
                    {
                        // Heights are always summed, whatever the width mode.
                        AdjustAmount.y += fHeightBump;
                    }
                    ++idx;
                }
                if (!mbAccumulateWidthChanges)
                {
                    AdjustAmount.x = maxWidthBump;
                }
                if (UpdateParentWindow)
                {
                    Rect pArea = pWindow.Area;
                    // Only the bottom-right corner moves, so the parent grows right and down while
                    // its top-left stays put.
                    pArea.BottomRight += AdjustAmount;
                    pWindow.Area = pArea;
                }
        }

    }
}
