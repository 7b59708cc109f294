/*
 * A movable dialog with a title, a message, a separate detail text and up to two buttons, each of
 * which only closes the window.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using TSDeviceInfoLib;

namespace SSDScopeApp
{
    /// <summary>
    /// MessageWindowWithDetail.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindowWithDetail : System.Windows.Window
    {
        public System.Windows.Controls.Button cancelBtn { get; internal set; }
        public System.Windows.Controls.Button okBtn { get; internal set; }

        /// <summary>
        /// detailMsg goes into its own text block. A null or empty btn1 label hides that button
        /// while keeping its space, and btn2 always shows the text passed.
        /// </summary>
        public MessageWindowWithDetail(string title, string msg, string detailMsg, string btn1, string btn2)
        {
            InitializeComponent();

            this.title.Text = title;
            message.Text = msg;
            detailText.Text = detailMsg;

            if (string.IsNullOrEmpty(btn1))
                this.btn1.Visibility = System.Windows.Visibility.Hidden;
            else
                this.btn1.Content = btn1;
            this.btn2.Content = btn2;
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove needs the left button held down, which is true inside this handler; it lets
            // the user drag the dialog.
            DragMove();
        }

        /// <summary>
        /// Both buttons only close the dialog; neither sets DialogResult.
        /// </summary>
        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
