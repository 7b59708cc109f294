/*
 * Toggles the main window's temperature gauge between Celsius and Fahrenheit, sends a raw ATA read
 * command to a drive handle, and backs two dialog windows: a secure-erase guide and a settings
 * panel. Drive data (the device list and the selected index) and the settings flags live in the
 * static globalValues, which these handlers read and write. The temperature mode is saved to the
 * registry through UtilityFunctions. Each settings toggle also reports its new state through
 * globalValues.Gtracker.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.IO;
using Microsoft.Expression.Shapes;
using System.Windows.Forms;
using System.Windows.Threading;
using FontAwesome.WPF;
using Newtonsoft.Json;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32.TaskScheduler;

namespace SSDScopeApp
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window  
    {
        #region local var
        //bring up only one program - mainWindow
        static readonly System.Threading.Mutex mutex = new System.Threading.Mutex(true, Assembly.GetExecutingAssembly().GetName().CodeBase);
        
        public class Smart
        {
            public string ID { get; set; }
            public string Feature { get; set; }
            public string Content { get; set; }
        }
        public class SystemInfo
        {
            public string Feature { get; set; }
            public string Content { get; set; }
        }
        #endregion

        public enum ScopeTabPage { status, sysInfo,tools, sysClone, op, none };
        public enum ToolTabPage { performance, scan, erase, none};

        /// <summary>
        /// Groups the values worked out when the clone selection changes; the sizes and byte count
        /// are held as strings, not numbers.
        /// </summary>
        private struct cloneSelChangeReturnStruc
        {
            public int driveCnt;
            public int sourceIdx;
            public int srcDiskNo;
            public string srcSize;
            public string destSize;
            public string srcUsedSize;
            public string srcBytes;
        }

        public enum eSystemInfoItem { User, CPU, MotherBoard, OS, OSVer, OSBase, DRAM, DRAMLeft, GraphicCard, IP, UUID };

        #region temperaturePie Handler
        /// <summary>
        /// Clicking the gauge flips isCelsiusMode, stores the new mode under "TemperatureMode", and
        /// redraws the arc and label from the selected drive's temperature in that unit.
        /// </summary>
        private void temperaturePie_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stops here when no drive is selected or the device list is empty, because the index
            // would be out of range.
            if (globalValues.driveSelectedIdx>= globalValues.TsDeviceList.Count)
            {
                return;
            }

            UtilityFunctions parafile = new UtilityFunctions();
            //check current mode
            if (isCelsiusMode)
            {
                //--> change to Fahrenheit mode
                isCelsiusMode = false;

                //restore to
                parafile.setRegistryValue("TemperatureMode", "Fahrenheit");

                //change Pie Arc
                float Temp_F = (float)(int.Parse(globalValues.TsDeviceList[(int)globalValues.driveSelectedIdx].temperature_F));
                // The maximum is converted to Fahrenheit too, so the ratio stays the same in
                // either unit.
                float Temp_max = (float)Utilities.CelsiusToFahrenheit(temperature_MaxVal);

                // The arc is the fraction of the maximum times 360 degrees; for example, 45
                // against a maximum of 90 gives an EndAngle of 180. int.Parse throws if the stored
                // temperature string is not an integer.
                progress_temperature.EndAngle = (float)Temp_F / Temp_max * 360;
                // (char)0x00B0 is the degree sign, so the label reads like "113°F".
                temperature_text.Text = globalValues.TsDeviceList[(int)globalValues.driveSelectedIdx].temperature_F + (char)0x00B0+"F";

            } else
            {
                //change to Celsius mode
                isCelsiusMode = true;

                //restore to
                parafile.setRegistryValue("TemperatureMode", "Celsius");

                //change Pie Arc
                float Temp_C = (float)(int.Parse(globalValues.TsDeviceList[(int)globalValues.driveSelectedIdx].temperature_C));
                float Temp_max = (float)temperature_MaxVal;

                progress_temperature.EndAngle = (float)Temp_C / Temp_max * 360;
                temperature_text.Text = globalValues.TsDeviceList[(int)globalValues.driveSelectedIdx].temperature_C + (char)0x00B0+"C";

            }
        }
        #endregion
    }

    class ScanDisk
    {
        /// <summary>
        /// Issues a single READ DMA (0xC8) through TSDeviceInfoLib, using the 64-bit or 32-bit
        /// device class to match the OS. It returns -1 if the send fails and a bit-coded error
        /// number if bit 0 of the status is set. It returns -3 if bit 5 is set, and 0 otherwise.
        /// </summary>
        public static int ReadDMA(IntPtr handle, UInt64 LBA, byte[] DataBuffer, UInt64 BufferSize)
        {
            TSDeviceInfoLib.Device dev = null;
            if (Environment.Is64BitOperatingSystem)
                dev = new TSDeviceInfoLib.ATA64Device("");
            else
                dev = new TSDeviceInfoLib.ATADevice("");
            TSDeviceInfoLib.TaskFile taskFileIn = new TSDeviceInfoLib.TaskFile();
            TSDeviceInfoLib.TaskFile taskFileOut = new TSDeviceInfoLib.TaskFile();

            taskFileIn.Feature = 0x00;
            // The sector count is the buffer size in 512-byte sectors, so 4096 bytes gives 8. The
            // byte cast keeps only the low 8 bits.
            taskFileIn.Count = (byte)(BufferSize / 512);
            // LBA bits 0-23 go in the three address registers and bits 24-27 in the device
            // register's low nibble.
            taskFileIn.Sector_Number_Register = (byte)(LBA & 0xFF);
            taskFileIn.Cylinder_Low_Register = (byte)((LBA >> 8) & 0xFF);
            taskFileIn.Cylinder_High_Register = (byte)((LBA >> 16) & 0xFF);
            // 0x40 sets the LBA addressing bit. LBA bits above 27 are dropped, so this command
            // reaches only 28-bit addresses.
            taskFileIn.Devic_Register = (byte)(0x40 | ((LBA >> 24) & 0x0F));
            taskFileIn.Command = 0xC8;
            taskFileIn.Reserved = 0x00;

            bool IsOK = false;
            if (Environment.Is64BitOperatingSystem)
                IsOK = ((TSDeviceInfoLib.ATA64Device)dev).SendATACommand(handle, ref taskFileIn, ref taskFileOut, (int)BufferSize, ref DataBuffer, true, true, false, false);
            else
                IsOK = ((TSDeviceInfoLib.ATADevice)dev).SendATACommand(handle, ref taskFileIn, ref taskFileOut, (int)BufferSize, ref DataBuffer, true, true, false, false);
            
            if (IsOK == false)
            {
                    return -1;
            }
            else
            if ((taskFileIn.Command & 0x01) == 0x01)
            {
                // Each set bit of the error register adds a decimal digit 1 at its bit position.
                // For example, 0x05 (bits 0 and 2) gives 101, so the number reads as the bit
                // pattern in decimal.
                int error_code = 0;
                if ((taskFileIn.Feature & 0x01) == 0x01) error_code += 1;
                if ((taskFileIn.Feature & 0x02) == 0x02) error_code += 10;
                if ((taskFileIn.Feature & 0x04) == 0x04) error_code += 100;
                if ((taskFileIn.Feature & 0x08) == 0x08) error_code += 1000;
                if ((taskFileIn.Feature & 0x10) == 0x10) error_code += 10000;
                if ((taskFileIn.Feature & 0x20) == 0x20) error_code += 100000;
                if ((taskFileIn.Feature & 0x40) == 0x40) error_code += 1000000;
                if ((taskFileIn.Feature & 0x80) == 0x80) error_code += 10000000;
                return error_code;
            }
            else if ((taskFileIn.Command & 0x20) == 0x20) return -3;
            return 0;
        }
        public ScanDisk()
        {
          
        }
    }
    public partial class SecureEraseDialog : Window
    {
        /// <summary>
        /// Loads Erase.pdf from the executable's folder into the userguide viewer and starts with
        /// the close button disabled.
        /// </summary>
        public SecureEraseDialog()
        {
            InitializeComponent();
            //open pdf
            string exeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string pdfFilePath = exeDirectory + "\\Erase.pdf";
            userguide.Source = new Uri(pdfFilePath);

            closeBtn.IsEnabled = false;
        }
        /// <summary>
        /// Lets the borderless window be dragged by pressing the left button anywhere on it;
        /// DragMove is valid here because that button is down.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        /// <summary>
        /// Closing hands vendor_secure_erase.zip to the shell, which opens it with its associated
        /// program. If the zip is absent, the dialog just closes.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            //get secure erase zip path
            string exeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string zipFilePath = exeDirectory + "\\vendor_secure_erase.zip";

            //check if secure erase exist
            if (System.IO.File.Exists(zipFilePath))
            {
                System.Diagnostics.Process.Start(zipFilePath);
            }
            
            this.Close();
        }
    }
    public partial class SettingWindow : Window
    {
        //T2219-15 change language
        public SettingWindow()
        {
            #region Check if there is Lang Variable Input
            // When LangTest.txt exists beside the executable, its first line, trimmed, names the
            // culture to use. An empty file makes ReadLine return null, and an unknown name makes
            // CultureInfo throw.
            if (File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\LangTest.txt"))
            {
                //Read Txt File
                StreamReader sr_readtxt = new StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\LangTest.txt");
                string str_readtxt = sr_readtxt.ReadLine();
                var ci = new CultureInfo(str_readtxt.Trim());
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }
            #endregion
            // The culture is set before InitializeComponent so the window's resources load in that
            // culture.
            InitializeComponent();
        }
        //T2219-15 change language end

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void setting_closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hiding, rather than closing, keeps this window object alive so it can be shown again
            // with its toggle states intact.
            this.Hide();
        }

        /// <summary>
        /// Copies the toggle's state into globalValues.setting_TRIM and logs it as a "Settings"
        /// event labelled ON or OFF. The three handlers below follow the same pattern for their own
        /// flags.
        /// </summary>
        private void toggle_trim_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_trim.Toggled == true)
            {
                globalValues.setting_TRIM = true;
                globalValues.Gtracker.trackEventAsync("Settings", "TRIM", "ON");
            }
            else
            {
                globalValues.setting_TRIM = false;
                globalValues.Gtracker.trackEventAsync("Settings", "TRIM", "OFF");
            }
        }

        private void toggle_startMin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_startMin.Toggled == true)
            {
                globalValues.setting_Min = true;
                globalValues.Gtracker.trackEventAsync("Settings", "Minimize on start", "ON");
            }
            else
            {
                globalValues.setting_Min = false;
                globalValues.Gtracker.trackEventAsync("Settings", "Minimize on start", "OFF");
            }
        }

        private void toggle_autoStart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_autoStart.Toggled == true)
            {
                globalValues.setting_AutoStart = true;
                globalValues.Gtracker.trackEventAsync("Settings", "Run on startup", "ON");
            }
            else
            {
                globalValues.setting_AutoStart = false;
                globalValues.Gtracker.trackEventAsync("Settings", "Run on startup", "OFF");
            }
        }

        private void toggle_healthNotify_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (toggle_healthNotify.Toggled == true)
            {
                globalValues.setting_healthNotify = true;
                globalValues.Gtracker.trackEventAsync("Settings", "Low health notify", "ON");
            }
            else
            {
                globalValues.setting_healthNotify = false;
                globalValues.Gtracker.trackEventAsync("Settings", "Low health notify", "OFF");
            }
        }
    }
}
