// Stand-in for the Microsoft.AppCenter SDK (not served here; a hosted service that is not rebuilt).
// Nothing is sent anywhere: Start does nothing and TrackError writes one trace line.
using System;
using System.Diagnostics;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Trace.TraceError("TrackError: " + exception);
        }
    }
}
