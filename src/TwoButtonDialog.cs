/*
 * Show builds the dialog, blocks in StartModal and returns Result. mResult starts false, so an end
 * that sets nothing reads as the second button. The constructor fits the prompt and sets both
 * captions and tooltips. It then grows the window by the prompt's extra height and centres it.
 * Clicks, the OK trigger and the cancel trigger each set mResult before ending.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Modal prompt with two captioned buttons. Show returns true for the first button and false
	// for the second, for cancel, and when modal dialogs are off.
	public class TwoButtonDialog : ModalDialog
	{
		private const string kLayoutName = "TwoButtonDialog";
		private const int kWinExportID = 0x10000;

		private enum ControlID : uint
		{
			kPromptTextID = 0x01,
			kFirstButtonID = 0x02,
			kSecondButtonID = 0x03,
		}

		/// <summary>
		/// False by default, the same answer as cancel.
		/// </summary>
		private bool mResult;

		public static bool Show(string promptText, string buttonTrue, string buttonFalse)
		{
			// Tooltips are shown unless the caller turns them off.
			return TwoButtonDialog.Show(promptText, buttonTrue, buttonFalse, false);
		}

		public static bool Show(string promptText, string buttonTrue, string buttonFalse, bool disableTooltip)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				using (TwoButtonDialog dialog = new TwoButtonDialog(promptText, buttonTrue, buttonFalse, disableTooltip))
				{
					dialog.StartModal();

					return dialog.Result;
				}
			}
			else
				return false;
		}

		protected TwoButtonDialog(string promptText, string trueButtonText, string falseButtonText, bool disableTooltip)
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				float deltaHeight = 0.0f;

				Text promptText2 = mModalDialogWindow.GetChildByID((uint)ControlID.kPromptTextID, false) as Text;
				if (promptText2 != null)
				{
					// The window grows by what the prompt gains over its layout height and never
					// shrinks.
					float baseTextHeight = promptText2.Area.Height;
					promptText2.Caption = promptText;
					promptText2.AutoSize(true);
					// If the layout height is 30 and the prompt sizes to 54, the window grows by
					// 24; a shorter prompt is stretched back to 30.
					if (promptText2.Area.Height > baseTextHeight)
						deltaHeight = promptText2.Area.Height - baseTextHeight;
					else
						promptText2.Area = new Rect(promptText2.Area.TopLeft, new Vector2(promptText2.Area.BottomRight.x, promptText2.Area.TopLeft.y + baseTextHeight));
				}

				Button firstButton = mModalDialogWindow.GetChildByID((uint)ControlID.kFirstButtonID, false) as Button;
				if (firstButton != null)
				{
					firstButton.Caption = trueButtonText;
					// Turning tooltips off sets an empty string.
					firstButton.TooltipText = disableTooltip ? "" : trueButtonText;
					firstButton.Click += OnButtonClick;
				}

				Button secondButton = mModalDialogWindow.GetChildByID((uint)ControlID.kSecondButtonID, false) as Button;
				if (secondButton != null)
				{
					secondButton.Caption = falseButtonText;
					secondButton.TooltipText = disableTooltip ? "" : falseButtonText;
					secondButton.Click += OnButtonClick;
				}

				Rect area = mModalDialogWindow.Area;
				area.Height += deltaHeight;
				mModalDialogWindow.Area = area;
				// Centred after the height change, so the grown window stays centred.
				mModalDialogWindow.CenterInParent();

				OkayID = (uint)ControlID.kFirstButtonID;
				CancelID = (uint)ControlID.kSecondButtonID;
				SelectedID = (uint)ControlID.kFirstButtonID;
			}
		}

		public bool Result
		{
			get
			{
				return mResult;
			}
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Clicks from any other ID are ignored and left unhandled.
			if (eventArgs.ButtonID == (uint)ControlID.kFirstButtonID)
			{
				mResult = true;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kFirstButtonID);
			}
			else if (eventArgs.ButtonID == (uint)ControlID.kSecondButtonID)
			{
				mResult = false;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kSecondButtonID);
			}
		}

		public override void OnTriggerOk()
		{
			// Set before the base class ends the dialog, so Show reads true.
			mResult = true;
			base.OnTriggerOk();
		}

		public override void OnTriggerCancel()
		{
			mResult = false;
			base.OnTriggerCancel();
		}

		public override void OnTriggerForward()
		{
			// Two stops: first goes to second, and anything else goes to first.
			if (SelectedID == (uint)ControlID.kFirstButtonID)
				SelectedID = (uint)ControlID.kSecondButtonID;
			else
				SelectedID = (uint)ControlID.kFirstButtonID;
		}

		public override void OnTriggerBackward()
		{
			OnTriggerForward();
		}
	}
}
