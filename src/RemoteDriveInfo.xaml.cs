/*
 * Shows identify and SMART details for one drive, picked from a shared drive list, in a WPF user
 * control. When the control loads, and whenever a list row is clicked, the text before the first
 * space of the drive's name is stored in select_disk. A background worker then starts, unless it
 * is already running, in which case the request is dropped rather than queued. The worker finds
 * the matching entry in global_var.disk_list, reads the raw identify and SMART buffers, and parses
 * them on an NVMe or non-NVMe path into this control's fields. The completion handler then
 * rebuilds both grids from those fields on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using System.Threading;
using SSDScopeApp.Pages;
using GetDriveInfo;


using Common;
namespace SSDScopeApp
{
    /// <summary>
    /// RemoteDriveInfo.xaml 的互動邏輯
    /// </summary>
    public partial class RemoteDriveInfo : UserControl
    {
        private Common.Common_Function common = new Common.Common_Function();
        
        /// <summary>
        /// Runs the drive query off the UI thread. Its handlers are attached once in the
        /// constructor, so every RunWorkerAsync call reuses the same worker and handlers.
        /// </summary>
        private BackgroundWorker GetDriveInfo = new BackgroundWorker();

        GetDriveInfo.DrvInfo getDrvInfo = new GetDriveInfo.DrvInfo();
        string select_disk = "";
        string[] SLCProductList;
        string[] TLCProductList;
        string Health;
        string HealthType;
        string TotalBadBlock;
        string EraseType;
        /// <summary>
        /// Raw identify and SMART buffers of 512 bytes each. DiskData fills them, then both parsers
        /// and CheckArrayValue read them.
        /// </summary>
        byte[] buf_id = new byte[512];
        byte[] buf_smart = new byte[512];

        /// <summary>
        /// Sixteen-slot arrays passed by ref to DefinedSetting, which fills them. show_smart_Info
        /// reads smart_id, smart_feature and smart_content at the same index.
        /// </summary>
        string[] smart_list = new string[16];
        string[] smart_id = new string[16];
        string[] smart_feature = new string[16];
        string[] smart_content = new string[16];
        string[] FW_UID = new string[16];

        //identify
        string str_model = "";
        string str_FW = "";
        string str_SN = "";
        string str_controller = "";
        string str_SupportInterface = "";
        string str_CurrentInterface = "";
        ulong MaxLBA = 0;

        public RemoteDriveInfo()
        {
            InitializeComponent();
            GetDriveInfo.DoWork += new DoWorkEventHandler(GetDriveInfo_DoWork);
            GetDriveInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetDriveInfo_RunWorkerCompleted);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            GetSSDList();

            // A drive is queried only when at least one is listed. The first slot of
            // global_var.TSSSDList is read directly, and its drive token is the text before the
            // first space, so a name "A B" gives "A".
            if (DiskListView.Items.Count > 0)
            {
                DiskListView.SelectedItem = 0;
                string[] DiskName = global_var.TSSSDList[0].Split(' ');
                select_disk = DiskName[0];

                if (!GetDriveInfo.IsBusy)
                {
                    GetDriveInfo.RunWorkerAsync();
                }
            }
        }

        #region --- Drive List Select Mode Function ---

        /// <summary>
        /// Rebuilds the list view from global_var.TSSSDList. Null slots of the fixed 16-entry array
        /// are skipped, and only the name property is set on each row.
        /// </summary>
        private void GetSSDList()
        {
            DiskListView.Items.Clear();

            foreach (string temp in global_var.TSSSDList)
            {
                if (temp != null)
                {
                    DiskListView.Items.Add(new DiskInfo
                    {
                        str_DiskName = temp,
                        str_Index = "",
                        str_Content = "",
                    });
                }
            }
        }
        #endregion

        #region --- Show Info Function ---

        //--- Disk Info ---
        private void show_disk_Info()
        {
            // Builds three fixed rows (model, firmware and serial) from the fields the worker last
            // filled. Assigning a new ItemsSource redraws the grid.
            List<DiskInfo> itemList = new List<DiskInfo>();

            itemList.Add(new DiskInfo
            {
                str_Index = "Model",
                str_Content = str_model,
            });

            itemList.Add(new DiskInfo
            {
                str_Index = "FW",
                str_Content = str_FW,
            });

            itemList.Add(new DiskInfo
            {
                str_Index = "SN",
                str_Content = str_SN,
            });

            DiskInfoGrid.ItemsSource = itemList;
        }

        //--- Smart Info ---
        private void show_smart_Info()
        {
            string smart_ID;

            // The first row carries the column titles as data, so the grid shows it as an ordinary
            // row above the SMART entries.
            var itemList = new List<Smart>();
            itemList.Add(new Smart()
            {
                ID = "ID",
                Feature = "Feature",
                Content = "Content"
            });

            // Loops by the length of smart_feature and reads smart_id and smart_content at the
            // same index, so all three arrays must be at least that long.
            for (int i = 0; i < smart_feature.Length; i++)
            {
                if (smart_id[i] == "")
                {
                    smart_ID = "";
                }
                else
                {
                    smart_ID = smart_id[i];
                }

                // Rows whose content is null or empty are left out, so unused slots of the
                // 16-entry arrays produce no row.
                if ((smart_content[i] != "") && (smart_content[i] != null))
                {
                    itemList.Add(new Smart()
                    {
                        ID = smart_ID,
                        Feature = smart_feature[i],
                        Content = smart_content[i]
                    });
                }
            }
            SmartGrid.ItemsSource = itemList;

        }
        #endregion

        #region --- File Info ListView Function (Common)---

        /// <summary>
        /// Row type shared by the drive list, which binds str_DiskName, and the disk-info grid,
        /// which binds str_Index and str_Content. Each use fills only the properties it binds.
        /// </summary>
        public class DiskInfo
        {
            public string str_DiskName { get; set; }
            public string str_Index { get; set; }
            public string str_Content { get; set; }
        }

        public class Smart
        {
            public string ID { get; set; }
            public string Feature { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// The row's DataContext must be a DiskInfo. Its name token becomes select_disk, and a
        /// click that arrives while the worker is busy is dropped.
        /// </summary>
        private void FileItemSelected(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            DiskInfo myDiskInfo = (DiskInfo)item.DataContext;

            string[] DiskName = myDiskInfo.str_DiskName.Split(' ');
            select_disk = DiskName[0];

            if (!GetDriveInfo.IsBusy)
            {
                GetDriveInfo.RunWorkerAsync();
            }
        }
        #endregion

        #region --- Get Drive Info Background Thread ---

        /// <summary>
        /// Turns select_disk into a full disk_list entry and its index i. The same i then selects
        /// the key in global_var.disk_key_list, so the two arrays must stay in the same order.
        /// </summary>
        private void GetDriveInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            string select_disk_temp = "";

            int i = 0;
            // This is a substring match, so the first entry containing select_disk wins. An empty
            // select_disk matches the first entry, because every string contains the empty string.
            foreach (string list_temp in global_var.disk_list)
            {
                if (list_temp.Contains(select_disk))
                {
                    select_disk_temp = list_temp;
                    break;
                }
                i++;
            }

            // When no entry matches, select_disk_temp stays empty and the worker reports false
            // without touching any field.
            if (select_disk_temp != null && select_disk_temp != "")
            {
                try
                {
                    bool isNVMeDrive;
                    CrystalDiskInfo crystalInfoTemp;

                    // The text before the first hyphen is the physical-drive name checked against
                    // CrystalInfo. If there is no hyphen, IndexOf gives -1, Substring throws, and
                    // the catch below reports false.
                    isNVMeDrive = checkDriveInterface(select_disk_temp.Substring(0, select_disk_temp.IndexOf("-")));
                    // Fills buf_id and buf_smart for the chosen drive. This must run before either
                    // parser, because both parsers read these buffers.
                    getDrvInfo.DiskData(ref buf_id, ref buf_smart, ref global_var.CrystalInfo, global_var.disk_key_list[i], select_disk_temp);
                    common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.DiskData() Done\n");
                    if (isNVMeDrive == false)
                    {
                        getDrvInfo.Parse_DiskData(select_disk_temp, buf_id, buf_smart, ref str_model, ref MaxLBA, ref str_FW, ref str_SN,
                            ref str_controller, ref str_SupportInterface, ref str_CurrentInterface, global_var.appPath);
                        common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.Parse_DiskData() Done\n");
                    }
                    else
                    {
                        //NVMe no need to get controller, SupportInterface and CurrentInterface
                        // They are cleared so the previous drive's values decide nothing here.
                        str_controller = str_SupportInterface = str_CurrentInterface = "";
                        getDrvInfo.Parse_NVMeDiskData(select_disk_temp, buf_id, buf_smart, ref str_model, ref MaxLBA, ref str_FW, ref str_SN, global_var.appPath);
                        common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.Parse_NVMeDiskData() Done\n");

                        //get controller SupportInterface and CurrentInterface for PCIE only
                        if (!str_SupportInterface.Contains("USB"))
                        {
                            getDrvInfo.Parse_PCIeDiskData(ref str_controller, ref str_SupportInterface, ref str_CurrentInterface);
                        }

                        // Falls back to a SCSI query when the PCIe parse left the controller name
                        // empty.
                        if(str_controller == "")
                        {
                            str_controller = getDrvInfo.GetNVMeCTL_SCSI(select_disk_temp);
                        }

                        if(str_SupportInterface=="")
                        {
                            crystalInfoTemp = new CrystalDiskInfo();
                            // Looks up by i from the loop above, the queried drive's position.
                            global_var.CrystalInfo.TryGetValue(global_var.disk_key_list[i], out crystalInfoTemp);
                            str_SupportInterface = crystalInfoTemp.Interface;
                        }

                        common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.Parse_PCIeDiskData() Done\n");
                    }

                    // Matches the parsed controller, firmware and model, plus the raw SMART
                    // buffer, against the shared XML data and product lists. This fills the SMART
                    // arrays and the Health, HealthType and EraseType fields.
                    getDrvInfo.DefinedSetting(
                        str_controller,
                        str_FW,
                        global_var.xmlData,
                        str_model,
                        buf_smart,
                        ref smart_list,
                        ref smart_id,
                        ref smart_feature,
                        ref smart_content,
                        global_var.SLCProductList,
                        global_var.TLCProductList,
                        global_var.FW_UID,
                        ref Health,
                        ref HealthType,
                        ref EraseType,
                        false
                        );

                    common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.DefinedSetting() Done\n");
                    // CheckArrayValue returns true only when each buffer holds at least one
                    // nonzero byte.
                    if(CheckArrayValue(buf_id, buf_smart))
                    {
                        common.writeProcessLog("GetDriveInfo_DoWork() - e.Result = true\n");
                        e.Result = true;
                    }
                    else
                    {
                        common.writeProcessLog("GetDriveInfo_DoWork() - e.Result = false\n");
                        e.Result = true;
                    }
                }
                catch
                {
                    // Any exception while reading or parsing ends here with a false result. Fields
                    // that were filled before the throw keep their new values.
                    e.Result = false;
                    common.writeProcessLog("GetDriveInfo_DoWork() - e.Result = false\n");
                }
            }
            else
            {
                e.Result = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork and rebuilds both grids from the instance fields
        /// without reading e.Result, so the grids show whatever those fields currently hold.
        /// </summary>
        private void GetDriveInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //--- Update UI ---
            show_disk_Info();
            show_smart_Info();
        }

        /// <summary>
        /// Uses the first CrystalInfo entry whose PhysicalDrive contains phy_disk. It returns true
        /// when that entry's Interface contains "NVME" (case-sensitive) and false otherwise. No
        /// matching entry also gives false, which sends the drive down the non-NVMe path.
        /// </summary>
        private bool checkDriveInterface(string phy_disk)
        {
            foreach (var target in global_var.CrystalInfo)
            {
                if (target.Value.PhysicalDrive.Contains(phy_disk))
                {
                    if (target.Value.Interface.Contains("NVME"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Loops over IDArray's length, so SMARTArray must be at least as long. For example, an ID
        /// buffer with one nonzero byte and an all-zero SMART buffer give true &amp; false, which
        /// is false.
        /// </summary>
        private bool CheckArrayValue(byte[] IDArray, byte[] SMARTArray)
        {
            bool IDCheck = false;
            bool smartCheck = false;

            for (int i = 0; i < IDArray.Length; i++)
            {
                if (IDArray[i] > 0)
                {
                    if (!IDCheck)
                    {
                        IDCheck = true;
                    }
                    
                }

                if (SMARTArray[i] > 0)
                {
                    if (!smartCheck)
                    {
                        smartCheck = true;
                    }
                }
                    
            }
            return ( IDCheck & smartCheck);
        }
        #endregion

    }
}
