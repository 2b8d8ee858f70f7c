/*
 * Shows a modal collection journal with one tab per collection type plus a stats tab. Choosing a
 * collection tab fetches that type's rows from the HUD model into mCollectionList and refills the
 * table. PopulateRowCallback drops rows from uninstalled products, and CollectableRowController
 * fills each row's five cells. The stats tab hides the table and fills a scroll window with the
 * collection skill's description, tracked stats and lifetime opportunities; each opportunity comes
 * from its own layout, kept in mScrollingLayouts until the next rebuild. Show keeps one instance
 * at a time, and the mouse wheel scrolls the stats view in clamped steps.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public class CollectionJournalDialog : ModalDialog
    {
        #region Private / Protected Variables
        /// <summary>
        /// Set only while Show runs the modal loop; while it is non-null, Show does nothing.
        /// </summary>
        private static CollectionJournalDialog mDialog = null;

        // UI Layouts
        private const string kLayoutName = "HUDCollectionJournalDialog";
        /// <summary>
        /// Tab headers are localised from this prefix followed by the selected tab's tag name; see
        /// OnTabSelect.
        /// </summary>
        private const string kHeaderPath = "UI/Caption/CollectionJournal:Header";

        // Export ID  - must match the attribute in the XML
        private const int kWinExportID = 1;
        private const float kIconScale = 0.7f;
        /// <summary>
        /// Text colour applied to the title and description of completed opportunities.
        /// </summary>
        private const uint kCompletedOppColor = 0xFF000000u;
        /// <summary>
        /// Index of the rarity cell in each row, matching ColumnIds.kRarity, so the constructor's
        /// sort orders rows by SortIndexFromRarity.
        /// </summary>
        private const int kRarityColumn = 2;
        /// <summary>
        /// Vertical gap added below the description and stats text when the opportunity list is
        /// positioned.
        /// </summary>
        private static float kChallegeHeightBuffer = 40f;

        private Button mOkayButton;
        private TabContainer mTabContainer;
        private TableContainer mTableContainer;
        /// <summary>
        /// Rows for the selected collection tab. It stays null until a tab selection assigns it,
        /// and while null BuildCollectionList leaves the table empty.
        /// </summary>
        private List<CollectionRowInfo> mCollectionList;
        private List<Layout> mScrollingLayouts;
        private ScrollWindow mScrollWindow;
        private Window mScrollingWindow;
        private Text mHeaderText;
        /// <summary>
        /// Layout position of the opportunity base, kept so BuildStatsList can reuse its x while
        /// moving only its y.
        /// </summary>
        private Vector2 mOppStartPos;

        private enum ControlIDs : uint
        {
            TableContainer          = 0xD93E620,
            TabContainer            = 0x5EF6BD6,
            OkayButton              = 0x5EF6BD1,
            ScrollWindow            = 0x5EF6BD8,
            ScrollingWindow         = 0x5EF6BD9,
            NoSkillsText            = 0x5EF6BDA,
            SkillLevel              = 0x5EF6BDB,
            BubbleTooltipMask       = 0x5EF6BDC,
            MasteredText            = 0x5EF6BDF,
            SkillDescription        = 0x5EF6BE0,
            SkillStatistics         = 0x5EF6BE1,
            OpportunityHolder       = 0x5EF6BE2,
            OpportunityBase         = 0x5EF6BE3,
            ObjectPickerOverlay     = 0x5EF6BE4,
            ObjectPickerMarker      = 0x5EF6BEF,
            OpportunityIcon         = 0x5EF6BF0,
            OpportunityTitle        = 0x5EF6BF1,
            OpportunityDescription  = 0x5EF6BF2,
            OpportunityNewIndicator = 0x5EF6BF3,
            TitleBar              = 0x5EF6BD4,
            HeaderText            = 0xDCDCF50
        }

        /// <summary>
        /// Values are stored as the tabs' Tag and switched on in OnTabSelect; each value's name
        /// also forms part of the header string key.
        /// </summary>
        private enum TabIDs : uint
        {
            Metals,
            Gems,
            Rocks,
            Insects,
            Fish,
            Flora,
            Nanites,
            Stats,
            Seashell,
            TabCount
        }


        /// <summary>
        /// Builds the cell controllers of one table row from a CollectionRowInfo.
        /// </summary>
        public class CollectableRowController
        {
            /// <summary>
            /// Names for the five columns, in the order the cells are filled.
            /// </summary>
            private enum ColumnIds
            {
                kName,
                kEPVersion,
                kRarity,
                kOwned,
                kRecords
            }

            public CollectableRowController(TableRow row, TableContainer table, CollectionRowInfo item)
            {
                // The cells
                List<CellController> cwm = row.CellControllers;
                List<WindowBase>     cw  = row.CellWindows;
                // Every cell is disabled, and drawn in its disabled colour, when none of this item
                // has been collected.
                bool isCollected     = item.mNumberCollected > 0;

                // Cell controllers are added in column order, and the indexes used below rely on
                // that order.
                cwm.Add(new TableThumbAndTextController(cw[0]));
                cwm.Add(new CollectionJournalThumb(cw[1]));
                cwm.Add(new TableTextController(cw[2]));
                cwm.Add(new TableTextController(cw[3]));
                cwm.Add(new TableTextController(cw[4]));

                // Name Thumbnail
                TableThumbAndTextController control = cwm[0] as TableThumbAndTextController;
                control.Thumbnail = item.mImage;
                control.ImageSize = 48.0f;
                control.Entry = item.mCollectableName;
                control.Enabled = isCollected;
                control.DisabledColor = new Color(0xFF606080u);

                // EP thumbnail
                CollectionJournalThumb control1 = cwm[1] as CollectionJournalThumb;
                control1.Icon = GameUtils.GetInstalledProductImageFromVersion(item.mGameVersion);
                control1.ImageSize = 24.0f;
                control1.Entry = string.Empty;
                // The expansion column sorts by the numeric product version and shows the
                // localised product name as its tooltip.
                control1.SortValue = (int)item.mGameVersion;
                control1.ThumbnailToolTip = Responder.Instance.LocalizationModel.LocalizeString(
                    GameUtils.GetInstalledProductNameFromVersion(item.mGameVersion));
                control1.Enabled = isCollected;
                control1.DisabledColor = new Color(0xFF606080u);

                // Rarity Text
                TableTextController control2 = cwm[2] as TableTextController;
                control2.Entry = item.mRarity;
                // Rarity sorts by rank rather than by text, so common, uncommon and rare come out
                // in that order.
                control2.SortValue = SortIndexFromRarity(item.mRarity);
                control2.Enabled = isCollected;
                control2.DisabledColor = new Color(0xFF606080u);

                // Num Collected Text
                TableTextController control3 = cwm[3] as TableTextController;
                control3.Entry = item.mNumberCollected.ToString();
                // The count column sorts numerically, so 10 comes after 9 rather than before it as
                // text would.
                control3.SortValue = item.mNumberCollected;
                control3.Enabled = isCollected;
                control3.DisabledColor = new Color(0xFF606080u);

                // Records Text
                TableTextController control4 = cwm[4] as TableTextController;
                // Both records are shown in the same cell, on two lines.
                control4.Entry = item.mRecord01 + "\n" + item.mRecord02;
                control4.Enabled = isCollected;
                control4.DisabledColor = new Color(0xFF606080u);
            }

            /// <summary>
            /// Ranks a rarity string by comparing it, ignoring case, against the localised Common,
            /// Uncommon and Rare strings, which gives 0, 1 or 2; any other text ranks 3. A row
            /// whose rarity equals the localised Rare string ranks 2. The three strings are
            /// localised again on every call.
            /// </summary>
            private int SortIndexFromRarity(string rarity)
            {
                const string kRarityKey = "Gameplay/Objects/Insect/InsectData";
                string common = Responder.Instance.LocalizationModel.LocalizeString(kRarityKey + ":Common").ToLower();
                string uncommon = Responder.Instance.LocalizationModel.LocalizeString(kRarityKey + ":Uncommon").ToLower();
                string rare = Responder.Instance.LocalizationModel.LocalizeString(kRarityKey + ":Rare").ToLower();

                rarity = rarity.ToLower();
                if (rarity == common)
                {
                    return 0;
                }
                else if (rarity == uncommon)
                {
                    return 1;
                }
                else if (rarity == rare)
                {
                    return 2;
                }
                return 3;
            }
        }

        #endregion

        #region Methods
        public static void Show()
        {
            if (mDialog == null)
            {
                // The using block disposes the dialog once StartModal returns; mDialog is then
                // cleared so a later call can open a new dialog.
                using (mDialog = new CollectionJournalDialog())
                {
                    mDialog.StartModal();
                }
                mDialog = null;
            }
        }

        public CollectionJournalDialog()
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, "CollectionJournalModalDialog", true, UICategory.Dialogs)
        {
            mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.OkayButton, false) as Button;
            mOkayButton.Click += OnOkayButtonClick;

            mTabContainer = mModalDialogWindow.GetChildByID((uint)ControlIDs.TabContainer, false) as TabContainer;
            mTabContainer.TabSelect += OnTabSelect;
            // AddTabs ends by selecting the first visible tab.
            AddTabs();

            mTableContainer = mModalDialogWindow.GetChildByID((uint)ControlIDs.TableContainer, false) as TableContainer;

            mScrollWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ScrollWindow, false) as ScrollWindow;
            // The stats view starts hidden; OnTabSelect shows it only for the stats tab.
            mScrollWindow.Visible = false;
            mScrollWindow.VerticalScrollBar.ArrowDelta = 75;

            mScrollingWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ScrollingWindow, true) as Window;
            mScrollingWindow.MouseWheel += ScrollingWindowMouseWheel;

            Text titleText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TitleBar, true) as Text;
            titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/CollectionJournal:Title");

            mHeaderText = mModalDialogWindow.GetChildByID((uint)ControlIDs.HeaderText, true) as Text;
            mScrollingLayouts = new List<Layout>();
            Window oppBase = mModalDialogWindow.GetChildByID((uint)ControlIDs.OpportunityBase, true) as Window;
            mOppStartPos = oppBase.Position;

            // Builds the table from whatever mCollectionList holds at this point, then sorts by
            // the rarity column.
            mTabContainer.Flush();
            BuildCollectionList();
            mTableContainer.Sort(kRarityColumn);
        }

        private void BuildCollectionList()
        {
            // Existing rows are removed before the list is handed to the table's populate call,
            // which adds rows through PopulateRowCallback.
            mTableContainer.Clear();
            mTableContainer.Flush();

            if (mCollectionList != null)
            {
                TableContainer.TablePopulateCallback callback = PopulateRowCallback;
                mTableContainer.BeginPopulating(callback, mCollectionList, 100);
            }
        }

        private void BuildStatsList()
        {
            // Only the first journal entry whose skill GUID equals the collection skill's GUID is
            // used; the loop breaks after it. With no match, nothing in the stats view changes.
            List<ISkillJournalEntry> skillEntries = Responder.Instance.HudModel.SkillJournalEntries;
            Text desc;
            int kCollectionSkillGuid = Responder.Instance.HudModel.GetCollectionSkillGuid();
            foreach (ISkillJournalEntry entry in skillEntries)
            {
                if (entry.SkillGuid == kCollectionSkillGuid)
                {
                    float challengeHeight = 0f;
                    Text skillDescription = mModalDialogWindow.GetChildByID((uint)ControlIDs.SkillDescription, true) as Text;
                    // The description is autosized first so its height can be used when placing
                    // the opportunities.
                    skillDescription.Caption = entry.Description + entry.AdditionalDescription;
                    skillDescription.AutoSize(true);
                    challengeHeight = skillDescription.Area.Height;
                    desc = mModalDialogWindow.GetChildByID((uint)ControlIDs.SkillStatistics, true) as Text;
                    desc.Caption = "";
                    if (entry.TrackedStats != null)
                    {
                        // Stats are joined one per line, with the newline added only once the
                        // caption holds more than one character.
                        foreach (ITrackedStat trackedStat in entry.TrackedStats)
                        {
                            if (desc.Caption.Length > 1)
                            {
                                desc.Caption += "\n";
                            }
                            Text statsText = desc; 
                            statsText.Caption = statsText.Caption + trackedStat.Description;
                        }
                    }
                    desc.AutoSize(true);
                    // Screen bottom of the last text laid out; it starts at the stats text and
                    // moves to each opportunity description in turn.
                    Vector2 bottomRight = desc.WindowToScreen(desc.Area.BottomRight);
                    // Parent window for the next opportunity layout.
                    WindowBase oppitem = mModalDialogWindow.GetChildByID((uint)ControlIDs.OpportunityHolder, true);
                    // Opportunity layouts from an earlier rebuild are shut down, disposed and
                    // dropped before new ones are loaded.
                    if (mScrollingLayouts.Count > 0)
                    {
                        mScrollingLayouts[0].Shutdown();
                    }
                    foreach(Layout oppLayout in mScrollingLayouts)
                    {
                         oppLayout.Dispose();  
                    }
                    mScrollingLayouts.Clear();
                    Window oppBase = mModalDialogWindow.GetChildByID((uint)ControlIDs.OpportunityBase, true) as Window;
                    // The list is placed below both texts plus the buffer, so a stats height of
                    // 120 and a description height of 80 put it at y 240.
                    oppBase.Position = new Vector2(mOppStartPos.x, desc.Area.Height + challengeHeight + kChallegeHeightBuffer);
                    // With no lifetime opportunities the base keeps its visibility and the
                    // scrolling window keeps its height.
                    if (entry.LifetimeOpportunities != null && entry.LifetimeOpportunities.Count > 0)
                    {
                        oppBase.Visible = true;
                        float oppHeight = 0f;
                        foreach (ILifetimeOpportunity opp in entry.LifetimeOpportunities)
                        {
                            ResourceKey oppLayoutKey = ResourceKey.CreateUILayoutKey("HUDSkillsJournalOppEntry", 0u);
                            // Each loaded layout is kept in mScrollingLayouts so the next rebuild
                            // can release it; a null layout is skipped.
                            Layout oppLayout = UIManager.LoadLayoutAndAddToWindow(oppLayoutKey, oppitem);
                            if (oppLayout != null)
                            {
                                mScrollingLayouts.Add(oppLayout);
                                Window item = oppLayout.GetWindowByExportID((uint)1) as Window;
                                Window icon = item.GetChildByID((uint)ControlIDs.OpportunityIcon, true) as Window;
                                ImageDrawable iconImage = icon.Drawable as ImageDrawable;
                                // Completed opportunities swap the icon to a star image, and the
                                // new indicator is only considered in that case.
                                if (iconImage != null && opp.Completed)
                                {
                                    ResourceKey star = ResourceKey.CreatePNGKey("skill_journal_full_star_r2", 0u);
                                    iconImage.Image = UIManager.LoadUIImage(star);
                                    icon.Invalidate();
                                    // IsNew is cleared once the indicator is shown, so the
                                    // indicator appears on the first view after completion and not
                                    // again.
                                    if (opp.IsNew)
                                    {
                                        item.GetChildByID((uint)ControlIDs.OpportunityNewIndicator, true).Visible = true;
                                        opp.IsNew = false;
                                    }
                                }
                                Text title = item.GetChildByID((uint)ControlIDs.OpportunityTitle, true) as Text;
                                if (opp.Completed)
                                {
                                    title.TextColor = new Color(kCompletedOppColor);
                                }
                                title.Caption = opp.Title;
                                oppHeight += title.Area.Height;
                                desc = (item.GetChildByID((uint)ControlIDs.OpportunityDescription, true) as Text);
                                if (opp.Completed)
                                {
                                    desc.TextColor = new Color(kCompletedOppColor);
                                }
                                desc.Caption = opp.RewardDescription;
                                desc.AutoSize(true);
                                bottomRight = desc.WindowToScreen(desc.Area.BottomRight);
                                // The next opportunity layout is added to this description window,
                                // so each entry hangs off the previous one.
                                oppitem = desc;
                                oppHeight += desc.Area.Height;
                            }
                        }
                        
                        // Height runs from the scrolling window's top to the last description's
                        // bottom in screen space; a top at 150 and a bottom at 900 give 750.
                        Rect area = mScrollingWindow.Area;
                        Vector2 topLeft = mScrollingWindow.WindowToScreen(area.TopLeft);
                        area.Height = bottomRight.y - topLeft.y;
                        mScrollingWindow.Area = area;
                    }
                    break;
                }
            }
        }

        private bool PopulateRowCallback(TableContainer table, TableRow newRow, object context)
        {
            // Returning false skips the row. This happens for a null context and for items whose
            // game version is not installed.
            if (context == null)
            {
                return false;
            }
            CollectionRowInfo cri = context as CollectionRowInfo;
            
            if (!GameUtils.IsInstalled(cri.mGameVersion))
            {
                return false;
            }

            // The row controller fills the cells before the row is added to the table.
            newRow.RowController = new CollectableRowController(newRow, mTableContainer, (context as CollectionRowInfo));
            table.AddRow(newRow);
            return true;
        }

        private void AddTabs()
        {
            // Each tab below comes from its own LoadLayout call on this same key.
            ResourceKey skewertabKey = ResourceKey.CreateUILayoutKey("SkewerTabControlInstance", 0u);

            // Stats is added first, so it leads the tab strip; the enum values serve only as tags,
            // not as order.
            SkewerTabControl tabStats = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
            tabStats.Tag = TabIDs.Stats;
            tabStats.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:StatsTabTooltip");
            mTabContainer.AddTab(tabStats);
            tabStats.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabStats", 0u));

            SkewerTabControl tabMetals = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
            tabMetals.Tag = TabIDs.Metals;
            tabMetals.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:MetalsTabTooltip");
            mTabContainer.AddTab(tabMetals);
            tabMetals.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabMetals", 0u));

            SkewerTabControl tabGems = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
            tabGems.Tag = TabIDs.Gems;
            tabGems.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:GemsTabTooltip");
            mTabContainer.AddTab(tabGems);
            tabGems.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabGems", 0u));

            SkewerTabControl tabInsects = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
            tabInsects.Tag = TabIDs.Insects;
            tabInsects.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:InsectsTabTooltip");
            mTabContainer.AddTab(tabInsects);
            tabInsects.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabInsects", 0u));

            SkewerTabControl tabFish = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
            tabFish.Tag = TabIDs.Fish;
            tabFish.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:FishTabTooltip");
            mTabContainer.AddTab(tabFish);
            tabFish.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabFish", 0u));

            SkewerTabControl tabFlora = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
            tabFlora.Tag = TabIDs.Flora;
            tabFlora.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:FloraTabTooltip");
            mTabContainer.AddTab(tabFlora);
            tabFlora.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabFlora", 0u));

            // The seashell and nanite tabs exist only when the matching product is installed, and
            // in that case they come last.
            if (GameUtils.IsInstalled((ProductVersion.EP10)))
            {
                SkewerTabControl tabSeashell = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
                tabSeashell.Tag = TabIDs.Seashell;
                tabSeashell.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:SeashellTooltip");
                mTabContainer.AddTab(tabSeashell);
                tabSeashell.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("hud_collections_shells", 0u));
            }
            if (GameUtils.IsInstalled((ProductVersion.EP11)))
            {
                SkewerTabControl tabNanite = UIManager.LoadLayout(skewertabKey).GetWindowByExportID(1u) as SkewerTabControl;
                tabNanite.Tag = TabIDs.Nanites;
                tabNanite.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Comment/CollectionJournal:NaniteTabTooltip");
                mTabContainer.AddTab(tabNanite);
                tabNanite.Icon = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("JournalTabNanites", 0u));
            }

            // Chooses the starting tab after all tabs have been added.
            mTabContainer.SelectFirstVisibleTab();
        }

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(sender.ID);
        }

        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            // Reselecting the current tab does nothing.
            if ((oldTab == newTab))
            {
                return;
            }
            // The tag's enum name is appended to the header key, so the metals tab looks up
            // kHeaderPath followed by Metals.
            mHeaderText.Caption = Responder.Instance.LocalizationModel.LocalizeString(CollectionJournalDialog.kHeaderPath + newTab.Tag);

            switch ((TabIDs)newTab.Tag)
            {
                // Every collection tab shows the table, hides the stats view, loads that
                // collection's rows and rebuilds the table.
                case TabIDs.Metals:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Metals);
                    BuildCollectionList();
                    break;
                case TabIDs.Gems:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Gems);
                    BuildCollectionList();
                    break;
                case TabIDs.Insects:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Insects);
                    BuildCollectionList();
                    break;
                case TabIDs.Fish:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Fish);
                    BuildCollectionList();
                    break;
                case TabIDs.Flora:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Flora);
                    BuildCollectionList();
                    break;
                case TabIDs.Seashell:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Seashell);
                    BuildCollectionList();
                    break;
                case TabIDs.Nanites:
                    mTableContainer.Visible = true;
                    mTableContainer.Enabled = true;
                    mScrollWindow.Visible = false;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Nanite);
                    BuildCollectionList();
                    break;
                // The stats tab hides the table, builds the stats view and puts its scroll bar
                // back at the top. The list fetched here is not read by BuildStatsList.
                case TabIDs.Stats:
                    mTableContainer.Visible = false;
                    mTableContainer.Enabled = false;
                    mScrollWindow.Visible = true;
                    mCollectionList = Responder.Instance.HudModel.GetCollectingInfo(CollectionType.Stats);
                    BuildStatsList();
                    mScrollWindow.VerticalScrollBar.Value = 0;
                    mScrollWindow.Update();
                    break;
                // Any other tag rebuilds the table from the current list.
                default:
                    BuildCollectionList();
                    break;
            }
        }

        private void ScrollingWindowMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mScrollWindow.VerticalScrollBar.Visible)
            {
                // The wheel delta becomes whole steps of 100 with the sign flipped, so 240 gives
                // -2 (up) and -120 gives 1 (down). Smaller deltas become one step in their
                // direction.
                int wheelSteps = -(eventArgs.MouseWheelDelta / 100);
                if (wheelSteps == 0)
                {
                    wheelSteps = ((eventArgs.MouseWheelDelta < 0) ? 1 : -1);
                }
                // Moves only when the bar is not already at the end in that direction.
                if ((wheelSteps < 0 && !mScrollWindow.VerticalScrollBar.AtTop()) || (wheelSteps > 0 && !mScrollWindow.VerticalScrollBar.AtBottom()))
                {
                    int scrollAmount = wheelSteps * mScrollWindow.VerticalScrollBar.ArrowDelta;
                    // Clamped so Value plus the amount stays between MinValue and UpperBoundValue
                    // minus VisibleRange. With Value 20, MinValue 0 and a step of -75, the amount
                    // becomes -20.
                    scrollAmount = ((mScrollWindow.VerticalScrollBar.Value + scrollAmount < mScrollWindow.VerticalScrollBar.MinValue) ? (mScrollWindow.VerticalScrollBar.MinValue - mScrollWindow.VerticalScrollBar.Value) : scrollAmount);
                    scrollAmount = ((mScrollWindow.VerticalScrollBar.Value + scrollAmount > mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange) ? (mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange - mScrollWindow.VerticalScrollBar.Value) : scrollAmount);
                    // Content is moved up by the clamped step; positive scrollAmount means scrolling down.
                    mScrollingWindow.Position = new Vector2(mScrollingWindow.Position.x, mScrollingWindow.Position.y - scrollAmount);
                    mScrollWindow.Update();
                }
            }
        }

        #endregion
    }

    #region Helper Classes
    /// <summary>
    /// Data for one table row, returned by the HUD model's GetCollectingInfo and read by
    /// CollectableRowController.
    /// </summary>
    public class CollectionRowInfo
    {
        public string mCollectableName;

        public string mRarity;

        /// <summary>
        /// Zero disables every cell of the row.
        /// </summary>
        public int mNumberCollected;

        public ThumbnailKey mImage;

        /// <summary>
        /// Picks the expansion icon and tooltip, serves as that column's sort value, and decides
        /// whether the row is shown at all.
        /// </summary>
        public ProductVersion mGameVersion;

        public string mRecord01;

        public string mRecord02;

        public CollectionRowInfo(string name, string rarity, int numCollected, ThumbnailKey imageKey, ProductVersion gameVersion, string record01, string record02)
        {
            this.mCollectableName = name;
            this.mRarity = rarity;
            this.mNumberCollected = numCollected;
            this.mImage = imageKey;
            this.mGameVersion = gameVersion;
            this.mRecord01 = record01;
            this.mRecord02 = record02;
        }
    }


    /// <summary>
    /// Adds nothing to its base; used as the controller type for the expansion column.
    /// </summary>
    public class CollectionJournalThumb : TableThumbAndTextController
    {

        public CollectionJournalThumb(WindowBase window)
            : base(window)
        {
        }
    }
    #endregion
}
