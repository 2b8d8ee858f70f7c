/*
 * Modal shop where the player spends ancient coins on adventure rewards that are gated by visa
 * level in the current world. The constructor wires the reward table and buttons, fills the grid
 * with one row controller per reward from the HUD model, and centers the window. Selection changes
 * update mRewardToBuy, which the accept button and double-click use to buy through
 * CompletePurchase. CompletePurchase starts an icon animation carrying PurchaseHelper, deducts the
 * coins and re-checks every row's availability. Show keeps a static instance so that a second
 * dialog cannot open, and OnEnd stops the music and unhooks the button handlers.
 */
using Sims3.UI;
using Sims3.SimIFace;
using System;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public class AdventureRewardsShopDialog : ModalDialog
    {
        #region Constants
        private const String kLayoutName = "HUDAdventureRewardsShopDialog";
        #endregion

        #region Constructors
        /// <summary>
        /// All setup depends on the base having created mModalDialogWindow from the layout. If it
        /// is null, no controls are looked up and the window is never shown.
        /// </summary>
        public AdventureRewardsShopDialog()
            :base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator)
        {
            if (mModalDialogWindow != null)
            {
                mHudModel = HudController.Instance.Model;

                // Stored in a static field, so each new dialog replaces the list that
                // RepopulateGrid reads.
                mStoreItemList = mHudModel.AllAvailableAdventureRewards;

                // get the table container
                mRewardInventoryTable = mModalDialogWindow.GetChildByID((uint)ControlID.TraitInventoryTable, true) as TableContainer;

                // -1 means nothing is selected; OnSelectionChanged and the purchase handlers treat
                // any negative index the same way.
                mRewardInventoryTable.SelectedItem = -1;

                mRewardInventoryTable.TableChanged += new TableContainer.TableChangedEventHandler(OnTableChanged);
                mRewardInventoryTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnSelectionChanged);
                mRewardInventoryTable.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(OnItemDoubleClicked);
                mRewardInventoryTable.ToolTipUseDefault = false;
                mRewardInventoryTable.ToolTipStartTime = 0.1f;

                // get the total funds label
                mTotalFundsText = mModalDialogWindow.GetChildByID((uint)ControlID.TotalFundsText, true) as Text;
                // Called right after the lookup, because UpdateFunds writes to mTotalFundsText.
                UpdateFunds(mHudModel.CurrentAncientCoins);

                // get the visa level label
                mVisaLevelText = mModalDialogWindow.GetChildByID((uint)ControlID.VisaLevelText, true) as Text;
                UpdateVisaLevel(mHudModel.GetVisaLevel(GameUtils.GetCurrentWorld()));
                
                // the accept button.
                mAcceptListButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptListButton, true) as Button;
                mAcceptListButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClick);

                // get the close button
                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;
                mCloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClose);

                // Must follow the assignment of mHudModel, because building the rows calls
                // IsRewardDisabled, which reads coins and visa level from the model.
                this.RepopulateGrid();

                // found actual window size.
                Rect orgWinRect = mModalDialogWindow.Area;
                float actWinWidth = orgWinRect.BottomRight.x - orgWinRect.TopLeft.x;
                float actWinHeight = orgWinRect.BottomRight.y - orgWinRect.TopLeft.y;

                // found the parent's area (aka the screen size)
                Rect orgParentRect = mModalDialogWindow.Parent.Area;
                float parentWidth = orgParentRect.BottomRight.x - orgParentRect.TopLeft.x;
                float parentHeight = orgParentRect.BottomRight.y - orgParentRect.TopLeft.y;

                // Centering example: a 1024x768 parent and a 600x400 window give winX = 212 and
                // winY = 184, which the upward offset then makes 134.
                float winX = (float)Math.Round((parentWidth - actWinWidth) / 2);
                float winY = (float)Math.Round((parentHeight - actWinHeight) / 2);
                // offset upwards from center
                winY -= 50; 

                // set the area, centered on the screen
                Rect winRect = new Rect(winX, winY,
                                         winX + actWinWidth, winY + actWinHeight);
                mModalDialogWindow.Area = winRect;
                // sort by the visa level column
                mRewardInventoryTable.Sort(1);
                mModalDialogWindow.Visible = true;
            }
        }
        #endregion

        #region Enums
        enum ControlID : uint
        {
            CloseButton = 0x03E4E800,
            TraitInventoryTable = 0x03E4E810,
            SimBust = 0x03E4E813,
            AcceptListButton = 0x03E4E822,
            ClearListButton = 0x03E4E823,
            TotalFundsText = 0x03E4E825,
            VisaLevelText = 0x03E4E826,
        }
        #endregion

        #region Attributes
        private const int kWinExportID = 0x00000001;

        private IHudModel mHudModel;
        private Button mCloseButton;
        private TableContainer mRewardInventoryTable;

        private Button mAcceptListButton;

        private Text mTotalFundsText;
        
        private Text mVisaLevelText;

        private static List<IUIAdventureReward> mStoreItemList;
        /// <summary>
        /// Handle returned by Audio.StartSound in Show. 0 means no sound was started, and OnEnd
        /// skips stopping it in that case.
        /// </summary>
        static UInt32 mBackgroundMusicHandle = 0;
        #endregion

        #region Methods
        /// <summary>
        /// mDialog stays set for the whole modal loop and is cleared afterwards, so a second Show
        /// call during that time returns at once. The using block disposes the dialog when
        /// StartModal returns.
        /// </summary>
        public static void Show()
        {
            // Prevent opening this dialog twice.
            if (mDialog == null)
            {
                using (mDialog = new AdventureRewardsShopDialog())
                {
                    mBackgroundMusicHandle = Audio.StartSound("music_mode_map");
                    mDialog.StartModal();
                }
                mDialog = null;
            }
        }

        private static string Localize(string instring)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(instring);
        }

        static AdventureRewardsShopDialog mDialog = null;

        /// <summary>
        /// Index of the selected row, or -1 when there is none. OnTableChanged resets it and
        /// OnSelectionChanged sets it.
        /// </summary>
        int mRewardToBuy = -1;

        /// <summary>
        /// Empties the table, then adds one row per reward in mStoreItemList. Disabled is set after
        /// AddRow, from the current coin balance and visa level.
        /// </summary>
        private void RepopulateGrid()
        {
            this.mRewardInventoryTable.Clear();
            this.mRewardInventoryTable.Flush();

            foreach (IUIAdventureReward reward in mStoreItemList)
            {
                TableRow row = mRewardInventoryTable.CreateRow();
                AdventureRewardStoreInventoryRowController view = new AdventureRewardStoreInventoryRowController(row, this.mRewardInventoryTable, reward);
                row.RowController = view;

                this.mRewardInventoryTable.AddRow(row);
                view.Disabled = IsRewardDisabled(reward);
            }
        }

        /// <summary>
        /// Runs after coins change. It re-evaluates each row, and if the selected row now reports
        /// CoinCount or VisaLevel, it clears the selection and disables accept so the row cannot be
        /// bought again.
        /// </summary>
        private void RefreshGridItemAvailablity()
        {
            // update row availability
            for (int i = 0; i < this.mRewardInventoryTable.NumberRows; i++)
            {
                TableRow row = mRewardInventoryTable.GetRow(i);
                AdventureRewardStoreInventoryRowController controller = row.RowController as AdventureRewardStoreInventoryRowController;
                controller.Disabled = IsRewardDisabled(controller.ShopItem);

                if (controller.Disabled == RewardDisableType.CoinCount || controller.Disabled == RewardDisableType.VisaLevel)
                {
                    if (mRewardInventoryTable.IsRowSelected(i))
                    {
                        mRewardInventoryTable.ClearSelection();
                        mAcceptListButton.Enabled = false;
                    }
                }
            }
        }

        private void UpdateFunds(int funds)
        {
            this.mTotalFundsText.Caption = Responder.Instance.LocalizationModel.LocalizeString(
                "Ui/Caption/Hud/EP01/AdventureRewardsShopDialog:AvailableCoins", funds);
        }

        private void UpdateVisaLevel(int visaLevel)
        {
            this.mVisaLevelText.Caption = Responder.Instance.LocalizationModel.LocalizeString(
                "Ui/Caption/Hud/EP01/AdventureRewardsShopDialog:CurrentVisaLevel", visaLevel);
        }

        /// <summary>
        /// Each call checks one condition: a level of -1 skips the visa test, and a price of 0
        /// passes the coin test whenever the balance is at least 0. Example: a cost of 500 and
        /// level 3, with 300 coins and visa level 3, gives CoinCount only.
        /// </summary>
        private RewardDisableType IsRewardDisabled(IUIAdventureReward reward)
        {
            RewardDisableType type = RewardDisableType.None;
            if (!this.CanPurchaseItem(reward.AncientCoinCost, -1))
            {
                type = type | RewardDisableType.CoinCount;
            }
            if (!this.CanPurchaseItem(0, reward.VisaLevelRequired))
            {
                type = type | RewardDisableType.VisaLevel;
            }
            return type;
        }

        /// <summary>
        /// Subtracts sum from the current coins and writes the result to both the label and the
        /// model before RefreshGridItemAvailablity, which reads the new balance through
        /// CanPurchaseItem.
        /// </summary>
        private void CompletePurchase(int sum, AdventureRewardStoreInventoryRowController row, IUIAdventureReward reward)
        {
            Vector2 startLoc = row.IconLocation;
            Vector2 dest = Vector2.Invalid;
            dest = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.Inventory);
            // Moves the landing point 10 units to the right of the inventory tab position.
            dest.x += 10f;

            IconZoop.Zoop(
                null,
                UIUtils.GetUIImageFromThumbnailKey(row.ShopItem.ThumbKey),
                startLoc,
                dest,
                false, reward, 
                new FunctionWithParam(PurchaseHelper), 
                false);
            // Subtract funds from our total, since we're buying it.
            int newFunds = mHudModel.CurrentAncientCoins - sum;

            this.UpdateFunds(newFunds);
            mHudModel.CurrentAncientCoins = newFunds;

            this.RefreshGridItemAvailablity();

            Audio.StartSound("ui_lifetime_reward_buy");
        }

        /// <summary>
        /// Casts the tag back to the reward. If the model reports a successful purchase, it
        /// switches the HUD to the inventory and pulses the item with the asset id the model
        /// returned.
        /// </summary>
        private void PurchaseHelper(object tag)
        {
            IUIAdventureReward reward = tag as IUIAdventureReward;
            if (reward != null)
            {
                ObjectGuid assetId = ObjectGuid.InvalidObjectGuid;
                if (mHudModel.PurchaseAdventureReward(reward, ref assetId))
                {
                    HudController.SetInfoState(InfoState.Inventory);
                    InventoryPanel.Instance.PulseItem(assetId);
                }
            }
        }

        /// <summary>
        /// A visaLevelRequired of -1 disables the visa test. A price equal to the balance is
        /// allowed, because only a strictly greater price fails.
        /// </summary>
        private bool CanPurchaseItem(int price, int visaLevelRequired)
        {
            if (price > mHudModel.CurrentAncientCoins)
            {
                return false;
            }
            if (visaLevelRequired != -1 && visaLevelRequired > mHudModel.GetVisaLevel(GameUtils.GetCurrentWorld()))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Buys the double-clicked row, but only while some row is selected (mRewardToBuy &gt;= 0).
        /// Unlike accept, it re-checks price and visa level before buying.
        /// </summary>
        private void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
            int iPrice = 0;
            IUIAdventureReward rewardItem = null;
            int requiredVisaLevel = 0;
            
            AdventureRewardStoreInventoryRowController rowInfo = null;
            if (this.mRewardToBuy >= 0 && row != null)
            {
                rowInfo = row.RowController as AdventureRewardStoreInventoryRowController;
                if (rowInfo != null)
                {
                    rewardItem = rowInfo.ShopItem;
                    iPrice = rowInfo.PriceEach;
                    requiredVisaLevel = rowInfo.VisaLevel;
                }
            }

            if (rewardItem != null && this.CanPurchaseItem(iPrice, requiredVisaLevel))
            {
                this.CompletePurchase(iPrice, rowInfo, rewardItem);
            }
        }

        /// <summary>
        /// Any change to the table contents drops the selection and keeps accept disabled until a
        /// new row is selected.
        /// </summary>
        private void OnTableChanged()
        {
            this.mRewardToBuy = -1;
            this.mAcceptListButton.Enabled = false;
        }

        /// <summary>
        /// Enables accept only when the selected row passes both checks. With no selection, the
        /// defaults of 0 and 0 are tested instead, and OnAcceptClick then finds no row and buys
        /// nothing.
        /// </summary>
        private void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            int iPrice = 0;
            int requiredVisaLevel = 0;

            this.mRewardToBuy = this.mRewardInventoryTable.SelectedItem;
            if (this.mRewardToBuy >= 0)
            {
                TableRow row = this.mRewardInventoryTable.GetRow(this.mRewardToBuy);
                if (row != null)
                {
                    AdventureRewardStoreInventoryRowController rowInfo = row.RowController as AdventureRewardStoreInventoryRowController;
                    if (rowInfo != null)
                    {
                        iPrice = rowInfo.PriceEach;
                        requiredVisaLevel = rowInfo.VisaLevel;
                    }
                }
            }
            Audio.StartSound("ui_tertiary_button");
            this.mAcceptListButton.Enabled = this.CanPurchaseItem(iPrice, requiredVisaLevel);
        }

        /// <summary>
        /// Does not re-check price or visa level itself; it relies on accept being enabled only for
        /// a purchasable selection. Handled is set so the click is not processed further.
        /// </summary>
        private void OnAcceptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int iPrice = 0;
            IUIAdventureReward rewardItem = null;
            AdventureRewardStoreInventoryRowController view = null;
            if (this.mRewardToBuy >= 0)
            {
                TableRow row = this.mRewardInventoryTable.GetRow(this.mRewardToBuy);
                if (row != null)
                {
                    view = row.RowController as AdventureRewardStoreInventoryRowController;
                    if (view != null)
                    {
                        rewardItem = view.ShopItem;
                        iPrice = view.PriceEach;
                    }
                }
            }
            if (rewardItem != null)
            {
                this.CompletePurchase(iPrice, view, rewardItem);
            }
            eventArgs.Handled = true;
        }

        private void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.EndDialog(0);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Stops the music started in Show, if any, and detaches the two button handlers wired in
        /// the constructor.
        /// </summary>
        protected override bool OnEnd(uint ID)
        {
            if (mBackgroundMusicHandle != 0)
            {
                Audio.StopSound(mBackgroundMusicHandle);
            }
            this.mCloseButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnClose);
            this.mAcceptListButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClick);

            return true;
        }
        #endregion
    }
}
