/*
 * Drives a HUD window for a bot competition that shows the title, description, thumbnail, race
 * progress bar, a pace combo box and a standings table. Load builds the shared layout once, and
 * Init caches the child controls, fills the pace list and hooks the model's sim and show/hide
 * events. Each of those events calls RefreshPanel, which reads the current competition from the
 * model and either fills and shows the panel or hides it. While a competition is shown, the panel
 * also listens for standings and glow events, and a per-tick handler copies race progress into the
 * fill bar. The nested row and cell classes build the standings rows and run the glow fade on the
 * player's row.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    public class HUDBotCompetitionPanel : Window
    {
        #region Constants

        /// <summary>
        /// Number of place captions localized in Init. Each standings row's zero-based place
        /// indexes that array, so a table can show at most this many places, counting the player's
        /// bot.
        /// </summary>
        const int kMaxLocText = 12;

        #endregion

        #region Layout Stuff

        /// <summary>
        /// Unique identifiers for all UI controls getting from the layout
        /// </summary>
        private enum ControlIDs : uint
        {
            TitleText = 0x025C9A80,
            TitleDescription = 0x025C9A81,
            ProgressFillBarController = 0x025C9A82,
            ThumbnailWin = 0x025C9A83,
            StandingTableContainer = 0x025C9A84,
            PaceComboBox = 0x025C9A85,
            PaceComboBoxTooltip = 0x025C9A86,
            /// <summary>
            /// The position and rider column IDs are searched inside the standings table only
            /// (non-recursive), not in the whole window.
            /// </summary>
            PositionTableContainer = 0x025C9A87,
            HorseTableContainer = 0x025C9A88,
            RiderTableContainer = 0x025C9A89,
            ProgressBarGlowWindow = 0x025C9A8A,
        }

        /// <summary>
        /// Shared by every instance. Load fills it once and Unload releases it.
        /// </summary>
        static Layout sLayout;

        /// <summary>
        /// Loads the layout for this panel.
        /// </summary>
        internal static void Load()
        {
            // With no EP11 install no layout is loaded, so no panel window is created.
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                // Guards against loading and adding the layout to the HUD a second time.
                if(sLayout == null)
                {
                    ResourceKey key = ResourceKey.CreateUILayoutKey("HUDBotCompetitionPanel", 0);
                    sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.NewHUD);
                }
            }
        }

        /// <summary>
        /// Releases the layout
        /// </summary>
        internal static void Unload()
        {
            // Cleared before the layout is torn down, so Instance returns null from here on even
            // if Init had run.
            sInstance = null;
            if (sLayout != null)
            {
                // The field is reset to null after shutdown and dispose so that a later Load
                // builds a fresh layout.
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        #endregion

        /// <summary>
        /// Set by Init and cleared by Unload. Instance exposes it.
        /// </summary>
        static HUDBotCompetitionPanel sInstance;

        internal static HUDBotCompetitionPanel Instance
        {
            get
            {
                return sInstance;
            }
        }

        /// <summary>
        /// HudController.Instance must already exist, since its model supplies every event this
        /// panel handles.
        /// </summary>
        public HUDBotCompetitionPanel(uint winHandle) : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;
        }

        WindowBase mProgressBarGlowWindow;
        WindowBase mTitleTextWin;
        WindowBase mTitleDescriptionWin;
        Window mSimImageWin;
        Text mPaceTooltipText;
        FillBarController mFillBarController;
        TableContainer mStandingsTableContainer;
        ComboBox mPaceComboBox;

        /// <summary>
        /// The length of the tooltip should not exceed this length unless 
        /// absolutely necessary.
        /// </summary>
        float mOriginalTooltipWidth;

        IHudModel mHudModel;
        /// <summary>
        /// Competition currently on display, or null while hidden. Incoming model events are
        /// matched against it by reference.
        /// </summary>
        IBotCompetitionInteractionInstance mCurrentCompetition;

        /// <summary>
        /// Static, so it is filled by the first Init only and reused by later instances.
        /// </summary>
        static string[] sPlacesLocalizationText = null;

        public override void Init()
        {
            // Published before base.Init and before the children are looked up.
            sInstance = this;
            base.Init();

            mProgressBarGlowWindow = GetChildByID((uint)ControlIDs.ProgressBarGlowWindow, true);
            mTitleTextWin = GetChildByID((uint)ControlIDs.TitleText, true);
            mTitleDescriptionWin = GetChildByID((uint)ControlIDs.TitleDescription, true);
            mPaceTooltipText = GetChildByID((uint)ControlIDs.PaceComboBoxTooltip, true) as Text;
            // Captured from the layout before any caption is set. SetupTooltipText uses it as the
            // widest the tooltip may grow.
            mOriginalTooltipWidth = mPaceTooltipText.Area.Width;
            mSimImageWin = GetChildByID((uint)ControlIDs.ThumbnailWin, true) as Window;
            mFillBarController = GetChildByID((uint)ControlIDs.ProgressFillBarController, true) as FillBarController;
            // OnTick and RefreshPanel later write PercentageOfRaceComplete into the bar's Value.
            mFillBarController.Initialize( 0, 1, 0 );

            mStandingsTableContainer = GetChildByID((uint)ControlIDs.StandingTableContainer, true) as TableContainer;

            mStandingsTableContainer.NoAutoSizeGridResize = true;
            mStandingsTableContainer.ColumnDividerSpace = false;
            // One PNG key overrides the left, middle and right header images of both the place and
            // rider columns.
            ResourceKey key = ResourceKey.CreatePNGKey("Bot_Competition_header_bg", 0);
            ColumnControl placeColumn = mStandingsTableContainer.GetChildByID((uint)ControlIDs.PositionTableContainer, false) as ColumnControl;
            placeColumn.LeftImageResourceKeyOverride = key;
            placeColumn.MiddleImageResourceKeyOverride = key;
            placeColumn.RightImageResourceKeyOverride = key;
            ColumnControl riderColumn = mStandingsTableContainer.GetChildByID((uint)ControlIDs.RiderTableContainer, false) as ColumnControl;
            riderColumn.LeftImageResourceKeyOverride = key;
            riderColumn.MiddleImageResourceKeyOverride = key;
            riderColumn.RightImageResourceKeyOverride = key;

            mPaceComboBox = GetChildByID((uint)ControlIDs.PaceComboBox, true) as ComboBox;

            // Each row adds an entry built from columns 0 and 1. Row order fixes the entry index,
            // which OnPaceSelectionChange casts straight to a pace byte and RefreshPanel uses to
            // select the current pace.
            string[,] pacesText = (string[,])mHudModel.GetPacesText("ServoBotArena");
            for (int i = 0; i < pacesText.GetLength(0); i++)
            {
                mPaceComboBox.ValueList.Add(pacesText[i, 0], pacesText[i, 1]);
            }

            if (sPlacesLocalizationText == null)
            {
                sPlacesLocalizationText = new string[kMaxLocText];
                ILocalizationModel manager = Responder.Instance.LocalizationModel;
                for (int i = 0; i < kMaxLocText; i++)
                {
                    // Slot i holds the caption for place i + 1, so place 0 reads the Position1
                    // string.
                    sPlacesLocalizationText[i] = manager.LocalizeString("UI/Caption/HudCompetitionPanel/Place:Position" + (i + 1));
                }
            }

            mPaceComboBox.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnPaceSelectionChange);
            mPaceComboBox.Opened += new UIEventHandler<UIComboBoxOpenedEventArgs>(OnTonesBoxOpened);
            mPaceComboBox.TooltipSelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnTonesBoxTooltipSelectionChange);

            // The standings and glow events are hooked only while a competition is shown, inside
            // RefreshPanel, not here.
            mHudModel.SimChanged += new SimChangedCallback(OnSimChanged);
            mHudModel.ShowBotCompetitionPanelEvent += new VoidEventHandler(OnShowPanel);
            mHudModel.HideBotCompetitionPanelEvent += new VoidEventHandler(OnHidePanel);

            mStandingsTableContainer.Flush();
        }

        public override void Dispose()
        {
            mCurrentCompetition = null;
            // Every handler is unhooked whether or not it was attached. Removing a delegate that
            // isn't subscribed leaves an event unchanged, and a new delegate for the same target
            // and method matches the one added.
            mHudModel.SimChanged -= new SimChangedCallback(OnSimChanged);
            mHudModel.ShowBotCompetitionPanelEvent -= new VoidEventHandler(OnShowPanel);
            mHudModel.HideBotCompetitionPanelEvent -= new VoidEventHandler(OnHidePanel);
            mHudModel.BotCompetitionStandingEvent -= new BotCompetitionStandingsChanged(OnCompetitionStandingUpdated);
            mHudModel.TriggerBotCompetitionProgressBarGlowEvent -= new BotCompetitionStandingsChanged(OnTriggerProgressBarGlowEvent);
            mProgressBarGlowWindow.FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
            Tick -= OnTick;
        }

        /// <summary>
        /// All three model events refresh without a glow. RefreshPanel decides whether to show or
        /// hide from the model's state, not from which event fired.
        /// </summary>
        private void OnSimChanged(ObjectGuid objectGuid)
        {
            RefreshPanel(false);
        }

        private void OnShowPanel()
        {
            RefreshPanel( false );
        }

        private void OnHidePanel()
        {
            RefreshPanel(false);
        }

        private void OnCompetitionStandingUpdated(IBotCompetitionInteractionInstance competitionInstance)
        {
            // Reference check drops updates for any competition other than the displayed one. The
            // player's row glows only when the competition reports a change of position.
            if (mCurrentCompetition == competitionInstance)
            {
                RepopulateStandingsTable(mCurrentCompetition, mCurrentCompetition.PlayerHasChangedPosition);
            }
        }

        private void OnTriggerProgressBarGlowEvent(IBotCompetitionInteractionInstance competitionInstance)
        {
            if (mCurrentCompetition == competitionInstance)
            {
                // The handler is attached before the window is shown, so the end of this fade
                // hides the glow again.
                mProgressBarGlowWindow.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
                mProgressBarGlowWindow.Visible = true;
            }
        }

        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            if (mCurrentCompetition != null)
            {
                // Progress is polled every tick instead of arriving by event. The handler is
                // attached only while a competition is displayed.
                mFillBarController.Value = mCurrentCompetition.PercentageOfRaceComplete;
            }
        }

        private void OnPaceSelectionChange( WindowBase sender, UISelectionChangeEventArgs eventArgs )
        {
            if (mCurrentCompetition != null && mCurrentCompetition.ShouldShowCompetitionPanel)
            {
                // The selected entry index is written as the pace, matching the order the entries
                // were added in Init.
                mCurrentCompetition.CurrentPace = (byte) mPaceComboBox.CurrentSelection;
            }
        }

        private void OnTonesBoxTooltipSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Uses the index of the entry under the pointer, so the tooltip follows the hovered
            // entry rather than the committed selection.
            string description = mPaceComboBox.EntryTags[(int)eventArgs.NewIndex] as string;
            if (description != null)
            {
                SetupTooltipText(description);
            }
        }

        private void OnFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            // Acts only when the glow ended visible. The handler is removed before hiding, so each
            // trigger hides the glow once.
            if (sender.Visible)
            {
                mProgressBarGlowWindow.FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
                mProgressBarGlowWindow.Visible = false;
            }
        }

        private void OnTonesBoxOpened(WindowBase sender, UIComboBoxOpenedEventArgs eventArgs)
        {
            // The pace description tooltip is visible only while the dropdown list is open.
            mPaceTooltipText.Visible = eventArgs.ComboBoxOpened;
        }

        private void SetupTooltipText(string description)
        {
            mPaceTooltipText.Caption = description;
            // The text is sized to its caption first. If that comes out wider than the layout
            // width, the right edge is pulled back to TopLeft.x plus that width and the bottom is
            // kept. For example, with a layout width of 200 and a caption measuring 320, the area
            // becomes 200 wide before the second AutoSize.
            mPaceTooltipText.AutoSize(false);

            Rect textRect = mPaceTooltipText.Area;
            if (textRect.Width > mOriginalTooltipWidth)
            {
                mPaceTooltipText.Area = new Rect(mPaceTooltipText.Position,
                    new Vector2(mPaceTooltipText.Area.TopLeft.x + mOriginalTooltipWidth, mPaceTooltipText.Area.BottomRight.y));
            }
            mPaceTooltipText.AutoSize(true);
        }

        private void RefreshPanel(bool doGlowEffect)
        {
            // The model is asked each time, so a competition that has ended or should no longer
            // show drops into the hide branch.
            IBotCompetitionInteractionInstance currentCompetition = mHudModel.GetCurrentBotCompetitionInteraction();

            if (currentCompetition != null && currentCompetition.ShouldShowCompetitionPanel)
            {
                // Refilling happens only when the competition changes. For the same competition,
                // standings arrive by event and progress by tick.
                if (mCurrentCompetition != currentCompetition)
                {
                    // Removed before being added again below, so the tick handler is never
                    // attached twice.
                    Tick -= OnTick;
                    mCurrentCompetition = currentCompetition;
                    mTitleTextWin.Caption = currentCompetition.CompetitionName;
                    mTitleDescriptionWin.Caption = currentCompetition.CompetitionDescription;
                    // The stored pace is both the combo index and the index into EntryTags for the
                    // initial tooltip text.
                    byte currentPace = currentCompetition.CurrentPace;
                    mPaceComboBox.CurrentSelection = currentPace;

                    string description = mPaceComboBox.EntryTags[currentPace] as string;
                    if (description != null)
                    {
                        SetupTooltipText(description);
                    }

                    ImageDrawable image = mSimImageWin.Drawable as ImageDrawable;
                    image.Image = UIManager.LoadUIImage(currentCompetition.CompetitionThumbnail);
                    mSimImageWin.Invalidate();
                    mFillBarController.Value = currentCompetition.PercentageOfRaceComplete;
                    RepopulateStandingsTable(currentCompetition, doGlowEffect);
                    mPaceComboBox.Visible = true;
                    Tick += OnTick;

                    // Hooks the standings and glow events only when coming from hidden. The hide
                    // branch unhooks them together with hiding, so switching between competitions
                    // while visible keeps one subscription.
                    if (Visible == false)
                    {
                        mHudModel.BotCompetitionStandingEvent += new BotCompetitionStandingsChanged(OnCompetitionStandingUpdated);
                        mHudModel.TriggerBotCompetitionProgressBarGlowEvent += new BotCompetitionStandingsChanged(OnTriggerProgressBarGlowEvent);
                        Visible = true;
                    }
                }
            }
            else
            {
                // Reached when there is no competition or it says not to show. The panel state is
                // reset so the next competition takes the full fill path above.
                mPaceComboBox.Visible = false;
                mCurrentCompetition = null;
                mHudModel.BotCompetitionStandingEvent -= new BotCompetitionStandingsChanged(OnCompetitionStandingUpdated);
                mHudModel.TriggerBotCompetitionProgressBarGlowEvent -= new BotCompetitionStandingsChanged(OnTriggerProgressBarGlowEvent);
                mProgressBarGlowWindow.Visible = false;
                Tick -= OnTick;
                Visible = false;
            }
        }

        /// <summary>
        /// The competitor list excludes the player's bot, which is inserted at the one-based
        /// PlayerPosition. With competitors A, B, C and position 2, rows come out as A (place 0),
        /// player (1), B (2), C (3). On the player's pass traverser does not advance, so the loop
        /// runs one extra time.
        /// </summary>
        private void RepopulateStandingsTable(IBotCompetitionInteractionInstance ii, bool doGlowEffect)
        {
            mStandingsTableContainer.Clear();
            string[,] competitors = ii.Competitors;
            int kRecordCount = competitors.GetLength(0);
            int traverser = 0;
            int place = 0;

            CompetitorRowController playerRow = null;

            while (traverser < kRecordCount)
            {
                TableRow currentRow = mStandingsTableContainer.CreateRow();
                CompetitorRowController rowController = null;
                // The null check inserts the player once, because traverser stays the same on that
                // pass and the position test would match again.
                if (playerRow == null && ii.PlayerPosition - 1 == traverser)
                {
                    // Passing false keeps the cell fill colour, which marks the player's row.
                    // Competitor rows get a transparent fill.
                    rowController = new CompetitorRowController(currentRow, mStandingsTableContainer, place, ii.BotDescription.FullName, false);
                    playerRow = rowController;
                }
                else
                {
                    rowController = new CompetitorRowController(currentRow, mStandingsTableContainer, place, competitors[traverser, 0], true);
                    traverser++;
                }

                place++;
                currentRow.RowController = rowController;
                mStandingsTableContainer.AddRow(currentRow);
            }

            // The same fallback appends the player when PlayerPosition lies outside 1 through the
            // competitor count, for example 0.
            if (playerRow == null) // player is in last place
            {
                TableRow newRow = mStandingsTableContainer.CreateRow();
                CompetitorRowController rowController = new CompetitorRowController(newRow, mStandingsTableContainer, place, ii.BotDescription.FullName, false);
                newRow.RowController = rowController;
                playerRow = rowController;
                mStandingsTableContainer.AddRow(newRow);
            }

            if (doGlowEffect)
            {
                // The player's row is never null here, because the fallback above always assigns
                // one.
                playerRow.StartGlowEffect();
            }
        }

        public class CompetitorRowController
        {
            public enum ColumnIds
            {
                kPlace = 0,
                kBot = 1
            }

            TableRow mRow;
            TableContainer mTable;

            /// <summary>
            /// Builds the two cells of a row: column 0 holds the localized place caption, sorted by
            /// the numeric place, and column 1 holds the bot's name.
            /// </summary>
            public CompetitorRowController(TableRow row, TableContainer table, int place, string bot, bool removeHighlight)
            {
                mRow = row;
                mTable = table;

                List<CellController> controllers = mRow.CellControllers;
                List<WindowBase> cellWindows = mRow.CellWindows;

                WindowBase window = cellWindows[(int)ColumnIds.kPlace];
                TableTextWithGlow placeText = new TableTextWithGlow(window);
                placeText.Entry = sPlacesLocalizationText[(int)place];
                placeText.SortValue = place;
                controllers.Add((CellController)placeText);
                if (removeHighlight)
                {
                    window.FillColor = Color.Transparent;
                }

                window = cellWindows[(int)ColumnIds.kBot];
                TableTextWithGlow botText = new TableTextWithGlow(window);
                botText.Entry = bot;
                controllers.Add((CellController)botText);
                if (removeHighlight)
                {
                    window.FillColor = Color.Transparent;
                }

                // Hooked so the row can stop its cell glows and unhook itself when the table
                // deletes it, for example on Clear.
                mRow.RowChanged += new TableRow.TableCellChangedEventHandler(OnRowChanged);
            }

            private void OnRowChanged(TableRow.UpdateFlags flag)
            {
                // Reacts only to the delete flag among the update flags, then detaches itself and
                // stops any running glow.
                if ((flag & TableRow.UpdateFlags.kDeleteThis) != 0)
                {
                    mRow.RowChanged -= new TableRow.TableCellChangedEventHandler(OnRowChanged);

                    foreach (CellController cell in mRow.CellControllers)
                    {
                        TableTextWithGlow glowCell = cell as TableTextWithGlow;
                        if (glowCell != null)
                        {
                            glowCell.StopEffect();
                        }
                    }
                }
            }

            /// <summary>
            /// Fades in the glow child of each cell whose controller is a TableTextWithGlow.
            /// </summary>
            public void StartGlowEffect()
            {
                foreach (CellController cell in mRow.CellControllers)
                {
                    TableTextWithGlow glowCell = cell as TableTextWithGlow;
                    if (glowCell != null)
                    {
                        glowCell.StartEffect();
                    }
                }
            }
        }

        public class TableTextWithGlow : TableTextController
        {
            WindowBase mGlowEffectWin;
            float mDefaultWidth;

            public TableTextWithGlow( WindowBase window ) : base( window )
            {
                // Width the cell was laid out with. ForceAutosize compares the caption's natural
                // width against it.
                mDefaultWidth = window.Area.Width;
                // The glow overlay is the cell child with ID 2, found with a recursive search.
                mGlowEffectWin = window.GetChildByID(0x00000002, true);
            }

            public override float ForceAutosize(float newHeight)
            {
                // The text is sized to its caption only to measure it, then its old area is
                // restored, so the cell never grows. If it measures 150 against a default of 120,
                // the full caption goes into the tooltip, otherwise the tooltip is cleared. The
                // method always returns 0.
                Rect oldArea = mText.Area;
                mText.AutoSize(false);
                if (mText.Area.Width > mDefaultWidth)
                {
                    mText.TooltipText = mText.Caption;
                }
                else
                {
                    mText.TooltipText = String.Empty;
                }

                mText.Area = oldArea;
                return 0.0f;
            }

            public void StartEffect()
            {
                // Same pattern as the panel's progress glow: hook the fade end, then show, so the
                // glow hides itself once the fade-in completes.
                mGlowEffectWin.FadeTransitionFinished +=new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
                mGlowEffectWin.Visible = true;
            }

            private void OnFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
            {
                if (sender.Visible)
                {
                    StopEffect();
                }
            }
            public void StopEffect()
            {
                // Reached from the fade end and from row deletion. Unhooking first stops the hide
                // from starting another pass through the handler.
                mGlowEffectWin.FadeTransitionFinished -= new UIEventHandler<UIHandledEventArgs>(OnFadeTransitionFinished);
                mGlowEffectWin.Visible = false;
            }
        }
    }
}
