/*
 * Holds the application's shared state as public static fields on global_var, plus
 * Galvonia_disk_information, a per-drive record of the same kinds of values. The drive view reads
 * disk_list, disk_key_list, TSSSDList and CrystalInfo to find a drive. It passes xmlData, the
 * product lists, FW_UID and appPath into the drive-info parser. The fixed arrays have 16 slots, so
 * indexes into them must stay below 16. The class has no locking of its own.
 */
using Common;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Windows;
using GetDriveInfo;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using SSDScopeApp.Pages;


namespace SSDScopeApp
{
    /// <summary>
    /// Every member is static, so all pages and workers share a single copy for the life of the
    /// process.
    /// </summary>
    public class global_var
    {
        //--- SETTING ---
        public static string OSVer;
        public static bool OS64Bit;

        //--- General ---
        public static PageType selectedPage = PageType.None;
        // general flag
        public static bool find_dev = false;
        public static bool toolUpdate = false;
        public static bool NetWorkStatus = false;

        //-- disk_list and Galvonia SSD List already include external Drive --
        public static string[] disk_list = new string[16];
        /// <summary>
        /// Runs parallel to disk_list: the drive view uses the same index to take a key from this
        /// array and then looks that key up in CrystalInfo.
        /// </summary>
        public static string[] disk_key_list = new string[16];
        /// <summary>
        /// Drive names shown in RemoteDriveInfo's list. Null slots are skipped, and the text before
        /// the first space is used as the drive token.
        /// </summary>
        public static string[] TSSSDList = new string[16];

        // database name
        public static string Database_Name = "Scope_database.db";

        public static List<string> TS_disk_sn_list = new List<string>();
        /// <summary>
        /// Keyed by disk_key_list entries. RemoteDriveInfo also scans the values by PhysicalDrive
        /// to decide whether a drive is NVMe, and reads Interface as a fallback for the supported
        /// interface.
        /// </summary>
        public static Dictionary<string, CrystalDiskInfo> CrystalInfo = new Dictionary<string, CrystalDiskInfo>();
        public static List<Galvonia_disk_information> galvonia_disk = new List<Galvonia_disk_information>();
        
        public static string lockMSG = "";

        public static string xmlName, xmlPath;
        /// <summary>
        /// Passed unchanged to DefinedSetting, together with the product lists and FW_UID, when
        /// SMART rows are built.
        /// </summary>
        public static string xmlData;
        /// <summary>
        /// Passed to every drive parser along with that drive's buffers.
        /// </summary>
        public static string appPath;
        public static bool settingIsShow;
        public static bool aboutIsShow;
        
        public static int selectIndex;
        public static string selectItem;
        public static string phy_disk;
        public static string deviceType;
        public static string diskFreeSpace;
        public static string diskTotalSpace;
        public static string diskUsedSpace;
        public static bool statusPageLoadingFlag = false;
        public static bool statusPageUpdateFlag = false;
        public static bool PTPageUpdateFlag = false;
        public static bool erasePageUpdateFlag = false;
        public static bool scanPageUpdateFlag = false;
        public static bool fwPageUpdateFlag = false;
        public static bool marketPageUpdateFlag = false;
        public static bool hwpurgePageUpdateFlag = false;

        public static string str_model;
        public static string str_controller;
        public static string str_FW;
        public static string str_SN;
        public static string str_SupportInterface;
        public static string str_CurrentInterface;
        public static ulong MaxLBA;
        public static bool isNVMeDrive = false;
        public static bool isServerScanDisk = false;
        public static bool isNewFWavailable;
        /// <summary>
        /// Global 512-byte identify and SMART buffers. RemoteDriveInfo keeps its own instance
        /// buffers of the same size and does not write to these.
        /// </summary>
        public static byte[] buf_id = new byte[512];
        public static byte[] buf_smart = new byte[512];

        /// <summary>
        /// Passed to DefinedSetting by value. Like any static array field, they stay null until
        /// something assigns them.
        /// </summary>
        public static string[] SLCProductList;
        public static string[] TLCProductList;
        public static string Health;
        public static string HealthType;
        public static string TotalBadBlock;

        public static bool GetSettingFlag;
        public static bool switchToUpdatePageFlag = false;
        public static string toolType;
        public static string toolVer;
        public static string xmlVer;

        public static string EraseType;
        public static string scanType;
        public static string scanError;
        public static bool scanStopFlag;
        public static bool scanComplete;

        public static double SPseqRead, SPseqWrite, SPrandRead, SPrandWrite;
        public static int SPisCancel;
        public static bool SPComplete;

        public static bool TRIMEnable;

        public static string FWDownloadURL;
        public static string FWDownloadPath;
        public static bool FWDownloadFlag;
        public static bool cloneFlag;
        public static bool cloneStatusFlag;
        public static bool bIsMinimized;
        //0: stop
        //1: Started, perform schetask
        //2: UEFIm2 only OSEXT working
        //4: UEFIR2 only OSEXT working
        public static int   cloneWorkingFlag = 0; //0: stop, 1: Started, perform schetask    
        
