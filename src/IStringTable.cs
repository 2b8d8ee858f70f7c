namespace Sims3.UI
{
	/// <summary>
	/// A string service: LocalizedStringService implements it, and CAS reads it back from the
	/// AppDomain data "LocalizedStringService".
	/// </summary>
	public interface IStringTable
	{
		string GetLocalizedString(string key);
		void ChangeLocale(string locale);
		string GetLocale();
	}
}
