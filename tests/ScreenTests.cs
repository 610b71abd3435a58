/*
 * Checks the launcher end to end through ScreenTest's helpers. Each test sets up files in its
 * temporary folder and starts the scene. It then clicks and types by caption or by position among
 * controls of one kind. Finally it asserts on the captions shown, the captured console, the files
 * written and the lines a FakeServer receives. A FakeServer must exist before StartLauncher,
 * because its constructor is what points LauncherConfig at its port.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class ScreenTests : ScreenTest
{
    [Fact]
    public void StartUp_ShowsInstalledAndLatestVersions_AndActivateWhileNotActivated()
    {
        StartLauncher();
        Assert.True(Shows("Current Version: 1.0"));
        Assert.True(Shows("Latest Version: 1.1"));
        Assert.True(Shows("Activate"));
        Assert.False(Shows("Deactivate"));
        // Shows("") looks for the empty-captioned start button that the later tests press with
        // Click(""); before activation it must not be there.
        Assert.False(Shows(""));
    }

    [Fact]
    public void LauncherConfig_WrittenWithItsDefaultsWhenMissing()
    {
        File.Delete("LauncherConfig.xml");
        // Reading the instance when no file exists writes one holding the defaults.
        Assert.Equal(45000, LauncherConfig.Instance.ActivateServerPort);
        Assert.Contains("<ActivateServerPort>45000</ActivateServerPort>", File.ReadAllText("LauncherConfig.xml"));
    }

    [Theory]
    [InlineData("Update", "download/")]
    [InlineData("Buy Game", "buy/")]
    [InlineData("Official Site", "")]
    public void Buttons_OpenTheirPages(string caption, string page)
    {
        StartLauncher();
        Click(caption);
        // The trailing newline pins the whole URL, so a page with anything appended fails;
        // Official Site expects the site's root.
        Assert.Contains("OpenURL: " + site.Url + page + "\n", output.ToString());
    }

    [Fact]
    public void Update_NotShownWhenTheVersionsAreTheSame()
    {
        // The served version now equals the installed 1.0.
        site.files["version.txt"] = Encoding.ASCII.GetBytes("1.0");
        StartLauncher();
        Assert.True(Shows("Latest Version: 1.0"));
        Assert.False(Shows("Update"));
    }

    [Fact]
    public void Options_OkSavesFlooredValuesAndToggle_CancelLeavesTheSavedOnes()
    {
        StartLauncher();
        Click("Options");
        Assert.True(Shows("1920X1080"));
        Assert.True(Shows("Good"));
        // Slider 0 is the resolution and slider 1 the quality. Saving 1.7 as 1 (1024X768) and 2.6
        // as 2 (Simple) shows the values are floored, not rounded. The image button turns
        // fullscreen off from its default of true.
        Type("HorizontalSlider", 0, "1.7");
        Type("HorizontalSlider", 1, "2.6");
        ClickImage();
        Click("OK");

        // Forgetting the instance makes it reload from OptionConfig.xml, so the asserts see what
        // was saved, not what is held in memory.
        Forget(typeof(OptionConfig));
        Assert.Equal(1, OptionConfig.Instance.ResolutionIndex);
        Assert.Equal(2, OptionConfig.Instance.GraphicsQualityIndex);
        Assert.False(OptionConfig.Instance.FullScreen);

        Click("Options");
        Assert.True(Shows("1024X768"));
        Assert.True(Shows("Simple"));
        // These changes are then cancelled, so the reloaded file still holds index 1 and
        // fullscreen off.
        Type("HorizontalSlider", 0, "3");
        ClickImage();
        Click("CANCEL");
        Forget(typeof(OptionConfig));
        Assert.Equal(1, OptionConfig.Instance.ResolutionIndex);
        Assert.False(OptionConfig.Instance.FullScreen);
    }

    [Fact]
    public void OptionConfig_DefaultsWhenMissing_IndexPastTheListClampedOnLoad()
    {
        Assert.True(OptionConfig.Instance.FullScreen);
        Assert.Equal(3, OptionConfig.Instance.ResolutionIndex);
        Assert.True(File.Exists("OptionConfig.xml"));

        File.WriteAllText("OptionConfig.xml", "<OptionConfig><FullScreen>false</FullScreen>"
            + "<ResolutionIndex>9</ResolutionIndex><GraphicsQualityIndex>9</GraphicsQualityIndex></OptionConfig>");
        Forget(typeof(OptionConfig));
        // Index 9 is clamped to 3, the last of four resolutions, and to 5, the last of six quality
        // names; ScreenWidth follows the clamped index.
        Assert.Equal(3, OptionConfig.Instance.ResolutionIndex);
        Assert.Equal(5, OptionConfig.Instance.GraphicsQualityIndex);
        Assert.Equal(1920, OptionConfig.Instance.ScreenWidth);
    }

    [Fact]
    public void StartGame_WhenActivated_MakesItExecutable_StartsItWithTheOptions_AndQuits()
    {
        File.WriteAllText("game.sh", "#!/bin/sh\necho \"$@\" > arguments.txt\n");
        Activation.Instance.Activate();
        StartLauncher();
        Click("");
        Assert.True(Player.quitting);
        // The game runs as its own process, so the test polls until its output line is complete.
        Until(() => File.Exists("arguments.txt") && File.ReadAllText("arguments.txt").EndsWith("\n"));
        // The resolution is the default 1920x1080, and -fs comes from the default fullscreen
        // setting.
        Assert.Equal("-from-launcher -rw 1920 -rh 1080 -ql 3 -fs\n", File.ReadAllText("arguments.txt"));
    }

    [Fact]
    public void StartGame_MissingGameFile_ShowsItsMessage()
    {
        Activation.Instance.Activate();
        StartLauncher();
        Click("");
        Assert.True(Shows("game client not exists."));
        // A missing game leaves the launcher running.
        Assert.False(Player.quitting);
    }

    [Fact]
    public void Activate_RefusedByTheServer_ShowsItsMessage()
    {
        using (FakeServer server = new FakeServer(new Dictionary<string, string> { { "OnActivate", "OnActivateResult\t2\tKey refused." } }))
        {
            StartLauncher();
            Activate("KEY-1", "a@b");
            Assert.True(Shows("Activating..."));
            // Take blocks until the server thread has the call: the key, the email and the device
            // identifier, separated by tabs.
            Assert.Equal("OnActivate\tKEY-1\ta@b\t" + Activation.Instance.UniqueIdentifier, server.calls.Take());
            WaitFor("Key refused.");
            Assert.False(Activation.Instance.Activated);
        }
    }

    [Fact]
    public void Activate_AnswerZero_Activates()
    {
        using (FakeServer server = new FakeServer(new Dictionary<string, string> { { "OnActivate", "OnActivateResult\t0\t" } }))
        {
            StartLauncher();
            Activate("KEY-1", "a@b");
            WaitFor("Activate succeed.");
            Assert.True(Activation.Instance.Activated);
            Assert.True(Shows("Deactivate"));
            // Once activated, the start button appears.
            Assert.True(Shows(""));
        }
    }

    [Fact]
    public void Activate_AnswerOne_OpensRegister_WhichSendsThePasswordsMd5()
    {
        using (FakeServer server = new FakeServer(new Dictionary<string, string> {
            { "OnActivate", "OnActivateResult\t1\t" }, { "OnRegister", "OnRegisterResult\t0\t" } }))
        {
            StartLauncher();
            Activate("KEY-1", "a@b");
            // Discards the OnActivate call so that the next Take returns the register call.
            server.calls.Take();
            // The register window opens on a later frame; it is recognised by its password field.
            Until(() => { Frame(); return controls.Exists(control => control.kind == "PasswordField"); });

            Click("OK");
            Assert.Contains("user name is empty", output.ToString());
            // Forty characters are typed, but the register call below carries only 32.
            Type("TextField", 0, new string('u', 40));
            Type("PasswordField", 0, "secret");
            Type("PasswordField", 1, "secreT");
            Click("OK");
            Assert.Contains("password is not same as confirm", output.ToString());
            // Both six-character passwords are still shown masked, so a mismatch does not clear
            // the fields.
            Assert.True(Shows("******"));

            Type("PasswordField", 1, "secret");
            Click("OK");
            // The password travels as its MD5 hex, never as typed.
            Assert.Equal("OnRegister\tKEY-1\ta@b\t" + Activation.Instance.UniqueIdentifier + "\t" + new string('u', 32)
                + "\t" + Activation.Instance.MD5Encoding("secret"), server.calls.Take());
            WaitFor("Register succeed.");
            Assert.True(Activation.Instance.Activated);
        }
    }

    /// <summary>
    /// The key is checked before the email. An email needs text on both sides of the @, and every
    /// failing case sends nothing to the server.
    /// </summary>
    [Theory]
    [InlineData("", "", "cd key is empty")]
    [InlineData("KEY-1", "", "email is empty")]
    [InlineData("KEY-1", "@b", "email format error")]
    [InlineData("KEY-1", "a@", "email format error")]
    public void Activate_KeyAndEmailChecks_ShowTheirMessages(string key, string email, string message)
    {
        using (FakeServer server = new FakeServer(new Dictionary<string, string>()))
        {
            StartLauncher();
            Activate(key, email);
            Assert.True(Shows(message));
            Assert.Empty(server.calls);
        }
    }

    [Fact]
    public void Activate_WithNoServer_CanNotConnect_AndCancelClosesTheAgreement()
    {
        StartLauncher();
        Click("Activate");
        Click("CANCEL");
        // Cancel on the licence agreement closes it without opening the activate window.
        Assert.False(Shows("CANCEL"));

        Activate("KEY-1", "a@b");
        // No FakeServer here, so the port from ScreenTest has no listener and the connection
        // fails.
        Assert.True(Shows("can not connect to activation server"));
    }

    [Fact]
    public void Deactivate_AnswerZero_RemovesTheActivation()
    {
        // Activating first makes the Deactivate button appear.
        Activation.Instance.Activate();
        using (FakeServer server = new FakeServer(new Dictionary<string, string> { { "OnDeactivate", "OnDeactivateResult\t0\tKey released." } }))
        {
            StartLauncher();
            Click("Deactivate");
            Type("TextField", 0, "KEY-1");
            Type("TextField", 1, "a@b");
            Click("OK");
            Assert.True(Shows("Deactivating..."));
            Assert.Equal("OnDeactivate\tKEY-1\ta@b\t" + Activation.Instance.UniqueIdentifier, server.calls.Take());
            WaitFor("Key released.");
            Assert.False(Activation.Instance.Activated);
            // Deactivation deletes the record file as well as clearing Activated.
            Assert.False(File.Exists("Activation.dat"));
            Assert.True(Shows("Activate"));
        }
    }
}
