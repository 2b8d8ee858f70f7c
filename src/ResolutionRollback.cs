/*
 * Runs a confirm dialog that cancels itself after 15 seconds, and Show returns true only when OK
 * ended it. A stopwatch starts when the dialog is built. On each window tick, OnTick either shows
 * the seconds left or, once time runs out, ends the dialog with the cancel ID. OnEnd records the
 * result, detaches the tick handler and stops the watch.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using Sims3.UI;

    internal class ResolutionRollback : ModalDialog
    {
        /// <summary>
        /// The enum for the display control IDs.
        /// </summary>
        private enum ControlID : uint
        {
            kOKButton = 1,
            kCancelButton = 2,
            kTimeoutText = 3
        }

        /// <summary>
        /// The name of the layout resource to load and display.
        /// </summary>
        private const string kLayoutName = "ResolutionRollback";
        /// <summary>
        /// The export ID of the window to load and show.
        /// </summary>
        private const int kWinExportID = 0x10000;

        /// <summary>
        /// Seconds before the dialog cancels itself.
        /// </summary>
        private const uint kTimeout = 15;

        private bool mResult;
        private StopWatch mStopwatch;
        private Text mTimeoutText;     

        /// <summary>
        /// Create a dialog to do the rollback.
        /// </summary>
        public static bool Show()
        {
            using (ResolutionRollback dialog = new ResolutionRollback())
            {
                dialog.StartModal();

                return dialog.Result;
            }
        }

        /// <summary>
        /// Get the result of the rollback.
        /// </summary>
        public bool Result
        {
            get { return mResult; }
        }

        public ResolutionRollback()
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null, true, UICategory.Dialogs)
        {
            if (mModalDialogWindow != null)
            {
                mModalDialogWindow.CenterInParent();

                mStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
                mStopwatch.Start();

                mTimeoutText = mModalDialogWindow.GetChildByID((uint)ControlID.kTimeoutText, false) as Text;
                mModalDialogWindow.Tick += OnTick;

                Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButton, false) as Button;
                if (okButton != null)
                {
                    okButton.Click += OnButtonClick;
                }

                Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButton, false) as Button;
                if (cancelButton != null)
                {
                    cancelButton.Click += OnButtonClick;
                }

                // Default result selection
                OkayID = (uint) ControlID.kOKButton;
                CancelID = (uint) ControlID.kCancelButton;
                SelectedID = (uint)ControlID.kOKButton;
            }
        }

        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            if (mStopwatch != null)
            {
                // Elapsed whole seconds, because the watch was created with a seconds tick style.
                uint timeout = mStopwatch.GetElapsedTime();
                if (timeout >= kTimeout)
                {
                    // The dialog ends itself only while it is the current modal window; otherwise
                    // the check repeats on the next tick.
                    if (UIManager.GetModalWindow() == mModalDialogWindow)
                    {
                        EndDialog((uint)ControlID.kCancelButton);
                        return;
                    }
                }
                else if (mTimeoutText != null)
                {
                    // After 4 elapsed seconds this shows 15 - 4 = 11, followed by the localized
                    // word for seconds.
                    timeout = (kTimeout - timeout);

                    mTimeoutText.Caption = timeout.ToString() + " " + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:Seconds");
                }
            }
        }

        /// <summary>
        /// A Handler that makes the modal dialog go away when the OK or Cancel button is clicked.
        /// </summary>
        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Ends with the button's own ID, so OnEnd sees kOKButton or kCancelButton.
            EndDialog(sender.ID);
        }

        protected override bool OnEnd(uint endID)
        {
            // Cancel and the timeout both give false.
            mResult = endID == (uint)ControlID.kOKButton;
            mModalDialogWindow.Tick -= OnTick;
            if (mStopwatch != null)
            {
                mStopwatch.Stop();
            }
            return true;
        }
    }
}
