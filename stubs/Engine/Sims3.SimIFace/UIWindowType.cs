// Stand-in for the host: native window classes (values: the class ids of the UI's wrapper map).
namespace Sims3.SimIFace
{
	public enum UIWindowType : uint
	{
		kWindowUndefined = 0x4EC19AD8,
		kWindowButton = 0xEEEED8C3,
		kWindowDialogTopLevel = 0x0F0B8A73
	}
}
