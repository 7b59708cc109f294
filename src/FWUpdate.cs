/*
 * Looks up the firmware a drive should be updated to. update_FW reduces the drive serial to a
 * six-character woName chosen by serial length and model, and OpenURL sends it with the current
 * firmware version as a GET to the firmware service. The JSON reply is deserialized into
 * WebFWInfo_Packet, and the target version and file name go back through ref parameters, with
 * false returned on failure. Parse and content failures are also reported to AppCenter and the GA4
 * tracker. The other DTOs mirror the presigned-URL request and reply used by FWUpdateWindow.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using System.Globalization;
using System.Threading;
using System.Configuration;

namespace SSDScopeApp
{
    public class PostData
    {
        public string Action { get; set; }

        public string Key { get; set; }
    }

    public class WebFWInfo
    {
        public string url { get; set; }
        public string version { get; set; }
        public string filename { get; set; }
    }

    public class WebFWURLInfo
    {
        public string Action { get; set; }

        public string Url { get; set; }

        public string ContentType { get; set; }
    }

    public class WebFWInfo_Packet
    {
        public string code { get; set; }
        public WebFWInfo result { get; set; }
    }

    public class WebFWInfo_URLPacket
    {
        public string code { get; set; }
        public WebFWURLInfo result { get; set; }
    }

    public static class FWUpdate
    {
        /// <summary>Base address of the firmware service (setting FWServiceURL).</summary>
        public static string FWServiceURL = ConfigurationManager.AppSettings["FWServiceURL"] ?? "https://api.fwservice.example/";

        /// <summary>
        /// diskSN must be non-null because Trim is called on it directly. fwFileName and targetFW
        /// are written only when true is returned.
        /// </summary>
        public static bool update_FW(string diskSN, string diskFW, string modelName, ref string fwFileName, ref string targetFW)
        {

            string strSN = diskSN;
            string woName = string.Empty;
            string strFW = diskFW;
            string str_modelName = modelName;

            string strFirst = string.Empty;
            string strSecond = string.Empty;
            int iCount = 0;
            string strThird = string.Empty;

            // Serials whose length is not 10, 12 or 20 leave this value unchanged, and it is then
            // sent to the service as the woName.
            woName = "initial";

            // Step1. 檢查序號字串長度是否合法
            strSN = strSN.Trim();
            iCount = strSN.Length;

            // The length guards keep Substring from throwing on empty or one-character serials.
            strFirst = iCount > 0 ? strSN.Substring(0, 1) : string.Empty;
            strSecond = iCount > 1 ? strSN.Substring(1, 1) : string.Empty;

            // Example: the 12-character serial "00AB12CD3456" gives "AB12CD", skipping the two
            // leading zeros, while "9XAB12CD3456" gives "9XAB12".
            if (iCount == 12 && strFirst == "0" && strSecond == "0") woName = strSN.Substring(2, 6);
            else if (iCount == 12) woName = strSN.Substring(0, 6);
            else if (iCount == 20)
            {
                if (str_modelName == "TS64GSSD720" ||
                    str_modelName == "TS128GSSD720" ||
                    str_modelName == "TS256GSSD720" ||
                    str_modelName == "TS512GSSD720" ||
                    str_modelName == "TS64GSSD320" ||
                    str_modelName == "TS128GSSD320" ||
                    str_modelName == "TS256GSSD320" ||
                    str_modelName == "TS64GMSA720" ||
                    str_modelName == "TS128GMSA720" ||
                    str_modelName == "TS256GMSA720")
                {
                    woName = strSN.Substring(0, 6);
                }
                else
                {
                    // For models outside the list, a 20-character serial contributes characters 8
                    // through 13, so "ABCDEFGH123456IJKLMN" yields "123456".
                    woName = strSN.Substring(8, 6);
                }
            }
            else if (iCount == 10) woName = strSN.Substring(0, 6);


            // Step2. 連線查詢韌體檔案完整檔名
            string fwInfoJson = OpenURL(woName, diskFW);

            // OpenURL returns an empty string when the request throws, so network failures end
            // here without any telemetry.
            if (string.IsNullOrEmpty(fwInfoJson))
            {
                return false;
            }

            var fwInfo_pack = new WebFWInfo_Packet();

            try
            {
                // If parsing throws, fwInfo_pack keeps the empty packet whose result is null. The
                // check below then also fails, so a second, content-fail event is sent.
                fwInfo_pack = JsonConvert.DeserializeObject<WebFWInfo_Packet>(fwInfoJson);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.FWParsingException);
                globalValues.parameters.Add(EventParameter.Reason, "WO:" + woName);
                globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
            }

            if (fwInfo_pack == null || fwInfo_pack.result == null || string.IsNullOrEmpty(fwInfo_pack.result.version) || string.IsNullOrEmpty(fwInfo_pack.result.url))
            {
                globalValues.parameters.Add(EventParameter.ErrorType, ErrorType.FWContentFail);
                globalValues.parameters.Add(EventParameter.Reason, "WO:" + woName);
                globalValues.GA4tracker.trackEventAsync(EventName.WebApiError, ref globalValues.parameters);
                return false;
            }

            // Only version and url are validated; filename is copied even if it is null or empty.
            targetFW = fwInfo_pack.result.version;
            fwFileName = fwInfo_pack.result.filename;

            return true;
        }

        /// <summary>
        /// Sends GET to FWServiceURL + "v1/ssd/fw/{str_WO}?version={dev_fw}" with UTF-8 decoding
        /// and returns the body, or an empty string if DownloadString throws.
        /// </summary>
        private static string OpenURL(string str_WO, string dev_fw)
        {
            string result_str = string.Empty;

            using (WebClient webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers.Add(HttpRequestHeader.Authorization, "YOUR_API_AUTHORIZATION");

                string str_source = string.Empty;
                CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
                // The thread culture is switched to en-US around the request and set back
                // afterwards.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                try
                {
                    str_source = webClient.DownloadString(FWServiceURL + "v1/ssd/fw/" + str_WO + "?version=" + dev_fw);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                Thread.CurrentThread.CurrentCulture = oldCI;
                Thread.CurrentThread.CurrentUICulture = oldCI;

                result_str = str_source;

            }

            return result_str;
        }

        /// <summary>
        /// Returns the ordinal, case-insensitive position of sub in source, or -1 when it is
        /// absent.
        /// </summary>
        private static int Find_Index(string source, string sub)
        {
            int index = source.IndexOf(sub, StringComparison.OrdinalIgnoreCase);
            return index;
        }
    }
}
