/*
 * Keeps the process-wide online-account state and drives sign-in and sign-out through the native
 * online and social-features layers. Login and Logout read and write the launcher's cookie values,
 * with the automatic-login cookie compared against the exact strings "true" and "false" that
 * SetAutoLogin writes. MessageHandler reacts to native callbacks by queuing HandleLogin or
 * HandleLogout as one-shot simulator tasks, and each of those runs the account call and then
 * refreshes the options dialog. The static fields are shared by every caller, with no locking in
 * this class.
 */
using Sims3.UI.GameEntry;
using Responder = Sims3.UI.Responder;
using System.Runtime.InteropServices;
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.UI;
using Sims3;

namespace Sims3.UI
{
	[ComVisible(false)]
	public sealed class SocialFeaturesUIManager
	{
		/// <summary>
		/// Plain static flags with only accessors in this class; the prompt flag starts true and
		/// offline play starts false.
		/// </summary>
		static bool mShowNetworkPrompt = true;
		static bool mPlayOffline = false;
		/// <summary>
		/// Holds whatever id SetLastLoginCode was given; Logout resets it to 0.
		/// </summary>
		static long mLastUserLoginId = 0;

		public static void SetShowNetworkPrompt(bool flag)
		{
			mShowNetworkPrompt = flag;
		}

		public static bool GetShowNetworkPrompt()
		{
			return mShowNetworkPrompt;
		}

		public static void SetPlayOffline(bool flag)
		{
			mPlayOffline = flag;
		}

		public static bool GetPlayOffline()
		{
			return mPlayOffline;
		}

		public static bool IsAutoLoginSelected()
		{
			// Exact, case-sensitive match, so a missing value or "True" counts as not selected.
			bool selected = (Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_AutomaticLogin) == "true");
			return selected;
		}

