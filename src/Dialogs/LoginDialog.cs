/*
 * Shows a modal credential prompt and runs the sign-in flow around it. StartShowTask queues
 * ShowTask, and StartFromScript runs on the caller's task; both reach ShowLoginPrompt, which
 * builds one dialog, copies static settings into it, runs it modally and copies the edited values
 * back. PromptIfSuccessCall queues LoginTask, which retries SocialFeaturesUIManager.Login for as
 * long as credentials are missing or rejected, then queues a callback once logged in. The static
 * fields carry username, checkbox and error state between calls, and a non-null sDialog marks a
 * prompt as open so a second one is not started. Inside the dialog, clicks and keyboard triggers
 * all end in OnEnd, which records which exit was taken.
 */
using System;

using Sims3.Gameplay;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Gameflow;
using Sims3.UI.Store;
using Sims3.UI.CAS;

namespace Sims3.UI.Dialogs
{
    /// <summary>
    /// A modal window whose instance fields hold the values shown in its controls and read back
    /// from them. StartModal pushes the fields into the controls, and OnEnd pulls the username and
    /// password back out only on accept.
    /// </summary>
    public class LoginDialog : ModalDialog
    {
        #region Properties
        public string Username
        {
            get { return mUsername; }
            set { mUsername = value; }
        }
        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }

        // For startup time password check..or logins.
        public string ErrorMessage
        {
            get { return mError; }
            set
            {
                mError = value;
                // Null becomes empty so that StartModal can read mError.Length safely. For
                // example, a null sErrorMessage passed in by ShowLoginPrompt becomes "" and keeps
                // the error text hidden.
                if (mError == null)
                {
                    mError = "";
                }
            }
        }
        public bool RememberEmail
        {
            get { return mbRememberEmail; }
            set { mbRememberEmail = value; }
        }
        public bool bKeepLoggedIn
        {
            get { return mbKeepLoggedIn; }
            set { mbKeepLoggedIn = value; }
        }
        public bool UserCancelled
        {
            get { return mbUserCancelled; }
            set { mbUserCancelled = value; }
        }
        public bool UserJoin
        {
            get { return mbUserJoin; }
            set { mbUserJoin = value; }
        }
        public bool UserRecoverPassword
        {
            get { return mbUserRecoverPassword; }
            set { mbUserRecoverPassword = value; }
        }
        /// <summary>
        /// Only OnEnd sets this. It is true only when the dialog ended with the accept id; cancel,
        /// join, forgot-password and any other end leave it false.
        /// </summary>
        public bool Result
        {
            get { return mResult; }
        }
        #endregion

        /// <summary>
        /// Queues ShowTask on the simulator instead of prompting on the caller's stack. Returns
        /// false without queuing while sDialog is set. The arguments go into statics because the
        /// queued function receives only a null parameter.
        /// </summary>
        public static bool StartShowTask(string username, bool bKeepLoggedIn, bool bRememberEmail)
        {
            if (sDialog == null)
            {
                sUsername = username;
                sbKeepLoggedIn = bKeepLoggedIn;
                sbRememberEmail = bRememberEmail;

                Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(ShowTask), null));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Seeds the password from the stored cookie, shows the prompt, then hands the outcome to
        /// OnlineFeatures. That call writes any error text into sErrorMessage, and the next
        /// ShowLoginPrompt shows it through ErrorMessage. The cancel, recover and join flags are
        /// produced here but go no further.
        /// </summary>
        private static void ShowTask(object obj)
        {
            string password = OnlineFeatures.GetCookieValueByKey(Sims3Launcher.S3L_CookieKeys.UserPassword);
            bool bUserCancelled = false;
            bool bUserRecoverPwd = false;
            bool bUserJoin = false;
            bool loginResult = ShowLoginPrompt(ref password, ref bUserCancelled, ref bUserRecoverPwd, ref bUserJoin);
            OnlineFeatures.HandlePromptForCredentialsResponse(loginResult, sUsername, password, sbKeepLoggedIn, sbRememberEmail, out sErrorMessage);
        }

