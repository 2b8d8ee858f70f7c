/*
 * A modal dialog that lets the user pick a HouseboatSize from a combo box and reports whether OK
 * was pressed, writing the choice back through the ref argument. The public Show overloads fill in
 * defaults and pass everything to the private Show. That method builds the dialog, runs StartModal
 * and copies mHouseboatSize out only when Result is true. The constructor places the window, wires
 * both buttons and fills the combo box with localized size names, optionally with prices,
 * preselecting the current size. OnEnd reads the chosen entry's tag into mHouseboatSize and sets
 * the result only for the OK button.
 */
namespace Sims3.UI.GameEntry
{
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using System;

    public class ChangeHouseboatDialog : ModalDialog
    {
        const string kLayoutName = "ChangeHouseboatDialog";
        const int kWinExportID = 1;

        /// <summary>
        /// These are the IDs of the child windows in the dialog's layout.
        /// </summary>
        enum ControlID : uint
        {
            kComboBoxId = 0x00000004,
            kOKButtonID = 0x00000020,
            kCancelButtonID = 0x00000021,
            kTitleTextID = 0x00000005,
        }

        Button mOkButton;
        Button mCancelButton;
        ComboBox mCombo;
        /// <summary>
        /// Holds the incoming size until OK replaces it with the combo box choice.
        /// </summary>
        HouseboatSize mHouseboatSize;
        /// <summary>
        /// Becomes true only in OnEnd for the OK button, so Cancel or any other close leaves it
        /// false.
        /// </summary>
        bool mResult;
        bool mNoneIsSelectable;
        bool mShowPrices;

        public static bool Show(ref HouseboatSize currentSize)
        {
            // The position (-1,-1) asks the constructor to centre the dialog in its parent. This
            // overload also lets None be chosen and hides prices.
            return Show(true, ref currentSize, false, new Vector2(-1, -1), PauseMode.PauseSimulator);
        }

        public static bool Show(bool noneIsSelectable, ref HouseboatSize currentSize)
        {
            return Show(noneIsSelectable, ref currentSize, false, new Vector2(-1, -1), PauseMode.PauseSimulator);
        }

        public static bool Show(bool noneIsSelectable, ref HouseboatSize currentSize, bool showPrices)
        {
            return Show(noneIsSelectable, ref currentSize, showPrices, new Vector2(-1, -1), PauseMode.PauseSimulator);
        }

        static bool Show(bool noneIsSelectable, ref HouseboatSize currentSize, bool showPrices, Vector2 position, PauseMode pauseMode)
        {
            // When modal dialogs are disabled, returns false and leaves currentSize untouched.
            if (!ModalDialog.EnableModalDialogs)
                return false;

            // The using block disposes the dialog once the modal loop returns, after its result
            // has been read.
            using (ChangeHouseboatDialog dlg = new ChangeHouseboatDialog(noneIsSelectable, currentSize, showPrices, position, pauseMode))
            {
                dlg.StartModal();
                if (dlg.Result)
                {
                    currentSize = dlg.mHouseboatSize;
                    return true;
                }
                return false;
            }
        }

        public ChangeHouseboatDialog(bool noneIsSelectable, HouseboatSize currentSize, bool showPrices, Vector2 position, PauseMode pauseMode)
            : base(kLayoutName, kWinExportID, true, pauseMode)
        {
            // Without a modal window, no field, handler or ID is set up.
            if (mModalDialogWindow != null)
            {
                mShowPrices = showPrices;
                mHouseboatSize = currentSize;

                mCombo = mModalDialogWindow.GetChildByID((uint)ControlID.kComboBoxId, true) as ComboBox;
                mNoneIsSelectable = noneIsSelectable;

                Rect rect = mModalDialogWindow.Area;
                float width = rect.BottomRight.x - rect.TopLeft.x;
                float height = rect.BottomRight.y - rect.TopLeft.y;
                float x = position.x;
                float y = position.y;
                // Centring happens only when both coordinates are negative. For example, a 300x200
                // dialog in a 1024x768 parent lands at (362,284). A single negative coordinate is
                // used as given.
                if ((x < 0) && (y < 0))
                {
                    Rect rect2 = mModalDialogWindow.Parent.Area;
                    float parentWidth = rect2.BottomRight.x - rect2.TopLeft.x;
                    float parentHeight = rect2.BottomRight.y - rect2.TopLeft.y;
                    x = (float)Math.Round((double)((parentWidth - width) / 2f));
                    y = (float)Math.Round((double)((parentHeight - height) / 2f));
                }
                // Set moves the rectangle to (x,y) while keeping the dialog's own width and
                // height.
                rect.Set(x, y, x + width, y + height);
                mModalDialogWindow.Area = rect;
                mOkButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
                if (mOkButton != null)
                {
                    mOkButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                }
                mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
                if (mCancelButton != null)
                {
                    mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                }
                PopulateComboBox();
                // Records the OK and Cancel IDs with the base dialog, and SelectedID starts on OK.
                this.OkayID = (uint)ControlID.kOKButtonID;
                this.SelectedID = this.OkayID;
                this.CancelID = (uint)ControlID.kCancelButtonID;
            }
        }

        /// <summary>
        /// Walks every HouseboatSize value in Enum.GetValues order. None is skipped unless
        /// mNoneIsSelectable is set. The localization key ends with the enum name, and a price is
        /// never appended to None. Each size is stored as its entry's tag, so OnEnd can cast it
        /// back. If the current size is not listed, CurrentSelection is not changed here.
        /// </summary>
        void PopulateComboBox()
        {
            mCombo.ValueList.Clear();
            foreach (HouseboatSize size in Enum.GetValues(typeof(HouseboatSize)))
            {
                if (mNoneIsSelectable || (size != HouseboatSize.None))
                {
                    string caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Island/Houseboat:HouseboatSize" + size.ToString(), new object[0]);
                    if (mShowPrices && (size != HouseboatSize.None))
                    {
                        HouseboatInfo info = HouseboatUtils.GetInfo(size);
                        caption = caption + " (" + UIUtils.FormatMoney((int)info.Price) + ")";
                    }
                    mCombo.ValueList.Add(caption, size);
                    if (size == mHouseboatSize)
                    {
                        // The entry just added is the last one, so Count - 1 is its index.
                        mCombo.CurrentSelection = (uint)(mCombo.ValueList.Count - 1);
                    }
                }
            }
            mCombo.Invalidate();
        }

        public bool Result
        {
            get { return mResult; }
        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Marks the click handled and passes the clicked button's ID to EndDialog, which is
            // the same ID that OnEnd compares against kOKButtonID.
            eventArgs.Handled = true;
            this.EndDialog(sender.ID);
        }

        protected override bool OnEnd(uint buttonID)
        {
            if (buttonID == (uint)ControlID.kOKButtonID)
            {
                // The tag at the selected index is the HouseboatSize that PopulateComboBox stored
                // with that caption.
                HouseboatSize tag = (HouseboatSize)mCombo.EntryTags[(int)mCombo.CurrentSelection];
                mHouseboatSize = tag;
                mResult = true;
            }
            return true;
        }
    }
}
