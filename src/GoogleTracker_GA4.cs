/*
 * Sends usage events to the Google Analytics 4 Measurement Protocol. The constructor checks the
 * network, loads a client ID from the current user's registry (creating and saving a new GUID when
 * none is stored and the network is up), and reads the OS name and details through WMI and the
 * registry. trackEventAsync adds app and OS user properties and two fixed event parameters,
 * serializes everything with ConvertToJSONData, empties the caller's dictionary, then starts a
 * thread that runs trackEvent. trackEvent puts the measurement ID and API secret in the query
 * string, and postData uploads the JSON, appending the body to a log file beside the assembly when
 * the upload throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SSDScopeApp
{
    public class GoogleTracker_GA4
    {
        /// <summary>
        /// Set only in the constructor and checked by postData, so an instance created while
        /// offline never sends any event.
        /// </summary>
        public bool isNetworkAvailable;

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that keeps the client ID between runs.
        /// </summary>
        private const string registryKeyPath = "Software\\Galvonia\\SSD_Scope_v4";

        /// <summary>
        /// Used both as client_id and as the session_id event parameter, so every event from this
        /// install carries the same value in both places.
        /// </summary>
        public string googleClientID = string.Empty;

        public class OSInformation
        {
            public string OSVersion = string.Empty;
            public string detailOSVersion = string.Empty;

            public OSInformation()
            { }
        }

        public OSInformation OSVerInfo = new OSInformation();

        private string MeasurementID = "YOUR_MEASUREMENT_ID";
        private string APISecret = "YOUR_API_SECRET";

        private string googleURL = "https://www.google-analytics.com/mp/collect";
        private string googleDebugURL = "https://www.google-analytics.com/debug/mp/collect";


        public GoogleTracker_GA4()
        {
            //Check Network Connect
            isNetworkAvailable = Utilities.ConnectionExists();

            //get clientID
            string clientID = getRegistryValue("ClientID") as string;

            //Get OS Version
            OSVerInfo = getOSVerInfo();

            // Offline with no stored ID, nothing is saved and googleClientID stays null, because
            // getRegistryValue returns null for a missing value.
            if (String.IsNullOrEmpty(clientID) && isNetworkAvailable)
            {
                clientID = Guid.NewGuid().ToString();

                //save client ID in the registry key
                setRegistryValue("ClientID", clientID);
            }

            googleClientID = clientID;
        }

        public void setRegistryValue(String key, object value)
        {
            // CreateSubKey opens the subkey or creates it when missing, so the first save needs no
            // setup step.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            registryKey.SetValue(key, value);

            registryKey.Close();
        }

        public object getRegistryValue(String key)
        {
            // CreateSubKey is used for reading too, so a read also creates the empty subkey;
            // GetValue returns null when the name is absent.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(registryKeyPath);

            if (registryKey == null)
                return null;

            object val = registryKey.GetValue(key);

            registryKey.Close();

            return val;
        }


        public OSInformation getOSVerInfo()
        {
            OSInformation osInfo = new OSInformation();

            // The first entry contained in the WMI Caption wins, e.g. "Microsoft Windows 10 Pro"
            // gives "Windows 10"; a caption matching none falls back to "Windows".
            string[] windowOSList = { "Windows 7", "Windows 8", "Windows 10", "Windows 11"};

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_OperatingSystem");

            ManagementObjectCollection collection = objMOS.Get();

            ManagementObject mos = (ManagementObject)collection.OfType<ManagementObject>().FirstOrDefault();

            osInfo.OSVersion =  windowOSList.FirstOrDefault(os => (mos["Caption"].ToString()).Contains(os));
            if (string.IsNullOrEmpty(osInfo.OSVersion))
                osInfo.OSVersion = "Windows";

            // Registry.GetValue returns the "" default when ReleaseId is absent, giving e.g.
            // "64-bit version " with nothing after it.
            object rawDisplayVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "");

            if (mos["OSArchitecture"] != null && rawDisplayVersion != null)
                osInfo.detailOSVersion = mos["OSArchitecture"].ToString() + " version " + rawDisplayVersion.ToString();

            return osInfo;
        }

        /// <summary>
        /// The caller's param dictionary is changed: two keys are added, then it is emptied before
        /// this returns. Add throws if it already holds engagement_time_msec or session_id. A
        /// passed user dictionary keeps the three overwritten properties.
        /// </summary>
        public void trackEventAsync(string name, ref Dictionary<string, string> param, Dictionary<string, string> user = null)
        {
            if (user == null)
                user = new Dictionary<string, string>();

            user["app_version"] = globalValues.APPVersion;
            user["os_version"] = OSVerInfo.OSVersion;
            user["os_info"] = OSVerInfo.detailOSVersion;

            //Add event in necessary
            param.Add("engagement_time_msec", "10");
            param.Add("session_id", this.googleClientID);

            string jsonBody = ConvertToJSONData(name, user, param);

            // jsonBody is already a finished string, so clearing here cannot change what the
            // thread sends.
            param.Clear();

            //Create a thread to prevent text scrolling from being blocked.
            var trackThread = new Thread(() => trackEvent(jsonBody));
            // The thread is started but never joined, and postData's result is dropped; a new
            // Thread is a foreground thread, so the process stays alive until the post ends.
            trackThread.Start();
        }

        public void trackEvent(string jsonBody)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("measurement_id", MeasurementID);
            param.Add("api_secret", APISecret);

            postData(param, jsonBody);
        }


        /// <summary>
        /// Builds one payload holding a single event, e.g.
        /// {"client_id":id,"user_properties":{"app_version":{"value":v}},"events":[{"name":name,"params":{...}}]};
        /// each user value is wrapped in a "value" object while event params stay flat strings.
        /// </summary>
        public string ConvertToJSONData(string name, Dictionary<string, string> user, Dictionary<string, string> param)
        {
            //https://developers.google.com/analytics/devguides/collection/ga4/user-properties?client_type=gtm#events_vs._user_properties
            JObject jsonObj = new JObject();
            jsonObj.Add("client_id", this.googleClientID);

            //user properties
            JObject jsonUserProperty = new JObject();
            foreach (KeyValuePair<string, string> kvp in user)
            {
                JObject eleValue = new JObject();
                eleValue.Add("value", kvp.Value);
                jsonUserProperty.Add(kvp.Key, eleValue);
            }

            JArray jsonEvents = new JArray();
            JObject jsonEvent = new JObject();
            jsonEvent.Add("name", name);

            JObject jsonParam = new JObject();
            foreach (KeyValuePair<string, string> kvp in param)
            {
                jsonParam.Add(kvp.Key, kvp.Value);
            }

            jsonEvent.Add("params", jsonParam);
            jsonEvents.Add(jsonEvent);

            jsonObj.Add("user_properties", jsonUserProperty);
            jsonObj.Add("events", jsonEvents);
            Console.WriteLine(jsonObj.ToString());
            return jsonObj.ToString();
        }

        /// <summary>
        /// Returns true only when UploadData throws nothing; WebClient throws on a failed HTTP
        /// status, so those go through the catch, and it returns false without a request when
        /// offline.
        /// </summary>
        private bool postData(Dictionary<string, string> param, string jsonData)
        {
            if (isNetworkAvailable)
            {
                string postData = "";
                foreach (string key in param.Keys)
                {
                    if (postData != "")
                    {
                        postData += "&";
                    }
                    if (param[key] != null)
                    {
                        // Values are escaped with Uri.EscapeUriString, giving e.g.
                        // "measurement_id=A&api_secret=B" appended after "?".
                        postData += key.ToString() + "=" + Uri.EscapeUriString(param[key].ToString());
                    }
                }

                string url = googleURL + "?" + postData;

                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        wc.Headers.Add(HttpRequestHeader.ContentType, "application/json;charset=utf-8");
                        var response = wc.UploadData(url, "POST", Encoding.UTF8.GetBytes(jsonData));
                    }


                    return true;
                }
                catch
                {
                    // Only the JSON body is logged, one line per failure; the exception and URL
                    // are not recorded.
                    WriteTrackErrLog(jsonData);
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        private static void WriteTrackErrLog(string str)
        {
            // The log lives next to the executing assembly; any write error is swallowed so
            // logging never throws into the tracking thread.
            string strFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string strFileName = strFolderPath + "\\" + "TrackErrLog.txt";

            try
            {
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.AppendLine(str);

                using (StreamWriter swriter = new StreamWriter(strFileName, append: true))
                {
                    swriter.Write(strBuilder.ToString());
                }
            }
            catch { }
        }


    }
}
