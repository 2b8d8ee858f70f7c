/*
 * Binds one shop item to a table row. The constructor creates an item cell at index 0 and a price
 * cell at index 1, chooses sale or regular price display, installs tooltips and then listens for
 * row changes. The item is also checked for book, recipe and sellable interfaces, and the first
 * match decides the tooltip callback on both cells. Quantity updates the disabled look of both
 * cells together, while AvailableCount and IdentifierKey are only stored for the caller.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
    /// <summary>
    /// A model controller for a specific shopping inventory ui row.
    /// </summary>
    public class ShopInventoryRowController
    {
        private enum ColumnIDs
        {
            kItem,
            kPrice
        }

        TableRow mRow = null;
        TableContainer mTable = null;

        IShopItem mShopItem = null;
        string mUniqueKey = string.Empty;
        /// <summary>
        /// Each of these is null unless the shop item implements that interface; OnRowChanged
        /// checks them in the order book, recipe, sellable.
        /// </summary>
        IBookUIItem mBookUIItem = null;
        IShoppingUIRecipe mRecipeItem = null;
        ISellableUIItem mSellableItem = null;

        /// <summary>
        /// Starts at 1 so a new row is enabled; Disabled is true only at 0 or below.
        /// </summary>
        int mQuantity = 1;
        int mAvailableCount = 1;

        public ShopInventoryRowController(TableRow row, TableContainer table, IShopItem shopItem, bool bSaleActive)
        {
            mRow = row;
            mTable = table;

            mShopItem = shopItem;
            mBookUIItem = mShopItem as IBookUIItem;
            mRecipeItem = mShopItem as IShoppingUIRecipe;
            mSellableItem = mShopItem as ISellableUIItem;

            List<CellController> cellControllers = mRow.CellControllers;
            List<WindowBase> cellWindows = mRow.CellWindows;

            // create item name
            ShopInventoryItem item = new ShopInventoryItem(cellWindows[0]);
            item.ItemName = shopItem.DisplayName;
            item.Thumbnail = shopItem.Thumbnail;
            // The item cell also holds the actual price, so sorting by name can break ties on
            // price.
            item.Price = mShopItem.ActualPrice;
            cellControllers.Add(item);

            // create price
            ShopInventoryPrice price = new ShopInventoryPrice(cellWindows[(int)ColumnIDs.kPrice]);
            // Sale display is used only when a sale is active and the prices differ. An original
            // of 100 with an actual price of 80 shows sale 80 with original 100, while equal
            // prices show the regular price.
            if (bSaleActive && shopItem.OrigPrice != ShopItem.ActualPrice)
            {
                price.SalePrice = mShopItem.ActualPrice;
                price.SaleOriginalPrice = mShopItem.OrigPrice;
            }
            else
            {
                price.Price = mShopItem.ActualPrice;
            }
            // Coupon visibility is set only for IShoppingUIItem items; other items keep the
            // marker's existing visibility.
            IShoppingUIItem shoppingUIItem = shopItem as IShoppingUIItem;
            if (shoppingUIItem != null)
                price.CouponVisible = shoppingUIItem.HasCoupon;
            cellControllers.Add(price);

            // initial sizes and setup callbacks
            OnRowChanged(TableRow.UpdateFlags.kNone);

            mRow.RowChanged += new TableRow.TableCellChangedEventHandler(OnRowChanged);
        }

        public IShopItem ShopItem
        {
            get
            {
                return mShopItem;
            }
        }
        public int Quantity
        {
            get
            {
                return mQuantity;
            }
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                // Negative values and rows without cells are ignored, and the stored quantity
                // changes only when both cells are found.
                if (cellControllers.Count > 0 && value >= 0)
                {
                    ShopInventoryItem item = cellControllers[0] as ShopInventoryItem;
                    ShopInventoryPrice shopPrice = cellControllers[(int)ColumnIDs.kPrice] as ShopInventoryPrice;
                    if (item != null && shopPrice != null)
                    {
                        mQuantity = value;
                        item.Quantity = value;
                        // At 0, both the item and price overlays show, and the sellable tooltip
                        // stops appearing.
                        shopPrice.DisableWindow = (value <= 0);
                    }
                }
            }
        }

        public bool HideQuantityText
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    ShopInventoryItem item = cellControllers[0] as ShopInventoryItem;
                    if (item != null)
                    {
                        item.HideQuantityText = value;
                    }
                }
            }
        }

        public int AvailableCount
        {
            get
            {
                return mAvailableCount;
            }
            set
            {
                mAvailableCount = value;
            }
        }

        public string IdentifierKey
        {
            get
            {
                return mUniqueKey;
            }
            set
            {
                mUniqueKey = value;
            }
        }

        public bool Disabled
        { get { return (mQuantity <= 0); } }

        private void OnRowChanged(TableRow.UpdateFlags flag)
        {
            // A delete flag unsubscribes the handler so it stops running for a removed row; every
            // other flag re-installs the tooltips.
            if ((flag & TableRow.UpdateFlags.kDeleteThis) != 0)
            {
                mRow.RowChanged -= new TableRow.TableCellChangedEventHandler(OnRowChanged);
            }
            else
            {
                List<WindowBase> cellWindows = mRow.CellWindows;

                ITooltipShopUIItem tooltipShopItem = mShopItem as ITooltipShopUIItem;

                // Both cells are cleared first, so an item matching no interface ends with no
                // tooltip. The checks below then pick the first match: book, recipe, sellable, and
                // finally the item's own tooltip callback.
                cellWindows[0].CreateTooltipCallbackFunction = null;
                cellWindows[1].CreateTooltipCallbackFunction = null;

                if (mBookUIItem != null)
                {
                    cellWindows[0].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(BookItemTooltip);
                    cellWindows[1].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(BookItemTooltip);
                }
                else if (mRecipeItem != null)
                {
                    cellWindows[0].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(RecipeTooltip);
                    cellWindows[1].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(RecipeTooltip);
                }
                else if (mSellableItem != null)
                {
                    cellWindows[0].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(SellableTooltip);
                    cellWindows[1].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(SellableTooltip);
                }
                else if(tooltipShopItem != null)
                {
                    cellWindows[0].CreateTooltipCallbackFunction = tooltipShopItem.CreateTooltipCallbackFunction;
                    cellWindows[1].CreateTooltipCallbackFunction = tooltipShopItem.CreateTooltipCallbackFunction;
                }
            }
        }

        private Tooltip SellableTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            // No sellable tooltip appears for rows at quantity 0 or below, or when no
            // ShoppingController instance exists.
            if (ShoppingController.Instance != null)
            {
                if (mQuantity > 0)
                    return ShoppingController.Instance.SellableTooltip(mShopItem, mousePosition, parent, ref tooltipPosition);
                else
                    return null;
            }
            return null;
        }

        private Tooltip RecipeTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            // Returns null when no ShoppingController instance exists; the mouse position and
            // parent are not passed on.
            if (ShoppingController.Instance != null)
            {
                return ShoppingController.Instance.RecipeTooltip(mShopItem, ref tooltipPosition);
            }
            return null;
        }

        private Tooltip BookItemTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            if (ShoppingController.Instance != null)
            {
                return ShoppingController.Instance.BookItemTooltip(mShopItem, ref tooltipPosition);
            }
            return null;
        }

    }
}
