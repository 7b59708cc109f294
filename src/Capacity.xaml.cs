/*
 * Backs a capacity panel whose callers push free, used and total space strings, a used fraction
 * and visibility flags through public properties. Each setter stores the value in a private field
 * and then updates the matching named control from the markup. The show flags switch single labels
 * or values between Visible and Hidden. The chart value is truncated, clamped and written to both
 * a percentage label and a progress bar. The fields only mirror what was last set; nothing is read
 * back from the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SSDScopeApp
{
    /// <summary>
    /// Capacity.xaml 的互動邏輯
    /// </summary>
    public partial class Capacity : UserControl
    {
        /// <summary>
        /// The setters for the space values store them and write them to the labels.
        /// </summary>
        private string freeSpace = "0 GB";
        /// <summary>
        /// The constructor pushes none of these initial values to the controls, so a label changes
        /// only when its setter runs.
        /// </summary>
        private string usedSpace = string.Empty;
        private string totalSpace = string.Empty;
        /// <summary>
        /// Fraction of space used, which CapacityChartValue keeps between 0 and 1 with at most two
        /// decimals.
        /// </summary>
        private double val;
        private Boolean showFreeSpaceLabel = true;
        private Boolean showUsedSpaceLabel = true;
        private Boolean showFreeSpace = true;
        private Boolean showUsedSpace = true;
        private Boolean showRAID;

        public Capacity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wraps the text in one bold Run inside a new TextBlock. Every call builds a fresh element
        /// because a WPF element can have only one parent, so each label gets its own.
        /// </summary>
        public TextBlock TitleAndContentMergeStyle(string content)
        {

            TextBlock val = new TextBlock();
            
            val.Inlines.Add(new Run() { Text = content, FontWeight = FontWeights.Bold });
            
            return val;
        }
        /// <summary>
        /// The setter stores the text and shows it in bold in the label.
        /// </summary>
        public string freeSpaceValue
        {
            get 
            {
              
                return freeSpace; 
            }
            set
            { 
                freeSpace = value;
                availableTextBlock.Content = TitleAndContentMergeStyle( value);
            }
        }

        /// <summary>
        /// Follows the same store-then-render pattern as freeSpaceValue. The getter returns the raw
        /// string, not the rendered TextBlock.
        /// </summary>
        public string totalSpaceValue
        {
            get 
            { 
                return totalSpace; 
            }
            set 
            { 
                totalSpace = value;
                totalTextBlock.Content = TitleAndContentMergeStyle(value); 
            }
        }

        public string usedSpaceValue
        {
            get 
            { 
                return usedSpace; 
            }
            set 
            {   
                usedSpace = value;
                usedTextBlock.Content = TitleAndContentMergeStyle(value); 
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps row 4 at its size, so the layout does not shift when
        /// the RAID label is toggled.
        /// </summary>
        public Boolean showRAIDFlag
        {
            get
            {
                return showRAID;
            }
            set
            {
                showRAID = value;
                if (value == true)
                {
                    showRaidLable.Visibility = Visibility.Visible;
                }
                else
                {
                    showRaidLable.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Each show flag stores its value and switches the visibility of its control.
        /// </summary>
        public Boolean showFreeSpaceLabelFlag
        {
            get
            {
                return showFreeSpaceLabel;
            }
            set
            {
                showFreeSpaceLabel = value;
                if (value == true)
                {
                    availableLable.Visibility = Visibility.Visible;
                }
                else
                {
                    availableLable.Visibility = Visibility.Hidden;
                }
            }
        }

        public Boolean showFreeSpaceFlag
        {
            get
            {
                return showFreeSpace;
            }
            set
            {
                showFreeSpace = value;
                if (value == true)
                {
                    availableTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    availableTextBlock.Visibility = Visibility.Hidden;
                }
            }
        }

        public Boolean showUsedSpaceLabelFlag
        {
            get
            {
                return showUsedSpaceLabel;
            }
            set
            {
                showUsedSpaceLabel = value;
                if (value == true)
                {
                    usedLable.Visibility = Visibility.Visible;
                }
                else
                {
                    usedLable.Visibility = Visibility.Hidden;
                }
            }
        }

        public Boolean showUsedSpaceFlag
        {
            get
            {
                return showUsedSpace;
            }
            set
            {
                showUsedSpace = value;
                if (value == true)
                {
                    usedTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    usedTextBlock.Visibility = Visibility.Hidden;
                }
            }
        }


        public double CapacityChartValue
        {
            get
            {
                return val;
            }
            set
            {
                // Math.Truncate drops digits past the second decimal instead of rounding them. For
                // example, 0.8567 becomes 85.67, then 85, then 0.85, and 0.999 becomes 0.99, so
                // rounding never lifts a value to 100%.
                value = Math.Truncate(value * 100) / 100;
                // Clamping happens after truncation. For example, 1.234 truncates to 1.23 and is
                // clamped to 1, which shows 100%. Truncation moves toward zero, so -0.5 stays -0.5
                // and is then clamped to 0.
                if (value > 1)
                {
                    value = 1;
                }
                else if (value < 0)
                {
                    value = 0;
                }
                val = value;
                // The text is built from the stored fraction, so it shows the truncated, clamped
                // value rather than what the caller passed.
                lblValue.Text = (val * 100).ToString() + "%";
                // The bar receives the 0 to 1 fraction itself, not the percentage.
                usedSpaceBar.Value =  val;
            }
        }
    }
}
