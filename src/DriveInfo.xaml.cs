/*
 * Shows identity and health details for the currently selected drive. On load it copies model,
 * serial, interface and firmware strings from the shared global_var state into labels, each drawn
 * as a gray title followed by a bold value, or blanks them and shows a no-disk message. Public
 * properties let callers replace those labels, enable the S.M.A.R.T. button and toggle visibility.
 * WarnImgShow picks a good or warning icon from a forced flag, the controller name and the
 * CountHealthPercentage result. The S.M.A.R.T. button opens a modal dialog titled by drive type.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SSDScopeApp
{
    /// <summary>
    /// DriveInfo.xaml 的互動邏輯
    /// </summary>
    public partial class DriveInfo : UserControl
    {

        /// <summary>
        /// Used only on load to decide whether the current interface line is shown.
        /// </summary>
        GetDriveInfo.DrvInfo getDrvInfo = new GetDriveInfo.DrvInfo();
        UpdateFWControl.UpdateFW FWVersionCheck = new UpdateFWControl.UpdateFW();
        string drvPNInfo = "";
        string drvSNInfo = "";
        string drvSupINInfo = "";
        string drvCurrInInfo = "";
        string drvFWInfo = "";
        bool smartBtnEnable = false;
        bool warnImgShow = false;
        bool drvCurrInInfoShow = false;
        bool noDiskMsgShow = false;

        public DriveInfo()
        {
            InitializeComponent();
        }

        private void DriveInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-null, non-empty firmware string is taken to mean that a drive is selected;
            // otherwise every field is blanked and the no-disk message is shown.
            if (global_var.str_FW != "" && global_var.str_FW != null)
            {
                PNInfo.Content = TitleAndContentMergeStyle("P/N : ", global_var.str_model);
                SNInfo.Content = TitleAndContentMergeStyle("S/N : ", global_var.str_SN);
                SupInterfaceInfo.Content = TitleAndContentMergeStyle("Support Interface : ", global_var.str_SupportInterface);
                CurrInterfaceInfo.Content = TitleAndContentMergeStyle("Current Interface : ", global_var.str_CurrentInterface);
                NoDiskMsg.Visibility = Visibility.Hidden;
                FWInfo.Content = TitleAndContentMergeStyle("F/W Ver : ", global_var.str_FW);
                
                // Looks up the selected disk's key by global_var.selectIndex. The current
                // interface line is visible only when checkATAProtocol returns true, and Hidden
                // keeps its space in the layout.
                bool uaspMode = getDrvInfo.checkATAProtocol(global_var.disk_key_list[global_var.selectIndex], global_var.CrystalInfo);

                if (uaspMode == true)
                {
                    CurrInterfaceInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    CurrInterfaceInfo.Visibility = Visibility.Hidden;
                }

            }
            else
            {
                // The titles are still drawn with empty values, so the labels keep their shape
                // when no drive is present.
                PNInfo.Content = TitleAndContentMergeStyle("P/N : ", "");
                SNInfo.Content = TitleAndContentMergeStyle("S/N : ", "");
                FWInfo.Content = TitleAndContentMergeStyle("F/W Ver : ", "");
                SupInterfaceInfo.Content = TitleAndContentMergeStyle("Support Interface : ", "");
                CurrInterfaceInfo.Content = TitleAndContentMergeStyle("Current Interface : ", "");
                CurrInterfaceInfo.Visibility = Visibility.Hidden;
                NoDiskMsg.Visibility = Visibility.Visible;
            }
        }

        private void SmartBtn_Click(object sender, RoutedEventArgs e)
        {
            // Records the feature use before the dialog opens, passing null for the two trailing
            // arguments.
            global_var.Gtracker.trackEventAsync(Category.Function_Use, Action.Func_SMART, null, null);
            String title = "";

            //根據 device 不同, 標題名稱不同
            if (global_var.isNVMeDrive)
            {
                title = "PCIe NVMe S.M.A.R.T Info.";
            }
            else {
                title = "Serial ATA S.M.A.R.T Info.";
            }
            
            // A new dialog is created on each click, and ShowDialog blocks this handler until it
            // closes.
            SmartDialog SmartDialog = new SmartDialog();
            SmartDialog.Title = title;

            SmartDialog.Buttons = new Button[] { SmartDialog.OkButton, SmartDialog.CloseButton };
            
            SmartDialog.ShowDialog();

        }

        /// <summary>
        /// Builds a fresh TextBlock with a gray title run followed by a bold content run, so ("S/N
        /// : ", value) renders the title in gray and the value in bold. A new element is needed per
        /// label because a WPF element can have only one parent.
        /// </summary>
        public TextBlock TitleAndContentMergeStyle(string title, string content)
        {

            TextBlock val = new TextBlock();
            val.Inlines.Add(new Run() { Text = title, Foreground = Brushes.Gray});
            val.Inlines.Add(new Run() { Text = content, FontWeight = FontWeights.Bold });

            return val;
        }

        /// <summary>
        /// The setters of these detail properties only rewrite their label with a fixed title. They
        /// leave the backing fields untouched, so the getters return the fields' initial values.
        /// </summary>
        public String DrivePNInfo
        {
            get
            {
                return drvPNInfo;
            }
            set
            {
                PNInfo.Content = TitleAndContentMergeStyle("P/N : ",value);
            }
        }
        public String DriveSNInfo
        {
            get
            {
                return drvSNInfo;
            }
            set
            {
                SNInfo.Content = TitleAndContentMergeStyle("S/N : ", value);
            }
        }
        public String DriveSupInterfaceInfo
        {
            get
            {
                return drvSupINInfo;
            }
            set
            {
                SupInterfaceInfo.Content = TitleAndContentMergeStyle("Support InterFace : ", value);
            }
        }
        public String DriveCurrInterfaceInfo
        {
            get
            {
                return drvCurrInInfo;
            }
            set
            {
                CurrInterfaceInfo.Content = TitleAndContentMergeStyle("Current InterFace : ", value);
            }
        }
        public String DriveFWInfo
        {
            get
            {
                return drvFWInfo;
            }
            set
            {
                FWInfo.Content = TitleAndContentMergeStyle("F/W Ver : ",value);
            }
        }
        public bool SmartBtnEnable
        {
            get
            {
                return smartBtnEnable;
            }
            set
            {
                // Only the button's IsEnabled changes; the smartBtnEnable field keeps its initial
                // value.
                SmartBtn.IsEnabled = value;
            }
        }

        public Boolean DrvCurrInInfoShow
        {
            get
            {
                return drvCurrInInfoShow;
            }
            set
            {
                if (value == true)
                {
                    CurrInterfaceInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    CurrInterfaceInfo.Visibility = Visibility.Hidden;
                }
            }
        }

        public Boolean NoDiskMsgShow
        {
            get
            {
                return noDiskMsgShow;
            }
            set
            {
                if (value == true)
                {
                    NoDiskMsg.Visibility = Visibility.Visible;
                }
                else
                {
                    NoDiskMsg.Visibility = Visibility.Hidden;
                }
            }
        }
        
        public bool WarnImgShow
        {
            get
            {
                return warnImgShow;
            }
            set
            {
                // Starts from the good icon, which each branch below replaces.
                Uri IconPath = new Uri(@"/Images/SSDSCOPE-ICON-good.png", UriKind.Relative);
                //for SM2232AD
                if (value == true)
                {
                    // A true value forces the warning icon, and health is not computed at all.
                    IconPath = new Uri(@"/Images/SSDSCOPE-ICON-warning.png", UriKind.Relative);
                    
                }
                else if (CountHealthPercentage(global_var.Health) > 70 || global_var.str_controller == "SM2232AD")
                {
					
                    // Reached when the value is false and either health is above 70 or the
                    // controller string is exactly SM2232AD, which always gets the good icon. For
                    // example, health 70.5 shows good, while exactly 70 on another controller
                    // falls through to the warning branch.
                    IconPath = new Uri(@"/Images/SSDSCOPE-ICON-good.png", UriKind.Relative);
                }
                else
                {
                    
                    IconPath = new Uri(@"/Images/SSDSCOPE-ICON-warning.png", UriKind.Relative);
                }

                // The relative URI resolves against the application's resources, and the image is
                // reloaded on every set.
                HealthIcon.Source = new System.Windows.Media.Imaging.BitmapImage(IconPath);
            }
        }

        /// <summary>
        /// Turns a wear-count string into a health percentage using global_var settings. A null or
        /// empty string gives 0, and a non-numeric string makes Convert.ToInt32 throw a
        /// FormatException.
        /// </summary>
        internal static float CountHealthPercentage(string eraseCount)
        {
            if (eraseCount != "" && eraseCount != null)
            {
                // Rated erase cycles default to 3000 and become 3000, 1000 or 50000 for MLC, TLC
                // or SLC; any other type keeps 3000.
                var totalEraseCount = 3000;
                string healthType = global_var.HealthType;
                if (healthType == "MLC")
                {
                    totalEraseCount = 3000;
                }
                else if (healthType == "TLC")
                {
                    totalEraseCount = 1000;
                }
                else if (healthType == "SLC")
                {
                    totalEraseCount = 50000;
                }

                if (!global_var.isCurrentDevNVMe)//sata
                {
                    //增加gMaxEraseCounts = 0的判断,如果是0的话，那么totalEraseCount的值不变
                    if (global_var.gMaxEraseCounts == 0) {
                        // With no reported maximum, the rated count is used, which also avoids
                        // dividing by zero. For example, TLC with a count of 250 gives (1000 -
                        // 250) / 1000 * 100 + 0.5 = 75.5.
                        return (((float)(totalEraseCount - Convert.ToInt32(eraseCount)) / (totalEraseCount))) * 100 + 0.5f;
                    }
                    // A reported maximum takes precedence over the rating; for example, a maximum
                    // of 3000 and a count of 300 give 90.5.
                    return (((float)(global_var.gMaxEraseCounts - Convert.ToInt32(eraseCount)) / global_var.gMaxEraseCounts)) * 100 + 0.5f;
                }
                else
                {   //pcie
                    // For NVMe the string is treated as a percentage used, so 7 gives 93, and any
                    // value over 100 is floored at 0.
                    float val = 100 - Convert.ToInt32(eraseCount);
                    return val >= 0 ? val : 0;

                }
            }
            else {
                return 0;
            }
        }
    }
}
