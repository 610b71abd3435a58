/*
 * Serves test files over HTTP on a free loopback port. A background thread answers each request
 * from the files dictionary, or with a 404, and records the requested path. Dispose closes the
 * listener, which ends that thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// A local HTTP server on 127.0.0.1 that serves the files it is given, answers 404 for others, and lists what is asked.
public sealed class TestSite : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    public readonly List<string> requested = new List<string>();
    /// <summary>
    /// Field initializers run before the constructor, so Url already holds the probed port when it
    /// is added as a prefix.
    /// </summary>
    public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

    public TestSite()
    {
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static int FreePort()
    {
        // Port 0 makes the OS pick an unused port, which is read back before the probe is
        // released.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                // Blocks until a request arrives; once Dispose closes the listener it throws, and
                // the catch ends the loop.
                HttpListenerContext context = listener.GetContext();
                // Drops the leading slash, so /sub/b.txt is looked up under the key "sub/b.txt".
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (requested)
                {
                    requested.Add(path);
                }
                byte[] body;
                if (files.TryGetValue(path, out body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
        catch (Exception)
        {
            // stopped
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
