/*
 * Extends a multi-thumbnail cell with per-thumbnail count labels, shading and visibility. It also
 * adds a caption that can replace the thumbnail row, and a disabled overlay. The constructor finds
 * those optional windows by ID, and their setters skip any that are missing.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableMultiThumbWithCountsController : TableMultiThumbController
	{
		private Window mDisabledOverlay;
		private const uint kDisabledOverlayId = 99576793U;
		private const uint kCaptionId = 231001120U;
		private const uint kThumbContainerId = 231001121U;
		private Window mThumbnailContainer;
		private Text mCaption;
		/// <summary>
		/// Expects at least mThumbCount entries. A count above 1 shows its label, 1 leaves the
		/// thumbnail untouched, and 0 or less hides the thumbnail's parent window.
		/// </summary>
		public int[] Counts
		{
			set
			{
				uint thumbIndex = 0U;
				while (thumbIndex < mThumbCount)
				{
					if (value[thumbIndex] > 1)
					{
						// Each label's ID is a base plus 16 per index, so index 2 looks for
						// 256921632. A missing label is skipped.
						Text countText = mThumbnails[thumbIndex].Parent.GetChildByID(256921600U + thumbIndex * 16U, true) as Text;
						if (countText != null)
						{
							countText.Caption = value[thumbIndex].ToString();
							countText.Visible = true;
						}
					}
					else if (value[thumbIndex] <= 0)
					{
						mThumbnails[thumbIndex].Parent.Visible = false;
					}
					thumbIndex += 1U;
				}
			}
		}
		public Color[] ShadeValues
		{
			set
			{
				uint thumbIndex = 0U;
				while (thumbIndex < mThumbCount)
				{
					mThumbnails[thumbIndex].Parent.ShadeColor = value[thumbIndex];
					thumbIndex += 1U;
				}
			}
		}
		public bool[] ThumbnailsVisible
		{
			set
			{
				uint thumbIndex = 0U;
				while (thumbIndex < mThumbCount)
				{
					mThumbnails[thumbIndex].Parent.Visible = value[thumbIndex];
					thumbIndex += 1U;
				}
			}
		}
		public bool Enabled
		{
			get
			{
				// Without an overlay the cell always reports enabled, and setting Enabled does
				// nothing.
				return !(mDisabledOverlay != null) || !mDisabledOverlay.Visible;
			}
			set
			{
				if (mDisabledOverlay != null)
				{
					mDisabledOverlay.Visible = !value;
				}
			}
		}
		public string Caption
		{
			set
			{
				if (mCaption != null)
				{
					mCaption.Caption = value;
				}
			}
		}
		/// <summary>
		/// The caption and the thumbnail container are shown alternately: true shows the text and
		/// hides the thumbnails.
		/// </summary>
		public bool TextVisible
		{
			set
			{
				if (mCaption != null)
				{
					mCaption.Visible = value;
				}
				if (mThumbnailContainer != null)
				{
					mThumbnailContainer.Visible = !value;
				}
			}
		}
		/// <summary>
		/// Unlike Counts, this only raises a label. Counts of 0 or 1 change nothing, so a label
		/// shown earlier stays visible.
		/// </summary>
		public void SetCount(uint index, uint count)
		{
			if (count > 1U)
			{
				Text countText = mThumbnails[index].Parent.GetChildByID(256921600U + index * 16U, true) as Text;
				if (countText != null)
				{
					countText.Caption = count.ToString();
					countText.Visible = true;
				}
			}
		}
		public TableMultiThumbWithCountsController(WindowBase window, int thumbCount) : base(window, thumbCount)
		{
			mDisabledOverlay = (window.GetChildByID(99576793U, true) as Window);
			mCaption = (window.GetChildByID(231001120U, true) as Text);
			mThumbnailContainer = (window.GetChildByID(231001121U, true) as Window);
		}
	}
}
