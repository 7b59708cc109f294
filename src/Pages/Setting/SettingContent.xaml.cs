/*
 * Hosts the settings sections and, when the page is unloaded, reports which settings changed
 * during the visit. The server section is collapsed for the SSD_Scope_Pro and SSD_Scope tool types
 * and stays visible for any other type. On unload, the three slots of
 * global_var.SettingCompare_before and SettingCompare_after, which the TRIM and Preference pages
 * fill, are compared. For each slot that differs, one tracker event carrying the new state is
 * sent.
 */
using FirstFloor.ModernUI.Presentation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SSDScopeApp.Pages.Setting
{
	/// <summary>
	/// SettingContent.xaml 的互動邏輯
	/// </summary>

    public partial class SettingContent : UserControl
    {
        bool IsLoad = true;
        public SettingContent()
        {
            this.InitializeComponent();
			if(global_var.toolType == "SSD_Scope_Pro"){
				// Height is set to 0 as well as Hidden, because Hidden alone still reserves the
				// section's layout space.
				ServerPage.Height = 0;
				ServerPage.Visibility = Visibility.Hidden;
			}
			else if(global_var.toolType == "SSD_Scope"){
				ServerPage.Height = 0;
				ServerPage.Visibility = Visibility.Hidden;
			}
        }

		private void SettingPage_Loaded(object sender, RoutedEventArgs e)
		{
			
		}
		
		private void SettingPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Slot 0 is TRIM, slot 1 is minimize on startup and slot 2 is run at startup. An
            // unchanged slot sends nothing, and a changed slot sends its OFF action when the new
            // value is false and its ON action otherwise.
            if (global_var.SettingCompare_before[0] != global_var.SettingCompare_after[0])
            {
                if (!global_var.SettingCompare_after[0])
                {
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Set_TrimOFF);
                }
                else
                {
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Set_TrimON);
                }
            }
            if (global_var.SettingCompare_before[1] != global_var.SettingCompare_after[1])
            {
                if (!global_var.SettingCompare_after[1])
                {
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Set_StartMinOFF);
                }
                else
                {
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Set_StartMinON);
                }
            }
            if (global_var.SettingCompare_before[2] != global_var.SettingCompare_after[2])
            {
                if (!global_var.SettingCompare_after[2])
                {
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Set_StartUpOFF);
                }
                else
                {
                    global_var.Gtracker.trackEventAsync(Category.Setting, Action.Set_StartUpON);
                }
            }
        }
    }
}
