/*
 * Shows a draggable WPF dialog with a title, a message, a separate detail text and up to two
 * buttons. The constructor fills the named XAML elements and hides the first button when its text
 * is null or empty. Pressing either button only closes the window.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// MessageWindowWithDetail.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageWindowWithDetail : Window
    {
        public Button cancelBtn { get; internal set; }
        public Button okBtn { get; internal set; }

        public MessageWindowWithDetail(string title,string msg, string detailMsg, string btn1, string btn2)
        {
            this.InitializeComponent();
            this.title.Text = title;
            this.message.Text = msg;
            this.detailText.Text = detailMsg;

            if (string.IsNullOrEmpty(btn1))
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so btn2 does not
                // shift.
                this.btn1.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.btn1.Content = btn1;
            }
            this.btn2.Content = btn2;
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove needs the left mouse button held down, so it is called from this handler to
            // make the whole window draggable.
            this.DragMove();
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            
        }
    }
}
