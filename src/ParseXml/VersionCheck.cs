/*
 * Compares versions published in an XML list on the product portal against the local XML version
 * and the running assembly's product version. hasNewVersion streams the remote list and takes the
 * two text values that follow the application's name. compareVersion orders two dotted versions
 * part by part, and the results come back through two ref flags.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using System.Net.NetworkInformation;

namespace ParseXml
{

    class VersionCheck
    {
        /// <summary>
        /// Returns true when both server versions were found, whatever the flags say. xmlUpdateFlag
        /// and toolUpdateFlag are true only when the server side is strictly newer. Network and
        /// parse exceptions are not caught here, so they reach the caller after the finally closes
        /// the reader.
        /// </summary>
        public bool hasNewVersion(string appName, string localXmlVer, ref bool toolUpdateFlag, ref bool xmlUpdateFlag)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }

            XmlTextReader textReader = null;
            try
            {

                textReader = new XmlTextReader(UpdateFWControl.UpdateFW.ProductPortalURL + "files/software/ini.xml");
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the remote file.
                textReader.XmlResolver = null;

                // Read until end of file
                bool bFound = false;
                String curToolVer = "";
                String serverXmlVer = "";
                Assembly appAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(appAssembly.Location);
                // ProductVersion of the running assembly serves as the local tool version. Unlike
                // the other values, it is compared without dropping a first character.
                string localToolVer = fileVersionInfo.ProductVersion;


                // The loop stops as soon as the server XML version is captured.
                while (textReader.Read() && serverXmlVer == "")
                {
                    switch (textReader.NodeType)
                    {
                        // Text node
                        case XmlNodeType.Text:
                            // After the appName text, the next text node becomes the tool version
                            // and the one after that becomes the XML version.
                            if (bFound)
                            {
                                if (curToolVer != "")
                                {
                                    serverXmlVer = textReader.Value;
                                    bFound = false;
                                }
                                else
                                {
                                    curToolVer = textReader.Value;
                                }
                            }

                            // This test follows the capture step, so the appName text itself is
                            // never stored as a version. The comparison is culture-sensitive and
                            // case-sensitive.
                            if (string.Compare(appName, textReader.Value, false) == 0)
                            {
                                bFound = true;
                            }

                            break;
                        // Element node
                        case XmlNodeType.Element:
                            break;
                        // Attribute node
                        case XmlNodeType.Attribute:
                            break;
                        // Processing Instruction node
                        case XmlNodeType.ProcessingInstruction:
                            break;
                        // Comment node
                        case XmlNodeType.Comment:
                            break;
                        // End Element node
                        case XmlNodeType.EndElement:
                            break;
                        // Entity End node
                        case XmlNodeType.EndEntity:
                            break;
                        // XML declaration node
                        case XmlNodeType.XmlDeclaration:
                            break;
                    }
                }

                if ((curToolVer.Length == 0) || (serverXmlVer.Length == 0))
                {
                    return false;
                }
                else
                {
                    // Substring(1) drops a leading prefix character. For example, "v1.5" against
                    // "v1.4" compares "1.5" with "1.4" and sets the flag.
                    if (compareVersion(serverXmlVer.Substring(1), localXmlVer.Substring(1)) == 1)
                    {
                        xmlUpdateFlag = true;
                    }
                    else
                    {
                        xmlUpdateFlag = false;
                    }

                    if (compareVersion(curToolVer.Substring(1), localToolVer) == 1)
                    {
                        toolUpdateFlag = true;
                    }
                    else
                    {
                        toolUpdateFlag = false;
                    }

                    return true;
                }
            }
            finally
            {
                if (textReader != null)
                {
                    textReader.Close();
                }
            }
        }

        /// <summary>
        /// Returns 1 when the server version is newer, -1 when it is older, and 0 when they are
        /// equal or indistinguishable. Parts are parsed with Convert.ToInt16, so a part that is
        /// non-numeric or above 32767 throws, as does a version with fewer than two parts.
        /// </summary>
        private int compareVersion(String serverAppVersion, String localAppVersion)
        {
            Console.WriteLine("serverAppVersion: " + serverAppVersion);
            Console.WriteLine("localAppVersion: " + localAppVersion);
            // Identical strings return 0 before any parsing happens.
            if (string.Compare(serverAppVersion, localAppVersion) == 0)
            {
                return 0;
            }
            else
            {
                String[] serverAppVs = serverAppVersion.Split('.');
                String[] localAppVs = localAppVersion.Split('.');
                // Numeric comparison orders "1.10" above "1.9": the majors are equal and 10 > 9.
                int serverVMajor = Convert.ToInt16(serverAppVs[0]);
                int localVMajor = Convert.ToInt16(localAppVs[0]);
                if (serverVMajor > localVMajor)
                {
                    return 1;
                }
                else if (serverVMajor < localVMajor)
                {
                    return -1;
                }

                int serverVMinor = Convert.ToInt16(serverAppVs[1]);
                int localVMinor = Convert.ToInt16(localAppVs[1]);
                if (serverVMinor > localVMinor)
                {
                    return 1;
                }
                else if (serverVMinor < localVMinor)
                {
                    return -1;
                }

                if ((serverAppVs.Count() > 2) && (localAppVs.Count() > 2))
                {
                    int serverVBeta = Convert.ToInt16(serverAppVs[2]);
                    int localVBeta = Convert.ToInt16(localAppVs[2]);
                    if (serverVBeta > localVBeta)
                    {
                        return 1;
                    }
                    else if (serverVBeta < localVBeta)
                    {
                        return -1;
                    }
                }
                // Equal major and minor parts with a third part on one side only: the longer
                // version is newer. For example, "1.2" against "1.2.0" returns -1.
                if (serverAppVs.Count() == 2)
                {
                    if (localAppVs.Count() > 2)
                    {
                        return -1;
                    }
                }
                if (serverAppVs.Count() > 2)
                {
                    if (localAppVs.Count() == 2)
                    {
                        return 1;
                    }
                }

                return 0;
            }

        }
    }
}
