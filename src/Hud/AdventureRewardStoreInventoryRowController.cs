/*
 * Binds one reward to a three-column table row (name with thumbnail and mini icon, required visa
 * level, price) and reads those values back through properties. The constructor adds one cell
 * controller per column in ColumnIds order, so a column's enum value is also its index in the
 * row's CellControllers list. Every property uses that index to reach its controller. Values live
 * in the controllers, not in fields here; only the reward and the disable flags are stored.
 * Disabled restyles every cell and rebuilds its tooltip from the reward description plus one line
 * per flag that is set.
 */
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public class AdventureRewardStoreInventoryRowController
    {
        #region Fields
        /// <summary>
        /// The row's CellControllers and CellWindows lists are aligned by column index, which both
        /// the constructor and the properties rely on.
        /// </summary>
        private TableRow mRow;
        private TableContainer mTable;
        private IUIAdventureReward mShopItem;
        private RewardDisableType mDisabled;

        /// <summary>
        /// ARGB shade applied to every cell window while the row is disabled.
        /// </summary>
        private static uint kDisabledShade     = 0x99ffffff;
        private static uint kNameTextColor     = 0xff003663;

        /// <summary>
        /// Each value is both the column position and the index into CellControllers. Adding a
        /// column means adding its controller at the same position in the constructor.
        /// </summary>
        private enum ColumnIds
        {
            kName = 0,
            kVisaLevel,
            kPriceEach
        }
        #endregion

        #region Constructors
        public AdventureRewardStoreInventoryRowController(TableRow row, TableContainer table, IUIAdventureReward shopItem)
        {
            this.mRow = row;
            this.mTable = table;
            this.mShopItem = shopItem;

            List<CellController> cellControllers = this.mRow.CellControllers;
            List<WindowBase> cellWindows = this.mRow.CellWindows;

            // The name cell gets the combined thumbnail, mini icon and text controller. It is
            // added first so that index 0 matches kName.
            TableThumbAndMiniAndTextController tableThumbAndMiniAndTextController = new TableThumbAndMiniAndTextController(cellWindows[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kName]);
            tableThumbAndMiniAndTextController.Color = new Color(AdventureRewardStoreInventoryRowController.kNameTextColor);
            cellControllers.Add(tableThumbAndMiniAndTextController);

            // Added in kVisaLevel then kPriceEach order, so they land at indexes 1 and 2.
            cellControllers.Add(new TableNumberController(cellWindows[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kVisaLevel]));
            cellControllers.Add(new TableNumberController(cellWindows[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kPriceEach]));

            // These setters look up the controllers added above, so they must run after all three
            // are in the list.
            this.Name = this.mShopItem.Name;
            this.VisaLevel = this.mShopItem.VisaLevelRequired;
            this.PriceEach = this.mShopItem.AncientCoinCost;
            this.ThumbKey = this.mShopItem.ThumbKey;
            this.WorldNameRequiredIcon = mShopItem.WorldRequired;

            // mDisabled already defaults to None, so this assignment fails the change test in the
            // setter and restyles nothing. That is why the loop below sets the tooltips directly.
            this.Disabled = RewardDisableType.None;
            foreach (WindowBase window in cellWindows)
            {
                window.TooltipText = mShopItem.Description;
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Returns null when there are no controllers or the first one is not the thumbnail/text
        /// controller.
        /// </summary>
        public string Name
        {
            get
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    // 'as' yields null on a type mismatch, so the outer cast never throws and the
                    // null check handles that case.
                    TableThumbAndMiniAndTextController tableThumbAndMiniAndTextController = (TableThumbAndMiniAndTextController)(cellControllers[0] as TableThumbAndMiniAndTextController);
                    if (tableThumbAndMiniAndTextController != null)
                    {
                        return tableThumbAndMiniAndTextController.Entry;
                    }
                }
                return null;
            }
            private set
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    TableThumbAndMiniAndTextController tableThumbAndMiniAndTextController = (TableThumbAndMiniAndTextController)(cellControllers[0] as TableThumbAndMiniAndTextController);
                    if (tableThumbAndMiniAndTextController != null)
                    {
                        tableThumbAndMiniAndTextController.Entry = value;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only; it sets the thumbnail on the name cell's controller at index 0.
        /// </summary>
        private ThumbnailKey ThumbKey
        {
            set
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    TableThumbAndMiniAndTextController thumb = (TableThumbAndMiniAndTextController)(cellControllers[0] as TableThumbAndMiniAndTextController);
                    if (thumb != null)
                    {
                        thumb.Thumbnail = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads column kPriceEach (index 2). Returns 0 when fewer than three controllers exist or
        /// that cell holds another controller type.
        /// </summary>
        public int PriceEach
        {
            get
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > (int)AdventureRewardStoreInventoryRowController.ColumnIds.kPriceEach)
                {
                    TableNumberController tableNumberController = (TableNumberController)(cellControllers[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kPriceEach] as TableNumberController);
                    if (tableNumberController != null)
                    {
                        return tableNumberController.Number;
                    }
                }
                return 0;
            }
            private set
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > (int)AdventureRewardStoreInventoryRowController.ColumnIds.kPriceEach)
                {
                    TableNumberController tableNumberController = (TableNumberController)(cellControllers[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kPriceEach] as TableNumberController);
                    if (tableNumberController != null)
                    {
                        tableNumberController.Number = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as PriceEach, on index 1. It returns 0 when the cell is missing, and the
        /// dialog then treats the row as needing no visa level.
        /// </summary>
        public int VisaLevel
        {
            get
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > (int)AdventureRewardStoreInventoryRowController.ColumnIds.kVisaLevel)
                {
                    TableNumberController tableNumberController = (TableNumberController)(cellControllers[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kVisaLevel] as TableNumberController);
                    if (tableNumberController != null)
                    {
                        return tableNumberController.Number;
                    }
                }
                return 0;
            }
            private set
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > (int)AdventureRewardStoreInventoryRowController.ColumnIds.kVisaLevel)
                {
                    TableNumberController tableNumberController = (TableNumberController)(cellControllers[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kVisaLevel] as TableNumberController);
                    if (tableNumberController != null)
                    {
                        tableNumberController.Number = value;
                    }
                }
            }
        }

        /// <summary>
        /// Screen position of the name cell's thumbnail, used by the dialog as the start point of
        /// the purchase animation. Returns Vector2.Zero when that cell is not the thumbnail
        /// controller.
        /// </summary>
        public Vector2 IconLocation
        {
            get
            {
                List<CellController> cellControllers = this.mRow.CellControllers;
                TableThumbAndMiniAndTextController tableThumbAndMiniAndTextController = (TableThumbAndMiniAndTextController)(cellControllers[(int)AdventureRewardStoreInventoryRowController.ColumnIds.kName] as TableThumbAndMiniAndTextController);
                if (tableThumbAndMiniAndTextController != null)
                {
                    return tableThumbAndMiniAndTextController.ThumbnailActualPosition;
                }
                return Vector2.Zero;
            }
        }     
        
        /// <summary>
        /// A flags value: the dialog combines CoinCount and VisaLevel with |, so both can be set at
        /// once. The setter does work only when the value actually changes.
        /// </summary>
        public RewardDisableType Disabled
        {
            get
            {
                return this.mDisabled;
            }
            set
            {
                if (this.mDisabled != value)
                {
                    this.mDisabled = value;
                    foreach (WindowBase window in this.mRow.CellWindows)
                    {
                        // A disabled row gets the translucent shade and an opaque fill, and an
                        // enabled row resets to no shade and a transparent fill. IgnoreMouse is
                        // false while disabled and true while enabled.
                        if (this.mDisabled != RewardDisableType.None)
                        {
                            window.ShadeColor = new Color(AdventureRewardStoreInventoryRowController.kDisabledShade);
                            window.FillColor = new Color(0xFFFFFFFF);
                            window.IgnoreMouse = false;                            
                        }
                        else
                        {
                            window.ShadeColor = new Color(0xFFFFFFFF);
                            window.FillColor = new Color(0x00000000);
                            window.IgnoreMouse = true;            
                        }
                        // The tooltip is reset to the plain description first, so lines from an
                        // earlier state never pile up. Example: with both flags set, the tooltip
                        // is the description, then the visa line, then the coins line, each on its
                        // own line.
                        window.TooltipText = mShopItem.Description;

                        if((mDisabled & RewardDisableType.VisaLevel) != 0)
                        {
                            window.TooltipText +="\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/AdventureRewardsShopDialog:NotEnoughVisaLevel");
                        }
                        if ((mDisabled & RewardDisableType.CoinCount) != 0)
                        {
                            window.TooltipText += "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/AdventureRewardsShopDialog:NotEnoughCoins");
                        }
                    }
                }
            }         
        }

        /// <summary>
        /// Only Beijing, Cairo and Paris map to a mini icon. Any other world leaves the key as
        /// kInvalidResourceKey, which is still written to the controller and replaces any earlier
        /// icon.
        /// </summary>
        public WorldName WorldNameRequiredIcon
        {
            set
            {
                ResourceKey key = ResourceKey.kInvalidResourceKey;
                if(value == WorldName.Beijing)
                {
                    key = ResourceKey.CreatePNGKey("glb_i_beijing_mini", 0);
                }
                else if(value == WorldName.Cairo)
                {
                    key = ResourceKey.CreatePNGKey("glb_i_cairo_mini", 0);
                }
                else if(value == WorldName.Paris)
                {
                    key = ResourceKey.CreatePNGKey("glb_i_paris_mini", 0);
                }
                List<CellController> cellControllers = this.mRow.CellControllers;
                if (cellControllers.Count > 0)
                {
                    TableThumbAndMiniAndTextController tableThumbAndMiniAndTextController = (TableThumbAndMiniAndTextController)(cellControllers[0] as TableThumbAndMiniAndTextController);
                    if (tableThumbAndMiniAndTextController != null)
                    {
                        tableThumbAndMiniAndTextController.MiniIcon = key;
                    }
                }
            }
        }

        /// <summary>
        /// The row has no quantity, so the total is just the single price.
        /// </summary>
        public int Total
        {
            get
            {
                return this.PriceEach;
            }
        }

        public IUIAdventureReward ShopItem
        {
            get
            {
                return this.mShopItem;
            }
        }
        #endregion

        #region Methods
        public void Update(CellController.UpdateFlags flags)
        {
        }

        /// <summary>
        /// Forwards to the flagged overload with kNone.
        /// </summary>
        public void Update()
        {
            this.Update(CellController.UpdateFlags.kNone);
        }
        #endregion
    }
}
