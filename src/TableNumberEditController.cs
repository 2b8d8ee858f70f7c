/*
 * Makes a table cell an editable integer field: the cell's first child TextEdit holds the text and
 * mNumber the parsed value. Each keystroke is validated, by the ValidateNumber subscriber if there
 * is one or else by int.TryParse, and reported with kNone. Accepting the entry reports
 * kValueChange.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableNumberEditController : TableNumberController
	{
		private int mDefaultValue;
		private int mNumber;
		private TextEdit mTextEdit;
		public TableNumberEditController(WindowBase window) : base(window)
		{
			mTextEdit = (window.GetChildByIndex(0U) as TextEdit);
		}
		public event TableNumberEditController.TableCellValidateEventHandler ValidateNumber;
		public override void InitHandlers()
		{
			mTextEdit.TextChange -= OnEntryChanged;
			mTextEdit.TextAccept -= OnEntryAccepted;
			mTextEdit.TextChange += OnEntryChanged;
			mTextEdit.TextAccept += OnEntryAccepted;
			mTextEdit.MouseWheel -= OnMouseWheel;
			mTextEdit.MouseWheel += OnMouseWheel;
		}
		public override float ForceAutosize(float newHeight)
		{
			return base.ForceAutosize(newHeight);
		}
		/// <summary>
		/// The setter also rewrites the caption. ValidateCaption assigns mNumber directly so the
		/// text being typed is not replaced, and uses Number = Number only to restore the caption.
		/// </summary>
		public override int Number
		{
			get
			{
				return mNumber;
			}
			set
			{
				mNumber = value;
				mTextEdit.Caption = EAText.GetNumberString(mNumber);
			}
		}
		public int DefaultValue
		{
			get
			{
				return mDefaultValue;
			}
			set
			{
				mDefaultValue = value;
			}
		}
		/// <summary>
		/// With a validator, true stores its out value; false restores the caption from the current
		/// number, except that a one-character caption is cleared and takes the out value. Without
		/// a validator, empty text gives the default, and text such as "12a" fails to parse and is
		/// put back to the previous number.
		/// </summary>
		private void ValidateCaption()
		{
			int defaultValue = mDefaultValue;
			if (ValidateNumber != null)
			{
				int value = defaultValue;
				if (ValidateNumber(mTextEdit.Caption, Number, out value))
				{
					mNumber = value;
					return;
				}
				if (mTextEdit.Caption.Length != 1)
				{
					Number = Number;
					return;
				}
				mNumber = value;
				mTextEdit.Caption = string.Empty;
				return;
			}
			else
			{
				if (mTextEdit.Caption.Length < 1)
				{
					mNumber = defaultValue;
					return;
				}
				int value;
				if (int.TryParse(mTextEdit.Caption, out value))
				{
					mNumber = value;
					return;
				}
				Number = Number;
				return;
			}
		}
		private void OnEntryChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			ValidateCaption();
			FireCellChanged(UpdateFlags.kNone);
		}
		/// <summary>
		/// An empty entry with a default above 0 writes the default into both number and text. With
		/// a default of 0 and no validator, the number becomes 0 and the text stays empty.
		/// </summary>
		private void OnEntryAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			if (mTextEdit.Caption.Length < 1 && mDefaultValue > 0)
			{
				Number = mDefaultValue;
			}
			else
			{
				ValidateCaption();
			}
			FireCellChanged(UpdateFlags.kValueChange);
		}
		/// <summary>
		/// Sorts ascending by number; any other controller type compares equal.
		/// </summary>
		public override int CompareTo(object obj)
		{
			TableNumberEditController tableNumberEditController = obj as TableNumberEditController;
			if (tableNumberEditController != null)
			{
				return Number.CompareTo(tableNumberEditController.Number);
			}
			return 0;
		}
		public delegate bool TableCellValidateEventHandler(string newValue, int oldValue, out int value);
	}
}
