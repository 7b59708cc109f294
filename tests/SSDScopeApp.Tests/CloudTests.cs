/*
 * Runs the firmware, health-record, app-version, analytics and product-portal clients against a
 * local HTTP server instead of the real cloud. CloudServerFixture starts one server for the whole
 * test class on a free loopback port. It writes that address into static settings of FWUpdate,
 * HealthAWS_API and UpdateFW, and installs a GA4 tracker made without its constructor. Those
 * settings are static and shared, and two tests repoint them at a closed port or at a fixed-answer
 * server. So each CloudTests constructor, which xUnit runs once per test, points them back at the
 * fixture's server before the test body starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SSDScopeApp.Tests
{
    /// <summary>
    /// Starts the cloud stand-in from stubs/CloudServer on a free loopback port and points the
    /// program's server settings at it.
    /// </summary>
    public class CloudServerFixture : IDisposable
    {
        public CloudServerFixture()
        {
            // The port is found before the address is built, and the server is given the same
            // number, so the address and the listener agree.
            Port = FreePort();
            BaseAddress = "http://127.0.0.1:" + Port + "/";
            // The second argument is the data file copied next to the test assembly, located from
            // AppContext.BaseDirectory rather than from the current directory.
            Server = new CloudServer.CloudServer(Port, Path.Combine(AppContext.BaseDirectory, "server-data.json"));
            Server.Start();
            PointAt(BaseAddress);
            // The connection check is aimed at the same host and port, so it is made against this
            // local server too.
            HealthAWS_API.ConnectionCheckHost = "127.0.0.1";
            HealthAWS_API.ConnectionCheckPort = Port;

            // The GA4 tracker reads the registry and WMI when it is built; the error events only
            // need its OS information (it sends nothing without a network check).
            GoogleTracker_GA4 tracker = (GoogleTracker_GA4)RuntimeHelpers.GetUninitializedObject(typeof(GoogleTracker_GA4));
            // GetUninitializedObject runs no constructor and no field initializers, so every other
            // field of the tracker stays null or zero; only OSVerInfo is given a value here.
            tracker.OSVerInfo = new GoogleTracker_GA4.OSInformation();
            // The tracker is put in the global slot that the analytics test reads back through
            // globalValues.GA4tracker.
            globalValues.GA4tracker = tracker;
        }

        public CloudServer.CloudServer Server { get; }
        public int Port { get; }
        public string BaseAddress { get; }

        /// <summary>
        /// The health API gets "scope/" appended to the base, while the two firmware settings take
        /// the bare base address. Called by the fixture, by each test constructor, and by the two
        /// tests that point at a different server.
        /// </summary>
        public static void PointAt(string baseAddress)
        {
            FWUpdate.FWServiceURL = baseAddress;
            HealthAWS_API.AWS_URL = baseAddress + "scope/";
            UpdateFWControl.UpdateFW.ProductPortalURL = baseAddress;
        }

        /// <summary>
        /// Binding a listener to port 0 makes the OS choose a free port, which is read back from
        /// LocalEndpoint. Stopping the listener releases the port for the caller, so it is free
        /// only at the moment it is probed.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// xUnit disposes a class fixture once, after every test in the class has run, so the
        /// server stays up for all of them.
        /// </summary>
        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class CloudTests : IClassFixture<CloudServerFixture>
    {
        private readonly CloudServerFixture cloud;

        public CloudTests(CloudServerFixture cloud)
        {
            this.cloud = cloud;
            // Undoes any repointing left by an earlier test, since the settings are static and
            // outlive a test instance.
            CloudServerFixture.PointAt(cloud.BaseAddress);
        }

        [Fact]
        public void OlderFirmwareGetsTheNewerOnesNameAndCurrentGetsNone()
        {
            // Both outputs start empty so the asserts show what update_FW wrote through the refs.
            string fileName = "", version = "";
            Assert.True(FWUpdate.update_FW("ED8379000001", "S0T1", "TS256GSSD230S", ref fileName, ref version));
            // Firmware S0T1 is older than what the server holds for this model, so it returns true
            // with S0T2's zip name and version.
            Assert.Equal(("SSD230S_S0T2.zip", "S0T2"), (fileName, version));

            // The outputs are cleared again so the next assert proves nothing was written for the
            // current firmware S0T2.
            fileName = version = "";
            Assert.False(FWUpdate.update_FW("ED8379000001", "S0T2", "TS256GSSD230S", ref fileName, ref version));
            Assert.Equal(("", ""), (fileName, version));
            // An empty serial number gives false even for the older firmware.
            Assert.False(FWUpdate.update_FW("", "S0T1", "TS256GSSD230S", ref fileName, ref version));
        }

        [Fact]
        public void UploadedHealthRecordIsFoundBySerialNumber()
        {
            TSDevice device = new TSDevice { sn = "G20261214", modelName = "TS256GSSD230S", controller = "SM2258", fwVersion = "S0T1", healthPercentage = 97, averageEraseCnt = 150 };
            device.glo_SMARTItem_list.Add(new SMARTItem { id = "0x09", feature = "Power-On Hours", content = "1234" });
            HealthAWS_API api = new HealthAWS_API();

            // The upload reports its outcome as the string "success" rather than as a bool.
            Assert.Equal("success", api.UploadtoDynamoDB(device));

            // Assert.Single requires exactly one record for the serial, and the health is compared
            // as the float 97f.
            HealthInfo record = Assert.Single(api.QuerySN("G20261214"));
            Assert.Equal(("TS256GSSD230S", "S0T1", 97f, 150), (record.model, record.fw, record.health, record.averageEraseCount));
            Assert.Empty(api.QuerySN("UNKNOWN"));
        }

        [Fact]
        public void AppVersionRequestSaysWhetherANewerVersionExists()
        {
            string newToolVersion = "", releaseNote = "";
            bool xmlUpdate = false;

            // For local version v2.5 the check returns true with the server's tool version v4.2.0,
            // an XML update flag and the release note.
            Assert.True(new AppUpdate().hasNewVersion("SSDScopeApp", "v2.5", ref newToolVersion, ref xmlUpdate, ref releaseNote));
            Assert.Equal(("v4.2.0", true, "Newer drive models supported."), (newToolVersion, xmlUpdate, releaseNote));

            // The refs still hold the first call's values; only xmlUpdate is checked, and it is
            // false for v2.6.
            Assert.True(new AppUpdate().hasNewVersion("SSDScopeApp", "v2.6", ref newToolVersion, ref xmlUpdate, ref releaseNote));
            Assert.False(xmlUpdate);

            // The updater is downloaded from the address the cloud gives for it; a file it does not
            // hold gets no address.
            string updater = new Utilities().AskDownloadURL(globalValues.AWSFileFolder + "Update.exe");
            // The expected link is on the fixture's own server, so the download below is served
            // locally.
            Assert.Equal(cloud.BaseAddress + "files/SSDScope/windows/Update.exe", updater);
            // A random folder under the temp path, ending in a separator, because the check below
            // joins the folder and the file name by plain concatenation.
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(directory);
            Assert.True(Utilities.Download(updater, directory, "Update.exe"));
            Assert.True(File.Exists(directory + "Update.exe"));
            Directory.Delete(directory, true);
            // Asking for a file the server does not hold returns an empty string, not null.
            Assert.Equal("", new Utilities().AskDownloadURL(globalValues.AWSFileFolder + "missing.zip"));
        }

        [Fact]
        public void AnalyticsPayloadCarriesTheEventsParameters()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string> { { EventParameter.Action, Action.WatchSMART } };
            Dictionary<string, string> user = new Dictionary<string, string> { { "app_version", "4.1" } };

            // Uses the tracker installed by the fixture; only the JSON text is built here, and it
            // is parsed back to check its shape.
            JObject payload = JObject.Parse(globalValues.GA4tracker.ConvertToJSONData(EventName.Function, user, parameters));

            Assert.Equal(EventName.Function, (string)payload["events"][0]["name"]);
            Assert.Equal(Action.WatchSMART, (string)payload["events"][0]["params"][EventParameter.Action]);
            // User properties are nested as objects with a "value" key, so app_version is read
            // from user_properties.app_version.value.
            Assert.Equal("4.1", (string)payload["user_properties"]["app_version"]["value"]);
        }

        [Fact]
        public void PageScreensReadFirmwareAndVersionsFromTheProductPortal()
        {
            string downloadURL = "";
            // UpdateFW returns the full download address, on the fixture server under files/,
            // instead of a file name and a version.
            Assert.True(new UpdateFWControl.UpdateFW().update_FW("ED8379000001", "S0T1", "TS256GSSD230S", false, ref downloadURL));
            Assert.Equal(cloud.BaseAddress + "files/SSD230S_S0T2.zip", downloadURL);
            Assert.False(new UpdateFWControl.UpdateFW().update_FW("ED8379000001", "S0T2", "TS256GSSD230S", false, ref downloadURL));
            // Firmware S0T2.1, with a suffix after the current S0T2, is not offered an update
            // either.
            Assert.False(new UpdateFWControl.UpdateFW().update_FW("ED8379000001", "S0T2.1", "TS256GSSD230S", false, ref downloadURL));
            Assert.False(new UpdateFWControl.UpdateFW().update_FW("", "S0T1", "TS256GSSD230S", false, ref downloadURL));
            // The portal's address is http; only an https address is downloaded.
            Assert.False(new UpdateFWControl.UpdateFW().Download(cloud.BaseAddress + "files/SSD230S_S0T2.zip", Path.GetTempPath()));

            bool toolUpdate = false, xmlUpdate = false;
            // ParseXml.VersionCheck is a second, separate checker; for v2.6 it reports a tool
            // update but no XML update.
            Assert.True(new ParseXml.VersionCheck().hasNewVersion("SSDScope", "v2.6", ref toolUpdate, ref xmlUpdate));
            Assert.Equal((true, false), (toolUpdate, xmlUpdate));
        }

        [Fact]
        public void ServerDownMeansNoFirmwareAndNoUpdate()
        {
            // A port that was just freed has no listener, so every request fails to connect.
            CloudServerFixture.PointAt("http://127.0.0.1:" + CloudServerFixture.FreePort() + "/");
            string fileName = "", version = "", newToolVersion = "", releaseNote = "";
            bool xmlUpdate = false;

            Assert.False(FWUpdate.update_FW("ED8379000001", "S0T1", "TS256GSSD230S", ref fileName, ref version));
            Assert.False(new AppUpdate().hasNewVersion("SSDScopeApp", "v2.5", ref newToolVersion, ref xmlUpdate, ref releaseNote));
            // On a failed request hasNewVersion writes "-1" into the tool version, not an empty
            // string.
            Assert.Equal("-1", newToolVersion);
        }

        [Fact]
        public void MalformedAnswerGivesNoFirmwareOrVersionAndTheQueryThrows()
        {
            // The answer is JSON cut off after its first key, so no client can parse it.
            using (FixedAnswerServer server = new FixedAnswerServer("{\"code\":"))
            {
                CloudServerFixture.PointAt(server.BaseAddress);
                string fileName = "", version = "";

                // update_FW and AskVersion come back with false and null on the bad answer, while
                // QuerySN lets the Json.NET exception out.
                Assert.False(FWUpdate.update_FW("ED8379000001", "S0T1", "TS256GSSD230S", ref fileName, ref version));
                Assert.Null(new Utilities().AskVersion());
                Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => new HealthAWS_API().QuerySN("G20261214"));
            }
        }

        /// <summary>An HTTP server that gives every request the same answer.</summary>
        private sealed class FixedAnswerServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public FixedAnswerServer(string answer)
            {
                BaseAddress = "http://127.0.0.1:" + CloudServerFixture.FreePort() + "/";
                listener.Prefixes.Add(BaseAddress);
                listener.Start();
                // The accept loop runs on a thread-pool task so the constructor returns while
                // requests are still being served.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        // Closing the listener makes the pending GetContextAsync throw, and
                        // returning here ends the loop.
                        try { context = await listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        // The same body is sent for every request whatever its path or method, and
                        // no status code is set, so HttpListener sends its default 200.
                        byte[] body = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
            }

            public string BaseAddress { get; }

            public void Dispose()
            {
                // Closing stops the listener, so the background loop sees its pending wait fail
                // and stops.
                listener.Close();
            }
        }
    }
}
