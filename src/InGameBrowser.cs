/*
 * Hosts the in-game store web browser in a modal dialog that is open at most once at a time,
 * tracked by the static mInstance. Static entry points either override the browser URL or send a
 * browser command, then build the dialog and run it with StartModal. Browser messages reach the
 * static InGameStoreMessageHandler, which records loading, security, arrow and breadcrumb state in
 * static fields. The live dialog's OnTick reads those fields each frame and applies them to its
 * controls, after loading the inner browser window behind a progress dialog. Every close path
 * restores the saved music mode, sets mResult, clears mInstance and ends the dialog.
 */
using System;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.VideoRecording;
using Sims3.UI.Dialogs;

namespace Sims3.UI
{
	/// <summary>
	/// Browser state lives in static fields so the static message handler can write it whether or
	/// not a dialog exists, and that state carries over from one dialog instance to the next.
	/// </summary>
	public class InGameBrowser : ModalDialog
	{
		public delegate void IGSClosedHandler();

		/// <summary>
		/// Raised from OnEnd each time a browser dialog ends, after its tick handler is detached
		/// and before any loading progress dialog it still shows is closed.
		/// </summary>
		public static event IGSClosedHandler? IGSClosed;

		/// <summary>
		/// Non-null from the constructor until IgbClose or an accepted cancel; Show and
		/// ShowWithoutNavigationButtons open nothing while it is set.
		/// </summary>
		public static InGameBrowser? Instance => mInstance;
		/// <summary>
		/// Set true by IgbClose and by an accepted cancel, the two close paths in this class.
		/// </summary>
		public bool Result => mResult;

		/// <summary>
		/// True only when the game is not in edit-in-game-from-world-builder mode, the service is
		/// reachable, and the stored in-game store option is nonzero.
		/// </summary>
		public static bool Enable
		{
			get
			{
				if (!Sims3.SimIFace.World.IsEditInGameFromWBMode()
					&& !Sims3.SimIFace.OnlineFeatures.IsSims3ServiceUnreachable())
				{
					DeviceConfig.GetOption(Responder.Instance.OptionsModel.EnableInGameStoreKey, out uint val);
					return val != 0;
				}
				return false;
			}
		}

		/// <summary>
		/// Persisted in device config; each assignment, including the one in the constructor, also
		/// saves the options, and reads give 0 when the property is absent.
		/// </summary>
		public static int IGSOpened
		{
			get
			{
				return DeviceConfig.GetProperty(kIGSOpenedProp, 0);
			}
			set
			{
				DeviceConfig.SetProperty(kIGSOpenedProp, value);
				DeviceConfig.SaveOptions();
			}
		}

		/// <summary>
		/// Missing buttons are skipped; mModalDialogWindow must exist, so call this only on a
		/// constructed dialog.
		/// </summary>
		public void RemoveNavigationButtons()
		{
			Button? button = mModalDialogWindow!.GetChildByID((uint)NavigationControlID.kBackArrowButtonID, true) as Button;
			if (button != null) button.Visible = false;

			button = mModalDialogWindow!.GetChildByID((uint)NavigationControlID.kForwardArrowButtonID, true) as Button;
			if (button != null) button.Visible = false;

			button = mModalDialogWindow!.GetChildByID((uint)NavigationControlID.kHomeButtonID, true) as Button;
			if (button != null) button.Visible = false;
		}

		public static void ShowDownloadDashboard()
			=> Sims3.UI.Dialogs.LoginDialog.PromptIfSuccessCall(DownloadDashboardTask);

		/// <summary>
		/// mVisible is static and read by OnTick, which hides the browser dialog while it is false;
		/// it is false only for the duration of DownloadDashboard.Show.
		/// </summary>
		private static void DownloadDashboardTask()
		{
			if (ModalDialog.EnableModalDialogs)
			{
				mVisible = false;
				DownloadDashboard.Show();
				mVisible = true;
			}
		}

