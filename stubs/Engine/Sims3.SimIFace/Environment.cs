// Stand-in for the host: facts about the platform the game runs on (a PC here).
namespace Sims3.SimIFace
{
	public static class Environment
	{
		public static bool HasConsoleFeatures
		{
			get { return false; }
		}
	}
}
