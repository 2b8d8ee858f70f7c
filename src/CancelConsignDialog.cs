/*
 * Lets the player pick consigned items to take back from a register: items are grouped into rows
 * of a register table, the player moves units into a cart table, and the remove action returns the
 * chosen items. Show opens one dialog at a time through the static sDialog and hands back its
 * Result. The constructor groups the incoming list by a hash key and fills the register table
 * through CreateRows. The add and double-click paths go through TryToAddItemToBeRemoved and
 * AddItem, which match rows between the two tables by IdentifierKey. Clear resets register
 * quantities and empties the cart, and OnEnd clears both tables.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Store;

namespace Sims3.UI
{
    public class CancelConsignDialog : ModalDialog
    {
        /// <summary>
        /// Child IDs looked up with GetChildByID in the constructor, so they must match the loaded
        /// layout.
        /// </summary>
        private enum ControlID : uint
        {
            CloseButton = 0x05E4E800,
            AddOneButton = 0x05E4E801,
            RemoveItemsButton = 0x05E4E802,
            ClearListButton = 0x05E4E803,
            InRegisterTable = 0x05E4E820,
            ToBeRemovedTable = 0x05E4E821,
            NameText = 0x05E4E830,
            SimThumbnailWindow = 0x05E4E831,
        }
        const string kLayoutName = "CancelConsignDialog";

        private const int kWinExportID = 1;

        private Button mAddButton = null;
        private Button mClearListButton = null;
        private Button mRemoveItemsButton = null;
        private Button mCloseButton = null;

        private TableContainer mInRegisterTable = null;
        private TableContainer mToBeRemovedTable = null;

        private Text mRegisterName = null;
        private Window mSimThumbWindow = null;

        /// <summary>
        /// Maps the grouping hash to every item that shares it; each key becomes one register row,
        /// and CreateRows reads the list back by that key.
        /// </summary>
        private Dictionary<uint, List<ICancelSellableUIItem>> mCancableItems = null;

        /// <summary>
        /// Index of the register row last selected, or -1 when there is none; the add paths do
        /// nothing while it is negative.
        /// </summary>
        private int mLastSelectedRow = -1;
        /// <summary>
        /// Filled by OnRemoveItemsClicked; ending through the close button adds nothing, so Show
        /// then returns an empty list.
        /// </summary>
        public List<ICancelSellableUIItem> Result = new List<ICancelSellableUIItem>();

        /// <summary>
        /// Set while a sort of the cart table is queued, so repeated cart changes queue just one
        /// ToBeRemoveTableTick.
        /// </summary>
        private bool mbDirty;

        /// <summary>
        /// The dialog currently open, or null; Show refuses to open a second one while it is set.
        /// </summary>
        private static CancelConsignDialog sDialog = null;

        /// <summary>
        /// Returns null without showing anything when modal dialogs are disabled or another
        /// instance is open. After StartModal returns, Result is read and sDialog is reset so a
        /// later call can open a new dialog.
        /// </summary>
        public static List<ICancelSellableUIItem> Show(string titleText, string simName, ThumbnailKey simThumb, List<ICancelSellableUIItem> sellableList)
        {
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new CancelConsignDialog(titleText, simName, simThumb, sellableList);
                sDialog.StartModal();
                List<ICancelSellableUIItem> result = sDialog.Result;
                sDialog = null;
                return result;
            }
            return null;
        }
        public CancelConsignDialog(string titleText, string simName, ThumbnailKey simThumb, List<ICancelSellableUIItem> sellableList)
            : base("CancelConsignDialog", kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            if (mModalDialogWindow != null)
            {
                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;
                mCloseButton.Click += OnCloseButtonClick;
                // Makes the close button's ID the dialog's cancel ID.
                CancelID = mCloseButton.ID;

                mAddButton = mModalDialogWindow.GetChildByID((uint)ControlID.AddOneButton, true) as Button;
                mAddButton.Click += OnAddButtonClick;

                mClearListButton = mModalDialogWindow.GetChildByID((uint)ControlID.ClearListButton, true) as Button;
                mClearListButton.Click += OnClearListClick;
                // Clear and remove start disabled because the cart is empty; AddItem enables them
                // and OnClearListClick disables them again.
                mClearListButton.Enabled = false;

                mRemoveItemsButton = mModalDialogWindow.GetChildByID((uint)ControlID.RemoveItemsButton, true) as Button;
                mRemoveItemsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRemoveItemsClicked);
                mRemoveItemsButton.Enabled = false;

                mInRegisterTable = mModalDialogWindow.GetChildByID((uint)ControlID.InRegisterTable, true) as TableContainer;
                mInRegisterTable.SelectionChanged += OnItemInRegisterClicked;
                mInRegisterTable.ItemDoubleClicked += OnItemInRegisterDoubleClick;
                mInRegisterTable.Sort(1);

                mToBeRemovedTable = mModalDialogWindow.GetChildByID((uint)ControlID.ToBeRemovedTable, true) as TableContainer;
                mToBeRemovedTable.ItemDoubleClicked += OnItemDoubleClicked;

                mRegisterName = mModalDialogWindow.GetChildByID((uint)ControlID.NameText, true) as Text;
                mRegisterName.Caption = titleText;

                mSimThumbWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SimThumbnailWindow, true) as Window;
                (mSimThumbWindow.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(simThumb);
                mSimThumbWindow.Invalidate();
                mSimThumbWindow.TooltipText = simName;

                mModalDialogWindow.CenterInParent();

                mCancableItems = new Dictionary<uint, List<ICancelSellableUIItem>>();

                // Items whose days remaining, store item ID and actual price build the same string
                // share a key and so one row. For example, three items with 2 days left, the same
                // ID and a price of 150 produce one list of three items.
                foreach (ICancelSellableUIItem item in sellableList)
                {
                    // create a key based on the days remaining, the item key and the actual price
                    uint key = ResourceUtils.HashString32(item.DaysRemaining.ToString() + item.StoreUIItemID + item.ActualPrice.ToString());

                    List<ICancelSellableUIItem> items;
                    if (mCancableItems.TryGetValue(key, out items))
                    {
                        items.Add(item);
                    }
                    else
                    {
                        items = new List<ICancelSellableUIItem>();
                        items.Add(item);
                        mCancableItems.Add(key, items);
                    }
                }

                mInRegisterTable.Flush();
                // Each dictionary key is passed as the context object to CreateRows, which builds
                // that key's row.
                mInRegisterTable.BeginPopulating(CreateRows, mCancableItems.Keys, 10);
            }
        }

        protected override bool OnEnd(uint endID)
        {
            // Both tables are emptied as the dialog ends, for every end ID.
            mInRegisterTable.Clear();
            mToBeRemovedTable.Clear();

            return true;
        }

        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(CancelID);
        }

        /// <summary>
        /// Every row in the to-be-removed table adds as many of its controller's items to Result as
        /// the quantity it shows.
        /// </summary>
        private void OnRemoveItemsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int numRows = mToBeRemovedTable.NumberRows;
            for (int i = 0; i < numRows; i++)
            {
                TableRow row = mToBeRemovedTable.GetRow(i);
                if (row != null)
                {
                    ConsignInventoryItemRowController irc = row.RowController as ConsignInventoryItemRowController;
                    if (irc != null)
                    {
                        int added = 0;
                        foreach (ICancelSellableUIItem item in irc.Items)
                        {
                            // Quantity caps how many of the shared Items list are taken, starting
                            // from the front. For example, with five items and Quantity 2, only
                            // the first two go into Result.
                            if (added >= irc.Quantity)
                            {
                                break;
                            }
                            Result.Add(item);
                            added++;
                        }
                    }
                }
            }
            eventArgs.Handled = true;
            // Ends with the remove button's ID rather than CancelID.
            EndDialog((uint)ControlID.RemoveItemsButton);
        }

        private void OnClearListClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int numRows = mInRegisterTable.NumberRows;
            for (int i = 0; i < numRows; i++)
            {
                TableRow row = mInRegisterTable.GetRow(i);
                if (row != null)
                {
                    ConsignInventoryItemRowController irc = row.RowController as ConsignInventoryItemRowController;
                    if (irc != null)
                    {
                        // Puts each register row back to its full count, undoing what the cart
                        // took from it.
                        irc.Quantity = irc.AvailableCount;
                    }
                }
            }

            // clear the cart
            mToBeRemovedTable.Clear();
            mClearListButton.Enabled = false;
            mRemoveItemsButton.Enabled = false;
        }

        private void OnAddButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Nothing happens until a register row has been selected.
            if (mLastSelectedRow >= 0)
            {
                TableRow row = mInRegisterTable.GetRow(mLastSelectedRow);
                TryToAddItemToBeRemoved(row);
            }
        }

        private void OnItemInRegisterClicked(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // The selected index is stored for the Add button; a negative value means no
            // selection.
            mLastSelectedRow = mInRegisterTable.SelectedItem;

            bool bEnabled = false;
            if (mLastSelectedRow >= 0)
            {
                // selected table row
                ConsignInventoryItemRowController irc = null;
                TableRow row = mInRegisterTable.GetRow(mLastSelectedRow);
                if (row != null)
                {
                    irc = row.RowController as ConsignInventoryItemRowController;
                    if (irc != null)
                    {
                        // A row controller marked Disabled keeps the Add button off.
                        bEnabled = !irc.Disabled;
                    }
                }
            }
            // enable/disable the add button
            mAddButton.Enabled = bEnabled;

            if (bEnabled)
            {
                // The sound plays only when the selection enables Add.
                Audio.StartSound("ui_tertiary_button");
            }
            eventArgs.Handled = true;
        }

        private void OnItemInRegisterDoubleClick(TableContainer sender, TableRow row)
        {
            // The stored selection is updated first because TryToAddItemToBeRemoved refuses to add
            // while it is negative.
            mLastSelectedRow = mInRegisterTable.SelectedItem;
            TryToAddItemToBeRemoved(row);
        }

        private void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
            ConsignInventoryItemRowController irc = row.RowController as ConsignInventoryItemRowController;
            if (irc != null)
            {
                // if this is the last item remove the row
                if (irc.Quantity <= 1)
                {
                    irc.Update(CellController.UpdateFlags.kDeleteThis);
                }
                else
                {
                    --irc.Quantity;
                }

                Audio.StartSound("ui_cart_clear");
            }
        }

        private bool CreateRows(TableContainer table, TableRow newRow, object context)
        {
            // Anything other than a uint key, or a key not found in the dictionary, returns false
            // and adds no row.
            if (context != null && context is uint)
            {
                uint itemKey = (uint)context;
                List<ICancelSellableUIItem> items;
                if (mCancableItems.TryGetValue(itemKey, out items))
                {
                    // AddItem builds cart rows with the same constructor but passes true as the
                    // last argument.
                    ConsignInventoryItemRowController irc = new ConsignInventoryItemRowController(this, newRow, mInRegisterTable, itemKey, items, false);
                    // IdentifierKey is what AddItem and UpdateInventoryRow use to find the
                    // matching row in the other table.
                    irc.IdentifierKey = itemKey;

                    // Both counts start at the group size; UpdateInventoryRow later sets Quantity
                    // relative to AvailableCount.
                    irc.AvailableCount = items.Count;
                    irc.Quantity = items.Count;

                    newRow.RowController = irc;
                    mInRegisterTable.AddRow(newRow);
                    return true;
                }
            }
            return false;
        }

        private void TryToAddItemToBeRemoved(TableRow row)
        {
            ConsignInventoryItemRowController irc = null;
            // make sure we selected a row
            if (mLastSelectedRow >= 0 && row != null)
            {
                irc = row.RowController as ConsignInventoryItemRowController;
                if (irc != null)
                {
                    if (!irc.Disabled)
                    {
                        AddItem(irc);
                        Audio.StartSound("ui_cart_add_to");
                    }

                    // Quantity is read after AddItem has run, so Add stays enabled only while the
                    // source row still has units left.
                    mAddButton.Enabled = irc.Quantity > 0;
                }
            }
        }

        private void AddItem(ConsignInventoryItemRowController itemController)
        {
            // check if the row is already in the cart, if so incremnt the quantity
            int i = 0;
            // GetRow is called with rising indexes until it returns null, which ends the scan.
            while (true)
            {
                TableRow row = mToBeRemovedTable.GetRow(i);
                if (row == null)
                {
                    break;
                }

                ConsignInventoryItemRowController irc = row.RowController as ConsignInventoryItemRowController;
                // A cart row with the same IdentifierKey takes one more unit and is redrawn, so
                // each group has at most one cart row.
                if (irc != null && irc.IdentifierKey == itemController.IdentifierKey)
                {
                    irc.Quantity += 1;
                    irc.Update(CellController.UpdateFlags.kForceUpdate);
                    return;
                }
                i++;
            }

            // if we don't find the row add in a new row

            TableRow newRow = mToBeRemovedTable.CreateRow();
            // The new row shares the source row's Items list, and removing the row later hands back
            // as many of them as its quantity.
            ConsignInventoryItemRowController itemRowController = new ConsignInventoryItemRowController(this, newRow, mToBeRemovedTable, itemController.IdentifierKey, itemController.Items, true);

            newRow.RowController = itemRowController;
            mToBeRemovedTable.AddRow(newRow);

            // Clear and remove become usable as soon as the cart holds a row.
            mClearListButton.Enabled = true;
            mRemoveItemsButton.Enabled = true;
        }

        /// <summary>
        /// Sets the register row for itemKey to its available count minus the units in the cart;
        /// for example, 5 available and 2 in the cart leave Quantity 3. Only the first matching row
        /// changes, and the scan stops early at a null row.
        /// </summary>
        public void UpdateInventoryRow(uint itemKey, int quantityInCart)
        {
            int itemCount = mInRegisterTable.NumberRows;
            for (int index = 0; index < itemCount; index++)
            {
                TableRow row = mInRegisterTable.GetRow(index);
                if (row == null)
                {
                    break;
                }

                ConsignInventoryItemRowController irc = row.RowController as ConsignInventoryItemRowController;
                if (irc != null)
                {
                    if (itemKey.Equals(irc.IdentifierKey))
                    {
                        irc.Quantity = irc.AvailableCount - quantityInCart;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The first cart change queues ToBeRemoveTableTick as a one-shot simulator task; later
        /// calls do nothing while the flag is set.
        /// </summary>
        private void OnShopCartChanged()
        {
            if (!mbDirty)
            {
                mbDirty = true;
                Simulator.AddObject(new OneShotFunctionTask(ToBeRemoveTableTick));
            }
        }

        /// <summary>
        /// Sorts the cart and clears the flag so the next change can queue another sort.
        /// </summary>
        private void ToBeRemoveTableTick()
        {
            mToBeRemovedTable.Sort(false);
            mbDirty = false;
        }

    }
}
