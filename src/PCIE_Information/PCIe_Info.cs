/*
 * Reads the PCIe link generation and lane width of a storage device, both the maximum and the
 * current values. GetPCIEMaxCurrSpeed maps a physical drive to its PNP ID through Win32_DiskDrive,
 * then to its controller through Win32_SCSIControllerDevice. The instance methods start from a PCI
 * bus, device and function found in Win32_PnPSignedDriver. Both paths end in ReadLinkSpeed, which
 * finds the matching device in a SetupAPI list and reads four properties using keys built by the
 * static constructor.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.AppCenter.Crashes;

namespace PCIE_Information
{
    public class PCIe_Info
    {
        //for SSD scan
        private const uint DIF_PROPERTYCHANGE = 18;
        private const uint DICS_ENABLE = 1;
        private const uint DICS_DISABLE = 2;
        private const uint DICS_FLAG_GLOBAL = 1;
        private const uint DIGCF_ALLCLASSES = 4;
        private const uint DIGCF_PRESENT = 2;
        private const UInt32 ERROR_NO_MORE_ITEMS = 259;
        private const uint ERROR_ELEMENT_NOT_FOUND = 1168;
        private const uint ERROR_INVALID_DATA = 0xD;

        /// <summary>
        /// Capacity in characters for each device instance ID; ReadLinkSpeed uses it as both the
        /// StringBuilder capacity and the size argument, so the two stay equal.
        /// </summary>
        private const int Buffer_Size = 260;

        /// <summary>
        /// Set once by the static constructor and passed by ref to SetupDiGetDevicePropertyW; all
        /// four keys share one property-set GUID and differ only in pid.
        /// </summary>
        private static DEVPROPKEY DEVPKEY_PciDevice_CurrentLinkSpeed;
        private static DEVPROPKEY DEVPKEY_PciDevice_CurrentLinkWidth;
        private static DEVPROPKEY DEVPKEY_PciDevice_MaxLinkSpeed;
        private static DEVPROPKEY DEVPKEY_PciDevice_MaxLinkWidth;

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevsW", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevsW([In] ref Guid ClassGuid, [MarshalAs(UnmanagedType.LPWStr)] string Enumerator, IntPtr parent, uint flags);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr handle);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, out SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiSetClassInstallParams", SetLastError = true)]
        private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA deviceInfoData, [In] ref SP_PROPCHANGE_PARAMS classInstallParams, uint ClassInstallParamsSize);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiChangeState", SetLastError = true)]
        private static extern bool SetupDiChangeState(IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read this call's error code
        /// afterwards, which is how GetStringPropertyForDevice judges the result.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDevicePropertyW", SetLastError = true)]
        private static extern bool SetupDiGetDevicePropertyW(IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA DeviceInfoData, [In] ref DEVPROPKEY propertyKey, out uint propertyType, IntPtr propertyBuffer, uint propertyBufferSize, out uint requiredSize, uint flags);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryPropertyW", SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryPropertyW(IntPtr DeviceInfoSet, [In] ref SP_DEVINFO_DATA DeviceInfoData, uint Property, out uint PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, [In, Out] ref uint RequiredSize);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInstanceIdW", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInstanceIdW(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, StringBuilder DeviceInstanceId, int DeviceInstanceIdSize, out int RequiredSize);

        /// <summary>
        /// Runs before the class is first used, so the keys are ready for every ReadLinkSpeed call;
        /// pid 9 to 12 selects which property each key names.
        /// </summary>
        static PCIe_Info()
        {
            Guid pciDeviceGuid = new Guid("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");

            DEVPKEY_PciDevice_CurrentLinkSpeed = new DEVPROPKEY();
            DEVPKEY_PciDevice_CurrentLinkSpeed.fmtid = pciDeviceGuid;
            DEVPKEY_PciDevice_CurrentLinkSpeed.pid = 9;

            DEVPKEY_PciDevice_CurrentLinkWidth = new DEVPROPKEY();
            DEVPKEY_PciDevice_CurrentLinkWidth.fmtid = pciDeviceGuid;
            DEVPKEY_PciDevice_CurrentLinkWidth.pid = 10;

            DEVPKEY_PciDevice_MaxLinkSpeed = new DEVPROPKEY();
            DEVPKEY_PciDevice_MaxLinkSpeed.fmtid = pciDeviceGuid;
            DEVPKEY_PciDevice_MaxLinkSpeed.pid = 11;

            DEVPKEY_PciDevice_MaxLinkWidth = new DEVPROPKEY();
            DEVPKEY_PciDevice_MaxLinkWidth.fmtid = pciDeviceGuid;
            DEVPKEY_PciDevice_MaxLinkWidth.pid = 12;
        }

        /// <summary>
        /// The outputs change only when a disk with a PNPDeviceID is found, a controller
        /// association lists it, and ReadLinkSpeed finds a matching instance ID.
        /// </summary>
        public static void GetPCIEMaxCurrSpeed(string physicalDrive, ref string currSpec, ref string currLinkWidth, ref string maxSpec, ref string maxLinkWidth)
        {
            // Backslashes are doubled because WQL string literals treat backslash as an escape, so
            // \\.\PHYSICALDRIVE1 is written \\\\.\\PHYSICALDRIVE1 in the query.
            ManagementObjectSearcher winDiskDrive = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive WHERE DeviceID='" + physicalDrive.Replace("\\", "\\\\") + "'");

            string pnpdeviceId = "";
            foreach (ManagementObject queryObj in winDiskDrive.Get())
            {
                if (queryObj["PNPDeviceID"] != null)
                {
                    pnpdeviceId = queryObj["PNPDeviceID"].ToString();
                    break;
                }
            }

            if (!string.IsNullOrEmpty(pnpdeviceId))
            {
                ManagementObjectSearcher winSCSIController = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SCSIControllerDevice");

                string antecedent = "";
                foreach (ManagementObject queryObj in winSCSIController.Get())
                {
                    // Dependent is a WMI object path with doubled backslashes. Collapsing them
                    // lets the plain PNP ID match as a substring, and the first association that
                    // contains it wins.
                    if (queryObj["Dependent"] != null && queryObj["Dependent"].ToString().Replace("\\\\", "\\").Contains(pnpdeviceId))
                    {
                        if (queryObj["Antecedent"] != null)
                        {
                            antecedent = queryObj["Antecedent"].ToString();
                            break;
                        }
                    }
                }

                // No controller lists this disk, so there is no link to read.
                if (antecedent == "") return;

                // Antecedent ends in DeviceID="..." naming the controller. The text after that
                // marker, without quotes and line breaks, is the controller ID with its
                // backslashes still doubled; ReadLinkSpeed collapses them.
                string begin = "DeviceID=\"";
                string subtarget = antecedent.Substring(antecedent.IndexOf(begin) + begin.Length);
                subtarget = subtarget.Replace("\n", "").Replace("\"", "");

                ReadLinkSpeed(subtarget, ref currSpec, ref currLinkWidth, ref maxSpec, ref maxLinkWidth);
            }
        }

        /// <summary>
        /// Reads the PCIe link speed and width properties of the storage controller whose device
        /// instance ID is given (WMI form, with doubled backslashes).
        /// </summary>
        private static void ReadLinkSpeed(string subtarget, ref string currSpec, ref string currLinkWidth, ref string maxSpec, ref string maxLinkWidth)
        {
            {
                IntPtr info = IntPtr.Zero;
                SP_DEVINFO_DATA devdata;
                Guid diskClassGuid = new Guid("4D36E97B-E325-11CE-BFC1-08002BE10318");

                try
                {
                    // Create the list of storage disks
                    info = SetupDiGetClassDevsW(ref diskClassGuid, null, IntPtr.Zero, DIGCF_PRESENT);

                    // setup for calling SetupDiEnumDeviceInfo
                    devdata = new SP_DEVINFO_DATA();
                    // SetupAPI requires cbSize to hold the structure's size before
                    // SetupDiEnumDeviceInfo fills it.
                    devdata.cbSize = (uint)Marshal.SizeOf(devdata);
                    uint i = 0;
                    bool more = false;
                    StringBuilder devid = new StringBuilder(Buffer_Size);
                    int requiredSize;

                    // Walks the list from index 0 until SetupDiEnumDeviceInfo returns false, at
                    // the end of the list or on failure. The first matching device fills all four
                    // outputs; with no match they stay as passed.
                    while (true)
                    {
                        //have to go through each devices until to find the one match
                        more = SetupDiEnumDeviceInfo(info, i, out devdata);
                        if (more)
                        {
                            string cmpdevid = "";

                            try
                            {
                                // A managed exception from this call skips the device and moves on
                                // to the next index.
                                SetupDiGetDeviceInstanceIdW(info, ref devdata, devid, Buffer_Size, out requiredSize);//get the devive instance 
                                cmpdevid = devid.ToString();
                            }
                            catch
                            {
                                i++;
                                continue;
                            }

                            // Ordinal, case-sensitive comparison after collapsing the doubled
                            // backslashes: "PCI\\VEN_X" from WMI becomes "PCI\VEN_X".
                            if (subtarget.Replace("\\\\", "\\") == cmpdevid)//if found the target, go to get the information
                            {
                                // Each value is the decimal text of the property's first byte. It
                                // is null when the device lacks the property and "--" when the
                                // read fails.
                                currSpec = GetStringPropertyForDevice(info, devdata, DEVPKEY_PciDevice_CurrentLinkSpeed);
                                currLinkWidth = GetStringPropertyForDevice(info, devdata, DEVPKEY_PciDevice_CurrentLinkWidth);
                                maxSpec = GetStringPropertyForDevice(info, devdata, DEVPKEY_PciDevice_MaxLinkSpeed);
                                maxLinkWidth = GetStringPropertyForDevice(info, devdata, DEVPKEY_PciDevice_MaxLinkWidth);
                                break;
                            }
                        }
                        else
                        {

                            break;
                        }

                        i++;
                    }
                }
                catch (Exception e)
                {
                    // Catches failures of the enumeration itself; property read errors are already
                    // caught inside GetStringPropertyForDevice.
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// The device instance ID of the PCI device at a bus, device and function; empty when
        /// there is none.
        /// </summary>
        public string getPCIeDeviceInfo(uint bus, uint device, uint function)
        {
            // Must equal the Location text exactly; bus 2, device 0, function 0 gives "PCI bus 2,
            // device 0, function 0". Every signed driver is scanned, and the first match is
            // returned.
            string location = "PCI bus " + bus + ", device " + device + ", function " + function;
            ManagementObjectSearcher drivers = new ManagementObjectSearcher("root\\CIMV2", "SELECT DeviceID, Location FROM Win32_PnPSignedDriver");
            foreach (ManagementObject driver in drivers.Get())
            {
                if (driver["Location"] != null && driver["Location"].ToString() == location && driver["DeviceID"] != null)
                {
                    // This DeviceID has single backslashes, which ReadLinkSpeed's collapsing
                    // leaves unchanged, so it can go straight to getPCIeTransferRate.
                    return driver["DeviceID"].ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The PCIe link of a device as "Gen3 x4": the most it supports and what it runs at now.
        /// Left as they are when the link cannot be read.
        /// </summary>
        public void getPCIeTransferRate(string deviceInstanceId, ref string supportInterface, ref string currentInterface)
        {
            // An empty ID returns before any SetupAPI work and leaves both outputs untouched.
            if (string.IsNullOrEmpty(deviceInstanceId)) return;

            string currSpec = string.Empty, currWidth = string.Empty, maxSpec = string.Empty, maxWidth = string.Empty;
            ReadLinkSpeed(deviceInstanceId, ref currSpec, ref currWidth, ref maxSpec, ref maxWidth);
            // Example: maxSpec "3" and maxWidth "4" give "Gen3 x4". Only the speed is checked;
            // null or "--" skips that output.
            if (!string.IsNullOrEmpty(maxSpec) && maxSpec != "--")
                supportInterface = "Gen" + maxSpec + " x" + maxWidth;
            if (!string.IsNullOrEmpty(currSpec) && currSpec != "--")
                currentInterface = "Gen" + currSpec + " x" + currWidth;
        }

        /// <summary>
        /// A lasterror of -1 reads the thread's last Win32 error now; callers that already read it
        /// pass it in. Any nonzero code throws ApplicationException.
        /// </summary>
        private static void CheckError(string message, int lasterror = -1)
        {
            int error = lasterror == -1 ? Marshal.GetLastWin32Error() : lasterror;
            if (error != 0)
            {
                throw new ApplicationException(string.Format("Error disabling hardware device (Code {0}): {1}", error, message));
            }
        }

        #region For SSD scan

        /// <summary>
        /// Registry-property variant that decodes up to 512 bytes as UTF-16, so a string value may
        /// keep its terminating null character. It returns null on ERROR_INVALID_DATA; other
        /// nonzero codes throw to the caller through CheckError.
        /// </summary>
        private static string GetStringPropertyForDevice(IntPtr info, SP_DEVINFO_DATA devdata, uint propId)
        {
            uint reqType;
            IntPtr locHGlobal = IntPtr.Zero;

            uint returnedSize;
            try
            {
                uint bufferSize = 512;

                locHGlobal = Marshal.AllocHGlobal((int)bufferSize);
                returnedSize = 0;

                SetupDiGetDeviceRegistryPropertyW(info, ref devdata, propId, out reqType, locHGlobal, bufferSize, ref returnedSize);

                // returnedSize is the property size in bytes reported by the call; 0 gives an
                // empty array and an empty string.
                byte[] bytes = new byte[returnedSize];
                Marshal.Copy(locHGlobal, bytes, 0, (int)returnedSize);
                // The call's bool result is not used, so its outcome is judged only by this error
                // code.
                int e = Marshal.GetLastWin32Error();

                if (e == ERROR_INVALID_DATA)//Parameters were incorrect?
                {
                    return null;
                }
                else
                {
                    CheckError("SetupDiGetDeviceProperty", e);
                }

                return Encoding.Unicode.GetString(bytes);
            }
            finally
            {
                if (locHGlobal != IntPtr.Zero) Marshal.FreeHGlobal(locHGlobal);
            }
        }

        /// <summary>
        /// Gets a property value for a selected device in a device info list.
        /// </summary>
        /// <param name="info">Device info handle.</param>
        /// <param name="devdata">Selected device info data.</param>
        /// <param name="key">DEVPKEY to retrieve</param>
        /// <returns>String with the value, null if the device has no such property, or "--" on failure.</returns>
        private static string GetStringPropertyForDevice(IntPtr info, SP_DEVINFO_DATA devdata, DEVPROPKEY key)
        {
            //allocate the memory that will receive the item info into a heap we own, instead
            //of using the stack
            uint proptype;
            IntPtr locHGlobal = IntPtr.Zero;
            try
            {
                uint bufferSize = 512;

                locHGlobal = Marshal.AllocHGlobal((int)bufferSize);
                uint returnedSize;
                SetupDiGetDevicePropertyW(info, ref devdata, ref key, out proptype, locHGlobal, bufferSize, out returnedSize, 0);

                byte[] bytes = new byte[returnedSize];
                Marshal.Copy(locHGlobal, bytes, 0, (int)returnedSize);
                int e = Marshal.GetLastWin32Error();

                // ERROR_ELEMENT_NOT_FOUND means the device has no such property, which callers see
                // as null rather than an error.
                if (e == ERROR_ELEMENT_NOT_FOUND)//no found device property
                {
                    return null;
                }
                else
                {
                    CheckError("SetupDiGetDeviceProperty", e);
                }

                // Only the first byte is kept, so the value reads as 0 to 255: bytes 4, 0, 0, 0
                // give "4". An empty result makes bytes[0] throw, which ends in "--".
                return bytes[0].ToString();
            }
            catch(Exception e)
            {
                // Every exception here, including CheckError's, is logged and falls through to the
                // "--" return.
                Crashes.TrackError(e);
            }
            finally
            {
                if (locHGlobal != IntPtr.Zero) Marshal.FreeHGlobal(locHGlobal);
            }

            return "--";
        }

        #endregion

        /// <summary>
        /// Sequential layout matching the native key: a GUID naming the property set, then a 32-bit
        /// property id.
        /// </summary>
        private struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        private struct SP_CLASSINSTALL_HEADER
        {
            public uint cbSize;
            public uint InstallFunction;
        }

        /// <summary>
        /// Mirrors the native device info record. Its size, which goes into cbSize, differs between
        /// 32-bit and 64-bit processes because of the IntPtr field.
        /// </summary>
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid classGuid;
            public uint devInst;
            public IntPtr reserved;
        }

        private struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public uint StateChange;
            public uint Scope;
            public uint HwProfile;
        }
    }
}
