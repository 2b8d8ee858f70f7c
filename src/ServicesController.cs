/*
 * Defines the service record and a modal dialog that lists services, lets the player pick one row
 * and, on accept, turns that service on or off. The constructor loads services from ServicesModel,
 * builds one ServiceRowController per row, sorts the table, resizes the window and shows the
 * available funds. Clicking a row decides whether Accept is enabled and sets its tooltip, and any
 * table change disables it again. Accepting runs OnEnd, which toggles the selected service, may
 * show a notification and reports the request outcome through Result.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Plain data for one service; ToggleService flips mActive, and PopulateTable fills in
    /// mSimGuid.
    /// </summary>
    public class ServiceInfo
    {
        public string mName;
        /// <summary>
        /// Notification text shown when the service is turned on (mRequestedTns) or off
        /// (mCancelledTns); a null or empty value shows no notification.
        /// </summary>
        public string mRequestedTns;
        public string mCancelledTns;
        public int mServiceType;
        public bool mActive;
        public int mPrice;
        public bool mRecurring;
        public bool mIsPaidWeekly;
        public string mAlreadyActiveToolTip;
        public string mActiveButMissingRequirementToolTip;
        public Sims3.SimIFace.ObjectGuid mSimGuid;

        //	Helper wrapper properties
        public bool CanBeCanceled
        {
            // True only when a cancel notification string is set; null and empty both count as
            // absent.
            get { return !string.IsNullOrEmpty(mCancelledTns); }
        }

    }

    public class ServicesController : ModalDialog
    {
        public enum ServiceCategory
        {
            Delivery = 0,
            Recurring,
            Emergency,
            Count,
        }

        #region Controls ID
        enum ControlID : uint
        {
            AvailableFundsText = 0x06D4DC00,
            TableContainer = 0x06D4DC01,
            AcceptButton = 0x06D4DC02,
            CancelButton = 0x06D4DC03,
        }
        #endregion Controls ID

        #region Construction + Destruction
        const string kLayoutName = "Service";						// Hard Coded Layout Name


        const int kWinExportID = 0x00000002;						// win.xml exported ID
        const bool kWindowModal = true;								// Window Modal, whether the dialog can get access to the mouse events when up
        const ModalDialog.PauseMode kPauseMode = PauseMode.PauseSimulator;	// What is the ModalDialog state, pauseMode parameter
        #endregion Construction + Destruction

        #region Member Variables
        Text mAvailableFundsText;
        TableContainer mTableContainer;
        Button mAcceptButton;
        Button mCancelButton;
        /// <summary>
        /// Row height before population; PopulateTable compares it with the table's current row
        /// height to resize the window.
        /// </summary>
        uint mOldRowHeight;

        /// <summary>
        /// Defaults to false and is written only in OnEnd.
        /// </summary>
        bool mbResult;
        #endregion Member Variables

        #region Instance Functions
        public static bool Show(ObjectGuid simGuid)
        {
            ServicesController controller = new ServicesController(simGuid);
            controller.StartModal();
            // Read after StartModal returns, so it holds whatever OnEnd stored.
            return controller.Result;
        }

        public ServicesController(ObjectGuid simGuid)
            : base(kLayoutName, kWinExportID, kWindowModal, kPauseMode, null)
        {
            // Cache widget win handles
            mAvailableFundsText = mModalDialogWindow.GetChildByID((uint)ControlID.AvailableFundsText, true) as Text;
            mTableContainer = mModalDialogWindow.GetChildByID((uint)ControlID.TableContainer, true) as TableContainer;
            mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
            mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.CancelButton, true) as Button;

            // Setup widgets
            mTableContainer.InternalGrid.SingleClick += new UIEventHandler<UIGridMouseEventArgs>(GridClicked);
            mTableContainer.TableChanged += new TableContainer.TableChangedEventHandler(OnTableChanged);
            // Captured before PopulateTable so the resize there can measure the change in row
            // height.
            mOldRowHeight = mTableContainer.RowHeight;

            // Setup dialog buttons
            this.OkayID = (uint)ControlID.AcceptButton;
            this.CancelID = (uint)ControlID.CancelButton;

            // Setup events
            mAcceptButton.Enabled = false;
            mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptButtonClick);
            mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);

            // Populate and Sort Items
            mServices.AddRange(Responder.Instance.ServicesModel.GetServices());
            PopulateTable(mServices, simGuid);
            // Passes 1, the index of the price column (ColumnIds.kPrice).
            mTableContainer.Sort(1);

            mModalDialogWindow.CenterInParent();

            UpdateAvailableFunds();


        }
        #endregion Instance Functions

        #region Modal Dialog Events
        protected override bool OnEnd(uint endID)
        {
            // Only the OK ID with a selected row toggles a service. OK with no selection
            // (SelectedItem below 0) leaves mbResult as it was, and any other ID sets it to false.
            if (endID == OkayID)
            {
                int iSelectedRow = this.mTableContainer.SelectedItem;
                if (iSelectedRow >= 0)
                {
                    // The cast result is used without a null check, which relies on every row
                    // carrying a ServiceRowController, as AddItem ensures.
                    ServiceRowController controlled = this.mTableContainer.GetRow(iSelectedRow).RowController as ServiceRowController;

                    mbResult = ToggleService(controlled.mService);
                }
            }
            else
            {
                mbResult = false;
            }

            return true;
        }

        private List<ServiceInfo> mServices = new List<ServiceInfo>();

        public bool Result
        {
            get { return mbResult; }
        }

        private void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            EndDialog(OkayID);
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            EndDialog(CancelID);
        }

        /// <summary>
        /// Any triggered control other than cancel is taken as accept, but only while the accept
        /// button is enabled.
        /// </summary>
        public override void OnTriggerControl(uint controlID)
        {
            if (controlID != CancelID && mAcceptButton.Enabled)
            {
                EndDialog(OkayID);
            }
        }

        public override void OnTriggerCancel()
        {
            // A cancel trigger closes the dialog with the Cancel ID, so OnEnd reports false.
            this.EndDialog(CancelID);
        }
        #endregion Modal Dialog Events

        #region Social Widget Events
        void GridClicked(WindowBase sender, UIGridMouseEventArgs eventArgs)
        {
            // Negative row indices skip all the checks but still play the click sound.
            if (eventArgs.Row >= 0) // a valid row
            {
                TableRow row = mTableContainer.GetRow(eventArgs.Row);
                if (row != null)
                {
                    ServiceRowController controlled = row.RowController as ServiceRowController;
                    if (controlled != null)
                    {
                        // For an active service, Accept is allowed only when it is recurring, so
                        // it can be cancelled; an active one-off service stays disabled with the
                        // already-active tooltip.
                        if (controlled.mService.mActive)
                        {
                            mAcceptButton.TooltipText = controlled.mService.mAlreadyActiveToolTip;

                            if (controlled.mService.mRecurring)
                            {
                                mAcceptButton.Enabled = true;							// must be ok to cancel this even if its already active.
                            }
                            else
                            {
                                mAcceptButton.Enabled = false;
                            }
                        }
                        else
                        {
                            // For an inactive service, a price above total funds disables Accept
                            // and shows the insufficient-funds tooltip; a price of 500 with funds
                            // of 300 is refused, while 300 with funds of 300 is allowed.
                            if (controlled.mService.mPrice > Responder.Instance.ServicesModel.GetTotalFunds())
                            {
                                mAcceptButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/UI/ShoppingUIWindow:InsufficientFundsDialogTitle");
                                mAcceptButton.Enabled = false;
                            }
                            else
                            {
                                mAcceptButton.TooltipText = controlled.mService.mActiveButMissingRequirementToolTip;

                                // Enabled only when the missing-requirement tooltip is exactly the
                                // empty string; any text, or null, disables Accept.
                                if (controlled.mService.mActiveButMissingRequirementToolTip == string.Empty)
                                {
                                    mAcceptButton.Enabled = true;
                                }
                                else
                                {
                                    mAcceptButton.Enabled = false;
                                }
                            }
                        }
                    }
                }
            }

            Audio.StartSound("ui_tertiary_button");
        }

        private void OnTableChanged()
        {
            // Any table change clears the tooltip and disables Accept until a row is clicked
            // again.
            mAcceptButton.TooltipText = string.Empty;
            mAcceptButton.Enabled = false;
        }
        #endregion Social Widget Events

        #region Service Template Functions

        void AddItem(Sims3.UI.TableContainer table, ServiceInfo info)
        {
            TableRow row = table.CreateRow();
            // The row controller builds its cells in its constructor, so the row is complete
            // before AddRow.
            ServiceRowController rowController = new ServiceRowController(row, table, info);
            row.RowController = rowController;
            table.AddRow(row);
        }

        private void PopulateTable(List<ServiceInfo> services, ObjectGuid simGuid)
        {


            // Populate table with services
            mTableContainer.Clear();
            mTableContainer.Visible = true;
            mTableContainer.Flush();
            foreach (ServiceInfo service in services)
            {
                AddItem(mTableContainer, service);

                // Stamps the caller's sim onto each service so ToggleService can check that sim's
                // phone.
                service.mSimGuid = simGuid;
            }
            mTableContainer.Flush();

            //resize window to match row height and count.
            uint rowHeight = mTableContainer.RowHeight;
            uint visibleRows = mTableContainer.VisibleRows;
            float delta = (rowHeight - mOldRowHeight) * visibleRows;
            int rows = mTableContainer.NumberRows;
            if (visibleRows > rows)
            {
                delta -= (visibleRows - rows) * rowHeight;
            }

            Rect winRect = mModalDialogWindow.Area;
            winRect.Height += delta;
            mModalDialogWindow.Area = winRect;
            // Stored so that a later call resizes relative to the new height.
            mOldRowHeight = rowHeight;

        }

        private bool ToggleService(ServiceInfo sInfo)
        {
            // The flag is flipped first, so the notification picked matches the new state: turning
            // on uses mRequestedTns and turning off uses mCancelledTns.
            sInfo.mActive = !sInfo.mActive;
            string tns = (sInfo.mActive ? sInfo.mRequestedTns : sInfo.mCancelledTns);

            // Special case to check to see if the sims are available.
            if (Responder.Instance.ServicesModel.CanRequestServiceFromPhone(sInfo) == false)
            {
                return false;
            }

            // display tns:
            if (!string.IsNullOrEmpty(tns))
            {
                StyledNotification.Format format
                    = new StyledNotification.Format(tns, StyledNotification.NotificationStyle.kSimTalking);

                // The first matching case picks the icon name and product versions passed to Show:
                // the sim's future phone first, then an installed EP9, and otherwise the default
                // icon.
                bool DoesSimHaveFuturePhone = Responder.Instance.ServicesModel.DoesSimHaveFuturePhone(sInfo.mSimGuid);
                if (DoesSimHaveFuturePhone)
                {
                    StyledNotification.Show(format,
                                            "w_future_phone",
                                            null,
                                            ProductVersion.EP11,
                                            ProductVersion.EP11);
                }
                else if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    StyledNotification.Show(format,
                                            "w_smart_phone",
                                            null,
                                            ProductVersion.EP9,
                                            ProductVersion.EP9);
                }
                else
                {
                    StyledNotification.Show(format, "glb_tns_phone_r2");
                }
            }

            // The outcome of this request becomes the dialog's Result.
            return Responder.Instance.ServicesModel.MakeServiceRequest(sInfo);
        }

        private void UpdateAvailableFunds()
        {
            // Called once from the constructor; this class does not refresh the caption later.
            int funds = Responder.Instance.ServicesModel.GetTotalFunds();

            mAvailableFundsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:AvailableFunds", EAText.GetMoneyString(funds));
        }
        #endregion Service Template Functions
    }
}
