// Stand-in for the host: the engine's string tables and locale (default locale, no tables).
namespace Sims3.SimIFace
{
	public static class StringTable
	{
		private const string kLocale = "en-us";

		public static string GetLocale()
		{
			return kLocale;
		}

		public static string GetLocalizedLogoSuffix()
		{
			return kLocale.Replace('-', '_');
		}

		public static string GetLocalizedLogoSuffixEP()
		{
			return kLocale.Replace('-', '_');
		}

		public static string GetLocalizedString(ulong key)
		{
			return string.Empty;
		}
	}
}