		/// <summary>
		/// Defers the prompt to a one-shot simulator object, with the url passed as that object's
		/// parameter.
		/// </summary>
		public static void StartPromptForShareCredentialsTask(string url) =>
			Simulator.AddObject(new OneShotFunctionWithParams(PromptForShareCredentialsTask, url));

		/// <summary>
		/// A true response is reported even when modal dialogs are disabled and nothing was shown;
		/// a parameter that is not a string becomes a null url.
		/// </summary>
		private static void PromptForShareCredentialsTask(object urlObj)
		{
			string? url = urlObj as string;
			if (ModalDialog.EnableModalDialogs)
				Show(url, "IGS/Ui/Caption/InGameStore:Title");
			OnlineFeatures.HandlePromptForShareCredentialsResponse(true);
		}

		/// <summary>
		/// The URL override is made before the dialog is constructed, so it is in place when OnTick
		/// later loads the browser window.
		/// </summary>
		public static void Show(string url, string Title)
		{
			OnlineFeatures.OverrideInGameBrowserUrl(url);
			Show(Title);
		}

		/// <summary>
		/// Does nothing if modal dialogs are disabled or an instance already exists; the dialog is
		/// disposed once StartModal returns.
		/// </summary>
		public static void Show(string Title)
		{
			if (ModalDialog.EnableModalDialogs && Instance == null)
				using (InGameBrowser inGameBrowser = new InGameBrowser(Title))
					inGameBrowser.StartModal();
		}

		/// <summary>
		/// Like Show(Title), except the back, forward and home buttons are hidden between
		/// construction and StartModal.
		/// </summary>
		public static void ShowWithoutNavigationButtons(string Title)
		{
			if (ModalDialog.EnableModalDialogs && Instance == null)
				using (InGameBrowser inGameBrowser = new InGameBrowser(Title))
				{
					inGameBrowser.RemoveNavigationButtons();
					inGameBrowser.StartModal();
				}
		}

		public static void ShowRegisterOriginPage()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_RegisterOriginPage);

