/*
 * Shows a modal journal of the current Sim's celebrity status. The constructor reads the Sim's
 * info from the HUD model and fills in the title, thumbnail and okay button. PopulateContents then
 * shows the level star, the progress bar and the tracked stats text, and sizes the scrolling area
 * to fit. Show keeps a single instance in mDialog while the modal loop runs. Mouse wheel input
 * over the scrolling window moves its content in whole steps clamped to the scroll bar's range,
 * and OnEnd releases the layouts held in mScrollingLayouts when the dialog closes.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class CelebrityJournalDialog : ModalDialog 
    {
        /// <summary>
        /// Set only while Show is running the modal loop; a non-null value makes further Show calls
        /// return without opening a second dialog.
        /// </summary>
        private static CelebrityJournalDialog mDialog = null;

        /// <summary>
        /// Child window IDs passed to GetChildByID; they have to match the IDs in the dialog's
        /// layout.
        /// </summary>
        private enum ControlIDs : uint
        {
            OkayButton              = 0x5EF6BD1,
            SimThumbnail            = 0x5EF6BD2,
            DialogTitle             = 0x5EF6BD4,
            InfoWindow              = 0x5EF6BD7,
            ScrollWindow            = 0x5EF6BD8,
            ScrollingWindow         = 0x5EF6BD9,
            CelebrityLevelText      = 0x5EF6BE0,
            CelebrityLevelStars     = 0x5EF6BE1,
            TrackedStats            = 0x5EF6BE2,
            Autosizer               = 0x5EF6BF0,
            ProgressBar             = 0x9190B13
        }

        private FillBarController mProgressBarController;
        private Button mOkayButton;
        private Window mInfoWindow;
        private IHudModel mHudModel;
        private Rect mDefaultInfoArea;
        private ICelebrityJournalEntry mEntry;
        /// <summary>
        /// Layouts owned by the dialog; PopulateContents and OnEnd shut down the first one, dispose
        /// them all and clear the list.
        /// </summary>
        private List<Layout> mScrollingLayouts;
        private ScrollWindow mScrollWindow;
        private Window mScrollingWindow;

        // UI Layout
        private const string kLayoutName = "HUDCelebrityJournalDialog";

        // Export ID  - must match the attribute in the XML
        private const int kWinExportID = 1;

        /// <summary>
        /// Show the Dialog
        /// </summary>
        public static void Show()
        {
            if (mDialog == null)
            {
                // The using block disposes the dialog once StartModal returns, and mDialog is then
                // reset so a later Show can open a new one.
                using (mDialog = new CelebrityJournalDialog())
                {
                    mDialog.StartModal();
                }
                mDialog = null;
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public CelebrityJournalDialog() 
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, "CelebrityJournalModalDialog", true, UICategory.Dialogs)
        {
            //assign control handlers via c# events
            if (mModalDialogWindow != null)
            {
                mHudModel = HudController.Instance.Model;
                // Everything below depends on the HUD model; without one the dialog is constructed
                // but left unpopulated and is not made visible here.
                if (mHudModel != null)
                {
                    // populate with relevent information
                    SimInfo simInfo = mHudModel.GetCurrentSimInfo();
                    Text dialogTitle = mModalDialogWindow.GetChildByID((uint)ControlIDs.DialogTitle, false) as Text;
                    dialogTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/CelebrityJournal:DialogTitle", new object[]{simInfo.mName});

                    // The thumbnail is only filled when the window's drawable is an ImageDrawable
                    // and the Sim has a valid object GUID; otherwise the window keeps its layout
                    // state.
                    Window simThumbnail = mModalDialogWindow.GetChildByID((uint)ControlIDs.SimThumbnail, true) as Window;
                    ImageDrawable iDrawable = simThumbnail.Drawable as ImageDrawable;
                    if (iDrawable != null)
                    {
                        ObjectGuid objectId = simInfo.mGuid;
                        if (objectId != ObjectGuid.InvalidObjectGuid)
                        {
                            // Negative mood values are clamped to 0 before the thumbnail lookup,
                            // so -3 becomes 0 while 2 stays 2.
                            int mood = (int)simInfo.mMood;
                            if (mood < 0)
                            {
                                mood = 0;
                            }
                            ThumbnailKey thumb = mHudModel.GetThumbnailForGameObject(objectId, ThumbnailSize.Large, mood);
                            iDrawable.Image = UIManager.GetThumbnailImage(thumb);
                            simThumbnail.Invalidate();
                            simThumbnail.Visible = true;
                        }
                    }

                    mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.OkayButton, false) as Button;
                    mOkayButton.Click += OnOkayButtonClick;
                    // The base class gets the okay button's ID as both OkayID and SelectedID.
                    OkayID = mOkayButton.ID;
                    SelectedID = mOkayButton.ID;

                    mInfoWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.InfoWindow, false) as Window;
                    mDefaultInfoArea = mInfoWindow.Area;

                    mScrollingLayouts = new List<Layout>();
                    mScrollWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ScrollWindow, true) as ScrollWindow;
                    // One wheel step in ScrollingWindowMouseWheel moves the content by this many
                    // units.
                    mScrollWindow.VerticalScrollBar.ArrowDelta = 75;

                    mScrollingWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ScrollingWindow, true) as Window;
                    mScrollingWindow.MouseWheel += ScrollingWindowMouseWheel;

                    //populate the page
                    PopulateContents(simInfo);

                    // Make the dialog as small as possible
                    AutosizeBaseController autoSizer =
                        mModalDialogWindow.GetChildByID((uint)ControlIDs.Autosizer, true) as AutosizeBaseController;
                    // Autosizing runs after PopulateContents so it sees the final text; without an
                    // autosizer the layout's size is kept.
                    if (autoSizer != null)
                    {
                        autoSizer.AutosizeFields();
                    }

                    mModalDialogWindow.CenterInParent();
                    mModalDialogWindow.Visible = true;
                }

            }

        }

        private void PopulateContents(SimInfo simInfo)
        {
            // The info window is hidden while its contents change and is shown again at the end of
            // this method.
            mInfoWindow.Visible = false;
            // Content left scrolled up from an earlier pass is moved back so its top sits at 0.
            if (mScrollingWindow.Position.y < 0)
            {
                mScrollingWindow.Position = new Vector2(mScrollingWindow.Position.x, 0);
            }

            uint currentLevel = simInfo.mCelebrityLevel;

            //Display the right number of stars
            Window window = mModalDialogWindow.GetChildByID((uint)ControlIDs.CelebrityLevelStars, true) as Window;
            // Star windows are children with IDs 1 to 5. Only the one whose ID equals the level is
            // shown, so level 3 shows star 3 alone, and level 0 or anything above 5 shows none.
            for (uint i = 1; i <= 5; i++)
            {
                Window star = window.GetChildByID(i, false) as Window;
                star.Visible = (currentLevel > 0) && (currentLevel == i);
            }

            // Same ID as ControlIDs.ProgressBar. The bar is initialised to the range 0 to 1
            // starting at 0, so the progress value is read as a fraction of that range.
            mProgressBarController = mModalDialogWindow.GetChildByID(0x9190B13, true) as FillBarController;
            mProgressBarController.Initialize(0f, 1f, 0f);

            //adjust the progression bar to the correct setting and colour
            mProgressBarController.Value = simInfo.mCelebrityPointsProgress;
            // Level 5 gets its own bar colour; every lower level uses the other colour.
            if (currentLevel == 5)
            {
                mProgressBarController.MainColor = new Color(0xFFF7DF00);
            }
            else
            {
                mProgressBarController.MainColor = new Color(0xFF74E837);
            }

            //update the tracked stats
            Text trackedstats = mModalDialogWindow.GetChildByID((uint)ControlIDs.TrackedStats, true) as Text;

            // Descriptions are joined one per line. The newline is added only once the caption
            // already holds more than one character, so the first description gets no leading
            // separator. With no entry or no stats the caption stays empty.
            trackedstats.Caption = "";
            mEntry = mHudModel.CelebrityJournalEntry;
            if (mEntry != null && mEntry.TrackedStats != null)
            {
                foreach (ITrackedStat current in mEntry.TrackedStats)
                {
                    if (trackedstats.Caption.Length > 1)
                    {
                        trackedstats.Caption += "\n";
                    }
                    Text text = trackedstats; 
                    text.Caption = text.Caption + current.Description;
                }
            }

            // Screen position of the stats text's bottom edge, used below to size the scrolling
            // window.
            Vector2 bottomRight = trackedstats.WindowToScreen(trackedstats.Area.BottomRight);

            // Clear any previous layouts
            if (mScrollingLayouts.Count > 0)
            {
                // Only the first layout is shut down, then every layout is disposed and the list
                // is emptied.
                mScrollingLayouts[0].Shutdown();
            }
            foreach (Layout oppLayout in mScrollingLayouts)
            {
                oppLayout.Dispose();
            }
            mScrollingLayouts.Clear();

            Rect area = mScrollingWindow.Area;
            Vector2 topLeft = mScrollingWindow.WindowToScreen(area.TopLeft);
            // Height becomes the screen distance from the scrolling window's top to the stats
            // text's bottom, so scrolling covers all the text. For example, a top at y 200 and a
            // bottom at y 650 give 450. The scroll bar is then reset to the top.
            area.Height = bottomRight.y - topLeft.y;
            mScrollingWindow.Area = area;
            mScrollWindow.VerticalScrollBar.Value = 0;
            mScrollWindow.Update();

            mInfoWindow.Visible = true;

        }

        private void ScrollingWindowMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mScrollWindow.VerticalScrollBar.Visible)
            {
                // The wheel delta is turned into whole steps of 100 with the sign flipped: 240
                // gives -2 (up) and -120 gives 1 (down). Deltas smaller than 100 round to 0 and
                // are forced to one step in their direction, so 50 becomes -1.
                int scrollSteps = -(eventArgs.MouseWheelDelta / 100);
                if (scrollSteps == 0)
                {
                    scrollSteps = ((eventArgs.MouseWheelDelta < 0) ? 1 : -1);
                }
                // Nothing moves when the bar is already at the end in the direction of travel.
                if ((scrollSteps < 0 && !this.mScrollWindow.VerticalScrollBar.AtTop()) || (scrollSteps > 0 && !this.mScrollWindow.VerticalScrollBar.AtBottom()))
                {
                    int scrollDelta = scrollSteps * mScrollWindow.VerticalScrollBar.ArrowDelta;
                    // The step is clamped so Value plus delta stays between MinValue and
                    // UpperBoundValue minus VisibleRange. With Value 100, UpperBoundValue 400,
                    // VisibleRange 250 and two steps of 75, the 150 is cut to 50.
                    scrollDelta = ((mScrollWindow.VerticalScrollBar.Value + scrollDelta < mScrollWindow.VerticalScrollBar.MinValue) ? (mScrollWindow.VerticalScrollBar.MinValue - mScrollWindow.VerticalScrollBar.Value) : scrollDelta);
                    scrollDelta = ((mScrollWindow.VerticalScrollBar.Value + scrollDelta > mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange) ? (mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange - mScrollWindow.VerticalScrollBar.Value) : scrollDelta);
                    // Content moves opposite to the delta: a positive delta raises the window by
                    // that amount, and Update then refreshes the scroll window.
                    mScrollingWindow.Position = new Vector2(mScrollingWindow.Position.x, mScrollingWindow.Position.y - (float)scrollDelta);
                    mScrollWindow.Update();
                }
            }
        }

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        { 
            // Marks the click as handled and ends the dialog, passing the okay button's ID as the
            // end ID.
            eventArgs.Handled = true;
            EndDialog(sender.ID);
        }

        protected override bool OnEnd(uint endID)
        {
            // Same teardown as in PopulateContents, run when the dialog ends so no layout outlives
            // it.
            if (mScrollingLayouts.Count > 0)
            {
                mScrollingLayouts[0].Shutdown();
            }
            foreach (Layout oppLayout in this.mScrollingLayouts)
            {
                oppLayout.Dispose();
            }
            mScrollingLayouts.Clear();
            return true;
        }
    }
}
