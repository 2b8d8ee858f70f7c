/*
 * Offers a lesson as a timed notification in the Lessons category with Yes, Later, Never and close
 * buttons. The static Show builds it and hands it to the notification manager, which later calls
 * the instance Show to fill in and lay out the shared lesson background window. That method
 * auto-sizes the message, centring short text and growing the background for long text, after
 * saving both original areas. Yes opens TutorialetteDialog on this tutorial, and Yes and Never
 * clear the tutorial in the model; every button closes the notification and posts a telemetry
 * event. Hide undoes the layout and unhooks the handlers.
 */
using System;
using Sims3.SimIFace;
using Responder = Sims3.UI.Responder;

namespace Sims3.UI
{
    public class TutorialetteNotification : Notification
    {
        [TunableComment("default timeout for notifications (in seconds)")]
        [Tunable]
        static float kDefaultTimeout = 10f;

        /// <summary>
        /// kButtonLater and kButtonNever take 4 and 5 by following kButtonYes = 3; the code looks
        /// up buttons 3, 4, 5 and text 6 by raw number.
        /// </summary>
        private enum ControlDs : uint
        {
            kBodyText = 6,
            kButtonYes = 3,
            kButtonLater,
            kButtonNever,
            kCloseButton = 20,
        }

        int mTutorialID;
        string mText;
        /// <summary>
        /// The text and background areas saved before auto-sizing, so Hide can put the window back
        /// to its layout size.
        /// </summary>
        Rect mOriginalTextArea;
        Rect mOriginalBGArea;

        public static TutorialetteNotification Show(string text, int tutorial)
        {
            // Returns null, and creates nothing, when no notification manager exists.
            UI.NotificationManager tns = UI.NotificationManager.Instance;
            if (tns != null)
            {
                TutorialetteNotification notification = new TutorialetteNotification(text, tutorial);
                tns.Add(notification, UI.NotificationManager.TNSCategory.Lessons);
                return notification;
            }
            return null;
        }

        public TutorialetteNotification(string text, int tutorial)
            : base(kDefaultTimeout)
        {
            mText = text;
            mTutorialID = tutorial;
        }

        public override void Show()
        {
            NotificationManager tns = NotificationManager.Instance;
            if (tns != null)
            {
                // The background comes from the manager, and Hide restores it before dropping the
                // reference.
                mNotificationWindow = tns.GetBackground(NotificationManager.Backgrounds.LessonBackground);
                Text messageText = mNotificationWindow.GetChildByID(6, true) as Text;
                messageText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mText);

                Button closeMe = mNotificationWindow.GetChildByID((uint)ControlDs.kCloseButton, true) as Button;
                if (closeMe != null)
                {
                    closeMe.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
                }

                closeMe = mNotificationWindow.GetChildByID(3, true) as Button;
                closeMe.Click += new UIEventHandler<UIButtonClickEventArgs>(OnYesClicked);

                // Later uses the same handler as the close button, so it only closes and reports
                // telemetry code 1.
                closeMe = mNotificationWindow.GetChildByID(4, true) as Button;
                closeMe.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);

                closeMe = mNotificationWindow.GetChildByID(5, true) as Button;
                closeMe.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNeverClicked);

                WindowBase notWin = mNotificationWindow;
                mOriginalTextArea = messageText.Area;
                mOriginalBGArea = mNotificationWindow.Area;

                // Screen-space offset between the text's bottom-right and the background's
                // bottom-right, taken before auto-sizing changes the text area.
                Vector2 sizeDiff = messageText.Parent.WindowToScreen(messageText.Area.BottomRight) - notWin.Parent.WindowToScreen(notWin.Area.BottomRight);

                // After AutoSize the text height matches its content, so it is compared with the
                // saved height.
                messageText.AutoSize(true);
                if (messageText.Area.Height < this.mOriginalTextArea.Height)
				{
					// Centres short text in the old slot: an original height of 100 and a new
					// height of 40 give an offset of 50 − 20 = 30.
					int offset = (int)(this.mOriginalTextArea.Height / 2f - messageText.Area.Height / 2f);
					Vector2 v = new Vector2(0f, (float)offset);
					messageText.Area = new Rect(messageText.Area.TopLeft + v, messageText.Area.BottomRight + v);
				}
				if (messageText.Area.Height > this.mOriginalTextArea.Height)
				{
					// Long text grows the background: its new height reaches the text's bottom
					// minus sizeDiff.y, keeping the bottom gap measured before sizing, while the
					// width is kept.
					Vector2 v2 = new Vector2(notWin.Area.Width, messageText.Area.BottomRight.y);
					v2.y -= sizeDiff.y;
					notWin.Area = new Rect(notWin.Area.TopLeft, notWin.Area.TopLeft + v2);
				}
            }

            base.Show();
        }

        void OnCloseButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.CloseNow();
            eventArgs.Handled = true;
            Responder.Instance.TutorialModel.OnLessonClosed();
			World.PostTelemetryEvent(World.TelemetryEventID.TutorialSelection, this.mTutorialID, 1);
        }

        void OnYesClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.TutorialModel.ClearTutorial(this.mTutorialID);
            // The tutorial id becomes the dialog's default selection, and that Show overload opens
            // the dialog on a queued task.
            TutorialetteDialog.Show(this.mTutorialID);
            this.CloseNow();
            eventArgs.Handled = true;
            Responder.Instance.TutorialModel.OnLessonYes();
			// Telemetry codes are 0 for Yes, 1 for Close or Later, and 2 for Never.
			World.PostTelemetryEvent(World.TelemetryEventID.TutorialSelection, this.mTutorialID, 0);
        }

        void OnNeverClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.TutorialModel.ClearTutorial(this.mTutorialID);
            this.CloseNow();
            eventArgs.Handled = true;
            Responder.Instance.TutorialModel.OnLessonNever();
			World.PostTelemetryEvent(World.TelemetryEventID.TutorialSelection, this.mTutorialID, 2);
        }

        public override void Hide()
        {
            // Undoes Show: all four handlers are unhooked and both areas restored before the
            // window reference is cleared.
            base.Hide();

            if (mNotificationWindow != null)
            {
                Button closeMe = mNotificationWindow.GetChildByID((uint)ControlDs.kCloseButton, true) as Button;
                if (closeMe != null)
                {
                    closeMe.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
                }

                closeMe = mNotificationWindow.GetChildByID(3, true) as Button;
                closeMe.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnYesClicked);

                closeMe = mNotificationWindow.GetChildByID(4, true) as Button;
                closeMe.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);

                closeMe = mNotificationWindow.GetChildByID(5, true) as Button;
                closeMe.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnNeverClicked);

                Text messageText = mNotificationWindow.GetChildByID(6, true) as Text;
                messageText.Area = mOriginalTextArea;

                mNotificationWindow.Area = mOriginalBGArea;

                mNotificationWindow = null;
            }
        }

        /// <summary>
        /// Unhooks only the close-button handler.
        /// </summary>
        protected override void Clean()
        {
             Button closeMe = mNotificationWindow.GetChildByID((uint)ControlDs.kCloseButton, true) as Button;
                if (closeMe != null)
                {
                    closeMe.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
                }
        }

        protected override void Dispose(bool fromDtor)
        {
            if (!fromDtor)
            {
                // An explicit dispose suppresses finalization; a call from the destructor skips
                // that.
                GC.SuppressFinalize(this);
            }

            base.Dispose(fromDtor);
        }
    }
}
