/*
 * Refreshes a status view from shared global_var state. Each layout pass checks a flag set
 * elsewhere, clears it, then copies the bad-block total and average erase count into HealthInfo
 * and re-runs MarketScan's load handler. The Loaded handler sends a view-tracking event.
 * DefinedSetting chooses which SMART attribute supplies the bad-block total.
 */
using System;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Timers;

namespace SSDScopeApp
{
    /// <summary>
    /// MarketStatus.xaml 的互動邏輯
    /// </summary>
    public partial class MarketStatus : UserControl
    {
        /// <summary>
        /// Flips on every Loaded event, so the tracking event fires on the first, third and later
        /// odd loads; two loads in a row send one event.
        /// </summary>
        bool IsLoad = true;
        public MarketStatus()
        {
            InitializeComponent();
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (global_var.marketPageUpdateFlag)
            {
                // Cleared before updating so any LayoutUpdated raised by the updates finds it
                // false and does not refresh again.
                global_var.marketPageUpdateFlag = false;


                UpdateEraseInformation(global_var.find_dev);
                UpdateMarketScanInformation(global_var.find_dev);
            }
        }

        private void StatusPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsLoad)
            {
                global_var.Gtracker.trackEventAsync(Category.View, Action.View_MarketStatus, null, null);

                IsLoad = false;
            }
            else
            {
                IsLoad = true;
            }
        }



        /// <summary>
        /// smart_feature and smart_content are parallel arrays. A controller string containing "JM"
        /// uses "Total Bad Block", any other uses "Reallocated Sectors Count"; totalBadBlock
        /// becomes empty if no feature matches.
        /// </summary>
        public void DefinedSetting(string str_controller, string[] smart_feature, string[] smart_content, ref string totalBadBlock)
        {
            if (str_controller.Contains("JM"))
            {
                totalBadBlock = getSmartInfo(smart_feature, smart_content, "Total Bad Block");
            }
            else
            {
                totalBadBlock = getSmartInfo(smart_feature, smart_content, "Reallocated Sectors Count");
            }
        }
        private string getSmartInfo(string[] smart_feature, string[] smart_content, string featureName)
        {
            string str_value = "";
            // The first feature containing featureName wins; an empty string is returned if none
            // matches.
            for (int i = 0; i < smart_feature.Length; i++)
            {
                if (smart_feature[i].Contains(featureName))
                {
                    str_value = smart_content[i];
                    break;
                }
            }
            return str_value;
        }

        private void UpdateEraseInformation(bool findDev)
        {
            HealthInfo.HealthBadBlock = global_var.TotalBadBlock;
            // AveEraseCounts is turned into a string before HealthInfo receives it.
            HealthInfo.HealthAvgErase = global_var.AveEraseCounts.ToString();
        }

        private void UpdateMarketScanInformation(bool findDev)
        {
            // Calls the load handler directly with null arguments to repeat its loading work.
            MarketScan.MarketScanWindow_Loaded(null, null);
        }

    }
}
