namespace Sims3.UI
{
    /// <summary>
    /// 
    /// Messages sent from the InGameStore to the UI.
    /// 
    /// </summary>
    public enum InGameStoreMessages : int
    {
        /// <summary>
        /// Browser loading content is starting.
        /// </summary>
        kMessageID_StartLoad = 0x00000000,

        /// <summary>
        /// Browser loading content has stopped.
        /// </summary>
        kMessageID_StopLoad = 0x00000001,

        /// <summary>
        /// Browser is loading on a secure connection.
        /// </summary>
        kMessageID_ConnectionIsSecure = 0x00000002,

        /// <summary>
        /// Browser is not loading on a secure connection.
        /// </summary>
        kMessageID_ConnectionNotSecure = 0x00000003,

        /// <summary>
        /// Breadcrumb text information for jump to anchor links on a page.
        /// Useuful for navigating inside a long page.
        /// </summary>
        kMessageID_BreadCrumbText = 0x00000004,

        /// <summary>
        /// The back arrow button should be enabled.
        /// </summary>
        kMessageID_BackArrowEnable = 0x00000005,

        /// <summary>
        /// The back arrow button should be disabled.
        /// </summary>
        kMessageID_BackArrowDisable = 0x00000006,

        /// <summary>
        /// The forward arrow button should be enabled.
        /// </summary>
        kMessageID_ForwardArrowEnable = 0x00000007,

        /// <summary>
        /// The forward arrow buutton should be disabled. 
        /// </summary>
        kMessageID_ForwardArrowDisable = 0x00000008,

        /// <summary>
        /// Command and message values are protocol codes shared with the store, so renumbering
        /// would break communication.
        /// </summary>
        kMessageID_Reload = 0x00000009,

        kMessageID_LauncherLogin = 0x0000000A,

        kMessageID_LauncherLogout = 0x0000000B,

        kMessageID_LoginFromLauncher = 0x0000000C,

        kMessageID_LogoutFromLauncher = 0x0000000D,

        /// <summary>
        /// Tells the store to close itself.
        /// </summary>
        kMessageID_DoClose = 0x0000000E,

        /// <summary>
        /// Tells the store to kick off a login sequence
        /// </summary>
        kMessageID_DoLogin = 0x0000000F,

        /// <summary>
        /// Tells the store to kick off a logout sequence
        /// </summary>
        kMessageID_DoLogout = 0x00000010,

        /// <summary>
        /// DD messages report launcher download progress and manifest status.
        /// </summary>
        kMessageID_DD_ProgressUpdate = 0x00000011,

        kMessageID_DD_ManifestReady = 0x00000012,

        kMessageID_DD_ManifestFailed = 0x00000013,

        kMessageID_DD_LauncherIdle = 0x00000014,

        kMessageID_UI_PromptForCredentials = 0x00000015,

        kMessageID_UI_LoginCanceled = 0x00000016,

        kMessageID_RefreshPurchaseManifest = 0x00000017,

        /// <summary>
        /// IGS messages come in pairs of success and failure values, each pair taking consecutive
        /// codes.
        /// </summary>
        kMessageID_IGS_PurchaseSuccess = 0x00000018,

        kMessageID_IGS_PurchaseFailure = 0x00000019,

        kMessageID_IGS_PngDownloadSuccess = 0x0000001A,

        kMessageID_IGS_PngDownloadFailure = 0x0000001B,

        kMessageID_IGS_FsiDownloadParamsSuccess = 0x0000001C,

        kMessageID_IGS_FsiDownloadParamsFailure = 0x0000001D,

        kMessageID_IGS_FsiDownloadSuccess = 0x0000001E,

        kMessageID_IGS_FsiDownloadFailure = 0x0000001F,

        /// <summary>
        /// Called after the server returns data about new and updated content. Checks for new builds etc.
        /// </summary>
        kMessageID_IGS_SetsDownloadSuccess = 0x00000020,

        kMessageID_IGS_SetsDownloadFailure = 0x00000021,

        kMessageID_IGS_FeaturedMainMenuDownloadSuccess = 0x00000022,

        kMessageID_IGS_FeaturedMainMenuDownloadFailure = 0x00000023,

        /// <summary>
        /// This follows the individual FSI download results.
        /// </summary>
        kMessageID_IGS_FinishedFSIDownload = 0x00000024,

        kMessageID_IGS_PointsBalanceDownloadSuccess = 0x00000025,

        kMessageID_IGS_PointsBalanceDownloadFailure = 0x00000026,
    }
}
