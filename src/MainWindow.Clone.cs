/*
 * Runs the disk-cloning tab of the main window. It fills the target list, checks a chosen target
 * against the source disk's sizes, and starts an external cloning executable. Drive data comes
 * from CPPBridge calls made on BackgroundWorker threads, and UI changes go back through
 * Dispatcher.Invoke or the workers' completed handlers. Choosing a target starts bwSelChanged, and
 * its first progress report starts bwGDriveParts, so the size checks and the target's partition
 * listing run side by side. Do_Clone walks a chain of checks and confirmation dialogs, then starts
 * the executable and hands progress tracking to bw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Management;

namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Turns the four other tabs on or off together. Do_Clone passes false on entry and true on
        /// each exit that does not start a clone, including its catch block. On the path that
        /// launches the clone, it leaves them disabled.
        /// </summary>
        private void EnableTab(bool flag)
        {
            tab_status.IsEnabled = flag;
            tab_pcInfo.IsEnabled = flag;
            tab_tools.IsEnabled = flag;
            tab_overprovision.IsEnabled = flag;
        }

        /// <summary>
        /// 데이터 클로닝 버튼 핸들러
        /// </summary>
        private void Do_Clone(object sender, RoutedEventArgs e)
        {
            // The whole handler runs inside one try. An exception from any bridge call, file write
            // or dialog lands in the catch below, which also restores the flag and the tabs.
            try
            {
                /// Resets progress
                Clone_Progress.Value = 0;
                Progress_Text.Text = "0%";
                Clone_Time.Text = SSDScopeApp.Resources.Resources.time_remaining + " : -- / --";
                // Both log files in the current working directory get their starting values, "0"
                // for the percent and "0/0" for the remaining pair. This happens before any check
                // runs, so they are reset even when the clone is refused later.
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\TSPercentLog.txt", "0");
                File.WriteAllText(Directory.GetCurrentDirectory() + "\\TSRemainingLog.txt", "0/0");

                // Set before the checks. Every return below that stops the clone clears it again,
                // together with EnableTab(true).
                globalValues.isOtherProcessing = true;
                EnableTab(false);

                // A result of -1 means there is no usable destination, and the clone stops after a
                // one-button notice.
                int DestinationIdx = GetDestinationIdx();

                /// 클론 수행 조건 확인

                /// 경고창 뜨는 예외
                /// 사용자가 실수로 가상 디스크, 외장하드, SD card 를 target 으로 선택할 경우
                if (DestinationIdx == -1)
                {
                    MessageWindow dest = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                        SSDScopeApp.Resources.Resources.dest_not_exist);
                    dest.Owner = this;

                    // One-button notice pattern used throughout: the cancel button made by
                    // GetMsgWindow is added to the grid that holds btn1, relabeled OK and wired to
                    // close the window. btn1 and btn2 are collapsed, so only that button shows.
                    Grid gbt = (Grid)dest.btn1.Parent;
                    gbt.Children.Add(dest.cancelBtn);
                    dest.cancelBtn.Content = "OK";
                    dest.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        dest.Close();
                    };

                    dest.btn1.Visibility = Visibility.Collapsed;
                    dest.btn2.Visibility = Visibility.Collapsed;
                    // ShowDialog blocks until the notice closes, so the flags below are reset only
                    // after the user has dismissed it.
                    dest.ShowDialog();

                    globalValues.isOtherProcessing = false;
                    EnableTab(true);

                    return;
                }

                /// 대상의 컨넥션 상태 (Offline)
                bool IsDestConnected = CPPBridge.GConnected(DestinationIdx);

                // An offline destination also stops the clone here, with the same one-button
                // notice.
                if (!IsDestConnected)
                {
                    MessageWindow conn = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                    SSDScopeApp.Resources.Resources.dest_offline);
                    conn.Owner = this;

                    Grid gbt = (Grid)conn.btn1.Parent;
                    gbt.Children.Add(conn.cancelBtn);
                    conn.cancelBtn.Content = "OK";
                    conn.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        conn.Close();
                    };

                    conn.btn1.Visibility = Visibility.Collapsed;
                    conn.btn2.Visibility = Visibility.Collapsed;
                    conn.ShowDialog();

                    globalValues.isOtherProcessing = false;
                    EnableTab(true);

                    return;
                }

                // The folder and suffix follow the operating system's bitness, not the process's.
                // On 64-bit Windows the x64 folder and the 64 suffix are used even by a 32-bit
                // process. The same name is rebuilt below, relative to Dlls, for the message.
                string ODINpath = AppDomain.CurrentDomain.BaseDirectory + "Dlls\\"
                                    + (Environment.Is64BitOperatingSystem?"x64":"Win32")
                                    + "\\ODIN"
                                    + (Environment.Is64BitOperatingSystem ? "64" : "32")
                                    + ".exe";
                
                /// "Dlls\Win32\ODIN32.exe" 혹은 "Dlls\x64\ODIN64.exe" 파일 존재 여부 체크
                if (!File.Exists(ODINpath))
                {
                    MessageWindow file = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                      @"Dlls\"
                                                    + (Environment.Is64BitOperatingSystem ? "x64" : "Win32")
                                                    + "\\ODIN"
                                                    + (Environment.Is64BitOperatingSystem ? "64" : "32")
                                                    + ".exe"
                                                    + " " + SSDScopeApp.Resources.Resources.not_found);
                    file.Owner = this;

                    Grid gbt = (Grid)file.btn1.Parent;
                    gbt.Children.Add(file.cancelBtn);
                    file.cancelBtn.Content = "OK";
                    file.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        file.Close();
                    };

                    file.btn1.Visibility = Visibility.Collapsed;
                    file.btn2.Visibility = Visibility.Collapsed;
                    file.ShowDialog();

                    globalValues.isOtherProcessing = false;
                    EnableTab(true);

                    return;
                }

                // The source disk index is looked up from the drive count. Its contained-volume
                // count is then passed with it to GCanDoVSS, and a false result stops the clone
                // with the at_lease_space message.
                int driveCnt = CPPBridge.GDriveCnt();
                int curSourceIdx = CPPBridge.GSrcDiskNo(driveCnt);
                int SourceContainedVolumes = CPPBridge.GContainedVolumes(curSourceIdx);

                bool IsCloneSucceeded = CPPBridge.GCanDoVSS(SourceContainedVolumes, curSourceIdx);

                if (!IsCloneSucceeded)
                {
                    MessageWindow vss = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                    SSDScopeApp.Resources.Resources.at_lease_space);
                    vss.Owner = this;

                    Grid gbt = (Grid)vss.btn1.Parent;
                    gbt.Children.Add(vss.cancelBtn);
                    vss.cancelBtn.Content = "OK";
                    vss.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        vss.Close();
                    };

                    vss.btn1.Visibility = Visibility.Collapsed;
                    vss.btn2.Visibility = Visibility.Collapsed;
                    vss.ShowDialog();

                    globalValues.isOtherProcessing = false;
                    EnableTab(true);

                    return;
                }

                bool isWarned = false;
                
                // GTypeWarning takes the same volume count and source index. A true result means
                // the format warning dialog is shown first.
                isWarned = CPPBridge.GTypeWarning(SourceContainedVolumes, curSourceIdx);

                // The three confirmations are chained through start. Each one is shown only while
                // start is still true. When no format warning is raised, start stays true and the
                // erase confirmation comes next. A shown one that is closed without OK stops here.
                bool start = true;

                // Two-button confirmation: okBtn and cancelBtn are both added to the grid. OK sets
                // start to true and cancel sets it to false, each before closing the window.
                if (isWarned)
                {
                    MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                     SSDScopeApp.Resources.Resources.clone_supportFormat_msg);
                    msg.Owner = this;

                    Grid gbt = (Grid)msg.btn1.Parent;
                    gbt.Children.Add(msg.okBtn);
                    gbt.Children.Add(msg.cancelBtn);
                    msg.okBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        start = true;
                        msg.Close();
                    };
                    msg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        start = false;
                        msg.Close();
                    };

                    msg.btn1.Visibility = Visibility.Collapsed;
                    msg.btn2.Visibility = Visibility.Collapsed;
                    start = false;
                    msg.ShowDialog();
                }

                // The erase confirmation (clone_clean_msg) uses the same two-button wiring and
                // forces start to false before ShowDialog.
                if (start)
                {
                    MessageWindow eraseMsg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                     SSDScopeApp.Resources.Resources.clone_clean_msg);
                    eraseMsg.Owner = this;

                    Grid gbt = (Grid)eraseMsg.btn1.Parent;
                    gbt.Children.Add(eraseMsg.okBtn);
                    gbt.Children.Add(eraseMsg.cancelBtn);
                    eraseMsg.okBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        start = true;
                        eraseMsg.Close();
                    };
                    eraseMsg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        start = false;
                        eraseMsg.Close();
                    };

                    eraseMsg.btn1.Visibility = Visibility.Collapsed;
                    eraseMsg.btn2.Visibility = Visibility.Collapsed;
                    start = false;
                    eraseMsg.ShowDialog();
                }

                if (start)
                {
                    MessageWindow driverMsg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                     SSDScopeApp.Resources.Resources.driver_notify);
                    driverMsg.Owner = this;

                    Grid gbt = (Grid)driverMsg.btn1.Parent;
                    gbt.Children.Add(driverMsg.okBtn);
                    gbt.Children.Add(driverMsg.cancelBtn);
                    driverMsg.okBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        start = true;
                        driverMsg.Close();
                    };
                    driverMsg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        start = false;
                        driverMsg.Close();
                    };

                    driverMsg.btn1.Visibility = Visibility.Collapsed;
                    driverMsg.btn2.Visibility = Visibility.Collapsed;


                    // The driver notice is shown only under the condition below. If the system
                    // drive letter is null or the condition fails, start keeps the value the erase
                    // confirmation left, and the clone goes on without the notice.
                    string path = StorageDeviceInformation.GetSystemDriveLetter();

                    if (path != null)
                    {
                        string systemInterface = StorageDeviceInformation.GetInterfaceFromDrive(path);
                        // Reduces the destination's drive info to its disk number. For an input
                        // like "\Device\Harddisk2(entire disk),", the comma trim, the two Replace
                        // calls and the final Trim leave "2".
                        string destPhy = CPPBridge.GDriveInfos(DestinationIdx).Trim(new char[] { ',' })
                            .Replace(@"\Device\Harddisk", "")
                            .Replace("(entire disk)", "").Trim();
                        // The destination is searched for only among enclosure devices, by the
                        // physical drive path built from that number, e.g. \\.\PHYSICALDRIVE2. No
                        // match gives null and skips the notice.
                        TSDevice destDevice = globalValues.TsDeviceList.Find(x => x.isEnclosure == true && x.phyDrive == @"\\.\PHYSICALDRIVE" + destPhy);
                        // The notice needs all three of these: a system drive whose interface is
                        // not "NVME", a found enclosure device, and that device reporting
                        // InterfaceType.SCSINVMe. Only then is start cleared and the dialog shown,
                        // so OK is needed to continue.
                        if (systemInterface != "NVME" && destDevice != null && destDevice.deviceInterface == InterfaceType.SCSINVMe)
                        {
                            start = false;
                            driverMsg.ShowDialog();
                        }
                    }
                }

                // Single exit for any refused or closed confirmation. It restores the flag and the
                // tabs the same way the earlier checks do.
                if (!start)
                {
                    globalValues.isOtherProcessing = false;
                    EnableTab(true);
                    return;
                }

                // On supported systems, sc config sets the stornvme service's start type to boot
                // before the clone starts. chcp 437 runs first on the same command line.
                if (StorageDeviceInformation.IsOperatingSystemSupported())
                {
                    Console.WriteLine("Supported operating system detected. Executing the command...");
                    string command = "chcp 437 & sc config stornvme start=boot";
                    string commandResult = StorageDeviceInformation.ExecuteCommand(command);

                    // Only the success text is checked. Any other output is written to the
                    // console, and the clone still starts.
                    if (commandResult.Contains("[SC] ChangeServiceConfig SUCCESS"))
                    {
                        Console.WriteLine("Command executed successfully.");
                    }
                    else
                    {
                        Console.WriteLine("Error executing the command.");
                        Console.WriteLine("Result: ");
                        Console.WriteLine(commandResult);
                    }
                }

                // 모든 확인 사항이 통과되면 클로닝 프로그램 실행
                string OdinPath = ODINpath;
                // The arguments are four space-separated values: source index, destination index,
                // then 1 or 0 for whether OSonly and ExtendDisk are checked. Source 0, destination
                // 2, OS only checked and extend unchecked gives "0 2 1 0". IsChecked is nullable,
                // so null counts as 0.
                Process.Start(OdinPath,
                    curSourceIdx + " " + DestinationIdx
                    + " " + (OSonly.IsChecked == true ? 1 : 0)
                    + " " + (ExtendDisk.IsChecked == true ? 1 : 0));

                // 클로닝을 수행하는 동안 다시 클로닝 버튼이 눌리지 않도록 버튼 비활성화
                target_list.Dispatcher.Invoke(new System.Action(() =>
                {
                    // Dispatcher.Invoke returns only after the action has run, so these controls
                    // are disabled before bw is created.
                    target_list.IsEnabled = false;
                    OSonly.IsEnabled = false;
                    ExtendDisk.IsEnabled = false;
                }), DispatcherPriority.Background);
                StopCloneBtn.Dispatcher.Invoke(new System.Action(() =>
                {
                    StopCloneBtn.Visibility = Visibility.Visible;
                    StopCloneBtn.IsEnabled = true;
                    // StopCloneBtn is shown and DoCloneBtn disabled, so this button cannot start a
                    // second clone while this one runs.
                    DoCloneBtn.IsEnabled = false;
                }), DispatcherPriority.Background);

                /// Progress Timer
                bw = new BackgroundWorker();
                // A new worker replaces bw on each clone, with reporting and cancellation on. Its
                // handlers are attached before RunWorkerAsync so none of its events are missed.
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                bw.DoWork += bw_DoWork;
                bw.ProgressChanged += bw_ProgressChanged;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Exceptions are reported to App Center and shown, and the tabs are given back.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // This notice is built directly with an empty first button text and "OK" as the
                // second, not through GetMsgWindow.
                new MessageWindow(SSDScopeApp.Resources.Resources.notify, ex.Message, "", "OK").ShowDialog();
                globalValues.isOtherProcessing = false;
                EnableTab(true);
            }
        }

        /// <summary>
        /// 이 함수는 창이 생성될 때마다 1개씩 생성해서 반환해줍니다.
        /// 메시지 창을 만들고 띄울 때는 아래의 예제처럼 생성해주시면 됩니다.
        /// MessageWindow msg = GetMsgWindow( "제목", "내용" );
        /// msg.Owner = this;
        /// msg.ShowDialog();
        /// </summary>
        private MessageWindow GetMsgWindow( string title, string message )
        {
            // Builds a fresh MessageWindow on each call, with wrapped, left-aligned text. It
            // creates okBtn and cancelBtn but adds neither to a panel. Callers choose which
            // buttons to add to the grid holding btn1, and they hide btn1 and btn2 themselves.
            MessageWindow msg = new MessageWindow(title, message, "OK", SSDScopeApp.Resources.Resources.cancel);

            msg.message.TextWrapping = TextWrapping.Wrap;
            msg.message.TextAlignment = TextAlignment.Left;

            BrushConverter bc = new BrushConverter();

            msg.okBtn = new Button();
            msg.okBtn.Content = "OK";
            msg.okBtn.Name = "okBtn";
            msg.okBtn.Background = (Brush)bc.ConvertFrom("#EEEEF3");
            msg.okBtn.HorizontalAlignment = HorizontalAlignment.Right;
            // Both buttons are 80 wide and anchored bottom-right. Cancel sits 10 from the right
            // edge, covering 10 to 90. OK, with a right margin of 100, covers 100 to 180, leaving
            // a 10-unit gap between them.
            msg.okBtn.Margin = new Thickness(0, 0, 100, 10);
            msg.okBtn.VerticalAlignment = VerticalAlignment.Bottom;
            msg.okBtn.Width = 80;
            msg.okBtn.Height = 25;
            msg.okBtn.FontSize = 14;
            msg.okBtn.RenderTransformOrigin = new Point(-0.266, -5.72);

            msg.cancelBtn = new Button();
            // Cancel keeps the localized cancel text. One-button callers relabel it OK.
            msg.cancelBtn.Content = SSDScopeApp.Resources.Resources.cancel;
            msg.cancelBtn.Name = "cancelBtn";
            msg.cancelBtn.Background = (Brush)bc.ConvertFrom("#EEEEF3");
            msg.cancelBtn.HorizontalAlignment = HorizontalAlignment.Right;
            msg.cancelBtn.Margin = new Thickness(0, 0, 10, 10);
            msg.cancelBtn.VerticalAlignment = VerticalAlignment.Bottom;
            msg.cancelBtn.Width = 80;
            msg.cancelBtn.Height = 25;
            msg.cancelBtn.FontSize = 14;

            return msg;
        }

        /// <summary>
        /// 클로닝 대상이 변경될 경우
        /// </summary>
        private void target_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 초기화
            DoCloneBtn.Dispatcher.Invoke(() => DoCloneBtn.IsEnabled = true, DispatcherPriority.Background);
            // DoCloneBtn is re-enabled before the index check, so even a selection that gives -1
            // leaves it enabled. The size check in bwSelChanged_RunWorkerCompleted may disable it
            // again.
            int destinationIdx = GetDestinationIdx();
            if (destinationIdx == -1) return;
            Clone_Progress.Value = 0;
            Progress_Text.Text = "0%";
            Clone_Time.Text = SSDScopeApp.Resources.Resources.time_remaining + " : -- / --";
            // The progress display and log files are reset for the newly chosen target, the same
            // way Do_Clone resets them.
            File.WriteAllText(Directory.GetCurrentDirectory() + "\\TSPercentLog.txt", "0");
            File.WriteAllText(Directory.GetCurrentDirectory() + "\\TSRemainingLog.txt", "0/0");

            // 대상을 바꾸면 대상의 파티션에 대한 정보 변경
            bwSelChanged = new BackgroundWorker();
            // Both workers are new for each selection, and the bwSelChanged and bwGDriveParts
            // fields now point at them. The sender check in bwSelChanged_ProgressChanged relies on
            // this to ignore reports from an older selection's worker.
            bwSelChanged.DoWork += bwSelChanged_DoWork;
            bwSelChanged.ProgressChanged += bwSelChanged_ProgressChanged;
            bwSelChanged.WorkerReportsProgress = true;
            bwSelChanged.RunWorkerCompleted += bwSelChanged_RunWorkerCompleted;

            bwGDriveParts = new BackgroundWorker();
            bwGDriveParts.DoWork += bwGDriveParts_DoWork;
            bwGDriveParts.RunWorkerCompleted += bwGDriveParts_RunWorkerCompleted;

            // tab_clone_fa is shown while the size query runs. It is collapsed in
            // bwSelChanged_RunWorkerCompleted on every path.
            tab_clone_fa.Visibility = Visibility.Visible;
            // The destination index is passed as the worker argument and read back through
            // e.Argument.
            bwSelChanged.RunWorkerAsync(destinationIdx);
        }

        private void bwSelChanged_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int i = 0;
                object obj = e.Argument;
                // Reporting progress 0 with the index as user state starts the partition listing
                // on the UI thread. That listing then runs alongside the size calls below.
                bwSelChanged.ReportProgress(i, obj);

                // Same source lookup as in Do_Clone: drive count, then source disk index, then its
                // contained-volume count. The used-size and byte queries take that count as their
                // second argument.
                int destinationIdx = (int)e.Argument;
                int driveCnt = CPPBridge.GDriveCnt();
                int curSourceIdx = CPPBridge.GSrcDiskNo(driveCnt);
                int srcDiskNo = CPPBridge.GContainedVolumes(curSourceIdx);

                string srcSize = CPPBridge.GSrcSysSize(curSourceIdx);
                string destSize = CPPBridge.GDestSysSize(destinationIdx);

                string srcUsedSize = CPPBridge.GSrcSysUsedSize(curSourceIdx, srcDiskNo);
                string srcBytes = CPPBridge.GSrcSysBytes(curSourceIdx, srcDiskNo);
                // Sizes travel as strings in the struct and are parsed on the UI thread in the
                // completed handler.
                cloneSelChangeReturnStruc res = default(cloneSelChangeReturnStruc);
                res.driveCnt = driveCnt;
                res.sourceIdx = curSourceIdx;
                res.srcDiskNo = srcDiskNo;
                res.srcSize = srcSize;
                res.destSize = destSize;
                res.srcUsedSize = srcUsedSize;
                res.srcBytes = srcBytes;

                e.Result = res;
            }
            catch (Exception ex)
            {
                // On an exception, e.Result stays null, and the completed handler treats that as
                // no result.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void bwSelChanged_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only the newest selection's worker lists the partitions, once.
            if (sender == bwSelChanged && !bwGDriveParts.IsBusy)
                bwGDriveParts.RunWorkerAsync(e.UserState);
        }

        private void bwGDriveParts_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Same disk-number reduction as in Do_Clone. GetDiskPartition then builds the text
                // parsed in bwGDriveParts_RunWorkerCompleted.
                string destInfo = CPPBridge.GDriveInfos((int)e.Argument);
                string phyDrivenum = destInfo.Trim(new char[] { ',' })
                    .Replace(@"\Device\Harddisk", "")
                    .Replace("(entire disk)", "").Trim();
                string res = GetDiskPartition(phyDrivenum);
                e.Result = res;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void bwGDriveParts_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The result is a ';'-separated list. It is either "unused" followed by a size, or
                // entries of "size,label", as the two branches below read them.
                string result = (string)e.Result;
                string[] res = result.Split(';');

                // Setting Text to empty clears the earlier inlines, so each selection replaces the
                // list instead of adding to it.
                DestInfo.Text = string.Empty;
                // An unused disk shows "Unused" on one line and, if the second field parses, its
                // readable size on the next.
                if (res[0] == "unused")
                {
                    var tmp = new System.Windows.Documents.Run("Unused");
                    tmp.FontSize = 14;
                    DestInfo.Inlines.Add(tmp);
                    DestInfo.Inlines.Add(new LineBreak());
                    double size;
                    if (double.TryParse(res[1], out size))
                    {
                        DestInfo.Inlines.Add(new System.Windows.Documents.Run(Utilities.byteToReadableSize(size)) { FontSize = 14 });
                    }
                    return;
                }
                foreach (string tmp in res)
                {
                    string[] data = tmp.Split(',');
                    // Pieces with fewer than two comma-separated fields are skipped, such as an
                    // empty piece after a trailing ';'.
                    if (data.Length < 2)
                    {
                        continue;
                    }

                    // Each line is the label from data[1], then the readable size from data[0] if
                    // it parses, then a line break. "104857600,C:" shows "C: " followed by the
                    // readable form of 104857600 bytes.
                    DestInfo.Inlines.Add(new System.Windows.Documents.Run(data[1] + " ") { FontSize = 14 });
                    double size;
                    if (double.TryParse(data[0], out size))
                    {
                        DestInfo.Inlines.Add(new System.Windows.Documents.Run(Utilities.byteToReadableSize(size)) { FontSize = 14 });
                    }
                    DestInfo.Inlines.Add(new LineBreak());
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void bwSelChanged_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed size query leaves no result, and nothing is shown for the selection.
            if (e.Result == null)
            {
                tab_clone_fa.Visibility = Visibility.Collapsed;
                return;
            }
            cloneSelChangeReturnStruc res = (cloneSelChangeReturnStruc)e.Result;

            int driveCnt = res.driveCnt;
            int curSourceIdx = res.sourceIdx;
            int srcDiskNo = res.srcDiskNo;
            string srcSize = res.srcSize;
            string destSize = res.destSize;
            string srcUsedSize = res.srcUsedSize;
            string srcBytes = res.srcBytes;

            // All four strings must parse, and & evaluates every TryParse. If any one fails, no
            // dialog appears and DoCloneBtn keeps the state set at selection.
            bool success1 = double.TryParse(srcSize, out double srcSizeF);
            bool success2 = double.TryParse(destSize, out double destSizeF);
            bool success3 = double.TryParse(srcUsedSize, out double srcUsedSizeF);
            bool success4 = double.TryParse(srcBytes, out double extendSize);

            if (success1 & success2 & success3 & success4)
            {
                // When all four values parse, OSonly is first reset to unchecked and enabled. The
                // OS-only branch below may lock it again.
                OSonly.Dispatcher.Invoke(new System.Action(() =>
                {
                    OSonly.IsChecked = false;
                    OSonly.IsEnabled = true;
                }), DispatcherPriority.Background);

                // Choosing the case: a destination at least as large as the source gets the
                // enough-space notice. Otherwise the used size and the GSrcSysBytes value decide.
                // Example: source 500, destination 256, used 100 and bytes 200 force OS-only; used
                // 300 disables the clone.
                if (destSizeF - srcSizeF >= 0)
                {
                    MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                            SSDScopeApp.Resources.Resources.clone_enough_space_msg);
                    msg.Owner = this;

                    Grid gbt = (Grid)msg.btn1.Parent;
                    gbt.Children.Add(msg.cancelBtn);
                    msg.cancelBtn.Content = "OK";
                    msg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        msg.Close();
                    };

                    msg.btn1.Visibility = Visibility.Collapsed;
                    msg.btn2.Visibility = Visibility.Collapsed;
                    msg.ShowDialog();
                }

                /// 데이터의 양이 타겟 용량보다 작으면 OS Only 체크 (체크 해제를 못하게)
                else
                {
                    // If the used data is at least as large as the destination, DoCloneBtn is
                    // disabled and clone_must_be_larger_msg is shown.
                    if (srcUsedSizeF - destSizeF >= 0)
                    {
                        DoCloneBtn.Dispatcher.Invoke(() => DoCloneBtn.IsEnabled = false, DispatcherPriority.Background);

                        MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                SSDScopeApp.Resources.Resources.clone_must_be_larger_msg);
                        msg.Owner = this;

                        Grid gbt = (Grid)msg.btn1.Parent;
                        gbt.Children.Add(msg.cancelBtn);
                        msg.cancelBtn.Content = "OK";
                        msg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                        {
                            msg.Close();
                        };

                        msg.btn1.Visibility = Visibility.Collapsed;
                        msg.btn2.Visibility = Visibility.Collapsed;
                        msg.ShowDialog();
                    }
                    else
                    {
                        // If the destination can hold extendSize, OSonly is checked and locked, so
                        // the clone can only be OS-only. Otherwise the clone button is disabled,
                        // as in the used-size case.
                        if (destSizeF - extendSize >= 0)
                        {
                            OSonly.Dispatcher.Invoke(new System.Action(() =>
                            {
                                OSonly.IsChecked = true;
                                OSonly.IsEnabled = false;
                            }), DispatcherPriority.Background);
                            MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                    SSDScopeApp.Resources.Resources.clone_OSonly_msg);
                            msg.Owner = this;

                            Grid gbt = (Grid)msg.btn1.Parent;
                            gbt.Children.Add(msg.cancelBtn);
                            msg.cancelBtn.Content = "OK";
                            msg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                            {
                                msg.Close();
                            };

                            msg.btn1.Visibility = Visibility.Collapsed;
                            msg.btn2.Visibility = Visibility.Collapsed;
                            msg.ShowDialog();
                        }
                        else
                        {
                            DoCloneBtn.Dispatcher.Invoke(() => DoCloneBtn.IsEnabled = false, DispatcherPriority.Background);

                            MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                                                        SSDScopeApp.Resources.Resources.clone_must_be_larger_msg);
                            msg.Owner = this;

                            Grid gbt = (Grid)msg.btn1.Parent;
                            gbt.Children.Add(msg.cancelBtn);
                            msg.cancelBtn.Content = "OK";
                            msg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                            {
                                msg.Close();
                            };

                            msg.btn1.Visibility = Visibility.Collapsed;
                            msg.btn2.Visibility = Visibility.Collapsed;
                            msg.ShowDialog();
                        }
                    }
                }
            }
            // Reached in every case, parsed or not, and only after any dialog has closed, since
            // ShowDialog blocks.
            tab_clone_fa.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 클론 탭 초기화
        /// </summary>
        public void RefreshCloneTab()
        {
            // isLoading guards against re-entry. While it is true, further calls return at once
            // and no second bwTabLoad starts.
            if (isLoading) return;
            isLoading = true;

            bwTabLoad = new BackgroundWorker();
            bwTabLoad.DoWork += bwTabLoad_DoWork;
            bwTabLoad.RunWorkerCompleted += bwTabLoad_RunWorkerCompleted;

            // The clone grid stays collapsed, and tab_clone_fa shown, while the load runs.
            tab_clone_fa.Visibility = Visibility.Visible;
            tab_clone_grid.Visibility = Visibility.Collapsed;
            bwTabLoad.RunWorkerAsync();
        }

        private void bwTabLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            // Waits for GetSSDInfosWorker by polling once a second. ws reaches 6 after the sixth
            // sleep and the loop breaks, so the wait is at most about six seconds even if the
            // worker is still busy.
            int ws = 0;
            /// GetSSDInfo가 모두 끝나기를 기다린다
            while (GetSSDInfosWorker.IsBusy)
            {
                Thread.Sleep(1000);
                ws++;
                if (ws > 5)
                {
                    break;
                }
            }

            /// 처음 실행이거나 재시도 횟수가 5보다 작을 경우 수행
            if (e.Result == null || Convert.ToInt32(e.Result) < 5)
            {
                // e.Result doubles as the retry count. It is null on the first call, which
                // Convert.ToInt32 turns into 0, and afterwards holds the count passed by the
                // recursive call in the catch block.
                retryCnt = Convert.ToInt32(e.Result);
                try
                {
                    // Invoke waits for the UI thread, so the list, the clone button and DummyInfos
                    // are cleared before any drive is added below.
                    target_list.Dispatcher.Invoke(new System.Action(() =>
                    {
                        target_list.Items.Clear();
                        DoCloneBtn.IsEnabled = false;
                        DummyInfos.Clear();
                    }), DispatcherPriority.Background);

                    int driveCnt = CPPBridge.GDriveCnt();
                    int curSourceIdx = CPPBridge.GSrcDiskNo(driveCnt);

                    // Indexes run from 0 to driveCnt-1, the same indexes CPPBridge uses for source
                    // and destination.
                    for (int i = 0; i < driveCnt; i++)
                    {
                        // Get Drive Information
                        string temp = CPPBridge.GDriveInfos(i);
                        // Every drive's info goes into DummyInfos in index order, the source
                        // included, before the source is skipped.
                        DummyInfos.Add(temp);

                        /// (1) Source 디스크 번호는 target 리스트에 띄우지 않음
                        if (i == curSourceIdx) continue;
                        // Only whole-disk entries are candidates, and CheckSupportClone must also
                        // accept the physical drive name.
                        if (temp.Contains("entire disk"))
                        {
                            string phyDrivenum = temp.Trim(new char[] { ',' })
                                .Replace(@"\Device\Harddisk", "")
                                .Replace("(entire disk)", "").Trim();

                            string driveCaption = string.Empty;

                            if (CheckSupportClone("PHYSICALDRIVE" + phyDrivenum))
                            {
                                // If GetDriveCaption returns an empty caption, the drive's WMI
                                // SerialNumber is used instead.
                                string serialNumber = UtilityFunctions.GetDriveCaption(@"\\.\PHYSICALDRIVE" + phyDrivenum);

                                if (serialNumber.Length == 0)
                                {
                                    string ManagementQuery = "Win32_PhysicalMedia";
                                    // The backslashes are doubled twice, once for C# and once for
                                    // the WMI object path, so the key matched is \\.\PHYSICALDRIVE
                                    // followed by the number.
                                    ManagementObject MediaClassObject = new ManagementObject(ManagementQuery + ".Tag=\"\\\\\\\\.\\\\PHYSICALDRIVE" + phyDrivenum + "\"");
                                    driveCaption = MediaClassObject.GetPropertyValue("SerialNumber").ToString();
                                }
                                else
                                {
                                    driveCaption = serialNumber;
                                }

                                // Drives whose caption contains the filtered word, compared in
                                // lower case, are left out of the list.
                                if (driveCaption.ToLower().Contains("jetflash") == true)
                                {
                                    continue;
                                }

                                // Drive 정보를 리스트에 추가
                                target_list.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    // Tag keeps the drive info string without its trailing commas,
                                    // and Content holds the trimmed caption shown to the user.
                                    item.Tag = temp.Trim(new char[] { ',' });
                                    item.Content = driveCaption.Trim();
                                    target_list.Items.Add(item);
                                }), DispatcherPriority.Background);
                            }
                        }
                    }

                    string srcInfo = CPPBridge.GDriveInfos(curSourceIdx);
                    string phyDrivenumSrc = srcInfo.Trim(new char[] { ',' })
                        .Replace(@"\Device\Harddisk", "")
                        .Replace("(entire disk)", "").Trim();
                    // After the list is built, the source disk's partition string is fetched and
                    // stored, split on ';', as the worker's result. The retry count is then reset.
                    string res = GetDiskPartition(phyDrivenumSrc);

                    string[] r = res.Split(';');
                    e.Result = r;
                    retryCnt = 0;
                }
                catch (Exception ex)
                {
                    #region 로그 추가
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    #endregion 로그 추가

                    // After a failure, the worker sleeps three seconds and calls itself with the
                    // incremented count in e.Result, re-running the wait loop and the whole
                    // listing. Counts 0 to 4 each make an attempt, so at most five attempts run
                    // before count 5 reaches the else branch.
                    Thread.Sleep(3000);
                    retryCnt++;
                    e.Result = retryCnt;
                    bwTabLoad_DoWork(null, e);
                }
            }
            else
            {
                // Giving up leaves a null result and resets retryCnt to 0.
                e.Result = null;
                retryCnt = 0;
            }
        }
    }
}
