namespace Sims3.UI
{
    /// <summary>
    /// 
    /// Message sent from UI to InGameStore
    /// 
    /// </summary>
    public enum InGameStoreCommands : int
    {

        /// <summary>
        /// Browser url or address change
        /// </summary>
        kCommandID_URIChange = 0x02E90000,

        /// <summary>
        /// Browser stop loading action selected 
        /// </summary>
        kCommandID_Stop = 0x02E90001,

        /// <summary>
        /// Browser reload action selected
        /// </summary>
        kCommandID_Reload = 0x02E90002,

        /// <summary>
        /// Browser back action clicked
        /// </summary>
        kCommandID_PrevPage = 0x02E90003,

        /// <summary>
        /// Browser forward action selected
        /// </summary>
        kCommandID_NextPage = 0x02E90004,

        /// <summary>
        /// Browser home page action selected
        /// </summary>
        kCommandID_Home = 0x02E90005,

        /// <summary>
        /// User clicked the breadcrumb text item 0
        /// </summary>
        kCommandID_BreadCrumb0 = 0x02E90006,

        /// <summary>
        /// User clicked the breadcrumb text item 1
        /// </summary>
        kCommandID_BreadCrumb1 = 0x02E90007,

        /// <summary>
        /// User clicked the breadcrumb text item 2
        /// </summary>
        kCommandID_BreadCrumb2 = 0x02E90008,

        /// <summary>
        /// User clicked the breadcrumb text item 3
        /// </summary>
        kCommandID_BreadCrumb3 = 0x02E90009,

        /// <summary>
        /// User clicked the breadcrumb text item 4
        /// </summary>
        kCommandID_BreadCrumb4 = 0x02E9000A,

        /// <summary>
        /// User clicked the breadcrumb text item 5
        /// </summary>
        kCommandID_BreadCrumb5 = 0x02E9000B,

        /// <summary>
        /// User clicked the breadcrumb text item 6
        /// </summary>
        kCommandID_BreadCrumb6 = 0x02E9000C,

        /// <summary>
        /// User clicked the breadcrumb text item 7
        /// </summary>
        kCommandID_BreadCrumb7 = 0x02E9000D,

        /// <summary>
        /// Browser minimized action selected
        /// </summary>
        kCommandID_Minimize = 0x02E9000E,

        /// <summary>
        /// Browser in an invalid minimized state
        /// </summary>
        kCommandID_MinimizeInvalid = 0x02E9000F,

        /// <summary>
        /// Browser refresh (re-request data) action selected
        /// </summary>
        kCommandID_Refresh = 0x02E90010,

        /// <summary>
        /// Native UTF8 text 
        /// </summary>
        kCommandID_Utf8 = 0x02E90011,

        /// <summary>
        /// Open the system browser and navigate to the game store origin environment
        /// </summary>
        kCommandID_OpenUrl = 0x02E90015,

        /// <summary>
        /// Open the Web Browser to the registration page for the offer/store
        /// </summary>
        kCommandID_RegistrationPage = 0x02E90016,

        /// <summary>
        /// These account commands continue the 0x02E9 sequence; values 0x02E90012 through
        /// 0x02E90014 are not used.
        /// </summary>
        kCommandID_ForgotPasswordPage = 0x02E90017,

        kCommandID_GameRegistrationPage = 0x02E90018,

        kCommandID_RegisterOriginPage = 0x02E90019,

        kCommandID_CompleteAccountPage = 0x02E9001A,

        // Close the store and keep its session, so that it can be resumed
        kCommandID_SuspendIGS = 0x02E9001B,

        // Close the store and end its session
        kCommandID_CloseIGS = 0x02E9001C,

        /// <summary>
        /// These two values lie outside the 0x02E9 block and must stay exactly as they are.
        /// </summary>
        kCommandID_BuySimPointsPage = 0x0DC8A3EF,

        kCommandID_BuySims4Page = 0x0FF5232A,
    }
}
