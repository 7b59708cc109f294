/*
 * Drives three features of the main window: a surface scan of the selected drive, the build of a
 * bootable erase USB stick, and the tray menu with its about and settings windows. The scan and
 * the USB build each run on a BackgroundWorker; their progress and completed handlers update the
 * UI on the window's thread. Both set globalValues.isOtherProcessing while running and clear it
 * when they finish. The erase flow runs in a fixed order: pick a drive letter, resolve its
 * physical disk number, confirm, download the package, repartition the stick with diskpart, make
 * it bootable with syslinux, then copy the unpacked files onto it. Settings are read from the
 * registry when the settings window opens and written back when it closes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Reflection;
using System.Management;
using SSDScopeApp.Resources;
using System.Net;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Windows.Media.TextFormatting;

namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        //scan disk
        private void enableScanBtn(Boolean isEnable)
        {
            // Enabling restores the labels of both scan buttons and unlocks them. Disabling leaves
            // quickBtn and fullBtn untouched, so whatever state or label the caller gave them
            // during a scan stays in place. Both branches toggle the same set of tabs and tool
            // buttons.
            if (isEnable)
            {
                quickBtn.Content = SSDScopeApp.Resources.Resources.quick_scan;
                fullBtn.Content = SSDScopeApp.Resources.Resources.full_scan;

                quickBtn.IsEnabled = isEnable;
                fullBtn.IsEnabled = isEnable;
                tab_pcInfo.IsEnabled = isEnable;
                tab_status.IsEnabled = isEnable;
                tab_clone.IsEnabled = isEnable;

                comboBox_driveSelect_toolsPage.IsEnabled = isEnable;
                ToolTabBtn_performance.IsEnabled = isEnable;
                ToolTabBtn_scan.IsEnabled = isEnable;
                ToolTabBtn_erase.IsEnabled = isEnable;
            }
            else
            {
                tab_pcInfo.IsEnabled = isEnable;
                tab_status.IsEnabled = isEnable;
                tab_clone.IsEnabled = isEnable;

                comboBox_driveSelect_toolsPage.IsEnabled = isEnable;
                ToolTabBtn_performance.IsEnabled = isEnable;
                ToolTabBtn_scan.IsEnabled = isEnable;
                ToolTabBtn_erase.IsEnabled = isEnable;

            }
        }
        /// <summary>
        /// Runs on the worker thread. Every exception is sent to crash reporting and swallowed, so
        /// RunWorkerCompleted never sees e.Error. The outcome is read only through scanComplete and
        /// scanError.
        /// </summary>
        private void ScanDiskBW_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                uint step = 0;
                // The step is how many 240-sector blocks the scan advances per read. Quick scan
                // (100) reads one block in every hundred, moving 24000 sectors per loop. Full scan
                // (1) reads every block back to back.
                if (isQuickFlag)
                    step = 100;  //Quickly
                else
                    step = 1;   //Detail
                bool bSuccess = ScanWholeDisk(step);
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void ScanDiskBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            scan_img.Visibility = System.Windows.Visibility.Visible;
            scan_gif.Visibility = System.Windows.Visibility.Collapsed;
            enableScanBtn(true);
            // isStopScan is checked before scanComplete, so a scan stopped by the user shows 0%
            // even if its last read succeeded. It is reset here so the next scan loop does not
            // break on its first pass.
            if (isStopScan)
            {
                scanPerText.Text = "0%";
                scanPerBar.Value = 0;
                isStopScan = false;
            }
            else
            {
                if (scanComplete)
                {
                    scanPerText.Text = "100%";
                    scanPerBar.Value = 100;
                    if (isQuickFlag)
                        globalValues.Gtracker.trackEventAsync("Function Use", "Quick Scan", "Success", null);
                    else
                        globalValues.Gtracker.trackEventAsync("Function Use", "Full Scan", "Success", null);
                    // The success dialog is modal and owned by this window, so it blocks the main
                    // window until dismissed.
                    MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.scan_test, SSDScopeApp.Resources.Resources.scan_success, "", "OK");
                    w.Owner = this;
                    w.ShowDialog();
                }
                else
                {
                    if (isQuickFlag)
                        globalValues.Gtracker.trackEventAsync("Function Use", "Quick Scan", "Fail", null);
                    else
                        globalValues.Gtracker.trackEventAsync("Function Use", "Full Scan", "Fail", null);
                    // scanError holds the message that ScanWholeDisk wrote when a read failed.
                    MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.scan_test, scanError, "", "OK");
                    w.Owner = this;
                    w.ShowDialog();
                }
            }
            // Clears the busy flag that ScanWholeDisk set at its start.
            globalValues.isOtherProcessing = false;
        }

        /// <summary>
        /// Raised on the UI thread by the BackgroundWorker, so the bar and label can be set
        /// directly.
        /// </summary>
        private void ScanDiskBW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            scanPerBar.Value = e.ProgressPercentage;
            scanPerText.Text = e.ProgressPercentage.ToString() + "%";
        }

        public bool ScanWholeDisk(uint step)
        {
            string DiskNum;

            // The drive and its sector count are taken from the entry picked by driveSelectedIdx.
            // That index must be valid before the worker starts.
            DiskNum = globalValues.TsDeviceList[globalValues.driveSelectedIdx].phyDrive;

            ulong sector_size = globalValues.TsDeviceList[globalValues.driveSelectedIdx].maxLBA;   //512 bytes per sector

            ulong pre_SectNo;
            int SECT_NUM = 240;
            // The buffer holds 240 sectors of 512 bytes each, so every ReadDMA call moves 122880
            // bytes.
            byte[] pBuff = new byte[512 * SECT_NUM];
            ulong BUFF_SIZE;
            int per = 0;
            
            ulong i = i = 0;
            int result = -100;
            ulong sector_no = 0;
            globalValues.isOtherProcessing = true;
            IntPtr hDisk;
            // The handle is opened before the loop and closed after it, so every break path still
            // reaches closeHandle.
            hDisk = Utilities.createDiskHandle(DiskNum);    //createFile lock

            pre_SectNo = i;
            i = 0;

            while (i < sector_size)
            {
                // isStopScan is set from outside this loop. It is checked once per block, so a
                // stop takes effect after the current read returns.
                if (isStopScan)
                {
                    break;
                }

                sector_no = i;
                BUFF_SIZE = (ulong)(512 * SECT_NUM);

                result = ScanDisk.ReadDMA(hDisk, i, pBuff, BUFF_SIZE);
                // Results 0 and -1 both let the scan go on. Any other code stops the loop and
                // leaves its message in scanError. Code -3 maps to the localized drive-fault text;
                // the rest show the raw number.
                if (!(result == 0 || result == -1))
                {
                    string err_code = result.ToString();
                    string err_msg;

                    if (result == -3)
                        err_msg = SSDScopeApp.Resources.Resources.drive_fault;
                    else
                        err_msg = "Error, Msg code : " + err_code;
                    scanError = err_msg;
                    break;
                }

                // Progress is the share of sectors passed before this read. For example, i = 500
                // with a maxLBA of 1000 gives 0.5, which reports 50. The last report is below 100;
                // the completed handler sets 100 itself.
                float cal = (((float)i / (float)sector_size));
                per = (int)(cal * 100);
                ScanDiskBW.ReportProgress(per);

                // The cast to long makes the multiplication run in 64 bits before it is added to
                // the ulong index.
                i = i + (ulong)(SECT_NUM * (long)step);       
            }

            // Only a final read result of 0 marks the scan complete. A loop that ended on a -1
            // read, or on an error, leaves scanComplete as it was.
            if (result == 0)
            {
                sector_no = (uint)globalValues.TsDeviceList[globalValues.driveSelectedIdx].maxLBA;

                scanComplete = true;

            }
            Utilities.closeHandle(hDisk);
            return true;
        }

        // Secure Erase
        private void ToolGrid_erase_Loaded(object sender, RoutedEventArgs e)
        {
            // If the USB build is still running, this returns at once so that reloading the tab
            // does not reset its progress display or drive list.
            if (downloadFile.IsBusy)
            {
                return;
            }
            clearDownloadData();
            comboBox_diskletter.IsEnabled = true;
            comboBox_diskletter.Items.Clear();
            // Each usbmap key is a drive letter string. The download button stays disabled until
            // ComboBox_diskletter_SelectionChanged validates a choice.
            foreach (var keyVal in usbmap)
            {
                comboBox_diskletter.Items.Add(keyVal.Key);
                DownloadBtn.IsEnabled = false;
            }
            
            if (comboBox_diskletter.Items.Count == 0)
            {
                comboBox_diskletter.IsEnabled = false;
                DownloadBtn.IsEnabled = false;
            }
            // isEraseDownloadBtnEnabled mirrors the button state each time this code changes it.
            isEraseDownloadBtnEnabled = DownloadBtn.IsEnabled;
        }

        private void ComboBox_diskletter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The drive is cleared first, so a rejected or unmatched selection leaves
                // currenDrive empty.
                currenDrive = string.Empty;
                string path = (string)comboBox_diskletter.SelectedItem;
                foreach (var keyVal in usbmap)
                {
                    if (keyVal.Key == path)
                    {
                        Console.WriteLine(keyVal.Value);
                        // 34359738368 bytes is 32 × 1024³. A drive whose usbmap value is larger is
                        // refused; a drive of exactly that size is accepted.
                        long fileSize = 34359738368;
                        if (fileSize < (long)keyVal.Value)
                        {
                            // This dialog has no owner set, unlike the scan dialogs.
                            MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.secure_erase, SSDScopeApp.Resources.Resources.must_small_than_32G, "", "OK");
                            w.ShowDialog();
                            DownloadBtn.IsEnabled = false;
                        }
                        else
                        {
                            currenDrive = keyVal.Key;
                            DownloadBtn.IsEnabled = true;
                        }
                        isEraseDownloadBtnEnabled = DownloadBtn.IsEnabled;
                    }
                }
            }

            catch (System.Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        private void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            // The network check comes first, so nothing about the drive is read or changed while
            // offline.
            if (!Utilities.ConnectionExists())
            {
                MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.secure_erase, SSDScopeApp.Resources.Resources.connect_internet, "", "OK");
                w.ShowDialog();
                return;
            }
            else
            {
                // GetPhysicalDrive returns a WMI DeviceID such as \\.\PHYSICALDRIVE2. Only its
                // last character is kept and parsed, giving 2 in that example. This number is the
                // disk that diskpart later selects and cleans.
                PhysicalDriveNum = Convert.ToInt16(GetPhysicalDrive(currenDrive.Substring(0, 1) + ":").Substring(GetPhysicalDrive(currenDrive.Substring(0, 1) + ":").Length - 1));
                DestinationPath = (string)comboBox_diskletter.SelectedItem;
                globalValues.Gtracker.trackEventAsync("Function Use", "Secure Erase", null, null);
                MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.secure_erase, SSDScopeApp.Resources.Resources.backup_usb_data, SSDScopeApp.Resources.Resources.yes, SSDScopeApp.Resources.Resources.no);
                // Only the Yes button starts the build. It locks the drive picker, the button and
                // the tabs before RunWorkerAsync, so the same drive cannot be started twice. The
                // No handler does nothing.
                w.btn1.Click += (ss, ee) =>
                {
                    globalValues.isOtherProcessing = true;
                    comboBox_diskletter.IsEnabled = false;
                    DownloadBtn.IsEnabled = false;
                    isEraseDownloadBtnEnabled = false;
                    DownloadText.Visibility = System.Windows.Visibility.Visible;
                    DownloadText.Text = SSDScopeApp.Resources.Resources.download_ing;
                    lockTab(false);
                    downloadFile.RunWorkerAsync();
                };
                w.btn2.Click += (ss, ee) =>
                {

                };
                w.ShowDialog();
            }

        }

        /// <summary>
        /// Leaving e.Result unset means success. Each failure path sets it to false, which is what
        /// downloadFile_RunWorkerCompleted checks.
        /// </summary>
        private void downloadFile_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Utilities utilities = new Utilities();
                String AwsUrl = utilities.AskDownloadURL(globalValues.AWSFileFolder + "galvonia_secure_erase.zip");
                string directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string zipPath = directory + "\\galvonia_secure_erase.zip";
                // Any leftover zip and unpacked folder are removed first, so the later extraction
                // writes into an empty place.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                if (Directory.Exists(directory + "\\galvonia_secure_erase"))
                {
                    Directory.Delete(directory + "\\galvonia_secure_erase", true);
                }
                WebClient webClient = new WebClient();
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
                // Two handlers are attached to completion: one changes the status text on the UI
                // thread, the other keeps the completion arguments so this thread can see the
                // result.
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                AsyncCompletedEventArgs downloadResult = null;
                webClient.DownloadFileCompleted += (ss, ee) => downloadResult = ee;
                // An empty URL ends the work before anything is downloaded or any disk is touched.
                if (String.IsNullOrEmpty(AwsUrl)) {
                    e.Result = false;
                    return;
                }
                webClient.DownloadFileAsync(new Uri(AwsUrl), zipPath);
                // DownloadFileAsync returns at once. This thread polls every three seconds until
                // the client is idle and the completion arguments have arrived.
                while (webClient.IsBusy || downloadResult == null)
                {
                    System.Threading.Thread.Sleep(3000);
                }
                // A failed download leaves the USB drive as it is.
                if (downloadResult.Error != null || downloadResult.Cancelled)
                {
                    e.Result = false;
                    return;
                }
                // Resets the bar to 0 for the file-copy phase that follows.
                downloadFile.ReportProgress(0);

                #region // diskpart 
                // The commands are piped into diskpart's standard input. It wipes the selected
                // physical disk, creates one primary partition, marks it active and quick-formats
                // it as FAT32. WaitForExit makes sure the format is done before syslinux runs.
                Process process = new Process();
                process.StartInfo.FileName = @"C:\Windows\System32\diskpart.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardInput = true;
                process.Start();
                process.StandardInput.WriteLine("LIST DISK");
                process.StandardInput.WriteLine("SELECT DISK " + PhysicalDriveNum);
                process.StandardInput.WriteLine("CLEAN");
                process.StandardInput.WriteLine("CREATE PARTITION PRIMARY");
                process.StandardInput.WriteLine("select partition 1");
                process.StandardInput.WriteLine("active");
                process.StandardInput.WriteLine("format FS=FAT32 label=CONTOSO quick");
                process.StandardInput.WriteLine("EXIT");
                process.WaitForExit();
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.FileName = directory + "\\syslinux.exe";
                // Backslashes are stripped from the target, so a selection like E:\ is passed as
                // E:. The -m and -a options are handed to syslinux as they stand.
                processInfo.Arguments = "-m -a " + DestinationPath.Replace("\\", string.Empty);
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process syslinux = Process.Start(processInfo);
                syslinux.WaitForExit();
                #endregion
                string sourcePath = directory + "\\galvonia_secure_erase.zip";
                if (File.Exists(sourcePath))
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(sourcePath, directory + "\\");
                    string unzipPath = directory + "\\galvonia_secure_erase";
                    // Each folder under the unpacked tree is recreated at the same relative path
                    // on the USB drive before any file is copied into it.
                    foreach (string dirPath in Directory.GetDirectories(unzipPath, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dirPath.Replace(unzipPath, DestinationPath));
                    float cal = 0;
                    int count = Directory.GetFiles(unzipPath, "*.*", SearchOption.AllDirectories).Length;
                    Console.WriteLine(Directory.GetFiles(unzipPath, "*.*", SearchOption.AllDirectories).Length);
                    foreach (string newPath in Directory.GetFiles(unzipPath, "*.*", SearchOption.AllDirectories))
                    {
                        // Ignore to cover the ldlinux.sys on SYSLINUX generated
                        if (!System.IO.Path.GetFileName(newPath).Contains("ldlinux.sys"))
                        {
                            File.Copy(newPath, newPath.Replace(unzipPath, DestinationPath), true);
                        }
                        // The percentage is taken before the counter grows. With 4 files the
                        // reports are 0, 25, 50 and 75; 100 is set by the completed handler.
                        float percent = cal / count * 100;
                        downloadFile.ReportProgress((int)percent);
                        cal++;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from diskpart, syslinux or the copy, marks the run
                // as failed.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                e.Result = false;
            }

        }

        private void downloadFile_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            DownloadProgressBar.Value = e.ProgressPercentage;
            DownloadProgressText.Text = e.ProgressPercentage.ToString() + "%";
        }

        private void downloadFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null Result counts as success; only an explicit false takes the failure branch.
            // Every failure shows the network-not-available message, whatever the cause.
            if (e.Result != null && !(bool)e.Result)
            {
                MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                w.ShowDialog();
                comboBox_diskletter.IsEnabled = true;
                DownloadBtn.IsEnabled = true;
                isEraseDownloadBtnEnabled = true;
                DownloadText.Visibility = System.Windows.Visibility.Hidden;
                // The status text is reset while hidden, so it already reads correctly the next
                // time a build starts.
                DownloadText.Text = SSDScopeApp.Resources.Resources.making_usb;
                lockTab(true);
                globalValues.isOtherProcessing = false;
            }
            else
            {
                DownloadProgressBar.Value = 100;
                DownloadProgressText.Text = "100%";
                DownloadText.Text = SSDScopeApp.Resources.Resources.download_finish;
                DownloadBtn.IsEnabled = true;
                isEraseDownloadBtnEnabled = true;
                comboBox_diskletter.IsEnabled = true;
                lockTab(true);
                MessageWindow w = new MessageWindow(SSDScopeApp.Resources.Resources.secure_erase, SSDScopeApp.Resources.Resources.usb_success, "", "OK");
                w.ShowDialog();
                globalValues.isOtherProcessing = false;
            }
        }
        /// <summary>
        /// WebClient raises this event off the UI thread, so the controls are updated through
        /// Dispatcher.Invoke.
        /// </summary>
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(new System.Action(() => {

                DownloadProgressBar.Value = e.ProgressPercentage;
                DownloadProgressText.Text = e.ProgressPercentage.ToString() + "%";
            }));
        }
        /// <summary>
        /// Runs when the download finishes, with or without error. It switches the status text to
        /// the USB-making message before the disk steps begin.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Dispatcher.Invoke(new System.Action(() => {
                DownloadText.Text = SSDScopeApp.Resources.Resources.making_usb;
            }));
        }

        public void clearDownloadData()
        {
            try
            {
                DownloadProgressBar.Value = 0;
                DownloadProgressText.Text = (0).ToString() + "%";
                DownloadText.Visibility = Visibility.Hidden;
            }
            catch (System.Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Makes two WMI association queries: logical disk to partitions, then each partition to
        /// its disk drive. The DeviceID of the last drive found is returned, or an empty string
        /// when the letter maps to none. The argument must be in the form E: to match
        /// Win32_LogicalDisk.DeviceID.
        /// </summary>
        public static string GetPhysicalDrive(string driveLetter)
        {
            string path = string.Empty;
            string query = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + driveLetter + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
            ManagementObjectSearcher Partitionquery = new ManagementObjectSearcher(query);
            ManagementObjectCollection Objectbcollection = Partitionquery.Get();
            foreach (ManagementObject Partitionvar in Objectbcollection)
            {
                query = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + Partitionvar["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                Partitionquery = new ManagementObjectSearcher(query);
                ManagementObjectCollection Disk = Partitionquery.Get();
                foreach (ManagementObject MgmtDisk in Disk) path = MgmtDisk["DeviceID"].ToString();
            }
            return path;
        }
        // NotifyIcon of the right bottom
        private void menuItem_exit_Click(Object Sender, EventArgs e)
        {
            // The tray icon is hidden before Environment.Exit ends the process, so it does not
            // stay in the notification area.
            ni.Visible = false;
            Environment.Exit(Environment.ExitCode);
        }

        private void menuItem_update_Click(Object Sender, EventArgs e)
        {
            doAppUpdate(releaseNote);
        }

        private string getAppVersion()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string fullVersion = currentAssembly.GetName().Version.ToString();
            string version = fullVersion.Substring(0, fullVersion.LastIndexOf('.'));
            string checkLastZero = version.Substring(version.LastIndexOf('.') + 1);
            if (int.Parse(checkLastZero) == 0)
            {
                version = version.Substring(0, version.LastIndexOf('.'));
            }
            return version;
        }

        private void menuItem_about_Click(Object Sender, EventArgs e)
        {
            if (!aboutWindow.IsVisible)
            {
                //current version
                aboutWindow.textBlock_version.Text = SSDScopeApp.Resources.Resources.version + " " + getAppVersion();
                aboutWindow.textBlock_copyright.Text = "Copyright © " + DateTime.Now.Year.ToString() + " Contoso Ltd. All rights reserved.";
                aboutWindow.Owner = this;
                aboutWindow.Show();
            }
        }

        private void menuItem_setting_Click(Object Sender, EventArgs e)
        {
            if (!settingWindow.IsVisible)
            {
                UtilityFunctions utilityFunc = new UtilityFunctions();
                object autoStart = utilityFunc.getRegistryValue("RunAtStartup");
                object setMin = utilityFunc.getRegistryValue("MinimizeOnStartup");
                object healthNotify = utilityFunc.getRegistryValue("HealthNotify");

                // Auto-start and start-minimized count as on only when their registry value is
                // "1". A missing value means off.
                if (autoStart != null && autoStart.ToString() == "1")
                    globalValues.setting_AutoStart = true;
                else
                    globalValues.setting_AutoStart = false;

                if (setMin != null && setMin.ToString() == "1")
                    globalValues.setting_Min = true;
                else
                    globalValues.setting_Min = false;

                // Health notification works the other way round: a missing value counts as on, so
                // it is on by default.
                if (healthNotify == null || healthNotify.ToString() == "1")
                    globalValues.setting_healthNotify = true;
                else
                    globalValues.setting_healthNotify = false;


                if (utilityFunc.CmdDetectTrim())
                    globalValues.setting_TRIM = true;
                else
                    globalValues.setting_TRIM = false;

                string OSName = utilityFunc.OSVerInfo();
                // On an OS whose name contains none of these names, TRIM is forced off and its
                // toggle is greyed out, so it cannot be switched on.
                if (!OSName.Contains("Windows 7") && !OSName.Contains("Windows 8") && !OSName.Contains("Windows 8.1") && !OSName.Contains("Windows 10") && !OSName.Contains("Windows Embedded") && !OSName.Contains("Windows 11"))
                {
                    globalValues.setting_TRIM = false;
                    settingWindow.toggle_trim.IsEnabled = false;
                    settingWindow.toggle_trim.Dot.Fill = Brushes.LightGray;
                }

                settingWindow.Owner = this;
                // The toggles are set from globalValues after those values are loaded, so the
                // window opens showing the stored state.
                settingWindow.toggle_trim.setToggleStatus(globalValues.setting_TRIM);
                settingWindow.toggle_startMin.setToggleStatus(globalValues.setting_Min);
                settingWindow.toggle_autoStart.setToggleStatus(globalValues.setting_AutoStart);
                settingWindow.toggle_healthNotify.setToggleStatus(globalValues.setting_healthNotify);
                settingWindow.Show();
            }
        }

        /// <summary>
        /// Writes every setting back from globalValues when the window closes, whether or not
        /// anything changed.
        /// </summary>
        private void settingWindowClosed(Object Sender, EventArgs e)
        {
            UtilityFunctions utilityFunc = new UtilityFunctions();
            // The mapping is inverted: TrimSwitch gets 0 when TRIM is enabled and 1 when it is
            // disabled.
            if (globalValues.setting_TRIM)
            {
                utilityFunc.TrimSwitch(0);
            }
            else
            {
                utilityFunc.TrimSwitch(1);
            }

            if (globalValues.setting_Min)
            {
                utilityFunc.setRegistryValue("MinimizeOnStartup", 1);
            }
            else
            {
                utilityFunc.setRegistryValue("MinimizeOnStartup", 0);
            }

            // The registry flag and the startup task are updated together, and the same task names
            // are used for both registering and removing.
            if (globalValues.setting_AutoStart)
            {
                utilityFunc.setRegistryValue("RunAtStartup", 1);
                utilityFunc.regStartupTask("Galvonia SSD Scope 2020", "Galvonia SSD Scope 2020", "Galvonia SSD Scope 2020", System.Reflection.Assembly.GetExecutingAssembly().Location, true);
            }
            else
            {
                utilityFunc.setRegistryValue("RunAtStartup", 0);
                utilityFunc.regStartupTask("Galvonia SSD Scope 2020", "Galvonia SSD Scope 2020", "Galvonia SSD Scope 2020", System.Reflection.Assembly.GetExecutingAssembly().Location, false);
            }

            // Starting or stopping healthNotifyTimer applies the new setting right away, without a
            // restart.
            if (globalValues.setting_healthNotify)
            {
                utilityFunc.setRegistryValue("HealthNotify", 1);
                healthNotifyTimer.Start();
            }
            else
            {
                utilityFunc.setRegistryValue("HealthNotify", 0);
                healthNotifyTimer.Stop();
            }
        }
    }
}
