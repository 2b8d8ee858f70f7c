/*
 * Builds a tooltip listing a recipe's ingredients, with how many of each are needed and how many
 * are in the given inventory. The constructor adds each ingredient through AddItem, which merges
 * duplicates by StoreUIItemID into one row with a higher Needed count. It then grows the tooltip
 * window, background and border by the height of every row after the first.
 * RecipeTooltipRowController keeps a row's three cells and exposes them as properties, and
 * ShoppingCartEntryController draws the name and thumbnail cell, cutting an overflowing name down
 * to one line with an ellipsis.
 */
using Sims3.SimIFace;
using System;
using System.Collections.Generic;


namespace Sims3.UI
{
    public class RecipeTooltip : Tooltip
    {
        enum ControlID
        {
            /// <summary>
            /// The members after this one take the next values, so kTable is 3, kBackground is 4
            /// and kOverlayBorder is 5.
            /// </summary>
            kDescriptionTextID = 0x2,
            kTable,
            kBackground,
            kOverlayBorder,
        };

        const string kLayoutName = "RecipeTooltip";
        const int kTooltipWinExportID = 0x1;
        TableContainer mTable;

        public RecipeTooltip(IShoppingUIRecipe recipe, List<ISellableUIItem> inventory)
            : base(kLayoutName, kTooltipWinExportID)
        {
            Text descriptionText = TooltipWindow.GetChildByID((uint)ControlID.kDescriptionTextID, false) as Text;
            mTable = TooltipWindow.GetChildByID((uint)ControlID.kTable, false) as TableContainer;
            // If either control is missing, the tooltip keeps its base layout and shows no recipe
            // data.
            if (mTable != null && descriptionText != null)
            {
                mTable.Flush();
                descriptionText.Caption = recipe.DisplayName;
                foreach (IShopItem shopItem in recipe.ItemsForRecipe)
                {
                    AddItem(shopItem, inventory);
                }


                // Showing every row at once means the table never scrolls, so the window itself
                // must grow to fit.
                mTable.VisibleRows = (uint)mTable.NumberRows;
                mTable.Flush();

                // Only rows beyond the first add height. With 3 distinct items and a RowHeight of
                // 20, the window, background and border each grow by 40; with zero or one row
                // nothing is resized.
                if (mTable.NumberRows > 1)
                {
                    float itemHeight = mTable.RowHeight * (mTable.NumberRows - 1);
                    Rect tooltipRect = TooltipWindow.Area;
                    tooltipRect.Height += itemHeight;
                    TooltipWindow.Area = tooltipRect;

                    WindowBase background = TooltipWindow.GetChildByID((uint)ControlID.kBackground, true);
                    tooltipRect = background.Area;
                    tooltipRect.Height += itemHeight;
                    background.Area = tooltipRect;

                    WindowBase overlayBorder = TooltipWindow.GetChildByID((uint)ControlID.kOverlayBorder, true);
                    tooltipRect = overlayBorder.Area;
                    tooltipRect.Height += itemHeight;
                    overlayBorder.Area = tooltipRect;
                }
            }
        }

        /// <summary>
        /// Scans rows in order until GetRow returns null. A row with the same StoreUIItemID gets
        /// one more in Needed; otherwise a new row starts at 1. Ingredients A, B, A therefore give
        /// two rows: A with 2 needed and B with 1.
        /// </summary>
        private void AddItem(IShopItem itemToAdd, List<ISellableUIItem> inventory)
        {
            mTable.Flush();
            RecipeTooltipRowController rowController = null;
            TableRow row;
            for (int rowNum = 0; (row = mTable.GetRow(rowNum)) != null; rowNum++)
            {
                rowController = row.RowController as RecipeTooltipRowController;
                if (rowController != null && rowController.ShopItem.StoreUIItemID == itemToAdd.StoreUIItemID)
                {
                    rowController.Needed += 1;
                    return;
                }
            }
            // If we got here, we didn't have this item in the table yet, so add it now.
            row = mTable.CreateRow();
            rowController = new RecipeTooltipRowController(row, mTable, itemToAdd, inventory);
            rowController.Needed = 1;
            row.RowController = rowController;
            mTable.AddRow(row);
        }

    }

