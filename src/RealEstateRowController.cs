/*
 * Supplies per-row controllers for the real estate tables, with one nested subclass per table
 * view. The abstract base keeps the property data and the row's cell window and cell controller
 * lists. Each subclass constructor creates one cell controller per column, reading values from
 * IPropertyData, and appends them in its Columns order. NameColumnIndex and CollectableColumnIndex
 * tell the base's UpdateName and UpdateCollectableMoney where those cells sit, so a row can be
 * refreshed without being rebuilt. The static helpers turn property types and world values into
 * localized strings, returning an empty string for anything they do not map.
 */
#define GAMEPLAY
using System;
using System.Collections.Generic;

using Sims3.SimIFace;

namespace Sims3.UI
{
    //---------------------------------------------------------------------------------------------

    public abstract class RealEstateRowController
    {
        /// <summary>
        /// Set once in the constructor. Every cell value and the DisplayName lookup read from it.
        /// </summary>
        private IPropertyData mPropertyData;
        /// <summary>
        /// Taken from row.CellControllers. Subclass constructors append to it in Columns order, so
        /// a controller's position in this list is the column index that UpdateName and
        /// UpdateCollectableMoney use.
        /// </summary>
        protected List<CellController> mCellControllers;
        /// <summary>
        /// The row's cell windows, indexed by each subclass's Columns values to find the window a
        /// new cell controller wraps.
        /// </summary>
        protected List<WindowBase> mCellWindows;

        //-------------------------------------------------------------------------------

        protected RealEstateRowController(TableRow row, TableContainer table, IPropertyData propertyData)
        {
            // Only stores references. The cells themselves are filled by the subclass constructor,
            // which runs after this one.
            mPropertyData = propertyData;
            mCellControllers = row.CellControllers;
            mCellWindows = row.CellWindows;
        }

        //-------------------------------------------------------------------------------

        public IPropertyData PropertyData
        {
            get
            {
                return mPropertyData;
            }
        }

        //-------------------------------------------------------------------------------

        protected string DisplayName
        {
            get
            {
                // Reads LocalizedName, whereas ForSaleRowController reads Name. A null or empty
                // value becomes the localized unnamed-lot caption.
                string name = PropertyData.LocalizedName;
                if (string.IsNullOrEmpty(name))
                {
                    name = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog:UnnamedLot");
                }
                return name;
            }
        }

        //-------------------------------------------------------------------------------

        public void UpdateName()
        {
            // The as-cast gives null if the cell at NameColumnIndex is not a text controller, and
            // in that case nothing is changed.
            TableTextController controller = mCellControllers[NameColumnIndex] as TableTextController;
            if (controller != null)
            {
                controller.Entry = DisplayName;
            }
        }
        //-------------------------------------------------------------------------------

        public void UpdateCollectableMoney()
        {
            // Rows without a collectible column return -1, which turns this into a no-op. For
            // example, a Venue returns 4, so the fifth cell gets the current collectible funds.
            int col = CollectableColumnIndex;
            if (col >= 0)
            {
                TableMoneyController controller = mCellControllers[col] as TableMoneyController;
                controller.Number = PropertyData.CurrentCollectibleFunds;
            }
        }

        //-------------------------------------------------------------------------------

        abstract public int NameColumnIndex { get; }
        /// <summary>
        /// A value of -1 means the row has no collectible funds column.
        /// </summary>
        abstract public int CollectableColumnIndex { get; }

        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------

