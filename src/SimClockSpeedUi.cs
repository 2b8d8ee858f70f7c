/*
 * Keeps a HUD row of five game-speed buttons in step with a clock-speed model. Load builds the
 * layout and keeps the single instance in static fields, Unload disposes both, and Show and Hide
 * toggle visibility, with Show also able to swap the model. Init collects the buttons, whose
 * layout IDs are their ButtonId value plus one, and subscribes to speed changes. A click writes
 * the chosen speed into the model, and the GameSpeedChanged callback reselects the matching button
 * and disables every button while the speed is locked. Dispose drops the subscription.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.Gameflow;
namespace Sims3.UI
{
    public class SimClockSpeedUi : Window
    {
        private const int kExportId = 1;
        /// <summary>
        /// Layout button IDs are offset by one from ButtonId: Pause is ID 1 and Skip is ID 5.
        /// </summary>
        private const uint kButtonStartId = 1;

        public SimClockSpeedUi(uint winHandle)
            : base(winHandle)
        {
            mModel = Responder.Instance.ClockSpeedModel;
        }

        public static bool Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("SimClockSpeedUi", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.HUD);
            if (sLayout != null)
            {
                // If export 1 is not a SimClockSpeedUi, the layout is disposed again and Load
                // returns false.
                sInstance = sLayout.GetWindowByExportID(kExportId) as SimClockSpeedUi;
                if (sInstance != null)
                {
                    return true;
                }

                sLayout.Dispose();
                sLayout = null;
            }

            return false;
        }

        public static void Unload()
        {
            if (sInstance != null)
            {
                sInstance.Visible = false;
                sInstance.Dispose();
                sInstance = null;
            }

            if (sLayout != null)
            {
                sLayout.Dispose();
                sLayout = null;
            }
        }

        /// <summary>
        /// Fails when Load has not succeeded. Otherwise the given model replaces the one taken from
        /// Responder in the constructor.
        /// </summary>
        public static bool Show(ISimClockSpeedModel model)
        {
            if (sInstance != null)
            {
                sInstance.mModel = model;
                sInstance.Visible = true;
                return true;
            }

            return false;
        }

        public static void Hide()
        {
            if (sInstance != null)
            {
                sInstance.Visible = false;
            }
        }

        public override void Init()
        {
            mSpeedButtons[(int)ButtonId.Pause] = GetChildByID((uint)ButtonId.Pause + kButtonStartId, false) as Button;
            mSpeedButtons[(int)ButtonId.Normal] = GetChildByID((uint)ButtonId.Normal + kButtonStartId, false) as Button;
            mSpeedButtons[(int)ButtonId.Double] = GetChildByID((uint)ButtonId.Double + kButtonStartId, false) as Button;
            mSpeedButtons[(int)ButtonId.Triple] = GetChildByID((uint)ButtonId.Triple + kButtonStartId, false) as Button;
            mSpeedButtons[(int)ButtonId.Skip] = GetChildByID((uint)ButtonId.Skip + kButtonStartId, false) as Button;

            // Buttons missing from the layout stay null and are skipped here and in
            // OnGameSpeedChange.
            for (int i = 0; i < (uint)ButtonId.NumButtons; i++)
            {
                if (mSpeedButtons[i] != null)
                {
                    mSpeedButtons[i].Click += OnButtonDown;
                    mSpeedButtons[i].Selected = false;
                }
            }

            // Set the Normal speed setting as the default...
            mSpeedButtons[(int)ButtonId.Normal].Selected = true;

            Responder.Instance.GameSpeedChanged += OnGameSpeedChange;
        }

        // This maps the game speed setting to the UI ButtonId enum...
        private uint GetButtonIdForGameSpeed(GameSpeed speed)
        {
            // The returned value indexes mSpeedButtons; any speed without a case falls back to
            // Normal.
            switch (speed)
            {
                case GameSpeed.Pause:
                    {
                        return (uint)ButtonId.Pause;
                    }
                case GameSpeed.Normal:
                    {
                        return (uint)ButtonId.Normal;
                    }
                case GameSpeed.Double:
                    {
                        return (uint)ButtonId.Double;
                    }
                case GameSpeed.Triple:
                    {
                        return (uint)ButtonId.Triple;
                    }
                case GameSpeed.Skip:
                    {
                        return (uint)ButtonId.Skip;
                    }
            }

            return (uint)ButtonId.Normal;
        }

        // This maps the UI ButtonId to the game speed setting enum...
        private GameSpeed GetGameSpeedForButtonId(uint buttonId)
        {
            // Any ID outside the five buttons maps to Normal speed.
            switch ((ButtonId)buttonId)
            {
                case ButtonId.Pause:
                    {
                        return GameSpeed.Pause;
                    }
                case ButtonId.Normal:
                    {
                        return GameSpeed.Normal;
                    }
                case ButtonId.Double:
                    {
                        return GameSpeed.Double;
                    }
                case ButtonId.Triple:
                    {
                        return GameSpeed.Triple;
                    }
                case ButtonId.Skip:
                    {
                        return GameSpeed.Skip;
                    }
            }

            return GameSpeed.Normal;
        }

        private void OnButtonDown(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The offset is removed first; for example a click on ID 3 gives 2, which is Double.
            GameSpeed toSpeed = GetGameSpeedForButtonId(eventArgs.ButtonID - kButtonStartId);

            // Pause is always written, even when the game is already paused; other speeds are
            // written only when they differ from the current one.
            if (toSpeed == GameSpeed.Pause || toSpeed != mModel.CurrentGameSpeed)
            {
                mModel.CurrentGameSpeed = toSpeed;
            }
        }

        private void OnGameSpeedChange(GameSpeed newSpeed, bool locked)
        {
            foreach (Button button in mSpeedButtons)
            {
                if (button != null)
                {
                    button.Selected = false;
                }
            }

            // For example, Triple returns 3, so the fourth button becomes the only selected one.
            mSpeedButtons[GetButtonIdForGameSpeed(newSpeed)].Selected = true;

            foreach (Button button in mSpeedButtons)
            {
                if (button != null)
                {
                    // While the speed is locked, every button is disabled so clicks cannot change
                    // it.
                    button.Enabled = !locked;
                }
            }
        }

        public override void Dispose()
        {
            // Unsubscribing before base disposal stops speed-change callbacks from reaching
            // disposed buttons.
            Responder.Instance.GameSpeedChanged -= OnGameSpeedChange;

            base.Dispose();
        }

        /// <summary>
        /// The order sets both the array index and the layout ID offset. NumButtons is the count
        /// and has no button.
        /// </summary>
        public enum ButtonId : uint
        {
            Pause,
            Normal,
            Double,
            Triple,
            Skip,

            NumButtons
        }

        private ISimClockSpeedModel mModel;
        private Button[] mSpeedButtons = new Button[(uint)ButtonId.NumButtons];

        private static Layout sLayout;
        private static SimClockSpeedUi sInstance;
    }
}
