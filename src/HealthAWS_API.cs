/*
 * Calls a cloud HTTP API to register SSD health data and to look up stored records by serial
 * number. UploadtoDynamoDB copies the device's SMART items into SMARTDBItem objects, wraps them
 * with device fields and global system info in a RegRequest_API, and posts the JSON to the
 * "register" endpoint, returning the response's "result" field. QuerySN posts a QueryReq to
 * "query" and turns the response's "data" array into HealthInfo records. Both go through
 * sendRequest, which first runs ConnectionExists (interface check plus a TCP connect to a
 * configurable host and port) and returns "" when offline, so callers then get "" or an empty
 * array.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Configuration;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SSDScopeApp
{
    class HealthAWS_API
    {
        /// <summary>
        /// Read once at type initialization, falling back to the default when the setting is
        /// absent; endpoint names are appended directly, so the base must end with "/".
        /// </summary>
        public static string AWS_URL = ConfigurationManager.AppSettings["CloudApiURL"] ?? "https://api.galvoniacloud.example/scope/";

        /// <summary>The host ConnectionExists connects to (settings ConnectionCheckHost and ConnectionCheckPort).</summary>
        public static string ConnectionCheckHost = ConfigurationManager.AppSettings["ConnectionCheckHost"] ?? "www.google.com";
        /// <summary>
        /// The setting must parse as an integer, otherwise type initialization throws and the class
        /// cannot be used.
        /// </summary>
        public static int ConnectionCheckPort = int.Parse(ConfigurationManager.AppSettings["ConnectionCheckPort"] ?? "80");



        public string UploadtoDynamoDB(TSDevice device)
        {
            //url for insert data
            string url = AWS_URL + "register";

            List<SMARTDBItem> smart_list = new List<SMARTDBItem>();

            //set smart_list for post
            foreach (SMARTItem itm in device.glo_SMARTItem_list)
            {
                // Only id, feature and content are copied from each SMART item.
                SMARTDBItem temp = new SMARTDBItem();

                temp.id = itm.id;
                temp.feature = itm.feature;
                temp.content = itm.content;

                smart_list.Add(temp);
            }

            var regRequest = new RegRequest_API(device.sn, device.modelName, device.controller,
                                device.fwVersion, device.healthPercentage, device.averageEraseCnt,
                                device.currentBadSpareCnt, device.powerCycle,
                                device.validSpareBlock, smart_list, globalValues.systemInfoDict);


            //Upload
            var regRequest_json = JsonConvert.SerializeObject(regRequest);
            string readResult = sendRequest(url, regRequest_json);

            //Parse result
            if (!string.IsNullOrEmpty(readResult))
            {
                Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(readResult);
                // The response must be a flat JSON object of strings that contains "result"; a
                // missing key throws KeyNotFoundException to the caller.
                return dict["result"].ToString();
            }
            else
            {
                return "";
            }
        }

        public HealthInfo[] QuerySN(string sn)
        {
            //url for query data
            string url = AWS_URL + "query";

            //post
            var queryReq = new QueryReq(sn);
            var queryreq_json = JsonConvert.SerializeObject(queryReq);
            string readResult = sendRequest(url, queryreq_json);

            //Parse result
            if (!string.IsNullOrEmpty(readResult))
            {
                //get json data
                JObject json = JsonConvert.DeserializeObject<JObject>(readResult);

                JToken attributeValue;
                // A response lacking "data", like an empty or offline response, falls through to
                // the empty array.
                if (json.TryGetValue("data", out attributeValue))
                {
                    var healthList = JsonConvert.DeserializeObject<HealthInfo[]>(attributeValue.ToString());
                    return healthList;
                }     
            }

            return new HealthInfo[] {};
        }

        static private string sendRequest(string url, string postBody)
        {
            // Each request pays for a full connectivity check, including a TCP connect, before
            // posting.
            if (!ConnectionExists())
            {
                return "";
            }
            else
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";

                request.Headers.Add("Authorization", "YOUR_AUTHORIZATION_VALUE");
                request.ContentType = "application/x-www-form-urlencoded";

                // 將 string 轉換成 byte[]
                var data = Encoding.UTF8.GetBytes(postBody);

                // Errors from GetRequestStream or GetResponse, such as WebException on a failed
                // status, are not caught here and reach the callers of UploadtoDynamoDB and
                // QuerySN.
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                string jsonResult = string.Empty;

                //get result
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        jsonResult = reader.ReadToEnd();
                    }
                }

                return jsonResult;
            }
        }


        public static bool ConnectionExists()
        {
            // The cheap interface check runs first so no TCP attempt is made when no network
            // interface is up.
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()) return false;

            try
            {
                var client = new System.Net.Sockets.TcpClient(ConnectionCheckHost, ConnectionCheckPort);
                client.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }  
                   
        }
    }
}
