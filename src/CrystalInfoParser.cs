/*
 * Builds a dictionary of per-drive information keyed by display name, first by reading a text disk
 * report from the CDI folder next to the executable and then by probing physical drives that
 * report does not list. The constructor runs DoParsing before GetCDIIgnoreProduct, and the order
 * matters because the second step compares every WMI disk against the PhysicalDrive values the
 * first step stored. Both paths write into DiskInfoDict through UpdateCurrentDiskInfo. Both can
 * call GetCFSeriesData, which opens the drive and tries ATA, DFP, SCSI and NVMe commands in turn
 * until CheckProtocol or CheckNVMeProtocol accepts the returned tables. CrystalDiskInfo is the
 * plain record each entry holds.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Management; //for Management Object
using System.Reflection; //for embedded
using ATA;
using NVME;
using Common;
using System.Threading;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
namespace SSDScopeApp
{
    internal class CrystalInfoParser
    {
        /// <summary>
        /// Keyed by the report's disk heading line, or by a " (n) model" name for probed drives.
        /// Every write goes through UpdateCurrentDiskInfo, so a repeated key replaces the earlier
        /// entry.
        /// </summary>
        private Dictionary<string, CrystalDiskInfo> DiskInfoDict;
        /// <summary>
        /// While false, ScanCrystalExportDataExist may kill a running process when neither report
        /// file exists.
        /// </summary>
        private bool detectExist;
        private string AppPath = "";
        /// <summary>
        /// Full path of the report picked in the constructor. The X64 file name is chosen whenever
        /// the operating system is 64-bit, whatever the bitness of this process.
        /// </summary>
        private string m_fileName = "";

        /// <summary>
        /// Command helpers reused by every GetCFSeriesData probe: ata issues the ATA, DFP and SCSI
        /// reads, and common opens handles and writes the process log.
        /// </summary>
        private ATA.ATAClass ata = new ATA.ATAClass();
        private Common.Common_Function common = new Common.Common_Function();

        public CrystalInfoParser()                                                  // Initial
        {
            // Directory of the running assembly, the base for both report file names.
            AppPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DiskInfoDict = new Dictionary<string, CrystalDiskInfo>();
            // The disk report exported beside the tool is read first; drives it does not list are
            // then probed directly.
            m_fileName = AppPath + (Environment.Is64BitOperatingSystem ? "\\CDI\\DiskInfoX64.txt" : "\\CDI\\DiskInfo.txt");
            DoParsing(m_fileName);
            // Must run after DoParsing, because it skips only WMI disks whose name equals a
            // PhysicalDrive already stored; with an empty dictionary every disk would be probed
            // and added.
            GetCDIIgnoreProduct();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that change it change this parser's
        /// state.
        /// </summary>
        public Dictionary<string, CrystalDiskInfo> GetDiskInfos()
        {
            return DiskInfoDict;
        }

        /// <summary>
        /// Removes by display key. Dictionary.Remove ignores an unknown key, and the same live
        /// dictionary is returned.
        /// </summary>
        public Dictionary<string, CrystalDiskInfo> DeleteDisk(string DiskName)
        {
            DiskInfoDict.Remove(DiskName);
            return DiskInfoDict;
        }

        /// <summary>
        /// Reads the report in one forward pass. The Disk List block is collected first, then each
        /// later non-empty line is tested as a disk heading, and IDENTIFY and SMART hex dumps are
        /// attached to whichever heading came last. A missing file leaves the dictionary empty.
        /// </summary>
        private void DoParsing(string fileName)
        {
            if (System.IO.File.Exists(fileName))
            {
                List<string> DiskList = new List<string>();
                string currentDisk = "";

                {
                    string line;
                    StreamReader file = new StreamReader(fileName);
                    // skip entry till encounter Disk List Entry
                    while ((line = file.ReadLine()) != null)
                    {
                        if (line.Contains("-- Disk List --"))
                        {
                            // Collects every line after the Disk List marker up to the first empty
                            // line or end of file; these entries are later matched against
                            // headings and carry the drive number.
                            while (!(String.IsNullOrEmpty(line = file.ReadLine())))
                            {
                                DiskList.Add(line);
                            }
                            break;
                        }
                    }
                    // Gives dump sections met before any heading an object to fill; such data is
                    // stored under the key currentDisk still holds, its initial "".
                    CrystalDiskInfo CDI = new CrystalDiskInfo();
                    while ((line = file.ReadLine()) != null)
                    {
                        if (line != "")
                        {
                            // A line counts as a heading when, with all spaces removed, it is a
                            // substring of some Disk List entry with spaces removed. For example,
                            // the heading "(1) Disk A" matches the entry "(1) Disk A [2/0/0]".
                            if (DiskList.Find(T => T.Replace(" ", "").Contains(line.Replace(" ", ""))) != null) //找有沒有符合的disk資訊                  
                            {
                                currentDisk = line;
                                CDI = new CrystalDiskInfo();
                                // Takes the text after the first '[' of the matched entry; the
                                // part before the next '/' is the drive number or X. For "(1) Disk
                                // A [2/0/0]" this yields "2/0/0]", RAID becomes "2", and
                                // PhysicalDrive becomes \\.\PHYSICALDRIVE2.
                                var PhyArray = (DiskList.Find(T => T.Replace(" ", "").Contains(line.Replace(" ", "")))).Split('[')[1];
                                var RAID = PhyArray.Split('/')[0];
                                // X in that position marks an array rather than a single drive, so
                                // no device path is built.
                                if (RAID == "X")           //非單顆
                                {
                                    CDI.PhysicalDrive = "RAID";
                                }
                                else                        //單顆
                                {
                                    CDI.PhysicalDrive = "\\\\.\\PHYSICALDRIVE" + (DiskList.Find(T => T.Replace(" ", "").Contains(line.Replace(" ", "")))).Split('[')[1].Split('/')[0];
                                }

                                // Registers the new object before its fields are filled. Because
                                // the dictionary holds the reference, the field assignments below
                                // show up in the stored entry.
                                UpdateCurrentDiskInfo(currentDisk, CDI);
                                // Skips the one line that follows the heading before the key/value
                                // lines start.
                                file.ReadLine();
                                while (!String.IsNullOrEmpty(line = file.ReadLine()))
                                {
                                    // All whitespace is removed, not only the edges, so "Serial
                                    // Number : AB 12" becomes "SerialNumber:AB12". This is why the
                                    // case labels have no spaces and why values lose their inner
                                    // spaces.
                                    line = RemoveWhiteSpace(line);
                                    // Only tokens[1] is kept, so a value that itself contains a
                                    // colon keeps just the text up to that colon.
                                    String[] tokens = line.Split(':');
                                    switch (tokens[0])
                                    {
                                        case "Enclosure": CDI.BridgeName = tokens[1]; break;
                                        case "Model": CDI.Model = tokens[1]; break;
                                        case "Firmware": CDI.Firmware = tokens[1]; break;
                                        case "SerialNumber": CDI.Serial_Number = tokens[1]; break;
                                        case "DiskSize": CDI.Disk_Size = tokens[1]; break;
                                        case "BufferSize": CDI.Buffer_Size = tokens[1]; break;
                                        case "QueueDepth": CDI.Queue_Depth = tokens[1]; break;
                                        case "#ofSectors": CDI.Number_Of_Sectors = tokens[1]; break;
                                        case "RotationRate": CDI.Rotation_Rate = tokens[1]; break;
                                        case "Interface": CDI.Interface = tokens[1]; break;
                                        case "MajorVersion": CDI.Major_Version = tokens[1]; break;
                                        case "MinorVersion": CDI.Minor_Version = tokens[1]; break;
                                        case "TransferMode": CDI.Transfer_Mode = tokens[1]; break;
                                        case "PowerOnHours": CDI.Power_On_Hours = tokens[1]; break;
                                        case "PowerOnCount": CDI.Power_On_Count = tokens[1]; break;
                                        case "HostReads": CDI.Host_Reads = tokens[1]; break;
                                        case "HostWrites": CDI.Host_Writes = tokens[1]; break;
                                        case "NANDWrites": CDI.NAND_Writes = tokens[1]; break;
                                        case "Temperature": CDI.Temperature = tokens[1]; break;
                                        case "HealthStatus": CDI.Health_Status = tokens[1]; break;
                                        case "Features": CDI.Features = tokens[1]; break;
                                        case "APMLevel": CDI.APM_Level = tokens[1]; break;
                                        case "AAMLevel": CDI.AAM_Level = tokens[1]; break;
                                        // Keys not listed are ignored, leaving the matching
                                        // CrystalDiskInfo field at its "" default.
                                        default:
                                            break;
                                    }
                                }
                                // The same object was registered above, so this call
                                // re-stores it under the same key.
                                UpdateCurrentDiskInfo(currentDisk, CDI);
                            }
                        }

                        // The hex dump belongs to currentDisk, the last heading seen, and replaces
                        // any ID_Table that entry already had.
                        if (line.Contains("-- IDENTIFY_DEVICE --"))
                        {
                            List<byte> id_Data = new List<byte>();
                            // Skips the column header line after the section marker.
                            file.ReadLine();
                            while (!String.IsNullOrEmpty(line = file.ReadLine()))
                            {
                                string[] dataSegment = line.Split(' ');
                                //Parse 8-Elements per line of data (8 Byte)
                                foreach (string dataByte in dataSegment)
                                {
                                    // Tokens containing a colon are the row offsets and are
                                    // dropped. Each remaining token goes through ID_ToByteArray;
                                    // an empty token from doubled spaces yields a zero-length
                                    // array and adds nothing.
                                    if (!dataByte.Contains(":"))
                                    {
                                        foreach (byte i in ID_ToByteArray(dataByte))
                                            id_Data.Add(i);
                                    }
                                }
                            }
                            CDI.ID_Table = id_Data.ToArray();
                            UpdateCurrentDiskInfo(currentDisk, CDI);
                        }

                        // SATA and NVMe SMART dumps share one parser, and each token is parsed as
                        // exactly one hex byte rather than as a reversed group.
                        if (line.Contains("-- SMART_READ_DATA --") || line.Contains("-- SMART_NVME --"))
                        {
                            List<byte> smart_Data = new List<byte>();
                            file.ReadLine();
                            while (!String.IsNullOrEmpty(line = file.ReadLine()))
                            {
                                string[] dataSegment = line.Split(' ');
                                //Parse 8-Elements per line of data (8 Byte)
                                foreach (string dataByte in dataSegment)
                                {
                                    if (!dataByte.Contains(":"))
                                    {
                                        smart_Data.Add(System.Convert.ToByte(dataByte, 16));
                                    }
                                }
                            }
                            CDI.SMART_Table = smart_Data.ToArray();
                            UpdateCurrentDiskInfo(currentDisk, CDI);

                            // The table counts as empty when every byte is zero or it has no bytes
                            // at all, and only then is the drive probed directly.
                            Boolean smart_check = false;
                            for (int i = 0; i < CDI.SMART_Table.Length; ++i)
                            {
                                if (CDI.SMART_Table[i] != 0x00)
                                {
                                    smart_check = true;
                                    break;
                                }
                            }

                            byte[] buffer_id = new byte[512];

                            if (!(smart_check))
                            {
                                // SMART_Table is a field passed by ref, so the array
                                // GetCFSeriesData leaves behind replaces the stored table. The
                                // entry already in the dictionary sees it without another
                                // UpdateCurrentDiskInfo call.
                                GetCFSeriesData(CDI.PhysicalDrive, ref CDI.SMART_Table, ref buffer_id);
                            }
                        }
                    }
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Turns one hex group into bytes in reversed order, low byte first: "1A2B" gives {0x2B,
        /// 0x1A}, because i = 0 writes index 1 and i = 2 writes index 0. An empty string gives an
        /// empty array.
        /// </summary>
        private byte[] ID_ToByteArray(string HexString)
        {
            int HexStringLength = HexString.Length;
            byte[] ByteArray = new byte[HexStringLength / 2];
            for (int i = 0; i < HexStringLength; i += 2)
            {
                ByteArray[ByteArray.Length - 1 - (i / 2)] = System.Convert.ToByte(HexString.Substring(i, 2), 16);
            }
            return ByteArray;
        }

        /// <summary>
        /// Replace-or-add on the key, so the last object stored for a name wins; two disks with the
        /// same key keep only the later one.
        /// </summary>
        private void UpdateCurrentDiskInfo(string currentDisk, CrystalDiskInfo CDI)
        {
            if (DiskInfoDict.ContainsKey(currentDisk))
            {
                DiskInfoDict.Remove(currentDisk);
            }
            DiskInfoDict.Add(currentDisk, CDI);
        }

        private string RemoveWhiteSpace(string self)
        {
            // Drops every char for which Char.IsWhiteSpace is true, including tabs and inner
            // spaces.
            return new string(self.Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// When neither report file exists and detectExist is false, kills the first running
        /// process whose name contains DiskInfo.
        /// </summary>
        private void ScanCrystalExportDataExist()
        {
            if (!File.Exists(AppPath + "\\CDI\\DiskInfoX64.txt") && !File.Exists(AppPath + "\\CDI\\DiskInfo.txt"))
            {
                if (detectExist == false)
                {
                    CheckProgramExist("DiskInfo", true);
                }
            }
        }

        /// <summary>
        /// Walks the process list and stops at the first name containing program, so with isKill
        /// only that one process is killed. Returns whether any match was found.
        /// </summary>
        private bool CheckProgramExist(string program, bool isKill)
        {
            //Scan Process List
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                if (p.ProcessName.Contains(program))
                {
                    if (isKill == true)
                    {
                        p.Kill();

                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries four command sets in a fixed order, ATA (0), ATA through DFP (1), SCSI (2) and
        /// NVMe (3), and returns the number of the first whose tables pass the check, or -1. The
        /// ref buffers end up holding what the last tried set returned, including on -1. The handle
        /// is closed on every return path.
        /// </summary>
        private int GetCFSeriesData(string phy_disk, ref byte[] buf_smart, ref byte[] buf_id)
        {
            // Both buffers are replaced whatever the caller passed. The NVMe step later swaps
            // buf_id for 4096 bytes, the size of an NVMe identify structure.
            buf_id = new byte[512];
            buf_smart = new byte[512];
            int retry = 0;
            // Publishes the space-stripped device path in shared global state before probing.
            global_var.phy_disk = phy_disk.Replace(" ", "");
            System.IntPtr handle = System.IntPtr.Zero;
            handle = common.Create_Handle(phy_disk);
            // Retries while the handle prints as -1, the Windows invalid-handle value, up to 10
            // more times with a one-second pause after each. An unopenable drive can therefore
            // cost about ten seconds.
            for (; handle.ToString() == "-1" && retry < 10; retry++)//to avoid "Create_Handle"fail or the value of handle is -1
            {
                handle = common.Create_Handle(phy_disk);//try to get a handle for 10 times if the value of handle is -1 
                System.Threading.Thread.Sleep(1000);
            }
            int protocol_type = -1;
            //protocol_type : check ATA ID table
            protocol_type = 0;
            ata.idenfityDevice(handle, ref buf_id);
            ata.ATA_SMART(handle, ref buf_smart);
            common.writeProcessLog("GetDriveInfo - GetDiskIDTable() - Common_Function.COMMANDPROTOCOL.ATA - ID table\n");
            // ATA is checked first and later sets are tried only when this check fails, so a drive
            // that answers several sets is reported under the lowest number.
            if (CheckProtocol(buf_id, buf_smart))
            {
                ATA.ATAClass.CloseHandle(handle);
                return protocol_type;
            }

            //protocol_type : check DFP ID table
            protocol_type = 1;
            ata.idenfityDeviceUsingDFP(handle, ref buf_id);
            ata.ATASMARTUsingDFP(handle, ref buf_smart);
            common.writeProcessLog("GetDriveInfo - GetDiskIDTable() - Common_Function.COMMANDPROTOCOL.ATADFP - ID table\n");
            if (CheckProtocol(buf_id, buf_smart))
            {
                ATA.ATAClass.CloseHandle(handle);
                return protocol_type;
            }


            //	protocol_type : check SCSI ID table
            protocol_type = 2;
            ata.ReadID_SCSI(handle, ref buf_id);
            ata.ReadSMART_SCSI(handle, ref buf_smart);
            common.writeProcessLog("GetDriveInfo - GetDiskIDTable() - Common_Function.COMMANDPROTOCOL.SCSI - ID table\n");
            if (CheckProtocol(buf_id, buf_smart))
            {
                ATA.ATAClass.CloseHandle(handle);
                return protocol_type;
            }

            //protocol_type : check NVMe ID table
            protocol_type = 3;
            // CheckNVMeProtocol reads the model field of this buffer at bytes 24 to 63.
            buf_id = new byte[4096];
            NVMECmd nvme_bin = new NVMECmd();
            nvme_bin.GetIDtable(handle, ref buf_id);
            nvme_bin.GetSMART(handle, ref buf_smart);
            common.writeProcessLog("GetDriveInfo - GetDiskIDTable() - Common_Function.COMMANDPROTOCOL.PCIe - ID table\n");
            if (CheckNVMeProtocol(buf_id))
            {
                ATA.ATAClass.CloseHandle(handle);
                return protocol_type;
            }
            ATA.ATAClass.CloseHandle(handle);
            return -1;
        }

        /// <summary>
        /// Accepts a drive at the first of four matches: the model contains PORTABLE in any case,
        /// the model starts with TS, the ID label text contains one fixed vendor name in one of
        /// three casings, or the controller text from the SMART buffer contains JMF or TS.
        /// </summary>
        private bool CheckProtocol(byte[] idTable, byte[] smartTable)
        {
            String modelName = "";
            // Bytes 54 to 93 hold the ATA model string with the two characters of each 16-bit word
            // swapped, so each pair is appended high byte first. i runs 54, 56 … 92, giving 40
            // characters.
            for (int i = 54; i < 93; i = i + 2)
            {
                modelName = modelName + Convert.ToString((char)idTable[i + 1]) + Convert.ToString((char)idTable[i]);
            }
            if(modelName.ToUpper().Contains("PORTABLE"))
            {
                modelName = modelName.Trim();
                return true;
            }
            common.writeProcessLog("Crystal - CheckProtocol() - PN:" + modelName + "\n");

            // The model is not trimmed at this point, so leading spaces in the ID field prevent a
            // TS match.
            if (modelName.Substring(0, 2) == "TS")
            {
                return true;
            }

            String Label = "";
            // Uses the same swapped-pair reading over bytes 258 to 319, but skips words where both
            // bytes are zero and strips leftover NULs afterwards.
            for (int i = 258; i < 319; i = i + 2)
            {
                if (idTable[i] != 0x00 || idTable[i+1] != 0x00)
                {
                    Label = Label + Convert.ToString((char)idTable[i+1]) + Convert.ToString((char)idTable[i]);
                }
            }
            Label = Label.Replace("\0", "").Trim();
            common.writeProcessLog("Crystal - CheckProtocol() - label:" + Label + "\n");

            if (Label.Contains("GALVONIA") || Label.Contains("Galvonia") || Label.Contains("galvonia"))
            {
                return true;
            }

            String CtrlName = "";
            // Reads five 16-bit words at bytes 400 to 409 of the SMART buffer in stored order,
            // without the swap used for the ID strings.
            for (int i = 400; i < 410; i = i + 2)
            {
                if (smartTable[i] != 0x00 || smartTable[i+1] != 0x00)
                {
                    CtrlName = CtrlName + Convert.ToString((char)smartTable[i]) + Convert.ToString((char)smartTable[i + 1]);
                }
            }
            CtrlName = CtrlName.Replace("\0", "").Trim();
            common.writeProcessLog("Crystal - CheckProtocol() - controller:" + CtrlName + "\n");

            if (CtrlName.Contains("JMF") || CtrlName.Contains("TS"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the NVMe model field at bytes 24 to 63, stopping at the first zero byte. Accepts
        /// the drive when the model contains PORTABLE in any case or, once trimmed and longer than
        /// three characters, starts with TS.
        /// </summary>
        private bool CheckNVMeProtocol(byte[] idTable)
        {
            // the "PN" field is byte 24 to 63 
            String modelName = "";
            // Bytes above 0x7F decode as '?'.
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            for (int i = 24; i <= 63; i++)
            {
                if (idTable[i].Equals(0))
                {
                    break;
                }
                modelName += asciiEncoding.GetString(idTable, i, 1);
            }
            modelName = modelName.Trim();
            common.writeProcessLog("Crystal - CheckNVMeProtocol() - PN:" + modelName + "\n");
            if (modelName.ToUpper().Contains("PORTABLE"))
            {               
                return true;
            }
            // The length test runs before the prefix test, so a bare TS model is not accepted
            // here.
            if(modelName.Length >3)
            {
                if (modelName.Substring(0, 2) == "TS" )
                {
                    return true;
                }
            }           
            return false;        
        }

        /// <summary>
        /// Finds disks WMI reports that DoParsing did not, probes each with GetCFSeriesData, and
        /// adds the accepted ones under " (n) model" keys. n continues from the number of existing
        /// entries, so with two report entries the first accepted drive becomes " (3) …".
        /// </summary>
        private void GetCDIIgnoreProduct()
        {
            int device_count = 0;
            // Holds up to 16 PhysicalDrive values, then is trimmed to the number actually filled.
            string[] currPhysicalDrive = new string[16];

            // Get all current CDI physical drive
            CrystalDiskInfo CDI = new CrystalDiskInfo();
            Dictionary<string, CrystalDiskInfo> DiskInfos = GetDiskInfos();
            foreach (KeyValuePair<string, CrystalDiskInfo> item in DiskInfos)
            {
                // Report entries marked RAID contribute the text RAID, which matches no WMI name.
                currPhysicalDrive[device_count] = item.Value.PhysicalDrive;
                device_count++;
            }
            Array.Resize(ref currPhysicalDrive, device_count);

            // Get disk physical list
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
            foreach (ManagementObject physical_disk in moSearcher.Get())
            {
                Boolean is_exist = false;
                byte[] id_table = new byte[512];
                byte[] smart = new byte[512];
                string physical_id = physical_disk["Name"].ToString();

                for (int j = 0; j < currPhysicalDrive.Length; j++)
                {
                    if (physical_id == currPhysicalDrive[j])
                    {
                        is_exist = true;
                        break;
                    }
                }

                if (!(is_exist))
                {
                    // The 512-byte arrays made above are replaced through ref, so id_table and
                    // smart refer to what the probe returned; for NVMe, id_table is 4096 bytes.
                    int protocol_type = GetCFSeriesData(physical_id, ref smart, ref id_table);
                    if (protocol_type > -1)
                    {
                        // Incremented only for accepted drives, so the numbers stay consecutive
                        // after the report entries.
                        device_count++;
                        string disk_name = "";
                        // The NVMe model is plain ASCII at bytes 24 to 63, ended by a zero byte.
                        // The other protocols use the swapped ATA model string at bytes 54 to 93.
                        if(protocol_type == 3 || protocol_type == 4) // NVMe Protocol
                        {
                            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                            for (int i = 24; i <= 63; i++)
                            {
                                if (id_table[i].Equals(0))
                                {
                                    break;
                                }
                                disk_name += asciiEncoding.GetString(id_table, i, 1);
                            }
                        }
                        else
                        {
                            for (int i = 54; i < 93; i = i + 2)
                            {
                                disk_name = disk_name + Convert.ToString((char)id_table[i + 1]) + Convert.ToString((char)id_table[i]);
                            }
                        }
                        disk_name = disk_name.Trim();
                        string disk_disp_name = " (" + device_count.ToString() + ") " + disk_name ;

                        CDI = new CrystalDiskInfo();
                        CDI.PhysicalDrive = physical_id;
                        CDI.ID_Table = id_table;
                        CDI.SMART_Table = smart;
                        // Protocols 0 and 1 both end up as ATA, and 2, the SCSI path, is shown as
                        // USB.
                        if(protocol_type==2)
                        {
                            CDI.Interface = "USB";
                        }
                        else if(protocol_type == 3)
                        {
                            CDI.Interface = "NVMExpress";
                        }
                        else if (protocol_type == 4)
                        {
                            CDI.Interface = "USB(NVMExpress)";
                        }
                        else
                        {
                            CDI.Interface = "ATA";
                        }

                        UpdateCurrentDiskInfo(disk_disp_name, CDI);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plain record for one drive. Text fields default to "" so any key the report omits reads as
    /// empty, while ID_Table and SMART_Table stay null until a dump or probe fills them. They are
    /// public fields rather than properties, which is what lets DoParsing pass SMART_Table by ref.
    /// </summary>
    public class CrystalDiskInfo
    {
        public string BridgeName = "";
        public string Model = "";
        public string PhysicalDrive = "";
        public string Firmware = "";
        public string Serial_Number = "";
        public string Disk_Size = "";
        public string Buffer_Size = "";
        public string Queue_Depth = "";
        public string Number_Of_Sectors = "";
        public string Rotation_Rate = "";
        public string Interface = "";
        public string Major_Version = "";
        public string Minor_Version = "";
        public string Transfer_Mode = "";
        public string Power_On_Hours = "";
        public string Power_On_Count = "";
        public string Host_Reads = "";
        public string Host_Writes = "";
        public string NAND_Writes = "";
        public string Temperature = "";
        public string Health_Status = "";
        public string Features = "";
        public string APM_Level = "";
        public string AAM_Level = "";


        public byte[] ID_Table;
        public byte[] SMART_Table;
    }
}