		public static bool ShouldPerformAutoLogin()
		{
			string username = Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Account);
			string password = Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Password);

			// Auto-login needs the flag plus a non-empty stored account and password; any one of
			// them empty yields false.
			bool performLogin = IsAutoLoginSelected() && username.Length > 0 && password.Length > 0;

			return performLogin;
		}

		public static void SetAutoLogin(bool bShouldSetAutoLogin)
		{
			Sims3.SimIFace.OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_AutomaticLogin, (bShouldSetAutoLogin) ? "true" : "false");
		}

		public static SOCIALFEATURES_LOGINRETURNTYPE Login()
		{
			if (!Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet())
			{
				return SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_INTERNET;
			}

			bool cancelled = false;
			bool joinNow = false;
			bool forgotPassword = false;
			bool noCredentials = false;
			bool ignoredResult = false;
			bool originAccount = false;
			bool crossroadsAccount = false;
			bool invalidversion = false;
			bool serversdown = false;
			// Prompting is the default unless the cookie is exactly "true"; a value that is
			// neither "true" nor "false" still prompts but skips the clearing below.
			bool promptLogin =
				!(Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_AutomaticLogin) == "true");

			SOCIALFEATURES_LOGINRETURNTYPE returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_FAILURE;

			if (Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_AutomaticLogin) == "false")
			{
				Sims3.SimIFace.OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_LastAccount, "");
				Sims3.SimIFace.OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_LastPassword, "");
			}

			// A session from the launcher or web suppresses the prompt, but the empty-credentials
			// check below runs afterwards and can force it back on.
			if (SocialFeatures.Accounts.IsLoggedInFromLauncherOrWeb())
				promptLogin = false;

			string password = Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Password);
			string username = Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Account);

			if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(username))
				promptLogin = true;

			// When the service is unreachable the native Login is never called, so every flag
			// stays false and none of the checks below replace this result.
			if (Sims3.SimIFace.OnlineFeatures.IsSims3ServiceUnreachable())
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SERVICE_UNREACHABLE;
			}
			else
			{
				if (Sims3.SimIFace.OnlineFeatures.Login(ref noCredentials, ref cancelled, promptLogin, ref joinNow, ref forgotPassword,
					ref ignoredResult, ref originAccount, ref crossroadsAccount, ref invalidversion, ref serversdown))

				{
					returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SUCCESS;

					// A login that succeeded without prompting is reported as an automatic login.
					if (!promptLogin)
					{
						returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SUCCESS_AUTO_LOGIN;
					}
				}
			}
			
			// The flags set by the native call outrank its return value, checked in this fixed
			// order; for example, if both originAccount and cancelled are true, the result is
			// NO_ORIGIN_ACCOUNT even after a successful call. With no flag set and a failed call,
			// the result stays FAILURE.
			if (originAccount)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_ORIGIN_ACCOUNT;
			}
			else if (crossroadsAccount)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_CROSSROADS_ACCOUNT;
			}
			else if (invalidversion)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_INVALID_VERSION;
			}
			else if (serversdown)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SERVERS_DOWN;
			}
			else if (noCredentials)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_CREDENTIALS;
			}
			else if (cancelled)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_CANCELLED;
			}
			else if (forgotPassword)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_FORGOT_PASSWORD;
			}
			else if (joinNow)
			{
				returnValue = SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_JOIN_NOW;
			}

			return returnValue;
		}

		public static void Logout()
		{
            Responder.Instance.ChallengesTabModel.SignOut();
			// The stored password is cleared only when auto-login is explicitly "false"; with
			// auto-login on it is kept for the next automatic sign-in.
			bool clearUsername = Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_AutomaticLogin) == "false";
			if (clearUsername)
			{
				Sims3.SimIFace.OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Password, "");
			}

            // The account name is read before Accounts.Logout and written back after it, so that
            // cookie holds the same value after logging out as before.
            string userName = Sims3.SimIFace.OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Account);
			SocialFeatures.Accounts.Logout(true);
            Sims3.SimIFace.OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Key_Account, userName);

			SetLastLoginCode(0);
		}

		public static bool IsLoggedIn()
		{
			return SocialFeatures.Accounts.IsLoggedIn();
		}

		public static string GetRegCode(ProductFlag_CS product)
		{
			return SocialFeatures.Accounts.GetRegCode(product);
		}

		public static ProductFlag_CS GetHighestRegCode()
		{
			return SocialFeatures.Accounts.GetHighestRegCode();
		}

		public static long GetLastLoginCode()
		{
			return mLastUserLoginId;
		}

		public static void SetLastLoginCode(long id)
		{
			mLastUserLoginId = id;
		}

		#region Online UI

		public static void MessageHandler(int messageId, string text)
		{
			switch (messageId)
			{
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.GAME_TO_FRONT:
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.AUTOLOGIN:
					// Work is queued on the simulator instead of run inline, and only when no one
					// is signed in and stored credentials allow auto-login.
					if (!IsLoggedIn() && ShouldPerformAutoLogin())
					{
	                    Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(new Function(HandleLogin)));
					}
					break;
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.NEW_LOGIN_CANCELLED:
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.NEW_LOGIN_SUCCESSFUL:
					// A new login event signs the current user out, but not while a passport
					// upload or download is active.
					if (IsLoggedIn() && !Sims3.SimIFace.SocialFeatures.Passport.IsPassportUploadOrDownloadActive())
					{
	                    Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(new Function(HandleLogout)));
					}
					break;
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.NEW_STANDALONE_LOGIN_CANCELLED:
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.NEW_STANDALONE_LOGIN_SUCCESSFUL:
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.NEW_REGION_CANCELLED:
				case (int)Sims3.SimIFace.OnlineFeatures.Callbacks.NEW_REGION_SUCCESSFUL:
				default:
					break;
			}
		}
		private static void HandleLogin()
		{
			// The login result is discarded; the dialog refresh runs whatever the outcome.
			Login();
			OptionsDialog.Refresh();
		}

		private static void HandleLogout()
		{
			Logout();
			OptionsDialog.Refresh();
		}

		#endregion
	}
}
