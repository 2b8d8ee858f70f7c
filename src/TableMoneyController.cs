/*
 * Shows an integer amount as money in a table cell and sorts cells by that amount. Setting Number
 * formats the caption with UIUtils.FormatMoney instead of the base class's number or localized
 * formatting.
 */
using System;
using Sims3.SimIFace;
using StringTable = Sims3.UI.LocalizedStringService;

namespace Sims3.UI
{
    public class TableMoneyController : TableNumberController
    {
        /// <summary>
        /// Kept apart from the base class's number, so the base setter and its caption formatting
        /// are bypassed.
        /// </summary>
        private int mNumber;
        private Text mText;

        public TableMoneyController(WindowBase window)
            : base(window)
        {
            mText = window.GetChildByID(0x1,false) as Text;
        }

        #region Properties
        public override int Number
        {
            get
            {
                return mNumber;
            }
            set
            {
                mNumber = value;
                mText.Caption = UIUtils.FormatMoney(mNumber);
            }
        }        
        #endregion

        public override int CompareTo(object obj)
        {
            TableMoneyController otherController = obj as TableMoneyController;
            if(otherController != null)
            {
                return Number.CompareTo(otherController.Number);
            }

            // Anything that is not a money controller compares as equal.
            return 0;
        }
    }
}
