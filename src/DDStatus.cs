/*
 * Defines the data and row logic for a download dashboard table that lists purchased store items.
 * DDStatus pairs a display string with a state, and DDStateName turns a state, content type and
 * percent into a localized caption. DDRecord bundles one purchase with its item, status, ids and
 * content type. DownloadDashboardInventoryRowController fills a table row's five cells from a
 * DDRecord and restyles the status cell as the state changes. Its RestartDownload handler marks
 * the record as queued and hands a download URL to an external launcher over a named pipe.
 * DDPercentCompleteMessage maps a reported percent to the state the row should show.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.UI
{
    /// <summary>
    /// Holds the text shown in a row's status cell and the state that decides how that cell is
    /// styled.
    /// </summary>
    public class DDStatus
    {
        public enum DDState
        {
            kDDStatus_Downloading,
            kDDStatus_QueuedForDownload,
            kDDStatus_InstallNow,
            kDDStatus_InstallNow_Error,
            kDDStatus_Installed,
            kDDStatus_Idle,
            kDDStatus_InventoryUpdated,
            kDDStatus_cardinal,
        };
        
        public string mStatusText;
        public DDState mState;

        /// <summary>
        /// Stores both values as given; neither is checked, and the text is not derived from the
        /// state.
        /// </summary>
        public DDStatus(string text, DDState state)
        {
            mStatusText = text;
            mState = state;
        }

        /// <summary>
        /// Builds the localized status caption for a state; the content type only matters for
        /// Installed, and the percent only matters for Downloading.
        /// </summary>
        public static string DDStateName(DDState state, InGameStoreItem.ContentTypes contentType, int percent)
        {
           switch(state)
           {
               case DDState.kDDStatus_Downloading:
			   {
				   string statusString = Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:Downloading"));
				   // A percent of 0 or less leaves just the bare Downloading caption; for example
				   // 42 yields that caption, a space, then the localized percent string formatted
				   // with 42.
				   if (percent > 0)
				   {
					   statusString += " ";
					   statusString += Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:PercentDownloaded"), percent);
				   }
				   return statusString;
			   }

               // The inner switch returns in every branch, so this case never falls through into
               // the next one.
               case DDState.kDDStatus_Installed:
               {
                   switch(contentType)
                   {
                       case InGameStoreItem.ContentTypes.kCTBuildObject:
                           return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:InstalledToBuildMode"));
                           
                       case InGameStoreItem.ContentTypes.kCTBuyObject:
                           return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:InstalledToBuyMode"));
                           
                       case InGameStoreItem.ContentTypes.kCTCASPart:
                           return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:InstalledToCAS"));
                           
                       case InGameStoreItem.ContentTypes.kCTWorld:
                           return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:InstalledToMainMenu"));
                           
                       // Any content type not listed shares the generic Installed caption with
                       // kCTUnknown.
                       default:
                       case InGameStoreItem.ContentTypes.kCTUnknown:
                           return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:Installed"));
                   }
               }

               case DDState.kDDStatus_QueuedForDownload:
                   return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:QueuedForDownload"));
                   
               // InstallNow has no caption here; DDStateName returns an empty string for it.
               case DDState.kDDStatus_InstallNow:
                   return "";
                   
               case DDState.kDDStatus_InstallNow_Error:
                    return Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:DownloadError"));
                   
               // Idle, InventoryUpdated and kDDStatus_cardinal land here and also get an empty
               // caption.
               default:
                   return String.Empty;
           }
        }
    }
    
    /// <summary>
    /// Carries everything one dashboard row needs. The row controller keeps this same record, so
    /// RestartDownload changes the state inside the shared DDStatus object rather than a copy.
    /// </summary>
    public class DDRecord
    {
        public DDItem mItem;
        public DDPurchase mPurchase;
        public InGameStoreItem.ContentTypes mContentType;
        public DDStatus mStatus;
        public string mOfbId;
        public string mPackageID;
    
        public DDRecord(DDItem item, 
                               DDPurchase purchase, 
                               DDStatus status, 
                               string ofbid,
                               string packageId,
                               InGameStoreItem.ContentTypes contentType)
        {
            mItem = item;
            mPurchase = purchase;
            mStatus = status;
            mContentType = contentType;
            mOfbId = ofbid;
            mPackageID = packageId;
        }
    }

    /// <summary>
    /// Binds one TableRow to a DDRecord. Every cell is reached through mRow.CellControllers by its
    /// ColumnIds index, so the list order set up in the constructor is what every property relies
    /// on.
    /// </summary>
    public class DownloadDashboardInventoryRowController 
    {
        private TableRow mRow;
        private TableContainer mTable;
        private DDRecord mRecord;
        
        /// <summary>
        /// Shade colour applied to every cell window while the row is disabled; enabling the row
        /// sets the shade back to 0xFFFFFFFF.
        /// </summary>
        static uint kDisabledShade = 0x99FFFFFF;
        static uint kNameTextColor = 0xFF003663;
        
        /// <summary>
        /// Starts false, so the Disabled setter only repaints the cells once the value actually
        /// changes.
        /// </summary>
        private bool mDisabled = false;

        /// <summary>
        /// Wires up the row's cell controllers and fills in every cell from the record.
        /// </summary>
        public DownloadDashboardInventoryRowController(TableRow row, TableContainer table, DDRecord record)
        {
            // Capture parameters
            mRow = row;
            mTable = table;
            mRecord = record;

            // Alias fields from parameters
            DDItem item = mRecord.mItem;
            DDPurchase purchase = mRecord.mPurchase;
            DDStatus status = mRecord.mStatus;

            // If the item, purchase or status is missing, no controllers are added. With an empty
            // controller list the getters that check the count return null and the setters do
            // nothing.
            if (((item != null) && (purchase != null)) && (status != null))
            {
                // Create controllers for our row
                List<CellController> cellControllers = mRow.CellControllers;
                List<WindowBase> cellWindows = mRow.CellWindows;

                // The controllers are added in ColumnIds order, from kIndex to kStatus, so that
                // each list index matches its column id; reordering these calls would make every
                // property reach the wrong cell.
                cellControllers.Add(new TableTextController(cellWindows[(int)ColumnIds.kIndex]));
                cellControllers.Add(new TableIconAndTextController(cellWindows[(int)ColumnIds.kName]));
                cellControllers.Add(new TableIconAndTextController(cellWindows[(int)ColumnIds.kBuyer]));
                cellControllers.Add(new TableTextController(cellWindows[(int)ColumnIds.kDate]));
                cellControllers.Add(new TableThumbTextButtonController(cellWindows[(int)ColumnIds.kStatus]));

                // This lookup relies on the Add calls above having put a
                // TableIconAndTextController at the kName index.
                TableIconAndTextController nameController = cellControllers[(int)ColumnIds.kName] as TableIconAndTextController;
                nameController.Color = new Color(kNameTextColor);
                // Passing true makes the item thumbnail visible in the name cell from the start.
                UpdateItemThumbnail(true);
                // Clicking the status cell's button raises CellChanged, which is how
                // RestartDownload gets called.
                cellControllers[(int)ColumnIds.kStatus].CellChanged += new Sims3.UI.CellController.TableCellChangedEventHandler(RestartDownload);
                
                // Initialize row values

                // Index cell
                this.ItemIndex = "";

                // Item name cell
                this.ItemName = (item.ShortDescription);
                
                // Buyer name cell
                this.BuyerName = (purchase.BuyerName);
                this.BuyerImageKey = (purchase.GiftIconKey);

                // Purchase date cell
                this.PurchaseDate = (purchase.PurchaseDate).ToString();

                // Status cell
                UpdateStatus(status);
            
                // The button text is always set to the Install Now caption, but UpdateStatus only
                // shows the button for the InstallNow and InstallNow_Error states.
                this.StatusButtonText = Responder.Instance.LocalizationModel.LocalizeString(("IGS/Ui/Caption/DownloadDashboard:InstallNow"));
                
                this.Disabled = false;
            }
        }
        
        /// <summary>
        /// Points the name cell's thumbnail at the item's package and sets its size and visibility.
        /// It does nothing if there is no record or if the name controller is missing or of another
        /// type.
        /// </summary>
        public void UpdateItemThumbnail(bool bVisible)
        {
            List<CellController> cellControllers = mRow.CellControllers;
            
            if ((mRecord != null) && (cellControllers != null) && (cellControllers.Count > (int)ColumnIds.kName))
            {
				TableIconAndTextController nameController = cellControllers[(int)ColumnIds.kName] as TableIconAndTextController;
				if (nameController != null)
				{
                    // The thumbnail's resource instance is the 64-bit hash of the package ID, so
                    // rows that share a package ID get the same thumbnail key.
                    ulong thumbnailInstance = ResourceUtils.HashString64(mRecord.mPackageID);
                    ResourceKey key = new ResourceKey(thumbnailInstance, 0xC4A140C0, 0x00000000);
                    ThumbnailKey thumbnailKey = new ThumbnailKey(key, ThumbnailSize.Large);

                    // A placeholder PNG is loaded and handed to SetThumbnail together with the
                    // package thumbnail key.
                    UIImage defaultImage = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("dashboard_placeholder_icn", 0u));
                    nameController.ImageSize = 64.0f;
                    nameController.ThumbnailVisible = bVisible;
                    nameController.SetThumbnail(thumbnailKey, defaultImage);
				}
            }
        }
        
        /// <summary>
        /// Copies the status text into the cell, then picks the text colour and which of the button
        /// or thumbnail is shown from the state. The text stays visible in every state.
        /// </summary>
        public void UpdateStatus(DDStatus status)
        {
            this.StatusText = status.mStatusText;
            DDStatus.DDState state = status.mState;
            switch(state)
            {
                case DDStatus.DDState.kDDStatus_Downloading:
                case DDStatus.DDState.kDDStatus_QueuedForDownload:
                    // Downloading, blue text, no border/button
                    this.StatusTextVisible = true;
                    this.StatusTextColor = new Color(0xFF0000FF); // blue
                    this.StatusButtonVisible = false;
                    this.StatusThumbnailVisible = false;
                    break;
                    
                case DDStatus.DDState.kDDStatus_Installed:
                // Every state without its own case, including Idle, InventoryUpdated and
                // kDDStatus_cardinal, gets the Installed styling.
                default:
                    // Download complete, black text, thumbnail icon
                    this.StatusTextVisible = true;
                    this.StatusTextColor = new Color(0xFF000000); // black
                    this.StatusButtonVisible = false;
                    this.StatusThumbnailVisible = true;
                    break;
                    
                // Only the two InstallNow states show the button, and the button is what lets the
                // user trigger RestartDownload.
                case DDStatus.DDState.kDDStatus_InstallNow_Error:
                    // Download error, red text, red border/button
                    this.StatusTextVisible = true;
                    this.StatusTextColor = new Color(0xFFFF0000); // red
                    this.StatusButtonVisible = true;
                    this.StatusThumbnailVisible = false;
                    break;
                    
                case DDStatus.DDState.kDDStatus_InstallNow:
                    //Installed or paused, black text, black border/button
                    this.StatusTextVisible = true;
                    this.StatusTextColor = new Color(0xFF000000); // black
                    this.StatusButtonVisible = true;
                    this.StatusThumbnailVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Each cell property below follows the same pattern: it looks up the controller for its
        /// column on every call, checks the list length and the controller type, and returns null
        /// or does nothing when either check fails.
        /// </summary>
        public string ItemIndex
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kIndex)
                {
                    TableTextController indexController = cellControllers[(int)ColumnIds.kIndex] as TableTextController;
                    if (indexController != null)
                    {
                        return indexController.Entry;
                    }
                }

                return null;
            }

            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kIndex)
                {
                    TableTextController indexController = cellControllers[(int)ColumnIds.kIndex] as TableTextController;
                    if (indexController != null)
                    {
                        indexController.Entry = value;
                    }
                }
            }
        }

        public string ItemName
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kName)
                {
                    TableIconAndTextController nameController = cellControllers[(int)ColumnIds.kName] as TableIconAndTextController;
                    if (nameController != null)
                    {
                        return nameController.Entry;
                    }
                }

                return null;
            }

            // Private setter: the name is written only from the record. Each write also applies
            // the same fixed text style ID that the buyer cell uses.
            private set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kName)
                {
                    TableIconAndTextController nameController = cellControllers[(int)ColumnIds.kName] as TableIconAndTextController;
                    if (nameController != null)
                    {
                        nameController.Entry = value;
                        nameController.TextStyle = 0x062EAE06;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. Besides setting the icon, it sets the image size to 90, while
        /// UpdateItemThumbnail uses 64.
        /// </summary>
        private ResourceKey ItemImageKey
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kName)
                {
                    TableIconAndTextController nameController = cellControllers[(int)ColumnIds.kName] as TableIconAndTextController;
                    if (nameController != null)
                    {
                        nameController.Icon = value;
                        nameController.ImageSize = 90.0f;
                    }
                }
            }
        }

        public string BuyerName
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kBuyer)
                {
                    TableIconAndTextController buyerController = cellControllers[(int)ColumnIds.kBuyer] as TableIconAndTextController;
                    if (buyerController != null)
                    {
                        return buyerController.Entry;
                    }
                }

                return null;
            }

            private set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kBuyer)
                {
                    TableIconAndTextController buyerController = cellControllers[(int)ColumnIds.kBuyer] as TableIconAndTextController;
                    if (buyerController != null)
                    {
                        buyerController.Entry = value;
                        buyerController.TextStyle = 0x062EAE06;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the purchase's gift icon next to the buyer name.
        /// </summary>
        private ResourceKey BuyerImageKey
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kBuyer)
                {
                    TableIconAndTextController buyerController = cellControllers[(int)ColumnIds.kBuyer] as TableIconAndTextController;
                    if (buyerController != null)
                    {
                        buyerController.Icon = value;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the text produced by ToString on the purchase date; nothing parses it back.
        /// </summary>
        public string PurchaseDate
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kDate)
                {
                    TableTextController dateController = cellControllers[(int)ColumnIds.kDate] as TableTextController;
                    if (dateController != null)
                    {
                        return dateController.Entry;
                    }
                }

                return null;
            }

            private set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kDate)
                {
                    TableTextController dateController = cellControllers[(int)ColumnIds.kDate] as TableTextController;
                    if (dateController != null)
                    {
                        dateController.Entry = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the text shown in the status cell, which UpdateStatus fills from
        /// DDStatus.mStatusText.
        /// </summary>
        public string StatusText
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        return statusController.Entry;
                    }
                }

                return null;
            }

            private set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        statusController.Entry = value;
                    }
                }
            }
        }

        public bool StatusTextVisible
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        statusController.EntryVisible = value;
                    }
                }
            }
        }

        public Color StatusTextColor
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        statusController.Color = value;
                    }
                }
            }
        }

        public string StatusButtonText
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        return statusController.ButtonEntry;
                    }
                }

                return null;
            }

            private set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {

                        statusController.ButtonEntry = value;
                    }
                }
            }
        }

        public bool StatusButtonVisible
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        statusController.ButtonVisible = value;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing in this class sets it; UpdateStatus only toggles the thumbnail's visibility.
        /// </summary>
        public ThumbnailKey StatusThumbnail
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                            statusController.Thumbnail = value;
                    }
                }
            }
        }

        public bool StatusThumbnailVisible
        {
            set
            {
                List<CellController> cellControllers = mRow.CellControllers;
                if (cellControllers.Count > (int)ColumnIds.kStatus)
                {
                    TableThumbTextButtonController statusController = cellControllers[(int)ColumnIds.kStatus] as TableThumbTextButtonController;
                    if (statusController != null)
                    {
                        statusController.ThumbnailVisible = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the screen position of the name cell's thumbnail, or Vector2.Zero when that cell
        /// does not hold a TableIconAndTextController.
        /// </summary>
        public Vector2 IconLocation
        {
            get
            {
                List<CellController> cellControllers = mRow.CellControllers;
                TableIconAndTextController nameController = cellControllers[(int)ColumnIds.kName] as TableIconAndTextController;
                if (nameController != null)
                {
                    return nameController.ThumbnailPosition;
                }
                return Vector2.Zero;
            }
        }

        /// <summary>
        /// The member order fixes the list index of each cell controller; kIndex is 0 and kStatus
        /// is 4.
        /// </summary>
        enum ColumnIds
        {
            kIndex,
            kName,
            kBuyer,
            kDate,
            kStatus,
        };

        /// <summary>
        /// Disabling the row gives every cell window the disabled shade and an opaque fill.
        /// Enabling it restores a shade of 0xFFFFFFFF and a fill of 0.
        /// </summary>
        public bool Disabled
        {
            get { return mDisabled; }
            set
            {
                if (mDisabled != value)
                {
                    mDisabled = value;

                    foreach (WindowBase cell in mRow.CellWindows)
                    {
                            if (mDisabled)
                            {
                                cell.ShadeColor = new Color(kDisabledShade);
                                cell.FillColor = new Color(0xFFFFFFFF);
                            }
                            else
                            {
                                cell.ShadeColor = new Color(0xFFFFFFFF);
                                cell.FillColor = new Color(0);
                            }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the record's mOfbId, which is the key RestartDownload uses in the
        /// queued-download collection, not the item's OFBId.
        /// </summary>
        public string OfbId
        {
			get
			{
				return mRecord.mOfbId;
			}
        }
        
        public void Update(CellController.UpdateFlags flags)
        {
        }

        /// <summary>
        /// Forwards to the flags overload with kNone.
        /// </summary>
        public void Update()
        {
            Update(CellController.UpdateFlags.kNone);
        }
        
        /// <summary>
        /// Runs when the status cell's button is clicked. It marks the item as queued, restyles the
        /// row, seeds the progress list and then asks the launcher to fetch the item.
        /// </summary>
        public void RestartDownload(CellController.UpdateFlags flags)
        {
			// The URL is built from the item's OFBId and its URL-encoded short description, and
			// ends with an empty encryptedAuthToken value.
			string url = "sims3://download/?ofbId=OFB-SIM3:"+mRecord.mItem.OFBId+"&name="+UrlEncode(mRecord.mItem.ShortDescription)+"&encryptedAuthToken=";
			// Records the download under the record's mOfbId in the dashboard's shared collection
			// of queued objects.
			DownloadDashboard.mObjectsQueuedForDownload.Add(mRecord.mOfbId, true);
			// Changes the shared DDStatus in place and then restyles the row, which gives blue
			// text with no button or thumbnail for the queued state.
			mRecord.mStatus.mState = DDStatus.DDState.kDDStatus_QueuedForDownload;
			UpdateStatus(mRecord.mStatus);
			// Adds a progress message of 0 percent keyed by the item's OFBId; the
			// DDPercentCompleteMessage constructor maps 0 to the Downloading state.
			DownloadDashboard.mPercentCompleteMessageList.Add(new DDPercentCompleteMessage(mRecord.mItem.OFBId.ToString(), 0));
			// The launcher is started before the URL is posted to its pipe server.
			OnlineFeatures.StartLauncher(false);
			OnlineFeatures.PostPipeMessage(Sims3Launcher.S3L_ServerName.LAUNCHER_MESSAGE_SERVER, Sims3Launcher.S3L_NamedPipeMessage.PIPE_HANDLE_URL, url);            
        }

        /// <summary>
        /// Percent-encodes a string for a URL query value. Letters and digits stay as they are,
        /// spaces become '+', and every other UTF-8 byte becomes % followed by two lowercase hex
        /// digits.
        /// </summary>
        public static string UrlEncode(string u)
        {
             // Working on UTF-8 bytes rather than characters means a non-ASCII character becomes
             // several escapes; for example 'é' is the bytes C3 A9 and comes out as %c3%a9.
             byte[] bytes = Encoding.UTF8.GetBytes(u);
             string result = String.Empty;
             for (int i = 0; i < bytes.Length; ++i)
             {
                 // Casting a byte to char keeps values 0 to 255, so only ASCII bytes can match the
                 // letter, digit and space tests.
                 char c = (char)bytes[i];
                 // Worked example: "Red Chair!" becomes "Red+Chair%21", because the space turns
                 // into '+' and '!' (byte 0x21) is escaped.
                 if ('a' <= c && c <= 'z')
                     result += c;
                 else if ('A' <= c && c <= 'Z')
                     result += c;
                 else if ('0' <= c && c <= '9')
                     result += c;
                 else if (c == ' ')
                     result += '+';
                 else
                     result += string.Format("%{0:x2}", bytes[i]);
             }
             return result;
         }
    }
    
    /// <summary>
    /// Pairs a progress percent with an item id and derives the state the dashboard should show for
    /// that progress.
    /// </summary>
    public class DDPercentCompleteMessage
    {
        public string mOfbId;
        public int mPercent;
        public DDStatus.DDState mState;
        
        public DDPercentCompleteMessage(string ofbid, int percent)
        {
            mOfbId = ofbid;
            mPercent = percent;
            // 100 or more maps to Installed, exactly -1 maps to InstallNow_Error, and every other
            // value maps to Downloading. For example 57 gives Downloading, 100 gives Installed and
            // -1 gives the error state.
            if (percent >= 100)
            {
                mState = DDStatus.DDState.kDDStatus_Installed;
            }
            else if (percent == -1)
            {
                mState = DDStatus.DDState.kDDStatus_InstallNow_Error;
            }
            else
            {
                mState = DDStatus.DDState.kDDStatus_Downloading;
            }
        }
    }
}