        /// <summary>
        /// Runs the prompt on the current task and returns its accept result. The ref flags both
        /// seed the dialog and receive its exit state, and the username and checkbox flags come
        /// back possibly edited.
        /// </summary>
        public static bool StartFromScript(ref string username, ref string password,
            ref bool bKeepLoggedIn, ref bool bRememberEmail,
            ref bool bUserCancelled, ref bool bUserRecoverPwd, ref bool bUserJoin)
        {
            sUsername = username;
            sbKeepLoggedIn = bKeepLoggedIn;
            sbRememberEmail = bRememberEmail;

            bool loginResult = ShowLoginPrompt(ref password, ref bUserCancelled, ref bUserRecoverPwd, ref bUserJoin);

            // Read back from the statics because ShowLoginPrompt stores the dialog's final values
            // there. If no dialog was shown, these are just the values written above.
            username = sUsername;
            bKeepLoggedIn = sbKeepLoggedIn;
            bRememberEmail = sbRememberEmail;

            return loginResult;
        }

        /** @brief Show progress dialog of connecting to server
 *  @param message Use NULL for default message
 */
        public static void ShowProgressDialog(string message)
        {
            // Both null and empty fall back to the localized connecting caption.
            if (string.IsNullOrEmpty(message))
            {
                message = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Connecting");
            }
            // The overlay is raised without a capture before the progress dialog appears, and
            // CloseProgressDialog lowers it again, so the two calls go in pairs.
            Sims3.UI.ScreenCaptureOverlay.DisplayWithoutCapture(true);
            ProgressDialog.Show(message, false);
        }

        /** @brief Hide the currently open progress dialog
         */
        public static void CloseProgressDialog()
        {
            ProgressDialog.Close();
            Sims3.UI.ScreenCaptureOverlay.DisplayWithoutCapture(false);
        }

        /// <summary>
        /// Returns false and leaves every ref argument untouched when a dialog is already open. The
        /// same happens when StartModal throws, because the exception is swallowed before any
        /// copy-back. mFocusCount is reset first so that each showing gets a fresh run of OnTick
        /// focus passes.
        /// </summary>
        private static bool ShowLoginPrompt(ref string password, ref bool bUserCancelled, ref bool bUserRecoverPwd, ref bool bUserJoin)
        {
            mFocusCount = kFocusIterations;

            bool bResult = false;
            if (sDialog == null)
            {
                // The using block disposes the dialog when the modal run ends. sDialog stays set
                // for the whole run and is cleared only after disposal.
                using (sDialog = new LoginDialog())
                {
                    sDialog.Username = sUsername;
                    // A null or empty password keeps the empty default set by the constructor.
                    if (!String.IsNullOrEmpty(password))
                        sDialog.Password = password;
                    // Keep-logged-in is taken from the manager's current auto-login state, not
                    // from sbKeepLoggedIn. The static is only written back out after the run.
                    sDialog.bKeepLoggedIn = SocialFeaturesUIManager.IsAutoLoginSelected();
                    sDialog.RememberEmail = sbRememberEmail;
                    sDialog.UserCancelled = bUserCancelled;
                    // Goes through the ErrorMessage setter, which turns null into an empty string.
                    sDialog.ErrorMessage = sErrorMessage;
                    sDialog.UserRecoverPassword = bUserRecoverPwd;
                    sDialog.UserJoin = bUserJoin;

                    try
                    {
                        if (Sims3.SimIFace.World.IsOnMainMenu())
                        {
                            // Main Menu Case. No screenshot (because it's not supposed to work on main menu)
                            Sims3.UI.ScreenCaptureOverlay.DisplayWithoutCapture(true);
                        }
                        else
                        {
                            // In-Game Case.  (shows a dialog based on glswapbuffers screenshot)
                            GeneralUI.ScreenCaptureOverlay.ForceCapture();
                        }

                        // When this returns, OnEnd has already set Result and the exit flags, and
                        // on accept it has also read the username and password.
                        sDialog.StartModal();

                        // Keep settings - in case the task gets called again.
                        sUsername = sDialog.Username;
                        sbKeepLoggedIn = sDialog.bKeepLoggedIn;
                        sbRememberEmail = sDialog.RememberEmail;

                        bResult = sDialog.Result;
                        password = sDialog.Password;
                        bUserCancelled = sDialog.UserCancelled;
                        bUserRecoverPwd = sDialog.UserRecoverPassword;
                        bUserJoin = sDialog.UserJoin;
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        // Show screen capture overlay
                        GeneralUI.ScreenCaptureOverlay.HideOnExit();
                    }
                }

                // Used internally to check if dialog is open.
                sDialog = null;
            }

            return bResult;
        }

