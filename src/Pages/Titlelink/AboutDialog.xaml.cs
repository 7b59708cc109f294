/*
 * Modern-style About dialog with OK and Cancel buttons that clears the shared aboutIsShow flag
 * when it closes.
 */
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection; // for CopyRight use


namespace SSDScopeApp.Pages.Titlelink
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : ModernDialog
    {
        public AboutDialog()
        {
            InitializeComponent();
            this.Buttons = new Button[] { this.OkButton, this.CancelButton };
        }

        private void AboutDialog1_Closed(object sender, EventArgs e)
        {
            // Runs on every close, whichever button ended the dialog.
            global_var.aboutIsShow = false;
        }
    }
}
