/*
 * Hosts the performance page, which shows four speed figures and runs the SpeedTest sequence on a
 * BackgroundWorker so the UI stays responsive. It shares state with the rest of the app through
 * global_var: lockMSG marks that a test owns the app, PTPageUpdateFlag asks the page to
 * reinitialise, and the SP* fields carry results from the worker thread to the completion handler.
 * The Loaded handler decides whether a test is possible and prepares SpeedTest through initPT, the
 * button toggles start and stop, DoWork creates the file and runs four benchmarks, and
 * RunWorkerCompleted deletes the file, releases the lock and shows the figures.
 */
using CrystalDiskMark;
using GetDriveInfo;
using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Management.Instrumentation;
using Common;
using FirstFloor.ModernUI.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// Performance.xaml 的互動邏輯
    /// </summary>
    public partial class Performance : UserControl
    {
        /// <summary>
        /// True while this page treats a test as running; each accepted click flips it and
        /// completion sets it back to false.
        /// </summary>
        private bool testFlag = false;
        /// <summary>
        /// Progress reporting must stay enabled because the stop path calls ReportProgress, which
        /// throws when it is off.
        /// </summary>
        private BackgroundWorker SpeedTestBW = new BackgroundWorker();
        /// <summary>
        /// One instance keeps the test-file path chosen in Loaded for the later worker run and the
        /// cleanup.
        /// </summary>
        private CrystalDiskMark.SpeedTest SPTest = new CrystalDiskMark.SpeedTest();
        private Common.Common_Function common = new Common.Common_Function();

        public Performance()
        {
            SpeedTestBW.WorkerSupportsCancellation = true;
            SpeedTestBW.WorkerReportsProgress = true;
            SpeedTestBW.DoWork += new DoWorkEventHandler(SpeedTestBW_DoWork);
            SpeedTestBW.ProgressChanged += new ProgressChangedEventHandler(SpeedTestBW_ProgressChanged);
            SpeedTestBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SpeedTestBW_RunWorkerCompleted);
            InitializeComponent();
        }

        /// <summary>
        /// While lockMSG is set only the PatternInfo toggle runs, so a test in progress is not
        /// reset when the page reloads. Otherwise the button is offered only when a device is
        /// found, its selected item text contains "(" and initPT finds a partition with at least 1
        /// GiB free; the RAID and other cases disable or hide it.
        /// </summary>
        private void PerformanceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if ((global_var.lockMSG == "") || (global_var.lockMSG == null))
            {
                testFlag = false;
                if (global_var.find_dev == true)
                {
                    if (global_var.selectItem.Contains("(") == true)
                    {
                        bool flag = SPTest.initPT(global_var.phy_disk);
                        if (flag == false)
                        {
                            TestMsg.Text = SSDScopeApp.Resources.Resources.msg_partition_need_more_space_for_test;
                            TestBtn.Content = SSDScopeApp.Resources.Resources.start;
                            TestBtn.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            TestMsg.Text = "";
                            TestBtn.IsEnabled = true;
                            TestBtn.Visibility = System.Windows.Visibility.Visible;
                        }
                        
                    }
                    else if(global_var.phy_disk == "RAID")
                    {
                        TestBtn.IsEnabled = false;
                        TestMsg.Text = "RIAD Mode";
                    }
                    else
                    {
                        TestMsg.Text = SSDScopeApp.Resources.Resources.msg_create_partition_test;
                        TestBtn.IsEnabled = false;
                        TestBtn.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else
                {
                    TestBtn.IsEnabled = false;
                    TestBtn.Visibility = System.Windows.Visibility.Hidden;
                }

                // Clears figures from an earlier run each time the page is reinitialised.
                SetValueToZero();
            }

            
            if (global_var.toolType == "SSD_Scope_Pro")
                PatternInfo.Visibility = System.Windows.Visibility.Visible;
            else
                PatternInfo.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// LayoutUpdated fires often, so the flag is cleared before the Loaded logic is rerun,
        /// making each request run it once; the null arguments are harmless because that handler
        /// reads neither.
        /// </summary>
        private void UserControl_LayoutUpdated_1(object sender, EventArgs e)
        {
            if (global_var.PTPageUpdateFlag == true)
            {
                global_var.PTPageUpdateFlag = false;
                PerformanceWindow_Loaded(null, null);
            }
        }

        private void TestBtn_Click(object sender, RoutedEventArgs e)
        {
            SeqReadText.Text = "Sequential Read";
            SeqWriteText.Text = "Sequential Write";
            // A click is accepted when nothing holds the lock or when the lock is this page's own
            // sequence-testing text, which is how the Stop click gets through while a test runs.
            if ((global_var.lockMSG == "") || (global_var.lockMSG == null) ||
                (global_var.lockMSG == SSDScopeApp.Resources.Resources.lbl_sequence_testing))
            {
                testFlag = !testFlag;
                if (testFlag == true)
                {
                    // SPisCancel is reset to 0 on start and set to 1 on stop. Nothing in this page
                    // reads it back; the worker stays busy until the benchmark sequence returns.
                    global_var.SPisCancel = 0;
                    global_var.lockMSG = SSDScopeApp.Resources.Resources.lbl_sequence_testing;
                    global_var.layout.SplitItems.TabEnable_LayoutUpdated();

                    TestBtn.Content = SSDScopeApp.Resources.Resources.stop;
                    TestMsg.Text = SSDScopeApp.Resources.Resources.lbl_sequence_testing;
                    SSDIcon.Visibility = Visibility.Hidden;
                    ProgressRing.IsActive = true;
                    SetValueToZero();
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Func_Performance);

                    // If a previous run is still busy, it goes on, and its completion resets the
                    // page.
                    if (SpeedTestBW.IsBusy == false)
                        SpeedTestBW.RunWorkerAsync();
                }
                else
                {
                    // The stop path only changes the UI and sends a USERCANCEL item, which
                    // ProgressChanged turns into a "Stopping" text and a disabled button until
                    // completion re-enables it.
                    global_var.SPisCancel = 1;
                    TestBtn.Content = SSDScopeApp.Resources.Resources.start;
                    TestMsg.Text = "";
                    PTResult ptr = new PTResult();
                    ptr.action = PTACTION.USERCANCEL;
                    SpeedTestBW.ReportProgress(0, ptr);
                    SSDIcon.Visibility =Visibility.Visible;
                    ProgressRing.IsActive = false;
                    
                }
            }
            else
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning,MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Runs on a worker thread: it writes the 1 GiB file, checks the drive protocol to choose
        /// the queue depth, and stores the four results in global_var in order. SPComplete turns
        /// true only if every benchmark returns, so an exception leaves it false and the completion
        /// handler shows zeros.
        /// </summary>
        private void SpeedTestBW_DoWork(object sender, DoWorkEventArgs e)
        {
            global_var.SPComplete = false;

            SPTest.CreateFile();            

            GetDriveInfo.DrvInfo driveProperty = new DrvInfo();
            bool isATA = driveProperty.checkATAProtocol(global_var.disk_key_list[global_var.selectIndex], global_var.CrystalInfo);
            global_var.SPseqRead = SPTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_SEQUENTIAL_READ_MULTI_QT, isATA);
            global_var.SPseqWrite = SPTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_SEQUENTIAL_WRITE_MULTI_QT, isATA);
            global_var.SPrandRead = SPTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_RANDOM_READ_MULTI_QT, isATA);
            global_var.SPrandWrite = SPTest.ExecuteDiskBench(CrystalDiskMark.SpeedTest.Disk_SPD_CMD.TEST_RANDOM_WRITE_MULTI_QT, isATA);
            global_var.SPComplete = true;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it finished or threw; the test file is
        /// removed and the lock released before any result is shown.
        /// </summary>
        private void SpeedTestBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SPTest.DeleteFile();

            TestMsg.Text = "";
            TestBtn.IsEnabled = true;
            testFlag = false;
            TestBtn.Content = SSDScopeApp.Resources.Resources.start;
            global_var.lockMSG = "";
            global_var.layout.SplitItems.TabEnable_LayoutUpdated();
            if (global_var.SPComplete == true)
            {

                SeqReadSpeed.Text = global_var.SPseqRead.ToString("F1") + " MB/s";
                SeqWriteSpeed.Text = global_var.SPseqWrite.ToString("F1") + " MB/s";
                RanReadSpeed.Text = global_var.SPrandRead.ToString("F1") + " MB/s";
                RanWriteSpeed.Text = global_var.SPrandWrite.ToString("F1") + " MB/s";

                GetDriveInfo.DrvInfo driveProperty = new DrvInfo();
                // The protocol is checked again so the sequential labels get the "(Q32T1)" suffix
                // only when the ATA command lines, with 32 outstanding I/Os on one thread, were
                // used.
                bool isATA = driveProperty.checkATAProtocol(global_var.disk_key_list[global_var.selectIndex], global_var.CrystalInfo);
                if(isATA==true)
                {
                    SeqReadText.Text += "(Q32T1)";
                    SeqWriteText.Text += "(Q32T1)";
                }

                SSDIcon.Visibility = Visibility.Visible;
                ProgressRing.IsActive = false;
            }
            else
            {
                SetValueToZero();
                SSDIcon.Visibility = Visibility.Visible;
                ProgressRing.IsActive = false;
            }

        }

        /// <summary>
        /// UserState is cast straight to PTResult, so every ReportProgress call must pass one; on
        /// this page only the stop path reports, with USERCANCEL.
        /// </summary>
        private void SpeedTestBW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PTResult ptr = (PTResult)e.UserState;
            if (ptr.action == PTACTION.SEQUENCERESULT)
            {
                SeqReadSpeed.Text = global_var.SPseqRead.ToString("F1") + " MB/s";
                SeqWriteSpeed.Text = global_var.SPseqWrite.ToString("F1") + " MB/s";
            }
            else if (ptr.action == PTACTION.RANDOM32QDRESULT)
            {
                RanReadSpeed.Text = global_var.SPrandRead.ToString("F1") + " MB/s";
                RanWriteSpeed.Text = global_var.SPrandWrite.ToString("F1") + " MB/s";
            }
            else if (ptr.action == PTACTION.SEQUENCEBEGIN)
            {
                TestMsg.Text = SSDScopeApp.Resources.Resources.lbl_sequence_testing;
            }
            else if (ptr.action == PTACTION.RANDOM32QDBEGIN)
            {
                global_var.lockMSG = SSDScopeApp.Resources.Resources.lbl_random_testing;
                TestMsg.Text = SSDScopeApp.Resources.Resources.lbl_random_testing;
            }
            else if (ptr.action == PTACTION.USERCANCEL)
            {
                TestMsg.Text = "Stopping";
                TestBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Resets the four figures and the two sequential labels, dropping any "(Q32T1)" suffix.
        /// </summary>
        private void SetValueToZero()
        {
            SeqReadSpeed.Text = "0 MB/s";
            SeqWriteSpeed.Text = "0 MB/s";
            RanReadSpeed.Text = "0 MB/s";
            RanWriteSpeed.Text = "0 MB/s";
            SeqReadText.Text = "Sequential Read";
            SeqWriteText.Text = "Sequential Write";
        }
    }
}
