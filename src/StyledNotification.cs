using Sims3.SimIFace;

namespace Sims3.UI
{
	// Text notification in one of a few styles, with up to two images and an optional button.
	// Sims talking go under the Chatty tab, everything else under Information.
	public class StyledNotification : Notification
	{
		public delegate void ButtonPressed();

		public enum NotificationStyle
		{
			kSimTalking,
			kSystemMessage,
			kGameMessagePositive,
			kDebugAlert
		}

		// What to show: the text, the style, and optionally a button caption with the callback
		// that the button calls before the notification closes.
		public class Format
		{
			public string mText;
			public string mButtonText;
			public ButtonPressed mButtonCallback;
			public NotificationStyle mStyle;

			public Format(string text, NotificationStyle style)
				: this(text, null, null, style)
			{
			}

			public Format(string text, string buttonText, ButtonPressed buttonCallback, NotificationStyle style)
			{
				mText = text;
				mButtonText = buttonText;
				mButtonCallback = buttonCallback;
				mStyle = style;
			}
		}

		[Tunable, TunableComment("default timeout for notifications (in seconds)")]
		private static float kDefaultTimeout = 10f;

		// Children of the connector backgrounds, and the images of the thumb foregrounds.
		private enum ControlIDs : uint
		{
			kImageOne = 1,
			kImageTwo = 2,
			kButton = 3,
			kBodyText = 6,
			kCloseButton = 20
		}

		private Format mFormat;
		private string mImageName;
		private string mSecondImageName;
		private ProductVersion mImageVersion;
		private ProductVersion mSecondImageVersion;
		private WindowBase mForegroundWindow;
		private Rect mOriginalTextArea;
		private Rect mOriginalBGArea;

		public StyledNotification(Format format, string imageName, string secondImageName, ProductVersion imageVersion, ProductVersion secondImageVersion)
			: base(kDefaultTimeout)
		{
			mFormat = format;
			mImageName = imageName;
			mSecondImageName = secondImageName;
			mImageVersion = imageVersion;
			mSecondImageVersion = secondImageVersion;
		}

		public static StyledNotification Show(Format format)
		{
			return Show(format, null, null, ProductVersion.BaseGame, ProductVersion.BaseGame);
		}

		public static StyledNotification Show(Format format, string imageName)
		{
			return Show(format, imageName, null, ProductVersion.BaseGame, ProductVersion.BaseGame);
		}

		// The notification is returned even when there is no NotificationManager to show it, so
		// callers can keep it and close it later.
		public static StyledNotification Show(Format format, string imageName, string secondImageName, ProductVersion imageVersion, ProductVersion secondImageVersion)
		{
			StyledNotification notification = new StyledNotification(format, imageName, secondImageName, imageVersion, secondImageVersion);
			NotificationManager notificationManager = NotificationManager.Instance;
			if (notificationManager != null)
			{
				NotificationManager.TNSCategory category = (format.mStyle == NotificationStyle.kSimTalking) ? NotificationManager.TNSCategory.Chatty : NotificationManager.TNSCategory.Information;
				notificationManager.Add(notification, category);
			}
			return notification;
		}

		// Fills the shared background of the style, fits it to the text and wires its buttons; Hide
		// undoes each step.
		public override void Show()
		{
			NotificationManager notificationManager = NotificationManager.Instance;
			if (notificationManager != null)
			{
				NotificationManager.Backgrounds background = (mFormat.mStyle == NotificationStyle.kSimTalking) ? NotificationManager.Backgrounds.SpeechConnector : NotificationManager.Backgrounds.SystemConnector;
				mNotificationWindow = notificationManager.GetBackground(background);

				Text text = mNotificationWindow.GetChildByID((uint)ControlIDs.kBodyText, true) as Text;
				text.Caption = mFormat.mText;

				mOriginalTextArea = text.Area;
				mOriginalBGArea = mNotificationWindow.Area;

				// Distance from the text's bottom-right to the background's, kept as the margin
				// when the background grows.
				Vector2 deltaSize = text.Parent.WindowToScreen(text.Area.BottomRight) - mNotificationWindow.Parent.WindowToScreen(mNotificationWindow.Area.BottomRight);

				text.AutoSize(true);

				// Short text is centred vertically; long text makes the background taller.
				if (text.Area.Height < mOriginalTextArea.Height)
				{
					int height = (int)(mOriginalTextArea.Height / 2f - (text.Area.Height / 2f));
					Vector2 move = new Vector2(0f, height);
					text.Area = new Rect(text.Area.TopLeft + move, text.Area.BottomRight + move);
				}
				if (text.Area.Height > mOriginalTextArea.Height)
				{
					Vector2 resize = new Vector2(mOriginalBGArea.Width, text.Area.BottomRight.y - deltaSize.y);
					mNotificationWindow.Area = new Rect(mNotificationWindow.Area.TopLeft, mNotificationWindow.Area.TopLeft + resize);
				}

				Button closeButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button;
				if (closeButton != null)
				{
					closeButton.Click += OnCloseButton;
				}

				Button button = mNotificationWindow.GetChildByID((uint)ControlIDs.kButton, true) as Button;
				if (button != null)
				{
					if (mFormat.mButtonCallback != null)
					{
						button.Caption = mFormat.mButtonText;
						button.Visible = true;
						button.Click += OnButton;
					}
					else
					{
						button.Visible = false;
					}
				}

				// One image uses the one-thumb foreground, two images the two-thumb one.
				if (!string.IsNullOrEmpty(mImageName))
				{
					mForegroundWindow = notificationManager.GetForeground(string.IsNullOrEmpty(mSecondImageName) ? NotificationManager.Foregrounds.OneThumb : NotificationManager.Foregrounds.TwoThumb);
					if (mForegroundWindow != null)
					{
						Window image = mForegroundWindow.GetChildByID((uint)ControlIDs.kImageOne, true) as Window;
						if (image != null)
						{
							image.SetImage(mImageName, mImageVersion);
						}
						if (!string.IsNullOrEmpty(mSecondImageName))
						{
							image = mForegroundWindow.GetChildByID((uint)ControlIDs.kImageTwo, true) as Window;
							if (image != null)
							{
								image.SetImage(mSecondImageName, mSecondImageVersion);
							}
						}
						mForegroundWindow.Visible = true;
					}
				}
			}

			base.Show();
		}

		public override void Hide()
		{
			base.Hide();

			if (mForegroundWindow != null)
			{
				mForegroundWindow.Visible = false;
				mForegroundWindow = null;
			}

			if (mNotificationWindow != null)
			{
				Button closeButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button;
				if (closeButton != null)
				{
					closeButton.Click -= OnCloseButton;
				}

				Button button = mNotificationWindow.GetChildByID((uint)ControlIDs.kButton, true) as Button;
				if (button != null)
				{
					button.Click -= OnButton;
				}

				Text text = mNotificationWindow.GetChildByID((uint)ControlIDs.kBodyText, true) as Text;
				text.Area = mOriginalTextArea;
				mNotificationWindow.Area = mOriginalBGArea;
				mNotificationWindow = null;
			}
		}

		private void OnCloseButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CloseNow();
			eventArgs.Handled = true;
		}

		private void OnButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mFormat.mButtonCallback();
			CloseNow();
			eventArgs.Handled = true;
		}
	}
}
