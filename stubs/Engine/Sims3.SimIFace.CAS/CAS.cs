// Stand-in for the host: Create-a-Sim camera settings (the UI only names its orientation type in a using alias).
namespace Sims3.SimIFace.CAS
{
	public static class CAS
	{
		public enum eCamOrientation
		{
		}
	}
}
