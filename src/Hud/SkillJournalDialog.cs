/*
 * Builds and runs the modal skill journal dialog for the current Sim, with one tab per skill
 * journal entry from the HUD model. The constructor looks up the layout's controls, records their
 * starting positions and sizes, and wires the tab, button, mouse wheel and tooltip handlers.
 * OnTabSelect fills the info panel for the chosen skill. It lays out the description, tracked
 * stats, lifetime opportunities and an optional object picker one below the other, then sizes the
 * scrolling window to fit them. The opportunity entry layouts it loads are kept in
 * mScrollingLayouts and torn down on each tab change and when the dialog ends.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    public class SkillJournalDialog : ModalDialog
    {
        /// <summary>
        /// Layout resource passed to the base ModalDialog constructor to build the dialog window.
        /// </summary>
        private const string kLayoutName = "HUDSkillsJournalDialog";

        private const int kWinExportID = 1;

        private const float kIconScale = 0.7f;

        /// <summary>
        /// Colour value given to the title and reward text of completed opportunities.
        /// </summary>
        private const uint kCompletedOppColor = 4278190080u;

        /// <summary>
        /// Instance currently running through Show; it stays non-null until the modal session
        /// returns, so a second Show call in that time does nothing.
        /// </summary>
        private static SkillJournalDialog mDialog = null;

        /// <summary>
        /// Re-entrancy guard for OnTablePopulationComplete, set while that handler changes the
        /// overlay and scrolling window areas.
        /// </summary>
        private bool mbChangingArea;

        private ObjectPicker mTable;

        private BubbleMeter mBubbleMeter;

        private Button mOkayButton;

        private TabContainer mTabContainer;

        private Window mInfoWindow;

        private IHudModel mHudModel;

        private Rect mDefaultInfoArea;

        /// <summary>
        /// Static, so the last selected skill name outlives the dialog instance. A later Show(null)
        /// reopens on the same tab, because AddTabs selects the tab matching this name.
        /// </summary>
        private static string mSkillName;

        private List<ISkillJournalEntry> mEntries;

        /// <summary>
        /// Opportunity entry layouts loaded for the current tab; they are shut down and disposed
        /// before new ones load and in OnEnd.
        /// </summary>
        private List<Layout> mScrollingLayouts;

        /// <summary>
        /// Design-time position of the object picker marker, used as the base when the marker is
        /// pushed down below the opportunity list.
        /// </summary>
        private Vector2 mDefaultMarkerPos;

        private ScrollWindow mScrollWindow;

        private Window mScrollingWindow;

        private WindowBase mTableOverlay;

        /// <summary>
        /// Design-time position of the opportunity block; each tab offsets it downward by the
        /// statistics height plus the extra description height.
        /// </summary>
        private Vector2 mOppStartPos;

        /// <summary>
        /// Description text height from the layout. An autosized description is measured against it
        /// to find how far the content below must move.
        /// </summary>
        private float mDefaultDescHeight;

        public static void Show()
        {
            Show(null);
        }

        /// <summary>
        /// The using block disposes the dialog once StartModal returns, and mDialog is cleared
        /// afterwards so the next Show can open a new one.
        /// </summary>
        public static void Show(string skillName)
        {
            if (mDialog == null)
            {
                using (mDialog = new SkillJournalDialog(skillName))
                {
                    mDialog.StartModal();
                }
                mDialog = null;
            }
        }

        /// <summary>
        /// Everything is skipped if the base constructor produced no window. Apart from mHudModel
        /// and mSkillName, nothing is set up unless a HUD model exists.
        /// </summary>
        public SkillJournalDialog(string skillName) : base(kLayoutName, 1, 
            true, PauseMode.PauseSimulator, "SkillJournalModalDialog", true, 
            UICategory.Dialogs)
        {
            if (mModalDialogWindow != null)
            {
                mHudModel = HudController.Instance.Model;
                // A null name keeps the previously stored mSkillName rather than clearing it.
                if (skillName != null)
                {
                    mSkillName = skillName;
                }
                if (mHudModel != null)
                {
                    SimInfo simInfo = mHudModel.GetCurrentSimInfo();
                    Text simNameText = (mModalDialogWindow.GetChildByID(
                        (uint)ControlIDs.SimName, false) as Text);
                    simNameText.Caption = 
                        Responder.Instance.LocalizationModel.LocalizeString(
                        "Ui/Caption/HUD/SkillJournal:SkillsName", 
                        new object[] { simInfo.mName });
                    Window simThumbnail = (mModalDialogWindow.GetChildByID((
                        uint)ControlIDs.SimThumbnail, false) as Window);
                    ImageDrawable drawable = (simThumbnail.Drawable as ImageDrawable);
                    if (drawable != null)
                    {
                        ObjectGuid oGUID = simInfo.mGuid;
                        if (oGUID != ObjectGuid.InvalidObjectGuid)
                        {
                            // Negative mood values are clamped to 0 before being passed as the
                            // thumbnail mood.
                            int thumbMood = (int)simInfo.mMood;
                            if (thumbMood < 0)
                            {
                                thumbMood = 0;
                            }
                            ThumbnailKey thumbnailForGameObject = mHudModel
                                .GetThumbnailForGameObject(oGUID, ThumbnailSize.Large, 
                                thumbMood);
                            drawable.Image = UIManager.GetThumbnailImage(
                                thumbnailForGameObject);
                            simThumbnail.Invalidate();
                            simThumbnail.Visible = true;
                        }
                    }
                    Window opportunityWindow = (mModalDialogWindow.GetChildByID((
                        uint)ControlIDs.OpportunityBase, true) as Window);
                    // Initial positions and sizes are captured here, before any tab changes them,
                    // so each tab can lay out from the same baseline.
                    mOppStartPos = opportunityWindow.Position;
                    Text text = (mModalDialogWindow.GetChildByID(
                        (uint)ControlIDs.SkillDescription, true) as Text);
                    mDefaultDescHeight = text.Area.Height;
                    mEntries = mHudModel.SkillJournalEntries;
                    mTable = (mModalDialogWindow.GetChildByID((uint)ControlIDs
                        .ItemTable, true) as ObjectPicker);
                    mTable.ComboBox = true;
                    mTable.SizeToggle = false;
                    mOkayButton = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.OkayButton, false) as Button);
                    mOkayButton.Click += OnOkayButtonClick;
                    // Both the okay and the selected ID point at the okay button, which ends the
                    // dialog with that button's ID.
                    OkayID = mOkayButton.ID;
                    SelectedID = mOkayButton.ID;
                    mTabContainer = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.TabContainer, false) as TabContainer);
                    // TabSelect is hooked before AddTabs runs, so the handler is already attached
                    // when AddTabs selects a tab.
                    mTabContainer.TabSelect += OnTabSelect;
                    mInfoWindow = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.InfoWindow, false) as Window);
                    mDefaultInfoArea = mInfoWindow.Area;
                    Window marker = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.ObjectPickerMarker, true) as Window);
                    mDefaultMarkerPos = marker.Position;
                    mBubbleMeter = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.SkillLevel, true) as BubbleMeter);
                    mBubbleMeter.CreateTooltipCallbackFunction = 
                        SkillProgressTooltipCallback;
                    mTableOverlay = mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.ObjectPickerOverlay, true);
                    mScrollingLayouts = new List<Layout>();
                    // With no entries there are no tabs. Instead the no-skills text is shown,
                    // reworded for pets, and the level meter and info panel are hidden.
                    if (mEntries.Count > 0)
                    {
                        AddTabs();
                    }
                    else
                    {
                        Text noSkillsText = (mModalDialogWindow
                            .GetChildByID((uint)ControlIDs.NoSkillsText, false) 
                            as Text);
                        if (simInfo.mIsPet)
                        {
                            noSkillsText.Caption = 
                                Responder.Instance.LocalizationModel.LocalizeString(
                                "Ui/Caption/HUD/SkillPanel:NoSkillsPets", 
                                new object[0]);
                        }
                        noSkillsText.Visible = true;
                        mBubbleMeter.Visible = false;
                        mInfoWindow.Visible = false;
                    }
                    mScrollWindow = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.ScrollWindow, true) as ScrollWindow);
                    // This arrow step of 75 is also the per-notch distance that
                    // ScrollingWindowMouseWheel moves the content.
                    mScrollWindow.VerticalScrollBar.ArrowDelta = 75;
                    mScrollingWindow = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.ScrollingWindow, true) as Window);
                    // The wheel is handled on both the scrolling content and the picker table, so
                    // scrolling works whichever one is under the cursor.
                    mScrollingWindow.MouseWheel += ScrollingWindowMouseWheel;
                    mTable.InternalMouseWheel += ScrollingWindowMouseWheel;
                    mTabContainer.Flush();
                    mModalDialogWindow.CenterInParent();
                    mModalDialogWindow.Visible = true;
                }
            }
        }

        /// <summary>
        /// Loads a fresh tab layout for each entry and takes its export ID 1 window. The entry name
        /// goes in the tab's Tag, which OnTabSelect reads back to find the entry. Only a tab whose
        /// name equals mSkillName is selected here; if none matches, no tab is selected.
        /// </summary>
        private void AddTabs()
        {
            foreach (ISkillJournalEntry entry in mEntries)
            {
                var key = ResourceKey.CreateUILayoutKey(
                    "SkewerTabControlInstance", 0);
                SkewerTabControl tabControl = (UIManager.LoadLayout(key)
                    .GetWindowByExportID(1) as SkewerTabControl);
                tabControl.Tag = entry.Name;
                tabControl.TooltipText = entry.Name;
                mTabContainer.AddTab(tabControl);
                tabControl.Icon = UIManager.LoadUIImage(entry.IconKey);
                if (entry.Name == mSkillName)
                {
                    mTabContainer.SelectTab(tabControl);
                }
            }
        }

        /// <summary>
        /// Shows a progress tooltip only once OnTabSelect has put the entry's Progress (a float) in
        /// the meter's Tag. Before that, or with any other Tag, it returns null and no tooltip
        /// appears.
        /// </summary>
        private Tooltip SkillProgressTooltipCallback(Vector2 mousePosition, 
            WindowBase parent, 
            ref Vector2 tooltipPosition)
        {
            if (parent.Tag is float)
            {
                return new SkillJournalProgressTooltip(mBubbleMeter.TooltipText, 
                    0f, 1f, 
                    (float)parent.Tag);
            }
            return null;
        }

        /// <summary>
        /// Moves the scrolling content by hand, and only while the vertical scroll bar is visible.
        /// </summary>
        private void ScrollingWindowMouseWheel(WindowBase sender, 
            UIMouseEventArgs eventArgs)
        {
            if (mScrollWindow.VerticalScrollBar.Visible)
            {
                // The wheel delta is turned into whole steps, with up becoming negative. A delta
                // of 120 gives -1 and 250 gives -2. A delta of 40 rounds to 0 and is forced to -1,
                // so every wheel event moves at least one step.
                int scrollDelta = -(eventArgs.MouseWheelDelta / 100);
                if (scrollDelta == 0)
                {
                    scrollDelta = ((eventArgs.MouseWheelDelta >= 0) ? -1 : 1);
                }
                // Read as (up and not at top) or (down and not at bottom), since && binds tighter
                // than ||.
                if (scrollDelta < 0 && 
                    !mScrollWindow.VerticalScrollBar.AtTop() || scrollDelta > 0 
                    && !mScrollWindow.VerticalScrollBar.AtBottom())
                {
                    int value2 = scrollDelta * 
                        mScrollWindow.VerticalScrollBar.ArrowDelta;
                    // The step is clamped so Value does not go below MinValue. For example, Value
                    // 30 and MinValue 0 with a -75 step becomes -30.
                    value2 = ((mScrollWindow.VerticalScrollBar.Value + value2 < 
                        mScrollWindow.VerticalScrollBar.MinValue) ? 
                        (mScrollWindow.VerticalScrollBar.MinValue - 
                        mScrollWindow.VerticalScrollBar.Value) : value2);
                    // The step is also clamped so Value does not pass UpperBoundValue minus
                    // VisibleRange, the last position at which the visible range still fits.
                    value2 = ((mScrollWindow.VerticalScrollBar.Value + value2 > 
                        (mScrollWindow.VerticalScrollBar.UpperBoundValue - 
                        mScrollWindow.VerticalScrollBar.VisibleRange)) ? 
                        (mScrollWindow.VerticalScrollBar.UpperBoundValue - 
                        mScrollWindow.VerticalScrollBar.VisibleRange - 
                        mScrollWindow.VerticalScrollBar.Value) : value2);
                    // The content window moves opposite to the step: a negative (upward) step
                    // raises y and moves the content down. The scroll window is then updated to
                    // match.
                    mScrollingWindow.Position = new Vector2(mScrollingWindow
                        .Position.x, mScrollingWindow.Position.y - value2);
                    mScrollWindow.Update();
                }
            }
        }

        private void OnOkayButtonClick(WindowBase sender, 
            UIButtonClickEventArgs eventArgs)
        {
            // The click is marked handled before the dialog ends with the okay button's ID.
            eventArgs.Handled = true;
            EndDialog(sender.ID);
        }

        /// <summary>
        /// Tears down the opportunity layouts in the same order OnTabSelect does: shut down the
        /// first, dispose all of them, then clear the list.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            if (mScrollingLayouts.Count > 0)
            {
                mScrollingLayouts[0].Shutdown();
            }
            foreach (Layout layout in mScrollingLayouts)
            {
                layout.Dispose();
            }
            mScrollingLayouts.Clear();
            return true;
        }

        /// <summary>
        /// Rebuilds the info panel for the tab whose Tag names the skill. The name is also stored
        /// in the static mSkillName. Table, overlay and info window are hidden first; they come
        /// back only if a matching entry is laid out. Every entry with that name is processed, so
        /// duplicate names would each run this block.
        /// </summary>
        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            mSkillName = (newTab.Tag as string);
            mTable.Visible = false;
            mTableOverlay.Visible = false;
            mInfoWindow.Visible = false;
            foreach (ISkillJournalEntry entry in mEntries)
            {
                if (entry.Name == mSkillName)
                {
                    // The population handler is detached while this tab repopulates the table and
                    // reattached at the end. This keeps it from running during Populate and stops
                    // repeated tab changes from attaching it more than once.
                    mTable.TablePopulationComplete -= OnTablePopulationComplete;
                    mTable.GetHeaderInfoCallback = entry.HeaderInfo;
                    // Content scrolled upward (negative y) is returned to the top before the new
                    // tab is laid out.
                    if (mScrollingWindow.Position.y < 0f)
                    {
                        mScrollingWindow.Position = (new Vector2(mScrollingWindow
                            .Position.x, 0f));
                    }
                    Window skillIcon = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.SkillIcon, false) as Window);
                    ImageDrawable drawable = (skillIcon.Drawable as ImageDrawable);
                    if (drawable != null)
                    {
                        drawable.Image = UIManager.LoadUIImage(entry.IconKey);
                        skillIcon.Invalidate();
                    }
                    Text skillNameText = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.SkillName, false) as Text);
                    skillNameText.Caption = mSkillName;
                    skillNameText = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.MasteredText, true) as Text);
                    // Three cases: below max and visible shows the level meter; not visible in the
                    // UI hides both meter and mastered text; at max level and visible shows the
                    // mastered text.
                    if (entry.SkillLevel != entry.MaxSkillLevel && entry
                        .IsVisibleInUI())
                    {
                        mBubbleMeter.Initialize(0, entry.MaxSkillLevel, 
                            entry.SkillLevel);
                        mBubbleMeter.Tag = entry.Progress;
                        mBubbleMeter.Visible = true;
                        mBubbleMeter.TooltipText = Responder.Instance
                            .LocalizationModel
                            .LocalizeString("Ui/Tooltip/Shopping/Info:CurrentLevel", 
                            new object[]
                            {
                                entry.SkillLevel
                            });
                        skillNameText.Visible = false;
                    }
                    else if (!entry.IsVisibleInUI())
                    {
                        mBubbleMeter.Visible = false;
                        skillNameText.Visible = false;
                    }
                    else
                    {
                        mBubbleMeter.Visible = false;
                        skillNameText.Visible = true;
                    }
                    // The description is autosized, and its growth over the layout height is what
                    // pushes the opportunity block down. For example, a default of 40 with an
                    // autosized 100 gives an adjust of 60.
                    float heightAdjust = 0f;
                    skillNameText = (mModalDialogWindow.GetChildByID((uint)
                        ControlIDs.SkillDescription, true) as Text);
                    skillNameText.Caption = entry.Description + 
                        entry.AdditionalDescription;
                    skillNameText.AutoSize(true);
                    heightAdjust = skillNameText.Area.Height - mDefaultDescHeight;
                    // For a robot override, the description goes into the no-skills text and the
                    // info window stays hidden. The stats, opportunities and table are not built.
                    if (entry.IsRobotOverride())
                    {
                        skillNameText = (mModalDialogWindow.GetChildByID((uint)
                            ControlIDs.NoSkillsText, false) as Text);
                        skillNameText.Caption = entry.Description;
                        skillNameText.Visible = true;
                    }
                    else
                    {
                        skillNameText = (mModalDialogWindow.GetChildByID((uint)
                            ControlIDs.SkillStatistics, true) as Text);
                        skillNameText.Caption = "";
                        if (entry.TrackedStats != null)
                        {
                            foreach (ITrackedStat stat in entry.TrackedStats)
                            {
                                // A newline goes before each stat once the caption holds more than
                                // one character, which joins the descriptions one per line.
                                if (skillNameText.Caption.Length > 1)
                                {
                                    skillNameText.Caption += "\n";
                                }
                                skillNameText.Caption += stat.Description;
                            }
                        }
                        skillNameText.AutoSize(true);
                        // Screen position of the bottom of the content so far. It is moved to the
                        // last opportunity and the table below, and finally sets the scrolling
                        // window height.
                        Vector2 oppWindowBottomRight = skillNameText.WindowToScreen(
                            skillNameText.Area.BottomRight);
                        var oppContainer = mModalDialogWindow.GetChildByID((uint)
                            ControlIDs.OpportunityHolder, true);
                        // Opportunity layouts from the previously shown tab are removed before
                        // this tab's entries are loaded.
                        if (mScrollingLayouts.Count > 0)
                        {
                            mScrollingLayouts[0].Shutdown();
                        }
                        foreach (Layout layout in mScrollingLayouts)
                        {
                            layout.Dispose();
                        }
                        mScrollingLayouts.Clear();
                        var window = (mModalDialogWindow.GetChildByID((uint)
                            ControlIDs.OpportunityBase, true) as Window);
                        // The opportunity block sits below the statistics, shifted by the
                        // statistics height plus the extra description height.
                        window.Position = new Vector2(mOppStartPos.x, 
                            mOppStartPos.y + skillNameText.Area.Height + 
                            heightAdjust);
                        if (entry.LifetimeOpportunities != null && 
                            entry.LifetimeOpportunities.Count > 0)
                        {
                            window.Visible = true;
                            float oppHeight = 0f;
                            foreach (ILifetimeOpportunity opp in entry
                                .LifetimeOpportunities)
                            {
                                // Each entry layout is added to oppContainer. That starts as the
                                // opportunity holder and becomes the previous entry's description
                                // text, so each entry is attached under the one before it.
                                var layout = UIManager.LoadLayoutAndAddToWindow(
                                    ResourceKey.CreateUILayoutKey(
                                    "HUDSkillsJournalOppEntry", 0), 
                                    oppContainer);
                                if (layout != null)
                                {
                                    mScrollingLayouts.Add(layout);
                                    var entryWindow = (layout.GetWindowByExportID(
                                        1) as Window);
                                    var icon = (entryWindow.GetChildByID((uint)
                                        ControlIDs.OpportunityIcon, true) as 
                                        Window);
                                    var drawable2 = (icon.Drawable as ImageDrawable);
                                    if (drawable2 != null && opp.Completed)
                                    {
                                        var key = ResourceKey.CreatePNGKey(
                                            "skill_journal_full_star_r2", 0);
                                        drawable2.Image = UIManager
                                            .LoadUIImage(key);
                                        icon.Invalidate();
                                        // The new marker shows only for a completed opportunity
                                        // still flagged new. The flag is then cleared, so the
                                        // marker appears only the first time it is shown.
                                        if (opp.IsNew)
                                        {
                                            entryWindow.GetChildByID((uint)
                                                ControlIDs.OpportunityNewIndicator, 
                                                true).Visible = true;
                                            opp.IsNew = false;
                                        }
                                    }
                                    var oppText = (entryWindow.GetChildByID((uint)
                                        ControlIDs.OpportunityTitle, true) as Text);
                                    if (opp.Completed)
                                    {
                                        oppText.TextColor = 
                                            new global::Sims3.SimIFace.Color(
                                            kCompletedOppColor);
                                    }
                                    oppText.Caption = opp.Title;
                                    // Title plus description heights are summed across all
                                    // entries; the picker marker is moved down by that total.
                                    oppHeight += oppText.Area.Height;
                                    oppText = (entryWindow.GetChildByID((uint)
                                        ControlIDs.OpportunityDescription, 
                                        true) as Text);
                                    if (opp.Completed)
                                    {
                                        oppText.TextColor = 
                                            new global::Sims3.SimIFace.Color(
                                            kCompletedOppColor);
                                    }
                                    oppText.Caption = opp.RewardDescription;
                                    oppText.AutoSize(true);
                                    oppWindowBottomRight = oppText
                                        .WindowToScreen(oppText.Area.BottomRight);
                                    oppContainer = oppText;
                                    oppHeight += oppText.Area.Height;
                                }
                            }
                            // The picker is cleared and filled only in this branch. When the entry
                            // has no lifetime opportunities, the table keeps its previous contents
                            // but stays hidden.
                            var pickerItems = entry.SecondaryTabs;
                            mTable.ObjectTable.Clear();
                            if (pickerItems != null)
                            {
                                bool atLeastOneItem = false;
                                // The table is shown only if at least one secondary tab has one or
                                // more rows.
                                foreach (ObjectPicker.TabInfo tabInfo2 in pickerItems)
                                {
                                    if (tabInfo2.RowInfo != null && 
                                        tabInfo2.RowInfo.Count > 0)
                                    {
                                        atLeastOneItem = true;
                                        break;
                                    }
                                }
                                if (atLeastOneItem)
                                {
                                    var objectPickerMarker = (mModalDialogWindow
                                        .GetChildByID((uint)ControlIDs.ObjectPickerMarker, 
                                        true) as Window);
                                    if (objectPickerMarker != null)
                                    {
                                        objectPickerMarker.Position = new Vector2(
                                            mDefaultMarkerPos.x, 
                                            mDefaultMarkerPos.y + oppHeight);
                                    }
                                    mTable.ResizePickerToFitTable = true;
                                    mTable.Populate(pickerItems, entry.HeaderInfo(1), 
                                        0);
                                    mTable.Visible = true;
                                    mTableOverlay.Visible = true;
                                    var area = mTableOverlay.Area;
                                    var area2 = mTableOverlay.Area;
                                    // The overlay's bottom edge is aligned to the table's bottom
                                    // plus the bottom of the table's gutter, keeping its width.
                                    area.BottomRight = new Vector2(area2.BottomRight.x, 
                                        mTable.Area.BottomRight.y + mTable.Gutter
                                        .BottomRight.y);
                                    mTableOverlay.Area = area;
                                    // The table height is added so the scrolling window grows to
                                    // include the picker.
                                    oppWindowBottomRight.y += mTable.Area.Height;
                                }
                            }
                        }
                        else
                        {
                            window.Visible = false;
                        }
                        var area3 = mScrollingWindow.Area;
                        var vector = mScrollingWindow.WindowToScreen(area3.TopLeft);
                        // The height runs from the window's screen top to the bottom of the
                        // content. For example, a top at 200 and content ending at 650 gives 450.
                        // The scroll bar is then reset to the top.
                        area3.Height = oppWindowBottomRight.y - vector.y;
                        mScrollingWindow.Area = area3;
                        mScrollWindow.VerticalScrollBar.Value = 0;
                        mScrollWindow.Update();
                        mInfoWindow.Visible = true;
                        skillNameText = (mModalDialogWindow.GetChildByID((uint)
                            ControlIDs.NoSkillsText, false) as Text);
                        skillNameText.Visible = false;
                    }
                    mTable.TablePopulationComplete += OnTablePopulationComplete;
                }
            }
        }

        /// <summary>
        /// Runs after the table finishes populating. It realigns the overlay to the table's final
        /// size and stretches the scrolling window to the table's bottom, then rewinds the scroll
        /// bar. The flag stops nested runs while these areas are changed.
        /// </summary>
        private void OnTablePopulationComplete()
        {
            if (!mbChangingArea)
            {
                mbChangingArea = true;
                var area = mTableOverlay.Area;
                var area2 = mTableOverlay.Area;
                area.BottomRight = new Vector2(area2.BottomRight.x, mTable.Area
                    .BottomRight.y + mTable.Gutter.BottomRight.y);
                mTableOverlay.Area = area;
                Vector2 vector = mTable.WindowToScreen(mTable.Area.BottomRight);
                Rect area3 = mScrollingWindow.Area;
                Vector2 vector2 = mScrollingWindow.WindowToScreen(area3.TopLeft);
                // The height is the table's screen bottom minus the window's screen top, plus its
                // local top. For example, a table bottom at 600, a local top of 0 and a screen top
                // of 150 gives 450.
                area3.Height = vector.y + mScrollingWindow.Area.TopLeft.y - vector2.y;
                mScrollingWindow.Area = area3;
                mScrollWindow.VerticalScrollBar.Value = 0;
                mScrollWindow.Update();
                mbChangingArea = false;
            }
        }

        /// <summary>
        /// Child control IDs passed to GetChildByID. Entries without a value continue by one from
        /// the last explicit value in the list.
        /// </summary>
        private enum ControlIDs
        {
            ItemTable = 99576784,
            OkayButton,
            SimThumbnail,
            SkillIcon,
            SimName,
            SkillName,
            TabContainer,
            InfoWindow,
            ScrollWindow,
            ScrollingWindow,
            NoSkillsText,
            SkillLevel,
            BubbleTooltipMask,
            MasteredText = 99576799,
            SkillDescription,
            SkillStatistics,
            OpportunityHolder,
            OpportunityBase,
            ObjectPickerOverlay,
            ObjectPickerMarker = 99576815,
            OpportunityIcon,
            OpportunityTitle,
            OpportunityDescription,
            OpportunityNewIndicator
        }
    }
}
