/*
 * Shows a short flash window from a UI layout: it fades in over 0.1 s, fades out over 0.4 s, and
 * then unloads itself. Flash loads the layout only while none is loaded, so a call made during a
 * running flash does nothing. The screenshot flag reaches Init through the static sScreenshot.
 * Init schedules StartFade as a simulator task, and StartFade makes the window visible.
 * OnFadeFinished turns the fade-in into the fade-out, then schedules Unload, whose task guid
 * Dispose destroys if it is still pending. Unload clears the static instance and layout so the
 * next Flash loads afresh.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.VideoRecording;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    public class CameraFlash : Window
    {
        private const float kFlashOnDurationSeconds = 0.1f;        
        private const float kFlashOffDurationSeconds = 0.4f;

        /// <summary>
        /// True until the first FadeTransitionFinished; picks which branch of OnFadeFinished runs.
        /// </summary>
        private bool mbFadingIn = true;
        /// <summary>
        /// Stays invalid until the fade-out ends and Unload is scheduled.
        /// </summary>
        private ObjectGuid mTaskGuid = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Per-instance copy of sScreenshot, taken in Init.
        /// </summary>
        private bool mbScreenshot = true;
                
        private static Layout sLayout;
        private static CameraFlash sInstance;
        /// <summary>
        /// Carries the screenshot flag from Flash into Init, which reads it.
        /// </summary>
        private static bool sScreenshot = true;

        internal static CameraFlash Instance
        {
            get { return sInstance; }
        }

        public static void Flash()
        {
            // The parameterless form always requests screenshot behaviour.
            Flash(true);
        }

        public static void Flash(bool screenshot)
        {
            if (sLayout == null)
            {
                ResourceKey key = ResourceKey.CreateUILayoutKey("HUDCameraFlash", 0);
                // Set before the layout loads, since Init reads it.
                sScreenshot = screenshot;
                sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.TopLevel);
                // This only has an effect if Init runs after this point. If Init runs inside
                // LoadLayoutAndAddToWindow, it has already taken the flag from sScreenshot.
                if (null != sInstance)
                {
                    sInstance.mbScreenshot = screenshot;
                }
            }
        }

        public static void Unload()
        {
            // Cleared before disposal so Instance stops returning this window.
            sInstance = null;
            
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }
    #region NonPublic
        public CameraFlash(uint winHandle) : base(winHandle)
        {
        }

        public override void Init()
        {
            sInstance = this;
            // Without a screenshot, none of the block below runs, and only the fade plays.
            mbScreenshot = sScreenshot;

            if (mbScreenshot)
            {
                UIManager.AttachCameraFlashWinProc(this);
                Invalidate();

                string path = GameUtils.GetNativePath(VideoRecorder.LastSnapshotPath);
                // Resetting ShowLastSnapshotPath means the snapshot notification is shown once per
                // snapshot, not on every flash.
                if (VideoRecorder.ShowLastSnapshotPath && string.IsNullOrEmpty(path) == false)
                {
                    string key = "Ui/Feedback/Video:SnapshotTaken";
                    string localizedText = Responder.Instance.LocalizationModel.LocalizeString(key, new object[1] { path });
                    StyledNotification.Format format = new StyledNotification.Format(localizedText, StyledNotification.NotificationStyle.kSystemMessage);
                    StyledNotification.Show(format);
                    VideoRecorder.ShowLastSnapshotPath = false;
                }
            }

            base.Init();

            // Takes the layout's first effect as the fade; its duration is set for the fade-in
            // before the window becomes visible.
            FadeEffect fade = EffectList[0] as FadeEffect;
            fade.Duration = kFlashOnDurationSeconds;
            mbFadingIn = true;

            // StartFade runs later as a one-shot simulator task, not inside Init.
            Simulator.AddObject(new OneShotFunctionTask(StartFade));
        }

        public override void Dispose()
        {
            if (mTaskGuid != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mTaskGuid);
            }
            base.Dispose();
        }

        private void StartFade()
        {
            // The handler is subscribed before Visible changes, so the transition it starts is
            // seen.
            FadeTransitionFinished += OnFadeFinished;
            Visible = true;
        }

        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (mbFadingIn)
            {
                // Switches to the longer fade-out and hides the window; the next
                // FadeTransitionFinished takes the else branch.
                mbFadingIn = false;
                FadeEffect fade = EffectList[0] as FadeEffect;
                fade.Duration = kFlashOffDurationSeconds;
                Visible = false;
            }
            else
            {
                // Unload runs as its own task rather than in this handler; the guid lets Dispose
                // destroy the task if it is still pending.
                mTaskGuid = Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            eventArgs.Handled = true;
        }
    #endregion
    }
}
