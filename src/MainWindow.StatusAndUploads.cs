/*
 * Refreshes the main window's status page and tray notices, and runs several background jobs that
 * share state through globalValues. When the version-check worker finishes, its handler adds an
 * update entry to the tray menu and either opens the update dialog or shows a balloon. If a newer
 * XML is flagged, the same handler reloads it and restarts the SSD info worker. One job merges the
 * "Compatibility" registry value with the models seen now and sends an analytics event for each
 * newly seen name. Another uploads every non-enclosure device through AWS_api. ChangeDiskDisplay
 * fills the drive combo boxes and then calls UpdateStatusUI, which picks the selected device and
 * fills every status field from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Timers;
using System.Threading;
using System.Reflection;
using TSDeviceInfoLib;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Media;
using RoboSharp;
using System.Windows.Threading;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Management;
using System.Net.NetworkInformation;

namespace SSDScopeApp {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
       
        #region bg_worker_updateToolversionCheck
        /// <summary>
        /// Runs on the UI thread after the version-check worker ends, and does nothing unless
        /// Utilities.ConnectionExists reports a connection. A new tool version is handled first and
        /// a new XML second; both can happen in one call.
        /// </summary>
        private void UpdateToolVersionCheck_RunWorkerCompleted(object sender2, RunWorkerCompletedEventArgs e)
        {
            try
            {
                string directory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Utilities.ConnectionExists())
                {
                    // Any value of toolNewVersion other than "-1" is treated as a newer tool
                    // version being available.
                    if (toolNewVersion != "-1")
                    {
                        // Rebuilds the tray context menu so it holds five items, with the update
                        // item at the top; the Index assignments fix the order as update, setting,
                        // about, separator, exit.
                        contextMenu1.MenuItems.Clear();
                        contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem_update, menuItem_setting, menuItem_about, menu_sepatator, menuItem_exit });
                        menuItem_update.Index = 0;
                        menuItem_setting.Index = 1;
                        menuItem_about.Index = 2;
                        menu_sepatator.Index = 3;
                        menuItem_exit.Index = 4;

                        // Only the first completion with a new version opens the modal update
                        // dialog, and the flag is cleared before it opens. Every later completion
                        // only rebuilds the menu and shows a tray balloon.
                        if (initialCheckAppVer)
                        {
                            initialCheckAppVer = false;
                            doAppUpdate(releaseNote);
                        }
                        else
                        {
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
                            // The argument is the requested balloon timeout in milliseconds.
                            ni.ShowBalloonTip(30000);
                        }
                    }

                    // The new XML is downloaded first, then parsed with globalValues.sSecretKey
                    // into globalValues.XMLInfo.xmlContent, then applied by updateXmlGlobal. This
                    // order makes sure the device-info worker starts from the reloaded data.
                    if (xmlHasNewVersion)
                    {
                        Utilities.DownloadNewXML();
                        XmlParsingClass.ReadXmlData(ref globalValues.XMLInfo.xmlContent, globalValues.xmlPath, globalValues.sSecretKey);
                        updateXmlGlobal();
                        // BackgroundWorker.RunWorkerAsync throws InvalidOperationException while
                        // the worker is busy, so a scan that is already running is left to finish
                        // rather than restarted.
                        if (!GetSSDInfosWorker.IsBusy)
                        {
                            GetSSDInfosWorker.RunWorkerAsync();
                        }
                    }
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
        }
        #endregion

       

        #region bg_worker_uploadNotSupportModelDoWork
        /// <summary>
        /// Runs on a worker thread. It reads the registry value "Compatibility" as three sections
        /// split by "(##)", each holding names split by "(#)": supported models, unsupported maker
        /// models, and other unsupported models. A missing value falls back to "(##)(##)", which
        /// gives three empty sections. For example, "A(#)B(##)C(##)" parses to supported [A, B],
        /// maker [C] and other []. A stored value with fewer than two "(##)" separators makes the
        /// index into sectionList throw, and the empty catch then ends the work without any events
        /// or registry write.
        /// </summary>
        private void UploadNotSupportModel_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                List<string> deviceNameList_support = new List<string>();
                List<string> deviceNameList_notSupportTS = new List<string>();
                List<string> deviceNameList_notSupportOther = new List<string>();
                string regValue_cmpt = common.getRegistryValue("Compatibility")?.ToString() ?? "(##)(##)";

                string[] tokens1 = new string[] { "(##)" };

                string[] tokens2 = new string[] { "(#)" };
                // StringSplitOptions.None keeps empty sections, so the three positions stay fixed
                // even when the lists are empty; RemoveEmptyEntries on the inner split drops the
                // empty names.
                string[] sectionList = regValue_cmpt.Split(tokens1, StringSplitOptions.None);

                var names = sectionList[0].Split(tokens2, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in names)
                {
                    deviceNameList_support.Add(item);
                }
                names = sectionList[1].Split(tokens2, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in names)
                {
                    deviceNameList_notSupportTS.Add(item);
                }
                names = sectionList[2].Split(tokens2, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in names)
                {
                    deviceNameList_notSupportOther.Add(item);
                }
                List<string> curDevNameList = new List<string>();
                List<string> curTSDevNameList = new List<string>();
                List<string> curOtherDevNameList = new List<string>();
                // Current supported names come from the detected TsDeviceList. Current unsupported
                // names come from globalValues.notSupportModelList and are sorted into the maker
                // and other lists just below.
                foreach (var dev in globalValues.TsDeviceList)
                {
                    curDevNameList.Add(dev.modelName);
                }
                foreach (var value in globalValues.notSupportModelList)
                {
                    // The test is case-insensitive, so any name containing "ts" or "galvonia" in
                    // any case goes to the maker list.
                    if (value.ToUpper().Contains("TS") || value.ToUpper().Contains("GALVONIA"))
                    {
                        curTSDevNameList.Add(value);
                    }
                    else
                    {
                        curOtherDevNameList.Add(value);
                    }
                }

                //Count Support TS device with GA
                foreach (var item1 in curDevNameList)
                {
                    // isNew ends up true when the name is already stored, and an event is sent
                    // only when it stays false. Equals is an ordinal, case-sensitive comparison,
                    // so "ABC" and "abc" count as different models.
                    bool isNew = false;
                    foreach (var item2 in deviceNameList_support)
                    {
                        if (item1.Equals(item2))
                        {
                            isNew = true;
                            break;
                        }
                    }
                    if (isNew == false)
                    {
                        // Appending the name here means a second copy in the current list is
                        // matched on its next pass, so each name sends at most one event per run.
                        deviceNameList_support.Add(item1);

                        // Each new name adds a product category and its model to the shared
                        // globalValues.parameters and then sends an EventName.ProductSupport event
                        // through GA4tracker.
                        globalValues.parameters.Add(EventParameter.Product, Product.SupportedGalvoniaModels);
                        globalValues.parameters.Add(EventParameter.Model, item1);
                        globalValues.GA4tracker.trackEventAsync(EventName.ProductSupport, ref globalValues.parameters, null);
                    }
                }

                // Does the same as the supported loop, but for maker models that the tool does not
                // support.
                foreach (var item1 in curTSDevNameList)
                {
                    bool isNew = false;
                    foreach (var item2 in deviceNameList_notSupportTS)
                    {
                        if (item1.Equals(item2))
                        {
                            isNew = true;
                            break;
                        }
                    }
                    if (isNew == false)
                    {
                        deviceNameList_notSupportTS.Add(item1);

                        globalValues.parameters.Add(EventParameter.Product, Product.NotSupportedGalvoniaModels);
                        globalValues.parameters.Add(EventParameter.Model, item1);
                        globalValues.GA4tracker.trackEventAsync(EventName.ProductSupport, ref globalValues.parameters, null);
                    }
                }

                // Does the same again, for unsupported models from other makers.
                foreach (var item1 in curOtherDevNameList)
                {
                    bool isNew = false;
                    foreach (var item2 in deviceNameList_notSupportOther)
                    {
                        if (item1.Equals(item2))
                        {
                            isNew = true;
                            break;
                        }
                    }
                    if (isNew == false)
                    {
                        deviceNameList_notSupportOther.Add(item1);

                        globalValues.parameters.Add(EventParameter.Product, Product.NotSupportedOtherModels);
                        globalValues.parameters.Add(EventParameter.Model, item1);
                        globalValues.GA4tracker.trackEventAsync(EventName.ProductSupport, ref globalValues.parameters, null);
                    }
                }

                //Registry Update
                string regStr = string.Empty;

                // Serializes the three lists back into the format parsed above. Each name gets a
                // "(#)" suffix, and the last suffix is cut off by removing three characters. For
                // example, supported [A, B], maker [] and other [C] build "A(#)B(#)", which is
                // trimmed to "A(#)B"; adding "(##)" twice and then "C" gives "A(#)B(##)(##)C".
                foreach (var item in deviceNameList_support)
                {
                    regStr += item + "(#)";
                }
                // The Count check stops the trim from running on a section with no names, where
                // there is no trailing "(#)" to remove.
                if(deviceNameList_support.Count != 0) regStr = regStr.Substring(0, regStr.Length - 3);
                regStr += "(##)";
                foreach (var item in deviceNameList_notSupportTS)
                {
                    regStr += item + "(#)";
                }
                if (deviceNameList_notSupportTS.Count != 0) regStr = regStr.Substring(0, regStr.Length - 3);
                regStr += "(##)";
                foreach (var item in deviceNameList_notSupportOther)
                {
                    regStr += item + "(#)";
                }
                if (deviceNameList_notSupportOther.Count != 0) regStr = regStr.Substring(0, regStr.Length - 3);

                // The registry is written only after all three lists are merged, so names reported
                // in this run are not reported again in later runs.
                common.setRegistryValue("Compatibility", regStr);
            }
            catch { }
        }
        #endregion

        #region bg_uploadDB

        /// <summary>
        /// Runs on a worker thread and passes each non-enclosure device in TsDeviceList to
        /// AWS_api.UploadtoDynamoDB. The try sits inside the loop, so a failed upload is reported
        /// to App Center and the next device is still tried.
        /// </summary>
        private void UploadDB_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (TSDevice _TSDevice_tool in globalValues.TsDeviceList)
            {
                try
                {
                    if (_TSDevice_tool.isEnclosure == false)
                    {
                        AWS_api.UploadtoDynamoDB(_TSDevice_tool);
                    }
                }
                catch (Exception ex) { Crashes.TrackError(ex); }
            }
        }
        #endregion
        
        #region app version
        /// <summary>
        /// doAppUpdate
        /// </summary>
        void doAppUpdate(string releaseNote = "")
        {
            // Builds a dialog from resource strings whose message contains toolNewVersion and
            // whose detail shows the release note. The handler on btn2 starts the update.
            MessageWindowWithDetail win1 = new MessageWindowWithDetail (SSDScopeApp.Resources.Resources.update, SSDScopeApp.Resources.Resources.update_app_msg1 + " " + this.toolNewVersion + " " + SSDScopeApp.Resources.Resources.update_app_msg2, releaseNote, SSDScopeApp.Resources.Resources.no, SSDScopeApp.Resources.Resources.yes);

            win1.btn2.Click += (ss, ee) =>
            {
                // With no network interface available, a notice is shown and the handler returns,
                // so nothing is downloaded or started.
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    MessageWindow win3 = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                    win3.ShowDialog();
                    return;
                }
                string thisprocessdir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location + "\\");
                AppUpdate.UpdateTool(thisprocessdir);
                // The process ends right after AppUpdate.UpdateTool returns, whatever that call
                // did.
                Environment.Exit(Environment.ExitCode);
            };
            // Setting Owner ties the dialog to this window, and ShowDialog blocks until the dialog
            // is closed.
            win1.Owner = this;
            win1.ShowDialog();
        }
        #endregion

        #region ui processing
        /// <summary>
        /// Fills all three drive combo boxes from displayNameList in the same order, so an index
        /// points to the same drive on every page. UpdateStatusUI then sets that index from the
        /// TsDeviceList position, so displayNameList and TsDeviceList are expected to list drives
        /// in the same order.
        /// </summary>
        private void ChangeDiskDisplay()
        {
            this.comboBox_driveSelect_statusPage.Items.Clear();
            this.comboBox_driveSelect_toolsPage.Items.Clear();
            this.comboBox_driveSelect_OPPage.Items.Clear();
            

            for (int i = 0; i <  globalValues.displayNameList.Count; i++)
            {
                this.comboBox_driveSelect_statusPage.Items.Add( globalValues.displayNameList[i]);
                this.comboBox_driveSelect_toolsPage.Items.Add(globalValues.displayNameList[i]);
                this.comboBox_driveSelect_OPPage.Items.Add( globalValues.displayNameList[i]);
            }
            UpdateStatusUI(false);
        }
        
        /// <summary>
        /// Finds the selected device, or chooses a replacement when it is gone, and then fills
        /// every status widget from TsDeviceList[driveSelectedIdx]. callBySelectChange only affects
        /// whether the firmware balloon is shown. With no devices at all, the fields are reset to
        /// placeholders and the method returns early.
        /// </summary>
        private void UpdateStatusUI(bool callBySelectChange)
        {
            int i = 0;
            // Starts at -1 so that "not found" can be detected after the search loop.
            globalValues.driveSelectedIdx = -1;

            foreach (TSDevice tsd in globalValues.TsDeviceList)
            {
                // A device matches when its displayName equals currentDeviceName. When
                // currentDeviceName is empty, the first device matches, so with three devices and
                // no name, index 0 is chosen.
                if (tsd.displayName == globalValues.currentDeviceName || (globalValues.TsDeviceList.Count != 0 && string.IsNullOrEmpty(globalValues.currentDeviceName)))
                {
                    globalValues.driveSelectedIdx = i;
                    global_Current_Device = globalValues.TsDeviceList[globalValues.driveSelectedIdx];
                    break;
                }
                i++;
            }
            // Reached when the current device is no longer listed. The SMART and firmware windows
            // are closed and the first tab is selected. If other devices remain, a "removed"
            // balloon names the old device and index 0 takes over; otherwise every field is
            // cleared.
            if (globalValues.driveSelectedIdx == -1)                         //device plug-out or plug-in from usb hub
            {
                if (smartWin != null)
                {
                    smartWin.Close();
                }
                if (fwUpdateWin != null)
                {
                    fwUpdateWin.Close();
                }
                scopeTabControl.SelectedIndex = 0;
                if(globalValues.TsDeviceList.Count != 0)
                {
                    ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.warning;
                    ni.BalloonTipText = globalValues.currentDeviceName + " " + SSDScopeApp.Resources.Resources.has_removed;
                    ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    ni.ShowBalloonTip(30000);
                    globalValues.driveSelectedIdx = 0;
                    global_Current_Device = globalValues.TsDeviceList[0];
                }
                else
                {
                    noDeviceWarningText.Visibility = Visibility.Visible;
                    product_ImgBox.Visibility = Visibility.Hidden;
                    product_ImgBox_default.Visibility = Visibility.Hidden;
                    scopeTabControl.IsEnabled = false;
                    status_PNLabel.Text = "--";
                    status_SNLabel.Text = "--";
                    status_FWLabel.Text = "--";
                    status_SupportInterface.Text = "--";
                    status_CurrentInterface.Text = "--";
                    capacityTxt_avail.Content = "0 GB";
                    capacityTxt_used.Content = "0 GB";
                    capacityTxt_total.Content = "0 GB";
                    progress_temperature.EndAngle = 0;
                    if (isCelsiusMode)
                        temperature_text.Text = "--" + "°C";
                    else
                        temperature_text.Text = "--" + "°F";
                    progress_lifetime.EndAngle = 0;
                    lifeTime_text.Text = "--" + "%";
                    capacity_bar.Value = 0;
                    capacity_text.Text = "--" + "%";
                    product_ImgBox.Source = null;
                    fwDownload_Btn.Visibility = Visibility.Hidden;                
                    return;
                }
                
            }
            else
            {
                // The warning text is hidden and the image and tabs are enabled again only while
                // the first tab is selected.
                if (scopeTabControl.SelectedIndex == 0)
                {
                    noDeviceWarningText.Visibility = Visibility.Hidden;
                    product_ImgBox.Visibility = Visibility.Visible;
                    scopeTabControl.IsEnabled = true;
                }
            }
            // For RAID NVMe devices, the RAID mode row takes the place of the current-interface
            // row.
            if(global_Current_Device.deviceInterface == InterfaceType.RAID_NVMe)
            {
                status_RaidMode.Text = global_Current_Device.nvme_raidMode;       
                lb_RaidMode.Visibility = Visibility.Visible;
                status_RaidMode.Visibility = Visibility.Visible;
                lb_CurrentInterface.Visibility = Visibility.Collapsed;
                status_CurrentInterface.Visibility = Visibility.Collapsed;
            }
            else
            {
                lb_RaidMode.Visibility = Visibility.Collapsed;
                status_RaidMode.Visibility = Visibility.Collapsed;
                lb_CurrentInterface.Visibility = Visibility.Visible;
                status_CurrentInterface.Visibility = Visibility.Visible;
            }
            // When the interface protocol contains "RAID", available and used space are hidden and
            // a RAID label is shown in their place.
            if (Utilities.GetInterfaceProp(global_Current_Device.deviceInterface).Protocal.Contains("RAID"))
            {
                capacity_Avail_label.Visibility = Visibility.Hidden;
                capacity_Used_label.Visibility = Visibility.Hidden;
                capacityTxt_avail.Visibility = Visibility.Hidden;
                capacityTxt_used.Visibility = Visibility.Hidden;
                showRaidLable.Visibility = Visibility.Visible;
            }
            else
            {
                capacity_Avail_label.Visibility = Visibility.Visible;
                capacity_Used_label.Visibility = Visibility.Visible;
                capacityTxt_avail.Visibility = Visibility.Visible;
                capacityTxt_used.Visibility = Visibility.Visible;
                showRaidLable.Visibility = Visibility.Hidden;
            }
            

            // The same index is applied to all three combo boxes so every page shows the same
            // drive.
            comboBox_driveSelect_statusPage.SelectedIndex = globalValues.driveSelectedIdx;
            comboBox_driveSelect_toolsPage.SelectedIndex = globalValues.driveSelectedIdx;
            comboBox_driveSelect_OPPage.SelectedIndex = globalValues.driveSelectedIdx;
            String tsPN = globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName;
            status_PNLabel.Text = tsPN;
            status_SNLabel.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].sn;
            status_FWLabel.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].fwVersion;
            status_SupportInterface.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].supportInterface;
            status_CurrentInterface.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].currentInterface;

            //catch onclick device id
            globalValues.devIDDict.Clear();
            globalValues.devIDDict.Add(" Model Name", " " + tsPN);
            globalValues.devIDDict.Add(" Serial Num", " " + status_SNLabel.Text);
            globalValues.devIDDict.Add(" Firmware", " " + status_FWLabel.Text);
            globalValues.devIDDict.Add(" Support Interface", " " + status_SupportInterface.Text);
            globalValues.devIDDict.Add(" Current Interface", " " + status_CurrentInterface.Text);


            //PN
            product_ImgBox_default.Visibility = Visibility.Hidden;
            // Maps model-name fragments to image resources by substring test. The first key found
            // inside tsPN wins, so "MTS4" matches any model name that contains it. The if/else
            // chain below can replace whatever this loop picked.
            Dictionary<string, string> product_images_to_PN = new Dictionary<string, string>
            {
                {"ESD230", "/Images/Products/img_ESD230.png" },
                {"ESD270", "/Images/Products/img_ESD230.png" }, 
                {"ESD240", "/Images/Products/img_ESD240.png" }, 
                {"ESD260", "/Images/Products/img_ESD240.png" },
                {"ESD250", "/Images/Products/img_ESD250.png" }, 
                {"ESD265", "/Images/Products/img_ESD265C.png" }, 
                {"ESD300C", "/Images/Products/img_ESD300C.PNG" },
                {"ESD300P", "/Images/Products/img_ESD300P.PNG" },
                {"ESD300S", "/Images/Products/img_ESD300S.PNG" },
                {"ESD310C", "/Images/Products/img_ESD310C.PNG" },
                {"ESD310P", "/Images/Products/img_ESD310P.PNG" },
                {"ESD310S", "/Images/Products/img_ESD310S.PNG" },
                {"ESD320", "/Images/Products/img_ESD320A.png" },
                {"ESD330", "/Images/Products/img_ESD330C.png" },
                {"ESD360", "/Images/Products/img_ESD360C.png" },
                {"ESD350", "/Images/Products/img_ESD350.png" },
                {"ESD370", "/Images/Products/img_ESD350.png" },
                {"ESD380", "/Images/Products/img_ESD380C.png" },
                {"ESD410", "/Images/Products/img_ESD410C.png" },
                {"ESD420C", "/Images/Products/img_ESD420C.png" },
                {"ESD420G", "/Images/Products/img_ESD420G.png" },
                {"MTS4", "/Images/Products/img_MTS4X0.png" },
                {"MTS6", "/Images/Products/img_MTS6X0.png" },
                {"MTS8", "/Images/Products/img_MTS8X0.png" }
            };
            Uri product_img = null;
            foreach (var key in product_images_to_PN.Keys)
            {
                if (tsPN.Contains(key))
                {
                    product_img = new Uri(product_images_to_PN[key], UriKind.Relative);
                    break;
                }
            }
            // Every MTE or E80-ACE/ACR/ACC model gets an image; names that match none of the
            // listed MTE variants, for example "MTE220S", fall back to img_MTE110S.
            if (tsPN.Contains("MTE") || tsPN.Contains("E80-ACE") || tsPN.Contains("E80-ACR") || tsPN.Contains("E80-ACC"))
            {
                if (tsPN.Contains("MTE250H"))
                {
                    product_img = new Uri("/Images/Products/img_MTE250H.png", UriKind.Relative);
                }
                else if (tsPN.Contains("MTE240S") || tsPN.Contains("MTE245S") || tsPN.Contains("MTE255S") || tsPN.Contains("MTE260S"))
                {
                    product_img = new Uri("/Images/Products/img_MTE240S.png", UriKind.Relative);
                }
                else if (tsPN.Contains("MTE250S"))
                {
                    product_img = new Uri("/Images/Products/img_MTE250S.png", UriKind.Relative);
                }
                else if (tsPN.Contains("MTE300S"))
                {
                    product_img = new Uri("/Images/Products/img_MTE300S.png", UriKind.Relative);
                }
                else if (tsPN.Contains("MTE310S"))
                {
                    product_img = new Uri("/Images/Products/img_MTE310S.PNG", UriKind.Relative);
                }
                else if (tsPN.Contains("MTE400S"))
                {
                    product_img = new Uri("/Images/Products/img_MTE400S.png", UriKind.Relative);
                }
                else if (tsPN.Contains("MTE410S"))
                {
                    product_img = new Uri("/Images/Products/img_MTE410S.png", UriKind.Relative);
                }
                else
                {
                    product_img = new Uri("/Images/Products/img_MTE110S.png", UriKind.Relative);
                }
            }
            else if (tsPN.Contains("MSA"))
            {
                product_img = new Uri("/Images/Products/img_MSA230S.png", UriKind.Relative);
            }
            else if (tsPN.Contains("CFX650"))
            {
                if (tsPN.Contains("128"))
                {
                    product_img = new Uri("/Images/Products/img_CFX650_128G.png", UriKind.Relative);
                }
                else if (tsPN.Contains("256"))
                {
                    product_img = new Uri("/Images/Products/img_CFX650_256G.png", UriKind.Relative);
                }
            }
            else if (tsPN.Contains("SSD"))
            {
                product_img = new Uri("/Images/Products/img_SSD2X0.png", UriKind.Relative);
            }
            else if (tsPN.Contains("CFE820"))
            {
                if (tsPN.Contains("512"))
                {
                    product_img = new Uri("/Images/Products/img_CFE820_512G.png", UriKind.Relative);
                }
                else if (tsPN.Contains("256"))
                {
                    product_img = new Uri("/Images/Products/img_CFE820_256G.png", UriKind.Relative);
                }
            }
            else if (tsPN.Contains("CFE860"))
            {
                if (tsPN.Contains("160"))
                {
                    product_img = new Uri("/Images/Products/img_160GCFE860.png", UriKind.Relative);
                }
                else if (tsPN.Contains("320"))
                {
                    product_img = new Uri("/Images/Products/img_320GCFE860.png", UriKind.Relative);
                }
            }
            else if (tsPN.Contains("CFE830"))
            {
                if (tsPN.Contains("512"))
                {
                    product_img = new Uri("/Images/Products/img_512GCFE830.png", UriKind.Relative);
                }
                else if (tsPN.Contains("1T"))
                {
                    product_img = new Uri("/Images/Products/img_1TCFE830.png", UriKind.Relative);
                }
                else if (tsPN.Contains("2T"))
                {
                    product_img = new Uri("/Images/Products/img_2TCFE830.png", UriKind.Relative);
                }
            }
            // When no image is found, the image box is emptied and the default product image is
            // shown.
            if (product_img != null)
            {
                BitmapImage src = new BitmapImage();
                src = new BitmapImage(product_img);
                product_ImgBox.Source = src;
            }
            else
            {
                product_ImgBox.Source = null;
                product_ImgBox_default.Visibility = Visibility.Visible;
            }

            //Temperature
            

            if (globalValues.TsDeviceList[globalValues.driveSelectedIdx].controller != "SATACTL")
            {
                if (isCelsiusMode)
                {
                    // The arc fills in proportion to temperature_MaxVal: with temperature_C "45"
                    // and a temperature_MaxVal of 90, EndAngle is 45 / 90 * 360 = 180.
                    // Convert.ToInt32 below needs a whole-number string and throws FormatException
                    // on "45.5".
                    float temp_ratio = float.Parse(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C);
                    progress_temperature.EndAngle = temp_ratio / temperature_MaxVal * 360;
                    temperature_text.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C + "°C";
                    if ( Convert.ToInt32(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C) > temperature_warningTH_C)
                    {
                        tempWarningImg.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tempWarningImg.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // Subtracting 32 from both the reading and the maximum puts Fahrenheit on the
                    // same zero-based scale as Celsius. If CelsiusToFahrenheit(90) gives 194, a
                    // reading of 113°F yields 81 / 162 * 360 = 180, the same arc as 45°C.
                    int maxTempVal = Utilities.CelsiusToFahrenheit(temperature_warningTH_C);
                    float temp_F = float.Parse(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F) - 32;
                    progress_temperature.EndAngle = temp_F / (Utilities.CelsiusToFahrenheit(temperature_MaxVal) - 32) * 360;
                    temperature_text.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F + "°F";
                    if ( Convert.ToInt32(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F) > maxTempVal)
                    {
                        tempWarningImg.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tempWarningImg.Visibility = Visibility.Hidden;
                    }
                }

                //HEALTH
                if (globalValues.TsDeviceList[globalValues.driveSelectedIdx].healthPercentage < healthThreshold)
                {
                    healthWarningImg.Visibility = Visibility.Visible;
                }
                else
                {
                    healthWarningImg.Visibility = Visibility.Hidden;
                }
                // A full 100% health draws a complete 360-degree arc, and Math.Floor drops the
                // fraction from the shown percentage.
                progress_lifetime.EndAngle = globalValues.TsDeviceList[globalValues.driveSelectedIdx].healthPercentage / 100 * 360;
                lifeTime_text.Text = Math.Floor(globalValues.TsDeviceList[globalValues.driveSelectedIdx].healthPercentage) + "%";
                
            }
            else
            {
                tempWarningImg.Visibility = Visibility.Hidden;
                progress_temperature.EndAngle = 0;
                if (isCelsiusMode)
                    temperature_text.Text = "--" + "°C";
                else
                    temperature_text.Text = "--" + "°F";
                healthWarningImg.Visibility = Visibility.Hidden;
                progress_lifetime.EndAngle = 0;
                lifeTime_text.Text = "--" + "%";
            }

            //Capacity
            capacity_bar.Value = 100 - globalValues.TsDeviceList[globalValues.driveSelectedIdx].capacity_percentage * 100;
            capacity_text.Text = Math.Floor((1 - globalValues.TsDeviceList[globalValues.driveSelectedIdx].capacity_percentage) * 100) + "%";
            capacityTxt_avail.Content = globalValues.TsDeviceList[globalValues.driveSelectedIdx].str_freeSpace;
            capacityTxt_used.Content = globalValues.TsDeviceList[globalValues.driveSelectedIdx].str_usedSpace;
            capacityTxt_total.Content = globalValues.TsDeviceList[globalValues.driveSelectedIdx].str_totalSpace;

            //FW download btn
            if (!string.IsNullOrEmpty(globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair))
            {
                string baseDir = Directory.GetCurrentDirectory() + "\\" + "Galvonia_SSD_FW_Update_Package";
                if (!Directory.Exists(baseDir))
                {
                    Directory.CreateDirectory(baseDir);
                }

                //PopUpNotifyBubble
                if (callBySelectChange || fwDownload_Btn.Visibility == Visibility.Hidden)//initial run get
                {
                    ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.firmware_update;
                    //if local file exist
                    if (File.Exists(baseDir + "\\" + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[1]))
                    {
                        // For the nl-NL culture, the version is placed before the model name to
                        // fit the resource sentence order there.
                        if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "nl-NL")
                            ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_update + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_to_update;
                        else
                            ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_update + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_to_update;
                    }
                    else
                    {
                        if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "nl-NL")
                            ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_download + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_to_DL;
                        else
                            ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_download + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_to_DL;

                    }
                    ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    ni.ShowBalloonTip(30000);
                }


                // The button opens the local package when it exists and offers a download
                // otherwise.
                if (globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Contains("#") && File.Exists(baseDir + "\\" + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[1]))
                {
                    fwDownload_Btn.Content = SSDScopeApp.Resources.Resources.btn_openNewFW;
                }
                else
                {
                    fwDownload_Btn.Content = SSDScopeApp.Resources.Resources.btn_fwDownload;
                }
                fwDownload_Btn.Visibility = Visibility.Visible;
            }
            else
            {
                fwDownload_Btn.Visibility = Visibility.Hidden;
            }
        }

        #endregion
        #region show Device in Graph UI
        /// <summary>
        /// Turns entries of the form "prefix-name" into display names, using at most 32 entries. A
        /// "RAID" prefix adds " - RAID (n)", numbered in input order. A physical-drive prefix adds
        /// every drive letter C through Z that Utilities.Get_Phy_num places on that disk:
        /// "\\.\PHYSICALDRIVE1-Foo" with D and E on disk 1 becomes "Foo (D:E:)". Each entry needs a
        /// '-', because IndexOf returning -1 makes Substring throw.
        /// </summary>
        private string[] Show_SSDList(string[] disk_list)
        {
            int m = 0;
            string[] new_list = new string[32];
            int raidn = 1;
            foreach (string the_disk in disk_list)
            {
                string DisplayContent = " (";
                string phy_disk = the_disk.Substring(0, the_disk.IndexOf("-"));
                if (phy_disk == "RAID")
                {
                    DisplayContent = $" - RAID ({raidn})";
                    raidn++;
                }
                else
                {
                    int phy_disk_num = Convert.ToInt32(phy_disk.Replace(@"\\.\PHYSICALDRIVE", ""));
                    for (char c = 'C'; c <= 'Z'; c++)
                        if (Utilities.Get_Phy_num(c) == phy_disk_num)
                            DisplayContent += c.ToString() + ":";
                    // " (" alone is two characters, and one drive letter makes it at least four. A
                    // length of three or less means no letter was found, so the suffix is dropped
                    // and "Foo" is shown bare.
                    if (DisplayContent.Length > 3)
                        DisplayContent += ")";
                    else
                        DisplayContent = string.Empty;
                }
                // Everything after the first '-' is kept as the name, so a name can itself contain
                // dashes.
                new_list[m] = the_disk.Substring(the_disk.IndexOf("-") + 1, the_disk.Length - the_disk.IndexOf("-") - 1) + DisplayContent;

                m++;
            }                    
            // Trims the 32-slot buffer to the number of entries filled, so the caller gets no null
            // slots.
            Array.Resize(ref new_list, m);
            return new_list;
        }
        #endregion
        private void TSRedHat_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by this element; DragMove requires the left button to
            // be down, which this event guarantees.
            this.DragMove();
        }
        private void closeWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The tray icon is hidden before the process exits so that it is not left behind in
            // the notification area.
            if (ni != null) ni.Visible = false;
            System.Environment.Exit(System.Environment.ExitCode);
        }

        private void smartWindowRefresh_Clicked(object Sender, EventArgs e)
        {
            // Reuses the main refresh handler with null arguments, so RefreshBtn_Click must not
            // depend on its sender or event arguments.
            RefreshBtn_Click(null, null);
        }
        private void fwUpdateWindowClose_Clicked(object Sender, EventArgs e)
        {
            // Clearing the field lets UpdateStatusUI's null check skip a window that is already
            // closed.
            fwUpdateWin = null;
        }
        private void smartWindowClose_Clicked(object Sender, EventArgs e)
        {
            smartWin = null;            
        }
        /// <summary>
        /// Adds a text column to the SMART grid, bound to bindingPath, so smartWin must already
        /// exist. A "Feature" column keeps the grid's default cell and header styles, and every
        /// other column gets the passed styles.
        /// </summary>
        private void AddDataGridColumn (string bindingPath, string header, Style cellStyle, Style headerStyle)
        {
            DataGridTextColumn col = new DataGridTextColumn{ Header = header, Binding = new System.Windows.Data.Binding(bindingPath)};
            if (bindingPath != "Feature")
            {
                col.CellStyle = cellStyle;
                col.HeaderStyle = headerStyle;
            }
            smartWin.SmartGrid.Columns.Add(col);
        }

    }
}
