/*
 * Edits three warning and critical threshold pairs for one model: drive endurance, valid spare
 * blocks and bad block increase. They are stored as keys in the model's section of the INI file at
 * global_var.InifilePath. updateUI clears the six boxes and loads whatever pairs can be read, and
 * the OK handler writes them back only if all six values pass validation. A failed check sets
 * bKeepWindow, which OnClosing turns into a cancelled close so the user can correct the input.
 */
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection; //for embedded
namespace SSDScopeApp
{
    /// <summary>
    /// Interaction logic for ThresholdDialog.xaml
    /// </summary>
    public partial class ThresholdDialog : ModernDialog
    {
        /// <summary>
        /// INI section name, used for reading in updateUI and for writing in the OK handler.
        /// </summary>
        private string modelName;
        public class Threshold
        {
            public string ID { get; set; }
            public string Feature { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// Set by the button handlers and read by OnClosing; true cancels the close.
        /// </summary>
        private bool bKeepWindow;
        public ThresholdDialog()
        {
            InitializeComponent();
            this.OkButton.Click += new System.Windows.RoutedEventHandler(this.OnOKButtonPressed);
            this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.OnCancelButtonPressed);
        }

        /// <summary>
        /// An empty model leaves all six boxes blank.
        /// </summary>
        public void updateUI(string model)
        {
            modelName = model;
            resetUI();
            if (modelName != "")
            {
                updateDriveEnduranceThreshold(modelName);
                updateValidSpareBlocksThreshold(modelName);
                updateBadBlocksThreshold(modelName);
            }
        }

        /// <summary>
        /// Each pair is loaded as a unit: if either key fails to convert, both boxes are disabled,
        /// and nothing here enables them again, so they stay disabled for later models shown in the
        /// same dialog. Values pass through int first, so text such as 05 shows as 5.
        /// </summary>
        void updateDriveEnduranceThreshold(string model)
        {
            try
            {
                int warning = Convert.ToInt32(IniFileHelper.ReadKeyFromIniFile(model, "DriveEndurance_Warnning", global_var.InifilePath));
                int critical = Convert.ToInt32(IniFileHelper.ReadKeyFromIniFile(model, "DriveEndurance_Critical", global_var.InifilePath));
                TB_Endurance_Warnning.Text = warning.ToString();
                TB_Endurance_Critical.Text = critical.ToString();
            }
            catch
            {
                TB_Endurance_Warnning.IsEnabled = false;
                TB_Endurance_Critical.IsEnabled = false;
            }
        }

        void updateValidSpareBlocksThreshold(string model)
        {
            // Get Valid spare block critical / warnning value from PreData.ini
            try
            {
                int warning = Convert.ToInt32(IniFileHelper.ReadKeyFromIniFile(model, "ValidSpareBlocks_Warnning", global_var.InifilePath));
                int critical = Convert.ToInt32(IniFileHelper.ReadKeyFromIniFile(model, "ValidSpareBlocks_Critical", global_var.InifilePath));
                TB_SpareBlocks_Warnning.Text = warning.ToString();
                TB_SpareBlocks_Critical.Text = critical.ToString();
            }
            catch
            {
                TB_SpareBlocks_Warnning.IsEnabled = false;
                TB_SpareBlocks_Critical.IsEnabled = false;
            }
        }

