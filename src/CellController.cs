/*
 * Holds the shared behaviour of table cells: a sort value, cell-change notifications and
 * forwarding of mouse-wheel events to subscribers. Setting SortValue also marks the cell as having
 * a compare override, which HasCellCompareOverride reports. The base ForceAutosize and CompareTo
 * both return zero, so subclasses supply real height growth and ordering. Subclasses call
 * FireCellChanged when their content changes.
 */
using System;

using Sims3.SimIFace;

namespace Sims3.UI
{
	public class CellController : IComparable
	{
        public delegate void TableCellChangedEventHandler(UpdateFlags flag);
        /// <summary>
        /// Each value is a separate bit: kNone is 1, kForceUpdate 2, kDeleteThis 4 and kValueChange
        /// 8, so flags can be OR-ed together.
        /// </summary>
        public enum UpdateFlags : uint
		{
            kNone           = (1 << 0),
            kForceUpdate    = (1 << 1),
            kDeleteThis     = (1 << 2),
            kValueChange    = (1 << 3)
		}

        private bool mOverrideComparable = false;
        /// <summary>
        /// Stays at -1 and the override flag stays false until SortValue is first assigned.
        /// </summary>
        private int mSortValue = -1;

        private TableCellChangedEventHandler CellChangedHandler;
        private UIEventHandler<UIMouseEventArgs> OnInternalMouseWheel;

		/// <summary>
		/// The window is not stored here; subclasses read their child controls from it in their own
		/// constructors.
		/// </summary>
		public CellController( WindowBase window )
		{
		}

        public virtual void InitHandlers()
        {
        }
        
        public event TableCellChangedEventHandler CellChanged
        {
            add
            {
                this.CellChangedHandler += value;
            }
            remove
            {
                this.CellChangedHandler -= value;
            }
        }

        public event UIEventHandler<UIMouseEventArgs> InternalMouseWheel
        {
            add
            {
                this.OnInternalMouseWheel += value;
            }
            remove
            {
                this.OnInternalMouseWheel -= value;
            }
        }
		
		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		public void FireCellChanged(UpdateFlags flag)
		{
			if (CellChangedHandler != null)
			{
				CellChangedHandler(flag);
			}
		}
		
        public bool HasCellCompareOverride 
        { 
            get { return mOverrideComparable; } 
        }

        public int SortValue
        {
            get { return mSortValue; }
            // Any assignment turns the override on, even assigning -1 again.
            set
            {
                mOverrideComparable = true;
                mSortValue = value;
            }
        }

        /// <summary>
        /// Forwards only when InternalMouseWheel has subscribers; the highlight is cleared only if
        /// the sender is a Button and a subscriber marked the event handled.
        /// </summary>
        protected void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (this.OnInternalMouseWheel != null)
            {
                this.OnInternalMouseWheel(sender, eventArgs);
                // Clear highlight when a mouse wheel is handled, so the green button doesn't outline the button.
                if (((sender as Button) != null) && (eventArgs.Handled == true))
                    (sender as Button).Highlighted = false;
            }
        }
		
        /// <summary>
        /// Zero means the cell needs no height beyond the requested one.
        /// </summary>
        public virtual float ForceAutosize(float newHeight)
        {
            return 0f;
        }

        /// <summary>
        /// The base treats every pair of cells as equal.
        /// </summary>
        public virtual int CompareTo(Object obj)
		{
			return 0;
		}
	}
}
