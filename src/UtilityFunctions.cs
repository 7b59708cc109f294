/*
 * Wraps a few machine-level helpers. It reads and writes values under one fixed subkey of the
 * current user's registry hive. It registers or removes a logon-triggered scheduled task that
 * starts an executable at the highest run level. It queries and sets the NTFS delete-notification
 * (TRIM) behaviour by running fsutil through cmd.exe and parsing the text it prints. It reads the
 * OS caption through WMI. Both TRIM methods go through Call_External_Execution, which returns
 * either the captured standard output or an error string.
 */
using System;
using System.Windows;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System.Management;
using Microsoft.AppCenter.Crashes;

namespace SSDScopeApp
{
    class UtilityFunctions
    {
        /// <summary>
        /// Every registry helper opens this subkey under HKEY_CURRENT_USER, so stored values are
        /// per Windows user.
        /// </summary>
        private const string registryKeyPath = @"Software\Galvonia\SSD_Scope_v4";
        /// <summary>
        /// A null value deletes the named value instead of writing it, and DeleteValue throws if
        /// that value is not there. CreateSubKey opens the subkey and creates it first when it is
        /// missing.
        /// </summary>
        public void setRegistryValue(string key, Object value)
        {

            RegistryKey CUrk = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            if (value == null)
            {
                CUrk.DeleteValue(key);
            }
            else
            {
                CUrk.SetValue(key, value);
            }
            CUrk.Close();

        }

        // returns the value of HKCU registry key; returns null if reg key doesn't exist
        public Object getRegistryValue(string key)
        {
            // GetValue returns null when the named value is absent, and that null is what callers
            // receive.
            RegistryKey CUrk = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            if (CUrk == null)
                return null;

            Object value = CUrk.GetValue(key);
            CUrk.Close();
            return value;
        }

        /// <summary>
        /// With RegUnreg true, it builds a task that runs AppPath with no arguments at any user
        /// logon, with highest privileges and regardless of battery state, and registers it under
        /// taskName in the root folder. With RegUnreg false, the built definition is discarded and
        /// the task is deleted by name; any error from DeleteTask is swallowed, so removing an
        /// absent task is silent.
        /// </summary>
        public void regStartupTask(string taskName, string description, string author, string AppPath, bool RegUnreg)
        {

            TaskService ts = new TaskService();

            TaskDefinition td = ts.NewTask();

            td.Settings.DisallowStartIfOnBatteries = false;
            td.Settings.StopIfGoingOnBatteries = false;

            td.RegistrationInfo.Description = description;
            td.RegistrationInfo.Author = author;

            td.Principal.RunLevel = TaskRunLevel.Highest;

            LogonTrigger Ltrigger = new LogonTrigger();
            td.Triggers.Add(Ltrigger);

            if (RegUnreg == true)
            {
                td.Actions.Add(new ExecAction(AppPath, null, null));
                ts.RootFolder.RegisterTaskDefinition(taskName, td);
            }
            else
            {
                try
                {
                    ts.RootFolder.DeleteTask(taskName, true);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Takes the character two places after the first '=' in the fsutil output. For output like
        /// "NTFS DisableDeleteNotify = 0", that character is '0' and the result is true. A '1' or
        /// too short an output gives false. Without an '=', the index is -1, so the character at
        /// index 1 is tested instead.
        /// </summary>
        public bool CmdDetectTrim()
        {
            string ExeName = "cmd.exe";
            string arg = "/c fsutil behavior query DisableDeleteNotify";
            string RetString = Call_External_Execution(ExeName, arg);

            int iIndex = Find_Index(RetString, "=");
            if (iIndex + 2 < RetString.Length)
            {
                RetString = RetString.Substring((iIndex + 2), 1); // Start 位置: Equals Position+2; SAT/NTFS各1個Bytes
                if (RetString == "0")
                    return true; // 0 is Enable TRIM
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// flag goes straight to fsutil: 0 enables delete notifications, matching how CmdDetectTrim
        /// reads the setting. The command output is not used.
        /// </summary>
        public void TrimSwitch(Int32 flag)
        {
            string ExeName = "cmd.exe";
            string arg = "/c fsutil behavior set DisableDeleteNotify " + flag.ToString();
            string RetString = Call_External_Execution(ExeName, arg);
        }

        /// <summary>
        /// Runs the command hidden with its output redirected, reads all of standard output before
        /// waiting, and then waits for exit. On failure, the exception is reported to App Center
        /// and the returned text starts with "CMD_Exception - ", which CmdDetectTrim then parses
        /// like normal output.
        /// </summary>
        private string Call_External_Execution(string exename, string arg, string workingDir = "", string pathResult = "")
        {
            string strResult = string.Empty;


            Process app = new Process();

            app.StartInfo.FileName = exename;
            app.StartInfo.Arguments = arg;
            app.StartInfo.UseShellExecute = false;
            app.StartInfo.WorkingDirectory = workingDir;
            app.StartInfo.RedirectStandardInput = true;
            app.StartInfo.RedirectStandardOutput = true;
            app.StartInfo.RedirectStandardError = true;
            app.StartInfo.CreateNoWindow = true;
            app.StartInfo.Verb = "runas";

            try
            {
                app.Start();
                strResult = app.StandardOutput.ReadToEnd();
                app.WaitForExit(Int32.MaxValue);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                strResult = "CMD_Exception - " + ex.Message;
            }

            return strResult;
        }

        private int Find_Index(string source, string sub)
        {
            int iIndex = source.IndexOf(sub, StringComparison.OrdinalIgnoreCase);
            return iIndex;
        }

        /// <summary>
        /// The loop resets osver on each instance, so the caption plus a trailing space (and the
        /// service-pack text when present) comes from the last Win32_OperatingSystem instance. The
        /// result is empty if WMI returns none.
        /// </summary>
        public String OSVerInfo()
        {
            string osver = string.Empty;
            string query = "SELECT * FROM Win32_OperatingSystem";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
            ManagementObjectCollection MOCollection = searcher.Get();

            foreach (ManagementObject mo in MOCollection) {
                osver = string.Empty;
                osver = mo["Caption"].ToString() + " ";
                if (mo["CSDVersion"] != null)
                    osver = osver + mo["CSDVersion"].ToString();
            }

            return osver;
        }
    }
}
