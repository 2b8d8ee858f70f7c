/*
 * Shows a modal OK/cancel prompt and reports whether it was accepted. The shorter Show overloads
 * fill in defaults and pass them to the five-argument Show. That overload builds the dialog, runs
 * StartModal, and reads Result before the using block disposes it. The constructor sets the prompt
 * and grows the window by however much the text grew. It then places the window and wires both
 * buttons to OnButtonClick. Click and trigger handlers write mResult before ending the dialog, so
 * Result is only meaningful once StartModal has returned.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class AcceptCancelDialog : ModalDialog
	{
		private const string kLayoutName = "AcceptCancelDialog";
		private const int kWinExportID = 0x10000;

		#region ControlIDs

		private enum ControlID : uint
		{
			kPromptTextID = 0x01,
			kOKButtonID = 0x02,
			kCancelButtonID = 0x03,
		}

		#endregion

		/// <summary>
		/// Starts false, so any close that does not go through the OK click or OnTriggerOk yields
		/// false.
		/// </summary>
		private bool mResult;

		#region Show dialog

		public static bool Show(string promptText)
		{
			// A zero position is not negative on both axes, so it is clamped and placed by the
			// formula in the constructor; with zero deltas that formula puts the window at the
			// parent's center.
			return AcceptCancelDialog.Show(promptText, true, true, new Vector2(0.0f, 0.0f), false);
		}

		public static bool Show(string promptText, bool forceShowDialog)
		{
			return AcceptCancelDialog.Show(promptText, true, true, new Vector2(0.0f, 0.0f), forceShowDialog);
		}

		public static bool Show(string promptText, Vector2 position)
		{
			return AcceptCancelDialog.Show(promptText, true, true, position, false);
		}

		/// <summary>
		/// Unless modal dialogs are enabled or forceShowDialog is set, no window is created and the
		/// answer is false.
		/// </summary>
		public static bool Show(string promptText, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position, bool forceShowDialog)
		{
			if (ModalDialog.EnableModalDialogs || forceShowDialog)
			{
				using (AcceptCancelDialog dialog = new AcceptCancelDialog(promptText, trueButtonEnabled, falseButtonEnabled, position))
				{
					dialog.StartModal();

					return dialog.Result;
				}
			}
			else
				return false;
		}

		#endregion

		protected AcceptCancelDialog(string promptText, bool trueButtonEnabled, bool falseButtonEnabled, Vector2 position)
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				float deltaHeight = 0.0f;

				Text promptText2 = mModalDialogWindow.GetChildByID((uint)ControlID.kPromptTextID, false) as Text;
				if (promptText2 != null)
				{
					// Keeps the designed text height so the growth from AutoSize can be measured
					// and added to the window height below.
					float baseTextHeight = promptText2.Area.Height;
					promptText2.Caption = promptText;
					promptText2.AutoSize(true);
					// A taller caption adds its extra height to deltaHeight; a shorter one gets
					// its text area restored to the designed height, so the window never shrinks.
					if (promptText2.Area.Height > baseTextHeight)
						deltaHeight = promptText2.Area.Height - baseTextHeight;
					else // reset text window since we're not bigger
						promptText2.Area = new Rect(promptText2.Area.TopLeft, new Vector2(promptText2.Area.BottomRight.x, promptText2.Area.TopLeft.y + baseTextHeight));
				}

				Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
				if (okButton != null)
					okButton.Enabled = trueButtonEnabled;

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
				if (cancelButton != null)
				{
					cancelButton.Enabled = falseButtonEnabled;
				}

				Rect modalWindowInitialArea = mModalDialogWindow.Area;
				// adjust window height based on expanded text
				modalWindowInitialArea.Height += deltaHeight;
				// CenterInParent is used only when both coordinates are negative; a single
				// negative coordinate is clamped and goes through the formula below.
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


					float positionDeltaY = (halfParentHeight * position.y) * (parentHeight - windowHeight) / parentHeight;
					// Maps the clamped [-1, 1] position so that -1 and +1 put the window flush
					// against the parent's edges. With parentWidth 1000, windowWidth 200 and x =
					// 1: deltaX = 500 * 1 * 800 / 1000 = 400, and x = 500 + 400 - 100 = 800, so
					// the right edge lands at 1000; x = -1 gives 0.
					float positionDeltaX = (halfParentWidth * position.x) * (parentWidth - windowWidth) / parentWidth;

					float x = (float)Math.Round((double)(halfParentWidth + positionDeltaX - (windowWidth * 0.5f)));
					float y = (float)Math.Round((double)(halfParentHeight + positionDeltaY - (windowHeight * 0.5f)));

					modalWindowInitialArea.Set(x, y, x + windowWidth, y + windowHeight);
					mModalDialogWindow.Area = modalWindowInitialArea;
				}

				// Both buttons share OnButtonClick, which tells them apart by ButtonID.
				okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
				if (okButton != null)
				{
					okButton.Click += OnButtonClick;
				}

				cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
				if (cancelButton != null)
				{
					cancelButton.Click += OnButtonClick;
				}

				// Hands the base dialog the control IDs for its OK and cancel actions; OK starts
				// as the selected control.
				OkayID = (uint)ControlID.kOKButtonID;
				CancelID = (uint)ControlID.kCancelButtonID;

				SelectedID = (uint)ControlID.kOKButtonID;
			}
		}

		public bool Result
		{
			get
			{
				return mResult;
			}
		}

		#region Clicked Events

		/// <summary>
		/// Any ButtonID other than OK is treated as cancel and ends the dialog with the cancel ID.
		/// </summary>
		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (eventArgs.ButtonID == (uint)ControlID.kOKButtonID)
			{
				mResult = true;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kOKButtonID);
			}
			else
			{
				mResult = false;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kCancelButtonID);
			}
		}

		#endregion

		#region Trigger Methods

		/// <summary>
		/// Sets the result before the base handler runs, so it is in place by the time StartModal
		/// returns.
		/// </summary>
		public override void OnTriggerOk()
		{
			mResult = true;
			base.OnTriggerOk();
		}

		public override void OnTriggerCancel()
		{
			mResult = false;
			base.OnTriggerCancel();
		}

		/// <summary>
		/// With only two buttons, forward and backward both toggle the selection between OK and
		/// cancel.
		/// </summary>
		public override void OnTriggerForward()
		{
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kCancelButtonID;
			else
				SelectedID = (uint)ControlID.kOKButtonID;
		}

		public override void OnTriggerBackward()
		{
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kCancelButtonID;
			else
				SelectedID = (uint)ControlID.kOKButtonID;
		}

		#endregion
	} // end class
} // end namespace
