/*
 * Displays an integer in the Text child with ID 1 of a table cell. It shows a formatted number,
 * or, when a localization key is given, the result of LocalizationModel.LocalizeString with the
 * number as its argument. ForceAutosize reports how much extra height the text needs, and
 * CompareTo sorts cells by the stored number.
 */
using System;
using Sims3.SimIFace;
using StringTable = Sims3.UI.LocalizedStringService;

namespace Sims3.UI
{
    /// <summary>
    /// This class controls the display of a number (or fraction) in a table cell.
    /// A locKey is provided when the number string needs to make use of a localized string such as: "season {0}" or "Season {0} is currently running".
    /// </summary>
    public class TableNumberController : CellController
    {
        private int mNumber;
        private string mLocKey;
        private Text mText;

        public TableNumberController(WindowBase window, string locKey)
            : base(window)
        {
            mLocKey = locKey;
            mText = window.GetChildByID(0x1,false) as Text;
        }
        public TableNumberController(WindowBase window)
            : base(window)
        {
            mText = window.GetChildByID(0x1, false) as Text;
            mLocKey = null;
        }

        /// <summary>
        /// Sets the text to the requested height and autosizes it. If the text needs more room it
        /// returns the shortfall, e.g. 30 needed at 20 requested returns 10; otherwise it restores
        /// the requested height and defers to the base class. An empty caption goes straight to the
        /// base.
        /// </summary>
        public override float ForceAutosize(float newHeight)
        {
            if ((mText != null) && (!string.IsNullOrEmpty(mText.Caption)))
            {
                Rect newArea = mText.Area;
                newArea.Height = newHeight;
                mText.Area = newArea;
                mText.AutoSize(true);
                Rect area = mText.Area;
                if (area.Height > newArea.Height)
                    return (mText.Area.Height - newArea.Height);
                else
                    mText.Area = newArea;
            }
            return base.ForceAutosize(newHeight);
        }

        #region Properties
        public virtual int Number
        {
            get
            { 
                return mNumber; 
            }
            set
            {
                // The caption is built only when Number is set, so nothing shows until the first
                // assignment.
                mNumber = value;
                if (mLocKey != null)
                {
                    mText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mLocKey,mNumber);
                }
                else
                {
                    mText.Caption = EAText.GetNumberString(mNumber);
                }    
            }
        }

        /// <summary>
        /// Write-only, and ignored when the cell has no Text child; TextStyle below behaves the
        /// same way.
        /// </summary>
        public Color Color
        {
            set
            {
                if (mText != null)
                {
                    mText.TextColor = value;
                }
            }
        }

        public uint TextStyle
        {
            set
            {
                if (mText != null)
                {
                    mText.TextStyle = value;
                }
            }
        }            
        #endregion
        public override int CompareTo(object obj)
        {
            TableNumberController otherController = obj as TableNumberController;
            if(otherController != null)
            {
                return Number.CompareTo(otherController.Number);
            }

            // Controllers of other types compare as equal.
            return 0;
        }
    }
}
