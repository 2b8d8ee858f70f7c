/*
 * Shows a store item notification with a header, name, description, optional sale info, a
 * thumbnail and "learn more" and close buttons. Show fills the template from the
 * IFeaturedStoreItem, autosizes the texts and grows or shrinks the background by the summed height
 * change. Hide restores every recorded area and unhooks both buttons before calling the base.
 */
using Sims3.UI.Store;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class StoreFeaturedItemNotification : Notification
	{
		private static float kTimeout;

		private IFeaturedStoreItem m_Item;

		/// <summary>
		/// Template sizes saved in Show and written back in Hide.
		/// </summary>
		private Rect mOriginalBGArea;
		private Rect mOriginalItemNameArea;
		private Rect mOriginalItemDescArea;
		private Rect mOriginalSaleInfoArea;

		private enum ControlIDs : uint
		{
			ItemHeader = 0x01,
			ImageWindow = 0x02,
			ItemName = 0x03,
			ItemDescription = 0x04,
			SaleHeaderText = 0x05,
			SaleInfo = 0x06,
			LearnMoreButton = 0x07,
			SaleContainerWindow = 0x8,
			CloseButton = 0x09
		}

		public StoreFeaturedItemNotification( IFeaturedStoreItem item )
			: base(kTimeout)
		{
			m_Item = item;
		}

		public override void Show()
		{
			NotificationManager notificationManager = NotificationManager.Instance;

			if (notificationManager != null)
			{
				// Net change applied to the background at the end of Show, built from the name and
				// sale-info growth.
				float changeInHeight = 0 ;
				mNotificationWindow = notificationManager.GetBackground(NotificationManager.Backgrounds.FeatureStoreItem);
				mOriginalBGArea = mNotificationWindow.Area;

				float originalHeight = 0;

				// build item header text
				Text infoText = mNotificationWindow.GetChildByID((uint)ControlIDs.ItemHeader, true) as Text;
				if ( string.IsNullOrEmpty( m_Item.CustomTNSHeader ) )
				{
					infoText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Buy:FSINewItemHeader");
				}
				else
				{
					infoText.Caption = m_Item.CustomTNSHeader;
				}

				// build item name
				infoText = mNotificationWindow.GetChildByID((uint)ControlIDs.ItemName, true) as Text;
				infoText.Caption = m_Item.Name;
				mOriginalItemNameArea = infoText.Area;
				originalHeight = infoText.Area.Height;
				infoText.AutoSize(true);
				changeInHeight += infoText.Area.Height - originalHeight;

				// build item description
				infoText = mNotificationWindow.GetChildByID((uint)ControlIDs.ItemDescription, true) as Text;
				infoText.Caption = m_Item.Description;
				mOriginalItemDescArea = infoText.Area;
				originalHeight = infoText.Area.Height;
				infoText.AutoSize(true);

				Window saleContainerWindow = mNotificationWindow.GetChildByID((uint)ControlIDs.SaleContainerWindow, true) as Window;
				infoText = mNotificationWindow.GetChildByID((uint)ControlIDs.SaleInfo, true) as Text;
				mOriginalSaleInfoArea = infoText.Area;

				// check for sale information - if it's missing we hide the header for it 
				// and remove the extra height from it
				if ( !string.IsNullOrEmpty( m_Item.SaleInfo ) )
				{
					saleContainerWindow.Visible = true;
					infoText.Caption = m_Item.SaleInfo;
					originalHeight = infoText.Area.Height;
					infoText.AutoSize(true);
					changeInHeight += infoText.Area.Height - originalHeight;
				}
				else
				{
					saleContainerWindow.Visible = false;
					changeInHeight -= saleContainerWindow.Area.Height;
				}

				// set up image
				Window imageWindow = mNotificationWindow.GetChildByID((uint)ControlIDs.ImageWindow, true) as Window;
				UIImage tempImage = UIUtils.GetUIImageFromThumbnailKey( m_Item.ThumbKey );
				// The thumbnail is set only when the window draws an ImageDrawable; Invalidate
				// makes it redraw with the new image.
				ImageDrawable tempDrawable = imageWindow.Drawable as ImageDrawable;
				if (tempDrawable != null)
				{
					tempDrawable.Image = tempImage;
					imageWindow.Invalidate();
				}

				// register to button presses for learn more and close	
				Button learnMoreButton = mNotificationWindow.GetChildByID((uint)ControlIDs.LearnMoreButton, true) as Button;
				learnMoreButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLearnMore);

				Button CloseButton = mNotificationWindow.GetChildByID((uint)ControlIDs.CloseButton, true) as Button;
				CloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseClicked);

				// grow notification object as needed
				Rect getSize = mNotificationWindow.Area;
				getSize.Height += changeInHeight;
				mNotificationWindow.Area = getSize;
			}
			
			base.Show();
		}

		private void OnLearnMore( WindowBase sender, UIButtonClickEventArgs eventArgs )
		{
			// Sends the item to the build model and hides all messages through the manager, rather
			// than closing only this notification.
			Responder.Instance.BuildModel.OnStoreTNSItemSelected(m_Item);
			NotificationManager.Instance.HideMesssages();
		}

		private void OnCloseClicked( WindowBase sender, UIButtonClickEventArgs eventArgs )
		{
			CloseNow();
			eventArgs.Handled = true;
		}

		public override void Hide()
		{
			// Restores the sizes before the base hide runs, which is the reverse order of the
			// other notifications.
			mNotificationWindow.Area = mOriginalBGArea;

			Text area = mNotificationWindow.GetChildByID((uint)ControlIDs.ItemName, true) as Text;
			area.Area = mOriginalItemNameArea;

			area = mNotificationWindow.GetChildByID((uint)ControlIDs.ItemDescription, true) as Text;
			area.Area = mOriginalItemDescArea;

			area = mNotificationWindow.GetChildByID((uint)ControlIDs.SaleInfo, true) as Text;
			area.Area = mOriginalSaleInfoArea;

			Button learnMoreButton = mNotificationWindow.GetChildByID((uint)ControlIDs.LearnMoreButton, true) as Button;
			learnMoreButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnLearnMore);

			Button CloseButton = mNotificationWindow.GetChildByID((uint)ControlIDs.CloseButton, true) as Button;
			CloseButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseClicked);

			base.Hide();
		}
	}
}
