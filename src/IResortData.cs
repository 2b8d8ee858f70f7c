using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Resort; // ResortReviewData for interface IResortReviewData
using Sims3.UI.Hud;

namespace Sims3.UI
{
        /// <summary>
        /// Resort figures for the resort dialogs; Refresh reloads them.
        /// </summary>
        public interface IResortData
        {
            uint Rating { get; }
            /// <summary>
            /// Maximum occupancy is a float while current occupancy is a uint, so compare them
            /// after converting.
            /// </summary>
            float MaxOccupancy { get; }
            uint CurrentOccupancy { get; }
            /// <summary>
            /// Expenses is a float while Revenue is an int.
            /// </summary>
            float Expenses { get; }
            int Revenue { get; }
            void Refresh();
            string Name { get; }
            string Description { get; }

            // used by ResortExpenseDialog
            List<ResortExpenseDialog.ExpenseData> GetExpenses(); // should return list of non localized taxes, salaries, Utilities 
            List<IResortReviewData> GetReviews(); // returns list of reviews as non localized strings

            ThumbnailKey LotThumbnail { get; }
            // used by ResortRatingDialog

            /// <summary>
            /// Returns the text that describes the overall rating of the resort, including a count of the number of reviews
            /// e.g.: Based on 23 reviews
            /// </summary>
            /// <param name="ratings"> a list containing 4 ResortRatingData objects; one for each of the ratings, in the order in which they
            /// should be displayed </param>
            string GetRatingInfo(List<ResortRatingDialog.RatingData> ratings);

            /// <summary>
            /// ChangeName updates the Name property.
            /// </summary>
            void ChangeName(string newName);
        }
    }
