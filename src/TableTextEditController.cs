/*
 * Makes a table text cell editable through a TextEdit, the cell window's first child. Entry reads
 * and writes the edit's caption, and accepting the text or losing keyboard focus raises
 * FireCellChanged with a forced update. CompareTo sorts rows by entry text.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class TableTextEditController : TableTextController
    {
        private TextEdit mTextEdit;
        public TableTextEditController(WindowBase window)
            : base(window)
        {
            mTextEdit = window.GetChildByIndex(0) as TextEdit;
        }

        public override float ForceAutosize(float newHeight)
        {
            //We can't auto size a text edit control :(
            return base.ForceAutosize(newHeight);
        }

        public override void InitHandlers()
        {
            // Handlers are removed before they are added, so repeated InitHandlers calls leave one
            // subscription each.
            mTextEdit.TextAccept -= OnEntryAccepted;
            mTextEdit.FocusLost -= OnFocusLost;
            mTextEdit.TextAccept += OnEntryAccepted;
            mTextEdit.FocusLost += OnFocusLost;
            mTextEdit.MouseWheel -= OnMouseWheel;
            mTextEdit.MouseWheel += OnMouseWheel;
        }

        #region TableCellController implementation
        public override string Entry
        {
            get
            {
                return mTextEdit.Caption;
            }
            set
            {
                mTextEdit.Caption = value;
            }
        }
        #endregion

        #region Event handlers
        private void OnEntryAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            FireCellChanged(UpdateFlags.kForceUpdate);
        }

        private void OnFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Only a keyboard focus change commits the edit; focus lost through other input
            // contexts raises no change.
            if(eventArgs.InputContext == InputContext.kICKeyboard)
            {
                FireCellChanged(UpdateFlags.kForceUpdate);
            }
        }
        #endregion
        public override int CompareTo(object obj)
        {
            TableTextEditController otherController = obj as TableTextEditController;
            if(otherController != null)
            {
                // Compares captions with EAText.Comparer; other controller types compare as equal.
                return EAText.Comparer.Compare(Entry, otherController.Entry);
            }

            return 0;
        }
    }
}
