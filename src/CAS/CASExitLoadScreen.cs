/*
 * Shows a full-screen loading overlay with a spinning animation while leaving CAS, and keeps
 * quitting disabled in the HUD while the overlay is up. Show disables quit and schedules
 * StartupTask on the simulator, which creates the dialog and blocks in StartModal. Close later
 * schedules WaitCloseTask, which optionally waits for the lot and waits out a three-second
 * minimum. It then hides the window and lets OnFadeTick stop the modal loop once the shade alpha
 * reaches zero. After StartModal returns, StartupTask unlocks game speed, re-enables quit and
 * disposes the dialog, which clears sDialog.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI.CAS
{
    public class CASExitLoadScreen : ModalDialog
    {
        protected enum ControlID : uint
        {
            kMessageTextID = 1,
            kAnimHolder
        }

        const int kWinExportID = 1;
        const float kMinWaitSeconds = 3;

        protected const string kLayoutName = "CASExitLoadScreen";

        /// <summary>
        /// The single live overlay. Loading reports whether it is set, and Close does nothing while
        /// it is null.
        /// </summary>
        private static CASExitLoadScreen sDialog;
        /// <summary>
        /// Earliest time the overlay may start closing. The constructor resets it to three seconds
        /// after creation.
        /// </summary>
        DateTime mMinExitTime = DateTime.Now;
        Window mAnimHolder;
        bool mWaitOnLot;
        /// <summary>
        /// Backing field for DisableQuit. It records whether quit was last disabled through this
        /// class.
        /// </summary>
        private static bool mDisableQuit = false;

        /// <summary>
        /// Does nothing if dialogs are off or an overlay already exists. The dialog opens from its
        /// own simulator task so that StartModal does not block the caller. Startup of the next
        /// state is delayed until that task runs.
        /// </summary>
        public static void Show(bool waitOnLot)
        {
            if (EnableModalDialogs && sDialog == null)
            {
                DisableQuit = true;
                Responder.Instance.HudModel.DelayNextStateStartup();

                Simulator.AddObject(new OneShotFunctionWithParams(StartupTask, waitOnLot));

                // Yields once when called from a yielding context so that the queued task can
                // start.
                if (Simulator.CheckYieldingContext(false))
                {
                    Simulator.Sleep(0);
                }
            }
        }

        static void StartupTask(object waitOnLotParam)
        {
            // Checked again because another queued task may have opened an overlay since this one
            // was scheduled.
            if (sDialog == null)
            {
                Responder.Instance.HudModel.UnDelayNextStateStartup();

                sDialog = new CASExitLoadScreen((bool)waitOnLotParam);
                sDialog.StartModal();

                Responder.Instance.ClockSpeedModel.UnlockGameSpeed();

                DisableQuit = false;
                sDialog.Dispose();
            }
        }

        public static void Close()
        {
            if (sDialog != null)
            {
                sDialog.BeginClose();
            }
        }

        public static bool Loading()
        {
            return (sDialog != null);
        }

        /// <summary>
        /// Calls the HUD only on a real change of value. For example, setting true and then true
        /// again disables quit just once.
        /// </summary>
        public static bool DisableQuit
        {
            get { return (mDisableQuit); }
            set
            {
                if (!mDisableQuit && value == true)
                {
                    Responder.Instance.HudModel.DisableQuit();
                }
                else if (mDisableQuit && value == false)
                {
                    Responder.Instance.HudModel.EnableQuit();
                }

                mDisableQuit = value;
            }
        }

        /// <summary>
        /// Stretches the dialog window over its parent's area, centres the animation and attaches
        /// it to a cycle at 1/36 s. It also starts the minimum display time.
        /// </summary>
        public CASExitLoadScreen(bool waitOnLot)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseTask)
        {
            mWaitOnLot = waitOnLot;
            UIManager.SetOverrideCursor(0x1003);
            mEnableBackgroundDarkening = false;

            if (mModalDialogWindow != null)
            {
                mAnimHolder = mModalDialogWindow.GetChildByID((uint)ControlID.kAnimHolder, true) as Window;

                Rect area = mModalDialogWindow.Parent.Area;
                mModalDialogWindow.Area = area;

                if (mAnimHolder != null)
                {
                    mAnimHolder.CenterInParent();
                    UIManager.WinAttachToCycle(mAnimHolder, 1.0f / 36.0f);
                }

                mMinExitTime = DateTime.Now.AddSeconds(kMinWaitSeconds);

                //Set up sound
                SelectedID = 0;
                OpenSound = null;
                CloseSound = null;
            }

        }

        /// <summary>
        /// Closing runs on a separate simulator task because WaitCloseTask sleeps.
        /// </summary>
        void BeginClose()
        {
            Simulator.AddObject(new OneShotFunctionTask(WaitCloseTask));
        }

        /// <summary>
        /// Waits for the lot only when the overlay was built with waitOnLot, then yields in a loop
        /// until the minimum time has passed. For example, a Close one second after opening waits
        /// about two more seconds.
        /// </summary>
        void WaitCloseTask()
        {
            if (mWaitOnLot)
            {
                World.WaitForLot(0, true, false);
            }

            while (DateTime.Now < mMinExitTime)
            {
                Simulator.Sleep(0);
            }

            Audio.StartSound("ui_cas_enter");
            mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(OnFadeTick);
            // After this, OnFadeTick polls on every tick until the shade alpha reaches zero, and
            // only then ends the modal loop.
            mModalDialogWindow.Visible = false;
        }

        void OnFadeTick(WindowBase sender, UIEventArgs args)
        {
            if (mModalDialogWindow.ShadeColor.Alpha == 0)
            {
                mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(OnFadeTick);
                StopModal();

                // Death Grip: After StopModal(), this dialog is deleted.  The next dialog in the UI window tree is then
                // removed, causing the focus to be lost.  So set the focus to the window that is left after
                // both dialogs are deleted (if needed).
                if (UIManager.GetFocus(InputContext.kICKeyboard) == null)
                {
                    WindowBase sceneWin = UIManager.GetSceneWindow();
                    if (sceneWin != null)
                    {
                        UIManager.SetFocus(InputContext.kICKeyboard, sceneWin);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after StartModal returns in StartupTask. It unhooks the animation and the tick
        /// handler, clears the static so that a new overlay can open, and restores the normal
        /// cursor.
        /// </summary>
        void Dispose()
        {
            UIManager.WinDetachFromCycle(mAnimHolder);
            mModalDialogWindow.Tick -= new UIEventHandler<UIEventArgs>(OnFadeTick);
            sDialog = null;
            UIManager.SetOverrideCursor(0);
            base.Dispose();
        }

        /// <summary>
        /// Left empty so that OK and Cancel input does nothing on this overlay.
        /// </summary>
        public override void OnTriggerOk()
        {
        }

        public override void OnTriggerCancel()
        {
        }
    }
}
