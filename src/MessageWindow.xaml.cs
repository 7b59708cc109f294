/*
 * A movable dialog that shows a title, a message and up to two buttons, each of which only closes
 * the window.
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
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : System.Windows.Window
    {
        public System.Windows.Controls.Button cancelBtn { get; internal set; }
        public System.Windows.Controls.Button okBtn { get; internal set; }

        /// <summary>
        /// A null or empty btn1 label hides that button but keeps its layout space, because Hidden
        /// is used rather than Collapsed. btn2 always shows whatever text is passed.
        /// </summary>
        public MessageWindow(string title, string msg, string btn1, string btn2)
        {
            InitializeComponent();

            this.title.Text = title;
            message.Text = msg;

            if (string.IsNullOrEmpty(btn1))
                this.btn1.Visibility = System.Windows.Visibility.Hidden;
            else
                this.btn1.Content = btn1;
            this.btn2.Content = btn2;
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove must run while the left button is down, which holds inside this handler; it
            // lets the user drag the window.
            DragMove();
        }

        /// <summary>
        /// Both buttons only close the window; neither sets DialogResult.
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
