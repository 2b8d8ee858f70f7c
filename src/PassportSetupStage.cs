/*
 * Shows an information notification on the passport background, with a localized body text and
 * close, yes and no buttons. The static Show creates the instance and hands it to
 * NotificationManager, which later calls the instance Show to build the window. Hide unwires the
 * buttons and restores the sizes Show changed. Every button only closes the notification.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class PassportSetupStage : Notification
    {
        [Tunable, TunableComment("default timeout for notifications (in seconds)")]
        private static float kDefaultTimeout = 10f;
        
        /// <summary>
        /// A localization key, not display text; the instance Show passes it through
        /// LocalizeString.
        /// </summary>
        private string mText;

        private Rect mOriginalTextArea;
        private Rect mOriginalBGArea;

        /// <summary>
        /// The values match the literal ids 6u, 2u, 3u and 4u that the methods use.
        /// </summary>
        private enum ControlDs : uint
        {
            kBodyText = 0x6,
            kButtonYes = 0x3,
            kButtonNo = 0x4,
            kCloseButton = 0x2
        }

        public PassportSetupStage(string text)
            : base(kDefaultTimeout)
        {
            mText = text;
        }

        /// <summary>
        /// Returns null and adds nothing when no NotificationManager exists.
        /// </summary>
        public static PassportSetupStage Show(string text)
        {
            NotificationManager notificationManager = NotificationManager.Instance;
            if (notificationManager != null)
            {
                PassportSetupStage passportSetupStage = new PassportSetupStage(text);
                notificationManager.Add(passportSetupStage, NotificationManager.TNSCategory.Information);
                return passportSetupStage;
            }
            return null;
        }

        public override void Show()
        {
            NotificationManager notificationManager = NotificationManager.Instance;

            if (notificationManager != null)
            {
                mNotificationWindow = notificationManager.GetBackground(NotificationManager.Backgrounds.PassportBackground);
                Text text = (mNotificationWindow.GetChildByID(6u, true) as Text);
                text.Caption = Responder.Instance.LocalizationModel.LocalizeString(mText);
                Button button = (mNotificationWindow.GetChildByID(2u, true) as Button);
                if (button != null)
                {
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
                }

                button = (mNotificationWindow.GetChildByID(3u, true) as Button);
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnYesClicked);

                button = (mNotificationWindow.GetChildByID(4u, true) as Button);
                // "No" shares OnCloseButton with the close button, so both dismiss the
                // notification the same way.
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);

                WindowBase messagesBig = mNotificationWindow;

                mOriginalTextArea = text.Area;
                mOriginalBGArea = mNotificationWindow.Area;

                // Bottom-right gap between the text and the background in screen space, measured
                // before autosizing and used as the margin if the background grows.
                Vector2 deltaSize = text.Parent.WindowToScreen(text.Area.BottomRight) - messagesBig.Parent.WindowToScreen(messagesBig.Area.BottomRight);

                text.AutoSize(true);

                // Text shorter than its slot is centred vertically: a 40-high slot with 10-high
                // text moves the text down by 15.
                if (text.Area.Height < mOriginalTextArea.Height)
                {
                    int height = (int)(mOriginalTextArea.Height / 2f - (text.Area.Height / 2f));
                    Vector2 move = new Vector2(0f, height);
                    text.Area = new Rect(text.Area.TopLeft + move, text.Area.BottomRight + move);
                }
                // Unlike ConnectedOfflineMsg, the background only grows here and is never
                // shortened.
                if (text.Area.Height > mOriginalTextArea.Height)
                {
                    Rect mesSize = messagesBig.Area;
                    Vector2 resize = new Vector2(mesSize.Width, (text.Area.BottomRight.y - deltaSize.y));
                    messagesBig.Area = new Rect(messagesBig.Area.TopLeft, (messagesBig.Area.TopLeft + resize));
                }
            }
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();

            if (mNotificationWindow != null)
            {
                Button closeButton = (mNotificationWindow.GetChildByID(2u, true) as Button);
                if (closeButton != null)
                {
                    closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
                }

                closeButton = (mNotificationWindow.GetChildByID(3u, true) as Button);
                closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnYesClicked);

                closeButton = (mNotificationWindow.GetChildByID(4u, true) as Button);
                closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);

                Text title = (mNotificationWindow.GetChildByID(6u, true) as Text);
                // Restores the template sizes recorded in Show, then clears the window so that
                // repeated calls do nothing.
                title.Area = mOriginalTextArea;
                mNotificationWindow.Area = mOriginalBGArea;
                mNotificationWindow = null;
            }
        }

        /// <summary>
        /// Unhooks only the close button; yes and no stay hooked until Hide.
        /// </summary>
        protected override void Clean()
        {
            Button closeButton = (mNotificationWindow.GetChildByID(2u, true) as Button);
            if (closeButton != null)
            {
                closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
            }
        }

        protected override void Dispose(bool fromDtor)
        {
            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
            base.Dispose(fromDtor);
        }

        private void OnCloseButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CloseNow();
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Acts exactly like close; accepting triggers no further action here.
        /// </summary>
        private void OnYesClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CloseNow();
            eventArgs.Handled = true;
        }
    }
}
