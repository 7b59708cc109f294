/*
 * Runs the status page: a drive information panel, a health panel and a capacity pie chart, all
 * filled from the shared global_var fields. LayoutUpdated is the main entry point. It shows or
 * hides the loading panels according to statusPageLoadingFlag, and when statusPageUpdateFlag is
 * set it refreshes drive details, health and capacity once. A background worker cycles twelve
 * loading frames into the three panels through the Dispatcher while isLoadingAnimated stays true.
 * A 60-second DispatcherTimer re-reads capacity and, for the Pro tool type, applies pending
 * signal-light updates.
 */
using GetDriveInfo;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for Status.xaml
    /// </summary>
    public partial class Status : UserControl
    {

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Capacity_timer can set chart properties
        /// directly, without going through the Dispatcher.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        GetDriveInfo.DrvInfo getDrvInfo = new DrvInfo();
        Common.Common_Function common = new Common.Common_Function();
        private Boolean IsLoad = true;

        BackgroundWorker LoadingAnimateWorker_status = new BackgroundWorker();
        /// <summary>
        /// Set on the UI thread and read by the worker loop, which returns as soon as it reads
        /// false; LayoutUpdated sets it back to true before restarting the worker.
        /// </summary>
        Boolean isLoadingAnimated = true;
        /// <summary>
        /// The twelve loading frames in display order; index 0 to 11 matches the file suffix built
        /// in the constructor.
        /// </summary>
        ImageSource[] loadingAnimateAry = new ImageSource[12];

        public Status()
        {
            InitializeComponent();

            //SSD_Scope_Pro => show setting button and Pro modules
            if (global_var.toolType == "SSD_Scope_Pro")
            {
                this.HealthPercentage.SettingBtn.Visibility = Visibility.Visible;
                this.HealthPercentage.ScopeProA.Visibility = Visibility.Visible;
                this.HealthPercentage.ScopeProB.Visibility = Visibility.Visible;
            }
            else
            {
                this.HealthPercentage.ScopeA.Visibility = Visibility.Visible;
                this.HealthPercentage.ScopeB.Visibility = Visibility.Visible;
            }

            timer.Tick += new EventHandler(this.Capacity_timer);
            // The first tick comes only after 60 seconds, so the chart is first filled by the
            // LayoutUpdated refresh, not by this timer.
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Start();

            // Builds relative URIs for loadingAnimate0.png through loadingAnimate11.png.
            for (int i = 0; i < 12; ++i)
            {
                loadingAnimateAry[i] =
                    new BitmapImage(
                        new Uri("/Images/loadingAnimate/loadingAnimate" + i.ToString() + ".png",
                                 UriKind.Relative));
            }

            LoadingAnimateWorker_status.DoWork += LoadingAnimate_Dowork;
            LoadingAnimateWorker_status.RunWorkerCompleted += LoadingAnimate_RunWorkerComplete;
            LoadingAnimateWorker_status.WorkerSupportsCancellation = true;
            // Started at construction, so the frames run until LayoutUpdated first finds the
            // loading flag cleared.
            LoadingAnimateWorker_status.RunWorkerAsync();                       //Start on loading thread
        }

        private void LoadingAnimate_Dowork(Object sender, DoWorkEventArgs e)
        {
            // Endless loop that exits only from inside the for loop, when isLoadingAnimated is
            // false; the worker then reports completion.
            while (true)
            {
                for (int i = 0; i < 12; ++i)
                {
                    if (!(isLoadingAnimated)) return;
                    // Invoke blocks until the UI thread has run the lambda, so the captured i is
                    // still the current frame index when it is read.
                    this.Dispatcher.Invoke(() =>
                    {
                        DriveInformation.loadingPanelImg.Source = loadingAnimateAry[i];
                        HealthPercentage.loadingPanelImg.Source = loadingAnimateAry[i];
                        pieChartCapacity.loadingPanelImg.Source = loadingAnimateAry[i];
                    });
                    // Twelve frames at 50 ms each make one animation cycle of about 600 ms, plus
                    // the time spent in each dispatch.
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Nothing is done on completion; LayoutUpdated restarts the worker when loading is flagged
        /// again.
        /// </summary>
        private void LoadingAnimate_RunWorkerComplete(Object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Loading DrvInfo page when page active
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_LayoutUpdated_1(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so this runs often; the loading flag alone
            // decides whether the loading panels are shown.
            if (global_var.statusPageLoadingFlag)
            {
                isLoadingAnimated = true;
                // RunWorkerAsync throws while the worker is still running, so the IsBusy check
                // lets this line run on every layout pass while the animation continues.
                if (!LoadingAnimateWorker_status.IsBusy) LoadingAnimateWorker_status.RunWorkerAsync();
                this.Dispatcher.Invoke(() => {
                    DriveInformation.NoDiskMsg.Visibility = Visibility.Hidden;
                    DriveInformation.loadingPanel.Visibility = Visibility.Visible;
                    HealthPercentage.loadingPanel.Visibility = Visibility.Visible;
                    pieChartCapacity.loadingPanel.Visibility = Visibility.Visible;
                });
            }
            else
            {
                // The frames stop with the panels and start again with them.
                isLoadingAnimated = false;
                this.Dispatcher.Invoke(() => {
                    // The no-disk message appears only once loading has ended and the disk list is
                    // empty.
                    DriveInformation.NoDiskMsg.Visibility = global_var.disk_list.Length == 0 ? Visibility.Visible : Visibility.Hidden;
                    DriveInformation.loadingPanel.Visibility = Visibility.Hidden;
                    HealthPercentage.loadingPanel.Visibility = Visibility.Hidden;
                    pieChartCapacity.loadingPanel.Visibility = Visibility.Hidden;
                });
            }
            if (global_var.statusPageUpdateFlag)
            {
                // The flag is cleared before refreshing so that the refresh runs once each time it
                // is set. The property changes below can trigger more layout passes, and those
                // would otherwise repeat the refresh.
                global_var.statusPageUpdateFlag = false;
                this.UpdateDriveInformation(global_var.find_dev);
                this.UpdateHealthInformation(global_var.find_dev);

                if (global_var.toolType == "SSD_Scope_Pro")
                {
                    //SSD Scope Pro => update all signal lights
                    this.HealthPercentage.UpdateSignalLights(global_var.gPN);
                }

                try
                {
                    // DiskSpace receives the global free, used and total space fields by ref, and
                    // InitialCapacityPieChart reads those same fields; the returned value becomes
                    // the chart value.
                    this.InitialCapacityPieChart(
                        getDrvInfo.DiskSpace(
                            global_var.selectItem,
                            global_var.phy_disk,
                            ref global_var.diskFreeSpace,
                            ref global_var.diskUsedSpace,
                            ref global_var.diskTotalSpace,
                            global_var.MaxLBA));
                }
                catch
                {
                    // Any exception from DiskSpace is replaced by 9999999999, which
                    // InitialCapacityPieChart treats as a failed read.
                    this.InitialCapacityPieChart(9999999999);
                }
            }
        }

        /// <summary>
        /// Initial pieChart
        /// </summary>
        /// <param name="value"></param>
        private void InitialCapacityPieChart(double value)
        {
            // The RAID case ignores value: free and used space and their labels are hidden, the
            // RAID indicator is shown, and only the total is kept.
            if (global_var.phy_disk == "RAID")
            {
                this.pieChartCapacity.showFreeSpaceFlag = false;
                this.pieChartCapacity.showFreeSpaceLabelFlag = false;
                this.pieChartCapacity.freeSpaceValue = "0 GB";
                this.pieChartCapacity.totalSpaceValue = global_var.diskTotalSpace;
                this.pieChartCapacity.showUsedSpaceFlag = false;
                this.pieChartCapacity.showUsedSpaceLabelFlag = false;
                this.pieChartCapacity.usedSpaceValue = "0 GB";
                this.pieChartCapacity.showRAIDFlag = true;
                this.pieChartCapacity.CapacityChartValue = 0;
            }
            else
            {
                // 9999999999 is the failure value passed by the catch blocks and by the no-device
                // path; it keeps the labels visible but shows 0 GB everywhere and an empty chart.
                if (value == 9999999999)
                {
                    this.pieChartCapacity.showFreeSpaceFlag = true;
                    this.pieChartCapacity.showFreeSpaceLabelFlag = true;
                    this.pieChartCapacity.freeSpaceValue = "0 GB";
                    this.pieChartCapacity.totalSpaceValue = "0 GB";
                    this.pieChartCapacity.showUsedSpaceFlag = true;
                    this.pieChartCapacity.showUsedSpaceLabelFlag = true;
                    this.pieChartCapacity.usedSpaceValue = "0 GB";
                    this.pieChartCapacity.showRAIDFlag = false;
                    this.pieChartCapacity.CapacityChartValue = 0;
                }
                else
                {
                    this.pieChartCapacity.showFreeSpaceFlag = true;
                    this.pieChartCapacity.showFreeSpaceLabelFlag = true;
                    // The text fields come from the globals passed to the DiskSpace call, while
                    // the chart uses its returned value.
                    this.pieChartCapacity.freeSpaceValue = global_var.diskFreeSpace;
                    this.pieChartCapacity.totalSpaceValue = global_var.diskTotalSpace;
                    this.pieChartCapacity.showUsedSpaceFlag = true;
                    this.pieChartCapacity.showUsedSpaceLabelFlag = true;
                    this.pieChartCapacity.usedSpaceValue = global_var.diskUsedSpace;
                    this.pieChartCapacity.showRAIDFlag = false;
                    this.pieChartCapacity.CapacityChartValue = value;
                }
            }
        }

        /// <summary>
        /// Update DriveInformation
        /// </summary>
        /// <param name="findDev"></param>
        private void UpdateDriveInformation(Boolean findDev)
        {
            // When findDev is false, every text field is cleared and the warning image and no-disk
            // message are shown.
            if (findDev)
            {
                this.DriveInformation.DrivePNInfo = global_var.str_model;
                this.DriveInformation.DriveSNInfo = global_var.str_SN;
                this.DriveInformation.DriveSupInterfaceInfo = global_var.str_SupportInterface;
                this.DriveInformation.DriveCurrInterfaceInfo = global_var.str_CurrentInterface;
                this.DriveInformation.WarnImgShow = false;
                this.DriveInformation.DriveFWInfo = global_var.str_FW;

                if (global_var.disk_list.Length > 0)
                {
                    // The current interface line is hidden when checkATAProtocol fails for the
                    // selected disk key or the current interface text contains a 0. selectIndex
                    // must lie within disk_key_list.
                    if (!getDrvInfo.checkATAProtocol(global_var.disk_key_list[global_var.selectIndex], global_var.CrystalInfo)
                        || global_var.str_CurrentInterface.Contains("0"))
                    {
                        this.DriveInformation.DrvCurrInInfoShow = false;
                    }
                    else
                    {
                        this.DriveInformation.DrvCurrInInfoShow = true;
                    }
                    this.DriveInformation.SmartBtnEnable = true;
                    this.DriveInformation.NoDiskMsgShow = false;
                }
                else
                {
                    // A found device with an empty disk list still shows model, serial number and
                    // interfaces, but not firmware, and the SMART button is disabled.
                    this.DriveInformation.DriveFWInfo = "";
                    this.DriveInformation.DrvCurrInInfoShow = false;
                    this.DriveInformation.SmartBtnEnable = false;
                    this.DriveInformation.NoDiskMsgShow = true;
                }

                
            }
            else
            {
                this.DriveInformation.DrivePNInfo = "";
                this.DriveInformation.DriveSNInfo = "";
                this.DriveInformation.DriveSupInterfaceInfo = "";
                this.DriveInformation.DriveCurrInterfaceInfo = "";
                this.DriveInformation.DriveFWInfo = "";
                this.DriveInformation.SmartBtnEnable = false;
                this.DriveInformation.WarnImgShow = true;
                this.DriveInformation.DrvCurrInInfoShow = false;
                this.DriveInformation.NoDiskMsgShow = true;
            }
        }

        /// <summary>
        /// Update HealthInformation
        /// </summary>
        /// <param name="findDev"></param>
        private void UpdateHealthInformation(Boolean findDev)
        {
            // The int cast truncates the percentage from CountHealthPercentage before it is shown
            // as text, so 87.9 becomes 87.
            if (findDev)
            {
                // Health holds an erase count (SATA) or the percentage used (NVMe).
                this.HealthPercentage.HealthValue = ((int)SSDScopeApp.DriveInfo.CountHealthPercentage(global_var.Health)).ToString();
            }
            else
            {
                this.HealthPercentage.HealthValue = "0";
            }
        }

        /// <summary>
        /// period timer "60 sec" to update capacity info.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Capacity_timer(object sender, EventArgs e)
        {
            // Capacity is read only when both the physical disk and the selected item are non-null
            // and non-empty.
            if (global_var.phy_disk != null && !(global_var.phy_disk.Equals(""))
                && global_var.selectItem != null && !(global_var.selectItem.Equals("")))
            {
                try
                {
                    this.InitialCapacityPieChart(
                        getDrvInfo.DiskSpace(
                            global_var.selectItem,
                            global_var.phy_disk,
                            ref global_var.diskFreeSpace,
                            ref global_var.diskUsedSpace,
                            ref global_var.diskTotalSpace,
                            global_var.MaxLBA));
                }
                catch
                {
                    // A failed read is logged and the chart is reset to the failure state; the
                    // timer keeps ticking.
                    common.writeProcessLog("Capacity_timer() - Get Capacity failed.\n");
                    this.InitialCapacityPieChart(9999999999);
                }
            }
            else //No device found
            {
                // Clearing the loading flag makes the next layout pass hide the loading panels and
                // stop the frame worker.
                global_var.statusPageLoadingFlag = false;
                common.writeProcessLog("Capacity_timer() - No device.\n");
                this.InitialCapacityPieChart(9999999999);
            }
            
            // Runs on every tick, whichever branch ran above. The flag is cleared first so the
            // lights update once per request, and updateBalloonNotify is called only if a handler
            // is assigned.
            if (global_var.bIsNeedUpdateSignalLight && global_var.toolType == "SSD_Scope_Pro")
            {
                global_var.bIsNeedUpdateSignalLight = false;
                this.HealthPercentage.UpdateSignalLights(global_var.gPN);
                global_var.updateBalloonNotify?.Invoke(true);
            }
        }

        private void StatusPage_Loaded(object sender, RoutedEventArgs e)
        {
            // IsLoad flips on every Loaded event, so the view is tracked only on odd-numbered
            // loads: the first, third, fifth and so on.
            if (IsLoad)
            {
                global_var.Gtracker.trackEventAsync(Category.View, Action.View_Status, null, null);
                IsLoad = false;
            }
            else
            {
                IsLoad = true;
            }
        }
    }
}
