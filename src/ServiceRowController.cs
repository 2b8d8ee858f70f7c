/*
 * Fills one services-table row from a ServiceInfo with a name cell and a price cell, adding them
 * to the row's cell controllers in column order.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class ServiceRowController
    {
        /// <summary>
        /// Active services use the cancel colors for both cells, and inactive ones use the normal
        /// colors.
        /// </summary>
        readonly Color kEntryColorNormal = new Color(0xFF222B4D);
        readonly Color kEntryColorCancel = new Color(0xFFDB2149);
        readonly Color kPriceColorNormal = new Color(0xFF222B4D);
        readonly Color kPriceColorCancel = new Color(0xFFDB2149);

        /// <summary>
        /// Indexes into the row's cell windows; the cells are added in this same order.
        /// </summary>
        public enum ColumnIds
        {
            kName,
            kPrice
        }

        TableRow mRow = null;
        TableContainer mTable = null;

        internal ServiceInfo mService = null;

        public ServiceRowController(TableRow row, TableContainer table, ServiceInfo service)
        {
            // Cache widget win handles
            mRow = row;
            mTable = table;

            mService = service;

            // Add cells
            List<CellController> cellControllers = mRow.CellControllers;
            List<WindowBase> cellWindows = mRow.CellWindows;

            // First column
            TableTextController nameController = new TableTextController(cellWindows[(int)ColumnIds.kName]);

            // Recurring services get a suffix: the cancel caption when active and the recurring
            // caption when inactive. Non-recurring names are shown as they are.
            string serviceString = service.mName;
            if (service.mRecurring)
            {
                if (service.mActive)
                {
                    serviceString += " - " + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Services:CancelServices");
                }
                else
                {
                    serviceString += " - " + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Services:Recurring");
                }
            }

            nameController.Entry = serviceString;
            nameController.Color = (service.mActive ? kEntryColorCancel : kEntryColorNormal);
            cellControllers.Add(nameController);

            // Second column
            string priceString = @"Ui/Caption/Services/Price:Delivery";
            if (service.mPrice == 0)
            {
                priceString = @"Ui/Caption/Services/Price:Free";
            }
            else if (service.mIsPaidWeekly)
            {
                priceString = @"Ui/Caption/Services/Price:WeeklyRecurring";
            }
            else if (service.mRecurring == true)
            {
                priceString = @"Ui/Caption/Services/Price:Recurring";
            }

            // The chosen key goes to the number controller together with the raw price.
            TableNumberController priceController = new TableNumberController(cellWindows[(int)ColumnIds.kPrice], priceString);
            priceController.Number = service.mPrice;
            priceController.Color = (service.mActive ? kPriceColorCancel : kPriceColorNormal);
            cellControllers.Add(priceController);
        }
    }
}
