/*
 * About window that can be dragged by pressing the left mouse button anywhere on it; its close
 * button only hides it, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Input;

namespace SSDScopeApp
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void about_closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
