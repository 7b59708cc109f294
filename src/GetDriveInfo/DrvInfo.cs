/*
 * Reads and decodes drive identity and health data on Windows. DiskData copies cached 512-byte
 * identify and SMART tables, and Parse_DiskData decodes them into model, firmware, serial,
 * capacity, interface and controller. NVMe drives use Parse_NVMeDiskData, and Parse_PCIeDiskData
 * finds the PCIe controller and link rate through WMI and PCIe configuration reads. DefinedSetting
 * loads per-controller SMART definitions from XML, then SeparatSmartValue turns the SMART table
 * into parallel id, feature and content arrays. PeriodicMonitorDevice then copies health figures
 * into shared global_var fields. Smaller helpers report OS bitness and version, network
 * reachability and a drive list with letters, and progress goes to the shared Common_Function log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management; //Require add 'using System.Management' reference.
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Ini;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SSDScopeApp;

using Microsoft.Win32;
using PCIE_Information;

namespace GetDriveInfo
{
    /// <summary>
    /// Each parse method takes buffers and returns its results through ref parameters; state shared
    /// across calls lives in global_var. The instance fields are OS64Bit, two registered message
    /// ids and the helper objects below.
    /// </summary>
    public class DrvInfo
    {
        #region  變數宣告
        private const int GWL_STYLE = (-16);  //視窗id
        private const int WS_VISIBLE = 268435456;  // Window handle is visable
        private const int WM_CLOSE = 16;           // set window close
        /// <summary>
        /// Set by OSBitsInfo; it stays false until that method has run.
        /// </summary>
        private bool OS64Bit;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process of the
        /// session, so these ids can be exchanged with other windows; the call runs once per
        /// DrvInfo instance, at construction.
        /// </summary>
        private UInt32 MSG_SC = RegisterWindowMessage("IPC_MESSAGE");
        private UInt32 WM_SHOWINSTANCE = RegisterWindowMessage("WM_SHOWINSTANCE");

        /// <summary>
        /// Shared helper used here for process logging, looking up a drive letter's physical drive
        /// number, and opening NVMe handles.
        /// </summary>
        private Common.Common_Function common = new Common.Common_Function();
        private Ini.IniFile set = new Ini.IniFile();

        /// <summary>
        /// Used by Find_PCIeDiskBus to read PCIe configuration data for a bus, device and function
        /// triple.
        /// </summary>
        private PCIE_Information.PCIe_Info PCIe_info = new PCIE_Information.PCIe_Info();
        #endregion

        #region  硬體apAPI
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool MoveWindow(IntPtr hwnd, int x, int y, int cx, int cy,
                                              bool repaint);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongA", SetLastError = true)]
        private static extern long SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "PostMessageA", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hwnd, uint Msg, long wParam,
                                               long lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Returns the number of characters written, or 0 when the system has no WOW64 directory;
        /// OSBitsInfo uses that 0 to detect 32-bit Windows.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern int GetSystemWow64Directory([In, Out] char[] lpBuffer,
                                                         [MarshalAs(UnmanagedType.U4)] uint size);

        /// <summary>
        /// These native copies do no bounds checking, so dest and src must each hold at least count
        /// bytes; every caller here copies 512 bytes.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(byte[] dest, byte[] src, int count);

        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MemSet(byte[] dest, int c, int count);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

        [DllImport("kernel32")]
        private static extern uint GetSystemDirectory([Out]StringBuilder lpBuffer, uint uSize);


        #endregion
        #region //取得電腦執行檔所在位置


        /// <summary>
        /// Also returns, through AppPath, the folder that holds the running assembly; after the
        /// call the return value and OS64Bit agree.
        /// </summary>
        public bool OSBitsInfo(ref string AppPath)
        {
            // The size passed to the API equals this array's length, so the call cannot write past
            // the buffer.
            char[] WinPath = new char[256];


            int OS = GetSystemWow64Directory(WinPath, (uint)WinPath.Length);
            AppPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (OS != 0)//32位元回傳0；64位元回傳32
            {
                OS64Bit = true;
            }
            else
            {
                OS64Bit = false;
            }
            return OS64Bit;
        }

        /// <summary>
        /// Queries WMI for Win32_OperatingSystem and returns Caption, a space, and CSDVersion when
        /// that is present. With no rows the result is the empty string; with several rows the last
        /// one wins because osName is reset on each pass.
        /// </summary>
        public string OSVerInfo()
        {
            string osName = "";
            //取得和系統相關的資訊
            ManagementObjectSearcher query = new ManagementObjectSearcher(@"root\CIMV2",
                   "SELECT * FROM Win32_OperatingSystem");
            ManagementObjectCollection queryCollection = query.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                osName = "";
                // The trailing space is kept even when CSDVersion is null.
                osName = mo["Caption"].ToString() + " ";
                if (mo["CSDVersion"] != null)
                    osName += mo["CSDVersion"].ToString();
            }

            return osName;
        }


        #endregion

        #region connection check

        /// <summary>
        /// Runs two checks: a cheap local test that some interface is up, then a real TCP connect
        /// to port 80 of a fixed host. Returns true only if that connection opens; any exception,
        /// such as a name lookup failure, a refusal or a timeout, is swallowed and reported as
        /// false.
        /// </summary>
        public bool ConnectionExists()
        {
            common.writeProcessLog("ConnectionExists() - Check network status" + "\n");
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            try
            {
                
                // The client is closed at once; only the success of the constructor's connect
                // matters.
                new TcpClient("www.drive-vendor.example", 80).Close();
                common.writeProcessLog("ConnectionExists() - Check network is connecting" + "\n");
                return true;
            }
            catch
            {
                common.writeProcessLog("ConnectionExists() - Check network isn't connecting" + "\n");
                return false;
            }
        }
        #endregion
        #region //擷取硬碟裝置資訊
        /// <summary>
        /// 將擷取到的硬碟清單資訊代換參設值丟回去做解析(ex: // \\.\PHYSICALDRIVE0-TS120GMTS820S)
        /// </summary>
        /// <param name="disk_list"></param>
        /// <returns></returns>
        public string[] Show_SSDList(ref string[] disk_list) //取得硬碟清單
        {
            // Each entry has the form "<device>-<model>", e.g. "\\.\PHYSICALDRIVE0-TS120GMTS820S",
            // which becomes "TS120GMTS820S (C:D:)" when letters C and D map to drive 0. d_list
            // holds at most 32 entries; a 33rd throws IndexOutOfRangeException. The array is
            // trimmed to the real count at the end.
            int index = 0;
            string[] d_list = new string[32];

            foreach (string s in disk_list)
            {
                string driveLetters = " (";
                // The device part ends at the first "-"; an entry without "-" makes IndexOf return
                // -1, and Substring then throws.
                string st = s.Substring(0, s.IndexOf("-"));
                // RAID entries have no physical drive number, so they get no letter suffix.
                if (st == "RAID")
                {
                    driveLetters = "";
                }
                else
                {
                    // Removes the device prefix to leave the number, e.g. "\\.\PHYSICALDRIVE3"
                    // gives 3; any other prefix leaves text that Convert.ToInt32 rejects with
                    // FormatException.
                    int driveNumber = Convert.ToInt32(st.Replace(@"\\.\PHYSICALDRIVE", ""));

                    // Scans letters C through Z and asks common.Get_Phy_num which physical drive
                    // each one is on. Every match is appended, so a drive with several partitions
                    // lists all its letters.
                    for (char dl = 'C'; dl <= 'Z'; dl++)
                    {
                        if (common.Get_Phy_num(dl) == driveNumber)
                        {
                            driveLetters += dl + ":";
                        }
                    }
                    // " (" alone is 2 characters and each letter adds 2, so a length above 3 means
                    // at least one letter was found; otherwise the suffix is dropped entirely.
                    if (driveLetters.Length > 3)
                    {
                        driveLetters += ")";
                    }
                    else
                    {
                        driveLetters = "";
                    }
                }

                // The model part is everything after the first "-", so a model that itself
                // contains "-" keeps that text.
                d_list[index] = s.Substring(s.IndexOf("-") + 1, s.Length - s.IndexOf("-") - 1) + driveLetters;
                index++;
            }

            Array.Resize(ref d_list, index);

            return d_list;
        }

        /// <summary>
        /// The supported and current interface of an ATA identify table (obj) and its model.
        /// </summary>
        public void Parse_Interface(string str_model, byte[] obj, ref string str_SupportInterface, ref string str_CurrentInterface)
        {
            /*
            * Interface
            * WORD#76 bit3:SATA 3;bit2:SATA 2;bit1:SATA 1
            */
            str_SupportInterface = "";
            // Models containing PORTABLE or ESD, in any case, are reported as USB without reading
            // the table, so obj is not read for them.
            if (str_model.ToUpper().Contains("PORTABLE") || str_model.ToUpper().Contains("ESD"))
            {
                str_SupportInterface = "USB";
                str_CurrentInterface = "USB";
            }
            else
            {
                // Byte 152 is the low byte of ATA identify word 76. Bits 3, 2 and 1 are tested
                // from the highest down, so a drive that flags both SATA-3 and SATA-2 reports
                // SATA-3. With none of them set, the support string stays empty.
                byte Support = 0x08;
                if ((obj[152] & Support) > 0)
                {
                    str_SupportInterface = "SATA-3";
                }
                else if ((obj[152] & (Support >> 1)) > 0)
                {
                    str_SupportInterface = "SATA-2";
                }
                else if ((obj[152] & (Support >> 2)) > 0)
                {
                    str_SupportInterface = "SATA-1";
                }
                common.writeProcessLog("Parse_DiskData() - Support Interface : " + str_SupportInterface + "\n");
                /* current transfer rate
                * bit1= SATA 1 Active;bit2= SATA 2 Active;bit3= SATA3 Active
                */
                str_CurrentInterface = "";
                // Byte 154 is the low byte of word 77, and bits 1–2 hold the active generation.
                // Example: 0x06 & 0x06 = 6, shifted right once gives 3, so the result is "SATA-3";
                // 0x04 gives "SATA-2".
                byte Current = 0x06;
                str_CurrentInterface = "SATA-" + ((obj[154] & Current) >> 1);
                common.writeProcessLog("Parse_DiskData() - Current Interface : " + str_CurrentInterface + "\n");
            }
        }

        /// <summary>
        /// 解析ID TABLE
        /// </summary>
        /// <param name="phyDrive"></param>
        /// <param name="buf_id"></param>
        public void Parse_DiskData(String phyDrive, Byte[] buf_id, Byte[] buf_smart, ref string str_model, ref UInt64 MaxLBA, ref string str_FW, ref string str_SN
                                 , ref string str_controller, ref string str_SupportInterface, ref string str_CurrentInterface, string AppPath)
        {
            // buf_id and buf_smart must each hold at least 512 bytes; they are copied into local
            // buffers, so parsing never writes to the caller's tables. ATA strings are stored as
            // 16-bit words with their two bytes swapped, which is why each string loop emits
            // obj[s+1] before obj[s].
            common.writeProcessLog("Parse_DiskData() - Parse Disk Data start" + "\n");
            // Parse Disk ID Data Table
            byte[] obj = new byte[512];
            byte[] smart = new byte[512];

            memcpy(obj, buf_id, 512);
            memcpy(smart, buf_smart, 512);
            /*
            * Model
            */
            str_model = "";
            // s runs 54, 56 … 92: twenty words, forty characters, covering identify words 27–46.
            for (int s = 54; s < 40 + 53; s = s + 2)
            { //54=基準位址;40代表model長度(20word)       
                str_model = str_model + Convert.ToString((char)obj[s + 1]) + Convert.ToString((char)obj[s]); //對調相鄰字組
            }
            str_model = str_model.Trim();
            common.writeProcessLog("Parse_DiskData() - model name : " + str_model + "\n");
            MaxLBA = 0;
            // Bytes 200–207, words 100–103, hold the 48-bit-addressing sector count and are
            // assembled little-endian. Example: bytes 00 10 00 00 00 00 00 00 give 0x1000 = 4096
            // sectors.
            MaxLBA = ((UInt64)(obj[200]) | ((UInt64)obj[201] << 8)
                               | ((UInt64)obj[202] << 16) | ((UInt64)obj[203] << 24)
                               | ((UInt64)obj[204] << 32) | ((UInt64)obj[205] << 40)
                               | ((UInt64)obj[206] << 48) | ((UInt64)obj[207] << 56));
            // Fallback: find the Win32_DiskDrive row whose Name equals phyDrive exactly, e.g.
            // "\\.\PHYSICALDRIVE1", and divide its byte Size by 512. A 256060514304-byte disk
            // gives 500118192. If no row matches, MaxLBA stays 0.
            if (MaxLBA == 0)
            {
                // Some device might missing max LBA in ID table. Can get from device.
                string s;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Name"] != null)
                        s = queryObj["Name"].ToString();
                    else s = "";

                    if (phyDrive == s)
                    {
                        if (queryObj["Size"] != null)
                        {
                            // Size is parsed through its string form into Int64 before the
                            // division.
                            MaxLBA = (ulong)(Convert.ToInt64(queryObj["Size"].ToString()) / 512);
                        }
                        break;
                    }
                }
            }
            /*
            * FW
            */
            str_FW = "";
            // s runs 46, 48, 50, 52: four words (23–26), eight characters.
            for (int s = 46; s < 46 + 7; s = s + 2)
            { //46=基準位址;8代表FW長度(4word)
                str_FW = str_FW + Convert.ToString((char)obj[s + 1]) + Convert.ToString((char)obj[s]); //對調相鄰字組
            }
            str_FW = str_FW.Trim();
            common.writeProcessLog("Parse_DiskData() - FW version : " + str_FW + "\n");
            /*
            * SN
            */
            str_SN = "";
            // s runs 20 … 38: ten words (10–19), twenty characters; Trim removes the space padding
            // around short serials.
            for (int s = 20; s < 20 + 19; s = s + 2)  //序號基準位址為20
            { //20=基準位址;20代表SN長度(10word)
                str_SN = str_SN + Convert.ToString((char)obj[s + 1]) + Convert.ToString((char)obj[s]); //對調相鄰字組
            }
            str_SN = str_SN.Trim();
            common.writeProcessLog("Parse_DiskData() - SN : " + str_SN + "\n");
            // Interface parsing needs the finished model string, so it must come after the model
            // loop.
            Parse_Interface(str_model, obj, ref str_SupportInterface, ref str_CurrentInterface);
            /*
            * Controller
            */
            str_controller = "";
            // The controller name is read from the SMART buffer, not the identify table. Bytes
            // 400–409 are taken in natural byte order without swapping, and a pair that is
            // entirely zero is skipped.
            for (int s = 400; s < 400 + 9; s = s + 2)
            { //400=基準位址;10代表控制器長度(5word)
                if (smart[s] != 0x00 || smart[s + 1] != 0x00)
                    str_controller = str_controller + Convert.ToString((char)smart[s]) + Convert.ToString((char)smart[s + 1]);
            }
            // A pair with only one zero byte still adds a NUL character, so NULs are removed here
            // before trimming.
            if (common.Find_Substring(str_controller, "\0"))
                str_controller = str_controller.Replace("\0", "");
            str_controller = str_controller.Trim();
            // These two model families are set to SM2232AD whatever the SMART bytes say.
            // DefinedSetting relies on this name to decode their SMART table even when no XML
            // entry exists.
            if (str_model.Contains("CF200I") || str_model.Contains("CF300"))
                str_controller = "SM2232AD";
            common.writeProcessLog("Parse_DiskData() - controller : " + str_controller + "\n");

        }

        /// <summary>
        /// NVMe counterpart of Parse_DiskData. Fields are plain ASCII at identify-controller
        /// offsets with no byte swapping; controller and interface are not set here, and
        /// Parse_PCIeDiskData supplies them instead.
        /// </summary>
        public void Parse_NVMeDiskData(string phyDrive, Byte[] buf_id, Byte[] buf_smart, ref string str_model, ref UInt64 MaxLBA, ref string str_FW, ref string str_SN, string AppPath)
        {
            common.writeProcessLog("Parse_NVMeDiskData() - Parse Disk Data start" + "\n");
            // Parse Disk ID Data Table

            System.Text.ASCIIEncoding AsciiEncoding = new System.Text.ASCIIEncoding();

            byte[] obj = new byte[512];
            byte[] smart = new byte[512];

            memcpy(obj, buf_id, 512);
            memcpy(smart, buf_smart, 512);
            /*
             * SN
             */
            str_SN = "";
            // The serial occupies bytes 4–23; reading stops at the first zero byte, so a
            // NUL-terminated serial is cut there.
            for (int s = 4; s <= 23; s++)  //序號基準位址為4
            {
                if (obj[s] == 0)
                    break;
                str_SN = str_SN + AsciiEncoding.GetString(obj, s, 1);
            }
            str_SN = str_SN.Trim();
            /*
             * Model
             */
            str_model = "";
            // The model occupies bytes 24–63 (40 characters). NULs are removed after each
            // character, so embedded NULs disappear instead of cutting the name short.
            for (int s = 24; s <= 63; s++)
            { 
                str_model = str_model + AsciiEncoding.GetString(obj, s, 1);
                str_model = str_model.Replace("\0", "");
            }
            str_model = str_model.Trim();

            /*
            * FW
            */
            str_FW = "";
            // The firmware occupies bytes 64–71, eight characters, taken one byte at a time.
            for (int s = 64; s <= 71; s = s + 1)
            { //64=基準位址;8代表FW長度
                str_FW = str_FW + AsciiEncoding.GetString(obj, s, 1);
            }
            str_FW = str_FW.Trim();
            // Capacity is not read from the NVMe identify data. It always comes from the
            // Win32_DiskDrive lookup below, Size divided by 512, and stays 0 when no row's Name
            // equals phyDrive.
            MaxLBA = 0;

            if (MaxLBA == 0)
            {
                // Some device might missing max LBA in ID table. Can get from device.
                string s;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Name"] != null)
                        s = queryObj["Name"].ToString();
                    else s = "";

                    if (phyDrive == s)
                    {
                        if (queryObj["Size"] != null)
                        {
                            MaxLBA = (ulong)(Convert.ToInt64(queryObj["Size"].ToString()) / 512);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one fixed request through ATAClass.NVMeCmdAsSCSI and returns the ten bytes at
        /// offset 496 of the reply as text with NULs removed and trimmed. Returns "" when the call
        /// returns null. Spaces are removed from the drive path before the handle is opened.
        /// </summary>
        public string GetNVMeCTL_SCSI(string physicalDrive)
        {
            physicalDrive = physicalDrive.Replace(" ", "");
            IntPtr fHandle = common.Create_NVMeHandle(physicalDrive);
            ATA.ATAClass ataClass = new ATA.ATAClass();
            // Only the bytes set below are non-zero; ATAClass defines their layout, and the values
            // are passed through unchanged.
            byte[] array = new byte[1024];
            array[0] = 194;
            array[40] = 128;
            array[48] = 64;
            array[64] = 44;
            array[65] = 1;
            array[68] = 0;

            byte[] logpage_temp = ataClass.NVMeCmdAsSCSI(fHandle, ATA.ATAClass.NVMeCmdType.NonData, array);
            // The handle is closed before the reply is examined, so it is released on both the
            // success path and the null path.
            ATA.ATAClass.CloseHandle(fHandle);

            if (logpage_temp != null)
            {
                return Encoding.UTF8.GetString(logpage_temp, 496, 10).Replace("\0", "").Trim();
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// 解析NVMe接口討的信息
        /// </summary>
        /// <param name="str_controller"></param>
        /// <param name="str_SupportInterface"></param>
        /// <param name="str_CurrentInterface"></param>
        public void Parse_PCIeDiskData(ref string str_controller, ref string str_SupportInterface, ref string str_CurrentInterface)
        {

            // Thin wrapper; the three ref values keep whatever they held when no qualifying PCIe
            // controller is found.
            Find_PCIeDiskBus(ref str_controller, ref str_SupportInterface, ref str_CurrentInterface);
        }

        /// <summary>
        /// Copies 512 bytes of the cached identify table and 512 bytes of the SMART table for
        /// diskKey from CrystalInfo into the caller's buffers. Each of those buffers must hold at
        /// least 512 bytes.
        /// </summary>
        public void DiskData(ref Byte[] buf_id, ref Byte[] buf_smart, ref Dictionary<string, CrystalDiskInfo> CrystalInfo, string diskKey, string phy_disk)
        {
            CrystalDiskInfo diskInfo;

            CrystalInfo.TryGetValue(diskKey, out diskInfo);

            memcpy(buf_id, diskInfo.ID_Table, 512);
            memcpy(buf_smart, diskInfo.SMART_Table, 512);
        }

        /// <summary>
        /// Checks that an identify table belongs to a disk-list entry. It decodes the model the
        /// same way Parse_DiskData does and compares it, case-sensitively, with the text after the
        /// first "-" in the entry.
        /// </summary>
        private bool CheckPN(byte[] buf_id, string disk_list)
        {
            common.writeProcessLog("CheckPN() - start" + "\n");
            string str_model = "";
            int namePosition = disk_list.IndexOf("-");
            // An entry with no "-", or one that starts with "-", returns false without reading
            // buf_id.
            if (namePosition > 0)
            {
                string partName = disk_list.Substring(namePosition + 1, disk_list.Length - namePosition - 1);
                for (int s = 54; s < 40 + 53; s = s + 2)
                { //54=基準位址;40代表model長度(20word)
                    str_model = str_model + Convert.ToString((char)buf_id[s + 1]) + Convert.ToString((char)buf_id[s]); //對調相鄰字組
                }
                str_model = str_model.Trim();
                common.writeProcessLog("CheckPN() - str_model " + str_model + "\n");
                if (str_model == partName)
                {
                    common.writeProcessLog("CheckPN() - str_model == PN" + "\n");
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Pure delegation: the sizes come back through the three ref strings, and the return value
        /// from Utilities.DiskSpace is passed on unchanged.
        /// </summary>
        public double DiskSpace(string SelectDisk, string phyDrv, ref string diskFreeSpace, ref string diskUsedSpace, ref string diskTotalSpace, UInt64 MAX_LBA)
        {
            return Utilities.DiskSpace(SelectDisk, phyDrv, ref diskFreeSpace, ref diskUsedSpace, ref diskTotalSpace, MAX_LBA);
        }

        /// <summary>
        /// 利用XML檔去定義其<Type>中的參數值
        /// </summary>
        /// <param name="str_controller"></param>
        /// <returns></returns>
        public bool DefinedSetting(string str_controller, string str_FW, string xmlData, string model, byte[] buf_smart, ref string[] smart_list, ref string[] smart_id, ref string[] smart_feature,
                                   ref string[] smart_content, string[] SLCProductList, string[] TLCProductList, string[] UIDList, ref string health, ref string healthType, ref string eraseType, bool isServerUsing)
        {
            // The order matters: firmware normalisation first, then the XML lookup that fills
            // smart_list and eraseType, then the health type, and SMART decoding last because it
            // needs smart_list. global_var.isNVMeDrive must already be set, since
            // SeparatSmartValue branches on it.
            common.writeProcessLog("DefinedSetting() - start" + "\n");

            // For this tool type, the firmware string is replaced by a UID when its last two
            // characters match one, so the XML lookup is keyed by that UID. str_FW is a value
            // parameter, so the caller's copy is unchanged. A firmware string shorter than two
            // characters makes Substring throw.
            if (global_var.toolType == "SSD_Scope_Pro")
            {
                foreach (string uidStr in UIDList)
                {
                    if (str_FW.Substring(str_FW.Length - 2, 2) == uidStr)
                    {
                        str_FW = uidStr;
                        break;
                    }
                }
            }

            ParseXml.ParseDefinedSetting defineClass = new ParseXml.ParseDefinedSetting();
            bool isXMLExist = defineClass.GetFunctionalData(str_controller, str_FW, ref smart_list, ref eraseType, xmlData);
            healthType = getHealthType(SLCProductList, TLCProductList, model);
            // SM2232AD is decoded from fixed offsets in SeparatSmartValue, so it proceeds even
            // without an XML entry; every other controller needs isXMLExist.
            if (isXMLExist || str_controller == "SM2232AD")
            {
                SeparatSmartValue(str_controller, buf_smart, ref smart_list, ref smart_id, ref smart_feature, ref smart_content, ref health, isServerUsing);
            }

            common.writeProcessLog("DefinedSetting() - str_controller : " + str_controller + "\n");
            if (isXMLExist)
            {
                common.writeProcessLog("DefinedSetting() - Get relative setting" + "\n");
            }
            else
            {
                common.writeProcessLog("DefinedSetting() - Doesn't get relative setting" + "\n");
            }

            return isXMLExist;
        }

        /// <summary>
        /// 取得目前顯示的裝置類型
        /// </summary>
        /// <returns></returns>
        public bool GetProductType(string[] std_product, string[] cus_product, string modelName, ref string deviceType)
        {
            // Picks the longest list entry contained in the upper-cased model, checking
            // std_product before cus_product. Example: entries "MTS8" and "MTS820" both match
            // model "TS120GMTS820S", but sorting by length puts "MTS820" first, so it wins.
            // Entries are compared as written, so only upper-case entries can match.
            common.writeProcessLog("GetProductType() - start" + "\n");
            //Perform string length sort to product array
            SortLengthArray(ref std_product);
            // Both sorts work in place, so the caller's arrays come back reordered; entries must
            // be non-null because the sort reads every Length.
            SortLengthArray(ref cus_product);

            foreach (string std_tabString in std_product)
            {
                // Contains("") is always true, so the empty-string test keeps a blank entry from
                // matching every model.
                if (modelName.ToUpper().Contains(std_tabString) && std_tabString != "" && std_tabString != null)
                {
                    deviceType = std_tabString;
                    common.writeProcessLog("GetProductType() - Device Type : " + deviceType + "\n");
                    return true;
                }

            }

            foreach (string cus_tabString in cus_product)
            {
                if (modelName.ToUpper().Contains(cus_tabString) && cus_tabString != "" && cus_tabString != null)
                {
                    deviceType = cus_tabString;
                    common.writeProcessLog("GetProductType() - Device Type : " + deviceType + "\n");
                    return true;
                }
            }

            // deviceType is cleared on a miss, so it never keeps a value from an earlier call.
            deviceType = "";
            common.writeProcessLog("GetProductType() - Device Type : " + deviceType + "\n");

            return false;
        }

        /// <summary>
        /// Insertion sort into descending length. A swap happens only when an entry is strictly
        /// longer, so entries of equal length keep their original order. Example: {"A","ABC","AB"}
        /// becomes {"ABC","AB","A"}.
        /// </summary>
        private void SortLengthArray(ref string[] Array)
        {
            //Insert sort
            for (int i = 1; i < Array.Length; i++)
            {
                for (int j = i; j > 0; j--)
                {
                    if (Array[j].Length > Array[j - 1].Length)
                    {
                        string temp = Array[j - 1];
                        Array[j - 1] = Array[j];
                        Array[j] = temp;
                    }
                    else
                    {
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// 分割Smart Table字串
        /// </summary>
        /// <param name="str_controller"></param>
        /// <param name="buf_smart"></param>
        /// <param name="smart_list"></param>
        /// <param name="smart_id"></param>
        /// <param name="smart_feature"></param>
        /// <param name="smart_content"></param>
        public void SeparatSmartValue(string str_controller, byte[] buf_smart, ref string[] smart_list, ref string[] smart_id, ref string[] smart_feature,
                                      ref string[] smart_content, ref string health, bool isServerUsing)
        {
            // Fills the parallel arrays smart_id, smart_feature and smart_content, where one index
            // means one attribute, choosing a decoder by controller name. Order matters: SM2232AD
            // and SMI2242 also contain "SM", and NVMe must win over the generic case, so all three
            // are tested before the SM/TS branch. When no branch matches, the arrays are left as
            // passed in.
            common.writeProcessLog("SeparatSmartValue() - Start" + "\n");
            int j = 0;
            // Holds one offset specification per JM output row. smart_list must be non-null even
            // for branches that ignore it, because its Length sizes this buffer.
            string[] offsetString = new string[smart_list.Length * 3];

            // Fixed layout: four attributes from fixed byte offsets, ignoring smart_list. Most
            // pairs are big-endian, e.g. byte 398 = 0x01 and byte 399 = 0x02 give 258. The power
            // cycle count is little-endian, with byte 116 high and byte 115 low.
            if (str_controller.Contains("SM2232AD"))
            {
                common.writeProcessLog("SeparatSmartValue() - controller : SM2232AD" + "\n");
                Array.Resize(ref smart_id, 4);
                Array.Resize(ref smart_feature, 4);
                Array.Resize(ref smart_content, 4);

                //smart_list
                smart_id[0] = "05";
                smart_feature[0] = "Number of Run Time Bad Blocks";
                smart_content[0] = ((buf_smart[398] << 8) + buf_smart[399]).ToString();

                smart_id[1] = "0C";
                smart_feature[1] = "Power Cycle Count";
                smart_content[1] = ((buf_smart[116] << 8) + buf_smart[115]).ToString();

                smart_id[2] = "A1";
                smart_feature[2] = "Number of Valid Spare Blocks";
                smart_content[2] = (buf_smart[400]).ToString();

                smart_id[3] = "A3";
                smart_feature[3] = "Number of Initial Invalid Blocks";
                smart_content[3] = ((buf_smart[396] << 8) + buf_smart[397]).ToString();
            }
            else if (str_controller.Contains("SMI2242"))
            {
                common.writeProcessLog("SeparatSmartValue() - controller : SMI2242" + "\n");
                Array.Resize(ref smart_id, 7);
                Array.Resize(ref smart_feature, 7);
                Array.Resize(ref smart_content, 7);

                //smart_list
                smart_id[0] = "05";
                smart_feature[0] = "Number of Run Time Bad Blocks";
                smart_content[0] = ((buf_smart[398] << 8) + buf_smart[399]).ToString();

                smart_id[1] = "0C";
                smart_feature[1] = "Power Cycle Count";
                smart_content[1] = ((buf_smart[116] << 8) + buf_smart[115]).ToString();

                smart_id[2] = "A1";
                smart_feature[2] = "Number of Valid Spare Blocks";
                smart_content[2] = ((buf_smart[418] << 8) + buf_smart[419]).ToString();

                smart_id[3] = "A3";
                smart_feature[3] = "Number of Initial Invalid Blocks";
                smart_content[3] = ((buf_smart[396] << 8) + buf_smart[397]).ToString();

                smart_id[4] = "A5";
                smart_feature[4] = "Maximum Erase Count";
                smart_content[4] = ((buf_smart[426] << 16) + (buf_smart[427] << 8) + buf_smart[428]).ToString();

                smart_id[5] = "A6";
                smart_feature[5] = "Minimum Erase Count";
                smart_content[5] = ((buf_smart[429] << 16) + (buf_smart[430] << 8) + buf_smart[431]).ToString();


                smart_id[6] = "A7";
                smart_feature[6] = "Average Erase Count";
                smart_content[6] = ((buf_smart[421] << 16) + (buf_smart[422] << 8) + buf_smart[423]).ToString();
            }
            else if (str_controller.Contains("JM"))
            {
                common.writeProcessLog("SeparatSmartValue() - controller : " + str_controller + " case" + "\n");
                // JM lines have the form "ID,offset,feature;offset,feature;…", and each
                // ";"-terminated segment becomes one row. Example: "0x09,5-8,Power On Hours;"
                // gives id "09", offset "5-8" and feature "Power On Hours". The arrays allow three
                // rows per line on average and are trimmed to the real count j afterwards.
                Array.Resize(ref smart_id, smart_list.Length * 3);
                Array.Resize(ref smart_feature, smart_list.Length * 3);
                Array.Resize(ref smart_content, smart_list.Length * 3);
                for (int i = 0; i < smart_list.Length; i++)
                {

                    int nextPosition = 1;
                    int offsetPosition = -1;
                    int position = smart_list[i].IndexOf(",");
                    if (position > 0)
                    {
                        smart_id[j] = smart_list[i].Substring(0, position).Replace("0X", "").Replace("0x", "");

                        // A segment with no "," makes offsetPosition -1, and Substring then
                        // throws. Text after the last ";" is ignored because each row needs a
                        // closing ";".
                        while (nextPosition > 0)
                        {
                            nextPosition = smart_list[i].IndexOf(";", position + 1);
                            if (nextPosition > 0)
                            {
                                string offsetTemp = smart_list[i].Substring(position + 1, nextPosition - position - 1);
                                offsetPosition = offsetTemp.IndexOf(",");
                                offsetString[j] = offsetTemp.Substring(0, offsetPosition);                             
                                smart_feature[j] = offsetTemp.Substring(offsetPosition + 1, offsetTemp.Length - offsetPosition - 1);

                                // Only the first segment of a line gets the ID; later segments get
                                // "" here, which JMISmartTableClassify reads as "same attribute as
                                // the row above".
                                if (smart_id[j] == null)
                                    smart_id[j] = "";

                                position = nextPosition;
                                j++;
                            }                            
                        }
                    }
                }

                Array.Resize(ref smart_id, j);
                Array.Resize(ref smart_feature, j);
                Array.Resize(ref offsetString, j);
                Array.Resize(ref smart_content, j);

                // IDs must be upper-case two-digit hex, e.g. "C2", because the classifier compares
                // them with ToString("X2") of the table byte.
                JMISmartTableClassify(buf_smart, smart_id, offsetString, ref smart_content);
            }
            else if (global_var.isNVMeDrive)
            {
                //smart_list
                Array.Resize(ref smart_id, 17);
                Array.Resize(ref smart_feature, 17);
                Array.Resize(ref smart_content, 17);

                // NVMe rows come in a fixed order of 17 "ID,feature" lines, so smart_list needs at
                // least 17 entries. A line with no "," leaves that slot as it was. Content is
                // filled by position, not by ID.
                for (int i = 0; i < smart_id.Length; i++)
                {
                    int position = smart_list[i].IndexOf(",");
                    if (position > 0)
                    {
                        smart_id[i] = smart_list[i].Substring(0, position).Replace("0X", "").Replace("0x", "");
                        smart_feature[i] = smart_list[i].Substring(position + 1, smart_list[i].Length - position - 1);
                    }
                }

                SeparatNVMeSmartValue(buf_smart, ref smart_content);
            }
            else if (str_controller.Contains("SM") || str_controller.Contains("TS"))
            {
                common.writeProcessLog("SeparatSmartValue() - controller : " + str_controller + " case" + "\n");
                Array.Resize(ref smart_id, smart_list.Length);
                Array.Resize(ref smart_feature, smart_list.Length);
                Array.Resize(ref smart_content, smart_list.Length);

                for (int i = 0; i < smart_list.Length; i++)
                {
                    int position = smart_list[i].IndexOf(",");
                    if (position > 0)
                    {
                        // The "0x" or "0X" prefix is dropped so IDs compare with the table's hex
                        // text.
                        smart_id[i] = smart_list[i].Substring(0, position).Replace("0X", "").Replace("0x", "");
                        smart_feature[i] = smart_list[i].Substring(position + 1, smart_list[i].Length - position - 1);
                    }
                }

                // Content is matched by ID against the ATA SMART attribute table; a row whose ID
                // is absent from the table keeps whatever the array held.
                SMISmartTableClassify(buf_smart, smart_id, str_controller, ref smart_content);
            }

            // When isServerUsing is true, health and the global_var counters are left untouched.
            if (!isServerUsing)
                PeriodicMonitorDevice(smart_feature, smart_content, ref health);
        }
        /// <summary>
        /// Decodes the NVMe SMART/Health log page into the 17 fixed slots: single bytes at 0, 3, 4
        /// and 5, the temperature at bytes 1–2, and little-endian counters for the later byte
        /// ranges.
        /// </summary>
        private void SeparatNVMeSmartValue(byte[] buf_smart, ref string[] smart_content)
        {
            smart_content[0] = (buf_smart[0]).ToString();
            // Bytes 1–2 hold a little-endian Kelvin value that is converted to Celsius: 0x013C =
            // 316 gives 42.85. The result is a double, so the text can contain a decimal
            // separator.
            smart_content[1] = ((buf_smart[2] << 8) + buf_smart[1] - 273.15).ToString();
            smart_content[2] = (buf_smart[3]).ToString();
            smart_content[3] = (buf_smart[4]).ToString();
            smart_content[4] = (buf_smart[5]).ToString();
            smart_content[5] = getNVMeSmartTableData(buf_smart, 6, 31);
            smart_content[6] = getNVMeSmartTableData(buf_smart, 32, 47);
            smart_content[7] = getNVMeSmartTableData(buf_smart, 48, 63);
            smart_content[8] = getNVMeSmartTableData(buf_smart, 64, 79);
            smart_content[9] = getNVMeSmartTableData(buf_smart, 80, 95);
            smart_content[10] = getNVMeSmartTableData(buf_smart, 96, 111);
            smart_content[11] = getNVMeSmartTableData(buf_smart, 112, 127);
            smart_content[12] = getNVMeSmartTableData(buf_smart, 128, 143);
            smart_content[13] = getNVMeSmartTableData(buf_smart, 144, 159);
            smart_content[14] = getNVMeSmartTableData(buf_smart, 160, 175);
            smart_content[15] = getNVMeSmartTableData(buf_smart, 176, 191);
            smart_content[16] = getNVMeSmartTableData(buf_smart, 192, 195);
        }

        /// <summary>
        /// Reads SmartTableArray[begin..finish] as a little-endian number, walking from the highest
        /// byte down and shifting left. A UInt64 holds eight bytes and the shifts drop overflowing
        /// bits, so for a 16-byte range such as 32–47 only bytes 32–39 count; for 192–195 all four
        /// bytes count.
        /// </summary>
        private string getNVMeSmartTableData(byte[] SmartTableArray, int begin, int finish)
        {
            UInt64 smartData = 0;

            for (int k = finish; k >= begin; k--)
            {
                smartData = (smartData << 8) + SmartTableArray[k];
            }

            return smartData.ToString();
        }

        /// <summary>
        /// Scans feature names for keywords and copies the matching contents into global_var and
        /// health. The counters are reset first, so values from a previously shown drive do not
        /// carry over. health ends as the last matching average-erase or percentage-used content. A
        /// matching feature whose content is not an integer makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        private void PeriodicMonitorDevice(string[] smart_feature, string[] smart_content, ref string health)
        {
            global_var.isCurrentDevNVMe = false;
            global_var.AveEraseCounts = -1;
            global_var.ValidSpareBlocks = -1;
            global_var.ValidSpareBlocks = 3000;
            global_var.gMaxEraseCounts = 0;

            for (int i = 0; i < smart_feature.Length; i++)
            {
                if (smart_feature[i].ToUpper().Contains("AVER") && smart_feature[i].ToUpper().Contains("ERASE") && !string.IsNullOrEmpty(smart_content[i]))
                {
                    health = smart_content[i];
                    if (smart_content[i] != "" && smart_content[i] != null)
                        global_var.AveEraseCounts = Convert.ToInt32(smart_content[i]);
                    common.writeProcessLog("SeparatSmartValue() - Average erase count : " + global_var.AveEraseCounts.ToString() + "\n");
                }

                if (smart_feature[i].ToUpper().Contains("PERCENTAGE") && smart_feature[i].ToUpper().Contains("USED") && !string.IsNullOrEmpty(smart_content[i]))
                {
                    // A percentage-used attribute marks the current device as NVMe in global_var.
                    global_var.isCurrentDevNVMe = true;
                    health = smart_content[i];
                }

                // Start and End keep the last two bad-block readings across calls. Trace: with
                // both at 0, a reading of 5 sets Start to 5. On the next call End≠Start, so 5
                // moves into End and the new reading goes into Start. If that reading is also 5,
                // End equals Start again, and the following call only updates Start.
                if (smart_feature[i].ToUpper().Contains("RUNTIME") && smart_feature[i].ToUpper().Contains("INVALID") && !string.IsNullOrEmpty(smart_content[i]))
                {
                    if (global_var.BadSpareBlocks_End == global_var.BadSpareBlocks_Start)
                    {
                        if (smart_content[i] != "" && smart_content[i] != null)
                            global_var.BadSpareBlocks_Start = Convert.ToInt32(smart_content[i]);
                        common.writeProcessLog("SeparatSmartValue() - RUNTIME INVALID BLOCK (Initial case) - BadSpareBlocks_Start: " + global_var.BadSpareBlocks_Start.ToString() + "\n");
                    }
                    else
                    {
                        global_var.BadSpareBlocks_End = global_var.BadSpareBlocks_Start;
                        common.writeProcessLog("SeparatSmartValue() - RUNTIME INVALID BLOCK - BadSpareBlocks_End: " + global_var.BadSpareBlocks_End.ToString() + "\n"); ;

                        if (smart_content[i] != "" && smart_content[i] != null)
                            global_var.BadSpareBlocks_Start = Convert.ToInt32(smart_content[i]);
                        common.writeProcessLog("SeparatSmartValue() - RUNTIME INVALID BLOCK - BadSpareBlocks_Start: " + global_var.BadSpareBlocks_Start.ToString() + "\n");
                    }
                }

                // The reallocated sector count feeds the same Start/End pair under the same rules,
                // so a device that reports both names updates the pair twice in one scan.
                if (smart_feature[i].ToUpper().Contains("REALLOCATE") && smart_feature[i].ToUpper().Contains("SECTOR") && smart_feature[i].ToUpper().Contains("COUNT") && !string.IsNullOrEmpty(smart_content[i]))
                {
                    if (global_var.BadSpareBlocks_End == global_var.BadSpareBlocks_Start)
                    {
                        if (smart_content[i] != "" && smart_content[i] != null)
                            global_var.BadSpareBlocks_Start = Convert.ToInt32(smart_content[i]);
                        common.writeProcessLog("SeparatSmartValue() - RUNTIME INVALID BLOCK (Initial case) - BadSpareBlocks_Start: " + global_var.BadSpareBlocks_Start.ToString() + "\n");
                    }
                    else
                    {
                        global_var.BadSpareBlocks_End = global_var.BadSpareBlocks_Start;
                        common.writeProcessLog("SeparatSmartValue() - RUNTIME INVALID BLOCK - BadSpareBlocks_End: " + global_var.BadSpareBlocks_End.ToString() + "\n"); ;

                        if (smart_content[i] != "" && smart_content[i] != null)
                            global_var.BadSpareBlocks_Start = Convert.ToInt32(smart_content[i]);
                        common.writeProcessLog("SeparatSmartValue() - RUNTIME INVALID BLOCK - BadSpareBlocks_Start: " + global_var.BadSpareBlocks_Start.ToString() + "\n");
                    }
                }

                // Needs both "VALID" and "SPARE"; a name such as "Number of Initial Invalid
                // Blocks" lacks "SPARE" and is not taken.
                if (smart_feature[i].ToUpper().Contains("VALID") && smart_feature[i].ToUpper().Contains("SPARE") && !string.IsNullOrEmpty(smart_content[i]))
                {
                    if (smart_content[i] != "" && smart_content[i] != null)
                        global_var.ValidSpareBlocks = Convert.ToInt32(smart_content[i]);
                    common.writeProcessLog("SeparatSmartValue() - VALID SPARE BLOCK - ValidSpareBlocks : " + global_var.ValidSpareBlocks.ToString() + "\n");
                }

                // This check tests for empty content inside the block rather than in the
                // condition; empty content leaves gMaxEraseCounts at its reset value of 0.
                if (smart_feature[i].ToUpper().Contains("MAX") && smart_feature[i].ToUpper().Contains("ERASE") && smart_feature[i].ToUpper().Contains("SPEC"))
                {
                    if (smart_content[i] != "" && smart_content[i] != null)
                        global_var.gMaxEraseCounts = Convert.ToInt32(smart_content[i]);
                    common.writeProcessLog("SeparatSmartValue() - MAX ERASE COUNT - gMaxEraseCounts : " + global_var.gMaxEraseCounts.ToString() + "\n");
                }
            }
        }

        /// <summary>
        /// Walks the ATA SMART data layout: 30 attribute entries of 12 bytes each, starting at byte
        /// 2, with the attribute ID in each entry's first byte. An ID of 0 marks an empty slot.
        /// Each present ID fills only the first smart_id row with the same text, so later
        /// duplicates in smart_id stay unfilled.
        /// </summary>
        private void SMISmartTableClassify(byte[] SmartTableArray, string[] smart_id, string controller, ref string[] smart_content)
        {
            for (int i = 0; i < 30; i++)
            {
                if (SmartTableArray[2 + i * 12] != 0x00)
                {
                    // Entry i starts at byte 2 + i*12, e.g. i = 3 gives byte 38; an ID byte of
                    // 0x09 becomes "09".
                    string tempID = SmartTableArray[2 + i * 12].ToString("X2");

                    for (int j = 0; j < smart_id.Length; j++)
                    {
                        if (smart_id[j] == tempID && smart_id[j] != "" && smart_id[j] != null)
                        {
                            // For C2, only the single byte at offset 5 of the entry is used
                            // instead of the four-byte value.
                            if (tempID == "C2")
                            {
                                smart_content[j] = (SmartTableArray[2 + i * 12 + 5]).ToString();
                            }
                            else
                            {
                                smart_content[j] = getSMISmartTableData(2 + i * 12, SmartTableArray);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads entry bytes 5–8, the low four bytes of the raw value, little-endian into an int.
        /// Example: bytes 10 27 00 00 give 0x2710 = 10000. A top byte of 0x80 or more makes the int
        /// negative, and then the leading minus sign stops the zero stripping below.
        /// </summary>
        private string getSMISmartTableData(int Address, byte[] SmartTableArray)
        {
            int smartData = 0, rawLength;
            string tempString;

            rawLength = 4;
            for (int k = rawLength - 1; k >= 0; k--)
            {
                smartData = (smartData << 8) + SmartTableArray[Address + k + 5];
            }

            tempString = smartData.ToString();
            while (tempString.Contains("\0")) tempString = tempString.Replace("\0", "");
            // Leading zeros are stripped; a value of 0 becomes "" here and is restored to "0"
            // below.
            while (true)
            {
                if (tempString != "" && tempString != null)
                {
                    string temChar = tempString.Substring(0, 1);
                    if (temChar == "0")
                        tempString = tempString.Substring(1, tempString.Length - 1);
                    else
                        break;
                }
                else
                    break;
            }
            if (tempString == "")
                tempString = "0";

            return tempString;
        }

        /// <summary>
        /// Works like SMISmartTableClassify, except one attribute may span several rows. The
        /// matched row and each following row whose id is "" are filled from the same table entry,
        /// each using its own offset. This stops after 16 rows, at the next non-empty id, or at the
        /// end of the array.
        /// </summary>
        private void JMISmartTableClassify(byte[] SmartTableArray, string[] smart_id, string[] Offset, ref string[] smart_content)
        {
            for (int i = 0; i < 30; i++)
            {
                if (SmartTableArray[2 + i * 12] != 0x00)
                {
                    string tempID = SmartTableArray[2 + i * 12].ToString("X2");

                    for (int j = 0; j < smart_id.Length; j++)
                    {
                        if (smart_id[j] == tempID && smart_id[j] != "" && smart_id[j] != null)
                        {
                            for (int rear = 0; rear < 16; rear++ )
                            {
                                if ((j + rear) >= smart_id.Length)
                                    break;
                                if (smart_id[j + rear] != "" && rear != 0) break;
                                smart_content[j + rear] = getJMISmartTableData(2 + i * 12, Offset[j + rear], SmartTableArray);
                            }
                            break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// offset is either a single byte index shorter than three characters, e.g. "5" reads entry
        /// byte 5, or a "begin-end" range read little-endian from end down. Example: "5-8" over
        /// bytes 10 27 00 00 gives 10000. The int keeps only the four lowest bytes of a longer
        /// range, and a set top bit makes it negative. An offset of three or more characters must
        /// contain "-", otherwise Substring throws.
        /// </summary>
        private string getJMISmartTableData(int Address, string offset, byte[] SmartTableArray)
        {
            int endPosition = 0, beginPosition = 0, smartData = 0;
            string tempString = "";
            if (offset.Length < 3)
                tempString = SmartTableArray[Address + Convert.ToInt32(offset)].ToString();
            else
            {
                endPosition = Convert.ToInt32(offset.Substring(offset.IndexOf("-") + 1, offset.Length - offset.IndexOf("-") - 1));
                beginPosition = Convert.ToInt32(offset.Substring(0, offset.IndexOf("-")));
                for (int k = endPosition; k >= beginPosition; k--)
                {
                    smartData = (smartData << 8) + SmartTableArray[Address + k];
                }

                tempString = smartData.ToString();
                while (tempString.Contains("\0"))
                    tempString = tempString.Replace("\0", "");

            }

            // Same leading-zero stripping as getSMISmartTableData; the empty-string check below
            // turns a stripped "0" back into "0".
            while (true)
                {
                    if (tempString != "" && tempString != null)
                    {
                        string temChar = tempString.Substring(0, 1);
                        if (temChar == "0")
                            tempString = tempString.Substring(1, tempString.Length - 1);
                        else
                            break;
                    }
                    else
                        break;
                }
            if (tempString == "")
                tempString = "0";

            return tempString;
        }

        /// <summary>
        /// The first match wins: the SLC list, then the TLC list, and MLC when neither matches.
        /// Matching is a case-sensitive Contains on the model as given, and empty entries are
        /// skipped because every string contains "".
        /// </summary>
        private string getHealthType(string[] SLCList, string[] TLCList, string model)
        {
            common.writeProcessLog("getHealthType() - Get health type start" + "\n");
            foreach (string slc in SLCList)
            {
                if (model.Contains(slc) && slc != "" && slc != null)
                {
                    common.writeProcessLog("getHealthType() - SLC type" + "\n");
                    return "SLC";
                }
            }

            foreach (string tlc in TLCList)
            {
                if (model.Contains(tlc) && tlc != "" && tlc != null)
                {
                    common.writeProcessLog("getHealthType() - TLC type" + "\n");
                    return "TLC";
                }
            }
            common.writeProcessLog("getHealthType() - MLC type" + "\n");
            return "MLC";
        }

        /// <summary>
        /// 檢查是否為ATA or SCSI的通訊協定
        /// </summary>
        /// <returns></returns>
        public bool checkATAProtocol(string diskKey, Dictionary<string, CrystalDiskInfo> CrystalInfo)
        {
            // Returns false when the cached Interface text mentions USB or UASP, and true for
            // everything else, which the log labels SATA. diskKey must exist in CrystalInfo so
            // that Interface can be read.
            common.writeProcessLog("checkATAProtocol() - Start" + "\n");
            CrystalDiskInfo diskInfo;

            CrystalInfo.TryGetValue(diskKey, out diskInfo);

            if (diskInfo.Interface.Contains("USB") || diskInfo.Interface.Contains("UASP"))
            {
                common.writeProcessLog("checkATAProtocol() - USB device" + "\n");
                return false;
            }
            else
            {
                common.writeProcessLog("checkATAProtocol() - SATA device" + "\n");
                return true;
            }
        }

        /// <summary>
        /// Links each non-USB disk to its storage controller through WMI.
        /// Win32_SCSIControllerDevice associates a disk with its controller, Win32_PnPSignedDriver
        /// supplies that controller's PCI location, and the SUBSYS part of the controller path
        /// gives its name. The first controller whose name starts with "SM" sets str_controller and
        /// has its link rate read through PCIe_info, then the method returns. If none qualifies,
        /// the outputs stay unchanged.
        /// </summary>
        private void Find_PCIeDiskBus(ref string str_controller, ref string str_SupportInterface, ref string str_CurrentInterface)
        {
            string str_controllerPath = "";
            var Win32_DiskDrive = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive");
            var Win32_SCSIControllerDevice = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_SCSIControllerDevice");
            var Win32_PnPSignedDriver = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");

            
            foreach (ManagementObject mo in Win32_DiskDrive.Get())
            {
                string diskDeviceID = mo["PNPDeviceID"].ToString();


                // USB-attached disks carry "USBSTOR" in their PNP id and are skipped.
                if (!diskDeviceID.Contains("USBSTOR"))//排除一下UUSB接口设备
                {
                    foreach (ManagementObject scsiobj in Win32_SCSIControllerDevice.Get())
                    {
                        // WMI association references write each backslash as "\\", so they are
                        // collapsed before comparing with the plain PNPDeviceID. If several
                        // associations match, the last Antecedent wins.
                        if (scsiobj["Dependent"].ToString().Replace(@"\\", @"\").Contains(diskDeviceID))
                        {
                            str_controllerPath = scsiobj["Antecedent"].ToString();
                        }
                    }

                    //找到SCSICONTROLLER 对应的路径名称
                    if (str_controllerPath != "")
                    {
                        foreach (ManagementObject pnpobj in Win32_PnPSignedDriver.Get())
                        {

                            // The controller path is unescaped the same way; the PnP row whose
                            // DeviceID appears in it is that controller's driver entry.
                            if (str_controllerPath.Replace(@"\\", @"\").Contains(pnpobj["DeviceID"].ToString()))
                            {
                                string str_Location = "";
                                string str_DeviceController = getPCIeDiskController(str_controllerPath);

                                if (str_DeviceController.StartsWith("SM"))
                                {
                                    str_controller = str_DeviceController;
                                    str_Location = pnpobj["Location"].ToString();
                                    // Location is split on comma, full-width comma and space. For
                                    // "PCI bus 2, device 0, function 0" the tokens are PCI, bus,
                                    // 2, "", device, 0, "", function, 0, so scanning from indexes
                                    // 2, 4 and 6 finds 2, 0 and 0.
                                    string[] str_BusDevInfo = str_Location.Split(new char[] { ',', '，', ' ' });
                                    uint BusNumber = DumpPCIePortInfo(str_BusDevInfo, 2);
                                    uint DevNumber = DumpPCIePortInfo(str_BusDevInfo, 4);
                                    uint FuncNumber = DumpPCIePortInfo(str_BusDevInfo, 6);

                                    System.Console.WriteLine("bus:" + BusNumber + " dev:" + DevNumber + " func:" + FuncNumber);
                                    // getPCIeTransferRate parses the configuration text returned
                                    // for this triple into the supported and current link strings.
                                    string str_PCIeInfo = PCIe_info.getPCIeDeviceInfo(BusNumber, DevNumber, FuncNumber);
                                    PCIe_info.getPCIeTransferRate(str_PCIeInfo, ref str_SupportInterface, ref str_CurrentInterface);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first token at or after index that parses as an unsigned integer. If none
        /// does, the index runs past the array and the access throws IndexOutOfRangeException.
        /// </summary>
        UInt32 DumpPCIePortInfo(string[] port_info, int index)
        {
            UInt32 result = 0;
            while(UInt32.TryParse(port_info[index],out result)==false)
            {
                index++;
            }
            return result;
        }
        /// <summary>
        /// Takes the "&amp;"-separated segment that contains SUBSYS and drops "SUBSYS_". When the
        /// rest contains "126F", that text is removed and "SMI" is prefixed. Example:
        /// "SUBSYS_2263126F" becomes "SMI2263". With no SUBSYS segment the result is "", and with
        /// several the last one wins.
        /// </summary>
        private string getPCIeDiskController(string controller_path)
        {
            string[] Controller_info = controller_path.Split('&');
            string controller = "";
            foreach (var Contr in Controller_info)
            {
                if (Contr.Contains("SUBSYS"))
                {

                    controller = Contr.Replace("SUBSYS_", "");
                    if (controller.Contains("126F"))
                    {
                        controller = controller.Replace("126F", "");
                        controller = "SMI" + controller;
                    }

                }
            }
            return controller;
        }


        #endregion


    }
}
