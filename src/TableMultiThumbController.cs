/*
 * Drives a table cell holding a fixed number of thumbnail windows, found by consecutive child IDs
 * starting at kStartIndex. Setters push images and tooltips into those windows. The number of
 * non-null images set so far drives CompareTo, so cells sort by how many thumbnails they show.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableMultiThumbController : CellController
	{
		private static uint kStartIndex = 95163904u;

		protected Window[] mThumbnails;

		protected int mThumbCount;

		private int mVisibleThumbCount;

		public TableMultiThumbController(WindowBase window, int thumbCount) : base(window)
		{
			this.mThumbCount = thumbCount;
			this.mThumbnails = new Window[this.mThumbCount];
			// With thumbCount 3 the IDs are kStartIndex, kStartIndex + 1 and kStartIndex + 2; a
			// missing or non-Window child is stored as null.
			for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
			{
				Window thumbnail = window.GetChildByID(TableMultiThumbController.kStartIndex + thumbIndex, true) as Window;
				this.mThumbnails[(int)thumbIndex] = thumbnail;
			}
		}

		public override void InitHandlers()
		{
			for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
			{
				// Removing before adding keeps one subscription however often InitHandlers runs.
				this.mThumbnails[(int)thumbIndex].MouseWheel -= this.OnMouseWheel;
				this.mThumbnails[(int)thumbIndex].MouseWheel += this.OnMouseWheel;
			}
		}

		public ThumbnailKey[] Thumbnails
		{
			// The array must hold at least mThumbCount keys. mVisibleThumbCount only grows here,
			// so each assignment adds its non-null images to the earlier total.
			set
			{
				for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
				{
					ImageDrawable imageDrawable = this.mThumbnails[(int)thumbIndex].Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						UIImage uiimageFromThumbnailKey = UIUtils.GetUIImageFromThumbnailKey(value[(int)thumbIndex]);

						imageDrawable.Image = uiimageFromThumbnailKey;
						this.mThumbnails[(int)thumbIndex].Invalidate();
						if (uiimageFromThumbnailKey != null)
						{
							this.mVisibleThumbCount++;
						}
					}
				}
			}
		}

		public string[] ToolTips
		{
			get
			{
				// Returns a new array on each call.
				string[] tooltips = new string[this.mThumbCount];
				for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
				{
					tooltips[(int)thumbIndex] = this.mThumbnails[(int)thumbIndex].TooltipText;
				}
				return tooltips;
			}
			set
			{
				for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
				{
					this.mThumbnails[(int)thumbIndex].TooltipText = value[(int)thumbIndex];
				}
			}
		}

		public int VisibleThumbs
		{
			get
			{
				return this.mVisibleThumbCount;
			}
		}

		/// <summary>
		/// Orders ascending by visible thumbnails; any other object compares as equal.
		/// </summary>
		public override int CompareTo(object obj)
		{
			TableMultiThumbController tableMultiThumbController = obj as TableMultiThumbController;
			if (tableMultiThumbController != null)
			{
				return this.VisibleThumbs.CompareTo(tableMultiThumbController.VisibleThumbs);
			}
			return 0;
		}
	}
}
