/*
 * Exposes a native UI drawable handle as an icon: every property reads or writes a property of
 * that handle through UIManager, keyed by a PropertyID value, so the managed object holds no icon
 * state of its own. FixedWidth and FixedHeight share one flags property and are told apart by bit
 * masks.
 */
namespace Sims3.UI
{
    public class IconDrawable : DrawableBase
    {
        #region Constants
        /// <summary>
        /// Keys passed to UIManager's property calls for this drawable's handle.
        /// </summary>
        protected enum PropertyID
        {
            kPropIconDrawableImage = 1329351206,
            kPropIconDrawableFlags = 1329351207,
            kPropIconDrawableAlignmentV = 1329351208,
            kPropIconDrawableAlignmentH = 1329351209,
            kPropIconDrawableScale = 1329351210,
            kPropIconDrawableStateColors = 1329351211,
        }

        /// <summary>
        /// Masks within the kPropIconDrawableFlags property: width is bit 0 (mask 1) and height is
        /// bit 1 (mask 2), so both set gives 3.
        /// </summary>
        protected enum IconDrawableFlags
        {
            kMaskIconDrawableFlagsFixedWidth = 1,
            kMaskIconDrawableFlagsFixedHeight = 2,
        }

        /// <summary>
        /// Stored as the raw uint through the alignment properties, so Center here and Middle below
        /// are both 3.
        /// </summary>
        public enum HorizontalAlignments
        {
            Left = 1,
            Right = 2,
            Center = 3,
        }

        public enum VerticalAlignments
        {
            Top = 1,
            Bottom = 2,
            Middle = 3,
        }
        internal const uint ClassId = 3212574256u;
        #endregion

        #region Properties
        /// <summary>
        /// Read and written at index 0 of the image property; CAPPetSheet sets it to swap the
        /// randomizer icons for each species.
        /// </summary>
        public UIImage Image
        {
            get
            {
                return UIManager.GetImageProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableImage, 0);
            }
            set
            {
                UIManager.SetImageProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableImage, 0, value);
            }
        }
        /// <summary>
        /// Passes only the fixed-width mask with the shared flags property.
        /// </summary>
        public bool FixedWidth
        {
            get
            {
                return UIManager.GetFlagProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableFlags, (uint)IconDrawableFlags.kMaskIconDrawableFlagsFixedWidth);
            }
            set
            {
                UIManager.SetFlagProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableFlags, (uint)IconDrawableFlags.kMaskIconDrawableFlagsFixedWidth, value);
            }
        }
        /// <summary>
        /// Passes only the fixed-height mask with the same flags property as FixedWidth.
        /// </summary>
        public bool FixedHeight
        {
            get
            {
                return UIManager.GetFlagProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableFlags, (uint)IconDrawableFlags.kMaskIconDrawableFlagsFixedHeight);
            }
            set
            {
                UIManager.SetFlagProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableFlags, (uint)IconDrawableFlags.kMaskIconDrawableFlagsFixedHeight, value);
            }
        }
        public float Scale
        {
            get
            {
                return UIManager.GetFloatProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableScale);
            }
            set
            {
                UIManager.SetFloatProperty(DrawableHandle, (uint)PropertyID.kPropIconDrawableScale, value);
            }
        }
        /// <summary>
        /// Casts the stored uint straight to the enum, so a stored value outside 1 to 3 yields an
        /// enum value with no name.
        /// </summary>
        public HorizontalAlignments HorizontalAligmnent
        {
            get
            {
                return ((HorizontalAlignments)(UIManager.GetUInt32Property(DrawableHandle, (uint)PropertyID.kPropIconDrawableAlignmentH)));
            }
            set
            {
                UIManager.SetUInt32Property(DrawableHandle, (uint)PropertyID.kPropIconDrawableAlignmentH, ((uint)(value)));
            }
        }
        public VerticalAlignments VerticalAligmnent
        {
            get
            {
                return ((VerticalAlignments)(UIManager.GetUInt32Property(DrawableHandle, (uint)PropertyID.kPropIconDrawableAlignmentV)));
            }
            set
            {
                UIManager.SetUInt32Property(DrawableHandle, (uint)PropertyID.kPropIconDrawableAlignmentV, ((uint)(value)));
            }
        }
        #endregion

        #region Constructors
        public IconDrawable(uint drawableHandle) : 
                base(drawableHandle)
        {
        }
        #endregion
    }
}
