/*
 * Controls a frame drawable's border through UIManager. Width and outline color are read and
 * written as properties of the drawable handle. Per-state border color and style go through one
 * generic call selected by a FrameDrawableGenericID.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class FrameDrawable : DrawableBase
	{
		public enum BorderStyle
		{
			Default,
			Hidden,
			Solid,
			Dotted,
			Dashed,
			Inset,
			Outset,
			Groove,
			Ridge,
			OutsetOutline,
			InsetOutline
		}

		internal enum FrameDrawableGenericID
		{
			kFrameDrawableGetBorderStyle,
			kFrameDrawableSetBorderStyle,
			kFrameDrawableGetBorderColor,
			kFrameDrawableSetBorderColor
		}

		protected enum PropertyID
		{
			/// <summary>
			/// The property getters and setters pass these values as literals, so both places must
			/// change together.
			/// </summary>
			kPropFrameDrawableBorderWidth = 51183616,
			kPropFrameDrawableOutlineColor = 51183618
		}

		internal const uint ClassId = 51205305u;

		public Rect BorderWidth
		{
			get
			{
				return UIManager.GetRectProperty(base.DrawableHandle, 51183616u);
			}
			set
			{
				UIManager.SetRectProperty(base.DrawableHandle, 51183616u, value);
			}
		}

		public Color OutlineColor
		{
			get
			{
				return UIManager.GetColorProperty(base.DrawableHandle, 51183618u);
			}
			set
			{
				UIManager.SetColorProperty(base.DrawableHandle, 51183618u, value);
			}
		}

		public FrameDrawable(uint drawableHandle)
			: base(drawableHandle)
		{
		}

		public Color GetBorderColorForState(ControlStates state)
		{
			// The get operations pass 0 as the unused value argument. The packed uint result is
			// wrapped back into a Color.
			return new Color(UIManager.FrameDrawableGeneric(this, FrameDrawableGenericID.kFrameDrawableGetBorderColor, state, 0u));
		}

		public void SetBorderColorForState(ControlStates state, Color color)
		{
			// The color travels as its packed ARGB uint.
			UIManager.FrameDrawableGeneric(this, FrameDrawableGenericID.kFrameDrawableSetBorderColor, state, color.ARGB);
		}

		public BorderStyle GetBorderStyleForState(ControlStates state)
		{
			// The style is cast to and from uint, so the engine's numbering must match
			// BorderStyle's order.
			return (BorderStyle)UIManager.FrameDrawableGeneric(this, FrameDrawableGenericID.kFrameDrawableGetBorderStyle, state, 0u);
		}

		public void SetBorderStyleForState(ControlStates state, BorderStyle style)
		{
			UIManager.FrameDrawableGeneric(this, FrameDrawableGenericID.kFrameDrawableSetBorderStyle, state, (uint)style);
		}
	}
}
