using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using SSDScopeApp;

namespace Common
{
    /// <summary>
    /// The shared helpers of the page-based screens. Registry, startup task, Find_Index,
    /// Call_External_Execution and OSVerInfo are UtilityFunctions'; the disk, log and model
    /// helpers hand on to Utilities and UtilityFunctions where those do the same work.
    /// </summary>
    class Common_Function : UtilityFunctions
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        public void writeProcessLog(string message)
        {
            Utilities.writeLog("ProcessLog.txt", message.TrimEnd('\n'));
        }

        public void writeLog(string message)
        {
            Utilities.writeLog("ErrorLog.txt", message);
        }

        public IntPtr Create_Handle(string phyDrive)
        {
            return Utilities.createDiskHandle(phyDrive);
        }

        public IntPtr Create_NVMeHandle(string phyDrive)
        {
            return Utilities.createDiskHandle(phyDrive);
        }

        public int Get_Phy_num(char driveLetter)
        {
            return Utilities.Get_Phy_num(driveLetter);
        }

        public bool Find_Substring(string source, string sub)
        {
            return Utilities.Find_Substring(source, sub);
        }

        public bool IsProcessExist(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        /// <summary>
        /// Runs DiskSpd and waits for it. Returns the throughput of the first "total:" line of its
        /// report (the all-I/O table) in units of 100 bytes per second, which ExecuteDiskBench
        /// scales to MB/s; "0" when there is no such line.
        /// </summary>
        public string callCMDSync(string exeName, string arguments)
        {
            string output = Call_External_Execution(exeName, arguments);
            foreach (string line in output.Split('\n'))
            {
                if (!line.TrimStart().StartsWith("total:")) continue;
                string[] columns = line.Substring(line.IndexOf(':') + 1).Split('|');
                double mibPerSecond;
                if (columns.Length > 2 && double.TryParse(columns[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out mibPerSecond))
                    return (mibPerSecond * 1024 * 1024 / 100).ToString(CultureInfo.InvariantCulture);
            }
            return "0";
        }

        /// <summary>
        /// True when the ATA identify data answered (its model is not blank) and the model holds
        /// one of the supported products; the model is returned in modelName.
        /// </summary>
        public bool CheckCmdAndFilterProduct(byte[] idTable, byte[] smartTable, string[] standardProducts, string[] customizedProducts, ref string modelName)
        {
            StringBuilder model = new StringBuilder();
            for (int i = 0; i < 20; i++)
            {
                model.Append((char)idTable[54 + i * 2 + 1]).Append((char)idTable[54 + i * 2]);
            }
            return FilterProduct(model.ToString(), standardProducts, customizedProducts, ref modelName);
        }

        /// <summary>
        /// The same for NVMe identify data, whose model is bytes 24-63.
        /// </summary>
        public bool NVME_CheckCmdAndFilterProduct(byte[] idTable, byte[] smartTable, string[] standardProducts, string[] customizedProducts, ref string modelName)
        {
            return FilterProduct(Encoding.ASCII.GetString(idTable, 24, 40), standardProducts, customizedProducts, ref modelName);
        }

        private bool FilterProduct(string model, string[] standardProducts, string[] customizedProducts, ref string modelName)
        {
            model = model.Replace("\0", "").Trim();
            if (model.Length == 0) return false;

            foreach (string[] products in new[] { standardProducts, customizedProducts })
            {
                foreach (string product in products ?? new string[0])
                {
                    if (!string.IsNullOrEmpty(product) && model.Contains(product))
                    {
                        modelName = model;
                        return true;
                    }
                }
            }
            writeProcessLog("FilterProduct() - " + model + " is not a supported product");
            return false;
        }

        /// <summary>
        /// Removes every partition of the disk, unless it holds the given drive letter (the system
        /// drive).
        /// </summary>
        public void Clean_Disk_Format(string phyDrive, string keepLetter)
        {
            int diskIndex = GetDiskIndexFromPhysicalDrive(phyDrive);
            if (diskIndex < 0 || Get_Phy_num(keepLetter[0]) == diskIndex) return;
            CleanDisk(diskIndex);
        }

        /// <summary>
        /// Creates an NTFS partition of sizeMB on the disk and gives it the drive letter.
        /// </summary>
        public void Create_Disk_Format(string phyDrive, string driveLetter, double sizeMB)
        {
            int diskIndex = GetDiskIndexFromPhysicalDrive(phyDrive);
            if (diskIndex < 0) return;
            CreatePartition(diskIndex, (int)sizeMB, "NTFS", driveLetter);
        }
    }
}
