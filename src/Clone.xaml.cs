/*
 * Runs an external clone program inside the appControl host and keeps it in step with shared state
 * in global_var. The constructor picks the 64-bit or 32-bit executable from OS64Bit and disposes
 * the host when the control unloads. Each Loaded event flips the global cloneStatusFlag and sets
 * appControl._iscreated to match; a true flag also shows a close-other-applications warning.
 * LayoutUpdated refreshes the hosted window after a minimize and passes the host's completion flag
 * on as the global cloneCompleteFlag.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using SSDScopeApp.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using WpfAppControl;
using static SSDScopeApp.Resources.Resources;
using static SSDScopeApp.global_var;
using System.Management;
using Label = System.Windows.Controls.Label;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for Clone.xaml
    /// </summary>
    public partial class Clone : UserControl
    {
        /// <summary>
        /// Flipped on every Loaded, so the view event is tracked on the first, third, fifth load
        /// and so on.
        /// </summary>
        private bool IsLoad = true;
        
        public Clone()
        {
            System.Windows.RoutedEventHandler unloadedHandler = null;

            InitializeComponent();
            // The executable path is the application base directory plus the TSClone folder.
            if (OS64Bit == true)
            {
                appControl.ExeName = AppDomain.CurrentDomain.BaseDirectory + "\\TSClone\\TSClone64.exe";
            }
            else
            {
                appControl.ExeName = AppDomain.CurrentDomain.BaseDirectory + "\\TSClone\\TSClone32.exe";
            }
            

            if (unloadedHandler == null)
                unloadedHandler = delegate
                {
                    // Disposes the hosted program when this control leaves the visual tree.
                    appControl.Dispose();
                };
            Unloaded += unloadedHandler;

        }

        private void ClonePage_Loaded(object sender, RoutedEventArgs ev)
        {
            // Flips on each Loaded: false becomes true on the first load (warning shown), then
            // false on the next.
            global_var.cloneStatusFlag = global_var.cloneStatusFlag == true ? false : true;

            if (IsLoad == true)
            {
                global_var.Gtracker.trackEventAsync(Category.View, Action.View_SysClone, null, null);
                IsLoad = false;
            }
            else
            {
                IsLoad = true;
            }

            if (global_var.cloneStatusFlag == true)
            {
                appControl._iscreated = true;
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(SSDScopeApp.Resources.Resources.msg_clone_close_application, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);                                
            }
            else
            {                
                appControl._iscreated = false;                
            }

            // A non-empty lock message is shown after the clone warning, so both dialogs can
            // appear on one load.
            if (global_var.lockMSG != "" && global_var.lockMSG != null)            
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);            
        }

        private void ClonePage_LayoutUpdated(object sender, EventArgs e)
        {
            // Clearing bIsMinimized makes the refresh run once per restore, not on every layout
            // pass.
            if (global_var.bIsMinimized && global_var.cloneFlag == true)
            {
                appControl.RefreshWindow();
                global_var.bIsMinimized = false;
            }


            // LayoutUpdated fires often, so _iscomplete is reset once it is seen; each completion
            // raises cloneCompleteFlag one time.
            if (appControl._iscomplete == true) //Add this for solving issue - system clone complete cannot show dialog message.
            {
                appControl._iscomplete = false;
                
                global_var.cloneCompleteFlag = true;
                
            }

        }

        [DllImport(@"Kernel32.dll")]
        public static extern int GetSystemWow64Directory([In, Out] char[] lpBuffer, [MarshalAs(UnmanagedType.U4)]UInt32 size);
    }
}
