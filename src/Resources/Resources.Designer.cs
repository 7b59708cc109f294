namespace SSDScopeApp.Resources
{
    /// <summary>
    /// Strongly-typed resource class for looking up localized strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SSDScopeApp.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string app_update { get { return ResourceManager.GetString("app_update", resourceCulture); } }
        public static string at_lease_space { get { return ResourceManager.GetString("at_lease_space", resourceCulture); } }
        public static string avail_capacity { get { return ResourceManager.GetString("avail_capacity", resourceCulture); } }
        public static string backup_clean_msg { get { return ResourceManager.GetString("backup_clean_msg", resourceCulture); } }
        public static string backup_finish { get { return ResourceManager.GetString("backup_finish", resourceCulture); } }
        public static string backup_must_be_larger_msg { get { return ResourceManager.GetString("backup_must_be_larger_msg", resourceCulture); } }
        public static string backup_usb_data { get { return ResourceManager.GetString("backup_usb_data", resourceCulture); } }
        public static string balloon_new_fw_available1 { get { return ResourceManager.GetString("balloon_new_fw_available1", resourceCulture); } }
        public static string balloon_new_fw_available2_download { get { return ResourceManager.GetString("balloon_new_fw_available2_download", resourceCulture); } }
        public static string balloon_new_fw_available2_update { get { return ResourceManager.GetString("balloon_new_fw_available2_update", resourceCulture); } }
        public static string balloon_new_version_app_available { get { return ResourceManager.GetString("balloon_new_version_app_available", resourceCulture); } }
        public static string balloon_to_DL { get { return ResourceManager.GetString("balloon_to_DL", resourceCulture); } }
        public static string balloon_to_update { get { return ResourceManager.GetString("balloon_to_update", resourceCulture); } }
        public static string btn_export { get { return ResourceManager.GetString("btn_export", resourceCulture); } }
        public static string btn_fwDownload { get { return ResourceManager.GetString("btn_fwDownload", resourceCulture); } }
        public static string btn_openNewFW { get { return ResourceManager.GetString("btn_openNewFW", resourceCulture); } }
        public static string cancel { get { return ResourceManager.GetString("cancel", resourceCulture); } }
        public static string check_disk_descript { get { return ResourceManager.GetString("check_disk_descript", resourceCulture); } }
        public static string check_disk_progress_title { get { return ResourceManager.GetString("check_disk_progress_title", resourceCulture); } }
        public static string clone_clean_msg { get { return ResourceManager.GetString("clone_clean_msg", resourceCulture); } }
        public static string clone_enough_space_msg { get { return ResourceManager.GetString("clone_enough_space_msg", resourceCulture); } }
        public static string clone_extend_disk { get { return ResourceManager.GetString("clone_extend_disk", resourceCulture); } }
        public static string clone_finish { get { return ResourceManager.GetString("clone_finish", resourceCulture); } }
        public static string clone_must_be_larger_msg { get { return ResourceManager.GetString("clone_must_be_larger_msg", resourceCulture); } }
        public static string clone_os_only { get { return ResourceManager.GetString("clone_os_only", resourceCulture); } }
        public static string clone_OSonly_msg { get { return ResourceManager.GetString("clone_OSonly_msg", resourceCulture); } }
        public static string clone_supportFormat_msg { get { return ResourceManager.GetString("clone_supportFormat_msg", resourceCulture); } }
        public static string close { get { return ResourceManager.GetString("close", resourceCulture); } }
        public static string connect_internet { get { return ResourceManager.GetString("connect_internet", resourceCulture); } }
        public static string content { get { return ResourceManager.GetString("content", resourceCulture); } }
        public static string create_usb { get { return ResourceManager.GetString("create_usb", resourceCulture); } }
        public static string current { get { return ResourceManager.GetString("current", resourceCulture); } }
        public static string currentFWMsg1 { get { return ResourceManager.GetString("currentFWMsg1", resourceCulture); } }
        public static string currentFWMsg2 { get { return ResourceManager.GetString("currentFWMsg2", resourceCulture); } }
        public static string dest_not_exist { get { return ResourceManager.GetString("dest_not_exist", resourceCulture); } }
        public static string dest_offline { get { return ResourceManager.GetString("dest_offline", resourceCulture); } }
        public static string destination { get { return ResourceManager.GetString("destination", resourceCulture); } }
        public static string disk_cleaning_fail { get { return ResourceManager.GetString("disk_cleaning_fail", resourceCulture); } }
        public static string disk_index_retrieval_fail { get { return ResourceManager.GetString("disk_index_retrieval_fail", resourceCulture); } }
        public static string diskpart_not_available { get { return ResourceManager.GetString("diskpart_not_available", resourceCulture); } }
        public static string download { get { return ResourceManager.GetString("download", resourceCulture); } }
        public static string download_finish { get { return ResourceManager.GetString("download_finish", resourceCulture); } }
        public static string download_ing { get { return ResourceManager.GetString("download_ing", resourceCulture); } }
        public static string drive_fault { get { return ResourceManager.GetString("drive_fault", resourceCulture); } }
        public static string driver_notify { get { return ResourceManager.GetString("driver_notify", resourceCulture); } }
        public static string erase { get { return ResourceManager.GetString("erase", resourceCulture); } }
        public static string erase_descript { get { return ResourceManager.GetString("erase_descript", resourceCulture); } }
        public static string error { get { return ResourceManager.GetString("error", resourceCulture); } }
        public static string extend_warning { get { return ResourceManager.GetString("extend_warning", resourceCulture); } }
        public static string failed_to_create_partition { get { return ResourceManager.GetString("failed_to_create_partition", resourceCulture); } }
        public static string failed_to_extend_partition { get { return ResourceManager.GetString("failed_to_extend_partition", resourceCulture); } }
        public static string feature { get { return ResourceManager.GetString("feature", resourceCulture); } }
        public static string firmware_update { get { return ResourceManager.GetString("firmware_update", resourceCulture); } }
        public static string full_scan { get { return ResourceManager.GetString("full_scan", resourceCulture); } }
        public static string has_removed { get { return ResourceManager.GetString("has_removed", resourceCulture); } }
        public static string health_less_than1 { get { return ResourceManager.GetString("health_less_than1", resourceCulture); } }
        public static string health_less_than2 { get { return ResourceManager.GetString("health_less_than2", resourceCulture); } }
        public static string health_less_than3 { get { return ResourceManager.GetString("health_less_than3", resourceCulture); } }
        public static string i_have_understood { get { return ResourceManager.GetString("i_have_understood", resourceCulture); } }
        public static string id { get { return ResourceManager.GetString("id", resourceCulture); } }
        public static string information { get { return ResourceManager.GetString("information", resourceCulture); } }
        public static string is_os_disk { get { return ResourceManager.GetString("is_os_disk", resourceCulture); } }
        public static string is_running { get { return ResourceManager.GetString("is_running", resourceCulture); } }
        public static string lang_custom { get { return ResourceManager.GetString("lang_custom", resourceCulture); } }
        public static string lang_default { get { return ResourceManager.GetString("lang_default", resourceCulture); } }
        public static string lbl_capacity { get { return ResourceManager.GetString("lbl_capacity", resourceCulture); } }
        public static string lbl_current_interface { get { return ResourceManager.GetString("lbl_current_interface", resourceCulture); } }
        public static string lbl_drive { get { return ResourceManager.GetString("lbl_drive", resourceCulture); } }
        public static string lbl_driveInfo { get { return ResourceManager.GetString("lbl_driveInfo", resourceCulture); } }
        public static string lbl_fw { get { return ResourceManager.GetString("lbl_fw", resourceCulture); } }
        public static string lbl_lifeTime { get { return ResourceManager.GetString("lbl_lifeTime", resourceCulture); } }
        public static string lbl_low_health_notify { get { return ResourceManager.GetString("lbl_low_health_notify", resourceCulture); } }
        public static string lbl_minimize_on_startup { get { return ResourceManager.GetString("lbl_minimize_on_startup", resourceCulture); } }
        public static string lbl_pn { get { return ResourceManager.GetString("lbl_pn", resourceCulture); } }
        public static string lbl_sn { get { return ResourceManager.GetString("lbl_sn", resourceCulture); } }
        public static string lbl_start_at_windows_startup { get { return ResourceManager.GetString("lbl_start_at_windows_startup", resourceCulture); } }
        public static string lbl_support_interface { get { return ResourceManager.GetString("lbl_support_interface", resourceCulture); } }
        public static string lbl_sysDetail { get { return ResourceManager.GetString("lbl_sysDetail", resourceCulture); } }
        public static string lbl_tempture { get { return ResourceManager.GetString("lbl_tempture", resourceCulture); } }
        public static string lbl_trim { get { return ResourceManager.GetString("lbl_trim", resourceCulture); } }
        public static string making_usb { get { return ResourceManager.GetString("making_usb", resourceCulture); } }
        public static string menu_about { get { return ResourceManager.GetString("menu_about", resourceCulture); } }
        public static string menu_exit { get { return ResourceManager.GetString("menu_exit", resourceCulture); } }
        public static string menu_setting { get { return ResourceManager.GetString("menu_setting", resourceCulture); } }
        public static string msg_already_running { get { return ResourceManager.GetString("msg_already_running", resourceCulture); } }
        public static string msg_check_ssd_connected { get { return ResourceManager.GetString("msg_check_ssd_connected", resourceCulture); } }
        public static string msg_create_partition_test { get { return ResourceManager.GetString("msg_create_partition_test", resourceCulture); } }
        public static string msg_network_not_available { get { return ResourceManager.GetString("msg_network_not_available", resourceCulture); } }
        public static string must_small_than_32G { get { return ResourceManager.GetString("must_small_than_32G", resourceCulture); } }
        public static string no { get { return ResourceManager.GetString("no", resourceCulture); } }
        public static string no_available_drive_letters { get { return ResourceManager.GetString("no_available_drive_letters", resourceCulture); } }
        public static string no_target_drive_selected { get { return ResourceManager.GetString("no_target_drive_selected", resourceCulture); } }
        public static string not_found { get { return ResourceManager.GetString("not_found", resourceCulture); } }
        public static string not_support_op { get { return ResourceManager.GetString("not_support_op", resourceCulture); } }
        public static string notify { get { return ResourceManager.GetString("notify", resourceCulture); } }
        public static string ok { get { return ResourceManager.GetString("ok", resourceCulture); } }
        public static string only_support_sata { get { return ResourceManager.GetString("only_support_sata", resourceCulture); } }
        public static string only_support_sata_pcie { get { return ResourceManager.GetString("only_support_sata_pcie", resourceCulture); } }
        public static string op { get { return ResourceManager.GetString("op", resourceCulture); } }
        public static string op_descript { get { return ResourceManager.GetString("op_descript", resourceCulture); } }
        public static string op_fail { get { return ResourceManager.GetString("op_fail", resourceCulture); } }
        public static string op_success { get { return ResourceManager.GetString("op_success", resourceCulture); } }
        public static string open_fw { get { return ResourceManager.GetString("open_fw", resourceCulture); } }
        public static string os_partition { get { return ResourceManager.GetString("os_partition", resourceCulture); } }
        public static string partitions_not_recognized { get { return ResourceManager.GetString("partitions_not_recognized", resourceCulture); } }
        public static string performance { get { return ResourceManager.GetString("performance", resourceCulture); } }
        public static string plz_reboot_comp { get { return ResourceManager.GetString("plz_reboot_comp", resourceCulture); } }
        public static string prim_partition { get { return ResourceManager.GetString("prim_partition", resourceCulture); } }
        public static string quick_scan { get { return ResourceManager.GetString("quick_scan", resourceCulture); } }
        public static string randomRead { get { return ResourceManager.GetString("randomRead", resourceCulture); } }
        public static string randomWrite { get { return ResourceManager.GetString("randomWrite", resourceCulture); } }
        public static string raw { get { return ResourceManager.GetString("raw", resourceCulture); } }
        public static string resource_not_available { get { return ResourceManager.GetString("resource_not_available", resourceCulture); } }
        public static string robocopy_not_available { get { return ResourceManager.GetString("robocopy_not_available", resourceCulture); } }
        public static string scan { get { return ResourceManager.GetString("scan", resourceCulture); } }
        public static string scan_success { get { return ResourceManager.GetString("scan_success", resourceCulture); } }
        public static string scan_test { get { return ResourceManager.GetString("scan_test", resourceCulture); } }
        public static string secure_erase { get { return ResourceManager.GetString("secure_erase", resourceCulture); } }
        public static string secure_erase_descript { get { return ResourceManager.GetString("secure_erase_descript", resourceCulture); } }
        public static string secure_erase_guide { get { return ResourceManager.GetString("secure_erase_guide", resourceCulture); } }
        public static string select_usb { get { return ResourceManager.GetString("select_usb", resourceCulture); } }
        public static string sequentialRead { get { return ResourceManager.GetString("sequentialRead", resourceCulture); } }
        public static string sequentialWrite { get { return ResourceManager.GetString("sequentialWrite", resourceCulture); } }
        public static string @set { get { return ResourceManager.GetString("set", resourceCulture); } }
        public static string smart_info { get { return ResourceManager.GetString("smart_info", resourceCulture); } }
        public static string source { get { return ResourceManager.GetString("source", resourceCulture); } }
        public static string start { get { return ResourceManager.GetString("start", resourceCulture); } }
        public static string stop { get { return ResourceManager.GetString("stop", resourceCulture); } }
        public static string strFail { get { return ResourceManager.GetString("strFail", resourceCulture); } }
        public static string strRaidDegraded { get { return ResourceManager.GetString("strRaidDegraded", resourceCulture); } }
        public static string strRaidmode { get { return ResourceManager.GetString("strRaidmode", resourceCulture); } }
        public static string strRaidRebuild { get { return ResourceManager.GetString("strRaidRebuild", resourceCulture); } }
        public static string strVCInstall { get { return ResourceManager.GetString("strVCInstall", resourceCulture); } }
        public static string tab_partBackup { get { return ResourceManager.GetString("tab_partBackup", resourceCulture); } }
        public static string tab_pcInfo { get { return ResourceManager.GetString("tab_pcInfo", resourceCulture); } }
        public static string tab_status { get { return ResourceManager.GetString("tab_status", resourceCulture); } }
        public static string tab_sysClone { get { return ResourceManager.GetString("tab_sysClone", resourceCulture); } }
        public static string tab_tools { get { return ResourceManager.GetString("tab_tools", resourceCulture); } }
        public static string threshold { get { return ResourceManager.GetString("threshold", resourceCulture); } }
        public static string time_remaining { get { return ResourceManager.GetString("time_remaining", resourceCulture); } }
        public static string titlelink_about { get { return ResourceManager.GetString("titlelink_about", resourceCulture); } }
        public static string titlelink_help { get { return ResourceManager.GetString("titlelink_help", resourceCulture); } }
        public static string titlelink_setting { get { return ResourceManager.GetString("titlelink_setting", resourceCulture); } }
        public static string total_capacity { get { return ResourceManager.GetString("total_capacity", resourceCulture); } }
        public static string unknown { get { return ResourceManager.GetString("unknown", resourceCulture); } }
        public static string update { get { return ResourceManager.GetString("update", resourceCulture); } }
        public static string update_app_msg1 { get { return ResourceManager.GetString("update_app_msg1", resourceCulture); } }
        public static string update_app_msg2 { get { return ResourceManager.GetString("update_app_msg2", resourceCulture); } }
        public static string updateFWMsg1 { get { return ResourceManager.GetString("updateFWMsg1", resourceCulture); } }
        public static string updateFWMsg2 { get { return ResourceManager.GetString("updateFWMsg2", resourceCulture); } }
        public static string usb_success { get { return ResourceManager.GetString("usb_success", resourceCulture); } }
        public static string used_capacity { get { return ResourceManager.GetString("used_capacity", resourceCulture); } }
        public static string version { get { return ResourceManager.GetString("version", resourceCulture); } }
        public static string warning { get { return ResourceManager.GetString("warning", resourceCulture); } }
        public static string worst { get { return ResourceManager.GetString("worst", resourceCulture); } }
        public static string yes { get { return ResourceManager.GetString("yes", resourceCulture); } }
    }
}
