// Stand-in for the uLobby client library: a small working replacement over a real TCP connection. Each call is one
// line, the method's name and its arguments tab-separated, both ways. Lines from the server name an [RPC] method of
// the listeners; they and uLobby_OnConnected / uLobby_OnDisconnected run on the engine's frame, not the socket's thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace uLobby
{
    public class LobbyPeer
    {
    }

    public static class Lobby
    {
        static readonly List<object> listeners = new List<object>();
        static Connection connection;

        public static readonly LobbyPeer lobby = new LobbyPeer();

        public static bool isConnected
        {
            get { return connection != null && connection.open; }
        }

        public static void AddListener(object listener)
        {
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public static void RemoveListener(object listener)
        {
            listeners.Remove(listener);
        }

        // Throws when the server can't be reached.
        public static void ConnectAsClient(string host, int port)
        {
            connection = new Connection(new TcpClient(host, port));
        }

        public static void DisconnectImmediate()
        {
            if (connection != null)
            {
                connection.client.Close();
                connection.open = false;
            }
        }

        public static void RPC(string name, LobbyPeer target, params object[] args)
        {
            string line = name;
            foreach (object arg in args)
            {
                line += "\t" + Convert.ToString(arg, CultureInfo.InvariantCulture);
            }
            connection.writer.WriteLine(line);
        }

        static void Call(string name, string[] args, bool rpc)
        {
            foreach (object listener in listeners.ToArray())
            {
                MethodInfo method = listener.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null || (rpc && !method.IsDefined(typeof(RPCAttribute))))
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                }
                method.Invoke(listener, values);
            }
        }

        // The engine's side of one connection: a hidden component whose coroutine hands the received lines on.
        class Connection : MonoBehaviour
        {
            internal readonly TcpClient client;
            internal readonly StreamWriter writer;
            internal volatile bool open = true;
            readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();

            internal Connection(TcpClient client)
            {
                this.client = client;
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                new Thread(Receive) { IsBackground = true }.Start();
                StartCoroutine(Dispatch());
            }

            void Receive()
            {
                try
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        received.Enqueue(line);
                    }
                }
                catch (Exception)
                {
                    // closed by DisconnectImmediate
                }
                open = false;
            }

            IEnumerator Dispatch()
            {
                Call("uLobby_OnConnected", new string[0], false);
                bool wasOpen;
                do
                {
                    yield return null;
                    wasOpen = open;
                    string line;
                    while (received.TryDequeue(out line))
                    {
                        string[] parts = line.Split('\t');
                        Call(parts[0], parts[1..], true);
                    }
                } while (wasOpen);
                Call("uLobby_OnDisconnected", new string[0], false);
            }
        }
    }
}
