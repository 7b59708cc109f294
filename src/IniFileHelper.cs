using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SSDScopeApp
{
    /// <summary>
    /// Wrappers over the Win32 profile functions. The public methods report failure as false or an
    /// empty string and never throw.
    /// </summary>
    class IniFileHelper
    {
        #region WritePrivateProfileString/GetPrivateProfileString

        /// <summary>
        /// Operation of the specified INI file section key value (to write INI) Kernel32.dll encapsulated functions
        /// </summary>
        /// <param name = "sectionName"> section (section name) Can not be empty </param>
        /// <param name = "keyName"> Key (key name) Can not be empty </param>
        /// <param name = "keyValue"> KeyValue (key value can not be empty)</param>
        /// <param name = "filePath"> INI file name (with full path) </param>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool WritePrivateProfileString(string sectionName, string keyName, string keyValue, string filePath);

        /// <summary>
        /// Get the internal value of the specified INI file (read INI) of Kernel32.dll encapsulating functions
        /// </summary>
        /// <param name = "sectionName"> section (section name) Can not be empty </param>
        /// <param name = "keyName"> Key (key name) Can not be empty </param>
        /// <param name = "defaultReturnString"> Default value </param>
        /// <param name = "returnString"> (OUT) value of the specified Key </param>
        /// <param name = "returnStringLength"> the size of the returned value (number of bytes It is actually a string length) </param>
        /// <param name = "filePath"> INI file name (with full path) </param>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetPrivateProfileString(string sectionName, string keyName, string defaultReturnString, StringBuilder returnString, int returnStringLength, string filePath);

        /// <summary>
        /// This overload passes 0 as the section, which the API takes as a null pointer, so it
        /// returns every section name. With no CharSet this binds the ANSI form, which is why the
        /// result is read as bytes.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
            int Section, //Section名称
            string Key, // Key名称
            string Value, //Key的内容
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] Result,
            int Size, //Key的长度
            string FileName //Ini文件名
            );


        #endregion

        #region Method

        /// <summary>
        ///  Method - Write value to Section section by using Key
        /// </summary>
        /// <param name = "sectionName"> section name </param>
        /// <param name = "keyName"> Key name </param>
        /// <param name = "keyValue"> Key value </param>
        /// <param name = "filePath"> INI file location </param>
        /// <returns> Returns the result </returns>
        public static bool WriteKeyToIniFile(string sectionName, string keyName, string keyValue, string filePath)
        {
            bool result = false;

            try
            {
                // Only empty strings are rejected. A null still reaches the API, where a null key
                // removes the whole section and a null value removes the key.
                if (string.Empty != sectionName && string.Empty != keyName
                    && string.Empty != keyValue && string.Empty != filePath)
                {
                    result = WritePrivateProfileString(sectionName, keyName, keyValue, filePath);
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Method - Read the value of Section section by using Key
        /// </summary>
        /// <param name = "sectionName"> section name </param>
        /// <param name = "keyName"> Key name </param>
        /// <param name = "filePath"> INI file location </param>
        /// <returns> Returns the key value </returns>
        public static string ReadKeyFromIniFile(string sectionName, string keyName, string filePath)
        {
            string keyValue = string.Empty;

            try
            {
                StringBuilder defaultStringBuilder = new StringBuilder(255);

                // The buffer holds 255 characters including the terminator, so longer values come
                // back cut short. A missing key or file yields the empty default.
                GetPrivateProfileString(sectionName, keyName, "", defaultStringBuilder, 255, filePath);
                keyValue = defaultStringBuilder.ToString();
            }
            catch (Exception)
            {
                keyValue = string.Empty;
            }

            return keyValue;
        }

        /// <summary>
        /// Method - Remove an Ini Section
        /// </summary>
        /// <param name = "sectionName"> section name </param>
        /// <param name = "filePath"> INI file location </param>
        /// <returns> Returns the result </returns>
        public static bool RemoveSectionFromIniFile(string sectionName, string filePath)
        {
            bool result = false;

            try
            {
                // A null key and value make the API delete the section together with all its keys.
                result = WritePrivateProfileString(sectionName, null, null, filePath);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Method - Get all the Section section names to an array
        /// </summary>
        /// <param name = "filePath"> INI file location </param>
        /// <returns> returns the array of section names </returns>
        public static string[] GetSectionNames(string filePath)
        {
            // Starts at 500 bytes and doubles until the whole list fits: 500, 1000, 2000 and so
            // on.
            int bufferSize = 500;
            while (true)
            {
                byte[] returnBytes = new byte[bufferSize];
                int count = GetPrivateProfileString(0, "", "", returnBytes, bufferSize, filePath);
                // When the list is cut short the API returns bufferSize - 2, so only a smaller
                // count proves it all fit.
                if (count < bufferSize - 2)
                {
                    // The list is names separated by nulls, and count includes the null after the
                    // last name. Dropping it avoids an empty last entry: "A\0B\0" (count 4)
                    // becomes "A\0B", giving A and B. With no sections, count is 0 and the result
                    // is a single empty string.
                    string sections = Encoding.ASCII.GetString(returnBytes, 0, count - (count > 0 ? 1 : 0));
                    return sections.Split('\0');
                }
                bufferSize *= 2;
            }
        }
        #endregion

    }
}
