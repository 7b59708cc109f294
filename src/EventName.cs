/*
 * Holds the event-name strings handed to the GA4 tracker's trackEventAsync calls, such as
 * WebApiError for failed firmware-service requests.
 */
namespace SSDScopeApp
{
    public static class EventName
    {
        public static readonly string View = "View";
        public static readonly string Settings = "Settings";
        public static readonly string Function = "Function";
        public static readonly string ProductSupport = "ProductSupport";
        public static readonly string FWDownloadAnalytics = "FWDownloadAnalytics";
        public static readonly string WebApiError = "WebApiError";
    }
}
