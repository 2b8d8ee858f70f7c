/*
 * Runs a modal, simulator-pausing shop where the HUD model's festival ticket balance is spent on
 * rewards. Each reward becomes a table row whose FestivalTicketInventoryRowController fills a
 * name/thumbnail cell and a price cell, and shades the row when the balance cannot cover it.
 * Selecting a row stores its index and enables Accept only when the row is affordable. Accept or a
 * double-click calls CompletePurchase, which animates the icon toward the inventory tab, deducts
 * the tickets, relabels the balance and rechecks every row. The model purchase itself happens in
 * PurchaseHelper, which IconZoop.Zoop receives as its callback with the reward as its tag.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
    public class FestivalTicketInventoryRowController
    {
        private TableRow mRow;
        private TableContainer mTable;
        private IUIFestivalTicketReward mShopItem;

        /// <summary>
        /// Starts false, so the Disabled setter changes cell styling only once a row turns
        /// disabled, and again when it turns back.
        /// </summary>
        private bool mDisabled;
        private static uint kDisabledShade = 0x99FFFFFF;
        private static uint kNameTextColor = 0xFF003663;

        /// <summary>
        /// Indices into the row's cell windows; the name controller and price controller are also
        /// read back from CellControllers at these same positions.
        /// </summary>
        private enum ColumnIds : int
        {
            kName = 0,
            kPriceEach = 1
        }

        public FestivalTicketInventoryRowController(TableRow row, TableContainer table, IUIFestivalTicketReward shopItem)
        {
            // Store off the params.
            mRow = row;
            mTable = table;
            mShopItem = shopItem;

            // Fill out the data.
            List<CellController> rowItems = mRow.CellControllers;
            List<WindowBase> rowCells = mRow.CellWindows;

            // Controllers are added in column order, so that, from an empty list, the name cell is
            // at index 0 and the price cell at 1, where the properties below look for them.
            TableThumbAndMiniAndTextController nameCell = new TableThumbAndMiniAndTextController(rowCells[(int)ColumnIds.kName]);
            nameCell.Color = new Color(kNameTextColor);
            nameCell.MiniThumbnail = ThumbnailKey.kInvalidThumbnailKey;
            rowItems.Add(nameCell);
            rowItems.Add(new TableNumberController(rowCells[(int)ColumnIds.kPriceEach]));

            // These assignments go through the properties, so the values land in the cell
            // controllers and not in fields.
            Name = mShopItem.LocName;
            PriceEach = mShopItem.TicketCost;
            ThumbKey = mShopItem.ThumbKey;

            // the cell controllers are irrelevant after this point.
            // the UI windows provide every necessary interface.
            Disabled = false;
            // Every cell shows the reward description as its tooltip; the Disabled setter extends
            // this for unaffordable rows.
            foreach (WindowBase cellWindow in rowCells)
            {
                cellWindow.TooltipText = mShopItem.Description;
            }
        }

        #region Properties
        public string Name
        {
            get
            {
                List<CellController> rowItems = mRow.CellControllers;
                // Returns null if the name controller is missing or of another type.
                if (rowItems.Count > 0)
                {
                    TableThumbAndMiniAndTextController cell = rowItems[0] as TableThumbAndMiniAndTextController;
                    if (cell != null)
                    {
                        return cell.Entry;
                    }
                }
                return null;
            }
            private set
            {
                List<CellController> rowItems = mRow.CellControllers;
                if (rowItems.Count > 0)
                {
                    TableThumbAndMiniAndTextController cell = rowItems[0] as TableThumbAndMiniAndTextController;
                    if (cell != null)
                    {
                        cell.Entry = value;
                    }
                }
            }
        }
        
        private ThumbnailKey ThumbKey
        {
            set
            {
                List<CellController> rowItems = mRow.CellControllers;
                if (rowItems.Count > 0)
                {
                    TableThumbAndMiniAndTextController cell = rowItems[0] as TableThumbAndMiniAndTextController;
                    if (cell != null)
                    {
                        cell.Thumbnail = value;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the number back from the price cell at index 1, or returns 0 if that cell is
        /// missing.
        /// </summary>
        public int PriceEach
        {
            get
            {
                List<CellController> rowItems = mRow.CellControllers;
                if (rowItems.Count > 1)
                {
                    TableNumberController cell = rowItems[1] as TableNumberController;
                    if (cell != null)
                    {
                        return cell.Number;
                    }
                }
                return 0;
            }
            private set
            {
                List<CellController> rowItems = mRow.CellControllers;
                if (rowItems.Count > 1)
                {
                    TableNumberController cell = rowItems[1] as TableNumberController;
                    if (cell != null)
                    {
                        cell.Number = value;
                    }
                }
            }
        }

        public Vector2 IconLocation
        {
            get
            {
                List<CellController> rowItems = mRow.CellControllers;
                // Indexes column 0 without a count check, so it needs the constructor to have
                // added the name cell.
                TableThumbAndMiniAndTextController nameCell = rowItems[(int)ColumnIds.kName] as TableThumbAndMiniAndTextController;
                if (nameCell != null)
                {
                    return nameCell.ThumbnailActualPosition;
                }
                return Vector2.Zero;
            }
        }

        public bool Disabled
        {
            get
            {
                return mDisabled;
            }
            set
            {
                // The change guard keeps repeated assignments of the same value from restyling the
                // cells or appending the tooltip line twice.
                if (mDisabled != value)
                {
                    mDisabled = value;

                    foreach (WindowBase cellWindow in mRow.CellWindows)
                    {
                        if (mDisabled)
                        {
                            cellWindow.ShadeColor = new Color(kDisabledShade);
                            cellWindow.FillColor = new Color(0xFFFFFFFF);
                            cellWindow.IgnoreMouse = false;
                            cellWindow.TooltipText = mShopItem.Description;
                            // The tooltip is reset to the description before the localized
                            // not-enough-tickets line is appended after a newline.
                            cellWindow.TooltipText += "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/FestivalTicketDialog:NotEnoughTickets");
                        }
                        else
                        {
                            cellWindow.ShadeColor = new Color(0xffffffff);
                            cellWindow.FillColor = new Color(0x0);
                            // Re-enabling restores the shade and fill colours but leaves the
                            // tooltip text as it is.
                            cellWindow.IgnoreMouse = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each row is a single item, so the total is simply its price.
        /// </summary>
        public int Total
        {
            get
            {
                return PriceEach;
            }
        }
        public IUIFestivalTicketReward ShopItem
        {
            get
            {
                return mShopItem;
            }
        }

        #endregion

        /// <summary>
        /// No-op; nothing in the row needs refreshing on update.
        /// </summary>
        public void Update(CellController.UpdateFlags flags)
        {
        }

        public void Update()
        {
            Update(CellController.UpdateFlags.kNone);
        }
    }

    public class FestivalTicketDialog : ModalDialog
    {
        /// <summary>
        /// Child window IDs looked up in the dialog layout.
        /// </summary>
        private enum ControlID : uint
        {
            CloseButton = 0x03E4E800,
            FestivalInventoryTable = 0x03E4E815,
            AcceptListButton = 0x03E4E822,
            ClearListButton = 0x03E4E823,
            TotalFundsText = 0x03E4E825
        }

        private const string kLayoutName = "HUDFestivalTicketDialog";
        private const int kWinExportID = 1;

        private IHudModel mHudModel;

        // Control members
        #region Window Controls
        private Button mCloseButton = null;
        private TableContainer mRewardInventoryTable = null;
        private Button mAcceptListButton = null;
        private Text mTotalFundsText = null;

        #endregion

        #region Data
        /// <summary>
        /// Table index of the selected reward; -1 means no selection. OnTableChanged and
        /// OnSelectionChanged reset or replace it.
        /// </summary>
        private int mRewardToBuy = -1;
        /// <summary>
        /// Static, but replaced with the model's list each time a dialog is constructed.
        /// </summary>
        private static List<IUIFestivalTicketReward> mStoreItemList;
        #endregion

        public FestivalTicketDialog()
            : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {

            // If the layout window was not created, all wiring is skipped and the dialog is never
            // made visible.
            if (mModalDialogWindow != null)
            {
                // Get the data model.
                mHudModel = HudController.Instance.Model;

                mStoreItemList = mHudModel.AllAvailableFestivalTicketRewards;

                // Register Event Handlers for controls.  
                mRewardInventoryTable = mModalDialogWindow.GetChildByID((uint)ControlID.FestivalInventoryTable, true) as TableContainer;
                mRewardInventoryTable.SelectedItem = -1;

                mRewardInventoryTable.TableChanged += OnTableChanged;
                mRewardInventoryTable.SelectionChanged += OnSelectionChanged;
                mRewardInventoryTable.ItemDoubleClicked += OnItemDoubleClicked;

                mRewardInventoryTable.ToolTipUseDefault = false;
                mRewardInventoryTable.ToolTipStartTime = 0.1f;

                mTotalFundsText = mModalDialogWindow.GetChildByID((uint)ControlID.TotalFundsText, true) as Text;
                // Shows the balance as it is when the dialog opens; CompletePurchase relabels it
                // after each purchase.
                UpdateFunds(mHudModel.CurrentFestivalTickets);

                mAcceptListButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptListButton, true) as Button;
                mAcceptListButton.Click += OnAcceptClick;

                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;

                // Register Click handlers for the buttons.
                mCloseButton.Click += OnClose;

                // Populate the reward list.
                RepopulateGrid();

                // Center the dialog
                Rect parentRect = mModalDialogWindow.Area;
                // Centering example: with a 1024x768 parent and a 400x300 dialog, left =
                // round(624/2) = 312 and top = round(468/2) - 50 = 184, so the dialog sits 50 px
                // above true centre.
                float dialogWidth = (parentRect.BottomRight.x - parentRect.TopLeft.x);
                float dialogHeight = (parentRect.BottomRight.y - parentRect.TopLeft.y);

                Rect parentRect2 = mModalDialogWindow.Parent.Area;
                float mainWindowWidth = (parentRect2.BottomRight.x - parentRect2.TopLeft.x);
                float mainWindowHeight = (parentRect2.BottomRight.y - parentRect2.TopLeft.y);

                float left = (float)Math.Round((mainWindowWidth - dialogWidth) / 2f);
                float top = (float)Math.Round((mainWindowHeight - dialogHeight) / 2f)
                    - 50f;
                parentRect.Set(left, top, left + dialogWidth, top + dialogHeight);

                mModalDialogWindow.Area = parentRect;

                // Sort by price
                mRewardInventoryTable.Sort(1);

                // Make visible.
                mModalDialogWindow.Visible = true;
            }
        }

        /// <summary>
        /// Only the two button handlers are detached here; it returns true without calling the
        /// base.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            mCloseButton.Click -= OnClose;
            mAcceptListButton.Click -= OnAcceptClick;
            return true;
        }

        /// <summary>
        /// mDialog stays set while StartModal runs, so a Show call made meanwhile creates no second
        /// dialog; it is cleared once StartModal returns.
        /// </summary>
        public static void Show()
        {
            if (mDialog == null)
            {
                mDialog = new FestivalTicketDialog();
                mDialog.StartModal();
                mDialog = null;
            }
        }
        private static FestivalTicketDialog mDialog;

        private static string Localize(string instring)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(instring);
        }

        /// <summary>
        /// Builds one row per reward in model order, then marks each row's availability from the
        /// current balance; the constructor later sorts by column 1, the price.
        /// </summary>
        private void RepopulateGrid()
        {
            mRewardInventoryTable.Clear();
            mRewardInventoryTable.Flush();

            foreach (IUIFestivalTicketReward shopItem in mStoreItemList)
            {
                TableRow row = mRewardInventoryTable.CreateRow();
                FestivalTicketInventoryRowController r = new FestivalTicketInventoryRowController(row, mRewardInventoryTable, shopItem);
                row.RowController = r;
                mRewardInventoryTable.AddRow(row);

                r.Disabled = IsRewardDisabled(shopItem);
            }
        }

        /// <summary>
        /// After a balance change, each row is rechecked; if the selected row is no longer
        /// affordable, the selection is dropped and Accept is disabled.
        /// </summary>
        private void RefreshGridItemAvailablity()
        {
            for (int i = 0; i < mRewardInventoryTable.NumberRows; i++)
            {
                TableRow row = mRewardInventoryTable.GetRow(i);
                FestivalTicketInventoryRowController r = row.RowController as FestivalTicketInventoryRowController;

                r.Disabled = IsRewardDisabled(r.ShopItem);
                if (r.Disabled && mRewardInventoryTable.IsRowSelected(i))
                {
                    mRewardInventoryTable.ClearSelection();
                    mAcceptListButton.Enabled = false;
                }
            }
        }

        private void UpdateFunds(int funds)
        {
            mTotalFundsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/FestivalTicketHUD:AvailableTickets", new object[] { funds });
        }

        /// <summary>
        /// Affordability is the only rule that disables a reward.
        /// </summary>
        private bool IsRewardDisabled(IUIFestivalTicketReward reward)
        {
            if (!CanPurchaseItem(reward.TicketCost))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: with 50 tickets, buying a 30-ticket reward leaves 20, and
        /// RefreshGridItemAvailablity then disables every row priced above 20.
        /// </summary>
        private void CompletePurchase(int sum, FestivalTicketInventoryRowController row, IUIFestivalTicketReward reward)
        {
            Vector2 start = row.IconLocation;
            Vector2 end = Vector2.Invalid;

            end = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.Inventory);
            // The icon flies from the row's thumbnail to the inventory tab's global position,
            // shifted 10 px right.
            end.x += 10;

            IconZoop.Zoop(null, UIUtils.GetUIImageFromThumbnailKey(row.ShopItem.ThumbKey), start, end, false, reward, PurchaseHelper, false, 0.8f);

            // Tickets are deducted here, before PurchaseHelper performs the model purchase.
            int newTally = mHudModel.CurrentFestivalTickets - sum;
            mHudModel.CurrentFestivalTickets = newTally;
            UpdateFunds(newTally);

            // Update the available/not available
            RefreshGridItemAvailablity();

            Audio.StartSound("ui_lifetime_reward_buy");
        }

        private void PurchaseHelper(object tag)
        {
            // The tag is the reward that CompletePurchase passed to IconZoop.Zoop.
            IUIFestivalTicketReward reward = tag as IUIFestivalTicketReward;

            if (reward != null)
            {
                ObjectGuid itemGuid = ObjectGuid.InvalidObjectGuid;
                // Only on a successful purchase does the HUD switch to the inventory and pulse the
                // new item by its guid.
                if (mHudModel.PurchaseFestivalTicketReward(reward, ref itemGuid))
                {
                    HudController.SetInfoState(InfoState.Inventory);
                    InventoryPanel.Instance.PulseItem(itemGuid);
                }
            }
        }

        private bool CanPurchaseItem(int price)
        {
            // A reward whose price equals the balance is affordable, e.g. 30 against 30 tickets.
            return price <= mHudModel.CurrentFestivalTickets;
        }

        /// <summary>
        /// Acts only when a selection exists (mRewardToBuy &gt;= 0), but buys the double-clicked
        /// row, and rechecks affordability itself since it bypasses the Accept button.
        /// </summary>
        private void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
            // Add a new item to our list of things to buy.
            int price = 0;
            IUIFestivalTicketReward reward = null;
            FestivalTicketInventoryRowController r = null;
            if (mRewardToBuy >= 0)
            {
                if (row != null)
                {
                    r = row.RowController as FestivalTicketInventoryRowController;
                    if (r != null)
                    {
                        reward = r.ShopItem;
                        price = r.PriceEach;
                    }
                }
            }

            // Check to see if we can add it and if we can purchase it.
            if (reward != null)
            {
                if (CanPurchaseItem(price))
                {
                    CompletePurchase(price, r, reward);
                }
            }
        }

        /// <summary>
        /// Any table change drops the stored selection and disables Accept until a row is selected
        /// again.
        /// </summary>
        private void OnTableChanged()
        {
            mRewardToBuy = -1;
            mAcceptListButton.Enabled = false;
        }

        /// <summary>
        /// With no row selected, price stays 0, so Accept may enable; OnAcceptClick then finds no
        /// reward and buys nothing.
        /// </summary>
        private void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            int price = 0;
            mRewardToBuy = mRewardInventoryTable.SelectedItem;
            if (mRewardToBuy >= 0)
            {
                TableRow selectedRow = mRewardInventoryTable.GetRow(mRewardToBuy);
                if (selectedRow != null)
                {
                    FestivalTicketInventoryRowController r = selectedRow.RowController as FestivalTicketInventoryRowController;
                    if (r != null)
                    {
                        price = r.PriceEach;
                    }
                }
            }

            Audio.StartSound("ui_tertiary_button");
            mAcceptListButton.Enabled = CanPurchaseItem(price);
        }

        /// <summary>
        /// The balance is not rechecked here; the button is enabled only for an affordable
        /// selection, which OnSelectionChanged and RefreshGridItemAvailablity maintain.
        /// </summary>
        private void OnAcceptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int price = 0;
            IUIFestivalTicketReward reward = null;
            FestivalTicketInventoryRowController r = null;
            if (mRewardToBuy >= 0)
            {
                TableRow selectedRow = mRewardInventoryTable.GetRow(mRewardToBuy);
                if (selectedRow != null)
                {
                    r = selectedRow.RowController as FestivalTicketInventoryRowController;
                    if (r != null)
                    {
                        reward = r.ShopItem;
                        price = r.PriceEach;
                    }
                }
            }

            // Check to see if we can add it and if we can purchase it.
            if (reward != null)
            {
                CompletePurchase(price, r, reward);
            }
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Closing ends the modal loop with a cancel result.
        /// </summary>
        private void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            EndDialog((uint)IGZWin.DialogResult.kDialogResultCancel);
            eventArgs.Handled = true;
        }
    }
}
