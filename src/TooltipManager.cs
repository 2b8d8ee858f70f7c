/*
 * Runs as a simulator task that polls the cursor every tick, finds the window under it, and walks
 * up the parent chain to the first ITooltippable that reports a nonzero tooltip id. It then shows,
 * times out or hides that tooltip. Across ticks it keeps the current window and tooltip ids, the
 * active tooltip, a timed-out flag and two stopwatches: one measures dwell on the current target,
 * the other the time since the last hide. A hidden tooltip is handed to a DisposeTooltipTask. A
 * static per-window timing table is kept alongside but is not read by Simulate.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using System;
    using System.Collections.Generic;

    public class TooltipManager : Task
    {
        private const bool TOOLTIPS_ENABLED = true;
        [Tunable, TunableComment("Default Transition Time.")]
        public static float TOOLTIP_DEFAULT_TRANSITION_TIME = 1.5f;
        /// <summary>
        /// Set when a tooltip is hidden by timeout, so it is not recreated. It is cleared only when
        /// the cursor moves to a different window or tooltip id.
        /// </summary>
        private bool mbTimedOut;
        private StopWatch mStopWatch;
        private StopWatch mTransitionStopWatch;
        private ITooltippable mCurrActiveTooltippable;
        private ulong mCurrTooltippableID;
        private Tooltip mCurrentTooltip;
        private uint mCurrWindowID;
        /// <summary>
        /// Added to the cursor position before placement: 15 units along x and -15 along y.
        /// </summary>
        internal static Vector2 TOOLTIP_OFFSET = new Vector2(15f, -15f);
        [Tunable, TunableComment("Default time before tooltip show up.")]
        public static float TOOLTIP_DEFAULT_START_TIME = 1.5f;
        [TunableComment("Default timeout time, when tooltip will go away."), Tunable]
        public static float TOOLTIP_DEFAULT_TIMEOUT_TIME = 15f;
        /// <summary>
        /// Each list holds the start, timeout and transition times, in that order, as seeded by
        /// CreateWindowCustomTimingValue.
        /// </summary>
        private static Dictionary<uint, List<float>> WindowToolTipTimings = new Dictionary<uint, List<float>>();

        /// <summary>
        /// Returns the stored entry if the key exists and the list is long enough. Otherwise it
        /// falls back to the default for that index: 0 gives the start time, 1 the timeout, and any
        /// other index the transition time. For example, an unregistered key with index 1 returns
        /// TOOLTIP_DEFAULT_TIMEOUT_TIME (15).
        /// </summary>
        public static float GetWindowCustomTimingValue(uint key, int index)
        {
            if (WindowToolTipTimings.ContainsKey(key) && (WindowToolTipTimings[key].Count > index))
            {
                return WindowToolTipTimings[key][index];
            }
            if (index == 0)
            {
                return TOOLTIP_DEFAULT_START_TIME;
            }
            if (index == 1)
            {
                return TOOLTIP_DEFAULT_TIMEOUT_TIME;
            }
            return TOOLTIP_DEFAULT_TRANSITION_TIME;
        }

        /// <summary>
        /// Registers the key with default values first, then writes only when the index is below
        /// the list count (3). So a call with index 5 leaves the key registered with defaults and
        /// ignores the value.
        /// </summary>
        public static void SetWindowCustomTimingValue(uint key, int index, float value)
        {
            if (!WindowToolTipTimings.ContainsKey(key))
            {
                CreateWindowCustomTimingValue(key);
            }
            if (WindowToolTipTimings.ContainsKey(key) && (index < WindowToolTipTimings[key].Count))
            {
                WindowToolTipTimings[key][index] = value;
            }
        }

        /// <summary>
        /// Does nothing if the key exists. The defaults are copied at creation time, so later
        /// changes to the tunables do not reach existing entries.
        /// </summary>
        public static void CreateWindowCustomTimingValue(uint key)
        {
            if (!WindowToolTipTimings.ContainsKey(key))
            {
                List<float> timings = new List<float>(3)
                {
                    TOOLTIP_DEFAULT_START_TIME,
                    TOOLTIP_DEFAULT_TIMEOUT_TIME,
                    TOOLTIP_DEFAULT_TRANSITION_TIME
                };
                WindowToolTipTimings.Add(key, timings);
            }
        }

        public static void ClearWindowCustomTimingValue(uint key)
        {
            if (WindowToolTipTimings.ContainsKey(key))
            {
                WindowToolTipTimings.Remove(key);
            }
        }

        public static bool HasWindowCustomTimingValue(uint key)
        {
            return WindowToolTipTimings.ContainsKey(key);
        }

        /// <summary>
        /// Only the transition stopwatch is started here. The dwell stopwatch is first restarted in
        /// Simulate once the cursor lands on a window.
        /// </summary>
        public TooltipManager()
        {
            this.mStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
            this.mTransitionStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
            this.mTransitionStopWatch.Start();
        }

        /// <summary>
        /// Aims to put the tooltip's bottom-left corner at the cursor plus the offset, then
        /// compares its screen rectangle with the top UI window's screen rectangle. If the right
        /// edge overflows, the tooltip shifts left by the overflow: a right edge of 1100 against a
        /// screen edge of 1024 moves it left by 76. If the top edge is above the screen, it is
        /// clamped to the screen top. The left and bottom edges are not adjusted. Returns
        /// Vector2.Invalid when there is no tooltip or no tooltip window.
        /// </summary>
        private Vector2 CalculateTooltipPosition(Vector2 cursorPosition)
        {
            if (this.mCurrentTooltip == null)
            {
                return Vector2.Invalid;
            }
            if (this.mCurrentTooltip.TooltipWindow == null)
            {
                return Vector2.Invalid;
            }
            // Subtracting the height raises the tooltip so it sits above the offset point, in the
            // tooltip parent's coordinates.
            Vector2 offset = this.mCurrentTooltip.TooltipWindow.Parent.ScreenToWindow(cursorPosition + TOOLTIP_OFFSET) - new Vector2(0f, this.mCurrentTooltip.TooltipWindow.Area.Height);
            Vector2 topLeft = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.TopLeft);
            Vector2 bottomRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
            Rect screenRect = new Rect(topLeft, bottomRight);
            Vector2 tooltipTopLeft = this.mCurrentTooltip.TooltipWindow.Parent.WindowToScreen(offset);
            Vector2 tooltipBottomRight = this.mCurrentTooltip.TooltipWindow.Parent.WindowToScreen(offset + new Vector2((float) this.mCurrentTooltip.TooltipWindow.Area.Width, (float) this.mCurrentTooltip.TooltipWindow.Area.Height));
            Rect tooltipRect = new Rect(tooltipTopLeft, tooltipBottomRight);
            Vector2 position = tooltipRect.TopLeft;
            if (tooltipRect.BottomRight.x > screenRect.BottomRight.x)
            {
                position.x = tooltipRect.TopLeft.x - (tooltipRect.BottomRight.x - screenRect.BottomRight.x);
            }
            if (tooltipRect.TopLeft.y < screenRect.TopLeft.y)
            {
                position.y = screenRect.TopLeft.y;
            }
            return position;
        }

        /// <summary>
        /// Loops forever, yielding each tick with Sleep(0). The loop ends only when a
        /// ResetException is caught.
        /// </summary>
        public override void Simulate()
        {
            try
            {
                Vector2 cursorPosition;
                while (true)
                {
                    cursorPosition = UIManager.GetCursorPosition();
                    WindowBase windowFromPoint = UIManager.GetWindowFromPoint(cursorPosition);
                    // With no window under the cursor, the state is left as it is, so a visible
                    // tooltip stays up.
                    if (windowFromPoint == null)
                    {
                        Simulator.Sleep(0);
                    }
                    else
                    {
                        ulong tooltippableID;
                        // If no tooltippable answers, the id keeps the hit window's instance id. A
                        // tooltippable that returns 0 leaves it at 0.
                        ulong instanceID = tooltippableID = windowFromPoint.InstanceID;
                        ITooltippable currActiveTooltippable = null;
                        Vector2 localPosition = new Vector2(0f, 0f);
                        float startTime = TOOLTIP_DEFAULT_START_TIME;
                        float timeoutTime = TOOLTIP_DEFAULT_TIMEOUT_TIME;
                        float transitionTime = TOOLTIP_DEFAULT_TRANSITION_TIME;
                        WindowBase parent = windowFromPoint;
                        // Walks from the hit window toward the root. The local position is
                        // measured in the parent's coordinates, or in the window's own if it is
                        // the root. The first nonzero answer breaks out with parent pointing at
                        // the answering window.
                        while (parent != null)
                        {
                            WindowBase parentWindow = parent.Parent;
                            currActiveTooltippable = parent as ITooltippable;
                            if (currActiveTooltippable != null)
                            {
                                localPosition = (parentWindow != null) ? parentWindow.ScreenToWindow(cursorPosition) : parent.ScreenToWindow(cursorPosition);
                                tooltippableID = currActiveTooltippable.ShouldShowTooltip(localPosition, windowFromPoint);
                                if (tooltippableID != 0)
                                {
                                    // The tooltippable may fill in custom times through the ref
                                    // arguments. Returning true discards them in favour of the
                                    // defaults. A transition time of zero or less is always
                                    // replaced by the default.
                                    if (currActiveTooltippable.UseDefaultTiming(ref startTime, ref timeoutTime, ref transitionTime))
                                    {
                                        startTime = TOOLTIP_DEFAULT_START_TIME;
                                        timeoutTime = TOOLTIP_DEFAULT_TIMEOUT_TIME;
                                        transitionTime = TOOLTIP_DEFAULT_TRANSITION_TIME;
                                    }
                                    if (transitionTime <= 0f)
                                    {
                                        transitionTime = TOOLTIP_DEFAULT_TRANSITION_TIME;
                                    }
                                    break;
                                }
                            }
                            parent = parentWindow;
                        }
                        if ((currActiveTooltippable != null) && (tooltippableID != 0))
                        {
                            // Same window and tooltip id as the previous tick: this branch handles
                            // waiting, showing and timing out, and skips the reset further down.
                            if ((parent.InstanceID == this.mCurrWindowID) && (tooltippableID == this.mCurrTooltippableID))
                            {
                                if (!this.mbTimedOut)
                                {
                                    // Shows the tooltip once the dwell time reaches startTime, or
                                    // immediately if less than transitionTime has passed since the
                                    // last hide. For example, with both set to 1.5, moving to a
                                    // new target 0.5 seconds after a hide shows it at once.
                                    if ((this.mStopWatch.GetElapsedTimeFloat() >= startTime) || (this.mTransitionStopWatch.GetElapsedTimeFloat() < transitionTime))
                                    {
                                        if (this.mCurrentTooltip == null)
                                        {
                                            Vector2 originalPosition = cursorPosition;
                                            // CreateTooltip may move cursorPosition through ref.
                                            // The computed placement is used only when the
                                            // position comes back unchanged.
                                            this.mCurrentTooltip = currActiveTooltippable.CreateTooltip(localPosition, windowFromPoint, ref cursorPosition);
                                            if (originalPosition == cursorPosition)
                                            {
                                                cursorPosition = this.CalculateTooltipPosition(cursorPosition);
                                            }
                                            this.mCurrActiveTooltippable = currActiveTooltippable;
                                            this.ShowTooltip(cursorPosition);
                                        }
                                        else if ((timeoutTime != -1f) && (this.mStopWatch.GetElapsedTimeFloat() >= timeoutTime))
                                        {
                                            // A timeoutTime of -1 disables the timeout. Because
                                            // ShowTooltip restarts the dwell stopwatch, the
                                            // timeout counts from when the tooltip was shown.
                                            this.HideTooltip(this.mCurrActiveTooltippable);
                                            this.mCurrActiveTooltippable = null;
                                            this.mbTimedOut = true;
                                        }
                                    }
                                }
                                Simulator.Sleep(0);
                                continue;
                            }
                            // The target changed, so a new tooltip may appear again.
                            this.mbTimedOut = false;
                        }
                        if (this.mCurrentTooltip != null)
                        {
                            this.HideTooltip(this.mCurrActiveTooltippable);
                            this.mCurrActiveTooltippable = null;
                        }
                        // Parent is non-null here only when the walk found an answering
                        // tooltippable. Otherwise both fields take the hit window's id, truncated
                        // to 32 bits for the window field.
                        if (parent != null)
                        {
                            this.mCurrWindowID = parent.InstanceID;
                            this.mCurrTooltippableID = tooltippableID;
                        }
                        else
                        {
                            this.mCurrTooltippableID = instanceID;
                            this.mCurrWindowID = (uint)instanceID;
                        }
                        // Starts the dwell time for the new target.
                        this.mStopWatch.Restart();
                        Simulator.Sleep(0);
                    }
                }
            }
            catch (ResetException)
            {
            }
        }

        /// <summary>
        /// If the tooltip has no window, nothing changes and mCurrentTooltip stays set. Otherwise
        /// the tooltip is hidden, its owner is notified, disposal is queued and the transition
        /// stopwatch restarts.
        /// </summary>
        private void HideTooltip(ITooltippable tooltippable)
        {
            if (this.mCurrentTooltip != null)
            {
                if (this.mCurrentTooltip.TooltipWindow != null)
                {
                    this.mCurrentTooltip.TooltipWindow.Visible = false;
                    // Keeps the RGB bits and zeroes the alpha byte. DisposeTooltipTask waits for
                    // exactly this zero alpha.
                    this.mCurrentTooltip.TooltipWindow.ShadeColor = new Color(this.mCurrentTooltip.TooltipWindow.ShadeColor.ARGB & 0xffffff);
                    tooltippable.NotifyTooltipHidden();
                    Simulator.AddObject(new DisposeTooltipTask(this.mCurrentTooltip));
                    this.mCurrentTooltip = null;
                    this.mTransitionStopWatch.Restart();
                }
            }
        }

        /// <summary>
        /// Converts the screen position into the tooltip parent's coordinates and restarts the
        /// dwell stopwatch, so the timeout measures display time.
        /// </summary>
        private void ShowTooltip(Vector2 position)
        {
            if ((this.mCurrentTooltip != null) && (this.mCurrentTooltip.TooltipWindow != null))
            {
                this.mCurrentTooltip.TooltipWindow.Position = this.mCurrentTooltip.TooltipWindow.Parent.ScreenToWindow(position);
                this.mCurrentTooltip.TooltipWindow.Visible = true;
                this.mStopWatch.Restart();
            }
        }

        /// <summary>
        /// Holds a hidden tooltip until its shade alpha reads 0, then disposes it and destroys its
        /// own simulator object. Dispose performs the same cleanup.
        /// </summary>
        private class DisposeTooltipTask : Task
        {
            private Tooltip mTooltip;

            internal DisposeTooltipTask(Tooltip tooltip)
            {
                this.mTooltip = tooltip;
            }

            public override void Dispose()
            {
                this.mTooltip.Dispose();
                Simulator.DestroyObject(base.ObjectId);
                base.Dispose();
            }

            public override void Simulate()
            {
                if (this.mTooltip.TooltipWindow.ShadeColor.Alpha == 0)
                {
                    this.mTooltip.Dispose();
                    Simulator.DestroyObject(base.ObjectId);
                }
            }
        }
    }
}
