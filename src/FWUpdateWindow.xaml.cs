/*
 * Downloads the firmware package for the currently selected drive and lets the user open it. One
 * button cycles through three states kept in isDownloading and isDownloadFinish: idle starts a
 * download, downloading cancels it, and finished launches the saved file. Starting a download
 * first POSTs the file name to the firmware service for a presigned URL, validates the JSON reply,
 * requires https, and then calls downloadFile. The WebClient events from downloadFile drive the
 * progress bar and, on completion, decide which state follows. The file name is the part after '#'
 * in the drive's firmwareVerNamePair, and failures are reported to AppCenter and the GA4 tracker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Net.NetworkInformation;
using Microsoft.AppCenter.Crashes;

namespace SSDScopeApp
{
    /// <summary>
    /// FWUpdateWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FWUpdateWindow : Window
    {
        /// <summary>
        /// Refreshed from globalValues on every download click. The completion handler reads its
        /// firmwareVerNamePair to find the file to delete after a cancel.
        /// </summary>
        TSDevice _current_disk = new TSDevice();
        /// <summary>
        /// Set by downloadFile and read by the completion handler to rebuild the saved file's path.
        /// </summary>
        string _dl_dir = string.Empty;
        string _modelName = string.Empty;
        string _targetFW = string.Empty;

        /// <summary>
        /// downloadFile replaces this with each new client, so cancelDownload targets the most
        /// recently started download.
        /// </summary>
        WebClient wc = new WebClient();
        /// <summary>
        /// Both flags false means idle. isDownloading is true from the start of a download until
        /// its completion event, and isDownloadFinish is true after a successful completion until
        /// the file turns out to be missing.
        /// </summary>
        bool isDownloading = false;
        bool isDownloadFinish = false;

        public FWUpdateWindow(string modelName, string targetFW)
        {
            InitializeComponent();
            downloadProgressBar.Visibility = Visibility.Hidden;
            downloadPercentageText.Visibility = Visibility.Hidden;

            _modelName = modelName;
            _targetFW = targetFW;
        }

        /// <summary>
        /// Starts a window drag when a left-button press reaches the window itself.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void closeFWUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void fwDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                notiWin.ShowDialog();
                return;
            }

            // Indexes the shared device list by the shared selection; an out-of-range
            // driveSelectedIdx throws here.
            _current_disk = globalValues.TsDeviceList[globalValues.driveSelectedIdx];

            // The package folder lives under the process's current working directory, which may
            // differ from the executable's folder. CreateDirectory runs only when the folder is
            // missing.
            string FWDownloadPath = Directory.GetCurrentDirectory() + @"\Galvonia_SSD_FW_Update_Package";
            if (!Directory.Exists(FWDownloadPath))
            {
                Directory.CreateDirectory(FWDownloadPath);
            }

            // In the finished state, the click launches the downloaded file if it is still there;
            // otherwise it resets the UI to idle so the next click downloads again.
            if (isDownloadFinish)
            {
                // Split('#')[1] needs at least one '#' in the pair; for "X1#pkg.zip" it gives
                // "pkg.zip". The file was saved under the name taken from the download URL, so
                // this lookup finds it only when the two names match.
                string fwPath_ifHas = FWDownloadPath + @"\" + _current_disk.firmwareVerNamePair.Split(new char[] { '#' })[1];
                if (File.Exists(fwPath_ifHas))
                {
                    Process.Start(fwPath_ifHas);
                }
                else
                {
                    downloadProgressBar.Value = 0;
                    downloadPercentageText.Text = "0%";
                    downloadProgressBar.Visibility = Visibility.Hidden;
                    downloadPercentageText.Visibility = Visibility.Hidden;
                    fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;

                    isDownloadFinish = false;
                }
                return;
            }

            // In the idle state the click starts a new download; the else branch cancels the one
            // in progress.
            if (!isDownloading)
            {
                string fwVerNamePair = _current_disk.firmwareVerNamePair;

                string currentFW = fwVerNamePair.Split(new char[] { '#' })[0];
                string downloadFileName = fwVerNamePair.Split(new char[] { '#' })[1];

                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    // An empty reply means the POST threw, and GetFWDownloadURL has already sent
                    // the telemetry for it.
                    string urlJson = GetFWDownloadURL(downloadFileName);
                    if (urlJson == "")
                    {
                        MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                        notiWin.ShowDialog();
                        return;
                    }


                    var urlInfo_pack = new WebFWInfo_URLPacket();

                    // A parse failure is shown to the user as the network-unavailable message and
                    // reported as URLParsingException.
                    try
                    {
                        urlInfo_pack = JsonConvert.DeserializeObject<WebFWInfo_URLPacket>(urlJson);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                        notiWin.ShowDialog();
                        globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.URLParsingException);
                        globalValues.parameters.Add(EventParameter.Reason, "Download File: " + downloadFileName);
                        globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
                        return;
                    }

                    // All three fields must be present, even though only Url is used below.
                    if (urlInfo_pack == null || urlInfo_pack.result == null || string.IsNullOrEmpty(urlInfo_pack.result.Action) || string.IsNullOrEmpty(urlInfo_pack.result.Url) || string.IsNullOrEmpty(urlInfo_pack.result.ContentType))
                    {
                        MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                        notiWin.ShowDialog();
                        globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.URLContentFail);
                        globalValues.parameters.Add(EventParameter.Reason, "Download File: " + downloadFileName);
                        globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
                        return;
                    }

                    string DL_URL = urlInfo_pack.result.Url;

                    // The download starts only when Utilities.Find_Substring reports "https" in
                    // the URL; otherwise the reply is reported as URLContentFail.
                    if (!Utilities.Find_Substring(DL_URL, "https"))
                    {
                        MessageWindow notiWin = new MessageWindow(SSDScopeApp.Resources.Resources.notify, SSDScopeApp.Resources.Resources.msg_network_not_available, "", "OK");
                        notiWin.ShowDialog();
                        globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.URLContentFail);
                        globalValues.parameters.Add(EventParameter.Reason, "Download File: " + downloadFileName);
                        globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
                        return;
                    }

                    // The state switches to downloading before the async download starts, so a
                    // second click cancels instead of starting another download.
                    fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.cancel;
                    isDownloading = true;

                    downloadProgressBar.Visibility = Visibility.Visible;
                    downloadPercentageText.Visibility = Visibility.Visible;
                    downloadFile(DL_URL, FWDownloadPath);

                    // Telemetry is sent right after the download starts, not after it finishes:
                    // first a Function event, then FWDownloadAnalytics with the model and target
                    // firmware given to the constructor.
                    globalValues.parameters.Add(EventParameter.Action, Action.FWDownload);
                    globalValues.GA4tracker.trackEventAsync(EventName.Function, ref globalValues.parameters);
                    globalValues.parameters.Add(EventParameter.Model, _modelName);
                    globalValues.parameters.Add(EventParameter.FWVersion, _targetFW);
                    globalValues.GA4tracker.trackEventAsync(EventName.FWDownloadAnalytics, ref globalValues.parameters);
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
                // The label is restored at once. wc_DownloadFileCompleted later sees Cancelled,
                // deletes the partial file and resets the progress display.
                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;
                cancelDownload();
            }
        }

        /// <summary>
        /// POSTs {"Action":"get","Key":fwFileName} as JSON to the service's presigned-URL path and
        /// returns the raw reply. If the request fails, it reports the exception and returns an
        /// empty string. The thread culture is held at en-US for the call and restored afterwards.
        /// </summary>
        private static string GetFWDownloadURL(string fwFileName)
        {
            string result_str = string.Empty;

            using (WebClient webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add(HttpRequestHeader.Authorization, "YOUR_API_AUTHORIZATION");

                string str_first = string.Empty;
                CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
                CultureInfo oldUICI = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                PostData tempPost = new PostData
                {
                    Action = "get",
                    Key = fwFileName
                };
                var jsonString = JsonConvert.SerializeObject(tempPost);

                try
                {
                    str_first = webClient.UploadString(FWUpdate.FWServiceURL + "ssd/s3/presigned-url", jsonString);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.URLRequestException);
                    globalValues.parameters.Add(EventParameter.Reason, fwFileName);
                    globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
                    Console.WriteLine(ex.Message);
                }

                Thread.CurrentThread.CurrentCulture = oldCI;
                Thread.CurrentThread.CurrentUICulture = oldUICI;

                result_str = str_first;
            }
            return result_str;
        }

        /// <summary>
        /// Starts the download and returns at once. The file is saved in downloadDir under the name
        /// Utilities.getURLFilename takes from the URL, and the outcome arrives through the two
        /// handlers registered here.
        /// </summary>
        private void downloadFile(string downloadURL, string downloadDir)
        {
            _dl_dir = downloadDir;

            string bURL = downloadURL;
            string url_filename = Utilities.getURLFilename(bURL);

            CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
            CultureInfo oldUICI = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

            try
            {
                // The new client is also stored in wc so that cancelDownload can reach it.
                using (WebClient webClient = wc = new WebClient())
                {
                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
                    wc.DownloadFileAsync(new Uri(bURL), downloadDir + @"\" + url_filename);
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while setting up the download, such as a malformed URI, land
                // here; transfer errors arrive in wc_DownloadFileCompleted.
                Crashes.TrackError(ex);
                globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.FWDownloadException);
                globalValues.parameters.Add(EventParameter.Reason, ex.Message + " " + downloadDir + @"\" + url_filename);
                globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
                Console.WriteLine(ex.Message);
            }

            Thread.CurrentThread.CurrentCulture = oldCI;
            Thread.CurrentThread.CurrentUICulture = oldUICI;
        }

        private void cancelDownload()
        {
            // CancelAsync ends the transfer by raising DownloadFileCompleted with Cancelled set,
            // and that handler does the cleanup.
            wc.CancelAsync();
        }


        /// <summary>
        /// WebClient raises this on the synchronization context that started the download, here the
        /// UI thread, so the controls can be set directly. ProgressPercentage runs from 0 to 100.
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            downloadProgressBar.Value = e.ProgressPercentage;
            downloadPercentageText.Text = e.ProgressPercentage.ToString() + "%";
        }

        /// <summary>
        /// Each download ends here once. Clearing isDownloading first lets the next click start
        /// over, and then the cancelled, failed or successful branch sets the UI.
        /// </summary>
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            isDownloading = false;
            if (e.Cancelled)
            {
                // Deletes the partial file by the name after '#', the same name the finished-state
                // click looks for.
                if (File.Exists(_dl_dir + @"\" + _current_disk.firmwareVerNamePair.Split(new char[] { '#' })[1]))
                {
                    File.Delete(_dl_dir + @"\" + _current_disk.firmwareVerNamePair.Split(new char[] { '#' })[1]);
                }

                downloadProgressBar.Value = 0;
                downloadPercentageText.Text = "0%";
                downloadProgressBar.Visibility = Visibility.Hidden;
                downloadPercentageText.Visibility = Visibility.Hidden;

                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;
            }
            else if (e.Error != null)
            {
                downloadProgressBar.Value = 0;
                downloadPercentageText.Text = "0%";
                downloadProgressBar.Visibility = Visibility.Hidden;
                downloadPercentageText.Visibility = Visibility.Hidden;

                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.download;

                CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
                CultureInfo oldUICI = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                Thread.CurrentThread.CurrentCulture = oldCI;
                Thread.CurrentThread.CurrentUICulture = oldUICI;

                // Failures are reported with the error message and the full firmwareVerNamePair as
                // the reason.
                globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.FWDownloadError);
                globalValues.parameters.Add(EventParameter.Reason, e.Error.Message + " " + _current_disk.firmwareVerNamePair);
                globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
            }
            else
            {
                // Success moves the window to the finished state, so the next click opens the file
                // instead of downloading it.
                fwDownloadBtn.Content = SSDScopeApp.Resources.Resources.open_fw;
                isDownloadFinish = true;
            }
        }
    }
}
