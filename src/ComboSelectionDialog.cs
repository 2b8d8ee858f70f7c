/*
 * Fills a combo box from a dictionary in its enumeration order, each key as a label and each value
 * as its tag. Show builds the dialog, runs it modally and reads Result, which OnEnd sets from the
 * selected tag only when OK ends the dialog. With no items the OK button is disabled.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Modal dialog that offers the keys of a dictionary in a combo box. Show returns the value of
	// the entry chosen with OK, and null after cancel, with no entries, or when modal dialogs are
	// off.
	public class ComboSelectionDialog : ModalDialog
	{
		private const string kLayoutName = "ComboSelectionDialog";
		private const int kWinExportID = 0x10000;

		private enum ControlID : uint
		{
			kTitleTextID = 0x01,
			kComboBoxID = 0x02,
			kOKButtonID = 0x03,
			kCancelButtonID = 0x04,
		}

		private ComboBox mComboBox;
		/// <summary>
		/// Stays null unless OnEnd runs for OK with a non-empty list.
		/// </summary>
		private object mResult;

		// The entry whose value reads as defaultValue is selected first; otherwise the first one.
		public static object Show(string titleText, Dictionary<string, object> items, string defaultValue)
		{
			// No dialog is built at all when modal dialogs are off.
			if (ModalDialog.EnableModalDialogs)
			{
				using (ComboSelectionDialog dialog = new ComboSelectionDialog(titleText, items, defaultValue))
				{
					dialog.StartModal();
					return dialog.Result;
				}
			}
			return null;
		}

		protected ComboSelectionDialog(string titleText, Dictionary<string, object> items, string defaultValue)
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				Text title = mModalDialogWindow.GetChildByID((uint)ControlID.kTitleTextID, true) as Text;
				if (title != null)
				{
					title.Caption = titleText;
				}

				mComboBox = mModalDialogWindow.GetChildByID((uint)ControlID.kComboBoxID, true) as ComboBox;
				if (mComboBox != null && items != null)
				{
					int selection = 0;
					int index = 0;
					foreach (KeyValuePair<string, object> item in items)
					{
						mComboBox.ValueList.Add(item.Key, item.Value);
						// A null value never matches, and when several match the last one wins:
						// for values "a", "b", "a" with default "a", index 2 is selected.
						if (item.Value != null && item.Value.ToString() == defaultValue)
						{
							selection = index;
						}
						index++;
					}
					// With no items the combo box selection is left untouched.
					if (items.Count > 0)
					{
						mComboBox.CurrentSelection = (uint)selection;
					}
				}

				Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, true) as Button;
				if (okButton != null)
				{
					okButton.Enabled = (items != null && items.Count > 0);
					okButton.Click += OnButtonClick;
				}

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, true) as Button;
				if (cancelButton != null)
				{
					cancelButton.Click += OnButtonClick;
				}

				mModalDialogWindow.CenterInParent();

				// OK starts as the selected button.
				OkayID = (uint)ControlID.kOKButtonID;
				CancelID = (uint)ControlID.kCancelButtonID;
				SelectedID = (uint)ControlID.kOKButtonID;
			}
		}

		public object Result
		{
			get
			{
				return mResult;
			}
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(sender.ID);
		}

		public override void OnTriggerForward()
		{
			// With just two buttons, stepping either way swaps between OK and cancel.
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kCancelButtonID;
			else
				SelectedID = (uint)ControlID.kOKButtonID;
		}

		public override void OnTriggerBackward()
		{
			OnTriggerForward();
		}

		protected override bool OnEnd(uint endID)
		{
			mResult = null;
			if (endID == (uint)ControlID.kOKButtonID && mComboBox != null && mComboBox.ValueList.Count > 0)
			{
				// Entries were added in dictionary order, so the tag at the selected index is the
				// dictionary value at that position.
				mResult = mComboBox.EntryTags[(int)mComboBox.CurrentSelection];
			}
			return true;
		}
	}
}
