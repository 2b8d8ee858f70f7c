// Stand-in for the host: game audio; it plays nothing, and 0 is "no sound".
namespace Sims3.SimIFace
{
	public static class Audio
	{
		public static uint StartSound(string name)
		{
			return 0;
		}

		public static uint StartSoundMP3(string name)
		{
			return 0;
		}

		public static uint StartObjectSound(ObjectGuid objectId, string name, bool loop)
		{
			return 0;
		}

		public static uint CreateSound(string name)
		{
			return 0;
		}

		public static void SetSoundProperty(uint soundId, uint property, float value)
		{
		}

		public static void StartSoundById(uint soundId)
		{
		}

		public static void StopSound(uint soundId)
		{
		}
	}
}
