/*
 * Runs the shared puck controls: the camera buttons and the options popup menu. A camera button
 * moves the camera for as long as it is held. A press shorter than kClickTime instead snaps the
 * pressed axis to the next whole step, using a timer that mouse-down starts and mouse-up reads. An
 * options request is queued as a simulator task, which shows a popup and maps the chosen index
 * back to an OptionsMenuItems value. Handlers for that value call into Responder's models. A
 * static task field allows one menu at a time across all instances, and the login-gated items are
 * carried through mQueuedMenuOption to a callback.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.Dialogs;

namespace Sims3.UI.GameEntry
{
    public class PuckCommon
    {
        /// <summary>
        /// Each value's integer is used as an index into the localized title array, so the values
        /// must stay contiguous from zero.
        /// </summary>
        public enum OptionsMenuItems
        {
            SaveGame,
            SaveGameAs,
            EditTown,
            PlayFlow,
            Tutorials,
            Options,
            ReturnToLive,
            ReturnToPlayFlow,
            MainMenu,
            QuitToWindowsAndSave,
            QuitToWindows,
            QuitToLauncher,
            EditTownTutorial,
            DownloadDashboard,
            Login,
            InGameWall,
            Passport,
            /// <summary>
            /// Sentinel for "no item": returned when no menu is open, and the resting value of the
            /// queued option.
            /// </summary>
            Invalid
        }
        /// <summary>
        /// Snapshot of one menu request. OptionStrings[i] is the title of OptionIds[i], so the
        /// index the popup returns maps straight back to an item.
        /// </summary>
        public class OptionsMenuInfo
        {
            private PuckCommon mPuckCommon;
            private string[] mOptionStrings;
            private List<OptionsMenuItems> mOptionIds;
            // The screen position of this menu.
            private Vector2 mScreenPos = Vector2.Invalid;

            /// <summary>
            /// The options list reference is stored, not copied, while the title strings are
            /// resolved once here.
            /// </summary>
            public OptionsMenuInfo(WindowBase sender, List<OptionsMenuItems> options, PuckCommon puckCommon)
            {
                mOptionIds = options;
                mPuckCommon = puckCommon;

                int i;
                Vector2 pos;
                Rect rect = sender.Area;
                // Centre of the sender in its own coordinates, floored. For example, an area of 75
                // by 40 gives (37, 20), which is then converted to screen space for the popup
                // anchor.
                pos = new Vector2((float)Math.Floor(rect.Width * .5), (float)Math.Floor(sender.Area.Height * .5));
                mScreenPos = sender.WindowToScreen(pos);

                mOptionStrings = new string[options.Count];
                for (i = 0; i < options.Count; i++)
                {
                    // Needs puckCommon's titles already built; an item with no title assigned
                    // (such as Invalid) yields null here.
                    mOptionStrings[i] = mPuckCommon.OptionMenuTitles[(int) mOptionIds[i]];
                }
            }

            public string[] OptionStrings
            {
                get { return mOptionStrings; }
            }
            public List<OptionsMenuItems> OptionIds
            {
                get { return mOptionIds; }
            }

            public Vector2 ScreenPos
            {
                get { return mScreenPos; }
            }
        }

        /// <summary>
        /// Window IDs of the camera buttons, compared by casting sender.ID. Only the first value is
        /// explicit; each later one is the previous plus one, and both rotate directions have two
        /// buttons.
        /// </summary>
        public enum ControlIDs : uint
        {
            CameraRotateLeft = 0xF9AA0000,
            CameraRotateRight,
            CameraZoomOut,
            CameraZoomIn,
            CameraPitchUp,
            CameraPitchDown,
            CameraRotateLeft2,
            CamaraRotateRight2,
        }

        /// <summary>
        /// Step sizes used when a short click snaps zoom, pitch or yaw to a multiple of the step.
        /// </summary>
        [TunableComment("Zoom Tick amount.")]
        [Tunable]
        internal static int kZoomIncrement = 10;
        [TunableComment("Pitch Tick amount.")]
        [Tunable]
        internal static int kPitchIncrement = 10;
        [TunableComment("Yaw Tick amount.")]
        [Tunable]
        internal static int kYawIncrement = 45;
        /// <summary>
        /// A press released before this many seconds counts as a click and triggers a snap; a
        /// longer hold only stops the continuous motion.
        /// </summary>
        [TunableComment("Time to determine a click (in seconds).")]
        [Tunable]
        internal static float kClickTime = .3f;
        [TunableComment("Camera Lerp time on click (in seconds)")]
        [Tunable]
        internal static float kLerpTime = .5f;

        /// <summary>
        /// Static, so it reflects all instances: true from the moment a menu task is queued until
        /// the popup returns a choice.
        /// </summary>
        public static bool OptionsMenuActive
        {
            get { return mOptionsTask != null; }
        }

        private string[] mOptionMenuTitles;
        /// <summary>
        /// Restarted on every mouse-down and read on mouse-up to tell a click from a hold.
        /// </summary>
        private StopWatch mClickTimer;
        /// <summary>
        /// Handle of the looping rotate sound; 0 means no sound is playing.
        /// </summary>
        private uint mSoundId;
        /// <summary>
        /// Holds a login-gated item across the login prompt, since the callback receives no
        /// arguments.
        /// </summary>
        private OptionsMenuItems mQueuedMenuOption = OptionsMenuItems.Invalid;
        /// <summary>
        /// Non-null only while OptionsMenuTask is showing the popup or handling its choice.
        /// </summary>
        private OptionsMenuInfo mOptionsMenuInfo;
        /// <summary>
        /// Static so that only one options menu can be pending or open across every PuckCommon.
        /// </summary>
        private static Task mOptionsTask = null;

        public PuckCommon()
        {
            mClickTimer = StopWatch.Create(StopWatch.TickStyles.Seconds);
            InitMenuStrings();
        }
        /// <summary>
        /// The camera handlers use the click timer, so they must not run after this has cleared it.
        /// </summary>
        public void Dispose()
        {
            if (mClickTimer != null)
            {
                mClickTimer.Dispose();
                mClickTimer = null;
            }

            if (mOptionMenuTitles != null)
            {
                mOptionMenuTitles = null;
            }

        }

        /// <summary>
        /// Starts continuous camera motion for the pressed button and times the press. An unknown
        /// ID leaves flags at None, so SetMotion is still called, with no motion.
        /// </summary>
        public void OnCameraButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            MotionFlags flags = MotionFlags.None;

            // Reset before Start so the elapsed time covers only this press.
            mClickTimer.Reset();
            mClickTimer.Start();

            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.CameraRotateLeft:
                case ControlIDs.CameraRotateLeft2:
                    mSoundId = Audio.StartSound("ui_button_rotate_lp");
                    flags = MotionFlags.RotateClockwise;
                    break;
                case ControlIDs.CameraRotateRight:
                case ControlIDs.CamaraRotateRight2:
                    mSoundId = Audio.StartSound("ui_button_rotate_lp");
                    flags = MotionFlags.RotateCClockwise;
                    break;
                case ControlIDs.CameraZoomOut:
                    flags = MotionFlags.ZoomOut;
                    break;
                case ControlIDs.CameraZoomIn:
                    flags = MotionFlags.ZoomIn;
                    break;
                case ControlIDs.CameraPitchUp:
                    flags = MotionFlags.PitchUp;
                    break;
                case ControlIDs.CameraPitchDown:
                    flags = MotionFlags.PitchDown;
                    break;
            }

            // Captures the mouse to this button so that the matching mouse-up reaches
            // OnCameraButtonMouseUp for the same sender.
            UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
            Responder.Instance.CameraModel.SetMotion(flags, true);
        }

        /// <summary>
        /// Stops all motion and the loop sound, then, for a short click only, asks the camera to
        /// lerp the pressed axis to a step boundary. The two other axes keep -100 and are passed on
        /// as they are.
        /// </summary>
        public void OnCameraButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            Responder.Instance.CameraModel.SetMotion(MotionFlags.All, false);

            float zoom = -100, pitch = -100, yaw = -100;
            int increments = 0, numPitch = 0;

            float curValue;
            // Read after motion has stopped, so the snap starts from where the brief press left
            // the camera.
            curValue = GetStartValue(sender.ID);

            if (mSoundId != 0)
            {
                Audio.StopSound(mSoundId);
                mSoundId = 0;
            }

            // For example, a 0.2 s press snaps; a 0.5 s press skips the lerp and leaves the camera
            // where it stopped.
            if (mClickTimer.GetElapsedTimeFloat() < kClickTime)
            {
                switch ((ControlIDs)sender.ID)
                {
                    case ControlIDs.CameraRotateLeft:
                    case ControlIDs.CameraRotateLeft2:
                        // The int cast truncates. With inverted rotation there is no +1, so 100
                        // degrees gives 100/45 = 2 and a yaw of 90.
                        increments = (int)(curValue / kYawIncrement);

                        // Add +1 to the computed value to rotate in the specified direction.  Example:  When we
                        // can't be too precise and start at something like 93 degrees and press clockwise, yaw 
                        // will (95.0f / 45) = 2.  We need to add 1 to it to round it up to 3 so that our yaw ends
                        // up being exactly 135 degrees clockwise.
                        if (CameraController.IsHorizontalRotationInverted() == false)
                        {
                            increments++;
                        }

                        yaw = increments * kYawIncrement;
                        break;
                    case ControlIDs.CameraRotateRight:
                    case ControlIDs.CamaraRotateRight2:
                        // Mirrors the left case. Non-inverted, 100 degrees truncates to 2 and the
                        // yaw becomes 90; inverted, it becomes 3 and the yaw becomes 135. A start
                        // of 350 inverted gives 8 steps, so the yaw becomes 360.
                        increments = (int)(curValue / kYawIncrement);

                        if (CameraController.IsHorizontalRotationInverted() == true)
                        {
                            increments++;
                        }

                        yaw = increments * kYawIncrement;
                        break;
                    case ControlIDs.CameraZoomOut:
                        // Zoom out always goes up a step. For example, 37 gives 3 + 1 = 4 and a
                        // zoom of 40, and exactly 40 gives 50.
                        increments = (int)(curValue / kZoomIncrement) + 1;
                        zoom = increments * kZoomIncrement;
                        break;
                    case ControlIDs.CameraZoomIn:
                        // Zoom in truncates. For example, 37 gives 30, while exactly 40 stays at
                        // 40.
                        increments = (int)(curValue / kZoomIncrement);
                        zoom = increments * kZoomIncrement;
                        break;
                    case ControlIDs.CameraPitchUp:
                        // Sign and magnitude are split because the cast truncates toward zero. For
                        // example, -23 gives a sign of -1 and 2 steps; non-inverted that becomes 3
                        // steps and a pitch of -30, while +23 gives 20. A start of 0 has sign 0,
                        // so the pitch becomes 0.
                        int pitchSign = Math.Sign(curValue);
                        numPitch = Math.Abs((int)(curValue / kPitchIncrement));

                        bool rotationIsInverted = CameraController.IsVerticalRotationInverted();

                        // When we are pitching up, what is a positive pitch? (It normally is). But, if the 
                        // user has the preference set for rotation to be Inverted, then we must add 1
                        // to the numPitch to get the correct computed value.
                        if ((!rotationIsInverted && (pitchSign < 0f)) ||
                             (rotationIsInverted && (pitchSign > 0f)))
                        {
                            numPitch++;
                        }

                        pitch = (pitchSign * numPitch * kPitchIncrement);
                        break;
                    case ControlIDs.CameraPitchDown:
                        // Mirrors pitch up. Non-inverted, 23 gives 3 steps and a pitch of 30,
                        // while -23 gives -20.
                        pitchSign = Math.Sign(curValue);
                        numPitch = Math.Abs((int)(curValue / kPitchIncrement));

                        rotationIsInverted = CameraController.IsVerticalRotationInverted();

                        // When we are pitching down, what is a negative pitch? (It normally is). But, if the 
                        // user has the preference set for rotation to be Inverted, then we must add one
                        // to the numPitch to get the correct computed value.
                        if ((!rotationIsInverted && (pitchSign > 0f)) ||
                             (rotationIsInverted && (pitchSign < 0f)))
                        {
                            numPitch++;
                        }

                        pitch = (pitchSign * numPitch * kPitchIncrement);
                        break;
                }
                // Issued for any short click, including an unknown ID, in which case all three
                // values are -100.
                CameraController.RequestLerpToZoomAndRotation(zoom, pitch, yaw, kLerpTime);
            }
            // Runs for both clicks and holds, so the capture from mouse-down is always released.
            UIManager.ReleaseCapture(InputContext.kICMouse, sender);
            mClickTimer.Stop();
        }

        /// <summary>
        /// Returns the camera's current value for the button's axis, or -100 for an unknown ID. Yaw
        /// is shifted by one turn into range: for example, -30 becomes 330 and 370 becomes 10.
        /// </summary>
        private float GetStartValue(uint id)
        {
            float value = -100;
            switch ((ControlIDs)id)
            {
                case ControlIDs.CameraRotateLeft:
                case ControlIDs.CameraRotateLeft2:
                    value = CameraController.GetYawDegrees();
                    break;
                case ControlIDs.CameraRotateRight:
                case ControlIDs.CamaraRotateRight2:
                    value = CameraController.GetYawDegrees();
                    break;
                case ControlIDs.CameraZoomOut:
                    value = CameraController.GetZoom();
                    break;
                case ControlIDs.CameraZoomIn:
                    value = CameraController.GetZoom();
                    break;
                case ControlIDs.CameraPitchUp:
                    value = CameraController.GetPitchDegrees();
                    break;
                case ControlIDs.CameraPitchDown:
                    value = CameraController.GetPitchDegrees();
                    break;
            }

            if (id == (uint)ControlIDs.CameraRotateRight || id == (uint)ControlIDs.CameraRotateLeft || id == (uint)ControlIDs.CamaraRotateRight2 || id == (uint)ControlIDs.CameraRotateLeft2)
            {
                //Get in the 0-360 degree range
                if (value < 0f)
                {
                    value += 360f;
                }
                else if (value > 360f)
                {
                    value -= 360f;
                }
            }

            return value;
        }

        public string[] OptionMenuTitles
        {
            get { return mOptionMenuTitles; }
        }

        /// <summary>
        /// Meaningful only while the popup is open or its choice is being handled; otherwise it
        /// returns Invalid. The index must be within the current option list.
        /// </summary>
        public OptionsMenuItems GetOptionMenuItems(int index)
        {
            if (mOptionsMenuInfo != null)
            {
                return mOptionsMenuInfo.OptionIds[index];
            }
            return OptionsMenuItems.Invalid;
        }
        /// <summary>
        /// Checks the state now and again when the task runs. A request made while a menu is
        /// already pending or open is ignored.
        /// </summary>
        public void OptionsMenu(WindowBase sender, List<OptionsMenuItems> options)
        {
            if (CanShowOptionsMenu() == true && mOptionsTask == null)
            {
                OptionsMenuInfo info = new OptionsMenuInfo(sender, options, this);
                // The popup is shown from a simulator task rather than inside the UI callback.
                mOptionsTask = new OneShotFunctionWithParams(OptionsMenuTask, info);
                Simulator.AddObject(mOptionsTask);
            }
        }

        private void OptionsMenuTask (object optionMenuInfoParam)
        {
            OptionsMenuInfo optionsMenuInfo = optionMenuInfoParam as OptionsMenuInfo;

            //Check to make sure all parameters pass the validation before we display our
            //menu.
            if (CanShowOptionsMenu() == false)
            {
                mOptionsTask = null;
                return;
            }

            mOptionsMenuInfo = optionsMenuInfo;

            int selectedOption = PopupMenu.Show(optionsMenuInfo.OptionStrings, optionsMenuInfo.ScreenPos);

            // Cleared after the popup has returned a choice and before the choice is handled, so
            // the handlers see OptionsMenuActive as false.
            mOptionsTask = null;

            // A negative result selects nothing.
            if (selectedOption >= 0)
            {
                OptionsMenuItems selectedOptionID = optionsMenuInfo.OptionIds[selectedOption];

                OnOptionsMenuSelect(selectedOptionID);
            }

            // Reset only after the handler returns, so GetOptionMenuItems still works during
            // handling.
            mOptionsMenuInfo = null;
        }

        /// <summary>
        /// The menu is refused while a move, modal window, map tag picker, screen or video grab is
        /// active, or while the camera is in Gallery or CAS mode.
        /// </summary>
        private bool CanShowOptionsMenu()
        {
            CameraControllerType cameraType = CameraController.GetControllerType();

            return (MoveDialog.InProgress() == false &&
                    UIManager.GetModalWindow() == null &&
                    MapTagPickerDialog.Instance == null &&
                    ScreenGrabController.InProgress == false &&
                    Responder.Instance.IsVideoGrabInProgress == false &&
                    cameraType != CameraControllerType.Gallery &&
                    cameraType != CameraControllerType.CAS);
        }

        /// <summary>
        /// Handles a choice in two passes. First, while a sim is hosted through Passport, save and
        /// quit items need confirmation unless the show is complete, and the sim is sent home.
        /// Second, the item is dispatched to its handler.
        /// </summary>
        private void OnOptionsMenuSelect(OptionsMenuItems item)
        {
            bool isHostingWhileInLive = Responder.Instance.PassportModel.WorldIsCurrentlyHostingASimViaPassport();

            if (isHostingWhileInLive)
            {
                switch (item)
                {
                    case OptionsMenuItems.SaveGame:
                    case OptionsMenuItems.SaveGameAs:
                    case OptionsMenuItems.MainMenu:
                    case OptionsMenuItems.QuitToWindowsAndSave:
                    case OptionsMenuItems.QuitToWindows:

                        // When the show is already complete, no dialog is shown. Answering No
                        // returns early and drops the selection entirely.
                        if ((!Responder.Instance.PassportModel.IsShowComplete()) && // Protect against being invited at the last moment, the exception is handled below.
                            (!TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:VerifyQuitWhileHosting"),
                                Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:Yes"),
                                Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:No"))))
                        {
                            return;
                        }

                        // Any exception from sending the sim home is swallowed, and the chosen
                        // item still proceeds to the second switch.
                        try
                        {
                            Responder.Instance.PassportModel.SendSimHomeImmediately();
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    default:
                        // Do nothing, continue processing the option without intercepting it.
                        break;
                }
            }

            // Login is queued like the other gated items, but DoMenuOptionTask has no branch for
            // it, so it only resets the queue.
            switch (item)
            {
                case OptionsMenuItems.SaveGame:
                    OnSave();
                    break;
                case OptionsMenuItems.SaveGameAs:
                    OnSaveAs();
                    break;
                case OptionsMenuItems.EditTown:
                    if (Responder.Instance.PassportModel.GetIsHostingSim())
                    {
                        // Do not open EditTown while hosting
                    }
                    else
                    {
                        OnEditTown();
                    }
                    break;
                case OptionsMenuItems.PlayFlow:
                    OnPlayFlow();
                    break;
                case OptionsMenuItems.Tutorials:
                    OnTutorialette();
                    break;
                case OptionsMenuItems.Options:
                    OnOptions();
                    break;
                case OptionsMenuItems.ReturnToLive:
                    OnReturnToLive();
                    break;
                case OptionsMenuItems.ReturnToPlayFlow:
                    OnReturnToPlayFlow();
                    break;
                case OptionsMenuItems.MainMenu:
                    OnQuit();
                    break;
                case OptionsMenuItems.QuitToWindowsAndSave:
                    OnQuitToWindowsAndSave();
                    break;
                case OptionsMenuItems.QuitToWindows:
                    OnQuitToWindows();
                    break;
                case OptionsMenuItems.QuitToLauncher:
                    OnQuitToLauncher();
                    break;
                case OptionsMenuItems.EditTownTutorial:
                    OnEditTownTutorial();
                    break;
                case OptionsMenuItems.DownloadDashboard:
                case OptionsMenuItems.Login:
                case OptionsMenuItems.InGameWall:
                case OptionsMenuItems.Passport:
                    mQueuedMenuOption = item;
                    // DoMenuOptionTask is handed over as the callback and reads the item from
                    // mQueuedMenuOption.
                    LoginDialog.PromptIfSuccessCall(DoMenuOptionTask);
                    break;
            }
        }

        /// <summary>
        /// Opens the queued login-gated screen and then resets the queue to Invalid, whichever
        /// branch ran.
        /// </summary>
        private void DoMenuOptionTask()
        {
            switch (mQueuedMenuOption)
            {
                case OptionsMenuItems.DownloadDashboard:
                    DownloadDashboard.Show();
                    break;
                case OptionsMenuItems.InGameWall:
                    InGameWallController.Show();
                    break;
                case OptionsMenuItems.Passport:
                    {
                        Responder.Instance.OptionsModel.TriggerPassportTutorial();
                        PassportBookController.Show();
                        break;
                    }
            }

            mQueuedMenuOption = OptionsMenuItems.Invalid;
        }

        /// <summary>
        /// When an EditTownPuck exists, it gets UpdateBackButton(true) before the save and false
        /// after; the instance is checked again after saving.
        /// </summary>
        private void OnSave()
        {
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.UpdateBackButton(true);
            }
            Responder.Instance.OptionsModel.SaveGame(true);
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.UpdateBackButton(false);
            }
        }

        /// <summary>
        /// Same back-button bracketing as OnSave, around the three-flag SaveGame call.
        /// </summary>
        private void OnSaveAs()
        {
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.UpdateBackButton(true);
            }
            Responder.Instance.OptionsModel.SaveGame(true, true, true);
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.UpdateBackButton(false);
            }
        }

        /// <summary>
        /// While the blueprint controller is active, the request goes through it instead of the
        /// options model.
        /// </summary>
        private void OnEditTown()
        {
            if (BlueprintController.Active)
            {
                BlueprintController.OptionsToEditTown();
                return;
            }

            Responder.Instance.OptionsModel.EditTown();
        }
        /// <summary>
        /// Deferred to a simulator task, which opens Edit Town only if the tutorial model reports
        /// that the tutorial is being exited.
        /// </summary>
        private void OnEditTownTutorial()
        {
            Simulator.AddObject(new OneShotFunctionTask(OnEditTownTutorialTask));
        }
        private void OnEditTownTutorialTask()
        {
            if (Responder.Instance.TutorialModel.AreYouExitingTutorial())
            {
                Responder.Instance.OptionsModel.EditTown(); //show The Edit Town Puck
            }
        }
        /// <summary>
        /// The back button is set before PlayFlow and restored only when PlayFlow returns false; on
        /// success it stays set.
        /// </summary>
        private void OnPlayFlow()
        {
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.UpdateBackButton(true);
            }
            if (Responder.Instance.OptionsModel.PlayFlow() == false)
            {
                if (EditTownPuck.Instance != null)
                {
                    EditTownPuck.Instance.UpdateBackButton(false);
                }
            }
        }
        private void OnTutorialette()
        {
            TutorialetteDialog.Show();
        }
        private void OnOptions()
        {
            Responder.Instance.OptionsModel.DisplayOptions();
        }
        private void OnReturnToLive()
        {
            Responder.Instance.EditTownModel.ExitEditTown(false);
        }
        /// <summary>
        /// Calls PlayFlow directly, without the back-button handling that OnPlayFlow does.
        /// </summary>
        private void OnReturnToPlayFlow()
        {
            Responder.Instance.OptionsModel.PlayFlow();
        }
        private void OnQuit()
        {
            Responder.Instance.OptionsModel.QuitToMainMenu();
        }
        private void OnQuitToWindowsAndSave()
        {
            Responder.Instance.OptionsModel.QuitToWindowsAndSave();
        }
        private void OnQuitToWindows()
        {
            Responder.Instance.OptionsModel.QuitToWindows();
        }
        private void OnQuitToLauncher()
        {
            Responder.Instance.OptionsModel.QuitToLauncher();
        }

        /// <summary>
        /// Sizes the array to the count of enum values, 18 including Invalid, and fills 17 of them.
        /// Invalid's slot stays null, and EditTownTutorial reuses the Edit Town caption.
        /// </summary>
        private void InitMenuStrings()
        {
            mOptionMenuTitles = new string[Enum.GetValues(typeof(OptionsMenuItems)).Length];

            ILocalizationModel model = Responder.Instance.LocalizationModel;
            mOptionMenuTitles[(int)OptionsMenuItems.SaveGame] = model.LocalizeString("Ui/Caption/Options:Save");
            mOptionMenuTitles[(int)OptionsMenuItems.SaveGameAs] = model.LocalizeString("Ui/Caption/Options:SaveAs");
            mOptionMenuTitles[(int)OptionsMenuItems.EditTown] = model.LocalizeString("Ui/Caption/Options:EditTown");
            mOptionMenuTitles[(int)OptionsMenuItems.PlayFlow] = model.LocalizeString("Ui/Caption/Options:PlayFlow");
            mOptionMenuTitles[(int)OptionsMenuItems.Options] = model.LocalizeString("Ui/Caption/Options:Options");
            mOptionMenuTitles[(int)OptionsMenuItems.Tutorials] = model.LocalizeString("Ui/Caption/MainMenu:Tutorials");
            mOptionMenuTitles[(int)OptionsMenuItems.ReturnToLive] = model.LocalizeString("Ui/Caption/Options:ReturnToLive");
            mOptionMenuTitles[(int)OptionsMenuItems.ReturnToPlayFlow] = model.LocalizeString("Ui/Caption/Options:ReturnToPlayFlow");
            mOptionMenuTitles[(int)OptionsMenuItems.MainMenu] = model.LocalizeString("Ui/Caption/Options:QuitToMenu");
            mOptionMenuTitles[(int)OptionsMenuItems.QuitToWindows] = model.LocalizeString("Ui/Caption/Options:QuitToWindows");
            mOptionMenuTitles[(int)OptionsMenuItems.QuitToWindowsAndSave] = model.LocalizeString("Ui/Caption/Options:QuitToWindowsAndSave");
            mOptionMenuTitles[(int)OptionsMenuItems.QuitToLauncher] = model.LocalizeString("Ui/Caption/Options:QuitToLauncher");
            mOptionMenuTitles[(int)OptionsMenuItems.EditTownTutorial] = model.LocalizeString("Ui/Caption/Options:EditTown");
            mOptionMenuTitles[(int)OptionsMenuItems.DownloadDashboard] = model.LocalizeString("IGS/Ui/Caption/Options:DownloadDashboard");
            mOptionMenuTitles[(int)OptionsMenuItems.Login] = model.LocalizeString("IGS/Ui/Caption/Options:Login");
            mOptionMenuTitles[(int)OptionsMenuItems.InGameWall] = model.LocalizeString("Ui/Caption/Options:ConnectedDialog");
            mOptionMenuTitles[(int)OptionsMenuItems.Passport] = model.LocalizeString("Ui/Caption/Options:Passport");
        }
    }
}
