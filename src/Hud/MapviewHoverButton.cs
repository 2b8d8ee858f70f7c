using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// Button shown near the cursor when the camera hits maximum zoom in live mode; clicking it
    /// opens map view, and it hides itself after kTimeoutSeconds without hover.
    /// </summary>
    public class MapviewHoverButton : Button
    {
        static Layout sLayout = null;
        static MapviewHoverButton sInstance = null;
        [Tunable, TunableComment("How many seconds before the map view hover button will disappear after you first reach max zoom level")]
        static float kTimeoutSeconds = 5.0f;
        [Tunable, TunableComment("The 2D offset in pixels that the button will initially appear at when you enter max zoom.")]
        static Vector2 kOffsetFromMouseCursor = new Vector2(-25, -50);

        private OneShotFunctionTask mHideTask;
        private bool mbAtMaxZoom;

        static internal void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("HUDMapviewHoverButton", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.BorderTreatment);
        }

        static internal void Unload()
        {
            // The layout owns the button, so the static reference is cleared before the layout is
            // torn down.
            sInstance = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        /// <summary>
        /// Get the singleton instance of MapviewHoverButton. Will be null if not loaded.
        /// </summary>
        static internal MapviewHoverButton Instance
        {
            get { return sInstance; }
        }

        public MapviewHoverButton(uint winHandle) : base(winHandle)
        {

        }

        public override void Init()
        {
            sInstance = this;
            Click += OnClick;
            FocusAcquired += OnFocusChange;
            FocusLost += OnFocusChange;
            CameraController.OnCameraAtMaxZoomCallback += OnCameraAtMaxZoom;
            CameraController.OnCameraMapViewEnabledCallback += OnMapViewEnabled;
        }

        public override void Dispose()
        {
            sInstance = null;
            CameraController.OnCameraAtMaxZoomCallback -= OnCameraAtMaxZoom;
            CameraController.OnCameraMapViewEnabledCallback -= OnMapViewEnabled;
            KillHideTask();
            base.Dispose();
        }

        private void Hide()
        {
            Visible = false;
            // Cleared because a one-shot task is finished after it runs, letting StartHideTask
            // create a fresh one.
            mHideTask = null;
        }

        private void StartHideTask()
        {
            if (mHideTask != null)
            {
                // Reuses the running task so repeated triggers push back one timeout rather than
                // stacking hides.
                mHideTask.RestartStopwatch();
            }
            else
            {
                mHideTask = new OneShotFunctionTask(Hide, StopWatch.TickStyles.Seconds, kTimeoutSeconds);
                Simulator.AddObject(mHideTask);
            }
        }

        private void KillHideTask()
        {
            if (mHideTask != null)
            {
                Simulator.DestroyObject(mHideTask.ObjectId);
                mHideTask = null;
            }
        }

        private void OnClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Once you're in map view mode the hover button should be hidden by other code but
            // let's be safe and not restart redundantly if you're already there.
            if (!CameraController.IsMapViewModeEnabled())
            {
                Responder.Instance.CameraModel.ToggleMapView();
            }
        }

        private void OnFocusChange(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Don't mess with visibility after we go into map view mode. We don't want to show the
            // button in map view mode even if you mouse over it again.
            if (mbAtMaxZoom && !CameraController.IsMapViewModeEnabled())
            {
                if (eventArgs.FocusAcquired)
                {
                    Visible = true;
                    // Hovering keeps the button up indefinitely; leaving restarts the full
                    // timeout.
                    KillHideTask();
                }
                else
                {
                    StartHideTask();
                }
            }
        }

        private void OnCameraAtMaxZoom(bool atMaxZoom)
        {
            // Recorded before the live-mode check so focus handling knows the zoom state even
            // outside live mode.
            mbAtMaxZoom = atMaxZoom;
            if (atMaxZoom && Responder.Instance.InLiveMode)
            {
                // Only repositions when hidden, so an already visible button does not jump to
                // follow the cursor.
                if (!Visible)
                {
                    // With the default offset (-25, -50), a cursor at (10, 30) gives (-15, -20),
                    // clamped to the screen's top-left.
                    Vector2 newPos = UIManager.GetCursorPosition() + kOffsetFromMouseCursor;

                    // checking if hover button will be offscreen
                    Rect screenArea = UIManager.ScreenArea;
                    if (newPos.x < screenArea.TopLeft.x)
                    {
                        newPos.x = screenArea.TopLeft.x;
                    }
                    else if (newPos.x + this.Area.Width > screenArea.BottomRight.x)
                    {
                        newPos.x = screenArea.BottomRight.x - this.Area.Width;
                    }
                    if (newPos.y < screenArea.TopLeft.y)
                    {
                        newPos.y = screenArea.TopLeft.y;
                    }
                    else if (newPos.y + this.Area.Height > screenArea.BottomRight.y)
                    {
                        newPos.y = screenArea.BottomRight.y - this.Area.Height;
                    }
                    this.Position = newPos;
                }
                // start the fading out timer whenever you reach max zoom, whether you see the button or not. If you're mousing 
                // over the map, eg scrolling, then we'll be nice and keep the button around after you stop mousing over the map
                // once you reach max zoom
                StartHideTask();
                Visible = true;
            }
            else
            {
                // Leaving max zoom or live mode hides at once and cancels any pending hide.
                Visible = false;
                KillHideTask();
            }
        }

        private void OnMapViewEnabled(bool enabled)
        {
            if (enabled)
            {
                Visible = false;
                KillHideTask();
            }
        }
    }
}
