/*
 * Drives the partition backup tab: the user picks source partitions and a target physical drive
 * and confirms a wipe. A background worker then cleans the target disk, recreates each source
 * partition on it and mirrors that partition's files with RoboSharp, reporting progress to the
 * progress bar. Target candidates are reloaded by a second background worker whenever the source
 * disk changes, and UI updates made from worker threads go through the dispatcher. Clone results
 * come back as strings where an "error: " prefix marks failure, and the completion handler turns
 * them into a message and an analytics event. Cancellation is polled between partitions and during
 * each copy, and a shared isCancelled flag covers a copy stopped mid-run.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Expression.Shapes;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using RoboSharp;
using RoboSharp.Results;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Net.Cache;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using Path = System.IO.Path;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using SSDScopeApp.Resources;


namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Validates the chosen target drive against the selected source partitions. When the sizes
        /// fit, progress is reset and the clone button is enabled only if at least one partition is
        /// selected. When they do not fit, an OK-only dialog is shown, and its handler clears the
        /// selection.
        /// </summary>
        private void part_dropdown_check()
        {
            if (part_target_list.SelectedItem != null)
            {
                var selectedItem = part_target_list.SelectedItem as ComboBoxItem;
                // Relies on each item being a ComboBoxItem whose Tag carries the physical drive
                // string, as part_source_switch builds them.
                bool checkSize = UtilityFunctions.CheckSelectedPartitionSizes(selectedPartitions, selectedItem!.Tag.ToString());
                if (checkSize)
                {
                    part_target_list.Dispatcher.Invoke(() =>
                    {
                        part_Clone_Progress.Value = 0;
                        part_Progress_Text.Text = "0%";
                        part_Clone_Time.Text = "";
                    }, System.Windows.Threading.DispatcherPriority.Background);
                    // The size check alone does not enable cloning; an empty partition selection
                    // leaves the button as it was.
                    if (selectedPartitions.Count() > 0)
                    {
                        part_target_list.Dispatcher.Invoke(() =>
                        {
                            part_DoCloneBtn.IsEnabled = true;
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                else
                {
                    MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.backup_must_be_larger_msg);
                    msg.Owner = this;
                    // The dialog's buttons live in the same Grid as btn1: the OK button is added
                    // to that Grid and btn1/btn2 are collapsed below, leaving one button.
                    Grid par = (Grid)msg.btn1.Parent;
                    par.Children.Add(msg.cancelBtn);
                    msg.cancelBtn.Content = SSDScopeApp.Resources.Resources.ok;

                    msg.cancelBtn.Click += (ss, ee) =>
                    {
                        part_target_list.Dispatcher.Invoke(() =>
                        {
                            // Clearing the selection raises SelectionChanged, so
                            // part_dropdown_check runs again with no item and takes the branch
                            // that disables the clone button.
                            part_target_list.SelectedItem = null;
                            part_DoCloneBtn.IsEnabled = false;
                        }, System.Windows.Threading.DispatcherPriority.Background);

                        msg.Close();
                    };

                    msg.btn1.Visibility = Visibility.Collapsed;
                    msg.btn2.Visibility = Visibility.Collapsed;
                    // ShowDialog blocks until the OK handler closes the window.
                    msg.ShowDialog();
                }
            }
            else
            {
                part_target_list.Dispatcher.Invoke(() => part_DoCloneBtn.IsEnabled = false, System.Windows.Threading.DispatcherPriority.Background);
            }

        }

        private void part_target_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            part_dropdown_check();
        }

        /// <summary>
        /// Rebuilds the target drop-down for the disk at currentDiskIndex. It runs on
        /// partSourceSwitchWorker's thread, so every change to part_target_list is marshalled
        /// through its dispatcher. Candidates are the drives returned for that disk, kept only if
        /// CheckSupportClone accepts them and they differ from the drive reported as holding the
        /// OS.
        /// </summary>
        private void part_source_switch()
        {

            part_target_list.Dispatcher.Invoke(() =>
            {
                part_target_list.Items.Clear();
            }, System.Windows.Threading.DispatcherPriority.Background);
            List<string> physicalDrivesAvailable = UtilityFunctions.GetAvailablePhysicalDrives(diskPartitions[currentDiskIndex]);

            string osPhysicalDrive = UtilityFunctions.GetOSPhysicalDrive();

            var availableDestinations = physicalDrivesAvailable
                .Where(p => CheckSupportClone(p))
                .Where(p => p != osPhysicalDrive);

            foreach (var pd in availableDestinations)
            {
                string sn = string.Empty;
                // Serial number and size are read outside the dispatcher call, so the disk queries
                // do not run on the UI thread.
                sn = UtilityFunctions.GetSN(pd);

                double sizeInGB = UtilityFunctions.GetDiskSizeInGB(pd);
                part_target_list.Dispatcher.Invoke(() =>
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Tag = pd;
                    // Example: serial " ABC123 " with 476.941 GB is shown as "ABC123 (476.94 GB)",
                    // while the Tag keeps the raw drive string that the size check and the clone
                    // use.
                    item.Content = sn.Trim() + " (" + $"{sizeInGB:F2} GB" + ")";

                    part_target_list.Items.Add(item);
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void part_dropdown_opened(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Turns the partition panel's controls on or off together. It locks the view during a
        /// clone and while target drives are being reloaded.
        /// </summary>
        private void enableView(bool setting)
        {
            part.IsEnabled = setting;
            dest_part.IsEnabled = setting;
            UpButton.IsEnabled = setting;
            DownButton.IsEnabled = setting;
            part_refresh_btn.IsEnabled = setting;
            part_target_list.IsEnabled = setting;
            part_ExtendDisk.IsEnabled = setting;
        }

        /// <summary>
        /// Locks the rest of the app before asking for confirmation, because the target disk will
        /// be wiped. The OK and Cancel handlers only record the choice in start. Because ShowDialog
        /// blocks, start is read after the dialog closes. On confirmation the progress UI is reset
        /// and cloneWorker is started; on refusal the locks taken above are released.
        /// </summary>
        private void part_Do_Clone(object sender, System.Windows.RoutedEventArgs e)
        {
            bool start = false;

            globalValues.isOtherProcessing = true;
            tab_clone.IsEnabled = false;
            EnableTab(false);
            enableView(false);

            MessageWindow formatMsg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.backup_clean_msg);
            formatMsg.Owner = this;
            Grid par = (Grid)formatMsg.btn1.Parent;
            par.Children.Add(formatMsg.okBtn);
            par.Children.Add(formatMsg.cancelBtn);

            formatMsg.okBtn.Click += async (ss, ee) =>
            {
                start = true;
                formatMsg.Close();
            };
            formatMsg.cancelBtn.Click += (ss, ee) =>
            {
                start = false;
                formatMsg.Close();
            };

            formatMsg.btn1.Visibility = Visibility.Collapsed;
            formatMsg.btn2.Visibility = Visibility.Collapsed;
            formatMsg.ShowDialog();

            if (start) {
                if (!cloneWorker.IsBusy) {
                    part_target_list.Dispatcher.Invoke(() =>
                    {
                        part_target_list.IsEnabled = false;
                        part_ExtendDisk.IsEnabled = false;
                        part_process.IsActive = true;
                        part_Clone_Time.Visibility = Visibility.Visible;
                        part_Clone_Progress.Value = 0;
                        part_Progress_Text.Text = "0%";
                        part_Clone_Time.Text = "";
                    }, System.Windows.Threading.DispatcherPriority.Background);

                    part_StopCloneBtn.Dispatcher.Invoke(() =>
                    {
                        part_StopCloneBtn.Visibility = Visibility.Visible;
                        // Stop stays visible but disabled here. DoWork enables it only after a
                        // destination partition has been created, so it is usable only during the
                        // copy phase.
                        part_StopCloneBtn.IsEnabled = false;
                        part_DoCloneBtn.IsEnabled = false;
                    }, System.Windows.Threading.DispatcherPriority.Background);

                    // RunWorkerAsync returns at once; the remaining unlocking happens in
                    // CloneWorker_RunWorkerCompleted.
                    cloneWorker.RunWorkerAsync();
                }
            }
            else {
                globalValues.isOtherProcessing = false;
                tab_clone.IsEnabled = true;
                EnableTab(true);
                enableView(true);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reads the target drive and the extend option from the UI
        /// through the dispatcher, checks that diskpart is usable, resolves the disk index and
        /// cleans the whole target disk. Then, for each selected partition in order, it creates a
        /// partition of the same size under a free drive letter and mirrors the source into it.
        /// Each failure returns early with an e.Result string starting with "error: ".
        /// CloneWorker_RunWorkerCompleted strips that prefix and shows the rest. Reaching the end
        /// sets a plain success string.
        /// </summary>
        private void CloneWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string targetPhysicalDrive = "";
            bool extendCheck = false;
            this.Dispatcher.Invoke(() =>
            {
                var selectedItem = part_target_list.SelectedItem as ComboBoxItem;
                targetPhysicalDrive = selectedItem?.Tag?.ToString();
                extendCheck = part_ExtendDisk.IsChecked!.Value;
            });
            if (!UtilityFunctions.IsDiskpartAvailable())
            {
                e.Result = $"error: {SSDScopeApp.Resources.Resources.resource_not_available}";

                return;
            }
            if (string.IsNullOrEmpty(targetPhysicalDrive))
            {
                e.Result = $"error: {SSDScopeApp.Resources.Resources.no_target_drive_selected}";

                return;
            }

            // Step 1: Get the disk index from the selected physical drive
            int diskIndex = UtilityFunctions.GetDiskIndexFromPhysicalDrive(targetPhysicalDrive);
            // -1 is the value treated as a failed lookup, and the disk is not touched in that
            // case.
            if (diskIndex == -1)
            {
                e.Result = $"error: {SSDScopeApp.Resources.Resources.disk_index_retrieval_fail}";

                return;
            }

            // Cleaning happens once, before any partition is created, so the partitions below are
            // laid out on an empty disk in the order of selectedPartitions.
            if (!UtilityFunctions.CleanDisk(diskIndex))
            {
                e.Result = $"error: {SSDScopeApp.Resources.Resources.disk_cleaning_fail}";

                return;
            }

            // The busy ring shown during cleaning is turned off before the loop, which turns it on
            // again only while each partition is being created.
            this.Dispatcher.Invoke(() =>
            {
                part_process.IsActive = false;
            });
            int current_progress = 0;
            foreach (var source in selectedPartitions)
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The bar's current value becomes the base that this partition's share is
                    // added to; PrintProgress computes that share.
                    current_progress = (int)part_Clone_Progress.Value;
                    part_StopCloneBtn.IsEnabled = false;
                });

                // Check if a stop request has been made
                if (cloneWorker.CancellationPending)
                {
                    // Setting e.Cancel makes RunWorkerCompleted report Cancelled. This check runs
                    // only between partitions, while the copy itself polls in RunCopyCommand.
                    e.Cancel = true;
                    return;
                }

                if (!UtilityFunctions.IsRobocopyAvailable())
                {
                    e.Result = $"error: {SSDScopeApp.Resources.Resources.resource_not_available}";

                    return;
                }

                (bool driveLetterCheck, string availableDriveLetter) = UtilityFunctions.GetAvailableDriveLetter();
                // Each destination partition is mounted under its own letter, and the clone fails
                // if none is free.
                if (!driveLetterCheck)
                {
                    e.Result = $"error: {SSDScopeApp.Resources.Resources.no_available_drive_letters}";

                    return;
                }

                var sourceFilesystem = source.PartitionFileSystem;
                string sourcePath = source.MountPoint + "\\";
                // The size in MB is truncated to int for CreatePartition, so for example 499.7 MB
                // becomes 499.
                double partitionSizeInMB = UtilityFunctions.ConvertDataSizeToMB(source.PartitionSize);
                this.Dispatcher.Invoke(() =>
                {
                    part_Clone_Time.Text = "";
                    part_process.IsActive = true;
                });
                if (!UtilityFunctions.CreatePartition(diskIndex, (int)partitionSizeInMB, sourceFilesystem, availableDriveLetter))
                {
                    e.Result = $"error: {SSDScopeApp.Resources.Resources.failed_to_create_partition}";

                    return;
                }
                this.Dispatcher.Invoke(() =>
                {
                    part_process.IsActive = false;
                    part_StopCloneBtn.IsEnabled = true;
                });

                // Example: letter "F" gives the destination root "F:\". The source path is built
                // the same way, so a mount point "D:" becomes "D:\".
                string destinationPath = availableDriveLetter + ":\\";

                try
                {
                    // Run RoboCopy with the specified source and destination
                    if (source == selectedPartitions.Last() && extendCheck)
                    {
                        // Only the last selected partition is extended, and only if the option was
                        // checked when the clone started. Extending happens before the copy, so
                        // the mirror writes into the enlarged partition.
                        if (!UtilityFunctions.ExtendPartition(availableDriveLetter))
                        {
                            e.Result = $"error: {SSDScopeApp.Resources.Resources.failed_to_extend_partition}";

                            return;
                        }
                    }

                    // Exceptions escaping the copy become this partition's error result and stop
                    // the loop.
                    CopyPartitionUsingRoboSharp(sourcePath, destinationPath, cloneWorker, selectedPartitions, part_Clone_Time, current_progress);

                }
                catch (Exception ex)
                {
                    e.Result = $"error: {ex.Message}";
                    return;

                }
            }
            e.Result = $"Clone operation completed successfully.";
            return;
        }

        /// <summary>
        /// First pass of the copy: a list-only RoboCommand with the same options as the real copy
        /// counts what would be copied, without writing anything. Its completion handler passes the
        /// files-plus-directories total and the byte total to RunCopyCommand. RunCopyCommand
        /// performs the real mirror, so progress is measured against these listed totals.
        /// </summary>
        static void CopyPartitionUsingRoboSharp(string sourcePath, string destinationPath, BackgroundWorker worker, List<PartitionInfo> partitionInfos, System.Windows.Controls.TextBlock partCloneTime, int current_progress)
        {
            // Initialize a list-only RoboCommand to count the files and bytes to copy
            var command = new RoboCommand()
            {
                CopyOptions = new CopyOptions
                {
                    Source = sourcePath,
                    Destination = destinationPath,
                    Mirror = true,
                    MultiThreadedCopiesCount = 8
                },
                RetryOptions = new RetryOptions
                {
                    RetryCount = 1,
                    RetryWaitTime = 1
                },
                LoggingOptions = new LoggingOptions
                {
                    ListOnly = true
                }
            };
            // Directories are added to the file count because RunCopyCommand also counts new
            // directories as processed items.
            command.OnCommandCompleted += (sender, commandCompletedEvent) =>
            {
                RoboCopyResults results = commandCompletedEvent.Results;
                // Display Results
                long totalFiles = results.FilesStatistic.Total;
                long totalDirs = results.DirectoriesStatistic.Total;
                long totalBytes = results.BytesStatistic.Total;
                var errors = results.RoboCopyErrors;
                Console.WriteLine($"Total files&Dirs: {(totalFiles + totalDirs)}");
                Console.WriteLine($"Total bytes: {totalBytes}");
                Console.WriteLine($"RoboCopy errors: {errors}");
                RunCopyCommand(sourcePath, destinationPath, (totalFiles + totalDirs), totalBytes, worker, partitionInfos, partCloneTime, current_progress);
            };

            // Empty strings are passed for domain, user name and password, so robocopy runs under
            // the current account.
            command.Start("", "", "").Wait();
        }

        /// <summary>
        /// Mirrors sourcePath onto destinationPath with 8 copy threads and one retry after a
        /// one-second wait; mirror mode also removes destination entries missing from the source.
        /// Processed files drive the bar through PrintProgress, per-file progress updates the
        /// status text, and errors are collected. Completion logs the collected errors and removes
        /// the recycle-bin folder on the destination. The calling thread then polls every 500 ms
        /// for a cancellation request until the task completes.
        /// </summary>
        static void RunCopyCommand(string sourcePath, string destinationPath, long totalFiles, long totalBytes, BackgroundWorker worker, List<PartitionInfo> partitionInfos, System.Windows.Controls.TextBlock partCloneTime, int current_progress)
        {
            // Initialize RoboCommand
            var command = new RoboCommand()
            {
                CopyOptions = new CopyOptions
                {
                    Source = sourcePath,
                    Destination = destinationPath,
                    Mirror = true,
                    MultiThreadedCopiesCount = 8
                },
                RetryOptions = new RetryOptions
                {
                    RetryCount = 1,
                    RetryWaitTime = 1
                }
            };

            // To track progress
            int processedFiles = 0;
            // These counters are captured by the handlers below. The bar follows copiedBytes,
            // while processedFiles is only logged.
            long copiedBytes = 0;
            List<string> errorFiles = new List<string>();

            // File Processed Event
            command.OnFileProcessed += (sender, fileProcessedEvent) =>
            {
                // Only files and new directories are counted, matching the list pass's total of
                // files plus directories. Other entry types add nothing.
                if (fileProcessedEvent.ProcessedFile.FileClassType == FileClassType.File || fileProcessedEvent.ProcessedFile.FileClassType == FileClassType.NewDir)
                {
                    processedFiles++;
                    copiedBytes += fileProcessedEvent.ProcessedFile.Size;
                    PrintProgress(totalFiles, processedFiles, totalBytes, copiedBytes, worker, partitionInfos, current_progress);
                }
            };

            command.OnCopyProgressChanged += (sender, progressEvent) =>
            {
                var currentFile = progressEvent.CurrentFile;
                // Example: 5,242,880 bytes / 1,048,576 = 5.00 MB in the status text.
                double fileSizeInMB = currentFile.Size / 1048576.0;
                double percentComplete = progressEvent.CurrentFileProgress;

                // The status text is written through the TextBlock's dispatcher because this
                // handler may run off the UI thread.
                string shortFileName = UtilityFunctions.ShortenFilePath(currentFile.Name, 65, 0.3);
                partCloneTime.Dispatcher.Invoke(() =>
                {
                partCloneTime.Text = $"{shortFileName} / {fileSizeInMB:F2} MB ({percentComplete:F2}%) ";
                }, System.Windows.Threading.DispatcherPriority.Background);
            };

            command.OnError += (sender, errorEvent) =>
            {
                // Errors do not stop the copy. Each is kept as "path: description" and written to
                // the console and the copy-error log on completion.
                errorFiles.Add(errorEvent.ErrorPath + ": " + errorEvent.ErrorDescription);
            };

            command.OnCommandCompleted += (sender, commandCompletedEvent) =>
            {
                RoboCopyResults results = commandCompletedEvent.Results;
                var errors = results.RoboCopyErrors;
                Console.WriteLine($"RoboCopy errors: {errors}");
                Console.WriteLine("Copy completed successfully.");
                if (errorFiles.Count > 0)
                {
                    Console.WriteLine("Errored files:");
                    errorFiles.ForEach(file =>
                    {
                        Console.WriteLine(file);
                        Utilities.writeLog_CopyError(file);
                    });
                }
                // The destination cleanup runs whether or not any files errored.
                UtilityFunctions.DeleteRecycleBinFolder(destinationPath);
            };

            // Start the copy operation
            System.Threading.Tasks.Task copyTask = command.Start("", "", "");

            // The wait polls instead of blocking, so Stop can be issued while robocopy is still
            // running.
            try
            {
                // Wait for the task to complete or check for cancellation periodically
                while (!copyTask.IsCompleted)
                {
                    if (worker.CancellationPending)
                    {
                        Console.WriteLine("Cancellation requested. Stopping RoboCopy...");
                        command.Stop();
                        // isCancelled is static state shared with RunWorkerCompleted. If the
                        // stopped partition was the last one, DoWork ends with its success string,
                        // and only this flag makes the completion handler take the cancelled
                        // branch.
                        isCancelled = true;
                        break;
                    }
                    System.Threading.Tasks.Task.Delay(500).Wait(); // Wait a bit before checking again
                }

                // Waiting here passes any exception from the finished task to the handlers below.
                copyTask.Wait();
            }
            catch (OperationCanceledException ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("Copy operation was cancelled.");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("An error occurred: " + ex.Message);
                // The clone worker reports it as the partition's error.
                throw;
            }
        }

        /// <summary>
        /// Maps this partition's byte progress onto the overall bar, giving each partition an equal
        /// share of 100 whatever its size. The byte percentage is truncated to int, divided by the
        /// partition count with integer division and added to the base read at the start of the
        /// partition. Example: with 2 partitions, a base of 50 and 60.4% of bytes copied, (int)60.4
        /// = 60, 60 / 2 = 30, and 80 is reported. With 3 partitions the shares are 33 each, so the
        /// bar ends at 99 until the completion handler sets 100.
        /// </summary>
        static void PrintProgress(long totalFiles, int processedFiles, long totalBytes, long copiedBytes, BackgroundWorker worker, List<PartitionInfo> partitionInfos, int current_progress)
        {
            double filePercentComplete = ((double)processedFiles / totalFiles) * 100;
            double bytePercentComplete = ((double)copiedBytes / totalBytes) * 100;
            Console.WriteLine($"processedFiles: {processedFiles} totalFiles: {totalFiles}");
            Console.WriteLine($"Byte Progress: {bytePercentComplete:F2}%");

            worker.ReportProgress(current_progress + ((int)bytePercentComplete / partitionInfos.Count));
        }

        /// <summary>
        /// Only requests cancellation; the worker notices it between partitions or in
        /// RunCopyCommand's 500 ms poll. The button is disabled at once so the request is sent a
        /// single time.
        /// </summary>
        private void part_Stop_Clone(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cloneWorker.IsBusy)
            {
                part_StopCloneBtn.IsEnabled = false;
                cloneWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Raised for each ReportProgress call on the thread that started the worker, so the bar
        /// and text can be set directly.
        /// </summary>
        private void CloneWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            part_Clone_Progress.Value = e.ProgressPercentage;
            part_Progress_Text.Text = e.ProgressPercentage.ToString() + "%";
        }

        /// <summary>
        /// Restores the partition view and records the outcome for analytics. The Action entry is
        /// added first, then one Result entry: Cancel when the worker set e.Cancel or a copy was
        /// stopped mid-run, otherwise Fail or Success. The event is then sent and the locks taken
        /// in part_Do_Clone are released.
        /// </summary>
        private void CloneWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            globalValues.parameters.Add(EventParameter.Action, Action.PartitionClone);

            if (e.Cancelled || isCancelled)
            {
                // Handle cancellation
                part_target_list.IsEnabled = true;
                part_ExtendDisk.IsEnabled = true;
                part_StopCloneBtn.Visibility = Visibility.Collapsed;
                part_DoCloneBtn.Visibility = Visibility.Visible;
                part_DoCloneBtn.IsEnabled = true;
                part_process.IsActive = false;

                // The flag is reset here so the next clone starts with it unset.
                globalValues.parameters.Add(EventParameter.Result, Result.Cancel);
                isCancelled = false;
            }
            else
            {
                part_Clone_Progress.Value = 100;
                part_Progress_Text.Text = "100%";
                part_Clone_Time.Visibility = Visibility.Hidden;
                part_target_list.IsEnabled = true;
                part_ExtendDisk.IsEnabled = true;
                part_StopCloneBtn.Visibility = Visibility.Collapsed;
                part_DoCloneBtn.Visibility = Visibility.Visible;
                part_process.IsActive = false;

                string resultMessage = string.Empty;

                // Check for error message in the result from DoWork
                if (e.Error == null && e.Result is string result && result.StartsWith("error:"))
                {
                    // Strips the seven-character "error: " prefix, so "error: X" is shown as "X".
                    resultMessage = result.Substring("error: ".Length);
                    globalValues.parameters.Add(EventParameter.Result, Result.Fail);
                }
                else if (e.Error != null)
                {
                    // e.Error is set when DoWork throws outside its own try block, for example in
                    // a dispatcher call or a disk utility call.
                    resultMessage = e.Error.Message;
                    globalValues.parameters.Add(EventParameter.Result, Result.Fail);
                }
                else
                {
                    resultMessage = SSDScopeApp.Resources.Resources.backup_finish;
                    globalValues.parameters.Add(EventParameter.Result, Result.Success);
                }

                MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, resultMessage);
                msg.Owner = this;
                Grid par = (Grid)msg.btn1.Parent;
                par.Children.Add(msg.cancelBtn);
                msg.cancelBtn.Content = SSDScopeApp.Resources.Resources.ok;

                msg.cancelBtn.Click += (ss, ee) =>
                {
                    // Progress returns to zero only when the user dismisses the result, so 100%
                    // stays visible while the message is open.
                    part_Clone_Progress.Value = 0;
                    part_Progress_Text.Text = "0%";
                    part_Clone_Time.Text = "";
                    msg.Close();
                };

                msg.btn1.Visibility = Visibility.Collapsed;
                msg.btn2.Visibility = Visibility.Collapsed;
                msg.ShowDialog();
            }

            // Sends the Action and Result entries added above as one Function event.
            globalValues.GA4tracker.trackEventAsync(EventName.Function, ref globalValues.parameters);
            globalValues.isOtherProcessing = false;
            tab_clone.IsEnabled = true;
            EnableTab(true);

            enableView(true);
        }
        /// <summary>
        /// Adds the empty-destination placeholder to dest_part. It is a transparent 300×50 box
        /// whose dash array {2, 2} draws dashes and gaps each two stroke widths long, which is 2 px
        /// at thickness 1.
        /// </summary>
        private void AddDottedRectangle()
        {
            Rectangle dottedRectangle = new Rectangle
            {
                Width = 300,
                Height = 50,
                Margin = new Thickness(0, 3.5, 0, 0),
                Stroke = System.Windows.Media.Brushes.Black,
                StrokeThickness = 1,
                Fill = System.Windows.Media.Brushes.Transparent,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            dottedRectangle.StrokeDashArray = new DoubleCollection { 2, 2 };
            dest_part.Children.Add(dottedRectangle);
        }

        /// <summary>
        /// Moves to the previous source disk. The selection, destination preview and target list
        /// are reset first, because they belong to the old disk. At the first disk the index stays
        /// put, but UpdateButtonVisibility still reloads the targets.
        /// </summary>
        private void UpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This indicator is shown while targets reload and collapsed again in
            // PartSourceSwitchWorker_RunWorkerCompleted.
            tab_part_backup_fa.Visibility = Visibility.Visible;
            selectedPartitions = new List<PartitionInfo>();
            dest_part.Children.Clear();
            AddDottedRectangle();
            part_target_list.Items.Clear();

            if (currentDiskIndex > 0)
            {
                currentDiskIndex--;
                DisplayDiskPartitions(currentDiskIndex);
            }
            UpdateButtonVisibility();
        }
        /// <summary>
        /// Same steps as UpButton_Click for the next disk; the index stops at diskPartitions.Count
        /// - 1.
        /// </summary>
        private void DownButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            tab_part_backup_fa.Visibility = Visibility.Visible;
            selectedPartitions = new List<PartitionInfo>();
            dest_part.Children.Clear();
            AddDottedRectangle();
            part_target_list.Items.Clear();

            if (currentDiskIndex < diskPartitions.Count - 1)
            {
                currentDiskIndex++;
                DisplayDiskPartitions(currentDiskIndex);
            }
            UpdateButtonVisibility();
        }

        /// <summary>
        /// The target list reload runs here, off the UI thread, because it queries the physical
        /// drives.
        /// </summary>
        private void PartSourceSwitchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            part_source_switch();
        }

        /// <summary>
        /// A reload error is shown in a message box. In every case the busy indicator is hidden and
        /// the view is unlocked again.
        /// </summary>
        private void PartSourceSwitchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred: " + e.Error.Message);
            }

            tab_part_backup_fa.Visibility = Visibility.Collapsed;
            enableView(true);
        }

        /// <summary>
        /// Shows Up only when a previous disk exists and Down only when a next one does; with 3
        /// disks, index 0 shows only Down and index 2 shows only Up. It then locks the view and
        /// starts the target reload. If a reload is already running, none is started.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            // Update Up button visibility
            if (currentDiskIndex > 0)
            {
                UpButton.Visibility = Visibility.Visible;
            }
            else
            {
                UpButton.Visibility = Visibility.Collapsed;
            }

            // Update Down button visibility
            if (currentDiskIndex < diskPartitions.Count - 1)
            {
                DownButton.Visibility = Visibility.Visible;
            }
            else
            {
                DownButton.Visibility = Visibility.Collapsed;
            }

            if (!partSourceSwitchWorker.IsBusy)
            {
                enableView(false);
                partSourceSwitchWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Extension applies to the last selected partition, so only that partition's file system
        /// is checked. If it is not NTFS, a warning is shown and the box is unchecked. Unchecking
        /// raises Unchecked, not Checked, so this handler does not run again. With no partition
        /// selected, checking is allowed.
        /// </summary>
        private void NtfsCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            var partitionInfo = selectedPartitions.LastOrDefault();
            if (partitionInfo != null && !UtilityFunctions.IsNtfsFileSystem(partitionInfo.PartitionFileSystem))
            {
                MessageWindow msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.extend_warning);
                msg.Owner = this;
                Grid par = (Grid)msg.btn1.Parent;
                par.Children.Add(msg.cancelBtn);
                msg.cancelBtn.Content = SSDScopeApp.Resources.Resources.ok;

                msg.cancelBtn.Click += (ss, ee) =>
                {
                    msg.Close();
                };

                msg.btn1.Visibility = Visibility.Collapsed;
                msg.btn2.Visibility = Visibility.Collapsed;
                msg.ShowDialog();
                ((System.Windows.Controls.CheckBox)sender).IsChecked = false;
            }
        }

        /// <summary>
        /// Records a page-view event for the PC information page each time the grid loads.
        /// </summary>
        private void Grid_PCInfo_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            globalValues.parameters.Add(EventParameter.Page, Page.PCInformation);
            globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
        }

        /// <summary>
        /// Records a page-view event for the clone page each time the grid loads.
        /// </summary>
        private void Grid_Clone_Loaded(object sender, RoutedEventArgs e)
        {
            globalValues.parameters.Add(EventParameter.Page, Page.SystemClone);
            globalValues.GA4tracker.trackEventAsync(EventName.View, ref globalValues.parameters);
        }

        /// <summary>
        /// Toggles the gauge between Celsius and Fahrenheit for the selected drive and stores the
        /// choice under the TemperatureMode registry value. Drives whose controller is "SATACTL"
        /// are left unchanged, and an out-of-range selected index does nothing.
        /// </summary>
        private void temperaturePie_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (globalValues.driveSelectedIdx >= globalValues.TsDeviceList.Count)
                return;

            if (globalValues.TsDeviceList[globalValues.driveSelectedIdx].controller != "SATACTL")
            {
                // Change Mode
                UtilityFunctions utilityFunctions = new UtilityFunctions();
                // isCelsiusMode describes the current display, so true means switch to Fahrenheit.
                if (isCelsiusMode)
                {
                    // Change Fahrenheit
                    isCelsiusMode = false;
                    utilityFunctions.setRegistryValue("TemperatureMode", "Fahrenheit");

                    // Both the reading and the converted maximum are offset by 32 before dividing.
                    // If the converted maximum is 212, a 122 °F reading gives 90 / 180 × 360 =
                    // 180°. float.Parse throws if the stored text is not a number.
                    float temp = float.Parse(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F) - 32;
                    progress_temperature.EndAngle = (temp / (Utilities.CelsiusToFahrenheit(temperature_MaxVal) - 32) * 360);
                    temperature_text.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F + "°F";
                }
                else
                {
                    // Change Celsius
                    isCelsiusMode = true;
                    utilityFunctions.setRegistryValue("TemperatureMode", "Celsius");

                    float temp = float.Parse(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C);
                    // Example: 50 °C with a maximum of 100 gives 50 / 100 × 360 = 180°, half the
                    // arc.
                    progress_temperature.EndAngle = (temp / temperature_MaxVal * 360);
                    temperature_text.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C + "°C";
                }
            }
        }
    }
}
