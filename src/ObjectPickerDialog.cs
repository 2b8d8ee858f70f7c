/*
 * Show builds the dialog, blocks in StartModal and reads Result before the using block disposes
 * it. The constructor fills the layout's children and subscribes to the picker's events before
 * calling Populate. The OK button's Enabled state is kept in step with the picker's selection and
 * is also checked by the OK trigger. Whichever way the dialog ends, OnEnd reads the picker's
 * selection only for the OK ID. OkayID, CancelID and SelectedID tell the base class which children
 * act as OK, cancel and the first focus.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Modal dialog around an ObjectPicker: tabs of rows under column headers, of which up to
	// numSelectableRows may be chosen. Show returns the rows selected when OK is pressed, and null
	// after cancel or when modal dialogs are off.
	public class ObjectPickerDialog : ModalDialog
	{
		private const string kLayoutName = "ObjectPickerDialog";
		private const int kWinExportID = 1;

		/// <summary>
		/// Child IDs looked up with GetChildByID; the unnumbered members count on from 1, so OK is
		/// 2, cancel 3 and the title 4.
		/// </summary>
		private enum ControlIDs : uint
		{
			OBJECT_PICKER = 1,
			OKAY_BUTTON,
			CANCEL_BUTTON,
			TITLE_TEXT
		}

		private ObjectPicker mPicker;
		private Button mOkayButton;
		/// <summary>
		/// Held only until the first population completes, then cleared.
		/// </summary>
		private List<ObjectPicker.RowInfo> mPreSelectedRows;
		/// <summary>
		/// Stays null unless OnEnd is reached with the OK ID.
		/// </summary>
		private List<ObjectPicker.RowInfo> mResult;

		public static List<ObjectPicker.RowInfo> Show(bool modal, ModalDialog.PauseMode pauseType, string title, string buttonTrue, string buttonFalse, List<ObjectPicker.TabInfo> listObjs, List<ObjectPicker.HeaderInfo> headers, int numSelectableRows, Vector2 position, bool viewTypeToggle, List<ObjectPicker.RowInfo> preSelectedRows)
		{
			// With modal dialogs off no window is built, and the caller gets null, the same as
			// after cancel.
			if (ModalDialog.EnableModalDialogs)
			{
				// The return inside using reads Result first, then Dispose runs.
				using (ObjectPickerDialog dialog = new ObjectPickerDialog(modal, pauseType, title, buttonTrue, buttonFalse, listObjs, headers, numSelectableRows, position, viewTypeToggle, preSelectedRows))
				{
					dialog.StartModal();
					return dialog.Result;
				}
			}
			return null;
		}

		// The button texts go to the tooltips, as the buttons show icons. A position with both
		// coordinates negative centres the dialog; otherwise it is the top-left corner.
		protected ObjectPickerDialog(bool modal, ModalDialog.PauseMode pauseType, string title, string buttonTrue, string buttonFalse, List<ObjectPicker.TabInfo> listObjs, List<ObjectPicker.HeaderInfo> headers, int numSelectableRows, Vector2 position, bool viewTypeToggle, List<ObjectPicker.RowInfo> preSelectedRows)
			: base(kLayoutName, kWinExportID, modal, pauseType, null)
		{
			// With no layout window nothing is wired, and none of the handlers below can run.
			if (mModalDialogWindow != null)
			{
				Text titleText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TITLE_TEXT, true) as Text;
				if (titleText != null)
				{
					titleText.Caption = title;
				}

				mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.OKAY_BUTTON, true) as Button;
				if (mOkayButton != null)
				{
					mOkayButton.TooltipText = buttonTrue;
					// A null or empty pre-selection starts OK disabled until the picker reports a
					// selection.
					mOkayButton.Enabled = (preSelectedRows != null && preSelectedRows.Count > 0);
					mOkayButton.Click += OnOkayButtonClick;
				}

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CANCEL_BUTTON, true) as Button;
				if (cancelButton != null)
				{
					cancelButton.TooltipText = buttonFalse;
					cancelButton.Click += OnCancelButtonClick;
				}

				mPicker = mModalDialogWindow.GetChildByID((uint)ControlIDs.OBJECT_PICKER, true) as ObjectPicker;
				if (mPicker != null)
				{
					// Stored and handlers attached before Populate, so OnTablePopulationComplete
					// finds the rows whether population completes during that call or later.
					mPreSelectedRows = preSelectedRows;
					mPicker.ViewTypeToggle = viewTypeToggle;
					mPicker.SelectionChanged += OnPickerSelectionChanged;
					// Both events share one handler, so each must pass the current selection list.
					mPicker.RowSelected += OnPickerSelectionChanged;
					mPicker.TablePopulationComplete += OnTablePopulationComplete;
					mPicker.Populate(listObjs, headers, numSelectableRows);
				}

				// Both must be negative: (-1, -1) centres, but (-1, 50) is used as a corner at x =
				// -1.
				if (position.x < 0f && position.y < 0f)
				{
					mModalDialogWindow.CenterInParent();
				}
				else
				{
					Rect area = mModalDialogWindow.Area;
					float width = area.Width;
					float height = area.Height;
					// Set takes left, top, right and bottom, so the size is kept: (100, 50) with a
					// 400 by 300 window gives (100, 50) to (500, 350).
					area.Set(position.x, position.y, position.x + width, position.y + height);
					mModalDialogWindow.Area = area;
				}

				OkayID = (uint)ControlIDs.OKAY_BUTTON;
				CancelID = (uint)ControlIDs.CANCEL_BUTTON;
				SelectedID = (uint)ControlIDs.OKAY_BUTTON;
			}
		}

		public List<ObjectPicker.RowInfo> Result
		{
			get
			{
				return mResult;
			}
		}

		// The pre-selected rows are selected once, when the table is first filled.
		private void OnTablePopulationComplete()
		{
			if (mPreSelectedRows != null)
			{
				mPicker.Selected = mPreSelectedRows;
				// Cleared so a later repopulation does not reapply the same selection.
				mPreSelectedRows = null;
			}
		}

		// OK is enabled while at least one row is selected.
		private void OnPickerSelectionChanged(List<ObjectPicker.RowInfo> selectedRows)
		{
			if (mOkayButton != null)
			{
				mOkayButton.Enabled = (selectedRows != null && selectedRows.Count > 0);
			}
		}

		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog((uint)ControlIDs.OKAY_BUTTON);
		}

		private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog((uint)ControlIDs.CANCEL_BUTTON);
		}

		public override void OnTriggerOk()
		{
			// An OK trigger is ignored while the button is disabled, so OK cannot end the dialog
			// with nothing selected; with no OK button it passes through.
			if (mOkayButton == null || mOkayButton.Enabled)
			{
				base.OnTriggerOk();
			}
		}

		public override void OnTriggerForward()
		{
			// Two stops: OK goes to cancel, and cancel or any other ID goes to OK.
			if (SelectedID == (uint)ControlIDs.OKAY_BUTTON)
				SelectedID = (uint)ControlIDs.CANCEL_BUTTON;
			else
				SelectedID = (uint)ControlIDs.OKAY_BUTTON;
		}

		public override void OnTriggerBackward()
		{
			// With two stops, backward is the same move as forward.
			OnTriggerForward();
		}

		protected override bool OnEnd(uint endID)
		{
			// Reset first, so cancel and any other non-OK end leave Result null.
			mResult = null;
			if (endID == (uint)ControlIDs.OKAY_BUTTON && mPicker != null)
			{
				mResult = mPicker.Selected;
			}
			return true;
		}
	}
}
