/*
 * Displays the drive's total bad block count and average erase count from global_var, or "N/A"
 * when a value is missing. A bad block count above zero, or an average erase count above
 * gMaxEraseCounts, turns the label red; other values are black. LayoutUpdated reruns the Loaded
 * logic whenever marketPageUpdateFlag is set, so fresh data appears without reloading the page.
 * The property setters write straight to the labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SSDScopeApp
{
    /// <summary>
    /// Healthtime.xaml 的互動邏輯
    /// </summary>
    public partial class Healthtime : UserControl
    {

        #region Member Variables
        private String drvBadBlock = "";
        private String drvAvgErase = "";
        #endregion

        public Healthtime()
        {
            InitializeComponent();
        }

        #region Event Handler
        private void HealthtimeWindow_LayoutUpdated(object sender, EventArgs e)
        {

            // The flag is cleared before the reload so each update redraws only once; the null
            // arguments are unused by Loaded.
            if (global_var.marketPageUpdateFlag)
            {
                global_var.marketPageUpdateFlag = false;
                //reflect additional info of completing update
                HealthtimeWindow_Loaded(null, null);
            }
        }

        private void HealthtimeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //total bad block count
            if (global_var.TotalBadBlock != "" && global_var.TotalBadBlock != null)
            {
                countBadBlock.Content = global_var.TotalBadBlock;

                // int.Parse throws on non-numeric text; "3" turns the label red, while "0" leaves
                // it black.
                if (int.Parse(global_var.TotalBadBlock) > 0)
                {
                    countBadBlock.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    countBadBlock.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
            else
            {
                countBadBlock.Content = "N/A";
            }

            //average erase count

            if (global_var.AveEraseCounts >= 0)
            {
                countAvgErase.Content = global_var.AveEraseCounts.ToString();

                // The comparison is strict, so an average equal to gMaxEraseCounts stays black.
                if (global_var.AveEraseCounts > global_var.gMaxEraseCounts)
                {
                    countAvgErase.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    countAvgErase.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
            else
            {
                countAvgErase.Content = "N/A";
            }

        }

        public TextBlock TitleAndContentMergeStyle(String title, String content)
        {
            // The gray title and bold content are two Runs in one TextBlock, so they render on a
            // single line.
            TextBlock textBlock = new TextBlock()
            {
                Inlines =
                {
                    new Run(title){ Foreground = Brushes.Gray},
                    new Run(content){ FontWeight = FontWeights.Bold}
                }

            };
            return textBlock;
        }
        #endregion Event Handler

        #region Property
        public string HealthBadBlock
        {
            get { return drvBadBlock; }
            // The value goes to the label only; the getter reads the private field instead.
            set { countBadBlock.Content = value; }
        }

        public string HealthAvgErase
        {
            get { return drvAvgErase; }
            set { countAvgErase.Content = value; }
        }
        #endregion Property
    }
}
