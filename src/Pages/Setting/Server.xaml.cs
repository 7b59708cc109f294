/*
 * Lets the user turn remote monitoring on and choose the IP address and port it uses. The
 * constructor fixes the path of a Server.ini file beside the executable and creates it empty if it
 * is missing. The toggle, combo box and port box handlers then write their values into that file's
 * Server section. On load, the page and the combo box instead read ServerOnStartup, ServerIP and
 * ServerPort from the registry to set the toggle, the message, the field visibility, the port text
 * and the selected address. The combo box's items come from ServerIP, whose first entry is a
 * placeholder, so combo indices and list indices match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Threading;
using System.IO;
using System.Windows.Interop;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace SSDScopeApp.Pages.Setting
{
    /// <summary>
    /// Server.xaml 的互動邏輯
    /// </summary>
    public partial class Server : UserControl
    {
        Common.Common_Function common = new Common.Common_Function();
        Ini.IniFile ini = new Ini.IniFile();
        string filePath = "";

        List<string> ServerIP = new List<string>();

        public Server()
        {
            InitializeComponent();
            // Cuts the path at the last backslash to keep only the directory, so
            // C:\App\SSDScopeApp.exe becomes C:\App\Server.ini.
            filePath = Assembly.GetExecutingAssembly().Location;
            filePath = filePath.Substring(0, filePath.LastIndexOf("\\")) + "\\Server.ini";
            if (!File.Exists(filePath))
            {
                // File.Create returns an open stream, and closing it at once releases the handle
                // so that later INI writes can open the file.
                FileStream fs = File.Create(filePath);
                fs.Close();
            }
        }


        private void ServerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Object ans_ServerOnStartup = common.getRegistryValue("ServerOnStartup");
            ServerMsg.Visibility = Visibility.Visible;

            if (ans_ServerOnStartup != null && ans_ServerOnStartup.ToString() == "1")
            {
                ServerToggle.IsChecked = true;
                ServerMsg.Content = "Remote monitoring is enabled";
                
                ServerTextBox.Visibility = Visibility.Visible;
                ServerIPComboBox.Visibility = Visibility.Visible;
                ServerProtTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                ServerToggle.IsChecked = false;
                ServerMsg.Content = "Remote monitoring is disabled";
                ServerProtTextBox.Text = "Port";

                ServerTextBox.Visibility = Visibility.Hidden;
                ServerIPComboBox.Visibility = Visibility.Hidden;
                ServerProtTextBox.Visibility = Visibility.Hidden;
            }
            
        }

        private void ServerIPComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 is the placeholder, so the host's addresses start at index 1 and every index
            // above 0 is a real address.
            ServerIP.Add("Select Server IP");
            IPHostEntry IpEntry = Dns.Resolve(Dns.GetHostName());
            for (int i = 0; i < IpEntry.AddressList.Length; i++)
            {
                ServerIP.Add(IpEntry.AddressList[i].ToString());
            }
            ComboBox cb = sender as ComboBox;
            cb.ItemsSource = ServerIP;

            Object ans_ServerOnStartup = common.getRegistryValue("ServerOnStartup");
            Object ans_IP = common.getRegistryValue("ServerIP");
            Object ans_Port = common.getRegistryValue("ServerPort");
            
            // The saved port and address are restored only when remote monitoring is stored as on;
            // otherwise the placeholder is selected.
            if (ans_ServerOnStartup != null && ans_ServerOnStartup.ToString() == "1")
            {   
                ServerProtTextBox.Text = ans_Port.ToString();

                // The loop has no break, so if an address occurs twice, the last matching index is
                // kept.
                for (int i = 0; i < ServerIP.Count; i++)
                {
                    if (ServerIP[i] == ans_IP.ToString())
                    {
                        cb.SelectedIndex = i;
                    }
                }

                // Covers a saved address that is not among the host's addresses, which leaves no
                // real selection, by falling back to the placeholder.
                if (cb.SelectedIndex < 1)
                {
                    cb.SelectedIndex = 0;
                }
                
            }
            else
            {
                cb.SelectedIndex = 0;
            }
        }


        private void ServerBtn_Checked(object sender, RoutedEventArgs e)
        {
            ServerToggle.IsChecked = true;
            
            ini.IniWriteValue("Server", "ServerOnStartup", "1", filePath);

            ServerMsg.Content = "Please select Server IP / Port";
            ServerTextBox.Visibility = Visibility.Visible;
            ServerIPComboBox.Visibility = Visibility.Visible;
            ServerProtTextBox.Visibility = Visibility.Visible;
            // Enabling resets both fields to their placeholders, so the user must choose the
            // address and port again.
            ServerProtTextBox.Text = "Port";
            ServerIPComboBox.SelectedIndex = 0;
        }

        private void ServerBtn_Unchecked(object sender, RoutedEventArgs e)
        {
             ServerToggle.IsChecked = false;
             ini.IniWriteValue("Server", "ServerOnStartup", "0", filePath);

             ServerMsg.Content = "Remote monitoring is disabled";
             ServerTextBox.Visibility = Visibility.Hidden;
             ServerIPComboBox.Visibility = Visibility.Hidden;
             ServerProtTextBox.Visibility = Visibility.Hidden;
        }

        private void ServerIPComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 (the placeholder) and -1 (nothing selected) both store an empty ServerIP
            // instead of the placeholder text.
            if (ServerIPComboBox.SelectedIndex > 0)
            {
                ini.IniWriteValue("Server", "ServerIP", ServerIP[ServerIPComboBox.SelectedIndex], filePath);
            }
            else
            {
                ini.IniWriteValue("Server", "ServerIP", "", filePath);
            }
        }

        private void ServerProtTextBox_SelectionChanged_1(object sender, RoutedEventArgs e)
        {
            // The "Port" placeholder and empty text store an empty ServerPort; any other text is
            // stored as typed, with no check that it is a number.
            if (ServerProtTextBox.Text != "Port" && ServerProtTextBox.Text != "" && ServerProtTextBox.Text != null)
            {
                ini.IniWriteValue("Server", "ServerPort", ServerProtTextBox.Text, filePath);
            }
            else
            {
                ini.IniWriteValue("Server", "ServerPort", "", filePath);
            } 
        }
    }
}
