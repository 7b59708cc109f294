/*
 * Drives the disk-clone and partition-backup tabs of the main window. Partition layouts are read
 * on background workers, through WMI queries and helper functions, and each partition is drawn as
 * a fixed-height block in a strip 300 units wide. On the partition tab, clicking a block adds it
 * to the shared selectedPartitions list. The list is checked against the capacity of the target
 * chosen in part_target_list, and the destination preview is redrawn. InitializeBackgroundWorker
 * must run before any worker starts, because it attaches every DoWork and completion handler.
 */
using FontAwesome.WPF;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using Newtonsoft.Json;
using SSDScopeApp.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using static SSDScopeApp.UtilityFunctions;

namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Runs on the UI thread after the clone-tab load worker finishes, and rebuilds the source
        /// strip in diskpart from the worker's string array. Each entry is read as "size,label". An
        /// entry with fewer than two comma-separated fields, or whose first field is not a number,
        /// draws nothing.
        /// </summary>
        private void bwTabLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The tab can be loaded again once this load is done.
            isLoading = false;
            try
            {
                // The cast gives null for any result that is not a string array, and the exception
                // that follows is handled by the catch below.
                string[] message = e.Result as string[];
                // Both info blocks and the strip are cleared, so a reload replaces the previous
                // drawing instead of adding to it.
                SrcInfo.Inlines.Clear();
                DestInfo.Inlines.Clear();

                diskpart.Children.Clear();

                // Every block gets the same width: 300 divided by the count of non-empty entries,
                // using integer division. Three entries give 100 each and seven give 42. Non-empty
                // entries that are skipped later still count here, so the drawn strip can be
                // narrower than 300.
                int max = (int)(300 / (message.Where(x => x.Length != 0)).Count());

                foreach (var mes in message)
                {
                    var msg = mes.Split(',');
                    if (msg.Length < 2)
                        continue;
                    Run textRun = new Run(msg[1] + " ");
                    textRun.FontSize = 12;

                    Run textRun2 = null;
                    if (Double.TryParse(msg[0], out double testVal))
                    {
                        // The first field is a byte count, shown as a readable size both under the
                        // label and in the block's tooltip.
                        string str = Utilities.byteToReadableSize(testVal);
                        textRun2 = new Run(str);
                        textRun2.FontSize = 10;

                        BrushConverter bc = new BrushConverter();
                        TextBlock tb = new TextBlock()
                        {
                            Background = (Brush)bc.ConvertFromString("#FDFEFE")
                        };
                        tb.Inlines.Add(textRun);
                        tb.Inlines.Add(new LineBreak());
                        tb.Inlines.Add(textRun2);

                        Run toolTipTextBlock = new Run(str);
                        toolTipTextBlock.FontSize = 14;
                        ToolTip toolTip = new ToolTip
                        {
                            Height = 30,
                            Content = toolTipTextBlock
                        };

                        // The outer dark border carries the tooltip. The inner border is 35 high
                        // and sits at the bottom, so 15 units of the dark background show above
                        // the white label.
                        Border border = new Border
                        {
                            BorderThickness = new System.Windows.Thickness(0.5),
                            Width = max,
                            Height = 50,
                            ToolTip = toolTip,
                            Background = (Brush)bc.ConvertFromString("#0000AA"),
                            Child = new Border()
                            {
                                BorderThickness = new System.Windows.Thickness(0.5),
                                Height = 35,
                                VerticalAlignment = VerticalAlignment.Bottom,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Child = new System.Windows.Controls.Label()
                                {
                                    Background = (Brush)bc.ConvertFromString("#FDFEFE"),
                                    Content = tb,
                                }
                            }
                        };

                        diskpart.Children.Add(border);
                    }
                }

                // The spinner is swapped for the grid on both the success path and the error path,
                // so the tab does not stay on the spinner.
                tab_clone_fa.Visibility = Visibility.Hidden;
                tab_clone_grid.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                tab_clone_fa.Visibility = Visibility.Hidden;
                tab_clone_grid.Visibility = Visibility.Visible;
                // The error is sent to crash reporting and nothing is shown to the user.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Describes the partitions of physical drive number phyID as text, built from three WMI
        /// queries. A drive with no partitions gives "unused;" followed by its size. Otherwise each
        /// matching partition adds "size," and then its drive letter with a backslash, or nothing,
        /// and finally ";". For example, a lettered partition C: of 536870912000 bytes and an
        /// unlettered one of 104857600 bytes give "536870912000,C:\;104857600,;". On any exception,
        /// whatever was built so far is returned, possibly an empty string.
        /// </summary>
        public string GetDiskPartition(string phyID)
        {
            string sDiskPartition = string.Empty;
            try
            {
                // Backslashes and single quotes are escaped so the id can sit inside a quoted WQL
                // string; a null id becomes empty.
                string safePhyID = (phyID ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                // After C# and WQL escaping, the query compares DeviceID with \\.\PHYSICALDRIVE
                // followed by the id.
                ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive WHERE DeviceID='\\\\\\\\.\\\\PHYSICALDRIVE" + safePhyID + "'");
                ManagementObjectSearcher diskPartitionSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskPartition");
                ManagementObjectSearcher logicalDiskToPartitionSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_LogicalDiskToPartition");

                foreach (ManagementObject diskDrive in diskDriveSearcher.Get())
                {
                    // Partitions is compared as text, so a drive reporting 0 ends the loop with
                    // the "unused" result.
                    if (diskDrive["Partitions"].ToString() == "0")
                    {
                        sDiskPartition = "unused;" + diskDrive["Size"]?.ToString();
                        break;
                    }

                    // Partitions are sorted by DeviceID so they always appear in the same order.
                    // Only entries whose DiskIndex text equals phyID are used.
                    List<ManagementObject> diskPartitions = diskPartitionSearcher.Get().OfType<ManagementObject>().OrderBy(x => x["DeviceID"]).ToList();
                    foreach (ManagementObject diskPartition in diskPartitions)
                    {
                        if (diskPartition["DiskIndex"].ToString() == phyID)
                        {
                            sDiskPartition += diskPartition["Size"]?.ToString() + ",";

                            bool flag = true;
                            // This WMI class links a partition (Antecedent) to a lettered volume
                            // (Dependent). The first link whose Antecedent mentions this
                            // partition's DeviceID is used.
                            foreach (ManagementObject logicalDiskToPartition in logicalDiskToPartitionSearcher.Get())
                            {
                                if (logicalDiskToPartition["Antecedent"].ToString().Contains(diskPartition["DeviceID"].ToString()))
                                {
                                    int num = logicalDiskToPartition["Dependent"].ToString().IndexOf("DeviceID=");
                                    // Dependent ends with DeviceID="C:". Skipping the nine
                                    // characters of DeviceID= plus the opening quote leaves the
                                    // two-character letter, such as C:.
                                    sDiskPartition += logicalDiskToPartition["Dependent"].ToString().Substring(num + 10, 2) + "\\;";
                                    flag = false;
                                    break;
                                }
                            }

                            // A partition without a letter still gets its ";" separator, so every
                            // partition takes exactly one slot.
                            if (flag) sDiskPartition += ";";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return sDiskPartition;
        }

        private void tab_clone_Loaded(object sender, RoutedEventArgs e)
        {
            // The tab is refreshed each time it is loaded.
            RefreshCloneTab();
        }

        /// <summary>
        /// Returns false when a known device whose phyDrive contains the given drive has a model
        /// name containing ESD, PORTABLE, CFE or CFX. The check ignores case because of ToUpper.
        /// Returns true when no listed device matches.
        /// </summary>
        private bool CheckSupportClone(string physicalDrive)
        {
            foreach (TSDevice tsDevice in globalValues.TsDeviceList)
            {
                if (tsDevice.phyDrive.Contains(physicalDrive))
                {
                    if (tsDevice.modelName.ToUpper().Contains("ESD") || tsDevice.modelName.ToUpper().Contains("PORTABLE") || tsDevice.modelName.ToUpper().Contains("CFE"))
                        return false;
                    if (tsDevice.modelName.ToUpper().Contains("CFX"))
                        return false;
                }
            }
            return true;
        }

        private void Stop_Clone(object sender, RoutedEventArgs e)
        {
            // CancelAsync throws unless WorkerSupportsCancellation is set, hence the guard. It
            // only requests cancellation; the running work must check CancellationPending itself.
            if (bw.WorkerSupportsCancellation == true)
            {
                bw.CancelAsync();
            }
        }


        private void titleLink_setting_Click(object sender, RoutedEventArgs e)
        {

            // Opens settings through the menu handler with null arguments, then records a
            // page-view event by adding the page to the shared parameters and passing them by
            // reference.
            menuItem_setting_Click(null, null);
            globalValues.parameters.Add(EventParameter.Page, Page.Setting);
            globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
        }

        private void titleLink_about_Click(object sender, RoutedEventArgs e)
        {

            // Opens About the same way and records its page view with the same shared parameters.
            menuItem_about_Click(null, null);
            globalValues.parameters.Add(EventParameter.Page, Page.About);
            globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
        }

        private void titleLink_help_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The manual opens with the default shell handler. If the launch throws, no view
                // event is recorded and the error goes to crash reporting.
                Process.Start("https://docs.vendor.example/manual/ssdscope");
                globalValues.parameters.Add(EventParameter.Page, Page.Help);
                globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        private void Grid_Status_Loaded(object sender, RoutedEventArgs e)
        {
            // Records a page view each time the status grid loads.
            globalValues.parameters.Add(EventParameter.Page, Page.StatusView);
            globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
        }

        /// <summary>
        /// Subscribes each background worker to its handlers and sets its options. The first three
        /// workers are created here; the others must already exist. A second call would attach the
        /// handlers of those existing workers again, so this belongs in one-time setup.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            diskPartitionsWorker = new BackgroundWorker();
            diskPartitionsWorker.DoWork += DiskPartitionsWorker_DoWork;
            diskPartitionsWorker.RunWorkerCompleted += DiskPartitionsWorker_RunWorkerCompleted;

            cloneWorker = new BackgroundWorker();
            // ReportProgress throws unless WorkerReportsProgress is true, so each worker with a
            // ProgressChanged handler sets it.
            cloneWorker.WorkerReportsProgress = true;
            cloneWorker.WorkerSupportsCancellation = true;
            cloneWorker.DoWork += CloneWorker_DoWork;
            cloneWorker.ProgressChanged += CloneWorker_ProgressChanged;
            cloneWorker.RunWorkerCompleted += CloneWorker_RunWorkerCompleted;

            partSourceSwitchWorker = new BackgroundWorker();
            partSourceSwitchWorker.DoWork += PartSourceSwitchWorker_DoWork;
            partSourceSwitchWorker.RunWorkerCompleted += PartSourceSwitchWorker_RunWorkerCompleted;

            SpeedTestBW.DoWork += new DoWorkEventHandler(SpeedTestBW_DoWork);
            SpeedTestBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SpeedTestBW_RunWorkerCompleted);

            ScanDiskBW.DoWork += new DoWorkEventHandler(ScanDiskBW_DoWork);
            ScanDiskBW.ProgressChanged += new ProgressChangedEventHandler(ScanDiskBW_ProgressChanged);
            ScanDiskBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ScanDiskBW_RunWorkerCompleted);
            ScanDiskBW.WorkerReportsProgress = true;

            downloadFile.DoWork += new DoWorkEventHandler(downloadFile_DoWork);
            downloadFile.ProgressChanged += new ProgressChangedEventHandler(downloadFile_ProgressChanged);
            downloadFile.WorkerReportsProgress = true;
            downloadFile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloadFile_RunWorkerCompleted);

            OPBW.DoWork += new DoWorkEventHandler(OPBW_DoWork);
            OPBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OPBW_RunWorkerCompleted);

            GetSSDInfosWorker.DoWork += new DoWorkEventHandler(GetSSDInfosWorker_Dowork);
            GetSSDInfosWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetSSDInfosWorker_RunWorkerCompleted);

            FWCheckWorker.DoWork += new DoWorkEventHandler(FWCheckWorker_Dowork);
            FWCheckWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FWCheckWorker_RunWorkerCompleted);

            AppUpdateCheckWorker.DoWork += new DoWorkEventHandler(UpdateToolVersionCheck_DoWork);
            AppUpdateCheckWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdateToolVersionCheck_RunWorkerCompleted);

            UploadNotSupportModelWorker.DoWork += new DoWorkEventHandler(UploadNotSupportModel_DoWork);

            UploadDBWorker.DoWork += new DoWorkEventHandler(UploadDB_DoWork);

            // The device-info load starts only after every handler is attached, so its completion
            // handler is already in place.
            GetSSDInfosWorker.RunWorkerAsync();
        }
        private void StartDiskPartitionsWorker()
        {
            // RunWorkerAsync throws while a run is in progress, so repeated requests are ignored
            // until the current run ends.
            if (!diskPartitionsWorker.IsBusy)
            {
                diskPartitionsWorker.RunWorkerAsync();
            }
        }


        #region Clone page function

        private void DiskPartitionsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so it only gathers data and hands it to the completion
            // handler.
            e.Result = UtilityFunctions.GetDiskPartitions();
        }

        private void DiskPartitionsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The spinner is hidden first, so the grid appears whether the worker failed or
            // succeeded.
            tab_part_backup_fa.Visibility = Visibility.Hidden;
            tab_part_backup_grid.Visibility = Visibility.Visible;

            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred: " + e.Error.Message);
            }
            else
            {
                // Each disk list holds disk data in its first two entries and partitions from
                // index 2 on, so disks without partitions are dropped. A null result leaves the
                // previous diskPartitions unchanged.
                var partitions = e.Result as List<List<string>>;
                if (partitions != null)
                    diskPartitions = partitions.Where(disk => disk.Count > 2).ToList();
                // Only the first disk is drawn after a load.
                if (diskPartitions.Count > 0)
                {
                    UpdateButtonVisibility();
                    DisplayDiskPartitions(0);
                }
            }
        }

        /// <summary>
        /// Draws one disk's partitions into part. A missing list or an index out of range does
        /// nothing and leaves the current drawing.
        /// </summary>
        private void DisplayDiskPartitions(int diskIndex)
        {
            if (diskPartitions == null || diskIndex < 0 || diskIndex >= diskPartitions.Count)
                return;

            part.Children.Clear();

            var disk = diskPartitions[diskIndex];
            // The header is the trimmed serial number plus the size in GB with two decimals, such
            // as "ABC123 (476.94 GB)".
            disk_num.Text = UtilityFunctions.GetSN(disk[1]).Trim() + " (" + $"{UtilityFunctions.GetDiskSizeInGB(disk[1]):F2} GB" + ")";
            var partitions = disk.Skip(2).ToList();
            // The strip of 300 is shared evenly: four partitions give 75 each, and Math.Max keeps
            // an empty disk from dividing by zero.
            int width = 300 / Math.Max(partitions.Count, 1);

            List<PartitionInfo> partitionInfos = new List<PartitionInfo>();
            foreach (var partition in partitions)
            {
                // Example input: "Disk 0, Partition 1 (E: 100 GB NTFS)" splits at the parentheses,
                // and the words inside give mount point E:, size "100 GB" and file system NTFS.
                // Without a parenthesized part, the mount point stays the localized unknown text
                // and the other fields stay empty.
                var parts = partition.Split(new[] { "(", ")" }, StringSplitOptions.RemoveEmptyEntries);
                string mountPoint = SSDScopeApp.Resources.Resources.unknown;
                string partitionSize = string.Empty;
                string partitionFileSystem = string.Empty;
                if (parts.Length >= 2)
                {
                    var secondPart = parts[1].Trim();

                    var subParts = secondPart.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    mountPoint = subParts.Length > 0 ? subParts[0] : string.Empty;
                    if(UtilityFunctions.IsOsPartition(mountPoint))
                        mountPoint = mountPoint + " (" + SSDScopeApp.Resources.Resources.os_partition + ")";
                    partitionSize = subParts.Length > 1 ? subParts[1] + " " + (subParts.Length > 2 ? subParts[2] : string.Empty) : string.Empty;
                    partitionFileSystem = subParts.Length > 3 ? subParts[3] : string.Empty;

                }
                DisplayPartitionInfo(mountPoint, partitionSize, partitionFileSystem, width);
                partitionInfos.Add(new PartitionInfo { MountPoint = mountPoint });
            }
        }

        /// <summary>
        /// Adds a nearly opaque banner with the partitions-not-recognized text on top of the
        /// partition grid. The banner is kept in overlayBorder so RemoveOverlayEffect can take it
        /// off. A second call replaces the field, so only the newest banner can then be removed.
        /// </summary>
        private void ApplyOverlayEffect()
        {
            overlayBorder = new Border
            {

                Name = "overlayBorder",
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(238, 238, 243, 255)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new System.Windows.Thickness(-360, 165, 0, 0),
                CornerRadius = new System.Windows.CornerRadius(5)
            };

            TextBlock textBlock = new TextBlock
            {
                Text = SSDScopeApp.Resources.Resources.partitions_not_recognized,
                FontSize = 10,
                Margin = new System.Windows.Thickness(10, 0, 10, 0),
                TextAlignment = TextAlignment.Center,
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top
            };

            overlayBorder.Child = textBlock;

            tab_part_backup_grid.Children.Add(overlayBorder);
        }

        private void RemoveOverlayEffect()
        {
            if (tab_part_backup_grid.Children.Contains(overlayBorder))
            {
                tab_part_backup_grid.Children.Remove(overlayBorder);
            }
        }

        /// <summary>
        /// Redraws the destination preview from the given list. With nothing selected, it shows a
        /// placeholder rectangle and disables the clone button through the dispatcher at Background
        /// priority.
        /// </summary>
        private void ApplySelectedPartitionsToDestPart(List<PartitionInfo> partitionInfos)
        {
            dest_part.Children.Clear();
            if (partitionInfos.Any(p => p.IsSelected == true) == false)
            {
                AddDottedRectangle();

                part_target_list.Dispatcher.Invoke(() =>
                {
                    part_DoCloneBtn.IsEnabled = false;
                }, DispatcherPriority.Background);
            }
            // The width is shared over every entry in the list, but only selected entries are
            // drawn.
            var width = 300 / Math.Max(partitionInfos.Count, 1);
            foreach (var partitionInfo in partitionInfos.Where(p => p.IsSelected == true))
            {
                Run textRun = new Run(partitionInfo.MountPoint + " ");
                textRun.FontSize = 12;
                Run textRun2 = new Run(partitionInfo.PartitionSize + " " + partitionInfo.PartitionFileSystem);
                textRun2.FontSize = 10;

                BrushConverter bc = new BrushConverter();
                TextBlock tb = new TextBlock()
                {
                    Background = (Brush)bc.ConvertFromString("#FDFEFE")
                };
                tb.Inlines.Add(textRun);
                tb.Inlines.Add(new LineBreak());
                tb.Inlines.Add(textRun2);

                Border border = new Border()
                {
                    BorderThickness = new System.Windows.Thickness(0.5),
                    Width = width,
                    Height = 50,
                    Background = (Brush)bc.ConvertFromString("#0078D7"),
                    Margin = new System.Windows.Thickness(0d, 5d, 0d, 5d),
                    Child = new Border()
                    {
                        BorderThickness = new System.Windows.Thickness(0.5),
                        Height = 35,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        Child = new System.Windows.Controls.Label()
                        {
                            Background = (Brush)bc.ConvertFromString("#FDFEFE"),
                            Content = tb,
                        }
                    }
                };
                dest_part.Children.Add(border);
            }
        }

        /// <summary>
        /// Adds one partition block to part. Blocks with an empty mount point, the unknown text or
        /// the OS suffix get grey text and no mouse handlers, so they cannot be selected. The other
        /// blocks' handlers capture the mount point, size and file system, and find the partition
        /// in selectedPartitions by all three together.
        /// </summary>
        private void DisplayPartitionInfo(string mountPoint, string partitionSize, string partitionFileSystem, int width)
        {
            Run textRun = new Run(mountPoint + " ");
            textRun.FontSize = 12;
            Run textRun2 = new Run(partitionSize + " " + partitionFileSystem);
            textRun2.FontSize = 10;

            BrushConverter bc = new BrushConverter();
            TextBlock tb = new TextBlock()
            {
                Background = (Brush)bc.ConvertFromString("#FDFEFE")
            };

            if (String.IsNullOrEmpty(mountPoint) || mountPoint == SSDScopeApp.Resources.Resources.unknown || mountPoint.Contains(SSDScopeApp.Resources.Resources.os_partition))
                tb = new TextBlock()
                {
                    Foreground = (Brush)bc.ConvertFromString("#A9A9A9"),
                    Background = (Brush)bc.ConvertFromString("#FDFEFE")
                };

            tb.Inlines.Add(textRun);
            tb.Inlines.Add(new LineBreak());
            tb.Inlines.Add(textRun2);

            Border border = new Border()
            {
                BorderThickness = new System.Windows.Thickness(0.5),
                Width = width,
                Height = 50,
                Background = (Brush)bc.ConvertFromString("#0000AA"),
                Margin = new System.Windows.Thickness(0d, 5d, 0d, 5d),
                Child = new Border()
                {
                    BorderThickness = new System.Windows.Thickness(0.5),
                    Height = 35,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Child = new System.Windows.Controls.Label()
                    {
                        Background = (Brush)bc.ConvertFromString("#FDFEFE"),
                        Content = tb,
                    }
                }
            };

            if (!string.IsNullOrEmpty(mountPoint) && mountPoint != SSDScopeApp.Resources.Resources.unknown && !mountPoint.Contains(SSDScopeApp.Resources.Resources.os_partition))
            {
                // Hover colouring is skipped for selected blocks, so they keep their selected
                // colour.
                border.MouseEnter += (sender, e) =>
                {
                    PartitionInfo clickedPartition = selectedPartitions.FirstOrDefault(p => p.MountPoint == mountPoint && p.PartitionSize == partitionSize && p.PartitionFileSystem == partitionFileSystem);

                    if (clickedPartition == null || !clickedPartition.IsSelected)
                    {
                        UpdateBorderHoverAppearance(border, true);
                    }
                };

                border.MouseLeave += (sender, e) =>
                {
                    PartitionInfo clickedPartition = selectedPartitions.FirstOrDefault(p => p.MountPoint == mountPoint && p.PartitionSize == partitionSize && p.PartitionFileSystem == partitionFileSystem);

                    if (clickedPartition == null || !clickedPartition.IsSelected)
                    {
                        UpdateBorderHoverAppearance(border, false);
                    }
                };

                border.MouseLeftButtonDown += (sender, e) =>
                {
                    PartitionInfo clickedPartition = selectedPartitions.FirstOrDefault(p => p.MountPoint == mountPoint && p.PartitionSize == partitionSize && p.PartitionFileSystem == partitionFileSystem);

                    // Entries are removed from the list when deselected, so a listed entry is
                    // normally selected and a click deselects it. Turning it back on runs the same
                    // capacity check as a new entry.
                    if (clickedPartition != null)
                    {
                        clickedPartition.IsSelected = !clickedPartition.IsSelected;
                        UpdateBorderAppearance(border, clickedPartition.IsSelected);
                        if (clickedPartition.IsSelected)
                        {
                            if (CanAddPartition(selectedPartitions, clickedPartition))
                            {
                                selectedPartitions.Add(clickedPartition);
                            }
                            else
                            {
                                // When the capacity check fails, flagCheck is set, the notice is
                                // shown, and the handler returns before the destination preview is
                                // redrawn.
                                flagCheck = true;
                                size_check_msg();
                                return;
                            }
                            CheckExtend();
                        }
                        else
                        {
                            selectedPartitions.Remove(clickedPartition);
                            CheckExtend();
                        }
                        ApplySelectedPartitionsToDestPart(selectedPartitions);
                    }
                    else
                    {
                        // A partition not yet listed is created already selected, with its
                        // physical drive looked up from its drive letter. It is added only if the
                        // capacity check passes.
                        clickedPartition = new PartitionInfo { MountPoint = mountPoint, PartitionSize = partitionSize, PartitionFileSystem = partitionFileSystem, PhysicalDrive = UtilityFunctions.GetPhysicalDriveFromPartitionLetter(mountPoint), IsSelected = true };
                        if (CanAddPartition(selectedPartitions, clickedPartition))
                        {
                            selectedPartitions.Add(clickedPartition);
                        }
                        else
                        {
                            flagCheck = true;
                            size_check_msg();
                            return;
                        }

                        CheckExtend();

                        UpdateBorderAppearance(border, true);
                        ApplySelectedPartitionsToDestPart(selectedPartitions);
                    }
                };
            }

            part.Children.Add(border);

            // This runs when the block is built, not on a click.
            flagCheck = false;
        }

        /// <summary>
        /// Returns true when no target is chosen. Otherwise it copies the selection, adds the
        /// candidate, and asks CheckSelectedPartitionSizes whether the whole set fits the target
        /// named in the item's Tag. Working on a copy leaves the real selection unchanged when the
        /// answer is no.
        /// </summary>
        private bool CanAddPartition(List<PartitionInfo> selectedPartitions, PartitionInfo newPartition)
        {
            if (part_target_list.SelectedItem != null)
            {
                ComboBoxItem selectedItem = part_target_list.SelectedItem as ComboBoxItem;

                var newSelectedPartitions = new List<PartitionInfo>(selectedPartitions) { newPartition };

                return UtilityFunctions.CheckSelectedPartitionSizes(newSelectedPartitions, selectedItem.Tag.ToString());
            }
            else
                return true;
        }

        /// <summary>
        /// Runs after each change to the selection: it sets flagCheck and runs part_dropdown_check.
        /// If extend is checked and the last selected partition is not NTFS, it shows a notice and
        /// unchecks extend. ShowDialog blocks, so the box is unchecked only after the user closes
        /// the notice.
        /// </summary>
        private void CheckExtend()
        {
            flagCheck = true;

            part_dropdown_check();

            if (part_ExtendDisk.IsChecked == true)
            {
                PartitionInfo lastPartition = selectedPartitions.LastOrDefault();
                if (lastPartition != null && !UtilityFunctions.IsNtfsFileSystem(lastPartition.PartitionFileSystem))
                {

                    MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.extend_warning);
                    msg.Owner = this;
                    // cancelBtn is moved into btn1's grid and relabelled OK, and btn1 and btn2 are
                    // hidden, leaving a single OK button.
                    Grid buttonsGrid = msg.btn1.Parent as Grid;
                    buttonsGrid.Children.Add(msg.cancelBtn);
                    msg.cancelBtn.Content = SSDScopeApp.Resources.Resources.ok;
                    msg.cancelBtn.Click += (ss, ee) =>
                    {
                        msg.Close();
                    };
                    msg.btn1.Visibility = Visibility.Hidden;
                    msg.btn2.Visibility = Visibility.Hidden;
                    msg.ShowDialog();

                    part_ExtendDisk.Dispatcher.Invoke(() =>
                    {
                        part_ExtendDisk.IsChecked = false;
                    }, DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// When not hovered, the block returns to the same dark blue used for unselected blocks in
        /// DisplayPartitionInfo and UpdateBorderAppearance.
        /// </summary>
        private void UpdateBorderHoverAppearance(Border border, bool isHovering)
        {
            BrushConverter bc = new BrushConverter();
            if (isHovering)
            {
                border.Background = (Brush)bc.ConvertFromString("#A9A9A9");
            }
            else
            {
                border.Background = (Brush)bc.ConvertFromString("#0000AA");
            }
        }

        /// <summary>
        /// Selected source blocks use the same blue as the destination preview blocks.
        /// </summary>
        private void UpdateBorderAppearance(Border border, bool isSelected)
        {
            BrushConverter bc = new BrushConverter();
            if (isSelected)
            {
                border.Background = (Brush)bc.ConvertFromString("#0078D7");
            }
            else
            {
                border.Background = (Brush)bc.ConvertFromString("#0000AA");
            }
        }

        private void tab_part_backup_Loaded(object sender, RoutedEventArgs e)
        {
            // The spinner stays up until DiskPartitionsWorker_RunWorkerCompleted swaps it back.
            // Loads that happen while the worker is running are ignored by
            // StartDiskPartitionsWorker.
            tab_part_backup_grid.Visibility = Visibility.Hidden;
            tab_part_backup_fa.Visibility = Visibility.Visible;
            StartDiskPartitionsWorker();
        }


        private void Grid_Part_Backup_Loaded(object sender, RoutedEventArgs e)
        {
            globalValues.parameters.Add(EventParameter.Page, Page.PartitionClone);
            globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
        }
        #endregion


        /// <summary>
        /// Modal notice shown when a selection would not fit the target. Its OK button disables the
        /// clone button before closing, so the clone button stays off after a rejected selection.
        /// </summary>
        private void size_check_msg()
        {
            MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.backup_must_be_larger_msg);
            msg.Owner = this;
            Grid buttonsGrid = msg.btn1.Parent as Grid;
            buttonsGrid.Children.Add(msg.cancelBtn);
            msg.cancelBtn.Content = SSDScopeApp.Resources.Resources.ok;
            msg.cancelBtn.Click += (ss, ee) =>
            {
                part_target_list.Dispatcher.Invoke(() =>
                {
                    part_DoCloneBtn.IsEnabled = false;
                }, DispatcherPriority.Background);
                msg.Close();
            };
            msg.btn1.Visibility = Visibility.Hidden;
            msg.btn2.Visibility = Visibility.Hidden;
            msg.ShowDialog();
        }
    }

}
