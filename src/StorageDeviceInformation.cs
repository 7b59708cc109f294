/*
 * Gathers facts about the host's storage and operating system, mostly through WMI queries, and
 * also offers a helper that runs a shell command and returns its output. The NVMe check walks WMI
 * associations from a logical drive to its partitions, then to the physical disks, and reports
 * NVMe when a disk's Plug and Play ID says so. The nested structures and kernel32 imports describe
 * the Windows storage property query and its device descriptor, and the bus type enum feeds a
 * mapper to readable names. All methods are static and share no state. Failures are caught,
 * written to the console and turned into a fallback return value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows;

namespace SSDScopeApp
{
    public class StorageDeviceInformation
    {
        #region Structures and Enums

        /// <summary>
        /// Values count up from zero in declaration order, so the order must match the Windows bus
        /// type numbering for marshalled values to map correctly; only BusTypeMaxReserved is
        /// pinned, at 0x7F.
        /// </summary>
        private enum STORAGE_BUS_TYPE
        {
            BusTypeUnknown = 0,
            BusTypeScsi,
            BusTypeAtapi,
            BusTypeAta,
            BusType1394,
            BusTypeSsa,
            BusTypeFibre,
            BusTypeUsb,
            BusTypeRAID,
            BusTypeiScsi,
            BusTypeSas,
            BusTypeSata,
            BusTypeSd,
            BusTypeMmc,
            BusTypeVirtual,
            BusTypeFileBackedVirtual,
            BusTypeMax,
            BusTypeMaxReserved = 0x7F
        }

        /// <summary>
        /// Mirrors the fixed head of the Windows storage device descriptor. Each offset field
        /// counts bytes from the start of the returned buffer to a string, and the one-byte array
        /// stands for the variable-length raw properties that follow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct STORAGE_DEVICE_DESCRIPTOR
        {
            public uint Version;
            public uint Size;
            public byte DeviceType;
            public byte DeviceTypeModifier;
            public byte RemovableMedia;
            public byte CommandQueueing;
            public uint VendorIdOffset;
            public uint ProductIdOffset;
            public uint ProductRevisionOffset;
            public uint SerialNumberOffset;
            public STORAGE_BUS_TYPE BusType;
            public uint RawPropertiesLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public Byte[] RawDeviceProperties;
        }

        /// <summary>
        /// The Version and Size fields that begin every storage descriptor; Size reports how many
        /// bytes the full descriptor needs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_DESCRIPTOR_HEADER
        {
            public uint Version;
            public uint Size;
        }

        #endregion

        #region Constants and P/Invoke Declarations

        const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;
        /// <summary>
        /// Property ID for the device descriptor, meant for STORAGE_PROPERTY_QUERY.PropertyId.
        /// </summary>
        const uint StorageDeviceProperty = 0;
        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;
        const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Input to the property query: which property to read and what kind of query, with a
        /// one-byte array as a placeholder for extra parameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_PROPERTY_QUERY
        {
            public uint PropertyId;
            public uint QueryType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] AdditionalParameters;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            ref STORAGE_PROPERTY_QUERY lpOutBuffer,
            uint nOutBufferSize,
            ref uint lpBytesReturned,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetLastError();

        #endregion

        #region Methods

        /// <summary>
        /// Reads the Version string of each Win32_OperatingSystem instance, parses it, and returns
        /// true at the first one whose major and minor parts are 10 and 0. The build number is not
        /// compared, so 10.0.19045 passes as well as 10.0.22621. A string that Version cannot parse
        /// throws, lands in the catch and yields false.
        /// </summary>
        public static bool IsOperatingSystemSupported()
        {
            try
            {
                using (ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem"))
                {
                    ManagementObjectCollection osInfoCollection = searcher.Get();
                    foreach (ManagementObject obj in osInfoCollection)
                    {
                        string versionString = obj["Version"].ToString();
                        Version version = new Version(versionString);

                        // Windows 11's version number is 10.0.22000 and above
                        if (version.Major == 10 && version.Minor == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking the operating system version: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Starts cmd.exe with all three streams redirected and feeds it the command on standard
        /// input. Only standard output is returned; anything on standard error is written to the
        /// console and dropped.
        /// </summary>
        public static string ExecuteCommand(string command)
        {
            // Create a ProcessStartInfo object to configure the process
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe", // Windows Command Prompt
                RedirectStandardInput = true, // Redirect input to the process
                RedirectStandardOutput = true, // Capture output
                RedirectStandardError = true, // Capture error
                CreateNoWindow = true, // Do not create a window
                UseShellExecute = false // Do not use the OS shell to start the process
            };

            Process process = new Process
            {
                StartInfo = startInfo
            };

            // Start the process
            using (process)
            {
                process.Start();

                // Write the command to the standard input stream of the process
                process.StandardInput.WriteLine(command);
                process.StandardInput.Flush();
                // Closing the input gives cmd end of input, so it exits once the command finishes
                // and WaitForExit below can return.
                process.StandardInput.Close();


                // Read the output and error streams; the error stream is read alongside, so
                // neither pipe can fill while the other is read.
                System.Threading.Tasks.Task<string> errorRead = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // Blocks until the error stream is read to its end, which happens only after the
                // process closes it.
                string error = errorRead.Result;

                process.WaitForExit();

                // Display the output and error
                if (!String.IsNullOrEmpty(error))
                {
                    Console.WriteLine("Error: ");
                    Console.WriteLine(error);
                }

                return output;
            }
        }

        /// <summary>
        /// Expects a drive identifier such as "C:" and follows two WMI associations: logical disk
        /// to partitions, then each partition to its disk drive. It then finds that drive in the
        /// full Win32_DiskDrive list and returns "NVME" if its PNPDeviceID contains NVME. Returns
        /// an empty string when no disk matches or when any query throws.
        /// </summary>
        public static string GetInterfaceFromDrive(string driveLetter)
        {
            try
            {
                // Backslashes and single quotes are escaped because the value goes inside a quoted
                // WQL string literal; for example a'b becomes a\'b.
                string escapedDriveLetter = driveLetter?.Replace("\\", "\\\\").Replace("'", "\\'");
                string query = $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{escapedDriveLetter}'}} WHERE AssocClass = Win32_LogicalDiskToPartition";

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                ManagementObjectCollection results = searcher.Get();

                foreach (ManagementBaseObject partitionQueryObj in results)
                {
                    string queryDiskDrive = string.Format("ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} " + "WHERE AssocClass = Win32_DiskDriveToDiskPartition", partitionQueryObj["DeviceID"]);
                    ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(queryDiskDrive);
                    ManagementObjectCollection physicalDiskResults = searcher2.Get();

                    foreach (ManagementBaseObject DeviceID in physicalDiskResults)
                    {
                        // The physical drive ID from the association, compared below with each
                        // Win32_DiskDrive entry to reach that drive's PNPDeviceID.
                        string x = DeviceID["DeviceID"].ToString();

                        // Runs a full query of all disk drives once per associated drive, so the
                        // work grows with partitions times drives.
                        ManagementObjectSearcher searcher3 = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                        ManagementObjectCollection collection = searcher3.Get();
                        foreach (ManagementObject result in collection)
                        {
                            if (result["DeviceID"].ToString() == x)
                            {
                                // ToUpper makes the match case-insensitive, so an ID containing
                                // nvme or NVMe also returns "NVME".
                                if (result["PNPDeviceID"].ToString().ToUpper().Contains("NVME"))
                                    return "NVME";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the first two characters of the system directory, such as "C:" from
        /// C:\Windows\system32. Returns null when the path is too short for Substring or reading it
        /// throws.
        /// </summary>
        public static string GetSystemDriveLetter()
        {
            try
            {
                // Get the system directory (usually "C:\\Windows")
                string systemDirectory = Environment.SystemDirectory;

                // Extract the drive letter from the system directory
                string driveLetter = systemDirectory.Substring(0, 2); // Get the drive letter and colon (e.g. "c:")

                return driveLetter;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while getting the system drive letter: " + ex.Message);
                return null;
            }
        }

        #endregion

        #region NVMe Functions

        /// <summary>
        /// Converts a bus type to a display name. BusTypeMax, BusTypeMaxReserved and any value
        /// outside the enum fall to the default and read as Unknown, the same as BusTypeUnknown.
        /// </summary>
        private static string MapBusTypeToString(STORAGE_BUS_TYPE busType)
        {
            switch (busType)
            {
                case STORAGE_BUS_TYPE.BusTypeUnknown:
                    return "Unknown";
                case STORAGE_BUS_TYPE.BusTypeScsi:
                    return "SCSI";
                case STORAGE_BUS_TYPE.BusTypeAtapi:
                    return "ATAPI";
                case STORAGE_BUS_TYPE.BusTypeAta:
                    return "ATA";
                case STORAGE_BUS_TYPE.BusType1394:
                    return "1394";
                case STORAGE_BUS_TYPE.BusTypeSsa:
                    return "SSA";
                case STORAGE_BUS_TYPE.BusTypeFibre:
                    return "Fibre Channel";
                case STORAGE_BUS_TYPE.BusTypeUsb:
                    return "USB";
                case STORAGE_BUS_TYPE.BusTypeRAID:
                    return "RAID";
                case STORAGE_BUS_TYPE.BusTypeiScsi:
                    return "iSCSI";
                case STORAGE_BUS_TYPE.BusTypeSas:
                    return "SAS";
                case STORAGE_BUS_TYPE.BusTypeSata:
                    return "SATA";
                case STORAGE_BUS_TYPE.BusTypeSd:
                    return "SD";
                case STORAGE_BUS_TYPE.BusTypeMmc:
                    return "MMC";
                case STORAGE_BUS_TYPE.BusTypeVirtual:
                    return "Virtual";
                case STORAGE_BUS_TYPE.BusTypeFileBackedVirtual:
                    return "File-Backed Virtual";
                default:
                    return "Unknown";
            }
        }
        #endregion
    }
}
