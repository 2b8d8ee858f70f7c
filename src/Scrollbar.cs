/*
 * Wraps a native scrollbar window, addressed by its handle, exposing its numeric settings and
 * flags as properties that read and write through UIManager on every access, so nothing is cached
 * on the managed side. Position is described by Value, MinValue, UpperBoundValue and VisibleRange,
 * which AtTop and AtBottom compare. The value-changed event subscribes through UIManager using the
 * same id as ScrollbarEvents.kEventScrollbarValueChanged. A nested drawable type exposes one image
 * per ScrollbarComponents entry.
 */
namespace Sims3.UI
{
    public class Scrollbar : WindowBase
    {
        internal const uint ClassId = 0x8ef37d6d;

        protected internal Scrollbar(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// True only when Value exactly equals UpperBoundValue minus VisibleRange. For example,
        /// with an upper bound of 100 and a visible range of 20, this returns true at Value 80 and
        /// false at any other value, including values above 80.
        /// </summary>
        public bool AtBottom()
        {
            return (this.Value == (this.UpperBoundValue - this.VisibleRange));
        }

        /// <summary>
        /// Compares Value with the literal 0, independent of MinValue. With MinValue 10 and Value
        /// 10 this returns false.
        /// </summary>
        public bool AtTop()
        {
            return (this.Value == 0);
        }

        /// <summary>
        /// Factory that only wraps an existing native handle; it creates no native window.
        /// </summary>
        internal static Scrollbar Create(uint winHandle)
        {
            return new Scrollbar(winHandle);
        }

        /// <summary>
        /// Add and remove both forward the handler to UIManager under the id listed as
        /// ScrollbarEvents.kEventScrollbarValueChanged, so subscription state lives in UIManager,
        /// not in this object.
        /// </summary>
        public event UIEventHandler<UIValueChangedEventArgs> ScrollbarValueChange
        {
            add
            {
                UIManager.RegisterEvent<UIValueChangedEventArgs>(this, 0x8ef0c8dd, value);
            }
            remove
            {
                UIManager.DeRegisterEvent<UIValueChangedEventArgs>(this, 0x8ef0c8dd, value);
            }
        }

        /// <summary>
        /// The int properties are stored natively as uint. In the default unchecked context the
        /// casts keep the bit pattern, so a negative value that is set reads back as the same
        /// negative int.
        /// </summary>
        public int ArrowDelta
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c006);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c006, (uint)value);
            }
        }

        /// <summary>
        /// Read-only. Passes a fixed index of 0 and returns the base drawable type, so callers get
        /// a DrawableBase rather than a ScrollbarDrawable.
        /// </summary>
        public DrawableBase Drawable
        {
            get
            {
                return UIManager.GetDrawableProperty(base.WinHandle, 0xeec1b007, 0);
            }
        }

        public int MinThumbSize
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c008);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c008, (uint)value);
            }
        }

        public int MinValue
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c002);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c002, (uint)value);
            }
        }

        /// <summary>
        /// Read-only. The raw uint is cast to the enum without validation, so a number other than
        /// Horizontal (1) or Vertical (2) comes through unchanged.
        /// </summary>
        public ScrollbarOrientation Orientation
        {
            get
            {
                return (ScrollbarOrientation) UIManager.GetUInt32Property(base.WinHandle, 0xeec1c007);
            }
        }

        public int PageOverlap
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c005);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c005, (uint)value);
            }
        }

        /// <summary>
        /// ScrollToIncrement and SmoothScrolling share the state-flags property id. Each one
        /// addresses its own mask from ScrollbarStateFlags: 2 for this property and 1 for
        /// SmoothScrolling.
        /// </summary>
        public bool ScrollToIncrement
        {
            get
            {
                return UIManager.GetFlagProperty(base.WinHandle, 0xeec1c009, 2);
            }
            set
            {
                UIManager.SetFlagProperty(base.WinHandle, 0xeec1c009, 2, value);
            }
        }

        public bool SmoothScrolling
        {
            get
            {
                return UIManager.GetFlagProperty(base.WinHandle, 0xeec1c009, 1);
            }
            set
            {
                UIManager.SetFlagProperty(base.WinHandle, 0xeec1c009, 1, value);
            }
        }

        public int TargetValue
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c00a);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c00a, (uint)value);
            }
        }

        public int UpperBoundValue
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c003);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c003, (uint)value);
            }
        }

        public int Value
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c001);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c001, (uint)value);
            }
        }

        public int VisibleRange
        {
            get
            {
                return (int)UIManager.GetUInt32Property(base.WinHandle, 0xeec1c004);
            }
            set
            {
                UIManager.SetUInt32Property(base.WinHandle, 0xeec1c004, (uint)value);
            }
        }

        /// <summary>
        /// Per-component images for the scrollbar. The indexer sends the ScrollbarComponents value
        /// as the sub-index under a single image property id.
        /// </summary>
        public class ScrollbarDrawable : DrawableBase
        {
            internal const uint ClassId = 0xf034637;

            public ScrollbarDrawable(uint drawableHandle) : base(drawableHandle)
            {
            }

            public UIImage this[ScrollbarComponents componentID]
            {
                get
                {
                    return UIManager.GetImageProperty(base.DrawableHandle, 0xaf42d91c, (uint) componentID);
                }
                set
                {
                    UIManager.SetImageProperty(base.DrawableHandle, 0xaf42d91c, (uint) componentID, value);
                }
            }

            protected enum PropertyID : uint
            {
                kPropScrollbarDrawableImages = 0xaf42d91c
            }
        }

        /// <summary>
        /// Mirrors the literal ids used in the accessors above. The accessors do not read this
        /// enum, so changing a value here has no effect unless the matching literal is also
        /// changed.
        /// </summary>
        protected enum PropertyID : uint
        {
            kPropScrollbarArrowDelta = 0xeec1c006,
            kPropScrollbarDrawable = 0xeec1b007,
            kPropScrollbarMinThumbSize = 0xeec1c008,
            kPropScrollbarMinValue = 0xeec1c002,
            kPropScrollbarOrientation = 0xeec1c007,
            kPropScrollbarPageOverlap = 0xeec1c005,
            kPropScrollbarStateFlags = 0xeec1c009,
            kPropScrollbarTargetValue = 0xeec1c00a,
            kPropScrollbarUpperBoundValue = 0xeec1c003,
            kPropScrollbarValue = 0xeec1c001,
            kPropScrollbarVisibleRange = 0xeec1c004
        }

        /// <summary>
        /// Declared out of numeric order. Only the explicit numbers matter, because they are what
        /// the drawable indexer sends.
        /// </summary>
        public enum ScrollbarComponents : uint
        {
            Background = 0U,
            DecArea = 2U,
            DecArrow = 1U,
            IncArea = 5U,
            IncArrow = 6U,
            Thumb = 3U,
            ThumbContainer = 4U
        }

        public enum ScrollbarEvents : uint
        {
            kEventScrollbarValueChanged = 0x8ef0c8dd
        }

        public enum ScrollbarOrientation : uint
        {
            Horizontal = 1U,
            Vertical = 2U
        }

        /// <summary>
        /// Bit masks within the state-flags property, used by ScrollToIncrement and
        /// SmoothScrolling.
        /// </summary>
        protected enum ScrollbarStateFlags : uint
        {
            kMaskScrollbarStateFlagsScrollToIncrement = 2U,
            kMaskScrollbarStateFlagsSmoothScrolling = 1U
        }
    }
}
