/*
 * Runs a table cell that shows a fixed number of thumbnails, with a per-thumbnail shade and
 * visibility, a disabled overlay, and a caption that can replace the thumbnails. The windows it
 * needs are looked up once in the constructor, and any of them may be absent.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class AlchemyTableThreeTumbController : TableMultiThumbController
	{
		private const uint kDisabledOverlayId = 99576793u;

		private Window mDisabledOverlay;

		private const uint kCaptionId = 231001120u;

		private const uint kThumbContainerId = 231001121u;

		private Window mThumbnailContainer;

		private Text mCaption;

		/// <summary>
		/// Writes shade and visibility to each thumbnail's parent window, not to the thumbnail
		/// itself. The array must hold at least mThumbCount entries.
		/// </summary>
		public Color[] ShadeValues
		{
			set
			{
				for (uint i = 0u; i < mThumbCount; i++)
				{
					mThumbnails[i].Parent.ShadeColor = value[i];
				}
			}
		}

		public bool[] ThumbnailsVisible
		{
			set
			{
				for (uint i = 0u; i < mThumbCount; i++)
				{
					mThumbnails[i].Parent.Visible = value[i];
				}
			}
		}

		/// <summary>
		/// Enabled is the inverse of the overlay's visibility. Without an overlay it reads as true
		/// and setting it has no effect.
		/// </summary>
		public bool Enabled
		{
			get
			{
				if (mDisabledOverlay != null)
				{
					return !mDisabledOverlay.Visible;
				}
				return true;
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
		/// Shows the caption and hides the thumbnail container together, or the reverse, so only
		/// one of them is visible.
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

		public AlchemyTableThreeTumbController(WindowBase window, int thumbCount)
			: base(window, thumbCount)
		{
			mDisabledOverlay = (window.GetChildByID(99576793u, recurse: true) as Window);
			mCaption = (window.GetChildByID(231001120u, recurse: true) as Text);
			mThumbnailContainer = (window.GetChildByID(231001121u, recurse: true) as Window);
		}
	}
}
