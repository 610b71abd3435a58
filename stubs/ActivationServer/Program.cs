// Stand-in for the game's activation server, a licence server: it listens on 127.0.0.1 at the port given as its
// argument (default 45000) and speaks the uLobby stand-in's line protocol, one call a line, its name and arguments
// tab-separated. It always refuses: each OnActivate, OnDeactivate and OnRegister gets its Result with error 2.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 45000;
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("activation server stand-in on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

static void Serve(TcpClient client)
{
    try
    {
        using (client)
        {
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string name = line.Split('\t')[0];
                if (name == "OnActivate" || name == "OnDeactivate" || name == "OnRegister")
                {
                    writer.WriteLine(name + "Result\t2\tThe activation server refused this key.");
                }
            }
        }
    }
    catch (IOException)
    {
        // the launcher went away
    }
}
