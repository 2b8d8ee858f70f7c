// Stand-in for the host: how a sim graduated (no value is named by the UI).
namespace Sims3.SimIFace.Enums
{
	public enum GraduationType
	{
	}
}
