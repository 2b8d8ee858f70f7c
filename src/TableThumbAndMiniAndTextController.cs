/*
 * Drives a table cell that shows a thumbnail, an optional mini thumbnail inside it and a text
 * label. Its setters load images from thumbnail keys, resource keys or ready images. The
 * constructor binds the child windows once, and each later setter checks for null, so a layout
 * missing a part ignores it. Entry keeps its own copy of the text, which CompareTo uses to sort.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableThumbAndMiniAndTextController : CellController
	{
		private string mString;
		private Text mText;
		private Window mThumbnail;
		private Window mMiniThumb;
		private Window mHolder;
		public TableThumbAndMiniAndTextController(WindowBase window) : base(window)
		{
			mText = (window as Text);
			// Each Text child replaces mText. Each other child becomes thumbnail and holder, and
			// its first child Window, if any, becomes the mini thumbnail, so the last non-text
			// child decides both.
			for (uint childIndex = 0U; ; childIndex += 1U)
			{
				WindowBase childByIndex = window.GetChildByIndex(childIndex);
				if (childByIndex == null)
				{
					break;
				}
				Text childText = childByIndex as Text;
				if (childText != null)
				{
					mText = childText;
				}
				else
				{
					Window miniThumb = childByIndex.GetChildByIndex(0U) as Window;
					if (miniThumb != null)
					{
						mMiniThumb = miniThumb;
						mThumbnail = (childByIndex as Window);
						mHolder = mThumbnail;
					}
					else
					{
						mMiniThumb = null;
						mThumbnail = (childByIndex as Window);
						mHolder = mThumbnail;
					}
				}
			}
		}
		/// <summary>
		/// Sets the text to newHeight and lets it autosize. If it grows, say from 20 to 32, the
		/// grown area stays and 12 is returned; otherwise the old area is restored and the base
		/// decides. Null or empty text goes straight to the base.
		/// </summary>
		public override float ForceAutosize(float newHeight)
		{
			if (mText != null && !string.IsNullOrEmpty(mText.Caption))
			{
				Rect area = mText.Area;
				area.Height = newHeight;
				mText.Area = area;
				mText.AutoSize(true);
				Rect area2 = mText.Area;
				if (area2.Height > area.Height)
				{
					return mText.Area.Height - area.Height;
				}
				mText.Area = area;
			}
			return base.ForceAutosize(newHeight);
		}
		public string Entry
		{
			get
			{
				return mString;
			}
			set
			{
				if (mText != null)
				{
					mText.Caption = value;
				}
				// Stored even without a text window, so sorting still works.
				mString = value;
			}
		}
		public ThumbnailKey Thumbnail
		{
			set
			{
				if (mThumbnail != null)
				{
					ImageDrawable imageDrawable = mThumbnail.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(value);
						mThumbnail.Invalidate();
					}
				}
			}
		}
		public ThumbnailKey MiniThumbnail
		{
			set
			{
				if (mMiniThumb != null)
				{
					ImageDrawable imageDrawable = mMiniThumb.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(value);
						mMiniThumb.Invalidate();
					}
				}
			}
		}
		public ResourceKey Icon
		{
			set
			{
				if (mThumbnail != null)
				{
					ImageDrawable imageDrawable = mThumbnail.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						// The invalid key clears the image instead of loading it.
						imageDrawable.Image = ((value != ResourceKey.kInvalidResourceKey) ? UIManager.LoadUIImage(value) : null);
						mThumbnail.Invalidate();
					}
				}
			}
		}
		public ResourceKey MiniIcon
		{
			set
			{
				if (mMiniThumb != null)
				{
					ImageDrawable imageDrawable = mMiniThumb.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = ((value != ResourceKey.kInvalidResourceKey) ? UIManager.LoadUIImage(value) : null);
						mMiniThumb.Invalidate();
					}
				}
			}
		}
		public UIImage IconImage
		{
			set
			{
				if (mThumbnail != null)
				{
					ImageDrawable imageDrawable = mThumbnail.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = value;
					}
				}
			}
		}
		public UIImage MiniIconImage
		{
			set
			{
				if (mMiniThumb != null)
				{
					ImageDrawable imageDrawable = mMiniThumb.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = value;
					}
				}
			}
		}
		/// <summary>
		/// Without text the holder is centred on the origin. With text, a size of 32 puts the
		/// holder from x 3 to 35, centred vertically, and moves the text's left edge to 40 while
		/// keeping its other edges.
		/// </summary>
		public float ImageSize
		{
			set
			{
				if (mThumbnail != null)
				{
					if (mText == null)
					{
						mHolder.Area = new Rect(-(value / 2f), -(value / 2f), -(value / 2f) + value, -(value / 2f) + value);
						return;
					}
					mHolder.Area = new Rect(3f, -(value / 2f), 3f + value, -(value / 2f) + value);
					mText.Area = new Rect(value + 8f, mText.Area.TopLeft.y, mText.Area.BottomRight.x, mText.Area.BottomRight.y);
				}
			}
		}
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
		public Vector2 ThumbnailPosition
		{
			get
			{
				if (mThumbnail != null)
				{
					return mThumbnail.Position;
				}
				return new Vector2(0f, 0f);
			}
		}
		/// <summary>
		/// Converts the thumbnail's origin to screen coordinates. Both position getters return zero
		/// when there is no thumbnail.
		/// </summary>
		public Vector2 ThumbnailActualPosition
		{
			get
			{
				if (mThumbnail != null)
				{
					return mThumbnail.WindowToScreen(new Vector2(0f, 0f));
				}
				return new Vector2(0f, 0f);
			}
		}
		public override int CompareTo(object obj)
		{
			TableThumbAndMiniAndTextController tableThumbAndMiniAndTextController = obj as TableThumbAndMiniAndTextController;
			if (tableThumbAndMiniAndTextController != null)
			{
				// Orders by Entry using EAText.Comparer; other controller types compare equal.
				return EAText.Comparer.Compare(Entry, tableThumbAndMiniAndTextController.Entry);
			}
			return 0;
		}
	}
}
