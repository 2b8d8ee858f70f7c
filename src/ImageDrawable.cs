/*
 * Exposes an image drawable's settings as typed properties. Each property forwards to a UIManager
 * getter or setter keyed by the drawable handle and a property id, and the ids match the
 * PropertyID enum. FixedWidth and FixedHeight share one flags property and pick bits 1 and 2, as
 * listed in ImageDrawableFlags. Enum-typed properties cast the stored uint directly, so raw values
 * pass through as they are.
 */
namespace Sims3.UI
{
	public class ImageDrawable : DrawableBase
	{
		internal const uint ClassId = 3476836014U;

		public ImageDrawable(uint drawableHandle) : base(drawableHandle)
		{
		}

		public UIImage Image
		{
			get
			{
				return UIManager.GetImageProperty(base.DrawableHandle, 1329351206U, 0U);
			}
			set
			{
				UIManager.SetImageProperty(base.DrawableHandle, 1329351206U, 0U, value);
			}
		}

		public bool FixedWidth
		{
			get
			{
				// The third argument is the bit mask within the shared flags property; FixedHeight
				// uses 2, so the two flags change independently.
				return UIManager.GetFlagProperty(base.DrawableHandle, 1329351207U, 1U);
			}
			set
			{
				UIManager.SetFlagProperty(base.DrawableHandle, 1329351207U, 1U, value);
			}
		}

		public bool FixedHeight
		{
			get
			{
				return UIManager.GetFlagProperty(base.DrawableHandle, 1329351207U, 2U);
			}
			set
			{
				UIManager.SetFlagProperty(base.DrawableHandle, 1329351207U, 2U, value);
			}
		}

		public ImageDrawable.TilingType Tiling
		{
			get
			{
				// The raw uint maps by position: 0 None, 1 Standard, 2 Edge.
				return (ImageDrawable.TilingType)UIManager.GetUInt32Property(base.DrawableHandle, 1329351210U);
			}
			set
			{
				UIManager.SetUInt32Property(base.DrawableHandle, 1329351210U, (uint)value);
			}
		}

		public float Scale
		{
			get
			{
				return UIManager.GetFloatProperty(base.DrawableHandle, 1329351211U);
			}
			set
			{
				UIManager.SetFloatProperty(base.DrawableHandle, 1329351211U, value);
			}
		}

		public ImageDrawable.HorizontalAlignments HorizontalAligmnent
		{
			get
			{
				// Alignment values start at 1 (Left=1, Right=2, Center=3), so a stored 0 matches
				// no named member.
				return (ImageDrawable.HorizontalAlignments)UIManager.GetUInt32Property(base.DrawableHandle, 1329351209U);
			}
			set
			{
				UIManager.SetUInt32Property(base.DrawableHandle, 1329351209U, (uint)value);
			}
		}

		public ImageDrawable.VerticalAlignments VerticalAligmnent
		{
			get
			{
				// Same scheme as horizontal: Top=1, Bottom=2, Middle=3.
				return (ImageDrawable.VerticalAlignments)UIManager.GetUInt32Property(base.DrawableHandle, 1329351208U);
			}
			set
			{
				UIManager.SetUInt32Property(base.DrawableHandle, 1329351208U, (uint)value);
			}
		}

		public UIImage DrawMask
		{
			get
			{
				return UIManager.GetImageProperty(base.DrawableHandle, 1329351212U, 0U);
			}
			set
			{
				UIManager.SetImageProperty(base.DrawableHandle, 1329351212U, 0U, value);
			}
		}

		public enum HorizontalAlignments
		{
			Left = 1,
			Right,
			Center
		}

		protected enum ImageDrawableFlags
		{
			kMaskImageDrawableFlagsFixedWidth = 1,
			/// <summary>
			/// Implicitly 2, so the two masks occupy separate bits.
			/// </summary>
			kMaskImageDrawableFlagsFixedHeight
		}

		protected enum PropertyID
		{
			kPropImageDrawableImage = 1329351206,
			/// <summary>
			/// Implicitly 1329351207, the flags property that FixedWidth and FixedHeight both use.
			/// </summary>
			kPropImageDrawableFlags,
			kPropImageDrawableAlignmentV = 1329351208,
			kPropImageDrawableAlignmentH,
			kPropImageDrawableTiling,
			kPropImageDrawableScale,
			kPropImageDrawableDrawMask
		}

		public enum TilingType
		{
			None,
			Standard,
			Edge
		}

		public enum VerticalAlignments
		{
			Top = 1,
			Bottom,
			Middle
		}
	}
}