		public static void ShowCompleteAccountPage()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_CompleteAccountPage);

		public static void ShowRegisterGamePage()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_GameRegistrationPage);

		public static void ShowBuySimPointsPage()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_BuySimPointsPage);

		public static void ShowRegisterPage()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_RegistrationPage);

		public static void ShowForgotPasswordPage()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_ForgotPasswordPage);

		public static void ShowBuySims4Page()
			=> ShowWithCommand(InGameStoreCommands.kCommandID_BuySims4Page);

		/// <summary>
		/// Each case sends its command before opening the dialog; the two registration cases first
		/// store a registration code in the launcher cookie, BuySims4Page only sends its command,
		/// and commands without a case do nothing.
		/// </summary>
		private static void ShowWithCommand(InGameStoreCommands cmd)
		{
			if (ModalDialog.EnableModalDialogs)
				switch (cmd)
				{
					case InGameStoreCommands.kCommandID_GameRegistrationPage:
						{
							// The cookie gets the registration code for the highest code, and is
							// written before the command is sent.
							OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Sims3LauncherCookieGameKey,
								SocialFeaturesUIManager.GetRegCode(SocialFeaturesUIManager.GetHighestRegCode()));
							SendBrowserCommand(cmd);
							ShowWithoutNavigationButtons("SocialFeatures:RegisterGamePage");
						}
						break;
					case InGameStoreCommands.kCommandID_RegistrationPage:
						{
							OnlineFeatures.SetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.Sims3LauncherCookieGameKey,
								SocialFeaturesUIManager.GetRegCode(SocialFeaturesUIManager.GetHighestRegCode()));
							SendBrowserCommand(cmd);
							ShowWithoutNavigationButtons("SocialFeatures:RegistrationPage");
						}
						break;
					case InGameStoreCommands.kCommandID_ForgotPasswordPage:
						{
							SendBrowserCommand(cmd);
							ShowWithoutNavigationButtons("SocialFeatures:ForgotPasswordPage");
						}
						break;
					case InGameStoreCommands.kCommandID_RegisterOriginPage:
						{
							SendBrowserCommand(cmd);
							ShowWithoutNavigationButtons("SocialFeatures:RegistrationPage");
						}
						break;
					case InGameStoreCommands.kCommandID_CompleteAccountPage:
						{
							SendBrowserCommand(cmd);
							ShowWithoutNavigationButtons("SocialFeatures:RegistrationPage");
						}
						break;
					case InGameStoreCommands.kCommandID_BuySimPointsPage:
						{
							SendBrowserCommand(cmd);
							ShowWithoutNavigationButtons("SocialFeatures:BuySimPointsPage");
						}
						break;
					case InGameStoreCommands.kCommandID_BuySims4Page:
						{
							SendBrowserCommand(cmd);
						}
						break;
				}
		}

		/// <summary>
		/// Returns true at once if the token is already valid; otherwise loops: open the login
		/// page, refresh the profile once Show returns, recheck, and repeat while still invalid and
		/// the user accepts the retry dialog. The last check is returned.
		/// </summary>
		public static bool PromptForFacebookCredentialsIfNeeded()
		{
			long id = Sims3.SimIFace.SocialFeatures.Accounts.GetID();
			bool isValid = Sims3.SimIFace.SocialFeatures.Profile.GetPrivacySettingsIsFbTokenValid(id) == CR_PRIVACY_STATUS.CR_PRIVACY_STATUS_TRUE;
			if (!isValid)
			{
				do
				{
					string token = Sims3.SimIFace.SocialFeatures.Accounts.GetLoginToken();
					string locale = Sims3.SimIFace.StringTable.GetLocale();
					string[] parts = locale.Split('-');
					// Example: a locale "en-us" splits into "en" and "us" and becomes "en_US".
					locale = parts[0] + "_" + parts[1].ToUpper();
					string url = "igFacebookLogin.html?locale=" + locale + "&encryptedLoginToken=" + token;
					Sims3.SimIFace.OnlineFeatures.OverrideInGameBrowserUrlXroads(url);
					InGameBrowser.Show("SocialFeatures:FacebookSettings");
					// Refreshing after the browser returns lets the next check see what the login
					// page changed.
					Sims3.SimIFace.SocialFeatures.Profile.RefreshProfile(id, 10, 10);
					isValid = Sims3.SimIFace.SocialFeatures.Profile.GetPrivacySettingsIsFbTokenValid(id) == CR_PRIVACY_STATUS.CR_PRIVACY_STATUS_TRUE;

				} while ((!isValid) && AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:InvalidCredentialsMsg")));
			}
			return isValid;
		}

		/// <summary>
		/// Same loop as the Facebook variant, with the Twitter page, title and token check.
		/// </summary>
		public static bool PromptForTwitterCredentialsIfNeeded()
		{
			long id = Sims3.SimIFace.SocialFeatures.Accounts.GetID();
			bool isValid = Sims3.SimIFace.SocialFeatures.Profile.GetPrivacySettingsIsTwitterTokenValid(id) == CR_PRIVACY_STATUS.CR_PRIVACY_STATUS_TRUE;
			if (!isValid)
			{
				do
				{
					String token = Sims3.SimIFace.SocialFeatures.Accounts.GetLoginToken();
					string locale = Sims3.SimIFace.StringTable.GetLocale();
					string[] parts = locale.Split('-');
					locale = parts[0] + "_" + parts[1].ToUpper();
					string url = "igTwitterLogin.html?locale=" + locale + "&encryptedLoginToken=" + token;
					OnlineFeatures.OverrideInGameBrowserUrlXroads(url);
					InGameBrowser.Show("SocialFeatures:TwitterSettings");
					Sims3.SimIFace.SocialFeatures.Profile.RefreshProfile(id, 10, 10);
					isValid = Sims3.SimIFace.SocialFeatures.Profile.GetPrivacySettingsIsTwitterTokenValid(id) == CR_PRIVACY_STATUS.CR_PRIVACY_STATUS_TRUE;
				} while ((!isValid) && AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:InvalidCredentialsMsg")));
			}
			return isValid;
		}

		/// <summary>
		/// Every message goes to SocialFeaturesUIManager first; store ids then update the static
		/// fields that OnTick applies, and any other id is forwarded to the download dashboard
		/// handler.
		/// </summary>
		public static void InGameStoreMessageHandler(int messageId, string text)
		{
			SocialFeaturesUIManager.MessageHandler(messageId, text);
			switch ((InGameStoreMessages)messageId)
			{
				case InGameStoreMessages.kMessageID_StartLoad:
					Audio.StartSound("ui_panel_shift");
					mAnimationEnabled = true;
					break;
				case InGameStoreMessages.kMessageID_StopLoad:
					Audio.StartSound("ui_hud_panel_open");
					mAnimationEnabled = false;
					break;
				case InGameStoreMessages.kMessageID_ConnectionIsSecure:
					mSecureConnection = true;
					break;
				case InGameStoreMessages.kMessageID_ConnectionNotSecure:
					mSecureConnection = false;
					break;
				case InGameStoreMessages.kMessageID_BreadCrumbText:
					// The whole text is kept as one element and split later by
					// SetupBreadCrumbDisplay; the pending flag makes the next update tick rebuild
					// the breadcrumbs.
					mBreadCrumbButtonStringsCSV = new string[] { text };
					mUpdateBreadCrumbsPending = true;
					break;
				case InGameStoreMessages.kMessageID_BackArrowEnable:
					mBackArrowEnable = true;
					break;
				case InGameStoreMessages.kMessageID_BackArrowDisable:
					mBackArrowEnable = false;
					break;
				case InGameStoreMessages.kMessageID_ForwardArrowEnable:
					mForwardArrowEnable = true;
					break;
				case InGameStoreMessages.kMessageID_ForwardArrowDisable:
					mForwardArrowEnable = false;
					break;
				// Ends the open dialog through IgbClose; with no dialog open the message is
				// ignored.
				case InGameStoreMessages.kMessageID_DoClose:
					{
						if (mInstance != null) mInstance.IgbClose();
					}
					break;
				default:
					DownloadDashboard.DownloadDashboardMessageHandler(messageId, text);
					break;
			}
		}

		/// <summary>
		/// Ids of non-button controls looked up in the dialog layout.
		/// </summary>
		private enum ControlID : uint
		{
			kHtmlAreaID = 0x08D85A90,
			kSecureLockID = 0x08D21EF0,
			kPageStatusTextID = 0x08D21260,
			kTitleTextID = 0x08D211D0,
			kGradientAreaID = 0x09263430,
			kLoadLoopHolderID = 0x08DAF0C0,
			kBreadCrumbWindow0ID = 0x08DDBCD0,
			kBreadCrumbWindow1ID = 0x08DDBCE0,
			kBreadCrumbWindow2ID = 0x08DDBCF0,
			kBreadCrumbWindow3ID = 0x08DDBD00,
			kBreadCrumbWindow4ID = 0x08DDBD10,
			kBreadCrumbWindow5ID = 0x08DDBD20,
			kBreadCrumbWindow6ID = 0x08DDBD30,
			kBreadCrumbWindow7ID = 0x08DDBD40,
			kAddressBarID = 0x08D212E0
		};

		/// <summary>
		/// The constructor iterates all values, so an id added here gets OnNavigationButtonClick
		/// and the mouse-down sound unless it is special-cased there.
		/// </summary>
		private enum NavigationControlID : uint
		{
			kCloseButtonID = 0x08D21290,
			kMinimizeButtonID = 0x08E2F1A0,
			kBackArrowButtonID = 0x08D21150,
			kForwardArrowButtonID = 0x08D21180,
			kHomeButtonID = 0x08D21190,
			kBreadCrumbButton0ID = 0x08DD88D0,
			kBreadCrumbButton1ID = 0x08DD8930,
			kBreadCrumbButton2ID = 0x08DD8960,
			kBreadCrumbButton3ID = 0x08DD8980,
			kBreadCrumbButton4ID = 0x08DD89A0,
			kBreadCrumbButton5ID = 0x08DD89B0,
			kBreadCrumbButton6ID = 0x08DD89C0,
			kBreadCrumbButton7ID = 0x08DD89D0,
			kDownloadDashboardButtonID = 0x08FD2B60,
			kRefreshButtonID = 0x091E44E0
		};

		/// <summary>
		/// The base dialog loads this layout; kBrowserWinLayoutName is loaded later in OnTick, and
		/// both use kWinExportID to find their window.
		/// </summary>
		private const string kLayoutName = "InGameStoreBrowser";
		private const string kBrowserWinLayoutName = "InGameStoreBrowserWin";
		private const int kWinExportID = 1;
		private const string kIGSOpenedProp = "InGameStoreOpened";

		/// <summary>
		/// Written by InGameStoreMessageHandler and applied by OnTick on each update tick.
		/// </summary>
		private static bool mAnimationEnabled = false;
		private static bool mSecureConnection = false;
		private static bool mBackArrowEnable = false;
		private static bool mForwardArrowEnable = false;
		private static bool mUpdateBreadCrumbsPending = false;
		/// <summary>
		/// Holds a single string whose segments are separated by U+E000; the initial empty string
		/// splits into one empty segment, so a rebuild from it shows no buttons.
		/// </summary>
		private static string[] mBreadCrumbButtonStringsCSV = new string[] { "" };

		/// <summary>
		/// Window loading and control updates wait until this counter exceeds 3.
		/// </summary>
		private int mTickCounter = 0;
		/// <summary>
		/// Decremented once per update tick starting at tick 4, so it reaches 0 on tick 13 if the
		/// dialog stays visible; cancel is ignored until then.
		/// </summary>
		private int mEscLockout = 10;
		private Window? mGradientAreaWindow = null;
		private Window? mInGameBrowserWin = null;
		private static bool mVisible = true;
		/// <summary>
		/// Returned when store music starts and passed back when it is stopped.
		/// </summary>
		private int mPreviousMusicMode = 0;
		/// <summary>
		/// Counts all segments of the breadcrumb text, empty ones included; it divides the width
		/// budget in SetupBreadCrumbButton.
		/// </summary>
		private int mNumberOfBreadCrumbButtons = 0;
		private bool mShowingProgressDialog = false;
		private bool mResult = false;

		private static InGameBrowser? mInstance = null;

		/// <summary>
		/// Registers itself as mInstance first; if the layout window exists it stops video
		/// recording, centres, hooks the tick, wires the buttons, sets the title, starts store
		/// music and marks the store as opened.
		/// </summary>
		protected InGameBrowser(string Title) :
			base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
		{
			mInstance = this;

			if (mModalDialogWindow != null)
			{
				if (VideoRecorder.Status == Sims3.SimIFace.VideoRecording.Status.Started)
				{
					UIUtils.StopVideoRecorder();
				}

				mModalDialogWindow.CenterInParent();
				mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(OnTick);

				// Every found button gets the mouse-down sound; close, minimize and
				// download-dashboard have their own click handlers and all others share
				// OnNavigationButtonClick.
				foreach (NavigationControlID id in Enum.GetValues(typeof(NavigationControlID)))
				{
					Button? btn = mModalDialogWindow.GetChildByID((uint)id, true) as Button;
					if (btn != null)
					{
						if (id == NavigationControlID.kCloseButtonID)
						{
							btn.Click += OnCloseButtonClick;
						}
						else if (id == NavigationControlID.kMinimizeButtonID)
						{
							btn.Click += OnMinimizeButtonClick;
						}
						else if (id == NavigationControlID.kDownloadDashboardButtonID)
						{
							btn.Click += OnDownloadDashboardButtonClick;
						}
						else
						{
							btn.Click += OnNavigationButtonClick;
						}
						btn.MouseDown += OnNavigationButtonMouseDown;
					}
				}

				{
					ILocalizationModel locale = Responder.Instance.LocalizationModel;
					{
						Text? titleText = mModalDialogWindow.GetChildByID((uint)ControlID.kTitleTextID, true) as Text;
						if (titleText != null)
						{
							titleText.Caption = locale.LocalizeString(Title);
						}
						// Okay, cancel and selected all map to the close button.
						OkayID = (uint)NavigationControlID.kCloseButtonID;
						CancelID = (uint)NavigationControlID.kCloseButtonID;
						SelectedID = (uint)NavigationControlID.kCloseButtonID;
						mPreviousMusicMode = Responder.Instance.HudModel.StartInGameStoreMusicLoopAudio();
						IGSOpened = 1;
					}
				}
			}
		}

		/// <summary>
		/// Detaches the tick first so OnTick no longer runs for this ended dialog.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			if (mModalDialogWindow != null)
			{
				// A fresh delegate removes the earlier one because delegates compare equal by
				// target and method.
				mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(OnTick);
			}

			if (IGSClosed != null)
			{
				IGSClosed();
			}

			if (mShowingProgressDialog)
			{
				ProgressDialog.Close();
				mShowingProgressDialog = false;
			}

			return base.OnEnd(endID);
		}

		/// <summary>
		/// On the first tick without a browser window it shows a loading dialog; from tick 4 it
		/// loads that window once, then mirrors the static browser state onto the controls.
		/// </summary>
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (mInstance == null)
			{
				return;
			}

			if (!mShowingProgressDialog && mInGameBrowserWin == null)
			{
				ILocalizationModel locale = Responder.Instance.LocalizationModel;
				ProgressDialog.Show(locale.LocalizeString("Ui/Caption/Options:Loading"), false);
				mShowingProgressDialog = true;
			}

			// If loading fails, mInGameBrowserWin stays null, so every later tick shows the
			// progress dialog again and retries.
			if (++mTickCounter > 3)
			{
				if (mInGameBrowserWin == null)
				{
					mGradientAreaWindow = mModalDialogWindow!.GetChildByID((uint)ControlID.kGradientAreaID, true) as Window;
					if (mGradientAreaWindow != null)
					{
						Layout? l = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey(kBrowserWinLayoutName, 0));
						if (l != null)
						{
							mInGameBrowserWin = l.GetWindowByExportID(kWinExportID) as Window;
							if (mInGameBrowserWin != null)
							{
								// Moved to the back after insertion so the dialog's other controls
								// in the gradient area stay on top of it.
								mGradientAreaWindow.AddChild(mInGameBrowserWin);
								mInGameBrowserWin.MoveToBack();
								mInGameBrowserWin.Invalidate();
							}
						}
					}
					// Breadcrumbs are rebuilt once the window is in place, even if no breadcrumb
					// message has arrived.
					mUpdateBreadCrumbsPending = true;
					ProgressDialog.Close();
					mShowingProgressDialog = false;
				}

				// While mVisible is false the dialog is hidden and the rest of the update is
				// skipped, which also pauses the cancel countdown.
				mModalDialogWindow!.Visible = mVisible;
				if (!mVisible)
				{
					return;     // nothing to update while preparing for some other ui
				}

				if (mEscLockout > 0)
				{
					--mEscLockout;
				}

				// Animated feedback-display enable/disable
				Window? w = mModalDialogWindow.GetChildByID((uint)ControlID.kLoadLoopHolderID, true) as Window;
				if (w != null)
				{
					w.Visible = mAnimationEnabled;
				}

				// Secure Connection Indicator display Enable/Disable
				SetSecureConnectionDisplayEnable(mSecureConnection);

				Button? b = mModalDialogWindow.GetChildByID((uint)NavigationControlID.kBackArrowButtonID, true) as Button;
				if (b != null)
				{
					b.Enabled = mBackArrowEnable;
				}

				b = mModalDialogWindow.GetChildByID((uint)NavigationControlID.kForwardArrowButtonID, true) as Button;
				if (b != null)
				{
					b.Enabled = mForwardArrowEnable;
				}

				// Update breadcrumb buttons
				if (mUpdateBreadCrumbsPending)
				{
					SetupBreadCrumbDisplay();
					mUpdateBreadCrumbsPending = false;
				}
			}
		}

		/// <summary>
		/// Lays out one button per non-empty segment from the left edge of the first breadcrumb
		/// window and hides the other slots up to 8. Example: "Home" U+E000 "Sims" fills slots 0
		/// and 1 and hides slots 2 to 7.
		/// </summary>
		private void SetupBreadCrumbDisplay()
		{
			string[] allStrings = mBreadCrumbButtonStringsCSV[0].Split('\uE000');
			int i = 0;
			mNumberOfBreadCrumbButtons = allStrings.Length;
			Window? winContainer = mModalDialogWindow!.GetChildByID((uint)ControlID.kBreadCrumbWindow0ID, true) as Window;
			if (winContainer != null)
			{
				float x = winContainer.Area.TopLeft.x;
				string tmpStr;
				bool isLast;
				foreach (string token in allStrings)
				{
					if (token.Length > 0)
					{
						tmpStr = token;
						// True for the button whose index is the segment count minus 2; with "A"
						// U+E000 "B" U+E000 (three segments) that is B at index 1.
						isLast = (mNumberOfBreadCrumbButtons - 2 == i);
						float newX = SetupBreadCrumbButton(i, true, tmpStr, x, isLast);
						++i;
						// Each button starts where the previous one's returned width ends.
						x += newX;
					}
				}
				// Unused slots are still placed at the current x, but are hidden.
				for (int j = i; j < 8; ++j)
				{
					SetupBreadCrumbButton(j, false, "", x, false);
				}
			}
		}

		/// <summary>
		/// Maps slot 0 to 7 to its window and button, sizes the button to its caption, and moves
		/// the window to span x through x plus the width it returns; other slot numbers and missing
		/// controls return 0.
		/// </summary>
		private float SetupBreadCrumbButton(int which, bool visible, string str, float x, bool lastItem)
		{
			uint buttonID;
			uint windID;
			float buttonWidth = 0f;

			switch (which)
			{
				case 0: windID = (uint)ControlID.kBreadCrumbWindow0ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton0ID; break;
				case 1: windID = (uint)ControlID.kBreadCrumbWindow1ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton1ID; break;
				case 2: windID = (uint)ControlID.kBreadCrumbWindow2ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton2ID; break;
				case 3: windID = (uint)ControlID.kBreadCrumbWindow3ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton3ID; break;
				case 4: windID = (uint)ControlID.kBreadCrumbWindow4ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton4ID; break;
				case 5: windID = (uint)ControlID.kBreadCrumbWindow5ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton5ID; break;
				case 6: windID = (uint)ControlID.kBreadCrumbWindow6ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton6ID; break;
				case 7: windID = (uint)ControlID.kBreadCrumbWindow7ID; buttonID = (uint)NavigationControlID.kBreadCrumbButton7ID; break;

				default:
					// should never happen, but if tokenList has more entries, break out
					return 0f;
			}

			Button? button = mModalDialogWindow!.GetChildByID(buttonID, true) as Button;
			Window? window = mModalDialogWindow.GetChildByID(windID, true) as Window;

			if (button != null && window != null)
			{
				button.Caption = str;
				button.TooltipText = str;
				button.AutoSize();
				button.Enabled = !lastItem;
				button.Enabled = true;
				// set the clickable area's base width to be whatever the text size + the icon width
				Rect area = button.Area;
				buttonWidth = area.Width;
				buttonWidth += 16.0f;	// nominal width of breadcrumb icons

				// Split always yields at least one segment, so the divisor is at least 1. Example:
				// 4 segments give 782 / 4 = 195; a 250-wide button gives 266, the width is capped
				// at 195, and the button shrinks to 179.
				int maxItemWidth = (782 / (mNumberOfBreadCrumbButtons));
				if (buttonWidth > maxItemWidth)
				{
					buttonWidth = maxItemWidth;
					area.Width = maxItemWidth - 16.0f;
					button.Area = area;
				}

				// Only the horizontal extent changes; top and bottom come from the window's
				// current area.
				area = window.Area;
				Rect origArea = window.Area;
				Vector2 topLeft = origArea.TopLeft;
				Vector2 bottomRight = window.Area.BottomRight;
				topLeft.x = x;
				bottomRight.x = x + buttonWidth;
				area.TopLeft = topLeft;
				area.BottomRight = bottomRight;
				window.Area = area;
				window.Visible = visible;
			}
			return buttonWidth;
		}

		/// <summary>
		/// The lock icon and the page status text are shown or hidden together.
		/// </summary>
		private void SetSecureConnectionDisplayEnable(bool enable)
		{
			Window? w = mModalDialogWindow!.GetChildByID((uint)ControlID.kSecureLockID, true) as Window;
			if (w != null)
			{
				w.Visible = enable;
			}

			Text? t = mModalDialogWindow.GetChildByID((uint)ControlID.kPageStatusTextID, true) as Text;
			if (t != null)
			{
				t.Visible = enable;
			}
		}

		private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_CloseIGS);	// call closeIGS so it doesn't get suspended
			Exit(sender, eventArgs);
		}

		/// <summary>
		/// Minimize sends SuspendIGS, where the close button sends CloseIGS; both then end through
		/// Exit.
		/// </summary>
		private void OnMinimizeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Audio.StartSound("ui_hud_panel_close");
			UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_SuspendIGS);
			Exit(sender, eventArgs);
		}

		/// <summary>
		/// Marks the click as handled so it goes no further, then ends the dialog.
		/// </summary>
		private void Exit(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			IgbClose();
		}

		/// <summary>
		/// Shared close path, also reached from the DoClose message: clearing mInstance lets a new
		/// dialog open, and EndDialog with the close id leads to OnEnd.
		/// </summary>
		private void IgbClose()
		{
			Responder.Instance.HudModel.StopInGameStoreMusicLoopAudio(mPreviousMusicMode);
			mResult = true;
			mInstance = null;
			EndDialog((uint)NavigationControlID.kCloseButtonID);
		}

		private void OnDownloadDashboardButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ShowDownloadDashboard();
		}

		private void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs args)
		{
			Audio.StartSound("ui_primary_button");
		}

		/// <summary>
		/// Sends the browser command for back, forward, home, refresh or one of the eight
		/// breadcrumbs; any other id is marked handled but sends nothing.
		/// </summary>
		private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;

			if (eventArgs.ButtonID == (uint)NavigationControlID.kBackArrowButtonID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_PrevPage);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kForwardArrowButtonID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_NextPage);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kHomeButtonID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_Home);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton0ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb0);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton1ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb1);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton2ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb2);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton3ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb3);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton4ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb4);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton5ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb5);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton6ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb6);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kBreadCrumbButton7ID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_BreadCrumb7);
			}
			else if (eventArgs.ButtonID == (uint)NavigationControlID.kRefreshButtonID)
			{
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_Refresh);
			}
		}

		public static void SendBrowserCommand(InGameStoreCommands cmd) =>
			UIManager.SendBrowserCommand((uint)cmd);

		/// <summary>
		/// Left empty, so an OK trigger leaves the dialog open.
		/// </summary>
		public override void OnTriggerOk()
		{
		}

		/// <summary>
		/// Ignored while mEscLockout is above 0; otherwise it repeats IgbClose's steps with a close
		/// sound and a CloseIGS command, then ends through the base cancel.
		/// </summary>
		public override void OnTriggerCancel()
		{
			if (mEscLockout <= 0)
			{
				Audio.StartSound("ui_hardwindow_close");
				UIManager.SendBrowserCommand((uint)InGameStoreCommands.kCommandID_CloseIGS);
				Responder.Instance.HudModel.StopInGameStoreMusicLoopAudio(mPreviousMusicMode);
				mResult = true;
				mInstance = null;
				base.OnTriggerCancel();
			}
		}
	}
}
