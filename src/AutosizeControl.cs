/*
 * Resizes one target control, found by ID under this window's grandparent, to fit its content, and
 * reports the change in width or height through out parameters. Setting ControlIDToUpdate finds
 * the target and records its area as the baseline that the KeepDefault, Max and subtract rules
 * compare against. Until that lookup succeeds, both AutoSize methods change nothing and return
 * true. Visible Text targets are measured with AutoSize and then clamped between the baseline and
 * the Max values, while other targets are compared to the baseline as they already stand. An empty
 * Text caption either falls back to the baseline width or collapses its height, depending on the
 * designer flags.
 */
using Sims3.UI;
using Sims3.SimIFace;
namespace Sims3.UI
{
    public class AutosizeControl : Window
    {
        [DesignerEditable(135450211u)]
        public uint ControlIDToUpdate
        {
            get
            {
                return this.mControlIDToUpdate;
            }
            set
            {
                this.mControlIDToUpdate = value;
                // The target is resolved from the grandparent when the ID is assigned; without two
                // levels of parents, mWindowToChange keeps its previous value and no baseline is
                // recorded.
                if (Parent != null && Parent.Parent != null)
                {
                    this.mWindowToChange = Parent.Parent.GetChildByID(ControlIDToUpdate, true);
                    if (mWindowToChange != null)
                    {
                        // The target's area at this moment becomes the baseline for every
                        // KeepDefault comparison, for the empty-caption fallback and for the
                        // non-Text deltas; assigning the ID again records a new baseline.
                        this.mOriginalDimensions = mWindowToChange.Area;
                    }
                }
            }
        }

        [DesignerEditable(135454158u)]
        public bool AutosizeHorizontally
        {
            get
            {
                return this.mbAutosizeHorizontal;
            }
            set
            {
                this.mbAutosizeHorizontal = value;
            }
        }

        /// <summary>
        /// A value of -1 (the default) means no cap; any other value limits how wide the target may
        /// grow.
        /// </summary>
        [DesignerEditable(135454163u)]
        public float MaxWidth
        {
            get
            {
                return this.mMaxWidth;
            }
            set
            {
                this.mMaxWidth = value;
            }
        }

        /// <summary>
        /// When true, an autosized Text never shrinks below the baseline width, and an empty
        /// caption falls back to that width; when false, an empty caption makes AutoSizeWidth
        /// return false.
        /// </summary>
        [DesignerEditable(135778175u)]
        public bool KeepDefaultHorizontalDimensions
        {
            get
            {
                return this.mbKeepDefaultHorizontalDimensions;
            }
            set
            {
                this.mbKeepDefaultHorizontalDimensions = value;
            }
        }

        [DesignerEditable(135454167u)]
        public bool AutosizeVertically
        {
            get
            {
                return this.mbAutosizeVertical;
            }
            set
            {
                this.mbAutosizeVertical = value;
            }
        }

        [DesignerEditable(135454171u)]
        public float MaxHeight
        {
            get
            {
                return this.mMaxHeight;
            }
            set
            {
                this.mMaxHeight = value;
            }
        }

        /// <summary>
        /// When true, an autosized Text never ends up shorter than the baseline height.
        /// </summary>
        [DesignerEditable(135778165u)]
        public bool KeepDefaultVeriticalDimensions
        {
            get
            {
                return this.mbKeepDefaultVerticalDimensions;
            }
            set
            {
                this.mbKeepDefaultVerticalDimensions = value;
            }
        }

        /// <summary>
        /// When true, an empty visible Text, or a hidden or non-Text target with vertical autosize
        /// on, reports a negative height delta instead of failing.
        /// </summary>
        [DesignerEditable(135454174u)]
        public bool SubtractHeightIfEmpty
        {
            get
            {
                return this.mbSubtractHeight;
            }
            set
            {
                this.mbSubtractHeight = value;
            }
        }

        /// <summary>
        /// Extra amount removed on top of the Text's own height when an empty caption is collapsed;
        /// it is not used in the non-Text fallback.
        /// </summary>
        [DesignerEditable(135454181u)]
        public float SubtractHeightBuffer
        {
            get
            {
                return this.mSubtractBufferHeight;
            }
            set
            {
                this.mSubtractBufferHeight = value;
            }
        }

