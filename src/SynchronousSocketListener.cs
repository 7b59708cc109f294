/*
 * Serves one remote request per StartListening call. The listening socket is made on the first
 * call and kept in global_var.listener, so later calls reuse it and a caller loops to keep
 * serving. Accept blocks the calling thread until a client connects. Answer matches the received
 * text against a fixed set of commands, and any exception in them becomes a "Command failed" text
 * reply. isClientConnected is true only while a connection is being served.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SSDScopeApp
{
    /// <summary>
    /// The remote-monitoring server of the page-based screens, on the address the Server settings
    /// hold (global_var.ServerIP, ServerPort). Each call accepts one connection, reads one ASCII
    /// command, sends the answer and closes the connection, which is how SynchronousSocketClient
    /// knows the answer is complete. Text answers are UTF-8; the database answer is the
    /// Scope_database.db file itself.
    /// </summary>
    public static class SynchronousSocketListener
    {
        public static void StartListening()
        {
            // Only the first call binds and listens, with a backlog of 10 pending connections.
            if (global_var.listener == null)
            {
                Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.Bind(new IPEndPoint(global_var.ServerIP, global_var.ServerPort));
                listener.Listen(10);
                global_var.listener = listener;
            }

            // Blocks until a client connects.
            Socket handler = global_var.listener.Accept();
            try
            {
                IPEndPoint remote = (IPEndPoint)handler.RemoteEndPoint;
                global_var.clientIP = remote.Address.ToString();
                global_var.clientPort = remote.Port.ToString();
                global_var.isClientConnected = true;

                // The command is taken from a single Receive of at most 1024 bytes.
                byte[] bytes = new byte[1024];
                int received = handler.Receive(bytes);
                byte[] answer = Answer(Encoding.ASCII.GetString(bytes, 0, received));
                handler.Send(answer);
                // This is set only after Send returns; an exception before that leaves it
                // unchanged.
                global_var.isCommandSuccess = true;
            }
            finally
            {
                // Closing the connection is what marks the end of the answer for the client, so it
                // runs even when handling throws.
                handler.Shutdown(SocketShutdown.Both);
                handler.Close();
                global_var.isClientConnected = false;
            }
        }

        private static byte[] Answer(string command)
        {
            try
            {
                // Trimming lets a trailing newline or space still match, but the match is
                // otherwise exact and case-sensitive.
                switch (command.Trim())
                {
                    case "GetDisk":
                        // disk_list can hold null slots, and these are skipped.
                        string[] diskList = global_var.disk_list.Where(disk => disk != null).ToArray();
                        return Text(diskList.Length == 0 ? "No drive found." : string.Join("\n", new GetDriveInfo.DrvInfo().Show_SSDList(ref diskList)));
                    case "SSD_Scope_Cmd -smart ALL":
                        return Text(SmartTables());
                    case "SSD_Scope_Cmd -QUICKSCAN":
                        return Text(QuickScan());
                    case "SSD_Scope_Cmd -Database":
                        return Database();
                    default:
                        return Text("Unknown command: " + command);
                }
            }
            catch (Exception ex)
            {
                // Turning the exception into text means the client still gets a reply before the
                // connection closes.
                return Text("Command failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Answers go out as UTF-8, while commands are decoded as ASCII.
        /// </summary>
        private static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// The SMART table of every listed drive, read as LayoutList reads one (NVMe drives by
        /// their own parse): a header line per drive, then one "ID, feature, content" line per
        /// attribute.
        /// </summary>
        private static string SmartTables()
        {
            if (!global_var.disk_list.Any(disk => disk != null))
                return "No drive found.";
            StringBuilder answer = new StringBuilder();
            GetDriveInfo.DrvInfo drvInfo = new GetDriveInfo.DrvInfo();
            for (int i = 0; i < global_var.disk_list.Length; i++)
            {
                if (global_var.disk_list[i] == null) continue;
                // Each listed entry begins with the physical drive name followed by "-", so
                // "ab-cd" gives "ab".
                string phyDisk = global_var.disk_list[i].Substring(0, global_var.disk_list[i].IndexOf("-"));
                byte[] buf_id = new byte[512];
                byte[] buf_smart = new byte[512];
                string model = "", fw = "", sn = "", controller = "", supportInterface = "", currentInterface = "";
                string health = "", healthType = "", eraseType = "";
                ulong maxLBA = 0;
                string[] smart_list = new string[16], smart_id = new string[16], smart_feature = new string[16], smart_content = new string[16];

                // disk_key_list runs parallel to disk_list, so index i picks this drive's
                // CrystalInfo key; DiskData fills both buffers.
                drvInfo.DiskData(ref buf_id, ref buf_smart, ref global_var.CrystalInfo, global_var.disk_key_list[i], phyDisk);
                CrystalDiskInfo crystalInfo = global_var.CrystalInfo[global_var.disk_key_list[i]];
                // Non-NVMe drives use the ATA parse. NVMe drives behind USB skip the PCIe parse,
                // and an NVMe drive left without a controller name gets one from the SCSI query.
                if (!crystalInfo.Interface.Contains("NVME"))
                    drvInfo.Parse_DiskData(phyDisk, buf_id, buf_smart, ref model, ref maxLBA, ref fw, ref sn, ref controller, ref supportInterface, ref currentInterface, global_var.appPath);
                else
                {
                    drvInfo.Parse_NVMeDiskData(phyDisk, buf_id, buf_smart, ref model, ref maxLBA, ref fw, ref sn, global_var.appPath);
                    if (!crystalInfo.Interface.Contains("USB"))
                        drvInfo.Parse_PCIeDiskData(ref controller, ref supportInterface, ref currentInterface);
                    if (controller == "")
                        controller = drvInfo.GetNVMeCTL_SCSI(phyDisk);
                }
                // DefinedSetting fills 16-slot arrays, and slots with an empty ID are skipped
                // below.
                drvInfo.DefinedSetting(controller, fw, global_var.xmlData, model, buf_smart, ref smart_list, ref smart_id, ref smart_feature, ref smart_content,
                    global_var.SLCProductList, global_var.TLCProductList, global_var.FW_UID, ref health, ref healthType, ref eraseType, true);

                answer.AppendLine(phyDisk + " " + model + " FW " + fw + " SN " + sn + " Health " + health);
                for (int k = 0; k < smart_id.Length && k < smart_feature.Length && k < smart_content.Length; k++)
                {
                    if (!string.IsNullOrEmpty(smart_id[k]))
                        answer.AppendLine(smart_id[k] + ", " + smart_feature[k] + ", " + smart_content[k]);
                }
            }
            return answer.ToString();
        }

        /// <summary>
        /// A quick surface scan (every 100th block) of every listed drive, one result line each.
        /// </summary>
        private static string QuickScan()
        {
            StringBuilder answer = new StringBuilder();
            ScanDiskFunction.ScanDisk scanDisk = new ScanDiskFunction.ScanDisk();
            Common.Common_Function common = new Common.Common_Function();
            // The flag stays set for the whole pass over the drives and is cleared even if a scan
            // throws.
            global_var.isServerScanDisk = true;
            try
            {
                foreach (string disk in global_var.disk_list.Where(listed => listed != null))
                {
                    string phyDisk = disk.Substring(0, disk.IndexOf("-"));
                    // Blocks are 512 bytes, so a drive of 512,110,190,592 bytes gives a maxLBA of
                    // 1,000,215,216.
                    ulong maxLBA = UtilityFunctions.GetPhysicalDriveSize(phyDisk) / 512;
                    IntPtr handle = common.Create_Handle(phyDisk);
                    // Step 100 reads every 100th block, the scan never stops early, and progress
                    // is discarded.
                    int result = scanDisk.ScanDrive(handle, maxLBA, 100, false, () => false, progress => { });
                    ATA.ATAClass.CloseHandle(handle);
                    answer.AppendLine(disk + ": " + (result == 0 ? SSDScopeApp.Resources.Resources.scan_success
                        : result == -3 ? SSDScopeApp.Resources.Resources.drive_fault : "Error, Msg code : " + result));
                }
            }
            finally
            {
                global_var.isServerScanDisk = false;
            }
            // An empty builder means no drive was listed.
            return answer.Length == 0 ? "No drive found." : answer.ToString();
        }

        /// <summary>
        /// The drive log database, created with its DiskInfo table when it does not exist yet.
        /// </summary>
        private static byte[] Database()
        {
            // The table is created when missing, so the file exists with its schema before its raw
            // bytes become the whole answer.
            DatabaseStructure database = new DatabaseStructure(global_var.Database_Name);
            database.SQLiteCmdExecution(global_var.Database_Name,
                "CREATE TABLE IF NOT EXISTS DiskInfo (DATE TEXT, ServerIP TEXT, PN TEXT, SN TEXT, FW TEXT, PhysicalDisk TEXT, Letter TEXT, " +
                "Capacity TEXT, UseCapacity TEXT, Health TEXT, Temperature TEXT, SMART TEXT)");
            return File.ReadAllBytes(global_var.Database_Name);
        }
    }
}