        public static string GetLocalizedDeedType(RealEstatePropertyType type)
        {
            string localKey = null;

            // Five property types map to localization keys. Any other value leaves localKey null
            // and yields an empty string.
            switch (type)
            {
                case RealEstatePropertyType.RabbitHole:
                    localKey = "UI/RealEstateDialog:RabbitHolePropertyType";
                    break;
                case RealEstatePropertyType.VacationHome:
                    localKey = "UI/RealEstateDialog:VacationHomePropertyType";
                    break;
                case RealEstatePropertyType.Venue:
                    localKey = "UI/RealEstateDialog:VenuePropertyType";
                    break;
                case RealEstatePropertyType.PrivateLot:
                    localKey = "UI/RealEstateDialog:PrivateLot";
                    break;
                case RealEstatePropertyType.Resort:
                    localKey = "UI/RealEstateDialog:Resort";
                    break;
            }

            if (localKey != null)
            {
                return Responder.Instance.LocalizationModel.LocalizeString(localKey);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps four specific WorldName values to localized world captions. Any other world yields
        /// an empty string, so the World cell of a VacationHome row is blank for it.
        /// </summary>
        private static string GetLocalizedVacationWoroldName(WorldName world)
        {
            string localKey = null;

            switch (world)
            {
                // One of these WorldNames is a Chinese World, one a French World, and one an Egyptian World.

                case (WorldName)0x859db4c:
                    localKey = "Ui/Caption/Global/WorldName/EP01:China";
                    break;

                case (WorldName)0x859db48:
                    localKey = "Ui/Caption/Global/WorldName/EP01:Egypt";
                    break;

                case (WorldName)0x859db50:
                    localKey = "Ui/Caption/Global/WorldName/EP01:France";
                    break;

                case (WorldName)0xf36012a:
                    localKey = "Ui/Caption/Global/WorldName/EP11:FutureWorld";
                    break;
            }

            if (localKey != null)
            {
                return Responder.Instance.LocalizationModel.LocalizeString(localKey);
            }
            else
            {
                return string.Empty;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------

        public class All : RealEstateRowController
        {
            /// <summary>
            /// Column order for the all-properties view. Here the name is the second column, while
            /// most other views put it first.
            /// </summary>
            private enum Columns
            {
                Type = 0,
                Name,
                TotalValue
            }

            public All(TableRow row, TableContainer table, IPropertyData propertyData)
                : base(row, table, propertyData)
            {
                // Fill in the data.
                TableTextController controller = new TableTextController(mCellWindows[(int)Columns.Type]);
                controller.Entry = GetLocalizedDeedType(propertyData.PropertyType);
                //append owner type to rabbit hole deed
                if (propertyData.PropertyType == RealEstatePropertyType.RabbitHole)
                {
                    if (propertyData.IsFullOwner)
                    {
                        controller.Entry = controller.Entry + " (" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/RabbitholeOwnerType:FullOwner") + ")";
                    }
                    else
                    {
                        controller.Entry = controller.Entry + " (" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog/RabbitholeOwnerType:Partner") + ")";
                    }
                }
                // Added only after the suffix is applied, so the cell shows the combined text.
                mCellControllers.Add(controller);

                controller = new TableTextController(mCellWindows[(int)Columns.Name]);
                controller.Entry = DisplayName;
                mCellControllers.Add(controller);

                TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.TotalValue]);
                // This view shows TotalValue, while the type-specific views show StoredValue.
                moneyController.Number = PropertyData.TotalValue;
                mCellControllers.Add(moneyController);

            }

            //-------------------------------------------------------------------------------            

            public override int NameColumnIndex
            {
                get { return (int)Columns.Name; }
            }


            public override int CollectableColumnIndex
            {
                // There is no collectible column in this view, so UpdateCollectableMoney does
                // nothing for these rows.
                get { return -1; }
            }
        }

        //-------------------------------------------------------------------------------

        public class RabbitHole : RealEstateRowController
        {
            /// <summary>
            /// Column order for the rabbit hole view. CollectibleMoney is index 3, which
            /// CollectableColumnIndex returns.
            /// </summary>
            private enum Columns
            {
                Name = 0,
                FullOwner,
                StoredValue,
                CollectibleMoney
            }


            public RabbitHole(TableRow row, TableContainer table, IPropertyData propertyData)
                : base(row, table, propertyData)
            {
                // Fill in the data.
                TableTextController controller = new TableTextController(mCellWindows[(int)Columns.Name]);
                controller.Entry = DisplayName;
                mCellControllers.Add(controller);

                controller = new TableTextController(mCellWindows[(int)Columns.FullOwner]);
                // Shows the localized Yes or No caption depending on IsFullOwner.
                controller.Entry = PropertyData.IsFullOwner ? Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Yes") : Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:No");
                mCellControllers.Add(controller);

                TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.StoredValue]);
                moneyController.Number = PropertyData.StoredValue;
                mCellControllers.Add(moneyController);

