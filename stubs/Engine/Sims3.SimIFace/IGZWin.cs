// Stand-in for the host: the native window interface, for its dialog result codes.
namespace Sims3.SimIFace
{
	public interface IGZWin
	{
		public enum DialogResult : uint
		{
			kDialogResultCancel
		}
	}
}
