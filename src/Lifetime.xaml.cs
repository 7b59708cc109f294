using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SSDScopeApp
{
    /// <summary>
    /// The health part of the status page: the health value, and in the Pro tool the three
    /// signal lights and the button that edits their thresholds.
    /// </summary>
    public partial class Lifetime : UserControl
    {
        private string healthValue = string.Empty;

        public Lifetime()
        {
            InitializeComponent();
        }

        /// <summary>Health in percent, shown as a number and as a bar.</summary>
        public string HealthValue
        {
            get { return healthValue; }
            set
            {
                healthValue = value;
                ScopeA.Text = value + " %";
                ScopeProA.Text = value + " %";
                double health;
                ScopeB.Value = double.TryParse(value, out health) ? health : 0;
            }
        }

        /// <summary>
        /// Lights each signal by the model's thresholds in health_threshold.ini: green before the
        /// warning value, yellow from it, red from the critical value. Erase counts and bad-block
        /// growth get worse upwards, valid spare blocks downwards. A missing threshold or reading
        /// leaves the light gray.
        /// </summary>
        public void UpdateSignalLights(string model)
        {
            EnduranceLight.Fill = SignalLight(global_var.AveEraseCounts, model, "DriveEndurance", true);
            SpareBlocksLight.Fill = SignalLight(global_var.ValidSpareBlocks, model, "ValidSpareBlocks", false);
            // End stays below 0 (LayoutList's "not read yet") until a second reading.
            BadBlocksLight.Fill = SignalLight(global_var.BadSpareBlocks_End < 0 ? -1 : global_var.BadSpareBlocks_Start - global_var.BadSpareBlocks_End, model, "BadBlocksIncrease", true);
        }

        private static Brush SignalLight(int value, string model, string threshold, bool higherIsWorse)
        {
            int warning, critical;
            if (value < 0
                || !int.TryParse(IniFileHelper.ReadKeyFromIniFile(model, threshold + "_Warnning", global_var.InifilePath), out warning)
                || !int.TryParse(IniFileHelper.ReadKeyFromIniFile(model, threshold + "_Critical", global_var.InifilePath), out critical))
                return Brushes.Gray;

            if (!higherIsWorse)
            {
                value = -value;
                warning = -warning;
                critical = -critical;
            }
            return value >= critical ? Brushes.Red : value >= warning ? Brushes.Gold : Brushes.LimeGreen;
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            ThresholdDialog dialog = new ThresholdDialog();
            dialog.updateUI(global_var.gPN);
            dialog.Buttons = new Button[] { dialog.OkButton, dialog.CancelButton };
            dialog.ShowDialog();
            UpdateSignalLights(global_var.gPN);
        }
    }
}
