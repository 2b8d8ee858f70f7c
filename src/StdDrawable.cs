/*
 * Wraps a native drawable handle with typed properties for per-state images, bevel width, glow and
 * scaling settings. Each accessor calls UIManager with a fixed property id on every get and set,
 * so no values are held locally. Enum-typed properties are converted to and from uint at the
 * boundary without range checks.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;

    public class StdDrawable : DrawableBase
    {
        internal const uint ClassId = 0xb03c196f;

        public StdDrawable(uint drawableHandle) : base(drawableHandle)
        {
        }

        /// <summary>
        /// Indexer keyed by ControlStates. The state value becomes the sub-index under one image
        /// property id, giving each control state its own image slot, read and written
        /// independently.
        /// </summary>
        public UIImage this[ControlStates s]
        {
            get
            {
                return UIManager.GetImageProperty(base.DrawableHandle, 0xf3ac75e, (uint) s);
            }
            set
            {
                UIManager.SetImageProperty(base.DrawableHandle, 0xf3ac75e, (uint) s, value);
            }
        }

        public float BevelWidth
        {
            get
            {
                return UIManager.GetFloatProperty(base.DrawableHandle, 0xf3c000e);
            }
            set
            {
                UIManager.SetFloatProperty(base.DrawableHandle, 0xf3c000e, value);
            }
        }

        public Color GlowColor
        {
            get
            {
                return UIManager.GetColorProperty(base.DrawableHandle, 0xf3c0013);
            }
            set
            {
                UIManager.SetColorProperty(base.DrawableHandle, 0xf3c0013, value);
            }
        }

        /// <summary>
        /// Uses a separate image property with a fixed sub-index of 0, so only one glow mask
        /// exists, unlike the per-state images.
        /// </summary>
        public UIImage GlowMask
        {
            get
            {
                return UIManager.GetImageProperty(base.DrawableHandle, 0xf3c0011, 0);
            }
            set
            {
                UIManager.SetImageProperty(base.DrawableHandle, 0xf3c0011, 0, value);
            }
        }

        public Vector2 GlowScale
        {
            get
            {
                return UIManager.GetVector2Property(base.DrawableHandle, 0xf3c0012);
            }
            set
            {
                UIManager.SetVector2Property(base.DrawableHandle, 0xf3c0012, value);
            }
        }

        /// <summary>
        /// The stored uint is cast straight to GlowingType, so an unlisted number is returned
        /// unchanged rather than rejected.
        /// </summary>
        public GlowingType GlowType
        {
            get
            {
                return (GlowingType) UIManager.GetUInt32Property(base.DrawableHandle, 0xf3c0010);
            }
            set
            {
                UIManager.SetUInt32Property(base.DrawableHandle, 0xf3c0010, (uint) value);
            }
        }

        /// <summary>
        /// Like GlowMask, this addresses a single slot at sub-index 0.
        /// </summary>
        public UIHitMask HitMask
        {
            get
            {
                return UIManager.GetHitMaskProperty(base.DrawableHandle, 0xf3c000d, 0);
            }
            set
            {
                UIManager.SetHitMaskProperty(base.DrawableHandle, 0xf3c000d, 0, value);
            }
        }

        /// <summary>
        /// ScaleArea, ScaleAmount and ScaleType are passed through unchanged. The rectangle and
        /// vector go to UIManager as given, with no normalisation here.
        /// </summary>
        public Rect ScaleArea
        {
            get
            {
                return UIManager.GetRectProperty(base.DrawableHandle, 0xef3c000c);
            }
            set
            {
                UIManager.SetRectProperty(base.DrawableHandle, 0xef3c000c, value);
            }
        }

        public Vector2 ScaleAmount
        {
            get
            {
                return UIManager.GetVector2Property(base.DrawableHandle, 0xef3c000b);
            }
            set
            {
                UIManager.SetVector2Property(base.DrawableHandle, 0xef3c000b, value);
            }
        }

        public ScalingType ScaleType
        {
            get
            {
                return (ScalingType) UIManager.GetUInt32Property(base.DrawableHandle, 0xef3c000a);
            }
            set
            {
                UIManager.SetUInt32Property(base.DrawableHandle, 0xef3c000a, (uint) value);
            }
        }

        /// <summary>
        /// Declared out of numeric order. Only the explicit values, 0 through 4, are what GlowType
        /// stores.
        /// </summary>
        public enum GlowingType : uint
        {
            kGlowAlways = 1U,
            kGlowNever = 0U,
            kGlowOnCheckedOnly = 3U,
            kGlowOnHiliteAndChecked = 4U,
            kGlowOnHiliteOnly = 2U
        }

        /// <summary>
        /// Mirrors the literals used in the accessors. The accessors do not reference this enum, so
        /// the two must be kept in step by hand.
        /// </summary>
        protected enum PropertyID : uint
        {
            kPropStdDrawableBevelWidth = 0xf3c000e,
            kPropStdDrawableGlowColor = 0xf3c0013,
            kPropStdDrawableGlowMask = 0xf3c0011,
            kPropStdDrawableGlowScale = 0xf3c0012,
            kPropStdDrawableGlowType = 0xf3c0010,
            kPropStdDrawableHitMask = 0xf3c000d,
            kPropStdDrawableImages = 0xf3ac75e,
            kPropStdDrawableScaleArea = 0xef3c000c,
            kPropStdDrawableScaleAmt = 0xef3c000b,
            kPropStdDrawableScaleType = 0xef3c000a
        }

        /// <summary>
        /// Has no explicit uint base, but ScaleType casts these values to uint for storage. The
        /// declared values run from 1 to 4.
        /// </summary>
        public enum ScalingType
        {
            StretchCenter = 2,
            StretchImage = 1,
            TileCenter = 4,
            TileImage = 3
        }
    }
}