        void updateBadBlocksThreshold(string model)
        {
            try
            {
                int warning = Convert.ToInt32(IniFileHelper.ReadKeyFromIniFile(model, "BadBlocksIncrease_Warnning", global_var.InifilePath));
                int critical = Convert.ToInt32(IniFileHelper.ReadKeyFromIniFile(model, "BadBlocksIncrease_Critical", global_var.InifilePath));
                TB_BadBlocks_Warnning.Text = warning.ToString();
                TB_BadBlocks_Critical.Text = critical.ToString();
            }
            catch
            {
                TB_BadBlocks_Warnning.IsEnabled = false;
                TB_BadBlocks_Critical.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears text only; IsEnabled stays as the update methods last set it.
        /// </summary>
        void resetUI()
        {
            TB_Endurance_Warnning.Text = "";
            TB_Endurance_Critical.Text = "";
            TB_SpareBlocks_Warnning.Text = "";
            TB_SpareBlocks_Critical.Text = "";
            TB_BadBlocks_Warnning.Text = "";
            TB_BadBlocks_Critical.Text = "";
        }

        private void OnCancelButtonPressed(object sender, RoutedEventArgs e)
        {
            bKeepWindow = false;
        }

        /// <summary>
        /// All six boxes must parse as Int32 before any range is checked; one bad entry shows the
        /// integer message and keeps the window open.
        /// </summary>
        private void OnOKButtonPressed(object sender, RoutedEventArgs e)
        {
            // Convert text to int
            // check correctness
            try
            {
                int driveEnduranceWarn = Convert.ToInt32(TB_Endurance_Warnning.Text);
                int driveEnduranceCritical = Convert.ToInt32(TB_Endurance_Critical.Text);
                int spareBlocksWarn = Convert.ToInt32(TB_SpareBlocks_Warnning.Text);
                int spareBlocksCritical = Convert.ToInt32(TB_SpareBlocks_Critical.Text);
                int badBlocksWarn = Convert.ToInt32(TB_BadBlocks_Warnning.Text);
                int badBlocksCritical = Convert.ToInt32(TB_BadBlocks_Critical.Text);

                // Endurance passes only when critical is strictly above warning and warning is not
                // negative. Warning 80 with critical 90 is saved, while 90 with 90 is rejected.
                if (driveEnduranceCritical <= driveEnduranceWarn || driveEnduranceWarn < 0)
                {
                    MessageBox.Show("DriveEndurance input range is not correct!\r\nCorrect input: Critical > Warnning > 0");
                    bKeepWindow = true;
                    return;
                }
                // Spare blocks use the reverse order: warning must be strictly above critical, and
                // critical must not be negative, for example warning 20 with critical 10.
                if (spareBlocksWarn <= spareBlocksCritical || spareBlocksCritical < 0)
                {
                    MessageBox.Show("ValidSpareBlocks input range is not correct!\r\nCorrect input: 0 < Critical < Warnning");
                    bKeepWindow = true;
                    return;
                }
                // Same rule as endurance: critical strictly above warning, and warning not
                // negative.
                if (badBlocksCritical <= badBlocksWarn || badBlocksWarn < 0)
                {
                    MessageBox.Show("BadBlocks input range is not correct!\r\nCorrect input: Critical > Warnning > 0");
                    bKeepWindow = true;
                    return;
                }
            }
            catch
            {
                MessageBox.Show("Input is not an integer");
                bKeepWindow = true;
                return;
            }
            // Write To Infile
            IniFileHelper.WriteKeyToIniFile(modelName, "DriveEndurance_Critical", TB_Endurance_Critical.Text, global_var.InifilePath);
            IniFileHelper.WriteKeyToIniFile(modelName, "DriveEndurance_Warnning", TB_Endurance_Warnning.Text, global_var.InifilePath);
            IniFileHelper.WriteKeyToIniFile(modelName, "ValidSpareBlocks_Critical", TB_SpareBlocks_Critical.Text, global_var.InifilePath);
            IniFileHelper.WriteKeyToIniFile(modelName, "ValidSpareBlocks_Warnning", TB_SpareBlocks_Warnning.Text, global_var.InifilePath);
            IniFileHelper.WriteKeyToIniFile(modelName, "BadBlocksIncrease_Critical", TB_BadBlocks_Critical.Text, global_var.InifilePath);
            IniFileHelper.WriteKeyToIniFile(modelName, "BadBlocksIncrease_Warnning", TB_BadBlocks_Warnning.Text, global_var.InifilePath);
            bKeepWindow = false;
        }
        /// <summary>
        /// Runs on each close attempt. While bKeepWindow is true the close is cancelled; the Cancel
        /// handler clears it so Cancel can close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (bKeepWindow)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
    }
}
