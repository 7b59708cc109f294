/*
 * Keeps the main window's status page in step with the detected drives, which are held in
 * globalValues.TsDeviceList. ChangeDiskDisplay fills the three drive selectors and calls
 * UpdateStatusUI. UpdateStatusUI sets globalValues.driveSelectedIdx and global_Current_Device, and
 * then fills every status widget, the devIDDict export and the firmware prompt. The S.M.A.R.T
 * button reads global_Current_Device through LoadCollectionData, so it shows whatever drive
 * UpdateStatusUI last chose. A BackgroundWorker handler merges the models seen into a
 * three-section Compatibility registry string. Other handlers offer the app update, format raw
 * disk entries, move or close the window and start a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;
using Microsoft.Win32.TaskScheduler;    // https://taskscheduler.codeplex.com/releases/view/133371#DownloadId=426733
using System.Windows.Controls.Primitives;
using TSDeviceInfoLib;

using SSDScopeApp.Resources;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Security.Policy;
using WinForms = System.Windows.Forms;

using System.Net.NetworkInformation;
using System.IO.Compression;


namespace SSDScopeApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Merges the models seen in this session into a registry string named Compatibility. It
        /// has three sections: models in TsDeviceList, names matching TS or GALVONIA, and every
        /// other name. The signature is a BackgroundWorker DoWork handler and it touches no UI.
        /// Each model newly added to a section is reported once through globalValues.Gtracker, so a
        /// model already stored in the registry is not tracked again.
        /// </summary>
        void UploadNotSupportModel_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Any exception before setRegistryValue, including one from a malformed stored value,
            // is swallowed by the empty catch at the end, and the registry then keeps its old
            // value.
            try
            {
                // These three lists hold the stored sections in order, starting with what the
                // registry already has; new names are appended to them.
                List<string> list_one = new List<string>();
                List<string> list_two = new List<string>();
                List<string> list_three = new List<string>();

                //get registry value and add to the list.

                UtilityFunctions utilitFunctions = new UtilityFunctions();
                // A missing value becomes (##)(##), which splits into three empty sections.
                // getRegistryValue is called a second time for the ToString, so the value is read
                // twice.
                string response = utilitFunctions.getRegistryValue("Compatibility") == null ? "(##)(##)" : utilitFunctions.getRegistryValue("Compatibility").ToString();

                string[] del1 = { "(##)" };
                string[] del2 = { "(#)" };
                // StringSplitOptions.None keeps empty sections so their positions stay fixed:
                // A(#)B(##)(##)C gives tmp = [A(#)B, empty, C]. A stored value with fewer than two
                // (##) separators leaves tmp shorter than three, and tmp[1] or tmp[2] below then
                // throws into the catch.
                string[] tmp = response.Split(del1, StringSplitOptions.None);

                // RemoveEmptyEntries drops blanks inside a section, so A(#)B yields [A, B] and an
                // empty section yields nothing.
                string[] Compatibility_List_1 = tmp[0].Split(del2, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in Compatibility_List_1)
                {
                    list_one.Add(str);
                }

                Compatibility_List_1 = tmp[1].Split(del2, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in Compatibility_List_1)
                {
                    list_two.Add(str);
                }

                Compatibility_List_1 = tmp[2].Split(del2, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in Compatibility_List_1)
                {
                    list_three.Add(str);
                }
                string all_product_Str = string.Empty;

                //check is contain and add
                List<string> supportedList = new List<string>();
                List<string> notSupportedList = new List<string>();
                List<string> otherList = new List<string>();

                //get current device model name
                foreach (TSDevice device in globalValues.TsDeviceList)
                {
                    // Every model now in TsDeviceList counts as supported; a model listed twice is
                    // collapsed by the membership check below.
                    supportedList.Add(device.modelName);
                }

                //get  device information
                foreach (string str in globalValues.notSupportModelList)
                {
                    // A name whose upper-cased form contains "TS" or "GALVONIA" goes to the
                    // not-supported section, anything else to "other". The match is a substring
                    // test, so any name containing "TS" anywhere qualifies.
                    if (str.ToUpper().Contains("TS") || str.ToUpper().Contains("GALVONIA"))
                    {
                        notSupportedList.Add(str);
                    }
                    else
                        otherList.Add(str);
                }

                //supported
                foreach (string pID in supportedList)
                {
                    // update becomes true when pID is already in the section. String.Equals here
                    // is ordinal and case-sensitive, so names that differ only in case count as
                    // new.
                    bool update = false;
                    foreach (string str in list_one)
                    {
                        if (pID.Equals(str))
                        {
                            update = true;
                            break;
                        }
                    }
                    if (!update)
                    {
                        // Tracking and appending happen together, so a name repeated in
                        // supportedList is tracked once: its second occurrence finds the first one
                        // already in list_one.
                        globalValues.Gtracker.trackEventAsync("Product Support", "Supported Galvonia models", pID);
                        list_one.Add(pID);
                    }
                }

                //not supported
                foreach (string pID in notSupportedList)
                {
                    // Same membership check against the not-supported section.
                    bool update = false;
                    foreach (string str in list_two)
                    {
                        if (pID.Equals(str))
                        {
                            update = true;
                            break;
                        }
                    }
                    if (!update)
                    {
                        globalValues.Gtracker.trackEventAsync("Product Support", "Not supported Galvonia models", pID);
                        list_two.Add(pID);
                    }
                }

                //other
                foreach (string pID in otherList)
                {
                    // Same membership check against the other-models section.
                    bool update = false;
                    foreach (string str in list_three)
                    {
                        if (pID.Equals(str))
                        {
                            update = true;
                            break;
                        }
                    }
                    if (!update)
                    {
                        globalValues.Gtracker.trackEventAsync("Product Support", "Not supported other models", pID);
                        list_three.Add(pID);
                    }
                }

                //save regist value
                string strBuffer = string.Empty;
                // Serialising mirrors the parsing above. Entries are joined with (#), the trailing
                // (#) is cut, and sections are separated by (##). For list_one = [A, B], strBuffer
                // becomes A(#)B(#), then A(#)B, then A(#)B(##).
                foreach (string str in list_one)
                {
                    strBuffer += str + "(#)";
                }
                if (list_one.Count != 0)
                {
                    // The Count check guards the cut. For an empty section no trailing (#) was
                    // written, so removing three characters would fail on an empty buffer or cut
                    // into the previous (##).
                    strBuffer = strBuffer.Substring(0, strBuffer.Length - 3);
                }
                // Empty sections still get their separator, so the saved string keeps two (##) and
                // splits back into three parts on the next run, as long as no name contains (##).
                // One supported model alone gives A(##)(##).
                strBuffer += "(##)";

                foreach (string str in list_two)
                {
                    strBuffer += str + "(#)";
                }
                if (list_two.Count != 0)
                {
                    strBuffer = strBuffer.Substring(0, strBuffer.Length - 3);
                }
                strBuffer += "(##)";

                foreach (string str in list_three)
                {
                    strBuffer += str + "(#)";
                }
                if (list_three.Count != 0)
                {
                    strBuffer = strBuffer.Substring(0, strBuffer.Length - 3);
                }

                // Reached only when every step above succeeded, so the registry is either fully
                // rewritten or left untouched.
                utilitFunctions.setRegistryValue("Compatibility", strBuffer);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks whether to install the newer tool version held in toolNewVersion and shows
        /// releaseNote as detail text. Only btn2 gets a handler here; closing the dialog any other
        /// way just returns from ShowDialog with nothing else done.
        /// </summary>
        private void doAppUpdate(String releaseNote = "")
        {
            MessageWindowWithDetail newFWWindow = new MessageWindowWithDetail(
            SSDScopeApp.Resources.Resources.update,
            SSDScopeApp.Resources.Resources.update_app_msg1 + " " + toolNewVersion + " " + SSDScopeApp.Resources.Resources.update_app_msg2,
            releaseNote,
            SSDScopeApp.Resources.Resources.no,
            SSDScopeApp.Resources.Resources.yes
            );

            newFWWindow.btn2.Click += (ss, ee) =>
            {
                // Without a network the update is not attempted: a notice is shown and the handler
                // returns, leaving the update dialog open for another try.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    MessageWindow mw = new MessageWindow(
                        SSDScopeApp.Resources.Resources.notify
                        , SSDScopeApp.Resources.Resources.msg_network_not_available
                        , ""
                        , "OK");
                    mw.ShowDialog();
                    return;
                }
                // UpdateTool receives a path built from this assembly's location. The process is
                // then ended at once by Environment.Exit, so on this path ShowDialog below never
                // returns.
                AppUpdate.UpdateTool(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location + "\\"));

                Environment.Exit(Environment.ExitCode);

            };
            // Owner is set before ShowDialog so the modal dialog stays tied to the main window it
            // blocks.
            newFWWindow.Owner = this;
            newFWWindow.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the three drive selectors from globalValues.displayNameList in the same order
        /// and then refreshes the status page. UpdateStatusUI selects items by an index into
        /// TsDeviceList, so the names shown match the chosen drive only while the two lists keep
        /// the same order.
        /// </summary>
        private void ChangeDiskDisplay()
        {
            // Clearing first keeps repeated calls from appending duplicate entries.
            this.comboBox_driveSelect_statusPage.Items.Clear();
            this.comboBox_driveSelect_toolsPage.Items.Clear();
            this.comboBox_driveSelect_OPPage.Items.Clear();

            for (int i = 0; i < globalValues.displayNameList.Count; i++)
            {
                this.comboBox_driveSelect_statusPage.Items.Add(globalValues.displayNameList[i]);
                this.comboBox_driveSelect_toolsPage.Items.Add(globalValues.displayNameList[i]);
                this.comboBox_driveSelect_OPPage.Items.Add(globalValues.displayNameList[i]);
            }

            // false marks this as a list rebuild rather than a user's selection; that flag decides
            // whether the firmware balloon is forced to show again.
            UpdateStatusUI(false);
        }

        /// <summary>
        /// Chooses the device to show, updates globalValues.driveSelectedIdx and
        /// global_Current_Device, and fills every status widget from that device.
        /// callBySelectChange forces the new-firmware balloon even when the download button is
        /// already visible.
        /// </summary>
        private void UpdateStatusUI(bool callBySelectChange)
        {
            int i=0;
            // Reset to -1 so that a failed search below is detectable.
            globalValues.driveSelectedIdx = -1;
            foreach (TSDevice device in globalValues.TsDeviceList)
            {
                // A device matches by displayName, or, when no device name is set yet, the first
                // device matches at once. The Count test is always true inside the loop, so only
                // the name check decides.
                if ((device.displayName == globalValues.currentDeviceName) || (globalValues.TsDeviceList.Count != 0 && string.IsNullOrEmpty(globalValues.currentDeviceName)))
                {
                    globalValues.driveSelectedIdx = i;
                    global_Current_Device = globalValues.TsDeviceList[globalValues.driveSelectedIdx];
                    break;
                }
                i++;
            }
           // No Device
            if (globalValues.driveSelectedIdx == -1)
            {
                // Reached when nothing matched: the list is empty or the chosen device has gone.
                // Open S.M.A.R.T and firmware windows are closed and the first tab is selected.
                if (smartWin != null)
                    smartWin.Close();
                if (fwUpdateWin != null)
                    fwUpdateWin.Close();

                scopeTabControl.SelectedIndex = 0;

                // Devices remain, so the chosen one was removed. A 30-second balloon names it, the
                // first device becomes current, and the normal fill below continues with it.
                if (globalValues.TsDeviceList.Count != 0)
                {
                    ni.BalloonTipTitle = SSDScopeApp.Resources.Resources.warning;
                    ni.BalloonTipText = globalValues.currentDeviceName + " " + SSDScopeApp.Resources.Resources.has_removed;
                    ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    ni.ShowBalloonTip(30 * 1000);
                    globalValues.driveSelectedIdx = 0;
                    global_Current_Device = globalValues.TsDeviceList[globalValues.driveSelectedIdx];
                }
                else
                {
                    // No devices at all: placeholders replace every value, the tabs are disabled,
                    // and the method returns before any code that indexes TsDeviceList.
                    this.noDeviceWarningText.Visibility = Visibility.Visible;
                    this.product_ImgBox.Visibility = Visibility.Hidden;
                    this.product_ImgBox_default.Visibility = Visibility.Hidden;
                    this.scopeTabControl.IsEnabled = false;
                    this.status_PNLabel.Text = "--";
                    this.status_SNLabel.Text = "--";
                    this.status_FWLabel.Text = "--";
                    this.status_SupportInterface.Text = "--";
                    this.status_CurrentInterface.Text = "--";
                    this.capacityTxt_avail.Content = "0 GB";
                    this.capacityTxt_used.Content = "0 GB";
                    this.capacityTxt_total.Content = "0 GB";

                    this.progress_temperature.EndAngle = 0;
                    // The placeholder unit follows isCelsiusMode, the same flag the live
                    // temperature display uses.
                    if (this.isCelsiusMode)
                        this.temperature_text.Text = "--°C";
                    else
                        this.temperature_text.Text = "--°F";
                    this.progress_lifetime.EndAngle = 0;
                    this.lifeTime_text.Text = "--%";
                    this.capacity_bar.Value = 0;
                    this.capacity_text.Text = "--%";
                    this.product_ImgBox.Source = null;
                    this.fwDownload_Btn.Visibility = Visibility.Hidden;
                    return;
                }
            }
            else
            {
                // The no-device text is hidden and the tabs re-enabled only while the first tab is
                // selected.
                if (this.scopeTabControl.SelectedIndex == 0)
                {
                    this.noDeviceWarningText.Visibility = Visibility.Hidden;
                    this.product_ImgBox.Visibility = Visibility.Visible;
                    this.scopeTabControl.IsEnabled = true;
                }
            }

            // RAID NVMe devices show their RAID mode in place of the current-interface row.
            if (global_Current_Device.deviceInterface == InterfaceType.RAID_NVMe)
            {
                this.status_RaidMode.Text = global_Current_Device.nvme_raidMode;
                this.lb_RaidMode.Visibility = Visibility.Visible;
                this.status_RaidMode.Visibility = Visibility.Visible;
                this.lb_CurrentInterface.Visibility = Visibility.Collapsed;
                this.status_CurrentInterface.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.lb_RaidMode.Visibility = Visibility.Collapsed;
                this.status_RaidMode.Visibility = Visibility.Collapsed;
                this.lb_CurrentInterface.Visibility = Visibility.Visible;
                this.status_CurrentInterface.Visibility = Visibility.Visible;
            }

            // Any interface whose protocol text contains RAID hides the free and used space
            // figures and shows showRaidLable; the total stays visible.
            if (Utilities.GetInterfaceProp(global_Current_Device.deviceInterface).Protocal.Contains("RAID"))
            {
                this.capacity_Avail_label.Visibility = Visibility.Hidden;
                this.capacity_Used_label.Visibility = Visibility.Hidden;
                this.capacityTxt_avail.Visibility = Visibility.Hidden;
                this.capacityTxt_used.Visibility = Visibility.Hidden;
                this.showRaidLable.Visibility = Visibility.Visible;
            }
            else
            {
                this.capacity_Avail_label.Visibility = Visibility.Visible;
                this.capacity_Used_label.Visibility = Visibility.Visible;
                this.capacityTxt_avail.Visibility = Visibility.Visible;
                this.capacityTxt_used.Visibility = Visibility.Visible;
                this.showRaidLable.Visibility = Visibility.Hidden;
            }

            // All three selectors get the same index, so every page shows the same drive.
            comboBox_driveSelect_statusPage.SelectedIndex = globalValues.driveSelectedIdx;
            comboBox_driveSelect_toolsPage.SelectedIndex = globalValues.driveSelectedIdx;
            comboBox_driveSelect_OPPage.SelectedIndex = globalValues.driveSelectedIdx;

            this.status_PNLabel.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName;
            this.status_SNLabel.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].sn;
            this.status_FWLabel.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].fwVersion;
            this.status_SupportInterface.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].supportInterface;
            this.status_CurrentInterface.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].currentInterface;

            // Cleared before refilling so it holds only the five identity fields of the device now
            // shown. The values are taken from the labels just set, each with a leading space.
            globalValues.devIDDict.Clear();
            globalValues.devIDDict.Add(" Model Name"       , " " + status_PNLabel.Text);
            globalValues.devIDDict.Add(" Serial Num"   , " " + status_SNLabel.Text);
            globalValues.devIDDict.Add(" Firmware"     , " " + status_FWLabel.Text);
            globalValues.devIDDict.Add(" Support Interface", " " + status_SupportInterface.Text);
            globalValues.devIDDict.Add(" Current Interface", " " + status_CurrentInterface.Text);

            // The default image is hidden first and shown again only by the branches that have no
            // product picture.
            product_ImgBox_default.Visibility = Visibility.Hidden;
            // The tests are substring matches taken in this order, and the first match wins. A
            // name containing both SSD and CFE820 therefore gets the SSD2X0 image, because SSD is
            // tested first.
            if (status_PNLabel.Text.Contains("ESD230") || status_PNLabel.Text.Contains("ESD270"))
            {
                Uri res = new Uri(@"/Images/Products/img_ESD230.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("ESD240") || status_PNLabel.Text.Contains("ESD260"))
            {
                Uri res = new Uri(@"/Images/Products/img_ESD240.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("ESD250"))
            {
                Uri res = new Uri(@"/Images/Products/img_ESD250.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("ESD350") || status_PNLabel.Text.Contains("ESD370"))
            {
                Uri res = new Uri(@"/Images/Products/img_ESD350.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("ESD380"))
            {
                Uri res = new Uri(@"/Images/Products/img_ESD380C.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("MTS4"))
            {
                Uri res = new Uri(@"/Images/Products/img_MTS4X0.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("MTS6"))
            {
                Uri res = new Uri(@"/Images/Products/img_MTS6X0.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("MTS8"))
            {
                Uri res = new Uri(@"/Images/Products/img_MTS8X0.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("MTE"))
            {
                // Among MTE names, only those containing MTE240S get their own image; every other
                // MTE name uses the MTE110S picture.
                if (status_PNLabel.Text.Contains("MTE240S"))
                {
                    Uri res = new Uri(@"/Images/Products/img_MTE240S.png", UriKind.Relative);
                    this.product_ImgBox.Source = new BitmapImage(res);
                }
                else
                {
                    Uri res = new Uri(@"/Images/Products/img_MTE110S.png", UriKind.Relative);
                    this.product_ImgBox.Source = new BitmapImage(res);
                }
            }
            else if (status_PNLabel.Text.Contains("MSA"))
            {
                Uri res = new Uri(@"/Images/Products/img_MSA230S.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("CFX650"))
            {
                // CFX650 images depend on a capacity token in the name. 128 is tested before 256,
                // and a name with neither falls back to the default image.
                if (status_PNLabel.Text.Contains("128"))
                {
                    Uri res = new Uri(@"/Images/Products/img_CFX650_128G.png", UriKind.Relative);
                    this.product_ImgBox.Source = new BitmapImage(res);
                }
                else if (status_PNLabel.Text.Contains("256"))
                {
                    Uri res = new Uri(@"/Images/Products/img_CFX650_256G.png", UriKind.Relative);
                    this.product_ImgBox.Source = new BitmapImage(res);
                }
                else
                {
                    this.product_ImgBox.Source = null;
                    product_ImgBox_default.Visibility = Visibility.Visible;
                }
            }
            else if (status_PNLabel.Text.Contains("SSD"))
            {
                Uri res = new Uri(@"/Images/Products/img_SSD2X0.png", UriKind.Relative);
                this.product_ImgBox.Source = new BitmapImage(res);
            }
            else if (status_PNLabel.Text.Contains("CFE820"))
            {
                // Same capacity test for CFE820, checking 512 before 256.
                if (status_PNLabel.Text.Contains("512"))
                {
                    Uri res = new Uri(@"/Images/Products/img_CFE820_512G.png", UriKind.Relative);
                    this.product_ImgBox.Source = new BitmapImage(res);
                }
                else if (status_PNLabel.Text.Contains("256"))
                {
                    Uri res = new Uri(@"/Images/Products/img_CFE820_256G.png", UriKind.Relative);
                    this.product_ImgBox.Source = new BitmapImage(res);
                }
				else
                {
                    this.product_ImgBox.Source = null;
                    product_ImgBox_default.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.product_ImgBox.Source = null;
                product_ImgBox_default.Visibility = Visibility.Visible;
            }

            // The ring angle is the Celsius reading as a share of temperature_MaxVal, scaled to
            // 360 degrees: 35 against a maximum of 70 gives 180. int.Parse throws if temperature_C
            // is not a whole number.
            this.progress_temperature.EndAngle = (double)((float)(int.Parse(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C)) / (float)temperature_MaxVal * (float)360);

            if (isCelsiusMode)
            {
                this.temperature_text.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C + "°C";
                // The warning shows only above temperature_warningTH_C, not at it.
                if (Convert.ToInt32(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_C) > temperature_warningTH_C)
                {
                    this.tempWarningImg.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tempWarningImg.Visibility = Visibility.Hidden;
                }
            }
            //Fahrenheit
            else
            {
                // In Fahrenheit mode the threshold and the ring maximum are both converted. The
                // angle set above is replaced by the Fahrenheit reading divided by the converted
                // maximum.
                int tempWarningTH_F = Utilities.CelsiusToFahrenheit(this.temperature_warningTH_C);
                this.progress_temperature.EndAngle = (double)((float)(int.Parse(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F)) / (float)(Utilities.CelsiusToFahrenheit(temperature_MaxVal)) * (float)360);
                this.temperature_text.Text = globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F + "°F";
                if (Convert.ToInt32(globalValues.TsDeviceList[globalValues.driveSelectedIdx].temperature_F) > tempWarningTH_F)
                {
                    this.tempWarningImg.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tempWarningImg.Visibility = Visibility.Hidden;
                }
            }


            // The health warning appears when healthPercentage is strictly below healthThreshold.
            if (globalValues.TsDeviceList[globalValues.driveSelectedIdx].healthPercentage < healthThreshold)
            {
                this.healthWarningImg.Visibility = Visibility.Visible;
            }
            else
            {
                this.healthWarningImg.Visibility = Visibility.Hidden;
            }
            this.progress_lifetime.EndAngle = (double)(globalValues.TsDeviceList[globalValues.driveSelectedIdx].healthPercentage / 100 * (float)360);
            // The label floors the value, so a health of 87.9 shows as 87%.
            this.lifeTime_text.Text = Math.Floor((double)globalValues.TsDeviceList[globalValues.driveSelectedIdx].healthPercentage).ToString() + "%";

            // The bar and the label both show the complement of capacity_percentage as a percent:
            // 0.25 gives a bar value of 75 and the text 75%.
            this.capacity_bar.Value = 100 - (double)globalValues.TsDeviceList[globalValues.driveSelectedIdx].capacity_percentage * 100;
            this.capacity_text.Text = Math.Floor((double)(1 - globalValues.TsDeviceList[globalValues.driveSelectedIdx].capacity_percentage) * 100).ToString() + "%";
            this.capacityTxt_avail.Content = globalValues.TsDeviceList[globalValues.driveSelectedIdx].str_freeSpace;
            this.capacityTxt_used.Content = globalValues.TsDeviceList[globalValues.driveSelectedIdx].str_usedSpace;
            this.capacityTxt_total.Content = globalValues.TsDeviceList[globalValues.driveSelectedIdx].str_totalSpace;


            // A non-empty firmwareVerNamePair marks a firmware package for this device. It is read
            // as version#fileName: Split('#')[0] is the version and [1] is the file name looked up
            // in the package folder.
            if (!string.IsNullOrEmpty(globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair))
            {
                // The package folder sits under the process's current directory, not necessarily
                // the executable's folder, and is created here if it is absent.
                string fwFilePath = Directory.GetCurrentDirectory() + @"\Galvonia_SSD_FW_Update_Package";
                if (!Directory.Exists(fwFilePath))
                {
                    Directory.CreateDirectory(fwFilePath);
                }

                // The balloon shows on a user's selection change, or while the button is still
                // hidden, which is the first time a package is noticed. A plain refresh with the
                // button already visible stays quiet.
                if (callBySelectChange || fwDownload_Btn.Visibility == Visibility.Hidden)
                {
                    ni.BalloonTipTitle = globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName;
                    // If the package file is already in the folder, the text says to update;
                    // otherwise it says to download.
                    if (File.Exists(fwFilePath + "\\" + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[1]))
                    {
                        // For the Dutch culture the version comes before the model name; every
                        // other culture puts the model first.
                        if (Thread.CurrentThread.CurrentCulture.Name == "nl-NL")
                        { ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_update + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_to_update; }
                        else
                        { ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_update + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_to_update; }
                    }
                    else
                    {
                        if (Thread.CurrentThread.CurrentCulture.Name == "nl-NL")
                        { ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_download + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_to_DL; }
                        else
                        { ni.BalloonTipText = SSDScopeApp.Resources.Resources.balloon_new_fw_available1 + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].modelName + " " + SSDScopeApp.Resources.Resources.balloon_new_fw_available2_download + " " + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[0] + " " + SSDScopeApp.Resources.Resources.balloon_to_DL; }
                    }
                    ni.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    ni.ShowBalloonTip(30 * 1000);
                }

                // The button opens the downloaded package when its file exists and otherwise
                // offers the download. The Contains check keeps Split from returning a single
                // element here.
                if (globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Contains('#')
                    && File.Exists(fwFilePath + "\\" + globalValues.TsDeviceList[globalValues.driveSelectedIdx].firmwareVerNamePair.Split('#')[1]))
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
                // Drives without a package hide the button, which also re-arms the balloon for the
                // next time a package appears.
                fwDownload_Btn.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Turns raw entries of the form prefix-name into display names. The prefix is RAID or a
        /// \\.\PHYSICALDRIVEn path, everything after the first hyphen is kept as the name, and a
        /// suffix is appended. Every entry must contain a hyphen, a physical prefix must end in a
        /// number, and at most 32 entries fit the working array.
        /// </summary>
        private string[] Show_SSDList(string[] disk_list)
        {
            int disk_num = 0;
            string[] listdisk = new string[32];
            int raid_index = 1;

            foreach (string disk in disk_list)
            {
                string showdisk = " (";
                // IndexOf finds the first hyphen, so names may contain hyphens but the prefix may
                // not.
                string disk_find = disk.Substring(0, disk.IndexOf("-"));
                if (disk_find == "RAID") // raid disk show
                {
                    // RAID entries are numbered from 1 in the order they are met: the second RAID
                    // entry gets the suffix - RAID (2).
                    showdisk = " - RAID (" + raid_index.ToString() + ")";
                    raid_index++;
                }
                else
                {
                    // The disk number is what remains once the path is removed. Every letter from
                    // C to Z that Utilities.Get_Phy_num maps to that disk is appended in order, so
                    // disk 1 holding D and E builds (D:E:.
                    int temp = Convert.ToInt32(disk_find.Replace(@"\\.\PHYSICALDRIVE", ""));
                    for (char drv = 'C'; drv <= 'Z'; drv++) // 67~ 90
                        if (Utilities.Get_Phy_num(drv) == temp)
                            showdisk = showdisk + drv.ToString() + ":";

                    // A length above 3 means at least one letter was added to the two-character
                    // start; a disk with no letters gets no suffix at all.
                    if (showdisk.Length > 3)
                        showdisk += ")";
                    else
                        showdisk = string.Empty;
                }
                // Keeps the text after the first hyphen and adds the suffix:
                // \\.\PHYSICALDRIVE1-Model X with D and E becomes Model X (D:E:).
                listdisk[disk_num] = disk.Substring(disk.IndexOf("-") + 1, (disk.Length - disk.IndexOf("-") - 1)) + showdisk;

                disk_num++;
            }

            // The 32-slot array is cut to the number of entries actually filled.
            Array.Resize(ref listdisk, disk_num);
            return listdisk;
        }


        //////////////////////////////////////////////  events //////////////////////////////
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) //LEFT BUTTON DOWN       
        {
            // DragMove lets the window be moved by pressing the left button anywhere that does not
            // handle the press itself.
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
            return;
        }

        private void closeWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            // The tray icon is hidden first because Environment.Exit ends the process at once, and
            // an icon left visible can linger in the notification area.
            ni.Visible = false;
            Environment.Exit(Environment.ExitCode);
        }

        private void smartWindowRefresh_Clicked(object Sender, EventArgs e)
        {
            // Reuses the main refresh. RefreshBtn_Click ignores its arguments, so passing nulls is
            // fine.
            this.RefreshBtn_Click(null, null);
        }

        private void fwUpdateWindowClose_Clicked(object Sender, EventArgs e)
        {
            // Clearing the reference tells UpdateStatusUI that no firmware window is open, so it
            // skips the Close call.
            fwUpdateWin = null;
        }

        private void smartWindowClose_Clicked(object Sender, EventArgs e)
        {
            // Clearing the reference tells UpdateStatusUI that no S.M.A.R.T window is open, so it
            // skips the Close call.
            smartWin = null;
        }

        //GetStatus -> S.M.A.R.T page
        private void smartBtn_Click(object sender, RoutedEventArgs e)
        {
            // Builds and shows the S.M.A.R.T dialog for global_Current_Device, offset from the
            // main window's top-left corner by a tenth of its size. Its refresh and close buttons
            // are wired back to this window. While a firmware window exists, another close handler
            // is added to it on each click.
            globalValues.Gtracker.trackEventAsync("Function Use", "Watch S.M.A.R.T");
            smartWin = new SmartWindow();
            smartWin.Top = this.Top + this.Height * 0.1;
            smartWin.Left = this.Left + this.Width * 0.1;
            smartWin.Owner = this;
            smartWin.smartRefreshBtn.Click += new RoutedEventHandler(smartWindowRefresh_Clicked);
            smartWin.closeSmartBtn.Click += new RoutedEventHandler(smartWindowClose_Clicked);
            if (fwUpdateWin != null)
                fwUpdateWin.closeFWUpdateBtn.Click += new RoutedEventHandler(fwUpdateWindowClose_Clicked);

            // datagrid header and cell text align
            Style gridCellAlign = new Style();
            // The ID and Content columns get centred cells and a white header with font size 16
            // and height 40; the Feature column keeps the default styles.
            gridCellAlign.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            Style smartHeaderAlign = new Style();
            smartHeaderAlign.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, new SolidColorBrush(Colors.White)));
            smartHeaderAlign.Setters.Add(new Setter(DataGridColumnHeader.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center));
            smartHeaderAlign.Setters.Add(new Setter(DataGridColumnHeader.ForegroundProperty, (SolidColorBrush)(new BrushConverter().ConvertFrom("#333333"))));
            smartHeaderAlign.Setters.Add(new Setter(DataGridColumnHeader.FontSizeProperty, 16.0));
            smartHeaderAlign.Setters.Add(new Setter(DataGridColumnHeader.HeightProperty, 40.0));

            DataGridTextColumn smartGrid_ID = new DataGridTextColumn();
            smartGrid_ID.Header = SSDScopeApp.Resources.Resources.id;
            smartGrid_ID.Binding = new Binding("ID");
            smartGrid_ID.CellStyle = gridCellAlign;
            smartGrid_ID.HeaderStyle = smartHeaderAlign;
            smartWin.SmartGrid.Columns.Add(smartGrid_ID);

            DataGridTextColumn smartGrid_Feature = new DataGridTextColumn();
            smartGrid_Feature.Header = SSDScopeApp.Resources.Resources.feature;
            smartGrid_Feature.Binding = new Binding("Feature");
            smartWin.SmartGrid.Columns.Add(smartGrid_Feature);

            Style cellContent_Align = new Style();
            cellContent_Align.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            Style ContenHeader_Align = new Style();
            ContenHeader_Align.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, new SolidColorBrush(Colors.White)));
            ContenHeader_Align.Setters.Add(new Setter(DataGridColumnHeader.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center));
            ContenHeader_Align.Setters.Add(new Setter(DataGridColumnHeader.ForegroundProperty, (SolidColorBrush)(new BrushConverter().ConvertFrom("#333333"))));
            ContenHeader_Align.Setters.Add(new Setter(DataGridColumnHeader.FontSizeProperty, 16.0));
            ContenHeader_Align.Setters.Add(new Setter(DataGridColumnHeader.HeightProperty, 40.0));

            DataGridTextColumn smartGrid_Contnet = new DataGridTextColumn();
            smartGrid_Contnet.Header = SSDScopeApp.Resources.Resources.content;
            smartGrid_Contnet.HeaderStyle = ContenHeader_Align;
            smartGrid_Contnet.Binding = new Binding("Content");
            smartGrid_Contnet.CellStyle = cellContent_Align;
            smartWin.SmartGrid.Columns.Add(smartGrid_Contnet);

            // Rows come from LoadCollectionData, which returns an empty list when no drive is
            // selected.
            List<Smart> mySmartElements = LoadCollectionData();
            // devSMARTDict is rebuilt alongside the grid. Each key is [ID]# Feature and each value
            // is the content, both with a leading space.
            globalValues.devSMARTDict.Clear(); //export
            for (int i = 0; i < mySmartElements.Count; ++i)
            {
                // Each grid row is a new Smart copied field by field from the loaded one.
                smartWin.SmartGrid.Items.Add(new Smart()
                {
                    ID = mySmartElements[i].ID,
                    Feature = mySmartElements[i].Feature,
                    Content = mySmartElements[i].Content
                });
                globalValues.devSMARTDict.Add(" [" + mySmartElements[i].ID + "]# " + mySmartElements[i].Feature, " " + mySmartElements[i].Content);
            }
            // ShowDialog blocks until the S.M.A.R.T window closes.
            smartWin.ShowDialog();
        }

        private List<Smart> LoadCollectionData()
        {
            // A driveSelectedIdx of -1 means nothing is selected, so global_Current_Device is not
            // read.
            if (globalValues.driveSelectedIdx == -1)
                return new List<Smart>();

            List<Smart> mySmartElements = new List<Smart>();
            // smart_id, smart_attributes and smart_values are parallel lists read at the same
            // index. The count comes from smart_id, so the other two must be at least as long.
            for (int i = 0; i < global_Current_Device.smart_id.Count; i++)
            {
                mySmartElements.Add(new Smart()
                {
                    ID = global_Current_Device.smart_id[i],
                    Feature = global_Current_Device.smart_attributes[i],
                    Content = global_Current_Device.smart_values[i]
                });
            }

            return mySmartElements;
        }

        //Refresh
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            // BackgroundWorker.RunWorkerAsync throws if the worker is already busy, so a click
            // during a refresh is ignored. isOtherProcessing also blocks a refresh while another
            // operation runs.
            if (!GetSSDInfosWorker.IsBusy && !globalValues.isOtherProcessing)
            {
                // The tabs are disabled and tab_status_fa is made visible before the worker
                // starts; this method does not restore them.
                scopeTabControl.IsEnabled = false;
                tab_status_fa.Visibility = Visibility.Visible;
                GetSSDInfosWorker.RunWorkerAsync();
            }

        }
    }
}
