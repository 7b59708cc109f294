namespace Ini
{
    /// <summary>
    /// Reads and writes INI keys through IniFileHelper, for the page-based screens.
    /// </summary>
    class IniFile
    {
        public string IniReadValue(string section, string key, string path)
        {
            return SSDScopeApp.IniFileHelper.ReadKeyFromIniFile(section, key, path);
        }

        /// <summary>
        /// An empty value is written too, so a setting can be cleared.
        /// </summary>
        public void IniWriteValue(string section, string key, string value, string path)
        {
            SSDScopeApp.IniFileHelper.WritePrivateProfileString(section, key, value, path);
        }
    }
}
