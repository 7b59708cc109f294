/*
 * Checks an update server for newer tool and XML versions and starts an external updater on
 * request. hasNewVersion gets the server versions from Utilities.AskVersion and stores the
 * server's file folder in globalValues.AWSFileFolder. It compares the dotted version numbers with
 * compareVersion. UpdateTool builds its download requests from that folder, so it needs a
 * successful hasNewVersion call first. UpdateTool then clears earlier update leftovers, downloads
 * Update.exe and starts it.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SSDScopeApp
{
    class AppUpdate
    {
        /// <summary>
        /// Returns true only when the server answered and both comparisons ran. The results go out
        /// through the ref parameters. When the network is down, xmlUpdateFlag and releaseNote keep
        /// the caller's values.
        /// </summary>
        public bool hasNewVersion(string appName, string localXmlVer, ref string newToolVersion, ref bool xmlUpdateFlag, ref string releaseNote)
        {
            // Set first so that every false return also reports no new tool.
            newToolVersion = "-1";

            if (!NetworkInterface.GetIsNetworkAvailable())//連線失敗
                return false;

            try
            {
                //connect to AWS Server
                string serverAppVer = string.Empty;//伺服器上的Tool版號
                string serverXmlVer = string.Empty;//伺服器上的Xml版號

                Utilities aws_utility = new Utilities();
                AskVer_Response awsResult = aws_utility.AskVersion();
                if (awsResult == null)
                {
                    releaseNote = string.Empty;
                    return false;
                }
                serverAppVer = awsResult.result.version.toolbox;
                serverXmlVer = awsResult.result.version.xml;
                releaseNote = awsResult.result.releasenote;
                // Keeps only the folder of the server file, with forward slashes and a trailing
                // slash, for UpdateTool: "tools/pkg/file.zip" gives "tools/pkg/".
                globalValues.AWSFileFolder = Path.GetDirectoryName(awsResult.result.path).Replace("\\", "/") + "/";

                // The prefix is added only when no "v" appears anywhere, so Substring(1) below
                // drops exactly one character: "1.2.3" becomes "v1.2.3".
                if (serverAppVer.Contains("v") == false)
                    serverAppVer = "v" + serverAppVer;
                if (serverXmlVer.Contains("v") == false)
                    serverXmlVer = "v" + serverXmlVer;

                //取得本機版號
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                string localAppVer = fileVersionInfo.ProductVersion;

                if (serverAppVer.Length == 0 || serverXmlVer.Length == 0)
                    return false;

                // The local XML version also loses its first character, so it must carry a
                // one-character prefix; the local ProductVersion is compared untrimmed.
                if (compareVersion(serverXmlVer.Substring(1), localXmlVer.Substring(1)) == 1)
                    xmlUpdateFlag = true;//是否Xml也需要更新
                else
                    xmlUpdateFlag = false;

                // Example: server "v1.2.3" against local "1.2.2" returns 1, so newToolVersion
                // becomes "v1.2.3".
                if (compareVersion(serverAppVer.Substring(1), localAppVer) == 1)//compare version
                    newToolVersion = serverAppVer;
                else
                    newToolVersion = "-1";

                return true;

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }


        /// <summary>
        /// compare version of server and local
        /// </summary>
        /// <param name="serverAppVersion">server version</param>
        /// <param name="localAppVersion">local version</param>
        /// <returns>0: same; 1:server bigger than local; -1:server smaller than local</returns>
        private int compareVersion(string serverAppVersion, string localAppVersion)
        {
            //compare
            Console.WriteLine("serverAppVersion: " + serverAppVersion);//server
            Console.WriteLine("localAppVersion: " + localAppVersion);//local

            if (string.Compare(serverAppVersion, localAppVersion) == 0)//相等，不需Update
            {
                return 0;
            }

            //大小
            string[] serverVersionTokens = serverAppVersion.Split('.');
            // Each side needs at least two dot-separated parts, since index 1 is always read.
            // Parts compare as numbers, so "1.10" is newer than "1.9". Convert.ToInt16 throws on
            // text or on values above 32767, and hasNewVersion's catch turns that into false.
            string[] localVersionTokens = localAppVersion.Split('.');

            //check number one
            int serverAppNumber1 = Convert.ToInt16(serverVersionTokens[0]);
            int localAppNumber1 = Convert.ToInt16(localVersionTokens[0]);

            if (serverAppNumber1 > localAppNumber1)
            {
                return 1;
            }
            else if (serverAppNumber1 < localAppNumber1)
            {
                return -1;
            }

            //check number two
            int serverAppNumber2 = Convert.ToInt16(serverVersionTokens[1]);
            int localAppNumber2 = Convert.ToInt16(localVersionTokens[1]);

            if (serverAppNumber2 > localAppNumber2)
            {
                return 1;
            }
            else if (serverAppNumber2 < localAppNumber2)
            {
                return -1;
            }

            //check number three
            if (serverVersionTokens.Count() > 2 && localVersionTokens.Count() > 2)
            {
                // A third part is compared only when both sides have one; a fourth part is never
                // read.
                int serverAppNumber3 = Convert.ToInt16(serverVersionTokens[2]);
                int localAppNumber3 = Convert.ToInt16(localVersionTokens[2]);

                if (serverAppNumber3 > localAppNumber3)
                {
                    return 1;
                }
                else if (serverAppNumber3 < localAppNumber3)
                {
                    return -1;
                }
            }

            //Ex: server = 1.00, local = 1.00.1
            if (serverVersionTokens.Count() == 2 && localVersionTokens.Count() > 2)
            {
                // With the first two parts equal, a version with a third part counts as newer
                // whatever that part's value, so "1.2.0" beats "1.2".
                return -1;
            }
            else if (serverVersionTokens.Count() > 2 && localVersionTokens.Count() == 2)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Starts Update.exe without waiting and passes the package URL as its only argument;
        /// either empty URL opens the support page instead.
        /// </summary>
        public static void UpdateTool(string Path)
        {
            Utilities aws_utility = new Utilities();
            DeleteOldUpdateData(Path);

            //setting path
            int lastBackslash = Path.LastIndexOf("\\");
            // Path must contain a backslash, or Substring receives -1 and throws. For example,
            // "C:\App\SSDScope.exe" gives "C:\App".
            Path = Path.Substring(0, lastBackslash);

            //get download url
            string updateEXEURL = aws_utility.AskDownloadURL(globalValues.AWSFileFolder + "Update.exe");
            string updatePackageURL = aws_utility.AskDownloadURL(globalValues.AWSFileFolder + "SSDScopeUpdatePackage.zip");

            if (!string.IsNullOrEmpty(updateEXEURL) && !string.IsNullOrEmpty(updatePackageURL))
            {
                // download Update.exe
                Utilities.Download(updateEXEURL, Path + "\\", "Update.exe");

                // run Update.exe
                Process.Start(Path + "\\Update.exe", updatePackageURL);
            }
            else
            {
                Process.Start("http://vendor.example/Support/Software-10/");
            }
        }

        /// <summary>
        /// Removes the updater, the package zip and the extracted folder from the directory of
        /// Path; items that do not exist are skipped.
        /// </summary>
        private static void DeleteOldUpdateData(string Path)
        {
            //setting path
            int lastBackslash = Path.LastIndexOf("\\");
            Path = Path.Substring(0, lastBackslash);

            //delete Update.exe
            if (File.Exists(Path + "\\Update.exe"))
                File.Delete(Path + "\\Update.exe");

            //delete packages
            if (File.Exists(Path + "\\SSDScopeUpdatePackage.zip"))
                File.Delete(Path + "\\SSDScopeUpdatePackage.zip");

            //delete packages
            if (Directory.Exists(Path + "\\SSDScopeUpdateFolder"))
            {
                // Attributes are reset first because a recursive Directory.Delete fails on
                // read-only files.
                ChangeAuthorities(Path + "\\SSDScopeUpdateFolder", FileAttributes.Normal);
                Directory.Delete(Path + "\\SSDScopeUpdateFolder", true);
            }
        }

        /// <summary>
        /// Sets the attributes on every file and subdirectory below destinationPath, depth first.
        /// The folder itself keeps its attributes, and access rights are not touched.
        /// </summary>
        private static void ChangeAuthorities(string destinationPath, FileAttributes fileAttributes)
        {
            if (Directory.Exists(destinationPath))
            {
                DirectoryInfo destDirectory = new DirectoryInfo(destinationPath);

                foreach (FileInfo fileInfo in destDirectory.GetFiles())
                {
                    fileInfo.Attributes = fileAttributes;
                }

                foreach (DirectoryInfo subDirInfo in destDirectory.GetDirectories())
                {
                    subDirInfo.Attributes = fileAttributes;
                    ChangeAuthorities(subDirInfo.FullName, fileAttributes);
                }
            }
        }
    }
}
