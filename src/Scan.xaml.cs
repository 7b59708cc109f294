/*
 * Runs a surface scan of the selected drive on a background worker. Both buttons call StartScan,
 * which passes a block step of 100 or 1 to the worker. The worker hands ScanDisk.ScanDrive a
 * handle, global_var.MaxLBA, the step, a USB flag, a stop callback and the progress reporter, then
 * closes the handle. The completion handler restores the buttons and shows success, a cleared bar
 * after a stop, or the error. The state is shared through global_var: scanStopFlag, scanComplete
 * and scanError carry the outcome. lockMSG is non-empty for as long as the scan runs, which blocks
 * other scans and is pushed to the tab bar through layout.SplitItems.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// Surface scan of the selected drive: READ DMA over the whole drive, every 100th block
    /// (quick) or every block (full); USB drives are read through SCSI ATA pass-through.
    /// </summary>
    public partial class Scan : UserControl
    {
        /// <summary>
        /// Progress reporting is switched on so the callback passed to ScanDrive can move the bar.
        /// </summary>
        private readonly BackgroundWorker ScanWorker = new BackgroundWorker();
        /// <summary>
        /// One ScanDisk and one Common_Function serve every scan this page runs.
        /// </summary>
        private readonly ScanDiskFunction.ScanDisk scanDisk = new ScanDiskFunction.ScanDisk();
        private readonly Common.Common_Function common = new Common.Common_Function();

        public Scan()
        {
            InitializeComponent();
            ScanWorker.WorkerReportsProgress = true;
            ScanWorker.DoWork += ScanWorker_DoWork;
            ScanWorker.ProgressChanged += ScanWorker_ProgressChanged;
            ScanWorker.RunWorkerCompleted += ScanWorker_RunWorkerCompleted;
        }

        /// <summary>Clears the last result; a scan needs a found drive that is not a RAID volume.</summary>
        public void ScanPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A reload during a scan would reset the bar and the buttons of the running scan, so
            // it is skipped.
            if (ScanWorker.IsBusy) return;
            ScanBar.Value = 0;
            ScanMsg.Text = string.Empty;
            // Scanning needs a found drive, and a RAID volume cannot be scanned.
            QuickBtn.IsEnabled = FullBtn.IsEnabled = global_var.find_dev && global_var.phy_disk != "RAID";
        }

        private void ScanPage_LayoutUpdated(object sender, EventArgs e)
        {
            // The flag is cleared before the reload, so each request reloads once even though
            // LayoutUpdated fires often.
            if (global_var.scanPageUpdateFlag)
            {
                global_var.scanPageUpdateFlag = false;
                ScanPage_Loaded(null, null);
            }
        }

        private void QuickBtn_Click(object sender, RoutedEventArgs e)
        {
            // A step of 100 reads every 100th block, while a step of 1 reads every block.
            StartScan(SSDScopeApp.Resources.Resources.quick_scan, 100, QuickBtn, FullBtn);
        }

        private void FullBtn_Click(object sender, RoutedEventArgs e)
        {
            StartScan(SSDScopeApp.Resources.Resources.full_scan, 1, FullBtn, QuickBtn);
        }

        /// <summary>The button of a running scan stops it.</summary>
        private void StartScan(string scanType, ulong step, Button scanBtn, Button otherBtn)
        {
            // A second click only raises the stop flag; ScanDrive polls it through the lambda, and
            // the completion handler resets the buttons.
            if (ScanWorker.IsBusy)
            {
                global_var.scanStopFlag = true;
                return;
            }
            // A non-empty lockMSG means another long operation holds the drive, and its text is
            // shown as the reason.
            if (!string.IsNullOrEmpty(global_var.lockMSG))
            {
                ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
                return;
            }

            global_var.scanType = scanType;
            global_var.scanStopFlag = false;
            global_var.scanComplete = false;
            global_var.scanError = string.Empty;
            // The lock is set before the worker starts, and the tab bar is refreshed so other tabs
            // stay locked for the scan's duration.
            global_var.lockMSG = scanType;
            global_var.layout?.SplitItems.TabEnable_LayoutUpdated();

            scanBtn.Content = SSDScopeApp.Resources.Resources.stop;
            otherBtn.IsEnabled = false;
            ScanBar.Value = 0;
            ScanMsg.Text = scanType;
            ScanWorker.RunWorkerAsync(step);
        }

        private void ScanWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ulong step = (ulong)e.Argument;
            CrystalDiskInfo info = null;
            // A selection index out of range or a null key leaves info null, and the drive is then
            // scanned as non-USB.
            if (global_var.selectIndex >= 0 && global_var.selectIndex < global_var.disk_key_list.Length && global_var.disk_key_list[global_var.selectIndex] != null)
                global_var.CrystalInfo.TryGetValue(global_var.disk_key_list[global_var.selectIndex], out info);
            // An interface text containing "USB" selects the SCSI ATA pass-through path in
            // ScanDrive.
            bool isUSB = info != null && info.Interface != null && info.Interface.Contains("USB");

            IntPtr handle = common.Create_Handle(global_var.phy_disk);
            try
            {
                // ScanDrive returns 0 on success; -3 is shown as a drive fault, and any other
                // value is shown as its code.
                int result = scanDisk.ScanDrive(handle, global_var.MaxLBA, step, isUSB, () => global_var.scanStopFlag, ScanWorker.ReportProgress);
                if (result != 0)
                    global_var.scanError = result == -3 ? SSDScopeApp.Resources.Resources.drive_fault : "Error, Msg code : " + result;
                // A stopped scan counts as incomplete even when ScanDrive returned 0, so the
                // completion handler shows the cleared state.
                global_var.scanComplete = result == 0 && !global_var.scanStopFlag;
            }
            finally
            {
                // The handle is closed even when ScanDrive throws.
                ATA.ATAClass.CloseHandle(handle);
            }
        }

        private void ScanWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged runs on the UI thread, so the bar can be set directly.
            ScanBar.Value = e.ProgressPercentage;
        }

        private void ScanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            QuickBtn.Content = SSDScopeApp.Resources.Resources.quick_scan;
            FullBtn.Content = SSDScopeApp.Resources.Resources.full_scan;
            QuickBtn.IsEnabled = FullBtn.IsEnabled = true;
            global_var.lockMSG = string.Empty;
            global_var.layout?.SplitItems.TabEnable_LayoutUpdated();

            // Order matters: success is checked first, then a stop, and otherwise the worker's
            // exception message takes precedence over scanError.
            if (global_var.scanComplete)
            {
                ScanBar.Value = 100;
                ScanMsg.Text = SSDScopeApp.Resources.Resources.scan_success;
            }
            else if (global_var.scanStopFlag)
            {
                ScanBar.Value = 0;
                ScanMsg.Text = string.Empty;
            }
            else
            {
                ScanMsg.Text = e.Error != null ? e.Error.Message : global_var.scanError;
            }
        }
    }
}
