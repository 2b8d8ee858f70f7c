/*
 * Shows a HUD panel for the current sim's competition: title, description, thumbnail, a progress
 * bar, a pace selector and a standings table with the player's row placed at their position. Load
 * creates the layout once, and Init wires the child controls and subscribes to the HUD model.
 * Every show, hide or sim-change event goes through RefreshPanel, which either binds a new
 * competition or clears and hides the panel. While a competition is bound, per-frame ticks drive
 * the progress bar, and model events rebuild the table or flash glow windows. Nested row and cell
 * controllers fill each table row and run a one-shot glow per cell.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.UI;

using Sims3.UI.Hud;
using Sims3.UI.Controller;

namespace Sims3.UI.Hud
{
    public class HudCompetitionPanel : Window
    {
        /// <summary>
        /// Child window IDs looked up in the loaded layout; each value must match the control's ID
        /// in the layout resource, or the lookups in Init will not find the control.
        /// </summary>
        enum ControlIDs : uint
        {
            TitleText                       = 0x0C3D8A80,
            TitleDescription                = 0x0C3D8A81,
            ProgressFillBarController       = 0x0C3D8A82,
            ThumbnailWin                    = 0x0C3D8A83,
            StandingTableContainer          = 0x0C3D8A84,
            PaceComboBox                    = 0x0C3D8A85,
            PaceComboBoxTooltip             = 0x0C3D8A86,
            PositionTableContainer          = 0x0C3D8A87,
            HorseTableContainer             = 0x0C3D8A88,
            RiderTableContainer             = 0x0C3D8A89,
            ProgressBarGlowWindow           = 0x0C3D8A8A
        }

        /// <summary>
        /// Number of cached place captions; a row's place index must stay below this, because
        /// CompetitorRowController reads sPlacesLocalizationText[place] directly.
        /// </summary>
        private const int kMaxLocText       = 12;
        /// <summary>
        /// Holds the layout from Load until Unload; while it is non-null, Load does nothing.
        /// </summary>
        private static Layout sLayout       = null;
        /// <summary>
        /// Set by Init and cleared by Unload; read through Instance.
        /// </summary>
        private static HudCompetitionPanel sInstance = null;
        /// <summary>
        /// Shared by every instance and filled only the first time Init runs; index i holds the
        /// caption for place i + 1.
        /// </summary>
        private static string[] sPlacesLocalizationText = null;

        /// <summary>
        /// Width of the pace tooltip as laid out, captured in Init before any caption is set;
        /// SetupTooltipText clamps the tooltip back to this width when new text makes it wider.
        /// </summary>
        private float mOriginalTooltipWidth = 0;
        private WindowBase mProgressBarGlowWindow;
        private WindowBase mTitleDescriptionWin;
        private WindowBase mTitleTextWin;
        private Window mSimImageWin;
        private Text mPaceTooltipText;
        private FillBarController mFillBarController;
        private TableContainer mStandingsTableContainer;
        private ComboBox mPaceComboBox;

        private IHudModel mHudModel;
        /// <summary>
        /// Competition bound to the panel, or null while hidden; the standings, glow and tick
        /// handlers compare against it by reference and ignore any other instance.
        /// </summary>
        private ICompetitionInteractionInstance mCurrentCompetition;

        internal static void Load()
        {
            // Loads only when the EP5 product is installed and only once; further calls are no-ops
            // until Unload clears sLayout.
            if ((GameUtils.IsInstalled(ProductVersion.EP5)) && (sLayout == null))
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDCompetitionPanel", 0);
                sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.NewHUD);
            }
        }

        //-----------------------------------------------------------
        internal static void Unload()
        {
            // Instance returns null from here on, even while the layout is still being shut down.
            sInstance = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        //-----------------------------------------------------------
        internal static HudCompetitionPanel Instance
        {
            get { return sInstance; }
        }

        //-----------------------------------------------------------
        public HudCompetitionPanel(uint winHandle)
            : base(winHandle)
        {
            // The HUD model is taken at construction, so HudController.Instance must already exist
            // when this window is created.
            mHudModel = HudController.Instance.Model;
        }

        //-----------------------------------------------------------
        public override void Init()
        {
            // Publishes this window as the single instance before its children are looked up.
            sInstance = this;
            base.Init();

            mProgressBarGlowWindow = GetChildByID((uint)ControlIDs.ProgressBarGlowWindow, true);
            mTitleTextWin = GetChildByID((uint)ControlIDs.TitleText, true);
            mTitleDescriptionWin = GetChildByID((uint)ControlIDs.TitleDescription, true);

            mPaceTooltipText = GetChildByID((uint)ControlIDs.PaceComboBoxTooltip, true) as Text;
            mOriginalTooltipWidth = mPaceTooltipText.Area.Width;

            mSimImageWin = GetChildByID((uint)ControlIDs.ThumbnailWin, true) as Window;
            mFillBarController = GetChildByID((uint)ControlIDs.ProgressFillBarController, true) as FillBarController;
            mFillBarController.Initialize(0, 1, 0);

            mStandingsTableContainer = GetChildByID((uint)ControlIDs.StandingTableContainer, true) as TableContainer;
            mStandingsTableContainer.NoAutoSizeGridResize = true;
            mStandingsTableContainer.ColumnDividerSpace = false;

            // The same header background PNG is used for the left, middle and right images of all
            // three column headers.
            ResourceKey key = ResourceKey.CreatePNGKey("eq_header_bg", 0);
            ColumnControl column = mStandingsTableContainer.GetChildByID((uint)ControlIDs.PositionTableContainer, false) as ColumnControl;
            column.LeftImageResourceKeyOverride = key;
            column.MiddleImageResourceKeyOverride = key;
            column.RightImageResourceKeyOverride = key;

            column = mStandingsTableContainer.GetChildByID((uint)ControlIDs.HorseTableContainer, false) as ColumnControl;
            column.LeftImageResourceKeyOverride = key;
            column.MiddleImageResourceKeyOverride = key;
            column.RightImageResourceKeyOverride = key;

            column = mStandingsTableContainer.GetChildByID((uint)ControlIDs.RiderTableContainer, false) as ColumnControl;
            column.LeftImageResourceKeyOverride = key;
            column.MiddleImageResourceKeyOverride = key;
            column.RightImageResourceKeyOverride = key;

            mPaceComboBox = GetChildByID((uint)ControlIDs.PaceComboBox, true) as ComboBox;
            // Each row of the returned table supplies the two values passed to ValueList.Add.
            // Later code reads EntryTags at an index as the tooltip string and treats the combo
            // box index as the pace value, so the list order must match the pace numbering.
            string[,] paceList = mHudModel.GetPacesText("EquestrianCenter");
            for (int i = 0; i < paceList.GetLength(0); ++i)
            {
                mPaceComboBox.ValueList.Add(paceList[i, 0], paceList[i, 1]);
            }

            // Place captions are localized once, for keys Place:Position1 through
            // Place:Position12, and reused by every row of every rebuild.
            if (sPlacesLocalizationText == null)
            {
                sPlacesLocalizationText = new string[kMaxLocText];
                ILocalizationModel locModel = Responder.Instance.LocalizationModel;
                for (int i = 0; i < kMaxLocText; ++i)
                {
                    sPlacesLocalizationText[i] = locModel.LocalizeString("UI/Caption/HudCompetitionPanel/Place:Position" + (i + 1));
                }
            }

            mPaceComboBox.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnPaceSelectionChange);
            mPaceComboBox.Opened += new UIEventHandler<UIComboBoxOpenedEventArgs>(OnTonesBoxOpened);
            mPaceComboBox.TooltipSelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnTonesBoxTooltipSelectionChange);

            // Only sim-change, show and hide are subscribed here; the standings and glow events
            // are added by RefreshPanel when the panel becomes visible and removed when it hides.
            mHudModel.SimChanged += new SimChangedCallback(OnSimChanged);
            mHudModel.ShowCompetitionPanelEvent += OnShowPanel;
            mHudModel.HideCompetitionPanelEvent += OnHidePanel;

            mStandingsTableContainer.Flush();
        }

        //-----------------------------------------------------------
        public override void Dispose()
        {
            mCurrentCompetition = null;
            // Removes every handler this window may have added, whether or not a competition is
            // bound. A new delegate instance removes the earlier one because delegates compare by
            // target and method, and removing one that was never added has no effect.
            mHudModel.SimChanged -= new SimChangedCallback(OnSimChanged);
            mHudModel.ShowCompetitionPanelEvent -= OnShowPanel;
            mHudModel.HideCompetitionPanelEvent -= OnHidePanel;
            mHudModel.CompetitionStandingEvent -= new CompetitionStandingsChanged(OnCompetitionStandingUpdated);
            mHudModel.TriggerCompetitionProgressBarGlowEvent -= new CompetitionStandingsChanged(OnTriggerProgressBarGlowEvent);
            mProgressBarGlowWindow.FadeTransitionFinished -= OnFadeTransitionFinished;
            Tick -= new UIEventHandler<UIEventArgs>(OnTick);
        }

        /// <summary>
        /// All three model events call RefreshPanel, which reads the model's current competition to
        /// decide between showing and hiding, so which event fired makes no difference.
        /// </summary>
        private void OnSimChanged(ObjectGuid objectGuid)
        {
            RefreshPanel(false);
        }

        private void OnShowPanel()
        {
            RefreshPanel(false);
        }

        private void OnHidePanel()
        {
            RefreshPanel(false);
        }

        private void OnCompetitionStandingUpdated(ICompetitionInteractionInstance competitionInstance)
        {
            // The player's row glows only when the instance reports that the player's position
            // changed.
            if (mCurrentCompetition == competitionInstance)
            {
                RepopulateStandingsTable(mCurrentCompetition, mCurrentCompetition.PlayerHasChangedPosition);
            }
        }

        private void OnTriggerProgressBarGlowEvent(ICompetitionInteractionInstance competitionInstance)
        {
            if (mCurrentCompetition == competitionInstance)
            {
                // The handler is added for each trigger and removed by OnFadeTransitionFinished
                // once the fade completes, so each event produces one glow.
                mProgressBarGlowWindow.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
                mProgressBarGlowWindow.Visible = true;
            }
        }

        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            if (mCurrentCompetition != null)
            {
                // Polled every tick instead of through an event, so the bar follows the race
                // continuously while this handler is attached.
                mFillBarController.Value = mCurrentCompetition.PercentageOfRaceComplete;
            }
        }

        private void OnPaceSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            if ((mCurrentCompetition != null) && (mCurrentCompetition.ShouldShowCompetitionPanel))
            {
                // Writes the pace back only while the competition still wants the panel; the combo
                // box index is stored directly as the pace, mirroring RefreshPanel, which uses the
                // pace as the index.
                mCurrentCompetition.CurrentPace = (byte)mPaceComboBox.CurrentSelection;
            }
        }

        private void OnTonesBoxTooltipSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Shows the tag of the entry under the cursor in the tooltip; an entry whose tag is
            // not a string leaves the tooltip unchanged.
            String tooltipText = mPaceComboBox.EntryTags[(int)eventArgs.NewIndex] as String;
            if (tooltipText != null)
            {
                SetupTooltipText(tooltipText);
            }
        }

        private void OnFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            // Acting only while the window is visible means the first completed fade hides the
            // glow and detaches the handler; a fade that completes while the window is hidden is
            // ignored.
            if (sender.Visible)
            {
                mProgressBarGlowWindow.FadeTransitionFinished -= OnFadeTransitionFinished;
                mProgressBarGlowWindow.Visible = false;
            }
        }

        private void OnTonesBoxOpened(WindowBase sender, UIComboBoxOpenedEventArgs eventArgs)
        {
            // The pace tooltip is visible only while the drop-down list is open.
            mPaceTooltipText.Visible = eventArgs.ComboBoxOpened;
        }

        /// <summary>
        /// Sizes the tooltip to the new text without letting it grow past the width captured in
        /// Init. AutoSize(false) measures first; if the result is wider, the area keeps its
        /// top-left corner and bottom edge, and the right edge is moved to left +
        /// mOriginalTooltipWidth; AutoSize(true) then runs on that area. For example, with an
        /// original width of 200 and a measured width of 260, the right edge becomes left + 200.
        /// </summary>
        private void SetupTooltipText(String description)
        {
            mPaceTooltipText.Caption = description;
            mPaceTooltipText.AutoSize(false);

            Rect r = mPaceTooltipText.Area;
            if (r.Width > mOriginalTooltipWidth)
            {
                mPaceTooltipText.Area = new Rect(mPaceTooltipText.Position,
                    new Vector2(mPaceTooltipText.Area.TopLeft.x + mOriginalTooltipWidth, mPaceTooltipText.Area.BottomRight.y));
            }
            mPaceTooltipText.AutoSize(true);
        }

        /// <summary>
        /// Binds the sim's current competition when one exists and wants the panel; otherwise it
        /// clears everything and hides. Calling it again with the same competition does nothing, so
        /// the setup of title, pace, thumbnail and table runs once per change of competition, and
        /// later updates arrive through the standings event and OnTick.
        /// </summary>
        private void RefreshPanel(bool doGlowEffect)
        {
            ICompetitionInteractionInstance competition = mHudModel.GetCurrentSimCompetitionInteraction();
            if (competition != null && competition.ShouldShowCompetitionPanel)
            {
                if (mCurrentCompetition != competition)
                {
                    // Remove the fill bar handler while modifying since we don't want to
                    // constantly be updating between competitions needlessly.
                    Tick -= new UIEventHandler<UIEventArgs>(OnTick);

                    // Fields are refreshed while the tick handler is detached; it is attached
                    // again only after the table has been rebuilt.
                    mCurrentCompetition = competition;
                    mTitleTextWin.Caption = competition.CompetitionName;
                    mTitleDescriptionWin.Caption = competition.CompetitionDescription;
                    UInt32 currentPace = competition.CurrentPace;
                    // The stored pace is used directly as the combo box index.
                    mPaceComboBox.CurrentSelection = currentPace;

                    String currentTooltipText = mPaceComboBox.EntryTags[(int)currentPace] as String;
                    if (currentTooltipText != null)
                    {
                        SetupTooltipText(currentTooltipText);
                    }

                    // The thumbnail window's drawable must be an ImageDrawable; the image is
                    // replaced and the window is invalidated so it redraws.
                    ImageDrawable imageDrawable = (mSimImageWin.Drawable as ImageDrawable);
                    imageDrawable.Image = UIManager.LoadUIImage(competition.CompetitionThumbnail);
                    mSimImageWin.Invalidate();

                    mFillBarController.Value = competition.PercentageOfRaceComplete;
                    RepopulateStandingsTable(competition, doGlowEffect);

                    mPaceComboBox.Visible = true;
                    Tick += new UIEventHandler<UIEventArgs>(OnTick);

                    // Model events are subscribed only on the change from hidden to visible, so
                    // switching directly from one competition to another keeps a single
                    // subscription.
                    if (!Visible)
                    {
                        mHudModel.CompetitionStandingEvent += new CompetitionStandingsChanged(OnCompetitionStandingUpdated);
                        mHudModel.TriggerCompetitionProgressBarGlowEvent += new CompetitionStandingsChanged(OnTriggerProgressBarGlowEvent);
                        Visible = true;
                    }
                }
            }
            else
            {
                // Resetting here lets the next competition pass both the mCurrentCompetition !=
                // competition check and the !Visible check, which subscribes the model events
                // again.
                mPaceComboBox.Visible = false;
                mCurrentCompetition = null;
                mHudModel.CompetitionStandingEvent -= new CompetitionStandingsChanged(OnCompetitionStandingUpdated);
                mHudModel.TriggerCompetitionProgressBarGlowEvent -= new CompetitionStandingsChanged(OnTriggerProgressBarGlowEvent);
                mProgressBarGlowWindow.Visible = false;
                Tick -= new UIEventHandler<UIEventArgs>(OnTick);
                Visible = false;
            }
        }


        /// <summary>
        /// Rebuilds the table from Competitors, where column 0 is passed as the rider and column 1
        /// as the horse, and the player is not included. index advances only on competitor rows,
        /// while row advances on every row, so the player's row is placed before competitor
        /// PlayerPosition - 1. With 3 competitors and PlayerPosition 2, the rows are competitor 0,
        /// the player, competitor 1 and competitor 2, with places 0 to 3.
        /// </summary>
        private void RepopulateStandingsTable(ICompetitionInteractionInstance ii, bool doGlowEffect)
        {
            mStandingsTableContainer.Clear();

            string[,] competitors = ii.Competitors;
            int numCompetitors = competitors.GetLength(0);

            int index = 0;
            int row = 0;
            CompetitorRowController playerRowController = null;
            while (index < numCompetitors)
            {
                TableRow currentTableRow = mStandingsTableContainer.CreateRow();
                CompetitorRowController rowControl = null;
                // Checking playerRowController prevents a second player row, since index does not
                // advance on the row where the player is inserted.
                if (playerRowController == null && (ii.PlayerPosition - 1 == index))
                {
                    rowControl = new CompetitorRowController(currentTableRow,
                                                                mStandingsTableContainer,
                                                                row,
                                                                ii.RiderDescription.FullName,
                                                                ii.HorseDescription.FirstName,
                                                                false);
                    playerRowController = rowControl;
                }
                else
                {
                    rowControl = new CompetitorRowController(currentTableRow,
                                                                mStandingsTableContainer,
                                                                row,
                                                                competitors[index, 0],
                                                                competitors[index, 1],
                                                                true);
                    ++index;
                }
                ++row;
                currentTableRow.RowController = rowControl;
                mStandingsTableContainer.AddRow(currentTableRow);
            }

            // If PlayerPosition never matched an index (0 or below, or past the last competitor),
            // the player's row is appended last with place numCompetitors.
            if (playerRowController == null)
            {
                TableRow currentTableRow = mStandingsTableContainer.CreateRow();
                CompetitorRowController rowControl =
                    new CompetitorRowController(currentTableRow, mStandingsTableContainer, row, ii.RiderDescription.FullName, ii.HorseDescription.FirstName, false);
                currentTableRow.RowController = rowControl;
                playerRowController = rowControl;
                mStandingsTableContainer.AddRow(currentTableRow);
            }

            if (doGlowEffect)
            {
                // Only the player's row glows; playerRowController is never null here because the
                // block above guarantees a player row.
                playerRowController.StartGlowEffect();
            }
        }

        /// <summary>
        /// Fills one standings row with place, horse and rider cells, and stops their glow when the
        /// table deletes the row.
        /// </summary>
        public class CompetitorRowController
        {
            public enum ColumnIds : int
            {
                kPlace = 0,
                kHorse = 1,
                kRider = 2
            }

            private TableRow mRow;
            private TableContainer mTable;

            /// <summary>
            /// Cells are taken by ColumnIds index and one controller is added per cell, so each row
            /// must have at least three cells. removeHighlight clears the fill colour on competitor
            /// rows and leaves the layout's colour only on the player's row; the place index also
            /// serves as the row's sort value.
            /// </summary>
            public CompetitorRowController(TableRow row, TableContainer table, int place,
                                            string rider, string horse, bool removeHighlight)
            {
                mRow = row;
                mTable = table;

                List<CellController> cellControllers = mRow.CellControllers;
                List<WindowBase> cells = mRow.CellWindows;

                WindowBase cell = cells[(int)ColumnIds.kPlace];
                TableTextWithGlow textController = new TableTextWithGlow(cell);
                textController.Entry = sPlacesLocalizationText[place];
                textController.SortValue = place;
                cellControllers.Add(textController);

                if (removeHighlight)
                {
                    cell.FillColor = Color.Preset.None;
                }

                cell = cells[(int)ColumnIds.kHorse];
                textController = new TableTextWithGlow(cell);
                textController.Entry = horse;
                cellControllers.Add(textController);

                if (removeHighlight)
                {
                    cell.FillColor = Color.Preset.None;
                }

                cell = cells[(int)ColumnIds.kRider];
                textController = new TableTextWithGlow(cell);
                textController.Entry = rider;
                cellControllers.Add(textController);

                if (removeHighlight)
                {
                    cell.FillColor = Color.Preset.None;
                }

                mRow.RowChanged += new TableRow.TableCellChangedEventHandler(OnRowChanged);
            }

            private void OnRowChanged(TableRow.UpdateFlags flag)
            {
                // On deletion the row detaches its own handler and stops any running cell glow, so
                // no glow handler outlives the cleared table.
                if ((flag & TableRow.UpdateFlags.kDeleteThis) != 0)
                {
                    mRow.RowChanged -= OnRowChanged;

                    foreach (CellController cell in mRow.CellControllers)
                    {
                        TableTextWithGlow gcell = cell as TableTextWithGlow;
                        if (gcell != null)
                        {
                            gcell.StopEffect();
                        }
                    }
                }
            }

            public void StartGlowEffect()
            {
                foreach (CellController cell in mRow.CellControllers)
                {
                    TableTextWithGlow gcell = cell as TableTextWithGlow;
                    if (gcell != null)
                    {
                        gcell.StartEffect();
                    }
                }
            }
        }

        /// <summary>
        /// Text cell that records the cell's laid-out width and the glow child window with ID 2.
        /// </summary>
        public class TableTextWithGlow : TableTextController
        {
            private WindowBase mGlowEffectWin;
            private float mDefaultWidth;

            public TableTextWithGlow(WindowBase window)
                : base(window)
            {
                mDefaultWidth = window.Area.Width;
                mGlowEffectWin = window.GetChildByID(2, true);
            }

            /// <summary>
            /// Measures the text with AutoSize(false) instead of resizing the cell. If the measured
            /// width exceeds the cell's original width, the full caption is set as the tooltip;
            /// otherwise the tooltip is cleared. The original area is then restored and 0 is
            /// returned.
            /// </summary>
            public override float ForceAutosize(float newHeight)
            {
                Rect currentRect = mText.Area;
                mText.AutoSize(false);

                if (mText.Area.Width > mDefaultWidth)
                {
                    mText.TooltipText = mText.Caption;
                }
                else
                {
                    mText.TooltipText = string.Empty;
                }

                mText.Area = currentRect;
                return 0;
            }

            /// <summary>
            /// One-shot glow: the window is shown, and the first fade that completes while it is
            /// visible calls StopEffect.
            /// </summary>
            public void StartEffect()
            {
                mGlowEffectWin.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
                mGlowEffectWin.Visible = true;
            }

            private void OnFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
            {
                if (sender.Visible)
                {
                    StopEffect();
                }
            }

            /// <summary>
            /// Detaches before hiding; called from the fade handler and from row deletion, and when
            /// no effect is running the removal and hide have no further effect.
            /// </summary>
            public void StopEffect()
            {
                mGlowEffectWin.FadeTransitionFinished -= OnFadeTransitionFinished;
                mGlowEffectWin.Visible = false;
            }
        }
    }
}
