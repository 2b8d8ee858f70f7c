// Stand-in for the host: whether a graduation type means the sim has graduated.
namespace Sims3.SimIFace.Enums
{
	public static class GraduationTypeUtils
	{
		public static bool IsTypeGraduated(GraduationType type)
		{
			return type != 0;
		}
	}
}
