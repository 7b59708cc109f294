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

        public void IniWriteValue(string section, string key, string value, string path)
        {
            SSDScopeApp.IniFileHelper.WriteKeyToIniFile(section, key, value, path);
        }
    }
}
