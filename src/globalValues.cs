using System;
using System.Collections.Generic;

namespace SSDScopeApp
{
    /// <summary>
    /// App-wide state shared by all pages as static fields. Nothing here locks, so access is not
    /// synchronized.
    /// </summary>
    public class globalValues
    {
        public static GoogleTracker Gtracker;
        public static GoogleTracker_GA4 GA4tracker;
        /// <summary>
        /// Parameters of the next GA4 event; trackEventAsync sends and clears them, so it is a field
        /// passed by ref.
        /// </summary>
        public static Dictionary<string, string> parameters = new Dictionary<string, string>();
        public static XmlInfo XMLInfo = new XmlInfo();
        public static string APPVersion = string.Empty;
        public static bool statusPageLoading_flag = false;
        public static bool isOtherProcessing = false;
        public static string xmlPath = string.Empty;
        public static string sSecretKey = "YOUR_SECRET_KEY";
        public static string xmlContent = string.Empty;
        public static string currentDeviceName = string.Empty;
        public static int driveSelectedIdx = 0;
        public static List<string> displayNameList = new List<string>();
        public static List<TSDevice> TsDeviceList = new List<TSDevice>();
        public static List<String> notSupportModelList = new List<string>();
        public static string[] xml_SLCProductList;
        public static string[] xml_TLCProductList;
        /// <summary>
        /// Sixteen slots, the same count as the SMART tables in SynchronousSocketListener.
        /// </summary>
        public static string[] xml_standard_product = new string[16];
        public static string[] xml_customized_product = new string[16];
        public static string[] xml_smart_list = new string[16];
        public static string[] xml_FW_UID = new string[16];
        public static Dictionary<string, string> firmwareAvailableDict = new Dictionary<string, string>();
        public static bool setting_TRIM = false;
        public static bool setting_Min = false;
        public static bool setting_AutoStart = false;
        /// <summary>
        /// Health notification is on by default, and the other settings start off.
        /// </summary>
        public static bool setting_healthNotify = true;

        public static Dictionary<string, string> systemInfoDict = new Dictionary<string, string>();
        public static Dictionary<string, string> devIDDict = new Dictionary<string, string>();
        public static Dictionary<string, string> devSMARTDict = new Dictionary<string, string>();
        /// <summary>
        /// Ends in "/" so a file name can be appended directly.
        /// </summary>
        public static string AWSFileFolder = "SSDScope/windows/";
    }
}
