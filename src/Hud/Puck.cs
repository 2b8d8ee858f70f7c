/*
 * Runs the HUD puck window and turns the puck's mode changes into HUD model transitions. Load adds
 * the layout to the new HUD, and Init records the live instance and sets up a PuckController with
 * the tuning values and the cached build and buy flags. The controller reports mode picks through
 * a static callback. The handler checks the flags and any active blueprint before asking the model
 * to switch. Static setters pass toggles to the live controller when there is one. Unload clears
 * the instance and tears down the layout.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    internal class Puck : Window
    {
        /// <summary>
        /// These tunables are read only in Init and passed unchanged to PuckController.Init.
        /// </summary>
        [TunableComment("Zoom Tick amount.")]
        [Tunable]
        internal static int kZoomIncrement = 10;
        [Tunable]
        [TunableComment("Pitch Tick amount.")]
        internal static int kPitchIncrement = 10;
        [Tunable]
        [TunableComment("Yaw Tick amount.")]
        internal static int kYawIncrement = 45;
        [Tunable]
        [TunableComment("Time to determine a click (in seconds).")]
        internal static float kClickTime = 0.3f;
        [TunableComment("Camera Lerp time on click (in seconds)")]
        [Tunable]
        internal static float kLerpTime = 0.5f;
        /// <summary>
        /// Kept so Unload can shut down and dispose the layout that Load created.
        /// </summary>
        private static Layout sLayout = null;
        /// <summary>
        /// Set in Init and cleared only in Unload, not in Dispose.
        /// </summary>
        private static Puck sInstance = null;
        private IHudModel mHudModel;
        /// <summary>
        /// Both flags start true and are updated even with no instance, so the next Init uses the
        /// latest values.
        /// </summary>
        private static bool sBuildModeEnabled = true;
        private static bool sBuyModeEnabled = true;
        private PuckController mPuckController;

        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("HUDPuck", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.NewHUD);
        }

        internal static void Unload()
        {
            // Once cleared, the static setters only update the cached flags.
            sInstance = null;
            if (sLayout != null)
            {
                // The layout is shut down before it is disposed, then nulled so a repeat Unload
                // does nothing.
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        public Puck(uint winHandle)
            : base(winHandle)
        {
            this.mHudModel = HudController.Instance.Model;
            this.mPuckController = new PuckController();
        }

        public override void Init()
        {
            Puck.sInstance = this;
            base.Init();
            // The control id is the same value as ControlIDs.Base.
            this.mPuckController.Init(this, 2414866432u, sBuildModeEnabled, sBuyModeEnabled, false, true, kZoomIncrement, kPitchIncrement, kYawIncrement, kClickTime, kLerpTime);
            // The event is static, so it would keep reaching this window after disposal unless
            // Dispose removes the handler.
            PuckController.OnModeChangeCallback += new PuckController.ModeChangeHandler(this.OnModeChangeHandler);
        }

        public override void Dispose()
        {
            this.mPuckController.Dispose();
            this.mPuckController = null;
            this.mHudModel = null;
            // A new delegate for the same target and method compares equal, so this removes the
            // handler Init added.
            PuckController.OnModeChangeCallback -= new PuckController.ModeChangeHandler(this.OnModeChangeHandler);
            base.Dispose();
        }

        private void OnModeChangeHandler(PuckController.Mode newMode)
        {
            // While a blueprint is active, every mode change is ignored.
            if (!BlueprintController.Active)
            {
                switch (newMode)
                {
                    case PuckController.Mode.Build:
                        if (sBuildModeEnabled)
                        {
                            this.mHudModel.TransitionToBuildMode();
                            return;
                        }
                        // When build mode is disabled, the switch exits and no transition happens.
                        break;
                    case PuckController.Mode.Buy:
                        if (sBuyModeEnabled)
                        {
                            this.mHudModel.TransitionToBuyMode();
                            return;
                        }
                        break;
                    // CAS has no enable flag and always transitions.
                    case PuckController.Mode.CAS:
                        this.mHudModel.TransitionToCASMode();
                        return;
                    default:
                        return;
                }
            }
        }

        internal static bool BuildModeEnabled
        {
            set
            {
                // This guard lets the setter run before Init or after Unload.
                if ((Puck.sInstance != null) && (Puck.sInstance.mPuckController != null))
                {
                    Puck.sInstance.mPuckController.BuildModeEnabled = value;
                }
                sBuildModeEnabled = value;
            }
        }

        internal static bool BuyModeEnabled
        {
            set
            {
                if ((Puck.sInstance != null) && (Puck.sInstance.mPuckController != null))
                {
                    Puck.sInstance.mPuckController.BuyModeEnabled = value;
                }
                sBuyModeEnabled = value;
            }
        }

        /// <summary>
        /// Unlike build and buy, this value is not cached, so it is lost when there is no instance.
        /// </summary>
        internal static bool MapViewMode
        {
            set
            {
                if ((Puck.sInstance != null) && (Puck.sInstance.mPuckController != null))
                {
                    Puck.sInstance.mPuckController.MapViewMode = value;
                }
            }
        }

        internal static Puck Instance
        {
            get
            {
                return sInstance;
            }
        }

        private enum ControlIDs : uint
        {
            Base = 2414866432u
        }
    }
}
