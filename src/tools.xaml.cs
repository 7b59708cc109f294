/*
 * Runs the tools page, which shows loading panels over its drive info, TRIM and scan frames.
 * LayoutUpdated shows or hides those panels from the shared statusPageLoadingFlag. A background
 * worker started in the constructor cycles twelve frames into them through the Dispatcher every 50
 * ms.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for Tools.xaml
    /// </summary>
    public partial class Tools : UserControl
    {
        /// <summary>
        /// Toggled on each Loaded event, so only odd-numbered loads are tracked: the first load
        /// tracks and clears it, and the second only sets it back.
        /// </summary>
        private Boolean IsLoad = true;

        /// <summary>
        /// The worker loop returns only when it reads this as false.
        /// </summary>
        Boolean isLoadingAnimated = true;
        ImageSource[] loadingAnimateAry = new ImageSource[12];
        BackgroundWorker LoadingAnimateWorker_tools = new BackgroundWorker();

        public Tools()
        {
            InitializeComponent();
            
            for (int i = 0; i < 12; ++i)
            {
                loadingAnimateAry[i] =
                    new BitmapImage(
                        new Uri("/Images/loadingAnimate/loadingAnimate" + i.ToString() + ".png",
                                 UriKind.Relative));
            }

            LoadingAnimateWorker_tools.DoWork += LoadingAnimate_Dowork;
            LoadingAnimateWorker_tools.RunWorkerCompleted += LoadingAnimate_RunWorkerComplete;
            LoadingAnimateWorker_tools.WorkerSupportsCancellation = true;
            LoadingAnimateWorker_tools.RunWorkerAsync();                       //Start on loading thread
        }

        private void ToolsPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsLoad)
            {
                global_var.Gtracker.trackEventAsync(Category.View, Action.View_Tool, null, null);
                IsLoad = false;
            }
            else
            {
                IsLoad = true;
            }
        }

        private void LoadingAnimate_Dowork(Object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                for (int i = 0; i < 12; ++i)
                {
                    if (!(isLoadingAnimated)) return;
                    // Invoke waits for the UI thread, so the captured index i is still the frame
                    // being shown.
                    this.Dispatcher.Invoke(() =>
                    {
                        FrameDriveInfo.loadingPanelImg.Source = loadingAnimateAry[i];
                        FrameTRIM.loadingPanelImg.Source = loadingAnimateAry[i];
                        FrameScan.loadingPanelImg.Source = loadingAnimateAry[i];
                    });
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        private void UserControl_LayoutUpdated_1(object sender, EventArgs e)
        {
            // Reads the status page's loading flag, so this page shows its loading panels over the
            // same period; unlike the status page, this handler neither starts nor stops the
            // worker.
            if (global_var.statusPageLoadingFlag)
            {
                this.Dispatcher.Invoke(() => {
                    FrameDriveInfo.loadingPanel.Visibility = Visibility.Visible;
                    FrameTRIM.loadingPanel.Visibility = Visibility.Visible;
                    FrameScan.loadingPanel.Visibility = Visibility.Visible;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() => {
                    FrameDriveInfo.loadingPanel.Visibility = Visibility.Hidden;
                    FrameTRIM.loadingPanel.Visibility = Visibility.Hidden;
                    FrameScan.loadingPanel.Visibility = Visibility.Hidden;
                });
            }
        }

        private void LoadingAnimate_RunWorkerComplete(Object sender, RunWorkerCompletedEventArgs e)
        {

        }
    }
}
