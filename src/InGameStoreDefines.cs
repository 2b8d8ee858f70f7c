namespace Sims3.UI
{
    /// <summary>
    /// 
    /// Additional Defines for In Game Store
    /// 
    /// </summary>
    public enum InGameStoreDefines : int
    {
        /// <summary>
        /// Export delimiter 
        /// </summary>
        kDefines_Delimiter = 0xE000,
    }
}
