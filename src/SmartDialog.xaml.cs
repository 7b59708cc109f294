using FirstFloor.ModernUI.Windows.Controls;

namespace SSDScopeApp
{
    /// <summary>
    /// The SMART table of the selected drive, as DefinedSetting left it in global_var.
    /// </summary>
    public partial class SmartDialog : ModernDialog
    {
        public SmartDialog()
        {
            InitializeComponent();
            for (int i = 0; i < global_var.smart_id.Length && i < global_var.smart_feature.Length && i < global_var.smart_content.Length; i++)
            {
                if (string.IsNullOrEmpty(global_var.smart_id[i])) continue;
                SmartGrid.Items.Add(new ThresholdDialog.Threshold { ID = global_var.smart_id[i], Feature = global_var.smart_feature[i], Content = global_var.smart_content[i] });
            }
        }
    }
}
