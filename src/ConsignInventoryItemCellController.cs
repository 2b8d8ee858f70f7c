/*
 * Two cell controllers bind the cells of a consignment-inventory table row to data.
 * ConsignInventoryItemCellController fills a name, a thumbnail and a remove button in its cell. It
 * dims the cell with an overlay child when the quantity drops to zero or below, and it raises a
 * delete request when its button is clicked. ConsignDaysRemaining shows a number as localized text
 * and toggles its own overlay. Both find their child windows by fixed position, so the cell
 * layouts must keep their children in that order.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public class ConsignInventoryItemCellController : CellController
    {
        /// <summary>
        /// Child 0 of the cell, shown as a cover over the cell when the quantity is zero or less.
        /// </summary>
        private WindowBase mDisableWindow;
        private Window mItemThumbWindow;
        private Text mItemText;
        private Button mButton;
        private int mPrice;
        public int DaysLeft;

        /// <summary>
        /// Children are taken by position: 0 is the overlay, 1 the thumbnail window, 2 the text and
        /// 3 the button. A cast yields null if a child has another type, and of these only the
        /// button is null-checked later.
        /// </summary>
        public ConsignInventoryItemCellController(WindowBase window) : base(window)
        {
            mDisableWindow = window.GetChildByIndex(0);
            mItemThumbWindow = window.GetChildByIndex(1) as Window;
            mItemText = window.GetChildByIndex(2) as Text;
            mButton = window.GetChildByIndex(3) as Button;
        }

        /// <summary>
        /// Removing each handler before adding it keeps a repeated InitHandlers call from attaching
        /// the same handler twice.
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
        }

        public string ItemName
        {
            get { return mItemText.Caption; }
            set { mItemText.Caption = value; }
        }

        /// <summary>
        /// Write-only. The size is forced to medium before the image is looked up, and nothing
        /// changes if the thumbnail window's drawable is not an ImageDrawable.
        /// </summary>
        public ThumbnailKey Thumbnail
        {
            set
            {
                ImageDrawable imageDrawable = mItemThumbWindow.Drawable as ImageDrawable;

                if (imageDrawable != null)
                {
                    ThumbnailKey key = value;
                    key.mSize = ThumbnailSize.Medium;

                    imageDrawable.Image = UIManager.GetThumbnailImage(key);
                    mItemThumbWindow.Invalidate();
                }
            }
        }

        /// <summary>
        /// Write-only and not stored: 0 or -1 shows the cover and 1 hides it.
        /// </summary>
        public int Quantity
        {
            set
            {
                mDisableWindow.Visible = (value <= 0);
            }
        }

        public int Price
        {
            get { return mPrice; }
            set { mPrice = value; }
        }

        public bool ButtonVisible
        {
            get { return mButton.Visible; }
            set { mButton.Visible = value; }
        }

        /// <summary>
        /// Click is unsubscribed before the delete request fires, so a second click on the same
        /// cell can't raise a second kDeleteThis for a row that is already being removed.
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
        /// Orders by name, then by DaysLeft, then by price. For example, two "Lamp" rows with 3 and
        /// 5 days left put the 3-day row first. An object of any other type compares as equal.
        /// </summary>
        public override int CompareTo(Object obj)
        {
            if (obj is ConsignInventoryItemCellController)
            {
                ConsignInventoryItemCellController other = (ConsignInventoryItemCellController)obj;

                int retVal = ItemName.CompareTo(other.ItemName);
                if (retVal == 0) retVal = DaysLeft.CompareTo(other.DaysLeft);
                if (retVal == 0) retVal = mPrice.CompareTo(other.Price);

                return retVal;
            }

            return 0;
        }
    }

    /// <summary>
    /// Cell with child 0 as its overlay and child 1 as the number text.
    /// </summary>
    public class ConsignDaysRemaining : CellController
    {
        private WindowBase mDisableWindow;
        private Text mText;
        private int mNumber;        

        public ConsignDaysRemaining(WindowBase window) : base(window)
        {
            mDisableWindow = window.GetChildByIndex(0);
            mText = window.GetChildByIndex(1) as Text;
        }

        public int Number
        {
            get { return mNumber; }
            // Stores the number and rewrites the caption through EAText.GetNumberString on every
            // set.
            set
            {
                mNumber = value;
                mText.Caption = EAText.GetNumberString(mNumber);
            }
        }

        public bool DisableWindow
        {
            set { mDisableWindow.Visible = value; }
        }
    }
}
