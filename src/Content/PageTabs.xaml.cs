/*
 * Hosts the main tab bar. The constructor trims the tabs by tool type and by which settings files
 * sit beside the assembly. Each tab change records the page in global_var, highlights that tab and
 * disables the tab control until a BackgroundWorker completes. The completion handlers run on the
 * UI thread, broadcast the registered WM_CloneBootUp message and re-enable the tabs, either
 * directly or through TabEnable_LayoutUpdated. The first source change after construction takes
 * its own path and paints the start page chosen in the constructor after a one-second delay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using SSDScopeApp.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;
using System.Reflection;

namespace SSDScopeApp.Content
{
    /// <summary>
    /// Interaction logic for PageTabs.xaml
    /// </summary>
    public partial class PageTabs : UserControl
    {
        /// <summary>
        /// Field initializers, including AppPath and the registered message ID, run before this
        /// body, so the file checks below can already use AppPath.
        /// </summary>
        public PageTabs()
        {
            // Makes the next non-null SelectedSourceChanged take the delayed first-show path
            // instead of the per-page branches.
            firstTimeToShow = true;
            InitializeComponent();
            lockClonePageBW.DoWork += new DoWorkEventHandler(lockClonePageBW_DoWork);
            lockClonePageBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(lockClonePageBW_RunWorkerCompleted);
            lockPageBW.DoWork += new DoWorkEventHandler(lockPageBW_DoWork);
            lockPageBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(lockPageBW_RunWorkerCompleted);
            firstTimeToShowBW.DoWork += new DoWorkEventHandler(firstTimeToShowBW_DoWork);
            firstTimeToShowBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(firstTimeToShowBW_RunWorkerCompleted);


            // Default start tab. SelectStartPage may replace both values in the Pro live-demo
            // case, and firstTimeToShowBW_RunWorkerCompleted paints whatever they hold.
            start_page_link = StatusLink;
            start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-Status-H.png";

            // Any toolType other than these two strings leaves all seven links in place. Removed
            // links remain fields, so ui_clean_Tab_color can still set them.
            if (global_var.toolType == "SSD_Scope")
            {

                ModernTabControl.Links.Remove(RemoteLink);
                ModernTabControl.Links.Remove(HWPurgeLink);


                // With market_services.ini present, only Status and Market remain of the seven
                // links, because Remote and HW Purge are already gone; without it, Market is
                // dropped instead.
                if (System.IO.File.Exists(AppPath + @"\market_services.ini"))
                {
                    ModernTabControl.Links.Remove(ToolsLink);
                    ModernTabControl.Links.Remove(CloneLink);
                    ModernTabControl.Links.Remove(UpdateLink);
                }
                else
                {
                    ModernTabControl.Links.Remove(MarketLink);
                }

            }
            else if (global_var.toolType == "SSD_Scope_Pro")
            {
                ModernTabControl.Links.Remove(RemoteLink);
                ModernTabControl.Links.Remove(UpdateLink);
                ModernTabControl.Links.Remove(MarketLink);
                string sStart_page;
                // Live-demo mode takes the start page and DevLock from LiveDemoSettings.ini and
                // keeps HW Purge. SelectStartPage runs before SelectedSource is set because it
                // also fills start_page_link and start_page_icon_path.
                if (System.IO.File.Exists(AppPath + @"\LiveDemoSettings.ini"))
                {
                    sStart_page = SelectStartPage();
                    Find_test_drive();
                    ModernTabControl.SelectedSource = new Uri(sStart_page, UriKind.RelativeOrAbsolute);
                }
                else
                {
                    ModernTabControl.Links.Remove(HWPurgeLink);
                }
            }
        }

        /// <summary>
        /// Passing this handle to PostMessage delivers the message to every top-level window,
        /// including those of other processes.
        /// </summary>
        private const int HWND_BROADCAST = 0xFFFF;
        [DllImport("User32.dll")]
        private static extern int SendMessage(
         IntPtr hWnd,
         uint Msg,
         int wParam,
         IntPtr lParam);
        [DllImport("User32.dll")]
        private static extern int PostMessage(
           IntPtr hWnd,
           uint Msg,
           int wParam,
           IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);
        // Get a system-wide message ID for the string `WM_CloneBootUp`  
        // The API returns an ID that is unique system-wide.  
        private uint mMessage_Clone = RegisterWindowMessage("WM_CloneBootUp");
        /// <summary>
        /// These strings are compared with e.Source.ToString() in SelectedSourceChanged, so a
        /// link's source must equal one exactly, spaces included, for its branch to run.
        /// </summary>
        private const string StatusUrl = "/Pages/Status/Status.xaml";
        private const string ToolsUrl = "/Pages/Tools/Tools.xaml";
        private const string CloneUrl = "/Pages/Clone/Clone.xaml";
        private const string UpdateUrl = "/Pages/FW Update/FWUpdatePage.xaml";
        private const string MarketUrl = "/Pages/Market/MarketServicesPage.xaml";
        private const string RemoteUrl = "/Pages/Remote/RemotePage.xaml";
        private const string HWPurgeUrl = "/Pages/HW_Purge/HWPurgePage.xaml";
        private FirstFloor.ModernUI.Presentation.Link start_page_link = null;

        /// <summary>
        /// Directory of the executing assembly; every .ini file checked or read here is looked up
        /// beside it.
        /// </summary>
        private string AppPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private string start_page_icon_path = "";
        Common.Common_Function common = new Common.Common_Function();
        /// <summary>
        /// Read only by TabEnable_LayoutUpdated when cloneWorkingFlag is 0; the Clone branch sets
        /// it to true.
        /// </summary>
        bool lockFlag = true;
        /// <summary>
        /// Each DoWork runs on a pool thread, and RunWorkerCompleted comes back on the UI thread
        /// that started it, which is where the tab control is touched.
        /// </summary>
        BackgroundWorker lockClonePageBW = new BackgroundWorker();
        BackgroundWorker firstTimeToShowBW = new BackgroundWorker();
        BackgroundWorker lockPageBW = new BackgroundWorker();
        bool firstTimeToShow = false;
        /// <summary>
        /// Every branch except Market and the fall-through disables the tab control and starts a
        /// worker whose completion handler decides when it is enabled again. Highlighting always
        /// clears all tabs first, so only one appears active.
        /// </summary>
        private void ModernTabControl_SelectedSourceChanged_1(object sender, FirstFloor.ModernUI.Windows.Controls.SourceEventArgs e)
        {
            // TabClick_LayoutUpdated sets the source to null before restoring it, and that
            // intermediate change ends here.
            if (e.Source == null)
            {
                return;
            }
            string url = e.Source.ToString();

            // The first change only starts the delayed worker. It neither sets selectedPage nor
            // highlights a tab; firstTimeToShowBW_RunWorkerCompleted does the painting from
            // start_page_link.
            if (firstTimeToShow == true)
            {
                global_var.cloneFlag = false;
                this.ModernTabControl.IsEnabled = false;
                firstTimeToShow = false;
                firstTimeToShowBW.RunWorkerAsync();
            }
            else if (url == StatusUrl)         
            {
                global_var.selectedPage = PageType.Status;
                global_var.cloneFlag = false;
                this.ModernTabControl.IsEnabled = false;
                // lockPageBW has an empty DoWork, so completion follows almost at once.
                // RunWorkerAsync throws InvalidOperationException while the worker is busy, and
                // the disabled tab control keeps user clicks out until then.
                lockPageBW.RunWorkerAsync();
                ui_clean_Tab_color();
                ui_draw_Tab_color(StatusLink, "/Images/SSDSCOPE-MEAU-ICON-Status-H.png");

            }
            else if (url == ToolsUrl)
            {
                global_var.selectedPage = PageType.Tools;
                global_var.cloneFlag = false;
                this.ModernTabControl.IsEnabled = false;
                lockPageBW.RunWorkerAsync();
                ui_clean_Tab_color();
                ui_draw_Tab_color(ToolsLink, "/Images/SSDSCOPE-MEAU-ICON-Tools-H.png");

            }
            else if (url == CloneUrl)
            {
                global_var.selectedPage = PageType.Clone;
                // Clone is the only page whose completion broadcasts wParam 1, and that happens
                // only after lockClonePageBW sees cloneCompleteFlag turn true; clearing the flag
                // here stops a stale true from ending that wait at once.
                lockFlag = true;
                this.ModernTabControl.IsEnabled = false;
                global_var.cloneFlag = true;
                global_var.cloneCompleteFlag = false;
                lockClonePageBW.RunWorkerAsync();

                ui_clean_Tab_color();
                // set color for this link when it is active
                ui_draw_Tab_color(CloneLink, "/Images/SSDSCOPE-MEAU-ICON-System Clone-H.png");
            }
            else if (url == UpdateUrl)
            {
                global_var.selectedPage = PageType.Update;
                global_var.cloneFlag = false;
                this.ModernTabControl.IsEnabled = false;
                lockPageBW.RunWorkerAsync();

                // set color for this link when it is active
                ui_clean_Tab_color();
                ui_draw_Tab_color(UpdateLink, "/Images/SSDSCOPE-MEAU-ICON-FW Upate-H.png");
                // Raised on each visit to the update page and never cleared in this class.
                global_var.switchToUpdatePageFlag = true;
            }
            else if (url == MarketUrl)
            {
                // Market starts no worker and leaves the tab control enabled, unlike the other
                // pages.
                ui_clean_Tab_color();
                // set color for this link when it is active
                ui_draw_Tab_color(MarketLink, "/Images/SSDSCOPE-MEAU-ICON-Tools-H.png");
                global_var.selectedPage = PageType.Market;
                global_var.cloneFlag = false;
            }
            else if (url == RemoteUrl)
            {
                // set color for this link when it is active
                global_var.cloneFlag = true;
                // Remote sets cloneFlag like Clone, but it leaves selectedPage unchanged and uses
                // lockPageBW, so its completion broadcasts wParam 0.
                this.ModernTabControl.IsEnabled = false;
                lockPageBW.RunWorkerAsync();
                ui_clean_Tab_color();
                ui_draw_Tab_color(RemoteLink, "/Images/SSDSCOPE-MEAU-ICON-REMOTE-H.png");

            }
            else if (url == HWPurgeUrl)
            {
                global_var.selectedPage = PageType.HWPurge;
                global_var.cloneFlag = false;
                this.ModernTabControl.IsEnabled = false;
                lockPageBW.RunWorkerAsync();
                ui_clean_Tab_color();
                // set color for this link when it is active
                ui_draw_Tab_color(HWPurgeLink, "/Images/SSDSCOPE-MEAU-ICON-HWPURGE-H.png");

            }
            else
            {
                // Any other source only clears cloneFlag, with no highlight change and no worker.
                global_var.cloneFlag = false;
            }
        }
        /// <summary>
        /// Polls once per second for the clone-complete signal, clears it for the next run, waits
        /// a further 3 s, then up to about 10 s more for a clone process, before unlocking.
        /// </summary>
        private void lockClonePageBW_DoWork(object sender, DoWorkEventArgs e)
        {
            // There is no timeout here: the worker, and so the disabled tab control, waits until
            // cloneCompleteFlag is set elsewhere. Sleeping happens on a pool thread, so the UI
            // stays responsive.
            while (global_var.cloneCompleteFlag == false)
            {
                Thread.Sleep(1000);
            }
            // Reset so that the next visit to Clone waits for a fresh completion.
            global_var.cloneCompleteFlag = false;
            Thread.Sleep(3000);

            bool ret = false;
            // It stops as soon as either clone process exists; otherwise it gives up after 10
            // checks, about 10 s.
            for (int i = 0; ret == false && i < 10; i++)
            {
                ret = common.IsProcessExist("TSClone32");
                if (ret == true) return;
                
                ret = common.IsProcessExist("TSClone64");
                if (ret == true) return;
                Thread.Sleep(1000);
                
            }
        }

        /// <summary>
        /// Runs whether DoWork found a clone process or gave up. wParam 1 distinguishes this
        /// broadcast from the 0 sent by lockPageBW_RunWorkerCompleted. Tabs are enabled directly,
        /// bypassing the cloneWorkingFlag rules in TabEnable_LayoutUpdated.
        /// </summary>
        private void lockClonePageBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            PostMessage((IntPtr)HWND_BROADCAST, mMessage_Clone, 1, IntPtr.Zero);
            this.ModernTabControl.IsEnabled = true;
        }



        /// <summary>
        /// Does nothing, so the worker serves only to run lockPageBW_RunWorkerCompleted on the UI
        /// thread shortly after a tab change.
        /// </summary>
        private void lockPageBW_DoWork(object sender, DoWorkEventArgs e)
        {
            
        }

        /// <summary>
        /// Unlike the clone path, re-enabling is left to TabEnable_LayoutUpdated, so the tab
        /// control can stay disabled after this broadcast.
        /// </summary>
        private void lockPageBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            PostMessage((IntPtr)HWND_BROADCAST, mMessage_Clone, 0, IntPtr.Zero);

            TabEnable_LayoutUpdated();
        }

        /// <summary>
        /// The one-second sleep delays painting the start tab and evaluating tab enablement after
        /// the first navigation.
        /// </summary>
        private void firstTimeToShowBW_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(1000);
        }

        private void firstTimeToShowBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ui_clean_Tab_color();
            ui_draw_Tab_color(start_page_link, start_page_icon_path);
            TabEnable_LayoutUpdated();
        }

        /// <summary>
        /// Setting SelectedSource to null and back makes the page-change handler run again for the
        /// current page. The null pass returns early, and the second pass repeats that page's
        /// branch and restarts its worker.
        /// </summary>
        public void TabClick_LayoutUpdated()
        {
            Uri current_tab_uri = ModernTabControl.SelectedSource;
            ModernTabControl.SelectedSource = null;
            ModernTabControl.SelectedSource = current_tab_uri;
        }

        /// <summary>
        /// Values of cloneWorkingFlag other than 0, 1 and 3, such as the 2 set below, leave the tab
        /// control as it is. This is called from the lockPageBW and first-show completion handlers.
        /// </summary>
        public void TabEnable_LayoutUpdated()
        {
            //when cloneWorkingFlag==1, then we need to trigger the event when switch page
            if (global_var.cloneWorkingFlag == 1 )
            {
                global_var.cloneWorkingFlag = 2;
                this.ModernTabControl.IsEnabled = false;
                GoogleTrackEvent();
            }
            //when cloneWorkingFlag==3, reset it and enable tab control.
            else if (global_var.cloneWorkingFlag == 3)
            {
                global_var.cloneWorkingFlag = 0;
                this.ModernTabControl.IsEnabled = true;
            }
            else  if (global_var.cloneWorkingFlag == 0)
            {
                // Tabs stay disabled while lockMSG names erase, HW Purge, sequence testing, quick
                // scan or full scan. Otherwise they are enabled if lockFlag is false or lockMSG is
                // empty. For example, lockFlag true with any other lockMSG text leaves IsEnabled
                // unchanged, which after a tab change means disabled.
                if (global_var.lockMSG == SSDScopeApp.Resources.Resources.erase || global_var.lockMSG == "HW Purge" || global_var.lockMSG == SSDScopeApp.Resources.Resources.lbl_sequence_testing || global_var.lockMSG == SSDScopeApp.Resources.Resources.quick_scan || global_var.lockMSG == SSDScopeApp.Resources.Resources.full_scan)
                {
                    this.ModernTabControl.IsEnabled = false;
                }
                else if (lockFlag == false)
                {
                    this.ModernTabControl.IsEnabled = true;
                }

                else if (global_var.lockMSG == "")
                {
                    this.ModernTabControl.IsEnabled = true;
                }

                //no clone in RAID case
                if (global_var.phy_disk == "RAID")
                {
                    // This runs on every call with cloneWorkingFlag 0, so CloneLink goes as soon
                    // as phy_disk reads RAID, and nothing in this class puts it back.
                    ModernTabControl.Links.Remove(CloneLink);
                }
            }
            
        }


       /// <summary>
       /// Sends at most one tracking event, and flag values 5 and 7 choose the label. Both together
       /// give Func_SystemClone_OSExt, either one alone gives its own label, and neither sends
       /// nothing.
       /// </summary>
       private void GoogleTrackEvent()
        {
            if (global_var.cloneOSOnlyFlag == 5 && global_var.cloneExtendDiskFlag == 7)
            {
                global_var.Gtracker.trackEventAsync(Category.Function_Use, Action.Func_SystemClone, Label.Func_SystemClone_OSExt);
            }
            else if (global_var.cloneOSOnlyFlag == 5)
            {
                global_var.Gtracker.trackEventAsync(Category.Function_Use, Action.Func_SystemClone, Label.Func_SystemClone_OS);
            }
            else if (global_var.cloneExtendDiskFlag == 7)
            {
                global_var.Gtracker.trackEventAsync(Category.Function_Use, Action.Func_SystemClone, Label.Func_SystemClone_Ext);
            }
        }

        /// <summary>
        /// Returns the URL for the StartPage value in LiveDemoSettings.ini and, as a side effect,
        /// sets start_page_link and start_page_icon_path to match it.
        /// </summary>
        private string SelectStartPage()
        {
            string return_value = "";
            Ini.IniFile myIni = new Ini.IniFile();
            // A missing or non-numeric value leaves pgType at 0, which falls to the Status
            // default.
            int.TryParse(myIni.IniReadValue("DataPrepare", "StartPage", (AppPath + @"\LiveDemoSettings.ini")), out int pgType);

            switch (pgType)
            {
                case (int)PageType.Status:
                    return_value = StatusUrl;
                    start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-Status-H.png";
                    start_page_link = StatusLink;
                    break;
                case (int)PageType.Tools:
                    return_value = ToolsUrl;
                    start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-Tools-H.png";
                    start_page_link = ToolsLink;
                    break;
                case (int)PageType.Clone:
                    return_value = CloneUrl;
                    start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-System Clone-H.png";
                    start_page_link = CloneLink;
                    break;
                // Cases 4 and 5 are literals, not PageType values, since in PageType Update is 4
                // and Market is 5. StartPage=5 opens HW Purge, while 6, which is PageType.HWPurge,
                // falls to the default.
                case 4:
                    return_value = RemoteUrl;
                    start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-REMOTE-H.png";
                    start_page_link = RemoteLink;
                    break;
                case 5:
                    return_value = HWPurgeUrl;
                    start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-HWPURGE-H.png";
                    start_page_link = HWPurgeLink;
                    break;
                default:
                    return_value = StatusUrl;
                    start_page_icon_path = "/Images/SSDSCOPE-MEAU-ICON-Status-H.png";
                    start_page_link = StatusLink;
                    break;
            }
            
            return return_value;
        }
        /// <summary>
        /// Resets all seven links, removed ones included, to white text, no tab colour and their
        /// plain icons. Any exception, such as one from loading an image, is swallowed, which
        /// leaves the links after the failing line as they were.
        /// </summary>
        private void ui_clean_Tab_color()
        {
            try
            {
                StatusLink.DisplayNameColor = "White";
                ToolsLink.DisplayNameColor = "White";
                CloneLink.DisplayNameColor = "White";
                UpdateLink.DisplayNameColor = "White";
                MarketLink.DisplayNameColor = "White";
                RemoteLink.DisplayNameColor = "White";
                HWPurgeLink.DisplayNameColor = "White";

                StatusLink.TabSelectColor = "";
                ToolsLink.TabSelectColor = "";
                CloneLink.TabSelectColor = "";
                UpdateLink.TabSelectColor = "";
                MarketLink.TabSelectColor = "";
                RemoteLink.TabSelectColor = "";
                HWPurgeLink.TabSelectColor = "";

                System.Uri uri1 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-Status.png", System.UriKind.Relative);
                StatusLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri1);
                System.Uri uri2 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-Tools.png", System.UriKind.Relative);
                ToolsLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri2);
                System.Uri uri3 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-System Clone.png", System.UriKind.Relative);
                CloneLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri3);
                System.Uri uri4 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-FW Upate.png", System.UriKind.Relative);
                UpdateLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri4);
                System.Uri uri5 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-Tools.png", System.UriKind.Relative);
                MarketLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri5);
                System.Uri uri6 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-REMOTE.png", System.UriKind.Relative);
                RemoteLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri6);
                System.Uri uri7 = new System.Uri("/Images/SSDSCOPE-MEAU-ICON-HWPURGE.png", System.UriKind.Relative);
                HWPurgeLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri7);
            }

            catch
            {
            }

        }
        /// <summary>
        /// Gives one link the #FFBF1D2E text and tab colour and the given "-H" icon. Callers run
        /// ui_clean_Tab_color first, so only this tab looks active. A null link throws inside the
        /// try and is ignored.
        /// </summary>
        private void ui_draw_Tab_color(FirstFloor.ModernUI.Presentation.Link page_link, string icon_path)
        {
            try
            {
                page_link.DisplayNameColor = "#FFBF1D2E";

                page_link.TabSelectColor = "#FFBF1D2E";
                System.Uri uri = new System.Uri(icon_path, System.UriKind.Relative);
                page_link.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Stores the DevLock string from the live-demo settings file in global_var.DevLock; only
        /// the constructor's live-demo branch calls it.
        /// </summary>
        private void Find_test_drive()
        {
            Ini.IniFile myIni = new Ini.IniFile();
            global_var.DevLock = myIni.IniReadValue("DataPrepare", "DevLock", (AppPath + @"\LiveDemoSettings.ini"));
            
        }
    }

}