                moneyController = new TableMoneyController(mCellWindows[(int)Columns.CollectibleMoney]);
                moneyController.Number = PropertyData.CurrentCollectibleFunds;
                mCellControllers.Add(moneyController);
            }

            //-------------------------------------------------------------------------------            

            public override int NameColumnIndex
            {
                get { return (int)Columns.Name; }
            }

            public override int CollectableColumnIndex
            {
                get { return (int)Columns.CollectibleMoney; }
            }

            //-------------------------------------------------------------------------------            

        }

        //-------------------------------------------------------------------------------

        public class Venue : RealEstateRowController
        {
            private enum Columns
            {
                VenueType = 0,
                Name,
                VenueLevel,
                StoredValue,
                CollectibleMoney
            }

            //-------------------------------------------------------------------------------            

            public Venue(TableRow row, TableContainer table, IPropertyData propertyData)
                : base(row, table, propertyData)
            {
                // Fill in the data.
                TableTextController controller = new TableTextController(mCellWindows[(int)Columns.VenueType]);
                // The venue type comes from the property's commercial lot type name, not from
                // GetLocalizedDeedType.
                controller.Entry = PropertyData.LocalizedCommercialLotTypeName;
                mCellControllers.Add(controller);

                controller = new TableTextController(mCellWindows[(int)Columns.Name]);
                controller.Entry = DisplayName;
                mCellControllers.Add(controller);

                controller = new TableTextController(mCellWindows[(int)Columns.VenueLevel]);
                // A negative VenueLevel shows the offline caption. Otherwise the level is shown
                // one-based, so level 0 displays as 1 and level 2 as 3.
                controller.Entry = (propertyData.VenueLevel < 0) ? Responder.Instance.LocalizationModel.LocalizeString("Gameplay/RealEstate/PropertyData:Offline") : Responder.Instance.LocalizationModel.LocalizeString("Ui/Global/Number:Number", (int)propertyData.VenueLevel + 1);
                mCellControllers.Add(controller);

                TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.StoredValue]);
                moneyController.Number = PropertyData.StoredValue;
                mCellControllers.Add(moneyController);

                moneyController = new TableMoneyController(mCellWindows[(int)Columns.CollectibleMoney]);
                moneyController.Number = PropertyData.CurrentCollectibleFunds;
                mCellControllers.Add(moneyController);
            }

            //-------------------------------------------------------------------------------            

            public override int NameColumnIndex
            {
                get { return (int)Columns.Name; }
            }

            public override int CollectableColumnIndex
            {
                get { return (int)Columns.CollectibleMoney; }
            }

            //-------------------------------------------------------------------------------            
        }

        //-------------------------------------------------------------------------------

        public class VacationHome : RealEstateRowController
        {
            /// <summary>
            /// Column order for the vacation home view. It has no collectible column.
            /// </summary>
            private enum Columns
            {
                World = 0,
                Name,
                StoredValue
            }

            //-------------------------------------------------------------------------------            

            public VacationHome(TableRow row, TableContainer table, IPropertyData propertyData)
                : base(row, table, propertyData)
            {
                // Fill in the data.
                TableTextController controller = new TableTextController(mCellWindows[(int)Columns.World]);
                // Only the four mapped world values produce text, and any other world leaves this
                // cell empty.
                controller.Entry = GetLocalizedVacationWoroldName(PropertyData.World);
                mCellControllers.Add(controller);

                controller = new TableTextController(mCellWindows[(int)Columns.Name]);
                controller.Entry = DisplayName;
                mCellControllers.Add(controller);

                TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.StoredValue]);
                moneyController.Number = PropertyData.StoredValue;
                mCellControllers.Add(moneyController);
            }

            //-------------------------------------------------------------------------------            

            public override int NameColumnIndex
            {
                get { return (int)Columns.Name; }
            }

            public override int CollectableColumnIndex
            {
                // There is no collectible column, so UpdateCollectableMoney skips these rows.
                get { return -1; }
            }

            //-------------------------------------------------------------------------------            

        }

        //-------------------------------------------------------------------------------

        public class PrivateLot : RealEstateRowController
        {
            /// <summary>
            /// Column order for the private lot view: name and stored value only.
            /// </summary>
            private enum Columns
            {
                Name = 0,
                StoredValue,
            }

            public PrivateLot(TableRow row, TableContainer table, IPropertyData propertyData)
                : base(row, table, propertyData)
            {
                // Fill in the data.
                TableTextController controller = new TableTextController(mCellWindows[(int)Columns.Name]);
                controller.Entry = DisplayName;
                mCellControllers.Add(controller);

                TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.StoredValue]);
                moneyController.Number = PropertyData.StoredValue;
                mCellControllers.Add(moneyController);
            }

            //-------------------------------------------------------------------------------            

            public override int NameColumnIndex
            {
                get { return (int)Columns.Name; }
            }

            public override int CollectableColumnIndex
            {
                // There is no collectible column, so UpdateCollectableMoney skips these rows.
                get { return -1; }
            }

            //-------------------------------------------------------------------------------            

        }

        //-------------------------------------------------------------------------------

        public class Resort : RealEstateRowController
        {
            /// <summary>
            /// Column order for the resort view, which has seven columns. CollectibleMoney is index
            /// 6.
            /// </summary>
            private enum Columns
            {
                Name = 0,
                Rating,
                Occupancy,
                Expenses,
                Revenue,
                StoredValue,
                CollectibleMoney,
            }

            /// <summary>
            /// Fetched from PropertyData.ResortData in the constructor and passed to the rating and
            /// expense cells, which open their dialogs against it.
            /// </summary>
            IResortData mResortData;
            /// <summary>
            /// Kept so that Update can tell the table to refresh after the rating cell reports a
            /// change.
            /// </summary>
            TableContainer mTable;

            //-------------------------------------------------------------------------------            
            public Resort(TableRow row, TableContainer table, IPropertyData propertyData)
                : base(row, table, propertyData)
            {
                mTable = table;
                mResortData = PropertyData.ResortData;

                // Fill in the data.
                TableTextController controller = new TableTextController(mCellWindows[(int)Columns.Name]);
                controller.Entry = DisplayName;
                mCellControllers.Add(controller);

                TableRatingController ratingController = new TableRatingController(mCellWindows[(int)Columns.Rating], mResortData);
                // Subscribing Update lets a changed rating refresh this row's name and the whole
                // table.
                ratingController.CellChanged += Update;
                mCellControllers.Add(ratingController);

                TableXofYController occupancyController = new TableXofYController(mCellWindows[(int)Columns.Occupancy]);
                // Current and maximum occupancy are cast to int for the X of Y cell.
                occupancyController.NumberX = (int)mResortData.CurrentOccupancy;
                occupancyController.NumberY = (int)mResortData.MaxOccupancy;
                mCellControllers.Add(occupancyController);

                TableExpenseController expenseController = new TableExpenseController(mCellWindows[(int)Columns.Expenses], mResortData);
                // Expenses are cast to int for the money cell. The expense controller also
                // receives mResortData so its button can open the expense dialog.
                expenseController.Number = (int)mResortData.Expenses;
                mCellControllers.Add(expenseController);

                TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.Revenue]);
                moneyController.Number = mResortData.Revenue;
                mCellControllers.Add(moneyController);

                moneyController = new TableMoneyController(mCellWindows[(int)Columns.StoredValue]);
                moneyController.Number = PropertyData.StoredValue;
                mCellControllers.Add(moneyController);

                moneyController = new TableMoneyController(mCellWindows[(int)Columns.CollectibleMoney]);
                moneyController.Number = PropertyData.CurrentCollectibleFunds;
                mCellControllers.Add(moneyController);

            }

            //-------------------------------------------------------------------------------            

            public override int NameColumnIndex
            {
                get { return (int)Columns.Name; }
            }

            public override int CollectableColumnIndex
            {
                get { return (int)Columns.CollectibleMoney; }
            }

            //-------------------------------------------------------------------------------

            public void Update(CellController.UpdateFlags flags)
            {
                // Only kValueChange is handled, and any other flag is ignored. The row name is
                // refreshed first, and then the table is notified that it changed.
                if (flags == CellController.UpdateFlags.kValueChange)
                {
                    UpdateName();

                    mTable.FireTableChanged();
                }
            }
        }
    }
}
