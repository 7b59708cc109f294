/*
 * About dialog that the user can drag by pressing the left mouse button anywhere on it; its close
 * button hides the window rather than closing it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SSDScopeApp
{
    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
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
            // Hiding keeps this instance alive, so the same window can be shown again.
            Hide();
        }
    }
}
