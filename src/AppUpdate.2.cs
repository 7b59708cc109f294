/*
 * Checks a version service for newer tool and XML versions, then downloads and starts an updater
 * on request. hasNewVersion calls Utilities.AskVersion and compares the reported versions with
 * local ones through compareVersion. It also stores the server folder in
 * globalValues.AWSFileFolder, which UpdateTool later uses to build download paths, so the check
 * must run before UpdateTool. UpdateTool first clears earlier update leftovers through
 * DeleteOldUpdateData, which uses ChangeAuthorities.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace SSDScopeApp
{
    class AppUpdate
    {
        //Xml判斷是否需要更新
        public bool hasNewVersion(string appName, string localXmlVer, ref string newToolVersion, ref bool xmlUpdateFlag, ref string releaseNote)
        {
            // "-1" means no newer tool. It is set before any early return, so callers never see an
            // older value here.
            newToolVersion = "-1";

            // Without a network the method returns false and leaves releaseNote and xmlUpdateFlag
            // untouched.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            try
            {
                string toolVersion = string.Empty;
                string xmlVersion = string.Empty;

                Utilities util = new Utilities();
                AskVer_Response askVersionResponse = util.AskVersion();
                if (askVersionResponse == null)
                {
                    releaseNote = string.Empty;
                    return false;
                }
                toolVersion = askVersionResponse.result.version.toolbox;
                xmlVersion = askVersionResponse.result.version.xml;
                releaseNote = askVersionResponse.result.releasenote;
                // Keeps only the directory part of the server path, with forward slashes and a
                // trailing slash. For example, files\pkg\a.zip becomes files/pkg/, and UpdateTool
                // appends file names to it.
                globalValues.AWSFileFolder = Path.GetDirectoryName(askVersionResponse.result.path).Replace("\\", "/") + "/";


                // Adds a "v" when none is present, so the Substring(1) calls below always drop
                // exactly one leading character. For example, "1.2" becomes "v1.2" and is compared
                // as "1.2".
                if (!toolVersion.Contains("v"))
                    toolVersion = "v" + toolVersion;
                if (!xmlVersion.Contains("v"))
                    xmlVersion = "v" + xmlVersion;

                //Get product version of SSDScope
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fieldInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                // The assembly's product version is compared as is, with no prefix stripped.
                string appVersion = fieldInfo.ProductVersion;

                if (toolVersion.Length == 0 || xmlVersion.Length == 0)
                    return false;  //no available version on AWS server,not check again, quit.

                //Check xml version
                if (compareVersion(xmlVersion.Substring(1), localXmlVer.Substring(1)) == 1)
                    xmlUpdateFlag = true;
                else
                    xmlUpdateFlag = false;

                //Check tool version
                if (compareVersion(toolVersion.Substring(1), appVersion) == 1)
                    newToolVersion = toolVersion;
                else
                    newToolVersion = "-1";

                // true only means the check finished. The results are in newToolVersion,
                // xmlUpdateFlag and releaseNote.
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a version part that does not parse, is reported to App
                // Center and treated as no update.
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns 1 if the server version is newer, -1 if it is older, 0 otherwise. It compares
        /// major, then minor, then a third part when both versions have one. Parts after the third
        /// are ignored. Each version needs at least two numeric parts within the Int16 range, or
        /// Convert throws. For example, "1.10" against "1.9" returns 1, because 10 &gt; 9 is
        /// compared numerically.
        /// </summary>
        private int compareVersion(string serverAppVersion, string localAppVersion)
        {
            Console.WriteLine("serverAppVersion: " + serverAppVersion);
            Console.WriteLine("localAppVersion: " + localAppVersion);

            if (string.Compare(serverAppVersion, localAppVersion) == 0)
            {
                return 0;   //版本號相同
            }
            else
            {
                //分割版本號
                string[] serverVersionTemp = serverAppVersion.Split('.');
                string[] localVersionTemp = localAppVersion.Split('.');

                //比較大小前轉成Int
                int serverVer = Convert.ToInt16(serverVersionTemp[0]);
                int localVer = Convert.ToInt16(localVersionTemp[0]);

                //比較版本數字大小
                if (serverVer > localVer)
                {
                    return 1;
                }
                else if (serverVer < localVer)
                {
                    return -1;
                }
                else
                {
                    serverVer = Convert.ToInt16(serverVersionTemp[1]);
                    localVer = Convert.ToInt16(localVersionTemp[1]);

                    if (serverVer > localVer)
                    {
                        return 1;
                    }
                    else if (serverVer < localVer)
                    {
                        return -1;
                    }
                    else
                    {
                        if (serverVersionTemp.Count() > 2 && localVersionTemp.Count() > 2)
                        {
                            //比較是否有第三碼
                            int serverTripleVer = Convert.ToInt16(serverVersionTemp[2]);
                            int localTripleVer = Convert.ToInt16(localVersionTemp[2]);

                            if (serverTripleVer > localTripleVer) { return 1; }
                            if (serverTripleVer < localTripleVer) { return -1; }
                        }

                        // When only one side has a third part, the longer version counts as newer.
                        // For example, server "1.2" against local "1.2.0" returns -1.
                        if (serverVersionTemp.Count() == 2 && localVersionTemp.Count() > 2)
                        {
                            return -1;
                        }
                        else if (serverVersionTemp.Count() > 2 && localVersionTemp.Count() == 2)
                        {
                            return 1;
                        }
                        else
                            return 0;
                    }
                }
            }
        }

        //開始更新
        public static void UpdateTool(string Path)
        {
            Utilities util = new Utilities();
            DeleteOldUpdateData(Path);

            // Path must contain a backslash. Everything after the last backslash is dropped to get
            // the folder; with no backslash, Substring(0, -1) throws.
            int LastElement = Path.LastIndexOf("\\");
            Path = Path.Substring(0, LastElement);

            string UpdateExeURL = util.AskDownloadURL(globalValues.AWSFileFolder + "Update.exe");
            string SSDScopeUpdatePackageURL = util.AskDownloadURL(globalValues.AWSFileFolder + "SSDScopeUpdatePackage.zip");
            // Both download URLs are required. Otherwise the support page is opened in the default
            // browser.
            if (!string.IsNullOrEmpty(UpdateExeURL) && !string.IsNullOrEmpty(SSDScopeUpdatePackageURL))
            {
                Utilities.Download(UpdateExeURL, Path + "\\", "Update.exe");
                // The updater receives the package URL, not a local file, as its argument.
                Process.Start(Path + "\\Update.exe", SSDScopeUpdatePackageURL);
            }
            else //openBrowser
            {
                Process.Start("http://vendor.example/Support/Software-10/");
            }
        }

        private static void DeleteOldUpdateData(string Path)
        {
            int LastElement = Path.LastIndexOf("\\");
            Path = Path.Substring(0, LastElement);
            if (File.Exists(Path + "\\Update.exe"))
                File.Delete(Path + "\\Update.exe");

            if (File.Exists(Path + "\\SSDScopeUpdatePackage.zip"))
                File.Delete(Path + "\\SSDScopeUpdatePackage.zip");

            if (Directory.Exists(Path + "\\SSDScopeUpdateFolder"))
            {
                // Attributes are reset first because Directory.Delete throws on read-only files.
                ChangeAuthorities(Path + "\\SSDScopeUpdateFolder", FileAttributes.Normal);
                Directory.Delete(Path + "\\SSDScopeUpdateFolder", true);
            }
        }

        /// <summary>
        /// Applies the attributes to every file and subdirectory below destinationPath, recursing
        /// depth-first. The root directory's own attributes are left unchanged.
        /// </summary>
        private static void ChangeAuthorities(string destinationPath, FileAttributes fileAttributes)
        {
            if (Directory.Exists(destinationPath))
            {
                DirectoryInfo dir = new DirectoryInfo(destinationPath);
                foreach (FileInfo fi in dir.GetFiles())
                {
                    fi.Attributes = fileAttributes;
                }
                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    di.Attributes = fileAttributes;
                    ChangeAuthorities(di.FullName, fileAttributes);
                }
            }
        }
    }
}
