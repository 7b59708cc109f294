/*
 * Loads twelve loading-animation frames when the page is built and starts a background worker that
 * cycles them into FWUpdate.loadingPanelImg through the dispatcher. Each layout pass shows or
 * hides FWUpdate.loadingPanel according to global_var.statusPageLoadingFlag, and the worker loop
 * ends only when isLoadingAnimated becomes false.
 */
using System;
using System.IO.Compression;
using System.Management;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using System.Data.SQLite;
using System.Security.Cryptography;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for FWUpdatePage.xaml
    /// </summary>
    public partial class FWUpdatePage : UserControl
    {
        #region AnimateWorker
        BackgroundWorker LoadingAnimateWorker_status = new BackgroundWorker();

        bool isLoadingAnimated = true;
        /// <summary>
        /// The size of 12 matches the bounds of the loops that fill and play the frames.
        /// </summary>
        ImageSource[] loadingAnimateAry = new ImageSource[12];


        public FWUpdatePage()
        {
            InitializeComponent();
            for (int i = 0; i < 12; ++i)
            {
                // Frame i maps to a relative resource, so i = 3 loads loadingAnimate3.png.
                loadingAnimateAry[i] = new BitmapImage(new Uri("/Images/loadingAnimate/loadingAnimate"+i+".png", UriKind.Relative));
            }

            LoadingAnimateWorker_status.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadingAnimate_Dowork);
            LoadingAnimateWorker_status.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(LoadingAnimate_RunWorkerComplete);
            LoadingAnimateWorker_status.WorkerSupportsCancellation = true;
            // Animation starts as soon as the page is built.
            LoadingAnimateWorker_status.RunWorkerAsync();

        }

        private void UserControl_LayoutUpdated_1(object sender, EventArgs e)
        {
            // Runs on every layout pass, so the panel's visibility follows the flag.
            if (global_var.statusPageLoadingFlag)
            {
                Dispatcher.Invoke(new System.Action(() => { FWUpdate.loadingPanel.Visibility = Visibility.Visible; }));
            }
            else {
                Dispatcher.Invoke(new System.Action(() => { FWUpdate.loadingPanel.Visibility = Visibility.Hidden; }));
            }
        }

        private void LoadingAnimate_Dowork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                for (int i=0; i < 12; ++i)
                {
                    // Checked before each frame, so clearing the flag stops the animation within
                    // one 50 ms step.
                    if (!isLoadingAnimated) { return; }

                    // Invoke blocks until the UI thread runs the lambda, so the captured i is read
                    // before the loop advances it.
                    Dispatcher.Invoke(new System.Action(() => { FWUpdate.loadingPanelImg.Source = loadingAnimateAry[i]; })); //non-UI에서 UI 사용하기 위함.

                    // Twelve frames at 50 ms each make one 600 ms cycle.
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Nothing happens when the loop ends.
        /// </summary>
        private void LoadingAnimate_RunWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        #endregion

    }
}
