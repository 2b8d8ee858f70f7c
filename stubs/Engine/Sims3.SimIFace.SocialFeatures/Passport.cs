// Stand-in for the host: the online passport (travel) service. Offline: no passports, no messages. The travel slot
// open is what the start set under "Passport.GetAvailableTravelSlot" (6: none), else the first.
namespace Sims3.SimIFace.SocialFeatures
{
	public static class Passport
	{
		public static PASSPORTSLOT GetAvailableTravelSlot()
		{
			return UserToolUtils.CatalogAnswer("Passport.GetAvailableTravelSlot", default(PASSPORTSLOT));
		}

		// -1 is no host.
		public static long GetPassportHost(PASSPORTSLOT slot)
		{
			return -1L;
		}

		public static string GetPassportSimName(PASSPORTSLOT slot)
		{
			return string.Empty;
		}

		public static ResourceKey GetPassportSimImage(PASSPORTSLOT slot)
		{
			return default(ResourceKey);
		}

		public static long GetPassportIdFromPost(long postId)
		{
			return 0;
		}

		public static int GetPassportMessageType(int messageId)
		{
			return 0;
		}

		public static int GetPassportMessageValue(int messageId)
		{
			return 0;
		}

		public static string GetPassportMessageText(int messageId)
		{
			return string.Empty;
		}

		public static long GetPassportMessageSenderId(int messageId)
		{
			return 0;
		}

		public static bool IsPassportUploadOrDownloadActive()
		{
			return false;
		}

		public static void RejectPassportInvite(long postId)
		{
		}
	}
}
