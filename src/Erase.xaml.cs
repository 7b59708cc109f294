/*
 * Starts a secure erase of the selected drive. The button is enabled only for a found drive that
 * is neither RAID nor NVMe, and that check runs again whenever erasePageUpdateFlag is raised. A
 * click refuses to run while lockMSG is set. Otherwise it sets lockMSG itself for the duration and
 * clears it afterwards, whether the erase ran or not.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// Secure erase of the selected drive through EraseDisk, which asks and reports on its own.
    /// </summary>
    public partial class Erase : UserControl
    {
        public Erase()
        {
            InitializeComponent();
        }

        private void ErasePage_Loaded(object sender, RoutedEventArgs e)
        {
            EraseBtn.IsEnabled = global_var.find_dev && global_var.phy_disk != "RAID" && !global_var.isNVMeDrive;
        }

        private void ErasePage_LayoutUpdated(object sender, EventArgs e)
        {
            if (global_var.erasePageUpdateFlag)
            {
                // The flag is cleared before the recheck, so later layout passes do not repeat it.
                global_var.erasePageUpdateFlag = false;
                ErasePage_Loaded(null, null);
            }
        }

        private void EraseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(global_var.lockMSG))
            {
                ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
                return;
            }

            SecurityErase.EraseDisk eraseDisk = new SecurityErase.EraseDisk();
            global_var.lockMSG = SSDScopeApp.Resources.Resources.erase;
            global_var.layout?.SplitItems.TabEnable_LayoutUpdated();
            // The confirmation dialog appears only when Ready_Do_SE returns true; otherwise the
            // erase is skipped and only the lock is released.
            if (eraseDisk.Ready_Do_SE(global_var.str_model, global_var.phy_disk)
                && ModernDialog.ShowMessage(SSDScopeApp.Resources.Resources.secure_erase_descript, SSDScopeApp.Resources.Resources.secure_erase, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                eraseDisk.Std_SE(global_var.phy_disk, global_var.str_model, 0);
            }
            // Every path reaches this line once the lock is taken, so the tabs are refreshed again
            // with lockMSG empty.
            global_var.lockMSG = string.Empty;
            global_var.layout?.SplitItems.TabEnable_LayoutUpdated();
        }
    }
}
