using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The code reads its files from the current folder through singletons: each test runs in a new temporary folder,
// with the singletons forgotten so that they are read anew from it, no engine components, and the console captured.
public abstract class LauncherTest : IDisposable
{
    readonly string previousFolder = Directory.GetCurrentDirectory();
    protected readonly string folder = Directory.CreateTempSubdirectory().FullName;
    protected readonly StringWriter output = new StringWriter();

    protected LauncherTest()
    {
        Directory.SetCurrentDirectory(folder);
        Console.SetOut(output);
        Player.Reset();
        Forget(typeof(LauncherConfig));
        Forget(typeof(OptionConfig));
        Forget(typeof(Activation));
        Forget(typeof(Versionlist));
    }

    protected static void Forget(Type singleton)
    {
        singleton.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    // Polls the condition until it holds, for answers that arrive on other threads; a condition that needs the
    // engine's frames runs them itself.
    protected static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Thread.Sleep(20);
        }
        Assert.True(condition(), "timed out");
    }

    public virtual void Dispose()
    {
        if (LauncherClient.Instance != null)
        {
            LauncherClient.Instance.DisconnectToLobby();
        }
        Directory.SetCurrentDirectory(previousFolder);
        Directory.Delete(folder, true);
    }
}
