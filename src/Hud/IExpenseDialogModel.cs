/*
 * Receives a clicked row from the resort expense dialog, together with the row's expense data and
 * the mouse event arguments.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Resort;
using Sims3.UI.Store;

namespace Sims3.UI.Hud
{
    public interface IExpenseDialogModel
    {
        void ClickRow(ResortExpenseDialog.ExpenseData expenseData, UIMouseEventArgs args);
    }
}
