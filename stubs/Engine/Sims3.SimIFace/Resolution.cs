// Stand-in for the host: a display mode (size and refresh rate).
namespace Sims3.SimIFace
{
	public struct Resolution
	{
		public uint mWidth;
		public uint mHeight;
		public uint mRefresh;
	}
}
