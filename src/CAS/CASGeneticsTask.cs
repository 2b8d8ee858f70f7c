/*
 * Drives the cameras of three baby-maker scene windows, with slots 0, 1 and 2 holding the first
 * parent, second parent and child sim. The constructor hooks mouse handlers on every window and
 * starts a seconds clock. Simulate re-applies the camera orientation for each slot holding a valid
 * sim, then restarts the clock. Left-dragging in a window turns horizontal mouse motion into that
 * window's yaw. Dispose removes and destroys each valid sim.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    [Persistable(false)]
    public class CASGeneticsTask : Task
    {
        /// <summary>
        /// Sizes every per-window array; the constructor indexes sceneWindows 0 to 2, so the array
        /// passed in needs at least three entries.
        /// </summary>
        private const int kNumSceneWindows = 3;
        private const uint kCursor3D = 4099;
        private const uint kCursorGrabbing = 4097;

        static readonly float kPitch = -0.15f;
        static readonly float kZoom = 0.8f;

        private BabyMakerSceneWindow[] mSceneWindows = new BabyMakerSceneWindow[kNumSceneWindows];
        /// <summary>
        /// Starting yaw for each window, kept within plus or minus pi by the wrap in OnMouseMove.
        /// </summary>
        private float[] mYaw = new float[] { 0.36f, 0.36f, 0.36f };
        private ObjectGuid[] mSimGuids = new ObjectGuid[kNumSceneWindows];

        /// <summary>
        /// Per-window drag state: mDragPos holds the last x used to measure motion, and
        /// mStartDragPos holds the cursor position that is restored on release.
        /// </summary>
        private bool[] mDragging = new bool[kNumSceneWindows];
        private Vector2[] mDragPos = new Vector2[kNumSceneWindows];
        private Vector2[] mStartDragPos = new Vector2[kNumSceneWindows];
        /// <summary>
        /// Yaw change per unit of horizontal mouse motion; moving 100 units right subtracts 1.8
        /// from the yaw.
        /// </summary>
        static readonly float kMouseMoveSensitivity = 0.018f;

        private Sims3.SimIFace.StopWatch mAnimationClock;

        public ObjectGuid Parent1Guid
        {
            get { return mSimGuids[0]; }
            set { mSimGuids[0] = value; }
        }

        public ObjectGuid Parent2Guid
        {
            get { return mSimGuids[1]; }
            set { mSimGuids[1] = value; }
        }

        public ObjectGuid ChildGuid
        {
            get { return mSimGuids[2]; }
            set { mSimGuids[2] = value; }
        }

        /// <summary>
        /// Returns the array itself, and the setter replaces it, so the three named properties then
        /// read and write the new array.
        /// </summary>
        public ObjectGuid[] SimGuids
        {
            get { return mSimGuids; }
            set { mSimGuids = value; }
        }

        public CASGeneticsTask(BabyMakerSceneWindow[] sceneWindows)
        {
            UIManager.SetOverrideCursor(kCursor3D);

            mSceneWindows = sceneWindows;
            for (int i = 0; i < kNumSceneWindows; ++i)
            {
                // An invalid guid marks an empty slot, which Simulate and Dispose skip.
                mSimGuids[i] = ObjectGuid.InvalidObjectGuid;
                mSceneWindows[i].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnMouseDown);
                mSceneWindows[i].MouseUp += new UIEventHandler<UIMouseEventArgs>(OnMouseUp);
                mSceneWindows[i].MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMouseMove);
            }

            mAnimationClock = Sims3.SimIFace.StopWatch.Create(Sims3.SimIFace.StopWatch.TickStyles.Seconds);
            mAnimationClock.Start();
        }

        public override void Dispose()
        {
            for (int i = 0; i < kNumSceneWindows; ++i)
            {
                // Each slot is reset to invalid afterwards, so a repeated Dispose finds nothing
                // more to destroy.
                if (mSimGuids[i].IsValid && mSceneWindows[i] != null)
                {
                    mSceneWindows[i].RemoveObject(mSimGuids[i]);
                    Simulator.DestroyObject(mSimGuids[i]);
                }
                mSimGuids[i] = ObjectGuid.InvalidObjectGuid;
            }
            base.Dispose();
        }

        public override void Simulate()
        {
            float realTimeElapsed = mAnimationClock.GetElapsedTimeFloat();
            for (int i = 0; i < kNumSceneWindows; ++i)
            {
                if (mSimGuids[i].IsValid)
                {
                    mSceneWindows[i].SetCameraOrientation(mYaw[i], kPitch, 0, kZoom);
                }
            }
            mAnimationClock.Restart();
        }

        /// <summary>
        /// Unlike Simulate, this applies the orientation to all three windows whether or not they
        /// hold a sim.
        /// </summary>
        public void SetSceneCameras()
        {
            for (int i = 0; i < kNumSceneWindows; ++i)
            {
                mSceneWindows[i].SetCameraOrientation(mYaw[i], kPitch, 0, kZoom);
            }
        }

        int GetWindowIndex(WindowBase winHandle)
        {
            for (int i = 0; i < kNumSceneWindows; ++i)
            {
                if (mSceneWindows[i] == winHandle)
                {
                    return i;
                }
            }
            // Falls back to 0 for a sender not in the array, so such events act on the first
            // window's drag state.
            return 0;
        }

        void OnMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            int windowIndex = GetWindowIndex(sender);
            // Only the left button starts a drag, and a press during an active drag is ignored.
            if (!mDragging[windowIndex] && args.MouseKey == MouseKeys.kMouseLeft)
            {
                mDragging[windowIndex] = true;
                mDragPos[windowIndex] = args.MousePosition;
                mStartDragPos[windowIndex] = UIManager.GetCursorPosition();
                UIManager.SetOverrideCursor(kCursorGrabbing);
                // Capturing the mouse keeps move and up events coming to this window even when the
                // cursor leaves it.
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
            }
        }

        void OnMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            int windowIndex = GetWindowIndex(sender);
            if (mDragging[windowIndex])
            {
                mDragging[windowIndex] = false;
                UIManager.SetOverrideCursor(0);
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                // Puts the cursor back where the drag began.
                UIManager.SetCursorPosition(mStartDragPos[windowIndex]);
            }
        }

        void OnMouseMove(WindowBase sender, UIMouseEventArgs args)
        {
            int windowIndex = GetWindowIndex(sender);
            if (mDragging[windowIndex])
            {
                // Only x is used; the delta runs from the previous move event, which is then
                // stored so the next event measures from here.
                float diff = args.MousePosition.x - mDragPos[windowIndex].x;
                mDragPos[windowIndex].x = args.MousePosition.x;

                float newYaw = mYaw[windowIndex];
                newYaw -= diff * kMouseMoveSensitivity;

                // Wraps around: a yaw of -3.2 becomes pi and 3.2 becomes -pi. Example: yaw 0.36
                // with diff 20 gives 0.36 - 0.36 = 0.
                if (newYaw < -(float)Math.PI)
                {
                    newYaw = (float)Math.PI;
                }
                if (newYaw > (float)Math.PI)
                {
                    newYaw = -(float)Math.PI;
                }

                mYaw[windowIndex] = newYaw;

                // Applied at once so the view follows the drag before the next Simulate.
                mSceneWindows[windowIndex].SetCameraOrientation(newYaw, kPitch, 0, kZoom);
            }
        }
    }
}
