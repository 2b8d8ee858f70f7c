/*
 * Controls one table cell made of an optional thumbnail, up to two text captions and an optional
 * disable overlay, all found among the cell window's children when the controller is built.
 * Setters push captions, images, colors, styles and sizes into whichever of those windows were
 * found and skip any that are missing. Entry1 and Entry2 also keep their strings, so sorting works
 * even without a text window. ForceAutosize reports how much extra height the captions need, and
 * CompareTo orders cells by their two strings.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class TableThumbAndTwoTextController : CellController
    {
        /// <summary>
        /// Kept alongside the captions so CompareTo and the getters still work when no text window
        /// was found.
        /// </summary>
        string mString;
        string mString2;
        protected Text mText;
        protected Text mText2;
        Window mThumbnail;
        Window mHolder;
        /// <summary>
        /// A visible overlay means the cell is shown as disabled; Enabled reads and writes the
        /// inverse of its visibility.
        /// </summary>
        Window mDisableOverlay;

        public TableThumbAndTwoTextController(WindowBase window)
            : base(window)
        {
            // The cell window counts as the first text when it is itself a Text. In that case
            // every Text child goes to mText2, and the last one is kept.
            mText = window as Text;
            // Walks the children by index until GetChildByIndex returns null.
            for (uint i = 0; ; ++i)
            {
                WindowBase c = window.GetChildByIndex(i);
                if (c == null)
                    break;
                if (c is Text)
                {
                    if (mText == null)
                        mText = c as Text;
                    else
                        mText2 = c as Text;
                }
                else if (mDisableOverlay == null && c.ID == 0x5ef6bd9)
                    mDisableOverlay = c as Window;
                else if (c.GetChildByIndex(0) is Window)
                {
                    // A child that wraps another window becomes the holder, and its first child
                    // becomes the image; otherwise the child is both. A later non-text child
                    // replaces an earlier thumbnail, and once the overlay is found, another child
                    // with the same ID is treated as a thumbnail.
                    mThumbnail = c.GetChildByIndex(0) as Window;
                    mHolder = c as Window;
                }
                else
                {
                    mThumbnail = c as Window;
                    mHolder = mThumbnail;
                }
            }
        }

        /// <summary>
        /// Fits the first non-empty caption to newHeight and autosizes it. If it needs more room,
        /// the extra height is returned at once and mText2 is not measured. Otherwise the area is
        /// restored, the second caption gets the same test, and the base class decides last.
        /// Example: newHeight 20 with a caption that autosizes to 35 returns 15 and leaves that
        /// caption 35 tall.
        /// </summary>
        public override float ForceAutosize(float newHeight)
        {
            if (mText != null && !string.IsNullOrEmpty(mText.Caption))
            {
                Rect r = mText.Area;
                r.Height = newHeight;
                mText.Area = r;
                mText.AutoSize(true);
                if (mText.Area.Height > r.Height)
                {
                    return mText.Area.Height - r.Height;
                }
                else
                {
                    mText.Area = r;
                }
            }

            if (mText2 != null && !string.IsNullOrEmpty(mText2.Caption))
            {
                Rect r = mText2.Area;
                r.Height = newHeight;
                mText2.Area = r;
                mText2.AutoSize(true);
                if (mText2.Area.Height > r.Height)
                {
                    return mText2.Area.Height - r.Height;
                }
                else
                {
                    mText2.Area = r;
                }
            }

            return base.ForceAutosize(newHeight);
        }

        /// <summary>
        /// Shows the cell as disabled by making the overlay visible, and relies on the layout
        /// providing that overlay child.
        /// </summary>
        public bool Enabled
        {
            get { return !mDisableOverlay.Visible; }
            set { mDisableOverlay.Visible = !value; }
        }

        public Color DisabledColor
        {
            set
            {
                if (mDisableOverlay != null)
                    mDisableOverlay.ShadeColor = value;
            }
        }

        public string Entry1
        {
            get { return mString; }
            set
            {
                if (mText != null)
                    mText.Caption = value;
                mString = value;
            }
        }

        public string Entry2
        {
            get { return mString2; }
            set
            {
                if (mText2 != null)
                    mText2.Caption = value;
                mString2 = value;
            }
        }

        public ThumbnailKey Thumbnail
        {
            set 
            {
                // Only image drawables can take a thumbnail. The window is invalidated so the new
                // image is drawn.
                if (mThumbnail != null && mThumbnail.Drawable is ImageDrawable)
                {
                    (mThumbnail.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(value);
                    mThumbnail.Invalidate();
                }
            }
        }

        /// <summary>
        /// Works like the Thumbnail setter but also passes a placeholder image to the lookup.
        /// </summary>
        public void SetThumbnail(ThumbnailKey thumbKey, UIImage placeholder)
        {
            if (mThumbnail != null && mThumbnail.Drawable is ImageDrawable)
            {
                (mThumbnail.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(thumbKey, placeholder);
                mThumbnail.Invalidate();
            }
        }

        public bool ThumbnailVisible
        {
            set 
            {
                // Hides the holder rather than the image, so a wrapped image disappears together
                // with its holder.
                if (mHolder != null)
                    mHolder.Visible = value;
            }
        }

        public string ThumbnailToolTip
        {
            set
            {
                if (mThumbnail != null)
                    mThumbnail.TooltipText = value;
            }
        }

        public ResourceKey Icon
        {
            set
            {
                if (mThumbnail != null && mThumbnail.Drawable is ImageDrawable)
                {
                    (mThumbnail.Drawable as ImageDrawable).Image = (value != ResourceKey.kInvalidResourceKey) ? UIManager.LoadUIImage(value) : null;
                    mThumbnail.Invalidate();
                }
            }
        }

        public UIImage IconImage
        {
            set
            {
                if (mThumbnail != null && mThumbnail.Drawable is ImageDrawable)
                    (mThumbnail.Drawable as ImageDrawable).Image = value;
            }
        }

        public float ImageSize
        {
            set
            {
                // mHolder is always assigned together with mThumbnail in the constructor, so it is
                // non-null here. Example: value 40 with no text gives a holder from (-20,-20) to
                // (20,20), centred on the cell origin. With text it becomes (3,-20) to (43,20),
                // and the text's left edge moves to 48, leaving a 5-unit gap.
                if (mThumbnail != null)
                {
                    if (mText == null) // Thumbnail image is expected to be in the middle of the cell
                        mHolder.Area = new Rect(-value / 2, -value / 2, -value / 2 + value, -value / 2 + value);
                    else
                    {
                        mHolder.Area = new Rect(3, -value / 2, 3 + value, -value / 2 + value);
                        mText.Area = new Rect(value + 8, mText.Area.TopLeft.y, mText.Area.BottomRight.x, mText.Area.BottomRight.y);
                    }
                }
            }
        }

        public Color Color
        {
            set
            {
                if (mText != null)
                    mText.TextColor = value;
            }
        }

        public Color ImageTintColor
        {
            set
            {
                if (mThumbnail != null)
                    mThumbnail.ShadeColor = value;
            }
        }

        public uint TextStyle1
        {
            set
            {
                if (mText != null)
                    mText.TextStyle = value;
            }
        }
        public uint TextStyle2
        {
            set
            {
                if (mText2 != null)
                    mText2.TextStyle = value;
            }
        }

        /// <summary>
        /// Position is the thumbnail's own Position value, while ThumbnailActualPosition converts
        /// the image's origin to screen coordinates. Both return (0, 0) when there is no thumbnail.
        /// </summary>
        public Vector2 ThumbnailPosition
        {
            get
            {
                if (mThumbnail != null)
                    return mThumbnail.Position;
                else
                    return new Vector2(0, 0);
            }
        }

        public Vector2 ThumbnailActualPosition
        {
            get
            {
                if (mThumbnail != null)
                    return mThumbnail.WindowToScreen(new Vector2(0, 0));
                else
                    return new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Orders by Entry1 first; Entry2 is compared only when Entry1 compares equal.
        /// </summary>
        public override int CompareTo(object obj)
        {
            // An object of another type compares as equal, giving 0.
            TableThumbAndTwoTextController o = obj as TableThumbAndTwoTextController;
            if (o != null)
            {
                int result = Sims3.SimIFace.EAText.Comparer.Compare(this.Entry1, o.Entry1);
                return (result != 0) ? result : Sims3.SimIFace.EAText.Comparer.Compare(this.Entry2, o.Entry2);
            }
            return 0;
        }
    }
}
