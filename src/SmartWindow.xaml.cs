using System.Windows;

namespace SSDScopeApp
{
    /// <summary>
    /// The SMART table of the selected drive; MainWindow adds its columns and rows.
    /// </summary>
    public partial class SmartWindow : Window
    {
        public SmartWindow()
        {
            InitializeComponent();
        }

        private void closeSmartBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
