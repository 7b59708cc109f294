/*
 * Applies server settings when the settings dialog closes, reading them from a Server.ini file
 * beside the executable. Values that pass its checks are copied into the registry and into the
 * shared global_var fields. Anything else resets the registry entries and marks the server as off.
 * The INI file is deleted at the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FirstFloor.ModernUI.Windows.Controls;
using System.IO.Ports;
using System.IO;
using System.Windows.Media.Animation;
using System.Net;
using Ini;

namespace SSDScopeApp.Pages.Titlelink
{
    /// <summary>
    /// Interaction logic for SettingDialog.xaml
    /// </summary>
    public partial class SettingDialog : ModernDialog
    {
        Ini.IniFile ini = new Ini.IniFile();
        Common.Common_Function common = new Common.Common_Function();
        /// <summary>
        /// Set in the constructor and used by the close handler both to read and to delete the
        /// file.
        /// </summary>
        string filePath = "";
        public SettingDialog()
        {
            InitializeComponent();
            this.Buttons = new Button[] { OkButton, CancelButton };
            filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The path is cut at the last backslash and the file name appended, so C:\App\x.exe
            // becomes C:\App\Server.ini.
            filePath = filePath.Substring(0, filePath.LastIndexOf("\\")) + "\\Server.ini";
        }
        private void ModernDialog_Closed(object sender, EventArgs e)
        {
            global_var.settingIsShow = false;
            string serverOnStartup = ini.IniReadValue("Server", "ServerOnStartup", filePath);
            string serverIP = ini.IniReadValue("Server", "ServerIP", filePath);
            string serverPort = ini.IniReadValue("Server", "ServerPort", filePath);
            // The server settings are accepted only when ServerOnStartup is "1", the IP contains a
            // dot and a port is present. Any other combination falls to the else branch, which
            // disables the server.
            if (serverOnStartup != null && serverOnStartup == "1" && serverIP != null && serverIP.Contains(".") && serverPort != null && serverOnStartup != "")
            {
                try
                {
                    // The result is discarded because this call only validates the port: a value
                    // such as "abc" throws and lands in the catch.
                    Convert.ToInt32(serverPort.ToString());
                    object ip = common.getRegistryValue("ServerIP");
                    object port = common.getRegistryValue("ServerPort");
                    // The registry is written when a stored value is missing or differs. If both
                    // stored values are unchanged, nothing is written and serverIsOn keeps its
                    // previous value.
                    if (ip == null || ip.ToString() != serverIP || port == null || port.ToString() != serverPort)
                    {
                        common.setRegistryValue("ServerOnStartup", "1");
                        common.setRegistryValue("ServerIP", serverIP);
                        common.setRegistryValue("ServerPort", serverPort);
                        // global_var.ServerIP changes only if serverIP equals one of this host's
                        // resolved addresses; otherwise it keeps its earlier value.
                        IPHostEntry ips = Dns.Resolve(Dns.GetHostName());
                        for (int ii = 0; ii < ips.AddressList.Length; ii++)
                        {
                            if (ips.AddressList[ii].ToString() == serverIP)
                            {
                                global_var.ServerIP = ips.AddressList[ii];
                            }
                        }
                        global_var.ServerPort = Convert.ToInt32(serverPort);
                        // The server runs only on an address of this host.
                        global_var.serverIsOn = global_var.ServerIP != null && global_var.ServerIP.ToString() == serverIP;
                    }
                }
                catch
                {
                    // Any exception in the try block, including a bad port, resets the registry in
                    // the same way as the else branch.
                    common.setRegistryValue("ServerOnStartup", 0);
                    common.setRegistryValue("ServerIP", "");
                    common.setRegistryValue("ServerPort", "");
                    global_var.serverIsOn = false;
                }
            }
            else
            {
                common.setRegistryValue("ServerOnStartup", 0);
                common.setRegistryValue("ServerIP", "");
                common.setRegistryValue("ServerPort", "");
                global_var.serverIsOn = false;
            }
            // The file is removed after every close, whether its values were accepted or cleared.
            if (System.IO.File.Exists(filePath)) System.IO.File.Delete(filePath);
        }
    }
}
