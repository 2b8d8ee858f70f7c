/*
 * Shows a notification listing up to five featured store items, each as a button with a name and
 * thumbnail, plus a close button. Show fills the manager's top-sellers background window, hides
 * the unused item buttons and shrinks the window by their space, saving the original area first.
 * Hide removes the handlers and restores that area. Clicking an item passes it to the build model,
 * using the index stored in the button's Tag.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Store;

namespace Sims3.UI
{
    public class StoreListNotification : Notification
    {

        #region Members
        enum ControlIDs : uint
        {
            HeaderText = 1,
            /// <summary>
            /// FSItem1 through FSItem5 are consecutive, so item i uses FSItem1 + i.
            /// </summary>
            FSItem1,
            FSItem2,
            FSItem3,
            FSItem4,
            FSItem5,
            CloseButton = 9,
            ItemThumbnail = 0x10000,
            ItemNameText = 0x10001,
        }

        private static float kTimeout;
        private const int kMaxItems = 5;

        List<IFeaturedStoreItem> mItemList;

        /// <summary>
        /// Holds the background area from before Show shrinks it; Hide restores it.
        /// </summary>
        Rect mOriginalBGArea;

        #endregion

        #region CTor

        public StoreListNotification( List<IFeaturedStoreItem> list )
            : base( kTimeout )
        {
            mItemList = list;
        }

        #endregion

        #region Methods

        public override void Show()
        {
            NotificationManager nmInstance = NotificationManager.Instance;

            if (nmInstance != null)
            {
                mNotificationWindow = nmInstance.GetBackground( NotificationManager.Backgrounds.StoreTopSellers );
                mOriginalBGArea = mNotificationWindow.Area;

                // Lists longer than kMaxItems are cut off after the fifth item.
                for (int i = 0; i < mItemList.Count; i++)
                {
                    if (i >= kMaxItems)
                    {
                        break;
                    }

                    Button itemButton = mNotificationWindow.GetChildByID( (uint)(ControlIDs.FSItem1 + (uint)i), true ) as Button;
                    itemButton.Visible = true;
                    itemButton.Click += new UIEventHandler<UIButtonClickEventArgs>( OnLearnMore );
                    // The list index is kept in Tag so OnLearnMore can find the item.
                    itemButton.Tag = i;

                    Text itemNameText = itemButton.GetChildByID( (uint)ControlIDs.ItemNameText, true ) as Text;
                    itemNameText.Caption = mItemList[i].Name;

                    Window itemThumbnail = itemButton.GetChildByID( (uint)ControlIDs.ItemThumbnail, true ) as Window;
                    UIImage thumbnailImg = UIUtils.GetUIImageFromThumbnailKey( mItemList[i].ThumbKey );
                    ImageDrawable id = itemThumbnail.Drawable as ImageDrawable;
                    if (id != null)
                    {
                        id.Image = thumbnailImg;
                        itemThumbnail.Invalidate();
                    }
                }

                float delta = 0f;
                // Runs only when there are fewer than kMaxItems items. Each hidden button takes
                // back its height plus 5, so with 3 items and 40-unit buttons the window shrinks
                // by 90.
                for (int i = mItemList.Count; i < kMaxItems; i++)
                {
                    // Hide buttons if the list isn't full
                    Button itemButton = mNotificationWindow.GetChildByID( (uint)(ControlIDs.FSItem1 + (uint)i), true ) as Button;
                    itemButton.Visible = false;
                    delta -= itemButton.Area.Height + 5; // Add 5 for the padding
                }

                Rect area = mNotificationWindow.Area;
                area.Height += delta;   // Adjust the height to skip the empty buttons
                mNotificationWindow.Area = area;

                Button closeButton = mNotificationWindow.GetChildByID( (uint)ControlIDs.CloseButton, true ) as Button;
                closeButton.Click += new UIEventHandler<UIButtonClickEventArgs>( OnCloseClicked );
            }

            // Called even when there is no notification manager, in which case no window was set
            // up here.
            base.Show();
        }

        private void OnCloseClicked( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            base.CloseNow();
            eventArgs.Handled = true;
        }

        private void OnLearnMore( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            // Tag holds the list index that Show stored, so the selected item is looked up
            // directly.
            Responder.Instance.BuildModel.OnStoreTNSItemSelected( mItemList[(int)sender.Tag] );
            NotificationManager.Instance.HideMesssages();
        }

        public override void Hide()
        {
            // Unsubscribes the same buttons Show subscribed. Removing a freshly created delegate
            // works because delegates for the same target and method compare equal.
            for (int i = 0; i < mItemList.Count; i++)
            {
                if (i >= kMaxItems)
                {
                    break;
                }

                Button itemButton = mNotificationWindow.GetChildByID( (uint)(ControlIDs.FSItem1 + (uint)i), true ) as Button;
                itemButton.Click -= new UIEventHandler<UIButtonClickEventArgs>( OnLearnMore );
            }

            // Restores the area saved in Show, so the next Show starts from the full size.
            mNotificationWindow.Area = mOriginalBGArea;

            Button closeButton = mNotificationWindow.GetChildByID( (uint)ControlIDs.CloseButton, true ) as Button;
            closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>( OnCloseClicked );

            base.Hide();
        }

        #endregion
    }
}
