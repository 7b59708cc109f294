using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.AppCenter.Crashes;
using TSDeviceInfoLib;

namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow's fields, its constructor and the helpers its scan, firmware and upload code
    /// call.
    /// </summary>
    public partial class MainWindow : Window
    {
        // Windows opened from the main window
        private AboutWindow aboutWindow;
        private SettingWindow settingWindow;
        private SmartWindow smartWin;
        private FWUpdateWindow fwUpdateWin;

        // Tray icon and its menu
        private System.Windows.Forms.NotifyIcon ni;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem_update;
        private System.Windows.Forms.MenuItem menuItem_setting;
        private System.Windows.Forms.MenuItem menuItem_about;
        private System.Windows.Forms.MenuItem menu_sepatator;
        private System.Windows.Forms.MenuItem menuItem_exit;

        // Workers created where they start (clone and partition backup)
        private BackgroundWorker bw;
        private BackgroundWorker bwSelChanged;
        private BackgroundWorker bwGDriveParts;
        private BackgroundWorker bwTabLoad;
        private BackgroundWorker cloneWorker;
        private BackgroundWorker diskPartitionsWorker;
        private BackgroundWorker partSourceSwitchWorker;

        // Workers wired once in InitializeBackgroundWorker
        private readonly BackgroundWorker GetSSDInfosWorker = new BackgroundWorker();
        private readonly BackgroundWorker FWCheckWorker = new BackgroundWorker();
        private readonly BackgroundWorker AppUpdateCheckWorker = new BackgroundWorker();
        private readonly BackgroundWorker UploadNotSupportModelWorker = new BackgroundWorker();
        private readonly BackgroundWorker UploadDBWorker = new BackgroundWorker();
        private readonly BackgroundWorker SpeedTestBW = new BackgroundWorker();
        private readonly BackgroundWorker ScanDiskBW = new BackgroundWorker();
        private readonly BackgroundWorker downloadFile = new BackgroundWorker();
        private readonly BackgroundWorker OPBW = new BackgroundWorker();

        private DispatcherTimer healthNotifyTimer;

        // Drives
        private TSDevice global_Current_Device = new TSDevice();
        private readonly HealthAWS_API AWS_api = new HealthAWS_API();
        private readonly Dictionary<string, int> previousBadSpareDict = new Dictionary<string, int>();
        private readonly ConcurrentDictionary<string, long> usbmap = new ConcurrentDictionary<string, long>();

        // App update
        private string toolNewVersion = "-1";
        private string releaseNote = string.Empty;
        private bool xmlHasNewVersion = false;
        private bool initialCheckAppVer = true;
        private bool appVerChecked = false;

        // Pages
        private bool bExportInfoStopUpdate = false;
        private ScopeTabPage currentScopePage = ScopeTabPage.status;
        private ToolTabPage toolTabPage = ToolTabPage.none;
        private Brush TSRedBrush = new SolidColorBrush(Color.FromRgb(0xD0, 0x02, 0x1B));

        // Temperature (°C) and health (%) limits of the gauges
        private bool isCelsiusMode = true;
        private int temperature_MaxVal = 70;
        private int temperature_warningTH_C = 70;
        private float healthThreshold = 15;

        // System clone
        private List<string> DummyInfos = new List<string>();
        private bool isLoading = false;
        private int retryCnt = 0;

        // Partition backup
        private List<List<string>> diskPartitions;
        private int currentDiskIndex = 0;
        private List<PartitionInfo> selectedPartitions = new List<PartitionInfo>();
        private bool flagCheck = false;
        private Border overlayBorder;

        // Surface scan and secure-erase USB
        private bool isQuickFlag = false;
        private bool isStopScan = false;
        private bool scanComplete = false;
        private string scanError = string.Empty;
        private bool isEraseDownloadBtnEnabled = false;
        private string currenDrive = string.Empty;
        private string DestinationPath = string.Empty;
        private short PhysicalDriveNum;

        public MainWindow()
        {
            // Only the copy that owns the mutex runs; another copy says so and ends.
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                new MessageWindow(SSDScopeApp.Resources.Resources.information, SSDScopeApp.Resources.Resources.msg_already_running, "", "OK").ShowDialog();
                System.Environment.Exit(System.Environment.ExitCode);
            }

            InitializeComponent();

            // The model XML sits beside the executable; it is decrypted with the key and its
            // supported-model lists are read before the first scan.
            globalValues.xmlPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SSD_Scope.txt";
            XmlParsingClass.ReadXmlData(ref globalValues.XMLInfo.xmlContent, globalValues.xmlPath, globalValues.sSecretKey);
            updateXmlGlobal();

            globalValues.APPVersion = getAppVersion();
            globalValues.GA4tracker = new GoogleTracker_GA4();
            globalValues.Gtracker = new GoogleTracker(globalValues.GA4tracker);
            global_var.Gtracker = globalValues.Gtracker;

            object temperatureMode = common.getRegistryValue("TemperatureMode");
            isCelsiusMode = temperatureMode == null || temperatureMode.ToString() != "Fahrenheit";

            // Tray icon; the update entry is put on top of the menu once a newer version is found.
            menuItem_update = new System.Windows.Forms.MenuItem(SSDScopeApp.Resources.Resources.update, menuItem_update_Click);
            menuItem_setting = new System.Windows.Forms.MenuItem(SSDScopeApp.Resources.Resources.menu_setting, menuItem_setting_Click);
            menuItem_about = new System.Windows.Forms.MenuItem(SSDScopeApp.Resources.Resources.menu_about, menuItem_about_Click);
            menu_sepatator = new System.Windows.Forms.MenuItem("-");
            menuItem_exit = new System.Windows.Forms.MenuItem(SSDScopeApp.Resources.Resources.menu_exit, menuItem_exit_Click);
            contextMenu1 = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] { menuItem_setting, menuItem_about, menu_sepatator, menuItem_exit });

            ni = new System.Windows.Forms.NotifyIcon();
            ni.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("/Images/SSDScope.ico", UriKind.Relative)).Stream);
            ni.Text = "SSD Scope";
            ni.ContextMenu = contextMenu1;
            ni.DoubleClick += (s, e) =>
            {
                Show();
                WindowState = WindowState.Normal;
                Activate();
            };

            aboutWindow = new AboutWindow();
            settingWindow = new SettingWindow();
            // The setting window is hidden, not closed, when its close button is pressed; its
            // choices are applied then. The title bar's close hides both windows too, so they
            // can be shown again.
            settingWindow.IsVisibleChanged += (s, e) =>
            {
                if (!settingWindow.IsVisible) settingWindowClosed(s, EventArgs.Empty);
            };
            settingWindow.Closing += (s, e) => { e.Cancel = true; settingWindow.Hide(); };
            aboutWindow.Closing += (s, e) => { e.Cancel = true; aboutWindow.Hide(); };

            healthNotifyTimer = new DispatcherTimer();
            healthNotifyTimer.Interval = TimeSpan.FromHours(1);
            healthNotifyTimer.Tick += healthNotifyTimer_Tick;
            object healthNotify = common.getRegistryValue("HealthNotify");
            if (healthNotify == null || healthNotify.ToString() == "1")
                healthNotifyTimer.Start();

            InitializeBackgroundWorker();
        }

        /// <summary>
        /// Copies the supported-model lists of the model XML into globalValues.XMLInfo. An empty
        /// or unreadable XML leaves them empty, so no drive is taken as supported.
        /// </summary>
        private void updateXmlGlobal()
        {
            try
            {
                XmlParsingClass.GetStdProductList(ref globalValues.XMLInfo.standardProductList, globalValues.XMLInfo.xmlContent);
                XmlParsingClass.GetCusProductList(ref globalValues.XMLInfo.customizedProductList, globalValues.XMLInfo.xmlContent);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                globalValues.XMLInfo.standardProductList = new string[0];
                globalValues.XMLInfo.customizedProductList = new string[0];
            }
        }

        /// <summary>
        /// True when the identify buffer, read as ATA or as NVMe data, names a model of the XML's
        /// standard or customized list; that model is returned in matchModelName.
        /// </summary>
        private bool CheckTSModelName(byte[] idBuffer, XmlInfo xmlInfo, ref string matchModelName)
        {
            Common.Common_Function commonFunction = new Common.Common_Function();
            return commonFunction.CheckCmdAndFilterProduct(idBuffer, null, xmlInfo.standardProductList, xmlInfo.customizedProductList, ref matchModelName)
                || commonFunction.NVME_CheckCmdAndFilterProduct(idBuffer, null, xmlInfo.standardProductList, xmlInfo.customizedProductList, ref matchModelName);
        }

        /// <summary>
        /// The supported and current interface of a SATA drive by DrvInfo's rule: a PORTABLE or
        /// ESD model is "USB"; otherwise word 76 gives SATA-3/2/1 and word 77 the current SATA-N.
        /// </summary>
        private void getInterfaces(string phyDrive, string modelName, string controller, byte[] idBuffer, ref string supportInterface, ref string currentInterface)
        {
            new GetDriveInfo.DrvInfo().Parse_Interface(modelName, idBuffer, ref supportInterface, ref currentInterface);
            Utilities.writeLog_DeviceDetect(phyDrive + " " + modelName + " (" + controller + "): " + supportInterface + " / " + currentInterface);
        }

        /// <summary>
        /// PCIe generation and lane count of an NVMe drive's link, as "Gen3 x4": the most it
        /// supports and what it runs at now. Empty when the link cannot be read.
        /// </summary>
        private void getInterfaces_NVMe(string phyDrive, ref string supportInterface, ref string currentInterface)
        {
            string currSpec = string.Empty, currWidth = string.Empty, maxSpec = string.Empty, maxWidth = string.Empty;
            PCIE_Information.PCIe_Info.GetPCIEMaxCurrSpeed(phyDrive, ref currSpec, ref currWidth, ref maxSpec, ref maxWidth);

            if (!string.IsNullOrEmpty(maxSpec) && maxSpec != "--")
                supportInterface = "Gen" + maxSpec + " x" + maxWidth;
            if (!string.IsNullOrEmpty(currSpec) && currSpec != "--")
                currentInterface = "Gen" + currSpec + " x" + currWidth;
        }

        /// <summary>
        /// The drive's native maximum LBA (READ NATIVE MAX ADDRESS EXT, 48-bit), which
        /// over-provisioning sets the user capacity against; 0 when the drive does not answer.
        /// The drive answers in the first task file: status, LBA bytes 0-2; the second (the
        /// previous registers) holds LBA bytes 3-5.
        /// </summary>
        private ulong getOriginalLBA(IntPtr diskHandle)
        {
            TaskFile command = new TaskFile();
            TaskFile result = new TaskFile();
            command.Devic_Register = 0x40;
            command.Command = 0x27;
            byte[] noData = new byte[0];

            bool isSuccess;
            if (Environment.Is64BitOperatingSystem)
                isSuccess = new ATA64Device("").SendATACommand(diskHandle, ref command, ref result, 0, ref noData, false, false, true, true);
            else
                isSuccess = new ATADevice("").SendATACommand(diskHandle, ref command, ref result, 0, ref noData, false, false, true, true);

            if (!isSuccess || (command.Command & 0x01) == 0x01)
                return 0;

            return ((ulong)result.Cylinder_High_Register << 40) | ((ulong)result.Cylinder_Low_Register << 32)
                | ((ulong)result.Sector_Number_Register << 24) | ((ulong)command.Cylinder_High_Register << 16)
                | ((ulong)command.Cylinder_Low_Register << 8) | command.Sector_Number_Register;
        }

        private void bgFWCheck()
        {
            if (!FWCheckWorker.IsBusy)
                FWCheckWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Uploads the drives' health and reports the supported and unsupported models found.
        /// </summary>
        private void bgUploadDB()
        {
            if (!UploadDBWorker.IsBusy)
                UploadDBWorker.RunWorkerAsync();
            if (!UploadNotSupportModelWorker.IsBusy)
                UploadNotSupportModelWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Refreshes the shown tool page for the drive chosen on the tools page: the scan page
        /// gets its buttons back, the erase page lists the USB drives again.
        /// </summary>
        private void ToolsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (toolTabPage == ToolTabPage.scan)
            {
                ToolGrid_scan_Loaded(null, null);
            }
            else if (toolTabPage == ToolTabPage.erase)
            {
                ToolGrid_erase_Loaded(null, null);
            }
        }
    }
}
