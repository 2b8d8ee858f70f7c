/*
 * Manages the TabControl children of a window: the selected tab shows its panel while the others'
 * panels stay hidden, and the visible tab buttons are laid out in a row or a column. Layout is
 * deferred: ArrangeTabs sets mDirtyFlag and hooks Tick, and on the next tick Flush places every
 * visible tab, unhooks itself and reselects the current tab. Init must run before tabs are added,
 * because it counts the children and builds the mTabs list that AddTab appends to.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Sims3.SimIFace;

namespace Sims3.UI
{
	internal class TabContainer : Window
	{
		public event TabContainer.TabSelectHandler TabSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.mTabSelectHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.mTabSelectHandler -= value;
			}
		}

		/// <summary>
		/// Each layout setter only queues a relayout; positions change on the next tick.
		/// </summary>
		[DesignerEditable(2641954117U)]
		public bool LeftToRight
		{
			get
			{
				return this.mLeftToRight;
			}
			set
			{
				this.mLeftToRight = value;
				this.ArrangeTabs();
			}
		}

		[DesignerEditable(2641954118U)]
		public bool Vertical
		{
			get
			{
				return this.mVertical;
			}
			set
			{
				this.mVertical = value;
				this.ArrangeTabs();
			}
		}

		[DesignerEditable(2641954119U)]
		public bool Centered
		{
			get
			{
				return this.mCentered;
			}
			set
			{
				this.mCentered = value;
				this.ArrangeTabs();
			}
		}

		/// <summary>
		/// Selecting the tab that is already selected does nothing, and passing null deselects the
		/// current tab. The handler is skipped while a layout is pending, but Flush reselects the
		/// tab afterward, so the handler then fires with oldTab null.
		/// </summary>
		public void SelectTab(TabControl tab)
		{
			TabControl oldTab = this.mSelectedTab;
			if (this.mSelectedTab != tab)
			{
				if (this.mSelectedTab != null)
				{
					Window panel = this.mSelectedTab.Panel;
					if (panel != null)
					{
						panel.Visible = false;
					}
					this.mSelectedTab.Selected = false;
				}
				this.mSelectedTab = tab;
				if (this.mSelectedTab != null)
				{
					Window panel2 = this.mSelectedTab.Panel;
					if (panel2 != null)
					{
						panel2.Visible = true;
					}
					this.mSelectedTab.Selected = true;
					// Bringing the selected tab to the front keeps it drawn above neighbors that
					// overlap it when space is short.
					this.mSelectedTab.MoveToFront();
				}
				if (this.mTabSelectHandler != null && !this.mDirtyFlag)
				{
					this.mTabSelectHandler(oldTab, tab);
				}
			}
		}

		/// <summary>
		/// Follows the order of mTabs. If no tab is visible, only the field is cleared; the old
		/// tab's Selected flag and panel are left as they were.
		/// </summary>
		public void SelectFirstVisibleTab()
		{
			foreach (TabControl tabControl in this.mTabs)
			{
				if (tabControl != null && tabControl.Visible)
				{
					this.SelectTab(tabControl);
					return;
				}
			}
			this.mSelectedTab = null;
		}

		/// <summary>
		/// Only visible tabs are cleared, panels are not touched and no handler fires.
		/// </summary>
		public void DeselectAllTabs()
		{
			foreach (TabControl tabControl in this.mTabs)
			{
				if (tabControl != null && tabControl.Visible)
				{
					tabControl.Selected = false;
				}
			}
			this.mSelectedTab = null;
		}

		/// <summary>
		/// Destroying a child shifts the later children down one index, so the index advances only
		/// past non-tab children while mWindowMax shrinks. For example, children [tab, label, tab]
		/// with mWindowMax 2 lose index 0, step to the second tab now at index 1, remove it and
		/// stop with mWindowMax 0.
		/// </summary>
		public void RemoveAllTabs()
		{
			this.mTabs = null;
			int childIndex = 0;
			while (childIndex <= this.mWindowMax)
			{
				TabControl tabControl = this.GetChildByIndex((uint)childIndex) as TabControl;
				if (tabControl != null)
				{
					this.mWindowMax--;
					this.DestroyChild(tabControl);
				}
				else
				{
					childIndex++;
				}
			}
			this.mSelectedTab = null;
			this.mTabCount = 0;
			this.mTabs = new List<TabControl>();
		}

		/// <summary>
		/// If the hidden tab was selected, its panel closes and the first visible tab is picked.
		/// That pick happens while the layout is pending, so TabSelect fires only later from Flush,
		/// with oldTab null.
		/// </summary>
		public void HideTabByID(uint id)
		{
			TabControl tabControl = this.GetChildByID(id, false) as TabControl;
			if (tabControl != null && tabControl.Visible)
			{
				if (this.mSelectedTab == tabControl)
				{
					Window panel = this.mSelectedTab.Panel;
					if (panel != null)
					{
						panel.Visible = false;
					}
					this.mSelectedTab.Selected = false;
					this.mSelectedTab = null;
				}
				tabControl.Visible = false;
				this.mTabCount--;
				this.ArrangeTabs();
				if (this.mSelectedTab == null)
				{
					this.SelectFirstVisibleTab();
				}
			}
		}

		public void ShowTabByID(uint id)
		{
			TabControl tabControl = this.GetChildByID(id, false) as TabControl;
			if (tabControl != null && !tabControl.Visible)
			{
				tabControl.Visible = true;
				this.mTabCount++;
				this.ArrangeTabs();
			}
		}

		/// <summary>
		/// A new tab goes behind its siblings, and mWindowMax grows so the index-based scans reach
		/// it. When nothing is selected, the added tab becomes selected.
		/// </summary>
		public void AddTab(TabControl tab)
		{
			this.AddChild(tab);
			tab.MoveToBack();
			this.mTabs.Add(tab);
			this.mWindowMax++;
			this.mTabCount++;
			tab.Container = this;
			tab.PostInit();
			this.ArrangeTabs();
			if (this.mSelectedTab == null)
			{
				this.SelectTab(tab);
			}
		}

		public void DisableTabs()
		{
			foreach (TabControl tabControl in this.mTabs)
			{
				if (tabControl != null && tabControl.Button != null)
				{
					tabControl.Button.Enabled = false;
				}
			}
		}

		public void EnableTabs()
		{
			foreach (TabControl tabControl in this.mTabs)
			{
				if (tabControl != null && tabControl.Button != null)
				{
					tabControl.Button.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Running count of visible tabs, set by CountTabs and adjusted by AddTab, HideTabByID and
		/// ShowTabByID.
		/// </summary>
		public int Count
		{
			get
			{
				return this.mTabCount;
			}
		}

		public List<TabControl> TabList
		{
			get
			{
				return this.mTabs;
			}
		}

		public TabContainer(uint winHandle) : base(winHandle)
		{
		}

		public override void PreInit()
		{
		}

		/// <summary>
		/// Order matters: CountTabs sets mWindowMax and a default mSelectedTab, and SetupChildOrder
		/// needs that mWindowMax to fill mTabs. The reselect at the end of the queued layout then
		/// shows the default tab's panel.
		/// </summary>
		public override void Init()
		{
			this.CountTabs(false);
			base.AreaChange += this.OnAreaChange;
			this.SetupChildOrder();
			this.ArrangeTabs();
			this.mOldArea = base.Area;
		}

        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            // Relayout happens only when the area really changed.
            if (this.mOldArea != eventArgs.NewArea)
            {
                this.ArrangeTabs();
            }

            this.mOldArea = eventArgs.NewArea;
        }

		/// <summary>
		/// Sums button heights for a vertical strip and widths otherwise, over the visible
		/// TabControl children up to mWindowMax.
		/// </summary>
		private float ComputeTotalTabSize()
		{
			float totalSize = 0f;
			for (int i = 0; i <= this.mWindowMax; i++)
			{
				TabControl tabControl = this.GetChildByIndex((uint)i) as TabControl;
				if (tabControl != null && tabControl.Visible)
				{
					if (this.Vertical)
					{
						totalSize += tabControl.ButtonArea.Height;
					}
					else
					{
						totalSize += tabControl.ButtonArea.Width;
					}
				}
			}
			return totalSize;
		}

		/// <summary>
		/// Several calls before the next tick queue a single layout pass.
		/// </summary>
		private void ArrangeTabs()
		{
			if (!this.mDirtyFlag)
			{
				this.mDirtyFlag = true;
				base.Tick += this.OnTick;
			}
		}

		private void SetupChildOrder()
		{
			this.mTabs = new List<TabControl>();
			for (int i = 0; i <= this.mWindowMax; i++)
			{
				TabControl tabControl = this.GetChildByIndex((uint)i) as TabControl;
				if (tabControl != null)
				{
					this.mTabs.Add(tabControl);
				}
			}
		}

		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (UIManager.IsRunningDesigner)
			{
				// In the designer, children are recounted and reinitialized before each layout.
				this.CountTabs(true);
			}
			this.Flush();
		}

		public void Flush()
		{
			float totalTabSize = this.ComputeTotalTabSize();
			float overlap = 0f;
			float available;
			if (this.Vertical)
			{
				available = base.Area.Height;
			}
			else
			{
				available = base.Area.Width;
			}
			// Excess length is shared among the gaps between tabs. Three 100-wide tabs in a
			// 250-wide container give overlap (300 - 250) / 2 = 25, so each tab starts 75 after
			// the previous one and the last ends at 250.
			if (totalTabSize > available)
			{
				overlap = (totalTabSize - available) / (float)(this.mTabCount - 1);
			}
			float centerOffset = 0f;
			// Centering applies only when the tabs fit: 200 of tabs in 250 of space gives an
			// offset of 25.
			if (this.Centered && overlap == 0f)
			{
				centerOffset = (available - totalTabSize) / 2f;
			}
			// When mLeftToRight is false, rows start at the right edge and columns run top-down.
			// When it is true, rows start at the left and columns run from the bottom upward.
			if (!this.mLeftToRight)
			{
				float right = base.Area.Width;
				float top = 0f;
				foreach (TabControl tabControl in this.mTabs)
				{
					if (tabControl != null && tabControl.Visible)
					{
						if (this.Vertical)
						{
							Vector2 topLeft = new Vector2(tabControl.ButtonArea.TopLeft.x, top + centerOffset);
							Vector2 bottomRight = topLeft + tabControl.ButtonArea.BottomRight;
							top += tabControl.ButtonArea.Height - overlap;
							tabControl.Area = new Rect(topLeft, bottomRight);
						}
						else
						{
							// The width is subtracted before placing, so the first listed tab ends
							// at the right edge.
							right -= tabControl.ButtonArea.Width - overlap;
							Vector2 topLeft = new Vector2(right - centerOffset, tabControl.ButtonArea.TopLeft.y);
							Vector2 bottomRight = topLeft + tabControl.ButtonArea.BottomRight;
							tabControl.Area = new Rect(topLeft, bottomRight);
						}
					}
				}
			}
			else
			{
				float left = 0f;
				float bottom = base.Area.Height;
				foreach (TabControl tabControl2 in this.mTabs)
				{
					if (tabControl2 != null && tabControl2.Visible)
					{
						if (this.Vertical)
						{
							bottom -= tabControl2.ButtonArea.Height - overlap;
							Vector2 topLeft = new Vector2(tabControl2.ButtonArea.TopLeft.x, bottom - centerOffset);
							Vector2 bottomRight = topLeft + tabControl2.ButtonArea.BottomRight;
							tabControl2.Area = new Rect(topLeft, bottomRight);
						}
						else
						{
							Vector2 topLeft = new Vector2(left + centerOffset, tabControl2.ButtonArea.TopLeft.y);
							Vector2 bottomRight = topLeft + tabControl2.ButtonArea.BottomRight;
							left += tabControl2.ButtonArea.Width - overlap;
							tabControl2.Area = new Rect(topLeft, bottomRight);
						}
					}
				}
			}
			// Unhooking Tick and clearing the flag before the reselect lets the TabSelect handler
			// fire.
			base.Tick -= this.OnTick;
			this.mDirtyFlag = false;
			if (this.mSelectedTab != null)
			{
				// Clearing mSelectedTab first makes SelectTab treat the same tab as new, so its
				// panel, flag and front position are reapplied after the move.
				TabControl tabControl3 = this.mSelectedTab;
				this.mSelectedTab = null;
				this.SelectTab(tabControl3);
			}
		}

		/// <summary>
		/// Scans children until GetChildByIndex returns null, leaving mWindowMax at the last index
		/// found. Each visible tab is bound to this container with its panel hidden, and the first
		/// one becomes the default selection. Every other child, hidden tabs included, is set
		/// invisible.
		/// </summary>
		private void CountTabs(bool reinit)
		{
			this.mTabCount = 0;
			int childIndex = 0;
			for (;;)
			{
				WindowBase childByIndex = this.GetChildByIndex((uint)childIndex);
				if (childByIndex == null)
				{
					break;
				}
				this.mWindowMax = childIndex;
				TabControl tabControl = childByIndex as TabControl;
				if (tabControl != null && tabControl.Visible)
				{
					if (reinit)
					{
						tabControl.Reinit();
					}
					tabControl.Container = this;
					tabControl.PostInit();
					if (this.mSelectedTab == null)
					{
						this.mSelectedTab = tabControl;
					}
					if (tabControl.Panel != null)
					{
						tabControl.Panel.Visible = false;
					}
					this.mTabCount++;
				}
				else
				{
					childByIndex.Visible = false;
				}
				childIndex++;
			}
		}

		private bool mLeftToRight;

		private bool mVertical;

		private TabControl mSelectedTab;

		private int mWindowMax;

		private int mTabCount;

		/// <summary>
		/// True while a layout pass is queued on Tick.
		/// </summary>
		private bool mDirtyFlag;

		private Rect mOldArea;

		private bool mCentered;

		private List<TabControl> mTabs;

		private TabContainer.TabSelectHandler mTabSelectHandler;

		public delegate void TabSelectHandler(TabControl oldTab, TabControl newTab);
	}
}
