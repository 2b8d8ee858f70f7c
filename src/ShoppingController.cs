using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI
{
    public partial class ShoppingController : Window
    {
        #region Members

        /// <summary>
        /// Pairs a category key from the store item dictionary with the tab's tooltip text, shown
        /// as the inventory title while that tab is selected.
        /// </summary>
        private class Sort
        {
            #region Members

            public string mTag;
            public string mTitle;

            #endregion

            #region Constructor

            public Sort(string tag, string title)
            {
                mTag = tag;
                mTitle = title;
            }

            #endregion
        }

        /// <summary>
        /// Shop mode. ByItem and ByRecipe share the buy cart and the item limits, while BySell
        /// drops the total item cap and uses the sell quantity limit per row.
        /// </summary>
        private enum BuyType : uint
        {
            ByItem,
            ByRecipe,
            BySell,
        }

        /// <summary>
        /// Export IDs of child windows in the "Shop" layout. Each value must match the layout, or
        /// GetChildByID returns null and the cast field stays null.
        /// </summary>
        private enum ControlID : uint
        {
            #region TSODESIGN_CONST_NO_PROJECTS

            CloseButton             = 0x05E4E800,
            ByItemButton            = 0x05E4E801,
            ByRecipeButton          = 0x05E4E802,
            BySellButton            = 0x05E4E803,
            BuyingMask              = 0x05E4E805,
            ItemGrid                = 0x05E4E810,
            InventoryTabContainer   = 0x05E4E811,
            StoreInventoryTitle     = 0x05E4E812,
            ShopModeText            = 0x05E4E813,
            AddOneButton            = 0x05E4E814,
            StoreNameText           = 0x05E4E815,
            ShoppingCartTable       = 0x05E4E820,
            TotalText               = 0x05E4E821,
            AcceptListButton        = 0x05E4E822,
            ClearListButton         = 0x05E4E823,
            CartTitleText           = 0x05E4E824,
            TotalFundsText          = 0x05E4E825,
            CartListTabHolder       = 0x05E4E826,
            CurrentCartButton       = 0x05E4E828,
            CurrentCartWindow       = 0x05E4E829,
            SaveButton              = 0x05E4E82A,
            SavedRunningTotalText   = 0x05E4E830,
            SendListToCartButton    = 0x05E4E831,
            SavedShoppingListTable  = 0x05E4E832,
            SavedListWindow         = 0x05E4E833,
            SavedListButton         = 0x05E4E834,
            DeleteListButton        = 0x05E4E835,
            SimThumbnailWindow      = 0x05AC1606,
            TooltipAnchorWIndow     = 0x05AC1607

            #endregion
        }

        /// <summary>
        /// Counts only in buy modes; CanAddToTotalCount and UpdateTotalCount always accept changes
        /// in sell mode.
        /// </summary>
        [Tunable, TunableComment("The maximum total shopping items that can be placed in shopping cart")]
        public static int kMaxBuyableItems = 500;
        [Tunable, TunableComment("The maximum number of items of one type that can be bought")]
        public static int kMaxIndividualBuyCount = 100;
        [Tunable, TunableComment("The maximum number of items of one type that can be sold")]
        public static int kMaxIndividualSellCount = 999;

        /// <summary>
        /// Trigger code compared in OnTriggerDown to close the dialog the same way as the close
        /// button.
        /// </summary>
        private const uint kESCTriggerID = 0x042B0001;
        private IShoppingModel mShoppingModel = null;
        Button mCloseButton = null;
        Button mByItemButton = null;
        Button mByRecipeButton = null;
        Button mBySellButton = null;
        Window mBuyingMask = null;
        TableContainer mStoreTable = null;
        TabContainer mInventoryTabContainer = null;
        Text mStoreInventoryTitle = null;
        Text mShopModeText = null;
        Button mAddItemButton = null;
        TableContainer mShoppingCartTable = null;
        Text mTotalText = null;
        Button mPurchaseListButton = null;
        Button mClearListButton = null;
        Text mCartTitleText = null;
        Text mTotalFundsText = null;
        Window mCartListTabHolder = null;
        Window mCurrentCartWindow = null;
        Button mSaveButton = null;
        Text mSavedRunningTotalText = null;
        Button mSendListToCartButton = null;
        TableContainer mSavedShoppingListTable = null;
        Window mSavedListWindow = null;
        Button mDeleteListButton = null;
        Button mCurrentCartButton = null;
        Button mSavedListButton = null;

        Sort mSort = null;
        BuyType mBuyType = BuyType.ByItem;
        ObjectGuid mCustomer = ObjectGuid.InvalidObjectGuid;
        uint mTriggerHandle;
        Vector2 mTooltipPosition = new Vector2( 0, 0 );
        int mTotalItems;
        int mLastSelectedRowIndex = -1;

        // 'To sell list' is a Dictionary (Key = ToSellPriceAndID, Value = number of item). Used for Sell List
        Dictionary<string, int> mToSellListCount;
        // 'To sell list' is a List (List of each item you want to sell). Used for Sell List
        List<ISellableUIItem> mToSellList;
        // 'To buy list' is a Map (Key = the item you want to buy, Value = number of of that said item). Used for Buy List
        Dictionary<IShopItem, int> mToBuyList;
        /// <summary>
        /// Statics hold the single open dialog and the data passed to Load, so the static helpers
        /// can reach them without an instance.
        /// </summary>
        static Layout sLayout = null;
        static ShoppingController sController = null;
        static Dictionary<string, List<IShoppingUIItem>> mStoreItemDictionary = null;
        static List<IShoppingUIRecipe> mRecipeList = null;
        static List<ISellableUIItem> mSellableInventory = null;
        static List<IShopItem> mLoadedCart = null;
        /// <summary>
        /// Valid only while the dialog is modal. Hide and EndModal test it so the modal stack is
        /// popped only once.
        /// </summary>
        static ObjectGuid mCurrentTask = ObjectGuid.InvalidObjectGuid;
        static bool mbSortedByDefault = true;
        /// <summary>
        /// Keeps OnShopCartChanged from hooking a second Tick handler before the pending cart sort
        /// has run.
        /// </summary>
        bool mbCartDirty = false;
        #endregion

        #region Constructor

        public ShoppingController(uint winHandle)
            : base(winHandle)
        {
        }

        #endregion

        #region Properties

        internal static ShoppingController Instance
        {
            get { return sController; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores the store data in statics, loads the layout and shows the dialog modally. Returns
        /// false, with sLayout cleared, when the layout or its export 1 window cannot be obtained.
        /// A null loadedCart becomes an empty list, so later code can enumerate and clear
        /// mLoadedCart without a null check.
        /// </summary>
        static public bool Load(Dictionary<string, List<IShoppingUIItem>> storeItemDictionary, List<IShoppingUIRecipe> recipeList,
            List<IShopItem> loadedCart, IShopItem couponItem, string simName, ObjectGuid customer, bool sortedByDefault)
        {
            mStoreItemDictionary = storeItemDictionary;
            mRecipeList = recipeList;
            mbSortedByDefault = sortedByDefault;

            if (loadedCart != null)
            {
                mLoadedCart = loadedCart;
            }
            else
            {
               mLoadedCart = new List<IShopItem>();
            }

            // Init runs while the layout loads, and it reads the statics set above, so they have
            // to be assigned first.
            ResourceKey key = ResourceKey.CreateUILayoutKey("Shop", 0x00000000);
            sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Dialogs);
            if (sLayout != null)
            {
                sController = sLayout.GetWindowByExportID(1) as ShoppingController;
                if (sController != null)
                {
                    sController.CenterInParent();
                    sController.SetupCustomer( customer, simName );
                    // A coupon, if one is given, goes into the cart before the modal starts, so
                    // the shopper sees it right away.
                    sController.AddCouponItems(couponItem);

                    Audio.StartSound("ui_hardwindow_open");

                    BeginModal();
                    return true;
                }
                else
                {
					// A layout without a ShoppingController as export 1 is torn down, so no
					// half-built dialog stays attached.
					sLayout.Shutdown();
					sLayout.Dispose();
					sLayout = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the item lists in place before dropping them. mStoreItemDictionary must not be
        /// null here, because Unload does not check it.
        /// </summary>
        static public void Unload()
        {
            foreach (List<IShoppingUIItem> listIter in mStoreItemDictionary.Values)
            {
                listIter.Clear();
            }
            mStoreItemDictionary.Clear();

            if (mRecipeList != null)
            {
                mRecipeList.Clear();
            }

            sController = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        public static void Show()
        {
            if (sController != null)
            {
                sController.Visible = true;
            }
        }

        /// <summary>
        /// Hides the dialog. It leaves modal state only if BeginModal recorded a task, and it
        /// clears that task so EndModal does not pop a second time.
        /// </summary>
        public static void Hide()
        {
            if (sController != null)
            {
                // Make sure we reset the cursor to the default, incase we are in the middle of moving an item.
                UIManager.SetOverrideCursor( 0x0 );

                sController.Visible = false;
                if (mCurrentTask.IsValid)
                {
                    UIManager.PopModal(sController);
                    UIManager.EndModal(sController);
                    mCurrentTask = ObjectGuid.InvalidObjectGuid;


                    UIManager.DarkenBackground(false);
                }
            }
        }

        /// <summary>
        /// Order matters: the window must be visible before it is pushed as modal, and the current
        /// task is recorded so Hide knows a modal is active.
        /// </summary>
        static void BeginModal()
        {
            Show();

            UIManager.PushModal(sController);
            UIManager.BeginModal(sController);
            mCurrentTask = Simulator.CurrentTask;
            GameUtils.Pause();

            UIManager.DarkenBackground(true);
        }

        static void EndModal()
        {
            UIManager.PopModal(sController);
            UIManager.EndModal(sController);

            if (mCurrentTask.IsValid)
                mCurrentTask = ObjectGuid.InvalidObjectGuid;

            GameUtils.Unpause();

            UIManager.DarkenBackground(false);
        }

        /// <summary>
        /// Static entry points for row controllers. Each one does nothing and returns false when no
        /// dialog is open.
        /// </summary>
        public static bool CanAddItems(int delta)
        {
            if (sController != null)
            {
                return sController.CanAddToTotalCount(delta);
            }

            return false;
        }

        /// <summary>
        /// Call this when a 'clickable' changes a la user selects a new Sim to be the customer on the Picker dialog.
        /// </summary>
        public static bool UpdateTotalItems(int delta)
        {
            if (sController != null)
            {
                return sController.UpdateTotalCount(delta);
            }

            return false;
        }

        /// <summary>
        /// Called when a cart row's quantity changes, so the matching store row can show the
        /// remaining count.
        /// </summary>
        public static void ItemQuantityChanged(IShopItem item, int quantityInCart)
        {
            if (sController != null)
            {
                sController.UpdateInventoryRow(item, quantityInCart);
            }
        }

        public static void RecountItem()
        {
            if (sController != null)
            {
                sController.RecountTotalCount();
            }
        }

        public static bool IsInSellMode()
        {
            return ((sController != null) && (sController.mBuyType == BuyType.BySell));
        }

        static private string Localize(string instring)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(instring);
        }

        /// <summary>
        /// Buy mode only accepts the change if the new total is at most kMaxBuyableItems. For
        /// example, a total of 498 with a delta of 3 gives 501 and is refused.
        /// </summary>
        bool CanAddToTotalCount(int delta)
        {
            if (mBuyType == BuyType.BySell)
            {
                //We can always add to the to sell list(1=>999).
                return true;
            }

            int newTotal = mTotalItems + (int)delta;
            return (newTotal <= kMaxBuyableItems);
        }

        /// <summary>
        /// Applies delta only when the cap is not exceeded, and never lets the total go below zero.
        /// The add button tooltip is refreshed even when the change is refused.
        /// </summary>
        bool UpdateTotalCount(int delta)
        {
            bool bRetVal = false;
            if (mBuyType == BuyType.BySell)
            {
                //Don't care if we go over too much (1 => 999).
                return true;
            }

            int newTotal = mTotalItems + (int)delta;
            //Can only add to the total if we are<= kMaxBuyableItems.
            if (newTotal <= kMaxBuyableItems)
            {
                mTotalItems += delta;
                // A negative delta larger than the current total could push it below zero, so the
                // total is clamped at zero.
                if (mTotalItems < 0)
                {
                    mTotalItems = 0;
                }
                bRetVal = true;
            }

            UpdateAddButtonTooltip(mTotalItems >= kMaxBuyableItems);

            return bRetVal;
        }

        // Used when the cart is updated from 'outside' (a la customer is set from the picker).
        void RecountTotalCount()
        {
            if (mBuyType == BuyType.BySell)
            {
                return;
            }

            mTotalItems = 0;
            int rows = mShoppingCartTable.NumberRows;
            for (int i = 0; i < rows; ++i)
            {
                TableRow row = mShoppingCartTable.GetRow(i);
                if (row == null)
                {
                    // GetRow returns null past the last row, so the loop stops early if NumberRows
                    // overstates the count.
                    break;
                }

                ShoppingRowController rowController = row.RowController as ShoppingRowController;
                if (rowController != null)
                {
                    mTotalItems += (int)rowController.Quantity;
                }
            }

            UpdateAddButtonTooltip((mTotalItems >= kMaxBuyableItems));
        }

        void SetupCustomer(ObjectGuid customerGuid, string customerName)
        {
            mCustomer = customerGuid;

            // The thumbnail window and its drawable are cast without a null check, so the layout
            // must provide an ImageDrawable here.
            Window customerThumbnailWindow = GetChildByID((uint)ControlID.SimThumbnailWindow, true) as Window;
            (customerThumbnailWindow.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(Responder.Instance.HudModel.GetThumbnailForGameObject(customerGuid));
            customerThumbnailWindow.Invalidate();

            customerThumbnailWindow.TooltipText = customerName;
        }

        void AddCouponItems(IShopItem coupon)
        {
            if (coupon != null)
            {
                AddItem(coupon, 1);
            }
        }

        /// <summary>
        /// Only limited-quantity items and sell-mode rows keep a remaining count in the store
        /// table. Other items show no stock, so there is nothing to refresh for them.
        /// </summary>
        void UpdateInventoryRow(IShopItem item, int quantityInCart)
        {
            if ((mBuyType == BuyType.BySell) || (item is ILimitedQuantityShopUIItem))
            {
                // Sell rows are keyed by the store ID followed by the price, so copies with the
                // same ID but a different price get separate rows.
                string idAndprice = item.StoreUIItemID.ToString() + item.ActualPrice;
                int numRows = mStoreTable.NumberRows;
                for (int i = 0; i < numRows; ++i)
                {
                    TableRow row = mStoreTable.GetRow(i);
                    if (row == null)
                    {
                        break;
                    }

                    ShopInventoryRowController rowController = row.RowController as ShopInventoryRowController;
                    if (rowController != null)
                    {
                        if (idAndprice.Equals(rowController.IdentifierKey))
                        {
                            // The remaining count is the available count minus the quantity in the
                            // cart, for example 5 available and 2 in the cart leave 3.
                            rowController.Quantity = rowController.AvailableCount - quantityInCart;
                        }

                        if (item is ILimitedQuantityShopUIItem)
                        {
                            // Limited-quantity items are matched by reference, because only sell
                            // rows have an IdentifierKey.
                            if (item == rowController.ShopItem)
                            {
                                rowController.Quantity = rowController.AvailableCount - quantityInCart;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds every control, wires events and fills the tabs. mShoppingModel is dereferenced
        /// later without a check, so a model must be present.
        /// </summary>
        public override void Init()
        {
            mShoppingModel = Responder.Instance.ShoppingModel;

            if (mShoppingModel != null)
            {
                mShoppingModel.EnterShoppingMode();
            }

            mSellableInventory = mShoppingModel.CreateSellableObjectsList();

            mCloseButton = GetChildByID((uint)ControlID.CloseButton, true) as Button;
            mCloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClose);

            mByItemButton = GetChildByID((uint)ControlID.ByItemButton, true) as Button;
            if (mByItemButton != null)
            {
                mByItemButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopTypeClick);
                mByItemButton.Selected = true;
            }

            mByRecipeButton = GetChildByID((uint)ControlID.ByRecipeButton, true) as Button;
            if (mByRecipeButton != null)
            {
                mByRecipeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopTypeClick);
            }

            // The recipe button's area is saved before anything moves, so the sell button can take
            // over that slot when there are no recipes.
            Rect temp = mByRecipeButton.Area;

            //It there are no recipes, we need to hide the by recipe tab when shopping.
            if (mRecipeList == null)
            {
                mByRecipeButton.Visible = false;
            }

            mBySellButton = GetChildByID((uint)ControlID.BySellButton, true) as Button;
            if (mBySellButton != null)
            {
                mBySellButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShopTypeClick);
            }

            // Switch the position of buttons if we don't have recipes because we
            // choose half the size for these buttons.
            if (mRecipeList == null)
            {
                mBySellButton.Area = temp;
            }

            //Hide sell tab if necessary.
            mBySellButton.Visible = !mShoppingModel.HideSellTab;
            // Change caption in case we're consigning.
            if(mShoppingModel.IsConsignment)
            {
                mBySellButton.Caption = Localize("UI/Caption/Shopping:Consign"); //"Consign";
                mBySellButton.TooltipText = Localize("UI/Caption/Shopping:Consign"); //"Consign";
            }

            mBuyingMask = GetChildByID((uint)ControlID.BuyingMask, true) as Window;

            mStoreTable = GetChildByID((uint)ControlID.ItemGrid, true) as TableContainer;
            mStoreTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnItemClicked);
            mStoreTable.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(OnItemDoubleClick);
            // Sets the initial sort on column 1 before any rows are added.
            mStoreTable.Sort(1);

            mInventoryTabContainer = GetChildByID((uint)ControlID.InventoryTabContainer, true) as TabContainer;
            mInventoryTabContainer.TabSelect += new TabContainer.TabSelectHandler(OnInventoryTabSelect);

            mStoreInventoryTitle = GetChildByID((uint)ControlID.StoreInventoryTitle, true) as Text;

            mShopModeText = GetChildByID((uint)ControlID.ShopModeText, true) as Text;

            mAddItemButton = GetChildByID((uint)ControlID.AddOneButton, true) as Button;
            if (mAddItemButton != null)
            {
                mAddItemButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAddToCartClick);
                mAddItemButton.Enabled = false;
            }

            mShoppingCartTable = GetChildByID((uint)ControlID.ShoppingCartTable, true) as TableContainer;
            mShoppingCartTable.TableChanged += new TableContainer.TableChangedEventHandler(OnShopCartChanged);
            mShoppingCartTable.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(OnCartItemDoubleClicked);

            mTotalText = GetChildByID((uint)ControlID.TotalText, true) as Text;
            mTotalText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:Total", 0);
            // "Total: 0";

            mTotalFundsText = GetChildByID((uint)ControlID.TotalFundsText, true) as Text;
            UpdateFunds(mShoppingModel.TotalFunds);

            mPurchaseListButton = GetChildByID((uint)ControlID.AcceptListButton, true) as Button;
            mPurchaseListButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptListClick);

            mClearListButton = GetChildByID((uint)ControlID.ClearListButton, true) as Button;
            mClearListButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClearListClick);

            mCartTitleText = GetChildByID((uint)ControlID.CartTitleText, true) as Text;

            mCartListTabHolder = GetChildByID((uint)ControlID.CartListTabHolder, true) as Window;

            mCurrentCartWindow = GetChildByID((uint)ControlID.CurrentCartWindow, true) as Window;

            mSaveButton = GetChildByID((uint)ControlID.SaveButton, true) as Button;
            mSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSave);

            mSavedRunningTotalText = GetChildByID((uint)ControlID.SavedRunningTotalText, true) as Text;

            mSendListToCartButton = GetChildByID((uint)ControlID.SendListToCartButton, true) as Button;
            mSendListToCartButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSendListToCart);

            mSavedShoppingListTable = GetChildByID((uint)ControlID.SavedShoppingListTable, true) as TableContainer;

            mSavedListWindow = GetChildByID((uint)ControlID.SavedListWindow, true) as Window;

            mCurrentCartButton = GetChildByID((uint)ControlID.CurrentCartButton, true) as Button;
            mCurrentCartButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCartTypeSelect);

            mSavedListButton = GetChildByID((uint)ControlID.SavedListButton, true) as Button;
            mSavedListButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCartTypeSelect);

            mDeleteListButton = GetChildByID((uint)ControlID.DeleteListButton, true) as Button;
            mDeleteListButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteListButtonClick);

            Text storeName = GetChildByID((uint)ControlID.StoreNameText, true) as Text;
            if (storeName != null)
            {
                storeName.Caption = mShoppingModel.StoreName;
                storeName.AutoSize(true);
            }

            Window tooltipAnchorWindow = GetChildByID((uint)ControlID.TooltipAnchorWIndow, true) as Window;
            // The anchor position is turned into screen coordinates once here. BookItemTooltip
            // places every book tooltip at this point.
            mTooltipPosition = WindowToScreen(tooltipAnchorWindow.Position);

            mTotalItems = 0;

            // Tabs must exist before the first populate, because AddInventoryTab sets mSort, the
            // default category.
            InitCatagories();

            // Setup our map/list used fot buying and selling, and make sure we show what is in our cart (usually when we set up our store,
            // we will have nothing to repopulate).
            mToSellListCount = new Dictionary<string, int>();
            mToSellList = new List<ISellableUIItem>();
            mToBuyList = new Dictionary<IShopItem, int>();


           // In the case a sale or something, when we repopulate it will lear the loaded cart and throw us into the 'basic' store setup
           // (ie the above are snot loaded and thus don't have to be 'reloaded').
            RepopulateSavedCartTable();

            UpdateVisiblities();
            UpdateButtons();

            // A permanent modal hook that lets the escape trigger arrive in OnTriggerDown.
            mTriggerHandle = AddModalTriggerHook("OKCancelDialog", TriggerActivationMode.kPermanent, 18);
            TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
        }

        /// <summary>
        /// Removes every handler added in Init, plus the Tick handlers that a pending sort or buy
        /// may have left hooked, so nothing calls back into a disposed window.
        /// </summary>
        public override void Dispose()
        {
            mShoppingCartTable.Clear();
            mStoreTable.Clear();
            mSavedShoppingListTable.Clear();

            mCloseButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnClose);
            mByItemButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnShopTypeClick);
            mByRecipeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnShopTypeClick);
            mBySellButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnShopTypeClick);
            mStoreTable.SelectionChanged -= new UIEventHandler<UISelectionChangeEventArgs>(OnItemClicked);
            mStoreTable.ItemDoubleClicked -= new TableContainer.ItemGridItemClickedEventHandler(OnItemDoubleClick);
            mInventoryTabContainer.TabSelect -= new TabContainer.TabSelectHandler(OnInventoryTabSelect);
            mAddItemButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnAddToCartClick);
            mShoppingCartTable.TableChanged -= new TableContainer.TableChangedEventHandler(OnShopCartChanged);
            mShoppingCartTable.ItemDoubleClicked -= new TableContainer.ItemGridItemClickedEventHandler(OnCartItemDoubleClicked);
            mPurchaseListButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnAcceptListClick);
            mClearListButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnClearListClick);
            mSaveButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnSave);
            mSendListToCartButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnSendListToCart);

            RemoveTriggerHook(mTriggerHandle);
            TriggerDown -= new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
            Tick -= new UIEventHandler<UIEventArgs>(BuyMaskTick);
            Tick -= new UIEventHandler<UIEventArgs>(ShopCartChangedTick);

            base.Dispose();
        }

        /// <summary>
        /// Adds one tab per category in mStoreItemDictionary, with "All" always first. It returns
        /// with no tabs if the ShopTabs XML is missing. GetElementsByTagName(...)[0] gives null for
        /// an unknown tag, and AddInventoryTab then falls back to the raw tag.
        /// </summary>
        void InitCatagories()
        {
            XmlDocument shopTabs = Simulator.LoadXML("ShopTabs");
            if (shopTabs == null) return;

            XmlElement tabs = shopTabs.GetElementsByTagName("ShopTabs")[0] as XmlElement;

            XmlElement xmlTabs;

            //Load up all tabs.
            if (mStoreItemDictionary.ContainsKey("All"))
            {
                xmlTabs = tabs.GetElementsByTagName("All")[0] as XmlElement;
                AddInventoryTab("All", xmlTabs);
            }

            foreach (KeyValuePair<String, List<IShoppingUIItem>> kvp in mStoreItemDictionary)
            {
                string tag = kvp.Key;
                if (tag != null && tag != "All")
                {
                    // get tab member with this name, and add it.
                    xmlTabs = tabs.GetElementsByTagName(tag)[0] as XmlElement;
                    AddInventoryTab(tag, xmlTabs);
                }
            }

            // With one category or none, a tab strip gives no choice, so it is hidden.
            if (mStoreItemDictionary.Count <= 1)
            {
                mInventoryTabContainer.Visible = false;
            }
        }

        /// <summary>
        /// The first tab added sets the default mSort, so "All", when it exists, is the initial
        /// category.
        /// </summary>
        void AddInventoryTab(string tag, XmlElement xmlTab)
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("FilterTabControlInstance", 0x00000000);
            TabControl tab = UIManager.LoadLayout(key).GetWindowByExportID((uint)1) as TabControl;

            mInventoryTabContainer.AddTab(tab);

            if (xmlTab != null)
            {
                tab.TooltipText = Localize(xmlTab.Attributes.GetNamedItem("localizedName").Value);

                string image = xmlTab.Attributes.GetNamedItem("image").Value;
                // An empty image name gives an all-zero resource key instead of a PNG key.
                ResourceKey imageKey = (image != string.Empty) ? ResourceKey.CreatePNGKey(image, 0) : new ResourceKey(0, 0, 0);
                tab.Icon = UIManager.LoadUIImage(imageKey);
            }
            else
            {
                tab.TooltipText = tag;
            }

            Sort sort = new Sort(tag, tab.TooltipText);
            if (mSort == null)
            {
                // Set a default sort,we need it..
                mSort = sort;
            }

            tab.Tag = sort;
        }

        /// <summary>
        /// Rebuilds the store table and the captions for the current mode. The table fills in
        /// batches of 10 through BeginPopulating.
        /// </summary>
        void RepopulateShopInventory()
        {
            // make stuff visible that may not be. Defaults are strings in case the list is empty.
            mTotalFundsText.Visible = true;
            mTotalText.Visible = true;

            // Base case setup the button to be disabled.
            mLastSelectedRowIndex = -1;

            switch (mBuyType)
            {
                case BuyType.ByItem:
                    {
                        // Make the Inventory visible if it isn't(incase you came from the recipe tab where it is no longer visible).
                        if (mInventoryTabContainer.Visible == false && mStoreItemDictionary.Count > 1)
                        {
                            mInventoryTabContainer.Visible = true;
                        }

                        if (mSort != null)
                        {
                            mStoreInventoryTitle.Caption = mSort.mTitle;
                        }

                        mShopModeText.Caption = Localize("Ui/Caption/Shopping:ByItem"); /*"By Item";*/
                        mAddItemButton.Caption = Localize("Ui/Caption/Shopping:AddToCart"); /* "Add to Cart";*/
                        mPurchaseListButton.Caption = Localize("Ui/Caption/Shopping/Cart:Buy"); //"Buy";
                        mCartTitleText.Caption = Localize("Ui/Caption/Shopping/Cart:ShoppingCart");

                        // Clear the store inventory table
                        mStoreTable.Clear();


                        // allow this by default. set it to not sortable if we want to always be in same order.
                        mStoreTable.Sortable = mbSortedByDefault;

                        // Looks up the selected category. mSort.mTag always comes from a key of
                        // this dictionary, because tabs are built from its keys.
                        if ((mStoreItemDictionary.Count > 0) && (mSort != null))
                        {
                            // start the populating the table by cruising thru the list
                            mStoreTable.BeginPopulating(CreateShoppingUIRow, mStoreItemDictionary[mSort.mTag], 10);
                        }

                        break;
                    }
                case BuyType.ByRecipe:
                    {
                        // Recipe doesn't have the fitlers choices.
                        if (mInventoryTabContainer.Visible)
                        {
                            mInventoryTabContainer.Visible = false;
                        }

                        mStoreInventoryTitle.Caption = Localize("Ui/Caption/Shopping:Recipes");
                        mShopModeText.Caption = Localize("Ui/Caption/Shopping:ByRecipe");
                        mAddItemButton.Caption = Localize("Ui/Caption/Shopping:AddToCart"); // "Add to Cart";
                        mPurchaseListButton.Caption = Localize("Ui/Caption/Shopping/Cart:Buy"); //"Buy";
                        mCartTitleText.Caption = Localize("Ui/Caption/Shopping/Cart:ShoppingCart");

                        // Clear the store inventory table
                        mStoreTable.Clear();

                        // Allow the tables to be sortable if configured to.
                        mStoreTable.Sortable = mbSortedByDefault;

                        // start populating the table by cruising thru the list
                        mStoreTable.BeginPopulating(CreateRecipeUIRow, mRecipeList, 10);

                        break;
                    }
                case BuyType.BySell:
                    {
                        // Sell doesn't have the fitlers choices.
                        if (mInventoryTabContainer.Visible)
                        {
                            mInventoryTabContainer.Visible = false;
                        }

                        // Update the Current cart to show we are on the 'sell' tab now.
                        UpdateCartWindow(ControlID.CurrentCartButton);

                        // Consignment hides the funds and the total, since no money changes hands
                        // at once.
                        if (mShoppingModel.IsConsignment)
                        {
                            mTotalFundsText.Visible = false;
                            mTotalText.Visible = false;
                            mStoreInventoryTitle.Caption = Localize("Ui/Caption/Shopping:ConsignableItems");
                            mShopModeText.Caption = Localize("Ui/Caption/Shopping:Consign");
                            mAddItemButton.Caption = Localize("Ui/Caption/Shopping:AddToConsignList");
                            mPurchaseListButton.Caption = Localize("Ui/Caption/Shopping/Cart:ConsignItems");
                            mCartTitleText.Caption = Localize("Ui/Caption/Shopping/Cart:ListToConsign");
                        }
                        else
                        {
                            mStoreInventoryTitle.Caption = Localize("Ui/Caption/Shopping:SellableItems");
                            mShopModeText.Caption = Localize("Ui/Caption/Shopping:Sell");
                            mAddItemButton.Caption = Localize("Ui/Caption/Shopping:AddToSellList");
                            mPurchaseListButton.Caption = Localize("Ui/Caption/Shopping/Cart:SellItems");
                            mCartTitleText.Caption = Localize("Ui/Caption/Shopping/Cart:ListToSell");
                        }
                        mAddItemButton.TooltipText = mAddItemButton.Caption;

                        // Clear the store inventory table
                        mStoreTable.Clear();

                        // Allow the table to be sorted.
                        mStoreTable.Sortable = true;


                        // Go thru our list, and since we show 1 object 'N' of times remove duplicates that are the same in the 'To Sell Table'
                        // so we don't give the player the opportunity to sell the same thing twice in the table.
                        Dictionary<string, ISellableUIItem> uniqueTable = new Dictionary<string, ISellableUIItem>();
                        foreach (ISellableUIItem item in mSellableInventory)
                        {
                            // The string is the 'store id' (model name) + the price(incase  there are more than one of the 'store id' (model name) in a sale go on for example)
                            string idAndprice = item.StoreUIItemID.ToString() + item.ActualPrice;
                            if (uniqueTable.ContainsKey(idAndprice) == false)
                            {
                                // Add the item
                                uniqueTable.Add(idAndprice, item);

                                //1 Since there is only one of these in this case.
                                uniqueTable[idAndprice].NumInInventory = 1;
                            }
                            else
                            {
                                // We already have one of these in the 'To Sell Table' so we just increment the inventory for this item.
                                uniqueTable[idAndprice].NumInInventory++;
                            }
                        }

                        // start the populating the store with the sellable objects by cruising the new 'unique' table.
                        mStoreTable.BeginPopulating(CreateSellableUIRow, uniqueTable.Values, 10);
                        break;
                    }
            }

            UpdateVisiblities();

            UpdateButtons();
        }

        // Helper method to create a store row for a shopping item.
        bool CreateShoppingUIRow(TableContainer table, TableRow newRow, object context)
        {
            IShoppingUIItem shoppingUIItem = context as IShoppingUIItem;
            if (context != null && shoppingUIItem != null)
            {
                ShopInventoryRowController rowController = new ShopInventoryRowController(newRow, mStoreTable, shoppingUIItem, false);

                ILimitedQuantityShopUIItem limitedQuantityItem = shoppingUIItem as ILimitedQuantityShopUIItem;
                if (limitedQuantityItem != null)
                {
                    int quantityInCart = 0;

                    // A cart restored by a mode switch may already hold some of this item, so the
                    // row shows stock minus the cart quantity.
                    if (mToBuyList.Count > 0)
                    {
                        // Since we are loading a remembered cart, the item we lookup may actually
                        // be cart item, so get the item in the cart.
                        mToBuyList.TryGetValue((IShopItem)shoppingUIItem, out quantityInCart);
                    }
                   
                    rowController.AvailableCount = limitedQuantityItem.Quantity;
                    rowController.Quantity = limitedQuantityItem.Quantity - quantityInCart;
                    rowController.HideQuantityText = limitedQuantityItem.HideQuantity;
                }

                newRow.RowController = rowController;
                mStoreTable.AddRow(newRow);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as CreateShoppingUIRow but for recipes, and without the hide-quantity flag.
        /// </summary>
        bool CreateRecipeUIRow(TableContainer table, TableRow newRow, object context)
        {
            IShoppingUIRecipe shoppingUIRecipe = context as IShoppingUIRecipe;
            if (context != null && shoppingUIRecipe != null)
            {
                ShopInventoryRowController rowController = new ShopInventoryRowController(newRow, mStoreTable, shoppingUIRecipe, false);

                ILimitedQuantityShopUIItem limitedQuantityItem = shoppingUIRecipe as ILimitedQuantityShopUIItem;
                if (limitedQuantityItem != null)
                {
                    int quantityInCart = 0;

                    if (mToBuyList.Count > 0)
                    {
                        // Since we are loading a remembered cart, the item we lookup may actually
                        // be cart item, so get the item in the cart.
                        mToBuyList.TryGetValue((IShopItem)shoppingUIRecipe, out quantityInCart);
                    }

                    rowController.AvailableCount = limitedQuantityItem.Quantity;
                    rowController.Quantity = limitedQuantityItem.Quantity - quantityInCart;
                }

                newRow.RowController = rowController;
                mStoreTable.AddRow(newRow);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sell rows take their stock from the merged NumInInventory and subtract what the sell
        /// list already holds under the same ID and price key.
        /// </summary>
        bool CreateSellableUIRow(TableContainer table, TableRow newRow, object context)
        {
            ISellableUIItem sellableUIShopItem = context as ISellableUIItem;
            if (context != null && sellableUIShopItem != null)
            {
                // Remember 'To sell list count' is a Dictionary of ItemStoreIDAndPrice/quantityInCart
                string idAndprice = sellableUIShopItem.StoreUIItemID.ToString() + sellableUIShopItem.ActualPrice;

                int quantityInCart = 0;
              
                if (mToSellListCount.Count > 0)
                {
                    // Dups could especially happen 'after' the store first gets populated and you have added before into the cart,
                    // so we can't just declare 'qunatity = 0' at first.
                    mToSellListCount.TryGetValue(idAndprice, out quantityInCart);
                }

                ShopInventoryRowController rowController = new ShopInventoryRowController(newRow, mStoreTable, sellableUIShopItem, false);
                rowController.IdentifierKey = idAndprice;
                rowController.AvailableCount = sellableUIShopItem.NumInInventory;
                rowController.Quantity = sellableUIShopItem.NumInInventory - quantityInCart;

                newRow.RowController = rowController;
                mStoreTable.AddRow(newRow);
                return true;
            }
            return false;
        }

        /// <summary>
        /// At the cap, the selection is cleared and adding is disabled, so a stale selection cannot
        /// add more. Otherwise the tooltip is reset to the text for the current mode.
        /// </summary>
        void UpdateAddButtonTooltip(bool bMaxed)
        {
            if (bMaxed)
            {
                mStoreTable.SelectedItem = -1;
                mAddItemButton.Enabled = false;
                mLastSelectedRowIndex = -1;
                mAddItemButton.TooltipText = Localize("Ui/Tooltip/Shopping:MaxCartItem");
            }
            else
            {
                if (mBuyType == BuyType.BySell)
                {
                    if (mShoppingModel.IsConsignment)
                    {
                        mAddItemButton.TooltipText = Localize("Ui/Caption/Shopping:AddToConsignList");
                    }
                    else
                    {
                        mAddItemButton.TooltipText = Localize("Ui/Caption/Shopping:AddToSellList");
                    }
                }
                else
                {
                    mAddItemButton.TooltipText = Localize("Ui/Caption/Shopping:AddToCart");
                }
            }
        }

        /// <summary>
        /// Switching mode saves the current cart into the buy or sell collection first, then
        /// rebuilds the cart and the store for the new mode. Clicking the active mode only clears
        /// the selection.
        /// </summary>
        void OnShopTypeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            BuyType shopType;
            if (sender == mByItemButton)
            {
                shopType = BuyType.ByItem;
            }
            else if (sender == mByRecipeButton)
            {
                shopType = BuyType.ByRecipe;
            }
            else if (sender == mBySellButton)
            {
                shopType = BuyType.BySell;
            }
            else
            {
                return;
            }

            mLastSelectedRowIndex = -1;
            mAddItemButton.Enabled = false;

            if (shopType != mBuyType)
            {
                // Serialize out cart to prepare for switch to different type.
                SerializeCart();

                mBuyType = shopType;

                // recreate sale item table
                RepopulateCart();

                // recreate inventory item table
                RepopulateShopInventory();

            }
            eventArgs.Handled = true;
        }

        /// <summary>
        /// A tab whose Sort has a null tag keeps the current category.
        /// </summary>
        void OnInventoryTabSelect(TabControl oldTab, TabControl newTab)
        {
            Sort sort = newTab.Tag as Sort;
            if (sort.mTag != null)
            {
                mSort = sort;
                RepopulateShopInventory();
            }

            UpdateCartWindow(ControlID.CurrentCartButton);
        }

        /// <summary>
        /// In sell mode the add button follows the row's Disabled state. In buy mode it depends
        /// only on the cart cap.
        /// </summary>
        void OnItemClicked(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Remember the last selected row, incase we select "add to cart" button without selecting an item again.
            mLastSelectedRowIndex = mStoreTable.SelectedItem;

            bool bEnable = false;
            if (mBuyType == BuyType.BySell)
            {
                if (mLastSelectedRowIndex >= 0)
                {
                    ShopInventoryRowController rowController = null;
                    TableRow row = mStoreTable.GetRow(mLastSelectedRowIndex);
                    if (row != null)
                    {
                        rowController = row.RowController as ShopInventoryRowController;
                        if (rowController != null)
                        {
                            // Dsiable the 'Add' button if it's disabled.
                            bEnable = rowController.Disabled == false;
                        }
                    }
                }
            }
            else
            {
                // Disable the 'add to cart' button if we are at maxed out number (the player can still select an item they just can't add it).
                bEnable = (mTotalItems < kMaxBuyableItems);
            }

            mAddItemButton.Enabled = bEnable;

            UpdateCartWindow(ControlID.CurrentCartButton);

            Audio.StartSound("ui_tertiary_button");
            eventArgs.Handled = true;

        }

        /// <summary>
        /// Adds one of the double-clicked row at once. The table's SelectedItem is read because no
        /// selection event comes first.
        /// </summary>
        void OnItemDoubleClick(TableContainer sender, TableRow row)
        {
            // For some reason when the double click occurs, we don;t get the selection changed event first
            // so we need to reset the last selected row index.
            mLastSelectedRowIndex = mStoreTable.SelectedItem;

            // If in buy mode, can only add if we are not 'full'. In sell mode we can alwyas add.
            mAddItemButton.Enabled = (mBuyType == BuyType.BySell) || (mTotalItems < kMaxBuyableItems);


            if (mLastSelectedRowIndex >= 0)
            {
                ShopInventoryRowController rowController = null;
                if (row != null)
                {
                    rowController = row.RowController as ShopInventoryRowController;
                    if (rowController != null)
                    {
                        // Disable the 'add to cart' button if:
                        //1) It is disabled.
                        //3) We are out of stock.
                        if (rowController.Disabled == false)
                        {
                            AddItem(rowController.ShopItem, 1);
                            Audio.StartSound("ui_cart_add_to");
                        }

                        if (mBuyType == BuyType.BySell)
                        {
                            // Once every owned copy of the row is in the sell list, adding more is
                            // disabled.
                            mAddItemButton.Enabled = rowController.Quantity > 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the remembered selection, because clicking the button can clear the table's current
        /// selection.
        /// </summary>
        void OnAddToCartClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mLastSelectedRowIndex >= 0)
            {
                ShopInventoryRowController rowController = null;
                TableRow row = mStoreTable.GetRow(mLastSelectedRowIndex);
                if (row != null)
                {
                    rowController = row.RowController as ShopInventoryRowController;
                    if (rowController != null)
                    {
                        //Disable the 'add to cart' button if:
                        //1) It is disabled.
                        //3) We are out of stock.
                        if (rowController.Disabled == false)
                        {
                            AddItem(rowController.ShopItem, 1);
                            Audio.StartSound("ui_cart_add_to");
                        }

                        if (mBuyType == BuyType.BySell)
                        {
                            mAddItemButton.Enabled = rowController.Quantity > 0;
                        }
                    }
                }
                eventArgs.Handled = true;
            }
        }


        /// <summary>
        /// Merges into an existing cart row with the same ID and price, otherwise adds a new row.
        /// Nothing happens when CanAddToTotalCount refuses. The per-row limit is
        /// kMaxIndividualSellCount in sell mode and kMaxIndividualBuyCount otherwise.
        /// </summary>
        void AddItem(IShopItem itemToAdd, int quantity)
        {
            UpdateCartWindow(ControlID.CurrentCartButton);

            bool canAdd = CanAddToTotalCount(quantity);

            if (canAdd)
            {
                // Flush is done before the row scan, presumably so rows added earlier can be found
                // by GetRow.
                mShoppingCartTable.Flush();

                // See if we have already have this one in the cart if so, just increment it (sell items with the same name and different
                // prices are different).
                ShoppingRowController shoppingRowController;
                TableRow row;
                int rows = 0;
                while (true)
                {
                    row = mShoppingCartTable.GetRow(rows);
                    if (row == null)
                    {
                        break;
                    }

                    shoppingRowController = row.RowController as ShoppingRowController;
                    if ((shoppingRowController != null) &&
                        ((shoppingRowController.ShopItem.StoreUIItemID.ToString() + shoppingRowController.ShopItem.ActualPrice) ==            
                        (itemToAdd.StoreUIItemID.ToString() + itemToAdd.ActualPrice)) && 
                        ((itemToAdd is ISellableUIItem) == false || (itemToAdd.ActualPrice == shoppingRowController.PriceEach)))
                    {
                        shoppingRowController.Quantity += quantity;
                        return;
                    }
                    rows++;
                }

                // Have to create a new row for this item.
                row = mShoppingCartTable.CreateRow();

                int maxItems = (mBuyType == BuyType.BySell) ? kMaxIndividualSellCount : kMaxIndividualBuyCount;
                shoppingRowController = new ShoppingRowController(row, mShoppingCartTable, itemToAdd, mSellableInventory, maxItems);
                row.RowController = shoppingRowController;          
                mShoppingCartTable.AddRow(row);
                // Quantity is set after AddRow, so the row is already in the table when its
                // quantity-changed notifications fire.
                shoppingRowController.Quantity = quantity;
            }
        }

        /// <summary>
        /// Copies the cart rows into the collection for the current mode. Only that mode's
        /// collection is cleared, so the other mode's saved cart survives a mode switch.
        /// </summary>
        void SerializeCart()
        {
            // Clear both lists, buy and sell
            if (mBuyType == BuyType.BySell)
            {
                mToSellListCount.Clear();
                mToSellList.Clear();
            }
            else
            {
                mToBuyList.Clear();
            }

            int rows = 0;
            while (true)
            {
                TableRow row = mShoppingCartTable.GetRow(rows);
                if (row == null)
                {
                    //no more rows to add to the cart.
                    break;
                }

                ShoppingRowController rowController = row.RowController as ShoppingRowController;
                if (rowController != null)
                {
                    if (mBuyType == BuyType.BySell)
                    {
                        // Key for cart is the 'StoreUIItemID/Model Name'
                        string idAndPrice = rowController.ShopItem.StoreUIItemID.ToString() + rowController.ShopItem.ActualPrice;
                        // Dictionary.Add throws on a duplicate key. AddItem merges rows by the
                        // same key, which keeps the keys unique.
                        mToSellListCount.Add(idAndPrice, (int)rowController.Quantity);

                        // To sell list right now is a list of objects, one for each item you want to sell, so add it the number of times
                        // the user has selected to sell it.
                        for (int i = (int)rowController.Quantity; i > 0; --i)
                        {
                            mToSellList.Add(rowController.GetSellableItem(i - 1));
                        }
                    }
                    else
                    {
                        mToBuyList.Add(rowController.ShopItem, (int)rowController.Quantity);
                    }
                }
                rows++;
            }
        }

        /// <summary>
        /// Rebuilds the cart from the collection of the current mode. Sell items are added one at a
        /// time, so each object becomes one unit again.
        /// </summary>
        void RepopulateCart()
        {
            //Clear our cart(actual and 'virtual') before refilling it
            mShoppingCartTable.Clear();

            if (mBuyType == BuyType.BySell)
            {
                foreach (ISellableUIItem sellableItem in mToSellList)
                {
                    AddItem(sellableItem, 1);
                }
            }
            else
            {
                // Buy totals are counted again from zero, since the AddItem calls below raise
                // mTotalItems by each quantity through the rows.
                mTotalItems = 0;
                foreach (KeyValuePair<IShopItem, int> iter in mToBuyList)
                {
                    AddItem(iter.Key, iter.Value);
                }
            }
        }

        void UpdateFunds(int funds)
        {
            mTotalFundsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:AvailableFunds", UIUtils.FormatMoney(funds));
        }

        /// <summary>
        /// Shows either the current cart or the saved list and sets the tab buttons. Showing the
        /// saved list also decides whether "send to cart" is enabled: not when the cart is at the
        /// cap, and not when the list is empty.
        /// </summary>
        void UpdateCartWindow(ControlID controlID)
        {
            if (controlID == ControlID.CurrentCartButton)
            {
                mCurrentCartWindow.Visible = true;
                mSavedListWindow.Visible = false;
                mCurrentCartButton.Selected = true;
                mSavedListButton.Selected = false;
            }
            else
            {
                mCurrentCartWindow.Visible = false;
                mSavedListWindow.Visible = true;
                mCurrentCartButton.Selected = false;
                mSavedListButton.Selected = true;

                // When Cart is full, you shouldn;t be able to send the 'Load List' to cart.
                if (mTotalItems >= kMaxBuyableItems)
                {
                    mSendListToCartButton.TooltipText = Localize("Ui/Tooltip/Shopping:MaxCartItem");
                    mSendListToCartButton.Enabled = false;
                }
                else if (mSavedShoppingListTable.NumberRows <= 0)
                {
                    mSendListToCartButton.TooltipText = Localize("Ui/Tooltip/Shopping/Cart:EmptySaveList");
                    mSendListToCartButton.Enabled = false;
                }
                else
                {
                    mSendListToCartButton.TooltipText = Localize("Ui/Caption/Shopping/Cart:SendListToCart");
                    mSendListToCartButton.Enabled = true;
                }
            }
        }

        // We hide the current list when we actually switch to the sell tab, update the cart window will catch that the first
        // time we tell it we are on the sell tab.
        void UpdateVisiblities()
        {
            // make invisible both the buttons that allow use to see the the 'saved list' and the list part of the cart (since we can't save any
            // lists from an empty cart).
            if (mRecipeList == null || mLoadedCart.Count == 0 || mBuyType == BuyType.BySell)
            {
                mCartListTabHolder.Visible = false;

                // if we have no recipes, or we are not buying. We always want to 'save' and 'see' lists.
                if (mRecipeList == null || mBuyType == BuyType.BySell)
                {
                    mSaveButton.Visible = false;
                    mSavedListButton.Visible = false;
                }
                else
                {
                    mSaveButton.Visible = true;
                    mSavedListButton.Visible = true;
                }
            }
            else
            {
                // If we have recipes, we want to see the buttons, and we have items to see in the table a la we are buying.
                mCartListTabHolder.Visible = true;
                mSaveButton.Visible = true;
                mSavedListButton.Visible = true;
            }
        }

        /// <summary>
        /// Sums the row totals, then enables buy, save and clear. Over-budget blocks buying only in
        /// buy mode. An empty cart disables all three.
        /// </summary>
        void UpdateButtons()
        {
            int total = 0;
            int rows = 0;
            while (true)
            {
                TableRow row = mShoppingCartTable.GetRow(rows);
                if (row == null)
                {
                    break;
                }

                ShoppingRowController rowController = row.RowController as ShoppingRowController;
                if (rowController != null)
                {
                    total += rowController.Total;
                }
                rows++;
            }

            // Update Buttons
            if (total > mShoppingModel.TotalFunds && mBuyType != BuyType.BySell && total != 0)
            {
                mPurchaseListButton.Enabled = false;
                mPurchaseListButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Shopping/Cart/AcceptList:InsufficientFunds");
                mSaveButton.Enabled = true;
                mClearListButton.Enabled = true;
            }
            else if (mShoppingCartTable.NumberRows == 0)
            {
                mPurchaseListButton.Enabled = false;
                mPurchaseListButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Shopping/Cart/AcceptList:NoItems");
                mSaveButton.Enabled = false;
                mClearListButton.Enabled = false;
            }
            else
            {
                mPurchaseListButton.Enabled = true;
                if (mBuyType == BuyType.BySell)
                {
                    if (mShoppingModel.IsConsignment)
                    {
                        mPurchaseListButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:ConsignItems");
                    }
                    else
                    {
                        mPurchaseListButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Shopping/Cart/AcceptList:EnabledSell");
                    }
                }
                else
                {
                    mPurchaseListButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Shopping/Cart/AcceptList:Enabled");
                }

                mSaveButton.Enabled = true;
                mClearListButton.Enabled = true;
            }

            // Update the total
            mTotalText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:Total",  total);
        }

        /// <summary>
        /// Sorting inside TableChanged would change rows while the table is still handling the
        /// change. The sort is deferred to one tick, so many changes in a frame sort only once.
        /// </summary>
        void OnShopCartChanged()
        {
            UpdateButtons();

            //"Sort isn't recursive, and we modify the row in 'table change' (which is why we 'do this here').
            // Since table changed can be called multiple times per frame, use a 'dirty' flag and listen to the
            // tick to Sort the cart only once, when we change it.
            if (mbCartDirty == false)
            {
                mbCartDirty = true;
                Tick += new UIEventHandler<UIEventArgs>(ShopCartChangedTick);
            }
        }

        /// <summary>
        /// Unhooks itself first, so the sort runs only once per dirty period.
        /// </summary>
        void ShopCartChangedTick(WindowBase sender, UIEventArgs eventArgs)
        {
            //"Sort isnt recursive, and we modify the row in 'table change' (which is why we do this here).
            Tick -= new UIEventHandler<UIEventArgs>(ShopCartChangedTick);
            mShoppingCartTable.Sort(false);
            mbCartDirty = false;
        }

        /// <summary>
        /// Removes one unit. At 1 or less, the row is asked to delete itself through Update,
        /// because a row cannot be removed from inside its own cell.
        /// </summary>
        void OnCartItemDoubleClicked(TableContainer sender, TableRow row)
        {
            ShoppingRowController rowController = row.RowController as ShoppingRowController;
            if (rowController != null)
            {
                //Removing means we always subtract (just call update to cause the row to know it is being deleted, since we can't
                //let a row/cell delete itself.
                if (rowController.Quantity <= 1)
                {
                    rowController.Update(CellController.UpdateFlags.kDeleteThis);
                }
                else
                {
                    //Subtract 1 thru setter still causes 'quantity changed (negative), so we don't have
                    // to worry abotu calling OnCartChanged on our own etc.
                    rowController.Quantity--;
                }

                Audio.StartSound("ui_cart_clear");
            }
        }

        /// <summary>
        /// Relies on the button IDs matching ControlID values. Any ID other than CurrentCartButton
        /// is treated as the saved list.
        /// </summary>
        void OnCartTypeSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            UpdateCartWindow((ControlID)sender.ID);

            //Make sure ToggleState is correct, by default it is correct, in case it gets monkeyed with, when we 'switch lists, we need to be correct.
            if( sender.ID == (uint) ControlID.CurrentCartButton )
            {
                // Don;t allow saving empty lists.
                mSaveButton.Enabled = mShoppingCartTable.NumberRows > 0;
            }
            else //Saved, switch to saved list.
            {
                // If the sellable list is missing, it is rebuilt here, and the saved table is
                // refreshed, because saved rows need it to resolve sell items.
                if (mSellableInventory == null)
                {
                    mSellableInventory = mShoppingModel.CreateSellableObjectsList();

                    // We go lazy about loading the sold items in the saved list, so at first it will be empty, but when we
                    // load it, we need to have the a valid sellable item, so call this now, since we know its'e here.
                    RepopulateSavedCartTable();
                }
                    // Don;t allow saving saved lists.
                mSaveButton.Enabled = false;
            }

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Sell mode sells at once and refreshes funds and stock. Buy mode shows the reduced funds,
        /// starts an asynchronous purchase and polls in BuyMaskTick.
        /// </summary>
        void OnAcceptListClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SerializeCart();

            if (mBuyType == BuyType.BySell)
            {
                mShoppingModel.SellItems(mToSellList);
                Audio.StartSound("ui_object_sell");

                UpdateFunds(mShoppingModel.TotalFunds);

                // Update the 'sellable inventory' now that we have sold the items, so the quantities/state of the items in the store window is
                // correct (the mStoreUpdateTicket only updates the quantities not new/removed items).
                mSellableInventory = mShoppingModel.CreateSellableObjectsList();
            }
            else
            {
                // Calcualte the total of the cart directly as we figure out the funds we have left to spend.
                int total = 0;
                int rows = 0;
                while (true)
                {
                    TableRow row = mShoppingCartTable.GetRow(rows);
                    if (row == null)
                    {
                        // no more rows to add to the cart.
                        break;
                    }

                    ShoppingRowController rowController = row.RowController as ShoppingRowController;
                    if (rowController != null)
                    {
                        total += rowController.Total;
                    }
                    rows++;
                }

                // Shows the funds left after the purchase, for example 1000 minus a 350 cart shows
                // 650, before the model reports a result.
                UpdateFunds(mShoppingModel.TotalFunds - total);


                // Show the mask so no buttons can be clicked.
                UIManager.SetOverrideCursor(0x00001003);
                mShoppingModel.BuyMultipleItems(mToBuyList);
                mBuyingMask.Visible = true;
                Tick += new UIEventHandler<UIEventArgs>(BuyMaskTick);
            }

            // Some users might assume the display goes away when they're done shopping so
            // we should close our dialog once they buy something.

            mShoppingCartTable.Clear();

            // clear the to sell list and redraw the inventory
            if (mBuyType == BuyType.BySell)
            {
                // Only the count map is cleared. mToSellList keeps the sold objects until the next
                // sell-mode SerializeCart.
                mToSellListCount.Clear();
                RepopulateShopInventory();
                RepopulateSavedCartTable();
            }


            // Disable buttons
            UpdateButtons();

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Polls every tick until neither result is Pending. The dialog closes only when both the
        /// item and the recipe purchase succeeded. On any other result the mask is hidden and the
        /// dialog stays open.
        /// </summary>
        void BuyMaskTick(WindowBase sender, UIEventArgs eventArgs)
        {
            // We ask our shopping model (Object Model) if it is done buying our stuff, since we call
            // model->controller and NOT controller->model for the results, when we get the results,
            // we know we are done and we can show store inventory again and close.
            BuyResult result = mShoppingModel.BuyItemResult;
            BuyResult recipeResult = mShoppingModel.BuyRecipeResult;

            if (result != BuyResult.Pending && recipeResult != BuyResult.Pending)
            {
                mBuyingMask.Visible = false;

                // if both of them succeeded, close up the store.
                if ((result == BuyResult.Successfull) && (recipeResult == BuyResult.Successfull))
                {
                    Audio.StartSound("ui_object_buy");
                    // Closing is deferred to a one-shot task instead of being done inside this
                    // Tick handler.
                    Simulator.AddObject(new OneShotFunctionTask(CloseDialogTask));
                }
                Tick -= new UIEventHandler<UIEventArgs>(BuyMaskTick);
            }
        }

        //If we make it here, it means we got our purchase list task removed from object manager first,
        // so we need to close this dialog now.
        void CloseDialogTask()
        {
            OnClose(null, new UIButtonClickEventArgs());
        }

        /// <summary>
        /// Restores full stock on rows that track stock, which also re-enables them, then empties
        /// the cart and sets the item count to zero.
        /// </summary>
        void OnClearListClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            //Reset the disabled row buttons in the shoppingObjects so they can buy again (if they clear, their
            // not 'in cart' anymore we need to reset)
            int rows = mStoreTable.NumberRows;
            for (int i = 0; i < rows; ++i)
            {
                TableRow row = mStoreTable.GetRow(i);
                if (row != null)
                {
                    ShopInventoryRowController rowController = row.RowController as ShopInventoryRowController;
                    if (rowController != null)
                    {
                        if ((rowController.ShopItem is ILimitedQuantityShopUIItem) || (mBuyType == BuyType.BySell))
                        {
                            // We reset the quantity available cell (which in turn sets the enabled state of the row, to reset it.
                            rowController.Quantity = rowController.AvailableCount;
                        }
                    }
                }
            }

            mShoppingCartTable.Clear();

            // Reset the item count when we clear the whole cart
            mTotalItems = 0;

            UpdateButtons();

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Replaces the saved list with the buy cart, expanded to one entry per unit. For example,
        /// 2 apples and 1 book become three entries. The sell list is never saved, because the buy
        /// collection is what gets expanded.
        /// </summary>
        void OnSave(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SerializeCart();

            // Clear out our old list
            mLoadedCart.Clear();

            foreach (KeyValuePair<IShopItem, int> iter in mToBuyList)
            {
                IShopItem item = iter.Key;
                int quantity = iter.Value;
                for (int i = 0; i < quantity; ++i)
                {
                    // We add the objects into the loaded cart in the same order that we 're-put' them in the 'saved list' so that
                    // we can 'reget' the first one in the list to 'buy now'.
                    mLoadedCart.Add(item);
                }
            }

            RepopulateSavedCartTable();

            UpdateVisiblities();
        }

        /// <summary>
        /// Builds the saved table from mLoadedCart, merging entries that share a StoreUIItemID;
        /// unlike the cart, price is not part of the match. The send button is enabled only when
        /// the saved total is nonzero.
        /// </summary>
        void RepopulateSavedCartTable()
        {
            int totalCost = 0;

            // Clear table, and flush it to make sure its' empty..
            mSavedShoppingListTable.Clear();
            mSavedShoppingListTable.Flush();

            foreach (IShopItem selectedItem in mLoadedCart)
            {
                bool found = false;
                totalCost += selectedItem.ActualPrice;

                ShoppingRowController rowController;
                TableRow row;
                int rows = 0;
                while (true)
                {
                    row = mSavedShoppingListTable.GetRow(rows);
                    if ( row == null )
                    {
                        break;
                    }

                    rowController = row.RowController as ShoppingRowController;
                    if ((rowController != null) && (rowController.ShopItem.StoreUIItemID == selectedItem.StoreUIItemID))
                    {
                        rowController.Quantity = rowController.Quantity + 1 ;
                        found = true;
                        break;
                    }
                    rows++;
                }

                if (!found)
                {
                    row = mSavedShoppingListTable.CreateRow();
                    rowController = new ShoppingRowController(row, mSavedShoppingListTable, selectedItem, mSellableInventory, kMaxIndividualBuyCount);

                    rowController.Quantity = 1;
                    row.RowController = rowController;
                    rowController.Update();

                    mSavedShoppingListTable.AddRow(row);
                }
            }

            mDeleteListButton.Enabled = mSavedShoppingListTable.NumberRows > 0;

            if (totalCost == 0)
            {
                mSendListToCartButton.Enabled = false;
            }
            else
            {
                mSendListToCartButton.Enabled = true;
            }

            mSavedRunningTotalText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:Total",  totalCost);
        }

        /// <summary>
        /// Adds the saved entries one unit at a time. Once the cart cap is reached,
        /// CanAddToTotalCount refuses and the rest are skipped.
        /// </summary>
        void OnSendListToCart(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            foreach (IShopItem selectedItem in mLoadedCart)
            {
                AddItem(selectedItem, 1);
            }
        }

        void OnDeleteListButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mLoadedCart.Clear();

            RepopulateSavedCartTable();
            UpdateVisiblities();
            UpdateButtons();

            // Update seperatly incase we are on the 'cart tab and no buttons change, but we need to update the cart window.
            UpdateCartWindow(ControlID.CurrentCartButton);
        }

        /// <summary>
        /// When recipes are present, the saved list is kept before leaving modal and shopping mode.
        /// The same steps run for the escape trigger in OnTriggerDown.
        /// </summary>
        void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // If it's a Sim's cart, save it before leaving
            if (mRecipeList != null)
            {
                mShoppingModel.SaveCart(mLoadedCart);
            }
            EndModal();

            mShoppingModel.ExitShoppingMode();

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Every trigger is marked handled, not only escape.
        /// </summary>
        void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            uint id = eventArgs.TriggerCode;
            if (id == kESCTriggerID)
            {
                Audio.StartSound("ui_hardware_close");

                // If it's a Sim's cart, save it before leaving
                if (mRecipeList != null)
                {
                    mShoppingModel.SaveCart(mLoadedCart);
                }
                EndModal();

                mShoppingModel.ExitShoppingMode();
            }
            eventArgs.Handled = true;
        }
        #endregion

    }
}
