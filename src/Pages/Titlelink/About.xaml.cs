/*
 * Shows the tool name and trimmed version on the About page, and opens the bundled statement text
 * when its label is clicked.
 */
using System;
using System.IO;
using System.Reflection; // for CopyRight use
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SSDScopeApp.Pages.Titlelink
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl
    {
        public string appVersion { get; set; }

        public About()
        {
            InitializeComponent();

            getAppVersion();
        }

        private void getAppVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Version version = assembly.GetName().Version;

            string filePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The tool type flag takes priority; only without it does a market_services.ini file
            // beside the executable select the third name.
            if (global_var.toolType == "SSD_Scope_Pro")
            {
                ToolName.Text = SSDScopeApp.Resources.Resources.app_name2;
            }
            else if (File.Exists(filePath + "\\market_services.ini"))
            {
                ToolName.Text = SSDScopeApp.Resources.Resources.app_name3;
            }
            else
            {
                ToolName.Text = SSDScopeApp.Resources.Resources.app_name1;
            }

            appVersion = version.ToString();

            versionText.Text = appVersion.Substring(0, appVersion.LastIndexOf("."));
        }

        private void StatementLabe_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Opens the statement file in the executable's folder through the shell's default
            // handler for .txt files.
            System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\")) + "\\StatementText-SSDScopeAppWin.txt");
        }
    
}
}
