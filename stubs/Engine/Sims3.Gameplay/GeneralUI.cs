// Stand-in for the host: the game's screen-capture overlay behind dialogs.
namespace Sims3.Gameplay
{
	public static class GeneralUI
	{
		public static class ScreenCaptureOverlay
		{
			public static void ForceCapture()
			{
			}

			public static void HideOnExit()
			{
			}
		}
	}
}
