/*
 * Wires up the main window's button, tab and lifecycle handlers, and runs the background workers
 * that drive the clone progress display. SMART data for the current device goes into a dialog grid
 * and into globalValues.devSMARTDict. System info is gathered through WMI into
 * globalValues.systemInfoDict and shown in SystemInfoGrid, and it can be exported through the
 * clipboard to a CSV file. The bw worker polls two log files for as long as the clone process runs
 * and reports their values to the UI thread. Its completion handler restores the controls, records
 * an analytics event and clears isOtherProcessing so other tasks can start again.
 */
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using RoboSharp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static SSDScopeApp.common;
using TSDeviceInfoLib;
using System.Windows.Data;
using MahApps.Metro.Controls;
using System.Security.Principal;
using System.Threading;
using System.Net.Http;
using System.Windows.Shapes;
using System.ComponentModel;
using SSDScopeApp.Resources;
using FontAwesome.WPF;
using System.Management;
using Microsoft.AppCenter.Crashes;

namespace SSDScopeApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a fresh SMART dialog on every click, so the handlers hooked here attach to a new
        /// instance each time. The column set depends on the controller: "SATACTL" gets ID,
        /// Current, Worst, Threshold and Raw, while any other controller gets ID, Feature and
        /// Content. The same rows also refill devSMARTDict. The analytics event is sent only after
        /// ShowDialog returns, once the dialog has closed.
        /// </summary>
        private void smartBtn_Click(object sender, RoutedEventArgs e)
        {
            smartWin = new SmartWindow();
            // Offsets the dialog by 10% of the main window's size from its top-left corner.
            smartWin.Top = Top + this.Height * 0.1;
            smartWin.Left = Left + this.Width * 0.1;
            smartWin.Owner = this;
            smartWin.smartRefreshBtn.Click += smartWindowRefresh_Clicked;
            smartWin.closeSmartBtn.Click += smartWindowClose_Clicked;
            if (fwUpdateWin != null)
                fwUpdateWin.closeFWUpdateBtn.Click += fwUpdateWindowClose_Clicked;

            // style1 centres the cell text; style2 sets the look of the header cells and is shared
            // by every column.
            Style style1 = new Style();
            style1.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Center));

            Style style2 = new Style();
            style2.Setters.Add(new Setter(BackgroundProperty, new SolidColorBrush(System.Windows.Media.Colors.White)));
            style2.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
            style2.Setters.Add(new Setter(ForegroundProperty, (SolidColorBrush)new BrushConverter().ConvertFrom("#333333")));
            style2.Setters.Add(new Setter(FontSizeProperty, 16.0));
            style2.Setters.Add(new Setter(HeightProperty, 40.0));


            DataGridTextColumn c1 = new DataGridTextColumn()
            {
                Header = SSDScopeApp.Resources.Resources.id,
                Binding = new Binding("ID"),
                CellStyle = style1,
                HeaderStyle = style2
            };
            smartWin.SmartGrid.Columns.Add(c1);

            // Columns are added in a fixed order after the ID column, and SetColumnWidths sets
            // widths by column index, so this order must match the width lists below.
            if (global_Current_Device.controller == "SATACTL")
            {
                AddDataGridColumn("Current", SSDScopeApp.Resources.Resources.current, style1, style2);
                AddDataGridColumn("Worst", SSDScopeApp.Resources.Resources.worst, style1, style2);
                AddDataGridColumn("Threshold", SSDScopeApp.Resources.Resources.threshold, style1, style2);
                AddDataGridColumn("Content", SSDScopeApp.Resources.Resources.raw, style1, style2);
            }
            else
            {
                AddDataGridColumn("Feature", SSDScopeApp.Resources.Resources.feature, style1, style2);
                AddDataGridColumn("Content", SSDScopeApp.Resources.Resources.content, style1, style2);
            }


            List<Smart> data = LoadCollectionData();
            // The dictionary is emptied before the loop so that its entries match the grid rows
            // shown in this dialog.
            globalValues.devSMARTDict.Clear(); // Clear the global smart value.

            if (global_Current_Device.controller == "SATACTL")
            {
                foreach (Smart item in data)
                {
                    smartWin.SmartGrid.Items.Add(new Smart { ID = item.ID, Current = item.Current, Worst = item.Worst, Threshold = item.Threshold, Content = item.Content });
                    // The key joins the ID and the three numbers, for example ID 5, Current 100,
                    // Worst 100, Threshold 10 gives " [5]# 100# 100# 10", and the value is the raw
                    // content with a leading space.
                    globalValues.devSMARTDict.Add((" [" + item.ID + "]# " + item.Current + "# " + item.Worst + "# " + item.Threshold), (" " + item.Content));
                }

                // The last column takes whatever the grid width leaves over; with a width of 800
                // that is 800 - 80 - 420 - 17 = 283.
                SetColumnWidths(new List<double> { 80, 140, 140, 140, smartWin.SmartGrid.Width - 80 - 140 - 140 - 140 - 17 });
            }
            else
            {
                foreach (Smart item in data)
                {
                    smartWin.SmartGrid.Items.Add(new Smart { ID = item.ID, Feature = item.Feature, Content = item.Content });
                    globalValues.devSMARTDict.Add((" [" + item.ID + "]# " + item.Feature), (" " + item.Content));
                }

                // With a grid width of 800 the Content column gets 800 - 80 - 430 - 17 = 273.
                SetColumnWidths(new List<double> { 80, 430, smartWin.SmartGrid.Width - 80 - 430 - 17 });
            }


            // ShowDialog blocks here until the SMART window closes.
            smartWin.ShowDialog();
            globalValues.parameters.Add(EventParameter.Action, Action.WatchSMART);
            globalValues.GA4tracker.trackEventAsync(EventName.Function, ref globalValues.parameters);
        }

        /// <summary>
        /// Sets each column's width by position, so widths[0] applies to column 0. The list must
        /// not be longer than the grid's column count.
        /// </summary>
        private void SetColumnWidths(List<double> widths)
        {
            for (int i = 0; i < widths.Count; i++)
            {
                smartWin.SmartGrid.Columns[i].Width = widths[i];
            }
        }

        /// <summary>
        /// Copies the current device's SMART items into Smart rows and drops any item whose content
        /// is null or empty. It returns an empty list when no drive is selected (index -1).
        /// </summary>
        private List<Smart> LoadCollectionData()
        {
            if (globalValues.driveSelectedIdx == -1)
            {
                return new List<Smart>();
            }
            List<Smart> DataList = new List<Smart>();

            foreach (var item in global_Current_Device.glo_SMARTItem_list)
            {
                if (!String.IsNullOrEmpty(item.content))
                {
                    DataList.Add(new Smart
                    {
                        ID = item.id,
                        Feature = item.feature,
                        Content = item.content,
                        Current = item.current,
                        Worst = item.worst,
                        Threshold = item.threshold
                    });
                }
            }

            return DataList;
        }

        /// <summary>
        /// Runs only when the info worker is idle and no other long task holds isOtherProcessing.
        /// The tab control is disabled and the status spinner shown while the worker runs.
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!GetSSDInfosWorker.IsBusy && !globalValues.isOtherProcessing)
            {
                scopeTabControl.IsEnabled = false;
                tab_status_fa.Visibility = Visibility.Visible;
                GetSSDInfosWorker.RunWorkerAsync();
                RefreshCloneTab();
            }
        }

        /// <summary>
        /// Reloads the status UI only when the selected device name differs from the stored one.
        /// The name is stored even when another task is running, but the UI update is skipped in
        /// that case.
        /// </summary>
        private void selectedDriveChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_driveSelect_statusPage.SelectedValue == null)
                return;


            if (!String.IsNullOrEmpty(comboBox_driveSelect_statusPage.SelectedValue.ToString()) && globalValues.currentDeviceName == comboBox_driveSelect_statusPage.SelectedValue.ToString())
            {
            }
            else
            {
                globalValues.currentDeviceName = comboBox_driveSelect_statusPage.SelectedValue.ToString();
                if (!globalValues.isOtherProcessing)
                {
                    UpdateStatusUI(true);
                }
            }
        }

        public void lockTab(bool enable)
        {
            scopeTabControl.IsEnabled = enable;
        }

        /// <summary>
        /// The firmware pair is split on '#': part 0 is the shown target version and part 1 is the
        /// package file name. For "2.0#pkg.exe" the path ends in "\pkg.exe". If that package
        /// already sits in the package folder it is launched through the shell; otherwise the
        /// update window opens.
        /// </summary>
        private void fwDownload_Btn_Click(object sender, RoutedEventArgs e)
        {
            string packageFolderPath = "";
            // The package folder lives under the process's current directory, so its location
            // changes if the working directory changes.
            packageFolderPath = System.IO.Directory.GetCurrentDirectory() + "\\Galvonia_SSD_FW_Update_Package";
            if (!System.IO.Directory.Exists(packageFolderPath))
            {
                System.IO.Directory.CreateDirectory(packageFolderPath);
            }

            string pkgPath = packageFolderPath + @"\" + (global_Current_Device.firmwareVerNamePair.Split('#'))[1];
            if (System.IO.File.Exists(pkgPath))
            {
                System.Diagnostics.Process.Start(pkgPath);
            }
            else
            {
                fwUpdateWin = new FWUpdateWindow(global_Current_Device.modelName, global_Current_Device.fwVersion);
                fwUpdateWin.Top = Top + this.Height * 0.1;
                fwUpdateWin.Left = Left + this.Width * 0.1;
                fwUpdateWin.Owner = this;
                fwUpdateWin.currentFWMsg.Content = (SSDScopeApp.Resources.Resources.currentFWMsg1 + " " + global_Current_Device.fwVersion + " " + SSDScopeApp.Resources.Resources.currentFWMsg2);
                fwUpdateWin.updateFWMsg.Content = (SSDScopeApp.Resources.Resources.updateFWMsg1 + " " + global_Current_Device.firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.updateFWMsg2);
                // When the update window closes, the status UI is refreshed without the
                // argument-true behaviour used on a drive change.
                fwUpdateWin.Closed += this.fwUpdateWinClosed;
                fwUpdateWin.ShowDialog();
            }
        }

        public void fwUpdateWinClosed(object sender, EventArgs e)
        {
            UpdateStatusUI(false);
        }


        /// <summary>
        /// Hides the window instead of minimizing it and shows a balloon tip on ni with a 30000 ms
        /// timeout.
        /// </summary>
        private void minimizeWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.notify;
            ni.BalloonTipText = "SSD Scope " + SSDScopeApp.Resources.Resources.is_running;
            ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            ni.ShowBalloonTip(30000);
        }

        /// <summary>
        /// ni is hidden before Environment.Exit ends the process at once, whatever threads or
        /// workers are still running.
        /// </summary>
        private void MainWindowClosed(object sender, EventArgs e)
        {
            if (ni != null)
                ni.Visible = false;
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Exports SystemInfoGrid as CSV by selecting every cell, copying with headers to the
        /// clipboard and reading the CommaSeparatedValue format back. This replaces whatever the
        /// clipboard held before.
        /// </summary>
        private void OutputSIBtn_Click(object sender, RoutedEventArgs e)
        {
            // Export
            try
            {
                // While this flag is true, going back to the sysInfo tab does not reload the grid.
                // It is cleared after a successful save or when another tab is selected.
                bExportInfoStopUpdate = true;

                // Select all cells in the DataGrid.
                SystemInfoGrid.SelectAllCells();

                // Include the header row.
                SystemInfoGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;

                // Copy the cells to the clipboard.
                ApplicationCommands.Copy.Execute(null, SystemInfoGrid);

                // Get the data from the clipboard.
                string CSVResult = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
                string TextResult = (string)Clipboard.GetData(DataFormats.Text);

                SystemInfoGrid.UnselectAllCells();

                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                string Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";
                saveFileDialog.Filter = Filter;
                saveFileDialog.FileName = "System Info";

                // If the dialog is cancelled, nothing is written and the flag stays set. The
                // analytics event below is still sent.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string path = saveFileDialog.FileName;

                    StreamWriter file = new StreamWriter(path);
                    file.WriteLine(CSVResult);
                    file.Close();

                    bExportInfoStopUpdate = false;
                }

                globalValues.parameters.Add(EventParameter.Action, Action.PCInfoExport);
                globalValues.GA4tracker.trackEventAsync(EventName.Function, ref globalValues.parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                var msgWindow = new MessageWindow(SSDScopeApp.Resources.Resources.notify, ex.Message.ToString(), "", "OK");
                msgWindow.ShowDialog();
            }
        }

        private void tab_pcInfo_Loaded(object sender, RoutedEventArgs e)
        {
            loadSystemInfoCollectionData();
        }

        /// <summary>
        /// Rebuilds systemInfoDict from scratch. loadSystemInfoCollectionData shows the entries in
        /// the dictionary's enumeration order, so the order of these Add calls sets the row order.
        /// </summary>
        private void updateSysInfo()
        {
            globalValues.systemInfoDict.Clear();
            globalValues.systemInfoDict.Add("User", WindowsIdentity.GetCurrent().Name);
            globalValues.systemInfoDict.Add("CPU", GetComponent("win32_Processor", "Name"));
            globalValues.systemInfoDict.Add("MotherBoard", GetComponent("win32_BaseBoard", "Product"));
            globalValues.systemInfoDict.Add("OS", common.OSVerInfo());
            globalValues.systemInfoDict.Add("OS Version", GetOsVer());
            globalValues.systemInfoDict.Add("OS Base", GetOsBits());
            globalValues.systemInfoDict.Add("Graphic Card", GetComponent("Win32_VideoController", "Name"));
            string totalPhysMem = GetComponent("win32_OperatingSystem", "TotalVisibleMemorySize");
            // The WMI memory figures are in kilobytes, so dividing by 1024 twice gives GB;
            // 16777216 KB becomes "16.00 GB". An empty result gives an empty DRAM entry.
            if (string.IsNullOrEmpty(totalPhysMem))
                globalValues.systemInfoDict.Add("DRAM", "");
            else
                globalValues.systemInfoDict.Add("DRAM", ((Convert.ToDouble(totalPhysMem) / 1024 / 1024).ToString("F2") + " GB"));
            string freePhysMem = GetComponent("win32_OperatingSystem", "FreePhysicalMemory");
            if (string.IsNullOrEmpty(freePhysMem))
                globalValues.systemInfoDict.Add("DRAM Left", "");
            else
                globalValues.systemInfoDict.Add("DRAM Left", ((Convert.ToDouble(freePhysMem) / 1024 / 1024).ToString("F2") + " GB"));
            // Takes the first IPv4 address among the host entry's addresses.
            globalValues.systemInfoDict.Add("IP", Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToString());
            globalValues.systemInfoDict.Add("UUID", GetComponent("Win32_ComputerSystemProduct", "UUID"));
        }

        /// <summary>
        /// Clears and rebuilds the columns and rows of SystemInfoGrid from systemInfoDict. The row
        /// count is the number of eSystemInfoItem names, not the dictionary count, so slots the
        /// dictionary does not fill show up as rows with null text. Any exception is swallowed and
        /// leaves the grid as far as it was built.
        /// </summary>
        private void loadSystemInfoCollectionData()
        {
            try
            {
                SystemInfoGrid.Items.Clear();
                SystemInfoGrid.Items.Refresh();
                SystemInfoGrid.Columns.Clear();
                int itemCount = Enum.GetNames(typeof(eSystemInfoItem)).Count();
                string[] features = new string[itemCount];
                string[] contents = new string[itemCount];

                // Each feature and content string gets a leading space, matching the padding used
                // for the SMART rows.
                for (int i = 0; i < globalValues.systemInfoDict.Count; i++)
                {
                    features[i] = " " + globalValues.systemInfoDict.ElementAt(i).Key;
                    contents[i] = " " + globalValues.systemInfoDict.ElementAt(i).Value;
                }

                DataGridTextColumn c1 = new DataGridTextColumn()
                {
                    Header = SSDScopeApp.Resources.Resources.feature,
                    Binding = new Binding("Feature"),
                    Width = 200

                };
                SystemInfoGrid.Columns.Add(c1);

                DataGridTextColumn c2 = new DataGridTextColumn()
                {
                    Header = SSDScopeApp.Resources.Resources.content,
                    Width = 400,
                    Binding = new Binding("Content")
                };
                SystemInfoGrid.Columns.Add(c2);

                SystemInfoGrid.Items.Clear();
                SystemInfoGrid.Items.Refresh();
                for (int i = 0; i < itemCount; i++)
                {
                    SystemInfoGrid.Items.Add(new SystemInfo { Feature = features[i], Content = contents[i] });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Queries every instance of a WMI class in root\CIMV2 and returns the first non-null value
        /// of the named property as a string. It returns an empty string when no instance has the
        /// property set, or as soon as reading a property throws.
        /// </summary>
        private static string GetComponent(string hwclass, string syntax)
        {
            string retval = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM " + hwclass);
            foreach (ManagementObject share in searcher.Get())
            {
                try
                {
                    if (share[syntax] != null)
                    {
                        retval = Convert.ToString(share[syntax]);
                        break;
                    }
                }
                catch (Exception)
                {
                    retval = string.Empty;
                    return retval;
                }
            }
            return retval;
        }
        /// <summary>
        /// Returns the first non-null instance of the WMI class, or null when there are no
        /// instances.
        /// </summary>
        private static ManagementObject GetMngObj(string className)
        {
            ManagementClass c = new ManagementClass(className);
            foreach (ManagementObject o in c.GetInstances())
            {
                if (o != null) return o;
            }
            return null;
        }
        /// <summary>
        /// Reads Version from the first Win32_OperatingSystem instance. It returns empty when there
        /// is no instance or the query throws, and reports the exception to crash tracking.
        /// </summary>
        public static string GetOsVer()
        {
            try
            {
                ManagementObject mo = GetMngObj("Win32_OperatingSystem");
                if (mo == null) return string.Empty;
                return mo["Version"] as string;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Reports the OS bitness, not the process's bitness, so a 32-bit build on 64-bit Windows
        /// still gets "x64".
        /// </summary>
        public static string GetOsBits()
        {
            try
            {
                bool is64bit = Environment.Is64BitOperatingSystem;
                if (is64bit) return "x64";
                return "x86";
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Each of the three tool tab handlers shows its own grid, hides the other two and swaps
        /// foreground and background so only the active button is filled red. Clicking the tab that
        /// is already active changes nothing.
        /// </summary>
        private void ToolTabBtn_performance_Click(object sender, RoutedEventArgs e)
        {

            if (toolTabPage != ToolTabPage.performance)
            {
                toolTabPage = ToolTabPage.performance;
                ToolGrid_performance.Visibility = Visibility.Visible;
                ToolGrid_scan.Visibility = Visibility.Hidden;
                ToolGrid_erase.Visibility = Visibility.Hidden;

                ToolTabBtn_performance.Foreground = Brushes.White;
                ToolTabBtn_scan.Foreground = TSRedBrush;
                ToolTabBtn_erase.Foreground = TSRedBrush;

                ToolTabBtn_performance.Background = TSRedBrush;
                ToolTabBtn_scan.Background = Brushes.White;
                ToolTabBtn_erase.Background = Brushes.White;
            }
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
            // The selection handler is called with null arguments, so it must not read sender or
            // e. It runs only when a tools-page drive is selected and the tools scope page is
            // showing, even if the scan tab was already active.
            if (comboBox_driveSelect_toolsPage.SelectedValue == null) return;
            if (toolTabPage == ToolTabPage.scan && currentScopePage.Equals(ScopeTabPage.tools))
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
            // Same rule as the scan tab: the tools selection logic runs again only with a selected
            // drive on the tools page.
            if (comboBox_driveSelect_toolsPage.SelectedValue == null) return;
            if (toolTabPage == ToolTabPage.erase && currentScopePage.Equals(ScopeTabPage.tools))
            {
                ToolsTabControl_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// The flag is set before the worker starts, so the app update check runs at most once. If
        /// the worker is busy on the first render, a later render tries again.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!appVerChecked)
            {
                if (!AppUpdateCheckWorker.IsBusy)
                {
                    appVerChecked = true;
                    AppUpdateCheckWorker.RunWorkerAsync();
                }
            }
        }

        private void part_refresh_click(object sender, RoutedEventArgs e)
        {
            part_refresh();
        }

        /// <summary>
        /// Hides the backup grid behind the spinner, resets the disk index and clears the partition
        /// selection. The cleared selection is applied to the destination view before the
        /// partitions worker starts, so stale selections are not shown while it runs.
        /// </summary>
        private void part_refresh()
        {
            tab_part_backup_grid.Visibility = Visibility.Collapsed;
            tab_part_backup_fa.Visibility = Visibility.Visible;
            currentDiskIndex = 0;
            selectedPartitions = new List<PartitionInfo>();
            ApplySelectedPartitionsToDestPart(selectedPartitions);
            StartDiskPartitionsWorker();
        }

        /// <summary>
        /// The selected index is cast directly to ScopeTabPage, so the order of the tabs must match
        /// the order of that enum.
        /// </summary>
        private void scopeTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            currentScopePage = (ScopeTabPage)scopeTabControl.SelectedIndex;
            if (currentScopePage == ScopeTabPage.status)
            {
                RefreshBtn.Visibility = Visibility.Visible;
            }
            else
            {
                RefreshBtn.Visibility = Visibility.Hidden;
            }

            if (currentScopePage == ScopeTabPage.sysInfo)
            {
                // The info grid is reloaded on entry unless an export left bExportInfoStopUpdate
                // set. Leaving the tab clears that flag.
                if (!bExportInfoStopUpdate)
                {
                    loadSystemInfoCollectionData();
                }
            }
            else
            {
                bExportInfoStopUpdate = false;
            }
            if (currentScopePage == ScopeTabPage.partBackup)
            {
                // SelectionChanged bubbles up from nested selectors such as combo boxes.
                // Partitions are refreshed only when the event comes from a TabControl, not on
                // every inner selection change.
                if (e.Source is System.Windows.Controls.TabControl)
                {
                    part_refresh();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ni != null)
                ni.Visible = true;

            // A registry value of "1" starts the app hidden with the balloon tip. Any other value,
            // or a missing value, shows the window normally.
            object reg = getRegistryValue("MinimizeOnStartup");

            if (reg != null && reg.ToString() == "1")
            {
                this.WindowState = WindowState.Minimized;
                this.Hide();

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
                this.Show();
            }
        }

        /// <summary>
        /// Matches the selected item's Tag against DummyInfos by substring and returns the index of
        /// the first entry that contains it. It returns -1 when nothing is selected or nothing
        /// matches. A tag of "D" matches the first entry with a "D" anywhere in it.
        /// </summary>
        private int GetDestinationIdx()
        {

            ComboBoxItem selected = target_list.SelectedItem as ComboBoxItem;

            if (selected != null)
            {
                string letter = selected.Tag.ToString();
                for (int i = 0; i < DummyInfos.Count; i++)
                {
                    if (DummyInfos[i].Contains(letter))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Runs on the worker thread while a process named "ODIN" plus "64" or "32" (chosen by OS
        /// bitness) exists, and stops once the parsed percentage goes above 100. On each pass it
        /// reads a percentage file and a file holding two second counts split by '/'. UI changes go
        /// through Dispatcher.Invoke, and the percentage goes to the UI thread through
        /// ReportProgress.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int prog = 0;
                Clone_Time.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new Func<Visibility>(() => Clone_Time.Visibility = Visibility.Visible)
                );

                while (prog <= 100 && Process.GetProcessesByName("ODIN" + (Environment.Is64BitOperatingSystem ? "64" : "32")).Length > 0)
                {
                    // Cancellation only sets e.Cancel here; ending the external process is left to
                    // the completed handler.
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    string ppath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "TSPercentLog.txt");
                    string remainpath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "TSRemainingLog.txt");

                    if (!System.IO.File.Exists(ppath) || !System.IO.File.Exists(remainpath))
                    {
                    }
                    else
                    {
                        string probar = System.IO.File.ReadAllText(ppath);
                        string remain = System.IO.File.ReadAllText(remainpath);

                        // Malformed content such as fewer than two '/'-separated parts or
                        // non-numeric parts skips the pass and tries again.
                        string[] seconds = remain.Split('/');
                        if (seconds.Length < 2)
                        {
                            continue;
                        }
                        double doublenum, doublenum2;

                        if (!double.TryParse(seconds[0], out doublenum) || !double.TryParse(seconds[1], out doublenum2))
                        {
                            continue;
                        }
                        TimeSpan T1 = TimeSpan.FromSeconds(doublenum);
                        TimeSpan T2 = TimeSpan.FromSeconds(doublenum2);


                        // Each count is shown as hours, minutes and seconds; 3725 seconds gives
                        // "01h:02m:05s".
                        string answer = $"{T1.Hours:D2}h:{T1.Minutes:D2}m:{T1.Seconds:D2}s";
                        string answer2 = $"{T2.Hours:D2}h:{T2.Minutes:D2}m:{T2.Seconds:D2}s";

                        // The one-second pause comes after both files have been read and parsed
                        // and sets the pace of updates while progress is being reported.
                        System.Threading.Thread.Sleep(1000);
                        

                        if (Int32.TryParse(probar, out prog))
                        {
                            // A percentage of 0 is not reported, so the bar keeps its last value
                            // until the file holds a non-zero number.
                            if (prog == 0)
                                continue;
                            bw.ReportProgress(prog);
                            Clone_Time.Dispatcher.Invoke(
                                DispatcherPriority.Background,
                                    new Func<string>(() => Clone_Time.Text = SSDScopeApp.Resources.Resources.time_remaining + " : " + answer +" / "+ answer2)
                            );
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                // Rethrowing after tracking puts the exception in e.Error of the completed event.
                Crashes.TrackError(exx);
                // Reported as the clone's error, not as its success.
                throw;
            }
        }

        /// <summary>
        /// Runs on the UI thread after bw ends and has three outcomes. On cancellation it ends the
        /// external process and restores the controls. On an error it records only a failed-clone
        /// event. On success it fills the bar, records success and shows a finish dialog. Every
        /// path then clears isOtherProcessing and re-enables the tabs.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Every process with the bitness-specific name is killed and waited on, and each
                // handle is disposed even if Kill throws.
                string tsimgname = "ODIN" + (Environment.Is64BitOperatingSystem ? "64" : "32");
                Process[] processByName = System.Diagnostics.Process.GetProcessesByName(tsimgname);
                foreach (System.Diagnostics.Process p in processByName)
                {
                    try
                    {
                        //Stop (Terminate) it
                        p.Kill();
                        p.WaitForExit();  // Recommended, to wait for the process to exit...
                    }
                    finally
                    {
                        // Cleanup
                        p.Dispose();
                    }
                }
                target_list.IsEnabled = true;
                OSonly.IsEnabled = true;
                ExtendDisk.IsEnabled = true;
                StopCloneBtn.Visibility = Visibility.Collapsed;
                DoCloneBtn.Visibility = Visibility.Visible;
                DoCloneBtn.IsEnabled = true;
            }
            else
            {
                // The error path records the clone mode but leaves the controls as they were.
                if (e.Error != null)
                {
                    //just for "Failed" case.
                    if (OSonly.IsChecked == true && ExtendDisk.IsChecked == true)
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.OSOnlyAndExtend);
                    }
                    else if (OSonly.IsChecked == true)
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.OSOnly);
                    }
                    else if (ExtendDisk.IsChecked == true)
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.ExtendDisk);
                    }
                    else
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.Normal);
                    }

                    globalValues.parameters.Add(EventParameter.Action, Action.SystemClone);
                    globalValues.parameters.Add(EventParameter.Result, Result.Fail);
                    globalValues.GA4tracker.trackEventAsync(EventName.Function, ref globalValues.parameters);
                }
                else
                {
                    Clone_Progress.Value = 100;
                    Progress_Text.Text = "100%";
                    Clone_Time.Visibility = Visibility.Hidden;
                    target_list.IsEnabled = true;
                    OSonly.IsEnabled = true;
                    ExtendDisk.IsEnabled = true;
                    StopCloneBtn.Visibility = Visibility.Collapsed;
                    DoCloneBtn.Visibility = Visibility.Visible;

                    // The clone mode is taken from the two checkboxes, with both checked ranked
                    // ahead of either one alone.
                    if (OSonly.IsChecked == true && ExtendDisk.IsChecked == true)
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.OSOnlyAndExtend);
                    }
                    else if (OSonly.IsChecked == true)
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.OSOnly);
                    }
                    else if (ExtendDisk.IsChecked == true)
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.ExtendDisk);
                    }
                    else
                    {
                        globalValues.parameters.Add(EventParameter.Way, Way.Normal);
                    }

                    globalValues.parameters.Add(EventParameter.Action, Action.SystemClone);
                    globalValues.parameters.Add(EventParameter.Result, Result.Success);
                    globalValues.GA4tracker.trackEventAsync(EventName.Function, ref globalValues.parameters);

                    MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_finish);
                    msg.Owner = this;
                    Grid btn1G = msg.btn1.Parent as Grid;
                    // The message window's cancel button is moved into btn1's grid and relabelled
                    // "OK", and btn1 and btn2 are collapsed below, so the dialog shows a single
                    // button.
                    btn1G.Children.Add(msg.cancelBtn);
                    msg.cancelBtn.Content = ("OK");

                    // Resets the progress display and writes "0" and "0/0" back to the log files,
                    // so a later clone run does not start from the old values.
                    msg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        Clone_Progress.Value = 0;
                        Progress_Text.Text = "0%";
                        Clone_Time.Text = SSDScopeApp.Resources.Resources.time_remaining + " : -- / --";
                        System.IO.File.WriteAllText(System.IO.Directory.GetCurrentDirectory() + "\\TSPercentLog.txt", ("0"));
                        System.IO.File.WriteAllText(System.IO.Directory.GetCurrentDirectory() + "\\TSRemainingLog.txt", ("0/0"));
                        RefreshCloneTab();
                        msg.Close();
                    };
                    msg.btn1.Visibility = Visibility.Collapsed;
                    msg.btn2.Visibility = Visibility.Collapsed;
                    msg.ShowDialog();
                }
            }
            globalValues.isOtherProcessing = false;
            EnableTab(true);
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread, so the bar and label can be set directly
        /// here.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Clone_Progress.Value = e.ProgressPercentage;
            Progress_Text.Text = e.ProgressPercentage.ToString() + "%";
        }
    }
}
