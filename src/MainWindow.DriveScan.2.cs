/*
 * Finds the SSDs the app recognises among the machine's disks and builds the device list the
 * window shows. Each WMI disk is first queried through the IRST NVMe path. If that fails, a handle
 * is opened and ATA, ATA DFP, SCSI, NVMe and SCSI-over-NVMe readers are tried in turn until one
 * returns identify data whose model CheckTSModelName accepts. RAID members from the ATA and NVMe
 * RAID enumerations are added after that. appendToDeviceList turns each match into a TSDevice with
 * capacity, SMART, temperature, health and bad-spare change, and skips serials already listed. The
 * scan's completion handler refreshes the UI and starts the firmware check, whose serial-keyed
 * results are read back on the next scan. A separate worker looks for new tool and XML versions
 * and reruns the scan when new XML arrives.
 */
using FontAwesome.WPF;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TSDeviceInfoLib;
using System.Windows.Input;
using System.IO;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Shapes;
using System.ComponentModel;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Management;
using Microsoft.Win32;

namespace SSDScopeApp
{
    // <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window
    {
        #region ssd stuffs

        #region parse ssd data

        /// <summary>
        /// Runs on a background worker, so results are built in local lists and moved into
        /// globalValues only after every disk and RAID entry is processed. An exception anywhere
        /// before that point goes to Crashes and leaves the previous global lists as they were.
        /// </summary>
        void GetSSDInfosWorker_Dowork(object sender, DoWorkEventArgs e)
        {
            try
            {
                updateSysInfo();
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_DiskDrive");
                List<string> tempDisplayNameList = new List<string>();
                List<TSDevice> tempDevList = new List<TSDevice>();

                Utilities.writeLog_DeviceDetect("===============================================================================");
                // Cleared once per scan, so the list holds only drives that matched none of the
                // readers in this pass.
                globalValues.notSupportModelList.Clear();
                foreach (ManagementObject wmi_HD in searcher.Get())
                {
                    byte[] idBuffer = new byte[512];
                    byte[] smartBuffer = new byte[512];
                    string wmiName = wmi_HD["Name"].ToString();
                    string raidMode = string.Empty;
                    bool supportOP = false;
                    InterfaceType deviceInterface = InterfaceType.None;
                    string IRSTModel = string.Empty;
                    // Every probe below reuses these 4096-byte buffers, the size of an NVMe
                    // identify structure, and whichever probe succeeds leaves its data in them for
                    // appendToDeviceList.
                    byte[] idBuffer_irst = new byte[4096];
                    byte[] smartBuffer_irst = new byte[4096];
                    // isTSModel stays true unless all five fallback readers fail. finished marks
                    // an IRST success, which skips the handle-based probes.
                    bool isTSModel = true;
                    bool finished = false;
                    string irstController = string.Empty; string controller = string.Empty;

                    /// 修改IRST NVMe 的 parse 方式
                    #region IRST NVMe method
                    Utilities.writeLog_DeviceDetect("[" + wmiName + "]");
                    IRSTClass irstClass = new IRSTClass();
                    Utilities.writeLog_DeviceDetect("--- IRSTNVMe ---");
                    // Accepted only when the IRST query returns data and the model in it is
                    // recognised; the controller name then comes from the IRST query itself.
                    if (irstClass.getIRSTInfo_NVMe(wmiName, ref idBuffer_irst, ref smartBuffer_irst, ref irstController) &&
                        CheckTSModelName(idBuffer_irst, globalValues.xml_standard_product, globalValues.xml_customized_product, ref IRSTModel))
                    {
                        deviceInterface = InterfaceType.IRST_NVMe;
                        controller = irstController;
                        finished = true;
                    }
                    #endregion

                    #region original method : cannot distinguish IRST direct-connect disk
                    // Each level swaps in the next reader type and resets IRSTModel before
                    // retrying. A level counts only when GetIDBuffer returns true and
                    // CheckTSModelName accepts the model, so the first reader that does both
                    // decides deviceInterface and the SMART source.
                    if (!finished)
                    {
                        /// For OEM
                        IntPtr hDevice = Utilities.createDiskHandle(wmiName);
                        Utilities.writeLog_DeviceDetect("create handle:" + hDevice.ToString());
                        
                        TSDeviceInfoLib.Device device = null;
                        // The plain ATA reader is picked by operating-system bitness; the later
                        // readers are the same on both.
                        if (System.Environment.Is64BitOperatingSystem)
                        {
                            device = new TSDeviceInfoLib.ATA64Device("");
                        }
                        else
                        {
                            device = new TSDeviceInfoLib.ATADevice("");
                        }
                        IRSTModel = string.Empty;
                        Utilities.writeLog_DeviceDetect("--- ATA ---");
                        if (device.GetIDBuffer(hDevice, ref idBuffer_irst) == false ||
                            CheckTSModelName(idBuffer_irst, globalValues.xml_standard_product, globalValues.xml_customized_product, ref IRSTModel) == false)
                        {
                            device = new TSDeviceInfoLib.ATADFPDevice("");
                            IRSTModel = string.Empty;
                            Utilities.writeLog_DeviceDetect("---ATADFP---");
                            if (device.GetIDBuffer(hDevice, ref idBuffer_irst) == false ||
                                 CheckTSModelName(idBuffer_irst, globalValues.xml_standard_product, globalValues.xml_customized_product, ref IRSTModel) == false)
                            {
                                device = new TSDeviceInfoLib.SCSIDevice("");
                                IRSTModel = string.Empty;
                                Utilities.writeLog_DeviceDetect("--- SCSI ---");
                                if (device.GetIDBuffer(hDevice, ref idBuffer_irst) == false ||
                                    CheckTSModelName(idBuffer_irst, globalValues.xml_standard_product, globalValues.xml_customized_product, ref IRSTModel) == false)
                                {
                                    device = new TSDeviceInfoLib.NVMeDevice("");
                                    IRSTModel = string.Empty;
                                    Utilities.writeLog_DeviceDetect("--- NVMe ---");
                                    if (device.GetIDBuffer(hDevice, ref idBuffer_irst) == false ||
                                        CheckTSModelName(idBuffer_irst, globalValues.xml_standard_product, globalValues.xml_customized_product, ref IRSTModel) == false)
                                    {
                                        device = new TSDeviceInfoLib.SCSINVMeDevice("");
                                        IRSTModel = string.Empty;
                                        Utilities.writeLog_DeviceDetect("--- NVMeSCSI ---");
                                        if (device.GetIDBuffer(hDevice, ref idBuffer_irst) == false ||
                                            CheckTSModelName(idBuffer_irst, globalValues.xml_standard_product, globalValues.xml_customized_product, ref IRSTModel) == false)
                                        {
                                            // Reached only when all five readers fail. The drive's
                                            // WMI Caption is recorded once in notSupportModelList
                                            // and the disk is left out of the device list.
                                            string drvName = string.Empty;
                                            WqlObjectQuery wmiQuery2 = new WqlObjectQuery("SELECT * FROM Win32_DiskDrive");
                                            ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(wmiQuery2);
                                            foreach (ManagementObject wmi_HD2 in searcher2.Get())
                                            {
                                                // Matches by substring of DeviceID against the Name
                                                // from the outer query and stops at the first hit,
                                                // so at most one caption is added per disk.
                                                if (wmi_HD2["DeviceID"].ToString().Contains(wmiName))
                                                {
                                                    drvName = wmi_HD2["Caption"].ToString();
                                                    if (!globalValues.notSupportModelList.Contains(drvName))
                                                    {
                                                        globalValues.notSupportModelList.Add(drvName);
                                                    }
                                                    break;
                                                }
                                            }

                                            isTSModel = false;
                                        }
                                        else
                                        {
                                            deviceInterface = InterfaceType.SCSINVMe;
                                            device.GetSMARTBuffer(hDevice, ref smartBuffer_irst);
                                            // The controller is fixed to "NVMECTL" here rather
                                            // than read from the device.
                                            controller = "NVMECTL";
                                        }
                                    }
                                    else
                                    {
                                        deviceInterface = InterfaceType.NVMe;
                                        device.GetSMARTBuffer(hDevice, ref smartBuffer_irst);
                                        controller = device.GetControllerName(hDevice);
                                    }
                                }
                                else
                                {
                                    // A SCSI match whose model contains ESD350C or ESD370C is
                                    // handled as NVMe behind USB: SMART is read through a fresh
                                    // SCSINVMe reader, not the SCSI one that matched.
                                    if (IRSTModel.ToUpper().Contains("ESD350C") || IRSTModel.ToUpper().Contains("ESD370C"))
                                    {
                                        deviceInterface = InterfaceType.SCSINVMe;
                                        device = new TSDeviceInfoLib.SCSINVMeDevice("");
                                        device.GetSMARTBuffer(hDevice, ref smartBuffer_irst);
                                        controller = device.GetControllerName(hDevice);
                                    }
                                    else
                                    {
                                        deviceInterface = InterfaceType.SCSI;
                                        device.GetSMARTBuffer(hDevice, ref smartBuffer_irst);
                                        controller = device.GetControllerName(hDevice);
                                    }
                                }
                            }
                            else
                            {
                                // An ATA DFP match is reported as SATA, the same as plain ATA.
                                // supportOP is set only when getOriginalLBA returns a nonzero
                                // value for the handle.
                                deviceInterface = InterfaceType.SATA;
                                device.GetSMARTBuffer(hDevice, ref smartBuffer_irst);
                                controller = device.GetControllerName(hDevice);
                                if (getOriginalLBA(hDevice) != 0)
                                {
                                    supportOP = true;
                                }
                            }
                        }
                        else
                        {
                            deviceInterface = InterfaceType.SATA;
                            device.GetSMARTBuffer(hDevice, ref smartBuffer_irst);
                            controller = device.GetControllerName(hDevice);
                            if (getOriginalLBA(hDevice) != 0)
                            {
                                supportOP = true;
                            }
                        }

                        // Closed only after every probe and SMART read that uses it has finished.
                        Utilities.closeHandle(hDevice);
                    }
                    #endregion

                    if (isTSModel == false)
                    {
                        continue;
                    }

                    // A device with no controller name is kept only when its interface name
                    // contains NVME, using "NVMECTL" as the default; any other interface is
                    // dropped.
                    if (string.IsNullOrEmpty(controller))
                    {
                        if (Utilities.GetInterfaceProp(deviceInterface).Interface.ToUpper().Contains("NVME"))
                        {
                            controller = "NVMECTL";
                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (isTSModel == true)
                    {
                        // A false result means SMART, health or temperature validation rejected
                        // the device, so it is left out.
                        if (!appendToDeviceList(wmi_HD, deviceInterface, idBuffer_irst, smartBuffer_irst, raidMode, supportOP, controller,
                                                   ref tempDevList, ref tempDisplayNameList))
                        {
                            continue;
                        }
                    }
                }

                #region Append RAID EE

                // RAID members are not reached through the WMI loop above. They are appended with
                // a null WMI object, so their capacity comes from identify data or the RAID disk
                // size, and phyDrive is set from the interface protocol.
                Utilities.writeLog_DeviceDetect("[RAID]");
                // Raid SATA or NVMe
                InterfaceType deviceInterface_raidSATA = InterfaceType.None;
                byte[] id_raidSATA = new byte[4096]; byte[] smart_raidSATA = new byte[4096];
                string modelName_raidSATA = string.Empty, nvme_raidMode = string.Empty;
                byte[] old_idBuffer = new byte[512]; byte[] old_smartBuffer = new byte[512];
                byte[] raid_idBuffer = new byte[4096]; byte[] raid_smartBuffer = new byte[512];

                #region for RAID SATA
                Utilities.writeLog_DeviceDetect("---RAID_SATA---");
                List<RaidInfo> raidList = new List<RaidInfo>();
                TSDeviceInfoLib.Device raid_sata_device = null;
                if (System.Environment.Is64BitOperatingSystem)
                {
                    raid_sata_device = new TSDeviceInfoLib.ATA64Device("");
                }
                else
                {
                    raid_sata_device = new TSDeviceInfoLib.ATADevice("");
                }
                // Each RaidInfo supplies id and smart buffers. For RAID SATA, its ctl field is
                // passed on as the controller name.
                raidList = raid_sata_device.GetRaidDeviceList();
                for (int raidCnt = 0; raidCnt < raidList.Count(); raidCnt++)
                {
                    Utilities.writeLog_DeviceDetect("# Item " + (raidCnt + 1).ToString() + ":"); string modelName = string.Empty;
                    if (CheckTSModelName(raidList[raidCnt].id, globalValues.xml_standard_product, globalValues.xml_customized_product, ref modelName) == true)
                    {
                        deviceInterface_raidSATA = InterfaceType.RAID_SATA;
                        smart_raidSATA = raidList[raidCnt].smart;
                        id_raidSATA = raidList[raidCnt].id;
                        modelName_raidSATA = raidList[raidCnt].ctl;
                        appendToDeviceList(null, deviceInterface_raidSATA, id_raidSATA, smart_raidSATA, "", false, modelName_raidSATA,
                                                ref tempDevList, ref tempDisplayNameList);
                    }
                }
                #endregion

                #region for RAID NVMe
                Utilities.writeLog_DeviceDetect("---RAID_NVMe---");
                List<RaidInfo> raidList_NVMe = new List<RaidInfo>();
                // The same variable is reused with an NVMe reader to enumerate NVMe RAID members.
                raid_sata_device = new TSDeviceInfoLib.NVMeDevice("");
                raidList_NVMe = raid_sata_device.GetRaidDeviceList();
                for (int raidCnt = 0; raidCnt < raidList_NVMe.Count(); raidCnt++)
                {
                    Utilities.writeLog_DeviceDetect("# Item " + (raidCnt + 1).ToString() + ":"); string modelName = string.Empty;
                    if (CheckTSModelName(raidList_NVMe[raidCnt].id, globalValues.xml_standard_product, globalValues.xml_customized_product, ref modelName) == true)
                    {
                        deviceInterface_raidSATA = InterfaceType.RAID_NVMe;
                        smart_raidSATA = raidList_NVMe[raidCnt].smart;
                        id_raidSATA = raidList_NVMe[raidCnt].id;
                        modelName_raidSATA = "NVMECTL";
                        // raidStatus 0 yields a type label: raidType 1 is "RAID 0", 2 is "RAID 1",
                        // anything else "RAID". Status 1 and 2 give the degraded and rebuild
                        // strings, and any other status gives the fail string. nvmeDiskSize is
                        // passed so it overrides the computed capacity.
                        if (raidList_NVMe[raidCnt].raidStatus == 0)
                        {
                            if (raidList_NVMe[raidCnt].raidType == 1) { nvme_raidMode = "RAID 0"; }
                            else if (raidList_NVMe[raidCnt].raidType == 2) { nvme_raidMode = "RAID 1"; }
                            else { nvme_raidMode = "RAID"; }
                        }
                        else if (raidList_NVMe[raidCnt].raidStatus == 1)
                        {
                            nvme_raidMode = SSDScopeApp.Resources.Resources.strRaidDegraded;
                        }
                        else if (raidList_NVMe[raidCnt].raidStatus == 2)
                        {
                            nvme_raidMode = SSDScopeApp.Resources.Resources.strRaidRebuild;
                        }
                        else
                        {
                            nvme_raidMode = SSDScopeApp.Resources.Resources.strFail;
                        }
                        appendToDeviceList(null, deviceInterface_raidSATA, id_raidSATA, smart_raidSATA, nvme_raidMode, false, modelName_raidSATA,
                                                ref tempDevList, ref tempDisplayNameList, raidList_NVMe[raidCnt].nvmeDiskSize);
                    }
                }
                #endregion

                #endregion

                // Builds one "phyDrive-model" key per device, in list order, for example
                // "\\.\PHYSICALDRIVE0-" followed by the trimmed model, or "RAID-" plus the model
                // for RAID members.
                string[] duplicateDisk = new string[0];
                for (int idx2 = 0; idx2 < tempDisplayNameList.Count; idx2++)
                {
                    Array.Resize(ref duplicateDisk, duplicateDisk.Length + 1);
                    duplicateDisk[duplicateDisk.Length - 1] = tempDevList[idx2].phyDrive + "-" + tempDevList[idx2].modelName.Trim();
                }
                // The display names replace the list. The loop below pairs them with tempDevList
                // by position, so it relies on Show_SSDList returning one name per device in the
                // same order.
                string[] sortDuplicateDisk = Show_SSDList(duplicateDisk);
                tempDisplayNameList.Clear();
                foreach (string item in sortDuplicateDisk)
                {
                    tempDisplayNameList.Add(item);
                }

                double percentage = 0;
                String strUsedValue = String.Empty, strFreeValue = string.Empty, strTotalValue = string.Empty;
                int tempdisplayIdx = 0;
                foreach (string item in tempDisplayNameList)
                {
                    // DiskSpace returns the used percentage and fills the three size strings.
                    // maxLBA is passed so the total can be computed for drives without a mounted
                    // volume.
                    percentage = Utilities.DiskSpace(item, (String)tempDevList[tempdisplayIdx].phyDrive, ref strUsedValue, ref strFreeValue, ref strTotalValue, (ulong)tempDevList[tempdisplayIdx].maxLBA);
                    tempDevList[tempdisplayIdx].capacity_percentage = percentage;
                    tempDevList[tempdisplayIdx].str_freeSpace = strUsedValue;
                    tempDevList[tempdisplayIdx].str_usedSpace = strFreeValue;
                    tempDevList[tempdisplayIdx].str_totalSpace = strTotalValue;
                    tempDevList[tempdisplayIdx].displayName = item;
                    tempdisplayIdx++;
                }

                // The old list objects are cleared before the references are swapped, so anything
                // still holding them sees them empty.
                globalValues.TsDeviceList.Clear();
                globalValues.displayNameList.Clear();
                globalValues.TsDeviceList = tempDevList;
                globalValues.displayNameList = tempDisplayNameList;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Decodes serial, firmware and model from identify data according to the interface, then
        /// parses SMART through XmlParsingClass. It then locates the temperature and health
        /// attributes and builds the device in global_Current_Device, tracks bad-spare change by
        /// serial and attaches any known firmware update. Finally it appends the device unless its
        /// serial is already listed. It returns false when the first SMART entries are empty, a
        /// needed health value is empty, no temperature attribute exists, or the temperature is
        /// outside -50 to 150; a duplicate still returns true.
        /// </summary>
        bool appendToDeviceList(ManagementObject wmiObj, InterfaceType devInterface, byte[] idBuffer, byte[] smartBuffer, string nvme_raidMode, bool supportOP,
                                  string controller, ref List<TSDevice> ref_tempDevList, ref List<string> ref_tempDisplayNameList, UInt64 NVMeRaidDiskSize = 0)
        {
            string sn = string.Empty; string fwVer = string.Empty;
            string modelName = string.Empty; UInt64 TotalLBA = 0;
            string supportInterfaces = string.Empty, currentInterfaces = string.Empty;

            // WMI Size is in bytes and is converted to 512-byte sectors, e.g. 512110190592 / 512 =
            // 1000215216. Identify data or the RAID size below can override it.
            if (wmiObj != null && wmiObj["Size"] != null)
                TotalLBA = (UInt64)(Convert.ToInt64(wmiObj["Size"].ToString()) / 512);
            if (Utilities.GetInterfaceProp(devInterface).Interface.Contains("SATA") ||
                Utilities.GetInterfaceProp(devInterface).Interface.Contains("SCSI"))
            {
                // ATA identify strings store two characters per 16-bit word with the bytes
                // swapped, so byte i*2+1 is read before i*2. If bytes 20 and 21 hold 'B' and 'A',
                // the serial starts "AB". The serial is bytes 20-39, firmware 46-53 and model
                // 54-93.
                for (int i = 0; i < 10; i++)
                    sn = sn + System.Text.Encoding.Default.GetString(idBuffer, 20 + (i * 2 + 1), 1) + System.Text.Encoding.Default.GetString(idBuffer, 20 + i * 2, 1);

                for (int i = 0; i < 4; i++)
                    fwVer = fwVer + System.Text.Encoding.Default.GetString(idBuffer, 46 + (i * 2 + 1), 1) + System.Text.Encoding.Default.GetString(idBuffer, 46 + i * 2, 1);

                for (int i = 0; i < 20; i++)
                {
                    modelName = modelName + System.Text.Encoding.Default.GetString(idBuffer, 54 + (i * 2 + 1), 1) + System.Text.Encoding.Default.GetString(idBuffer, 54 + i * 2, 1);
                    // Null bytes are stripped and the padding trimmed after every pair, so the
                    // model ends without trailing spaces.
                    modelName = modelName.Replace("\0", "").Trim();
                }

                getInterfaces(modelName, idBuffer, ref supportInterfaces, ref currentInterfaces);
            }
            else if (Utilities.GetInterfaceProp(devInterface).Interface.ToUpper().Contains("NVME"))
            {
                System.Text.ASCIIEncoding asciiEnc = new System.Text.ASCIIEncoding();
                // NVMe identify strings are plain ASCII in byte order. The serial (bytes 4-23)
                // stops at the first zero byte, while model (24-63) and firmware (64-71) are read
                // in full and trimmed later.
                for (int i = 4; i <= 23; i++)
                {
                    if (idBuffer[i].Equals(0) == false)
                        sn = sn + asciiEnc.GetString(idBuffer, i, 1);
                    else
                        break;
                }

                for (int i = 24; i <= 63; i++)
                {
                    modelName = modelName + asciiEnc.GetString(idBuffer, i, 1); modelName = modelName.Replace("\0", "").Trim();
                }

                for (int i = 64; i <= 71; i++)
                {
                    fwVer = fwVer + asciiEnc.GetString(idBuffer, i, 1);
                }

                string capabilites = string.Empty;

                #region NVMe to USB
                if (devInterface == InterfaceType.SCSINVMe)
                {
                    supportInterfaces = "USB(NVMExpress)";
                    currentInterfaces = "USB(NVMExpress)";
                }
                else if (devInterface == InterfaceType.IRST_NVMe)
                {
                    // Byte 82 is taken as the major version and byte 81 as the minor; for example
                    // 1 and 4 give "NVM Express 1.4". A zero major byte falls back to the
                    // "1.0/1.1" label.
                    string str = idBuffer[82] == 0
                        ? "NVM Express 1.0/1.1"
                        : string.Format("NVM Express {0}.{1}", idBuffer[82], idBuffer[81]);

                    supportInterfaces = str;
                    currentInterfaces = str;
                }
                else
                {
                    // The "PCIe - " prefix is added only to non-empty results, so an empty value
                    // stays empty and is later shown as "--".
                    getInterfaces_NVMe(ref capabilites, ref supportInterfaces, ref currentInterfaces);
                    if (!string.IsNullOrEmpty(supportInterfaces))
                    {
                        supportInterfaces = "PCIe - " + supportInterfaces;
                    }
                    if (!string.IsNullOrEmpty(currentInterfaces))
                    {
                        currentInterfaces = "PCIe - " + currentInterfaces;
                    }
                }
                #endregion
            }

            UInt64 disk_TotalLBA = 0;
            // Eight bytes read little-endian; in ATA identify data these are the 48-bit sector
            // count words. For example, bytes B0 6D 70 74 followed by zeros give 0x74706DB0 =
            // 1953525168 sectors. A nonzero result replaces the WMI size.
            disk_TotalLBA = (UInt64)idBuffer[200] + ((UInt64)idBuffer[201] << 8) + ((UInt64)idBuffer[202] << 16) + ((UInt64)idBuffer[203] << 24) +
                            ((UInt64)idBuffer[204] << 32) + ((UInt64)idBuffer[205] << 40) + ((UInt64)idBuffer[206] << 48) + ((UInt64)idBuffer[207] << 56);

            if (disk_TotalLBA != 0)
            {
                TotalLBA = disk_TotalLBA;
            }

            // A nonzero RAID disk size takes precedence over both the WMI and identify values.
            if (NVMeRaidDiskSize != 0) TotalLBA = NVMeRaidDiskSize;

            // ParseDiskSMART fills these through ref and may replace the arrays. It also returns
            // the capacity, spare-block and fail-count strings used for health and bad-spare
            // tracking.
            string[] AttributesName = new string[16];
            string[] AttributesDetail = new string[16];
            string[] AttributesValue = new string[16];
            string programFailCntNormal = string.Empty;
            string erasrFailCntNormal = string.Empty;
            string str_freeSpace = string.Empty;
            string str_usedSpace = string.Empty;
            float p;
            string str_totalSpace = string.Empty;
            String badSpareBlockNow = string.Empty;
            String badSpareBlockWorst = string.Empty;

            XmlParsingClass.ParseDiskSMART(@devInterface, @controller, @fwVer, @globalValues.xmlContent, modelName.Trim(), @smartBuffer,
                                          ref globalValues.xml_smart_list, ref AttributesName, ref AttributesDetail,
                                          ref AttributesValue, globalValues.xml_SLCProductList, globalValues.xml_TLCProductList,
                                          globalValues.xml_FW_UID, ref @str_totalSpace, ref @str_usedSpace, ref @str_freeSpace,
                                          ref @badSpareBlockNow, ref @badSpareBlockWorst, ref @programFailCntNormal, ref @erasrFailCntNormal);

            // Only the first entry of each array is checked; an empty first entry is treated as a
            // failed parse and the device is rejected.
            if (AttributesName.Length == 0 || string.IsNullOrEmpty(AttributesName[0]) ||
                AttributesDetail.Length == 0 || string.IsNullOrEmpty(AttributesDetail[0]) ||
                AttributesValue.Length == 0 || string.IsNullOrEmpty(AttributesValue[0]))
            {
                Utilities.writeLog_DeviceDetect("\"" + controller + "\" parse SMART Error");
                return false;
            }
            else
            {
                Utilities.writeLog_DeviceDetect("\"" + controller + "\" parse SMART Sucess");
            }

            // Finds the temperature index. Non-NVMe devices need an attribute ID containing C2
            // whose detail contains TEMPERA, while NVMe needs only the detail. With no match, i01
            // ends equal to the attribute count and the device is rejected below. AttributesDetail
            // is indexed in step with AttributesName, so both must be the same length.
            int i01 = 0;
            foreach (String att in AttributesName)
            {
                if (Utilities.GetInterfaceProp(devInterface).Interface.ToUpper().Contains("NVME") == false)
                {
                    if (att.ToUpper().Contains("C2"))
                    {
                        if (AttributesDetail[i01].ToUpper().Contains("TEMPERA"))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (AttributesDetail[i01].ToUpper().Contains("TEMPERA"))
                    {
                        break;
                    }
                }
                i01++;
            }

            // Health is computed from a wear attribute only on non-NVMe devices. JM controllers
            // use the first ID containing AD, and i2 is incremented before the break too, so the
            // value read is the entry after it. Others use the first entry whose detail contains
            // MAX and ERASE with ID A8 or F5. With no such attribute, health is 0.
            int i1 = 0, i2 = 0;
            bool hasHealthPercentage = false;
            if (Utilities.GetInterfaceProp(devInterface).Interface.ToUpper().Contains("NVME") == false)
            {
                if (controller.StartsWith("JM"))
                {
                    foreach (String att in AttributesName)
                    {
                        if (att.Trim().ToUpper().Contains("AD"))
                        {
                            hasHealthPercentage = true;
                            i2++;
                            break;
                        }
                        i2++;
                    }
                }
                else
                {
                    foreach (String att in AttributesName)
                    {
                        if (AttributesDetail[i2].ToUpper().Contains("MAX") && AttributesDetail[i2].ToUpper().Contains("ERASE"))
                        {
                            if (att.Trim().ToUpper().Contains("A8") || att.Trim().ToUpper().Contains("F5"))
                            {
                                hasHealthPercentage = true;
                                break;
                            }
                        }
                        i2++;
                    }
                }

                if (hasHealthPercentage == true)
                {
                    // An empty value rejects the device. A non-numeric one makes int.Parse throw,
                    // which reaches the caller's catch and ends the whole scan.
                    if (string.IsNullOrEmpty(AttributesValue[i2]))
                    {
                        return false;
                    }
                    else
                    {
                        i1 = int.Parse(AttributesValue[i2]);
                        p = Utilities.CountHealthPercentage(@str_totalSpace, @str_usedSpace, @str_freeSpace, @programFailCntNormal, @devInterface, i1);
                    }
                }
                else
                {
                    p = 0.0f;
                }
            }
            else
            {
                // NVMe health is always computed with i1 left at 0; the other inputs come from the
                // parsed SMART strings.
                p = Utilities.CountHealthPercentage(@str_totalSpace, @str_usedSpace, @str_freeSpace, @programFailCntNormal, @devInterface, i1);
            }

            List<string> attributesName_temp = Utilities.stringArray2List(AttributesName);
            List<string> attributesDetail_temp = Utilities.stringArray2List(AttributesDetail);
            List<string> attributesValue_temp = Utilities.stringArray2List(AttributesValue);
            if (i01 >= AttributesValue.Length)
            {
                Utilities.writeLog_DeviceDetect("no temperature attribute (not add)");
                return false;
            }
            // Only the integer part is kept, e.g. "38.5" becomes "38". Values above 150 or below
            // -50 reject the device as a bad reading.
            String temperature = AttributesValue[i01].Split('.')[0];

            if (Convert.ToInt32(temperature) > 150 || Convert.ToInt32(temperature) < -50)
            {
                Utilities.writeLog_DeviceDetect("temperature out of range: " + temperature + " (not add)");
                return false;
            }

            {
                // The window-level field is overwritten on every call that reaches here, so after
                // a scan it holds the last device built, even if that device was a duplicate.
                global_Current_Device = new TSDevice();
                global_Current_Device.modelName = modelName.Trim();
                global_Current_Device.fwVersion = fwVer.Trim();
                global_Current_Device.sn = sn.Trim();
                global_Current_Device.deviceInterface = devInterface;
                global_Current_Device.id_buff = idBuffer;
                if (Utilities.GetInterfaceProp(devInterface).Protocal.Contains("RAID"))
                    global_Current_Device.phyDrive = "RAID";
                else
                    if (wmiObj != null)
                    global_Current_Device.phyDrive = wmiObj["Name"].ToString();
                else
                    global_Current_Device.phyDrive = "ERROR";
                global_Current_Device.controller = controller;
                global_Current_Device.isSupportOP = supportOP;
                global_Current_Device.smart_buff = smartBuffer;
                global_Current_Device.smart_id = attributesName_temp;
                global_Current_Device.smart_attributes = attributesDetail_temp;
                global_Current_Device.smart_values = attributesValue_temp;
                global_Current_Device.temperature_C = temperature;
                global_Current_Device.temperature_F = Convert.ToString(Utilities.CelsiusToFahrenheit(Convert.ToInt32(temperature)));
                global_Current_Device.healthPercentage = p;
                // validSpareBlock comes from the current value and currentBadSpareCnt from the
                // worst value. Each is set only when the parser returned text for it.
                if (!String.IsNullOrEmpty(badSpareBlockNow))
                    global_Current_Device.validSpareBlock = Convert.ToInt32(badSpareBlockNow);
                if (!String.IsNullOrEmpty(badSpareBlockWorst))
                    global_Current_Device.currentBadSpareCnt = Convert.ToInt32(badSpareBlockWorst);
                global_Current_Device.supportInterface = string.IsNullOrEmpty(supportInterfaces) ? "--" : supportInterfaces;
                global_Current_Device.currentInterface = string.IsNullOrEmpty(currentInterfaces) ? "--" : currentInterfaces;
                if (devInterface == InterfaceType.RAID_NVMe)
                {
                    global_Current_Device.supportInterface = "NVMe";
                    global_Current_Device.currentInterface = "NVMe";
                    global_Current_Device.nvme_raidMode = nvme_raidMode;
                }
                if (devInterface == InterfaceType.RAID_SATA)
                {
                    global_Current_Device.currentInterface = "RAID";
                }
                global_Current_Device.maxLBA = TotalLBA;

                // previousBadSpareDict persists across scans, keyed by serial. NVMe tracks
                // available spare, which falls, so the increase is previous minus current (100
                // then 97 gives 3). Others track the bad count, which rises, so it is current
                // minus previous (2 then 5 gives 3). A first sighting only stores the baseline and
                // leaves badSpareIncrease unset.
                int prevBadSpareCnt = -1;
                if (previousBadSpareDict.TryGetValue(global_Current_Device.sn, out prevBadSpareCnt) == true)
                {
                    if (Utilities.GetInterfaceProp(global_Current_Device.deviceInterface).Interface.Contains("NVME"))
                    {
                        global_Current_Device.badSpareIncrease = prevBadSpareCnt - global_Current_Device.validSpareBlock;
                        previousBadSpareDict[global_Current_Device.sn] = global_Current_Device.validSpareBlock;
                    }
                    else
                    {
                        global_Current_Device.badSpareIncrease = global_Current_Device.currentBadSpareCnt - prevBadSpareCnt;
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

                // The dictionary is filled by FWCheckWorker_Dowork from an earlier check, with
                // values in "version#date" form.
                foreach (KeyValuePair<string, string> item in globalValues.firmwareAvailableDict)
                {
                    if (global_Current_Device.sn == item.Key)
                    {
                        global_Current_Device.firmwareVerNamePair = item.Value;
                    }
                }

                // Duplicates are detected by serial, so a drive seen both through WMI and a RAID
                // list is added once, with the first occurrence kept.
                bool isExist = false;
                foreach (TSDevice devItem in ref_tempDevList)
                {
                    if (devItem.sn == global_Current_Device.sn)
                    {
                        isExist = true;
                        Utilities.writeLog_DeviceDetect(global_Current_Device.modelName + "_" + global_Current_Device.sn + " already exists, not add");
                        break;
                    }
                }

                if (isExist == false)
                {
                    ref_tempDevList.Add(global_Current_Device);
                    ref_tempDisplayNameList.Add(modelName.Trim());
                    Utilities.writeLog_DeviceDetect("***[" + global_Current_Device.modelName + "_" + global_Current_Device.sn + " Added]***");
                }

                return true;
            }
        }

        /// <summary>
        /// Runs on the UI thread after the scan. It hides the busy icon and redraws the disk view,
        /// and refreshes the SMART window only when it is open with more than two columns. It
        /// enables the tabs only when devices were found and records ready removable drives by root
        /// name with their total size, adding only new names. It then starts the firmware check
        /// directly.
        /// </summary>
        void GetSSDInfosWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                tab_status_fa.Visibility = System.Windows.Visibility.Hidden;
                ChangeDiskDisplay();

                if (smartWin != null)
                {
                    if (smartWin.SmartGrid.Columns.Count > 2)
                    {
                        List<Smart> AllSMARInfodata = LoadCollectionData();
                        smartWin.SmartGrid.Items.Clear();
                        globalValues.devSMARTDict.Clear();
                        for (int i = 0; i < AllSMARInfodata.Count; i++)
                        {
                            smartWin.SmartGrid.Items.Add(new Smart { ID = AllSMARInfodata[i].ID, Feature = AllSMARInfodata[i].Feature, Content = AllSMARInfodata[i].Content });
                            // The dictionary is rebuilt with the same rows as the grid; keys look
                            // like " [ID]# Feature" with the content prefixed by a space.
                            globalValues.devSMARTDict.Add(" [" + AllSMARInfodata[i].ID + "]# " + AllSMARInfodata[i].Feature, " " + AllSMARInfodata[i].Content);
                        }
                    }
                    smartWin.tab_smart_fa.Visibility = System.Windows.Visibility.Hidden;
                }

                if (globalValues.TsDeviceList.Count == 0)
                    scopeTabControl.IsEnabled = false;
                else
                    scopeTabControl.IsEnabled = true;

                System.IO.DriveInfo[] drives = DriveInfo.GetDrives();

                foreach (var d in drives)
                {
                    if (d.IsReady && d.DriveType.ToString().Contains("Removable"))
                    {
                        if (!usbmap.Keys.Contains(d.Name))
                            usbmap.Add(d.Name, d.TotalSize);
                    }
                }

                bgFWCheckTimer_Tick(null, null);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #region for detecting FW update

        /// <summary>
        /// Skipped while another operation is in progress or when no devices are listed. For each
        /// device where update_FW reports an update, it maps the serial to "version#date", keeping
        /// the first entry for a serial. The global dictionary is replaced only once the loop ends,
        /// and the next scan reads it.
        /// </summary>
        void FWCheckWorker_Dowork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (globalValues.isOtherProcessing) return;
                if (globalValues.TsDeviceList.Count == 0) return;
                Dictionary<string, string> tempDict = new Dictionary<string, string>();
                for (int i = 0; i < globalValues.TsDeviceList.Count; i++)
                {
                    string updateDate = string.Empty, ver = string.Empty;
                    if (FWUpdate.update_FW(globalValues.TsDeviceList[i].sn, globalValues.TsDeviceList[i].fwVersion, globalValues.TsDeviceList[i].modelName, ref updateDate, ref ver))
                    {
                        try
                        {
                            if (!tempDict.ContainsKey(globalValues.TsDeviceList[i].sn))
                                tempDict.Add(globalValues.TsDeviceList[i].sn, ver + "#" + updateDate);
                        }
                        catch (Exception ex2)
                        {
                            Crashes.TrackError(ex2);
                        }
                    }
                }
                globalValues.firmwareAvailableDict.Clear();
                globalValues.firmwareAvailableDict = tempDict;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void FWCheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }


        #endregion

        #region for detecting Xml/Version update

        /// <summary>
        /// Reads the tool version from the loaded XML and, when a connection exists, asks AppUpdate
        /// for newer tool and XML versions. A false result sets toolNewVersion to "-1" and clears
        /// xmlHasNewVersion, which the completion handler checks. Offline, the fields keep their
        /// earlier values.
        /// </summary>
        void UpdateToolVersionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string guid = string.Empty;
                string toolVersion = string.Empty;
                string toolDate = string.Empty;
                XmlParsingClass.GetToolXmlVer(ref guid, ref toolVersion, ref toolDate, @globalValues.xmlContent);
                if (Utilities.ConnectionExists())
                {
                    AppUpdate appUpdate = new AppUpdate();
                    if (!appUpdate.hasNewVersion(Assembly.GetExecutingAssembly().GetName().Name, toolVersion, ref toolNewVersion, ref xmlHasNewVersion, ref releaseNote))
                    {
                        toolNewVersion = "-1";
                        xmlHasNewVersion = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// When a new tool version is known, the tray menu is rebuilt with the update item first.
        /// On the first check the update flow starts at once; later checks show a balloon for 30000
        /// ms instead. When the XML is newer, it is downloaded, reloaded with the key and pushed
        /// into the globals. The device scan is then rerun unless it is already busy, so SMART is
        /// parsed with the new definitions.
        /// </summary>
        void UpdateToolVersionCheck_RunWorkerCompleted(object sender2, RunWorkerCompletedEventArgs e)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Utilities.ConnectionExists())
                {
                    if (toolNewVersion != "-1")
                    {
                        contextMenu1.MenuItems.Clear();
                        contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem_update, menuItem_setting, menuItem_about, menu_sepatator, menuItem_exit });
                        menuItem_update.Index = 0;
                        menuItem_setting.Index = 1;
                        menuItem_about.Index = 2;
                        menu_sepatator.Index = 3;
                        menuItem_exit.Index = 4;
                        if (initialCheckAppVer)
                        {
                            initialCheckAppVer = false;
                            doAppUpdate(releaseNote);
                        }
                        else
                        {
                            // Since the item already exists in the contectMenu, we will be replacing the item.
                            contextMenu1.MenuItems.Clear();
                            contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem_update, menuItem_setting, menuItem_about, menu_sepatator, menuItem_exit });
                            menuItem_update.Index = 0;
                            menuItem_setting.Index = 1;
                            menuItem_about.Index = 2;
                            menu_sepatator.Index = 3;
                            menuItem_exit.Index = 4;

                            ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.update;
                            ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_version_app_available;
                            ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                            ni.ShowBalloonTip(30000);
                        }
                    }
                    if (xmlHasNewVersion)
                    {
                        Utilities.DownloadNewXML();
                        XmlParsingClass.ReadXmlData(ref globalValues.xmlContent, globalValues.xmlPath, globalValues.sSecretKey);
                        updateXmlGlobal();
                        if (!GetSSDInfosWorker.IsBusy)
                        {
                            GetSSDInfosWorker.RunWorkerAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #endregion

        #endregion

    }
}
