/*
 * Shows a pair of integers as X/Y in the Text child with ID 1 of a table cell. It joins two
 * formatted numbers with a slash, or, when a localization key is given, uses
 * LocalizationModel.LocalizeString with both values as arguments. Either setter rebuilds the
 * caption from both stored values, so after setting X and then Y the caption shows the final pair.
 * CompareTo sorts by the ratio X/Y.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;
using StringTable = Sims3.UI.LocalizedStringService;

namespace Sims3.UI
{
    /// <summary>
    /// This class controls the display of a number (or fraction) in a table cell.
    /// A locKey is provided when the number string needs to make use of a localized string such as: "season {0}" or "Season {0} is currently running".
    /// </summary>
    public class TableXofYController : CellController
    {
        /// <summary>
        /// Both start at 0, so setting only NumberX to 3 shows 3/0 until NumberY is set.
        /// </summary>
        private int mNumberX;
        private int mNumberY;
        private string mLocKey;
        private Text mText;

        public TableXofYController(WindowBase window, string locKey)
            : base(window)
        {
            mLocKey = locKey;
            mText = window.GetChildByID(0x1, false) as Text;
        }
        public TableXofYController(WindowBase window)
            : base(window)
        {
            mText = window.GetChildByID(0x1, false) as Text;
            mLocKey = null;
        }

        /// <summary>
        /// Same rule as TableNumberController: returns the extra height needed when the text
        /// overflows, otherwise restores the requested height and defers to the base class.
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
        public virtual int NumberX
        {
            get
            {
                return mNumberX;
            }
            set
            {
                mNumberX = value;
                if (mLocKey != null)
                {
                    // The key receives X and then Y as its two arguments.
                    mText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mLocKey, mNumberX, mNumberY);
                }
                else
                {
                    // Example: X = 3 and Y = 10 give 3/10, with each number formatted on its own.
                    mText.Caption = EAText.GetNumberString(mNumberX) + "/" + EAText.GetNumberString(mNumberY);
                }
            }
        }

        public virtual int NumberY
        {
            get
            {
                return mNumberY;
            }
            set
            {
                mNumberY = value;
                if (mLocKey != null)
                {
                    mText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mLocKey, mNumberX, mNumberY);
                }
                else
                {
                    mText.Caption = EAText.GetNumberString(mNumberX) + "/" + EAText.GetNumberString(mNumberY);
                }
            }
        }

        /// <summary>
        /// Color of the text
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
            TableXofYController otherController = obj as TableXofYController;

            float f = 0.0f;
            // A zero denominator sets the ratio to 0 without dividing, so 5/0 sorts equal to 0/4.
            if (NumberY != 0)
                f = ((float)NumberX) / ((float)NumberY);

            if (otherController != null)
            {
                float f1 = 0.0f;
                if (otherController.NumberY != 0)
                    f1 = ((float)otherController.NumberX) / ((float)otherController.NumberY);
                // Ratios are compared, not counts: 2/4 equals 1/2, and 3/4 sorts after 2/3.
                return f.CompareTo(f1);
            }

            // Controllers of other types compare as equal.
            return 0;
        }
    }
}
