using GetDriveInfo;
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SSDScopeApp;
using System.Data.SQLite;
using System.IO;
using System.Reflection;

namespace SSDScopeApp
{
    /// <summary>
    /// Console test client: one request per menu choice, response printed or appended to a database
    /// file.
    /// </summary>
    class SynchronousSocketClient
    {
        // ManualResetEvent instances signal completion.  
        private static AutoResetEvent connectDone =
            new AutoResetEvent(false);
        /// <summary>
        /// Set when the remote side closes the stream; it is reset before each receive, so every
        /// request waits for its own answer.
        /// </summary>
        private static ManualResetEvent receiveDone =
            new ManualResetEvent(false);
        private static ManualResetEvent sendDone =
            new ManualResetEvent(false);
        private static long fileLen;
       // File Indicator
        private static bool connected = false;
        /// <summary>
        /// The flags below are static and shared by every request in the loop.
        /// </summary>
        private static int receive_flag = 0;
        /// <summary>
        /// Set by the chunk that starts a database answer, so the chunks after it go to the same
        /// file.
        /// </summary>
        private static bool receivingDB = false;

        /// <summary>
        /// These paths sit next to the executing assembly; temp_database_path and
        /// test_database_path point to the same file.
        /// </summary>
        private static string local_database_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "Scope_database.db";
        private static string temp_database_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "temp_database.db";
        private static string test_database_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "temp_database.db";

        /// <summary>
        /// Constructed when the class is first used, before Main runs.
        /// </summary>
        private static DatabaseStructure local_database = new DatabaseStructure(local_database_path);
        // The response from the remote device.  
        private static String response = String.Empty;
        
        /// <summary>
        /// State passed between BeginReceive calls; the buffer is reused for each chunk.
        /// </summary>
        public class StateObject
        {
            // Client  socket.  
            public Socket workSocket = null;
            public bool Connected = false;
            // Size of receive buffer.  
            public const int BufferSize = 5242880;
            // Receive buffer.  
            public byte[] Buffer = new byte[BufferSize];
            // Received data string.  
            public StringBuilder sb = new StringBuilder();
        }

