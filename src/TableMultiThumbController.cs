using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	/// <summary>
	/// Table cell showing thumbCount thumbnails, whose child IDs run consecutively from
	/// kStartIndex.
	/// </summary>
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
			for (uint num = 0U; (ulong)num < (ulong)((long)this.mThumbCount); num += 1U)
			{
				Window window2 = window.GetChildByID(TableMultiThumbController.kStartIndex + num, true) as Window;
				this.mThumbnails[(int)num] = window2;
			}
		}

		public override void InitHandlers()
		{
			for (uint num = 0U; (ulong)num < (ulong)((long)this.mThumbCount); num += 1U)
			{
				// Removing before adding keeps InitHandlers safe to call repeatedly without
				// stacking duplicate handlers.
				this.mThumbnails[(int)num].MouseWheel -= this.OnMouseWheel;
				this.mThumbnails[(int)num].MouseWheel += this.OnMouseWheel;
			}
		}

		public ThumbnailKey[] Thumbnails
		{
			// The value array must hold at least mThumbCount keys. The visible count is never
			// reset, so every assignment adds to it.
			set
			{
				for (uint num = 0U; (ulong)num < (ulong)((long)this.mThumbCount); num += 1U)
				{
					ImageDrawable imageDrawable = this.mThumbnails[(int)num].Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						UIImage uiimageFromThumbnailKey = UIUtils.GetUIImageFromThumbnailKey(value[(int)num]);

						imageDrawable.Image = uiimageFromThumbnailKey;
						this.mThumbnails[(int)num].Invalidate();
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
				string[] array = new string[this.mThumbCount];
				for (uint num = 0U; (ulong)num < (ulong)((long)this.mThumbCount); num += 1U)
				{
					array[(int)num] = this.mThumbnails[(int)num].TooltipText;
				}
				return array;
			}
			set
			{
				for (uint num = 0U; (ulong)num < (ulong)((long)this.mThumbCount); num += 1U)
				{
					this.mThumbnails[(int)num].TooltipText = value[(int)num];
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
		/// Sorts cells by the number of loaded thumbnails. Any other type compares as equal.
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
