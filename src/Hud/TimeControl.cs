/*
 * Drives the HUD clock and game-speed buttons. Each of the five speed buttons only sets the HUD
 * model's CurrentGameSpeed on click. Button highlighting and enabling change only in
 * OnGameSpeedChange, which runs on the Responder's speed-change event and once from Init. The
 * clock text and its tooltip are refreshed from the model on each minute change and on each
 * options change. Init subscribes these handlers and pushes the current time and speed once so the
 * display starts in sync; Dispose removes the same three subscriptions.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;

using Sims3.SimIFace.Gameflow;

namespace Sims3.UI.Hud
{
    internal class TimeControl : Window
    {
        /// <summary>
        /// Members after Base take consecutive values, Base + 1 onward, matching the child IDs in
        /// the layout. SpeedButtonCount is set explicitly to 5 so it sizes the array and is not
        /// itself a control ID.
        /// </summary>
        private enum ControlIDs : uint
        {
            Base = 0x47E97A00,
            Pause,
            Normal,
            Double,
            Triple,
            Skip,
            Time,
            Bar,
            Record,
            Snapshot,

            // count of speed buttons in array below
            SpeedButtonCount = 5,
        }

        IHudModel mHudModel;
        Text mClockDisplay;

        /// <summary>
        /// Indexed by the GameSpeed value cast to int, so each slot holds the button for that
        /// speed.
        /// </summary>
        Button[] mSpeedButtons = new Button[(int)ControlIDs.SpeedButtonCount];

        public TimeControl(UInt32 winHandle) : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;
        }

        public override void Init()
        {
            Responder.Instance.GameSpeedChanged += new GameSpeedChangedCallback(OnGameSpeedChange);

            Button but;
            // fetch controls, attach events
            but = GetChildByID((uint)ControlIDs.Pause, true) as Button;
            if (but != null)
                but.Click += OnPauseClick;
            // The slot is filled even when the lookup returns null; both loops in
            // OnGameSpeedChange skip null slots.
            mSpeedButtons[(int)GameSpeed.Paused] = but;
            but = GetChildByID((uint)ControlIDs.Normal, true) as Button;
            if (but != null)
                but.Click += OnSpeed1Click;
            but.Selected = true;
            mSpeedButtons[(int)GameSpeed.Normal] = but;
            but = GetChildByID((uint)ControlIDs.Double, true) as Button;
            if (but != null)
                but.Click += OnSpeed2Click;
            mSpeedButtons[(int)GameSpeed.Double] = but;
            but = GetChildByID((uint)ControlIDs.Triple, true) as Button;
            if (but != null)
                but.Click += OnSpeed3Click;
            mSpeedButtons[(int)GameSpeed.Triple] = but;
            but = GetChildByID((uint)ControlIDs.Skip, true) as Button;
            if (but != null)
                but.Click += OnSkipClick;
            mSpeedButtons[(int)GameSpeed.Skip] = but;

            mClockDisplay = GetChildByID((uint)ControlIDs.Time, true) as Text;

            mHudModel.MinuteChanged += OnMinuteChanged;
            // Called once directly so the clock shows the time before the first minute tick
            // arrives.
            OnMinuteChanged();

            Responder.Instance.OptionsModel.OptionsChanged += OnOptionsChanged;

            // Brings selection and the lock state in line with the model's current speed without
            // waiting for a change event.
            OnGameSpeedChange(mHudModel.CurrentGameSpeed, mHudModel.IsGameSpeedLocked());
        }

        public override void Dispose()
        {
            Responder.Instance.OptionsModel.OptionsChanged -= OnOptionsChanged;
            // Removing a newly created delegate works because delegate equality compares target
            // and method, so this matches the instance added in Init.
            Responder.Instance.GameSpeedChanged -= new GameSpeedChangedCallback(OnGameSpeedChange);
            mHudModel.MinuteChanged -= OnMinuteChanged;
            base.Dispose();
        }

        private void OnOptionsChanged()
        {
            // Refreshes the same two strings as OnMinuteChanged, so an options change shows up
            // without waiting for the next minute.
            mClockDisplay.Caption = mHudModel.TimeString;
            mClockDisplay.TooltipText = mHudModel.TimeTooltipString;
        }

        private void OnMinuteChanged()
        {
            mClockDisplay.Caption = mHudModel.TimeString;
            mClockDisplay.TooltipText = mHudModel.TimeTooltipString;
        }

        /// <summary>
        /// Example: a change to Double with locked true clears every highlight, selects only the
        /// Double button, and disables all five buttons; with locked false all five are enabled
        /// again.
        /// </summary>
        private void OnGameSpeedChange(GameSpeed newSpeed, bool locked)
        {
            // unselect all speed controls
            foreach (Button but in mSpeedButtons)
                if (but != null)
                    but.Selected = false;
            // select current speed control
            mSpeedButtons[(int)newSpeed].Selected = true;
            foreach (Button but in mSpeedButtons)
                if (but != null)
                    but.Enabled = !locked;
        }

        /// <summary>
        /// Click handlers only set the model's speed; the highlight moves when OnGameSpeedChange
        /// runs.
        /// </summary>
        private void OnPauseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mHudModel.CurrentGameSpeed = GameSpeed.Paused;
        }

        private void OnSpeed1Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mHudModel.CurrentGameSpeed = GameSpeed.Normal;
        }

        private void OnSpeed2Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mHudModel.CurrentGameSpeed = GameSpeed.Double;
        }

        private void OnSpeed3Click(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mHudModel.CurrentGameSpeed = GameSpeed.Triple;
        }

        private void OnSkipClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mHudModel.CurrentGameSpeed = GameSpeed.Skip;
        }
    }
}
