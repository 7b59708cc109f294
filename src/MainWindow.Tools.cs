using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AppCenter.Crashes;
using TSDeviceInfoLib;

namespace SSDScopeApp
{
    /// <summary>
    /// The tools page (surface scan, speed test), the over-provisioning page and the low-health
    /// notice.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region tools page
        private void ToolGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The performance page is shown first.
            if (toolTabPage == ToolTabPage.none)
                ToolTabBtn_performance_Click(null, null);
        }

        private void ToolGrid_LayoutUpdated(object sender, EventArgs e)
        {
            // Keeps the erase page's download button in the state that page last gave it.
            if (DownloadBtn.IsEnabled != isEraseDownloadBtnEnabled)
                DownloadBtn.IsEnabled = isEraseDownloadBtnEnabled;
        }

        private void ComboBox_driveSelect_toolsPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectDrive(comboBox_driveSelect_toolsPage) && currentScopePage == ScopeTabPage.tools)
            {
                ToolsTabControl_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// The three drive lists share one selection: a drive picked in one of them is shown on
        /// every page. False when the list has no selection.
        /// </summary>
        private bool selectDrive(System.Windows.Controls.ComboBox driveList)
        {
            if (driveList.SelectedValue == null)
                return false;

            if (globalValues.currentDeviceName != driveList.SelectedValue.ToString())
            {
                globalValues.currentDeviceName = driveList.SelectedValue.ToString();
                if (!globalValues.isOtherProcessing)
                {
                    UpdateStatusUI(true);
                }
            }
            return true;
        }
        #endregion

        #region scan disk
        private void ToolGrid_scan_Loaded(object sender, RoutedEventArgs e)
        {
            if (ScanDiskBW.IsBusy || SpeedTestBW.IsBusy)
                return;
            scan_img.Visibility = Visibility.Visible;
            scan_gif.Visibility = Visibility.Collapsed;
            scanPerText.Text = "0%";
            scanPerBar.Value = 0;
            enableScanBtn(true);
        }

        private void QuickBtn_Click(object sender, RoutedEventArgs e)
        {
            startScan(true);
        }

        private void FullBtn_Click(object sender, RoutedEventArgs e)
        {
            startScan(false);
        }

        /// <summary>
        /// Scans the selected drive, every 100th block (quick) or every block (full). A click on
        /// the running scan's button stops it.
        /// </summary>
        private void startScan(bool isQuick)
        {
            if (ScanDiskBW.IsBusy)
            {
                isStopScan = true;
                return;
            }
            if (globalValues.driveSelectedIdx < 0 || globalValues.driveSelectedIdx >= globalValues.TsDeviceList.Count)
                return;

            isQuickFlag = isQuick;
            isStopScan = false;
            scanComplete = false;
            scanError = string.Empty;

            enableScanBtn(false);
            System.Windows.Controls.Button scanBtn = isQuick ? quickBtn : fullBtn;
            System.Windows.Controls.Button otherBtn = isQuick ? fullBtn : quickBtn;
            scanBtn.Content = SSDScopeApp.Resources.Resources.stop;
            otherBtn.IsEnabled = false;
            scan_img.Visibility = Visibility.Collapsed;
            scan_gif.Visibility = Visibility.Visible;
            scanPerText.Text = "0%";
            scanPerBar.Value = 0;

            ScanDiskBW.RunWorkerAsync();
        }
        #endregion

        #region speed test
        /// <summary>
        /// Runs the DiskSpd benchmark on a partition of the selected drive with 1 GiB free.
        /// </summary>
        private void SpeedTestBtn_Click(object sender, RoutedEventArgs e)
        {
            if (SpeedTestBW.IsBusy || globalValues.driveSelectedIdx < 0 || globalValues.driveSelectedIdx >= globalValues.TsDeviceList.Count)
                return;

            TSDevice device = globalValues.TsDeviceList[globalValues.driveSelectedIdx];
            CrystalDiskMark.SpeedTest speedTest = new CrystalDiskMark.SpeedTest();
            if (device.phyDrive == "RAID" || !speedTest.initPT(device.phyDrive))
            {
                // As on the performance page: a display name without "(" lists no partition.
                MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.performance, device.displayName.Contains("(")
                    ? SSDScopeApp.Resources.Resources.msg_partition_need_more_space_for_test : SSDScopeApp.Resources.Resources.msg_create_partition_test, "", "OK");
                w.Owner = this;
                w.ShowDialog();
                return;
            }

            globalValues.isOtherProcessing = true;
            enableScanBtn(false);
            SpeedTestBtn.IsEnabled = false;
            performance_img.Visibility = Visibility.Collapsed;
            performance_gif.Visibility = Visibility.Visible;
            SeqReadText.Text = SSDScopeApp.Resources.Resources.sequentialRead;
            SeqWriteText.Text = SSDScopeApp.Resources.Resources.sequentialWrite;
            SeqReadSpeed.Text = SeqWriteSpeed.Text = RanReadSpeed.Text = RanWriteSpeed.Text = "0 MB/s";

            // Every drive but a USB (or UASP) one gets the queue-depth-32 sequential runs, as
            // DrvInfo.checkATAProtocol decides; their interface text is "USB...".
            bool isATA = !device.supportInterface.Contains("USB");
            SpeedTestBW.RunWorkerAsync(new object[] { speedTest, isATA });
            if (isATA)
            {
                SeqReadText.Text += "(Q32T1)";
                SeqWriteText.Text += "(Q32T1)";
            }
        }

        /// <summary>
        /// Writes the test file, runs the four benchmarks in order and deletes the file again.
        /// </summary>
        private void SpeedTestBW_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;
            CrystalDiskMark.SpeedTest speedTest = (CrystalDiskMark.SpeedTest)args[0];
            bool isATA = (bool)args[1];
            try
            {
                speedTest.CreateFile();
                e.Result = new double[]
                {
                    speedTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_SEQUENTIAL_READ_MULTI_QT, isATA),
                    speedTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_SEQUENTIAL_WRITE_MULTI_QT, isATA),
                    speedTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_RANDOM_READ_MULTI_QT, isATA),
                    speedTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_RANDOM_WRITE_MULTI_QT, isATA)
                };
            }
            finally
            {
                speedTest.DeleteFile();
            }
        }

        private void SpeedTestBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            performance_img.Visibility = Visibility.Visible;
            performance_gif.Visibility = Visibility.Collapsed;
            SpeedTestBtn.IsEnabled = true;
            enableScanBtn(true);
            globalValues.isOtherProcessing = false;

            if (e.Error != null)
            {
                Crashes.TrackError(e.Error);
                return;
            }
            double[] speeds = (double[])e.Result;
            SeqReadSpeed.Text = speeds[0].ToString("F1") + " MB/s";
            SeqWriteSpeed.Text = speeds[1].ToString("F1") + " MB/s";
            RanReadSpeed.Text = speeds[2].ToString("F1") + " MB/s";
            RanWriteSpeed.Text = speeds[3].ToString("F1") + " MB/s";
        }
        #endregion

        #region over-provisioning
        private void ComboBox_driveSelect_OPPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!selectDrive(comboBox_driveSelect_OPPage))
                return;

            // Only drives whose native maximum LBA could be read (isSupportOP) can be changed.
            OPBtn.IsEnabled = !OPBW.IsBusy && globalValues.driveSelectedIdx >= 0
                && globalValues.TsDeviceList[globalValues.driveSelectedIdx].isSupportOP;
            OPMode_click(null, null);
        }

        /// <summary>
        /// Default gives the drive its whole native capacity; custom keeps the slider's share of it
        /// (in percent) as spare area.
        /// </summary>
        private void OPMode_click(object sender, RoutedEventArgs e)
        {
            OPSlider.Minimum = 0;
            OPSlider.Maximum = 50;
            OPSliderGrid.Visibility = OPCustom.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        private void OPBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OPBW.IsBusy || globalValues.driveSelectedIdx < 0 || !globalValues.TsDeviceList[globalValues.driveSelectedIdx].isSupportOP)
            {
                MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.op, SSDScopeApp.Resources.Resources.not_support_op, "", "OK");
                w.Owner = this;
                w.ShowDialog();
                return;
            }

            int percent = OPCustom.IsChecked == true ? (int)OPSlider.Value : 0;
            globalValues.isOtherProcessing = true;
            OPBtn.IsEnabled = false;
            lockTab(false);
            OPBW.RunWorkerAsync(new object[] { globalValues.TsDeviceList[globalValues.driveSelectedIdx].phyDrive, percent });
        }

        /// <summary>
        /// Sets the drive's maximum LBA to the native maximum less the spare share (SET MAX
        /// ADDRESS EXT, 48-bit, kept over power cycles). The result is whether the drive took it.
        /// </summary>
        private void OPBW_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;
            string phyDrive = (string)args[0];
            int percent = (int)args[1];

            IntPtr diskHandle = Utilities.createDiskHandle(phyDrive);
            bool isSuccess = false;
            try
            {
                ulong nativeMaxLBA = getOriginalLBA(diskHandle);
                if (nativeMaxLBA != 0)
                {
                    ulong newMaxLBA = nativeMaxLBA - nativeMaxLBA * (ulong)percent / 100;
                    TaskFile command = new TaskFile();
                    TaskFile result = new TaskFile();
                    command.Count = 0x01;
                    command.Sector_Number_Register = (byte)(newMaxLBA & 0xFF);
                    command.Cylinder_Low_Register = (byte)((newMaxLBA >> 8) & 0xFF);
                    command.Cylinder_High_Register = (byte)((newMaxLBA >> 16) & 0xFF);
                    result.Sector_Number_Register = (byte)((newMaxLBA >> 24) & 0xFF);
                    result.Cylinder_Low_Register = (byte)((newMaxLBA >> 32) & 0xFF);
                    result.Cylinder_High_Register = (byte)((newMaxLBA >> 40) & 0xFF);
                    command.Devic_Register = 0x40;
                    command.Command = 0x37;
                    byte[] noData = new byte[0];

                    if (Environment.Is64BitOperatingSystem)
                        isSuccess = new ATA64Device("").SendATACommand(diskHandle, ref command, ref result, 0, ref noData, false, false, true, true);
                    else
                        isSuccess = new ATADevice("").SendATACommand(diskHandle, ref command, ref result, 0, ref noData, false, false, true, true);
                    isSuccess = isSuccess && (command.Command & 0x01) == 0;
                }
            }
            finally
            {
                Utilities.closeHandle(diskHandle);
            }
            e.Result = isSuccess;
        }

        private void OPBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            globalValues.isOtherProcessing = false;
            lockTab(true);
            OPBtn.IsEnabled = true;

            bool isSuccess = e.Error == null && (bool)e.Result;
            if (e.Error != null)
                Crashes.TrackError(e.Error);

            MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.op, isSuccess ? SSDScopeApp.Resources.Resources.op_success : SSDScopeApp.Resources.Resources.op_fail, "", "OK");
            w.Owner = this;
            w.ShowDialog();
            // The new capacity shows after the drives are read again.
            if (isSuccess)
                RefreshBtn_Click(null, null);
        }
        #endregion

        /// <summary>
        /// Warns in the tray about the first drive whose health is below healthThreshold, as the
        /// status page's warning sign does.
        /// </summary>
        private void healthNotifyTimer_Tick(object sender, EventArgs e)
        {
            foreach (TSDevice device in globalValues.TsDeviceList)
            {
                if (device.controller != "SATACTL" && device.healthPercentage < healthThreshold)
                {
                    ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.health_less_than1;
                    ni.BalloonTipText = SSDScopeApp.Resources.Resources.health_less_than2.Replace("[drive_model]", device.modelName);
                    ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    ni.ShowBalloonTip(30000);
                    break;
                }
            }
        }
    }
}
