using System.Windows;
using System.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// The market services' quick scan: the scan view with its quick scan only.
    /// </summary>
    public partial class QuickScan : UserControl
    {
        public QuickScan()
        {
            InitializeComponent();
            ScanView.FullBtn.Visibility = Visibility.Collapsed;
        }

        public void MarketScanWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ScanView.ScanPage_Loaded(sender, e);
        }
    }
}
