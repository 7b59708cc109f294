/*
 * Fills a chosen physical disk with test data for a hardware purge demo. After checking that the
 * disk is not the system disk and the user agrees, a BackgroundWorker wipes it and makes three
 * partitions sized 40%, 20% and 40% of its capacity. It then writes repeated copies of a byte
 * pattern to each partition until a random percentage of its free space is used. The completion
 * handler shows the split and the used space, and clears the shared lock message set at the start.
 * Settings come from an ini file beside the assembly and are read in the constructor; loading the
 * page, or a flag seen on layout update, resets the display to empty.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using FirstFloor.ModernUI.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for HWPurgeCapacity.xaml
    /// </summary>
    public partial class HWPurgeCapacity : UserControl
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDirectory([Out] StringBuilder lpBuffer, uint uSize);


        /// <summary>
        /// Runs partitioning and file writing off the UI thread; its completion handler runs back
        /// on the UI thread, so it may touch controls.
        /// </summary>
        private BackgroundWorker PreparePurgeBW = new BackgroundWorker();
        Common.Common_Function common = new Common.Common_Function();
        SecurityErase.EraseDisk DoErase = new SecurityErase.EraseDisk();
        Ini.IniFile ini = new Ini.IniFile();
        int random_burnin_ratio;
        /// <summary>
        /// Default of 100 * 1024 * 1024 bytes, replaced in the constructor by the ini size given in
        /// MB.
        /// </summary>
        int Pattern_Size = 104857600;
        /// <summary>
        /// Unmanaged copy of the pattern, allocated by Create_Pattern_In_Memory and freed by
        /// Prepare_test_file once it has been copied into a managed array.
        /// </summary>
        IntPtr Pattern_Buffer = IntPtr.Zero;
        /// <summary>
        /// Bounds of the random fill percentage, overridden from the ini file.
        /// </summary>
        int ratio_up_bound = 5;
        int ratio_low_bound = 1;
        string filePath = "";
        /// <summary>
        /// Drive letters of the three new partitions, set on the worker thread and read later by
        /// Prepare_test_file and the completion handler.
        /// </summary>
        String drive_partition1 = "";
        String drive_partition2 = "";
        String drive_partition3 = "";
        private string drvPNInfo = "";

        public HWPurgeCapacity()
        {
            this.InitializeComponent();
            PreparePurgeBW.DoWork += new DoWorkEventHandler(PreparePurgeBW_DoWork);
            PreparePurgeBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PreparePurgeBW_RunWorkerCompleted);
            filePath = Assembly.GetExecutingAssembly().Location;
            // Keeps the assembly's directory up to the last backslash and appends the ini name,
            // e.g. C:\App\x.exe becomes C:\App\LiveDemoSettings.ini.
            filePath = filePath.Substring(0, filePath.LastIndexOf("\\")) + "\\LiveDemoSettings.ini";
            ratio_up_bound = Convert.ToInt32(ini.IniReadValue("DataPrepare", "Percent_Up_bound", filePath));
            ratio_low_bound = Convert.ToInt32(ini.IniReadValue("DataPrepare", "Percent_Low_bound", filePath));
            int Pattern_Size_MB = Convert.ToInt32(ini.IniReadValue("DataPrepare", "Size_of_each_file_MB", filePath));
            // Converts MB to bytes, e.g. 100 gives 104857600.
            Pattern_Size = Pattern_Size_MB * 1024 * 1024;
        }

        private void PrepareBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the last character of the disk name is read as the disk number, e.g. a name
            // ending in 2 gives disk 2.
            string selectPhyDisk = global_var.phy_disk.Substring(global_var.phy_disk.Length - 1, 1);
            int phyDiskNum = Convert.ToInt16(selectPhyDisk);
            // A false result is treated as the system disk, and the purge is refused.
            bool checkSelectDisk = DoErase.Check_System(phyDiskNum);

            if (!checkSelectDisk)
            {
                ModernDialog.ShowMessage("The select disk is system disk. can not do this function.", SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OK);
                return;
            }

            MessageBoxResult Key = ModernDialog.ShowMessage("The partition and data on this disk will be destroied, are you sure to do ?", SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OKCancel);
            string KeyString = Key.ToString();
            if (KeyString == "OK")
            {
                // Sets the lock message and refreshes tab enabling before the work starts; the
                // completion handler clears both, whether it succeeds or fails.
                global_var.lockMSG = "HW Purge";
                global_var.layout.SplitItems.TabEnable_LayoutUpdated();
                if (PreparePurgeBW.IsBusy != true)
                {
                    // Start the asynchronous operation.
                    PreparePurgeBW.RunWorkerAsync();
                }
                // Otherwise the running purge goes on, and its completion clears the lock.
            }
            else
            {
                global_var.lockMSG = "";
            }
        }

        private void RebootBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult Key = ModernDialog.ShowMessage("Reboot ur computer", SSDScopeApp.Resources.Resources.warning, MessageBoxButton.OKCancel);
            string KeyString = Key.ToString();
            if (KeyString == "OK")
            {
                string MyCommandPath = "cmd.exe";
                string MyCommandArg = "/c shutdown -f -r -t 0";
                // shutdown -f -r -t 0 forces running programs closed and restarts at once with no
                // delay.
                common.Call_External_Execution(MyCommandPath, MyCommandArg, "", "");
            }
        }

        private void PreparePurgeBW_DoWork(object sender, DoWorkEventArgs e)
        {
            // Order matters: the partitions and their letters must exist before any file is
            // written to them.
            Create_test_partition();
            Prepare_test_file();
        }

        private void PreparePurgeBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in DoWork arrives here as e.Error; the capacity display is
            // skipped, but the lock is still released.
            if (e.Error != null)
            {
                ModernDialog.ShowMessage(e.Error.Message, SSDScopeApp.Resources.Resources.msg_ActionFail, MessageBoxButton.OK);
                global_var.lockMSG = "";
                global_var.layout.SplitItems.TabEnable_LayoutUpdated();
                return;
            }
            Uri Utmp = new Uri("/Images/SSDSCOPE_HWPURGE_PIECHART_FULL.png", UriKind.Relative);
            CapacityIcon.Source = new System.Windows.Media.Imaging.BitmapImage(Utmp);
            // Strips the " GB" suffix so the number parses, e.g. "200 GB" gives 200.
            string totalspace = global_var.diskTotalSpace.Replace(" GB", "");
            totalspace = totalspace.Trim();
            TotalDriveInfo.Visibility = Visibility.Visible;
            // Shown sizes are recomputed from the total with the same fractions used to create the
            // partitions, not measured.
            Partition1.Text = drive_partition1 + " : " + (Convert.ToDouble(totalspace) * 0.4) + "GB";
            Partition2.Text = drive_partition2 + " : " + (Convert.ToDouble(totalspace) * 0.2) + "GB";
            Partition3.Text = drive_partition3 + " : " + (Convert.ToDouble(totalspace) * 0.4) + "GB";
            Capacity.Visibility = Visibility.Visible;
            TotalSpace.Text = "Total :\t" + global_var.diskTotalSpace;
            // Estimates the used space from the whole disk size, e.g. 200 GB at 3% gives 6 GB.
            double usedSpace = Convert.ToDouble(totalspace) * random_burnin_ratio * 0.01;
            UseSpace.Text = "Used :\t" + usedSpace + " GB";
            UseSpaceRatio.Text = "Percentage : " + random_burnin_ratio + "%";
            CapacityRatio.Visibility = Visibility.Visible;
            CapacityRatio.Text = random_burnin_ratio + "%";
            global_var.lockMSG = "";
            global_var.layout.SplitItems.TabEnable_LayoutUpdated();
        }

        private void Create_test_partition()
        {
            string _totalDriveInfo = global_var.diskTotalSpace.Replace(" GB", "");
            _totalDriveInfo = _totalDriveInfo.Trim();
            // The disk is wiped first. Each partition is created before the next letter search, so
            // every search sees the letters already taken.
            common.Clean_Disk_Format(global_var.phy_disk, "C:");
            drive_partition1 = SearchUnusePartitionLetter();
            // The size is passed as GB * fraction * 1000, e.g. 200 GB gives 80000 for the 40%
            // partitions and 40000 for the 20% one.
            common.Create_Disk_Format(global_var.phy_disk, drive_partition1, Convert.ToDouble(_totalDriveInfo) * 0.4 * 1000);
            drive_partition2 = SearchUnusePartitionLetter();
            common.Create_Disk_Format(global_var.phy_disk, drive_partition2, Convert.ToDouble(_totalDriveInfo) * 0.2 * 1000);
            drive_partition3 = SearchUnusePartitionLetter();
            common.Create_Disk_Format(global_var.phy_disk, drive_partition3, Convert.ToDouble(_totalDriveInfo) * 0.4 * 1000);
        }

        string SearchUnusePartitionLetter()
        {
            char unused_letter = ' ';
            // Returns the first letter from D to Z for which Get_Phy_num gives -1.
            for (unused_letter = 'D'; unused_letter <= 'Z'; unused_letter++)
            {
                if (common.Get_Phy_num(unused_letter) == -1)
                {
                    return unused_letter.ToString();
                }
            }
            return unused_letter.ToString();
        }

        private void Prepare_test_file()
        {
            Create_Pattern_In_Memory();
            // The pattern is copied into a managed array so the same bytes are written to every
            // file; the unmanaged block is then freed and its pointer reset.
            byte[] Pattern_buffer = new byte[Pattern_Size];
            Marshal.Copy(Pattern_Buffer, Pattern_buffer, 0, Pattern_Size);
            Marshal.FreeHGlobal(Pattern_Buffer);
            Pattern_Buffer = IntPtr.Zero;
            // The seed is the low 16 bits of the current tick count.
            Random autoRand = new Random((int)DateTime.Now.Ticks & 0xFFFF);
            // Random.Next excludes the upper bound, so bounds 1 and 5 yield 1 to 4. The same ratio
            // is used for all three partitions.
            random_burnin_ratio = autoRand.Next(ratio_low_bound, ratio_up_bound);
            double burnin_ratio = random_burnin_ratio * 0.01;
            BurnIn_FileSystem((drive_partition1+":"), Pattern_buffer, burnin_ratio);
            BurnIn_FileSystem((drive_partition2 + ":"), Pattern_buffer, burnin_ratio);
            BurnIn_FileSystem((drive_partition3 + ":"), Pattern_buffer, burnin_ratio);
        }

        private void Create_Pattern_In_Memory()
        {
            Pattern_Buffer = Marshal.AllocHGlobal(Pattern_Size);

            //Generate Pattern
            for (int i = 0; i < Pattern_Size; i = i + 256)
            {
                for (int j = 0; j <= 255; j++)
                {
                    Marshal.WriteByte(Pattern_Buffer, (i + j), (byte)j);
                }
            }
        }

        public bool BurnIn_FileSystem(string logical_disk, byte[] Pattern_buffer, double burnin_ratio)
        {
            DirectoryInfo DiskDir = new DirectoryInfo(logical_disk + @"\");
            String DestinationFile = "";
            int BurnNumber;

            System.IO.DriveInfo drive = new System.IO.DriveInfo(logical_disk);
            // Counts whole pattern files that fit in the ratio of free space, minus one. For
            // example, 85,899,345,920 bytes free at 3% with 104,857,600-byte files gives 24.57,
            // truncated to 24, then 23 files.
            BurnNumber = (int)(drive.AvailableFreeSpace * burnin_ratio / Pattern_buffer.Length) - 1;
            // Files are named TSBurnINPattern_0, TSBurnINPattern_1 and so on in the drive root.
            DestinationFile = logical_disk + @"\" + "TSBurnINPattern_";
            for (int i = 0; i < BurnNumber; i++)
            {
                Copy_Pattern_FileSystem(DestinationFile + i.ToString(), Pattern_buffer);
            }
            return true;
        }

        private void Copy_Pattern_FileSystem(String DestinationFile, byte[] Pattern_buffer)
        {
            // An existing file of the same name is left untouched. A failed write is only logged
            // to the console, so the loop goes on with the next file.
            if (File.Exists(DestinationFile) == false)
            {
                try
                {
                    FileStream MyStream = new FileStream(DestinationFile, FileMode.Create);
                    MyStream.Write(Pattern_buffer, 0, Pattern_buffer.Length);
                    MyStream.Close();
                }
                catch (Exception msg)
                {
                    String display = DateTime.Now + " - Copy Fail - " + DestinationFile + " - " + msg + "\r\n";
                    Console.WriteLine(display);
                }
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With no model selected, both actions are disabled.
            if (global_var.str_model == "")
            {
                RebootBtn.IsEnabled = false;
                PrepareBtn.IsEnabled = false;
            }
            else
            {
                RebootBtn.IsEnabled = true;
                PrepareBtn.IsEnabled = true;
            }
            PhyDriveTitle.Text = global_var.str_model;

            //Display Empty
            Uri Utmp = new Uri("/Images/SSDSCOPE_HWPURGE_PIECHART_EMPTY.png", UriKind.Relative);
            CapacityIcon.Source = new System.Windows.Media.Imaging.BitmapImage(Utmp);
            TotalDriveInfo.Visibility = Visibility.Hidden;
            Capacity.Visibility = Visibility.Hidden;
            CapacityRatio.Visibility = Visibility.Hidden;
            CapacityRatio.Text = "";
            TotalSpace.Text = "Total : \t";
            UseSpace.Text = "Used : \t";
            UseSpaceRatio.Text = "Percentage : ";
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Other code sets this flag to request a reset. It is cleared before reloading because
            // LayoutUpdated fires often, so the reset runs once per request.
            if (global_var.hwpurgePageUpdateFlag == true)
            {
                global_var.hwpurgePageUpdateFlag = false;
                UserControl_Loaded(null, null);
            }
        }

    }
}
