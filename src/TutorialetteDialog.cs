/*
 * Holds a modal help browser that lists every tutorialette from the tutorial model in a grid
 * sorted by localized name and pages through the selected one's text and images. The static Show
 * overloads create the dialog, either on a queued simulator task or inline, and keep one instance
 * in sDialog so another request is ignored while one is open. The constructor fills the grid,
 * pre-selects the entry whose mIndex matches the requested tutorial, and calls UpdatePage. From
 * then on, grid clicks, Next, Previous and UpdatePage share mCurrentTutorialetteData and
 * mCurrentPage, and OnEnd clears the static when the dialog closes.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;

namespace Sims3.UI
{
    public class TutorialetteDialog : ModalDialog
    {
        /// <summary>
        /// One page of a tutorialette: a localization key for the body text and a PNG name for the
        /// image.
        /// </summary>
        public class TutorialettePage
        {
            public string mText;
            public string mImage;

            public TutorialettePage(string text, string image)
            {
                mText = text;
                mImage = image;
            }
        }
        /// <summary>
        /// mIndex is the id matched against the defaultTutorial passed to Show.
        /// </summary>
        public class TutorialetteData
        {
            public string mName;
            public List<TutorialettePage> mPages;
            public int mIndex;
            /// <summary>
            /// Used in two ways: its highest set bit picks which icon is shown on the grid row, and
            /// cast to ProductVersion it picks the resource group that page images load from.
            /// </summary>
            public ulong mCodeVersionValidOn;

            public TutorialetteData(string name, List<TutorialettePage> pages, int index, ulong codeVersionValidOn)
            {
                mName = name;
                mPages = pages;
                mIndex = index;
                mCodeVersionValidOn = codeVersionValidOn;
            }
        }

        protected enum ControlID : uint
        {
            kOKButtonID = 2,
            kTitleText = 0x3,
            kProgressText = 0x4,
            kNextButton = 0x5,
            kPreviousButton = 0x6,
            kProgressWindow = 0x7,
            kImageWindow = 0x8,
            kTextWindow = 0x9,
            kGrid = 0x10,
            kGridText = 0xC0000011,
            kAlternateShade = 0xC0000012,
            kIcon = 0x1,
        }

        protected const string kLayoutName = "TutorialetteDialog";
        private const int kWinExportID = 0x00000002;

        /// <summary>
        /// Zero-based index into mCurrentTutorialetteData.mPages; reset to 0 whenever another
        /// tutorialette is picked.
        /// </summary>
        private int mCurrentPage;
        private TutorialetteData mCurrentTutorialetteData;
        private Button mPreviousButton;
        private Button mNextButton;
        private Text mTitleText;
        private Text mProgressText;
        private Text mBodyText;
        private Window mImageWindow;
        private Window mProgressWindow;
        private ILocalizationModel mLocalizer;

        /// <summary>
        /// The open dialog, or null; Show overloads ignore requests while it is set.
        /// </summary>
        private static TutorialetteDialog sDialog;

        public static void Show()
        {
            // Defers creation to a simulator task, so the caller does not block in StartModal.
            Simulator.AddObject(new OneShotFunctionTask(ShowTask));
        }

        public static void ShowTask()
        {
            if (EnableModalDialogs && sDialog == null)
            {
                // Passing -1 as the default selects an entry only if some tutorialette has mIndex
                // -1; otherwise the dialog opens with nothing selected.
                sDialog = new TutorialetteDialog(-1, PauseMode.PauseSimulator, true);
                sDialog.StartModal();
                // StartModal has returned here, so the dialog is closed and another can open.
                sDialog = null;
            }
        }

        public static void Show(int defaultTutorial)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ShowTaskArg, defaultTutorial));
        }

        public static void ShowTaskArg(object inObject)
        {
            // The task parameter arrives boxed and must be an int.
            ShowTask((int)inObject);
        }

        public static void ShowTask(int defaultTutorial)
        {
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new TutorialetteDialog(defaultTutorial, PauseMode.PauseSimulator,true);
                sDialog.StartModal();
                sDialog = null;
            }
        }

        public static void Show(int defaultTutorial, PauseMode pausemode)
        {
            // Unlike the overloads above, these run in the caller's context and block there in
            // StartModal.
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new TutorialetteDialog(defaultTutorial, pausemode,true);
                sDialog.StartModal();
                // With NoPause the static is not cleared here; OnEnd clears it when the dialog
                // ends.
                if (pausemode != PauseMode.NoPause)
                {
                    sDialog = null;
                }
            }
        }
        public static void Show(int defaultTutorial, PauseMode pausemode, bool modal)
        {
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new TutorialetteDialog(defaultTutorial, pausemode, modal);
                sDialog.StartModal();
                if (pausemode != PauseMode.NoPause)
                {
                    sDialog = null;
                }
            }
        }

        public static TutorialetteDialog Instance
        {
            get { return sDialog; }
        }

        /// <summary>
        /// When modal is false, the base receives false in both boolean positions and the Popup
        /// category instead of GenericHelp.
        /// </summary>
        public TutorialetteDialog(int defaultTutorial, PauseMode pauseMode, bool modal)
            : base(kLayoutName, kWinExportID, modal, pauseMode, "Tutorialette", modal, (modal ? UICategory.GenericHelp : UICategory.Popup))
        {
            this.mEnableBackgroundDarkening = true;

            if (this.mModalDialogWindow != null)
            {
                this.mModalDialogWindow.CenterInParent();

                mCurrentPage = 0;
                // Must be assigned before the sort below, because GetLocalizedString reads it.
                mLocalizer = Responder.Instance.LocalizationModel;

                mNextButton = this.mModalDialogWindow.GetChildByID((uint)ControlID.kNextButton, true) as Button;
                mNextButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnNextClick);

                mPreviousButton = this.mModalDialogWindow.GetChildByID((uint)ControlID.kPreviousButton, true) as Button;
                mPreviousButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPreviousClick);

                mTitleText = this.mModalDialogWindow.GetChildByID((uint)ControlID.kTitleText, true) as Text;
                mProgressText = this.mModalDialogWindow.GetChildByID((uint)ControlID.kProgressText, true) as Text;
                mBodyText = this.mModalDialogWindow.GetChildByID((uint)ControlID.kTextWindow, true) as Text;
                mImageWindow = this.mModalDialogWindow.GetChildByID((uint)ControlID.kImageWindow, true) as Window;
                mProgressWindow = this.mModalDialogWindow.GetChildByID((uint)ControlID.kProgressWindow, true) as Window;

                Button closeMe = this.mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, true) as Button;
                if (closeMe != null)
                {
                    closeMe.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonClick);
                }

                List<TutorialetteData> tutorialettes = Responder.Instance.TutorialModel.Tutorialettes;
                // Rows are ordered by localized display name, so the grid position of an entry
                // does not match its mIndex.
                UIUtils.SortListAlphabetically(ref tutorialettes, GetLocalizedString);

                mCurrentTutorialetteData = null;
                ItemGrid BuyGrid = this.mModalDialogWindow.GetChildByID((uint)ControlID.kGrid, true) as ItemGrid;
                // add to grid
                int i = 0;
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("TutorialetteEntry", 0x0);
                foreach (TutorialetteData entry in tutorialettes)
                {

                    // Each row loads its own copy of the entry layout; a row whose window fails to
                    // load is skipped and does not advance i.
                    WindowBase entryWin = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
                    if (entryWin != null)
                    {
                        Text textBox = entryWin.GetChildByID((uint)ControlID.kGridText, true) as Text;
                        textBox.Caption = mLocalizer.LocalizeString(entry.mName);

                        // Rows 0, 2, 4… hide the alternate shade, so only odd rows are drawn
                        // shaded.
                        if (i % 2 == 0)
                        {
                            WindowBase shadeWin = entryWin.GetChildByID((uint)ControlID.kAlternateShade, true);
                            shadeWin.Visible = false;
                        }

                        uint iconID = 0;
                        // iconID becomes the bit length of mCodeVersionValidOn: 1 gives 1, 4
                        // (binary 100) gives 3, 6 gives 3, and 0 gives 0. The row shows the child
                        // with that ID, if one exists.
                        for (ulong codeVerValid = entry.mCodeVersionValidOn; codeVerValid != 0; codeVerValid /= 2)
                        {
                            iconID++;
                        }
                        WindowBase icon = entryWin.GetChildByID(iconID, true);
                        if (icon != null)
                        {
                            icon.Visible = true;
                        }

                        BuyGrid.AddItem(new ItemGridCellItem(entryWin, entry));

                        // i counts only rows actually added, so SelectedItem matches the grid
                        // index of the matched entry.
                        if (defaultTutorial == entry.mIndex)
                        {
                            mCurrentTutorialetteData = entry;
                            BuyGrid.SelectedItem = i;
                        }

                        i++;
                    }

                }
                BuyGrid.ShowSelectedItem(true);
                BuyGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnGridItemClicked);

                // Draws the first page of the pre-selected entry, or hides the progress bar if
                // none matched.
                UpdatePage();

                this.OkayID = (uint)ControlID.kOKButtonID;
                this.SelectedID = (uint)ControlID.kOKButtonID;

                this.mModalDialogWindow.Visible = true;
            }
        }

        private string GetLocalizedString(TutorialetteData data)
        {
            return mLocalizer.LocalizeString(data.mName);
        }

        private void UpdatePage()
        {
            if (mCurrentTutorialetteData != null)
            {
                // Assumes mCurrentPage is within the page list; the click handlers clamp it before
                // calling here.
                TutorialettePage page = mCurrentTutorialetteData.mPages[mCurrentPage];
                mBodyText.Caption = mLocalizer.LocalizeString(page.mText);
                ImageDrawable imageDraw = mImageWindow.Drawable as ImageDrawable;
                if (imageDraw != null)
                {
                    // The image is looked up in the resource group derived from the entry's
                    // code-version value, not a fixed group.
                    ResourceKey key2 = ResourceKey.CreatePNGKey(page.mImage, ResourceUtils.ProductVersionToGroupId((ProductVersion)(uint)mCurrentTutorialetteData.mCodeVersionValidOn));
                    imageDraw.Image = UIManager.LoadUIImage(key2);
                    mImageWindow.Invalidate();
                }
                // The progress bar is shown only for multi-page tutorialettes.
                mProgressWindow.Visible = (mCurrentTutorialetteData.mPages.Count > 1);
                mTitleText.Caption = mLocalizer.LocalizeString(mCurrentTutorialetteData.mName);
                // Shows a one-based position, e.g. mCurrentPage 0 of 3 pages reads "1/3".
                mProgressText.Caption = string.Format("{0}/{1}", EAText.GetNumberString(mCurrentPage + 1), EAText.GetNumberString(mCurrentTutorialetteData.mPages.Count));

                // Next is hidden on the last page and Previous on the first; a one-page entry
                // hides both.
                if (mCurrentPage == mCurrentTutorialetteData.mPages.Count - 1)
                {
                    mNextButton.Visible = false;
                }
                else
                {
                    mNextButton.Visible = true;
                }

                if (mCurrentPage == 0)
                {
                    mPreviousButton.Visible = false;
                }
                else
                {
                    mPreviousButton.Visible = true;
                }

                // Tells the tutorial model about every page shown, including the first page after
                // a selection.
                Responder.Instance.TutorialModel.OnPageUpdated(mCurrentTutorialetteData.mName, mCurrentPage, mCurrentTutorialetteData.mPages.Count);
            }
            else
            {
                // With no selection the body, image and title are left as they are; only the
                // progress bar is hidden.
                mProgressWindow.Visible = false;
            }
        }


        private void OnPreviousClick(WindowBase sender, Sims3.UI.UIButtonClickEventArgs eventArgs)
        {
            // Clamps at 0, so an extra Previous on the first page just redraws it.
            if (--mCurrentPage < 0)
            {
                mCurrentPage = 0;
            }
            UpdatePage();

            eventArgs.Handled = true;
        }


        private void OnNextClick(WindowBase sender, Sims3.UI.UIButtonClickEventArgs eventArgs)
        {
            int count = 0;
            if (mCurrentTutorialetteData != null)
            {
                count = mCurrentTutorialetteData.mPages.Count;
            }
            // Pages 0..2 of 3: Next on page 2 makes it 3, which equals the count, so it is set
            // back to 2.
            if (++mCurrentPage == count)
            {
                mCurrentPage = count - 1;
            }
            UpdatePage();

            eventArgs.Handled = true;
        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(eventArgs.ButtonID);
        }


        private void OnGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_tertiary_button");
            mCurrentPage = 0;
            // The row tag is the TutorialetteData added with the row in the constructor.
            mCurrentTutorialetteData = itemClicked.mTag as TutorialetteData;
            UpdatePage();
        }

        protected override bool OnEnd(uint controlID)
        {
            // Clearing the static here covers NoPause dialogs, which Show leaves set after
            // StartModal.
            sDialog = null;
            return true;
        }
    }
}