        /// <summary>
        /// Queues LoginTask with the callback as its parameter. The callback itself is queued as
        /// its own task only if the user ends up logged in.
        /// </summary>
        public static void PromptIfSuccessCall(Function callFunctionOnSuccess)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(new
                FunctionWithParam(LoginTask), callFunctionOnSuccess));
        }

        private static void LoginTask(object callFunctionOnSuccess)
        {
            // The speed is captured before pausing so it can be restored after the loop. Pausing
            // is skipped in the main menu state and when the game is already paused, and the same
            // test guards the restore, so an already paused game is not unpaused here.
            GameSpeed currentSpeed = Responder.Instance.HudModel.CurrentGameSpeed;
            if (!Responder.Instance.OptionsModel.InMainMenuState() && currentSpeed != GameSpeed.Pause)
            {
                Responder.Instance.HudModel.CurrentGameSpeed = GameSpeed.Pause;
            }

            // If already logged in, the loop is skipped and control goes straight to the callback
            // check.
            bool promptForUserAndPass = !SocialFeaturesUIManager.IsLoggedIn();

            while (promptForUserAndPass)
            {
                // Cleared at the top so that only the two retry tests at the bottom keep the loop
                // running.
                promptForUserAndPass = false;

                // Each pass makes one login attempt, and the return type selects a message or a
                // browser page.
                SOCIALFEATURES_LOGINRETURNTYPE auto_returnType = SocialFeaturesUIManager.Login();

                string title = "";
                string msgKey = "";
                switch (auto_returnType)
                {
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_CREDENTIALS:
                        title = Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:NoCredentialsTitle");
                        msgKey = Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:NoCredentialsMsg");
                        break;
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_FAILURE:
                        title = Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:InvalidCredentialsTitle");
                        msgKey = Responder.Instance.LocalizationModel.LocalizeString("SocialFeaturesLogin:InvalidCredentialsMsg");
                        break;
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_INTERNET:
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle");
                        msgKey = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg");
                        break;
                    // Account problems open a browser page on a separate task instead of a
                    // message. Title stays empty, so no message dialog follows.
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_ORIGIN_ACCOUNT:
                        Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowRegisterOriginPage));
                        break;
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_CROSSROADS_ACCOUNT:
                        Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowCompleteAccountPage));
                        break;
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_INVALID_VERSION:
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle");
                        msgKey = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:VersionOutOfDate");
                        break;
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SERVERS_DOWN:
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle");
                        msgKey = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg");
                        break;
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SERVICE_UNREACHABLE:
                        title = OnlineFeatures.GetSims3ServiceUnreachableTitle();
                        msgKey = OnlineFeatures.GetSims3ServiceUnreachableMsg();
                        break;
                    // Success leaves both strings empty, so no message is shown.
                    case SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_SUCCESS:
                        break;
                }

                // A message is shown only when both title and text were set.
                if (title.Length > 0 && msgKey.Length > 0)
                {
                    SimpleMessageDialog.Show(title, msgKey);
                }

                // Only missing or rejected credentials loop back for another Login attempt. For
                // example, NO_INTERNET shows its message once and ends the loop, and so does any
                // value not listed in the switch.
                promptForUserAndPass |= (auto_returnType == SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_NO_CREDENTIALS);
                promptForUserAndPass |= (auto_returnType == SOCIALFEATURES_LOGINRETURNTYPE.LOGINRETURNTYPE_FAILURE);
            }

            // Restores the captured speed under the same test that paused it.
            if (!Responder.Instance.OptionsModel.InMainMenuState() && currentSpeed != GameSpeed.Pause)
            {
                Responder.Instance.HudModel.CurrentGameSpeed = currentSpeed;
            }

            // Checked again because the loop can end without success. A callback that is null or
            // not a Function is ignored.
            if (SocialFeaturesUIManager.IsLoggedIn())
            {
                Function tempFunc = callFunctionOnSuccess as Function;
                if (tempFunc != null)
                {
                    Simulator.AddObject(new OneShotFunctionTask(tempFunc));
                }
            }
        }
        #region Constructor
        /// <summary>
        /// Loads the layout by name and export id. Every control lookup below is null-checked, so a
        /// layout that lacks a control still builds. Nothing is wired when the window itself failed
        /// to load.
        /// </summary>
        private LoginDialog()
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseTask, kLayoutName)
        {
            if (mModalDialogWindow != null)
            {
                // Button overrides
                OkayID = (uint)ControlId.ButtonAccept;
                CancelID = (uint)ControlId.ButtonCancel;
                SelectedID = (uint)ControlId.ButtonAccept;

                // These defaults are overwritten through the properties by ShowLoginPrompt before
                // StartModal copies them into the controls.
                bKeepLoggedIn = false;
                RememberEmail = false;
                Password = "";
                Username = "";

                // Accept and cancel share one handler, which tells them apart by sender id.
                Button buttonLoginEnd = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonAccept, true) as Button;
                if (buttonLoginEnd != null)
                {
                    buttonLoginEnd.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClickEndButton);
                }

                buttonLoginEnd = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonCancel, true) as Button;
                if (buttonLoginEnd != null)
                {
                    buttonLoginEnd.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClickEndButton);
                }

                buttonLoginEnd = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonJoinNow, true) as Button;
                if (buttonLoginEnd != null)
                {
                    buttonLoginEnd.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClickJoinNowButton);
                }

                // Remember-email is hidden and gets no click handler. StartModal still sets its
                // checked state and the toggle trigger flips it, but mbRememberEmail changes only
                // through the RememberEmail property.
                mButtonRememberEmail = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonRememberEmail, true) as Button;
                if (mButtonRememberEmail != null)
                {
                    mButtonRememberEmail.Visible = false;
                }

                mButtonKeepLoggedIn = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonKeepLoggedIn, true) as Button;
                if (mButtonKeepLoggedIn != null)
                {
                    mButtonKeepLoggedIn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClickKeepLoggedInButton);
                    // The focus handlers show and hide this control's overlay.
                    mButtonKeepLoggedIn.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusAcquiredByChild);
                    mButtonKeepLoggedIn.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusLostByChild);
                }

                buttonLoginEnd = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonForgotPassword, true) as Button;
                if (buttonLoginEnd != null)
                {
                    buttonLoginEnd.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClickForgotPasswordButton);
                }

                mTextEditUsername = mModalDialogWindow.GetChildByID((uint)ControlId.TextUsername, true) as TextEdit;
                if (mTextEditUsername != null)
                {
                    mTextEditUsername.Caption = "";

                    mTextEditUsername.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusAcquiredByChild);
                    mTextEditUsername.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusLostByChild);
                }

                mTextEditPassword = mModalDialogWindow.GetChildByID((uint)ControlId.TextPassword, true) as TextEdit;
                if (mTextEditPassword != null)
                {
                    // Masks typed characters. An accept in this field goes to OnPasswordAccept,
                    // which ends the dialog as an accept.
                    mTextEditPassword.PasswordMode = true;
                    mTextEditPassword.Caption = "";
                    mTextEditPassword.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnPasswordAccept);

                    mTextEditPassword.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusAcquiredByChild);
                    mTextEditPassword.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnFocusLostByChild);
                }

                // The error text starts hidden, and StartModal decides its visibility from mError.
                mTextErrorMessage = mModalDialogWindow.GetChildByID((uint)ControlId.TextErrorMessage, true) as Text;
                if (mTextErrorMessage != null)
                {
                    mTextErrorMessage.Caption = "";
                    mTextErrorMessage.Visible = false;
                }

                // The four overlays are focus highlights, hidden until their control gains
                // keyboard focus.
                mOverlayUsername = mModalDialogWindow.GetChildByID((uint)ControlId.OverlayUsername, true);
                if (mOverlayUsername != null)
                {
                    mOverlayUsername.Visible = false;
                }

                mOverlayPassword = mModalDialogWindow.GetChildByID((uint)ControlId.OverlayPassword, true);
                if (mOverlayPassword != null)
                {
                    mOverlayPassword.Visible = false;
                }

                mOverlayRememberEmail = mModalDialogWindow.GetChildByID((uint)ControlId.OverlayRememberEmail, true);
                if (mOverlayRememberEmail != null)
                {
                    mOverlayRememberEmail.Visible = false;
                }

                mOverlayKeepLoggedIn = mModalDialogWindow.GetChildByID((uint)ControlId.OverlayKeepLoggedIn, true);
                if (mOverlayKeepLoggedIn != null)
                {
                    mOverlayKeepLoggedIn.Visible = false;
                }

                mModalDialogWindow.CenterInParent();
                mModalDialogWindow.Visible = true;

                // OnTick removes itself once mFocusCount reaches zero.
                mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(OnTick);
            }
        }
        #endregion
        #region OnTick
        /// <summary>
        /// Runs on each window tick while subscribed, pulling keyboard focus back to the username
        /// field with anchor 0 and cursor at the text length; for example, a 5-character name gives
        /// anchor 0 and cursor 5. mFocusCount is reset to kFocusIterations (40) for each prompt, so
        /// this repeats for about 40 ticks before the handler removes itself. Removing a newly
        /// built delegate works because delegates compare by target and method.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            if (mFocusCount > 0)
            {
                mFocusCount--;
            }

            if (mTextEditUsername != null)
            {
                uint caretIndex = (uint)mTextEditUsername.Caption.Length;
                mTextEditUsername.AnchorIndex = 0;
                mTextEditUsername.CursorIndex = caretIndex;
                UIManager.SetFocus(InputContext.kICKeyboard, mTextEditUsername);
                mTextEditUsername.HideCaret = false;
            }

            if (mFocusCount == 0)
            {
                mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(OnTick);
            }
        }
        #endregion

        #region OnFocusAcquiredByChild/OnFocusLostByChild
        /// <summary>
        /// Only keyboard focus shows an overlay. OnFocusLostByChild hides it with the same
        /// branches, so the two handlers must cover the same controls.
        /// </summary>
        private void OnFocusAcquiredByChild(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.InputContext == InputContext.kICKeyboard)
            {
                if (sender == mTextEditUsername)
                {
                    if (mOverlayUsername != null)
                    {
                        mOverlayUsername.Visible = true;
                    }
                }
                else if (sender == mTextEditPassword)
                {
                    if (mOverlayPassword != null)
                    {
                        mOverlayPassword.Visible = true;
                    }
                }
                else if (sender == mButtonRememberEmail)
                {
                    if (mOverlayRememberEmail != null)
                    {
                        mOverlayRememberEmail.Visible = true;
                    }
                }
                else if (sender == mButtonKeepLoggedIn)
                {
                    if (mOverlayKeepLoggedIn != null)
                    {
                        mOverlayKeepLoggedIn.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnFocusAcquiredByChild, hiding the overlay that control's focus showed.
        /// </summary>
        private void OnFocusLostByChild(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.InputContext == InputContext.kICKeyboard)
            {
                if (sender == mTextEditUsername)
                {
                    if (mOverlayUsername != null)
                    {
                        mOverlayUsername.Visible = false;
                    }
                }
                else if (sender == mTextEditPassword)
                {
                    if (mOverlayPassword != null)
                    {
                        mOverlayPassword.Visible = false;
                    }
                }
                else if (sender == mButtonRememberEmail)
                {
                    if (mOverlayRememberEmail != null)
                    {
                        mOverlayRememberEmail.Visible = false;
                    }
                }
                else if (sender == mButtonKeepLoggedIn)
                {
                    if (mOverlayKeepLoggedIn != null)
                    {
                        mOverlayKeepLoggedIn.Visible = false;
                    }
                }
            }
        }
        #endregion

        #region AddTriggerEvents/RemoveTriggerEvents
        /// <summary>
        /// Hooks OnLoginDialogTriggerDown, which passes any trigger it does not consume on to
        /// OnTriggerDown. RemoveTriggerEvents detaches it by delegate equality.
        /// </summary>
        public override void AddTriggerEvents()
        {
            ModalDialogWindow.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnLoginDialogTriggerDown);
        }

        public override void RemoveTriggerEvents()
        {
            ModalDialogWindow.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(OnLoginDialogTriggerDown);
        }
        #endregion

        #region Trigger Event
        protected void OnLoginDialogTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            switch (eventArgs.TriggerCode)
            {
                // Runs the base handling first, then marks the event handled and moves focus from
                // username to password to keep-logged-in and back to username. Each step needs
                // both its source and its target control present, and focus on any other control
                // moves nothing.
                case kNextTrigger:
                    {
                        OnTriggerDown(sender, eventArgs);
                        eventArgs.Handled = true;

                        // Do tab order. Username, password, rememberEmail, keepLoggedIn.
                        WindowBase focus = UIManager.GetFocus(InputContext.kICKeyboard);
                        if (mTextEditUsername != null &&
                            mTextEditPassword != null &&
                            focus == mTextEditUsername)
                        {
                            UIManager.SetFocus(InputContext.kICKeyboard, mTextEditPassword);
                        }
                        else if (mTextEditPassword != null &&
                            mButtonRememberEmail != null &&
                            focus == mTextEditPassword)
                        {
                            UIManager.SetFocus(InputContext.kICKeyboard, mButtonKeepLoggedIn); // Skip remember email (N/A)
                        }
                        else if (mButtonRememberEmail != null &&
                            mButtonKeepLoggedIn != null &&
                            focus == mButtonRememberEmail)
                        {
                            UIManager.SetFocus(InputContext.kICKeyboard, mButtonKeepLoggedIn);
                        }
                        else if (mButtonKeepLoggedIn != null &&
                            mTextEditUsername != null &&
                            focus == mButtonKeepLoggedIn)
                        {
                            UIManager.SetFocus(InputContext.kICKeyboard, mTextEditUsername);
                        }
                    }
                    break;

                // Flips the checkbox that has keyboard focus. Only the keep-logged-in state is
                // copied into its field here.
                case (uint)(LoginTriggers.kToggleValue):
                    {
                        eventArgs.Handled = true;

                        WindowBase focus = UIManager.GetFocus(InputContext.kICKeyboard);
                        if (mButtonRememberEmail != null &&
                            focus == mButtonRememberEmail)
                        {
                            mButtonRememberEmail.Selected = !mButtonRememberEmail.Selected;
                        }
                        else if (mButtonKeepLoggedIn != null &&
                            focus == mButtonKeepLoggedIn)
                        {
                            mButtonKeepLoggedIn.Selected = !mButtonKeepLoggedIn.Selected;
                            mbKeepLoggedIn = mButtonKeepLoggedIn.Selected;
                        }
                    }
                    break;

                // Any other trigger goes to the base handling unchanged.
                default:
                    OnTriggerDown(sender, eventArgs);
                    break;
            }
        }
        #endregion Trigger Event

        #region Event Handlers
        /// <summary>
        /// Control ids from the layout, used with GetChildByID and compared with sender.ID and
        /// endID. They must match the layout's ids.
        /// </summary>
        private enum ControlId : int
        {
            ButtonAccept = 0x0B035149,
            ButtonCancel = 0x0B035159,
            ButtonJoinNow = 0x0B28488D,
            ButtonRememberEmail = 0x0B0350F6,
            ButtonKeepLoggedIn = 0x0B03510B,
            ButtonForgotPassword = 0x0B035123,
            TextErrorMessage = 0x0B035046,
            TextUsername = 0x0B035076,
            TextPassword = 0x0B0350D8,
            OverlayUsername = 0x0B735253,
            OverlayPassword = 0x0B73526D,
            OverlayRememberEmail = 0x0B735272,
            OverlayKeepLoggedIn = 0x0B735278,
        }

        /// <summary>
        /// The trigger code that flips the focused checkbox.
        /// </summary>
        protected enum LoginTriggers : uint
        {
            kToggleValue = 0x042B00F0,
        }

        /// <summary>
        /// Tells the store UI whether accept was pressed, then ends the dialog with the button's
        /// own id so that OnEnd can branch on it.
        /// </summary>
        private void OnClickEndButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.StoreUI.LoginDialogEvent(sender.ID == (uint)ControlId.ButtonAccept);
            EndDialog(sender.ID); // Sends OnEnd()
        }
        /// <summary>
        /// The register page is queued with a kCaptureDelayTimeInMS delay counted in
        /// speed-independent ticks instead of opening at once. The dialog then ends with the join
        /// id, so OnEnd sets mbUserJoin and leaves Result false.
        /// </summary>
        private void OnClickJoinNowButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowRegisterPage,
                StopWatch.TickStyles.TicksIgnoreSpeed, kCaptureDelayTimeInMS));
            EndDialog((uint)ControlId.ButtonJoinNow); // Sends OnEnd()
        }
        private void OnClickRememberEmailButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            mbRememberEmail = button.Selected;
        }
        /// <summary>
        /// Copies the button's Selected state into mbKeepLoggedIn, which ShowLoginPrompt reads back
        /// after the run.
        /// </summary>
        private void OnClickKeepLoggedInButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            mbKeepLoggedIn = button.Selected;
        }
        /// <summary>
        /// Queues the page with the same delay as join now. Ending with this id makes OnEnd set
        /// mbUserRecoverPassword.
        /// </summary>
        private void OnClickForgotPasswordButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowForgotPasswordPage,
                StopWatch.TickStyles.TicksIgnoreSpeed, kCaptureDelayTimeInMS));
            EndDialog((uint)ControlId.ButtonForgotPassword); // Sends OnEnd()
        }
        /// <summary>
        /// Ends the dialog as an accept but calls OnEnd directly, so the store UI event raised in
        /// OnClickEndButton does not fire on this path.
        /// </summary>
        private void OnPasswordAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            OnEnd((uint)ControlId.ButtonAccept); // Keyboard Accept
        }
        #endregion

        /// <summary>
        /// Result starts false on every end and becomes true only for the accept id. The text
        /// fields are read only on accept, so the other exits keep the values the dialog opened
        /// with. Any id not listed sets no flag.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            mResult = false;

            if (endID == (uint)ControlId.ButtonAccept)
            {
                mUsername = mTextEditUsername.Caption;
                mPassword = mTextEditPassword.Caption;

                mResult = true;
            }
            else if (endID == (uint)ControlId.ButtonCancel)
            {
                mbUserCancelled = true;
            }
            else if (endID == (uint)ControlId.ButtonJoinNow)
            {
                mbUserJoin = true;
            }
            else if (endID == (uint)ControlId.ButtonForgotPassword)
            {
                mbUserRecoverPassword = true;
            }

            // The base class does the actual closing.
            return base.OnEnd(endID);
        }

        /// <summary>
        /// Copies the instance fields into the controls just before the modal run, because
        /// ShowLoginPrompt sets them through the properties after construction. An empty mError
        /// hides the error text and a non-empty one shows it. mError is non-null here because
        /// ShowLoginPrompt always assigns it through the null-normalizing setter.
        /// </summary>
        protected override void StartModal()
        {
            if (mTextEditUsername != null)
            {
                mTextEditUsername.Caption = mUsername;
            }
            if (mTextEditPassword != null)
            {
                mTextEditPassword.Caption = mPassword;
            }
            if (mTextErrorMessage != null)
            {
                if (mError.Length == 0)
                {
                    mTextErrorMessage.Caption = "";
                    mTextErrorMessage.Visible = false;
                }
                else
                {
                    // Login failures result in the error message below the username/pwd box
                    mTextErrorMessage.Caption = mError;
                    mTextErrorMessage.Visible = true;
                }
            }
            if (mButtonRememberEmail != null)
            {
                mButtonRememberEmail.Selected = mbRememberEmail;
            }
            if (mButtonKeepLoggedIn != null)
            {
                mButtonKeepLoggedIn.Selected = mbKeepLoggedIn;
            }

            // Subscribes the focus-forcing tick for this run. base.StartModal is called last so
            // that the controls are filled before the modal run starts.
            mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(OnTick);

            base.StartModal();
        }
        #region Members

        private TextEdit mTextEditUsername;
        private TextEdit mTextEditPassword;
        private Button mButtonRememberEmail;
        private Button mButtonKeepLoggedIn;
        private Text mTextErrorMessage;
        private WindowBase mOverlayUsername;
        private WindowBase mOverlayPassword;
        private WindowBase mOverlayRememberEmail;
        private WindowBase mOverlayKeepLoggedIn;
        private bool mResult;
        private string mUsername;
        private string mPassword;
        private bool mbRememberEmail;
        private bool mbKeepLoggedIn;
        private bool mbUserCancelled;
        private bool mbUserJoin;
        private bool mbUserRecoverPassword;
        private string mError;

        /// <summary>
        /// Static, so all instances share it. ShowLoginPrompt resets it and OnTick counts it down.
        /// </summary>
        private static uint mFocusCount = 0;
        private const uint kFocusIterations = 40;

        /// <summary>
        /// The trigger code that OnLoginDialogTriggerDown handles as the advance to the next field.
        /// </summary>
        private const uint kNextTrigger = 0x042B0005;
        /// <summary>
        /// The delay given to the browser-page tasks queued by the join and forgot-password
        /// buttons.
        /// </summary>
        private const float kCaptureDelayTimeInMS = 100f;

        // Variables
        private static LoginDialog sDialog = null;
        /// <summary>
        /// Carries the username from StartShowTask or StartFromScript into ShowLoginPrompt, and
        /// holds the last edited value afterward.
        /// </summary>
        private static string sUsername;

        // For startup time password check..or logins.
        private static string sErrorMessage = "";
        /// <summary>
        /// Written by the entry points and by ShowLoginPrompt after each run so the next prompt
        /// starts from the last choices. ShowLoginPrompt seeds the dialog only with
        /// sbRememberEmail.
        /// </summary>
        private static bool sbKeepLoggedIn = false;
        private static bool sbRememberEmail = false;

        // Files
        private const int kWinExportID = 0x00000002; // = LoginDialog
        /// <summary>
        /// Used both as the layout name and as the base constructor's last argument.
        /// </summary>
        private const string kLayoutName = "LoginDialog";
        #endregion
    }
}
