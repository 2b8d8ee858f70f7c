/*
 * Shows a modal, paged list of the user's store manifest items with their install or download
 * status, and turns native messages about downloads into queued status updates. The constructor
 * asks for the manifest file, reads it into mRecordList, sorts the records by status, and
 * RepopulateGrid copies one batch into mPageList and streams it into the table row by row. The
 * static message handler queues progress messages while the dialog is active and handles refresh,
 * failure and idle messages. OnTick then closes the loading dialog, updates the range captions,
 * applies batch navigation requested by button clicks, and on every tenth tick applies the queued
 * progress to records and rows before raising DashboardStateUpdate. Most flags are static and
 * shared by the handler and the open instance, so the sort directions and the download queue
 * outlive any single dashboard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Sims3.SimIFace;
using Sims3.UI;
using Simulator = Sims3.SimIFace.Simulator;
using System.Runtime.CompilerServices;

namespace Sims3.UI
{
    /// <summary>
    /// Modal dialog built from the "DownloadDashboard" layout; only one instance is tracked at a
    /// time, through mInstance.
    /// </summary>
    public class DownloadDashboard : Sims3.UI.ModalDialog
    {
        private const string kLayoutName = "DownloadDashboard";

        private const int kWinExportID = 1;

        /// <summary>
        /// One batch holds VisibleRows times this many records; with 8 visible rows, a batch is 80
        /// records.
        /// </summary>
        private const int kPagesPerBatch = 10;

        private const char kDelimiterSemiColon = ';';

        private const char kDelimiterSpace = ' ';

        private const string kDelimiterHex = "0x";
        
        /// <summary>
        /// The handler decodes these only after splitting the message on ';', so escaped separators
        /// inside a description cannot break the field boundaries.
        /// </summary>
        private const string kEscapeSequenceComma = "%2C";

        private const string kEscapeSequenceSemiColon = "%3B";

        /// <summary>
        /// Set by the next and previous batch buttons and consumed on the next tick, where the
        /// batch actually changes.
        /// </summary>
        private static bool mNextBatchClicked = false;

        private static bool mPreviousBatchClicked = false;

        /// <summary>
        /// True from the end of the constructor until StartModal returns in Show; progress messages
        /// are queued only while it is set.
        /// </summary>
        private static bool mActive = false;

        /// <summary>
        /// Download queue keyed by OFB id string. ReadManifestRecords marks uninstalled items found
        /// here as queued and drops installed ones, and OnTick drops an id once its progress
        /// reaches 100. It is created lazily by the constructor and survives between openings.
        /// </summary>
        public static Dictionary<string, bool> mObjectsQueuedForDownload = null;

        /// <summary>
        /// Counts ticks since opening: the first tick is skipped, the loading dialog closes on the
        /// third, and progress is processed on multiples of ten.
        /// </summary>
        private int mTickCounter;

        /// <summary>
        /// Row count at the last loading-caption update, so the caption is rebuilt only while rows
        /// are still being added.
        /// </summary>
        private int mLastDisplayedLoadCount;

        /// <summary>
        /// One-based start of the last object range shown, so the caption is rewritten only when
        /// the visible start moves.
        /// </summary>
        private int mLastDisplayedObjectRangeStart;

        /// <summary>
        /// Set by ReadManifestRecords when a record is in the InventoryUpdated state; OnTick copies
        /// it into the load loop window's visibility.
        /// </summary>
        private bool mAnimationEnabled;

        /// <summary>
        /// Music mode returned when the store music loop started; it is handed back to stop the
        /// loop on close or cancel.
        /// </summary>
        private int mPreviousMusicMode;

        /// <summary>
        /// All manifest records in the current sort order; mPageList is the slice for the current
        /// batch, and table row j is expected to show mPageList[j].
        /// </summary>
        private List<DDRecord> mRecordList = new List<DDRecord>();

        private List<DDRecord> mPageList = new List<DDRecord>();

        private TableContainer mTableContainer;

        /// <summary>
        /// Zero-based index into mRecordList where the current batch starts; it moves in whole
        /// batches and is clamped at zero.
        /// </summary>
        private int mFirstIndex;

        /// <summary>
        /// Escape is ignored until this counts down to zero, one step per tick; each loaded row
        /// resets it to 10, so cancel stays locked while rows stream in and for a few ticks
        /// afterwards.
        /// </summary>
        private int mEscLockout = 10;

        /// <summary>
        /// Set to true when the dashboard is left through the close button or through cancel.
        /// </summary>
        private bool mResult;

        /// <summary>
        /// Filled by message 17 only while the dashboard is active, then drained and cleared on
        /// every tenth tick.
        /// </summary>
        public static List<DDPercentCompleteMessage> mPercentCompleteMessageList = new List<DDPercentCompleteMessage>();

        /// <summary>
        /// Set by the constructor and cleared by OnEnd and the finalizer; the static message
        /// handler reaches the open dashboard through it.
        /// </summary>
        public static DownloadDashboard mInstance = null;

        /// <summary>
        /// Request to rebuild the batch and object range captions on the next tick; each tick
        /// clears it at its end.
        /// </summary>
        private static bool mRefreshTextDisplay = false;

        /// <summary>
        /// Request to reload row thumbnails after new content is installed; RepopulateGrid drops it
        /// because it recreates the rows anyway.
        /// </summary>
        private static bool mbRefreshIconDisplay = false;

        /// <summary>
        /// True while the "Loading" progress dialog is up; close and cancel are ignored while it is
        /// set.
        /// </summary>
        private static bool mProgressDialogActive = false;

        private static bool mEnable = true;

        /// <summary>
        /// Set when the last processed progress message reports an install error, and reset each
        /// time a dashboard opens; it keeps the options button showing the exclamation icon.
        /// </summary>
        private static bool mDownloadErrorOccured = false;

        private static DDStatus.DDState mLastState = DDStatus.DDState.kDDStatus_Idle;

        /// <summary>
        /// Sort direction multipliers, each 1 or -1. A column sorts with its current multiplier and
        /// then flips it, so clicking the same column twice reverses the order, while the other
        /// columns are reset to 1.
        /// </summary>
        private static int gbSortShortDescriptionForward = 1;

        private static int gbSortPurchaseDateForward = 1;

        private static int gbSortBuyerNameForward = 1;

        private static int gbSortStatusForward = 1;

        private static DownloadDashboard.IGSDashboardUpdated mDashboardStateUpdate;

        /// <summary>
        /// Orders records by state value, then by newest purchase first, then by description, with
        /// the whole order scaled by gbSortStatusForward.
        /// </summary>
        private static Comparison<DDRecord> Sort_Status = delegate(DDRecord rec1, DDRecord rec2)
        {
            if (rec1.mStatus.mState != rec2.mStatus.mState)
            {
                if (rec1.mStatus.mState < rec2.mStatus.mState)
                {
                    return -1 * gbSortStatusForward;
                }
                return gbSortStatusForward;
            }

            // The arguments are swapped here, so with a multiplier of 1 the newer purchase sorts
            // before the older one.
            int dateCompare = rec2.mPurchase.PurchaseDate.CompareTo(rec1.mPurchase.PurchaseDate);
            if (dateCompare != 0)
            {
                return dateCompare * gbSortStatusForward;
            }

            return rec1.mItem.ShortDescription.CompareTo(rec2.mItem.ShortDescription) * gbSortStatusForward;
        };

        /// <summary>
        /// Compares descriptions as strings, so equal names return 0 and the rest are ordered by
        /// CompareTo, scaled by the column's multiplier.
        /// </summary>
        private static Comparison<DDRecord> Sort_ShortDescription = delegate(DDRecord rec1, DDRecord rec2)
        {
            if (rec1.mItem.ShortDescription == rec2.mItem.ShortDescription)
            {
                return 0;
            }
            return rec1.mItem.ShortDescription.CompareTo(rec2.mItem.ShortDescription) * gbSortShortDescriptionForward;
        };

        private static Comparison<DDRecord> Sort_PurchaseDate = delegate(DDRecord rec1, DDRecord rec2)
        {
            if (rec1.mPurchase.PurchaseDate == rec2.mPurchase.PurchaseDate)
            {
                return 0;
            }
            return rec1.mPurchase.PurchaseDate.CompareTo(rec2.mPurchase.PurchaseDate) * gbSortPurchaseDateForward;
        };

        private static Comparison<DDRecord> Sort_BuyerName = delegate(DDRecord rec1, DDRecord rec2)
        {
            if (rec1.mPurchase.BuyerName == rec2.mPurchase.BuyerName)
            {
                return 0;
            }
            return rec1.mPurchase.BuyerName.CompareTo(rec2.mPurchase.BuyerName) * gbSortBuyerNameForward;
        };

        /// <summary>
        /// Null whenever no dashboard is open.
        /// </summary>
        public static DownloadDashboard Instance
        {
            get
            {
                return DownloadDashboard.mInstance;
            }
        }

        public bool Result
        {
            get
            {
                return this.mResult;
            }
        }

        public static bool Enable
        {
            get
            {
                return DownloadDashboard.mEnable;
            }
        }

        /// <summary>
        /// True only after an install error was processed during the current or last opening;
        /// opening the dashboard resets it to false.
        /// </summary>
        public static bool DownloadErrorClearedByGoingToDownloadDashboard
        {
            get
            {
                return DownloadDashboard.mDownloadErrorOccured;
            }
        }

        /// <summary>
        /// The accessors are synchronized. Subscribers are invoked on message 20 and after each
        /// batch of progress messages in OnTick.
        /// </summary>
        public static event DownloadDashboard.IGSDashboardUpdated DashboardStateUpdate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DownloadDashboard.mDashboardStateUpdate += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DownloadDashboard.mDashboardStateUpdate -= value;
            }
        }

        public static DDStatus.DDState LastDashboardState
        {
            get
            {
                return DownloadDashboard.mLastState;
            }
            set
            {
                DownloadDashboard.mLastState = value;
            }
        }

        /// <summary>
        /// Opens only when modal dialogs are enabled and the user is logged in. StartModal runs the
        /// dialog until it ends, then mActive is cleared so later progress messages are no longer
        /// queued, and leaving the using block disposes the dialog, which unhooks the
        /// content-installed event.
        /// </summary>
        public static void Show()
        {
            bool bIsLoggedIn = SocialFeaturesUIManager.IsLoggedIn();

            if (ModalDialog.EnableModalDialogs)
            {
                if (bIsLoggedIn)
                {
                    using (DownloadDashboard ddd = new DownloadDashboard())
                    {
                        ddd.StartModal();
                        DownloadDashboard.mActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Message 17 carries ';'-separated fields: an OFB id, a percentage, optionally
        /// space-separated hex content types, and a description. For example, "id;45" queues 45%
        /// for that id while the dashboard is active. Message 18 reloads the grid, 19 reports a
        /// failure, and 20 resets the state to idle.
        /// </summary>
        public static void DownloadDashboardMessageHandler(int messageId, string text)
        {
            switch (messageId)
            {
                case 17:
                    {
                        string[] strSplit = text.Split(DownloadDashboard.kDelimiterSemiColon);
                        string msgOfbId = strSplit[0];
                        int percentComplete = 0;
                        // When the percentage does not parse, the case falls through to the break
                        // and nothing happens.
                        if (int.TryParse(strSplit[1], out percentComplete) == true)
                        {
                            if (DownloadDashboard.mActive == true)
                            {
                                mPercentCompleteMessageList.Add(new DDPercentCompleteMessage(msgOfbId, percentComplete));

                            }

                            // Content types are examined only when at least four fields exist,
                            // because the description in field 3 is read below.
                            if (3 < strSplit.Length)
                            {

                                string[] ContentTypes;
                                ContentTypes = strSplit[2].Split(DownloadDashboard.kDelimiterSpace);

                                foreach (string type in ContentTypes)
                                {
                                    string _type1 = type;
                                    // The "0x" prefix is stripped because NumberStyles.HexNumber
                                    // does not accept a prefix.
                                    string _type2 = _type1.Replace(DownloadDashboard.kDelimiterHex, "");
                                    int _type3=0;
                                    if (int.TryParse(_type2, (NumberStyles.HexNumber), null, out _type3) == true)
                                    {
                                        // Only EP2 and EP3 content types raise a world
                                        // notification; any other parsed type does nothing.
                                        switch ((Sims3Launcher.S3L_ContentType)_type3)
                                        {
                                            case Sims3Launcher.S3L_ContentType.EP2:
                                            case Sims3Launcher.S3L_ContentType.EP3:
                                                {
                                                    Sims3.UI.GameEntry.MainMenu.FsiWorldStatus status = Sims3.UI.GameEntry.MainMenu.FsiWorldStatus.None;
                                                    
                                                    // Only 1 (start) and 100 (done) map to a status; any
                                                    // other percentage leaves None, so no notification
                                                    // is sent.
                                                    switch (percentComplete)
                                                    { 
                                                        case 1: //start
                                                            {
                                                                status = Sims3.UI.GameEntry.MainMenu.FsiWorldStatus.DownloadStarted;
                                                                break;
                                                            }
                                                        case 100: //done
                                                            {
                                                                status = Sims3.UI.GameEntry.MainMenu.FsiWorldStatus.DownloadDone;
                                                                break;
                                                            }
                                                        default://no status supplied
                                                            break;
                                                    }

                                                    if (status != Sims3.UI.GameEntry.MainMenu.FsiWorldStatus.None)
                                                    {
                                                        //Text content received from 3rd party contains esacpe sequences for special characters we need to replace
                                                        //esacpe sequence %2C represents a comma
                                                        //esacpe sequence %3B represents a semi-colon
                                                        string _desc = ReplaceEscapeSequence(strSplit[3]);
                                                        Sims3.UI.GameEntry.MainMenu.TriggerFsiWorldNotification(new Sims3.UI.GameEntry.MainMenu.FsiNotificationHelper()
                                                        {
                                                            Status = status,
                                                            Text = _desc,
                                                            ContentType = (Sims3Launcher.S3L_ContentType)_type3 
                                                        });    
                                                    }

                                                    break;
                                                }
                                        }
                                        // Returns after the first token that parses as hex,
                                        // whether or not it matched, so later tokens are never
                                        // examined.
                                        return;
                                    }
                                }
                            }
                            return;
                        }
                    }
                    break;
                // Reloads the manifest into the open dashboard. Sorting resets to status order,
                // but mFirstIndex stays where it was.
                case 18:
                    {
                        if (Instance != null)
                        {
                            Instance.ReadManifestRecords();
                            Instance.RepopulateGrid();
                        }
                    }
                    break;
                // On failure, closes the loading dialog, ends the dashboard and schedules the
                // failure dialog as a one-shot simulator task instead of showing it inside this
                // handler.
                case 19:
                    {
                        ProgressDialog.Close();
                        DownloadDashboard.mProgressDialogActive = false;

                        Instance.EndDialog(0);
                        Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(DDFailureDialog));
                    }
                    break;
                // Resets the shared state to idle and notifies subscribers, for example so an
                // options button can refresh its icon.
                case 20:
                    {
                        DownloadDashboard.LastDashboardState = DDStatus.DDState.kDDStatus_Idle;

                        if (mDashboardStateUpdate != null)
                        {
                            mDashboardStateUpdate();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged; otherwise "a%2Cb%3Bc" becomes "a,b;c".
        /// </summary>
        private static string ReplaceEscapeSequence(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            string retVal = input.Replace(kEscapeSequenceComma, ",");
            retVal = retVal.Replace(kEscapeSequenceSemiColon, ";");

            return retVal;
        }

        /// <summary>
        /// When the in-game browser is enabled, shows the missing-credentials message and schedules
        /// the store to open; otherwise shows the variant of the message for the case without a
        /// store.
        /// </summary>
        public static void DDFailureDialog()
        {
            if (Sims3.UI.InGameBrowser.Enable == true)
            {
                SimpleMessageDialog.Show(Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("IGS/Ui/Caption/DownloadDashboard:Failure"), Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("IGS/Ui/Caption/DownloadDashboard:NoCredentials"));
                Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(StartInGameStore));
            }
            else
            {
                SimpleMessageDialog.Show(Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("IGS/Ui/Caption/DownloadDashboard:FailureNoInGameStore"), Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("IGS/Ui/Caption/DownloadDashboard:NoCredentialsNoInGameStore"));
            }
        }

        public static void StartInGameStore()
        {
            Sims3.UI.InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");                                              
        }

        /// <summary>
        /// Updates an options button outside the dashboard. It expects the button's MultiDrawable
        /// to hold an icon at index 1, which shows an exclamation overlay after an install error
        /// and an ellipsis otherwise. The load loop window is visible only while the last state is
        /// InventoryUpdated, and the button is invalidated so it redraws.
        /// </summary>
        public static void UpdateOptionsButtonDisplay(Button optionButton, Window loadLoopAnimWindow)
        {
            DDStatus.DDState state = DownloadDashboard.LastDashboardState;

            if (optionButton != null)
            {
                MultiDrawable multiDrawable = optionButton.Drawable as MultiDrawable;
                if (multiDrawable != null)
                {
                    bool showAnimation = false;
                    IconDrawable iconDrawable = multiDrawable[1] as IconDrawable;
                    if (iconDrawable != null)
                    {
                        if (state == DDStatus.DDState.kDDStatus_InventoryUpdated)
                        {
                            showAnimation = true;
                        }

                        if (state == DDStatus.DDState.kDDStatus_InstallNow_Error || DownloadDashboard.DownloadErrorClearedByGoingToDownloadDashboard == true)
                        {
                            iconDrawable.Image = Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("exclaimation_overlay", 0));
                        }
                        else if (DownloadDashboard.DownloadErrorClearedByGoingToDownloadDashboard == false)
                        {
                            iconDrawable.Image = Sims3.UI.UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("mm_i_elipses_r2", 0));
                        }
                    }

                    if (loadLoopAnimWindow != null)
                    {
                        if (showAnimation == true)
                        {
                            if (loadLoopAnimWindow.Visible == false)
                            {
                                loadLoopAnimWindow.Visible = true;
                            }
                        }
                        else
                        {
                            loadLoopAnimWindow.Visible = false;
                        }
                    }
                }
                optionButton.Invalidate();
            }
        }

        /// <summary>
        /// Requests the manifest file, then, if the layout loaded, prepares the download queue,
        /// hooks the tick and content-installed events, wires the buttons, starts the store music
        /// and shows a loading dialog that OnTick closes on the third tick. mActive is set at the
        /// end even when the window is missing.
        /// </summary>
        protected DownloadDashboard() : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            DownloadDashboard.mInstance = this;
            Sims3.SimIFace.OnlineFeatures.GetStoreManifestFile();

            if (mModalDialogWindow != null)
            {
                if (mObjectsQueuedForDownload == null)
                {
                    mObjectsQueuedForDownload = new Dictionary<string, bool>();
                }

                mModalDialogWindow.CenterInParent();
                mModalDialogWindow.Tick += OnTick;
                UIManager.NewContentInstalled += OnNewContentInstalled;

                // Walks every navigation ID: the close button ends the dialog, next and previous
                // set batch flags, and all of them play a click sound on mouse down.
                foreach (NavigationControlID id in Enum.GetValues(typeof(NavigationControlID)))
                {
                    Button button = mModalDialogWindow.GetChildByID((uint)id, true) as Button;
                    if (button != null)
                    {
                        if (id == NavigationControlID.kCloseButtonID)
                        {
                            button.Click += OnCloseButtonClick;
                        }
                        else
                        {
                            button.Click += OnNavigationButtonClick;
                        }
                        button.MouseDown += OnNavigationButtonMouseDown;
                    }
                }

                // Ok, cancel and the default selection all point at the close button.
                OkayID = (uint)NavigationControlID.kCloseButtonID;
                CancelID = (uint)NavigationControlID.kCloseButtonID;
                SelectedID = (uint)NavigationControlID.kCloseButtonID;

                mPreviousMusicMode = Sims3.UI.Responder.Instance.HudModel.StartInGameStoreMusicLoopAudio();

                ILocalizationModel localization = Sims3.UI.Responder.Instance.LocalizationModel;
                ProgressDialog.Show(localization.LocalizeString("Ui/Caption/Options:Loading"), false);
                DownloadDashboard.mProgressDialogActive = true;

                mTableContainer = mModalDialogWindow.GetChildByID((uint)ControlID.kTableContainer, true) as TableContainer;
                if (mTableContainer != null)
                {
                    mTableContainer.mSortDelegate = SortDelegate;
                    // -1 leaves no row selected.
                    mTableContainer.SelectedItem = -1;
                    mTableContainer.TableChanged += OnTableChanged;
                    mTableContainer.ToolTipUseDefault = false;
                    mTableContainer.ToolTipStartTime = 0.1f;
                    ReadManifestRecords();
                    RepopulateGrid();
                }
            }

            DownloadDashboard.mActive = true;
            DownloadDashboard.mDownloadErrorOccured = false;
        }

        /// <summary>
        /// The finalizer clears the static reference as well, in addition to OnEnd.
        /// </summary>
        ~DownloadDashboard()
        {
            DownloadDashboard.mInstance = null;
        }

        /// <summary>
        /// Unhooks the content-installed handler so the closed dashboard no longer receives install
        /// events.
        /// </summary>
        public override void Dispose()
        {
            UIManager.NewContentInstalled -= OnNewContentInstalled;
            base.Dispose();
        }

        /// <summary>
        /// Column 1 sorts by description, 2 by buyer, 3 by purchase date, and 4 or any other value
        /// by status. Each sort uses the current multiplier, then flips it and resets the other
        /// multipliers to 1. The grid is rebuilt at the same mFirstIndex, so the same batch
        /// position shows the re-sorted records.
        /// </summary>
        private void SortDelegate(int column)
        {
            switch (column)
            {
                case 1:
                    mRecordList.Sort(Sort_ShortDescription);
                    gbSortShortDescriptionForward = -gbSortShortDescriptionForward;
                    gbSortPurchaseDateForward = 1;
                    gbSortBuyerNameForward = 1;
                    gbSortStatusForward = 1;
                    break;
                case 2:
                    mRecordList.Sort(Sort_BuyerName);
                    gbSortShortDescriptionForward = 1;
                    gbSortPurchaseDateForward = 1;
                    gbSortBuyerNameForward = -gbSortBuyerNameForward;
                    gbSortStatusForward = 1;
                    break;
                case 3:
                    mRecordList.Sort(Sort_PurchaseDate);
                    gbSortShortDescriptionForward = 1;
                    gbSortPurchaseDateForward = -gbSortPurchaseDateForward;
                    gbSortBuyerNameForward = 1;
                    gbSortStatusForward = 1;
                    break;
                case 4:
                default:
                    mRecordList.Sort(Sort_Status);
                    gbSortShortDescriptionForward = 1;
                    gbSortPurchaseDateForward = 1;
                    gbSortBuyerNameForward = 1;
                    gbSortStatusForward = -gbSortStatusForward;
                    break;
            }
            RepopulateGrid();
        }

        /// <summary>
        /// Only sets a flag; the thumbnails are reloaded on the next tick.
        /// </summary>
        private void OnNewContentInstalled(string message)
        {
            DownloadDashboard.mbRefreshIconDisplay = true;
        }

        /// <summary>
        /// Numbers the rows from one across the whole list: with mFirstIndex at 80, the first row
        /// shows "81". Rows without a controller are skipped and use no number.
        /// </summary>
        private void OnTableChanged()
        {
            int itemIndex = mFirstIndex + 1;
            int rowCount = mTableContainer.NumberRows;
            for (int i = 0; i < rowCount; i++)
            {
                TableRow row = mTableContainer.GetRow(i);
                DownloadDashboardInventoryRowController rowController = (DownloadDashboardInventoryRowController)row.RowController;
                if (rowController != null)
                {
                    rowController.ItemIndex = itemIndex.ToString();
                    itemIndex++;
                }
            }
            DownloadDashboard.mRefreshTextDisplay = true;
        }

        /// <summary>
        /// Per-frame driver for the dashboard: it closes the loading dialog, refreshes the
        /// captions, applies batch navigation, processes queued progress and refreshes the
        /// animation and thumbnails, then clears the one-shot refresh flags.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            mTickCounter++;
            // The first tick does nothing.
            if (mTickCounter <= 1)
            {
                return;
            }

            // Closing the loading dialog here lifts the block on close and cancel.
            if (mTickCounter == 3)
            {
                ProgressDialog.Close();
                DownloadDashboard.mProgressDialogActive = false;
            }

            if (mEscLockout > 0)
            {
                mEscLockout--;
            }

            ILocalizationModel localization = Sims3.UI.Responder.Instance.LocalizationModel;

            if (mTableContainer != null)
            {
                // Recomputed only when the row count changes while rows are loading. With
                // mFirstIndex at 0 and 12 rows loaded, rangeEnd is 1 + 12 + 1, giving "1-14". The
                // caption hides once every page row is in the table.
                if (mLastDisplayedLoadCount != mTableContainer.NumberRows)
                {
                    mLastDisplayedLoadCount = mTableContainer.NumberRows;
                    Text loadingText = mModalDialogWindow.GetChildByID((uint)ControlID.kLoadingRangeTextID, true) as Text;
                    if (loadingText != null)
                    {
                        int rangeStart = mFirstIndex + 1;
                        int rangeEnd = rangeStart + mTableContainer.NumberRows + 1;
                        string caption = localization.LocalizeString("IGS/Ui/Caption/DownloadDashboard:LoadingObject") + " " + rangeStart + "-" + rangeEnd;
                        if (mTableContainer.NumberRows != mPageList.Count)
                        {
                            loadingText.Caption = caption;
                            loadingText.Visible = true;
                        }
                        else
                        {
                            loadingText.Visible = false;
                        }
                    }
                }

                if (DownloadDashboard.mRefreshTextDisplay)
                {
                    Text batchText = mModalDialogWindow.GetChildByID((uint)ControlID.kBatchRangeTextID, true) as Text;
                    if (batchText != null)
                    {
                        // With 8 visible rows, a batch is 80 records. An mFirstIndex of 80 gives
                        // batch 80 / 80 + 1 = 2, and 150 records give 150 / 80 + 1 = 2 batches.
                        int recordsPerBatch = (int)mTableContainer.VisibleRows * kPagesPerBatch;
                        int currentBatch = mFirstIndex / recordsPerBatch + 1;
                        int batchCount = mRecordList.Count / recordsPerBatch + 1;
                        string caption = localization.LocalizeString("IGS/Ui/Caption/DownloadDashboard:Batch") + " " + currentBatch + " " + localization.LocalizeString("IGS/Ui/Caption/DownloadDashboard:BatchOf") + " " + batchCount;
                        // The batch caption is shown only when there is more than one batch.
                        if (batchCount > 1)
                        {
                            batchText.Caption = caption;
                            batchText.Visible = true;
                        }
                        else
                        {
                            batchText.Visible = false;
                        }
                    }
                }

                // Converts the first visible table row to a one-based index in the full list. In a
                // batch starting at 80, scrolled to row 5 with 8 visible rows and 150 records,
                // this reads "86-93 (150)". The last index is clamped to the record count.
                if (DownloadDashboard.mRefreshTextDisplay)
                {
                    int firstVisibleRow = 0;
                    int firstVisibleColumn = 0;
                    mTableContainer.GetFirstVisibleCell(ref firstVisibleColumn, ref firstVisibleRow);
                    firstVisibleRow += mFirstIndex;
                    int lastVisibleRow = firstVisibleRow + (int)mTableContainer.VisibleRows;
                    if (lastVisibleRow > mRecordList.Count)
                    {
                        lastVisibleRow = mRecordList.Count;
                    }
                    firstVisibleRow++;

                    if (mLastDisplayedObjectRangeStart != firstVisibleRow)
                    {
                        mLastDisplayedObjectRangeStart = firstVisibleRow;
                        Text objectRangeText = mModalDialogWindow.GetChildByID((uint)ControlID.kObjectRangeTextID, true) as Text;
                        if (objectRangeText != null)
                        {
                            string caption = localization.LocalizeString("IGS/Ui/Caption/DownlaodDashboard:PageObjects") + " " + firstVisibleRow + "-" + lastVisibleRow + " (" + mRecordList.Count + ")";
                            if (mTableContainer.NumberRows > 0)
                            {
                                objectRangeText.Caption = caption;
                                objectRangeText.Visible = true;
                            }
                            else
                            {
                                objectRangeText.Visible = false;
                            }
                        }
                    }
                }

                // Batch moves requested by clicks are applied here. Next advances only if the new
                // start lies inside the list, and previous clamps at zero; either one rebuilds the
                // grid.
                if (DownloadDashboard.mNextBatchClicked || DownloadDashboard.mPreviousBatchClicked)
                {
                    if (DownloadDashboard.mNextBatchClicked)
                    {
                        int nextFirstIndex = mFirstIndex + (int)mTableContainer.VisibleRows * kPagesPerBatch;
                        if (nextFirstIndex < mRecordList.Count)
                        {
                            mFirstIndex = nextFirstIndex;
                        }
                        DownloadDashboard.mNextBatchClicked = false;
                    }
                    else if (DownloadDashboard.mPreviousBatchClicked)
                    {
                        mFirstIndex -= (int)mTableContainer.VisibleRows * kPagesPerBatch;
                        if (mFirstIndex < 0)
                        {
                            mFirstIndex = 0;
                        }
                        DownloadDashboard.mPreviousBatchClicked = false;
                    }
                    RepopulateGrid();
                }
            }

            // Runs every tenth tick when messages are waiting. Each message updates the first
            // record with its id, and a percentage of 100 or more removes the id from the download
            // queue. Matching page entries get a new status text, and a row is updated only if its
            // controller still shows that id, since rows may still be loading.
            if (mPercentCompleteMessageList.Count > 0 && mTickCounter % 10 == 0)
            {
                bool downloadFinished = false;
                DDPercentCompleteMessage lastMessage = null;

                foreach (DDPercentCompleteMessage message in mPercentCompleteMessageList)
                {
                    lastMessage = message;
                    bool recordFound = false;
                    for (int i = 0; i < mRecordList.Count && !recordFound; i++)
                    {
                        if (mRecordList[i].mOfbId == message.mOfbId)
                        {
                            if (message.mPercent >= 100)
                            {
                                mObjectsQueuedForDownload.Remove(mRecordList[i].mOfbId);
                                downloadFinished = true;
                            }
                            mRecordList[i].mStatus.mState = message.mState;
                            recordFound = true;

                            for (int j = 0; j < mPageList.Count; j++)
                            {
                                if (mPageList[j].mOfbId == message.mOfbId)
                                {
                                    mPageList[j].mStatus.mState = message.mState;
                                    mPageList[j].mStatus.mStatusText = DDStatus.DDStateName(message.mState, mPageList[j].mContentType, message.mPercent);
                                    // Assumes table row j shows mPageList[j]; the OfbId check
                                    // below skips the update when they differ.
                                    TableRow row = mTableContainer.GetRow(j);
                                    if (row != null)
                                    {
                                        DownloadDashboardInventoryRowController rowController = (DownloadDashboardInventoryRowController)row.RowController;
                                        if (rowController.OfbId == mPageList[j].mOfbId)
                                        {
                                            rowController.UpdateStatus(mPageList[j].mStatus);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The last message, matched or not, sets the shared dashboard state, flags an
                // install error, and notifies subscribers once per batch.
                if (lastMessage != null)
                {
                    DownloadDashboard.LastDashboardState = lastMessage.mState;
                    if (lastMessage.mState == DDStatus.DDState.kDDStatus_InstallNow_Error)
                    {
                        DownloadDashboard.mDownloadErrorOccured = true;
                    }
                    if (mDashboardStateUpdate != null)
                    {
                        mDashboardStateUpdate();
                    }
                }

                // The queue is cleared even for messages that matched no record, so those messages
                // are dropped.
                mPercentCompleteMessageList.Clear();

                // The sound plays at most once per processed batch, however many downloads
                // finished.
                if (downloadFinished)
                {
                    Sims3.SimIFace.Audio.StartSound("ui_panel_shift");
                }
            }

            // The load loop animation follows mAnimationEnabled, which is set while reading the
            // manifest.
            Window loadLoopWindow = mModalDialogWindow.GetChildByID((uint)ControlID.kLoadLoopHolderID, true) as Window;
            if (loadLoopWindow != null)
            {
                loadLoopWindow.Visible = mAnimationEnabled;
            }

            // Reloads the thumbnail of each page row already in the table; rows not loaded yet
            // return null and are skipped.
            if (DownloadDashboard.mbRefreshIconDisplay && mPageList != null)
            {
                for (int i = 0; i < mPageList.Count; i++)
                {
                    TableRow row = mTableContainer.GetRow(i);
                    if (row != null)
                    {
                        DownloadDashboardInventoryRowController rowController = (DownloadDashboardInventoryRowController)row.RowController;
                        rowController.UpdateItemThumbnail(true);
                    }
                }
            }

            // Both flags are cleared so each request is handled only once.
            DownloadDashboard.mRefreshTextDisplay = false;
            DownloadDashboard.mbRefreshIconDisplay = false;
        }

        /// <summary>
        /// Ignored while the loading dialog is still up.
        /// </summary>
        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!DownloadDashboard.mProgressDialogActive)
            {
                mResult = true;
                eventArgs.Handled = true;
                EndDialog((uint)NavigationControlID.kCloseButtonID);
            }
        }

        /// <summary>
        /// Restores the previous music mode and clears the static instance; returning true lets the
        /// dialog end.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            Sims3.UI.Responder.Instance.HudModel.StopInGameStoreMusicLoopAudio(mPreviousMusicMode);
            DownloadDashboard.mInstance = null;
            return true;
        }

        /// <summary>
        /// Rebuilds mRecordList from the default user manifest. Installed items become Installed
        /// and leave the download queue; other items become QueuedForDownload if their id is in the
        /// queue, and InstallNow otherwise. Items bought by a buyer other than the current user get
        /// the gift icon.
        /// </summary>
        private void ReadManifestRecords()
        {
            mRecordList.Clear();

            Sims3.SimIFace.ResourceKey itemIconKey = default(Sims3.SimIFace.ResourceKey);
            Sims3.SimIFace.ResourceKey giftIconKey = Sims3.SimIFace.ResourceKey.CreatePNGKey("present_icn", 0);
            Sims3.SimIFace.ResourceKey noGiftIconKey = default(Sims3.SimIFace.ResourceKey);

            mAnimationEnabled = false;

            InGameStoreManifest manifest = new InGameStoreManifest("defaultUserManifest:");
            // The current user's name, compared against each buyer to decide whether an item was a
            // gift.
            string userName = Sims3.SimIFace.OnlineFeatures.FunctionProxy(default(Sims3Launcher.S3L_FunctionProxyKey));

            foreach (InGameStoreItem storeItem in manifest.ManifestList)
            {
                DDItem item = storeItem.mDDItem;
                item.IconKey = itemIconKey;

                DDPurchase purchase = storeItem.mDDPurchase;
                purchase.GiftIconKey = noGiftIconKey;
                // An empty buyer name never counts as a gift.
                if (storeItem.BuyerName.Length > 0 && storeItem.BuyerName != userName)
                {
                    purchase.GiftIconKey = giftIconKey;
                }

                DDStatus.DDState state = DDStatus.DDState.kDDStatus_Installed;
                if (!storeItem.IsInstalled)
                {
                    if (mObjectsQueuedForDownload.ContainsKey(storeItem.OFBId.ToString()))
                    {
                        state = DDStatus.DDState.kDDStatus_QueuedForDownload;
                    }
                    else
                    {
                        state = DDStatus.DDState.kDDStatus_InstallNow;
                    }
                }
                else
                {
                    mObjectsQueuedForDownload.Remove(storeItem.OFBId.ToString());
                }

                if (state == DDStatus.DDState.kDDStatus_InventoryUpdated)
                {
                    mAnimationEnabled = true;
                }

                string statusText = DDStatus.DDStateName(state, storeItem.ContentType, 0);
                DDStatus status = new DDStatus(statusText, state);
                DDRecord record = new DDRecord(item, purchase, status, storeItem.OFBId.ToString(), storeItem.PackageId, storeItem.ContentType);
                mRecordList.Add(record);
            }

            // All multipliers go back to 1 before the status sort, so a fresh load shows ascending
            // state order.
            gbSortShortDescriptionForward = 1;
            gbSortPurchaseDateForward = 1;
            gbSortBuyerNameForward = 1;
            gbSortStatusForward = 1;
            mRecordList.Sort(Sort_Status);
        }

        /// <summary>
        /// Copies up to one batch starting at mFirstIndex. With 150 records, batches of 80 and a
        /// start of 80, the page holds 70 records.
        /// </summary>
        private void SelectPageRecords()
        {
            mPageList.Clear();
            int recordIndex = mFirstIndex;
            int recordsPerBatch = (int)mTableContainer.VisibleRows * kPagesPerBatch;
            for (int i = 0; i < recordsPerBatch; i++)
            {
                if (recordIndex < mRecordList.Count)
                {
                    mPageList.Add(mRecordList[recordIndex++]);
                }
            }
        }

        /// <summary>
        /// The batch buttons show only when the list holds at least one full batch. Previous is
        /// disabled at the start, and next is enabled only if another batch begins inside the list.
        /// With exactly 80 records and batches of 80, both show, but next stays disabled because 0
        /// + 80 is not below 80.
        /// </summary>
        private void SetVisibleForNextAndPreviousBatchButtons()
        {
            int recordsPerBatch = (int)mTableContainer.VisibleRows * kPagesPerBatch;
            bool showButtons = true;
            if (mRecordList.Count < recordsPerBatch)
            {
                showButtons = false;
            }

            Button previousButton = mModalDialogWindow.GetChildByID((uint)NavigationControlID.kPreviousBatchButtonID, true) as Button;
            if (previousButton != null)
            {
                if (mFirstIndex == 0)
                {
                    previousButton.Enabled = false;
                }
                else
                {
                    previousButton.Enabled = true;
                }
                previousButton.Visible = showButtons;
            }

            Button nextButton = mModalDialogWindow.GetChildByID((uint)NavigationControlID.kNextBatchButtonID, true) as Button;
            if (nextButton != null)
            {
                if (mFirstIndex + recordsPerBatch < mRecordList.Count)
                {
                    nextButton.Enabled = true;
                }
                else
                {
                    nextButton.Enabled = false;
                }
                nextButton.Visible = showButtons;
            }
        }

        /// <summary>
        /// Clears the table and rebuilds it for the current batch. Any pending thumbnail refresh is
        /// dropped because the rows are recreated. Rows are added through LoadNextManifestObject;
        /// an empty page shows the "no items" text and the gradient instead. The captions are
        /// flagged for refresh.
        /// </summary>
        private void RepopulateGrid()
        {
            mTableContainer.Clear();
            mTableContainer.Flush();
            DownloadDashboard.mbRefreshIconDisplay = false;

            SelectPageRecords();
            SetVisibleForNextAndPreviousBatchButtons();

            Text noItemsText = mModalDialogWindow.GetChildByID((uint)ControlID.kNoItemsFoundTextID, true) as Text;
            Window gradientWindow = mModalDialogWindow.GetChildByID((uint)ControlID.kGradientID, true) as Window;

            if (mPageList.Count > 0)
            {
                mTableContainer.BeginPopulating(LoadNextManifestObject, mPageList, 5);
                if (noItemsText != null)
                {
                    noItemsText.Visible = false;
                }
                if (gradientWindow != null)
                {
                    gradientWindow.Visible = false;
                }
            }
            else
            {
                if (noItemsText != null)
                {
                    noItemsText.Visible = true;
                }
                if (gradientWindow != null)
                {
                    gradientWindow.Visible = true;
                }
            }

            DownloadDashboard.mRefreshTextDisplay = true;
        }

        /// <summary>
        /// Called by the table for each record being populated. It builds the row controller, adds
        /// the row and resets the Escape lockout. A context that is not a DDRecord returns false,
        /// and no row is added.
        /// </summary>
        public bool LoadNextManifestObject(TableContainer table, TableRow newRow, object context)
        {
            DDRecord record = context as DDRecord;
            if (record != null)
            {
                DownloadDashboardInventoryRowController rowController = new DownloadDashboardInventoryRowController(newRow, table, record);
                newRow.RowController = rowController;
                table.Sortable = false;
                table.AddRow(newRow);
                rowController.Disabled = false;
                mEscLockout = 10;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays the button sound on mouse down, before the click is handled.
        /// </summary>
        private void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            Sims3.SimIFace.Audio.StartSound("ui_primary_button");
        }

        /// <summary>
        /// Only records the request; OnTick changes the batch and rebuilds the grid.
        /// </summary>
        private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            if (eventArgs.ButtonID == (uint)NavigationControlID.kNextBatchButtonID)
            {
                DownloadDashboard.mNextBatchClicked = true;
                return;
            }
            if (eventArgs.ButtonID == (uint)NavigationControlID.kPreviousBatchButtonID)
            {
                DownloadDashboard.mPreviousBatchClicked = true;
            }
        }

        /// <summary>
        /// Ok does nothing, so the dialog ends only through the close button or cancel.
        /// </summary>
        public override void OnTriggerOk()
        {
        }

        /// <summary>
        /// Cancel works only after the loading dialog has closed and the Escape lockout has run
        /// out. It stops the store music, marks the result and then lets the base class cancel.
        /// </summary>
        public override void OnTriggerCancel()
        {
            if (!DownloadDashboard.mProgressDialogActive && mEscLockout <= 0)
            {
                Sims3.SimIFace.Audio.StartSound("ui_hardwindow_close");
                Sims3.UI.Responder.Instance.HudModel.StopInGameStoreMusicLoopAudio(mPreviousMusicMode);
                mResult = true;
                base.OnTriggerCancel();
            }
        }

        /// <summary>
        /// Signature of DashboardStateUpdate subscribers; they take no arguments and read
        /// LastDashboardState themselves.
        /// </summary>
        public delegate void IGSDashboardUpdated();

        //These control id's need to match the layout file
        private enum ControlID : uint
        {
            kTitleTextID = 149619328u,
            kPanelAreaID = 149619360u,
            kColumnIndex = 152884688u,
            kColumnName = 149708736u,
            kColumnBuyer = 149708768u,
            kColumnDate = 149708784u,
            kColumnStatus = 149708800u,
            kTableContainer = 149708592u,
            kNoItemsFoundTextID = 150302192u,
            kLoadingRangeTextID = 150371408u,
            kObjectRangeTextID = 150385504u,
            kLoadLoopHolderID = 150559744u,
            kGradientID = 153501136u,
            kBatchRangeTextID = 152882448u,
        }

        /// <summary>
        /// The constructor enumerates every value here and looks up a button for each in the
        /// layout.
        /// </summary>
        private enum NavigationControlID : uint
        {
            kCloseButtonID = 149615536u,
            kNextBatchButtonID = 150912208u,
            kPreviousBatchButtonID = 150912288u,
        }
    }
}
