/*
 * Localization contract whose overloads choose gendered text by a single flag or a flag array and
 * fill params arguments into keyed entries. It also covers numeric keys, relative and clock times,
 * and checks whether a key exists.
 */
namespace Sims3.UI
{
	public interface ILocalizationModel
	{
		string LocalizeString(bool[] isFemaleString, string entryKey, params object[] parameters);

		string LocalizeString(bool isFemaleString, string entryKey, params object[] parameters);

		string LocalizeString(string entryKey, params object[] parameters);

		string LocalizeString(ulong stringKey);

		string LocalizeRelativeTime(string entryKey, float relativeTimeInMinutes, bool shortVersion);

		string GetLocalizedTimeText(int hour, int min);

		bool HasLocalizationString(string entryKey);

		bool HasLocalizationString(ulong entryKey);

		string FillInTokens(bool isFemale, string inString, params object[] parameters);
	}
}
