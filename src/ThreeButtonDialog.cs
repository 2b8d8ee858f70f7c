/*
 * Show builds the dialog, blocks in StartModal and returns Result. mResult starts as ThirdButton,
 * so any end that sets nothing reports the third button. The constructor fits the prompt, wires
 * all three buttons to one click handler through SetUpButton, grows the window by the prompt's
 * extra height and then centres it. Each ending path sets mResult before it calls EndDialog or the
 * base trigger. This lets Show read the pressed button after StartModal returns.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Modal prompt with three captioned buttons. Show returns the button pressed; cancel, a
	// close without a button, and modal dialogs being off all count as the third button.
	public class ThreeButtonDialog : ModalDialog
	{
		private const string kLayoutName = "ThreeButtonDialog";
		private const int kWinExportID = 0x10000;

		public enum ButtonPressed
		{
			FirstButton,
			SecondButton,
			ThirdButton
		}

		private enum ControlID : uint
		{
			kPromptTextID = 0x01,
			kFirstButtonID = 0x02,
			kSecondButtonID = 0x03,
			kThirdButtonID = 0x04,
		}

		/// <summary>
		/// The default that a close without a button leaves in place.
		/// </summary>
		private ButtonPressed mResult = ButtonPressed.ThirdButton;

		public static ButtonPressed Show(string promptText, string firstButtonText, string secondButtonText, string thirdButtonText)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				using (ThreeButtonDialog dialog = new ThreeButtonDialog(promptText, firstButtonText, secondButtonText, thirdButtonText))
				{
					dialog.StartModal();

					return dialog.Result;
				}
			}
			else
				return ButtonPressed.ThirdButton;
		}

		protected ThreeButtonDialog(string promptText, string firstButtonText, string secondButtonText, string thirdButtonText)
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
					// If the layout height is 40 and the prompt sizes to 70, deltaHeight is 30; if
					// it sizes to 25, it is stretched back to 40 and deltaHeight stays 0.
					if (promptText2.Area.Height > baseTextHeight)
						deltaHeight = promptText2.Area.Height - baseTextHeight;
					else
						promptText2.Area = new Rect(promptText2.Area.TopLeft, new Vector2(promptText2.Area.BottomRight.x, promptText2.Area.TopLeft.y + baseTextHeight));
				}

				SetUpButton(ControlID.kFirstButtonID, firstButtonText);
				SetUpButton(ControlID.kSecondButtonID, secondButtonText);
				SetUpButton(ControlID.kThirdButtonID, thirdButtonText);

				// The window is grown before CenterInParent, so centring uses the final size.
				Rect area = mModalDialogWindow.Area;
				area.Height += deltaHeight;
				mModalDialogWindow.Area = area;
				mModalDialogWindow.CenterInParent();

				OkayID = (uint)ControlID.kFirstButtonID;
				CancelID = (uint)ControlID.kThirdButtonID;
				SelectedID = (uint)ControlID.kFirstButtonID;
			}
		}

		private void SetUpButton(ControlID id, string caption)
		{
			// A missing button is skipped without error; the caption doubles as the tooltip.
			Button button = mModalDialogWindow.GetChildByID((uint)id, false) as Button;
			if (button != null)
			{
				button.Caption = caption;
				button.TooltipText = caption;
				button.Click += OnButtonClick;
			}
		}

		public ButtonPressed Result
		{
			get
			{
				return mResult;
			}
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Any ID outside 2 to 4 returns without marking the click handled or ending the
			// dialog.
			switch ((ControlID)eventArgs.ButtonID)
			{
			case ControlID.kFirstButtonID:
				mResult = ButtonPressed.FirstButton;
				break;
			case ControlID.kSecondButtonID:
				mResult = ButtonPressed.SecondButton;
				break;
			case ControlID.kThirdButtonID:
				mResult = ButtonPressed.ThirdButton;
				break;
			default:
				return;
			}
			eventArgs.Handled = true;
			EndDialog(eventArgs.ButtonID);
		}

		public override void OnTriggerOk()
		{
			// The OK trigger always reports the first button, the one set as OkayID.
			mResult = ButtonPressed.FirstButton;
			base.OnTriggerOk();
		}

		public override void OnTriggerCancel()
		{
			mResult = ButtonPressed.ThirdButton;
			base.OnTriggerCancel();
		}

		// OK on the selected second button presses it; the third is the cancel button, which
		// the base class ends with.
		public override void OnTriggerControl(uint controlID)
		{
			if (controlID == (uint)ControlID.kSecondButtonID)
			{
				// Set before EndDialog, since the second button is neither OkayID nor CancelID.
				mResult = ButtonPressed.SecondButton;
				EndDialog(controlID);
			}
			else
			{
				base.OnTriggerControl(controlID);
			}
		}

		public override void OnTriggerForward()
		{
			// Cycles first, second, third; an unknown SelectedID goes to the first.
			if (SelectedID == (uint)ControlID.kFirstButtonID)
				SelectedID = (uint)ControlID.kSecondButtonID;
			else if (SelectedID == (uint)ControlID.kSecondButtonID)
				SelectedID = (uint)ControlID.kThirdButtonID;
			else
				SelectedID = (uint)ControlID.kFirstButtonID;
		}

		public override void OnTriggerBackward()
		{
			// Cycles the other way, first, third, second; an unknown SelectedID goes to the first.
			if (SelectedID == (uint)ControlID.kFirstButtonID)
				SelectedID = (uint)ControlID.kThirdButtonID;
			else if (SelectedID == (uint)ControlID.kThirdButtonID)
				SelectedID = (uint)ControlID.kSecondButtonID;
			else
				SelectedID = (uint)ControlID.kFirstButtonID;
		}
	}
}
