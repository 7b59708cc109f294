/*
 * Shows the selected drive's firmware version and whether a newer package is offered, and
 * downloads that package on a background worker when asked. The page reads all of its state from
 * global_var: find_dev, str_FW and isNewFWavailable drive the display, and FWDownloadURL and
 * FWDownloadPath feed the download. Other code can set fwPageUpdateFlag to make the next layout
 * pass rerun the Loaded handler. The download's outcome is left in global_var.FWDownloadFlag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SSDScopeApp.Pages
{
    /// <summary>
    /// The firmware page: the selected drive's firmware, whether the product page offers a newer
    /// one (found by UpdateFW.update_FW when the drive was read), and its download.
    /// </summary>
    public partial class FWUpdate : UserControl
    {
        /// <summary>
        /// DoWork takes the URL and target folder from global_var, so FWDownloadPath has to be set
        /// before RunWorkerAsync, as DownloadBtn_Click does.
        /// </summary>
        private readonly BackgroundWorker DownloadWorker = new BackgroundWorker();

        public FWUpdate()
        {
            InitializeComponent();
            // The bool that Download returns becomes e.Result; the completion handler reads it
            // only when no exception was raised.
            DownloadWorker.DoWork += (s, e) => e.Result = new UpdateFWControl.UpdateFW().Download(global_var.FWDownloadURL, global_var.FWDownloadPath);
            DownloadWorker.RunWorkerCompleted += DownloadWorker_RunWorkerCompleted;
        }

        private void FWUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            // While a download runs, the button and message belong to it, so a reload leaves them
            // untouched.
            if (DownloadWorker.IsBusy) return;
            CurrentFW.Text = global_var.find_dev ? SSDScopeApp.Resources.Resources.lbl_fw + ": " + global_var.str_FW : string.Empty;
            FWMsg.Text = global_var.isNewFWavailable ? SSDScopeApp.Resources.Resources.balloon_new_fw_available1 : string.Empty;
            DownloadBtn.IsEnabled = global_var.isNewFWavailable;
        }

        private void FWUpdate_LayoutUpdated(object sender, EventArgs e)
        {
            if (global_var.fwPageUpdateFlag)
            {
                // The flag is cleared before the reload so that one request gives one reload, even
                // though LayoutUpdated fires on every layout pass.
                global_var.fwPageUpdateFlag = false;
                FWUpdate_Loaded(null, null);
            }
        }

        /// <summary>
        /// Downloads the package into Galvonia_SSD_FW_Update_Package under the working folder.
        /// </summary>
        private void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DownloadWorker.IsBusy) return;
            // The folder sits under the process's current working directory and ends in a
            // separator.
            global_var.FWDownloadPath = Directory.GetCurrentDirectory() + "\\Galvonia_SSD_FW_Update_Package\\";
            Directory.CreateDirectory(global_var.FWDownloadPath);
            DownloadBtn.IsEnabled = false;
            FWMsg.Text = SSDScopeApp.Resources.Resources.download_ing;
            DownloadWorker.RunWorkerAsync();
        }

        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Checking e.Error first matters, because reading e.Result after DoWork threw raises
            // an exception of its own.
            global_var.FWDownloadFlag = e.Error == null && (bool)e.Result;
            // The button is enabled again after a failure too, so the download can be retried.
            DownloadBtn.IsEnabled = true;
            FWMsg.Text = global_var.FWDownloadFlag ? SSDScopeApp.Resources.Resources.download_finish + " " + global_var.FWDownloadPath : SSDScopeApp.Resources.Resources.msg_network_not_available;
        }
    }
}
