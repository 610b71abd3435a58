using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Drives the launcher's scene through the engine stand-in's frames as the example does, with its settings in the
// test's folder pointing at a local site; the activation server's port is closed unless a test plays the server.
public abstract class ScreenTest : LauncherTest
{
    protected readonly TestSite site = new TestSite();
    protected List<GUIControl> controls;

    protected ScreenTest()
    {
        site.files["version.txt"] = Encoding.ASCII.GetBytes("1.1");
        File.WriteAllText("version.txt", "1.0");
        File.WriteAllText("LauncherConfig.xml", "<LauncherConfig><ActivateServerIP>127.0.0.1</ActivateServerIP>"
            + "<ActivateServerPort>" + TestSite.FreePort() + "</ActivateServerPort>"
            + "<OfficialUrl>" + site.Url + "</OfficialUrl><BuyGameUrl>" + site.Url + "buy/</BuyGameUrl>"
            + "<ManulUpdateUrl>" + site.Url + "download/</ManulUpdateUrl><ExeFile>game.sh</ExeFile>"
            + "<CurrentVersionPath>version.txt</CurrentVersionPath><LatestVersionUrl>" + site.Url + "version.txt</LatestVersionUrl></LauncherConfig>");
    }

    protected void StartLauncher()
    {
        new Main();
        new PopupWindow();
        new LauncherClient();
        Player.SendMessage("Awake");
        Player.SendMessage("Start");
        // the latest version arrives on a later frame and adds a control, so the numbers hold from then on
        Until(() => { Frame(); return !Shows("Latest Version: "); });
    }

    protected void Frame(int control = -1, string text = null)
    {
        controls = Player.RunFrame(control, text);
    }

    protected int Index(string kind, Func<GUIControl, bool> match, int nth = 0)
    {
        int index = -1;
        for (int i = 0; i <= nth; i++)
        {
            index = controls.FindIndex(index + 1, control => control.kind == kind && match(control));
            Assert.True(index >= 0, kind + " not shown in " + string.Join(" | ", controls));
        }
        return index;
    }

    protected void Click(string caption)
    {
        Frame(Index("Button", control => control.text == caption));
    }

    protected void ClickImage()
    {
        Frame(Index("Button", control => control.image));
    }

    protected void Type(string kind, int nth, string text)
    {
        Frame(Index(kind, control => true, nth), text);
    }

    protected void WaitFor(string text)
    {
        Until(() => { Frame(); return Shows(text); });
    }

    protected bool Shows(string text)
    {
        return controls.Exists(control => control.text == text);
    }

    // Through the licence agreement to the activate window, then the key and email.
    protected void Activate(string key, string email)
    {
        Click("Activate");
        Assert.False(Shows("OK"));
        ClickImage();
        Click("OK");
        Type("TextField", 0, key);
        Type("TextField", 1, email);
        Click("OK");
    }

    public override void Dispose()
    {
        site.Dispose();
        base.Dispose();
    }
}

// Plays the activation server for a test: keeps each call it gets and answers it with the line given for its name.
public sealed class FakeServer : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly Dictionary<string, string> answers;
    public readonly BlockingCollection<string> calls = new BlockingCollection<string>();

    public FakeServer(Dictionary<string, string> answers)
    {
        this.answers = answers;
        listener.Start();
        LauncherConfig.Instance.ActivateServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    calls.Add(line);
                    writer.WriteLine(answers[line.Split('\t')[0]]);
                }
            }
        }
        catch (Exception)
        {
            // stopped
        }
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
