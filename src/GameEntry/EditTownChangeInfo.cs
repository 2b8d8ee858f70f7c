/*
 * A modal dialog for editing the names and descriptions of a household, a lot, or both, for a
 * UIBinInfo, and saving them through EditTownModel. The constructor fills the text boxes from the
 * info according to BinType. Household-with-lot types show both panels, InWorldLot hides the
 * household panel, and any other type hides the lot panel, shrinking and re-centring the window.
 * Save stays disabled until some text changes. OnSaveClick writes the edits, sets mResult and
 * stops the modal loop, and Show then returns that result.
 */
namespace Sims3.UI.GameEntry
{
    using Sims3.SimIFace;

    internal class EditTownChangeInfo : ModalDialog
    {
        enum ControlIDs : uint
        {
            /// <summary>
            /// These are the IDs of the child windows in the SaveHousehold layout.
            /// </summary>
            SaveButton = 0xE7BE7DC1,
            CancelButton = 0xE7BE7DC2,
            HouseholdName = 0xE7BE7DC4,
            HouseholdDescription = 0xE7BE7DC5,
            LotName = 0xE7BE7DC6,
            LotDescription = 0xE0A94607,
            LotPanel = 0xE0A94608,
            HouseholdPanel = 0xE0A94609,
        }

        protected const string kLayoutName = "SaveHousehold";
        const int kWinExportID = 1;
        TextEdit mHouseholdName;
        TextEdit mHouseholdDescription;
        TextEdit mLotName;
        TextEdit mLotDescription;
        Button mCancelButton;
        Button mSaveButton;
        bool mResult;
        /// <summary>
        /// Source of the initial text and the object passed back to the model on save. Its BinType
        /// also decides which fields are saved and whether Save needs a household name.
        /// </summary>
        UIBinInfo mInfo;

        public static bool Show(UIBinInfo info)
        {
            bool result = false;
            using (EditTownChangeInfo saveNameDialog = new EditTownChangeInfo(info))
            {
                saveNameDialog.StartModal();
                result = saveNameDialog.mResult;
                saveNameDialog.Dispose();
            }
            return result;
        }

        EditTownChangeInfo(UIBinInfo info)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseTask)
        {
            mInfo = info;
            mHouseholdName = mModalDialogWindow.GetChildByID((uint)ControlIDs.HouseholdName, true) as TextEdit;
            mHouseholdDescription = mModalDialogWindow.GetChildByID((uint)ControlIDs.HouseholdDescription, true) as TextEdit;
            mLotName = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotName, true) as TextEdit;
            mLotDescription = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotDescription, true) as TextEdit;
            // The household name is capped at 24 characters for every bin type, even when its
            // panel is hidden.
            mHouseholdName.MaxTextLength = 24;

            mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            mSaveButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.SaveButton, true) as Button;

            // Both household-with-lot bin types show and wire all four fields.
            if (info.BinType == ExportBinType.HouseholdLot ||
                info.BinType == ExportBinType.InWorldHousehold)
            {
                mHouseholdName.Caption = info.HouseholdName;
                mHouseholdName.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                mHouseholdDescription.Caption = info.HouseholdBio;
                // Cursor index 0 opens the description at its start.
                mHouseholdDescription.CursorIndex = 0;
                mHouseholdDescription.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                mLotName.Caption = info.LotName;
                mLotName.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                mLotDescription.Caption = info.LotDescription;
                mLotDescription.CursorIndex = 0;
                mLotDescription.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
            }
            else if (info.BinType == ExportBinType.InWorldLot)
            {
                mLotName.Caption = info.LotName;
                mLotName.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                mLotDescription.Caption = info.LotDescription;
                mLotDescription.CursorIndex = 0;
                mLotDescription.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                // Hides the household panel and reduces the window height by that panel's height
                // before re-centring. For example, a 400-high window with a 150-high panel becomes
                // 250 high.
                WindowBase householdPanel = mModalDialogWindow.GetChildByID((uint)ControlIDs.HouseholdPanel, true);
                householdPanel.Visible = false;
                Rect rect = mModalDialogWindow.Area;
                rect.Height -= householdPanel.Area.Height;
                mModalDialogWindow.Area = rect;
                mModalDialogWindow.CenterInParent();
            }
            else
            {
                // Any other bin type is treated as household-only, and the lot panel is removed
                // the same way.
                mHouseholdName.Caption = info.HouseholdName;
                mHouseholdName.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                mHouseholdDescription.Caption = info.HouseholdBio;
                mHouseholdDescription.CursorIndex = 0;
                mHouseholdDescription.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextChange);
                WindowBase lotPanel = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotPanel, true);
                lotPanel.Visible = false;
                Rect rect = mModalDialogWindow.Area;
                rect.Height -= lotPanel.Area.Height;
                mModalDialogWindow.Area = rect;
                mModalDialogWindow.CenterInParent();
            }

            mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveClick);
            // Save starts disabled, and only OnTextChange enables it, so text that has never been
            // edited cannot be saved with this button.
            mSaveButton.Enabled = false;
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick);
            // Registers the Cancel and Save buttons as the base dialog's cancel and OK IDs.
            this.CancelID = (uint)ControlIDs.CancelButton;
            this.OkayID = (uint)ControlIDs.SaveButton;
        }

        void OnTextChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            // A lot-only bin can always be saved after an edit, while the other types need a
            // non-empty household name.
            mSaveButton.Enabled = (mInfo.BinType == ExportBinType.InWorldLot || mHouseholdName.Caption != string.Empty);
        }

        void OnSaveClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = true;
            IEditTownModel main = Responder.Instance.EditTownModel;
            // A lot-only bin saves just its lot name and description. Every other type passes all
            // four captions, whichever panel was hidden.
            if (mInfo.BinType == ExportBinType.InWorldLot)
            {
                main.SetLotDescription(mInfo, mLotName.Caption, mLotDescription.Caption);
            }
            else
            {
                main.SetHouseholdLotDescription(mInfo, mHouseholdName.Caption, mHouseholdDescription.Caption, mLotName.Caption, mLotDescription.Caption);
            }
            // Ends the StartModal call in Show, which then reads mResult.
            StopModal();
        }

        void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Cancel closes the dialog without calling the model.
            mResult = false;
            StopModal();
        }
    }
}