        // 0: reset
        // 1: OSONLY clone finish, need to run reboot() in common.cs
        // 2: OSONLYFlag 1 writeRebootSchetask() Done
        public static int cloneOSOnlyFlag = 0;
        public static int cloneExtendDiskFlag = 0;
        public static bool cloneCompleteFlag = false;

        //--- Quick Health Check ---
        //health_threshold.ini path; App file path + health_thresold.ini
        public static string InifilePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + "health_threshold.ini";
        public static string gPN = "";
        public static int gMaxEraseCounts = 0;
        public static int AveEraseCounts = 0;
        public static int ValidSpareBlocks = 0;
        public static int BadSpareBlocks_Start = 0;
        public static int BadSpareBlocks_End = 0;

        // Notify Delegate to health check (BGScan) and setting view
        public delegate void updateNotifyDelegate(bool forHealthCheck);
        /// <summary>
        /// Stays null until a handler is assigned, and invoking it while null throws
        /// NullReferenceException. The bool argument says whether the notification is for the
        /// health check.
        /// </summary>
        public static updateNotifyDelegate updateBalloonNotify;
        
        //--- Galvonia Market ---
        public static bool bIsNeedUpdateSignalLight = false;

        // Device Lock
        public static string DevLock = "";

        // Current SelectDev NVMe flag
        public static bool isCurrentDevNVMe = false;

        //--- GoogleTracker ---
        public static GoogleTracker Gtracker;

        //System Clone FW autoload.
        public static string cloneVer = "";
        /// <summary>
        /// Sixteen-slot arrays whose elements stay null until they are filled.
        /// </summary>
        public static string[] standard_product = new string[16];
        public static string[] customized_product = new string[16];

        //content
        public static string[] smart_list = new string[16];
        public static string[] smart_id = new string[16];
        public static string[] smart_feature = new string[16];
        public static string[] smart_content = new string[16];
        /// <summary>
        /// Passed to DefinedSetting when the drive view builds its SMART rows.
        /// </summary>
        public static string[] FW_UID = new string[16];

        //Notification timer
        public static System.Windows.Forms.Timer notify_timer;

        /// <summary>
        /// Both lists start with three false entries, so a position-by-position comparison of the
        /// two finds no difference until one of them is updated.
        /// </summary>
        public static List<bool> SettingCompare_before = new List<bool>() { false, false, false };
        public static List<bool> SettingCompare_after = new List<bool>() { false, false, false };

        public static bool serverIsOn = false;
        /// <summary>
        /// A null address and port -1 stand for "not set" until a server endpoint is stored.
        /// </summary>
        public static IPAddress ServerIP = null;
        public static Int32 ServerPort = -1;
        public static string sSecretKey = "KEY_HERE";
        
        public static string clientIP = "";
        public static string clientPort = "";

        //Send server command for client
        public static string[] content = { "", "", "", "", "", "", "", "" };
        public static bool isClientConnected = false;
        public static bool isCommandSuccess = false;
        public static int waitTime = 180;
        
        // container for Client socket
        public static Socket client = null;

        // container for Server socket
        public static Socket listener = null;

        //--- Layout List ---
        public static SSDScopeApp.Pages.LayoutList layout;
    }

    /// <summary>
    /// Per-drive record holding the same kinds of values that global_var keeps for the current
    /// drive, plus block, erase-count and temperature fields. Records are collected in
    /// global_var.galvonia_disk.
    /// </summary>
    public class Galvonia_disk_information
    {
        public string phy_disk;
        public string disk_letter;
        public string deviceType;
        public string diskFreeSpace;
        public string diskTotalSpace;
        public string diskUsedSpace;
        public double diskUsedSpacePercentage;
        public string EraseType;
        public bool isNVMeDrive;
        public string server_ip;
        
        public string str_model;
        public string str_controller;
        public string str_FW;
        public string str_SN;
        public string str_SupportInterface;
        public string str_CurrentInterface;
        public ulong MaxLBA;
        public bool isNewFWavailable;
        /// <summary>
        /// Same sizes as the global counterparts: 512-byte buffers and 16-slot arrays. The field
        /// initializers run for each instance, so records never share these arrays.
        /// </summary>
        public byte[] buf_id = new byte[512];
        public byte[] buf_smart = new byte[512];
        public string[] smart_list = new string[16];
        public string[] smart_id = new string[16];
        public string[] smart_feature = new string[16];
        public string[] smart_content = new string[16];
        public string Health;
        public string HealthType;
        public string TotalBadBlock;
        public string bad_block;
        public string last_bad_block;
        public string spare_block;
        public string total_erase_count;
        public string max_erase_count;
        public string average_erase_count;
        public string temperature;
    }
}
