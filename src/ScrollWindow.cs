/*
 * Hosts content in a window that scrolls on one axis, vertical by default or horizontal when
 * Horizontal is set. PreInit loads the scroll layout into the window and listens for area changes.
 * Init finds the standard, mini and override scrollbars, swaps in the mini or override set when
 * those flags are on, and places the active bar. Whenever the area or a layout flag changes,
 * UpdateScrollBars moves the active bar to the matching edge and sets scrollbar visibility for
 * both axes.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    internal class ScrollWindow : Window
    {
        public delegate void ScrollHandler(Window sender, int scrollValue);

        private enum ControlID : uint
        {
            VerticalScrollBar = 0x8EF24283u,
            HorizontalScrollBar = 0x8EF24284u,
            VScrollbarMini = 0x05820682u,
            HScrollbarMini = 0x05820683u,
            OverrideScrollbarV = 0x06000002u,
            OverrideScrollbarH = 0x06000003u
        }

        private const float kDefaultWidth = 100f;
        private const float kScrollWidth = 15f;

        private bool mHorizontal;

        private bool mScrollBarVisibleAlways;

        private bool mUseMiniScrollbars;

        private bool mbOverrideScrollbars;

        private Scrollbar mVerticalScrollBar;

        private Scrollbar mHorizontalScrollBar;

        private Scrollbar mVerticalScrollBarMini;

        private Scrollbar mHorizontalScrollBarMini;

        private Scrollbar mVerticalScrollBarOverride;

        private Scrollbar mHorizontalScrollBarOverride;

        /// <summary>
        /// Only one axis scrolls: true gives a horizontal bar along the bottom and no vertical bar,
        /// false the reverse. Changing the value lays the bars out again at once.
        /// </summary>
        [DesignerEditable(1095208245u)]
        public bool Horizontal
        {
            get
            {
                return mHorizontal;
            }
            set
            {
                mHorizontal = value;
                UpdateScrollBars(Area);
            }
        }

        /// <summary>
        /// Chooses between always showing the active bar and showing it only as needed.
        /// </summary>
        [DesignerEditable(267877466u)]
        public bool ScrollBarVisibleAlways
        {
            get
            {
                return mScrollBarVisibleAlways;
            }
            set
            {
                mScrollBarVisibleAlways = value;
                UpdateScrollBars(Area);
            }
        }

        /// <summary>
        /// Setting this before Init does nothing yet because the bars have not been found; Init
        /// repeats the swap when the flag is on.
        /// </summary>
        [DesignerEditable(92408084u)]
        public bool UseMiniScrollbars
        {
            get
            {
                return mUseMiniScrollbars;
            }
            set
            {
                mUseMiniScrollbars = value;
                if (mUseMiniScrollbars)
                {
                    InitMiniScrollbars();
                }
            }
        }
        [DesignerEditable(92408085u)]
        public bool OverrideScrollbars
        {
            get
            {
                return mbOverrideScrollbars;
            }
            set
            {
                mbOverrideScrollbars = value;
                if (mbOverrideScrollbars)
                {
                    InitOverrideScrollbars();
                }
            }
        }

        public Scrollbar VerticalScrollBar
        {
            get
            {
                return mVerticalScrollBar;
            }
        }

        public Scrollbar HorizontalScrollBar
        {
            get
            {
                return mHorizontalScrollBar;
            }
        }

        public void Update()
        {
            UpdateScrollBars(Area);
        }

        public ScrollWindow(uint winHandle) : base(winHandle)
        {
        }

        public override void PreInit()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("ScrollWindow", 0u);
            UIManager.LoadLayoutAndAddToWindow(layoutKey, this);
            base.AreaChange += new UIEventHandler<UIAreaChangeEventArgs>(OnAreaChange);
        }

        public override void Init()
        {
            mVerticalScrollBar = (GetChildByID(0x8EF24283u, true) as Scrollbar);
            mHorizontalScrollBar = (GetChildByID(0x8EF24284u, true) as Scrollbar);
            mVerticalScrollBarMini = (GetChildByID(0x05820682u, true) as Scrollbar);
            mHorizontalScrollBarMini = (GetChildByID(0x05820683u, true) as Scrollbar);
            mVerticalScrollBarOverride = (GetChildByID(0x06000002u, true) as Scrollbar);
            mHorizontalScrollBarOverride = (GetChildByID(0x06000003u, true) as Scrollbar);
            if (mUseMiniScrollbars)
            {
                InitMiniScrollbars();
            }
            if (mbOverrideScrollbars)
            {
                InitOverrideScrollbars();
            }
            UpdateScrollBars(Area);
        }

        /// <summary>
        /// Needs both standard bars. It hides them and hands their IDs to the mini bars, so the
        /// standard IDs now name the mini bars and the old bars get other IDs. The mini bars take
        /// over the scroll step and become the bars this class lays out.
        /// </summary>
        private void InitMiniScrollbars()
        {
            if (mVerticalScrollBar == null || mHorizontalScrollBar == null)
            {
                return;
            }
            mVerticalScrollBar.Visible = false;
            mHorizontalScrollBar.Visible = false;
            mVerticalScrollBar.ID = 92407426u;
            mHorizontalScrollBar.ID = 92407427u;
            mVerticalScrollBarMini.ScrollToIncrement = mVerticalScrollBar.ScrollToIncrement;
            mHorizontalScrollBarMini.ScrollToIncrement = mHorizontalScrollBar.ScrollToIncrement;
            mVerticalScrollBarMini.ID = 0x8EF24283u;
            mHorizontalScrollBarMini.ID = 0x8EF24284u;
            mVerticalScrollBar = mVerticalScrollBarMini;
            mHorizontalScrollBar = mHorizontalScrollBarMini;
            mVerticalScrollBar.MoveToFront();
            mHorizontalScrollBar.MoveToFront();
            mVerticalScrollBar.Visible = true;
            mHorizontalScrollBar.Visible = true;
            UpdateScrollBars(Area);
        }

        /// <summary>
        /// Each axis is replaced only if its override bar exists, and the IDs are exchanged so the
        /// override carries the standard ID and the replaced bar the override's old ID. It replaces
        /// whichever bars are current, so after a mini swap it replaces the mini bars.
        /// </summary>
        private void InitOverrideScrollbars()
        {
            if (mVerticalScrollBar == null || mHorizontalScrollBar == null)
            {
                return;
            }
            mVerticalScrollBar.Visible = false;
            mHorizontalScrollBar.Visible = false;
            if (mHorizontalScrollBarOverride != null)
            {
                mHorizontalScrollBarOverride.ScrollToIncrement = mHorizontalScrollBar.ScrollToIncrement;
                mHorizontalScrollBar.ID = mHorizontalScrollBarOverride.ID;
                mHorizontalScrollBar = mHorizontalScrollBarOverride;
                mHorizontalScrollBar.ID = (uint)ControlID.HorizontalScrollBar;
            }
            if (mVerticalScrollBarOverride != null)
            {
                mVerticalScrollBarOverride.ScrollToIncrement = mVerticalScrollBar.ScrollToIncrement;
                mVerticalScrollBar.ID = mVerticalScrollBarOverride.ID;
                mVerticalScrollBar = mVerticalScrollBarOverride;
                mVerticalScrollBar.ID = (uint)ControlID.VerticalScrollBar;
            }
            mVerticalScrollBar.MoveToFront();
            mHorizontalScrollBar.MoveToFront();
            mVerticalScrollBar.Visible = true;
            mHorizontalScrollBar.Visible = true;
            UpdateScrollBars(Area);
        }
        /// <summary>
        /// Places the active bar as a 15-unit strip along one edge. For an area 200 wide and 100
        /// high, the vertical bar spans x 185 to 200 over the full height, and a horizontal bar
        /// spans y 85 to 100. Does nothing until both bars are found.
        /// </summary>
        private void UpdateScrollBars(Rect area)
        {
            if (mVerticalScrollBar != null && mHorizontalScrollBar != null)
            {
                if (mHorizontal)
                {
                    mHorizontalScrollBar.Area = new Rect(0f, area.Height - kScrollWidth, area.Width, area.Height);
                }
                else
                {
                    mVerticalScrollBar.Area = new Rect(area.Width - kScrollWidth, 0f, area.Width, area.Height);
                }
                // The first argument is the horizontal setting and the second the vertical one, so
                // the axis that does not scroll always gets Never.
                Window.ScrollbarSettings visibleSetting = mScrollBarVisibleAlways ? Window.ScrollbarSettings.Always : Window.ScrollbarSettings.AsNeeded;
                SetupScrollbars(mHorizontal ? visibleSetting : Window.ScrollbarSettings.Never, mHorizontal ? Window.ScrollbarSettings.Never : visibleSetting);
            }
        }

        /// <summary>
        /// Lays the bars out for the area carried by the event.
        /// </summary>
        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            UpdateScrollBars(eventArgs.NewArea);
        }
    }
}
