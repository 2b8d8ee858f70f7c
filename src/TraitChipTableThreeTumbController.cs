/*
 * Adds a disabled overlay, a caption and a thumbnail container to the multi-thumbnail cell. Each
 * is looked up once in the constructor and left null if absent. The shade, visibility and count
 * setters act on each thumbnail's parent window.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TraitChipTableThreeTumbController : TableMultiThumbController
	{
		private const uint kDisabledOverlayId = 99576793U;

		private const uint kCaptionId = 231001120U;

		private const uint kThumbContainerId = 231001121U;

		private Window mDisabledOverlay;

		private Window mThumbnailContainer;

		private Text mCaption;

		public Color[] ShadeValues
		{
			set
			{
				for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
				{
					this.mThumbnails[(int)thumbIndex].Parent.ShadeColor = value[(int)thumbIndex];
				}
			}
		}

		public bool[] ThumbnailsVisible
		{
			set
			{
				for (uint thumbIndex = 0U; (ulong)thumbIndex < (ulong)((long)this.mThumbCount); thumbIndex += 1U)
				{
					this.mThumbnails[(int)thumbIndex].Parent.Visible = value[(int)thumbIndex];
				}
			}
		}

		public bool Enabled
		{
			get
			{
				// Reads as enabled when there is no overlay or the overlay is hidden.
				return this.mDisabledOverlay == null || !this.mDisabledOverlay.Visible;
			}
			set
			{
				if (this.mDisabledOverlay != null)
				{
					this.mDisabledOverlay.Visible = !value;
				}
			}
		}

		public string Caption
		{
			set
			{
				if (this.mCaption != null)
				{
					this.mCaption.Caption = value;
				}
			}
		}

		/// <summary>
		/// Showing the caption hides the thumbnail container, and hiding it shows the container.
		/// </summary>
		public bool TextVisible
		{
			set
			{
				if (this.mCaption != null)
				{
					this.mCaption.Visible = value;
				}
				if (this.mThumbnailContainer != null)
				{
					this.mThumbnailContainer.Visible = !value;
				}
			}
		}

		/// <summary>
		/// Counts of 0 or 1 change nothing, so an earlier count label stays as it was. Label IDs
		/// step by 16 per slot: index 2 uses 256921600 + 32 = 256921632.
		/// </summary>
		public void SetCount(uint index, uint count)
		{
			if (count > 1U)
			{
				Text countText = this.mThumbnails[(int)index].Parent.GetChildByID(256921600U + index * 16U, true) as Text;
				if (countText != null)
				{
					countText.Caption = count.ToString();
					countText.Visible = true;
				}
			}
		}

		public TraitChipTableThreeTumbController(WindowBase window, int thumbCount) : base(window, thumbCount)
		{
			this.mDisabledOverlay = (window.GetChildByID(99576793U, true) as Window);
			this.mCaption = (window.GetChildByID(231001120U, true) as Text);
			this.mThumbnailContainer = (window.GetChildByID(231001121U, true) as Window);
		}
	}
}
