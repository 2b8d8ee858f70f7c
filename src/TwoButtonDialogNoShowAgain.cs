/*
 * Shows a modal prompt with two captioned buttons and a do-not-show-again toggle, and returns a
 * bit field rather than a bool. kButtonBit is set when the first (OK) button or the OK trigger
 * closes the dialog. kDoNotShowBit follows the toggle's Selected state at its last click. The
 * constructor sets the prompt, the captions and the tooltips, resizes and places the window as
 * AcceptCancelDialog does, and wires the handlers. Those handlers and the trigger overrides build
 * up mResult, which Show returns after StartModal. When modal dialogs are disabled, Show returns 0
 * without creating a window.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TwoButtonDialogNoShowAgain : ModalDialog
	{
		private const string kLayoutName = "TwoButtonDialogNoShowAgain";
		private const int kWinExportID = 0xc9c3da0;

		#region BitSettings

		/// <summary>
		/// Results combine these bits: OK with the toggle selected gives 0x03, cancel with it
		/// unselected gives 0x00, and cancel with it selected gives 0x02.
		/// </summary>
		public enum BitSetting : uint
		{
			kButtonBit = 0x01, // button 1 set (TRUE) or button 2 set (FALSE)
			kDoNotShowBit = 0x02 // do not show dialog (TRUE) or show dialog (FALSE)
		}

		#endregion

		#region ControlIDs

		private enum ControlID : uint
		{
			kPromptTextID = 0x01,
			kOKButtonID = 0x02,
			kCancelButtonID = 0x03,
			kDoNoShowAgainID = 0x04
		}

		#endregion

		private uint mResult;

		#region Show dialog w/o checkbox

		/// <summary>
		/// The names buttonTrue and buttonFalse are caption texts, not results; the first maps to
		/// kButtonBit set.
		/// </summary>
		public static uint Show(string promptText, string buttonTrue, string buttonFalse)
		{
			return TwoButtonDialogNoShowAgain.Show(promptText, buttonTrue, buttonFalse, true, true, new Vector2(0.0f, 0.0f), false);
		}

		public static uint Show(string promptText, string buttonTrue, string buttonFalse, bool disableTooltip)
		{
			return TwoButtonDialogNoShowAgain.Show(promptText, buttonTrue, buttonFalse, true, true, new Vector2(0.0f, 0.0f), disableTooltip);
		}

		public static uint Show(string promptText, string buttonTrue, string buttonFalse, Vector2 position)
		{
			return TwoButtonDialogNoShowAgain.Show(promptText, buttonTrue, buttonFalse, true, true, position, false);
		}

		public static uint Show(string promptText, string buttonTrue, string buttonFalse, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position, bool disableTooltip)
		{
			// There is no force option here, and the fallback 0 reads as second button chosen with
			// the dialog still to be shown.
			if (ModalDialog.EnableModalDialogs)
			{
				using (TwoButtonDialogNoShowAgain dialog = new TwoButtonDialogNoShowAgain(promptText, buttonTrue, buttonFalse, trueButtonEnabled, falseButtonEnabled, position, disableTooltip))
				{
					dialog.StartModal();

					return dialog.Result;
				}
			}
			else
				return 0;
		}

		#endregion

		// method to detect whether button is selected or not
		public bool FirstButtonSelected(uint buttonResult)
		{
			// Tests only the argument, not this dialog's state: 0x03 and 0x01 give true, 0x02 and
			// 0 give false.
			return ((buttonResult & (uint)TwoButtonDialogNoShowAgain.BitSetting.kButtonBit) == (uint)TwoButtonDialogNoShowAgain.BitSetting.kButtonBit);
		}

		protected TwoButtonDialogNoShowAgain(string promptText, string trueButtonText, string falseButtonText, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position, bool disableTooltip)
			: this(promptText, trueButtonText, falseButtonText, trueButtonEnabled, falseButtonEnabled, position, disableTooltip, kLayoutName)
		{
		}

		/// <summary>
		/// The layoutName overload lets another layout reuse this setup; its controls are looked up
		/// by the same IDs, and any that are missing are skipped.
		/// </summary>
		protected TwoButtonDialogNoShowAgain(string promptText, string trueButtonText, string falseButtonText, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position, bool disableTooltip, string layoutName)
			: base(layoutName, kWinExportID, true, PauseMode.PauseSimulator, null, "ui_window_drop", "ui_hardwindow_close")
		{
			if (mModalDialogWindow != null)
			{
				ILocalizationModel localizationModel = UI.Responder.Instance.LocalizationModel;
				float deltaHeight = 0.0f;

				Text promptText2 = mModalDialogWindow.GetChildByID((uint)ControlID.kPromptTextID, false) as Text;
				if (promptText2 != null)
				{
					// Same growth logic as the prompt text in AcceptCancelDialog: only growth is
					// added to the window, and a shorter caption keeps its designed height.
					float baseTextHeight = promptText2.Area.Height;
					promptText2.Caption = promptText;
					promptText2.AutoSize(true);
					if (promptText2.Area.Height > baseTextHeight)
						deltaHeight = promptText2.Area.Height - baseTextHeight;
					else // reset text window since we're not bigger
						promptText2.Area = new Rect(promptText2.Area.TopLeft, new Vector2(promptText2.Area.BottomRight.x, promptText2.Area.TopLeft.y + baseTextHeight));
				}

				Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
				if (okButton != null)
				{
					okButton.Caption = trueButtonText;
					// Each button's tooltip defaults to its caption; this may be cleared below
					// when disableTooltip is set.
					okButton.TooltipText = trueButtonText;
					okButton.Enabled = trueButtonEnabled;
				}

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
				if (cancelButton != null)
				{
					cancelButton.Caption = falseButtonText;
					cancelButton.TooltipText = falseButtonText;
					cancelButton.Enabled = falseButtonEnabled;
				}

				// get no show button
				Button noShowAgainButton = mModalDialogWindow.GetChildByID((uint)ControlID.kDoNoShowAgainID, false) as Button;
				if (noShowAgainButton != null)
				{
					noShowAgainButton.Caption = localizationModel.LocalizeString("Ui/Caption/Global:DoNotShowDialogAgain");
					noShowAgainButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/Global:DoNotShowAgainTooltip");
					noShowAgainButton.Enabled = true; // always enabled (no matter what buttonts explicitly enabled/disabled above
				}

				Rect modalWindowInitialArea = mModalDialogWindow.Area;
				// adjust window height based on expanded text
				modalWindowInitialArea.Height += deltaHeight;
				// Height growth is applied before placement, so the position formula works with
				// the final window size.
				mModalDialogWindow.Area = modalWindowInitialArea;

				// set window position
				if (position.x < 0.0f && position.y < 0.0f)
					mModalDialogWindow.CenterInParent();
				else
				{
					// clamp position to [-1, 1] space
					position.x = Math.Max(Math.Min(1.0f, position.x), -1.0f);
					position.y = Math.Max(Math.Min(1.0f, position.y), -1.0f);

					// calculate desired positions in windows, in a [-1, 1] position-space
					float windowWidth = modalWindowInitialArea.BottomRight.x - modalWindowInitialArea.TopLeft.x;
					float windowHeight = modalWindowInitialArea.BottomRight.y - modalWindowInitialArea.TopLeft.y;

					Rect parentArea = mModalDialogWindow.Parent.Area;
					float parentWidth = parentArea.BottomRight.x - parentArea.TopLeft.x;
					float parentHeight = parentArea.BottomRight.y - parentArea.TopLeft.y;

					float halfParentHeight = parentHeight * 0.5f;
					float halfParentWidth = parentWidth * 0.5f;

					// Same [-1, 1] mapping as AcceptCancelDialog: -1 and +1 put the window flush
					// against the parent's edges.
					float positionDeltaY = (halfParentHeight * position.y) * (parentHeight - windowHeight) / parentHeight;
					float positionDeltaX = (halfParentWidth * position.x) * (parentWidth - windowWidth) / parentWidth;

					float x = (float)Math.Round((double)(halfParentWidth + positionDeltaX - (windowWidth * 0.5f)));
					float y = (float)Math.Round((double)(halfParentHeight + positionDeltaY - (windowHeight * 0.5f)));

					modalWindowInitialArea.Set(x, y, x + windowWidth, y + windowHeight);
					mModalDialogWindow.Area = modalWindowInitialArea;
				}

				okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
				if (okButton != null)
				{
					okButton.Click += OnButtonClick;
					// Clearing here runs after the tooltips were set above, so disableTooltip
					// overrides them on all three buttons.
					if (disableTooltip) okButton.TooltipText = "";
				}

				cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
				if (cancelButton != null)
				{
					cancelButton.Click += OnButtonClick;
					if (disableTooltip) cancelButton.TooltipText = "";
				}

				noShowAgainButton = mModalDialogWindow.GetChildByID((uint)ControlID.kDoNoShowAgainID, false) as Button;
				if (noShowAgainButton != null)
				{
					// The no-show button does not end the dialog; it only updates kDoNotShowBit.
					noShowAgainButton.Click += OnNoShowClick;
					if (disableTooltip) noShowAgainButton.TooltipText = "";
				}

				// assign button return values
				OkayID = (uint)ControlID.kOKButtonID;
				// Only OK and cancel are handed to the base dialog; the no-show button is reached
				// through the selection cycle.
				CancelID = (uint)ControlID.kCancelButtonID;

				// start with OK button as selected (keyboard input will cycle through cancel and no-show buttons)
				SelectedID = (uint)ControlID.kOKButtonID;
			}
		}

		public uint Result
		{
			get
			{
				return mResult;
			}
		}

		#region Clicked Events

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Only kButtonBit is changed, so a do-not-show choice made earlier survives in the
			// result.
			uint resultBit = (uint)TwoButtonDialogNoShowAgain.BitSetting.kButtonBit;
			if (eventArgs.ButtonID == (uint)ControlID.kOKButtonID)
			{
				mResult |= resultBit;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kOKButtonID);
			}
			else if (eventArgs.ButtonID == (uint)ControlID.kCancelButtonID)
			{
				// A click with any other ButtonID falls through without ending the dialog.
				mResult &= ~resultBit;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kCancelButtonID);
			}
		}

		private void OnNoShowClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Reads the button's Selected state at each click, so selecting and then deselecting
			// clears the bit again.
			Button noShowButton = sender as Button;
			if (noShowButton != null)
			{
				uint resultBit = (uint)TwoButtonDialogNoShowAgain.BitSetting.kDoNotShowBit;
				if (noShowButton.Selected)
					mResult |= resultBit;
				else
					mResult &= ~resultBit;
			}
		}

		#endregion

		#region Trigger Methods

		public override void OnTriggerOk()
		{
			// 0x1 is kButtonBit, and setting it leaves kDoNotShowBit unchanged.
			mResult |= 0x1;
			base.OnTriggerOk();
		}

		public override void OnTriggerCancel()
		{
			mResult &= 0xfffffffe; // make sure button is not set
			base.OnTriggerCancel();
		}

		/// <summary>
		/// Forward cycles OK, cancel, no-show, then back to OK; any other selection returns to OK.
		/// </summary>
		public override void OnTriggerForward()
		{
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kCancelButtonID;
			else if (SelectedID == (uint)ControlID.kCancelButtonID)
				SelectedID = (uint)ControlID.kDoNoShowAgainID;
			else
				SelectedID = (uint)ControlID.kOKButtonID;
		}

		/// <summary>
		/// Backward runs the same cycle in reverse: OK goes to no-show, cancel to OK, and anything
		/// else to cancel.
		/// </summary>
		public override void OnTriggerBackward()
		{
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kDoNoShowAgainID;
			else if (SelectedID == (uint)ControlID.kCancelButtonID)
				SelectedID = (uint)ControlID.kOKButtonID;
			else
				SelectedID = (uint)ControlID.kCancelButtonID;
		}

		#endregion
	} // end class
} // end namespace
