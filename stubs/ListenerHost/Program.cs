// Stand-in for the part of the Server setting page (Pages/LayoutList, WPF) that runs the
// remote-monitoring listener: it listens on 127.0.0.1 at the port given and answers until stopped.
using System;
using System.Net;
using SSDScopeApp;

int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
global_var.ServerIP = IPAddress.Loopback;
global_var.ServerPort = port;
Console.WriteLine("Listening on 127.0.0.1:" + port);
while (true)
{
    SynchronousSocketListener.StartListening();
}
