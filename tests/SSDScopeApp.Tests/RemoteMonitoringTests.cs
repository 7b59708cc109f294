/*
 * Runs the socket listener on a free loopback port and drives the console client against it, and
 * checks that a file that isn't a database is rejected. The listener restarts in an endless
 * background loop, and a probe waits until it accepts connections. The client's non-public Main is
 * then called by reflection, with scripted menu choices on standard input and its standard output
 * captured. The console is swapped for the whole process, so these tests share a non-parallel
 * collection.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SSDScopeApp.Tests
{
    /// <summary>
    /// Parallel runs are turned off because RunClient replaces the process-wide Console.In and
    /// Console.Out, and console output from another test would mix into the captured text.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }

    /// <summary>
    /// The listener runs as the Server setting page runs it; the console client talks to it with
    /// its menu typed on standard input.
    /// </summary>
    [Collection("Console")]
    public class RemoteMonitoringTests
    {
        [Fact]
        public void SmartAndDatabaseCommandsAreAnsweredAndUnknownCommandsGetTheListenersAnswer()
        {
            int port = CloudServerFixture.FreePort();
            global_var.ServerIP = IPAddress.Loopback;
            global_var.ServerPort = port;
            // StartListening is called again each time it returns, and nothing stops the loop.
            Task.Run(() =>
            {
                while (true) SynchronousSocketListener.StartListening();
            });
            WaitUntilListening(port);

            string database = Path.GetDirectoryName(typeof(SynchronousSocketClient).Assembly.Location) + "\\" + "temp_database.db";
            // Any database left by an earlier run is removed, so the header check below proves
            // this run wrote it.
            File.Delete(database);
            string output = RunClient("1\nx\n4\n9\n0\n", "127.0.0.1", port.ToString());

            Assert.Contains("No drive found.", output);   // the SMART tables, with no drive listed
            Assert.Contains("Unknown command: XXXX", output);
            // A SQLite file begins with the header string "SQLite format 3".
            Assert.Equal("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(database), 0, 15));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                // ExecuteScalar returns only the first row, so this checks the first table listed.
                Assert.Equal("DiskInfo", new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void ACommandOnAFileThatIsNotADatabaseFails()
        {
            string path = Path.GetTempFileName();
            // A non-empty file is needed here, because SQLite opens an empty file as a new
            // database.
            File.WriteAllText(path, new string('x', 4096));
            Assert.Throws<SQLiteException>(() => new DatabaseStructure(path).SQLiteCmdExecution(path, "CREATE TABLE T (A TEXT)"));
            File.Delete(path);
        }

        private static string RunClient(string menuChoices, params string[] args)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetIn(new StringReader(menuChoices));
            Console.SetOut(written);
            try
            {
                // The string array is wrapped in an object array so it reaches Main as its one
                // parameter.
                typeof(SynchronousSocketClient).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                // The console is restored in finally, so a client that throws doesn't leave later
                // tests redirected.
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return written.ToString();
        }

        /// <summary>A probe connection is answered as an empty command, which does no harm.</summary>
        private static void WaitUntilListening(int port)
        {
            // There are up to 100 tries 50 ms apart, about 5 seconds in all; after that the method
            // returns without error and the client fails instead.
            for (int attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    using (TcpClient probe = new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}
