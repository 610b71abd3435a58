/*
 * Checks the updater pieces against small fixtures: version lists and patch manifests read from
 * files and streams, HTTP downloads served by TestSite with resume and path checks, and speed and
 * size read from a local socket acting as the torrent process. It also covers a frame-driven
 * single-file download and the machine-bound activation record. Downloader callbacks push the
 * error code joined with the message into a BlockingCollection, so each Take holds the test until
 * the background download reports.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class UpdaterTests : LauncherTest
{
    /// <summary>
    /// Version 1 names only a patch to version 3 and no version 2 exists, so GetPatch("2") on
    /// version 1 yields null.
    /// </summary>
    const string VersionList = "<VERSIONLIST newestversion=\"3\">"
        + "<VERSION index=\"1\" name=\"1.0\" downloadpath=\"v1/\"><UPDATE destversion=\"3\" patch=\"1-3.xml\" /></VERSION>"
        + "<VERSION index=\"3\" name=\"1.2\" downloadpath=\"v3/\" /></VERSIONLIST>";

    /// <summary>
    /// The expected total of 120 is 100 for a.bin plus 20 for b.bin, while c.bin's "unknown" size
    /// adds nothing. Info is expected as "1-3", the old and new version numbers.
    /// </summary>
    const string Patch = "<PATCH oldversion=\"1\" newversion=\"3\">"
        + "<FOLDER><CREATE path=\"data/new\" /><DELETE path=\"data/old\" /></FOLDER>"
        + "<FILE><CREATE path=\"data/new/a.bin\" size=\"100\" /><MODIFY path=\"b.bin\" size=\"20\" />"
        + "<MODIFY path=\"c.bin\" size=\"unknown\" /><DELETE path=\"d.bin\" /></FILE><RESTORE /></PATCH>";

    /// <summary>
    /// Wraps text as UTF-8 bytes in a MemoryStream for the LoadFromStream cases.
    /// </summary>
    static Stream Text(string text)
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void Versionlist_FromFile_GivesNewestVersionAndEachVersionsPatches()
    {
        File.WriteAllText("versions.xml", VersionList);
        Assert.True(Versionlist.Instance.LoadFromFile("versions.xml"));

        Assert.Equal("3", Versionlist.Instance.LatestVersion);
        Assert.Equal("v3/", Versionlist.Instance.LatestVersionPath);
        VersionInfo first = Versionlist.Instance.GetVersionInfo("1");
        Assert.Equal("1.0", first.name);
        Assert.Equal("1-3.xml", first.GetPatch("3"));
        Assert.Null(first.GetPatch("2"));
        // ToString lists index, name and path, then each destination version with its patch file.
        Assert.Equal("[VersionInfo index:1, name:1.0, path:v1/, 3:1-3.xml]", first.ToString());
    }

    [Fact]
    public void Versionlist_FromStream_MalformedListReturnsFalse()
    {
        Assert.True(Versionlist.Instance.LoadFromStream(Text(VersionList)));
        Assert.Equal("1.2", Versionlist.Instance.GetVersionInfo("3").name);

        // A list whose only VERSION has no name or downloadpath is rejected, and so is a file that
        // does not exist.
        Assert.False(Versionlist.Instance.LoadFromStream(Text("<VERSIONLIST newestversion=\"1\"><VERSION index=\"1\" /></VERSIONLIST>")));
        Assert.False(Versionlist.Instance.LoadFromFile("missing.xml"));
    }

    [Fact]
    public void PatchConfig_FromFile_ListsFoldersAndFilesAndAddsUpSizes()
    {
        File.WriteAllText("patch.xml", Patch);
        PatchConfig patch = new PatchConfig();
        Assert.True(patch.LoadFromFile("patch.xml"));

        Assert.Equal(new[] { "data/new" }, patch.CreateFolder);
        Assert.Equal(new[] { "data/old" }, patch.DeleteFolder);
        // CREATE and MODIFY files both land in DownloadFile, in manifest order, while DELETE goes
        // to DeleteFile.
        Assert.Equal(new[] { "data/new/a.bin", "b.bin", "c.bin" }, patch.DownloadFile);
        Assert.Equal(new[] { "d.bin" }, patch.DeleteFile);
        Assert.Equal(120, patch.TotalDownloadSize);
        Assert.Equal("1-3", patch.Info);
    }

    [Fact]
    public void PatchConfig_FromStream_MalformedManifestReturnsFalse()
    {
        Assert.True(new PatchConfig().LoadFromStream(Text(Patch)));
        // A manifest without newversion and one cut off mid-tag are both rejected.
        Assert.False(new PatchConfig().LoadFromStream(Text("<PATCH oldversion=\"1\"></PATCH>")));
        Assert.False(new PatchConfig().LoadFromStream(Text("<PATCH")));
    }

    [Fact]
    public void HttpDownloader_ReportsTheFailedFile_ThenResumesTheSamePatch()
    {
        using (TestSite site = new TestSite())
        {
            site.files["a.txt"] = Encoding.ASCII.GetBytes("alpha");
            site.files["sub/b.txt"] = Encoding.ASCII.GetBytes("beta!");
            List<string> files = new List<string> { "a.txt", "sub/b.txt", "c.txt" };
            BlockingCollection<string> results = new BlockingCollection<string>();

            // The callback joins code and message, so "1c.txt" reads as code 1 for c.txt, which
            // the site answers with 404.
            HttpDownloader first = new HttpDownloader((error, msg) => results.Add(error + msg), "tmp");
            first.SetDownloadInfo("1-3", site.Url, files);
            first.BeginLoad();
            Assert.Equal("1c.txt", results.Take());
            // The failed run still keeps a.txt and sub/b.txt under tmp, subfolder included.
            Assert.Equal("alpha", File.ReadAllText("tmp/a.txt"));
            Assert.Equal("beta!", File.ReadAllText("tmp/sub/b.txt"));
            // 10 is 5 bytes of "alpha" plus 5 of "beta!"; the missing c.txt adds nothing.
            Assert.Equal(10, first.DownloadTotalSize);

            site.files["c.txt"] = Encoding.ASCII.GetBytes("gamma");
            // Clearing the log leaves only the resumed run's requests to check.
            site.requested.Clear();
            HttpDownloader resumed = new HttpDownloader((error, msg) => results.Add(error + msg), "tmp");
            resumed.SetDownloadInfo("1-3", site.Url, files);
            resumed.BeginLoad();
            Assert.Equal("0", results.Take());
            // With the same patch name "1-3" and folder, only c.txt is fetched again, yet the
            // total of 15 counts all three 5-byte files.
            Assert.Equal(new[] { "c.txt" }, site.requested);
            Assert.Equal(15, resumed.DownloadTotalSize);
        }
    }

    [Fact]
    public void HttpDownloader_AnotherPatchStartsOver_PathOutsideFolderRefused()
    {
        using (TestSite site = new TestSite())
        {
            site.files["a.txt"] = Encoding.ASCII.GetBytes("alpha");
            BlockingCollection<string> results = new BlockingCollection<string>();
            HttpDownloader first = new HttpDownloader((error, msg) => results.Add(error + msg), "tmp");
            first.SetDownloadInfo("1-2", site.Url, new List<string> { "a.txt" });
            first.BeginLoad();
            Assert.Equal("0", results.Take());

            HttpDownloader other = new HttpDownloader((error, msg) => results.Add(error + msg), "tmp");
            // A different patch name in the same folder fetches a.txt again, which gives two a.txt
            // requests in all.
            other.SetDownloadInfo("2-3", site.Url, new List<string> { "a.txt", "../escape.txt" });
            other.BeginLoad();
            // "../escape.txt" points outside tmp, so it is reported with code 1 and is never
            // requested or written next to tmp.
            Assert.Equal("1../escape.txt", results.Take());
            Assert.Equal(new[] { "a.txt", "a.txt" }, site.requested);
            Assert.False(File.Exists("escape.txt"));

            // GetFile gives a readable stream for a served URL and null for a 404.
            using (StreamReader reader = new StreamReader(other.GetFile(site.Url + "a.txt")))
            {
                Assert.Equal("alpha", reader.ReadToEnd());
            }
            Assert.Null(other.GetFile(site.Url + "missing.txt"));
        }
    }

    [Fact]
    public void TorrentDownloader_ReadsSpeedAndTotalFromTheTorrentProcess()
    {
        // The test listens on the loopback port that Connect reaches and then writes messages as
        // the torrent process.
        TcpListener torrentProcess = new TcpListener(IPAddress.Loopback, 31001);
        torrentProcess.Start();
        try
        {
            TorrentDownloader torrent = new TorrentDownloader();
            torrent.Connect();
            using (TcpClient client = torrentProcess.AcceptTcpClient())
            {
                // Each message is speed and total joined by an underscore: 2048 becomes
                // DownloadSpeed and 65536 becomes DownloadTotalSize.
                client.GetStream().Write(Encoding.ASCII.GetBytes("2048_65536"));
                Until(() => torrent.DownloadTotalSize == 65536);
                Assert.Equal(2048, torrent.DownloadSpeed);

                // A field that does not parse leaves the previous value.
                client.GetStream().Write(Encoding.ASCII.GetBytes("fast_70000"));
                Until(() => torrent.DownloadTotalSize == 70000);
                Assert.Equal(2048, torrent.DownloadSpeed);
            }
        }
        finally
        {
            torrentProcess.Stop();
        }
    }

    [Fact]
    public void DownLoadFile_WritesTheUrlToAFileInANewFolder_OverFrames()
    {
        using (TestSite site = new TestSite())
        {
            site.files["patch.bin"] = new byte[] { 1, 2, 3 };
            DownLoadFile download = new DownLoadFile();
            // Progress is 0 before any download and 1 after a finished one.
            Assert.Equal(0.0f, download.Progress);

            download.DownLoad(site.Url + "patch.bin", "downloads/patch.bin");
            // Frames are run while waiting, and the downloads folder is created for the file.
            Until(() => { Player.RunFrame(); return File.Exists("downloads/patch.bin"); });
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes("downloads/patch.bin"));
            Assert.Equal(1.0f, download.Progress);

            // A 404 leaves no file behind, and after one more frame the status shows up in the
            // captured output.
            download.DownLoad(site.Url + "missing.bin", "downloads/missing.bin");
            Until(() => download.IsDone());
            Player.RunFrame();
            Assert.False(File.Exists("downloads/missing.bin"));
            Assert.Contains("404", output.ToString());
        }
    }

    [Fact]
    public void Activation_RecordCountsOnlyWhenMadeOnThisMachine()
    {
        // MD5Encoding yields lowercase hex, checked against the MD5 digest of "hello".
        Assert.Equal("5d41402abc4b2a76b9719d911017c592", Activation.Instance.MD5Encoding("hello"));
        Assert.True(Activation.Instance.Activate());

        // checked anew when the launcher starts
        Forget(typeof(Activation));
        new LauncherClient();
        Player.SendMessage("Awake");
        Assert.True(Activation.Instance.Activated);

        // A record holding the digest of other text fails the check, so it only counts when made
        // on this machine.
        File.WriteAllText("Activation.dat", Activation.Instance.MD5Encoding("another machine"));
        Activation.Instance.CheckActivation();
        Assert.False(Activation.Instance.Activated);

        Activation.Instance.Activate();
        // After Deactivate, a fresh check also stays false, so the record no longer counts.
        Activation.Instance.Deactivate();
        Assert.False(Activation.Instance.Activated);
        Activation.Instance.CheckActivation();
        Assert.False(Activation.Instance.Activated);

        // A folder named Activation.dat blocks writing the record, so Activate returns false and
        // the launcher stays inactive.
        Directory.CreateDirectory("Activation.dat");
        Assert.False(Activation.Instance.Activate());
        Assert.False(Activation.Instance.Activated);
    }
}
