namespace Sims3.UI
{
    /// <summary>
    /// Provides a simple control wrapper for ColumnControls in this view.
    /// Allows dynamic setting of ColumnControl properties that would otherwise
    /// be configured only in layout files, such as header text and headerstyle with
    /// support for locale changing. The control also allows the passing in of an optional
    /// icon which can be displayed in the title bar in addition to text.
    /// </summary>
    public class BotCompetitionPanelColumnControl : ColumnControl
    {
        #region Constructors
        public BotCompetitionPanelColumnControl(uint winHandle)
            : base(winHandle)
        { }
        #endregion

        #region Override
        protected override string ColumControlLayoutName
        {
            get
            {
                return "BotCompetitionPanelColumnControl";
            }
        }
        #endregion
    }
}
