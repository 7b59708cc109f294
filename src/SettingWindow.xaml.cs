 /*
  * Settings window whose four toggles each copy their state into a globalValues flag. Each toggle
  * also sends one Settings analytics event through globalValues.GA4tracker, naming the setting and
  * whether it was switched on or off. Before its controls are built, the constructor may force the
  * thread's culture from the first line of LangTest.txt beside the executable. Closing only hides
  * the window, so the same instance can be shown again with its toggle states intact.
  */
 using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using System.Windows.Interop;
using MahApps.Metro.Controls;


namespace SSDScopeApp
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {         
            // Runs before InitializeComponent so the culture is already in place when the controls
            // load; without the file, the system culture stays.
            if (File.Exists(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + "LangTest.txt"))
            {

                System.IO.StreamReader file = new System.IO.StreamReader(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + "LangTest.txt");

                // Only the first line is read. Trim strips surrounding whitespace, so "de-DE "
                // becomes "de-DE".
                String lang = file.ReadLine();
                file.Close();
                var ci = new System.Globalization.CultureInfo(lang.Trim());
                // CurrentCulture affects number and date formatting and CurrentUICulture affects
                // resource lookup; both change only for this UI thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void setting_closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the instance alive, whereas a closed WPF window cannot be shown again.
            Hide();
        }

        /// <summary>
        /// Reads the toggle's state and mirrors it into globalValues.setting_TRIM. Both branches
        /// then put the setting name and on/off into the shared globalValues.parameters and pass
        /// that collection by reference to trackEventAsync.
        /// </summary>
        private void toggle_trim_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_trim.Toggled)
            {
                globalValues.setting_TRIM = true;
                globalValues.parameters.Add(EventParameter.Setting, Setting.TRIM);
                globalValues.parameters.Add(EventParameter.Switch, Switch.On);
                // The call is not awaited, so the handler does not wait for the event to be sent.
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
            else
            {
                globalValues.setting_TRIM = false;
                globalValues.parameters.Add(EventParameter.Setting, Setting.TRIM);
                globalValues.parameters.Add(EventParameter.Switch, Switch.Off);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
        }

        /// <summary>
        /// Same pattern as the TRIM handler, for setting_Min and the MinimizeOnStart setting.
        /// </summary>
        private void toggle_startMin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_startMin.Toggled)
            {
                globalValues.setting_Min = true;
                globalValues.parameters.Add(EventParameter.Setting, Setting.MinimizeOnStart);
                globalValues.parameters.Add(EventParameter.Switch, Switch.On);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
            else
            {
                globalValues.setting_Min = false;
                globalValues.parameters.Add(EventParameter.Setting, Setting.MinimizeOnStart);
                globalValues.parameters.Add(EventParameter.Switch, Switch.Off);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
        }

        /// <summary>
        /// Same pattern, for setting_AutoStart and RunOnStartup.
        /// </summary>
        private void toggle_autoStart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_autoStart.Toggled)
            {
                globalValues.setting_AutoStart = true;
                globalValues.parameters.Add(EventParameter.Setting, Setting.RunOnStartup);
                globalValues.parameters.Add(EventParameter.Switch, Switch.On);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
            else
            {
                globalValues.setting_AutoStart = false;
                globalValues.parameters.Add(EventParameter.Setting, Setting.RunOnStartup);
                globalValues.parameters.Add(EventParameter.Switch, Switch.Off);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
        }

        /// <summary>
        /// Same pattern, for setting_healthNotify and LowHealthNotify.
        /// </summary>
        private void toggle_healthNotify_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_healthNotify.Toggled)
            {
                globalValues.setting_healthNotify = true;
                globalValues.parameters.Add(EventParameter.Setting, Setting.LowHealthNotify);
                globalValues.parameters.Add(EventParameter.Switch, Switch.On);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
            else
            {
                globalValues.setting_healthNotify = false;
                globalValues.parameters.Add(EventParameter.Setting, Setting.LowHealthNotify);
                globalValues.parameters.Add(EventParameter.Switch, Switch.Off);
                globalValues.GA4tracker.trackEventAsync(EventName.Settings, ref globalValues.parameters);
            }
        }
    }
}
