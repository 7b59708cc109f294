// Stand-in for the maker's cloud services (not reachable from here), on 127.0.0.1:
//   firmware service  GET  v1/ssd/fw/{work order}?version={fw}   newer firmware for a drive, or none
//                     POST ssd/s3/presigned-url {Action, Key}     download address of a firmware file
//   cloud API         POST scope/register {drive health record}   stores the record by serial number
//                     POST scope/query {sn}                       the records stored for a serial number
//                     POST scope/version {tag, category, lang}    newest tool and model-XML versions
//                     POST scope/downloadpath {action, path, ...} download address of a file it serves
//   product portal    GET  wono/{work order}/                     firmware page of the page-based screens
//                     GET  files/software/ini.xml                 tool and XML versions for those screens
//   files             GET  files/{path}                           a file from the "files" folder beside it
// Versions and files come from server-data.json beside it; health records are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public class CloudServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly string baseAddress;
        private readonly string filesFolder;
        private readonly Dictionary<string, List<JObject>> healthRecords = new Dictionary<string, List<JObject>>();

        public CloudServer(int port, string dataFile)
        {
            baseAddress = "http://127.0.0.1:" + port + "/";
            data = JObject.Parse(File.ReadAllText(dataFile));
            filesFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files");
            listener.Prefixes.Add(baseAddress);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "server-data.json");
            CloudServer server = new CloudServer(port, dataFile);
            server.Start();
            Console.WriteLine("Serving on " + server.baseAddress + " (Enter stops it)");
            Console.ReadLine();
            server.Stop();
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context);
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            HttpListenerResponse response = context.Response;
            try
            {
                if (path.StartsWith("v1/ssd/fw/"))
                    Reply(response, Json(NewerFirmware(path.Substring("v1/ssd/fw/".Length), context.Request.QueryString["version"])), "application/json");
                else if (path == "ssd/s3/presigned-url")
                    Reply(response, Json(FirmwareDownload((string)JObject.Parse(body)["Key"])), "application/json");
                else if (path == "scope/register")
                    Reply(response, Json(Register(JObject.Parse(body))), "application/json");
                else if (path == "scope/query")
                    Reply(response, Json(Query((string)JObject.Parse(body)["sn"])), "application/json");
                else if (path == "scope/version")
                    Reply(response, Json(Versions()), "application/json");
                else if (path == "scope/downloadpath")
                    Reply(response, Json(DownloadPath((string)JObject.Parse(body)["path"])), "application/json");
                else if (path.StartsWith("wono/"))
                    FirmwarePage(response, path.Substring("wono/".Length));
                else if (path == "files/software/ini.xml")
                    Reply(response, "<software><tool><name>SSDScope</name><version>" + data["app"]["toolbox"] + "</version><xml>" + data["app"]["xml"] + "</xml></tool></software>", "text/xml");
                else if (path.StartsWith("files/") && File.Exists(Path.Combine(filesFolder, path.Substring("files/".Length))))
                    Reply(response, File.ReadAllBytes(Path.Combine(filesFolder, path.Substring("files/".Length))), "application/octet-stream");
                else
                    NotFound(response);
            }
            catch (JsonException)
            {
                response.StatusCode = 400;
                response.Close();
            }
        }

        private JToken Firmware(string key, string value)
        {
            return data["firmware"].FirstOrDefault(entry => (string)entry[key] == value);
        }

        /// <summary>The work order's firmware when it is newer than the drive's, else no result.</summary>
        private JObject NewerFirmware(string workOrder, string driveVersion)
        {
            JToken firmware = Firmware("wo", workOrder);
            if (firmware == null || string.CompareOrdinal((string)firmware["version"], driveVersion ?? string.Empty) <= 0)
                return new JObject { ["code"] = "404", ["result"] = null };
            return new JObject
            {
                ["code"] = "200",
                ["result"] = new JObject { ["url"] = FileAddress((string)firmware["filename"]), ["version"] = firmware["version"], ["filename"] = firmware["filename"] }
            };
        }

        private JObject FirmwareDownload(string fileName)
        {
            if (Firmware("filename", fileName) == null)
                return new JObject { ["code"] = "404", ["result"] = null };
            return new JObject
            {
                ["code"] = "200",
                ["result"] = new JObject { ["Action"] = "get", ["Url"] = FileAddress(fileName), ["ContentType"] = "application/octet-stream" }
            };
        }

        private JObject Register(JObject record)
        {
            string sn = (string)record["sn"];
            if (string.IsNullOrEmpty(sn))
                return new JObject { ["result"] = "fail" };
            lock (healthRecords)
            {
                if (!healthRecords.ContainsKey(sn)) healthRecords[sn] = new List<JObject>();
                healthRecords[sn].Add(record);
            }
            return new JObject { ["result"] = "success" };
        }

        private JObject Query(string sn)
        {
            lock (healthRecords)
            {
                List<JObject> records;
                healthRecords.TryGetValue(sn ?? string.Empty, out records);
                return new JObject { ["data"] = new JArray(records ?? new List<JObject>()) };
            }
        }

        private JObject Versions()
        {
            JToken app = data["app"];
            return new JObject
            {
                ["code"] = "200",
                ["result"] = new JObject
                {
                    ["path"] = app["path"],
                    ["version"] = new JObject { ["toolbox"] = app["toolbox"], ["xml"] = app["xml"] },
                    ["releasenote"] = app["releasenote"]
                }
            };
        }

        private JObject DownloadPath(string path)
        {
            if (!data["files"].Any(file => (string)file == path))
                return new JObject { ["code"] = "404", ["result"] = null };
            return new JObject { ["code"] = "200", ["result"] = new JObject { ["url"] = FileAddress(path) } };
        }

        /// <summary>The page lists work order, part number, model, firmware and its address, one to a line.</summary>
        private void FirmwarePage(HttpListenerResponse response, string workOrder)
        {
            JToken firmware = Firmware("wo", workOrder.Trim('/'));
            if (firmware == null)
            {
                NotFound(response);
                return;
            }
            Reply(response, "WO=" + firmware["wo"] + "<br>P/N=" + firmware["model"] + "<br>Model=" + firmware["model"] +
                "<br>FW=" + firmware["version"] + "<br>URL=" + FileAddress((string)firmware["filename"]), "text/html");
        }

        private string FileAddress(string path)
        {
            return baseAddress + "files/" + path;
        }

        private static string Json(JObject value)
        {
            return value.ToString(Formatting.None);
        }

        private static void Reply(HttpListenerResponse response, string text, string contentType)
        {
            Reply(response, Encoding.UTF8.GetBytes(text), contentType);
        }

        private static void Reply(HttpListenerResponse response, byte[] body, string contentType)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static void NotFound(HttpListenerResponse response)
        {
            response.StatusCode = 404;
            response.Close();
        }
    }
}
