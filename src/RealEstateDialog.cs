/*
 * Runs a modal dialog that lists the player's owned properties in six tabbed tables and, on a
 * second page, the properties for sale. The constructor finds every control and hooks its
 * handlers, then calls PopulateAllTables. That method fills each owned table from the shared
 * mOwnedProperties list filtered by type, shows only the table for mCurrentSelectedTable, sets
 * which buttons are enabled, and fills the for-sale table. The sell, buy, collect and rename
 * handlers act on the selected row's controller and then refresh the list or the affected rows.
 * Static Show runs the modal loop, and SwitchToCAS and SwitchFromCAS coordinate with it through
 * static flags so the dialog can close for a CAS visit and reopen afterwards on the resorts tab.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI
{
    public class RealEstateDialog : ModalDialog
    {
        /// <summary>
        /// Child control IDs in the layout. The six owned-property tables use consecutive IDs 3
        /// through 8, so table i is found at TableContainerStartIndex + i. TableContainerAll and
        /// TableContainerEndIndex share their values with the first and last tables.
        /// </summary>
        private enum ControlID : int
        {
            OkButton                = 0x00000001,
            TableContainerStartIndex= 0x00000003,
            TableContainerAll       = 0x00000003,
            TableContainerRabbitHole= 0x00000004,
            TableContainerVenues    = 0x00000005,
            TableContainerVacationHomes = 0x00000006,
            TableContainerPrivateLots = 0x00000007,
            TableContainerResorts = 0x00000008,
            TableContainerEndIndex = 0x00000008,
            SellButton = 0x00000010,
            RenameButton = 0x00000011,
            CollectMoneyButton = 0x00000012,
            CheckRequirementsButton = 0x00000013,
            SwitchViewButton = 0x00000014,
            OwnedPropertyParentWindow = 0x00000015,
            ForSalePropertyParentWindow = 0x00000016,
            BuyPropertyButton = 0x00000017,
            BuyablePropertiesTableContainer = 0x00000018,

            TabContainer            = 0x00001000,
            AllTab                  = 0x00001001,
            RabbitholesTab          = 0x00001002,
            VenuesTab               = 0x00001003,
            VacationHomesTab        = 0x00001004,
            PrivateLotsTab          = 0x00001005,
            ResortsTab              = 0x00001006,
        }

        /// <summary>
        /// Indexes into mTableContainers, in the same order as the consecutive table IDs in
        /// ControlID; for example Resorts = 5 maps to ID 3 + 5 = 8. Num is the count and is not a
        /// table.
        /// </summary>
        private enum TableContainers
        {
            All             = 0,
            Rabbitholes     = 1,
            Venues          = 2,
            VacationHomes   = 3,
            PrivateLots     = 4,
            Resorts         = 5,

            Num             = 6,
        }

        private const string kLayoutName = "RealEstateDialog";
        private const int kExportId = 3;
        /// <summary>
        /// Six tables, one per TableContainers value before Num.
        /// </summary>
        private const int kNumTableContainers = (int)TableContainers.Num;
        TableContainer[]            mTableContainers;
        TabContainer                mTabContainer;

        Button                      mSellButton;
        Button                      mRenameButton;
        Button                      mCollectMoneyButton;
        Button                      mCheckRequirementsButton;
        Button                      mSwitchViewButton;
        Window                      mOwnedPropertyParentWindow;
        Window                      mForSalePropertyParentWindow;
        Button                      mBuyPropertyButton;

        TableContainer              mBuyablePropertiesTableContainer;

        /// <summary>
        /// Starts as All, the enum's zero value, until OnTabSelect changes it. It decides which
        /// table is visible and which table GetSelectedProperty and OnSellClick read from.
        /// </summary>
        TableContainers             mCurrentSelectedTable;

        /// <summary>
        /// The constructor stores the caller's list reference itself, so Remove in OnSellClick and
        /// Add in OnBuyPropertyButtonClick also change the list the caller passed to Show.
        /// </summary>
        List<IPropertyData>         mOwnedProperties;  // Master list of all owned properties. Break this down by type to supply to the individual tables.

        /// <summary>
        /// Set by SwitchToCAS. While it is true, Show's do-while loop builds a fresh dialog after
        /// the current one closes; each pass clears it before building.
        /// </summary>
        private static bool sReentry = false;
        /// <summary>
        /// True from SwitchToCAS until SwitchFromCAS. Show spins on it after the dialog closes, so
        /// the next dialog is not built while the CAS visit is still running.
        /// </summary>
        private static bool sWaitingForCAS = false;

        // Modal variables
        private static RealEstateDialog sDialog;

        /// <summary>
        /// fromCas is true only for dialogs rebuilt by Show's loop after SwitchToCAS, and it makes
        /// the resorts tab the selected one. All handlers are hooked first, and the tab and view
        /// state are settled, before PopulateAllTables fills the tables at the end.
        /// </summary>
        public RealEstateDialog(PauseMode pauseMode, List<IPropertyData> properties, bool fromCas) : base(kLayoutName, kExportId, true, pauseMode, null, true, UICategory.Dialogs)
        {
            mOwnedProperties = properties;

            // Resort data is refreshed before any row is built, so the rows read current values.
            foreach (IPropertyData data in mOwnedProperties)
            {
                IResortData resortData = data.ResortData;
                if (resortData != null)
                {
                    resortData.Refresh();
                }
            }

            mOwnedPropertyParentWindow      = mModalDialogWindow.GetChildByID((uint)ControlID.OwnedPropertyParentWindow, true) as Window;
            mForSalePropertyParentWindow    = mModalDialogWindow.GetChildByID((uint)ControlID.ForSalePropertyParentWindow, true) as Window;

            Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.OkButton, true) as Button;
            okButton.Click += OnOkClick;

            mSellButton = mModalDialogWindow.GetChildByID((uint)ControlID.SellButton, true) as Button;
            mSellButton.Click += OnSellClick;

            mRenameButton = mModalDialogWindow.GetChildByID((uint)ControlID.RenameButton, true) as Button;
            mRenameButton.Click += OnRenameClick;

            mCollectMoneyButton = mModalDialogWindow.GetChildByID((uint)ControlID.CollectMoneyButton, true) as Button;
            mCollectMoneyButton.Click += OnCollectMoneyClick;

            mCheckRequirementsButton = mModalDialogWindow.GetChildByID((uint)ControlID.CheckRequirementsButton, true) as Button;
            mCheckRequirementsButton.Click += OnCheckRequirementsButtonClick;

            mSwitchViewButton = mModalDialogWindow.GetChildByID((uint)ControlID.SwitchViewButton, true) as Button;
            mSwitchViewButton.Click += OnSwitchViewButtonClick;

            // The switch button's caption names the page it leads to; the owned page is the
            // starting view, so the caption offers the for-sale list.
            mSwitchViewButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:ViewPurchaseableProperties");
            // In the CAS world the owned page cannot be switched to the for-sale page.
            if (GameUtils.GetCurrentWorldType() == WorldType.CAS)
            {
                mSwitchViewButton.Visible = false;
            }

            mBuyPropertyButton = mModalDialogWindow.GetChildByID((uint)ControlID.BuyPropertyButton, true) as Button;
            mBuyPropertyButton.Click += OnBuyPropertyButtonClick;

            mBuyablePropertiesTableContainer = mModalDialogWindow.GetChildByID((uint)ControlID.BuyablePropertiesTableContainer, true) as TableContainer;
            mBuyablePropertiesTableContainer.Flush();
            // Selecting a for-sale row re-checks whether the buy button should be enabled.
            mBuyablePropertiesTableContainer.SelectionChanged += OnBuyablePropertySelected;

            mTableContainers = new TableContainer[kNumTableContainers];

            // Initialize each table
            for (uint i = 0; i < kNumTableContainers; ++i)
            {
                // Table i is looked up at ID 3 + i; for example i = 4 (PrivateLots) gives ID 7,
                // which is TableContainerPrivateLots. Any selection change re-evaluates the action
                // buttons.
                mTableContainers[i] = mModalDialogWindow.GetChildByID(i + (uint)ControlID.TableContainerStartIndex, true) as TableContainer;
                mTableContainers[i].Flush();
                mTableContainers[i].SelectionChanged += OnItemClicked;
            }
            

            mTabContainer = mModalDialogWindow.GetChildByID((uint)ControlID.TabContainer, true) as TabContainer;
            mTabContainer.TabSelect += OnTabSelect;

            // When ProductVersion.EP9 is not installed, only the resorts tab is hidden; its table
            // is still looked up and populated.
            if (!GameUtils.IsInstalled(ProductVersion.EP9) )
            {
                mTabContainer.HideTabByID( (uint)ControlID.ResortsTab );
            }

            if (fromCas)
            {
                // If returning after a CAS visit, select the resorts tab.
                mTabContainer.SelectTab(mModalDialogWindow.GetChildByID((uint)ControlID.ResortsTab, true) as TabControl);
            }

            // If not in CAS then switch to the purchasable properties page if there are no owned properties.
            if (GameUtils.GetCurrentWorldType() != WorldType.CAS && (mOwnedProperties.Count == 0))
            {
                // Setting Selected and calling the handler directly flips the page exactly as a
                // click would, showing the for-sale list and updating the caption.
                mSwitchViewButton.Selected = true;
                OnSwitchViewButtonClick(mSwitchViewButton, null);
            }

            PopulateAllTables();
        }



        /// <summary>
        /// Populate all tables
        /// </summary>
        private void PopulateAllTables()
        {
            // Every table is rebuilt, not just the visible one, because mOwnedProperties may have
            // changed after a purchase. Visibility and button state are set after the rows are
            // requested, and the for-sale list is rebuilt last.
            for (int i = 0; i < kNumTableContainers; ++i)
            {
                PopulateTable((TableContainers)i);
            }

            UpdateTableVisibility();
            UpdateButtonAvailability();

            PopulateForSaleTable();
        }

        /// <summary>
        /// Populate the buyable properties table
        /// </summary>
        private void PopulateForSaleTable()
        {
            mBuyablePropertiesTableContainer.Clear();

            // The for-sale list is fetched fresh from the model each time, so bought or sold
            // properties appear or disappear.
            List<IForSalePropertyData> buyableProperties = Responder.Instance.RealEstateModel.GetPropertiesForSale();

            // Each element of buyableProperties is passed in turn as the context to
            // PopulateForSaleCallback.
            mBuyablePropertiesTableContainer.BeginPopulating(PopulateForSaleCallback, buyableProperties, 10);
        }

        /// <summary>
        /// Get a subset of mOwnedProperties that belongs in the specified table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private List<IPropertyData> GetPropertiesForTable(TableContainers table)
        {
            // Start with everything
            List<IPropertyData> returnedList = new List<IPropertyData>(mOwnedProperties);

            // All has no case, so it keeps the full copy. Every other table drops each property
            // whose type differs; for example owned [Venue, Resort, Venue] gives two rows for
            // Venues and one for Resorts. Working on a copy leaves mOwnedProperties unchanged.
            switch (table)
            {
                case TableContainers.Rabbitholes:
                    returnedList.RemoveAll(data => data.PropertyType != RealEstatePropertyType.RabbitHole);
                    break;
                case TableContainers.Venues:
                    returnedList.RemoveAll(data => data.PropertyType != RealEstatePropertyType.Venue);
                    break;
                case TableContainers.VacationHomes:
                    returnedList.RemoveAll(data => data.PropertyType != RealEstatePropertyType.VacationHome);
                    break;
                case TableContainers.PrivateLots:
                    returnedList.RemoveAll(data => data.PropertyType != RealEstatePropertyType.PrivateLot);
                    break;
                case TableContainers.Resorts:
                    returnedList.RemoveAll(data => data.PropertyType != RealEstatePropertyType.Resort);
                    break;
            }

            return returnedList;
        }

        /// <summary>
        /// Populate the specified table
        /// </summary>
        /// <param name="t"></param>
        private void PopulateTable(TableContainers t)
        {
            // Flush the table
            int tableIndex = (int)t;
            // Old rows are cleared first so repeated calls, such as from OnTabSelect or after a
            // purchase, don't add duplicates.
            mTableContainers[tableIndex].Clear();

            List<IPropertyData> populatedList = GetPropertiesForTable(t);

            // Delegate everything to the sort and filter methods
            TableContainer.TablePopulateCallback delegateMethod = PopulateAllCallback;
            // The callback chosen here decides which RealEstateRowController subtype each row
            // gets. The default branch, reached only by a value outside the six tables such as
            // Num, returns without populating.
            switch (t)
            {
                case TableContainers.All:
                    delegateMethod = PopulateAllCallback;
                    break;
                case TableContainers.VacationHomes:
                    delegateMethod = PopulateVacationHomeCallback;
                    break;
                case TableContainers.Rabbitholes:
                    delegateMethod = PopulateRabbitholesCallback;
                    break;
                case TableContainers.Venues:
                    delegateMethod = PopulateVenuesCallback;
                    break;
                case TableContainers.PrivateLots:
                    delegateMethod = PopulatePrivateLotCallback;
                    break;
                case TableContainers.Resorts:
                    delegateMethod = PopulateResortCallback;
                    break;
                default:
                    return;
            }

            // Each property in the filtered list is passed in turn as the context to the chosen
            // callback.
            mTableContainers[tableIndex].BeginPopulating(delegateMethod, populatedList, 10);
        }


        /// <summary>
        /// Callback for populating the buyable properties table
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulateForSaleCallback(TableContainer table, TableRow newRow, object context)
        {
            // A context that is not IForSalePropertyData adds no row and makes the callback return
            // false.
            IForSalePropertyData dataElement = context as IForSalePropertyData;

            if (dataElement != null)
            {
                // The row keeps this controller, and the buy handlers later read the property back
                // from it through RowController.
                ForSaleRowController controlDelegate = new ForSaleRowController(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate table with all of the owned properties
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulateAllCallback(TableContainer table, TableRow newRow, object context)
        {
            // Each owned-table callback differs only in the RealEstateRowController subtype it
            // attaches. A context that is not IPropertyData adds no row and returns false.
            IPropertyData dataElement = context as IPropertyData;

            if (dataElement != null)
            {
                // GetSelectedProperty later reads this controller back from the selected row to
                // find the property the buttons act on.
                RealEstateRowController controlDelegate = new RealEstateRowController.All(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate table with the rabbit hole properties
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulateRabbitholesCallback(TableContainer table, TableRow newRow, object context)
        {
            IPropertyData dataElement = context as IPropertyData;

            if (dataElement != null)
            {
                // Rows in the rabbit hole table use the RabbitHole controller subtype.
                RealEstateRowController controlDelegate = new RealEstateRowController.RabbitHole(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate table with venue properties
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulateVenuesCallback(TableContainer table, TableRow newRow, object context)
        {
            IPropertyData dataElement = context as IPropertyData;

            if (dataElement != null)
            {
                // Rows in the venues table use the Venue controller subtype.
                RealEstateRowController controlDelegate = new RealEstateRowController.Venue(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate table with vacation home properties
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulateVacationHomeCallback(TableContainer table, TableRow newRow, object context)
        {
            IPropertyData dataElement = context as IPropertyData;

            if (dataElement != null)
            {
                // Rows in the vacation homes table use the VacationHome controller subtype.
                RealEstateRowController controlDelegate = new RealEstateRowController.VacationHome(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate table with private lot properties
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulatePrivateLotCallback(TableContainer table, TableRow newRow, object context)
        {
            IPropertyData dataElement = context as IPropertyData;

            if (dataElement != null)
            {
                // Rows in the private lots table use the PrivateLot controller subtype.
                RealEstateRowController controlDelegate = new RealEstateRowController.PrivateLot(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback to populate table with resort properties
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newRow"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PopulateResortCallback(TableContainer table, TableRow newRow, object context)
        {
            IPropertyData dataElement = context as IPropertyData;

            if (dataElement != null)
            {
                // Rows in the resorts table use the Resort controller subtype.
                RealEstateRowController controlDelegate = new RealEstateRowController.Resort(newRow, table, dataElement);
                newRow.RowController = controlDelegate;

                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Method for anything wanting to start up a modal dialog
        /// </summary>
        public static void Show(List<IPropertyData> properties)
        {

            // When modal dialogs are disabled, nothing is shown.
            if (ModalDialog.EnableModalDialogs)
            {
                // A non-null sDialog means a dialog is already up, so a nested call does nothing.
                if (sDialog == null)
                {
                    bool fromCas = false;
                    // First pass: fromCas is false and the dialog runs until closed. If
                    // SwitchToCAS closed it, sReentry is true, the loop waits until SwitchFromCAS
                    // clears sWaitingForCAS, and then it builds a new dialog with fromCas true. A
                    // normal OK leaves sReentry false and the loop ends.
                    do
                    {
                        sReentry = false;
                        sWaitingForCAS = false;
                        sDialog = new RealEstateDialog(PauseMode.PauseSimulator, properties, fromCas);
                        sDialog.StartModal(); // ok nulls sDialog before it returns
                        // Cleared here as well, so ModalIsUp reports false once StartModal has
                        // returned.
                        sDialog = null;

                        while (sWaitingForCAS)
                        {
                            // Sleep(0) yields to other simulator work while the CAS visit runs.
                            Simulator.Sleep(0);
                        }

                        // Every dialog after the first one in this call comes back from CAS.
                        fromCas = true;
                    }
                    while (sReentry);
                }
            }
        }

        /// <summary>
        /// True only while Show holds a live dialog between construction and the end of StartModal.
        /// </summary>
        public static bool ModalIsUp()
        {
            return (sDialog != null);
        }

        public static void SwitchToCAS()
        {
            // With no dialog up there is nothing to close, and the flags stay unchanged.
            if (sDialog != null)
            {
                // Flag this so that when OnTriggerOk() does its magic
                // we know to keep hold of UIManager.KeyboardWindow etc
                sWaitingForCAS = true;
                // When new dialog is launched, all the right code will be
                // run by ourselves(!) and the new instance
                sReentry = true;
                // self-invoke an ok
                sDialog.OnTriggerOk();

                // sDialog is set to NULL during call to above Ok, wait for it to be reset to another
                // dialog before returning, otherwise caller may switch back to UI too early before new
                // dialog has been sent (e.g. when auto-opening unemployment dialog from broker).
                while (sDialog != null)
                {
                    Simulator.Sleep(0);
                }
            }
        }

        public static void SwitchFromCAS()
        {
            // In a debug build the assert reports a call that was not preceded by SwitchToCAS; the
            // check below still guards the release path.
            System.Diagnostics.Debug.Assert(sWaitingForCAS); // This should be true at this point

            if (sWaitingForCAS)
            {
                // Clearing the flag releases Show's wait loop so it can build the next dialog.
                sWaitingForCAS = false;
            }
        }

        private void OnOkClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            OnTriggerOk();
        }

        private void OnCheckRequirementsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The checks match the ones UpdateButtonAvailability uses to enable this button: a
            // venue in the current world.
            IPropertyData property = GetSelectedPropertyData();

            if (property != null && property.World == GameUtils.GetCurrentWorld() && property.PropertyType == RealEstatePropertyType.Venue)
            {
                SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Dialog:CheckRequirementsHeader"), property.UpgradeRequirements());
            }
        }
        private void OnCollectMoneyClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Money is collected before the row and buttons are refreshed, so both read the
            // property's updated state.
            IPropertyData property = GetSelectedPropertyData();

            if (property != null)
            {
                property.CollectMoney();
            }

            RealEstateRowController controller = GetSelectedProperty();
            if (controller != null)
            {
                controller.UpdateCollectableMoney();
            }

            // The collect button is re-checked against CurrentCollectibleFunds after the
            // collection.
            UpdateButtonAvailability();
        }

        private void OnRenameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The rename conditions repeat the ones UpdateButtonAvailability uses, plus a check
            // that the property is in the current world.
            RealEstateRowController controller = GetSelectedProperty();

            if (controller != null)
            {
                IPropertyData selectedData = controller.PropertyData;

                // Can only rename properties you own
                if (selectedData != null && selectedData.IsFullOwner && selectedData.World == GameUtils.GetCurrentWorld() && selectedData.PropertyType != RealEstatePropertyType.VacationHome)
                {
                    // We shouldn't ever call any dialogs directly from the UI as they can pop up at any time and cause odd behavior
                    // So in this case we create a one shot function task.
                    Simulator.AddObject(new Sims3.UI.OneShotFunctionTask(DoRename));

                    // Hide the dialog for now. This will be re-shown when the rename dialog is removed. If this is not done then 
                    // there may be odd behavior, such as the dialog being closed when double-clicking in the name text box.
                    mModalDialogWindow.Visible = false;
                }
            }
        }

        /// <summary>
        /// Runs later as a simulator task, so it reads the selection again instead of using the one
        /// seen at click time.
        /// </summary>
        private void DoRename()
        {
            RealEstateRowController controller = GetSelectedProperty();

            if (controller != null)
            {
                IPropertyData selectedData = controller.PropertyData;

                if (selectedData != null)
                {
                    // 35 characters by default, 20 when the locale is "ja-jp".
                    int maxLength = 35;
                    if (StringTable.GetLocale() == "ja-jp")
                    {
                        maxLength = 20;
                    }            


                    // Rabbit holes use their own menu and prompt strings; every other type uses
                    // the dialog's generic rename strings.
                    string menuText = (selectedData.PropertyType == RealEstatePropertyType.RabbitHole) ? Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Abstracts/RabbitHole/RenameRabbitHole:MenuText") : Responder.Instance.LocalizationModel.LocalizeString("UI/RealEstateDialog:RenameMenuText");
                    string promptText = (selectedData.PropertyType == RealEstatePropertyType.RabbitHole) ? Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Abstracts/RabbitHole/RenameRabbitHole:PromptText") : Responder.Instance.LocalizationModel.LocalizeString("UI/RealEstateDialog:RenamePromptText");

                    string newName = StringInputDialog.Show(menuText, promptText, selectedData.LocalizedName, false, maxLength);

                    // An empty result leaves the name unchanged; otherwise both the property and
                    // its row label are updated.
                    if (newName != String.Empty)
                    {
                        selectedData.SetName(newName);
                        controller.UpdateName();
                    }
                }
            }

            // Re-shown on every path, including when the selection has vanished, to undo the hide
            // in OnRenameClick.
            mModalDialogWindow.Visible = true;
        }

        private void OnSellClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Only the visible table loses its row here. Other tables still hold the row until
            // OnTabSelect repopulates them from the updated mOwnedProperties.
            RealEstateRowController controller = GetSelectedProperty();

            if (controller != null)
            {
                // Remove from the user's owned properties.
                Responder.Instance.RealEstateModel.SellProperty(controller.PropertyData);

                // Remove this property from the list of owned properties.
                mOwnedProperties.Remove(controller.PropertyData);

                // Remove the row
                mTableContainers[(int)mCurrentSelectedTable].RemoveRowByController(controller);

                // Update the buyable properties list.
                PopulateForSaleTable();
            }
        }
        /// <summary>
        /// The for-sale page is always set to the opposite of the owned page, so exactly one of
        /// them shows, and the caption names the page the next click will open.
        /// </summary>
        private void OnSwitchViewButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mOwnedPropertyParentWindow.Visible = !mOwnedPropertyParentWindow.Visible;
            mForSalePropertyParentWindow.Visible = !mOwnedPropertyParentWindow.Visible;

            if (mOwnedPropertyParentWindow.Visible == true)
            {
                mSwitchViewButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:ViewPurchaseableProperties");
            }
            else
            {
                mSwitchViewButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:ViewOwnedProperties");
            }
        }

        private void OnBuyPropertyButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // SelectedItem is negative when no row is selected.
            if (mBuyablePropertiesTableContainer.SelectedItem >= 0)
            {
                TableRow i = mBuyablePropertiesTableContainer.GetRow(mBuyablePropertiesTableContainer.SelectedItem);
                if (i != null)
                {
                    ForSaleRowController controller = i.RowController as ForSaleRowController; 

                    // Funds are checked again at click time, not only when the selection changed.
                    if ((controller != null) && (controller.PropertyData != null) && (Responder.Instance.BuyModel.AvailableFunds >= controller.PropertyData.Cost))
                    {
                        // A null result from Buy leaves the lists and tables unchanged.
                        IPropertyData newlyBoughtProperty = controller.PropertyData.Buy();

                        // Handle special cases.
                        if (newlyBoughtProperty != null)
                        {
                            // Refresh resort properties that are adjusted by proximity to other owned properties. This Refresh() only affects the
                            // tooltips. The actual property value is refreshed in the PopulateAllTables() call below.
                            IResortData data = newlyBoughtProperty.ResortData;
                            if (data != null)
                            {
                                data.Refresh();
                            }

                            // Add the newly bought property to the user's owned properties.
                            if (!controller.PropertyData.IsAlreadyPartialOwner)
                            {
                                // A buyer who was already a partial owner already has this
                                // property in mOwnedProperties, so it is not added a second time.
                                mOwnedProperties.Add(newlyBoughtProperty);
                            }

                            // Refresh the UI.
                            PopulateAllTables();
                        }
                    }
                }
            }
        }

        private void OnBuyablePropertySelected(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Disabled first, so any failed check below leaves the button disabled.
            mBuyPropertyButton.Enabled = false;

            if (mBuyablePropertiesTableContainer.SelectedItem >= 0)
            {
                TableRow i = mBuyablePropertiesTableContainer.GetRow(mBuyablePropertiesTableContainer.SelectedItem);
                if (i != null)
                {
                    ForSaleRowController controller = i.RowController as ForSaleRowController;

                    if ((controller != null) && (Responder.Instance.BuyModel.AvailableFunds >= controller.PropertyData.Cost))
                    {
                        mBuyPropertyButton.Enabled = true;
                    }
                }
            }

        }
        /// <summary>
        /// Get the currently selected property whether in the All tab or any other
        /// </summary>
        /// <returns></returns>
        private RealEstateRowController GetSelectedProperty()
        {
            // Only the current tab's table is read; for example with Venues selected, a selection
            // left in the All table is ignored.
            int tableIndex = (int)mCurrentSelectedTable;
            if (mTableContainers[tableIndex].SelectedItem >= 0)
            {
                TableRow i = mTableContainers[tableIndex].GetRow(mTableContainers[tableIndex].SelectedItem);
                return i.RowController as RealEstateRowController;
            }

            return null;
        }

        private IPropertyData GetSelectedPropertyData()
        {
            RealEstateRowController selectedItem = GetSelectedProperty();

            if (selectedItem != null)
            {
                return selectedItem.PropertyData;
            }

            return null;
        }


        /// <summary>
        /// Update visibility of the tables according to which tab is currently selected
        /// </summary>
        private void UpdateTableVisibility()
        {
            // Exactly one table, the one at mCurrentSelectedTable's index, is visible.
            for (int i=0; i<kNumTableContainers; ++i)
            {
                // Make the current selected table visible 
                mTableContainers[i].Visible = ((int)mCurrentSelectedTable == i);
            }
        }

        /// <summary>
        /// Callback when the user switches tabs
        /// </summary>
        /// <param name="oldTab"></param>
        /// <param name="newTab"></param>
        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            // A tab ID that matches no case keeps the current table, so nothing below changes.
            TableContainers newTable = mCurrentSelectedTable;

            switch ((ControlID)newTab.ID)
            {
                case ControlID.AllTab:
                    newTable = TableContainers.All;
                    break;
                case ControlID.RabbitholesTab:
                    newTable = TableContainers.Rabbitholes;
                    break;
                case ControlID.VenuesTab:
                    newTable = TableContainers.Venues;
                    break;
                case ControlID.VacationHomesTab:
                    newTable = TableContainers.VacationHomes;
                    break;
                case ControlID.PrivateLotsTab:
                    newTable = TableContainers.PrivateLots;
                    break;
                case ControlID.ResortsTab:
                    newTable = TableContainers.Resorts;
                    break;
            }

            // Re-selecting the same tab does nothing. A new tab shows its table, rebuilds it from
            // mOwnedProperties, and re-evaluates the buttons for that table's selection.
            if (newTable != mCurrentSelectedTable)
            {
                mCurrentSelectedTable = newTable;
                UpdateTableVisibility();
                
                PopulateTable(mCurrentSelectedTable);
                UpdateButtonAvailability();
            }
        }

        private void OnItemClicked(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            UpdateButtonAvailability();
        }

        private void UpdateButtonAvailability()
        {
            // All four buttons are reset to disabled with their normal tooltips, then enabled one
            // by one for the selected property. The greyed-out tooltips apply only when a property
            // is selected but fails that button's check.
            mSellButton.Enabled = false;
            mSellButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:Sell");

            mRenameButton.Enabled = false;
            mRenameButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:Rename");

            mCollectMoneyButton.Enabled = false;
            mCollectMoneyButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:CollectMoney");

            mCheckRequirementsButton.Enabled = false;
            mCheckRequirementsButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:CheckUpgradeRequirements");

            IPropertyData property = GetSelectedPropertyData();
            if (property != null)
            {
                // Selling is allowed for any selected property.
                mSellButton.Enabled = true;

                // Only enable rename for properties that you outright own.
                if (property.PropertyType != RealEstatePropertyType.VacationHome && property.IsFullOwner)
                {
                    mRenameButton.Enabled = true;
                }
                else
                {
                    mRenameButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:RenameGreyedOut");
                }

                // Only enable money claiming if we have money to collect, and we're in the same world as the object.
                if (property.CurrentCollectibleFunds > 0 && property.World == GameUtils.GetCurrentWorld())
                {
                    mCollectMoneyButton.Enabled = true;
                }
                else
                {
                    mCollectMoneyButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:CollectMoneyGreyedOut");
                }

                // Only enable the check upgrade requirements button if the venue is in the same world, and is a venue.
                if (property.PropertyType == RealEstatePropertyType.Venue && property.World == GameUtils.GetCurrentWorld())
                {
                    mCheckRequirementsButton.Enabled = true;
                }
                else
                {
                    mCheckRequirementsButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/Button:CheckUpgradeRequirementsGreyedOut");
                }
            }
        }
    }
}
