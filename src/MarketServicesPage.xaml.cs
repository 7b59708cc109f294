/*
 * Hosts the market services page; its content and behaviour come from the XAML built in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Timers;

namespace SSDScopeApp
{
    /// <summary>
    /// MarketServicesPage.xaml 的互動邏輯
    /// </summary>
    public partial class MarketServicesPage : UserControl
    {

        public MarketServicesPage()
        {
            InitializeComponent();
        }
    }
}
