/*
 * Modal confirmation dialog that shows a household and the lot it would merge into, and reports
 * whether the player chose to merge. Show builds the dialog, runs it modally and reads mResult
 * once StartModal returns. The constructor looks up the child controls and fills captions and both
 * thumbnails from the lot info, household name and bio included. It then wires the two buttons,
 * whose handlers set mResult and stop the modal loop.
 */
using Sims3.SimIFace;
using Sims3.UI;



namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// The layout key is defined here and the layout key and the Control IDs have to be sychronized to the resgroup file.
    /// </summary>
    public class PlayFlowConfirmMergePetHousehold : ModalDialog
    {
        protected const string kLayoutName = "PlayFlowConfirmMergePetHousehold";
        /// <summary>
        /// Export ID handed to the ModalDialog base together with kLayoutName.
        /// </summary>
        private const int kWinExportID = 0x0C2EBDB4;

        private UIBinInfo mLotToMergeInto;
        private UIBinInfo mPetOnlyHoushold;

        private Window mFamilyThumbnail;
        private Window mLotThumbnail;

        private Button mMergebutton;
        private Button mCancelButton;
        
        private Text mLotAddress;
        
        private TextEdit mLotDescription;

        private Text mHouseholdName;
        private TextEdit mHouseholdBio;
        private Text mLotSize;
        private TextEdit mLotName;
        private bool mResult;

        /// <summary>
        /// These values must match the control IDs in the layout. On a mismatch the 'as' casts in
        /// the constructor yield null, and the caption assignments then throw a
        /// NullReferenceException.
        /// </summary>
        enum ControlIDs : uint
        {
            FamilyThumbnail     = 0x00BFF001,
            MergeButton         = 0x00BFF103,
            CancelButton        = 0x00BFF104,
            LotAddress          = 0x36FC9732,
            HouseholdName       = 0x00BFF302,
            HouseholdBio        = 0x00BFF303,
            LotSize             = 0x00BFF304,
            LotDescription      = 0x36FC9734,
            LotName             = 0x36FC9733,
            LotThumbnail        = 0x36FC9731,
        }

        #region Dialog show
        
        /// <summary>
        /// Returns true only if OnPurchaseClick ran. If the modal loop ends any other way, result
        /// keeps its initial false.
        /// </summary>
        public static bool Show(UIBinInfo lotInfo, UIBinInfo petsToMerge)
        {
            bool result = false;
            using (PlayFlowConfirmMergePetHousehold dialog = new PlayFlowConfirmMergePetHousehold(lotInfo, petsToMerge))
            {
                dialog.StartModal();
                // Read after StartModal returns, so it holds whatever value the last button
                // handler stored.
                result = dialog.mResult;
                dialog.Dispose();
            }
            return result;
        }
        #endregion

        #region Dialog Constructors
        /// <summary>
        /// Order matters: every control must be looked up before RefreshThumbnail and the caption
        /// assignments below, because both dereference them.
        /// </summary>
        private PlayFlowConfirmMergePetHousehold(UIBinInfo lotInfo, UIBinInfo petsToMerge)            :
            base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseTask)
        {
            this.mLotToMergeInto = lotInfo;
            this.mPetOnlyHoushold = petsToMerge;

            this.mFamilyThumbnail = mModalDialogWindow.GetChildByID((uint)ControlIDs.FamilyThumbnail, true) as Window;
            this.mMergebutton = mModalDialogWindow.GetChildByID((uint)ControlIDs.MergeButton, true) as Button;
            this.mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;           

            this.mLotAddress = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotAddress, true) as Text;            
            
            this.mHouseholdName = mModalDialogWindow.GetChildByID((uint)ControlIDs.HouseholdName,true) as Text;
            this.mHouseholdBio = mModalDialogWindow.GetChildByID((uint)ControlIDs.HouseholdBio, true) as TextEdit;
            this.mLotSize = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotSize,true) as Text;
            this.mLotDescription = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotDescription, true) as TextEdit;
            this.mLotName = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotName, true) as TextEdit;
            this.mLotThumbnail = mModalDialogWindow.GetChildByID((uint)ControlIDs.LotThumbnail, true) as Window;

            // Runs after mLotToMergeInto and both thumbnail windows are assigned, because it reads
            // all three.
            this.RefreshThumbnail();
            
            this.mLotAddress.Caption = lotInfo.LotAddress;
            
            mHouseholdName.Caption = this.mLotToMergeInto.HouseholdName;
            mHouseholdBio.Caption = this.mLotToMergeInto.HouseholdBio;
            // Resets the caret to the start after replacing the text, as is done for the lot
            // description below.
            mHouseholdBio.CursorIndex = 0;
            // The lot dimensions are cast to int before formatting.
            mLotSize.Caption = UIUtils.FormatLotSize((int)lotInfo.LotSizeX, (int)lotInfo.LotSizeY);
            mLotDescription.Caption = lotInfo.LotDescription;
            mLotDescription.CursorIndex = 0;
            mLotName.Caption = lotInfo.LotName;
            
            this.mMergebutton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPurchaseClick);
            this.mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick);

            // Registers the two button IDs with the base dialog as its cancel and okay controls.
            this.CancelID = (uint)ControlIDs.CancelButton;
            this.OkayID = (uint)ControlIDs.MergeButton;
        }

        /// <summary>
        /// Confirms the merge: it records true first, so Show sees it once the modal loop stops.
        /// </summary>
        private void OnPurchaseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mResult = true;
            this.StopModal();
        }

        private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mResult = false;
            this.StopModal();
        }

        private void OnFurnishTypeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mMergebutton.Enabled = true;
        }
        #endregion private

        /// <summary>
        /// Does nothing when there is no lot info. The household thumbnail is keyed by HouseholdId
        /// and falls back to a bundled PNG, while the lot thumbnail is keyed by LotId and has no
        /// fallback image.
        /// </summary>
        private void RefreshThumbnail()
        {
            if (this.mLotToMergeInto != null)
            {
                ImageDrawable drawable = this.mFamilyThumbnail.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    ResourceKey key = new ResourceKey(this.mLotToMergeInto.HouseholdId, 0x0B3A415E, 0);
                    ThumbnailKey inKey = new ThumbnailKey(key, ThumbnailSize.Large);
                    ResourceKey defaultKey = ResourceKey.CreatePNGKey("game_entry_household_256", 0);
                    UIImage defaultImage = null;
                    // The fallback image is only loaded for a valid key; otherwise a null default
                    // is passed to GetThumbnailImage.
                    if (defaultKey != ResourceKey.kInvalidResourceKey)
                    {
                        defaultImage = UIManager.LoadUIImage(defaultKey);
                    }
                    drawable.Image = UIManager.GetThumbnailImage(inKey, defaultImage);
                }

                ImageDrawable drawable2 = this.mLotThumbnail.Drawable as ImageDrawable;
                if (drawable2 != null)
                {
                    // A LotId of ulong.MaxValue is treated as "no lot", so the image is cleared
                    // instead of looked up.
                    if (this.mLotToMergeInto.LotId != ulong.MaxValue)
                    {
                        ResourceKey key3 = new ResourceKey(this.mLotToMergeInto.LotId, 0x436FEE4C, 0);
                        ThumbnailKey inKey2 = new ThumbnailKey(key3, ThumbnailSize.Large);
                        drawable2.Image = UIManager.GetThumbnailImage(inKey2);
                    }
                    else
                    {
                        drawable2.Image = null;
                    }
                }
            }
        }
    }
}
