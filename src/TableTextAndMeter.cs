/*
 * Adds a fill bar, the child with ID 0xe5f0040, to a text cell and lets callers set its value.
 */
using Sims3.SimIFace;
using StringTable = Sims3.UI.LocalizedStringService;

namespace Sims3.UI
{
    /// <summary>
    /// A cell controller that handles text with a meter.
    /// </summary>
    public class TableTextAndMeter : TableTextController
    {
        protected FillBarController mMeter;

        public TableTextAndMeter(WindowBase window)
            : base(window)
        {
            mMeter = window.GetChildByID(0xe5f0040, false) as FillBarController;
            mMeter.PreInit();
            mMeter.Initialize(0.0f, 1.0f, 0.0f);
        }

        public void SetMeterValue(float percent)
        {
            // RefreshBar follows the value change so the bar redraws with the new value.
            mMeter.Value = percent;
            mMeter.RefreshBar();
        }
    }
}
