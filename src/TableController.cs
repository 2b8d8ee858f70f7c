/*
 * Provides cell controllers for the resort columns of the real estate table: an expenses money
 * cell with a button, and a rating cell with a reviews button. Button clicks do not open dialogs
 * directly. Instead they queue a OneShotFunctionTask on the Simulator, which then shows the
 * expense or review dialog for the shared IResortData. A review dialog that returns true makes the
 * rating cell report a kValueChange.
 */
using System;

using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;

namespace Sims3.UI
{
    #region TableExpenseController

    /// <summary>
    /// This class controls ResortViewDialog's Expenses column.
    /// </summary>
    public class TableExpenseController : TableMoneyController
    {
        #region Members

        IResortData mResortData;
        private Button mExpenseButton;

        #endregion // Members

        #region Constructor

        public TableExpenseController(WindowBase window, IResortData data) : base(window)
        {
            mResortData = data;
            // The button is child 2 of the cell window. If that child is not a Button, the field
            // is null.
            mExpenseButton = window.GetChildByID(2, true) as Button;
        }
        #endregion // Constructors


        #region Methods

        public override void InitHandlers()
        {
            // Removing before adding keeps a single subscription per handler, even if InitHandlers
            // runs more than once.
            mExpenseButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
            mExpenseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);

            mExpenseButton.MouseWheel -= new UIEventHandler<UIMouseEventArgs>(OnMouseWheel);
            mExpenseButton.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnMouseWheel);
        }

        public override float ForceAutosize(float newHeight)
        {
            // Returns 0 whatever newHeight is.
            return 0;
        }
        
        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The dialog opens from a simulator task instead of inside the click handler.
            Simulator.AddObject(new OneShotFunctionTask(DoDialog));
        }

        private void DoDialog()
        {
            Resort.ResortExpenseDialog.Show(mResortData);            
        }
        #endregion // Methods
    }
    #endregion // TableExpenseController

    #region TableRatingController

    public class TableRatingController : CellController
    {
        #region Members

        IResortData mResortData;
        private Button mReviewsButton;

        #endregion // Members

        #region Constructors

        public TableRatingController(WindowBase window, IResortData data) : base(window)
        {
            mResortData = data;
            mReviewsButton = window.GetChildByID(1, true) as Button;

            // Draws the star display from the resort's current rating when the cell is built.
            Resort.ResortReviewDialog.UpdateStars(window, mResortData.Rating, 2);
        }

        #endregion // Constructors

        #region Methods

        public override void InitHandlers()
        {
            // Removing before adding keeps a single subscription per handler, even if InitHandlers
            // runs more than once.
            mReviewsButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
            mReviewsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);

            mReviewsButton.MouseWheel -= new UIEventHandler<UIMouseEventArgs>(OnMouseWheel);
            mReviewsButton.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnMouseWheel);
        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            Simulator.AddObject(new OneShotFunctionTask(DoDialog));
        }

        private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if ((eventArgs.Modifiers & Modifiers.kModifierMaskShift) != 0)
            {
                Simulator.AddObject(new OneShotFunctionTask(DoRatingDialog));
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(DoDialog));
            }
        }

        private void DoDialog()
        {
            // A true result from Show is reported as kValueChange. RealEstateRowController.Resort
            // subscribes to CellChanged and, for that flag, refreshes the row name and fires a
            // table change.
            if (Resort.ResortReviewDialog.Show(mResortData))
            {
                FireCellChanged(UpdateFlags.kValueChange);                
            }
        }

        private void DoRatingDialog()
        {
            Resort.ResortRatingDialog.Show(mResortData);
        }

        public override int CompareTo(object obj)
        {
            TableRatingController other = obj as TableRatingController;
            if (other != null)
            {
                // Orders cells by resort rating, so a rating of 2 against 4 gives a negative
                // result. Any object that is not a TableRatingController compares as equal.
                return mResortData.Rating.CompareTo(other.mResortData.Rating);
            }

            return 0;
        }
        #endregion //Methods
    }
    #endregion // TableRatingController
}
