/*
 * Finds supported SSDs on background workers and publishes them for the UI.
 * GetSSDInfosWorker_Dowork walks every WMI disk drive and tries a series of access routes (IRST
 * NVMe, USB enclosure bridge, ATA, ATADFP, SCSI, NVMe, SCSINVMe) until one returns identify data
 * whose model matches the loaded XML model list. It then adds SATA and NVMe RAID members reported
 * by the device library. appendToDeviceList decodes serial, firmware and model, parses SMART
 * through the XML definitions, and derives health, temperature and spare-block change before
 * appending a TSDevice to index-aligned device and display-name lists. The finished lists replace
 * the shared globalValues lists only at the end, and the completion handler then refreshes the UI;
 * separate workers look up available firmware by serial number and check for a newer tool version.
 */
#pragma warning disable CS0612 // Variable or property is obsolete

#region <<引用 Using >>

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using RoboSharp;
using TSDeviceInfoLib;
using static Helper.RaidHelper;
using Microsoft.Win32.TaskScheduler;
using System.Windows.Forms;
using MahApps.Metro.Controls;
using System.Xml.XPath;

#endregion <<引用 Using >>

namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds its results in local lists and writes the shared globalValues lists only at the
        /// very end. An exception anywhere before that point abandons the rest of the scan and
        /// leaves the previous TsDeviceList and displayNameList as they were.
        /// </summary>
        private void GetSSDInfosWorker_Dowork(object sender, DoWorkEventArgs e)
        {
            try
            {
                updateSysInfo();
                List<string> tempDisplayNameList = new List<string>();
                List<TSDevice> tempDevList = new List<TSDevice>();
                // Cleared on every scan, so it lists only models seen in this pass that no access
                // route could identify.
                globalValues.notSupportModelList.Clear();
                // Each Win32_DiskDrive row is one physical disk; its Name (a path such as
                // \\.\PHYSICALDRIVE0) becomes phyDrive, which is used to open the disk handle and
                // as the prefix of the short display name.
                ManagementObjectSearcher diskCollection = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");

                Utilities.writeLog_DeviceDetect("===============================================================================");
                // Declared outside the loop, so after the loop phyDrive still holds the last
                // enumerated drive name, and the RAID calls further down pass that value on.
                string phyDrive = string.Empty;

                foreach (ManagementObject diskWmiObj in diskCollection.Get())
                {

                    phyDrive = diskWmiObj["Name"].ToString();

                    string controller = string.Empty;
                    bool isEnclosure = false;
                    bool supportOP = false;
                    string model = diskWmiObj["Caption"].ToString();

                    InterfaceType devInterface = InterfaceType.None;
                    string nvme_raidMode = string.Empty;

                    // Both buffers are passed by ref into each probe stage in turn, so the stage
                    // that runs last decides their contents when the disk is appended.
                    byte[] id_buff = new byte[Constants.TS_ID_BUFFER_SIZE_4K];
                    byte[] smart_buff = new byte[Constants.TS_SMART_BUFFER_SIZE_4K];

                    // Stays true unless a probe path fails; together with a non-empty controller
                    // it decides whether appendToDeviceList is called for this disk.
                    bool read_id_ok = true;

                    //IRST NVMe
                    bool isIRSTNVMe = false;
                    string XMLmatchModelName = string.Empty;
                    string NVMeSize = string.Empty;
                    IRSTClass irstClass = new IRSTClass();

                    Utilities.writeLog_DeviceDetect("[" + phyDrive + "]");
                    Utilities.writeLog_DeviceDetect("--- IRSTNVMe ---");

                    // The IRST route is tried first and counts only if the IRST query fills the
                    // buffers and CheckTSModelName finds the identify data in the XML model list;
                    // on success the handle-based probes are skipped. The NVMe size string
                    // returned by the query is stored as the controller value, which satisfies the
                    // non-empty check before appendToDeviceList.
                    if (irstClass.getIRSTInfo_NVMe(phyDrive, ref id_buff, ref smart_buff, ref NVMeSize) && CheckTSModelName(id_buff, globalValues.XMLInfo, ref XMLmatchModelName))
                    {
                        devInterface = InterfaceType.IRST_NVMe;
                        controller = NVMeSize;
                        isIRSTNVMe = true;
                    }

                    if (!isIRSTNVMe)
                    {
                        // Opened once per disk and shared by every probe stage below; it is closed
                        // after the chain, whichever stage wins.
                        IntPtr disk_handle = Utilities.createDiskHandle(phyDrive);
                        Utilities.writeLog_DeviceDetect("create handle:" + disk_handle.ToString());
                        TSDeviceInfoLib.Device tsDev = null;

                        string TSNVMeControllerName = string.Empty;
                        // CheckTSPIDVID decides from the WMI caption whether the disk is treated
                        // as an enclosure. That path reads the bridge status instead of walking
                        // the probe chain, and it does not check the model against the XML list.
                        if (Utilities.CheckTSPIDVID(model, ref TSNVMeControllerName))
                        {
                            isEnclosure = true;
                            //Check if using SCSI/NVMe device
                            //無法做到完全判斷逐一檢測，故先行判斷device type提前分類
                            bridge_disk_status disk_status;
                            disk_status = new bridge_disk_status();
                            // disk_type picks the enclosure route: 1 reads ID and SMART as SCSI, 0
                            // reads them as NVMe through the bridge, and any other value marks the
                            // disk unreadable so it is not added.
                            RTK_GetDiskStatus(disk_handle, ref disk_status);

                            if (disk_status.disk_type == 1u)
                            {
                                tsDev = new SCSIDevice("");
                                Utilities.writeLog_DeviceDetect("--- SCSI (Enclosure)---");
                                if (!tsDev.GetIDBuffer(disk_handle, ref id_buff))
                                {
                                    read_id_ok = false;
                                }
                                else
                                {
                                    devInterface = InterfaceType.SCSI;
                                    tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                    controller = tsDev.GetControllerName(disk_handle);
                                    // An empty controller would fail the check before
                                    // appendToDeviceList, so SCSI enclosures fall back to SATACTL.
                                    // That value later skips the temperature requirement and
                                    // selects the current/worst/threshold SMART columns, unless
                                    // ParseDiskSMART changes it.
                                    if (string.IsNullOrEmpty(controller)) controller = "SATACTL";
                                }
                            }
                            else if (disk_status.disk_type == 0u)
                            {
                                Utilities.writeLog_DeviceDetect("--- NVMeSCSI (Enclosure)---");
                                Utilities utilities = new Utilities();
                                if (!utilities.ReadID_SCSINVMeRealtek(disk_handle, ref id_buff))
                                {
                                    read_id_ok = false;
                                }
                                else
                                {
                                    devInterface = InterfaceType.SCSINVMe;
                                    utilities.ReadSMART_SCSINVMeRealtek(disk_handle, ref smart_buff);
                                    // NVMe routes use the fixed NVMECTL controller name rather
                                    // than a value read from the drive.
                                    controller = "NVMECTL";
                                }
                            }
                            else
                            {
                                read_id_ok = false;
                            }

                        }
                        else
                        {
                            // Non-enclosure disks walk a fallback chain: ATA (the 64-bit or 32-bit
                            // class, chosen by OS), ATADFP, SCSI, NVMe, then SCSINVMe. The first
                            // stage that passes all its checks sets the interface type. For
                            // example, an NVMe drive that fails the three ATA and SCSI stages is
                            // accepted at the NVMe stage with controller NVMECTL.
                            if (Environment.Is64BitOperatingSystem)
                            {
                                tsDev = new ATA64Device("");
                            }
                            else
                            {
                                tsDev = new ATADevice("");
                            }

                            /* FW can't match with ATA protocol (ONL53-836 / ONL53-827)*/
                            XMLmatchModelName = string.Empty;
                            Utilities.writeLog_DeviceDetect("--- ATA ---");
                            // The short-circuit order matters: the model is matched only after the
                            // ID read succeeds, and the controller name is queried and checked
                            // against the XML content only after the model matches.
                            if (!tsDev.GetIDBuffer(disk_handle, ref id_buff) || (!CheckTSModelName(id_buff, globalValues.XMLInfo, ref XMLmatchModelName)) || !XmlParsingClass.isControllerSupport(tsDev.GetControllerName(disk_handle), globalValues.XMLInfo.xmlContent))
                            {
                                tsDev = new ATADFPDevice("");
                                XMLmatchModelName = string.Empty;
                                Utilities.writeLog_DeviceDetect("---ATADFP---");
                                if (!tsDev.GetIDBuffer(disk_handle, ref id_buff) || (!CheckTSModelName(id_buff, globalValues.XMLInfo, ref XMLmatchModelName)) || !XmlParsingClass.isControllerSupport(tsDev.GetControllerName(disk_handle), globalValues.XMLInfo.xmlContent))
                                {
                                    tsDev = new SCSIDevice("");
                                    XMLmatchModelName = string.Empty;
                                    Utilities.writeLog_DeviceDetect("--- SCSI ---");
                                    if (!tsDev.GetIDBuffer(disk_handle, ref id_buff) || (!CheckTSModelName(id_buff, globalValues.XMLInfo, ref XMLmatchModelName)) || !XmlParsingClass.isControllerSupport(tsDev.GetControllerName(disk_handle), globalValues.XMLInfo.xmlContent))
                                    {
                                        tsDev = new NVMeDevice("");
                                        XMLmatchModelName = string.Empty;
                                        Utilities.writeLog_DeviceDetect("--- NVMe ---");
                                        // The two NVMe stages skip the XML controller check;
                                        // reading the ID and matching the model is enough.
                                        if (!tsDev.GetIDBuffer(disk_handle, ref id_buff) || (!CheckTSModelName(id_buff, globalValues.XMLInfo, ref XMLmatchModelName)))
                                        {
                                            tsDev = new SCSINVMeDevice("");
                                            XMLmatchModelName = string.Empty;
                                            Utilities.writeLog_DeviceDetect("--- NVMeSCSI ---");
                                            if (!tsDev.GetIDBuffer(disk_handle, ref id_buff) || (!CheckTSModelName(id_buff, globalValues.XMLInfo, ref XMLmatchModelName)))
                                            {
                                                // All five stages failed. The WMI caption of the
                                                // first disk whose DeviceID contains phyDrive is
                                                // recorded once in notSupportModelList, and
                                                // read_id_ok is cleared so the disk is dropped.
                                                string description = string.Empty;
                                                WqlObjectQuery diskQuery = new WqlObjectQuery("SELECT * FROM Win32_DiskDrive");
                                                ManagementObjectSearcher diskSearcher = new ManagementObjectSearcher(diskQuery);
                                                foreach (ManagementObject disk in diskSearcher.Get())
                                                {
                                                    if (disk["DeviceID"].ToString().Contains(phyDrive))
                                                    {
                                                        description = disk["Caption"].ToString();
                                                        if (!globalValues.notSupportModelList.Contains(description))
                                                        {
                                                            globalValues.notSupportModelList.Add(description);
                                                        }
                                                        break;
                                                    }
                                                }
                                                read_id_ok = false;
                                            }
                                            else
                                            {
                                                devInterface = InterfaceType.SCSINVMe;
                                                tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                                controller = "NVMECTL";
                                            }
                                        }
                                        else
                                        {
                                            // A plain NVMe match reads SMART through the same
                                            // NVMeDevice object that read the ID.
                                            devInterface = InterfaceType.NVMe;
                                            tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                            controller = "NVMECTL";
                                        }
                                    }
                                    else
                                    {
                                        // A SCSI match whose XML model name contains either of
                                        // these two strings, compared in upper case, is treated as
                                        // SCSINVMe. The device object is swapped for
                                        // SCSINVMeDevice for the SMART and controller reads, while
                                        // id_buff keeps the data read through the SCSI stage.
                                        if (XMLmatchModelName.ToUpper().Contains("ESD350C") || XMLmatchModelName.ToUpper().Contains("ESD370C"))
                                        {
                                            devInterface = InterfaceType.SCSINVMe;
                                            tsDev = new SCSINVMeDevice("");
                                            tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                            controller = tsDev.GetControllerName(disk_handle);
                                        }
                                        else
                                        {
                                            devInterface = InterfaceType.SCSI;
                                            tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                            controller = tsDev.GetControllerName(disk_handle);
                                        }

                                    }
                                }
                                else
                                {
                                    // An ATADFP match ends as SATA, like the first ATA stage, with
                                    // SMART and the controller read through the same device object
                                    // and the same supportOP test.
                                    devInterface = InterfaceType.SATA;
                                    tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                    controller = tsDev.GetControllerName(disk_handle);
                                    // A nonzero value from getOriginalLBA sets supportOP; only the
                                    // two SATA outcomes run this test, so every other route
                                    // appends with supportOP false.
                                    if (getOriginalLBA(disk_handle) != 0)
                                    {
                                        supportOP = true;
                                    }
                                }
                            }
                            else
                            {
                                devInterface = InterfaceType.SATA;
                                tsDev.GetSMARTBuffer(disk_handle, ref smart_buff);
                                controller = tsDev.GetControllerName(disk_handle);
                                if (getOriginalLBA(disk_handle) != 0)
                                {
                                    supportOP = true;
                                }
                            }
                        }
                        // Closed before the device is appended; appendToDeviceList works only from
                        // the buffers and strings, not from this handle.
                        Utilities.closeHandle(disk_handle);
                    }

                    // A stage can succeed and still get an empty name from GetControllerName, so
                    // the controller check is needed as well as read_id_ok; such disks are
                    // skipped.
                    if (read_id_ok && !string.IsNullOrEmpty(controller))
                    {
                        if (appendToDeviceList(phyDrive, diskWmiObj, devInterface, isEnclosure, id_buff, smart_buff, nvme_raidMode, supportOP, controller, ref tempDevList, ref tempDisplayNameList)) continue;
                    }
                }
                // RAID members come from GetRaidDeviceList rather than from the WMI loop: SATA
                // arrays are queried through the ATA class and NVMe arrays through NVMeDevice.
                Utilities.writeLog_DeviceDetect("[RAID]");
                InterfaceType devInterface2 = InterfaceType.None;
                byte[] id_buff2 = new byte[Constants.TS_ID_BUFFER_SIZE_4K];
                byte[] smart_buff_raid = new byte[Constants.TS_SMART_BUFFER_SIZE_4K];
                string XmlControllerName = string.Empty;
                string model2 = string.Empty;
                byte[] id_buff_SATA = new byte[Constants.TS_ID_BUFFER_SIZE_0_5K];
                byte[] smart_buff_SATA = new byte[Constants.TS_ID_BUFFER_SIZE_0_5K];
                byte[] id_buff_NVMe = new byte[Constants.TS_ID_BUFFER_SIZE_4K];
                byte[] smart_buff_NVMe = new byte[Constants.TS_ID_BUFFER_SIZE_0_5K];

                Utilities.writeLog_DeviceDetect("---RAID_SATA---");
                List<RaidInfo> raidInfoListsata = new List<RaidInfo>();
                TSDeviceInfoLib.Device test = null;
                // The ATA class is chosen by OS bitness here, as in the per-disk probe.
                if (Environment.Is64BitOperatingSystem)
                {
                    test = new ATA64Device("");
                }
                else
                {
                    test = new ATADevice("");
                }
                raidInfoListsata = test.GetRaidDeviceList();
                for (int ii = 0; ii < raidInfoListsata.Count(); ii++)
                {
                    Utilities.writeLog_DeviceDetect("# Item " + (ii + 1).ToString() + ":");
                    string XMLmatchModelName = string.Empty;
                    // Only members whose identify data matches the XML model list are appended.
                    // Each one gets the controller name from its RaidInfo, a null wmiObj and an
                    // empty raid mode string.
                    if (CheckTSModelName(raidInfoListsata[ii].id, globalValues.XMLInfo, ref XMLmatchModelName))
                    {
                        devInterface2 = InterfaceType.RAID_SATA;
                        //避免 RAID 無支援但獨立可支援會被覆蓋
                        smart_buff_raid = raidInfoListsata[ii].smart;
                        id_buff2 = raidInfoListsata[ii].id;
                        XmlControllerName = raidInfoListsata[ii].ctl;
                        // With a null wmiObj, the capacity comes only from the offset-200 field of
                        // the identify buffer.
                        appendToDeviceList(phyDrive, null, devInterface2, false, id_buff2, smart_buff_raid, model2, false, XmlControllerName, ref tempDevList, ref tempDisplayNameList);
                    }

                }

                //顯示RAID裝置於UI
                Utilities.writeLog_DeviceDetect("---RAID_NVMe---");
                // Declared outside the loop, but every branch of the switch below assigns it, so
                // no label carries over from one member to the next.
                string raidMode = string.Empty;
                List<RaidInfo> raidInfoListNVMe = new List<RaidInfo>();
                test = new NVMeDevice("");
                raidInfoListNVMe = test.GetRaidDeviceList();
                for (int ii = 0; ii < raidInfoListNVMe.Count(); ii++)
                {
                    Utilities.writeLog_DeviceDetect("# Item " + (ii + 1).ToString() + ":");
                    string XMLmatchModelName = string.Empty;
                    if (CheckTSModelName(raidInfoListNVMe[ii].id, globalValues.XMLInfo, ref XMLmatchModelName))
                    {
                        devInterface2 = InterfaceType.RAID_NVMe;
                        //避免 RAID 無支援但獨立可支援會被覆蓋
                        smart_buff_raid = raidInfoListNVMe[ii].smart;
                        id_buff2 = raidInfoListNVMe[ii].id;

                        XmlControllerName = "NVMECTL";
                        // A raidStatus of 0 labels the array by raidType (1 gives RAID 0, 2 gives
                        // RAID 1, anything else plain RAID). Status 1 uses the localized degraded
                        // string, status 2 the rebuild string, and any other status the failure
                        // string.
                        switch (raidInfoListNVMe[ii].raidStatus)
                        {
                            case 0:
                                switch (raidInfoListNVMe[ii].raidType)
                                {
                                    case 1:
                                        raidMode = "RAID 0";
                                        break;
                                    case 2:
                                        raidMode = "RAID 1";
                                        break;
                                    default:
                                        raidMode = "RAID";
                                        break;
                                }
                                break;
                            case 1:
                                raidMode = SSDScopeApp.Resources.Resources.strRaidDegraded;
                                break;
                            case 2:
                                raidMode = SSDScopeApp.Resources.Resources.strRaidRebuild;
                                break;
                            default:
                                raidMode = SSDScopeApp.Resources.Resources.strFail;
                                break;
                        }

                        // The array's nvmeDiskSize goes in as NVMeRaidDiskSize and, when nonzero,
                        // overrides every other capacity source in appendToDeviceList.
                        appendToDeviceList(phyDrive, null, devInterface2, false, id_buff2, smart_buff_raid, raidMode, false, XmlControllerName, ref tempDevList, ref tempDisplayNameList, raidInfoListNVMe[ii].nvmeDiskSize);
                    }

                }


                // Builds one phyDrive-model short name per appended device, growing the array by
                // one element each pass. RAID entries use the phyDrive stored on the device, so
                // they read as RAID-model.
                string[] shortNameList = new string[0];
                for (int i = 0; i < tempDisplayNameList.Count; i++)
                {
                    Array.Resize(ref shortNameList, shortNameList.Length + 1);
                    shortNameList[shortNameList.Length - 1] = tempDevList[i].phyDrive + "-" + tempDevList[i].modelName.Trim();
                }
                // The result replaces the display names entirely, and the next loop indexes it
                // together with tempDevList, so it must hold one entry per device in the same
                // order.
                string[] showName = Show_SSDList(shortNameList);
                tempDisplayNameList.Clear();
                foreach (string s in showName)
                {
                    tempDisplayNameList.Add(s);
                }

                double capacityPercentage = 0;
                string freeSpaceStr = string.Empty;
                string usedSpaceStr = string.Empty;
                string totalSpaceStr = string.Empty;

                for (int i = 0; i < tempDisplayNameList.Count; i++)
                {
                    // DiskSpace fills the three strings by ref and returns the value stored as
                    // capacity_percentage. The strings are reused across iterations, so each
                    // device gets whatever the latest call wrote.
                    capacityPercentage = Utilities.DiskSpace(tempDisplayNameList[i], tempDevList[i].phyDrive, ref freeSpaceStr, ref usedSpaceStr, ref totalSpaceStr, tempDevList[i].maxLBA);
                    tempDevList[i].capacity_percentage = capacityPercentage;
                    tempDevList[i].str_freeSpace = freeSpaceStr;
                    tempDevList[i].str_usedSpace = usedSpaceStr;
                    tempDevList[i].str_totalSpace = totalSpaceStr;
                    tempDevList[i].displayName = tempDisplayNameList[i];
                }

                // The shared lists are swapped only after the whole scan completes, so readers
                // never see a half-built list. Clear first empties the old list objects, so any
                // code still holding a reference to them sees them empty.
                globalValues.TsDeviceList.Clear();
                globalValues.displayNameList.Clear();
                globalValues.TsDeviceList = tempDevList;
                globalValues.displayNameList = tempDisplayNameList;
            }
            catch (Exception ex)
            {
                // The error is sent to the crash reporter instead of being rethrown, so
                // RunWorkerCompleted runs with e.Error null.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Decodes identity strings from idBuffer, parses SMART through the XML definitions, and on
        /// success stores a new TSDevice in global_Current_Device and appends it, with its model
        /// name, to the two lists, which must stay index-aligned. Returns false when SMART parsing
        /// yields nothing, when a required max-erase item is missing, or when the temperature is
        /// missing, unparsable or outside -50..150 on a non-SATACTL controller. Returns true both
        /// when a device is added and when one with the same serial is already listed.
        /// </summary>
        private bool appendToDeviceList(string phyDrive, ManagementObject wmiObj, InterfaceType devInterface, bool isEnclosure, byte[] idBuffer, byte[] smartBuffer, string nvme_raidMode, bool supportOP, string controller, ref List<TSDevice> ref_tempDevList, ref List<string> ref_tempDisplayNameList, UInt64 NVMeRaidDiskSize = 0)
        {
            String serialNum = string.Empty;
            String firmVer = string.Empty;
            String modelName = string.Empty;

            UInt64 user_capacity_sector = 0;
            string remainLifeContent = string.Empty;
            string interfaceStr = string.Empty;
            string supportInterfaceStr = string.Empty;

            if (wmiObj != null && wmiObj["Size"] != null)
                user_capacity_sector = (UInt64)Convert.ToInt64(wmiObj["Size"].ToString()) / 512; //user capacity

            string protocol_raw = Utilities.GetInterfaceProp(devInterface).Interface;

            // SATA and SCSI routes decode ATA IDENTIFY DEVICE strings, which pack two ASCII
            // characters per 16-bit word with the bytes swapped, so each pair is read odd byte
            // first. The serial comes from bytes 20-39, firmware from 46-53 and model from 54-93;
            // for example, the bytes B,A at 54 and 55 yield AB.
            if (protocol_raw.Contains("SATA") || protocol_raw.Contains("SCSI"))
            {

                for (int i = 0; i < 10; i++)
                {
                    serialNum += System.Text.Encoding.Default.GetString(idBuffer, 20 + (i * 2 + 1), 1) + System.Text.Encoding.Default.GetString(idBuffer, 20 + (i * 2), 1);
                }

                for (int i = 0; i < 4; i++)
                {
                    firmVer += System.Text.Encoding.Default.GetString(idBuffer, 46 + (i * 2 + 1), 1) + System.Text.Encoding.Default.GetString(idBuffer, 46 + (i * 2), 1);
                }

                for (int i = 0; i < 20; i++)
                {
                    modelName += System.Text.Encoding.Default.GetString(idBuffer, 54 + (i * 2 + 1), 1) + System.Text.Encoding.Default.GetString(idBuffer, 54 + (i * 2), 1);
                    // Null bytes are removed and the text trimmed after every pair, so trailing
                    // space padding never ends up in the model name.
                    modelName = modelName.Replace("\0", "").Trim();
                }

                // Enclosure devices are labelled USB in both interface strings; other SATA and
                // SCSI devices get both strings from getInterfaces.
                if (isEnclosure)
                {
                    interfaceStr = "USB";
                    supportInterfaceStr = "USB";
                }
                else
                    getInterfaces(phyDrive, modelName, controller, idBuffer, ref interfaceStr, ref supportInterfaceStr);
            }
            else if (protocol_raw.ToUpper().Contains("NVME"))
            {
                // Uses the NVMe Identify Controller layout: serial in bytes 4-23, read up to the
                // first zero byte; model in 24-63; firmware revision in 64-71. All are plain ASCII
                // without byte swapping.
                ASCIIEncoding asc = new ASCIIEncoding();
                for (int i = 4; i <= 23; i++)
                {
                    if (!idBuffer[i].Equals(new byte()))
                        serialNum += asc.GetString(idBuffer, i, 1);
                    else
                        break;
                }

                for (int i = 24; i <= 63; i++)
                {
                    modelName += asc.GetString(idBuffer, i, 1);
                    modelName = modelName.Replace("\0", "").Trim();
                }

                // Firmware keeps its padding here and is trimmed only when it is stored on the
                // device.
                for (int i = 64; i <= 71; i++)
                {
                    firmVer += asc.GetString(idBuffer, i, 1);
                }

                if (devInterface == InterfaceType.SCSINVMe)
                {
                    interfaceStr = "USB(NVMExpress)";
                    supportInterfaceStr = "USB(NVMExpress)";
                }
                else if (devInterface == InterfaceType.IRST_NVMe)
                {
                    // Bytes 80-83 hold the NVMe version, with the major number in byte 82 and the
                    // minor number in byte 81, so 1 and 4 give NVM Express 1.4. Controllers that
                    // report 0 there come before that field was defined, hence the 1.0/1.1 text.
                    string nvmeVersion = (idBuffer[82] == 0)
                        ? "NVM Express 1.0/1.1"
                        : $"NVM Express {idBuffer[82]}.{idBuffer[81]}";

                    interfaceStr = nvmeVersion;
                    supportInterfaceStr = nvmeVersion;
                }
                else
                {
                    // Other NVMe devices get their link strings from getInterfaces_NVMe. The PCIe
                    // prefix is added only to a non-empty string, so a missing value stays empty
                    // and is later shown as --.
                    getInterfaces_NVMe(phyDrive, ref interfaceStr, ref supportInterfaceStr);
                    if (!string.IsNullOrEmpty(interfaceStr))
                    {
                        interfaceStr = "PCIe - " + interfaceStr;
                    }
                    if (!string.IsNullOrEmpty(supportInterfaceStr))
                    {
                        supportInterfaceStr = "PCIe - " + supportInterfaceStr;
                    }
                }
            }

            ulong ultemp;
            // The 8 bytes at offset 200 are read as a sector count and, when nonzero, replace the
            // WMI size; in ATA identify data this is words 100-103, the 48-bit addressable sector
            // count. A nonzero RAID disk size then overrides both.
            int offset = 200;
            ultemp = BitConverter.ToUInt64(idBuffer, offset);
            if (ultemp != 0)
            {
                user_capacity_sector = ultemp;
            }
            if (NVMeRaidDiskSize != 0) user_capacity_sector = NVMeRaidDiskSize;

            string temperature_C = string.Empty;
            string strAveEraseCnt = string.Empty;
            string strCurBadSpareCnt = string.Empty;
            string strValidSpareBlock = string.Empty;
            float healthPercentage = 0;
            string strTemp = string.Empty;
            string strValidSpareBlockPer = string.Empty;
            string strPowerCycle = string.Empty;
            List<SMARTItem> SmartList = new List<SMARTItem>();

            // ParseDiskSMART fills SmartList from the raw SMART buffer using the XML definitions.
            // It receives controller by ref, so every later controller check uses the value it
            // leaves.
            XmlParsingClass.ParseDiskSMART(phyDrive, devInterface, isEnclosure, ref controller, firmVer, modelName.Trim(), smartBuffer, globalValues.XMLInfo, ref SmartList);

            // Each SMART item is matched by case-insensitive substrings of its id and feature
            // name, and when several items match the same target the later one in the list wins.
            // For example, items named Valid Spare and Available Spare both feed
            // strValidSpareBlock, and whichever comes last is kept.
            for (int i = 0; i < SmartList.Count; i++)
            {
                if (SmartList[i].id.ToUpper().Contains("A9") && SmartList[i].feature.ToUpper().Contains("REMAIN") && SmartList[i].feature.ToUpper().Contains("LIFE") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    remainLifeContent = SmartList[i].content;

                    // Remaining life must be an integer string. Values outside 0..100 are forced
                    // to 0, both here and in the stored SMART item. A non-numeric value makes
                    // Convert.ToInt32 throw out of this method into the scan worker's catch.
                    if (Convert.ToInt32(remainLifeContent) < 0 || Convert.ToInt32(remainLifeContent) > 100)
                    {
                        remainLifeContent = SmartList[i].content = "0";
                    }
                }

                if (SmartList[i].id.ToUpper().Contains("A7") && SmartList[i].feature.ToUpper().Contains("AVER") && SmartList[i].feature.ToUpper().Contains("ERASE") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strAveEraseCnt = SmartList[i].content;
                }
                // strTemp holds the percentage-used value, not a temperature; it goes to
                // CountHealthPercentage along with remaining life and average erase count.
                if (SmartList[i].feature.ToUpper().Contains("PERCENTAGE") && SmartList[i].feature.ToUpper().Contains("USED") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strTemp = SmartList[i].content;
                }
                if (SmartList[i].feature.ToUpper().Contains("VALID") && SmartList[i].feature.ToUpper().Contains("SPARE") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strValidSpareBlock = SmartList[i].content;
                }
                if (SmartList[i].feature.ToUpper().Contains("AVAILABLE") && SmartList[i].feature.ToUpper().Contains("SPARE") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strValidSpareBlock = SmartList[i].content;
                }
                if (SmartList[i].feature.ToUpper().Contains("SPARE") && SmartList[i].feature.ToUpper().Contains("BLOCK") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strValidSpareBlock = SmartList[i].content;
                }
                if (SmartList[i].feature.ToUpper().Contains("RUNTIME") && SmartList[i].feature.ToUpper().Contains("INVALID") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strCurBadSpareCnt = SmartList[i].content;
                }
                if (SmartList[i].feature.ToUpper().Contains("REALLOCATE") && SmartList[i].feature.ToUpper().Contains("SECTOR") && SmartList[i].feature.ToUpper().Contains("COUNT") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strCurBadSpareCnt = SmartList[i].content;
                }
                if (SmartList[i].feature.ToUpper().Contains("LATER") && SmartList[i].feature.ToUpper().Contains("BAD") && SmartList[i].feature.ToUpper().Contains("COUNT") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strCurBadSpareCnt = SmartList[i].content;
                }
                if (SmartList[i].id.ToUpper().Contains("F4") && SmartList[i].feature.ToUpper().Contains("AVG") && SmartList[i].feature.ToUpper().Contains("ERASE") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strAveEraseCnt = SmartList[i].content;
                }

                if (SmartList[i].feature.ToUpper().Contains("POWER") && SmartList[i].feature.ToUpper().Contains("CYCLE") && !string.IsNullOrEmpty(SmartList[i].content))
                {
                    strPowerCycle = SmartList[i].content;
                }
            }


            // An empty SmartList means no SMART item could be decoded, so the device is not added
            // and the caller moves on.
            if (SmartList.Count() == 0)
            {
                Utilities.writeLog_DeviceDetect("\"" + controller + "\" parse SMART Error");
                return false;
            }
            else
            {
                Utilities.writeLog_DeviceDetect("\"" + controller + "\" parse SMART Sucess");
                SMARTItem temperatureItem = null;
                SMARTItem maxEraseItem = null;

                // Takes the first item whose feature mentions TEMPERA. Non-NVMe drives also need
                // id C2, so other temperature-like ATA attributes are ignored.
                foreach (SMARTItem smartItem in SmartList)
                {
                    bool isNVMe = Utilities.GetInterfaceProp(devInterface).Interface.ToUpper().Contains("NVME");
                    if (smartItem.feature.ToUpper().Contains("TEMPERA") && (isNVMe || smartItem.id.ToUpper().Contains("C2")))
                    {
                        temperatureItem = smartItem;
                        break;
                    }
                }

                int waferLimit = 0;

                bool hasMaxEraseCountValidSpare = false;
                // Non-NVMe drives need a maximum-erase-count item, whose content becomes
                // waferLimit for the health formula; NVMe drives pass waferLimit 0.
                if (!Utilities.GetInterfaceProp(devInterface).Interface.ToUpper().Contains("NVME"))
                {
                    //20220829: Add JMF751 support JMicron 751
                    if (controller.StartsWith("JM"))
                    {
                        // For controllers whose name starts with JM, the max-erase item is picked
                        // by position: it is the item directly after the first one whose id
                        // contains AD. If that AD item is last in the list, maxEraseItem stays
                        // null and the method returns false below.
                        foreach (SMARTItem smartItem in SmartList)
                        {
                            if (hasMaxEraseCountValidSpare)
                            {
                                maxEraseItem = smartItem;
                                break;
                            }
                            if (smartItem.id.Trim().ToUpper().Contains("AD"))
                            {
                                hasMaxEraseCountValidSpare = true;
                                continue;
                            }
                            else
                                continue;
                        }
                    }
                    else
                    {
                        // Other controllers take the first item whose feature contains MAX and
                        // ERASE and whose id contains A8 or F5.
                        foreach (SMARTItem smartItem in SmartList)
                        {
                            if (smartItem.feature.ToUpper().Contains("MAX") && smartItem.feature.ToUpper().Contains("ERASE"))
                            {
                                if (smartItem.id.Trim().ToUpper().Contains("A8") || smartItem.id.Trim().ToUpper().Contains("F5"))
                                {
                                    hasMaxEraseCountValidSpare = true;
                                    maxEraseItem = smartItem;
                                    break;
                                }
                            }
                        }
                    }

                    if (hasMaxEraseCountValidSpare)
                    {
                        if (maxEraseItem == null) return false;
                        // The max-erase content must be an integer string, or int.Parse throws.
                        // When no such item exists, health is simply 0.
                        waferLimit = int.Parse(maxEraseItem.content);
                        healthPercentage = Utilities.CountHealthPercentage(remainLifeContent, strTemp, strAveEraseCnt, devInterface, waferLimit);
                    }
                    else
                        healthPercentage = 0f;
                }
                else
                {
                    healthPercentage = Utilities.CountHealthPercentage(remainLifeContent, strTemp, strAveEraseCnt, devInterface, waferLimit);
                }

                // Any health value outside 0..100 from CountHealthPercentage is shown as 0.
                if (healthPercentage < 0 || healthPercentage > 100)
                    healthPercentage = 0.0f;

                // Replaced on every call that reaches this point, so after a scan it refers to the
                // last device processed here. RunWorkerCompleted reads its controller to choose
                // the SMART grid layout.
                global_Current_Device = new TSDevice();
                global_Current_Device.modelName = modelName.Trim();
                global_Current_Device.fwVersion = firmVer.Trim();
                global_Current_Device.sn = serialNum.Trim();
                global_Current_Device.deviceInterface = devInterface;
                global_Current_Device.id_buff = idBuffer;
                // If the protocol is not RAID, phyDrive comes from the WMI Name, or is ERROR when
                // there is no WMI object.
                if (Utilities.GetInterfaceProp(devInterface).Protocal.Contains("RAID")) global_Current_Device.phyDrive = "RAID"; // use for update firmware RAID
                else if (wmiObj != null) global_Current_Device.phyDrive = wmiObj["Name"].ToString();
                else global_Current_Device.phyDrive = "ERROR";
                global_Current_Device.controller = controller;
                global_Current_Device.isSupportOP = supportOP;
                global_Current_Device.smart_buff = smartBuffer;
                global_Current_Device.glo_SMARTItem_list = SmartList;
                // Drives whose controller is not SATACTL must report a temperature. The integer
                // part before the first dot is used, so content 45.8 gives 45; values below -50 or
                // above 150 reject the device.
                if (controller != "SATACTL")
                {
                    if (temperatureItem != null && int.TryParse(temperatureItem.content.Split('.')[0], out int tempValue))
                    {
                        if (tempValue < -50 || tempValue > 150)
                        {
                            Utilities.writeLog_DeviceDetect($"temperature out of range: {tempValue} (not add)");
                            return false;
                        }

                        global_Current_Device.temperature_C = tempValue.ToString();
                        global_Current_Device.temperature_F = Utilities.CelsiusToFahrenheit(tempValue).ToString();
                    }
                    else
                    {
                        Utilities.writeLog_DeviceDetect($"Invalid temperature format: {temperatureItem?.content}");
                        return false;
                    }

                }

                global_Current_Device.healthPercentage = healthPercentage;
                // Counters whose text does not parse as an integer keep the TSDevice defaults.
                if (int.TryParse(strValidSpareBlock, out int val)) global_Current_Device.validSpareBlock = val;
                if (int.TryParse(strCurBadSpareCnt, out int curBadSpareCnt)) global_Current_Device.currentBadSpareCnt = curBadSpareCnt;
                if (int.TryParse(strAveEraseCnt, out int eraseVal)) global_Current_Device.averageEraseCnt = eraseVal;
                if (int.TryParse(strPowerCycle, out int powercycle)) global_Current_Device.powerCycle = powercycle;
                global_Current_Device.maxLBA = user_capacity_sector;
                // Each empty interface string is shown as --. supportInterface is filled from
                // interfaceStr and currentInterface from supportInterfaceStr.
                global_Current_Device.supportInterface = string.IsNullOrEmpty(interfaceStr) ? "--" : interfaceStr;
                global_Current_Device.currentInterface = string.IsNullOrEmpty(supportInterfaceStr) ? "--" : supportInterfaceStr;
                // RAID NVMe entries replace both interface strings with NVMe and carry the raid
                // mode label; RAID SATA entries replace only the current interface.
                if (devInterface == InterfaceType.RAID_NVMe)
                {
                    global_Current_Device.supportInterface = "NVMe";
                    global_Current_Device.currentInterface = "NVMe";
                    global_Current_Device.nvme_raidMode = nvme_raidMode;
                }
                else if (devInterface == InterfaceType.RAID_SATA)
                {
                    global_Current_Device.currentInterface = "RAID";
                }

                // previousBadSpareDict persists across scans, keyed by serial, and yields
                // badSpareIncrease since the last scan. For NVMe it is the drop in valid spare
                // blocks (prev 100, now 97 gives 3); for other drives it is the rise in bad blocks
                // (prev 5, now 7 gives 2). The first sighting of a serial only records the
                // baseline.
                int prevSpare = -1;
                if (previousBadSpareDict.TryGetValue(global_Current_Device.sn, out prevSpare))
                {
                    //NVMe define validSpare is lesser
                    if (Utilities.GetInterfaceProp(global_Current_Device.deviceInterface).Interface.Contains("NVME"))
                    {
                        global_Current_Device.badSpareIncrease = prevSpare - global_Current_Device.validSpareBlock;
                        previousBadSpareDict[global_Current_Device.sn] = global_Current_Device.validSpareBlock;
                    }
                    else
                    {
                        global_Current_Device.badSpareIncrease = global_Current_Device.currentBadSpareCnt - prevSpare;
                        previousBadSpareDict[global_Current_Device.sn] = global_Current_Device.currentBadSpareCnt;
                    }
                }
                else
                {
                    if (Utilities.GetInterfaceProp(global_Current_Device.deviceInterface).Interface.Contains("NVME"))
                    {
                        previousBadSpareDict.Add(global_Current_Device.sn, global_Current_Device.validSpareBlock);
                    }
                    else
                    {
                        previousBadSpareDict.Add(global_Current_Device.sn, global_Current_Device.currentBadSpareCnt);
                    }
                }

                string firmNamePair = string.Empty;
                // firmwareAvailableDict is filled by FWCheckWorker_Dowork with version#fileName
                // values keyed by serial, so a device gets the pair only if that worker has
                // already run.
                if (globalValues.firmwareAvailableDict.TryGetValue(global_Current_Device.sn, out firmNamePair))
                {
                    global_Current_Device.firmwareVerNamePair = firmNamePair;
                }
                global_Current_Device.isEnclosure = isEnclosure;
                // Serial numbers deduplicate the list. A drive found both through WMI and as a
                // RAID member keeps its first entry, and the method still returns true.
                TSDevice tsDevice = ref_tempDevList.FirstOrDefault(item => item.sn == global_Current_Device.sn);
                if (tsDevice != null)
                {
                    Utilities.writeLog_DeviceDetect(string.Format("{0}_{1} already exists, not add", global_Current_Device.modelName,
                        global_Current_Device.sn));
                    return true;
                }
                else
                {
                    ref_tempDevList.Add(global_Current_Device);
                    ref_tempDisplayNameList.Add(modelName.Trim());
                    Utilities.writeLog_DeviceDetect("***[" + global_Current_Device.modelName + "_" + global_Current_Device.sn + " Added]***");
                    return true;
                }
            }
        }

        /// <summary>
        /// Runs on completion of the scan worker and refreshes the UI from the globalValues lists
        /// that the scan published.
        /// </summary>
        private void GetSSDInfosWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                //진행狀態動態圖顯示_關閉 
                tab_status_fa.Visibility = Visibility.Hidden;

                ChangeDiskDisplay();

                // The SMART window is refreshed only while it exists and its grid has more than
                // two columns. Rows come from LoadCollectionData, and the layout follows
                // global_Current_Device.controller as currently set.
                if (!(smartWin is null))
                {
                    if (smartWin.SmartGrid.Columns.Count > 2)
                    {
                        List<Smart> smartLs = LoadCollectionData();
                        smartWin.SmartGrid.Items.Clear();
                        globalValues.devSMARTDict.Clear();
                        //if controller == sata
                        if (global_Current_Device.controller == "SATACTL")
                        {
                            for (int i = 0; i < smartLs.Count; i++)
                            {
                                smartWin.SmartGrid.Items.Add(new Smart() { ID = smartLs[i].ID, Current = smartLs[i].Current, Worst = smartLs[i].Worst, Threshold = smartLs[i].Threshold, Content = smartLs[i].Content });
                                globalValues.devSMARTDict.Add(" [" + smartLs[i].ID + "]# " + smartLs[i].Current + "#" + smartLs[i].Worst + "#" + smartLs[i].Threshold, " " + smartLs[i].Content);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < smartLs.Count; i++)
                            {
                                smartWin.SmartGrid.Items.Add(new Smart() { ID = smartLs[i].ID, Feature = smartLs[i].Feature, Content = smartLs[i].Content });
                                globalValues.devSMARTDict.Add(" [" + smartLs[i].ID + "]# " + smartLs[i].Feature, " " + smartLs[i].Content);
                            }
                        }
                    }
                    smartWin.tab_smart_fa.Visibility = Visibility.Hidden;
                }


                // The tab control is disabled when the scan found no supported device.
                if (globalValues.TsDeviceList.Count == 0)
                    scopeTabControl.IsEnabled = false;
                else
                    scopeTabControl.IsEnabled = true;

                // Ready removable drives are recorded in usbmap by root name with their total
                // size; TryAdd leaves existing entries unchanged.
                foreach (System.IO.DriveInfo d in System.IO.DriveInfo.GetDrives())
                {
                    if (d.IsReady == true && d.DriveType == DriveType.Removable)
                    {
                        usbmap.TryAdd(d.Name, d.TotalSize);
                    }
                }

                //search FW version
                bgFWCheck();

                //collect user log
                bgUploadDB();

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Does nothing while another operation is processing or when no device is listed. For each
        /// non-enclosure device, update_FW reports whether firmware is available and returns the
        /// file name and version by ref. The first result per serial is stored as version#fileName,
        /// the format appendToDeviceList copies into firmwareVerNamePair.
        /// </summary>
        private void FWCheckWorker_Dowork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (globalValues.isOtherProcessing || globalValues.TsDeviceList.Count == 0)
                {
                    return;
                }
                Dictionary<string, string> tempFWList = new Dictionary<string, string>();

                for (int i = 0; i < globalValues.TsDeviceList.Count; i++)
                {
                    if (!globalValues.TsDeviceList[i].isEnclosure)
                    {
                        string fileName = string.Empty;
                        string version = string.Empty;
                        if (FWUpdate.update_FW(globalValues.TsDeviceList[i].sn, globalValues.TsDeviceList[i].fwVersion, globalValues.TsDeviceList[i].modelName, ref fileName, ref version))
                        {
                            try
                            {
                                if (!tempFWList.ContainsKey(globalValues.TsDeviceList[i].sn))
                                    tempFWList.Add(globalValues.TsDeviceList[i].sn, version + "#" + fileName);
                            }
                            catch (Exception ex)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                            }
                        }
                    }
                }
                // Cleared before being replaced, so any code holding the old dictionary sees it
                // empty.
                globalValues.firmwareAvailableDict.Clear();
                globalValues.firmwareAvailableDict = tempFWList;



            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void FWCheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Reads the current, latest and minimum tool versions from the loaded XML. Only when a
        /// connection exists does it ask AppUpdate about a newer version; hasNewVersion writes
        /// toolNewVersion, xmlHasNewVersion and releaseNote through ref. A false result resets
        /// toolNewVersion to -1 and xmlHasNewVersion to false, and with no connection the fields
        /// keep their previous values.
        /// </summary>
        private void UpdateToolVersionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                #region Update Tool Version Check
                //1.1 check internet - access tool website
                //1.2 check tool xml version
                string toolCurVersion = string.Empty;
                string toolXmlVersion = string.Empty;
                string toolXmlMinVersion = string.Empty;
                XmlParsingClass.GetToolXmlVer(ref toolCurVersion, ref toolXmlVersion, ref toolXmlMinVersion, globalValues.XMLInfo.xmlContent);

                if (Utilities.ConnectionExists())
                {
                    AppUpdate appup = new AppUpdate();
                    if (!appup.hasNewVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, toolXmlVersion, ref toolNewVersion, ref xmlHasNewVersion, ref releaseNote))
                    {
                        toolNewVersion = "-1";
                        xmlHasNewVersion = false;
                    }
                }

                #endregion Update Tool Version Check
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
#pragma warning restore CS0612 // Variable or property is obsolete
