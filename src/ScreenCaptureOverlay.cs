/*
 * Shows a static screenshot of the scene in a full-window overlay while scene drawing is turned
 * off, and restores drawing when the overlay is hidden. Display(true) loads the layout if needed,
 * grabs the screen either at once or in a queued simulator task, and shows the window.
 * Display(false) turns scene drawing back on first and then unloads the overlay. Static fields
 * hold the single overlay window, its layout and the last request's flags, so that a capture
 * queued earlier can tell whether a hide has since been requested.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using Sims3.UI.GameEntry;

    public class ScreenCaptureOverlay : Window
    {
        /// <summary>
        /// Set by every Display call, so the queued capture can see that a hide came after it was
        /// queued.
        /// </summary>
        private static bool sbHideRequested = false;
        private static bool sbSynchronous = false;
        internal static ScreenCaptureOverlay gSingleton;
        private static Layout sScreenCaptureLayout;

        public ScreenCaptureOverlay(uint winHandle)
            : base(winHandle)
        {
            this.Visible = false;
        }

        public override void Dispose()
        {
            // Frees the drawable that holds the captured image before the window itself is
            // disposed.
            this.Drawable.Dispose();
            base.Dispose();
        }

        public static void Display(bool show)
        {
            Display(show, false);
        }

        /// <summary>
        /// A show request does nothing when a visible overlay already exists, but it still
        /// overwrites both flags. In synchronous mode the grab, the show and the scene-draw switch
        /// all happen in this call. Otherwise ScreenCaptureAsync switches scene drawing off later,
        /// after its grab.
        /// </summary>
        public static void Display(bool show, bool synchronous)
        {
            sbSynchronous = synchronous;
            sbHideRequested = !show;

            if (show == true)
            {
                // Changing from inactive to active, need to begin screen capture.
                if ((gSingleton == null) || !gSingleton.Visible)
                {
                    Load();

                    if (sbSynchronous)
                        gSingleton.ScreenCapture();
                    else
                        Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionTask(new Sims3.UI.Function(gSingleton.ScreenCaptureAsync)));

                    Show(true);

                    if (sbSynchronous)
                    {
                        Sims3.SimIFace.Simulator.Sleep(0);
                        GameUtils.EnableSceneDraw(false);
                    }
                }
            }
            else
            {
                // Restore scene draw immediately to reduce the time difference between texture/scenedraw
                GameUtils.EnableSceneDraw(true);
                
                if (sbSynchronous)
                {
                    Sims3.SimIFace.Simulator.Sleep(0);
                    ScreenCaptureOverlay.Unload();
                }
                else
                    Sims3.SimIFace.Simulator.AddObject(new Sims3.UI.OneShotFunctionTask(new Sims3.UI.Function(ScreenCaptureOverlay.Unload)));
            }
        }

        /// <summary>
        /// Shows the overlay without grabbing the screen or changing scene drawing, and hides it by
        /// unloading straight away.
        /// </summary>
        public static void DisplayWithoutCapture(bool show)
        {
            if (show == true)
            {
                if ((gSingleton == null) || !gSingleton.Visible)
                {
                    Load();
                    Show(true);
                    gSingleton.FillColor = new SimIFace.Color(0);
                }
            }
            else
            {
                Unload();
            }
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Loads the layout only once. The window with export id 1 is moved to the back and kept as
        /// the singleton, and it stays null if that window is not a ScreenCaptureOverlay.
        /// </summary>
        internal static void Load()
        {
            if (gSingleton == null)
            {
                ResourceKey key = ResourceKey.CreateUILayoutKey("ScreenCaptureOverlay", 0);
                sScreenCaptureLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Dialogs);
                WindowBase windowByExportID = sScreenCaptureLayout.GetWindowByExportID(1);

                windowByExportID.MoveToBack();
                gSingleton = windowByExportID as ScreenCaptureOverlay;
            }
        }

        /// <summary>
        /// A successful grab becomes the drawable's image. The fill colour is set on both paths,
        /// with a different value on success and on failure.
        /// </summary>
        private void ScreenCapture()
        {
            UIImage uIImage;

            uIImage = Responder.Instance.PlayFlowModel.ScreenGrab();
            if (uIImage != null)
            {
                ImageDrawable drawable = this.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    drawable.Image = uIImage;
                    Invalidate();
                }
                FillColor = new SimIFace.Color(0);
            }
            else
            {
                FillColor = new SimIFace.Color(0xFF000000);
            }
            Sims3.SimIFace.Simulator.Sleep(0);
        }

        /// <summary>
        /// Turns scene drawing off only if no hide was requested and the overlay is still showing,
        /// so a hide that arrives first is not undone.
        /// </summary>
        private void ScreenCaptureAsync()
        {
            ScreenCapture();

            if (sbHideRequested == false && gSingleton != null && gSingleton.Visible)
                GameUtils.EnableSceneDraw(false);
        }

        internal static void Show(bool show)
        {
            if (gSingleton != null)
            {
                gSingleton.Visible = show;
            }
        }

        /// <summary>
        /// Clearing the singleton makes the next Display(true) reload the layout and capture again.
        /// </summary>
        internal static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton.Visible = false;
                gSingleton = null;
            }
            if (sScreenCaptureLayout != null)
            {
                sScreenCaptureLayout.Shutdown();
                sScreenCaptureLayout.Dispose();
                sScreenCaptureLayout = null;
            }
        }
    }
}
