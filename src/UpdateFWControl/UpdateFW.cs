/*
 * Finds firmware for a drive on the product portal and downloads the image. update_FW turns the
 * drive serial into a work-order code, and OpenURL fetches that order's page. The page's fields
 * give the server firmware version and a download address, which is returned through a ref
 * parameter when the server version is judged newer. Download is a separate call that saves a file
 * from such an address. The portal base address is the shared static ProductPortalURL, which
 * VersionCheck also uses.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Net.NetworkInformation;

namespace UpdateFWControl
{
    class UpdateFW
    {
        /// <summary>Base address of the product portal (setting ProductPortalURL).</summary>
        public static string ProductPortalURL = System.Configuration.ConfigurationManager.AppSettings["ProductPortalURL"] ?? "http://www.product-portal.example/";

        public string msgFWavailable { get; set; }

        /// <summary>
        /// Returns the body of the portal page for work order str_WO. It returns an empty string
        /// when no network is available or the request or read fails.
        /// </summary>
        public string OpenURL( string str_WO )
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return "";
            }

            string url;
            string sHtml = "";

            url = ProductPortalURL + "wono/" + str_WO + "/";
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";
                WebResponse response = request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                sHtml = reader.ReadToEnd();
                reader.Close();
                response.Close();
            }
            catch
            {
                return "";
            }
            return sHtml;
        }

        /// <summary>
        /// Saves the https file at FWDownloadURL as FWDownloadPath plus the URL's last path
        /// segment, returning false on any error after logging it. The two parts are concatenated
        /// as-is, so the folder must end with a separator.
        /// </summary>
        public bool Download(string FWDownloadURL, string FWDownloadPath)
        {
            Common.Common_Function f = new Common.Common_Function();
            int nLen = 0;
            bool bFind = false;
            string str_name = "";
            int nStrLen = FWDownloadURL.Length;

            try
            {
                // Only an https address is downloaded, so the image comes from the host it names.
                if (!FWDownloadURL.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                for (int i = nStrLen; !bFind && i > 0; --i)
                {
                    if ( FWDownloadURL.Substring(i-1, 1) == "/")
                    {
                        str_name = FWDownloadURL.Substring(i, nLen);
                        break;
                    }
                    else
                    {
                        nLen++;
                    }
                }

                // Download file, or log the error
                HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(FWDownloadURL);
                HttpWebResponse WebResponse = (HttpWebResponse)WebReq.GetResponse();
                 long fileSize = WebResponse.ContentLength;
                long DownloadedBytes = 0;
                Stream WebStream = WebResponse.GetResponseStream();
                byte[] downBuffer = new byte[8192];

                FileStream fs = new FileStream(FWDownloadPath+str_name,FileMode.Create,FileAccess.Write);

                int iByteSize = 0;
                // Copies in 8192-byte chunks until Read returns 0, which marks the end of the
                // response.
                do
                {
                    iByteSize = WebStream.Read(downBuffer, 0, downBuffer.Length);

                    if (iByteSize > 0)
                    {
                        fs.Write(downBuffer, 0, iByteSize);
                        DownloadedBytes += iByteSize;
                    }

                } while (iByteSize > 0);

                fs.Close();
                WebResponse.Close();
            }
            catch(Exception ex)
            {
                f.writeLog(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the portal for the firmware assigned to this drive's work order. It returns true,
        /// and sets FWDownloadURL, only when the server firmware is judged newer than diskFW and
        /// the page's address contains "http". It returns false otherwise. A page with fewer than
        /// five '&amp;'-separated fields throws IndexOutOfRangeException, which is not caught here.
        /// </summary>
        public bool update_FW(string diskSN, string diskFW, string modelName, bool isNVMeDrive, ref string FWDownloadURL)
        {
            Common.Common_Function f = new Common.Common_Function();
            string str_SN = diskSN;
            string str_WO = "";

            string str_encoder = "";
            string[] tokens = null;
            string DownLoadURL;
            int nLen = 0;

            // Serial lengths other than 10, 12 or 20 keep this value as the work order sent to the
            // portal.
            str_WO = "initial";

            str_SN = str_SN.Trim();
            nLen = str_SN.Length;

            str_encoder = nLen > 0 ? str_SN.Substring(0, 1) : "";
            string str_encoder2 = nLen > 1 ? str_SN.Substring(1, 1) : "";

            // A 12-character serial starting with "00" takes its six characters from index 2. For
            // example, "008146ABCDEF" gives "8146AB".
            if ((nLen == 12) && (str_encoder == "0") && (str_encoder2 == "0")) //eg.008146(JM)
            {
                str_WO = str_SN.Substring(2, 6);
            }
            else if (nLen == 12) //eg.ED8379(Kinsus)
            {
                str_WO = str_SN.Substring(0, 6);
            }
            else if (nLen == 20) //eg.FA1234YW820GT0000028	
            {
                // For these model names, a 20-character serial takes its first six characters;
                // other models use characters 8 to 13.
                if (modelName == "TS64GSSD720" || modelName == "TS128GSSD720" || modelName == "TS256GSSD720" || modelName == "TS512GSSD720" ||
                             modelName == "TS64GSSD320" || modelName == "TS128GSSD320" || modelName == "TS256GSSD320" ||
                             modelName == "TS64GMSA720" || modelName == "TS128GMSA720" || modelName == "TS256GMSA720")
                {
                    str_WO = str_SN.Substring(0, 6);
                }
                else
                {
                    str_WO = str_SN.Substring(8, 6);
                }
            }
            else if (nLen == 10) //eg.4T1036020051100130
            {
                str_WO = str_SN.Substring(0, 6);
            }

            string str_HTML = OpenURL(str_WO);

            if (str_HTML == "")
            {
                return false;
            }

            int nIndex = f.Find_Index(str_HTML, "P/N=");

            if (nIndex == -1)
            {
                return false;
            }

            // Treating "<br>" as another separator lets one Split yield the fields. Field 3 holds
            // the firmware version and field 4 the download address, each after its first '='.
            str_HTML = str_HTML.Replace("<br>", "&");

            tokens = str_HTML.Split('&');

            nIndex = f.Find_Index(tokens[3], "=");

            string str_serverFW = "";

            str_serverFW = tokens[3].Remove(0, nIndex + 1);

            // Equal versions, or an empty server version, mean there is nothing newer to offer.
            if ((str_serverFW == diskFW) || (str_serverFW == ""))
            {
                return false;
            }
            else
            {
                int pNewFW, pCurrFW;
                int i, j;

                //for NVMe disk version compare.
 
                if (diskFW.ToUpper().Contains("SVN"))
                {
                    pNewFW = Convert.ToInt32(str_serverFW.Substring(3, 3));
                    pCurrFW = Convert.ToInt32(diskFW.Substring(3, 3));
                    char[] char_FW = str_serverFW.Substring(5, 1).ToCharArray();
                    char[] char_FW2 = diskFW.Substring(5, 1).ToCharArray();
                    if (diskFW.Length > 6 && str_serverFW.Length > 6)
                    {
                        char_FW = str_serverFW.Substring(6, 1).ToCharArray();
                        char_FW2 = diskFW.Substring(6, 1).ToCharArray();
                    }

                    if (pNewFW < pCurrFW)
                    {
                        return false;
                    }
                    // With equal numbers, the server letter must be strictly greater. For example,
                    // "SVN123B" against "SVN123A" passes, while the same letter returns false. If
                    // either name is six characters or shorter, equal numbers pass.
                    if (pNewFW == pCurrFW && diskFW.Length > 6 && str_serverFW.Length > 6)
                    {
                        if (char_FW[0] < char_FW2[0] || char_FW[0] == char_FW2[0])
                        {
                            return false;
                        }
                    }

                }
                else
                {
                    // Dotted versions are compared segment by segment over the segments both sides
                    // have. The first segment that differs decides, and an older server segment
                    // returns false at once.
                    string[] serverDiskFW = str_serverFW.Split('.');
                    string[] localDiskFW = diskFW.Split('.');

                    int decidingLength = 0;
                    bool hasBigger = false;
                    for (i = 0; i < localDiskFW.Length && i < serverDiskFW.Length; i++)
                    {
                        // Numeric segments are compared as numbers, so 10 is newer than 9.
                        if (int.TryParse(serverDiskFW[i], out int newSegment) && int.TryParse(localDiskFW[i], out int currSegment) && newSegment != currSegment)
                        {
                            if (newSegment < currSegment)
                            {
                                return false;
                            }
                            hasBigger = true;
                            break;
                        }
                        // Segments that are not both numeric, or that parse to the same number,
                        // are compared character by character over the shorter length.
                        char[] char_FW = serverDiskFW[i].ToCharArray();
                        char[] char_FW2 = localDiskFW[i].ToCharArray();
                        if (serverDiskFW[i].Length < localDiskFW[i].Length)
                        {
                            decidingLength = serverDiskFW[i].Length;
                        }
                        else
                        {
                            decidingLength = localDiskFW[i].Length;
                        }
                        for (j = 0; j < decidingLength; j++)
                        {
                            if (char_FW[j] < char_FW2[j])
                            {
                                return false;
                            }
                            if (char_FW[j] > char_FW2[j])
                            {
                                hasBigger = true;
                                break;
                            }
                        }
                        if (hasBigger)
                        {
                            break;
                        }
                    }

                    // If no segment was newer and both strings have the same length, the versions
                    // are treated as equal.
                    if (str_serverFW.Length == diskFW.Length && hasBigger == false)
                    {
                        return false;
                    }

                    // If no segment was newer, only a longer server string counts as newer. For
                    // example, "1.2a" against "1.2" proceeds, while "1.2" against "1.2a" returns
                    // false.
                    if (hasBigger == false && diskFW.Length > str_serverFW.Length)
                    {
                        return false;
                    }
        		}

                nIndex = f.Find_Index(tokens[4], "=");
                DownLoadURL = tokens[4].Remove(0, nIndex + 1);

                // Find_Substring decides whether the address contains "http". Download
                // additionally requires an https prefix.
                if ( !f.Find_Substring( DownLoadURL, "http"))
                {
                    return false;
                }
                else
                {
                    FWDownloadURL = DownLoadURL;

                    return true;
                }
            }
        }
    }//end class
}
