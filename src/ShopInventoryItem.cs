/*
 * Drives one shop-inventory item cell whose child windows are, by index, a disable overlay,
 * quantity text, a thumbnail and name text. Setters update those children directly, and CompareTo
 * orders cells by name and then by price.
 */
using Sims3.SimIFace;
using System;

namespace Sims3.UI
{
    /// <summary>
    /// Item cell control for shop inventories.
    /// </summary>
    public class ShopInventoryItem : CellController
    {

        WindowBase mDisableWindow = null;
        Window mItemThumbWindow = null;
        Text mItemText = null;
        Text mQuantityText = null;

        int mPrice = 0;
        bool mHideQuantityText = false;

        public ShopInventoryItem(WindowBase window)
            : base(window)
        {
            // The children are taken by position, so the layout must keep the disable overlay,
            // quantity, thumbnail and name at indices 0 to 3.
            mDisableWindow = window.GetChildByIndex(0);
            mQuantityText = window.GetChildByIndex(1) as Text;
            mItemThumbWindow = window.GetChildByIndex(2) as Window;
            mItemText = window.GetChildByIndex(3) as Text;
        }

        public string ItemName
        {
            get
            {
                return mItemText.Caption;
            }
            set
            {
                mItemText.Caption = value;
            }
        }

        public ThumbnailKey Thumbnail
        {
            set
            {
                ImageDrawable drawable = mItemThumbWindow.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    ThumbnailKey thumbKey = value;
                    // The size is forced to Medium before the image lookup, whatever size the
                    // caller's key carried.
                    thumbKey.mSize = ThumbnailSize.Medium;
                    drawable.Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey);
                    mItemThumbWindow.Invalidate();
                }
            }
        }

        public int Quantity
        {
            set
            {
                // The quantity text is shown unless HideQuantityText was set. The overlay appears
                // at 0 or below, so a quantity of 0 shows it and 2 hides it.
                mQuantityText.Caption = EAText.GetNumberString(value);
                if (mHideQuantityText == false)
                {
                    mQuantityText.Visible = true;
                }

                mDisableWindow.Visible = (value <= 0);
            }
        }

        public bool HideQuantityText
        {
            set
            {
                // Stored so that later Quantity sets do not show the text again.
                mHideQuantityText = value;
                mQuantityText.Visible = !mHideQuantityText;
            }
        }

        public int Price
        {
            get
            {
                return mPrice;
            }
            set
            {
                mPrice = value;
            }
        }

        /// <summary>
        /// Implements ControlBase.CompareTo. Compares the names; if names match, prices are compared.
        /// </summary>
        public override int CompareTo(object obj)
        {
            // Names compare first, and equal names fall back to price; two "Lamp" cells priced 20
            // and 35 give a negative result. An object of another type compares as equal (0).
            ShopInventoryItem inventoryItem = obj as ShopInventoryItem;
            if (inventoryItem != null)
            {
                int cmp = this.ItemName.CompareTo(inventoryItem.ItemName);
                if (cmp == 0)
                {
                    cmp = this.mPrice.CompareTo(inventoryItem.Price);
                }
                return cmp;
            }
            return 0;
        }
    }
}
