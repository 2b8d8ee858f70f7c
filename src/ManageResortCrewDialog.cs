/*
 * Lets the player set staff counts per quality tier within a total cap. The counts are written
 * back into the caller's list when OK is accepted. Each tier has a label at id 16 + index and a
 * numeric edit field at id 32 + index. The edits are validated as the player types, rebalanced so
 * their sum stays within the cap, and parsed again in OnEnd.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class ManageResortCrewDialog : ModalDialog
	{
		private enum ControlID : uint
		{
			kPromptTextID = 1u,
			kOKButtonID,
			kCancelButtonID,
			kQualityTextStart = 16u,
			kQualityTextEnd = 18u,
			kQualityEntryStart = 32u,
			kQualityEntryEnd = 34u
		}

		private const string kLayoutName = "ManageResortCrewDialog";

		private const int kWinExportID = 65536;

		private bool mAccepted;

		private List<int> mCounts;

		private int mMax;

		private List<TextEdit> mTextEditFields = new List<TextEdit>();

		/// <summary>
		/// Returns false without showing anything when modal dialogs are disabled. Otherwise
		/// returns whether OK was used.
		/// </summary>
		public static bool Show(List<int> qualityCounts, float[] costs, int maxEmployees)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				using ManageResortCrewDialog manageResortCrewDialog = new ManageResortCrewDialog(qualityCounts, costs, maxEmployees);
				manageResortCrewDialog.StartModal();
				return manageResortCrewDialog.mAccepted;
			}
			return false;
		}

		/// <summary>
		/// costs must have an entry for every tier shown. If the window is missing the constructor
		/// stops early, and no fields or buttons are wired.
		/// </summary>
		protected ManageResortCrewDialog(List<int> qualityCounts, float[] costs, int maxEmployees)
			: base("ManageResortCrewDialog", 65536, windowModal: true, ModalDialog.PauseMode.PauseSimulator)
		{
			if (!(mModalDialogWindow != null))
			{
				return;
			}
			mModalDialogWindow.GetChildByID(2u, recurse: false);
			mModalDialogWindow.GetChildByID(3u, recurse: false);
			int index = 0;
			mCounts = qualityCounts;
			mMax = maxEmployees;
			foreach (int qualityCount in qualityCounts)
			{
				// The loop stops at the first missing label. So the number of tiers shown is
				// capped by the layout as well as by qualityCounts.Count.
				Text qualityText = mModalDialogWindow.GetChildByID((uint)(16 + index), recurse: true) as Text;
				if (qualityText == null)
				{
					break;
				}
				// The localization key ends in the tier index, and the cost is truncated to an
				// int, so 12.7 shows as 12.
				qualityText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ManageResortCrewDialog:QualityText" + index, (int)costs[index]);
				TextEdit textEdit = mModalDialogWindow.GetChildByID((uint)(32 + index), recurse: true) as TextEdit;
				textEdit.TextValidate += TextValidateNumeric;
				textEdit.TextChange += OnTextChange;
				textEdit.TextAccept += OnTextAccepted;
				mTextEditFields.Add(textEdit);
				textEdit.Caption = qualityCounts[index].ToString();
				index++;
			}
			mModalDialogWindow.CenterInParent();
			Button button = mModalDialogWindow.GetChildByID(2u, recurse: false) as Button;
			if (button != null)
			{
				button.Click += OnButtonClick;
			}
			Button button2 = mModalDialogWindow.GetChildByID(3u, recurse: false) as Button;
			if (button2 != null)
			{
				button2.Click += OnButtonClick;
			}
			// Button 2 is OK and button 3 is cancel. The focus starts on OK.
			OkayID = 2u;
			CancelID = 3u;
			SelectedID = 2u;
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (eventArgs.ButtonID == 2)
			{
				eventArgs.Handled = true;
				EndDialog(2u);
			}
			else
			{
				eventArgs.Handled = true;
				EndDialog(3u);
			}
		}

		/// <summary>
		/// mCounts is the caller's own list, so accepted values change the caller's data in place.
		/// A field that does not parse leaves that tier's count as it was.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			if (endID == 2)
			{
				mAccepted = true;
				int index = 0;
				foreach (TextEdit mTextEditField in mTextEditFields)
				{
					int result = 0;
					if (int.TryParse(mTextEditField.Caption, out result))
					{
						mCounts[index] = result;
					}
					index++;
				}
			}
			return base.OnEnd(endID);
		}

		/// <summary>
		/// With only two buttons, forward and backward both just toggle the focus between OK and
		/// cancel.
		/// </summary>
		public override void OnTriggerForward()
		{
			if (SelectedID == 2)
			{
				SelectedID = 3u;
			}
			else
			{
				SelectedID = 2u;
			}
		}

		public override void OnTriggerBackward()
		{
			if (SelectedID == 2)
			{
				SelectedID = 3u;
			}
			else
			{
				SelectedID = 2u;
			}
		}

		/// <summary>
		/// Rejects non-empty text that is not an integer or that exceeds mMax. Empty text passes,
		/// because result stays 0.
		/// </summary>
		private void TextValidateNumeric(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			int result = 0;
			if (eventArgs.TextChange.Length != 0 && !int.TryParse(eventArgs.TextChange, out result))
			{
				eventArgs.TextValidated = false;
			}
			else if (result > mMax)
			{
				eventArgs.TextValidated = false;
			}
		}

		/// <summary>
		/// Walks the other fields from last to first, adding each to a running total and lowering a
		/// field when the total would exceed mMax. Example: with a cap of 10, typing 6 in field 0
		/// while fields 1 and 2 hold 3 and 4 gives 6 + 4 = 10, which is kept. Then 3 + 10 = 13, so
		/// field 1 is set to 0.
		/// </summary>
		private void OnTextChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			TextEdit textEdit = sender as TextEdit;
			int result = 0;
			if (eventArgs.TextChange.Length == 0 || !int.TryParse(eventArgs.TextChange, out result))
			{
				return;
			}
			for (int i = mTextEditFields.Count - 1; i >= 0; i--)
			{
				TextEdit otherTextEdit = mTextEditFields[i];
				if (otherTextEdit != textEdit)
				{
					int otherCount = 0;
					if (int.TryParse(otherTextEdit.Caption, out otherCount))
					{
						if (otherCount + result > mMax)
						{
							otherCount = mMax - result;
							otherTextEdit.Caption = otherCount.ToString();
						}
						result += otherCount;
					}
				}
			}
		}

		/// <summary>
		/// Turns an emptied field into "0" when accepted, so OnEnd can parse it.
		/// </summary>
		private void OnTextAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			if (string.IsNullOrEmpty((sender as TextEdit).Caption))
			{
				(sender as TextEdit).Caption = "0";
			}
		}
	}
}
