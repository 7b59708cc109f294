/*
 * Builds MainWindow's whole control tree in code rather than from markup. Each named control is
 * created, its events are wired to handlers on the partial class, and it is nested into page
 * grids, tab items and a root grid that becomes the window content. The same partial class also
 * declares the nested row types, structs and enums that the window's logic uses. The control
 * fields stay null until InitializeComponent runs, so it must be called before any code touches
 * them. Pages are added to the tab control in the same order as the ScopeTabPage values.
 */
namespace SSDScopeApp
{
    using System.Threading;
    using System.Windows;
    using System.CodeDom.Compiler;
    using System.Windows.Controls;
    using System.Windows.Diagnostics;
    using System.Windows.Threading;
    using System.Windows.Shapes;
    using System.Net.NetworkInformation;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using System.Management;
    using System.IO.Compression;
    using TSDeviceInfoLib;
    using System.Windows.Markup;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Windows.Media.Animation;
    using System.Security.Principal;
    using Control = System.Windows.Controls.Control;
    using MahApps.Metro.Controls;
    using System.Drawing;
    using RoboSharp;
    using Microsoft.Win32.TaskScheduler;
    using System.Windows.Interop;
    using System.Windows.Forms;
    using FontAwesome.WPF;
    using static Helper.RaidHelper;
    using System.Windows.Shell;
    using System.Windows.Media.Effects;
    using Microsoft.AppCenter.Crashes;
    using System.Reflection.Emit;
    using System.Windows.Automation.Peers;
    using System.ServiceProcess;
    using System.Xml.Serialization;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter;
    using Application = System.Windows.Application;
    using MessageBox = System.Windows.MessageBox;


    public partial class MainWindow : Window
	{
        /// <summary>
        /// Named after the assembly's code base, so every copy started from the same file opens the
        /// same system-wide mutex. Initial ownership is requested; MainWindow's constructor checks
        /// whether it was granted. Being static, it is created the first time MainWindow is
        /// touched.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName().CodeBase);
        /// <summary>
        /// Values 0 to 5 follow the order in which InitializeComponent adds the six tabs, so each
        /// value equals its tab's index; none is 6 and matches no tab.
        /// </summary>
        public enum ScopeTabPage { status, sysInfo, tools, sysClone, partBackup, op,none};
        /// <summary>
        /// Picks one of the three panels stacked inside ToolGrid, each of which has its own switch
        /// button; none is 3.
        /// </summary>
        public enum ToolTabPage { performance, scan, erase, none };
        /// <summary>
        /// Static, so one flag is shared by every MainWindow instance; it starts false.
        /// </summary>
        private static bool isCancelled = false;

        /// <summary>
        /// Table row for one SMART attribute; every column is held as a string, the numeric-looking
        /// ones included.
        /// </summary>
        public class Smart
        {
            public string ID { get; set; }
            public string Feature { get; set; }
            public string Content { get; set; }
            public string Current { get; set; }
            public string Worst { get; set; }
            public string Threshold { get; set; }
        }

