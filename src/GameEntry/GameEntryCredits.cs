/*
 * Shows the scrolling credits window. Load creates one shared instance from a layout, Init finds
 * its child controls, hooks input and builds the content, and Unload tears it all down. Populate
 * reads one credits XML file per installed product plus a base file; LoadCredits stacks each
 * file's text, space, image and layout entries top to bottom inside the scroll window, all hidden.
 * Scrollbar and mouse-wheel moves shift the scroll window and record the direction.
 * UpdateVisibility then shows entries entering the visible area and hides those leaving it,
 * keeping the shown range in mFirstVisibleIndex and mLastVisibleIndex.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
    internal class GameEntryCredits : Window
    {
        private const float kPixelsPerSecond = 120f;
        private const float kFastPixelsPerSecond = 360f;
        private const string kTriggerMapName = "credits";

        /// <summary>
        /// Codes from the credits trigger map. Only kCreditsAbort is acted on, and mLastTrigger
        /// reuses kNOP and kCreditsRewind as a scroll-direction flag.
        /// </summary>
        protected enum Triggers : uint
        {
            kNOP = 0u,
            kCreditsRewind = 190054576u,
            kCreditsFastForward = 190054577u,
            kCreditsAbort = 190054578u,
            kPause = 190054579u,
        }

        /// <summary>
        /// Mirrors the numeric child ids that Init passes to GetChildByID.
        /// </summary>
        private enum ControlIDs : int
        {
            Scroll = 107352936,
            ScrollBottomRight = 107352937,
            ClipWin = 107352944,
            CloseButton = 107352945,
            ScrollBar = 107352946,
        }

        /// <summary>
        /// Set by Load and cleared by Unload, so only one credits window exists at a time; Load
        /// does nothing while sInstance is set.
        /// </summary>
        private static Layout sLayout;
        private static GameEntryCredits sInstance;

        private Window mScrollWindow;
        /// <summary>
        /// Horizontal screen distance from the scroll window's origin to the ScrollBottomRight
        /// window's origin. LoadCredits centers images within this width.
        /// </summary>
        private float mScrollWidth;

        /// <summary>
        /// Returned by AddModalTriggerHook in Init; Unload removes it and resets it to 0.
        /// </summary>
        protected uint mTriggerHandle;

        private Window mClipWin;
        private Button mCloseButton;
        private Scrollbar mScrollbar;
        /// <summary>
        /// Starts as kNOP. kCreditsRewind means the last scroll moved toward the top; any other
        /// value means toward the bottom.
        /// </summary>
        private Triggers mLastTrigger;

        /// <summary>
        /// Holds one layout per loaded entry, in load order. UpdateVisibility uses its count to
        /// turn an entry's position in this order into a child index of the scroll window.
        /// </summary>
        private List<Layout> mScrollingLayouts;
        /// <summary>
        /// Positions of the first and last shown entries, where 0 is the topmost entry. Both are -1
        /// while nothing is shown.
        /// </summary>
        private int mFirstVisibleIndex = -1;
        private int mLastVisibleIndex = -1;

        public GameEntryCredits(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// Loads the credits layout into the Options UI category and keeps its window with export
        /// id 1 as the shared instance.
        /// </summary>
        internal static void Load()
        {
            if (sInstance == null)
            {
                ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("GameEntryCredits", 0u);
                sLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.Options);
                sInstance = (sLayout.GetWindowByExportID(1) as GameEntryCredits);
            }
        }

        /// <summary>
        /// Undoes what Init added and disposes every entry layout before the main layout. sInstance
        /// is cleared even when no layout was loaded.
        /// </summary>
        internal static void Unload()
        {
            if (sLayout != null)
            {
                Audio.StartSound("ui_hardwindow_close");
                sInstance.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(sInstance.OnTriggerDown);
                sInstance.TriggerUp -= new UIEventHandler<UITriggerEventArgs>(sInstance.OnTriggerUp);
                sInstance.RemoveTriggerHook(sInstance.mTriggerHandle);
                sInstance.mTriggerHandle = 0u;
                foreach (Layout layout in sInstance.mScrollingLayouts)
                {
                    layout.Shutdown();
                    layout.Dispose();
                }
                sInstance.mScrollingLayouts.Clear();
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
            sInstance = null;
        }

        internal static GameEntryCredits Instance
        {
            get { return sInstance; }
        }

        public override void Init()
        {
            base.Init();
            mClipWin = (GetChildByID(107352944u, true) as Window);
            Rect area = mClipWin.Area;
            mScrollWindow = (GetChildByID(107352936u, true) as Window);
            mCloseButton = (GetChildByID(107352945u, true) as Button);
            Window window = GetChildByID(107352937u, true) as Window;
            mScrollbar = (GetChildByID(107352946u, true) as Scrollbar);
            mScrollWidth = window.WindowToScreen(new Vector2(0f, 0f)).x - mScrollWindow.WindowToScreen(new Vector2(0f, 0f)).x;
            // Registers the modal credits trigger map so its triggers reach OnTriggerDown and
            // OnTriggerUp.
            mTriggerHandle = AddModalTriggerHook(kTriggerMapName, TriggerActivationMode.kPermanent, 100);
            TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
            TriggerUp += new UIEventHandler<UITriggerEventArgs>(OnTriggerUp);
            // Populate disposes and clears this list first, so it must exist before that call.
            mScrollingLayouts = new List<Layout>();
            mCloseButton.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnClose);
            MouseWheel += new UIEventHandler<UIMouseEventArgs>(this.OnMouseWheel);
            Populate();
            // The view starts at the top. All entries begin hidden, so the UpdateVisibility call
            // below reveals the ones that fit.
            mScrollWindow.Position = new Vector2(0f, 0f);
            mScrollbar.ScrollbarValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnScrollbarChanged);
            UpdateVisibility();
            Visible = true;
            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Installed products are collected in ProductVersion order and loaded in reverse, then the
        /// base Credits file last. currentHeight carries across files, so each file continues below
        /// the previous one. If products P1 then P2 are installed, the load order is CreditsP2,
        /// CreditsP1, Credits.
        /// </summary>
        private void Populate()
        {
            float currentHeight = 0f;
            foreach (Layout layout in mScrollingLayouts)
            {
                layout.Shutdown();
                layout.Dispose();
            }
            mScrollingLayouts.Clear();
            List<string> creditsFiles = new List<string>();
            foreach (ProductVersion productVersion in Enum.GetValues(typeof(ProductVersion)))
            {
                if (GameUtils.IsInstalled(productVersion))
                {
                    string name = Enum.GetName(typeof(ProductVersion), productVersion);
                    string item = "Credits" + name;
                    creditsFiles.Add(item);
                }
            }
            for (int index = creditsFiles.Count - 1; index >= 0; index--)
            {
                LoadCredits(creditsFiles[index], ref currentHeight);
            }
            LoadCredits("Credits", ref currentHeight);
        }

        /// <summary>
        /// A file that loads as null is skipped and currentHeight is left unchanged. Each Entry is
        /// placed at currentHeight, hidden, and added to mScrollingLayouts, and currentHeight moves
        /// past it; entries of other types are ignored.
        /// </summary>
        private void LoadCredits(string creditsFile, ref float currentHeight)
        {
            XmlDocument xmlDocument = Simulator.LoadXML(creditsFile);
            if (xmlDocument == null)
                return;
            XmlElement xmlElement = xmlDocument.GetElementsByTagName("Credits")[0] as XmlElement;
            XmlNodeList elementsByTagName = xmlElement.GetElementsByTagName("Entry");
            foreach (XmlElement xmlElement1 in elementsByTagName)
            {
                string entryType = xmlElement1.Attributes.GetNamedItem("type").Value;
                if (entryType == "Text")
                {
                    ResourceKey resourceKey = ResourceKey.CreateUILayoutKey(xmlElement1.Attributes.GetNamedItem("layout").Value, 0u);
                    Layout newLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, (WindowBase)mScrollWindow);
                    if (newLayout != null)
                    {
                        mScrollingLayouts.Add(newLayout);
                        Text creditText = (newLayout.GetWindowByExportID(1) as Text);
                        creditText.Visible = false;
                        // A ToBeLocalized value of 0 uses the string attribute as the literal
                        // caption. Any other value treats it as a localization key.
                        if (Convert.ToByte(xmlElement1.Attributes.GetNamedItem("ToBeLocalized").Value.Trim(), 10) == 0)
                        {
                            creditText.Caption = xmlElement1.Attributes.GetNamedItem("string").Value;
                        }
                        else
                        {
                            creditText.Caption = Responder.Instance.LocalizationModel.LocalizeString(xmlElement1.Attributes.GetNamedItem("string").Value, new object[0]);
                        }
                        XmlNode namedItem = xmlElement1.Attributes.GetNamedItem("TextStyle");
                        if (namedItem != null)
                        {
                            // TextStyle is parsed as hexadecimal, unlike the decimal ToBeLocalized
                            // and size attributes.
                            creditText.TextStyle = Convert.ToUInt32(namedItem.Value.Trim(), 16);
                        }
                        creditText.Position = new Vector2(0f, currentHeight);
                        creditText.AutoSize(true);
                        // Text entries advance to their autosized bottom edge, so the caption's
                        // length sets the spacing.
                        currentHeight = creditText.Area.BottomRight.y;
                    }
                }
                else if (entryType == "Space")
                {
                    // size is parsed as a byte, so one Space entry adds 0 to 255 units.
                    currentHeight = (currentHeight + Convert.ToByte(xmlElement1.Attributes.GetNamedItem("size").Value.Trim(), 10));
                }
                else if (entryType == "Image")
                {
                    ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("GameEntryCreditsImage", 0u);
                    Layout newLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, (WindowBase)mScrollWindow);
                    if (newLayout != null)
                    {
                        mScrollingLayouts.Add(newLayout);
                        Button button = (newLayout.GetWindowByExportID(1) as Button);
                        button.Visible = false;
                        StdDrawable stdDrawable = button.Drawable as StdDrawable;
                        stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(xmlElement1.Attributes.GetNamedItem("ImageName").Value, 0u));
                        button.AutoSize();
                        // Centers the image within mScrollWidth; with a width of 800 and a
                        // 200-wide image, x is 300.
                        button.Position = new Vector2(mScrollWidth / 2f - button.Area.Width / 2f, currentHeight);
                        currentHeight = (currentHeight + button.Area.Height);
                    }
                }
                else if (entryType == "Layout")
                {
                    ResourceKey resourceKey = ResourceKey.CreateUILayoutKey(xmlElement1.Attributes.GetNamedItem("layout").Value, 0u);
                    Layout newLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, (WindowBase)mScrollWindow);
                    if (newLayout != null)
                    {
                        mScrollingLayouts.Add(newLayout);
                        WindowBase windowByExportID = newLayout.GetWindowByExportID(1);
                        if (windowByExportID != null)
                        {
                            windowByExportID.Visible = false;
                            windowByExportID.Position = new Vector2(0f, currentHeight);
                            currentHeight = (currentHeight + windowByExportID.Area.Height);
                        }
                    }
                }
            }
            // Runs after every file with the height accumulated so far. After the last file, the
            // scroll window and scrollbar therefore span all credits, and the scrollbar's visible
            // range equals the clip window's height.
            mScrollWindow.Area = new Rect(0f, 0f, mScrollWindow.Area.Width, currentHeight);
            mScrollbar.UpperBoundValue = (int)currentHeight;
            mScrollbar.VisibleRange = (int)mClipWin.Area.Height;
            mScrollbar.SmoothScrolling = false;
            mScrollbar.ScrollToIncrement = false;
        }

        private void OnClose(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Unload runs later as its own task, so the layout that owns this button is disposed
            // only after this handler returns.
            Simulator.AddObject(new OneShotFunctionTask(Unload));
        }

        private void OnScrollbarChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            // A larger value means the view moved down. The direction is recorded before
            // UpdateVisibility reads it, and the scroll window is shifted up by the value.
            if (eventArgs.NewValue > eventArgs.OldValue)
            {
                mLastTrigger = Triggers.kNOP;
            }
            else
            {
                mLastTrigger = Triggers.kCreditsRewind;
            }
            mScrollWindow.Position = new Vector2(0f, (float)(-eventArgs.NewValue));
            UpdateVisibility();
        }

        /// <summary>
        /// Entry position i maps to child index Count - 1 - i, so the children are treated as
        /// stored in reverse load order. Scrolling down reveals entries after the last shown one
        /// while their top is above the parent's bottom, then hides leading entries that no longer
        /// overlap. Scrolling up mirrors this from the other end. Each walk stops at the first
        /// entry that fails its test or when GetChildByIndex yields null.
        /// </summary>
        private void UpdateVisibility()
        {
            if (mLastTrigger != Triggers.kCreditsRewind)
            {
                // Make next windows visible
                WindowBase nextWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - (mLastVisibleIndex + 1)));
                while (nextWindow != null && IsNextWindowVisible(nextWindow))
                {
                    if (mFirstVisibleIndex == -1)
                    {
                        // When nothing was shown, reveals always resume from entry 0, so the range
                        // starts there.
                        mFirstVisibleIndex = 0;
                    }
                    nextWindow.Visible = true;
                    mLastVisibleIndex++;
                    nextWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - (mLastVisibleIndex + 1)));
                }

                // Make no longer visible windows invisible
                if (mFirstVisibleIndex != -1)
                {
                    WindowBase returnWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - mFirstVisibleIndex));
                    while (returnWindow != null)
                    {
                        if (IsTextWindowVisible(returnWindow))
                        {
                            break;
                        }
                        returnWindow.Visible = false;
                        mFirstVisibleIndex++;
                        returnWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - mFirstVisibleIndex));
                    }
                }
            }
            else
            {
                // Make previous windows visible
                WindowBase prevWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - (mFirstVisibleIndex - 1)));
                while (prevWindow != null && IsLastWindowVisible(prevWindow))
                {
                    prevWindow.Visible = true;
                    mFirstVisibleIndex--;
                    prevWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - (mFirstVisibleIndex - 1)));
                }

                // Make no longer visible windows invisible
                if (mLastVisibleIndex != -1)
                {
                    WindowBase returnWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - mLastVisibleIndex));
                    while (returnWindow != null)
                    {
                        if (IsTextWindowVisible(returnWindow))
                        {
                            break;
                        }
                        returnWindow.Visible = false;
                        mLastVisibleIndex--;
                        // Once every shown entry is hidden, the range is reset so the next
                        // downward scroll restarts from entry 0.
                        if (mLastVisibleIndex == -1)
                        {
                            mFirstVisibleIndex = -1;
                            break;
                        }
                        returnWindow = mScrollWindow.GetChildByIndex((uint)(mScrollingLayouts.Count - 1 - mLastVisibleIndex));
                    }
                }
            }
        }

        /// <summary>
        /// Builds screen rectangles for the entry and for the scroll window's parent, and reports
        /// whether they overlap.
        /// </summary>
        private bool IsTextWindowVisible(WindowBase w)
        {
            if (w != null)
            {
                Rect visibleArea;
                Rect windowRect = new Rect(w.Parent.WindowToScreen(w.PhysicalArea.TopLeft), w.Parent.WindowToScreen(w.PhysicalArea.BottomRight));
                Rect scrollRect = new Rect(mScrollWindow.Parent.Parent.WindowToScreen(mScrollWindow.Parent.PhysicalArea.TopLeft), mScrollWindow.Parent.Parent.WindowToScreen(mScrollWindow.Parent.PhysicalArea.BottomRight));
                return Rect.Intersect(out visibleArea, windowRect, scrollRect);
            }
            return false;
        }

        private bool IsNextWindowVisible(WindowBase w)
        {
            if (w != null)
            {
                Rect windowRect = new Rect(w.Parent.WindowToScreen(w.PhysicalArea.TopLeft), w.Parent.WindowToScreen(w.PhysicalArea.BottomRight));
                Rect scrollRect = new Rect(mScrollWindow.Parent.Parent.WindowToScreen(mScrollWindow.Parent.PhysicalArea.TopLeft), mScrollWindow.Parent.Parent.WindowToScreen(mScrollWindow.Parent.PhysicalArea.BottomRight));
                // True while the entry's top edge is above the parent's bottom edge, so an entry
                // coming from below counts as soon as it starts to show.
                return windowRect.TopLeft.y < scrollRect.BottomRight.y;
            }
            return false;
        }

        private bool IsLastWindowVisible(WindowBase w)
        {
            if (w != null)
            {
                Rect windowRect = new Rect(w.Parent.WindowToScreen(w.PhysicalArea.TopLeft), w.Parent.WindowToScreen(w.PhysicalArea.BottomRight));
                Rect scrollRect = new Rect(mScrollWindow.Parent.Parent.WindowToScreen(mScrollWindow.Parent.PhysicalArea.TopLeft), mScrollWindow.Parent.Parent.WindowToScreen(mScrollWindow.Parent.PhysicalArea.BottomRight));
                // The upward mirror of IsNextWindowVisible: true while the entry's bottom edge is
                // below the parent's top edge.
                return windowRect.BottomRight.y > scrollRect.TopLeft.y;
            }
            return false;
        }

        protected void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            Triggers triggerCode = (Triggers)eventArgs.TriggerCode;
            // Only the abort trigger is marked handled here. The unload waits for the matching
            // TriggerUp.
            if (triggerCode != Triggers.kCreditsAbort)
            {
                return;
            }
            eventArgs.Handled = true;
        }

        protected void OnTriggerUp(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            Triggers triggerCode = (Triggers)eventArgs.TriggerCode;
            if (triggerCode != Triggers.kCreditsAbort)
            {
                return;
            }
            Simulator.AddObject(new OneShotFunctionTask(Unload));
            eventArgs.Handled = true;
        }

        public void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Integer division by 100 turns small deltas into 0, which are then forced to one step
            // in their direction. A delta of 240 gives 2 steps, 50 gives 1 and -30 gives -1.
            int scrollSteps = eventArgs.MouseWheelDelta / 100;
            if (scrollSteps == 0)
            {
                scrollSteps = ((eventArgs.MouseWheelDelta < 0) ? -1 : 1);
            }
            // Positive steps lower the scrollbar value and move toward the top, which is why they
            // record kCreditsRewind below.
            mScrollbar.Value = mScrollbar.Value - scrollSteps * mScrollbar.ArrowDelta;
            mScrollWindow.Position = new Vector2(0f, (float)(-mScrollbar.Value));
            if (scrollSteps < 0)
            {
                mLastTrigger = Triggers.kNOP;
            }
            else
            {
                mLastTrigger = Triggers.kCreditsRewind;
            }
            UpdateVisibility();
        }
    }
}
