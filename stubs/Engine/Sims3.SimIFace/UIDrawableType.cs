// Stand-in for the host: native drawable classes.
namespace Sims3.SimIFace
{
	public enum UIDrawableType : uint
	{
		kStdDrawable,
		kImageDrawable,
		kFrameDrawable,
		kButtonDrawable,
		kComboBoxDrawable,
		kScrollbarDrawable,
		kSliderDrawableWin,
		kMultiDrawable,
		kIconDrawable
	}
}
