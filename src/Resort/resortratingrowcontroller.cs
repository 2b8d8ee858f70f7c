/*
 * Fills one resort rating table row. Cell window 0 gets a thumbnail and name controller, and cell
 * window 1 gets a number controller showing the score as an int.
 */
using System.Collections.Generic;

namespace Sims3.UI.Resort
{
    internal class ResortRatingRowController
    {
        protected List<CellController> mCellControllers;
        protected List<WindowBase> mCellWindows;

        public ResortRatingRowController(TableRow row, TableContainer table, ResortRatingDialog.RatingData ratingData)
        {
            this.mCellControllers = row.CellControllers;
            this.mCellWindows = row.CellWindows;

            TableThumbAndTextController ctrl1 = new TableThumbAndTextController(this.mCellWindows[0]);
            ctrl1.Thumbnail = ratingData.Thumbnail;
            ctrl1.Entry = ratingData.Name;
            // Controllers are added to the row's own list in the same order as cell windows 0 and
            // 1.
            this.mCellControllers.Add(ctrl1);

            TableNumberController ctrl2 = new TableNumberController(this.mCellWindows[1]);
            ctrl2.Number = (int)ratingData.Score;
            this.mCellControllers.Add(ctrl2);
        }
    }
}