        /// <summary>
        /// Two-column row that pairs a name with its text value.
        /// </summary>
        public class SystemInfo
        {
            public string Feature { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// Bundles several values for one clone selection change: counts, indexes and the disk
        /// number as ints, sizes and byte totals as strings.
        /// </summary>
        struct cloneSelChangeReturnStruc
        {
            public int driveCnt;
            public int sourceIdx;
            public int srcDiskNo;
            public string srcSize;
            public string destSize;
            public string srcUsedSize;
            public string srcBytes;
        }

        /// <summary>
        /// Four consecutive 32-bit fields, laid out in declared order as 16 bytes with no padding.
        /// </summary>
        public struct bridge_disk_status
        {
            public uint disk_type;
            public uint disk_state;
            public uint port_type;
            public uint reserved01;
        }

        /// <summary>
        /// Eleven items with default values 0 to 10, in the order listed.
        /// </summary>
        public enum eSystemInfoItem { User, CPU,MotherBoard,OS,OSVer, OSBase,DRAM, DRAMLeft, GraphicCard, IP, UUID };

        /// <summary>
        /// NVMe is 0 and SATA is 1.
        /// </summary>
        private enum DiskType
        {
            NVMe,
            SATA,
        }

        /// <summary>
        /// Each control field below is assigned exactly once by InitializeComponent and is set
        /// nowhere else in this file, so any read before that call sees null.
        /// </summary>
        internal System.Windows.Controls.Image TSRedHat;
        internal System.Windows.Controls.TabControl scopeTabControl;
        internal TabItem tab_status;
        internal TextBlock noDeviceWarningText;
        internal System.Windows.Controls.Button fwDownload_Btn;
        internal System.Windows.Controls.Button smartBtn;
        internal TextBlock status_PNLabel;
        internal TextBlock status_SNLabel;
        internal TextBlock status_FWLabel;
        internal System.Windows.Controls.Image product_ImgBox;
        internal System.Windows.Controls.Image product_ImgBox_default;
        internal TextBlock status_SupportInterface;
        internal TextBlock lb_CurrentInterface;
        internal TextBlock status_CurrentInterface;
        internal TextBlock lb_RaidMode;
        internal TextBlock status_RaidMode;
        internal TextBlock capacity_text;
        internal System.Windows.Controls.ProgressBar capacity_bar;
        internal System.Windows.Controls.Label capacity_Avail_label;
        internal System.Windows.Controls.Label capacity_Used_label;
        internal System.Windows.Controls.Label capacityTxt_avail;
        internal System.Windows.Controls.Label capacityTxt_used;
        internal System.Windows.Controls.Label capacityTxt_total;
        internal System.Windows.Controls.Label showRaidLable;
        /// <summary>
        /// Arc shapes come from Microsoft.Expression.Shapes; this arc and the ellipses around it
        /// all forward mouse presses to temperaturePie_MouseDown.
        /// </summary>
        internal Microsoft.Expression.Shapes.Arc progress_temperature;
        internal TextBlock temperature_text;
        internal System.Windows.Controls.Image tempWarningImg;
        internal Microsoft.Expression.Shapes.Arc progress_lifetime;
        internal TextBlock lifeTime_text;
        internal System.Windows.Controls.Image healthWarningImg;
        internal ImageAwesome tab_status_fa;
        internal TextBlock deviceTextblk;
        /// <summary>
        /// This is one of three drive pickers, for the status, tools and over-provisioning pages,
        /// and each has its own SelectionChanged handler.
        /// </summary>
        internal System.Windows.Controls.ComboBox comboBox_driveSelect_statusPage;
        internal TabItem tab_pcInfo;
        internal System.Windows.Controls.DataGrid SystemInfoGrid;
        internal System.Windows.Controls.Button OutputSIBtn;
        internal TabItem tab_tools;
        /// <summary>
        /// Holds the erase, scan and performance grids together with the drive picker and the three
        /// switch buttons. Among these grids, only ToolGrid, ToolGrid_erase and ToolGrid_scan get
        /// Loaded handlers.
        /// </summary>
        internal Grid ToolGrid;
        internal Grid ToolGrid_erase;
        internal System.Windows.Controls.ComboBox comboBox_diskletter;
        internal TextBlock DownloadText;
        internal TextBlock DownloadProgressText;
        internal System.Windows.Controls.ProgressBar DownloadProgressBar;
        internal System.Windows.Controls.Button DownloadBtn;
        internal Grid ToolGrid_scan;
        internal System.Windows.Controls.Image scan_img;
        internal System.Windows.Controls.Image scan_gif;
        internal TextBlock scanPerText;
        internal System.Windows.Controls.ProgressBar scanPerBar;
        internal System.Windows.Controls.Button quickBtn;
        internal System.Windows.Controls.Button fullBtn;
        internal Grid ToolGrid_performance;
        internal System.Windows.Controls.Image performance_img;
        internal System.Windows.Controls.Image performance_gif;
        internal TextBlock SeqReadText;
        internal TextBlock SeqWriteText;
        internal TextBlock SeqReadSpeed;
        internal System.Windows.Controls.Button SpeedTestBtn;
        internal TextBlock RanReadSpeed;
        internal TextBlock SeqWriteSpeed;
        internal TextBlock RanWriteSpeed;
        internal System.Windows.Controls.ComboBox comboBox_driveSelect_toolsPage;
        internal System.Windows.Controls.Button ToolTabBtn_performance;
        internal System.Windows.Controls.Button ToolTabBtn_scan;
        internal System.Windows.Controls.Button ToolTabBtn_erase;
        internal TabItem tab_clone;
        internal Grid tab_clone_grid;
        internal StackPanel diskpart;
        internal System.Windows.Controls.ComboBox target_list;
        internal System.Windows.Controls.CheckBox OSonly;
        internal System.Windows.Controls.CheckBox ExtendDisk;
        internal TextBlock SrcInfo;
        internal TextBlock DestInfo;
        internal System.Windows.Controls.Button DoCloneBtn;
        internal System.Windows.Controls.Button StopCloneBtn;
        internal TextBlock Clone_Time;
        internal System.Windows.Controls.ProgressBar Clone_Progress;
        internal TextBlock Progress_Text;
        internal ImageAwesome tab_clone_fa;
        internal TabItem tab_part_backup;
        internal Grid tab_part_backup_grid;
        internal System.Windows.Controls.Button part_refresh_btn;
        internal TextBlock disk_num;
        internal StackPanel part;
        internal StackPanel dest_part;
        internal System.Windows.Controls.Button UpButton;
        internal System.Windows.Controls.Button DownButton;
        internal System.Windows.Controls.ComboBox part_target_list;
        internal System.Windows.Controls.CheckBox part_ExtendDisk;
        internal System.Windows.Controls.Button part_DoCloneBtn;
        internal System.Windows.Controls.Button part_StopCloneBtn;
        internal TextBlock part_Clone_Time;
        internal System.Windows.Controls.ProgressBar part_Clone_Progress;
        internal TextBlock part_Progress_Text;
        /// <summary>
        /// MahApps ProgressRing. It is the last child added to the partition page grid, so it draws
        /// over earlier children in the same cell.
        /// </summary>
        internal ProgressRing part_process;
        internal ImageAwesome tab_part_backup_fa;
        internal TabItem tab_overprovision;
        internal Grid OPpage;
        internal System.Windows.Controls.RadioButton OPDefault;
        internal System.Windows.Controls.RadioButton OPCustom;
        internal Grid OPSliderGrid;
        /// <summary>
        /// The only child of OPSliderGrid.
        /// </summary>
        internal Slider OPSlider;
        internal System.Windows.Controls.Button OPBtn;
        internal System.Windows.Controls.ComboBox comboBox_driveSelect_OPPage;
        /// <summary>
        /// Title bar controls, added straight to the root grid rather than to any tab.
        /// </summary>
        internal System.Windows.Controls.Button closeWindowBtn;
        internal System.Windows.Controls.Button minimizeWindowBtn;
        internal System.Windows.Controls.Button RefreshBtn;
        internal System.Windows.Controls.Button titleLink_setting;
        internal System.Windows.Controls.Button titleLink_about;
        internal System.Windows.Controls.Button titleLink_help;

        /// <summary>
        /// Appends in argument order, so with equal ZIndex a later child draws on top of earlier
        /// ones in the same cell. WPF throws InvalidOperationException if a child already has a
        /// logical parent, so each control may be passed only once.
        /// </summary>
        private static void AddChildren(System.Windows.Controls.Panel panel, params UIElement[] children)
        {
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
        }

        /// <summary>
        /// Window-level Closed, ContentRendered and Loaded handlers are subscribed before any
        /// control exists. Each page is built bottom-up: controls are created and wired, added to
        /// their page grid, and the grid is set as the tab content. The clone and partition pages
        /// nest an inner grid inside an outer one that carries the Loaded handler. Only the status,
        /// clone and partition tabs get an ImageAwesome header. The temperature pie parts and
        /// healthWarningImg share one MouseDown handler. Content is assigned last, so the finished
        /// tree joins the window in one step.
        /// </summary>
        public void InitializeComponent()
        {
            Closed += MainWindowClosed;
            ContentRendered += Window_ContentRendered;
            Loaded += Window_Loaded;

            var rootGrid = new Grid();

            TSRedHat = new System.Windows.Controls.Image();
            TSRedHat.MouseLeftButtonDown += TSRedHat_MouseLeftButtonDown;

            var logoPanel = new StackPanel();
            logoPanel.MouseLeftButtonDown += TSRedHat_MouseLeftButtonDown;

            scopeTabControl = new System.Windows.Controls.TabControl();
            scopeTabControl.SelectionChanged += scopeTabControl_SelectionChanged;

            // Status page
            tab_status = new TabItem();
            var statusGrid = new Grid();
            statusGrid.Loaded += Grid_Status_Loaded;
            noDeviceWarningText = new TextBlock();
            fwDownload_Btn = new System.Windows.Controls.Button();
            fwDownload_Btn.Click += fwDownload_Btn_Click;
            smartBtn = new System.Windows.Controls.Button();
            smartBtn.Click += smartBtn_Click;
            status_PNLabel = new TextBlock();
            status_SNLabel = new TextBlock();
            status_FWLabel = new TextBlock();
            product_ImgBox = new System.Windows.Controls.Image();
            product_ImgBox_default = new System.Windows.Controls.Image();
            status_SupportInterface = new TextBlock();
            lb_CurrentInterface = new TextBlock();
            status_CurrentInterface = new TextBlock();
            lb_RaidMode = new TextBlock();
            status_RaidMode = new TextBlock();
            capacity_text = new TextBlock();
            capacity_bar = new System.Windows.Controls.ProgressBar();
            capacity_Avail_label = new System.Windows.Controls.Label();
            capacity_Used_label = new System.Windows.Controls.Label();
            capacityTxt_avail = new System.Windows.Controls.Label();
            capacityTxt_used = new System.Windows.Controls.Label();
            capacityTxt_total = new System.Windows.Controls.Label();
            showRaidLable = new System.Windows.Controls.Label();
            var temperatureOuterPie = new Ellipse();
            temperatureOuterPie.MouseDown += temperaturePie_MouseDown;
            progress_temperature = new Microsoft.Expression.Shapes.Arc();
            progress_temperature.MouseDown += temperaturePie_MouseDown;
            var temperatureInnerPie = new Ellipse();
            temperatureInnerPie.MouseDown += temperaturePie_MouseDown;
            temperature_text = new TextBlock();
            temperature_text.MouseDown += temperaturePie_MouseDown;
            tempWarningImg = new System.Windows.Controls.Image();
            tempWarningImg.MouseDown += temperaturePie_MouseDown;
            progress_lifetime = new Microsoft.Expression.Shapes.Arc();
            lifeTime_text = new TextBlock();
            healthWarningImg = new System.Windows.Controls.Image();
            healthWarningImg.MouseDown += temperaturePie_MouseDown;
            tab_status_fa = new ImageAwesome();
            deviceTextblk = new TextBlock();
            comboBox_driveSelect_statusPage = new System.Windows.Controls.ComboBox();
            comboBox_driveSelect_statusPage.SelectionChanged += selectedDriveChanged;
            AddChildren(statusGrid, noDeviceWarningText, fwDownload_Btn, smartBtn, status_PNLabel, status_SNLabel, status_FWLabel,
                product_ImgBox, product_ImgBox_default, status_SupportInterface, lb_CurrentInterface, status_CurrentInterface,
                lb_RaidMode, status_RaidMode, capacity_text, capacity_bar, capacity_Avail_label, capacity_Used_label,
                capacityTxt_avail, capacityTxt_used, capacityTxt_total, showRaidLable, temperatureOuterPie, progress_temperature,
                temperatureInnerPie, temperature_text, tempWarningImg, progress_lifetime, lifeTime_text, healthWarningImg,
                deviceTextblk, comboBox_driveSelect_statusPage);
            tab_status.Header = tab_status_fa;
            tab_status.Content = statusGrid;

            // System information page
            tab_pcInfo = new TabItem();
            tab_pcInfo.Loaded += tab_pcInfo_Loaded;
            var pcInfoGrid = new Grid();
            pcInfoGrid.Loaded += Grid_PCInfo_Loaded;
            SystemInfoGrid = new System.Windows.Controls.DataGrid();
            OutputSIBtn = new System.Windows.Controls.Button();
            OutputSIBtn.Click += OutputSIBtn_Click;
            AddChildren(pcInfoGrid, SystemInfoGrid, OutputSIBtn);
            tab_pcInfo.Content = pcInfoGrid;

            // Tools page
            tab_tools = new TabItem();
            ToolGrid = new Grid();
            ToolGrid.Loaded += ToolGrid_Loaded;
            ToolGrid.LayoutUpdated += ToolGrid_LayoutUpdated;

            ToolGrid_erase = new Grid();
            ToolGrid_erase.Loaded += ToolGrid_erase_Loaded;
            comboBox_diskletter = new System.Windows.Controls.ComboBox();
            comboBox_diskletter.SelectionChanged += ComboBox_diskletter_SelectionChanged;
            DownloadText = new TextBlock();
            DownloadProgressText = new TextBlock();
            DownloadProgressBar = new System.Windows.Controls.ProgressBar();
            DownloadBtn = new System.Windows.Controls.Button();
            DownloadBtn.Click += DownloadBtn_Click;
            AddChildren(ToolGrid_erase, comboBox_diskletter, DownloadText, DownloadProgressText, DownloadProgressBar, DownloadBtn);

            ToolGrid_scan = new Grid();
            ToolGrid_scan.Loaded += ToolGrid_scan_Loaded;
            scan_img = new System.Windows.Controls.Image();
            scan_gif = new System.Windows.Controls.Image();
            scanPerText = new TextBlock();
            scanPerBar = new System.Windows.Controls.ProgressBar();
            quickBtn = new System.Windows.Controls.Button();
            quickBtn.Click += QuickBtn_Click;
            fullBtn = new System.Windows.Controls.Button();
            fullBtn.Click += FullBtn_Click;
            AddChildren(ToolGrid_scan, scan_img, scan_gif, scanPerText, scanPerBar, quickBtn, fullBtn);

            ToolGrid_performance = new Grid();
            performance_img = new System.Windows.Controls.Image();
            performance_gif = new System.Windows.Controls.Image();
            SeqReadText = new TextBlock();
            SeqWriteText = new TextBlock();
            SeqReadSpeed = new TextBlock();
            SpeedTestBtn = new System.Windows.Controls.Button();
            SpeedTestBtn.Click += SpeedTestBtn_Click;
            RanReadSpeed = new TextBlock();
            SeqWriteSpeed = new TextBlock();
            RanWriteSpeed = new TextBlock();
            AddChildren(ToolGrid_performance, performance_img, performance_gif, SeqReadText, SeqWriteText, SeqReadSpeed,
                SpeedTestBtn, RanReadSpeed, SeqWriteSpeed, RanWriteSpeed);

            comboBox_driveSelect_toolsPage = new System.Windows.Controls.ComboBox();
            comboBox_driveSelect_toolsPage.SelectionChanged += ComboBox_driveSelect_toolsPage_SelectionChanged;
            ToolTabBtn_performance = new System.Windows.Controls.Button();
            ToolTabBtn_performance.Click += ToolTabBtn_performance_Click;
            ToolTabBtn_scan = new System.Windows.Controls.Button();
            ToolTabBtn_scan.Click += ToolTabBtn_scan_Click;
            ToolTabBtn_erase = new System.Windows.Controls.Button();
            ToolTabBtn_erase.Click += ToolTabBtn_erase_Click;
            AddChildren(ToolGrid, ToolGrid_erase, ToolGrid_scan, ToolGrid_performance, comboBox_driveSelect_toolsPage,
                ToolTabBtn_performance, ToolTabBtn_scan, ToolTabBtn_erase);
            tab_tools.Content = ToolGrid;

            // System clone page
            tab_clone = new TabItem();
            tab_clone.Loaded += tab_clone_Loaded;
            var cloneGrid = new Grid();
            cloneGrid.Loaded += Grid_Clone_Loaded;
            tab_clone_grid = new Grid();
            diskpart = new StackPanel();
            target_list = new System.Windows.Controls.ComboBox();
            target_list.SelectionChanged += target_list_SelectionChanged;
            OSonly = new System.Windows.Controls.CheckBox();
            ExtendDisk = new System.Windows.Controls.CheckBox();
            SrcInfo = new TextBlock();
            DestInfo = new TextBlock();
            DoCloneBtn = new System.Windows.Controls.Button();
            DoCloneBtn.Click += Do_Clone;
            StopCloneBtn = new System.Windows.Controls.Button();
            StopCloneBtn.Click += Stop_Clone;
            Clone_Time = new TextBlock();
            Clone_Progress = new System.Windows.Controls.ProgressBar();
            Progress_Text = new TextBlock();
            AddChildren(tab_clone_grid, diskpart, target_list, OSonly, ExtendDisk, SrcInfo, DestInfo, DoCloneBtn, StopCloneBtn,
                Clone_Time, Clone_Progress, Progress_Text);
            cloneGrid.Children.Add(tab_clone_grid);
            tab_clone_fa = new ImageAwesome();
            tab_clone.Header = tab_clone_fa;
            tab_clone.Content = cloneGrid;

            // Partition backup page
            tab_part_backup = new TabItem();
            tab_part_backup.Loaded += tab_part_backup_Loaded;
            var partBackupGrid = new Grid();
            partBackupGrid.Loaded += Grid_Part_Backup_Loaded;
            tab_part_backup_grid = new Grid();
            part_refresh_btn = new System.Windows.Controls.Button();
            part_refresh_btn.Click += part_refresh_click;
            disk_num = new TextBlock();
            part = new StackPanel();
            dest_part = new StackPanel();
            UpButton = new System.Windows.Controls.Button();
            UpButton.Click += UpButton_Click;
            DownButton = new System.Windows.Controls.Button();
            DownButton.Click += DownButton_Click;
            part_target_list = new System.Windows.Controls.ComboBox();
            part_target_list.DropDownOpened += part_dropdown_opened;
            part_target_list.SelectionChanged += part_target_list_SelectionChanged;
            part_ExtendDisk = new System.Windows.Controls.CheckBox();
            part_ExtendDisk.Checked += NtfsCheckBox_Checked;
            part_DoCloneBtn = new System.Windows.Controls.Button();
            part_DoCloneBtn.Click += part_Do_Clone;
            part_StopCloneBtn = new System.Windows.Controls.Button();
            part_StopCloneBtn.Click += part_Stop_Clone;
            part_Clone_Time = new TextBlock();
            part_Clone_Progress = new System.Windows.Controls.ProgressBar();
            part_Progress_Text = new TextBlock();
            part_process = new ProgressRing();
            AddChildren(tab_part_backup_grid, part_refresh_btn, disk_num, part, dest_part, UpButton, DownButton, part_target_list,
                part_ExtendDisk, part_DoCloneBtn, part_StopCloneBtn, part_Clone_Time, part_Clone_Progress, part_Progress_Text,
                part_process);
            partBackupGrid.Children.Add(tab_part_backup_grid);
            tab_part_backup_fa = new ImageAwesome();
            tab_part_backup.Header = tab_part_backup_fa;
            tab_part_backup.Content = partBackupGrid;

            // Over-provisioning page
            tab_overprovision = new TabItem();
            OPpage = new Grid();
            OPDefault = new System.Windows.Controls.RadioButton();
            OPDefault.Click += OPMode_click;
            OPCustom = new System.Windows.Controls.RadioButton();
            OPCustom.Click += OPMode_click;
            OPSliderGrid = new Grid();
            OPSlider = new Slider();
            OPSliderGrid.Children.Add(OPSlider);
            OPBtn = new System.Windows.Controls.Button();
            OPBtn.Click += OPBtn_Click;
            comboBox_driveSelect_OPPage = new System.Windows.Controls.ComboBox();
            comboBox_driveSelect_OPPage.SelectionChanged += ComboBox_driveSelect_OPPage_SelectionChanged;
            AddChildren(OPpage, OPDefault, OPCustom, OPSliderGrid, OPBtn, comboBox_driveSelect_OPPage);
            tab_overprovision.Content = OPpage;

            scopeTabControl.Items.Add(tab_status);
            scopeTabControl.Items.Add(tab_pcInfo);
            scopeTabControl.Items.Add(tab_tools);
            scopeTabControl.Items.Add(tab_clone);
            scopeTabControl.Items.Add(tab_part_backup);
            scopeTabControl.Items.Add(tab_overprovision);

            // Title bar
            closeWindowBtn = new System.Windows.Controls.Button();
            closeWindowBtn.Click += closeWindowBtn_Click;
            minimizeWindowBtn = new System.Windows.Controls.Button();
            minimizeWindowBtn.Click += minimizeWindowBtn_Click;
            RefreshBtn = new System.Windows.Controls.Button();
            RefreshBtn.Click += RefreshBtn_Click;
            titleLink_setting = new System.Windows.Controls.Button();
            titleLink_setting.Click += titleLink_setting_Click;
            titleLink_about = new System.Windows.Controls.Button();
            titleLink_about.Click += titleLink_about_Click;
            titleLink_help = new System.Windows.Controls.Button();
            titleLink_help.Click += titleLink_help_Click;

            AddChildren(rootGrid, TSRedHat, logoPanel, scopeTabControl, closeWindowBtn, minimizeWindowBtn, RefreshBtn,
                titleLink_setting, titleLink_about, titleLink_help);
            Content = rootGrid;
        }
    }
}
