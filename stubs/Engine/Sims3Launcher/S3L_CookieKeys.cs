// Stand-in for the host: keys of the launcher's stored settings.
namespace Sims3Launcher
{
	public enum S3L_CookieKeys
	{
		Key_Account,
		Key_AutomaticLogin,
		Key_LastAccount,
		Key_LastPassword,
		Key_Password,
		Sims3LauncherCookieGameKey,
		UserPassword
	}
}
