/*
 * Shows a resort's name, description, lot thumbnail and star rating in a modal dialog, followed by
 * a scrollable list of its reviews, and lets the player rename the resort. The constructor loads
 * one review entry layout per review into the scrolling window, stacks them by height and grows
 * that window to fit. It keeps the layouts so OnEnd can shut them down and dispose them. Show
 * reports whether a rename happened through mReturnVal, which only DoRenameTask sets. Mouse-wheel
 * scrolling moves the scrolling window directly by whole arrow steps, clamped to the scroll bar's
 * range.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Resort
{
    public class ResortReviewDialog : ModalDialog
    {
        private enum ControlID
        {
            OkButton = 1,
            LotThumb,
            Name,
            Description,
            ScrollWindow,
            ScrollingWindow,
            RatingHolder,
            RenameButton,

            /// <summary>
            /// StarsStart through StarsEnd name five consecutive star controls that UpdateStars
            /// fills in order. AgeText through Bullet3 also count up by one.
            /// </summary>
            StarsStart = 16,
            StarsEnd = StarsStart+4,
            AgeText = 32,
            NameText,
            Bullet1,
            Bullet2,
            Bullet3,
            Autosizer = 48,
        }

        private const string kLayoutName = "ResortReviewDialog";
        private const int kExportId = 3;
        public const int kMaxResortNameLength = 30;

        private List<Layout> mScrollingLayouts;
        private ScrollWindow mScrollWindow;
        private Window mScrollingWindow;

        private Text mName;

        private IResortData mResortData;

        /// <summary>
        /// Set to true only after a non-empty rename has been applied; Show returns it.
        /// </summary>
        private bool mReturnVal;

        private static ResortReviewDialog sDialog;

        public ResortReviewDialog(ModalDialog.PauseMode pauseMode, IResortData resortData)
            : base(kLayoutName, kExportId, true, pauseMode, null, true, UICategory.Dialogs)
        {
            mResortData = resortData;

            Button button = (Button)mModalDialogWindow.GetChildByID( (uint)ControlID.OkButton, true );
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkClick);

            button = (Button)mModalDialogWindow.GetChildByID( (uint)ControlID.RenameButton, true );
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRenameClick);

            mName = (Text)mModalDialogWindow.GetChildByID( (uint)ControlID.Name, true );
            mName.Caption = resortData.Name;

            TextEdit desc = (TextEdit)mModalDialogWindow.GetChildByID( (uint)ControlID.Description, true);
            desc.Caption = resortData.Description;
            // Puts the cursor at the start so the description is shown from its beginning.
            desc.CursorIndex = 0;

            Window thumb = (Window)mModalDialogWindow.GetChildByID( (uint)ControlID.LotThumb, true );

            ImageDrawable id = thumb.Drawable as ImageDrawable;
            if (id != null)
            {
                id.Image = UIManager.GetThumbnailImage( resortData.LotThumbnail );
                thumb.Invalidate();

            }

            UpdateStars( mModalDialogWindow.GetChildByID( (uint)ControlID.RatingHolder, true ), resortData.Rating, (uint)ControlID.StarsStart );

            mScrollWindow = (ScrollWindow)mModalDialogWindow.GetChildByID( (uint)ControlID.ScrollWindow, true );
            // One scroll step moves 75 units, and the mouse-wheel handler multiplies this by its
            // row count.
            mScrollWindow.VerticalScrollBar.ArrowDelta = 75;
            mScrollingWindow = (Window)mModalDialogWindow.GetChildByID( (uint)ControlID.ScrollingWindow, true );
            mScrollingWindow.MouseWheel += ScrollingWindowMouseWheel;
            mScrollingLayouts = new List<Layout>();

            const float VPadding = 0f;

            float height = 0f;

            ILocalizationModel locmodel = Responder.Instance.LocalizationModel;

            List<IResortReviewData> reviews = resortData.GetReviews();
            int numReviews = reviews.Count;
            // Walks the reviews from last to first, so the last review in the list is shown at the
            // top.
            for (int i = numReviews - 1; i >= 0; i--)
            {
                IResortReviewData review = reviews[i];

                ResourceKey key = ResourceKey.CreateUILayoutKey( "ResortReviewEntry", 0 );
                Layout layout = UIManager.LoadLayoutAndAddToWindow( key, mScrollingWindow );

                if (layout != null)
                {
                    mScrollingLayouts.Add(layout);
                    Window entry = (Window)layout.GetWindowByExportID(1);
                    UpdateStars( entry.GetChildByID( (uint)ControlID.RatingHolder, true ), review.Rating, (uint)ControlID.StarsStart );

                    Text text = (Text)entry.GetChildByID( (uint)ControlID.NameText, true );
                    text.Caption = "-" + review.ReviewerName;
                    text = (Text)entry.GetChildByID( (uint)ControlID.AgeText, true );
                    // An age of zero gets its own string instead of the formatted age string.
                    if (review.Age == 0)
                    {
                        text.Caption = locmodel.LocalizeString( "Ui/Caption/ResortReviewDialog:ZeroAgeString" );
                    }
                    else
                    {
                        text.Caption = locmodel.LocalizeString("Ui/Caption/ResortReviewDialog:AgeString", review.Age);
                    }

                    List<IResortReviewPoint> points = review.ReviewPoints;
                    // Fills at most three bullets from the first three review points. A bullet
                    // with no point is hidden and blanked, and points past the third are not
                    // shown.
                    for (int k = 0; k < 3; k++)
                    {
                        text = (Text)entry.GetChildByID( (uint)(ControlID.Bullet1 + k), true );
                        if (points.Count > k)
                        {
                            IResortReviewPoint point = points[k];
                            // The lookup key is the point's base string with its index appended,
                            // localised with the point's gender flag.
                            text.Caption = locmodel.LocalizeString( point.IsFemale, point.BaseString + point.Index, new object[0] );
                        }
                        else
                        {
                            text.Visible = false;
                            text.Caption = string.Empty;
                        }
                    }

                    AutosizeBaseController autoSizer = (AutosizeBaseController)entry.GetChildByID( (uint)ControlID.Autosizer, true );
                    // Sizes the entry's fields to their text first, so the height read below
                    // already reflects the review's content.
                    autoSizer.AutosizeFields();

                    Rect area = entry.Area;
                    float height2 = area.Height;
                    // Places the entry at the running height and grows the scrolling window to end
                    // at its bottom. For example, entries 120 and 90 tall land at 0 and 120,
                    // leaving the window 210 tall.
                    area.SetPosition( 0, height );
                    area.Height = height2;
                    entry.Area = area;

                    height += height2 + VPadding;

                    area = mScrollingWindow.Area;
                    area.Height = height;
                    mScrollingWindow.Area = area;
                }
            }

            // Lets the scroll window take in the final content height.
            mScrollWindow.Update();

            mModalDialogWindow.CenterInParent();
        }

        public static bool Show( IResortData resortData)
        {
            if (ModalDialog.EnableModalDialogs)
            {
                // A second call while a review dialog is open returns false at once, as does any
                // call while modal dialogs are disabled.
                if (sDialog == null)
                {
                    sDialog = new ResortReviewDialog( ModalDialog.PauseMode.PauseSimulator, resortData );
                    sDialog.StartModal();
                    bool returnVal = sDialog.mReturnVal;
                    sDialog = null;
                    return returnVal;
                }
            }
            return false;
        }

        /// <summary>
        /// Treats rating as a count of half stars, two per full star, and fills stars from
        /// starStart upward. For example, 5 gives full, full, half, and 4 gives two full stars.
        /// Stars past the rating are left as they were. An odd rating returns when it reaches 1, so
        /// the unsigned subtraction never goes below zero.
        /// </summary>
        public static void UpdateStars( WindowBase window, uint rating, uint starStart)
        {
            uint indexOffset = 0;

            while (rating > 0)
            {
                Window star = (Window)window.GetChildByID( starStart + indexOffset++, true );

                if (rating == 1)
                {
                    star.SetImage( "resort_i_half_star" );
                    return;
                }
                else
                {
                    star.SetImage( "resort_i_full_star" );
                }

                rating -= 2;
            }
        }

        private void OnOkClick( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            OnTriggerOk();
        }

        private void OnRenameClick( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            // The rename prompt runs as a one-shot simulator task instead of inside the click
            // handler.
            Simulator.AddObject( new OneShotFunctionTask( DoRenameTask ) );
        }

        private void DoRenameTask()
        {
            // Offers the current name as the default and caps input at kMaxResortNameLength
            // characters. An empty or null result leaves everything unchanged.
            string name = StringInputDialog.Show( null, Responder.Instance.LocalizationModel.LocalizeString( "Ui/Caption/ResortReviewDialog:EnterNewNameTitle" ), mResortData.Name, false, kMaxResortNameLength );

            if (!string.IsNullOrEmpty( name ))
            {
                mReturnVal = true;

                mResortData.ChangeName( name );

                // Updates the caption here because the dialog stays open after renaming.
                mName.Caption = name;
            }
        }

        protected override bool OnEnd( uint endID )
        {
            // Shuts down and disposes every review layout the constructor loaded, then empties the
            // list, before allowing the dialog to end.
            foreach (Layout layout in mScrollingLayouts)
            {
                layout.Shutdown();
                layout.Dispose();
            }

            mScrollingLayouts.Clear();

            return true;
        }

        private void ScrollingWindowMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mScrollWindow.VerticalScrollBar.Visible)
            {
                // Converts the wheel delta to rows, where a positive row count scrolls down. For
                // example, -240 gives 2 rows, while a small delta such as 40 divides to 0 and is
                // forced to one row up.
                int numRows = -(eventArgs.MouseWheelDelta / 100);

                if (numRows == 0)
                {
                    numRows = eventArgs.MouseWheelDelta < 0 ? 1 : -1;
                }

                // Scrolls only when the bar is not already at the end in that direction.
                if ((numRows < 0 && !mScrollWindow.VerticalScrollBar.AtTop()) || (numRows > 0 && !mScrollWindow.VerticalScrollBar.AtBottom()))
                {
                    int delta = numRows * mScrollWindow.VerticalScrollBar.ArrowDelta;
                    // Clamps the step so the new value stays between MinValue and UpperBoundValue
                    // minus VisibleRange. For example, value 250, upper bound 500, visible range
                    // 200 and a 75 step give 50.
                    delta = mScrollWindow.VerticalScrollBar.Value + delta < mScrollWindow.VerticalScrollBar.MinValue ? mScrollWindow.VerticalScrollBar.MinValue - mScrollWindow.VerticalScrollBar.Value : delta;
                    delta = mScrollWindow.VerticalScrollBar.Value + delta > mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange ? mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange - mScrollWindow.VerticalScrollBar.Value : delta;

                    // Moving the window up by delta scrolls its content, and Update is then called
                    // so the scroll window reflects the new position.
                    mScrollingWindow.Position = new Vector2( mScrollingWindow.Position.x, mScrollingWindow.Position.y - delta );

                    mScrollWindow.Update();
                }
            }
        }
    }
}
