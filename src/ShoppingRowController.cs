/*
 * Binds the four cells of one shopping table row (name with thumbnail, quantity, owned count and
 * total cost) to a single shop item and keeps them consistent. The constructor builds the cell
 * controllers in column order, counts matching owned items and sets the quantity cap. Edits to the
 * name or quantity cell come back through Update, which recomputes the total as price times
 * quantity and reports quantity changes to ShoppingController and the table. Typed quantities are
 * checked by ValidateQuantity before they are accepted. A kDeleteThis update removes the event
 * hooks, takes the row's items off the cart count and removes the row, while recipe items also get
 * a tooltip hook on the name cell.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.UI
{
    #region ShoppingRowController

    /// <summary>
    /// Controls all members of a TableRow
    /// </summary>
    public class ShoppingRowController
    {
        /// <summary>
        /// Column identifiers used in the row
        /// </summary>
        private enum ColumnIds
        {
            /// <summary>
            /// These values index both CellControllers and CellWindows, so their order must match
            /// the row's columns and the order in which the constructor adds controllers.
            /// </summary>
            kName,          // Item name in the row
            kQuantity,      // Number of item being shopped for
            kInventory,     // Number of item in your inventory
            kTotal          // Total cost (price * quantity)
        };

        private const int kMaxAllowedDigits = 3;

        private TableRow mRow;
        private TableContainer mTable;
        /// <summary>
        /// Owned items that match this shop item at the same price, filled only when the shop item
        /// is itself sellable; GetSellableItem indexes into it.
        /// </summary>
        private List<ISellableUIItem> mSellableList;
        private IShopItem mShopItem;

        /// <summary>
        /// Sale price
        /// </summary>
        int mPriceEach;
        /// <summary>
        /// Keep track of item quantity "on order" separately
        /// </summary>
        int mQuantity = 1;
        /// <summary>
        /// Set to -1 for no limit
        /// </summary>
        int mMaxAvailable = -1;
        /// <summary>
        /// The maximum number of items allowed in the shopping cart
        /// </summary>
        int mMaxItemsCount = 100;

        /// <summary>
        /// Constructor
        /// </summary>
        public ShoppingRowController(TableRow row, TableContainer table, IShopItem shopItem, List<ISellableUIItem> sellableInventory, int maxItemsCount)
        {
            mRow = row;
            mTable = table;
            mShopItem = shopItem;
            mMaxItemsCount = maxItemsCount;

            List<CellController> controllers = mRow.CellControllers;
            List<WindowBase> windows = mRow.CellWindows;

            // The row must arrive with no controllers, because the Add calls below rely on each
            // controller landing at the list position given by ColumnIds.
            Debug.Assert(controllers.Count == 0);

            // Add cell controllers
            controllers.Add(new ShoppingCartEntryController(windows[(int)ColumnIds.kName]));
            // When child 1 of the quantity window is a Text, the column gets a
            // TableNumberController; otherwise it gets a TableNumberEditController, and only that
            // kind receives the ValidateQuantity hook and default of 1 below.
            if (windows[(int)ColumnIds.kQuantity].GetChildByID(1, false) is Text)
            {
                controllers.Add(new TableNumberController(windows[(int)ColumnIds.kQuantity]));
            }
            else
            {
                controllers.Add(new TableNumberEditController(windows[(int)ColumnIds.kQuantity]));
            }
            controllers.Add(new TableNumberController(windows[(int)ColumnIds.kInventory]));
            controllers.Add(new TableMoneyController(windows[(int)ColumnIds.kTotal]));

            // Add notification callback functions
            controllers[(int)ColumnIds.kName].CellChanged += new CellController.TableCellChangedEventHandler(Update);
            // Only name and quantity changes reach Update; the kDeleteThis branch of Update
            // removes exactly these two subscriptions.
            controllers[(int)ColumnIds.kQuantity].CellChanged += new CellController.TableCellChangedEventHandler(Update);

            // Add verify callback function
            TableNumberEditController quantityController = controllers[(int)ColumnIds.kQuantity] as TableNumberEditController;
            if (quantityController != null)
            {
                quantityController.ValidateNumber += new TableNumberEditController.TableCellValidateEventHandler(ValidateQuantity);
                // Matches ValidateQuantity, which turns an empty entry into 1.
                quantityController.DefaultValue = 1;
            }

            // Set the initial values
            Name = mShopItem.DisplayName;
            mPriceEach = mShopItem.ActualPrice;
            // Inventory lives in the cell controller, so it is zeroed here before the loop below
            // increments it through the property getter and setter.
            Inventory = 0;
            mMaxAvailable = -1;
            Thumbnail = mShopItem.Thumbnail;

            mSellableList = new List<ISellableUIItem>();
            bool addSellable = true;
            int sortValue = 0;
            string storeItemId = mShopItem.StoreUIItemID;
            // For a non-sellable shop item, every owned item with the same StoreUIItemID is
            // counted; for a sellable one, only those that also have the same ActualPrice are
            // counted and collected into mSellableList.
            foreach (ISellableUIItem sellableItem in sellableInventory)
            {
                if (storeItemId == sellableItem.StoreUIItemID)
                {
                    if (!(mShopItem is ISellableUIItem) || mShopItem.ActualPrice == sellableItem.ActualPrice)
                    {
                        Inventory++;

                        if (mShopItem is ISellableUIItem)
                        {
                            mSellableList.Add(sellableItem);
                            addSellable = false;
                        }
                    }
                }
                // sortValue stops growing at the first collected match, so it ends as that match's
                // index; for example, matches at positions 2 and 4 give 1, then 2, then no further
                // increments, leaving 2.
                if (addSellable == true)
                    sortValue = sortValue + 1;
            }

            ILimitedQuantityShopUIItem limitedItem = mShopItem as ILimitedQuantityShopUIItem;
            if (limitedItem != null)
            {
                mMaxAvailable = limitedItem.Quantity;
            }
            // A sellable item is capped at the owned count just computed, which replaces any cap
            // taken from a limited-quantity item; otherwise -1 means no cap.
            if (mShopItem is ISellableUIItem)
            {
                mMaxAvailable = Inventory;
            }

            // The name cell sorts by the position of the first matching owned item only when at
            // least one match was collected.
            if (mSellableList.Count > 0)
            {
                if (!addSellable)
                    controllers[(int)ColumnIds.kName].SortValue = sortValue;
            }

            IShoppingUIRecipe recipeItem = shopItem as IShoppingUIRecipe;
            if (recipeItem != null)
            {
                // The tooltip hook is installed right away, then reinstalled on every later row
                // change until the row is deleted.
                OnRowChanged(TableRow.UpdateFlags.kNone);
                mRow.RowChanged += new TableRow.TableCellChangedEventHandler(OnRowChanged);
            }
        }

        #region Item Data
        /// <summary>
        /// The name of the item
        /// </summary>
        /// <returns></returns>
        public string Name
        {
            // Returns null when the row has no controllers or the name cell is not a
            // ShoppingCartEntryController; the setter silently does nothing in the same cases.
            get
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > 0)
                {
                    ShoppingCartEntryController cell = controllers[(int)ColumnIds.kName] as ShoppingCartEntryController;

                    if (cell != null)
                    {
                        return cell.Entry;
                    }
                }

                return null;
            }
            private set
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > 0)
                {
                    ShoppingCartEntryController cell = controllers[(int)ColumnIds.kName] as ShoppingCartEntryController;

                    if (cell != null)
                    {
                        cell.Entry = value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the thumbnail of the item
        /// </summary>
        private ThumbnailKey Thumbnail
        {
            set
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > 0)
                {
                    ShoppingCartEntryController cell = controllers[(int)ColumnIds.kName] as ShoppingCartEntryController;

                    if (cell != null)
                    {
                        cell.Thumbnail = value;
                    }
                }
            }
        }

        /// <summary>
        ///  How much it costs for all items of this row
        /// </summary>
        /// <returns></returns>
        public int Total
        {
            get
            {
                List<CellController> controllers = mRow.CellControllers;

                // Checking the count before indexing avoids reading past the controllers list, and
                // the getter yields 0 when the cell is missing.
                if (controllers.Count > (int)ColumnIds.kTotal)
                {
                    TableMoneyController cell = controllers[(int)ColumnIds.kTotal] as TableMoneyController;

                    if (cell != null)
                    {
                        return cell.Number;
                    }
                }
                return 0;
            }
            private set
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > (int)ColumnIds.kTotal)
                {
                    TableMoneyController cell = controllers[(int)ColumnIds.kTotal] as TableMoneyController;

                    if (cell != null)
                    {
                        cell.Number = value;
                    }
                }
            }
        }

        /// <summary>
        /// How much you already have
        /// </summary>
        /// <returns></returns>
        private int Inventory
        {
            get
            {
                List<CellController> controllers = mRow.CellControllers;

                // Same guard as Total; the owned count reads as 0 before the controllers are
                // built.
                if (controllers.Count > (int)ColumnIds.kInventory)
                {
                    TableNumberController cell = controllers[(int)ColumnIds.kInventory] as TableNumberController;

                    if (cell != null)
                    {
                        return cell.Number;
                    }
                }

                return 0;
            }
            set
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > (int)ColumnIds.kInventory)
                {
                    TableNumberController cell = controllers[(int)ColumnIds.kInventory] as TableNumberController;

                    if (cell != null)
                    {
                        cell.Number = value;
                    }
                }
            }
        }

        /// <summary>
        /// How many you want
        /// </summary>
        public int Quantity
        {
            get
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > (int)ColumnIds.kQuantity)
                {
                    TableNumberController cell = controllers[(int)ColumnIds.kQuantity] as TableNumberController;

                    if (cell != null)
                    {
                        return cell.Number;
                    }
                }

                return 0;
            }
            set
            {
                List<CellController> controllers = mRow.CellControllers;

                if (controllers.Count > (int)ColumnIds.kQuantity)
                {
                    // The value is clamped first to the available count and then to the cart
                    // limit; for example, 8 with 5 available gives 5, and 150 with no limit (-1)
                    // and a cart limit of 100 gives 100.
                    int newValue = value;

                    if ((mMaxAvailable >= 0) && (mMaxAvailable < value))
                    {
                        newValue = mMaxAvailable;
                    }

                    if (newValue > mMaxItemsCount)
                    {
                        newValue = mMaxItemsCount;
                    }

                    TableNumberController cell = controllers[(int)ColumnIds.kQuantity] as TableNumberController;

                    if (cell != null)
                    {
                        // mQuantity is set together with the cell so that a later kValueChange
                        // update sees no difference and does not report the same change again.
                        mQuantity = newValue;
                        cell.Number = newValue;
                    }

                    // This runs even when the cell cast fails, so the total is recomputed and the
                    // current mQuantity is reported unconditionally.
                    Update(CellController.UpdateFlags.kForceUpdate);
                }
            }
        }

        /// <summary>
        /// How much all items scheduled for this row will cost
        /// </summary>
        public int PriceEach
        {
            get
            {
                return mPriceEach;
            }
            set
            {
                // Changing the price forces a full update, which recomputes the total and notifies
                // the shopping controller and the table.
                mPriceEach = value;

                Update(CellController.UpdateFlags.kForceUpdate);
            }
        }

        public IShopItem ShopItem
        {
            get { return mShopItem; }
        }

        /// <summary>
        /// Valid only for indices below the number of collected matches; the list stays empty for
        /// non-sellable items, so any index throws ArgumentOutOfRangeException.
        /// </summary>
        public ISellableUIItem GetSellableItem(int item)
        {
            return mSellableList[item];
        }
        #endregion

        #region Verify
        /// <summary>
        /// Used to verify that a new quantity is valid
        /// </summary>
        public bool ValidateQuantity(string newValue, int oldValue, out int value)
        {
            int newNumber = 0;
            bool success = true;

            // Convert string to number
            if (newValue.Length == 0)
            {
                newNumber = 1;
                success = true;
            }
            else
                if ((newValue.Length > 3) || !int.TryParse(newValue, out newNumber))
                {
                    success = false;
                }
                else
                {
                    // The first character is parsed by itself so that a leading zero such as "05"
                    // is rejected even though the whole string parses to 5; a leading '-' leaves
                    // firstDigitValue at 0 and is rejected as well.
                    string firstDigit = string.Empty;
                    firstDigit = firstDigit + newValue[0];
                    int firstDigitValue = 0;
                    int.TryParse(firstDigit, out firstDigitValue);
                    // Checks run in order: positive, within the cart limit, no leading zero,
                    // within availability, then room in the cart for the difference; for example,
                    // old value 2 and input "7" ask CanAddItems(5).
                    if (newNumber <= 0)
                    {
                        success = false;
                    }
                    else if (newNumber > mMaxItemsCount)
                    {
                        success = false;
                    }
                    else if (firstDigitValue == 0)
                    {
                        success = false;
                    }
                    else if ((newNumber > mMaxAvailable) && (mMaxAvailable >= 0))
                    {
                        success = false;
                    }
                    else if (!ShoppingController.CanAddItems(newNumber - oldValue))
                    {
                        success = false;
                    }
                }

            // The parsed number is handed back even when rejected, so callers must rely on the
            // return value.
            value = newNumber;

            return success;
        }

        #endregion

        /// <summary>
        /// Call this to update the row
        /// </summary>
        public void Update(CellController.UpdateFlags flags)
        {
            // The total is recomputed on every call regardless of flags; for example, a price of
            // 25 and a quantity of 3 give 75.
            Total = PriceEach * Quantity;

            if ((flags & CellController.UpdateFlags.kValueChange) != 0)
            {
                // With kValueChange, a change is reported only when the cell differs from the
                // tracked mQuantity, which is then brought into sync.
                if (mQuantity != Quantity)
                {
                    mQuantity = Quantity;

                    ShoppingController.ItemQuantityChanged(mShopItem, mQuantity);
                    mTable.FireTableChanged();
                }
            }

            // kForceUpdate reports without comparing, so a call carrying both flags can notify
            // twice.
            if ((flags & CellController.UpdateFlags.kForceUpdate) != 0)
            {
                ShoppingController.ItemQuantityChanged(mShopItem, mQuantity);
                mTable.FireTableChanged();
            }

            if ((flags & CellController.UpdateFlags.kDeleteThis) != 0)
            {
                List<CellController> controllers = mRow.CellControllers;

                // Removal works with a fresh delegate because C# delegates compare equal by target
                // and method.
                controllers[(int)ColumnIds.kName].CellChanged -= new CellController.TableCellChangedEventHandler(Update);
                controllers[(int)ColumnIds.kQuantity].CellChanged -= new CellController.TableCellChangedEventHandler(Update);

                TableNumberEditController quantityController = controllers[(int)ColumnIds.kQuantity] as TableNumberEditController;

                // Only editable quantity rows take their quantity off the cart total and report
                // zero before the row is removed from the table.
                if (quantityController != null)
                {
                    // Keep track of the number of items
                    ShoppingController.UpdateTotalItems((-Quantity));
                    ShoppingController.ItemQuantityChanged(mShopItem, 0);

                    quantityController.ValidateNumber -= new TableNumberEditController.TableCellValidateEventHandler(ValidateQuantity);
                }

                // Remove the row from the table
                mTable.RemoveRowByController(this);
            }
            else
            {
                // Every update that does not delete the row asks the shopping controller to
                // recount.
                ShoppingController.RecountItem();
            }

        }

        public void Update()
        {
            // With kNone, only the total is recomputed and the recount runs; nothing is reported.
            Update(CellController.UpdateFlags.kNone);
        }

        private void OnRowChanged(TableRow.UpdateFlags flag)
        {
            List<WindowBase> windows = mRow.CellWindows;
            WindowBase windowBase = windows[(int)ColumnIds.kName];
            
            // The hook is cleared first, so a deleted row is left with no tooltip callback and
            // also unsubscribes itself from later row changes.
            windowBase.CreateTooltipCallbackFunction = null;

            if ((flag & TableRow.UpdateFlags.kDeleteThis) != 0)
            {
                mRow.RowChanged -= this.OnRowChanged;
                return;
            }

            windowBase.CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.RecipeTooltip);
        }

        private Tooltip RecipeTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            // No tooltip is shown while no ShoppingController instance exists.
            if (ShoppingController.Instance != null)
                return ShoppingController.Instance.RecipeTooltip(mShopItem, ref tooltipPosition);

            return null;
        }
    }

    #endregion
}
