/*
 * Fills one row of the for-sale property table from an IForSalePropertyData. The constructor
 * builds three cell controllers: a text cell for the name, a text cell for the deed type and a
 * money cell for the cost. It appends them to the row's own controller list. The deed type text
 * comes from RealEstateRowController.GetLocalizedDeedType, so this table and the real estate
 * tables use the same wording for a type.
 */
#define GAMEPLAY
using System;
using System.Collections.Generic;

using Sims3.SimIFace;

namespace Sims3.UI
{
    //---------------------------------------------------------------------------------------------

    public class ForSaleRowController
    {
        private IForSalePropertyData mPropertyData;
        protected List<CellController> mCellControllers;
        protected List<WindowBase> mCellWindows;

        //-------------------------------------------------------------------------------

        private enum Columns
        {
            /// <summary>
            /// Each value is the index of a cell window in the row. The order here must match the
            /// row layout's column order, or a value lands in the wrong column.
            /// </summary>
            Name = 0,
            Type,
            Price
        }

        //-------------------------------------------------------------------------------

        public IForSalePropertyData PropertyData
        {
            get
            {
                return mPropertyData;
            }
        }

        //-------------------------------------------------------------------------------

        public ForSaleRowController(TableRow row, TableContainer table, IForSalePropertyData propertyData)
        {
            mPropertyData = propertyData;
            mCellControllers = row.CellControllers;
            mCellWindows = row.CellWindows;

            // Set the display name...
            TableTextController controller = new TableTextController(mCellWindows[(int)Columns.Name]);
            string name = propertyData.Name;
            // A null or empty name falls back to the localized unnamed-lot caption, so the name
            // cell is never left blank.
            if (string.IsNullOrEmpty(name))
            {
                name = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/RealEstateDialog:UnnamedLot");
            }
            controller.Entry = name;
            mCellControllers.Add(controller);

            // Set the deed type...
            controller = new TableTextController(mCellWindows[(int)Columns.Type]);
            controller.Entry = RealEstateRowController.GetLocalizedDeedType(propertyData.PropertyType);
            mCellControllers.Add(controller);

            // Set the deed cost
            TableMoneyController moneyController = new TableMoneyController(mCellWindows[(int)Columns.Price]);
            moneyController.Number = propertyData.Cost;
            mCellControllers.Add(moneyController);
        }

    }
}
