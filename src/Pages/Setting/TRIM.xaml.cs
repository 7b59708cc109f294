/*
 * Shows whether TRIM is enabled on the system and lets the user switch it, using SystemTRIM's
 * fsutil commands. On load, a supported Windows version gets the toggle set from the detected
 * state, while any other version gets a not-supported message and a hidden toggle. In both cases
 * the toggle state is recorded in slot 0 of SettingCompare_before. The toggle handlers switch
 * TRIM, mirror the state in global_var.TRIMEnable and in the message, and record it in slot 0 of
 * SettingCompare_after.
 */
using TRIMFunction;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Threading;

namespace SSDScopeApp.Pages.Setting
{
    /// <summary>
    /// TRIM.xaml 的互動邏輯
    /// </summary>
    public partial class TRIM : UserControl
    {
        TRIMFunction.SystemTRIM setTRIM = new TRIMFunction.SystemTRIM();

        public TRIM()
        {
            InitializeComponent();
        }
        
        private void TRIMWindow_Loaded(object sender, RoutedEventArgs e)
        {
			// The OS name is matched by substring, so any name that contains one of these strings
			// counts as supported.
			if(global_var.OSVer.Contains("Windows 7") || global_var.OSVer.Contains("Windows 8") || global_var.OSVer.Contains("Windows 8.1") || global_var.OSVer.Contains("Windows 10") || global_var.OSVer.Contains("Windows Embedded"))
			{
			    TrimMsg.Visibility = Visibility.Visible;
                TrimMsg.Content = string.Empty;
			  TRIMToggle.Visibility = Visibility.Visible;
                Detect_trim();
			}
			else
			{
                TrimMsg.Visibility = Visibility.Visible;
                TrimMsg.Content = SSDScopeApp.Resources.Resources.msg_not_support_os;
                TRIMToggle.Visibility = Visibility.Hidden;
			}

            
            // On an unsupported OS, detection is skipped, so this records whatever state the
            // toggle already had.
            global_var.SettingCompare_before[0] = TRIMToggle.IsChecked;
        }


        private void TRIMBtn_Checked(object sender, RoutedEventArgs e)
        {
            // The argument becomes the DisableDeleteNotify value, so 0 turns TRIM on here and the
            // Unchecked handler's 1 turns it off.
            setTRIM.TrimSwitch(0);
            TRIMToggle.IsChecked = true;
            global_var.TRIMEnable = true;
            TrimMsg.Content = SSDScopeApp.Resources.Resources.msg_trim_enabled;

            global_var.SettingCompare_after[0] = true;
        }

        private void TRIMBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            setTRIM.TrimSwitch(1);
            TRIMToggle.IsChecked = false;
            global_var.TRIMEnable = false;
            TrimMsg.Content = SSDScopeApp.Resources.Resources.msg_trim_disabled;

            global_var.SettingCompare_after[0] = false;
        }

        private void Detect_trim()
        {
            bool ans = setTRIM.CmdDetectTrim();

            if (ans)
            {
                TRIMToggle.IsChecked = true;
                global_var.TRIMEnable = true;
                TrimMsg.Content = SSDScopeApp.Resources.Resources.msg_trim_enabled;
            }
            else
            {
                TRIMToggle.IsChecked = false;
                global_var.TRIMEnable = false;
                TrimMsg.Content = SSDScopeApp.Resources.Resources.msg_trim_disabled;
            }
        }



    }
}
