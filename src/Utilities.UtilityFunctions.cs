/*
 * Provides Windows helpers for a disk-tool app: per-user settings under one registry key, a logon
 * task in Task Scheduler, child processes for fsutil, cmd and diskpart, and WMI queries that map
 * drive letters to partitions and disks and read their sizes, captions and serials. Several static
 * methods chain together, for example GetOSPhysicalDrive feeding the SystemDrive variable into
 * GetPhysicalDriveFromPartitionLetter, or CheckSelectedPartitionSizes comparing summed
 * GetPartitionSize results with GetPhysicalDriveSize. CreatePartition and DeleteRecycleBinFolder
 * save the current NoDriveTypeAutoRun value, switch autoplay off, run their tool and then pass the
 * saved value to EnableAutoPlay. Most failures are caught and turned into fallback values such as
 * 0, -1, an empty string, an empty list or false, with a console or log message. The static common
 * class forwards registry and OS-version calls to one shared instance.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.IO;
using System.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// Instance methods cover settings, the startup task and running commands; the static methods
    /// need no instance and cover WMI, diskpart and autoplay work.
    /// </summary>
    class UtilityFunctions
    {
        /// <summary>
        /// getRegistryValue and setRegistryValue both use this one HKCU subkey, so every setting of
        /// this class lives side by side under it.
        /// </summary>
        private const string registryKeyPath = @"Software\Galvonia\SSD_Scope_v4";
        /// <summary>
        /// A null or empty key does nothing. CreateSubKey opens the subkey or creates it, so the
        /// first write also creates the key. Passing a null value deletes the named value, and
        /// DeleteValue with false does not throw when the value is already gone.
        /// </summary>
        public void setRegistryValue(string key, object value)
        {
            if (key != null && !string.IsNullOrEmpty(key))
            {
                using (RegistryKey RegKey = Registry.CurrentUser.CreateSubKey(registryKeyPath))
                {
                    if (RegKey != null)
                    {
                        if (value == null) RegKey.DeleteValue(key, false);
                        else RegKey.SetValue(key, value);
                    }
                }
            }
        }
        /// <summary>
        /// The subkey is opened read-only. The result is null when the subkey has never been
        /// created or the value name does not exist, so callers must handle null before casting the
        /// returned object.
        /// </summary>
        public object getRegistryValue(string key)
        {
            using (RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(registryKeyPath))
            {
                if (RegKey == null) return null;
                else return RegKey.GetValue(key);
            }
        }
        /// <summary>
        /// Builds a task definition with a logon trigger and the highest run level, then either
        /// registers it under the root folder as taskName with AppPath as the program to run
        /// (RegUnreg true) or deletes the task of that name (RegUnreg false). On the delete path
        /// the built definition is not used.
        /// </summary>
        public void regStartupTask(string taskName, string description, string author, string AppPath, bool RegUnreg)
        {
            //Registering UserLogonTask in Task Scheduler
            TaskService ts = new TaskService();
            TaskDefinition td = ts.NewTask();
            // With both battery settings off, the task may start and keep running while the
            // machine is on battery power.
            td.Settings.DisallowStartIfOnBatteries = false;
            td.Settings.StopIfGoingOnBatteries = false;
            td.RegistrationInfo.Description = description;
            td.RegistrationInfo.Author = author;
            // Highest run level makes the scheduled program start elevated when the task fires.
            td.Principal.RunLevel = TaskRunLevel.Highest;

            td.Triggers.Add(new LogonTrigger());

            if (RegUnreg == true)         //Register my task
            {
                td.Actions.Add(new ExecAction(AppPath, null, null));
                ts.RootFolder.RegisterTaskDefinition(taskName, td);
            }
            else                                        //Unregister my task
            {
                // The true argument makes a missing task raise an exception; this and any other
                // exception are swallowed, so unregistering never reports failure.
                try { ts.RootFolder.DeleteTask(taskName, true); }
                catch (Exception) { }
            }
        }

		/// <summary>
		/// Runs fsutil to query DisableDeleteNotify, finds the first "=" in the output and reads
		/// the character two positions after it. For a line like "NTFS DisableDeleteNotify = 0" the
		/// index of "=" plus 2 lands on "0", so the result is true. Output with no "=" or too
		/// short, including the error text from Call_External_Execution, gives false.
		/// </summary>
		public bool CmdDetectTrim()
        {
            string exename = "cmd.exe";                                             //取得ex名       
            string arg = "/c fsutil behavior query DisableDeleteNotify";            //取得命令列參數          
            string str = Call_External_Execution(exename, arg);
            int inx = Find_Index(str, "="); //找尋"="字元位置                                                   		
            var t1 = inx == -1;
            // Requiring inx + 2 to be inside the string keeps the one-character Substring below in
            // range.
            var t2 = (inx + 2 < str.Length);
            if (t1 || t2 == false) return false;
            string val = str.Substring(inx + 2, 1).Trim();
            // Only "0" counts as TRIM being enabled; "1" or any other character gives false.
            return val == "0";
        }

        /// <summary>
        /// The flag goes straight into the fsutil command, so 0 clears DisableDeleteNotify and 1
        /// sets it. The command output is stored but not examined, so the caller gets no result.
        /// </summary>
        public void TrimSwitch(int flag)
        {
            string exename = "cmd.exe";                                             //取得ex名       
            string arg = $"/c fsutil behavior set DisableDeleteNotify {flag}";            //取得命令列參數          
            string str = Call_External_Execution(exename, arg);
        }

        /// <summary>
        /// Returns the child's standard output read to its end. On a timeout or an exception it
        /// instead returns text starting with "CMD_Exception - ", so callers can only tell failure
        /// from output by its content. An empty workingDir leaves the child in the current
        /// directory.
        /// </summary>
        public string Call_External_Execution(string exename, string arg, string workingDir = "", string pathResult = "")
        {
            string result = string.Empty;
            using (Process myProcess = new Process())
            {
                myProcess.StartInfo.FileName = exename;                 //為啟動的程式名
                myProcess.StartInfo.Arguments = arg;          //Command[0] 為工作目錄參數, Command[1] 為程式參數
                myProcess.StartInfo.UseShellExecute = false;            //是否使用系統命令執行
                myProcess.StartInfo.WorkingDirectory = workingDir;      //檔案目錄
                myProcess.StartInfo.RedirectStandardInput = true;       //自定義輸入
                myProcess.StartInfo.RedirectStandardOutput = true;      //自定義輸出,可用以取得此process執行時的回應值
                myProcess.StartInfo.RedirectStandardError = true;       //自定義error輸出
                myProcess.StartInfo.CreateNoWindow = true;              //不顯示命令視窗
                myProcess.StartInfo.Verb = "runas";
                try
                {
                    myProcess.Start();
                    // Standard output is read fully before waiting, so the child cannot stall on a
                    // full output pipe while this thread waits for it to exit.
                    result = myProcess.StandardOutput.ReadToEnd();
                    // TimeSpan.FromMinutes(2) gives 120000 ms. If the process has not exited by
                    // then it is killed and the output read so far is replaced by the timeout
                    // message.
                    if (!myProcess.WaitForExit((int)TimeSpan.FromMinutes(2).TotalMilliseconds))
                    {
                        myProcess.Kill();
                        result = "CMD_Exception - Process timeout.";
                    }
                }
                catch (Exception e)
                {
                    // The exception goes to App Center crash reporting and its message takes the
                    // place of the output.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    result = "CMD_Exception - " + e.Message;
                }
            }
            return result;
        }

        public int Find_Index(string source, string sub)
        {
            // Ordinal case-insensitive search; -1 means not found, and a null source throws.
            int Ix = source.IndexOf(sub, StringComparison.OrdinalIgnoreCase);
            return Ix;
        }

        // Escapes single quotes so a value can be placed inside a quoted WQL literal.
        private static string EscapeWqlValue(string value)
        {
            // A null value stays null, which turns into empty text when interpolated into a query.
            // For example a'b becomes a\'b.
            return value?.Replace("'", "\\'");
        }

        /// <summary>
        /// Each Win32_OperatingSystem instance overwrites os, so the last one found wins. The
        /// result is the Caption, a space, and the CSDVersion when it is present; without a
        /// CSDVersion the string keeps a trailing space. The result is empty when no instance is
        /// returned.
        /// </summary>
        public string OSVerInfo()
        {
            string os = string.Empty;
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem"))
            {
                var moc = searcher.Get();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    os = mo["Caption"]?.ToString() + " ";
                    if (mo["CSDVersion"] != null) os += mo["CSDVersion"].ToString();
                }
            }
            return os;
        }

        /// <summary>
        /// Collects the DeviceID of each Win32_DiskDrive, such as \\.\PHYSICALDRIVE0. After an
        /// error, whatever was collected before it is still returned.
        /// </summary>
        private static List<string> GetAllPhysicalDrives()
        {
            List<string> drives = new List<string>();

            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (System.Management.ManagementObject drive in searcher.Get())
                    {
                        drives.Add(drive["DeviceID"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred while retrieving all physical drives: {ex.Message}");
            }

            return drives;
        }

        /// <summary>
        /// Returns every physical drive DeviceID except disk[1], the same position at which
        /// GetDiskPartitions stores a disk's DeviceID. Except also removes duplicates and compares
        /// exactly, so a DeviceID that differs in case is not removed. A list with fewer than two
        /// items throws.
        /// </summary>
        public static List<string> GetAvailablePhysicalDrives(List<string> disk)
        {
            // Get all physical drives
            List<string> allPhysicalDrives = GetAllPhysicalDrives();

            // Remove the given drive from the list of physical drives
            List<string> availableDrives = allPhysicalDrives.Except(new List<string> { disk[1] }).ToList();

            return availableDrives;
        }

        // GetTargetPartitionSize returns the partition size in bytes.
        public static long GetPartitionSize(string partitionLetter)
        {
            try
            {
                string query = $"SELECT Size FROM Win32_LogicalDisk WHERE DeviceID='{EscapeWqlValue(partitionLetter)}'";
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
                {
                    foreach (System.Management.ManagementObject partition in searcher.Get())
                    {
                        return Convert.ToInt64(partition["Size"]);
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("An error occurred: " + exc.Message);
            }
            return 0;
        }

        public static ulong GetPhysicalDriveSize(string physicalDrive)
        {
            try
            {
                ulong totalSize = 0;
                // A WQL string literal needs each backslash doubled, so \\.\PHYSICALDRIVE0 becomes
                // \\\\.\\PHYSICALDRIVE0 before it is put into the query.
                string drivePathWithDoubleBackslash = physicalDrive.Replace("\\", "\\\\");
                string query = $"SELECT Size FROM Win32_DiskDrive WHERE DeviceID='{EscapeWqlValue(drivePathWithDoubleBackslash)}'";
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
                {
                    foreach (System.Management.ManagementObject drive in searcher.Get())
                    {
                        // The last match wins. The unboxing cast needs the property to hold a
                        // UInt64; a null Size throws, and the catch below turns that into 0.
                        totalSize = (ulong)drive["Size"];
                    }
                }
                return totalSize;
            }
            catch (Exception exc)
            {
                Console.WriteLine("An error occurred: " + exc.Message);
                return 0;
            }
        }

        /// <summary>
        /// Sums the byte sizes of the selected partitions and checks the total against the disk
        /// size. For example, 100 GB plus 200 GB on a 500 GB disk gives true. Partitions whose
        /// MountPoint is not found add 0, and a disk that cannot be found has size 0, so any
        /// nonzero total then gives false.
        /// </summary>
        public static bool CheckSelectedPartitionSizes(List<PartitionInfo> selectedPartitions, string physicalDrive)
        {
            // Sum of selected partition sizes
            ulong totalSelectedSize = (ulong)selectedPartitions.Sum(p => GetPartitionSize(p.MountPoint));

            // Total size of the physical drive
            ulong physicalDriveSize = GetPhysicalDriveSize(physicalDrive);

            return totalSelectedSize <= physicalDriveSize;
        }
        /// <summary>
        /// SystemDrive normally holds a letter and colon such as "C:", the form
        /// GetPhysicalDriveFromPartitionLetter expects. It is null when the variable is not set.
        /// </summary>
        private static string GetOSDriveLetter()
        {
            // Get the environment variable for the system drive
            string systemDrive = System.Environment.GetEnvironmentVariable("SystemDrive");
            return systemDrive;
        }
        /// <summary>
        /// Maps the OS drive letter to the DeviceID of its physical disk, or an empty string if the
        /// lookup fails.
        /// </summary>
        public static string GetOSPhysicalDrive()
        {
            string osPartitionLetter = GetOSDriveLetter();
            return GetPhysicalDriveFromPartitionLetter(osPartitionLetter);
        }
        /// <summary>
        /// Returns the Caption of the Win32_DiskDrive whose Name equals pd exactly, comparing
        /// case-sensitively, or an empty string when no disk matches.
        /// </summary>
        public static string GetDriveCaption(string pd)
        {
            var scope = new System.Management.ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive");
            var drives = scope.Get();
            foreach (var drive in drives)
            {
                var value = Convert.ToString(drive.Properties["Name"].Value);
                if (value == pd)
                {
                    var caption = Convert.ToString(drive.Properties["Caption"].Value);
                    var model = Convert.ToString(drive.Properties["Model"].Value);
                    return caption != null ? caption : model;
                }
            }
            return "";
        }

        /// <summary>
        /// When GetDriveCaption finds the disk, its caption is what this returns. Only an empty
        /// caption leads to the Win32_PhysicalMedia query by Tag and its trimmed SerialNumber. A
        /// null SerialNumber short-circuits the ?. chain, so the result can be null. A missing disk
        /// or a failed query is logged and leaves the empty string.
        /// </summary>
        public static string GetSN(string pd)
        {
            string serial = string.Empty;
            var caption = GetDriveCaption(pd);
            if (caption.Length == 0)
            {
                try
                {
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher($"SELECT SerialNumber FROM Win32_PhysicalMedia WHERE Tag='{EscapeWqlValue(pd)}'");

                    System.Management.ManagementObject physicalMedia = searcher.Get().Cast<System.Management.ManagementObject>().FirstOrDefault();

                    if (physicalMedia != null)
                    {
                        // A null SerialNumber stops the ?. chain, so serial becomes null here
                        // instead of an empty string.
                        serial = physicalMedia["SerialNumber"]?.ToString().Trim();
                    }
                    else
                    {
                        Utilities.writeLog_CopyError($"Physical drive with Tag '{pd}' not found or serial number not available.");
                    }
                }
                catch (System.Management.ManagementException ex)
                {
                    Utilities.writeLog_CopyError("Query failed or invalid: " + ex.Message);
                }
            }
            else
            {
                serial = caption;
            }
            return serial;
        }

        public static string GetPhysicalDriveFromPartitionLetter(string partitionLetter)
        {
            try
            {
                string physicalDrive = string.Empty;
                // First hop: the logical disk such as "C:" to its Win32_DiskPartition, whose
                // DeviceID looks like "Disk #0, Partition #1".
                string query = $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{EscapeWqlValue(partitionLetter)}'}} WHERE AssocClass=Win32_LogicalDiskToPartition";
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
                {
                    foreach (System.Management.ManagementObject partition in searcher.Get())
                    {
                        string partitionId = partition["DeviceID"].ToString();
                        // Second hop: that partition to its Win32_DiskDrive, whose DeviceID is the
                        // \\.\PHYSICALDRIVEn path.
                        query = $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partitionId}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition";
                        using (System.Management.ManagementObjectSearcher searcher2 = new System.Management.ManagementObjectSearcher(query))
                        {
                            foreach (System.Management.ManagementObject drive in searcher2.Get())
                            {
                                physicalDrive = drive["DeviceID"].ToString();
                                // Only the first drive of the first partition is used; both breaks
                                // stop after one result.
                                break;
                            }
                        }
                        break;
                    }
                }
                // Stays empty when the letter has no partition or the partition has no drive.
                return physicalDrive;
            }
            catch (Exception exc)
            {
                Console.WriteLine("An error occurred: " + exc.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Normalizes the text by trimming it, upper-casing it and removing spaces, then matches a
        /// KB, MB, GB or TB suffix and scales the number to megabytes. For example "1.5 gb" becomes
        /// "1.5GB", giving 1.5 × 1024 = 1536, and "512kb" gives 0.5. A null input throws.
        /// </summary>
        public static double ConvertDataSizeToMB(string sizeStr)
        {
            // 去除空白並轉換為大寫
            sizeStr = sizeStr.Trim().ToUpperInvariant().Replace(" ", "");

            // 定義單位和對應的 MB 換算倍數
            var unitToMbFactor = new Dictionary<string, double>
            {
                {"KB", 1.0 / 1024},      // 1 KB = 1/1024 MB
                {"MB", 1.0},             // 1 MB = 1 MB
                {"GB", 1024.0},          // 1 GB = 1024 MB
                {"TB", 1024.0 * 1024.0}  // 1 TB = 1024 * 1024 MB
            };

            // No unit is a suffix of another, so the dictionary's enumeration order cannot change
            // which unit matches.
            foreach (var unit in unitToMbFactor.Keys)
            {
                if (sizeStr.EndsWith(unit))
                {
                    var numericPart = sizeStr.Substring(0, sizeStr.Length - unit.Length);
                    // TryParse uses the current culture, so the decimal separator accepted depends
                    // on the machine's settings.
                    if (double.TryParse(numericPart, out var value))
                    {
                        return value * unitToMbFactor[unit];
                    }
                    else
                    {
                        // 數字部分無法解析
                        return -1;
                    }
                }
            }
            // 單位不符合
            return -1;
        }
        /// <summary>
        /// Returns the first letter from D to Z that no drive is using, so A to C are never
        /// offered. DriveInfo names look like "C:\", so Name[0] is the letter. If all letters are
        /// in use, it returns false and an empty string.
        /// </summary>
        public static (bool success, string driveLetter) GetAvailableDriveLetter()
        {
            var usedLetters = new HashSet<char>(System.IO.DriveInfo.GetDrives().Select(d => d.Name[0]));

            for (char letter = 'D'; letter <= 'Z'; letter++)
            {
                if (!usedLetters.Contains(letter))
                {
                    return (true, letter.ToString());
                }
            }
            return (false, string.Empty);
        }
        /// <summary>
        /// The key shared by every autoplay method below. Each of them works on its
        /// NoDriveTypeAutoRun value under HKCU.
        /// </summary>
        private static readonly string keyPath = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";

        /// <summary>
        /// Opens the key for writing, or creates it when missing, and writes 0x91 when enabling or
        /// 0xFF when disabling, as a DWORD. Errors are logged, not thrown.
        /// </summary>
        public static void SetAutoplay(bool enable)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true) ?? Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    key.SetValue("NoDriveTypeAutoRun", enable ? 0x91 : 0xFF, RegistryValueKind.DWord);
                    Utilities.writeLog_CopyError($"Autoplay {(enable ? "enabled" : "disabled")}.");
                }
            }
            catch (Exception ex)
            {
                Utilities.writeLog_CopyError($"An error occurred while setting the autoplay status: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes any int unchanged, which is how a value saved by GetAutoplayStatus is put back.
        /// The log shows it in hex, so 145 is logged as 91.
        /// </summary>
        public static void SetAutoplayStatus(int status)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true) ?? Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    key.SetValue("NoDriveTypeAutoRun", status, RegistryValueKind.DWord);
                    Utilities.writeLog_CopyError($"Autoplay status restored to: {status:X}");
                }
            }
            catch (Exception ex)
            {
                Utilities.writeLog_CopyError($"An error occurred while setting the autoplay status: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the stored DWORD. Null means the key or value is missing, or the read failed,
        /// for example when a value of another type makes the int unboxing throw. These cases
        /// cannot be told apart.
        /// </summary>
        public static int? GetAutoplayStatus()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, false))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("NoDriveTypeAutoRun");
                        if (value != null)
                        {
                            return (int)value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.writeLog_CopyError($"An error occurred while getting the autoplay status: {ex.Message}");
            }
            return null; // Ensure a value is always returned
        }

        /// <summary>
        /// Removes NoDriveTypeAutoRun so that a machine which had no value before gets none again.
        /// It does nothing when the key is missing, and false keeps an absent value from throwing.
        /// </summary>
        public static void HandleMissingStatus()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue("NoDriveTypeAutoRun", false); // Delete the value
                        Utilities.writeLog_CopyError("Autoplay value deleted.");
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.writeLog_CopyError($"An error occurred while handling missing autoplay status: {ex.Message}");
            }
        }


        /// <summary>
        /// Puts back the value saved by GetAutoplayStatus rather than forcing autoplay on. A null
        /// snapshot, including one caused by a failed read, deletes the value.
        /// </summary>
        public static void EnableAutoPlay(int? originalStatus)
        {
            if (originalStatus.HasValue)
            {
                // Restore the original status
                SetAutoplayStatus((int)originalStatus.Value); // Pass the int value
            }
            else
            {
                HandleMissingStatus();
                Utilities.writeLog_CopyError("Original autoplay status was not set.");
            }
        }
        /// <summary>
        /// 依照指定之目標磁碟與參數建立分割磁區
        /// </summary>
        /// <param name="diskIndex">目標磁碟索引</param>
        /// <param name="partitionSize">分割磁區大小(MB)</param>
        /// <param name="fileSystemType">EX:NTFS (EX:NTFS、FAT32、exFAT、ReFS、UDF)</param>
        /// <param name="assignedDriveLetter">EX:G (選定之英文系統磁碟機代號)</param>
        /// <returns></returns>
        public static bool CreatePartition(int diskIndex, int partitionSize, string fileSystemType, string assignedDriveLetter)
        {
            // The value is saved before SetAutoplay changes it, so both the success path and the
            // catch path can restore it.
            int? defaultStatus = GetAutoplayStatus();
            try
            {
                SetAutoplay(false);
                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = "diskpart.exe",
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Verb = "runas"
                };

                using (Process process = new Process { StartInfo = processInfo })
                {
                    process.Start();

                    using (StreamWriter writer = process.StandardInput)
                    {
                        if (writer.BaseStream.CanWrite)
                        {
                            // The script goes through standard input: select the disk, create a
                            // primary partition of partitionSize MB, quick-format it, assign the
                            // letter, list volumes, rescan and exit. For example disk 1, 10240,
                            // NTFS, G gives a 10 GB NTFS volume at G:.
                            writer.WriteLine($"select disk {diskIndex}");
                            writer.WriteLine($"create partition primary size={partitionSize}");
                            writer.WriteLine($"format fs={fileSystemType} quick");
                            writer.WriteLine($"assign letter={assignedDriveLetter}");
                            writer.WriteLine("list volume");
                            writer.WriteLine("rescan");
                            writer.WriteLine("exit");
                        }
                    }

                    // diskpart's exit code and output are not checked, so returning true means
                    // diskpart ran to the end, not that each command succeeded.
                    process.WaitForExit();
                }
                // 延遲 5 秒等待新分割可見
                Thread.Sleep(5000);
                EnableAutoPlay(defaultStatus);
                return true;
            }
            catch (Exception exc)
            {
                Console.WriteLine("An error occurred: " + exc.Message);
                EnableAutoPlay(defaultStatus);
                return false;
            }
        }
        public static string ShortenFilePath(string fullPath, int maxLength, double splitRatio = 0.5)
        {
            if (string.IsNullOrEmpty(fullPath) || fullPath.Length <= maxLength)
                return fullPath;

            // 確保 splitRatio 介於 0.1 ~ 0.9
            splitRatio = Clamp(splitRatio, 0.1, 0.9);

            // Example: maxLength 20 with ratio 0.5 gives startLength 10 and endLength 20 − 10 − 3
            // = 7, so the result is 10 leading characters, "...", and 7 trailing characters, 20 in
            // all.
            int startLength = (int)(maxLength * splitRatio);
            int endLength = maxLength - startLength - 3; // 減去 "..." 的長度

            // Example: maxLength 3 gives startLength 1 and endLength −1, so this branch returns
            // just "...".
            if (startLength <= 0 || endLength <= 0)
                return fullPath.Substring(0, maxLength - 3) + "...";

            return fullPath.Substring(0, startLength) + "..." + fullPath.Substring(fullPath.Length - endLength);
        }

        /// <summary>
        /// Bounds value to the range from min to max; ShortenFilePath uses it to keep the ratio
        /// between 0.1 and 0.9.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// drivePath is joined directly to "$Recycle.bin", so it has to end with a separator: "G:\"
        /// gives "G:\$Recycle.bin". rd /s /q removes the folder and its contents without prompting.
        /// A failing rd inside cmd is not reported; only exceptions raised in this method are
        /// logged.
        /// </summary>
        public static void DeleteRecycleBinFolder(string drivePath)
        {
            int? defaultStatus = GetAutoplayStatus();
            try
            {
                SetAutoplay(false);
                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Verb = "runas"
                };

                using (Process process = new Process())
                {
                    process.StartInfo = processInfo;
                    process.Start();

                    using (StreamWriter writer = process.StandardInput)
                    {
                        if (writer.BaseStream.CanWrite)
                        {
                            writer.WriteLine($"rd /s /q \"{drivePath}$Recycle.bin\"");
                            writer.WriteLine("exit");
                        }
                    }

                    process.WaitForExit();
                }
                EnableAutoPlay(defaultStatus);
            }
            catch (Exception ex)
            {
                EnableAutoPlay(defaultStatus);
                Utilities.writeLog_CopyError("Failed to delete $Recycle.bin: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends "select disk" and "clean" to diskpart through standard input. Disposing the writer
        /// closes stdin, which ends diskpart's input without an exit command. Only exit code 0
        /// counts as success.
        /// </summary>
        public static bool CleanDisk(int diskIndex)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "diskpart",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                Process process = new Process
                {
                    StartInfo = startInfo
                };

                process.Start();

                using (StreamWriter writer = process.StandardInput)
                {
                    if (writer.BaseStream.CanWrite)
                    {
                        writer.WriteLine($"select disk {diskIndex}");
                        writer.WriteLine("clean");
                    }
                }

                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Dispose();
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error cleaning disk: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps an exact DeviceID to its disk Index, the number CreatePartition and CleanDisk take
        /// as diskIndex. It returns -1 when no drive matches or the query fails.
        /// </summary>
        public static int GetDiskIndexFromPhysicalDrive(string physicalDrive)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID, Index FROM Win32_DiskDrive");
                foreach (ManagementObject drive in searcher.Get())
                {
                    if (drive["DeviceID"].ToString() == physicalDrive)
                    {
                        return Convert.ToInt32(drive["Index"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving disk index: " + ex.Message);
            }
            return -1;
        }
        public static bool IsOsPartition(string mountPoint)
        {
            // The root of the System folder, such as "C:\", is trimmed to "C:" so it compares with
            // the trimmed mount point.
            string curOSDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)).TrimEnd('\\');
            mountPoint = Path.GetPathRoot(mountPoint).TrimEnd('\\');
            // Example: "c:\data" and a system folder on C: both reduce to "c:"/"C:", and the
            // case-insensitive compare gives true. A relative path has an empty root and gives
            // false.
            return string.Equals(curOSDrive, mountPoint, StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsRobocopyAvailable()
        {
            // Get the path to the System32 directory
            string system32Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "robocopy.exe");

            // Check if robocopy.exe exists in System32
            return File.Exists(system32Path);
        }
        public static bool IsDiskpartAvailable()
        {
            // Get the path to the System32 directory
            string system32Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "diskpart.exe");

            // Check if diskpart.exe exists in System32
            return File.Exists(system32Path);
        }
        public static bool IsNtfsFileSystem(string fileSystemType)
        {
            // Compare the file system type, ignoring case
            return fileSystemType.Equals("NTFS", StringComparison.OrdinalIgnoreCase);
        }
        public static bool ExtendPartition(string driveLetter)
        {
            try
            {
                // driveLetter is expected without a colon, because ":" is appended here; "G" gives
                // "select volume G:" followed by "extend".
                string diskpartScript = $"select volume {driveLetter}:\nextend";
                string tempScriptPath = Path.GetTempFileName();
                File.WriteAllText(tempScriptPath, diskpartScript);

                Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "diskpart.exe",
                        Arguments = $"/s {tempScriptPath}",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };

                process.Start();
                // Both streams are read to their end before waiting; stdout is discarded and
                // stderr is kept for the error message.
                string standardOutput = process.StandardOutput.ReadToEnd();
                string standardError = process.StandardError.ReadToEnd();
                process.WaitForExit();

                // The script file is deleted after diskpart exits and before the exit code is
                // checked.
                File.Delete(tempScriptPath);

                if (process.ExitCode != 0)
                {
                    Console.WriteLine($"Error extending partition: {standardError}\nExit Code: {process.ExitCode}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error extending partition: " + ex.Message);
                return false;
            }
        }
        public static double GetDiskSizeInGB(string physicalDrive)
        {
            double sizeInGB = 0;
            try
            {
                // Create a management object searcher to query the disk drives
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT DeviceID, Size FROM Win32_DiskDrive");

                // Convert the results to a list
                IEnumerable<ManagementObject> disks = searcher.Get().Cast<ManagementObject>();

                // Find the drive matching the tag
                ManagementObject disk = disks.FirstOrDefault(d => d["DeviceID"].ToString().Contains(physicalDrive));

                if (disk != null)
                {
                    // Get size in bytes
                    ulong sizeInBytes = (ulong)disk["Size"];

                    // Convert size from bytes to gigabytes
                    sizeInGB = sizeInBytes / (1024.0 * 1024.0 * 1024.0);
                }
                else
                {
                    Console.WriteLine($"Physical drive with tag '{physicalDrive}' not found or size not available.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
            return sizeInGB;
        }
        /// <summary>
        /// Builds one list per disk: the model at index 0, the DeviceID at index 1, then one entry
        /// per partition. Each entry is the partition DeviceID followed by " (C: 237.84 GB NTFS)"
        /// for each logical disk on it. Missing properties become "Unknown ..." text.
        /// </summary>
        public static List<List<string>> GetDiskPartitions()
        {
            List<List<string>> result = new List<List<string>>();
            try
            {
                System.Management.ManagementObjectSearcher searcher =
                    new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                foreach (System.Management.ManagementObject disk in searcher.Get())
                {
                    // Initialize list for current disk
                    List<string> childlist = new List<string> { disk["Model"]?.ToString() ?? "Unknown Model", disk["DeviceID"]?.ToString() ?? "Unknown Disk" };

                    // Querying the disk partitions
                    System.Management.ManagementObjectSearcher searcher2 =
                         new System.Management.ManagementObjectSearcher(
                             $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{disk["DeviceID"]}'}}" +
                             " WHERE AssocClass=Win32_DiskDriveToDiskPartition");

                    foreach (System.Management.ManagementObject partition in searcher2.Get())
                    {
                        string partitionInfo = partition["DeviceID"]?.ToString() ?? "Unknown Partition";

                        // Querying the logical disks
                        System.Management.ManagementObjectSearcher searcher3 =
                                new System.Management.ManagementObjectSearcher(
                                        $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}}" +
                                        " WHERE AssocClass=Win32_LogicalDiskToPartition");

                        foreach (System.Management.ManagementObject logicalDisk in searcher3.Get())
                        {
                            string deviceId = $"{logicalDisk["DeviceID"]}";
                            string size = logicalDisk["Size"] != null
                                          ? $"{(Convert.ToDouble(logicalDisk["Size"]) / (1024 * 1024 * 1024)):F2} GB"
                                          : "Unknown Size";
                            string fileSystem = logicalDisk["FileSystem"]?.ToString() ?? "Unknown File System";

                            partitionInfo += $" ({deviceId} {size} {fileSystem})";
                        }

                        // Add partition info to the child list
                        childlist.Add(partitionInfo);
                    }

                    // Add child list to the main result list
                    result.Add(childlist);
                }
            }
            catch (System.Management.ManagementException mex)
            {
                // Each kind of failure goes to App Center crash reporting and the console, and the
                // method still returns the partial result.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(mex);
                Console.WriteLine("A management error occurred: " + mex.Message);
            }
            catch (UnauthorizedAccessException uaex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(uaex);
                Console.WriteLine("Access is denied: " + uaex.Message);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Console.WriteLine("An unexpected error occurred: " + ex.Message);
            }
            return result;
        }

    }

    /// <summary>
    /// UtilityFunctions' registry and OS helpers for callers that use them statically.
    /// </summary>
    static class common
    {
        /// <summary>
        /// UtilityFunctions has no instance fields, so this one shared instance holds no state
        /// between the forwarding calls.
        /// </summary>
        private static readonly UtilityFunctions utilityFunctions = new UtilityFunctions();

        public static object getRegistryValue(string key)
        {
            // Null when the settings subkey or the value is missing, exactly as in the instance
            // method.
            return utilityFunctions.getRegistryValue(key);
        }

        public static void setRegistryValue(string key, object value)
        {
            utilityFunctions.setRegistryValue(key, value);
        }

        public static string OSVerInfo()
        {
            return utilityFunctions.OSVerInfo();
        }
    }
}
