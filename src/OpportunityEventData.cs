namespace Sims3.UI
{
    #region Attributes
    
    /// <summary>
    /// Data for the opportunities changed event
    /// </summary>
    public struct OpportunityEventData
    {
        /// <summary>
        /// Struct carrying only the event id; a default instance holds 0.
        /// </summary>
        public uint mEventId; // Host level id of the event from story progression
    }

    #endregion
}
