using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class Notification : IDisposable
    {
        public delegate void NotificationClosedEventHandler();

        protected WindowBase mNotificationWindow;
        private Task mTimeoutTask;
        private float mParentTimeout;
        private float mTimeout;

        [Tunable, TunableComment("default timeout for individual notifications (in seconds) when not visible")]
        private static float kIndividualTimeout = 120.0f;
        private NotificationClosedEventHandler NotificationClosedEvent;

        public Notification(float timeout)
        {
            mParentTimeout = timeout;
            // A timeout of zero or less leaves mTimeout at zero, so Hide never schedules an
            // auto-close for this notification.
            if (mParentTimeout > 0.0f)
            {
                // The caller's value is kept only in mParentTimeout; the countdown length is
                // always the tunable, e.g. 120 real seconds.
                mTimeout = Notification.kIndividualTimeout;
                // Created hidden, so the auto-close countdown starts at once. Show cancels it; a
                // later Hide starts a fresh one of the same length.
                mTimeoutTask = new OneShotFunctionTask(new Function(CloseNow), StopWatch.TickStyles.RealSeconds, mTimeout, true, true);
                Simulator.AddObject(mTimeoutTask);
            }
        }

        /// <summary>
        /// Height of this instance window.
        /// </summary>
        public float Height
        {
            get { return mNotificationWindow.Area.Height; }
        }

        /// <summary>
        /// Visibility state of this instance.
        /// </summary>
        public bool Visible
        {
            get { return mNotificationWindow != null && mNotificationWindow.Visible; }
        }

        /// <summary>
        /// Current Timeout of this notification.
        /// </summary>
        public float Timeout
        {
            get { return mParentTimeout; }
        }

        /// <summary>
        /// To display this Notification.
        /// </summary>
        public virtual void Show()
        {
            // stop the timeout timer if it's running
            if (mTimeoutTask != null)
            {
                Simulator.DisableScript( mTimeoutTask.ObjectId );
                Simulator.DestroyObject( mTimeoutTask.ObjectId );
                mTimeoutTask = null;
            }

            mNotificationWindow.Visible = true;
            // The open sound is suppressed while either loading screen is active.
            if ( LoadingScreenController.Instance == null && !CAS.LoadScreen.Loading())
                Audio.StartSound("ui_text_notification_open");

            // Show reads mNotificationWindow.Area, so the window must be set and not disposed
            // before Show is called.
            NotificationManager.Instance.SetSize( mNotificationWindow.Area );
        }

        /// <summary>
        /// To hide this notification.
        /// </summary>
        public virtual void Hide()
        {
            // The null check keeps repeated Hide calls from stacking several close tasks.
            if ((mTimeout > 0.0f) && (mTimeoutTask == null))
            {
                mTimeoutTask = new OneShotFunctionTask( new Function( this.CloseNow ), StopWatch.TickStyles.RealSeconds, mTimeout, true, true );
                Simulator.AddObject( mTimeoutTask );
            }

            if (mNotificationWindow != null)
            {
                mNotificationWindow.Visible = false;
            }
        }


        /// <summary>
        /// Plays the close sound, raises the closed event, removes this notification from the
        /// NotificationManager and disposes it.
        /// </summary>
        public void CloseNow()
        {
            Audio.StartSound("ui_text_notification_close");
            // The null sender and args are passed because OnClose is written with a window-event
            // signature.
            OnClose(null, null);
            // Dispose runs CloseEventAndTimer again, which finds the Closed handlers already
            // cleared, so they are invoked once.
            this.Dispose();
        }

        /// <summary>
        /// Cleans up the Notification itself (invokes the NotificationClose event and kills the timeout task, if it exists),
        /// but should not clean up the window to be reused again later. Do not remove this instance from the NotificationManager!
        /// </summary>
        private void CloseEventAndTimer()
        {
            // Handlers run before the timer is destroyed, so they still see the pending task if
            // one exists. They are cleared after they run, so they run once however many times
            // this is reached.
            if (NotificationClosedEvent != null)
            {
                NotificationClosedEvent();
                NotificationClosedEvent = null;
            }

            if (mTimeoutTask != null)
            {
                Simulator.DisableScript(mTimeoutTask.ObjectId);
                Simulator.DestroyObject(mTimeoutTask.ObjectId);
                mTimeoutTask = null;
            }
        }

        private void OnClose(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            CloseEventAndTimer();
            // The manager instance may be null, so removal is skipped rather than failing.
            NotificationManager notificationManager = NotificationManager.Instance;
            if (notificationManager != null)
            {
                notificationManager.Remove(this);
            }
        }
        protected virtual void Clean()
        {
        }

        /// <summary>
        /// Attach to this event, to be notified when this instance is closed.
        /// </summary>
        public event NotificationClosedEventHandler Closed
        {
            // Synchronized accessors lock on the instance while changing the handler list.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                NotificationClosedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                NotificationClosedEvent -= value;
            }
        }

        /// <summary>
        /// Ensures that all managed Resources are released before the Notification is destroyed.
        /// </summary>
        ~Notification()
        {
            // Passing true skips GC.SuppressFinalize, which would have no effect while finalizing.
            Dispose(true);
        }

        protected virtual void Dispose(bool fromDtor)
        {
            // The window reference is dropped but the window itself is not destroyed.
            this.CloseEventAndTimer();
            this.mNotificationWindow = null;
            if (!fromDtor)
            {
                // Once disposed explicitly the finalizer is suppressed, so CloseEventAndTimer does
                // not run a further time.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Disposes System resources and does additional disposals.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Checks if Social Features state is valid for Notification.
        /// </summary>
        /// <returns>
        /// True if can send Notification or false otherwise.
        /// </returns>
        protected bool IsValidSocialFeaturesNotificationActionState()
        {
            IResponder responder = Responder.Instance;
            // Social actions are allowed only in live mode with no tutorial running.
            return (responder.InLiveMode && !responder.TutorialModel.IsTutorialRunning());
        }

    }
}
