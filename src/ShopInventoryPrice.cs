/*
 * Drives one price cell whose children are a disable overlay, a coupon marker, the regular price,
 * the sale price and the original price. The Price setter switches to regular display and hides
 * both sale texts. The SalePrice and SaleOriginalPrice setters hide the regular text and show
 * their own, so the last setters called decide what is visible. Sorting uses the sale price while
 * its text is visible and the regular price otherwise.
 */
using System;

namespace Sims3.UI
{
    /// <summary>
    /// Price control used for sorting inventories
    /// </summary>
    public class ShopInventoryPrice : CellController
    {

        WindowBase mDisableWindow = null;
        WindowBase mCoupon = null;
        Text mPriceText = null;
        Text mSalePriceText = null;
        Text mSaleOriginalPriceText = null;

        int mPrice = 0;
        int mSalePrice = 0;
        int mSaleOriginalPrice = 0;

        public ShopInventoryPrice(WindowBase window)
            : base(window)
        {
            mDisableWindow = window.GetChildByIndex(0);
            mCoupon = window.GetChildByIndex(1);
            mPriceText = window.GetChildByIndex(2) as Text;
            mSalePriceText = window.GetChildByIndex(3) as Text;
            mSaleOriginalPriceText = window.GetChildByIndex(4) as Text;
        }

        public bool CouponVisible
        {
            get
            {
                return mCoupon.Visible;
            }
            set
            {
                mCoupon.Visible = value;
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
                mPriceText.Caption = UIUtils.FormatMoney(value);
                mPriceText.Visible = true;
                // Setting Price undoes any earlier sale display.
                mSalePriceText.Visible = false;
                mSaleOriginalPriceText.Visible = false;
            }
        }

        public int SalePrice
        {
            get
            {
                return mSalePrice;
            }
            set
            {
                mSalePrice = value;
                mSalePriceText.Caption = UIUtils.FormatMoney(value);
                // Hides the regular price; SaleOriginalPrice is set separately to show the
                // original amount beside it.
                mPriceText.Visible = false;
                mSalePriceText.Visible = true;
            }
        }

        public int SaleOriginalPrice
        {
            get
            {
                return mSaleOriginalPrice;
            }
            set
            {

                mSaleOriginalPrice = value;
                mSaleOriginalPriceText.Caption = UIUtils.FormatMoney(value);
                mPriceText.Visible = false;
                mSaleOriginalPriceText.Visible = true;
            }
        }

        public int ComparePrice()
        {
            // Returns the value the user sees, so an item on sale at 80 from 100 compares as 80.
            if (mSalePriceText.Visible == true)
            {
                return mSalePrice;
            }
            else
            {
                return mPrice;
            }
        }

        /// <summary>
        /// Implements ControlBase.CompareTo. Compares the displayed prices.
        /// </summary>
        public override int CompareTo(object obj)
        {
            // Compared with anything other than a price cell, the result is 0.
            ShopInventoryPrice invPrice = obj as ShopInventoryPrice;
            if (invPrice != null)
                return ComparePrice().CompareTo(invPrice.ComparePrice());

            return 0;
        }

        public bool DisableWindow
        {
            set
            {
                // The row controller sets this to true for quantities of 0 or below.
                mDisableWindow.Visible = value;
            }
        }

    }
}
