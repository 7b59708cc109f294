/*
 * Handles the main window's user events: picking a drive, firmware downloads, hiding to the tray,
 * exporting PC information, switching tool tabs, startup checks and the progress of a system
 * clone. Drive selection stores the chosen name in globalValues.currentDeviceName and refreshes
 * the status page through UpdateStatusUI unless globalValues.isOtherProcessing is set. PC
 * information is read through WMI into globalValues.systemInfoDict, which
 * loadSystemInfoCollectionData copies into SystemInfoGrid. The bExportInfoStopUpdate flag links
 * the export button and the tab handler so the grid is not rebuilt while an export is under way.
 * The clone runs on the BackgroundWorker bw, whose DoWork, ProgressChanged and RunWorkerCompleted
 * handlers poll log files, update the progress bar, and unlock the tabs when the worker ends.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Documents;
using System.Windows.Markup;
using FontAwesome.WPF;
using System.Net.NetworkInformation;
using System.Windows.Media.Animation;
using SSDScopeApp.Resources;
using System.Windows.Data;
using System.Security.Principal;
using System.Timers;
using System.Diagnostics;
using System.Security.Permissions;
using Newtonsoft.Json;
using System.Management;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using ByteSizeLib;
using System.Windows.Input.StylusPlugIns;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void selectedDriveChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selected value there is no device name to store, so the current device and
            // the status page stay as they are.
            if (comboBox_driveSelect_statusPage.SelectedValue == null) return;

            // Choosing the device that is already current does nothing, so a repeated selection
            // does not refresh the page. An empty name skips this test, so it is stored and
            // refreshed.
            if (!String.IsNullOrEmpty(comboBox_driveSelect_statusPage.SelectedValue.ToString()) &&
                globalValues.currentDeviceName == comboBox_driveSelect_statusPage.SelectedValue.ToString())
            {
                return;
            }

            globalValues.currentDeviceName = comboBox_driveSelect_statusPage.SelectedValue.ToString();

            // While another operation is running, the new name is stored but the status page is
            // not refreshed.
            if (!globalValues.isOtherProcessing)
            {
                UpdateStatusUI(true);
            }
        }

        #region platform interface
        /// <summary>
        /// Turns the whole scope tab control on or off at once, unlike EnableTab, which switches
        /// four single tabs.
        /// </summary>
        public void lockTab(bool enable)
        {
            scopeTabControl.IsEnabled = enable;
        }
        #endregion

        #region status

        private void fwDownload_Btn_Click(object sender, RoutedEventArgs e)
        {
            // The package folder sits under the process's current directory and is created on
            // first use, so the file path built below always has an existing folder.
            string package_folder = System.IO.Directory.GetCurrentDirectory() + "\\Galvonia_SSD_FW_Update_Package";
            if (!Directory.Exists(package_folder))
            {
                System.IO.Directory.CreateDirectory(package_folder);
            }

            // firmwareVerNamePair holds "version#fileName": index 1 is the package file name and
            // index 0 is the version shown in the dialog. A pair without '#' makes this index
            // throw IndexOutOfRangeException.
            string path = package_folder + "\\" + global_Current_Device.firmwareVerNamePair.Split('#')[1];
            if (File.Exists(path))
            {
                // A package that was downloaded earlier is opened through the shell instead of
                // being fetched again.
                Process.Start(path);
            }
            else
            {
                    fwUpdateWin = new FWUpdateWindow(global_Current_Device.modelName, global_Current_Device.fwVersion);
                    
                    // Places the dialog 10% of the main window's height below its top edge and 10%
                    // of its width from its left edge. For a 600 px tall window at Top 100, the
                    // dialog's Top is 160.
                    fwUpdateWin.Top = this.Top + this.Height * 0.1;
                    fwUpdateWin.Left = this.Left + this.Width * 0.1;
                    fwUpdateWin.Owner = this;
                    fwUpdateWin.currentFWMsg.Content = SSDScopeApp.Resources.Resources.currentFWMsg1 + " " + global_Current_Device.fwVersion + " " + SSDScopeApp.Resources.Resources.currentFWMsg2;
                    fwUpdateWin.updateFWMsg.Content = SSDScopeApp.Resources.Resources.updateFWMsg1 + " " + global_Current_Device.firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.updateFWMsg2;

                    // The Closed handler is attached before the modal ShowDialog call, so the
                    // status page is refreshed once the dialog has closed.
                    fwUpdateWin.Closed += fwUpdateWinClosed;
                    fwUpdateWin.ShowDialog();
                
            }
        }
        public void fwUpdateWinClosed(object sender, EventArgs e)
        {
            // Passes false to UpdateStatusUI, while a drive change passes true.
            UpdateStatusUI(false);
        }
        private void minimizeWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hides the window rather than minimizing it, so only the tray icon ni stays visible.
            // The balloon asks for a 30000 ms display time.
            Hide();
            ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.notify;
            ni.BalloonTipText = "SSD Scope " + SSDScopeApp.Resources.Resources.is_running;
            ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            ni.ShowBalloonTip(30000);
        }
        private void MainWindowClosed(object sender, EventArgs e)
        {
            // The tray icon is hidden before Environment.Exit ends the process, including any
            // background work still running.
            ni.Visible = false;
            System.Environment.Exit(System.Environment.ExitCode);
        }
        #endregion

        #region PC info
        #region Output system info
        private void OutputSIBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before the export begins so scopeTabControl_SelectionChanged does not
                // rebuild the grid meanwhile. It is cleared again below only when the file is
                // saved, or when the user leaves the PC info tab.
                bExportInfoStopUpdate = true;

                globalValues.Gtracker.trackEventAsync("Function Use", "PC Info Export", null, null);

                //Set Save file Information
                SystemInfoGrid.SelectAllCells();
                // Copies every cell with the column headers through the standard Copy command and
                // reads the clipboard back as CSV. This replaces whatever the user had on the
                // clipboard.
                SystemInfoGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                ApplicationCommands.Copy.Execute(null, SystemInfoGrid);
                String result = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
                String text = (string)Clipboard.GetData(DataFormats.Text);
                SystemInfoGrid.UnselectAllCells();

                System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                string filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";

                dlg.Filter = filter;
                dlg.FileName = "System Info";

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string fileName = dlg.FileName;
                    // Writes the CSV text with a single WriteLine, creating the file or
                    // overwriting it if it exists.
                    StreamWriter sw = new StreamWriter(fileName);
                    sw.WriteLine(result);
                    sw.Close();

                    bExportInfoStopUpdate = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the clipboard, the dialog or the file write, is sent to crash
                // reporting and shown to the user with its message.
                Crashes.TrackError(ex);
                MessageWindow win = new MessageWindow(SSDScopeApp.Resources.Resources.notify, ex.Message.ToString(), "", "OK");
                win.ShowDialog();
            }
        }
        #endregion

        private void tab_pcInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the current contents of globalValues.systemInfoDict. It does not query WMI
            // again, so the dictionary must be filled by updateSysInfo first.
            loadSystemInfoCollectionData();
        }

        private void updateSysInfo()
        {
            UtilityFunctions utilityFunction = new UtilityFunctions();

            // The dictionary is cleared first because Add throws on a duplicate key. Every key and
            // value starts with a space, which is shown as is in the grid.
            globalValues.systemInfoDict.Clear();
            globalValues.systemInfoDict.Add(" User", " " + WindowsIdentity.GetCurrent().Name);
            globalValues.systemInfoDict.Add(" CPU", " " + GetComponent("win32_Processor", "Name"));
            globalValues.systemInfoDict.Add(" MotherBoard", " " + GetComponent("win32_BaseBoard", "Product"));
            globalValues.systemInfoDict.Add(" OS", " " + utilityFunction.OSVerInfo());
            globalValues.systemInfoDict.Add(" OS Version", " " + GetOsVer());
            globalValues.systemInfoDict.Add(" OS Base", " " + GetOsBits());
            globalValues.systemInfoDict.Add(" Graphic Card", " " + GetComponent("Win32_VideoController", "Name"));

            var totalVisibleMemorySize = GetComponent("win32_OperatingSystem", "TotalVisibleMemorySize");
            if (string.IsNullOrEmpty(totalVisibleMemorySize)) globalValues.systemInfoDict.Add(" DRAM", " ");
            else globalValues.systemInfoDict.Add(" DRAM", " " + (Convert.ToDouble(totalVisibleMemorySize) / 1024.0 / 1024.0).ToString("F2") + " GB");

            var freePhysicalMemory = GetComponent("win32_OperatingSystem", "FreePhysicalMemory");
            if (string.IsNullOrEmpty(freePhysicalMemory)) globalValues.systemInfoDict.Add(" DRAM Left", " ");
            else globalValues.systemInfoDict.Add(" DRAM Left", " " + (Convert.ToDouble(freePhysicalMemory) / 1024.0 / 1024.0).ToString("F2") + " GB");

            // Takes the host's first IPv4 address. If there is none, FirstOrDefault returns null
            // and ToString throws NullReferenceException.
            globalValues.systemInfoDict.Add(" IP", " " + Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString());
            globalValues.systemInfoDict.Add(" UUID", " " + GetComponent("Win32_ComputerSystemProduct", "UUID"));
        }
        private void loadSystemInfoCollectionData()
        {
            try
            {
                // The grid's items and columns are cleared before being rebuilt, so repeated loads
                // do not add more columns or rows.
                SystemInfoGrid.Items.Clear();
                SystemInfoGrid.Items.Refresh();
                SystemInfoGrid.Columns.Clear();

                List<String[]> osVerInfoList = new List<String[]>();
                String[] osVerInfoString = new String[2];

                // The arrays are sized by the number of eSystemInfoItem names, not by the
                // dictionary. More dictionary entries than names throws inside the loop and is
                // swallowed by the empty catch. Fewer entries leave null rows at the end.
                int ArrLength = Enum.GetNames(typeof(eSystemInfoItem)).Count();
                var featureArray = new string[ArrLength];
                var contentArray = new string[ArrLength];

                for (int innerCnt = 0; innerCnt < globalValues.systemInfoDict.Count; innerCnt++)
                {
                    featureArray[innerCnt] = globalValues.systemInfoDict.ElementAt(innerCnt).Key;
                    contentArray[innerCnt] = globalValues.systemInfoDict.ElementAt(innerCnt).Value;
                }
                DataGridTextColumn FeatureColumn = new DataGridTextColumn();
                FeatureColumn.Header = SSDScopeApp.Resources.Resources.feature;
                // The column bindings read the Feature and Content properties of each SystemInfo
                // row added below.
                FeatureColumn.Binding = new Binding("Feature");
                FeatureColumn.Width = 200;
                SystemInfoGrid.Columns.Add(FeatureColumn);
                DataGridTextColumn ContentColumn = new DataGridTextColumn();
                ContentColumn.Header = SSDScopeApp.Resources.Resources.content;
                ContentColumn.Width = 400;
                ContentColumn.Binding = new Binding("Content");
                SystemInfoGrid.Columns.Add(ContentColumn);

                SystemInfoGrid.Items.Clear();
                SystemInfoGrid.Items.Refresh();

                // Adds exactly one row per enum name, in the dictionary's order.
                for (int i = 0; i < ArrLength; i++)
                {
                    SystemInfoGrid.Items.Add(new SystemInfo() { Feature = featureArray[i], Content = contentArray[i] });
                }
            }
            catch (Exception)
            {

            }
        }
        private static string GetComponent(string hwclass, string syntax)
        {
            string GetString = string.Empty;

            // Queries every instance of the WMI class in root\CIMV2. An error from the query
            // itself is outside the try below and reaches the caller.
            ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM " + hwclass);

            foreach (ManagementObject mo in mos.Get())
            {
                try
                {
                    // Returns the first instance whose property is not null. If no instance has
                    // the property, the result is an empty string. An error while reading a
                    // property returns an empty string at once.
                    if (!(mo[syntax] == null))
                    {
                        GetString = Convert.ToString(mo[syntax]);

                        break;
                    }
                }
                catch (Exception)
                {
                    GetString = string.Empty;

                    return GetString;
                }
            }

            return GetString;
        }
        private static ManagementObject GetMngObj(string className)
        {
            // Returns the first instance of the class, or null if there are none.
            var wmi = new ManagementClass(className);
            foreach (var o in wmi.GetInstances())
            {
                var mo = (ManagementObject)o;
                if (mo != null)
                    return mo;
            }
            return null;
        }
        public static string GetOsVer()
        {
            try
            {
                var mo = GetMngObj("Win32_OperatingSystem");
                if (mo == null) return string.Empty;
                // The "as" cast gives null, not an empty string, when Version is not a string.
                return mo["Version"] as string;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return string.Empty;
            }
        }
        public static string GetOsBits()
        {
            try
            {
                // Reports the bitness of the operating system, not of this process, so a 32-bit
                // build on 64-bit Windows still gets "x64".
                var isOs64Bit = Environment.Is64BitOperatingSystem;
                if (isOs64Bit) return "x64";
                else return "x86";
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return string.Empty;
            }
        }
        #endregion

        #region Tools (Performance, Scan, Erase, Clone)
        private void ToolTabBtn_performance_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the tab that is already shown changes nothing. Unlike the scan and erase
            // tabs, this tab never calls ToolsTabControl_SelectionChanged.
            if (toolTabPage == ToolTabPage.performance) return;
            toolTabPage = ToolTabPage.performance;

            ToolGrid_performance.Visibility = Visibility.Visible;
            ToolGrid_scan.Visibility = Visibility.Hidden;
            ToolGrid_erase.Visibility = Visibility.Hidden;

            // The active tab button has white text on TSRedBrush, and the inactive ones the
            // reverse.
            ToolTabBtn_performance.Foreground = Brushes.White;
            ToolTabBtn_scan.Foreground = TSRedBrush;
            ToolTabBtn_erase.Foreground = TSRedBrush;
            ToolTabBtn_performance.Background = TSRedBrush;
            ToolTabBtn_scan.Background = Brushes.White;
            ToolTabBtn_erase.Background = Brushes.White;
        }

        private void ToolTabBtn_scan_Click(object sender, RoutedEventArgs e)
        {
            if (toolTabPage != ToolTabPage.scan)
            {
                toolTabPage = ToolTabPage.scan;

                ToolGrid_performance.Visibility = Visibility.Hidden;
                ToolGrid_scan.Visibility = Visibility.Visible;
                ToolGrid_erase.Visibility = Visibility.Hidden;

                ToolTabBtn_performance.Foreground = TSRedBrush;
                ToolTabBtn_scan.Foreground = Brushes.White;
                ToolTabBtn_erase.Foreground = TSRedBrush;
                ToolTabBtn_performance.Background = Brushes.White;
                ToolTabBtn_scan.Background = TSRedBrush;
                ToolTabBtn_erase.Background = Brushes.White;
            }

            // The scan content is refreshed even when the scan tab was already shown, but only if
            // a drive is selected on the tools page and the tools page is the current scope tab.
            if (comboBox_driveSelect_toolsPage.SelectedValue == null) return;

            if (toolTabPage == ToolTabPage.scan &&
                currentScopePage.Equals(ScopeTabPage.tools))
            {
                ToolsTabControl_SelectionChanged(null, null);
            }
        }

        private void ToolTabBtn_erase_Click(object sender, RoutedEventArgs e)
        {
            if (toolTabPage != ToolTabPage.erase)
            {
                toolTabPage = ToolTabPage.erase;

                ToolGrid_performance.Visibility = Visibility.Hidden;
                ToolGrid_scan.Visibility = Visibility.Hidden;
                ToolGrid_erase.Visibility = Visibility.Visible;

                ToolTabBtn_performance.Foreground = TSRedBrush;
                ToolTabBtn_scan.Foreground = TSRedBrush;
                ToolTabBtn_erase.Foreground = Brushes.White;
                ToolTabBtn_performance.Background = Brushes.White;
                ToolTabBtn_scan.Background = Brushes.White;
                ToolTabBtn_erase.Background = TSRedBrush;
            }

            // Same rule as the scan tab: refresh only with a selected drive while the tools page
            // is current.
            if (comboBox_driveSelect_toolsPage.SelectedValue == null) return;

            if (toolTabPage == ToolTabPage.erase &&
                currentScopePage.Equals(ScopeTabPage.tools))
            {
                ToolsTabControl_SelectionChanged(null, null);
            }
        }
        #endregion

        #region Application Update Check
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            #region Version Check
            // appVerChecked is set before the worker starts, so the update check runs only once
            // for this window. The IsBusy test avoids calling RunWorkerAsync on a worker that is
            // still running, which would throw.
            if (!appVerChecked && !AppUpdateCheckWorker.IsBusy)
            {
                appVerChecked = true;
                AppUpdateCheckWorker.RunWorkerAsync();
            }
            #endregion
        }
        #endregion

        #region ScopeTabControl Event
        private void scopeTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Casts the tab index straight to ScopeTabPage, so the enum's order must match the
            // order of the tabs.
            currentScopePage = (ScopeTabPage)scopeTabControl.SelectedIndex;
            if (currentScopePage == ScopeTabPage.sysInfo)
            {
                // Rebuilds the PC info grid each time the tab is entered, unless an export is
                // still in progress.
                if (!bExportInfoStopUpdate)
                {
                    loadSystemInfoCollectionData();
                }
            }
            else
            {
                // Leaving the PC info tab clears the export flag, including after a cancelled save
                // dialog.
                bExportInfoStopUpdate = false;
            }
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The tray icon is shown before the window state is chosen, so a window that starts
            // hidden can still be reached from the tray.
            if (ni != null)
                ni.Visible = true;

            UtilityFunctions utilityFunction = new UtilityFunctions();

            object RegMinimizeOnStartup = utilityFunction.getRegistryValue("MinimizeOnStartup");
            // Only a registry value whose text is exactly "1" starts the app hidden in the tray. A
            // missing or different value shows the window normally.
            if (RegMinimizeOnStartup != null && RegMinimizeOnStartup.ToString() == "1")
            {
                this.WindowState = WindowState.Minimized;
                Hide();
                if (ni != null)
                {
                    ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.notify;
                    ni.BalloonTipText = "SSD Scope " + SSDScopeApp.Resources.Resources.is_running;
                    ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    ni.ShowBalloonTip(30000);
                }
            }
            else
            {
                this.WindowState = WindowState.Normal;
                Show();
            }
        }

        /// <summary>
        /// Returns the index of the first DummyInfos entry that contains the Tag of the selected
        /// target item, or -1 when nothing matches or nothing is selected. A selected item that is
        /// not a ComboBoxItem makes selected null and the Tag read throws.
        /// </summary>
        private int GetDestinationIdx()
        {
            int idx = 0;
            foreach (string info in DummyInfos)
            {
                if (target_list.SelectedItem != null)
                {
                    ComboBoxItem selected = target_list.SelectedItem as ComboBoxItem;
                    if (info.Contains(selected.Tag.ToString()))
                        return idx;
                }
                ++idx;
            }
            return -1;
        }

        #region background work
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int progress = 0;

                // Runs on the UI thread through the dispatcher, because this method runs on the
                // worker thread. The conditional always makes Clone_Time visible.
                Clone_Time.Dispatcher.Invoke((Func<Visibility>)(() => (Clone_Time.Visibility = false ? Visibility.Hidden : Visibility.Visible)), DispatcherPriority.Background);

                // Polls for as long as an ODIN process matching the OS bitness ("ODIN64" or
                // "ODIN32") is running and the last parsed progress is at most 100. The loop ends
                // when that process exits.
                while (progress <= 100 &&
                Process.GetProcessesByName("ODIN" + (Environment.Is64BitOperatingSystem ? "64" : "32")).Length != 0)
                {
                    if (bw.CancellationPending == true)
                    {
                        // Thread operation cancel.
                        e.Cancel = true;
                        break;
                    }

                    // Both log files must exist before anything is read, and a missing file starts
                    // the next check at once.
                    bool isExist_TSPercentLog = File.Exists(Directory.GetCurrentDirectory() + "\\TSPercentLog.txt");
                    bool isExist_TSRemainingLog = File.Exists(Directory.GetCurrentDirectory() + "\\TSRemainingLog.txt");
                    if (!isExist_TSPercentLog || !isExist_TSRemainingLog)
                        continue;

                    // FileShare.ReadWrite lets these reads succeed while another process keeps the
                    // logs open for writing.
                    FileStream fs = new FileStream(Directory.GetCurrentDirectory() + "\\TSPercentLog.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader sr = new StreamReader(fs);
                    string percent = sr.ReadToEnd();
                    sr.Close();
                    string text = percent;

                    FileStream fs2 = new FileStream(Directory.GetCurrentDirectory() + "\\TSRemainingLog.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader sr2 = new StreamReader(fs2);
                    string timecheck = sr2.ReadToEnd();
                    sr2.Close();
                    string text2 = timecheck;
                    // The remaining-time log holds "total/remaining" in seconds. Text with no '/'
                    // or a part that is not a number skips this round.
                    string[] texts = text2.Split('/');

                    if (texts.Length < 2)
                    {
                        continue;
                    }

                    double totalSeconds;
                    double remainSeconds;

                    bool isTotalSectorParsingSuccess = Double.TryParse(texts[0], out totalSeconds);
                    bool isRemainSectorParsingSuccess = Double.TryParse(texts[1], out remainSeconds);

                    if (!isTotalSectorParsingSuccess || !isRemainSectorParsingSuccess)
                    {
                        continue;
                    }

                    TimeSpan totalTime = TimeSpan.FromSeconds(totalSeconds);
                    TimeSpan remainTime = TimeSpan.FromSeconds(remainSeconds);
                    // Formats the Hours, Minutes and Seconds parts of each span. For example, 3725
                    // seconds becomes "01h:02m:05s".
                    String answer = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
                    String answer2 = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", remainTime.Hours, remainTime.Minutes, remainTime.Seconds);

                    // Waits one second after each log that parses, which sets the polling pace.
                    Thread.Sleep(1000);

                    // A progress text that does not parse sets progress to 0, so nothing is
                    // reported and the loop keeps running. Only non-zero values update the bar and
                    // the time label.
                    bool isProgressParsingSuccess = int.TryParse(text, out progress);
                    if (progress != 0)
                    {
                        // ReportProgress raises bw_ProgressChanged, which sets the bar and its
                        // percent text.
                        bw.ReportProgress(progress);
                        Clone_Time.Dispatcher.Invoke((Func<string>)(() => Clone_Time.Text = SSDScopeApp.Resources.Resources.time_remaining+ " : " + answer +" / "+ answer2), DispatcherPriority.Background);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported, then reaches RunWorkerCompleted as e.Error, so the
                // clone is not shown as finished.
                Crashes.TrackError(ex);
                throw;
            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //If the process was cancelled.
            if (e.Cancelled)
            {
                // In this case, you have to contianue a process that kills only the clone.

                Process[] processes_cancelClone = Process.GetProcessesByName("ODIN" + (Environment.Is64BitOperatingSystem ? "64" : "32"));
                foreach (Process p in processes_cancelClone)
                {
                     p.Kill();
                    p.WaitForExit();
                    p.Dispose();

                }

                // Re-enables the clone options that stay disabled while a clone runs.
                target_list.IsEnabled = true;
                OSonly.IsEnabled = true;
                ExtendDisk.IsEnabled = true;
                // The button change to original state.
                StopCloneBtn.Visibility = Visibility.Collapsed;
                DoCloneBtn.Visibility = Visibility.Visible;
            }
            else if (e.Error != null) // If an unadvertised error occurs.
            {
                // The analytics label depends on the options checked: both boxes give "OS Only and
                // Extend", one box gives its own name, and neither gives "Normal". The same choice
                // is made for success below.
                if (OSonly.IsChecked == true && ExtendDisk.IsChecked == true)
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - OS Only and Extend", "Fail", null);
                }
                else if (OSonly.IsChecked == true)
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - OS Only", "Fail", null);
                }
                else if (ExtendDisk.IsChecked == true)
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - Extend Disk", "Fail", null);
                }
                else
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - Normal", "Fail", null);
                }
            }
            else //Because the progress loop was aborted when progress is 100.
            {
                if (OSonly.IsChecked == true && ExtendDisk.IsChecked == true)
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - OS Only and Extend", "Success", null);
                }
                else if (OSonly.IsChecked == true)
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - OS Only", "Success", null);
                }
                else if (ExtendDisk.IsChecked == true)
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - Extend Disk", "Success", null);
                }
                else
                {
                    globalValues.Gtracker.trackEventAsync("Function Use", "System Clone - Normal", "Success", null);
                }
                // The bar is set to 100% here because the last reported value may be lower when
                // the ODIN process ends.
                Clone_Progress.Value = 100;
                Progress_Text.Text = "100" + "%";
                Clone_Time.Visibility = Visibility.Hidden;

                target_list.IsEnabled = true;
                OSonly.IsEnabled = true;
                ExtendDisk.IsEnabled = true;
                // The button change to original state.
                StopCloneBtn.Visibility = Visibility.Collapsed;
                DoCloneBtn.Visibility = Visibility.Visible;
                
            }
            // Runs for cancel, error and success alike, so drive changes refresh the status page
            // again and all tabs are unlocked.
            globalValues.isOtherProcessing = false;
            EnableTab(true);
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Sets the bar and its percent text from the value passed to ReportProgress.
            Clone_Progress.Value = e.ProgressPercentage;
            Progress_Text.Text = e.ProgressPercentage + "%";
        }
        #endregion

        private void EnableTab(bool flag)
        {
            // Switches each top-level tab one by one, unlike lockTab, which switches the whole tab
            // control.
            tab_status.IsEnabled = flag;
            tab_pcInfo.IsEnabled = flag;
            tab_tools.IsEnabled = flag;
            tab_overprovision.IsEnabled = flag;
        }
    }
}
