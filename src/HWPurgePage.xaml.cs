/*
 * Hosts the page whose layout comes from its XAML; the constructor only builds that markup.
 */
using System.Windows;
using System.Windows.Controls;
namespace SSDScopeApp
{
    /// <summary>
    /// HWPurgePage.xaml 的互動邏輯
    /// </summary>
    public partial class HWPurgePage : UserControl
    {

        public HWPurgePage()
        {
            InitializeComponent();
        }
    }
}
