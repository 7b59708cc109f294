using System.Windows;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Base startup runs first, so App Center analytics and crash reporting start only
            // after the Startup handlers have run.
            base.OnStartup(e);

            // Initialize the Mobile Center SDK.
            AppCenter.Start(
                "YOUR_APPCENTER_APP_SECRET",
                typeof(Analytics),
                typeof(Crashes));
        }
    }
}
