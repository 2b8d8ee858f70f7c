/*
 * Makes a table cell's first child, taken as a Button, act as a checkbox. Checked and Enabled read
 * and write the button's Selected and Enabled states, and a click raises CheckboxClicked with this
 * controller and the new selected state.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// This class controls checkbox behaviour in a table cell.
    /// Requires either a clickable image control or a button.
    /// </summary>
    public class TableCheckboxController : CellController
    {
        #region Events
        public delegate void TableCheckboxClickedEventHandler(CellController controller, bool check);
        public event TableCheckboxClickedEventHandler CheckboxClicked;
        #endregion

        #region Attributes
        private Button mButton;
        /// <summary>
        /// Caller-supplied data, held for the caller through Tag.
        /// </summary>
        private object mTag;
        #endregion Attributes

        public TableCheckboxController(WindowBase window)
            : base(window)
        {
            // The button must be the cell window's first child; any other control type leaves
            // mButton null.
            mButton = window.GetChildByIndex(0) as Button;           
        }

        public override void InitHandlers()
        {
            // Removing before adding keeps one subscription each, however many times InitHandlers
            // runs.
            mButton.Click -= OnButtonClick;
            mButton.Click += OnButtonClick;
            mButton.MouseWheel -= OnMouseWheel;
            mButton.MouseWheel += OnMouseWheel;
        }  

        #region Properties
        public virtual bool Checked
        {
            get
            {
                return mButton.Selected;
            }
            set
            {
                mButton.Selected = value;
            }
        }

        public virtual bool Enabled
        {
            get
            {
                return mButton.Enabled;
            }
            set
            {
                mButton.Enabled = value;
            }
        }

        public virtual object Tag
        {
            get
            {
                return mTag;
            }
            set
            {
                mTag = value;
            }
        }
        #endregion

        #region Event handlers
        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (CheckboxClicked != null)
            {
                // Passes the selected state reported by the click event rather than reading
                // mButton.Selected again.
                CheckboxClicked(this, args.ButtonSelected);
            }
        }
        #endregion
    }
}
