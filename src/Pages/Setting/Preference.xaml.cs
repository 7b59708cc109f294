/*
 * Shows and stores two startup preferences, minimizing on startup and running at startup, as
 * registry values that the shared Common_Function reads and writes. On load, the toggles are set
 * from the stored values, and their states are recorded in slots 1 and 2 of
 * global_var.SettingCompare_before. Each toggle handler then writes the new value and records it
 * in the matching SettingCompare_after slot, so the settings page can compare the two arrays when
 * it unloads. The run-at-startup handlers also register or remove a startup task that points at
 * the running assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Threading;
using System.Reflection;

namespace SSDScopeApp.Pages.Setting
{
    /// <summary>
    /// Preference.xaml 的互動邏輯
    /// </summary>
    public partial class Preference : UserControl
    {
        Common.Common_Function common = new Common.Common_Function();
 

        public Preference()
        {
            InitializeComponent();
        }

        private void AppSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored value is compared through ToString, so a stored 1 of any type reads as
            // checked, while a missing value (null) or anything else reads as unchecked.
            Object ans_MinimizeOnStartup = common.getRegistryValue("MinimizeOnStartup");
            if (ans_MinimizeOnStartup != null && ans_MinimizeOnStartup.ToString() == "1")
            {
                minimizeToggle.IsChecked = true;
            }
            else
            {
                minimizeToggle.IsChecked = false;
            }

            Object ans_StartOnStartup = common.getRegistryValue("RunAtStartup");
            if (ans_StartOnStartup != null && ans_StartOnStartup.ToString() == "1")
            {
                startupToggle.IsChecked = true;
            }
            else
            {
                startupToggle.IsChecked = false;
            }

            // These slots are the baseline that the settings page compares on unload; slot 0
            // belongs to the TRIM page.
            global_var.SettingCompare_before[1] = minimizeToggle.IsChecked;
            global_var.SettingCompare_before[2] = startupToggle.IsChecked;
        }

        private void minimizeToggle_Checked(object sender, RoutedEventArgs e)
        {
            common.setRegistryValue("MinimizeOnStartup", 1);
            global_var.SettingCompare_after[1] = true;
        }

        private void minimizeToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            common.setRegistryValue("MinimizeOnStartup", 0);
            global_var.SettingCompare_after[1] = false;
        }

        private void startupToggle_Checked(object sender, RoutedEventArgs e)
        {
            common.setRegistryValue("RunAtStartup", 1);
            // The task is given the executing assembly's path, and true creates the entry; the
            // Unchecked handler passes the same names with false.
            common.regStartupTask("Galvonia SSD Scope 2015", "Galvonia SSD Scope 2015", "Galvonia SSD Scope 2015", Assembly.GetExecutingAssembly().Location, true);
            global_var.SettingCompare_after[2] = true;
        }

        private void startupToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            common.setRegistryValue("RunAtStartup", 0);
            common.regStartupTask("Galvonia SSD Scope 2015", "Galvonia SSD Scope 2015", "Galvonia SSD Scope 2015", Assembly.GetExecutingAssembly().Location,false);
            global_var.SettingCompare_after[2] = false;
        }
    }
}
