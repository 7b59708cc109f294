/*
 * Holds the string constants sent with analytics events. Category, Action and Label serve the
 * older category/action/label form. GoogleTracker sends the action and label as parameters and
 * turns the category into the event name. EventParameter lists the GA4 parameter keys, and the
 * small classes after it hold the strings sent for them.
 */
namespace SSDScopeApp
{
    public static class Category
    {
        /// <summary>
        /// GoogleTracker maps these two categories to EventName.Function and EventName.Settings.
        /// Any other category becomes the event name with its spaces removed, so View stays "View"
        /// and OSVersion becomes "UserOSVersion".
        /// </summary>
        public static string Function_Use = "Function Use";
        public static string Setting = "Setting";
        public static string View = "View";
        public static string OSVersion = "User OS Version";
    }

    /// <summary>
    /// GoogleTracker sends these under the Action key. The members before WatchSMART contain spaces
    /// and can be reassigned; the last five are readonly and have no spaces.
    /// </summary>
    public static class Action
    {
        public static string Func_SMART = "Watch SMART";
        public static string Func_Performance = "Performance Test";
        public static string Func_EraseFull = "Full Erase";
        public static string Func_EraseForce = "Force Erase";
        public static string Func_ScanQuick = "Quick Scan";
        public static string Func_ScanFull = "Full Scan";
        public static string Func_SystemClone = "System Clone";
        public static string Func_FWUpgrade = "FW Upgrade";
        public static string Func_Refresh = "Refresh";
        public static string Set_TrimON = "Trim ON";
        public static string Set_TrimOFF = "Trim OFF";
        public static string Set_StartMinON = "Min at Start ON";
        public static string Set_StartMinOFF = "Min at Start OFF";
        public static string Set_StartUpON = "Run Start up ON";
        public static string Set_StartUpOFF = "Run Start up OFF";
        public static string View_Status = "Status View";
        public static string View_Tool = "Tool View";
        public static string View_SysClone = "System Clone View";
        public static string View_FWUpdrage = "FW Upgrade View";
        public static string View_Setting = "Setting View";
        public static string View_About = "About View";
        public static string View_Help = "Help View";
        public static string ViewMarket = "Market View";
        public static string View_MarketStatus = "Market Status View";
        public static string OS_Ver_Win7 = "Windows 7";
        public static string OS_Ver_Win8 = "Windows 8";
        public static string OS_Ver_Win8_1 = "Windows 8.1";
        public static string OS_Ver_Win10 = "Windows 10";
        public static readonly string WatchSMART = "WatchSMART";
        public static readonly string PCInfoExport = "PCInfoExport";
        public static readonly string SystemClone = "SystemClone";
        public static readonly string PartitionClone = "PartitionClone";
        public static readonly string FWDownload = "FWDownload";
    }

    /// <summary>
    /// GoogleTracker sends these under the literal key "Label", and only when a label is passed;
    /// with a null label no such parameter is added.
    /// </summary>
    public static class Label
    {
        public static string Func_SystemClone_OS = "Clone OS Only";
        public static string Func_SystemClone_Ext = "Clone Extend Disk";
        public static string Func_SystemClone_OSExt = "Clone OS and Extend";
    }
    /// <summary>
    /// GA4 event parameter keys; the values below are what each key is set to.
    /// </summary>
    public static class EventParameter
    {
        public static readonly string Page = "Page";
        /// <summary>
        /// The older tracker puts its action text under this key. Its label and value go under
        /// "Label" and "Value", which have no constant in this class.
        /// </summary>
        public static readonly string Action = "Action";
        public static readonly string Result = "Result";
        public static readonly string Way = "Way";
        public static readonly string Product = "Product";
        public static readonly string Model = "Model";
        public static readonly string FWVersion = "FWVersion";
        public static readonly string Setting = "Setting";
        public static readonly string Switch = "Switch";
        public static readonly string ErrorType = "ErrorType";
        public static readonly string Reason = "Reason";
    }

    public static class Page
    {
        public static readonly string StatusView = "StatusView";
        public static readonly string PCInformation = "PCInformation";
        public static readonly string SystemClone = "SystemClone";
        public static readonly string PartitionClone = "PartitionClone";
        public static readonly string Setting = "Setting";
        public static readonly string About = "About";
        public static readonly string Help = "Help";
    }

    public static class Result
    {
        public static readonly string Success = "Success";
        public static readonly string Fail = "Fail";
        public static readonly string Cancel = "Cancel";
    }

    /// <summary>
    /// System clone options.
    /// </summary>
    public static class Way
    {
        /// <summary>
        /// OSOnly, ExtendDisk and OSOnlyAndExtend correspond in wording to Label's
        /// Func_SystemClone_OS, Func_SystemClone_Ext and Func_SystemClone_OSExt texts.
        /// </summary>
        public static readonly string Normal = "Normal";
        public static readonly string OSOnly = "OSOnly";
        public static readonly string ExtendDisk = "ExtendDisk";
        public static readonly string OSOnlyAndExtend = "OSOnlyAndExtend";
    }

    public static class Product
    {
        /// <summary>
        /// Two values split SupportedGalvoniaModels from NotSupportedGalvoniaModels, and the third
        /// is NotSupportedOtherModels. No value here covers a supported other model.
        /// </summary>
        public static readonly string SupportedGalvoniaModels = "SupportedGalvoniaModels";
        public static readonly string NotSupportedGalvoniaModels = "NotSupportedGalvoniaModels";
        public static readonly string NotSupportedOtherModels = "NotSupportedOtherModels";
    }

    public static class Setting
    {
        /// <summary>
        /// The on/off state is sent as a separate Switch value. The older Action constants fold the
        /// state into the text instead, as in Set_TrimON and Set_TrimOFF.
        /// </summary>
        public static readonly string TRIM = "TRIM";
        public static readonly string MinimizeOnStart = "MinimizeOnStart";
        public static readonly string RunOnStartup = "RunOnStartup";
        /// <summary>
        /// LowHealthNotify has no Set_ counterpart among the older Action constants.
        /// </summary>
        public static readonly string LowHealthNotify = "LowHealthNotify";
    }

    public static class Switch
    {
        public static readonly string On = "On";
        public static readonly string Off = "Off";
    }

    public static class ErrorType
    {
        /// <summary>
        /// The FW and URL prefixes split these into firmware and URL errors. Within each group, the
        /// Exception values are kept apart from the Fail and Error ones.
        /// </summary>
        public static readonly string FWParsingException = "FWParsingException";
        public static readonly string FWContentFail = "FWContentFail";
        public static readonly string URLParsingException = "URLParsingException";
        public static readonly string URLContentFail = "URLContentFail";
        public static readonly string URLRequestException = "URLRequestException";
        public static readonly string FWDownloadException = "FWDownloadException";
        public static readonly string FWDownloadError = "FWDownloadError";
    }
}
