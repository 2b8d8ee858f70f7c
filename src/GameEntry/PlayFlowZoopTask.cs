/*
 * Runs a one-off zoop animation as a simulator task. The constructor loads a layout and starts the
 * zoop window moving an image from one rectangle to another, and Simulate steps through Zooping,
 * Fading and Done each time the stopwatch passes the current wait. The finished callback fires
 * with the tag when the zoop phase ends, before the fade starts. Dispose hides the window, shuts
 * down the layout and destroys the task.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    public class PlayFlowZoopTask : Task
    {
        private enum State
        {
            Zooping,
            Fading,
            Done
        }

        /// <summary>
        /// Stays Done when the layout, the window or the Zoop call fails, so Simulate disposes the
        /// task once the elapsed time passes mTimeToWait.
        /// </summary>
        private State mState = State.Done;
        private Layout mLayout = null;
        private PlayFlowZoop mZoopWindow = null;
        private FunctionWithParam mFinishedCallback = null;
        protected object mParam = null;

        private StopWatch mStopWatch = StopWatch.Create(StopWatch.TickStyles.kTickMilliseconds);
        private UInt32 mTimeToWait = 0;

        public PlayFlowZoopTask(UICategory uiLayer, string layoutName, UIImage image, Rect startRect, Rect endRect, object tag, FunctionWithParam finishedCallback)
        {
            mFinishedCallback = finishedCallback;
            mParam = tag;
            if (layoutName != null)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(layoutName, 0);
                mLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, uiLayer);
                if (mLayout != null)
                {
                    mZoopWindow = mLayout.GetWindowByExportID(1) as PlayFlowZoop;
                    if (mZoopWindow != null)
                    {
                        // The zoop phase lasts as long as the longer of the glide and grow
                        // durations, compared against the stopwatch's milliseconds.
                        mTimeToWait = Math.Max(mZoopWindow.GlideDuration, mZoopWindow.GrowDuration);
                        if (mZoopWindow.Zoop(image, startRect, endRect))
                        {
                            mState = State.Zooping;
                            mStopWatch.Reset();
                            mStopWatch.Start();
                            return;
                        }
                    }
                }
            }
            mState = State.Done;
        }

        public override void Simulate()
        {
            if (mStopWatch.GetElapsedTime() > mTimeToWait)
            {
                switch (mState)
                {
                    case State.Zooping:
                        mState = State.Fading;
                        mTimeToWait = mZoopWindow.FadeDuration;

                        // The callback runs before the fade is triggered and receives the tag
                        // passed to the constructor.
                        mFinishedCallback(mParam);

                        mZoopWindow.TriggerFade();
                        mStopWatch.Reset();
                        mStopWatch.Start();
                        break;

                    case State.Fading:
                        mState = State.Done;
                        Dispose();
                        break;

                    case State.Done:
                        Dispose();
                        break;
                }
            }
        }

        public override void Dispose()
        {
            Dispose(false);
            base.Dispose();
        }

        /// <summary>
        /// Called with true only from the finalizer, which skips GC.SuppressFinalize; both paths
        /// hide the window, release the layout and destroy the simulator object.
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            //Destroy the window so it won't get drawn again.
            mState = State.Done;
            if (mZoopWindow != null)
            {
                mZoopWindow.Visible = false;
            }
            if (mLayout != null)
            {
                mLayout.Shutdown();
                mLayout.Dispose();
                mLayout = null;
            }
            mZoopWindow = null;
            if (!fromDtor)
                GC.SuppressFinalize(this);
            Simulator.DestroyObject(this.ObjectId);
        }

        ~PlayFlowZoopTask()
        {
            Dispose(true);
        }
    }
}
