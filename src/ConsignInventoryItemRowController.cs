/*
 * Builds and drives one row of the consignment cancel table. The constructor makes the item,
 * days-left and price cell controllers from the first item of a group and adds them to the row in
 * column order. When the remove icon is shown, it routes their CellChanged events to Update.
 * Update reports the row's quantity to the dialog under IdentifierKey, then refreshes the table or
 * removes the row, and re-sorts the table. Quantity keeps all three cells dimmed together.
 */
using System;
using System.Collections.Generic;
using S3SI = Sims3.SimIFace;

namespace Sims3.UI
{
    public class ConsignInventoryItemRowController
    {
        /// <summary>
        /// Positions of the cells in the row's CellWindows and CellControllers lists. The
        /// controllers are added in this same order, so these values also pick them back out.
        /// </summary>
        private enum ColumnIDs
        {
            kItem       = 0,
            kDaysLeft   = 1,
            kPrice      = 2,            
        }

        private CancelConsignDialog mDialog;
        private TableRow mRow;
        private TableContainer mTable;

        public List<ICancelSellableUIItem> Items;               // When the item is actually clicked, Sims 3 will need to know all the items related to this information so it can do the actual purchasing
        /// <summary>
        /// Key that Update passes to the dialog's UpdateInventoryRow to name this row's group.
        /// </summary>
        public uint IdentifierKey;
        private int mQuantity = 1;
        private bool mRemoveIconVisible = true;
        public int AvailableCount = 1;


        /// <summary>
        /// items must hold at least one entry and the row must have at least three cell windows.
        /// Otherwise the indexing below throws.
        /// </summary>
        public ConsignInventoryItemRowController(CancelConsignDialog dialog, TableRow row, TableContainer table, uint key, List<ICancelSellableUIItem> items, bool showRemoveIcon)
        {
            mDialog = dialog;
            mRow = row;
            mTable = table;

            Items = items;
            IdentifierKey = key;

            // Only the first item supplies the shown name, thumbnail, price and days left. The
            // whole group stays in Items.
            ICancelSellableUIItem representativeItem = items[0];
            List<CellController> cellControllers = mRow.CellControllers;
            List<WindowBase> cellWindows = mRow.CellWindows;

            ConsignInventoryItemCellController itemCellController = new ConsignInventoryItemCellController(cellWindows[(int)ColumnIDs.kItem]);
            itemCellController.ItemName = representativeItem.DisplayName;
            itemCellController.Thumbnail = representativeItem.Thumbnail;
            itemCellController.Price = representativeItem.ActualPrice;
            itemCellController.DaysLeft = representativeItem.DaysRemaining;
            itemCellController.ButtonVisible = showRemoveIcon;

            // Each controller is added right after it is built, so list positions match ColumnIDs,
            // which Quantity and the handler hookup below rely on.
            cellControllers.Add(itemCellController);

            ConsignDaysRemaining daysLeftController = new ConsignDaysRemaining(cellWindows[(int)ColumnIDs.kDaysLeft]);
            daysLeftController.Number = representativeItem.DaysRemaining;

            cellControllers.Add(daysLeftController);

            ShopInventoryPrice priceCellController = new ShopInventoryPrice(cellWindows[(int)ColumnIDs.kPrice]);
            priceCellController.Price = representativeItem.ActualPrice;
            
            cellControllers.Add(priceCellController);

            mRemoveIconVisible = showRemoveIcon;
            // Runs after the controllers exist, because the Quantity setter does nothing while the
            // row has none.
            Quantity = 1;

            // Without the remove icon no handlers are attached and no initial Update runs, so the
            // row never reports to the dialog or deletes itself.
            if (showRemoveIcon)
            {
                cellControllers[(int)ColumnIDs.kItem].CellChanged += this.Update;
                cellControllers[(int)ColumnIDs.kDaysLeft].CellChanged += this.Update;
                cellControllers[(int)ColumnIDs.kPrice].CellChanged += this.Update;
                // The forced update reports a quantity of 1 for this key, fires a table change and
                // sorts.
                this.Update(CellController.UpdateFlags.kForceUpdate);
            }
        }

        /// <summary>
        /// Negative values are ignored. The value is stored only if all three cells have the
        /// expected controller types, and 0 dims all three cells together.
        /// </summary>
        public int Quantity
        {
            get { return mQuantity; }
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    if (value < 0) return;

                    ConsignInventoryItemCellController controller1 = cellControllers[(int)ColumnIDs.kItem] as ConsignInventoryItemCellController;
                    ConsignDaysRemaining controller2 = cellControllers[(int)ColumnIDs.kDaysLeft] as ConsignDaysRemaining;
                    ShopInventoryPrice controller3 = cellControllers[(int)ColumnIDs.kPrice] as ShopInventoryPrice;
                    if (controller1 != null && controller2 != null && controller3 != null)
                    {
                        mQuantity = value;
                        controller1.Quantity = value;
                        bool disableWindow = value <= 0;
                        controller3.DisableWindow = disableWindow;
                        controller2.DisableWindow = disableWindow;                        
                    }
                }
            }
        }

        public bool Disabled
        {
            get { return (this.Quantity <= 0); }
        }

        /// <summary>
        /// Update all controls in this row because info has changed
        /// </summary>
        /// <param name="flags">Flags indicating the update type</param>
        public void Update(CellController.UpdateFlags flags)
        {
            // A forced update tells the dialog the current quantity and asks the table to refresh.
            if ((flags & CellController.UpdateFlags.kForceUpdate) != (CellController.UpdateFlags)0)
            {
                mDialog.UpdateInventoryRow(IdentifierKey, mQuantity);
                mTable.FireTableChanged();
            }
            // A delete reports quantity 0 for this key and removes the row. If both flags are set,
            // both branches run: the refresh first, then the removal.
            if ((flags & CellController.UpdateFlags.kDeleteThis) != (CellController.UpdateFlags)0)
            {
                mDialog.UpdateInventoryRow(IdentifierKey, 0);
                mTable.RemoveRowByController(this);
            }

            // Sorting runs for any flags, including none.
            mTable.Sort();
        }
    }
}