    /// <summary>
    /// Cell controllers are added in ColumnIds order, so indices 0, 1 and 2 hold name, needed and
    /// inventory. Each property checks the count and type, so a missing cell reads as null or 0 and
    /// writes to it are ignored.
    /// </summary>
    public class RecipeTooltipRowController
    {
        TableRow mRow;
        TableContainer mTable;
        IShopItem mShopItem;

        enum ColumnIds
        {
            kName,
            kNeeded,
            kInventory,
        };

        /// <summary>
        /// Inventory counts the sellable items whose StoreUIItemID equals this item's; three
        /// matching items show 3. Needed starts at 0, and AddItem sets the real value.
        /// </summary>
        public RecipeTooltipRowController(TableRow row, TableContainer table, IShopItem shopItem, List<ISellableUIItem> sellableInventory)
        {
            mRow = row;
            mTable = table;
            mShopItem = shopItem;

            List<CellController> cellControllers = mRow.CellControllers;
            List<WindowBase> cellWindows = mRow.CellWindows;
            cellControllers.Add(new ShoppingCartEntryController(cellWindows[(int)ColumnIds.kName]));
            cellControllers.Add(new TableNumberController(cellWindows[(int)ColumnIds.kNeeded]));
            cellControllers.Add(new TableNumberController(cellWindows[(int)ColumnIds.kInventory]));
            Name = mShopItem.DisplayName;
            Inventory = 0;
            Needed = 0;
            Thumbnail = mShopItem.Thumbnail;
            string itemID = mShopItem.StoreUIItemID;
            foreach (ISellableUIItem item in sellableInventory)
            {
                if (itemID == item.StoreUIItemID)
                {
                     // The increment reads and writes through the cell controller, because the
                     // count is stored in the cell and not in a field.
                     Inventory++;
                }
            }
         }

