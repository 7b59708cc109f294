namespace SSDScopeApp.Resources
{
    /// <summary>
    /// Strongly-typed resource class for looking up localized strings.
    /// </summary>
    public partial class Resources
    {
        public static string app_name1 { get { return ResourceManager.GetString("app_name1", resourceCulture); } }
        public static string app_name2 { get { return ResourceManager.GetString("app_name2", resourceCulture); } }
        public static string app_name3 { get { return ResourceManager.GetString("app_name3", resourceCulture); } }
        public static string backup_clean_msg { get { return ResourceManager.GetString("backup_clean_msg", resourceCulture); } }
        public static string backup_finish { get { return ResourceManager.GetString("backup_finish", resourceCulture); } }
        public static string backup_must_be_larger_msg { get { return ResourceManager.GetString("backup_must_be_larger_msg", resourceCulture); } }
        public static string clone_finish { get { return ResourceManager.GetString("clone_finish", resourceCulture); } }
        public static string current { get { return ResourceManager.GetString("current", resourceCulture); } }
        public static string disk_cleaning_fail { get { return ResourceManager.GetString("disk_cleaning_fail", resourceCulture); } }
        public static string disk_index_retrieval_fail { get { return ResourceManager.GetString("disk_index_retrieval_fail", resourceCulture); } }
        public static string diskpart_not_available { get { return ResourceManager.GetString("diskpart_not_available", resourceCulture); } }
        public static string drive { get { return ResourceManager.GetString("drive", resourceCulture); } }
        public static string driver_notify { get { return ResourceManager.GetString("driver_notify", resourceCulture); } }
        public static string extend_warning { get { return ResourceManager.GetString("extend_warning", resourceCulture); } }
        public static string failed_to_create_partition { get { return ResourceManager.GetString("failed_to_create_partition", resourceCulture); } }
        public static string failed_to_extend_partition { get { return ResourceManager.GetString("failed_to_extend_partition", resourceCulture); } }
        public static string lbl_random_testing { get { return ResourceManager.GetString("lbl_random_testing", resourceCulture); } }
        public static string lbl_sequence_testing { get { return ResourceManager.GetString("lbl_sequence_testing", resourceCulture); } }
        public static string msg_ActionFail { get { return ResourceManager.GetString("msg_ActionFail", resourceCulture); } }
        public static string msg_clone_close_application { get { return ResourceManager.GetString("msg_clone_close_application", resourceCulture); } }
        public static string msg_disk_frozen_warning { get { return ResourceManager.GetString("msg_disk_frozen_warning", resourceCulture); } }
        public static string msg_drive_volume { get { return ResourceManager.GetString("msg_drive_volume", resourceCulture); } }
        public static string msg_is_the_boot_drive_and_cannot_use_this_function { get { return ResourceManager.GetString("msg_is_the_boot_drive_and_cannot_use_this_function", resourceCulture); } }
        public static string msg_new_version_available { get { return ResourceManager.GetString("msg_new_version_available", resourceCulture); } }
        public static string msg_not_support_os { get { return ResourceManager.GetString("msg_not_support_os", resourceCulture); } }
        public static string msg_notice_erase_this_drive { get { return ResourceManager.GetString("msg_notice_erase_this_drive", resourceCulture); } }
        public static string msg_partition_need_more_space_for_test { get { return ResourceManager.GetString("msg_partition_need_more_space_for_test", resourceCulture); } }
        public static string msg_secure_erase_check_failed { get { return ResourceManager.GetString("msg_secure_erase_check_failed", resourceCulture); } }
        public static string msg_secure_erase_complete { get { return ResourceManager.GetString("msg_secure_erase_complete", resourceCulture); } }
        public static string msg_secure_erase_failed { get { return ResourceManager.GetString("msg_secure_erase_failed", resourceCulture); } }
        public static string msg_the_selected_drive { get { return ResourceManager.GetString("msg_the_selected_drive", resourceCulture); } }
        public static string msg_trim_disabled { get { return ResourceManager.GetString("msg_trim_disabled", resourceCulture); } }
        public static string msg_trim_enabled { get { return ResourceManager.GetString("msg_trim_enabled", resourceCulture); } }
        public static string no_available_drive_letters { get { return ResourceManager.GetString("no_available_drive_letters", resourceCulture); } }
        public static string no_target_drive_selected { get { return ResourceManager.GetString("no_target_drive_selected", resourceCulture); } }
        public static string ok { get { return ResourceManager.GetString("ok", resourceCulture); } }
        public static string os_partition { get { return ResourceManager.GetString("os_partition", resourceCulture); } }
        public static string partitions_not_recognized { get { return ResourceManager.GetString("partitions_not_recognized", resourceCulture); } }
        public static string raw { get { return ResourceManager.GetString("raw", resourceCulture); } }
        public static string refresh { get { return ResourceManager.GetString("refresh", resourceCulture); } }
        public static string resource_not_available { get { return ResourceManager.GetString("resource_not_available", resourceCulture); } }
        public static string robocopy_not_available { get { return ResourceManager.GetString("robocopy_not_available", resourceCulture); } }
        public static string strVCInstall { get { return ResourceManager.GetString("strVCInstall", resourceCulture); } }
        public static string tab_partBackup { get { return ResourceManager.GetString("tab_partBackup", resourceCulture); } }
        public static string threshold { get { return ResourceManager.GetString("threshold", resourceCulture); } }
        public static string unknown { get { return ResourceManager.GetString("unknown", resourceCulture); } }
        public static string volume { get { return ResourceManager.GetString("volume", resourceCulture); } }
        public static string worst { get { return ResourceManager.GetString("worst", resourceCulture); } }
    }
}
