/*
 * Drives a ten-bubble meter. Init gathers the bubble windows from the loaded layout, and
 * Initialize sets a step size from the maximum value. FillValue turns a value into a count of lit
 * bubbles by toggling each bubble's enabled and disabled icons. Highlight methods show good or bad
 * overlays on single bubbles or on a skill range. Once cheat windows are enabled, a left click on
 * a bubble sets the fill and raises CheatMeterFill.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class BubbleMeter : Window
	{
		private enum ControlIDs : uint
		{
			FirstBubble = 721153u,
			LastBubble = 721162u,
			CheatWin = 1u,
			EnabledIconWin = 2u,
			DisabledIconWin = 3u,
			HighlightBubbleBad = 4u,
			HighlightBubbleGood = 5u,
		}
		public delegate void CheatBubbleMeterFillHandler(object cheatInfo, int value);
		private static readonly int kMaxBubbles = 10;
		private List<Window> mBubbles;
		private int mMinValue;
		private int mMaxValue = 10;
		private int mStepValue = 1;
		private int mCurrentValue;
		private object mCheatObject;
		public int FillValue
		{
			get
			{
				return this.mCurrentValue;
			}
			set
			{
				// Stores a bubble count, not the raw value: with step 2, setting 7 stores 3, so
				// the getter returns 3 and bubbles 0 to 2 show the enabled icon.
				this.mCurrentValue = value / this.mStepValue;
				if (this.mBubbles == null || this.mBubbles.Count == 0)
				{
					this.Init();
				}
				for (int i = 0; i < this.mBubbles.Count; i++)
				{
					Window window = this.mBubbles[i].GetChildByID(2u, false) as Window;
					window.Visible = (i < this.mCurrentValue);
					window = (this.mBubbles[i].GetChildByID(3u, false) as Window);
					window.Visible = (i >= this.mCurrentValue);
				}
			}
		}
		public event BubbleMeter.CheatBubbleMeterFillHandler CheatMeterFill;
		public BubbleMeter(uint winHandle) : base(winHandle)
		{
		}
		public override void PreInit()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("BubbleMeter", 0u);
			UIManager.LoadLayoutAndAddToWindow(layoutKey, this);
		}
		public override void Init()
		{
			this.mBubbles = new List<Window>();
			// Walks the ten consecutive IDs from FirstBubble to LastBubble, so mBubbles index i
			// holds the bubble with ID FirstBubble + i.
			for (BubbleMeter.ControlIDs controlIDs = BubbleMeter.ControlIDs.FirstBubble; controlIDs <= BubbleMeter.ControlIDs.LastBubble; controlIDs += 1u)
			{
				Window item = this.GetChildByID((uint)controlIDs, true) as Window;
				this.mBubbles.Add(item);
			}
		}
		public override void Dispose()
		{
			this.mBubbles.Clear();
			base.Dispose();
		}
		public void Initialize(int minValue, int maxValue, int startValue)
		{
			this.mMinValue = minValue;
			this.mMaxValue = maxValue;
			// Integer division, raised to at least 1: maxValue 10 gives one unit per bubble, and
			// maxValue 5 gives 0, which becomes 1.
			this.mStepValue = maxValue / BubbleMeter.kMaxBubbles;
			if (this.mStepValue < 1)
			{
				this.mStepValue = 1;
			}
			this.FillValue = startValue;
			this.ClearAllHighlights();
		}
		public void SetupCareerHighlighting(int currentSkill, float negSkill, float neutralSkill, float positiveSkill)
		{
			for (int i = 0; i < BubbleMeter.kMaxBubbles; i++)
			{
				// Bubble i stands for (i + 1) steps, so with step 1, neutral 3 and positive 6,
				// bubbles 2 to 5 get the good highlight.
				int stepValue = (i + 1) * this.mStepValue;
				bool visible = (float)stepValue >= neutralSkill && (float)stepValue <= positiveSkill;
				Window window = this.mBubbles[i].GetChildByID(5u, false) as Window;
				window.Visible = visible;
			}
		}
		public void SetHighlight(int amount, bool bShouldHighlight, bool bIsGood)
		{
			// Maps a value to a bubble index with the same step, so 4 with step 2 is bubble 2.
			int index = amount / this.mStepValue;
			uint id = bIsGood ? 5u : 4u;
			Window window = this.mBubbles[index].GetChildByID(id, false) as Window;
			window.Visible = bShouldHighlight;
		}
		public void ClearAllHighlights()
		{
			for (int i = 0; i < BubbleMeter.kMaxBubbles; i++)
			{
				Window window = this.mBubbles[i].GetChildByID(4u, false) as Window;
				window.Visible = false;
				window = (this.mBubbles[i].GetChildByID(5u, false) as Window);
				window.Visible = false;
			}
		}
		public void EnableCheatWindow(object cheatObject)
		{
			this.mCheatObject = cheatObject;
			for (int i = 0; i < BubbleMeter.kMaxBubbles; i++)
			{
				Window window = this.mBubbles[i].GetChildByID(1u, false) as Window;
				window.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.CheatClickMouseDown);
			}
		}
		private void CheatClickMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				// The sender's parent is the clicked bubble, so its offset from FirstBubble times
				// the step is the new fill: the third bubble with step 1 gives 2, which lights the
				// first two bubbles.
				int fillValue = (int)((ulong)(sender.Parent.ID - 721153u) * (ulong)((long)this.mStepValue));
				this.FillValue = fillValue;
				if (this.CheatMeterFill != null)
				{
					this.CheatMeterFill(this.mCheatObject, fillValue);
				}
			}
		}
	}
}
