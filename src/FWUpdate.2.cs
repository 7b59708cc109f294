/*
 * Finds and downloads SSD firmware through a web API. FWUpdate.update_FW derives a six-character
 * work-order prefix from the drive serial number and queries a firmware endpoint with it and the
 * drive's current firmware version. On a well-formed JSON reply, it hands back the target version
 * and file name through its ref parameters. FWUpdateWindow is the dialog that fetches the firmware
 * file named in the selected device's firmwareVerNamePair: it posts that name to obtain a download
 * URL, then downloads asynchronously into a folder under the current directory. Two flags make the
 * same button start, cancel, or open the download, and web calls run with the thread culture
 * temporarily set to en-US.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SSDScopeApp
{
    /// <summary>
    /// Serialized to the JSON request body sent by GetFWDownloadURL, with Action set to "get" and
    /// Key set to the firmware file name.
    /// </summary>
    public class PostData
    {
        public string Action { get; set; }
        public string Key { get; set; }
    }
    /// <summary>
    /// Holds the firmware lookup result; update_FW requires version and url to be non-empty but
    /// accepts an empty filename.
    /// </summary>
    public class WebFWInfo
    {
        public string url { get; set; }
        public string version { get; set; }
        public string filename { get; set; }
    }
    public class WebFWURLInfo
    {
        public string Action { get; set; }
        public string Url { get; set; }
        public string ContentType { get; set; }

    }
    /// <summary>
    /// Envelope deserialized from the firmware lookup reply; result holds the payload checked by
    /// update_FW.
    /// </summary>
    public class WebFWInfo_Packet
    {
        
        public string code { get; set; }
        public WebFWInfo result { get; set; }
    }
    /// <summary>
    /// Envelope for the download-URL reply; the window rejects it unless Action, Url and
    /// ContentType are all non-empty.
    /// </summary>
    public class WebFWInfo_URLPacket
    {

        public string code { get; set; }
        public WebFWURLInfo result { get; set; }
    }
    

    public static class FWUpdate{

        /// <summary>
        /// Returns true only when the lookup reply parses and carries both a version and a url; on
        /// any failure it returns false and leaves both ref parameters untouched.
        /// </summary>
        public static bool update_FW(string diskSN, string diskFW, string modelName, ref string fwFileName, ref string targetFW)
        {

            string source = diskSN;
            string WONo = string.Empty;
            string str_source = diskFW;
            String str_dest = modelName;
            String str_temp0 = string.Empty;
            String str_temp1 = string.Empty;
            int index_subString;
            String str_temp2 = string.Empty;

            // Serial lengths other than 12, 20 or 10 keep this value, and it is still sent as the
            // work order.
            WONo = "initial";

            source = source.Trim();
            index_subString = source.Length;
            // These guards keep Substring from throwing on empty or one-character serials.
            str_temp0 = index_subString > 0 ? source.Substring(0, 1) : string.Empty;
            str_temp1 = index_subString > 1 ? source.Substring(1, 1) : string.Empty;


            // A 12-character serial starting with "00" skips that prefix: "00ABCDEF1234" gives
            // "ABCDEF" (characters 2 to 7).
            if (index_subString == 12 && str_temp0 == "0" && str_temp1 == "0")
            {
                WONo = source.Substring(2, 6);
            }
            else if (index_subString ==12)
            {
                // Any other 12-character serial uses its first six characters.
                WONo = source.Substring(0, 6);
            }
            else if (index_subString == 20)
            {
                // For 20-character serials, the ten model names listed here take the first six
                // characters; every other model takes the six characters starting at index 8.
                if (str_dest == "TS64GSSD720" || str_dest == "TS128GSSD720" || str_dest == "TS256GSSD720" || str_dest == "TS512GSSD720" || str_dest == "TS64GSSD320" || str_dest == "TS128GSSD320"
                    || str_dest == "TS256GSSD320" || str_dest == "TS64GMSA720" || str_dest == "TS128GMSA720" || str_dest == "TS256GMSA720")
                {
                    WONo = source.Substring(0, 6);
                }
                else
                {
                    // Example: for "0123456789ABCDEFGHIJ" this yields "89ABCD".
                    WONo = source.Substring(8, 6);
                }

            }
            else if (index_subString == 10)
            {
                WONo = source.Substring(0, 6);
            }

            // OpenURL returns an empty string when the request throws, so a network failure ends
            // here with false.
            var Response = OpenURL(WONo, diskFW);
            if (string.IsNullOrEmpty(Response))
            {
                return false;
            }

            WebFWInfo_Packet info = null;

            try
            {
                // A parse exception is reported, and info stays null, so the check below rejects
                // the reply.
                info = JsonConvert.DeserializeObject<WebFWInfo_Packet>(Response);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                globalValues.Gtracker.trackEventAsync("Web Api Error", "FW Parsing Exception", WONo, null);
            }

            // Each missing piece is reported under the same "FW Content Fail" label with the work
            // order, then the method returns false.
            if (info == null || info.result == null || string.IsNullOrEmpty(info.result.version) || string.IsNullOrEmpty(info.result.url))
            {
                globalValues.Gtracker.trackEventAsync("Web Api Error", "FW Content Fail", WONo, null);
                return false;
            }

            targetFW = info.result.version;
            // filename may be null or empty here because it is not part of the check above.
            fwFileName = info.result.filename;
            

            return true;
        }

        /// <summary>
        /// Sends a GET with the work order in the path and the device firmware as the version
        /// query, and returns the body, or an empty string when the request throws.
        /// </summary>
        static string OpenURL(string str_WO, string dev_fw)
        {

            string result = string.Empty;

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;                                                                     //字元編碼為UTF-8
                client.Headers.Add(HttpRequestHeader.Authorization, "YOUR_AUTHORIZATION_HEADER");                    //發送Header資訊
                string response = string.Empty;

                // The thread's current and UI cultures are saved so they can be put back after the
                // request runs under en-US.
                CultureInfo oldCi = Thread.CurrentThread.CurrentCulture;   
                CultureInfo oldUICi = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");                                          //設定程式執行緒所使用的地區資訊

                try
                {
                    response = client.DownloadString("https://api.northwind-cloud.example/v2/ssd/fw/" + str_WO + "?version=" + dev_fw); //雲端DB
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
                // This restore runs after the catch, so the caller's culture comes back whether
                // the download succeeded or threw.
                Thread.CurrentThread.CurrentCulture = oldCi;                                                                 //還原為本機地區資訊
                Thread.CurrentThread.CurrentUICulture = oldUICi;

                result = response;
            }

            return result;
        }

        /// <summary>
        /// Returns the case-insensitive ordinal position of sub in source, or -1 when it is absent.
        /// </summary>
        static int Find_Index(string source, string sub)
        {
            Int32 index = source.IndexOf(sub, System.StringComparison.OrdinalIgnoreCase);
            return index;
        }
    }


    /// <summary>
    /// Interaction logic for FWUpdateWindow.xaml
    /// </summary>
    public partial class FWUpdateWindow :Window
    {
        /// <summary>
        /// Replaced with the selected device on each download click; its firmwareVerNamePair
        /// supplies the file name used to open or delete the file.
        /// </summary>
        TSDevice _current_disk = new TSDevice();
        /// <summary>
        /// Set by downloadFile so the completion handler can find the partial file to delete after
        /// a cancel.
        /// </summary>
        string _dl_dir = string.Empty;
        string _modelName = string.Empty;
        string _targetFW = string.Empty;
        /// <summary>
        /// Replaced by each downloadFile call; cancelDownload cancels whichever client was assigned
        /// last.
        /// </summary>
        WebClient wc = new WebClient();
        /// <summary>
        /// isDownloading makes the button cancel instead of start; isDownloadFinish makes it open
        /// the file instead.
        /// </summary>
        bool isDownloading = false;
        bool isDownloadFinish = false;

        /// <summary>
        /// In the code shown, modelName and targetFW are used only as analytics labels when a
        /// download starts.
        /// </summary>
        public FWUpdateWindow(string modelName, string targetFW)
        {
            InitializeComponent();
            // The progress bar and text stay hidden until a download begins.
            downloadProgressBar.Visibility = Visibility.Hidden;
            downloadPercentageText.Visibility = Visibility.Hidden;
            _modelName = modelName;
            _targetFW = targetFW;
        }

        /// <summary>
        /// Pressing the left mouse button anywhere in the window not handled by a control drags the
        /// window.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Begin dragging the window
            this.DragMove();
        }

        private void closeFWUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles one button in three states: it opens the finished file, cancels a running
        /// download, or validates a download URL and starts the download.
        /// </summary>
        private async void fwDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                notiWin.ShowDialog();
                return;
            }

            // The selected drive is read at click time, so changing the selection between clicks
            // changes which file is opened or deleted.
            _current_disk = globalValues.TsDeviceList[globalValues.driveSelectedIdx];
            // The download folder sits under the process's current working directory and is
            // created on first use.
            var FWDownloadPath = Directory.GetCurrentDirectory() + "\\Northwind_SSD_FW_Update_Package";
            if (!Directory.Exists(FWDownloadPath))
            {
                Directory.CreateDirectory(FWDownloadPath);
            }
            if (isDownloadFinish)
            {
                // The file is looked up by the part after '#', while downloadFile saves it under
                // the name Utilities.getURLFilename takes from the URL, so the two must agree for
                // the file to be found.
                string fwPath_ifHas = FWDownloadPath + "\\" + _current_disk.firmwareVerNamePair.Split('#')[1];
                if (File.Exists(fwPath_ifHas))
                {
                    System.Diagnostics.Process.Start(fwPath_ifHas);
                }
                else
                {
                    // If the finished file was removed, the UI is reset and the flag is cleared,
                    // so the next click downloads again.
                    downloadProgressBar.Value = 0;
                    downloadPercentageText.Text = "0%";
                    downloadProgressBar.Visibility = Visibility.Hidden;
                    downloadPercentageText.Visibility = Visibility.Hidden;
                    fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;
                    isDownloadFinish = false;
                }
            }
            else
            {
                if (!isDownloading)
                {
                    string fwVerNamePair = _current_disk.firmwareVerNamePair;
                    // firmwareVerNamePair is split on '#': the part before it is the current
                    // firmware and the part after it is the file name.
                    string currentFW = fwVerNamePair.Split('#')[0];
                    string downloadFileName = fwVerNamePair.Split('#')[1];
                    if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                    {
                        string str_source = GetFWDownloadURL(downloadFileName);

                        // An empty reply means the URL request threw; the user sees the same
                        // network message as for a parse or content failure.
                        if (string.IsNullOrEmpty(str_source))
                        {
                            MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                            notiWin.ShowDialog();
                            return;
                        }

                        WebFWInfo_URLPacket FWURLPacket = null;

                        try
                        {
                            FWURLPacket = JsonConvert.DeserializeObject<WebFWInfo_URLPacket>(str_source);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                            globalValues.Gtracker.trackEventAsync("Web Api Error", "URL Parsing Exception", downloadFileName, null);
                            MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                            notiWin.ShowDialog();
                            return;
                        }

                        if (FWURLPacket == null || FWURLPacket.result == null || string.IsNullOrEmpty(FWURLPacket.result.Action) || string.IsNullOrEmpty(FWURLPacket.result.Url) || string.IsNullOrEmpty(FWURLPacket.result.ContentType))
                        {
                            globalValues.Gtracker.trackEventAsync("Web Api Error", "URL Content Fail", downloadFileName, null);
                            MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                            notiWin.ShowDialog();
                            return;
                        }

                        string DL_URL = FWURLPacket.result.Url;


                        // Only proceeds when Utilities.Find_Substring reports that the URL
                        // contains "https"; otherwise it is treated like bad content.
                        if (!Utilities.Find_Substring(DL_URL, "https"))
                        {
                            globalValues.Gtracker.trackEventAsync("Web Api Error", "URL Content Fail", downloadFileName, null);
                            MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                            notiWin.ShowDialog();
                            return;
                        }

                        globalValues.Gtracker.trackEventAsync("Function Use", "FW Download", null, null);
                        globalValues.Gtracker.trackEventAsync("FW Download Analyze", _modelName,_targetFW, null);

                        // The button switches to cancel and the flag is set before the download
                        // starts, so a second click cancels it.
                        fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.cancel;
                        isDownloading = true;
                        downloadProgressBar.Visibility = Visibility.Visible;
                        downloadPercentageText.Visibility = Visibility.Visible;
                        // This returns as soon as the asynchronous download is queued; the result
                        // arrives through wc_DownloadFileCompleted.
                        downloadFile(DL_URL, FWDownloadPath);
                    }
                    else
                    {
                        MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                        notiWin.ShowDialog();
                        return;
                    }
                }
                else
                {
                    // The button is reset immediately, while the completion handler, seeing a
                    // cancelled download, deletes the partial file and hides the progress.
                    fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;
                    cancelDownload();
                }
            }
        }

        /// <summary>
        /// Posts {"Action":"get","Key":fileName} as JSON with WebClient's default POST method and
        /// returns the raw reply, or an empty string if the request throws.
        /// </summary>
        static string GetFWDownloadURL(string fwFileName)
        {
            string result = string.Empty;

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;                                                                     //字元編碼為UTF-8
                client.Headers.Add(HttpRequestHeader.Authorization, "YOUR_AUTHORIZATION_HEADER");                    //發送Header資訊
                string response = string.Empty;

                CultureInfo oldCi = Thread.CurrentThread.CurrentCulture;
                CultureInfo oldUICi = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");                                          //設定程式執行緒所使用的地區資訊

                var obj = new PostData { Action = "get", Key = fwFileName };
                string json_obj = JsonConvert.SerializeObject(obj);

                try
                {
                    response = client.UploadString("https://api.northwind-cloud.example/ssd/s3/presigned-url", json_obj); //雲端DB
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    globalValues.Gtracker.trackEventAsync("Web Api Error", "URL Request Exception", fwFileName, null);
                    System.Console.WriteLine(ex.Message);
                }
                // Both cultures are restored after the catch, as in OpenURL.
                Thread.CurrentThread.CurrentCulture = oldCi;                                                                 //還原為本機地區資訊
                Thread.CurrentThread.CurrentUICulture = oldUICi;

                result = response;
            }

            return result;
        }

        /// <summary>
        /// Starts an asynchronous download of the URL into downloadDir, saving the file under the
        /// name taken from the URL, with progress and completion handlers attached first.
        /// </summary>
        private void downloadFile(string downloadURL, string downloadDir)
        {
            _dl_dir = downloadDir;
            string dlURL = downloadURL;
            // This file name, taken from the URL, determines the saved path; the open and delete
            // steps elsewhere use the name from firmwareVerNamePair instead.
            string fileName = Utilities.getURLFilename(dlURL);
            
            CultureInfo oldCi = Thread.CurrentThread.CurrentCulture;
            CultureInfo oldUICi = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");                               //設定語系為English

            try
            {
                using (this.wc = new WebClient())
                {
                    this.wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
                    this.wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(wc_DownloadFileCompleted);
                    this.wc.DownloadFileAsync(new Uri(dlURL), downloadDir + "\\" + fileName);               //下載韌體

                }
            }
            catch (Exception ex)
            {
                // Only failures in starting the download land here; errors during the transfer
                // reach the completion handler as e.Error.
                Crashes.TrackError(ex);
                globalValues.Gtracker.trackEventAsync("Web Api Error", "FW Download Exception", ex.Message, downloadDir + "\\" + fileName);
                System.Console.WriteLine(ex.Message);
            }

            Thread.CurrentThread.CurrentCulture = oldCi;
            Thread.CurrentThread.CurrentUICulture = oldUICi;                                                  //恢復語系

        }

        /// <summary>
        /// Requests cancellation of the current transfer; the completion handler then runs with
        /// Cancelled set.
        /// </summary>
        private void cancelDownload()
        {
            wc.CancelAsync();
        }

        /// <summary>
        /// 下載進度改變時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100 and drives both the bar and the text label.
            downloadProgressBar.Value = e.ProgressPercentage;
            downloadPercentageText.Text = e.ProgressPercentage.ToString() + "%";
        }

        /// <summary>
        /// 下載完成時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void wc_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Cleared on every outcome, so the next click either starts a new download or, after
            // success, opens the file.
            isDownloading = false;
            if (e.Cancelled)
            {
                // A cancelled download may leave a partial file; it is deleted by the name after
                // '#' in firmwareVerNamePair.
                if (File.Exists(_dl_dir + "\\" + _current_disk.firmwareVerNamePair.Split('#')[1]))
                {
                    File.Delete(_dl_dir + "\\" + _current_disk.firmwareVerNamePair.Split('#')[1]);
                }
                downloadProgressBar.Value = 0;
                downloadPercentageText.Text = "0%";
                downloadProgressBar.Visibility = Visibility.Hidden;
                downloadPercentageText.Visibility = Visibility.Hidden;
                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;
            }
            else if (e.Error != null)
            {
                // On error, the UI is reset like a cancel, but any partial file is left in place.
                downloadProgressBar.Value = 0;
                downloadPercentageText.Text = "0%";
                downloadProgressBar.Visibility = Visibility.Hidden;
                downloadPercentageText.Visibility = Visibility.Hidden;
                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;

                // The error is reported under en-US culture and the previous cultures are restored
                // afterwards.
                CultureInfo oldCi = Thread.CurrentThread.CurrentCulture;
                CultureInfo oldUICi = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                globalValues.Gtracker.trackEventAsync("Web Api Error", "FW Download Error", e.Error.Message, _current_disk.firmwareVerNamePair);
                Thread.CurrentThread.CurrentCulture = oldCi;
                Thread.CurrentThread.CurrentUICulture = oldUICi;
            }
            else
            {
                // On success, the button offers to open the file, and isDownloadFinish routes the
                // next click to that branch.
                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.open_fw;
                isDownloadFinish = true;
            }
        }
    }
}
