/*
 * Show builds the dialog at position (-1, -1), which centres it, blocks in StartModal and returns
 * Result. The constructor sets captions and default texts and wires the buttons. OK is enabled by
 * IsEntryAcceptable, first on the default text and then on each TextValidate of the first entry. A
 * one-shot Tick handler puts focus in the first entry. Every ending path calls EndDialog with an
 * ID, and OnEnd builds the two-string result only for the OK ID.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Modal dialog with a title and two text entries (a name and a description). Show returns
	// both texts in entry order after OK, and null after cancel or when modal dialogs are off.
	public class TwoStringInputDialog : ModalDialog
	{
		private const string kLayoutName = "TwoStringInputDialog";
		private const int kWinExportID = 4096;

		// 1 to 4 match the single-entry dialog; subclasses look up 1, 6 and 7 by number.
		private enum ControlID : uint
		{
			kPromptTextID = 1,
			kInputTextEditID = 2,
			kOKButtonID = 3,
			kCancelButtonID = 4,
			kInputTextEdit2ID = 5,
			kPromptText2ID = 6,
			kTitleTextID = 7,
		}

		/// <summary>
		/// Protected so subclasses can reach both entries.
		/// </summary>
		protected TextEdit mEntryTextEdit;
		protected TextEdit mSecondEntryTextEdit;
		private Button mOkButton;
		private Button mCancelButton;
		private bool mVerifyFilename;
		/// <summary>
		/// Null until OnEnd sees the OK ID.
		/// </summary>
		private List<string> mResult;

		public static List<string> Show(string titleText, string promptText, string secondPromptText, string defaultEntryText, string defaultSecondEntryText, string okText, string cancelText, bool verifyFilename)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				using (TwoStringInputDialog dialog = new TwoStringInputDialog(kLayoutName, kWinExportID, titleText, promptText, secondPromptText, defaultEntryText, defaultSecondEntryText, okText, cancelText, new Vector2(-1f, -1f), verifyFilename))
				{
					dialog.StartModal();
					return dialog.Result;
				}
			}
			return null;
		}

		// Empty OK and cancel texts keep the layout's captions. With verifyFilename the first
		// entry must also be a valid file name before OK is enabled. A position with both
		// coordinates negative centres the dialog; otherwise it is the top-left corner.
		protected TwoStringInputDialog(string layoutName, int exportID, string titleText, string promptText, string secondPromptText, string defaultEntryText, string defaultSecondEntryText, string okText, string cancelText, Vector2 position, bool verifyFilename)
			: base(layoutName, exportID, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				// Must be set before the OK button's first acceptability check below, which reads
				// it.
				mVerifyFilename = verifyFilename;

				SetCaption(ControlID.kTitleTextID, titleText);
				SetCaption(ControlID.kPromptTextID, promptText);
				SetCaption(ControlID.kPromptText2ID, secondPromptText);

				mEntryTextEdit = mModalDialogWindow.GetChildByID((uint)ControlID.kInputTextEditID, true) as TextEdit;
				if (mEntryTextEdit != null)
				{
					mEntryTextEdit.Caption = defaultEntryText;
					// Only the first entry is validated; the second never affects OK.
					mEntryTextEdit.TextValidate += OnEntryTextValidate;
				}

				mSecondEntryTextEdit = mModalDialogWindow.GetChildByID((uint)ControlID.kInputTextEdit2ID, true) as TextEdit;
				if (mSecondEntryTextEdit != null)
				{
					mSecondEntryTextEdit.Caption = defaultSecondEntryText;
				}

				mOkButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, true) as Button;
				if (mOkButton != null)
				{
					if (!string.IsNullOrEmpty(okText))
					{
						mOkButton.Caption = okText;
					}
					// A default of null, "" or "   " starts OK disabled.
					mOkButton.Enabled = IsEntryAcceptable(defaultEntryText);
					mOkButton.Click += OnButtonClick;
				}

				mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, true) as Button;
				if (mCancelButton != null)
				{
					if (!string.IsNullOrEmpty(cancelText))
					{
						mCancelButton.Caption = cancelText;
					}
					mCancelButton.Click += OnButtonClick;
				}

				// The window's own close button ends the dialog as cancel.
				mModalDialogWindow.CloseButtonPressed += OnCloseButtonClick;

				if (position.x < 0f && position.y < 0f)
				{
					mModalDialogWindow.CenterInParent();
				}
				else
				{
					Rect area = mModalDialogWindow.Area;
					float width = area.Width;
					float height = area.Height;
					area.Set(position.x, position.y, position.x + width, position.y + height);
					mModalDialogWindow.Area = area;
				}

				mModalDialogWindow.Tick += OnTick;

				OkayID = (uint)ControlID.kOKButtonID;
				CancelID = (uint)ControlID.kCancelButtonID;
				// Focus starts in the first entry, not on a button.
				SelectedID = (uint)ControlID.kInputTextEditID;
			}
		}

		public List<string> Result
		{
			get
			{
				return mResult;
			}
		}

		private void SetCaption(ControlID id, string caption)
		{
			Text text = mModalDialogWindow.GetChildByID((uint)id, true) as Text;
			if (text != null)
			{
				text.Caption = caption;
			}
		}

		private bool IsEntryAcceptable(string text)
		{
			// null, "" and all-blank texts are rejected; "Save 1" passes when not verifying, and
			// with verifyFilename it must also pass GameUtils.IsValidFilename.
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
			{
				return false;
			}
			return !mVerifyFilename || GameUtils.IsValidFilename(text);
		}

		// Every change is accepted; only the OK button follows the first entry.
		private void OnEntryTextValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			if (mOkButton != null)
			{
				// Tests the text carried by the event rather than reading the entry's Caption.
				mOkButton.Enabled = IsEntryAcceptable(eventArgs.TextChange);
			}
		}

		// Runs once, when the window can take focus: the caret goes to the end of the first entry.
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (mEntryTextEdit != null)
			{
				mEntryTextEdit.AnchorIndex = 0U;
				mEntryTextEdit.CursorIndex = (uint)mEntryTextEdit.Caption.Length;
				UIManager.SetFocus(InputContext.kICKeyboard, mEntryTextEdit);
				mEntryTextEdit.HideCaret = false;
			}
			mModalDialogWindow.Tick -= OnTick;
		}

		private void OnCloseButtonClick(WindowBase sender, UIDialogFinishedEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog((uint)ControlID.kCancelButtonID);
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			// Only OK and cancel subscribe, so sender.ID is 3 or 4, and OnEnd tells them apart.
			EndDialog(sender.ID);
		}

		public override void OnTriggerOk()
		{
			// Ignored while OK is disabled; with no OK button it passes through.
			if (mOkButton == null || mOkButton.Enabled)
			{
				base.OnTriggerOk();
			}
		}

		// OK pressed while an entry is selected confirms, as long as the OK button is enabled.
		public override void OnTriggerControl(uint controlID)
		{
			if (controlID == (uint)ControlID.kInputTextEditID || controlID == (uint)ControlID.kInputTextEdit2ID)
			{
				// Confirming from either entry ends with the OK ID, so OnEnd builds the result;
				// while OK is disabled nothing happens.
				if (mOkButton != null && mOkButton.Enabled)
				{
					EndDialog((uint)ControlID.kOKButtonID);
				}
			}
			else
			{
				base.OnTriggerControl(controlID);
			}
		}

		public override void OnTriggerForward()
		{
			// Cycles first entry, second entry, OK, cancel; cancel and any unknown ID wrap to the
			// first entry.
			switch ((ControlID)SelectedID)
			{
			case ControlID.kInputTextEditID:
				SelectedID = (uint)ControlID.kInputTextEdit2ID;
				break;
			case ControlID.kInputTextEdit2ID:
				SelectedID = (uint)ControlID.kOKButtonID;
				break;
			case ControlID.kOKButtonID:
				SelectedID = (uint)ControlID.kCancelButtonID;
				break;
			default:
				SelectedID = (uint)ControlID.kInputTextEditID;
				break;
			}
		}

		public override void OnTriggerBackward()
		{
			// Reverse cycle; the first entry and any unknown ID wrap to cancel.
			switch ((ControlID)SelectedID)
			{
			case ControlID.kInputTextEdit2ID:
				SelectedID = (uint)ControlID.kInputTextEditID;
				break;
			case ControlID.kOKButtonID:
				SelectedID = (uint)ControlID.kInputTextEdit2ID;
				break;
			case ControlID.kCancelButtonID:
				SelectedID = (uint)ControlID.kOKButtonID;
				break;
			default:
				SelectedID = (uint)ControlID.kCancelButtonID;
				break;
			}
		}

		protected override bool OnEnd(uint endID)
		{
			if (endID == (uint)ControlID.kOKButtonID)
			{
				mResult = new List<string>();
				// A missing entry gives an empty string, so the list always holds two items in
				// entry order.
				mResult.Add((mEntryTextEdit != null) ? mEntryTextEdit.Caption : string.Empty);
				mResult.Add((mSecondEntryTextEdit != null) ? mSecondEntryTextEdit.Caption : string.Empty);
			}
			return true;
		}
	}
}
