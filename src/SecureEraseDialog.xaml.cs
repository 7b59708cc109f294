/*
 * Dialog that points userguide at Erase.pdf in the program folder and starts with closeBtn
 * disabled. When it is closed, it opens galvonia_secure_erase.zip from that same folder if the
 * file exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using System.Windows.Interop;
using MahApps.Metro.Controls;
using System.Reflection;


namespace SSDScopeApp
{
    /// <summary>
    /// SecureEraseDialog.xaml 的互動邏輯
    /// </summary>
    public partial class SecureEraseDialog : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SecureEraseDialog()
        {
            // Must come first, because userguide and closeBtn are created here.
            InitializeComponent();
            string currentDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            userguide.Source = new Uri(currentDir + @"\Erase.pdf");
            
            
            closeBtn.IsEnabled = false;

        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets the window be dragged by pressing the left button anywhere on it.
            DragMove();

        }
        void CloseBtn_Click(object sender, RoutedEventArgs e)
        {

            var currentDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var filePath = currentDir + "\\" + "galvonia_secure_erase.zip";
            // If the zip is absent nothing is started, but the dialog still closes.
            if (File.Exists(filePath))
            {
                Process.Start(filePath);
            }
            Close();

        }
    }

    
}
