/*
 * Runs the disk-clone tab of the main window. It lists the destination disks and the source disk's
 * partitions in a background worker, compares a newly selected destination's size with the
 * source's, and starts the external clone executable after a chain of checks and confirmations. A
 * selection change starts one worker that gathers sizes through CPPBridge, and that worker's first
 * progress report starts a second one that lists the destination's partitions. Do_Clone marks the
 * window busy and disables the tabs on entry, and undoes both on each refusal path; only the
 * launch path leaves them set and hands over to the bw worker, which Stop_Clone can cancel. Small
 * handlers forward title-link clicks and record view events.
 */
using FontAwesome.WPF;
using System;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Checks run in a fixed order: a destination is chosen, the destination is connected, the
        /// executable exists, GCanDoVSS passes, the format warning is confirmed, and the erase is
        /// confirmed. The first check that fails shows its dialog and ends the method. Example:
        /// with no destination chosen, GetDestinationIdx returns -1 and only the first dialog
        /// appears.
        /// </summary>
        private void Do_Clone(object sender, RoutedEventArgs e)
        {
            MessageWindow conn, file, vss, msg, eraseMsg;
            Boolean start;
            // The busy flag and the disabled tabs are set before any check, and every early exit
            // below resets both after its dialog closes.
            globalValues.isOtherProcessing = true;
            EnableTab(false);
            int dIdx = GetDestinationIdx();
            // The dialog is built before the index test but is shown only when dIdx is -1. Each
            // failure dialog in this file is built the same way.
            MessageWindow dest = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.dest_not_exist);
            dest.Owner = this;
            if (dIdx == -1)
            {
                // Single-OK dialog: GetMsgWindow's cancelBtn is placed in btn1's parent grid,
                // relabelled "OK" and wired to close the window, while btn1 and btn2 are hidden.
                Grid g = dest.btn1.Parent as Grid;
                g.Children.Add(dest.cancelBtn);
                dest.cancelBtn.Content = "OK";
                dest.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                {
                    dest.Close();
                };
                dest.btn1.Visibility = Visibility.Hidden;
                dest.btn2.Visibility = Visibility.Hidden;
                // ShowDialog blocks until the window closes, so the reset below runs only after
                // the user dismisses the message.
                dest.ShowDialog();
                globalValues.isOtherProcessing = false;
                EnableTab(true);
            }
            else
            {
                // The destination index from the combo box goes to the bridge. A false result
                // stops the clone with the offline message.
                Boolean ret = CPPBridge.GConnected(dIdx);
                conn = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.dest_offline);
                conn.Owner = this;
                if (!ret)
                {
                    Grid g = conn.btn1.Parent as Grid;
                    g.Children.Add(conn.cancelBtn);
                    conn.cancelBtn.Content = "OK";
                    conn.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        conn.Close();
                    };
                    conn.btn1.Visibility = Visibility.Hidden;
                    conn.btn2.Visibility = Visibility.Hidden;
                    conn.ShowDialog();
                    globalValues.isOtherProcessing = false;
                    EnableTab(true);
                }
                else
                {
                    // Determine Os bias
                    String file_Full_Path = AppDomain.CurrentDomain.BaseDirectory + "Dlls\\" + (Environment.Is64BitOperatingSystem ? "x64" : "Win32") + "\\ODIN" + (Environment.Is64BitOperatingSystem ? "64" : "32") + ".exe";
                    // The message shows the executable path relative to the app folder, using the
                    // same 64/32-bit choice as file_Full_Path. On 64-bit Windows, for example,
                    // both paths run through Dlls\x64 to the 64-suffixed file name.
                    file = GetMsgWindow(SSDScopeApp.Resources.Resources.information,
                        "Dlls\\" + (Environment.Is64BitOperatingSystem ? "x64" : "Win32") + "\\ODIN" + (Environment.Is64BitOperatingSystem ? "64" : "32") + ".exe " + SSDScopeApp.Resources.Resources.not_found);
                    file.Owner = this;
                    // A missing executable is caught here, before any disk is queried or any
                    // confirmation is asked.
                    if (!System.IO.File.Exists(file_Full_Path))
                    {
                        Grid g = file.btn1.Parent as Grid;
                        g.Children.Add(file.cancelBtn);
                        file.cancelBtn.Content = "OK";
                        file.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                        {
                            file.Close();
                        };
                        file.btn1.Visibility = Visibility.Hidden;
                        file.btn2.Visibility = Visibility.Hidden;
                        file.ShowDialog();
                        globalValues.isOtherProcessing = false;
                        EnableTab(true);
                    }
                    else
                    {
                        // The count from GDriveCnt feeds GSrcDiskNo, and that source number feeds
                        // GContainedVolumes. bwSelChanged_DoWork repeats the same chain, and
                        // bwTabLoad_DoWork repeats its first two calls, so the three places pick
                        // the same source only while they stay in step.
                        int iPCSrc = CPPBridge.GDriveCnt();
                        int dSrc = CPPBridge.GSrcDiskNo(iPCSrc);
                        int volSrc = CPPBridge.GContainedVolumes(dSrc);

                        // A false GCanDoVSS result ends the clone with the at_lease_space message,
                        // using the same single-OK dialog.
                        Boolean isVSS = CPPBridge.GCanDoVSS(volSrc, dSrc);
                        vss = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.at_lease_space);
                        vss.Owner = this;
                        if (!isVSS)
                        {
                            Grid g = vss.btn1.Parent as Grid;
                            g.Children.Add(vss.cancelBtn);
                            vss.cancelBtn.Content = "OK";
                            vss.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                            {
                                vss.Close();
                            };
                            vss.btn1.Visibility = Visibility.Hidden;
                            vss.btn2.Visibility = Visibility.Hidden;
                            vss.ShowDialog();
                            globalValues.isOtherProcessing = false;
                            EnableTab(true);
                        }
                        else
                        {
                            // start begins true, so when no format warning is needed the flow goes
                            // straight to the erase confirmation.
                            Boolean typeWarning = CPPBridge.GTypeWarning(volSrc, dSrc);
                            start = true;
                            msg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_supportFormat_msg);
                            msg.Owner = this;
                            if (typeWarning)
                            {
                                Grid g = msg.btn1.Parent as Grid;
                                // Two-button confirmation: okBtn and cancelBtn are both added, and
                                // okBtn's wider right margin sets it to the left of cancelBtn.
                                g.Children.Add(msg.okBtn);
                                g.Children.Add(msg.cancelBtn);
                                // While the dialog is open, only these two handlers write start:
                                // okBtn sets it true and cancelBtn sets it false.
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
                                msg.btn1.Visibility = Visibility.Hidden;
                                msg.btn2.Visibility = Visibility.Hidden;
                                // start is cleared after the handlers are wired and just before
                                // the modal call, so only okBtn's handler can turn it back on.
                                start = false;
                                msg.ShowDialog();
                            }

                            // eraseMsg is built even when start is already false and the dialog
                            // will not be shown.
                            eraseMsg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_clean_msg);
                            eraseMsg.Owner = this;
                            // The erase confirmation is only asked when the user did not cancel
                            // the format warning. Cancelling or closing either dialog leaves start
                            // false.
                            if (start)
                            {
                                // Same two-button pattern as the format warning, with the same
                                // reset of start just before ShowDialog.
                                Grid g = eraseMsg.btn1.Parent as Grid;
                                g.Children.Add(eraseMsg.okBtn);
                                g.Children.Add(eraseMsg.cancelBtn);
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
                                eraseMsg.btn1.Visibility = Visibility.Hidden;
                                eraseMsg.btn2.Visibility = Visibility.Hidden;
                                start = false;
                                eraseMsg.ShowDialog();
                            }
                            
                            // Both refusal paths re-enable the tab and clear isOtherProcessing,
                            // as the error dialogs above do.
                            if (!start)
                            {
                                globalValues.isOtherProcessing = false;
                                EnableTab(true);
                            }
                            else
                            {
                                // On the launch path the destination list and both option check
                                // boxes are locked, so the selection and options read for the
                                // arguments below cannot change while the clone runs.
                                target_list.Dispatcher.Invoke(new Action(() =>
                                {
                                    target_list.IsEnabled = false;
                                    OSonly.IsEnabled = false;
                                    ExtendDisk.IsEnabled = false;
                                }), System.Windows.Threading.DispatcherPriority.Background);
                                // The stop button is shown and enabled only on this path, after
                                // the user has confirmed.
                                StopCloneBtn.Dispatcher.Invoke(new Action(() =>
                                {
                                    StopCloneBtn.Visibility = Visibility.Visible;
                                    StopCloneBtn.IsEnabled = true;
                                }), System.Windows.Threading.DispatcherPriority.Background);

                                //Run task ODIN
                                String args = dSrc + " " + dIdx + " " //clone src A -> clone dest B
                                              + (OSonly.IsChecked == true ? 1 : 0) + " "
                                              + (ExtendDisk.IsChecked == true ? 1 : 0);

                                // Arguments are the source disk, the destination index, and the
                                // two check boxes as 1 or 0, separated by spaces. Example: source
                                // 0, destination 2, OSonly checked and ExtendDisk clear give "0 2
                                // 1 0". The process is started without waiting for it to finish.
                                System.Diagnostics.Process.Start(file_Full_Path, args);
                                // A new worker replaces bw for each clone, and Stop_Clone cancels
                                // whichever worker bw holds. All handlers are attached before
                                // RunWorkerAsync, so the worker's events reach them.
                                bw = new System.ComponentModel.BackgroundWorker();
                                bw.WorkerReportsProgress = true;
                                bw.WorkerSupportsCancellation = true;
                                bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
                                bw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bw_ProgressChanged);
                                bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        
                                bw.RunWorkerAsync();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a MessageWindow with wrapped, left-aligned text and new okBtn and cancelBtn
        /// buttons. The buttons are created but not placed: each caller adds the ones it needs to
        /// btn1's parent grid and hides btn1 and btn2. Both are anchored bottom-right and 80 wide;
        /// okBtn's right margin of 100 sets it left of cancelBtn, whose margin is 10.
        /// </summary>
        private MessageWindow GetMsgWindow(String title, String message)
        {
            MessageWindow failMsg = new MessageWindow(title, message, "OK", SSDScopeApp.Resources.Resources.cancel);
            failMsg.message.TextWrapping = TextWrapping.Wrap;
            failMsg.message.TextAlignment = TextAlignment.Left;

            // BrushConverter turns the hex colour string into the brush used as the background of
            // both buttons.
            BrushConverter bc = new BrushConverter();
            failMsg.okBtn = new Button();
            failMsg.okBtn.Content = "OK";
            failMsg.okBtn.Name = "okBtn";
            failMsg.okBtn.Background = (Brush)bc.ConvertFrom("#EEEEF3");
            failMsg.okBtn.HorizontalAlignment = HorizontalAlignment.Right;
            failMsg.okBtn.Margin = new Thickness(0, 0, 100, 10);
            failMsg.okBtn.VerticalAlignment = VerticalAlignment.Bottom;
            failMsg.okBtn.Width = 80;
            failMsg.okBtn.Height = 25;
            failMsg.okBtn.FontSize = 14;
            // RenderTransformOrigin is set only on okBtn; no transform is applied here.
            failMsg.okBtn.RenderTransformOrigin = new Point(-0.266, -5.72);

            failMsg.cancelBtn = new Button();
            failMsg.cancelBtn.Content = SSDScopeApp.Resources.Resources.cancel;
            failMsg.cancelBtn.Name = "cancelBtn";
            failMsg.cancelBtn.Background = (Brush)bc.ConvertFrom("#EEEEF3");
            failMsg.cancelBtn.HorizontalAlignment = HorizontalAlignment.Right;
            failMsg.cancelBtn.Margin = new Thickness(0, 0, 10, 10);
            failMsg.cancelBtn.VerticalAlignment = VerticalAlignment.Bottom;
            failMsg.cancelBtn.Width = 80;
            failMsg.cancelBtn.Height = 25;
            failMsg.cancelBtn.FontSize = 14;
            return failMsg;
        }

        /// <summary>
        /// Enables the clone button first, then returns if no destination index resolves (-1).
        /// Otherwise it creates fresh workers for this selection, shows the tab_clone_fa spinner
        /// and starts bwSelChanged with the target index. bwSelChanged_RunWorkerCompleted hides the
        /// spinner again.
        /// </summary>
        private void target_list_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            DoCloneBtn.Dispatcher.Invoke(() => DoCloneBtn.IsEnabled = true, System.Windows.Threading.DispatcherPriority.Background);
            int iTargetIdx = GetDestinationIdx();
            if (iTargetIdx == -1)
                return;
            bwSelChanged = new System.ComponentModel.BackgroundWorker();
            bwSelChanged.DoWork += new System.ComponentModel.DoWorkEventHandler(bwSelChanged_DoWork);
            bwSelChanged.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bwSelChanged_ProgressChanged);
            bwSelChanged.WorkerReportsProgress = true;
            bwSelChanged.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bwSelChanged_RunWorkerCompleted);
                              
            // bwGDriveParts is only created here; bwSelChanged_ProgressChanged starts it from the
            // first progress report.
            bwGDriveParts = new System.ComponentModel.BackgroundWorker();
            bwGDriveParts.DoWork += new System.ComponentModel.DoWorkEventHandler(bwGDriveParts_DoWork);
            bwGDriveParts.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bwGDriveParts_RunWorkerCompleted);
            tab_clone_fa.Visibility = Visibility.Visible;
            bwSelChanged.RunWorkerAsync(iTargetIdx);
        }

        /// <summary>
        /// Runs off the UI thread. It first reports progress 0 with the target index, which starts
        /// the partition listing, and then reads the source and destination sizes from the bridge
        /// as strings. If any call throws, the error goes to AppCenter Crashes and e.Result stays
        /// null.
        /// </summary>
        private void bwSelChanged_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                int iLoading = 0;
                Object iTargetIdx = e.Argument;
                bwSelChanged.ReportProgress(iLoading, iTargetIdx);             
                // e.Argument is the boxed int passed to RunWorkerAsync in
                // target_list_SelectionChanged.
                int targetIdx = (int)e.Argument;
                int iPCSrc = CPPBridge.GDriveCnt();
                int dSrc = CPPBridge.GSrcDiskNo(iPCSrc);
                int volSrc = CPPBridge.GContainedVolumes(dSrc);
                
                String srcSize = CPPBridge.GSrcSysSize(dSrc);
                String destSize = CPPBridge.GDestSysSize(targetIdx);
                String srcUsedSize = CPPBridge.GSrcSysUsedSize(dSrc, volSrc);
                String srcBytes = CPPBridge.GSrcSysBytes(dSrc, volSrc);
                
                cloneSelChangeReturnStruc resultBuf = default(cloneSelChangeReturnStruc);
                // Fields are filled as named here, srcDiskNo with volSrc and sourceIdx with dSrc,
                // and the completion handler reads them back in the same pairing.
                resultBuf.driveCnt = iPCSrc;
                resultBuf.sourceIdx = dSrc;
                resultBuf.srcDiskNo = volSrc;
                resultBuf.srcSize = srcSize;
                resultBuf.destSize = destSize;
                resultBuf.srcUsedSize = srcUsedSize;
                resultBuf.srcBytes = srcBytes;
                e.Result = resultBuf;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void bwSelChanged_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // ProgressChanged runs on the UI thread. The first progress report from bwSelChanged
            // carries the target index as UserState, and this uses it to start the partition
            // listing while the size queries are still running.
            // Only the newest selection's worker lists the partitions, once.
            if (sender == bwSelChanged && !bwGDriveParts.IsBusy)
                bwGDriveParts.RunWorkerAsync((int)e.UserState);

        }

        /// <summary>
        /// Fetches the partition string for the disk index passed in from the progress report. An
        /// exception is reported and leaves e.Result null.
        /// </summary>
        private void bwGDriveParts_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                String returnStr = CPPBridge.GDriveParts((int)e.Argument);
                e.Result = returnStr;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            
        }

        /// <summary>
        /// Fills DestInfo from the destination's partition string, which comes in one of two
        /// shapes. "unused;N" shows "Unused" with N bytes below it. Anything else is split on ';',
        /// and each entry with at least four ','-separated fields shows field 2 followed by field 0
        /// as a size. Example: "1073741824,x,C:,y" shows "C: " followed by 1073741824 bytes in
        /// binary units. Shorter entries, such as an empty one after a trailing ';', are skipped.
        /// </summary>
        private void bwGDriveParts_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            String returnStr = (string)e.Result;
            // A failed bridge call leaves no result, and nothing is listed.
            if (returnStr == null)
                return;
            String[] arrParts = returnStr.Split(';');
            // The previous selection's text is cleared before any runs are added.
            DestInfo.Text = string.Empty;
            if(arrParts[0] == "unused")
            {
                Run runSrcText3 = new Run("Unused");
                runSrcText3.FontSize = 14;
                DestInfo.Inlines.Add(runSrcText3);
                DestInfo.Inlines.Add(new LineBreak());

                double tmp1 = 0;
                var tmp5 = double.TryParse(arrParts[1], out tmp1);
                if (tmp5)
                {
                    // ByteSize.FromBytes followed by ToBinaryString formats the count in
                    // 1024-based units; a count that does not parse is simply left out.
                    var bytes = ByteSizeLib.ByteSize.FromBytes(tmp1).ToBinaryString();
                    Run runCheckText = new Run(bytes);
                    runCheckText.FontSize = 14;
                    DestInfo.Inlines.Add(runCheckText);
                }
            }
            else
            {
                foreach (String part in arrParts)
                {
                    String[] arrAttribute = part.Split(',');
                    if (arrAttribute.Length < 4)
                        continue;                 
                    Run runDriveLetter = new Run(arrAttribute[2] + " ");
                    runDriveLetter.FontSize = 14;
                    DestInfo.Inlines.Add(runDriveLetter);

                    double tmp = 0;
                    var tmp2 = double.TryParse(arrAttribute[0], out tmp);
                    if (tmp2) //first part must be a number
                    {
                        var bytes = ByteSizeLib.ByteSize.FromBytes(tmp).ToBinaryString();
                        Run runCheckText = new Run(bytes);
                        runCheckText.FontSize = 14;
                        DestInfo.Inlines.Add(runCheckText);
                    }

                    // Each entry ends with a line break, even when its size did not parse.
                    DestInfo.Inlines.Add(new LineBreak());
                }
            }            
        }

        /// <summary>
        /// Runs on the UI thread and picks one of four outcomes by comparing sizes in bytes, but
        /// only when all four strings parse; otherwise no dialog appears and OSonly is left as it
        /// was. OSonly is reset to unchecked and enabled first, so an OS-only choice forced for a
        /// previous destination does not carry over. Cases ② and ④ disable the clone button, case ③
        /// forces OS-only, and case ① leaves both alone.
        /// </summary>
        private void bwSelChanged_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // If DoWork failed, Result was never set. The error was only reported there, and
            // nothing is shown for the selection.
            if (e.Result == null)
            {
                tab_clone_fa.Visibility = Visibility.Hidden;
                return;
            }
            cloneSelChangeReturnStruc selChangeReturn = (cloneSelChangeReturnStruc)e.Result;
            int iPCSrc = selChangeReturn.driveCnt;
            int dSrc = selChangeReturn.sourceIdx;
            int volSrc = selChangeReturn.srcDiskNo;
            String srcSize = selChangeReturn.srcSize;
            String destSize = selChangeReturn.destSize;
            String srcUsedSize = selChangeReturn.srcUsedSize;
            String srcBytes = selChangeReturn.srcBytes;

            double srcSizeDouble, destSizeDouble, srcUsedSizeDouble, srcBytesDouble;
            Boolean getSrcSizeDouble = double.TryParse(srcSize, out srcSizeDouble);
            Boolean getDestSizeDouble = double.TryParse(destSize, out destSizeDouble);
            Boolean getSrcUsedSizeDouble = double.TryParse(srcUsedSize, out srcUsedSizeDouble);
            Boolean getSrcBytesDouble = double.TryParse(srcBytes, out srcBytesDouble);
            if (getSrcSizeDouble && getDestSizeDouble && getSrcUsedSizeDouble && getSrcBytesDouble)
            {
                OSonly.Dispatcher.Invoke(new Action(() =>
                {
                    OSonly.IsChecked = false;
                    OSonly.IsEnabled = true;
                }), System.Windows.Threading.DispatcherPriority.Background);

                // Example: a 500e9-byte source, a 256e9-byte destination, 200e9 bytes used and
                // srcBytes of 100e9 give 256e9−500e9 < 0, so not case ①; then 200e9−256e9 < 0, so
                // not case ②; then 256e9−100e9 ≥ 0, so case ③.
                var tmpDestSize = ByteSizeLib.ByteSize.FromBytes(destSizeDouble);
                tmpDestSize = tmpDestSize.Subtract(ByteSizeLib.ByteSize.FromBytes(srcSizeDouble));
                if (tmpDestSize.Bytes >= 0) // Case ①
                {
                    // Case ① keeps the clone button as target_list_SelectionChanged left it and
                    // only tells the user there is enough space.
                    MessageWindow successMsg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_enough_space_msg);
                    successMsg.Owner = this;
                    Grid g = successMsg.btn1.Parent as Grid;
                    g.Children.Add(successMsg.cancelBtn);
                    successMsg.cancelBtn.Content = "OK";
                    successMsg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                    {
                        successMsg.Close();                        
                    };
                    successMsg.btn1.Visibility = Visibility.Hidden;
                    successMsg.btn2.Visibility = Visibility.Hidden;
                    successMsg.ShowDialog();
                }
                else
                {
                    var tmpDestSize2 = ByteSizeLib.ByteSize.FromBytes(srcUsedSizeDouble);
                    tmpDestSize2 = tmpDestSize2.Subtract(ByteSizeLib.ByteSize.FromBytes(destSizeDouble));
                    if (tmpDestSize2.Bytes >= 0) // Case ②
                    {
                        // The too-small cases disable the clone button, and the next selection
                        // change enables it again.
                        DoCloneBtn.Dispatcher.Invoke(() => DoCloneBtn.IsEnabled = false, System.Windows.Threading.DispatcherPriority.Background);
                        MessageWindow noSpaceMsg = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_must_be_larger_msg);                     
                        noSpaceMsg.Owner = this;
                        Grid g = noSpaceMsg.btn1.Parent as Grid;
                        g.Children.Add(noSpaceMsg.cancelBtn);
                        noSpaceMsg.cancelBtn.Content = "OK";
                        noSpaceMsg.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                        {
                            noSpaceMsg.Close();
                        };
                        noSpaceMsg.btn1.Visibility = Visibility.Hidden;
                        noSpaceMsg.btn2.Visibility = Visibility.Hidden;
                        noSpaceMsg.ShowDialog();
                    }
                    else
                    {
                        // Reached only when the destination is larger than the used size; it then
                        // must also hold srcBytes for an OS-only clone.
                        var tmpDestSize3 = ByteSizeLib.ByteSize.FromBytes(destSizeDouble);
                        tmpDestSize3 = tmpDestSize3.Subtract(ByteSizeLib.ByteSize.FromBytes(srcBytesDouble));

                        if (tmpDestSize3.Bytes >= 0) // Case ③
                        {
                            // OS-only is checked and locked, so the arguments Do_Clone builds
                            // carry 1 for it.
                            OSonly.Dispatcher.Invoke(new Action(() =>
                            {
                                OSonly.IsChecked = true;
                                OSonly.IsEnabled = false;
                            }), System.Windows.Threading.DispatcherPriority.Background);
                            MessageWindow successMsgWithOsOnly = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_OSonly_msg);
                            successMsgWithOsOnly.Owner = this;
                            Grid g = successMsgWithOsOnly.btn1.Parent as Grid;
                            g.Children.Add(successMsgWithOsOnly.cancelBtn);
                            successMsgWithOsOnly.cancelBtn.Content = "OK";
                            successMsgWithOsOnly.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                            {
                                successMsgWithOsOnly.Close();
                            };
                            successMsgWithOsOnly.btn1.Visibility = Visibility.Hidden;
                            successMsgWithOsOnly.btn2.Visibility = Visibility.Hidden;
                            successMsgWithOsOnly.ShowDialog();
                        }
                        else // Case ④
                        {
                            DoCloneBtn.Dispatcher.Invoke(() => DoCloneBtn.IsEnabled = false, System.Windows.Threading.DispatcherPriority.Background);
                            MessageWindow noSpaceMsgWithOsOnly = GetMsgWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.clone_must_be_larger_msg);
                            noSpaceMsgWithOsOnly.Owner = this;
                            Grid g = noSpaceMsgWithOsOnly.btn1.Parent as Grid;
                            g.Children.Add(noSpaceMsgWithOsOnly.cancelBtn);
                            noSpaceMsgWithOsOnly.cancelBtn.Content = "OK";
                            noSpaceMsgWithOsOnly.cancelBtn.Click += delegate (object ss, RoutedEventArgs ee)
                            {
                                noSpaceMsgWithOsOnly.Close();
                            };
                            noSpaceMsgWithOsOnly.btn1.Visibility = Visibility.Hidden;
                            noSpaceMsgWithOsOnly.btn2.Visibility = Visibility.Hidden;
                            noSpaceMsgWithOsOnly.ShowDialog();
                        }
                    }
                }
            }
            // Reached on every path that had a result, including a parse failure, so the spinner
            // is hidden once any dialog closes.
            tab_clone_fa.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Skips when isLoading is set, builds a new bwTabLoad worker, and shows the spinner in
        /// place of the grid until bwTabLoad_RunWorkerCompleted swaps them back. The flag is set
        /// only while the worker is created and started, not while it runs.
        /// </summary>
        public void RefreshCloneTab()
        {
            if (isLoading)
                return;
            isLoading = true;
            bwTabLoad = new System.ComponentModel.BackgroundWorker();
            bwTabLoad.DoWork += new System.ComponentModel.DoWorkEventHandler(bwTabLoad_DoWork);
            bwTabLoad.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bwTabLoad_RunWorkerCompleted);
            
            tab_clone_fa.Visibility = Visibility.Visible;
            tab_clone_grid.Visibility = Visibility.Hidden;
            bwTabLoad.RunWorkerAsync();
            isLoading = false;
        }

        /// <summary>
        /// Queries WMI Win32_DiskDrive and, for the first disk whose Name equals pd (for example
        /// \\.\PHYSICALDRIVE1), returns its Caption as a string. It returns an empty string when no
        /// disk matches, which the caller takes as the cue to read a serial number instead.
        /// </summary>
        private string GetDriveCaption(String pd)
        {
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
            foreach (ManagementObject mo in moSearcher.Get())
            {
                String name = Convert.ToString(mo.Properties["Name"].Value);
                if (name == pd)
                {
                    string capStr = Convert.ToString(mo.Properties["Caption"].Value);
                    string modelStr = Convert.ToString(mo.Properties["Model"].Value);
                    return null != capStr ? capStr : modelStr;
                }
            }
            return "";
        }

        /// <summary>
        /// Runs on the worker thread and retries itself. On any exception it reports the error,
        /// waits 3 seconds, stores the incremented retryCnt in e.Result and calls itself with the
        /// same args. Convert.ToInt32(null) is 0, so the attempts run with e.Result at null, 1, 2,
        /// 3 and 4; at 5 it sets e.Result to null and resets the count. On success e.Result holds
        /// the source partition entries split on ';'.
        /// </summary>
        private void bwTabLoad_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (e.Result == null || Convert.ToInt32(e.Result) < 5)
            {
                retryCnt = Convert.ToInt32(e.Result);
                try
                {
                    // The list, the clone button and DummyInfos are reset through the UI
                    // dispatcher, because this method runs off the UI thread.
                    target_list.Dispatcher.Invoke(new Action(() =>
                    {
                        target_list.Items.Clear();
                        DoCloneBtn.IsEnabled = false;
                        DummyInfos.Clear();
                    }), System.Windows.Threading.DispatcherPriority.Background);

                    int iPCSrc = CPPBridge.GDriveCnt();
                    int dSrc = CPPBridge.GSrcDiskNo(iPCSrc);
                    // Every drive's info string goes into DummyInfos in index order, including the
                    // source drive's, before the source is skipped for the list.
                    for (int i = 0; i < iPCSrc; i++)
                    {
                        String infoStr = CPPBridge.GDriveInfos(i);
                        DummyInfos.Add(infoStr);

                        if (i == dSrc) continue; //source disk no

                        // Only entries containing "entire disk" become list items. Example:
                        // "\Device\Harddisk1(entire disk)," trims down to pdn "1", so the WMI
                        // lookup uses \\.\PHYSICALDRIVE1.
                        if (infoStr.Contains("entire disk"))
                        {

                            String pdn = infoStr.Trim(',').Replace(@"\Device\Harddisk", "").Replace("(entire disk)", "").Trim();
                            String sn = string.Empty;
                            String mediaName = GetDriveCaption(@"\\.\PHYSICALDRIVE" + pdn);
                            if (mediaName.Length == 0)
                            {
                                // alt method                    
                                var path = "Win32_PhysicalMedia";
                                // When no caption was found, reads SerialNumber from the
                                // Win32_PhysicalMedia object whose Tag key is the same drive path,
                                // with its backslashes doubled as the object path syntax requires.
                                var query = new ManagementObject(path + ".Tag=\"" + @"\\\\.\\PHYSICALDRIVE" + pdn + "\"");
                                sn = query.GetPropertyValue("SerialNumber").ToString();
                            }
                            else
                            {
                                sn = mediaName;
                            }
                            target_list.Dispatcher.Invoke(new Action(() =>
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                // Tag keeps the full info string without its trailing commas,
                                // while the caption or serial is shown. Items whose trimmed text
                                // contains "cfexpress" or "rde2", in any case, are built but never
                                // added.
                                item.Tag = infoStr.Trim(',');
                                item.Content = sn.Trim();
                                if (!sn.Trim().ToLower().Contains("cfexpress") && !sn.Trim().ToLower().Contains("rde2"))
                                    target_list.Items.Add(item);
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }

                    // The source disk's partitions are read after the loop. retryCnt is reset only
                    // once this succeeds.
                    String returnStr = CPPBridge.GDriveParts(dSrc);

                    String[] parts = returnStr.Split(';');
                    e.Result = parts;
                    retryCnt = 0;
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    System.Threading.Thread.Sleep(3000);
                    retryCnt++;
                    e.Result = retryCnt;
                    bwTabLoad_DoWork(null, e);
                }
            }
            else
            {
                e.Result = null;
                retryCnt = 0;
            }
        }

        /// <summary>
        /// Rebuilds the source partition bar on the UI thread. It clears SrcInfo, DestInfo and
        /// diskpart, then adds one Border for each entry whose first field parses as a byte count.
        /// width divides 300 among the non-empty entries with integer division: 3 give 100 each,
        /// and 7 give 42. If anything throws, the error is reported and the grid is still shown
        /// with the spinner hidden.
        /// </summary>
        private void bwTabLoad_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                String[] parts = e.Result as String[];

                SrcInfo.Inlines.Clear();
                DestInfo.Inlines.Clear();
                diskpart.Children.Clear();

                int width = 300 / parts.Where(x => x.Length != 0).Count();
                foreach (String part in parts)
                {
                    String[] attributes = part.Split(',');
                    if (attributes.Length < 4)
                        continue;
                    
                    // Field 2 is the label shown on the block, and field 0 is the byte count;
                    // fields 1 and 3 are not read here.
                    Run runDriveLetter = new Run(attributes[2] + " ");
                    runDriveLetter.FontSize = 12;     

                    double tmp = 0;
                    var tmp2 = double.TryParse(attributes[0], out tmp);
                    if (tmp2) //first part must be a number
                    {
                        var bytes = ByteSizeLib.ByteSize.FromBytes(tmp).ToBinaryString();
                        Run runCheckText = new Run(bytes);
                        runCheckText.FontSize = 10;

                        BrushConverter bc = new BrushConverter();

                        TextBlock tb = new TextBlock {
                            Background = (Brush)bc.ConvertFromString("#FDFEFE"),
                        };
                        tb.Inlines.Add(runDriveLetter);
                        tb.Inlines.Add(new LineBreak());
                        tb.Inlines.Add(runCheckText);

                        // The tooltip repeats the size at a larger font than the block's own
                        // 10-point text.
                        Run runToolTip = new Run(bytes);
                        runToolTip.FontSize = 14;

                        ToolTip itemToolTip = new ToolTip { Height = 30, Content = runToolTip};                      

                        // The outer border is 50 high and the inner one is 35 high, pinned to the
                        // bottom, so about 15 units of the outer background colour show above each
                        // label.
                        Border brd = new Border {
                            BorderThickness = new Thickness(0.5),
                            Width = width,
                            Height = 50,                            
                            ToolTip = itemToolTip,                           
                            Background = (Brush)bc.ConvertFromString("#0000AA"),
                            Child = new Border
                            {
                                BorderThickness = new Thickness(0.5),
                                Height = 35,
                                VerticalAlignment = VerticalAlignment.Bottom,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Child = new Label
                                {
                                    Background = (Brush)bc.ConvertFromString("#FDFEFE"),
                                    Content = tb
                                }
                            }                           
                        };
                        diskpart.Children.Add(brd);
                    }
                }
                tab_clone_fa.Visibility = Visibility.Hidden;
                tab_clone_grid.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                tab_clone_fa.Visibility = Visibility.Hidden;
                tab_clone_grid.Visibility = Visibility.Visible;
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Every Loaded event of the tab triggers a refresh, subject to RefreshCloneTab's isLoading
        /// guard.
        /// </summary>
        private void tab_clone_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshCloneTab();
        }

        /// <summary>
        /// Asks the worker started by Do_Clone to cancel; bw is assigned only there.
        /// </summary>
        private void Stop_Clone(object sender, RoutedEventArgs e)
        {
            if (bw.WorkerSupportsCancellation == true)
            {
                bw.CancelAsync();
            }
        }
        
        /// <summary>
        /// Reuses the menu handler with null arguments, then records a "View"/"Setting" event
        /// through Gtracker; the call's return value is not used.
        /// </summary>
        private void titleLink_setting_Click(object sender, RoutedEventArgs e)
        {
            menuItem_setting_Click(null, null);
            globalValues.Gtracker.trackEventAsync("View", "Setting", null, null);
        }

        /// <summary>
        /// Same pattern as the settings link, recording an "About" view.
        /// </summary>
        private void titleLink_about_Click(object sender, RoutedEventArgs e)
        {
            menuItem_about_Click(null, null);
            globalValues.Gtracker.trackEventAsync("View", "About", null, null);
        }

        /// <summary>
        /// Opens the manual address through the shell's default handler. Any exception is
        /// swallowed, so a failed start does nothing, and the Help event is recorded only when the
        /// start succeeds.
        /// </summary>
        private void titleLink_help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/manual/ssdscope");
                globalValues.Gtracker.trackEventAsync("View", "Help", null, null);
            }
            catch
            {

            }       
        }
        
        /// <summary>
        /// Each of these handlers records a view event whenever its grid raises Loaded, which WPF
        /// can do more than once.
        /// </summary>
        private void Grid_Status_Loaded(object sender, RoutedEventArgs e)
        {
            globalValues.Gtracker.trackEventAsync("View", "Status View", null, null);
        }

        private void Grid_PCInfo_Loaded(object sender, RoutedEventArgs e)
        {
            globalValues.Gtracker.trackEventAsync("View", "PC Information", null, null);
        }

        private void Grid_Clone_Loaded(object sender, RoutedEventArgs e)
        {
            globalValues.Gtracker.trackEventAsync("View", "System Clone", null, null);
        }
    }
}
