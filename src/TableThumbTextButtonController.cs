/*
 * Controls one table cell holding an optional thumbnail, one text caption and an optional button,
 * each found among the cell window's children at construction. Setters forward captions, images,
 * colors and visibility to whichever windows exist and also keep the values. As a result, the
 * getters report what was last set rather than reading the windows. InitHandlers wires the button
 * so that a click raises a forced cell-changed update, and CompareTo orders cells by their caption
 * string.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    public class TableThumbTextButtonController : CellController
    {
        string mString;
        string mButtonString;
        Text mText;
        Window mThumbnail;
        Window mHolder;
        Button mButton;
        /// <summary>
        /// These flags start false and change only through their setters, not when the windows'
        /// visibility changes elsewhere.
        /// </summary>
        bool mEntryVisible;
        bool mThumbnailVisible;
        bool mButtonVisible;

        public TableThumbTextButtonController(WindowBase window)
            : base(window)
        {
            // Each Text child replaces mText, so the last text child wins even when the cell
            // window is itself a Text.
            mText = window as Text;
            for (uint i = 0; ; ++i)
            {
                WindowBase c = window.GetChildByIndex(i);
                if (c == null)
                    break;
                if (c is Text)
                    mText = c as Text;
                else if (c is Button)
                    mButton = c as Button;
                else if (c.GetChildByIndex(0) is Window)
                {
                    // Buttons are caught earlier, so only non-text, non-button children reach this
                    // point, and the last one is kept. A child that wraps another window becomes
                    // the holder, with its first child as the image; otherwise the child is both.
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

        public override void InitHandlers()
        {
            if (mButton != null)
            {
                // Removing the handler before adding it keeps a single subscription even if
                // InitHandlers runs more than once.
                mButton.Click -= OnClick;
                mButton.Click += OnClick;
            }
        }
        void OnClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The click is reported as a forced cell change rather than acted on here.
            FireCellChanged(UpdateFlags.kForceUpdate);
        }

        /// <summary>
        /// The string is kept even without a text window, so CompareTo still has a key.
        /// </summary>
        public string Entry
        {
            get { return mString; }
            set
            {
                if (mText != null)
                    mText.Caption = value;
                mString = value;
            }
        }

        public bool EntryVisible
        {
            get { return mEntryVisible; }
            set
            {
                mEntryVisible = value;
                if (mText != null)
                    mText.Visible = mEntryVisible;
            }
        }

        public ThumbnailKey Thumbnail
        {
            set
            {
                if (mThumbnail != null && mThumbnail.Drawable is ImageDrawable)
                {
                    (mThumbnail.Drawable as ImageDrawable).Image = UIUtils.GetUIImageFromThumbnailKey(value);
                    mThumbnail.Invalidate();
                }
            }
        }

        public bool ThumbnailVisible
        {
            get { return mThumbnailVisible; }
            set
            {
                // Unlike ImageSize, this toggles the image window itself rather than its holder.
                mThumbnailVisible = value;
                if (mThumbnail != null)
                    mThumbnail.Visible = mThumbnailVisible;
            }
        }

        public string ButtonEntry
        {
            get { return mButtonString; }
            set
            {
                if (mButton != null)
                    mButton.Caption = value;
                mButtonString = value;
            }
        }

        public bool ButtonVisible
        {
            get { return mButtonVisible; }
            set
            {
                mButtonVisible = value;
                if (mButton != null)
                    mButton.Visible = mButtonVisible;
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
                // mHolder is set whenever mThumbnail is, so it is non-null here. Example: value 30
                // with a caption gives a holder from (3,-15) to (33,15) and moves the caption's
                // left edge to 38. Without a caption, the holder is centred, from (-15,-15) to
                // (15,15).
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

        public uint TextStyle
        {
            set
            {
                if (mText != null)
                    mText.TextStyle = value;
            }
        }

        /// <summary>
        /// Returns the thumbnail's own Position, while ThumbnailActualPosition maps its origin to
        /// screen coordinates. Both return (0, 0) without a thumbnail.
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
        /// Orders cells by the caption string only; an object of another type compares as equal.
        /// </summary>
        public override int CompareTo(object obj)
        {
            TableThumbTextButtonController o = obj as TableThumbTextButtonController;
            if (o != null)
            {
                return Sims3.SimIFace.EAText.Comparer.Compare(this.Entry, o.Entry);
            }
            return 0;
        }
    }
}
