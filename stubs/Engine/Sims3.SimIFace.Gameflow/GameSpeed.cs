// Stand-in for the host: the speeds of the game clock.
namespace Sims3.SimIFace.Gameflow
{
	public enum GameSpeed
	{
		// Paused to Skip are 0 to 4: the time control indexes its buttons by them.
		Paused = 0,
		Pause = Paused,
		Normal = 1,
		Double = 2,
		Triple = 3,
		Skip = 4,
		Fast,
		Ultra
	}
}