        /// <summary>
        /// Loops until 0 is entered; input that is not a number shows the menu again.
        /// </summary>
        static void Main(string[] args)
        {
            int function = -1;
            connected = true;

            while (function != 0)
            {
                
                // Each request opens its own socket to the endpoint given on the command line
                // (203.0.113.85:8085 without one).
                Console.WriteLine(" Finction 1) Get ALL SMART 2) Get DISK 3) SCAN DISK 4) Database 0) Exit");
                try
                {
                    function = Convert.ToInt32(Console.ReadLine());
                }
                catch
                {
                    function = -1;
                    continue;
                }
                
                try
                {
                    string send_command = "";
                    
                    switch (function)
                    {
                        case 1:
                            // Any number not listed sends the placeholder command, so the server
                            // sees an unknown request.
                            send_command = "SSD_Scope_Cmd -smart ALL";
                            break;
                        case 2:
                            send_command = "GetDisk";
                            break;
                        case 3:
                            send_command = "SSD_Scope_Cmd -QUICKSCAN";
                            break;
                        case 4:
                            send_command = "SSD_Scope_Cmd -Database";
                            break;
                        default:
                            send_command = "XXXX";
                            break;
                    }
                    
                    // The server address and port may be given on the command line.
                    IPAddress ipAddress = IPAddress.Parse(args.Length > 0 ? args[0] : "203.0.113.85");
                    IPEndPoint remoteEP = new IPEndPoint(ipAddress, args.Length > 1 ? Convert.ToInt32(args[1]) : 8085);

                    // Create a TCP/IP socket.  
                    Socket client = new Socket(AddressFamily.InterNetwork,
                        SocketType.Stream, ProtocolType.Tcp);

                    // These timeouts apply only to the blocking Send and Receive calls, not to the
                    // Begin methods used here.
                    client.ReceiveTimeout = 5000;
                    client.SendTimeout = 5000;

                    // Connect to the remote endpoint.  
                    client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                    // Connect completion is signalled even on failure because ConnectCallback
                    // always sets connected to true.
                    connectDone.WaitOne();
                    if (connected)
                    {
                        // Send test data to the remote device. 
                        
                        Send(client, send_command);

                        // Receive the response from the remote device.  
                        receiveDone.Reset();
                        receivingDB = false;
                        Receive(client);
                        // Waits until a zero-byte read, meaning the server closed the connection.
                        receiveDone.WaitOne();
                        Console.WriteLine("File receive");
                    }
                    else
                    {
                        // Thread.Abort is not supported on every runtime.
                        Thread.CurrentThread.Abort();
                    }


                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// Errors are only printed; connected is still set to true and the event released, so Main
        /// goes on to send on a failed socket.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete the connection.  
                client.EndConnect(ar);

                Console.WriteLine("Socket connected to {0}",
                    client.RemoteEndPoint.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            connected = true;
            connectDone.Set();
        }
        /// <summary>
        /// The command is sent as ASCII with no length prefix or terminator; the server must read
        /// it from the raw bytes.
        /// </summary>
        private static void Send(Socket client, String data)
        {
            byte[] byteData = Encoding.ASCII.GetBytes(data);
            client.BeginSend(byteData, 0, byteData.Length, 0,
                new AsyncCallback(SendCallback), client);
        }

        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                int bytesSent = client.EndSend(ar);
                Console.WriteLine("Sent {0} bytes to server.", bytesSent);

                // Signal that all bytes have been sent.  
                sendDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Starts the receive chain; each callback queues the next read until a zero-byte read ends
        /// it.
        /// </summary>
        private static void Receive(Socket clientSocket)
        {
            // Create the state object. 
            StateObject state = new StateObject();
            state.workSocket = clientSocket;
            // Wait for remote control device respond
            try
            {
                clientSocket.BeginReceive(state.Buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
            }
            catch
            {  // SocketErrorCode: ConnectionReset 10054  (**An existing connection was forcibly closed by the remote host**)
               // check socket connection status
                if (clientSocket.Connected == false)
                {
                    HandleDisconnectException();
                }
                
            }
           
        }


        /// <summary>
        /// Reads a 4-byte length, that many bytes of info text, then an 8-byte file size, all in
        /// host byte order through BitConverter.
        /// </summary>
        private static void ReceiveFileInfo(Socket clientSocket)
        {
            // Create the byte array to handle packet's length info
            byte[] fileLenInfoLen = new byte[4];
            try
            {
                clientSocket.Receive(fileLenInfoLen);
            }
            catch
            {   // SocketErrorCode: ConnectionReset 10054  (**An existing connection was forcibly closed by the remote host**)
                // check socket connection status
                if (clientSocket.Connected == false)
                {
                    HandleDisconnectException();
                }
            }

            // A length outside 0 to the buffer size (5242880) stops the thread before anything is
            // allocated.
            int fileLenInfoSize = BitConverter.ToInt32(fileLenInfoLen, 0);
            if (fileLenInfoSize < 0 || fileLenInfoSize > StateObject.BufferSize)
            {
                HandleDisconnectException();
                return;
            }

            // Create the byte array to handle file length value
            byte[] fileLenInfoByte = new byte[fileLenInfoSize];
            try
            {
                clientSocket.Receive(fileLenInfoByte);
            }
            catch
            {    // SocketErrorCode: ConnectionReset 10054  (**An existing connection was forcibly closed by the remote host**)
                 // check socket connection status
                if (clientSocket.Connected == false)
                {
                    HandleDisconnectException();
                }
            }
            String fileInfo = Encoding.ASCII.GetString(fileLenInfoByte, 0, fileLenInfoSize);
            
            Console.WriteLine(fileInfo);


            // Only receive file size
            byte[] actualFileLen = new byte[8];
            // A single Receive may return fewer than 8 bytes; the missing bytes stay zero.
            clientSocket.Receive(actualFileLen);
            fileLen = BitConverter.ToInt64(actualFileLen, 0);
        }


        /// <summary>
        /// Handles one chunk per call; up to 5242880 bytes may arrive at once.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket clientSocket = state.workSocket;
            BinaryWriter bWrite;

            int bytesRead = 0;
            try
            {
                bytesRead = clientSocket.EndReceive(ar);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            
            // process end receive bytes
            if (bytesRead > 0)
            {
                // A chunk starting with the SQLite header begins a database answer; the chunks
                // after it belong to the same file.
                bool isDB = isSQLDatabase(state.Buffer);
               
                if (isDB || receivingDB)
                {
                    receivingDB = true;

                    // The header chunk starts a new file; later chunks are appended to it.
                    if (isDB)
                    {
                        // Create the file.  
                        bWrite = new BinaryWriter(File.Open(temp_database_path, FileMode.Create));
                    }
                    else
                    {
                        bWrite = new BinaryWriter(File.Open(temp_database_path, FileMode.Append));

                    }
                    bWrite.Write(state.Buffer, 0, bytesRead);
                    bWrite.Flush();
                    bWrite.Close();
                    
                    
                } // Receive normal smart table.
                else
                {
                    // Text replies are decoded as UTF-8, while requests go out as ASCII.
                    string recCommand = Encoding.UTF8.GetString(state.Buffer, 0, bytesRead);
                    Console.WriteLine(recCommand);
                }
                // Keep get data
                try
                {
                    clientSocket.BeginReceive(state.Buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                }
                catch
                {
                }
            }
            else
            {
                // A zero-byte read, or an EndReceive error leaving bytesRead at 0, ends the wait
                // in Main.
                receiveDone.Set();
                Console.WriteLine("receive done!!");
            }
        }

#region handle receive and send exception
        /// <summary>
        /// Aborts whichever thread raised the error, which may be a thread-pool callback rather
        /// than Main.
        /// </summary>
        private static void HandleDisconnectException()
        {
            Thread.CurrentThread.Abort();

        }
#endregion

        /// <summary>
        /// Reads the first 10 bytes, so the buffer must hold at least 10; SQLite files begin with
        /// the text "SQLite format 3".
        /// </summary>
        private static bool isSQLDatabase(byte[] Buffer)
        {
            string header = Encoding.UTF8.GetString(Buffer, 0, 10);
            return header.Contains("SQLite");
        }
    }
}