        public string Name
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    ShoppingCartEntryController c = cellControllers[0] as ShoppingCartEntryController;
                    if (c != null)
                    {
                        return c.Entry;
                    }
                }
                return null;
            }
            private set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    ShoppingCartEntryController c = cellControllers[0] as ShoppingCartEntryController;
                    if (c != null)
                    {
                        c.Entry = value;
                    }
                }
            }
        }

        /// <summary>
        /// Only written in the constructor, where it passes the key to the name cell's thumbnail.
        /// </summary>
        ThumbnailKey Thumbnail
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    ShoppingCartEntryController c = cellControllers[0] as ShoppingCartEntryController;
                    if (c != null)
                    {
                        c.Thumbnail = value;
                    }
                }
            }
        }

        int Inventory
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 2)
                {
                    TableNumberController c = cellControllers[2] as TableNumberController;
                    if (c != null)
                    {
                        return c.Number;
                    }
                }
                return 0;
            }
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 2)
                {
                    TableNumberController c = cellControllers[2] as TableNumberController;
                    if (c != null)
                    {
                        c.Number = value;
                    }
                }
            }

        }

        /// <summary>
        /// Stored in the column 1 number cell, so AddItem's += 1 updates the displayed number
        /// directly.
        /// </summary>
        public int Needed
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 1)
                {
                    TableNumberController c = cellControllers[1] as TableNumberController;
                    if (c != null)
                    {
                        return c.Number;
                    }
                }
                return 0;
            }
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > 1)
                {
                    TableNumberController c = cellControllers[1] as TableNumberController;
                    if (c != null)
                    {
                        c.Number = value;
                    }
                }
            }
        }

        public IShopItem ShopItem
        {
            get
            {
                return mShopItem;
            }
        }
    }

    /// <summary>
    /// Expects the cell window's children in this order: thumbnail at 0, text at 1 and button at 2;
    /// the button may be absent.
    /// </summary>
    public class ShoppingCartEntryController : CellController
    {
        Text mText;
        Button mButton;
        Window mThumbnail;

        public ShoppingCartEntryController(WindowBase window)
            : base(window)
        {
            mThumbnail = window.GetChildByIndex(0) as Window;
            mText = window.GetChildByIndex(1) as Text;
            mButton = window.GetChildByIndex(2) as Button;
        }

        /// <summary>
        /// Removing each handler before adding it keeps repeated InitHandlers calls from attaching
        /// it twice.
        /// </summary>
        public override void InitHandlers()
        {
            if (mButton != null)
            {
                mButton.Click -= OnClick;
                mButton.Click += OnClick;
                mButton.MouseWheel -= OnMouseWheel;
                mButton.MouseWheel += OnMouseWheel;
            }
            UpdateTextSize();
        }

        /// <summary>
        /// AutoSize is used only to measure the caption. If it grows taller than the original area,
        /// the text is set to one line with an ellipsis and the parent shows the full caption as
        /// its tooltip; otherwise wrapping returns and the tooltip is cleared. The original area is
        /// restored at the end, so the cell's layout never changes size. With no parent, the wrap
        /// and overflow modes are left as they were.
        /// </summary>
        private void UpdateTextSize()
        {
            Sims3.SimIFace.Rect origSize = mText.Area;
            mText.AutoSize(true);
            if (mText.Area.Height > origSize.Height)
            {
                WindowBase textParent = mText.Parent;
                if (textParent != null)
                {
                    textParent.TooltipText = mText.Caption;
                    mText.WordWrap = Text.TextWrapModes.kTWNone;
                    mText.Overflow = Text.OverflowModes.kTOEllipsis;
                }

            }
            else
            {
                WindowBase textParent = mText.Parent;
                if (textParent != null)
                {
                    textParent.TooltipText = string.Empty;
                    mText.WordWrap = Text.TextWrapModes.kTWOn;
                    mText.Overflow = Text.OverflowModes.kTONone;
                }
            }
            mText.Area = origSize;
        }

        public string Entry
        {
            get
            {
                return mText.Caption;
            }
            set
            {
                // Each new caption is measured again, so the ellipsis and tooltip follow the
                // current text.
                mText.Caption = value;
                UpdateTextSize();
            }
        }

        public ThumbnailKey Thumbnail
        {
            set
            {
                ImageDrawable image = mThumbnail.Drawable as ImageDrawable;
                if (image != null)
                {
	                    ThumbnailKey thumbKey = value;
                        // The size is forced to small whatever size the key arrived with.
                        thumbKey.mSize = ThumbnailSize.kSmall;

                        image.Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
                        mThumbnail.Invalidate();

                }
            }
        }

        public string ImageName
        {
            set
            {
                ImageDrawable image = mThumbnail.Drawable as ImageDrawable;
                if (image != null)
                {
                    // Treats the value as the name of a PNG resource and loads it into the
                    // thumbnail.
                    ResourceKey resKey = ResourceKey.CreatePNGKey(value, 0);
                    image.Image = UIManager.LoadUIImage(resKey);
                    mThumbnail.Invalidate();
                }
            }
        }

        /// <summary>
        /// Unhooks itself before asking the table to delete the row, so repeated clicks fire
        /// kDeleteThis at most once until InitHandlers attaches the handler again.
        /// </summary>
        private void OnClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mButton != null)
            {
                mButton.Click -= OnClick;
            }
            FireCellChanged(UpdateFlags.kDeleteThis);
        }

        /// <summary>
        /// Orders rows by their Entry text; any object that is not an entry controller compares as
        /// equal.
        /// </summary>
        override public int CompareTo(object obj)
        {
            ShoppingCartEntryController sce = obj as ShoppingCartEntryController;
            if (sce != null)
            {
                return Entry.CompareTo(sce.Entry);
            }

            return 0;
        }
    }

    
}
