/*
 * Finds the supported SSDs attached to the machine, lets the user step through them, and loads the
 * selected drive's identify and SMART data into global_var for the other pages to show. At
 * construction a background version check loads the model XML and may offer a tool update. Its
 * completion loads the product lists and starts the drive scan, whose completion selects the first
 * drive and starts the per-drive read. The scan, the per-drive read, the arrow buttons and WMI
 * disk events coordinate through global_var.lockMSG, which refuses user actions while set and
 * pauses the WMI watcher. The drive list lives in three parallel arrays, disk_list, disk_key_list
 * and TSSSDList, indexed by global_var.selectIndex, and for the SSD_Scope_Pro tool type the page
 * can also start a listening server and a periodic rescan timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using GetDriveInfo;
using Ini;
using SSDScopeApp;
using UpdateFWControl;

namespace SSDScopeApp.Pages
{
    /// <summary>
    /// Interaction logic for LayoutList.xaml
    /// </summary>
    public partial class LayoutList
    {
        /// <summary>
        /// Used for file downloads in the update paths; FWVersionCheck below is a separate instance
        /// used only for the firmware check.
        /// </summary>
        private UpdateFW update = new UpdateFW();
        private IniFile set = new IniFile();
        private DrvInfo getDrvInfo = new DrvInfo();
        private UpdateFWControl.UpdateFW FWVersionCheck = new UpdateFWControl.UpdateFW();
        private Common.Common_Function common = new Common.Common_Function();
        private ParseXml.ParseDefinedSetting getProduct = new ParseXml.ParseDefinedSetting();
        private MarketStatus getMarketInfo = new MarketStatus();
        /// <summary>
        /// Fires every 10 minutes once started from UserControl_LayoutUpdated_1, and triggers a
        /// full drive rescan.
        /// </summary>
        private DispatcherTimer ServerScanDeviceTimer = new DispatcherTimer();
        private DispatcherTimer ScopeScanDeviceTimer = new DispatcherTimer();
        /// <summary>
        /// WQL query polled every 5 seconds for creation, modification or deletion of any
        /// Win32_DiskDrive instance.
        /// </summary>
        private const string QUERY = "select * from __InstanceOperationEvent within 5 where TargetInstance isa 'Win32_DiskDrive'";
        /// <summary>
        /// Started in the constructor; UserControl_LayoutUpdated_1 stops it while lockMSG is set
        /// and starts it again when lockMSG clears.
        /// </summary>
        private ManagementEventWatcher wmiEventWatcher = new ManagementEventWatcher(new WqlEventQuery(QUERY));
        /// <summary>
        /// Reads the selected drive; started from DiskList_SelectionChanged and from
        /// UserControl_LayoutUpdated_1, guarded by IsBusy in both places.
        /// </summary>
        private BackgroundWorker GetDriveInfo = new BackgroundWorker();
        private BackgroundWorker UpdateToolVersionCheck = new BackgroundWorker();
        /// <summary>
        /// Runs the server listener loop for the SSD_Scope_Pro tool type.
        /// </summary>
        private BackgroundWorker ServerQueryDevice = new BackgroundWorker();
        /// <summary>
        /// Scans all disks; started after the version check, by a refresh and by the server timer.
        /// </summary>
        private BackgroundWorker GetSSDListWorker = new BackgroundWorker();
        /// <summary>
        /// Both flags are written by UpdateToolVersionCheck_DoWork on the worker thread and read in
        /// its completion handler on the UI thread.
        /// </summary>
        private bool toolHasNewVersion = false;
        private bool xmlHasNewVersion = false;
        /// <summary>
        /// Cleared when a refresh starts; while set, an arrow press during a lock queues a rescan
        /// instead of showing the lock message.
        /// </summary>
        private bool refreshDiskListFlag;
        /// <summary>
        /// True when a DevLock target was found among the listed drives; both arrow buttons then
        /// stay disabled.
        /// </summary>
        private bool isfindTargetDrive;
        /// <summary>
        /// The lockMSG seen on the previous layout pass, so UserControl_LayoutUpdated_1 can act
        /// only when the lock changes.
        /// </summary>
        private string prelockMSG = "";
        /// <summary>
        /// Wires the workers and timers, records OS details in global_var, starts the version check
        /// that leads to the first scan and starts watching for disk changes. The page stays hidden
        /// until a drive read succeeds or fails or a scan finds nothing.
        /// </summary>
        public LayoutList()
        {
            InitializeComponent();
            serverInitialFlag = true;
            // Kept hidden until a drive read or an empty scan decides what to show.
            this.Visibility = Visibility.Hidden;
            UpdateToolVersionCheck.DoWork += new DoWorkEventHandler(UpdateToolVersionCheck_DoWork);
            UpdateToolVersionCheck.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UpdateToolVersionCheck_RunWorkerCompleted);
            // The pages read these; the model XML is the SSD_Scope.txt beside the program.
            global_var.OS64Bit = getDrvInfo.OSBitsInfo(ref global_var.appPath);
            global_var.OSVer = getDrvInfo.OSVerInfo();
            global_var.xmlPath = global_var.appPath + "\\SSD_Scope.txt";
            // The completion handler is posted back to this UI thread, so it cannot run before the
            // constructor has finished wiring GetSSDListWorker, which that handler starts.
            UpdateToolVersionCheck.RunWorkerAsync();

            ServerQueryDevice.DoWork += new DoWorkEventHandler(ServerQueryDevice_DoWork);
            ServerQueryDevice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ServerQueryDevice_RunWorkerCompleted);
            // Lets UserControl_LayoutUpdated_1 call CancelAsync on this worker before restarting
            // the listener.
            ServerQueryDevice.WorkerSupportsCancellation = true;

            GetDriveInfo.DoWork += new DoWorkEventHandler(GetDriveInfo_DoWork);
            GetDriveInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetDriveInfo_RunWorkerCompleted);

            GetSSDListWorker.DoWork += new DoWorkEventHandler(GetSSDListWorker_Dowork);
            GetSSDListWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetSSDListWorker_RunWorkerCompleted);

            ServerScanDeviceTimer.Tick += new EventHandler(ServerScanDeviceTimer_Tick);
            // TimeSpan(0, 10, 0) is hours, minutes, seconds, so 10 minutes.
            ServerScanDeviceTimer.Interval = new System.TimeSpan(0, 10, 0);
            ScopeScanDeviceTimer.Tick += new EventHandler(ScopeScanDeviceTimer_Tick);
            // 15 minutes between ticks.
            ScopeScanDeviceTimer.Interval = new System.TimeSpan(0, 15, 0);

            wmiEventWatcher.EventArrived += new EventArrivedEventHandler(OnWMIEvent);
            // Disk events arrive on the watcher's own thread and are handled by OnWMIEvent.
            wmiEventWatcher.Start();
            global_var.layout = this;
        }

        /// <summary>
        /// Starts a fresh drive scan; also reached through ClickRefreshButton with null arguments,
        /// which this handler never reads.
        /// </summary>
        private void RefreshBtnClick(object sender, RoutedEventArgs e)
        {
            // No rescan while the Clone page is selected, whatever the lock state.
            if (global_var.selectedPage == PageType.Clone)
            {
                return ;
            }

            // lockMSG doubles as a busy lock: empty or null means free, and any other text is
            // shown to the user as the reason the action is refused.
            if ((global_var.lockMSG == "") || (global_var.lockMSG == null))
            {
                refreshDiskListFlag = false;
                // Taking the lock before the worker starts means a second click or an arrow press
                // during the scan shows this message instead of starting another scan.
                global_var.lockMSG = SSDScopeApp.Resources.Resources.refresh;
                // The scan's own completion clears the lock message.
                if (!global_var.isServerScanDisk && !GetSSDListWorker.IsBusy)
                {
                    GetSSDListWorker.RunWorkerAsync();
                }
                else
                {
                    // The scan was not started, so the lock is released at once; otherwise every
                    // later action would stay refused.
                    global_var.lockMSG = "";
                }
            }
            else
            {
                // A held lock only produces a warning dialog with its text; no scan is queued.
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Fills the five product lists in global_var from xmlData. xmlData must already be loaded,
        /// and the standard and customized lists must be filled before a scan, because the scan
        /// filter takes them.
        /// </summary>
        public void Get_ProductList()
        {
            getProduct.GetStdProductList(ref global_var.standard_product, global_var.xmlData);
            getProduct.GetCusProductList(ref global_var.customized_product, global_var.xmlData);
            getProduct.GetSLCProductList(ref global_var.SLCProductList, global_var.xmlData);
            getProduct.GetTLCProductList(ref global_var.TLCProductList, global_var.xmlData);
            getProduct.GetFWUIDList(ref global_var.FW_UID, global_var.xmlData);
        }

        /// <summary>
        /// Returns the WMI Model of the Win32_DiskDrive whose DeviceID equals phyDrive ignoring
        /// case, or an empty string when none matches. Each call runs a full WMI query, so a scan
        /// performs one query per drive.
        /// </summary>
        private string getDeviceBridgeName(string phyDrive)
        {
            ManagementObjectSearcher searcher =
                   new ManagementObjectSearcher("root\\CIMV2",
                   "SELECT * FROM Win32_DiskDrive");

            ManagementObjectCollection queryCollection = searcher.Get();
            string diskDevice;
            string diskName;

            foreach (ManagementObject mo in queryCollection)
            {
                if (mo["DeviceID"] != null)
                {
                    
                    diskDevice = mo["DeviceID"].ToString();
                    // Case is ignored on both sides, so differing letter case between
                    // CrystalDiskInfo and WMI still matches.
                    if (diskDevice.ToUpper() == phyDrive.ToUpper())
                    {
                        diskName = mo["Model"].ToString();

                        
                        return diskName;
                       }               
                    }
              }
            // No matching disk gives an empty name, which cannot contain STOREJET, so the scan
            // falls through to the command filters.
            return "";
        }

        /// <summary>
        /// Runs off the UI thread: reads every disk through CrystalInfoParser, keeps those the
        /// filters accept, and rebuilds disk_list and disk_key_list. CrystalInfo is replaced as a
        /// whole, so later lookups by key see only this scan.
        /// </summary>
        private void GetSSDListWorker_Dowork(object sender, DoWorkEventArgs e)
        {
            string buf;

            global_var.statusPageLoadingFlag = true;
            // Holds the lock for the whole scan; GetSSDListWorker_RunWorkerCompleted releases it.
            global_var.lockMSG = "Scanning Device";
            CrystalInfoParser crystalInfoParser = new CrystalInfoParser();

            int index = 0;

            // Room for up to 32 accepted drives; slots fill from index 0 and both arrays are cut
            // back to the real count after the loop.
            Array.Resize(ref global_var.disk_list, 32);
            Array.Resize(ref global_var.disk_key_list, 32);

            global_var.CrystalInfo.Clear();

            common.writeProcessLog("GetSSDList() - Get disk list start\n");

            global_var.CrystalInfo = crystalInfoParser.GetDiskInfos();

            foreach (KeyValuePair<string, CrystalDiskInfo> kvp in global_var.CrystalInfo)
            {
              
                buf = "";
                bool flag = false;
                // A drive whose WMI model contains STOREJET and whose reported model contains
                // PORTABLE is accepted without the command filter and listed under its own model
                // name.
                if (getDeviceBridgeName(kvp.Value.PhysicalDrive).ToUpper().Contains("STOREJET")
                    && kvp.Value.Model.ToUpper().Contains("PORTABLE"))
                { 
                    flag = true;
                    buf = kvp.Value.Model;
                }
                else if (kvp.Value.Interface.Contains("NVME"))
                {
                    // NVMe drives use the NVMe variant of the filter; both variants return
                    // acceptance and write the display name into buf.
                    flag = common.NVME_CheckCmdAndFilterProduct(kvp.Value.ID_Table, kvp.Value.SMART_Table, global_var.standard_product, global_var.customized_product, ref buf);
                }
                else
                {
                    flag = common.CheckCmdAndFilterProduct(kvp.Value.ID_Table, kvp.Value.SMART_Table, global_var.standard_product, global_var.customized_product, ref buf);

                }

                if (flag)
                {
                    global_var.disk_key_list[index] = kvp.Key;
                    // The entry is the PhysicalDrive text, a dash, then the display name, e.g.
                    // PhysicalDrive 'PD2' with buf 'ModelA' gives 'PD2-ModelA';
                    // GetDriveInfo_DoWork later cuts the text before the first dash back out.
                    global_var.disk_list[index] = kvp.Value.PhysicalDrive + "-" + buf;
                    index = index + 1;
                }

            }
            // Trims both arrays to the accepted count, e.g. 3 accepted drives leave both at length
            // 3, and none leaves both empty.
            Array.Resize(ref global_var.disk_list, index);
            Array.Resize(ref global_var.disk_key_list, index);

            common.writeProcessLog("GetSSDList() - Get disk list end\n");

           
        }

        /// <summary>
        /// Runs back on the UI thread: either puts every page into the no-drive state or builds the
        /// display list and starts reading the first drive.
        /// </summary>
        private void GetSSDListWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An empty list leads to the no-drive state: globals are reset, the name is blanked
            // and every page is told to update.
            if (global_var.disk_list.Length == 0)
            {
                common.writeProcessLog("GetSSDList() - global_var.disk_list.Length == 0\n");

                global_var.find_dev = false;
                global_var.lockMSG = "";
                InitializeGlobalVariable();
                TSDiskInfo.Text = "";



                //signal light
                global_var.statusPageUpdateFlag = true;
                global_var.PTPageUpdateFlag = true;
                global_var.erasePageUpdateFlag = true;
                global_var.scanPageUpdateFlag = true;
                global_var.fwPageUpdateFlag = true;
                global_var.marketPageUpdateFlag = true;
                global_var.hwpurgePageUpdateFlag = true;
                global_var.bIsNeedUpdateSignalLight = true;
                
                global_var.TotalBadBlock = "";
                // The no-drive state marks these counters with -2, while InitializeGlobalVariable
                // uses -1 when a drive is selected.
                global_var.AveEraseCounts = -2;
                global_var.BadSpareBlocks_End = -2;
                global_var.BadSpareBlocks_Start = -2;
                global_var.ValidSpareBlocks = -2;
                global_var.statusPageLoadingFlag = false;
                // Shown here because no drive read follows to show the page.
                this.Visibility = Visibility.Visible;
            }
            else
            {
                common.writeProcessLog("GetSSDList() - global_var.disk_list.Length != 0\n");
                global_var.find_dev = true;
                // TSSSDList is built from disk_list and indexed in step with it and disk_key_list.
                global_var.TSSSDList = getDrvInfo.Show_SSDList(ref global_var.disk_list);
                // Selection always starts at the first drive; DiskList_SelectionChanged may move
                // it to a locked target.
                global_var.selectIndex = 0;
                global_var.lockMSG = "";
                DiskList_SelectionChanged();
            }

            // Released on both paths; when a drive was found, the drive read keeps the arrow and
            // refresh buttons disabled instead.
            global_var.lockMSG = "";
        }

        private void GetSSDList()
        {
        }

        /// <summary>
        /// Steps to the previous drive when the lock is free. The index is not range-checked here
        /// because GetDriveInfo_RunWorkerCompleted disables the left button at index 0.
        /// </summary>
        private void leftBtnClick(object sender, RoutedEventArgs e)
        {
            if ((global_var.lockMSG == "") || (global_var.lockMSG == null))
            {
                global_var.selectIndex--;
                DiskList_SelectionChanged();
            }
            else
            {
                if (refreshDiskListFlag)
                {
                    // Queued on the dispatcher, so the rescan runs after this click handler
                    // returns rather than inside it.
                    this.Dispatcher.BeginInvoke(new ButtonDelegate(ClickRefreshButton));
                }
                else 
                {
                    FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Mirror of leftBtnClick for the next drive; GetDriveInfo_RunWorkerCompleted disables the
        /// right button on the last index.
        /// </summary>
        private void rightBtnClick(object sender, RoutedEventArgs e)
        {
            if ((global_var.lockMSG == "") || (global_var.lockMSG == null))
            {
                global_var.selectIndex++;
                DiskList_SelectionChanged();
            }
            else
            {
                if (refreshDiskListFlag)
                {
                    this.Dispatcher.BeginInvoke(new ButtonDelegate(ClickRefreshButton));
                }
                else
                {
                    FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(global_var.lockMSG, SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Clears the previous drive's data, applies a device lock, shows the selected name and
        /// starts GetDriveInfo. The arrow and refresh buttons stay disabled until
        /// GetDriveInfo_RunWorkerCompleted sets them again.
        /// </summary>
        private void DiskList_SelectionChanged()
        {
            // A negative index means no selection; only a log line is written and nothing is read.
            if (global_var.selectIndex > -1)
            {
                common.writeProcessLog("DiskList_SelectionChanged() - global_var.selectIndex > -1 \n");

                InitializeGlobalVariable();

                // With DevLock set, Search_target_drive moves selectIndex to the first listed
                // drive containing that text, which overrides the arrow choice. With DevLock
                // empty, isfindTargetDrive keeps whatever value it had before.
                if (global_var.DevLock != "")
                {
                    isfindTargetDrive = Search_target_drive();
                }

                TSDiskInfo.Text = global_var.TSSSDList[global_var.selectIndex];

                // Disabled for the length of the read so the selection cannot change under the
                // worker.
                leftBtn.IsEnabled = false;
                rightBtn.IsEnabled = false;
                refreshBtn.IsEnabled = false;

                global_var.selectItem = global_var.TSSSDList[global_var.selectIndex];
                common.writeProcessLog("DiskList_SelectionChanged() - selectItem : " + global_var.selectItem + "\n");
                // RunWorkerAsync throws while the worker is busy, so a selection made during a
                // read does not start a second one.
                if (!GetDriveInfo.IsBusy)
                {
                    GetDriveInfo.RunWorkerAsync();
                }
            }
            else
            {
                common.writeProcessLog("DiskList_SelectionChanged() - global_var.selectIndex <= -1 \n");
            }
        }

        /// <summary>
        /// Reads the selected drive on the worker thread: fetches the identify and SMART buffers,
        /// parses them on the SATA or NVMe path, applies XML-defined settings, product type and
        /// market data, and checks firmware on the Update page. The result is true only when both
        /// buffers hold data.
        /// </summary>
        private void GetDriveInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set here and cleared by the success path of GetDriveInfo_RunWorkerCompleted or by
            // the empty-scan path.
            global_var.statusPageLoadingFlag = true;
            String value = global_var.disk_list[global_var.selectIndex];
            if (value != "" && value != null)
            {
                try
                {
                    // The text before the first dash is the physical drive, so 'PD2-ModelA' gives
                    // 'PD2'. An entry with no dash makes IndexOf return -1 and Substring throw,
                    // which the catch turns into a false result.
                    global_var.phy_disk = value.Substring(0, value.IndexOf("-"));

                    common.writeProcessLog("GetDriveInfo_DoWork() - " + global_var.phy_disk + "\n");

                    // Fills buf_id and buf_smart for the drive, looked up by the disk_key_list
                    // entry that the scan stored at the same index.
                    getDrvInfo.DiskData(ref global_var.buf_id, ref global_var.buf_smart, 
                        ref global_var.CrystalInfo, global_var.disk_key_list[global_var.selectIndex], global_var.phy_disk);
                    common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.DiskData() Done\n");

                    // The interface recorded by the scan decides which parser reads the buffers.
                    global_var.isNVMeDrive = checkDriveInterface(global_var.phy_disk);
                    if (!global_var.isNVMeDrive)
                    {
                        getDrvInfo.Parse_DiskData(global_var.phy_disk, global_var.buf_id, global_var.buf_smart,
                            ref global_var.str_model, ref global_var.MaxLBA, ref global_var.str_FW, ref global_var.str_SN,
                            ref global_var.str_controller, ref global_var.str_SupportInterface, ref global_var.str_CurrentInterface, global_var.appPath);

                        // For an SMI2258XT controller on an MTS810 model, the controller text is
                        // replaced by exactly 'SMI2258XT', dropping anything else the parser put
                        // around it.
                        if (global_var.str_controller.Contains("SMI2258XT") && global_var.str_model.Contains("MTS810"))
                        {
                            global_var.str_controller = "SMI2258XT";
                        }
                        common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.Parse_DiskData() Done\n");
                    }
                    else
                    {
                        
                        getDrvInfo.Parse_NVMeDiskData(global_var.phy_disk, global_var.buf_id, global_var.buf_smart,
                            ref global_var.str_model, ref global_var.MaxLBA, ref global_var.str_FW, ref global_var.str_SN, global_var.appPath);
                        common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.Parse_NVMeDiskData() Done\n");
                        CrystalDiskInfo dev_info = new CrystalDiskInfo();
                        global_var.CrystalInfo.TryGetValue(global_var.disk_key_list[global_var.selectIndex], out dev_info);
                        // USB-attached NVMe drives skip the PCIe parse, so controller and
                        // interfaces stay empty from InitializeGlobalVariable and fall to the
                        // fallbacks below.
                        if (!dev_info.Interface.Contains("USB"))
                        {
                            getDrvInfo.Parse_PCIeDiskData(ref global_var.str_controller, ref global_var.str_SupportInterface, ref global_var.str_CurrentInterface);
                        }
                        // An empty controller, from the USB case or a PCIe parse that found none,
                        // is taken from a SCSI query instead.
                        if (global_var.str_controller == "")
                        {
                            global_var.str_controller = getDrvInfo.GetNVMeCTL_SCSI(global_var.phy_disk);
                        }
                        // Without a parsed interface, CrystalDiskInfo's Interface text is shown
                        // instead.
                        if (global_var.str_SupportInterface == "")
                        {
                            CrystalDiskInfo devInfo = new CrystalDiskInfo();
                            global_var.CrystalInfo.TryGetValue(global_var.disk_key_list[global_var.selectIndex], out devInfo);
                            global_var.str_SupportInterface = devInfo.Interface;
                        }
                        common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.Parse_PCIeDiskData() Done\n");
                    }
                    global_var.gPN = global_var.str_model;

                    // Fills the parallel smart_list, smart_id, smart_feature and smart_content
                    // arrays and the health and erase fields from the XML definitions matching
                    // this controller, firmware and model.
                    global_var.GetSettingFlag = getDrvInfo.DefinedSetting(global_var.str_controller, global_var.str_FW, global_var.xmlData,
                        global_var.str_model, global_var.buf_smart,
                        ref global_var.smart_list, ref global_var.smart_id, ref global_var.smart_feature, ref global_var.smart_content,
                        global_var.SLCProductList, global_var.TLCProductList,global_var.FW_UID,
                        ref global_var.Health, ref global_var.HealthType, ref global_var.EraseType, false);   //bIsCheckBadBlock is false

                    common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.DefinedSetting() Done\n");

                    getDrvInfo.GetProductType(global_var.standard_product, global_var.customized_product,
                        global_var.str_model, ref global_var.deviceType);

                    common.writeProcessLog("GetDriveInfo_DoWork() - getDrvInfo.GetProductType() Done\n");

                    // Reads the feature and content arrays filled just above, so it must follow
                    // DefinedSetting.
                    getMarketInfo.DefinedSetting(global_var.str_controller, global_var.smart_feature,
                        global_var.smart_content, ref global_var.TotalBadBlock);

                    common.writeProcessLog("GetDriveInfo_DoWork() - getMarketInfo.DefinedSetting() Done\n");

                    // The firmware server is asked only on the Update page and with network; every
                    // other case leaves isNewFWavailable false. The Update page gets its answer
                    // through the read that UserControl_LayoutUpdated_1 starts when
                    // switchToUpdatePageFlag is set.
                    if (global_var.selectedPage == PageType.Update)
                    {
                        if (global_var.NetWorkStatus)
                        {
                            global_var.isNewFWavailable = FWVersionCheck.update_FW(global_var.str_SN, global_var.str_FW, global_var.str_model,global_var.isNVMeDrive, ref global_var.FWDownloadURL);
                        }
                        else
                        {
                            global_var.isNewFWavailable = false;
                        }
                    }
                    else
                    {
                        global_var.isNewFWavailable = false;
                    }

                    // A read that returned all-zero identify or all-zero SMART data counts as
                    // failed, and the completion handler then drops the drive from the list.
                    if (CheckArrayValue(global_var.buf_id, global_var.buf_smart))
                    {
                        common.writeProcessLog("GetDriveInfo_DoWork() - e.Result = true\n");
                        e.Result = true;
                    }
                    else
                    {
                        common.writeProcessLog("GetDriveInfo_DoWork() - e.Result = false\n");
                        e.Result = false;
                    }
                }
                catch
                {
                    // Any exception counts as a failed read and takes the same removal path.
                    e.Result = false;
                    common.writeProcessLog("GetDriveInfo_DoWork() - e.Result = false\n");
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Decides by the first CrystalInfo entry, in enumeration order, whose PhysicalDrive
        /// contains phy_disk: true if its Interface contains NVME, false if it does not or if no
        /// entry matches.
        /// </summary>
        private bool checkDriveInterface(string phy_disk)
        {
            foreach (KeyValuePair<string, CrystalDiskInfo> kvp in global_var.CrystalInfo)
            {
                if (kvp.Value.PhysicalDrive.Contains(phy_disk))
                {
                    if (kvp.Value.Interface.Contains("NVME"))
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
        /// On success, sets the arrows for the current position and flags every page to update. On
        /// failure, removes the drive from the list and reads the one now at the selection, or
        /// falls to the no-drive state. Either outcome may start the server once and then refresh
        /// the tabs.
        /// </summary>
        private void GetDriveInfo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // GetDriveInfo_DoWork assigns a bool on every path that returns normally, including
            // its catch.
            bool result = (bool)e.Result;
            if (result)
            {
                common.writeProcessLog("GetDriveInfo_RunWorkerCompleted() - result = true\n");

                //Set enable and disable flags for Right and Left button
                if (isfindTargetDrive) //If exe have lock model, no support wrong drive selecting
                {
                    // A locked target pins the selection, so both arrows stay disabled.
                    rightBtn.IsEnabled = false;
                    leftBtn.IsEnabled = false;
                }
                else
                {
                    // With 1 drive both arrows stay disabled; with 3 drives, index 0 enables only
                    // right, index 2 only left, and index 1 both.
                    if (global_var.selectIndex == 0)
                    {
                        leftBtn.IsEnabled = false;

                        if (global_var.disk_list.Length > 1)
                            rightBtn.IsEnabled = true;
                        else
                            rightBtn.IsEnabled = false;
                    }
                    else if (global_var.selectIndex == (global_var.disk_list.Length - 1))
                    {
                        rightBtn.IsEnabled = false;

                        if (global_var.disk_list.Length > 1)
                            leftBtn.IsEnabled = true;
                        else
                            leftBtn.IsEnabled = false;
                    }
                    else
                    {
                        leftBtn.IsEnabled = true;
                        rightBtn.IsEnabled = true;
                    }
                }
                
                this.Visibility = Visibility.Visible;

                common.writeProcessLog("GetDriveInfo_RunWorkerCompleted() - Update All Pages items\n");

                // Raised only after every global is filled, so a page reacting to its flag sees
                // the complete drive data.
                global_var.statusPageUpdateFlag = true;
                global_var.PTPageUpdateFlag = true;
                global_var.erasePageUpdateFlag = true;
                global_var.scanPageUpdateFlag = true;
                global_var.fwPageUpdateFlag = true;
                global_var.marketPageUpdateFlag = true;
                global_var.hwpurgePageUpdateFlag = true;
                // The null-conditional call skips the balloon when no handler is registered.
                global_var.updateBalloonNotify?.Invoke(true);

                refreshBtn.IsEnabled = true;

                global_var.statusPageLoadingFlag = false;

            }
            else
            {
                common.writeProcessLog("GetDriveInfo_RunWorkerCompleted() - result = false : start\n");

                // With at most one drive there is nothing left to move to, so the page enters the
                // same no-drive state as an empty scan.
                if (global_var.disk_list.Length <= 1)
                {
                    global_var.find_dev = false;
                    global_var.lockMSG = "";
                    InitializeGlobalVariable();
                    TSDiskInfo.Text = "";

                    //signal light

                    global_var.statusPageUpdateFlag = true;
                    global_var.PTPageUpdateFlag = true;
                    global_var.erasePageUpdateFlag = true;
                    global_var.scanPageUpdateFlag = true;
                    global_var.fwPageUpdateFlag = true;
                    global_var.marketPageUpdateFlag = true;
                    global_var.hwpurgePageUpdateFlag = true;

                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    // With 3 entries and the last one, index 2, failing, all three arrays shrink
                    // to 2 and selectIndex steps back to 1.
                    if (global_var.selectIndex == (global_var.disk_list.Length - 1))
                    {
                        Array.Resize(ref global_var.disk_list, global_var.disk_list.Length - 1);
                        Array.Resize(ref global_var.disk_key_list, global_var.disk_key_list.Length - 1);
                        Array.Resize(ref global_var.TSSSDList, global_var.TSSSDList.Length - 1);
                        global_var.selectIndex--;
                    }
                    else
                    {
                        // With 4 entries and index 1 failing, entries 2 and 3 move down to 1 and
                        // 2, the arrays shrink to 3, and selectIndex stays 1, now naming the
                        // former entry 2.
                        for (int i = global_var.selectIndex; i < (global_var.disk_list.Length - 1); i++)
                        {
                            global_var.disk_list[i] = global_var.disk_list[i + 1];
                            global_var.disk_key_list[i] = global_var.disk_key_list[i + 1];
                            global_var.TSSSDList[i] = global_var.TSSSDList[i + 1];
                        }

                        Array.Resize(ref global_var.disk_list, global_var.disk_list.Length - 1);
                        Array.Resize(ref global_var.disk_key_list, global_var.disk_key_list.Length - 1);
                        Array.Resize(ref global_var.TSSSDList, global_var.TSSSDList.Length - 1);
                    }
                    // The drive now at the selection is read, which enables the buttons again.
                    DiskList_SelectionChanged();
                }

                common.writeProcessLog("GetDriveInfo_RunWorkerCompleted() - result = false : end\n");
            }

            // Runs once per page instance, after the first drive read of either outcome, and only
            // for the SSD_Scope_Pro tool type.
            if (serverInitialFlag && global_var.toolType == "SSD_Scope_Pro")
            {
                serverInitialFlag = false;
                // These are the registry values that UpdateRemoteSetting clears.
                Object autoStart = common.getRegistryValue("ServerOnStartup");
                Object serverIP = common.getRegistryValue("ServerIP");
                Object serverPort = common.getRegistryValue("ServerPort");
                if (autoStart != null && autoStart.ToString().Equals("1"))
                {
                    // The stored ServerIP takes effect only if it equals, as text, one of this
                    // host's own addresses; otherwise serverIsOn stays unchanged.
                    IPHostEntry ipe = Dns.Resolve(Dns.GetHostName());
                    for (int i = 0; i < ipe.AddressList.Length; i++)
                    {
                        if (ipe.AddressList[i].ToString().Equals(serverIP.ToString()))
                        {
                            global_var.ServerIP = ipe.AddressList[i];   
                            global_var.ServerPort = Convert.ToInt32(serverPort.ToString());
                            // Setting serverIsOn asks UserControl_LayoutUpdated_1 to start the
                            // listener on its next layout pass; that handler clears it again.
                            global_var.serverIsOn = true;
                        }
                    }
                }
            }

            // The tab refresh is skipped for a read started for the Update page; the flag is
            // cleared either way, so the next read refreshes the tabs.
            if (!global_var.switchToUpdatePageFlag)
                SplitItems.TabClick_LayoutUpdated();

            global_var.switchToUpdatePageFlag = false;
        }

        /// <summary>
        /// Resets every per-drive global before a new read or for the no-drive state. The buffer
        /// and smart arrays are overwritten in place, not replaced, so their lengths are kept.
        /// </summary>
        private void InitializeGlobalVariable()
        {
            global_var.selectItem = "";
            global_var.phy_disk = "";

            global_var.diskFreeSpace = "";
            global_var.diskTotalSpace = string.Empty;
            global_var.diskUsedSpace = string.Empty;
            
            // Page update flags go down first; only a completed read raises them again.
            global_var.statusPageUpdateFlag = false;
            global_var.PTPageUpdateFlag = false;
            global_var.erasePageUpdateFlag = false;
            global_var.scanPageUpdateFlag = false;
            global_var.fwPageUpdateFlag = false;
            global_var.marketPageUpdateFlag = false;
            global_var.hwpurgePageUpdateFlag = false;

            // Zeroed so that a read which fills nothing is caught by CheckArrayValue as all-zero.
            for (int i = 0; i < global_var.buf_id.Length; i++)
            {
                global_var.buf_id[i] = 0;
            }

            for (int i = 0; i < global_var.buf_smart.Length; i++)
            {
                global_var.buf_smart[i] = 0;
            }

            global_var.str_model = "";
            global_var.str_controller = "";
            global_var.str_FW = "";
            global_var.str_SN = "";
            global_var.str_SupportInterface = "";
            global_var.str_CurrentInterface = "";

            global_var.MaxLBA = 0;

            global_var.isNewFWavailable = false;

            global_var.Health = "";
            global_var.HealthType = "";
            global_var.GetSettingFlag = false;
            // toolVer and xmlVer are blanked here as well, though they come from the XML rather
            // than the drive.
            global_var.toolVer = "";
            global_var.xmlVer = "";

            for (int i = 0; i < global_var.smart_list.Length; i++)
            {
                global_var.smart_list[i] = "";
            }
            for (int i = 0; i < global_var.smart_id.Length; i++)
            {
                global_var.smart_id[i] = "";
            }
            for (int i = 0; i < global_var.smart_feature.Length; i++)
            {
                global_var.smart_feature[i] = "";
            }
            for (int i = 0; i < global_var.smart_content.Length; i++)
            {
                global_var.smart_content[i] = "";
            }

            global_var.EraseType = "";

            global_var.scanType = "";
            global_var.scanError = "";
            global_var.scanStopFlag = false;
            global_var.scanComplete = false;

            global_var.SPseqRead = 0;
            global_var.SPseqWrite = 0;
            global_var.SPrandRead = 0;
            global_var.SPrandWrite = 0;
            global_var.SPisCancel = 0;
            global_var.SPComplete = false;

            global_var.TRIMEnable = false;

            global_var.FWDownloadURL = "";
            global_var.FWDownloadPath = "";
            global_var.FWDownloadFlag = false;
            // A selected drive starts these counters at -1, against -2 in the no-drive state.
            global_var.AveEraseCounts = -1;
            global_var.BadSpareBlocks_End = -1;
            global_var.BadSpareBlocks_Start = -1;
            global_var.ValidSpareBlocks = -1;

            // Assigned after the -1 above, so ValidSpareBlocks ends at 3000.
            global_var.ValidSpareBlocks = 3000;
        }

        /// <summary>
        /// True only when each buffer has at least one non-zero byte. The loop runs over IDArray's
        /// length and reads SMARTArray at the same indices.
        /// </summary>
        private bool CheckArrayValue(byte[] IDArray, byte[] SMARTArray)
        {
            bool IDBool = false;
            bool SMARTBool = false;

            for (int i = 0; i < IDArray.Length; i++)
            {
                if ((IDArray[i] > 0) && (!IDBool))
                {
                    IDBool = true;
                }

                if ((SMARTArray[i] > 0) && (!SMARTBool))
                {
                    SMARTBool = true;
                }
            }

            return (IDBool && SMARTBool);
        }



        
        #region Update 

       

        /// <summary>
        /// Start-up step on the worker thread: loads the model XML and its versions and, with
        /// network, asks whether the tool or the XML is newer. The answers stay in
        /// toolHasNewVersion and xmlHasNewVersion for the completion handler.
        /// </summary>
        private void UpdateToolVersionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            global_var.NetWorkStatus = getDrvInfo.ConnectionExists();
            // Runs even without network, because the product lists and the scan need xmlData.
            getProduct.ReadXmlData(ref global_var.xmlData, global_var.xmlPath, global_var.sSecretKey);
            getProduct.GetToolXmlVer(ref global_var.toolVer, ref global_var.xmlVer, ref global_var.cloneVer, global_var.xmlData);

            if (global_var.NetWorkStatus)
            {
                ParseXml.VersionCheck vCheck = new ParseXml.VersionCheck();
                // A failed check counts as no newer tool and no newer XML.
                if (!vCheck.hasNewVersion("SSDScope", global_var.xmlVer, ref toolHasNewVersion, ref xmlHasNewVersion))
                {
                    toolHasNewVersion = false;
                    xmlHasNewVersion = false;
                }

                if (toolHasNewVersion)
                {
                    common.writeProcessLog("UpdateToolVersionCheck_DoWork() - toolHasNewVersion : True\n");
                }
                else
                {
                    common.writeProcessLog("UpdateToolVersionCheck_DoWork() - toolHasNewVersion : False\n");
                }

                if (xmlHasNewVersion)
                {
                    common.writeProcessLog("UpdateToolVersionCheck_DoWork() - xmlHasNewVersion : True\n");
                }
                else
                {
                    common.writeProcessLog("UpdateToolVersionCheck_DoWork() - xmlHasNewVersion : False\n");
                }

                global_var.toolUpdate = toolHasNewVersion;
                // Leftover files from an earlier update are removed only when online.
                DeleteOldUpdateData(global_var.appPath);
            }
        }

        /// <summary>
        /// On the UI thread: offers a tool update, refreshes the XML and the clone executables when
        /// the XML is newer, then loads the product lists and starts the first scan.
        /// </summary>
        private void UpdateToolVersionCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This local appPath is the executing assembly's folder, used for market_services.ini
            // and the clone executables, while the downloads are written under global_var.appPath.
            string appPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // An existing market_services.ini beside the program suppresses all update work; the
            // scan below still runs.
            if (global_var.NetWorkStatus && !File.Exists(appPath + "\\market_services.ini"))
            {
                if (toolHasNewVersion)
                {
                    MessageBoxResult result = FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(
                        global_var.toolType +"\n"+ SSDScopeApp.Resources.Resources.msg_new_version_available,
                        SSDScopeApp.Resources.Resources.information,
                        MessageBoxButton.YesNo);

                    // The dialog result is compared by its enum name, so only Yes starts the
                    // update.
                    if (result.ToString() == "Yes")
                    {
                        common.writeProcessLog("UpdateToolVersionCheck_RunWorkerCompleted() - Start to update tool\n");

                        global_var.toolUpdate = false;
                        // Accepting starts the external updater and ends the process at once, so
                        // no scan runs in that case.
                        UpdateTool(global_var.appPath);


                        System.Environment.Exit(System.Environment.ExitCode);
                    }
                    else
                    {
                        common.writeProcessLog("UpdateToolVersionCheck_RunWorkerCompleted() - Ignore to update tool\n");
                    }
                }

                if (xmlHasNewVersion)
                {
                    // The XML is replaced and reread before the product lists load below, so the
                    // scan filters with the new data.
                    DownloadNewXML();
                    ReloadXmlData();
                    String appPath_32 = appPath + "\\TSClone\\TSClone32.exe";
                    // The check compares against cloneVer from the reloaded XML, and both the
                    // 32-bit and the 64-bit executables follow the 32-bit file's version.
                    if (CloneHasNewVersion(appPath_32))
                    {
                        common.writeProcessLog("UpdateToolVersionCheck_RunWorkerCompleted() - Start to update Clone");
                        DownloadNewClone(appPath_32, @"https://download.vendor.example/Firmware/SSDScopeApp/TSClone32.exe");

                        String appPath_64 = appPath + "\\TSClone\\TSClone64.exe";
                        DownloadNewClone(appPath_64, @"https://download.vendor.example/Firmware/SSDScopeApp/TSClone64.exe");
                    }
                }
            }
            
            // Must come before the scan, whose filter reads the standard and customized product
            // lists.
            Get_ProductList();
            GetSSDListWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Clears old update files, downloads the updater and its libraries into the parent folder
        /// of Path, and launches the updater with its package arguments; the caller exits the
        /// process right after.
        /// </summary>
        private void UpdateTool(string Path)
        {
            DeleteOldUpdateData(global_var.appPath);
            // Drops the last path segment, so X\Y\Z becomes X\Y; a path with no backslash makes
            // Substring throw.
            int ipos = Path.LastIndexOf("\\");
            Path = Path.Substring(0, ipos);
            update.Download("https://download.vendor.example/Firmware/SSDScopeApp/Update/ICSharpCode.SharpZipLib.dll", Path + "\\");
            update.Download("https://download.vendor.example/Firmware/SSDScopeApp/Update/MahApps.Metro.dll", Path + "\\");
            update.Download("https://download.vendor.example/Firmware/SSDScopeApp/Update/System.Windows.Interactivity.dll", Path + "\\");
            update.Download("https://download.vendor.example/Firmware/SSDScopeApp/Update/Update.exe", Path + "\\");
            // Starts the updater as a separate process, so it keeps running after this program
            // exits.
            System.Diagnostics.Process.Start(Path + "\\Update.exe", @" SSDScopeApp.zip SSDScopeApp SSDScopeApp.exe https://download.vendor.example/Firmware/SSDScopeApp/SSDScopeAppSetup.zip SSDScopeApp");
        }

        /// <summary>
        /// Deletes each updater file and the extracted setup folder from the parent folder of Path
        /// when present; absent items are skipped.
        /// </summary>
        private void DeleteOldUpdateData(string Path)
        {
            int ipos = Path.LastIndexOf("\\");
            Path = Path.Substring(0, ipos);

            if (File.Exists(Path + "\\ICSharpCode.SharpZipLib.dll"))
            {
                File.Delete(Path + "\\ICSharpCode.SharpZipLib.dll");
            }

            if (File.Exists(Path + "\\MahApps.Metro.dll"))
            {
                File.Delete(Path + "\\MahApps.Metro.dll");
            }

            if (File.Exists(Path + "\\System.Windows.Interactivity.dll"))
            {
                File.Delete(Path + "\\System.Windows.Interactivity.dll");
            }

            if (File.Exists(Path + "\\Update.exe"))
            {
                File.Delete(Path + "\\Update.exe");
            }

            if (File.Exists(Path + "\\SSDScopeAppSetup.zip"))
            {
                File.Delete(Path + "\\SSDScopeAppSetup.zip");
            }

            if (Directory.Exists(Path + "\\SSDScopeAppSetup"))
            {
                // Attributes are reset first because Directory.Delete fails on read-only entries.
                ChangeAuthorities(Path + "\\SSDScopeAppSetup", FileAttributes.Normal);
                Directory.Delete(Path + "\\SSDScopeAppSetup", true);
            }
        }

        /// <summary>
        /// Sets fileAttributes on every file and subfolder under destinationPath, depth first; a
        /// folder that does not exist leaves everything unchanged.
        /// </summary>
        public void ChangeAuthorities(string destinationPath,
        FileAttributes fileAttributes)
        {
            if (Directory.Exists(destinationPath))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(destinationPath);
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    file.Attributes = fileAttributes;
                }
                foreach (DirectoryInfo dirChild in directoryInfo.GetDirectories())
                {
                    dirChild.Attributes = fileAttributes;
                    // The subfolder's own attributes are set before recursing into its contents.
                    ChangeAuthorities(dirChild.FullName, fileAttributes);
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes the first TSSSDList entry that contains DevLock the selection and reports whether
        /// one was found; selectIndex is left unchanged when none matches.
        /// </summary>
        private bool Search_target_drive()
        {
            bool found = false;

            for (int i = 0; i < global_var.TSSSDList.Length; i++)
            {
                if (global_var.TSSSDList[i].Contains(global_var.DevLock))
                {
                    global_var.selectIndex = i;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns description_disk; the incoming log value is discarded.
        /// </summary>
        private string DescriptionDiskLog(string log, string description_disk)
        {
            log = description_disk;
            return log;
        }

        /// <summary>
        /// Returns what is left of the last TSSSDList entry containing model_name after every
        /// occurrence of model_name is removed and the ends are trimmed, e.g. 'E: ModelA' with
        /// 'ModelA' gives 'E:'. Empty when no entry matches.
        /// </summary>
        private string GetDiskLetter(string model_name)
        {
            string driveLetter = "";

            foreach (string name in global_var.TSSSDList)
            {
                if (name.Contains(model_name))
                {
                    driveLetter = name.Replace(model_name, "");
                    driveLetter = driveLetter.Trim();
                }
            }

            return driveLetter;
        }

        /// <summary>
        /// Returns the content paired with the first feature whose name contains TEMPERATURE in any
        /// letter case, or an empty string when none does; content must be at least as long as
        /// feature at that index.
        /// </summary>
        private string GetDriveTemperature(string[] feature, string[] content)
        {
            String Temperature = "";

            for (int i = 0; i < feature.Length; i++)
            {
                if (feature[i].ToUpper().Contains(@"TEMPERATURE"))
                {
                    Temperature = content[i];
                    break;
                }
            }

            return Temperature;
        }

        /// <summary>
        /// Copies selected SMART values into the ref strings; any output that no row matches keeps
        /// its incoming value.
        /// </summary>
        private void MergeSMARTInfo(string controller, string[] smart_list, string[] content,
            ref string bad_block, ref string spare_block, ref string total_erase, ref string avg_erase, ref string max_erase)
        {
            // Controllers whose name contains JM are matched by attribute name and fill only
            // bad_block and avg_erase.
            if (controller.Contains("JM") == true)
            {
                for (int i = 0; i < smart_list.Length; i++)
                {
                    if (smart_list[i].Contains("Later Bad Block") == true)
                        bad_block = content[i];
                    else if (smart_list[i].Contains("Average Erase Count") == true)
                        avg_erase = content[i];
                }
            }
            else
            {
                // Other controllers are matched by code substrings tested in the listed order, so
                // each row fills at most one output, and a later row carrying the same code
                // overwrites an earlier one.
                for (int i = 0; i < smart_list.Length; i++)
                {
                    if (smart_list[i].Contains("05") == true)
                        bad_block = content[i];
                    else if (smart_list[i].Contains("A1") == true)
                        spare_block = content[i];
                    else if (smart_list[i].Contains("A4") == true)
                        total_erase = content[i];
                    else if (smart_list[i].Contains("A7") == true)
                        avg_erase = content[i];
                    else if (smart_list[i].Contains("A8") == true)
                        max_erase = content[i];
                }
            }
        }

        /// <summary>
        /// Runs on the watcher's thread, not the UI thread, so the refresh is queued through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        public void OnWMIEvent(object sender, EventArrivedEventArgs e)
        {
            PropertyData property = e.NewEvent.Properties["TargetInstance"];
            // ClassPath names the concrete event class derived from __InstanceOperationEvent, so
            // Creation and Modification mark added or changed drives and anything else is treated
            // as a removal.
            string path = e.NewEvent.ClassPath.ToString();

            ManagementBaseObject value = property.Value as ManagementBaseObject;
            PropertyData subProperty = value.Properties["DeviceID"];
            string diskID = subProperty.Value.ToString();

            if (path.Contains("Creation") ||path.Contains("Modification"))
            {
                global_var.lockMSG = "";
                // GetDriveInfo may be reading these globals on its worker thread, so they are
                // reset only while it is idle.
                if (!GetDriveInfo.IsBusy) InitializeGlobalVariable();
                // Clearing lockMSG first lets the queued RefreshBtnClick pass its lock check.
                this.Dispatcher.BeginInvoke(new ButtonDelegate(ClickRefreshButton));
            }
            else
            {
                // A removal refreshes only when the removed DeviceID belongs to a drive from the
                // last scan; removals of other disks are ignored.
                foreach (KeyValuePair<string, CrystalDiskInfo> kv in global_var.CrystalInfo)
                {
                    if (kv.Value.PhysicalDrive == diskID)
                    {
                        global_var.lockMSG = "";
                        if (!GetDriveInfo.IsBusy) InitializeGlobalVariable();
                        this.Dispatcher.BeginInvoke(new ButtonDelegate(ClickRefreshButton));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parameterless wrapper so RefreshBtnClick can be queued through a ButtonDelegate.
        /// </summary>
        private void ClickRefreshButton()
        {
            RefreshBtnClick(null, null);
        }

        /// <summary>
        /// Reports whether cloneVer from the XML is newer than the installed clone at path; false
        /// when the file is missing or cloneVer has 4 characters or fewer.
        /// </summary>
        private bool CloneHasNewVersion(string path)
        {
            if (File.Exists(path) && global_var.cloneVer.Length > 4)
            {
                string fileVersion = FileVersionInfo.GetVersionInfo(path).FileVersion.ToString();
                String[] curVersion = fileVersion.Split(',','.');
                String[] nowVersion = global_var.cloneVer.Split(',','.');
                for (int i = 0; i < curVersion.Count(); i++)
                {
                    var curVer_int = Convert.ToInt32(curVersion[i]);
                    var nowVer_int = Convert.ToInt32(nowVersion[i]);
                    // The first differing part decides, most significant first; the loop runs over
                    // the installed version's parts.
                    if (nowVer_int > curVer_int)
                    {
                        return true;
                    }
                    else if (nowVer_int < curVer_int)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the existing executable aside under a temp name, downloads the new one into the
        /// TSClone folder under global_var.appPath, then deletes the temp copy on success or moves
        /// it back on failure. Nothing happens when the file is absent.
        /// </summary>
        private void DownloadNewClone(string path, String uri) 
        {
            string temp = Directory.GetCurrentDirectory() + @"\TSClone\TSCloneTemp.exe";
            if (File.Exists(path))
            {
                // The old file is set aside before the download so a failed download can restore
                // it.
                File.Move(path,temp);
                bool result = update.Download(uri,   global_var.appPath+"\\TSClone\\");
                if (result)
                {
                    File.Delete(temp);
                }
                else
                {
                    File.Move(temp, path);
                }
            }
        }

        /// <summary>
        /// Same set-aside and restore scheme as DownloadNewClone, applied to the model XML at
        /// xmlPath; the caller then rereads it through ReloadXmlData.
        /// </summary>
        private void DownloadNewXML()
        {
            if (File.Exists(global_var.xmlPath))
            {
                string temp = Directory.GetCurrentDirectory() + @"\SSD_ScopeTemp.txt";
                File.Move(global_var.xmlPath, temp);
                common.writeProcessLog("UpdateToolVersionCheck_RunWorkerCompleted() - Start to update XML");
                bool result = update.Download(@"https://download.vendor.example/Firmware/SSDScopeApp/SSD_Scope.txt", global_var.appPath + "\\");
                if (result)
                {
                    File.Delete(temp);
                }
                else
                {
                    File.Move(temp, global_var.xmlPath);
                }
            }
        }

        /// <summary>
        /// xmlData is emptied before rereading, and the tool, XML and clone versions are refreshed
        /// from the new data.
        /// </summary>
        private void ReloadXmlData() 
        {
            global_var.xmlData = "";
            getProduct.ReadXmlData(ref global_var.xmlData, global_var.xmlPath, global_var.sSecretKey);
            getProduct.GetToolXmlVer(ref global_var.toolVer, ref global_var.xmlVer, ref global_var.cloneVer, global_var.xmlData);
        }

        /// <summary>
        /// Signature shared by ClickRefreshButton for Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void ButtonDelegate();
        /// <summary>
        /// Statuses 1, 3, 5, 6, 7 and 8 re-enable the tabs; 2, 4 and every other value change
        /// nothing.
        /// </summary>
        public void CatchCloneMSG(int status)
        {
            switch (status)
            {
                case 1:
                case 3:
                case 5:
                case 6:
                case 7:
                case 8:
                    SplitItems.TabEnable_LayoutUpdated();
                    break;
                case 2:
                case 4:
                    break;
                default://error happened
                    break;
            }
        }

        /// <summary>
        /// Runs on every layout pass, so each block acts only on a change of state: the clone
        /// visibility, the lock edge for the WMI watcher, a pending server start, and a pending
        /// read for the Update page.
        /// </summary>
        private void UserControl_LayoutUpdated_1(object sender, EventArgs e)
        {
            if (global_var.cloneFlag)
            {
                this.DriveInfo.Visibility = Visibility.Hidden;
            }
            else
            {
                this.DriveInfo.Visibility = Visibility.Visible;
            }

            // Stops the watcher when lockMSG goes from empty to set and starts it when it returns
            // to empty, e.g. '' then 'Scanning Device' stops it and the later '' restarts it; a
            // steady lock state leaves it alone.
            if (global_var.lockMSG != "" && prelockMSG == "")
                wmiEventWatcher.Stop();
            else if (prelockMSG != "" && global_var.lockMSG == "")
                wmiEventWatcher.Start();

            if (global_var.serverIsOn && global_var.toolType == "SSD_Scope_Pro")
            {
                // Clearing serverIsOn consumes the start request and is also the run condition of
                // ServerQueryDevice_DoWork, whose loop lasts while it stays false.
                global_var.serverIsOn = false;
                if (ServerQueryDevice.IsBusy)
                {
                    ServerQueryDevice.CancelAsync();
                }
                // Timers are started on the first server start; later passes find them already
                // enabled.
                if (!ServerScanDeviceTimer.IsEnabled)
                {
                    ServerScanDeviceTimer.Start();
                }
                try
                {
                    // A ServerPort of 0 or less skips the listener, while the timers still run.
                    if (global_var.ServerPort > 0)
                    {
                        if (!isPortUsing(global_var.ServerIP.ToString(), global_var.ServerPort))
                        {
                            ServerQueryDevice.RunWorkerAsync();
                        }
                        else
                        {
                            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage("Port has been used , please reset remote setting.", SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
                            // The port is held by another program, so the server settings are
                            // wiped and serverIsOn is raised again; the next layout pass re-enters
                            // this block, where ServerPort 0 skips the listener.
                            global_var.ServerPort = 0;
                            global_var.ServerIP = null;
                            global_var.serverIsOn = true;
                            UpdateRemoteSetting();
                        }
                    }
                }
                catch {
                    // Any exception from the port check or the worker start leaves serverIsOn set,
                    // so the next layout pass runs this block again.
                    global_var.serverIsOn = true;
                }
                

                if (!ScopeScanDeviceTimer.IsEnabled)
                {
                    ScopeScanDeviceTimer.Start();
                }
            }
            // Recorded last so the next pass compares against this pass's lock state.
            prelockMSG = global_var.lockMSG;

            // Repeated layout passes while the read runs are absorbed by the IsBusy check, and
            // GetDriveInfo_RunWorkerCompleted clears switchToUpdatePageFlag.
            if (global_var.switchToUpdatePageFlag)
            {
                if (global_var.disk_list.Length > 0 && !GetDriveInfo.IsBusy)
                {
                    GetDriveInfo.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Turns start-up serving off, both in Server.ini beside the executable and in the registry
        /// values that GetDriveInfo_RunWorkerCompleted reads at start-up.
        /// </summary>
        private void UpdateRemoteSetting()
        {
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            path = path.Substring(0, path.LastIndexOf("\\")) + "\\Server.ini";
            IniFile iniClass = new IniFile();
            iniClass.IniWriteValue("Server", "ServerOnStartup", "0", path);
            iniClass.IniWriteValue("Server", "ServerIP", "", path);
            iniClass.IniWriteValue("Server", "ServerPort", "", path);

            // Clearing the registry as well matters because start-up reads the registry, not the
            // ini file.
            common.setRegistryValue("ServerOnStartup", 0);
            common.setRegistryValue("ServerIP", "");
            common.setRegistryValue("ServerPort", "");
        }

        /// <summary>
        /// Raised by ServerScanDeviceTimer_Tick around a rescan so that ServerQueryDevice_DoWork
        /// skips StartListening meanwhile.
        /// </summary>
        private bool serverHoldFlag = false;
        /// <summary>
        /// Set in the constructor and cleared after the first drive read, so the start-up server
        /// check runs once.
        /// </summary>
        private bool serverInitialFlag;
        /// <summary>
        /// Calls SynchronousSocketListener.StartListening in a loop while serverIsOn is false and
        /// serverHoldFlag is clear.
        /// </summary>
        private void ServerQueryDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop ends when serverIsOn becomes true or the port is invalid; while
            // serverHoldFlag is set it spins without listening.
            while (!global_var.serverIsOn)
            {
                if (!serverHoldFlag)
                {
                    if (global_var.ServerPort <= 0)
                    {
                        break;//若端口无效，跳出循环
                    }
                    else
                    {
                        SynchronousSocketListener.StartListening();
                    }

                }
            }
        }

        //return false if port is not used 
        private bool isPortUsing(string ip,int port) {

            // Reports whether ip:port appears in netstat output for a process other than SSDScope;
            // false when it is absent or held by SSDScope.
            bool result = false;
            // The -ano switches make netstat list numeric addresses with the owning process id as
            // the last column.
            ProcessStartInfo info = new ProcessStartInfo("netstat.exe", "-ano");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process p = Process.Start(info);
            string netstatOutput = p.StandardOutput.ReadToEnd();
            p.Close();
            // Plain substring match on 'ip:port', so 'ip:80' also matches rows for 'ip:8080'.
            string target = ip + ":" + port;
            string output = "";
            foreach (string line in netstatOutput.Split(new String[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.Contains(target))
                {
                    output += line + "\r\n";
                }
            }
            if (output.Length > 0)
            {
                output = output.Trim();
                // True when fewer than 4 characters follow the last space of the matched text,
                // e.g. a last column of '0' has 1 character; the port is then reported free.
                if ((output.LastIndexOf(" ") + 5) > output.Length)
                {
                    result = false;
                }
                else 
                {
                    // netstat rows start with spaces, so splitting on a line break followed by a
                    // space separates the matched rows.
                    String[] separator = new String[] { "\r\n " };
                    String[] taskIDs = output.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string t_id in taskIDs)
                    {

                        // The text after the last space is taken as the process id, so a row
                        // ending ' 4321' yields '4321'.
                        string task_id = t_id.Substring(t_id.LastIndexOf(" ") + 1, t_id.Length - (t_id.LastIndexOf(" ") + 1));
                        Console.WriteLine(t_id);
                        // Only the first matched row decides, because both branches break: a row
                        // owned by an SSDScope process counts as free, any other owner as in use.
                        if (isScopeUsingPort(task_id))
                        {
                            result = false;
                            break;
                        }
                        else
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        //return true if ssdscope program is using port
        private bool isScopeUsingPort(string task_id)
        {
            if (string.IsNullOrEmpty(task_id))
            {
                return false;
            }
            // Lists running processes with tasklist and checks the rows that contain task_id; an
            // empty id returns false without running it.
            ProcessStartInfo info = new ProcessStartInfo("tasklist.exe");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process p = Process.Start(info);
            string tasklistOutput = p.StandardOutput.ReadToEnd();
            string output = "";
            foreach (string line in tasklistOutput.Split(new String[] { "\r\n" }, StringSplitOptions.None))
            {
                // Matching is by substring over the whole row, so id '12' also selects rows
                // containing '1234' or that number in another column.
                if (line.Contains(task_id))
                {
                    output += line + "\r\n";
                }
            }
            // Compared after ToUpper, so any selected row naming SSDScope in any letter case
            // returns true.
            if (output.ToUpper().Contains("SSDSCOPE"))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        private void ServerQueryDevice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Every 10 minutes, rescans the drives unless a server-side scan or another scan is
        /// already running.
        /// </summary>
        private void ServerScanDeviceTimer_Tick(object sender, EventArgs e)
        {
            // The hold is raised and dropped within this single UI-thread call, around starting
            // the scan.
            serverHoldFlag = true;
           if (!global_var.isServerScanDisk && !GetSSDListWorker.IsBusy)
            {
                GetSSDListWorker.RunWorkerAsync();
            }
            serverHoldFlag = false;
        }

        private void ScopeScanDeviceTimer_Tick(object sender, EventArgs e)
        {
        }
    }

        
}
