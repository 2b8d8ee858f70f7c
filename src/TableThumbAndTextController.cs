using System.Collections.Generic;
using System.Runtime.InteropServices;

using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableThumbAndTextController : CellController
	{
		private string mString = null;
		protected Text mText = null;
		private Window mThumbnail = null;

        // There are two scenarios of thumbnail UI structures:
        // 1. The thumbnail image Window (always something like ObjectPic or 
        //    HouseholdPic) is located directly beneath the display Window.
        // 2. The thumbnail image Window is a child of a picture frame window,
        //    which acts as a border/overlay.
        //        e.g. ImageFramePic (border frame)
        //                  ObjectPic (actual image)
        // This holder pointer will always point one level above the thumbnail. In
        // scenario (1), the holder will equal the thumbnail image. In scenario (2),
        // the holder will be the border frame Window.
		private Window mHolder = null;
		/// <summary>
		/// Found by the fixed child ID shared with TableTextController; only the first match is
		/// kept.
		/// </summary>
		private Window mDisableOverlay = null;

        public TableThumbAndTextController(WindowBase window)
            : base(window)
		{
			// Covers a cell whose root window is itself the text; a Text child found below
			// replaces it.
			mText = window as Text;
			
			uint index = 0;
			WindowBase child = null;
			
			// Walks the direct children until GetChildByIndex returns null. Each child that is
			// neither text nor overlay overwrites the thumbnail, so the last such child wins.
			while (null != (child = window.GetChildByIndex(index)))
			{
				Text childText = child as Text;
				if (null != childText)
				{
					mText = childText;
				}
				else if (null == mDisableOverlay && 99576793U == child.ID)
				{
					mDisableOverlay = child as Window;
				}
				else
				{
                    // At this point, if the text pointer is currently null and
                    // the pic pointer is not null, we have an invalid UI structure
                    // definition. Although we could detect this error, there is no
                    // need as it will throw a NULL pointer exception when first
                    // accessing the control.

					Window thumbChild = child.GetChildByIndex(0) as Window;
					// A child with its own first child is a frame, so the image is that inner
					// window and the holder is the frame.
					if (null != thumbChild)
					{
						mThumbnail = thumbChild;
						mHolder = child as Window;
					}
					else
					{
						mThumbnail = child as Window;
						mHolder = mThumbnail;
					}
				}
				
				index++;
			}
		}
		
		public override float ForceAutosize(float newHeight)
		{
			// Empty captions are skipped so blank cells do not force any growth.
			if (null != mText && !string.IsNullOrEmpty(mText.Caption))
			{
                Rect newFrame = mText.Area;
                newFrame.Height = newHeight;
                mText.Area = newFrame;

                mText.AutoSize(true);
                Rect actualFrame = mText.Area;
                // A positive return is how much taller the text must be than the forced height.
                if (actualFrame.Height > newFrame.Height)
                    return mText.Area.Height - newFrame.Height;
                else        // Reset the text's area to the unforced size as it interferes with test walls layout
                    mText.Area = newFrame;
			}
						
			return base.ForceAutosize(newHeight);
		}
		
		public bool Enabled
		{
			// Both accessors assume the overlay exists; a layout without the overlay ID throws
			// here, unlike DisabledColor.
			get { return !mDisableOverlay.Visible; }
			set { mDisableOverlay.Visible = !value; }
		}
		
        public Color DisabledColor
		{
			set 
			{
				if (null != mDisableOverlay)
					mDisableOverlay.ShadeColor = value; 
			}
		}

		public string Entry
		{
			get { return mString; }
			set
			{
				if (null != mText)
					mText.Caption = value;
				
				mString = value;
			}
		}
		
        public ThumbnailKey Thumbnail
		{
			set
			{
				if (null != mThumbnail)
				{
					ImageDrawable drawable = mThumbnail.Drawable as ImageDrawable;
					
					if (null != drawable)
					{
						drawable.Image = UIUtils.GetUIImageFromThumbnailKey(value);
						mThumbnail.Invalidate();
					}
				}
			}
		}

        /// <summary>
        /// Clears the current image and replaces it with the provided thumbnail.
        /// If the thumbnail doesn't exist a placeholder image is displayed instead.
        /// </summary>
        /// <param name="thumbKey">The thumbnail to load.</param>
        /// <param name="placeholder">If the thumbnail couldn't be loaded display this image instead.</param>
        public void SetThumbnail(ThumbnailKey thumbKey, UIImage placeholder)
        {
            if (null != mThumbnail)
            {
                ImageDrawable drawable = mThumbnail.Drawable as ImageDrawable;

                if (null != drawable)
                {
                    drawable.Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey, placeholder);
                    mThumbnail.Invalidate();
                }
            }
        }

        public bool ThumbnailVisible
        {
            set
            {
                if (null != mHolder)
                    mHolder.Visible = value;
            }
        }

        /// <summary>
        /// Sets the tooltip text for the thumbnail.
        /// </summary>
		public string ThumbnailToolTip
		{
			set 
            {
                if (null != mThumbnail)
                    mThumbnail.TooltipText = value;
            }
		}

        public WindowBase.CreateTooltipCallback ThumbnailTooltipCallback
        {
            set
            {
                if (null != mThumbnail)
                    mThumbnail.CreateTooltipCallbackFunction = value;
            }
        }
		
        public ResourceKey Icon
		{
			set
			{
				if (null != mThumbnail)
				{
					ImageDrawable drawable = mThumbnail.Drawable as ImageDrawable;
					
					if (null != drawable)
					{
                        // kInvalidResourceKey clears the image rather than attempting a load.
                        drawable.Image = ((value == ResourceKey.kInvalidResourceKey) ? null : UIManager.LoadUIImage(value));
						mThumbnail.Invalidate();
					}
				}
			}
		}
		
		public UIImage IconImage
		{
			set
			{
				if (null != mThumbnail)
				{
					ImageDrawable drawable = mThumbnail.Drawable as ImageDrawable;
					
					if (null != drawable)
					{
						// Unlike Icon and Thumbnail, this setter does not call Invalidate, so the
						// new image may not redraw until something else invalidates the window.
						drawable.Image = value;
					}
				}
			}
		}
		
		/// <summary>
		/// Assumes mHolder is set whenever mThumbnail is, which the constructor guarantees.
		/// </summary>
		public float ImageSize
		{
			set
			{
                if (null != mThumbnail)
                {
                    if (null == mText)
                    {
                        // With no text, the image is centred on the origin. For value 32 the rect
                        // is from -16 to 16 on both axes.
                        mHolder.Area = new Rect(-value / 2, -value / 2,
                            -value / 2 + value, -value / 2 + value);
                    }
                    else
                    {
                        // With text, the image sits 3 units in from the left, and the text starts
                        // 5 units past it. For value 32 the image spans 3 to 35 and the text
                        // starts at 40.
                        mHolder.Area = new Rect(3, -value / 2, 3 + value, -value / 2 + value);
                        mText.Area = new Rect(value + 8, mText.Area.TopLeft.y,
                            mText.Area.BottomRight.x, mText.Area.BottomRight.y);
                    }
                }
			}
		}
		
        public Color Color
		{
			set
			{
				if (null != mText)
					mText.TextColor = value;
			}
		}
		
        public Color ImageTintColor
		{
			set
			{
                if (null != mThumbnail)
                    mThumbnail.ShadeColor = value;
			}
		}

        public uint TextStyle
        {
            set
            {
                if (null != mText)
                    mText.TextStyle = value;
            }
        }

        /// <summary>
        /// Get the thumbnail's position relative to its immediate parent.
        /// </summary>
        public Vector2 ThumbnailPosition
        {
            get 
            {
                if (null != mThumbnail)
                    return mThumbnail.Position;
                return new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Get the thumbnail's position on the screen with (0, 0) at the upper left
        /// corner of the screen.
        /// </summary>
        public Vector2 ThumbnailActualPosition
        {
            get
            {
                if (null != mThumbnail)
                    return mThumbnail.WindowToScreen(new Vector2(0, 0));
                return new Vector2(0, 0);
            }
        }

		public override int CompareTo(object obj)
		{
			TableThumbAndTextController item = obj as TableThumbAndTextController;
			if (null != item)
			{
				// Sorts by the cached Entry string, not by the live caption.
				return EAText.Comparer.Compare(this.Entry, item.Entry);
			}
			else
			{
				// Any object that is not this cell type compares as equal.
				return 0;
			}
		}
	}
}
