/*
 * Holds one table row's cell windows and cell controllers, and orders rows by a single column when
 * a list of rows is sorted. The sort column and direction are static fields, so setting them
 * through any row changes how every row compares; set them before sorting. CompareTo compares the
 * chosen column's controllers, using their SortValue when the controller reports a compare
 * override, and negates the result for reverse order. UpdateAnyHeightDiff autosizes cells and
 * stretches them all by the largest extra height any cell needs.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
	public class TableRow : IComparable
	{
		/// <summary>
		/// Static, so this value is shared by every row, not kept per instance.
		/// </summary>
		private static bool sForwardSort = true;

		private static int sSortColumn = 0;

		public delegate void TableCellChangedEventHandler(TableRow.UpdateFlags flag);

		public enum UpdateFlags : uint
		{
			kNone = 0x1,
			kForceUpdate = 0x2,
			kDeleteThis = 0x4,
		}

		private List<WindowBase> mCellWindows;

		private List<CellController> mCellControllers;

		private object mRowController;

		private float mRowHeightAdd;

		/// <summary>
		/// First pass keeps the largest positive diff, since mRowHeightAdd starts at 0. Diffs of 3
		/// and 5 give 5, and the second pass then autosizes every cell to newHeight + 5 so the
		/// cells line up.
		/// </summary>
		public void UpdateAnyHeightDiff(float newHeight)
		{
			mRowHeightAdd = 0;

			foreach ( CellController cell in mCellControllers )
			{
				float diff = cell.ForceAutosize(newHeight);

				if ( diff > mRowHeightAdd )
				{
					mRowHeightAdd = diff;
				}
			}

			if ( mRowHeightAdd != 0 )
			{
				foreach ( CellController cell in mCellControllers )
				{
					cell.ForceAutosize(newHeight + mRowHeightAdd);
				}
			}
		}

		public event TableCellChangedEventHandler RowChanged;

		public void FireRowChanged(UpdateFlags flag)
		{
			if ( RowChanged != null )
			{
				RowChanged(flag);
			}
		}

		public TableRow()
		{
			mCellControllers = new List<CellController>();

			mCellWindows = new List<WindowBase>();
		}

		public float RowHeightAdd
		{
			get
			{
				return mRowHeightAdd;
			}
		}

		public bool ForwardSort
		{
			get
			{
				return sForwardSort;
			}
			set
			{
				sForwardSort = value;
			}
		}

		public int SortColumn
		{
			get
			{
				return sSortColumn;
			}
			set
			{
				sSortColumn = value;
			}
		}

		public List<WindowBase> CellWindows
		{
			get
			{
				return mCellWindows;
			}
		}

		public List<CellController> CellControllers
		{
			get
			{
				return mCellControllers;
			}
		}

		public object RowController
		{
			get
			{
				return mRowController;
			}
			set
			{
				mRowController = value;
			}
		}

		public int CompareTo(object obj)
		{
			TableRow otherRow = obj as TableRow;

			// Rows without a controller at the sort column, or compared with a non-TableRow,
			// compare as equal.
			if ( mCellControllers.Count > SortColumn && mCellControllers[SortColumn] != null )
			{
				if ( otherRow != null )
				{
					int result = 0;

					if ( mCellControllers[SortColumn].HasCellCompareOverride )
					{
						if ( ForwardSort )
						{
							result = mCellControllers[SortColumn].SortValue.CompareTo(otherRow.mCellControllers[SortColumn].SortValue);
						}
						else
						{
							// Reverse order is the forward result negated.
							result = -mCellControllers[SortColumn].SortValue.CompareTo(otherRow.mCellControllers[SortColumn].SortValue);
						}
					}
					else
					{
						if ( ForwardSort )
						{
							result = mCellControllers[SortColumn].CompareTo(otherRow.mCellControllers[SortColumn]);
						}
						else
						{
							result = -mCellControllers[SortColumn].CompareTo(otherRow.mCellControllers[SortColumn]);
						}
					}

					return result;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}
	}
}
