using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Windows;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// base.OnStartup runs first so the Application is fully set up before reporting starts and
        /// the window is created.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Analytics and Crashes start before the main window is built, so failures while
            // constructing it are reported.
            AppCenter.Start("00000000-0000-0000-0000-000000000000",
                   typeof(Analytics), typeof(Crashes));

            // MainWindow builds its window in code, so it is started here.
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