        private const float kDefaultWidth = -1f;
        private Rect mOriginalDimensions;
        /// <summary>
        /// Set by AutoSizeWidth when the physical and logical left edges differ; nothing here
        /// clears it, so later calls keep shifting the text left.
        /// </summary>
        private bool mbAnchorRight;
        private uint mControlIDToUpdate;
        private bool mbAutosizeHorizontal;
        private bool mbAutosizeVertical;
        private bool mbKeepDefaultHorizontalDimensions = true;
        private bool mbKeepDefaultVerticalDimensions = true;
        private bool mbSubtractHeight = true;
        /// <summary>
        /// -1 is the no-limit value that both AutoSize methods test with != -1f.
        /// </summary>
        private float mMaxWidth = -1;
        private float mMaxHeight = -1;
        private float mSubtractBufferHeight;
        private WindowBase mWindowToChange;

        public AutosizeControl(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Drops the reference to the target before the base window is disposed; the target itself
        /// is not disposed here.
        /// </summary>
        public override void Dispose()
        {
            mWindowToChange = null;
            base.Dispose();
        }

        /// <summary>
        /// Returns false only when an empty visible Text has KeepDefaultHorizontalDimensions off,
        /// or when a hidden or non-Text target has horizontal autosize on but is not visible;
        /// otherwise it returns true, including when no target is set.
        /// </summary>
        public bool AutoSizeWidth(out float widthDelta, out float newWidth)
        {
            widthDelta = 0f;
            newWidth = 0f;
            bool result = true;
            if (mWindowToChange != null)
            {
                // newWidth starts as the current width, so callers still get it back when no
                // branch below resizes anything.
                newWidth = mWindowToChange.Area.Width;

                Text text = mWindowToChange as Text;
                if (text != null && text.Visible)
                {
                    float fixedWidth = 0f;

                    // An empty caption is never measured; with keep-default on, the width is reset
                    // to the baseline below and widthDelta stays 0.
                    if (string.IsNullOrEmpty(text.Caption))
                    {
                        if (KeepDefaultHorizontalDimensions)
                        {
                            fixedWidth = mOriginalDimensions.Width;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else if (AutosizeHorizontally)
                    {
                        Rect physicalArea = text.PhysicalArea;
                        if (physicalArea.TopLeft.x != text.Area.TopLeft.x)
                        {
                            mbAnchorRight = true;
                        }
                        float width = text.Area.Width;
                        // width holds the width from before the measurement, so widthDelta is the
                        // change made by this call, not the change from the baseline.
                        text.AutoSize(false);
                        newWidth = text.Area.Width;

                        // Example with baseline 100 and current width 100: measuring to 140 gives
                        // a delta of 40, and with MaxWidth 120 the delta becomes 20 and the width
                        // is forced to 120. Measuring to 80 with keep-default on takes the else
                        // branch, restores 100 and leaves the delta at 0.
                        if (text.Area.Width >= mOriginalDimensions.Width ||
                             !KeepDefaultHorizontalDimensions)
                        {
                            widthDelta = text.Area.Width - width;
                            if (MaxWidth != -1f)
                            {
                                if (text.Area.Width > MaxWidth)
                                {
                                    widthDelta = MaxWidth - width;
                                    fixedWidth = MaxWidth;
                                }
                            }
                        }
                        else
                        {
                            fixedWidth = mOriginalDimensions.Width;
                            // A delta is reported only when going back to the baseline shrinks the
                            // text, e.g. a previous width of 150 back to 100 gives -50.
                            if (fixedWidth < width)
                            {
                                widthDelta = fixedWidth - width;
                            }
                        }
                    }

                    // 0 means no override was chosen, so a baseline or MaxWidth of exactly 0 is
                    // not written back.
                    if (fixedWidth != 0f)
                    {
                        Rect area = text.Area;
                        area.Width = fixedWidth;
                        text.Area = area;
                        newWidth = text.Area.Width;
                    }

                    // For right-anchored text, the area is shifted left by the delta so the width
                    // change shows up on the left side.
                    if (mbAnchorRight &&
                        widthDelta != 0f)
                    {
                        Rect shiftedArea = text.Area;
                        shiftedArea.TopLeft -= new Vector2(widthDelta, 0f);
                        shiftedArea.Width -= widthDelta;
                        text.Area = shiftedArea;
                    }
                }
                else
                {
                    // Hidden Text targets also land here, because the Text branch requires
                    // visibility; a visible non-Text target is not measured, only compared with
                    // the baseline.
                    Rect currentArea = mWindowToChange.Area;
                    if (mWindowToChange.Visible &&
                        AutosizeHorizontally)
                    {
                        widthDelta = currentArea.Width - mOriginalDimensions.Width;
                        // The cap compares the delta, not the width, with MaxWidth; when it
                        // applies, both the reported delta and the target's width become MaxWidth.
                        if (MaxWidth != -1f &&
                            widthDelta > MaxWidth)
                        {
                            widthDelta = MaxWidth;
                            Rect cappedArea = mWindowToChange.Area;
                            cappedArea.Width = MaxWidth;
                            mWindowToChange.Area = cappedArea;
                            newWidth = mWindowToChange.Area.Width;
                        }
                    }
                    else if (AutosizeHorizontally)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false when an empty visible Text has SubtractHeightIfEmpty off, or when a hidden
        /// or non-Text target is neither visible with vertical autosize on nor covered by the
        /// subtract fallback. So, unlike AutoSizeWidth, a visible non-Text target with vertical
        /// autosize off returns false.
        /// </summary>
        public bool AutoSizeHeight(out float heightDelta)
        {
            heightDelta = 0f;
            bool result = true;
            if (mWindowToChange != null)
            {
                Text text = mWindowToChange as Text;
                if (text != null && text.Visible)
                {
                    if (string.IsNullOrEmpty(text.Caption))
                    {
                        if (SubtractHeightIfEmpty)
                        {
                            // Example: a height of 20 and a buffer of 4 give a delta of -24, and
                            // the text's y position is then reduced by 24.
                            heightDelta = -(float)(text.Area.Height + SubtractHeightBuffer);
                            //This window should be hidden anyway, but we should still update the delta!
                            text.Position = new Vector2(text.Position.x, text.Position.y + heightDelta);
                        }
                        result = SubtractHeightIfEmpty;
                    }
                    else if (AutosizeVertically)
                    {
                        Rect area = text.Area;
                        float height = area.Height;
                        // height is the size from before the measurement, so the delta is relative
                        // to this call's starting size.
                        text.AutoSize(true);

                        float fixedHeight = 0f;
                        // This uses strict ">" unlike the width's ">=". At exactly the original
                        // height with keep-default on, fixedHeight is the original height and the delta
                        // stays 0.
                        if (text.Area.Height > mOriginalDimensions.Height ||
                            !KeepDefaultVeriticalDimensions)
                        {
                            // Example: baseline 30, current 30, measured 50, MaxHeight 40: the
                            // delta of 20 is cut to 10 and the height is forced to 40.
                            heightDelta = text.Area.Height - height;
                            if (MaxHeight != -1f &&
                                text.Area.Height > MaxHeight)
                            {
                                heightDelta = MaxHeight - height;
                                fixedHeight = MaxHeight;
                            }
                        }
                        else
                        {
                            fixedHeight = mOriginalDimensions.Height;
                            if (fixedHeight < height)
                            {
                                heightDelta = fixedHeight - height;
                            }
                        }

                        if (fixedHeight != 0f)
                        {
                            Rect fixedArea = text.Area;
                            fixedArea.Height = fixedHeight;
                            text.Area = fixedArea;
                        }
                    }
                }
                else
                {
                    Rect currentArea = mWindowToChange.Area;
                    if (mWindowToChange.Visible &&
                        AutosizeVertically)
                    {
                        // Nothing resizes the target here, so the delta is its current height
                        // minus the baseline height.
                        heightDelta = currentArea.Height - mOriginalDimensions.Height;
                        if (MaxHeight != -1f &&
                            heightDelta > MaxHeight)
                        {
                            heightDelta = MaxHeight;
                            Rect cappedArea = mWindowToChange.Area;
                            cappedArea.Height = MaxHeight;
                            mWindowToChange.Area = cappedArea;
                        }
                    }
                    else if (AutosizeVertically &&
                        SubtractHeightIfEmpty)
                    {
                        // Reports the whole baseline height as removed; SubtractHeightBuffer is
                        // not included and the target is not moved.
                        heightDelta = -mOriginalDimensions.Height;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

    }
}
