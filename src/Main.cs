/*
 * Draws the launcher window with Unity's immediate-mode GUI and routes its buttons to starting the
 * game, opening web pages, activation popups and options. Start reads the installed version from
 * the file named in LauncherConfig and downloads the latest version text. The Update button
 * appears only when both strings are non-empty and differ. Starting the game marks the executable
 * as runnable outside Windows and launches it with resolution, quality and fullscreen arguments
 * from OptionConfig, then quits the launcher. Activation state decides whether Start, Activate or
 * Deactivate is offered.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using uLobby;

public class Main : MonoBehaviour {

    private static Main instance;

    /// <summary>
    /// Window size applied by Awake in player builds and used for the background label.
    /// </summary>
    public int screenWidth = 965;
    public int screenHeight = 400;

    public int guiDepth = 10;

    public Texture2D background;

    public string strCommandLine = "no command line";
    
    public Rect commandLineRect;

    public Rect targetRect;


    public string targetName = "UnityLaucher_target";

    public Rect argumentRect;

    public string argument = string.Empty;

    public GUIStyle startStyle;

    public Rect startRect;

    public GUIStyle blueStyle;

    public GUIStyle purpleStyle;

    public GUIStyle blueBorderStyle;

    public Rect buyRect;

    public Rect registerRect;

    public Rect activateRect;

    public Rect unactivateRect;

    public Rect optionRect;

    public Rect officialSiteRect;

    public Rect updateRect;
    
    public Rect manulRect;
    
    public GUIStyle progressBorderStyle;
    
    public Rect progressBorderRect;
    
    public GUIStyle progressContentStyle;
    
    private Rect progressContentRect;

    public GUIStyle currentVersionLabelStyle;

    public Rect currentVersionRect;

    public Rect latestVersionRect;

    public GUIStyle downloadLabelStyle;

    public Rect downLoadSpeedLabelRect;

    public Rect downLoadLabelRect;

    /// <summary>
    /// Only when true does OnGUI draw the target, argument and command-line fields.
    /// </summary>
    private bool showDebug = false;//debug targert exe

    private string LatestVersion = string.Empty;
    
    private string CurrentVersion = string.Empty;

    /// <summary>
    /// Set by Start once both version strings are non-empty; it gates the Update button.
    /// </summary>
    private bool bFetchVersionSucceed = false;

    public static Main Instance
    {
        get {
            return Main.instance;
        }
    }

    public Rect ScreenRect {
        get {
            return new Rect(0,0,screenWidth,screenHeight);
        }
    }

    private string TargetName {
        get {return targetName;}
        set {targetName = value;}
    }

    void Awake()
    {
        instance = this;
        // In the editor, resizing and command-line capture are skipped, so strCommandLine keeps
        // its inspector value there.
        if (!Application.isEditor)
        {
            Screen.SetResolution(screenWidth, screenHeight, false);

            strCommandLine = Environment.CommandLine;
        }
    }
	
	// Use this for initialization
    IEnumerator Start()
    {
        // The local version is read before the request, so it shows even while the download is
        // pending.
        CurrentVersion = this.ReadVersion();

        WWW www = new WWW(LauncherConfig.Instance.LatestVersionUrl);
        yield return www;
        LatestVersion = www.text;

        if (!string.IsNullOrEmpty(CurrentVersion) && !string.IsNullOrEmpty(LatestVersion))
        {
            bFetchVersionSucceed = true;
        }
    }

    private void InputTarget()
    {
        // TextField returns the edited text each frame; assigning the result back is what keeps
        // the user's typing.
        targetName = GUI.TextField(targetRect, targetName);

        argument = GUI.TextField(argumentRect, argument);
    }

    private void ShowCommandLine()
    {
        GUI.TextArea(commandLineRect, strCommandLine);
    }

    private void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    // just for mac
    public bool ChangeMod()
    {
        // A missing executable shows a message and returns false, which stops the Start button
        // from launching.
        if(!File.Exists(LauncherConfig.Instance.ExeFilePath))
        {
            PopupWindow.Instance.ShowMsgBox("game client not exists.");
            return false;
        }

        // Windows has no execute bit to set, so the chmod step runs only on other platforms.
        if(Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            return true;
        }
        
        string fileName = "chmod";
        // The path is quoted because it can contain spaces. u+x adds owner execute permission, and
        // WaitForExit makes sure it is applied before the game is started.
        string argument = "u+x \"" + LauncherConfig.Instance.ExeFilePath + "\"";
        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.EnableRaisingEvents = false;
        process.StartInfo.FileName = fileName;
        process.StartInfo.Arguments = argument;
        process.Start();
        process.WaitForExit();
        
        return true;
    }

    private string Argument {
        get
        {
            // Example: with width 1920, height 1080, quality 3 and fullscreen on, this yields "
            // -from-launcher -rw 1920 -rh 1080 -ql 3 -fs".
            string arg = string.Format(" -from-launcher -rw {0} -rh {1} -ql {2}",
                            OptionConfig.Instance.ScreenWidth,
                            OptionConfig.Instance.ScreenHeight,
                            OptionConfig.Instance.GraphicsQualityIndex);
            if(OptionConfig.Instance.FullScreen)
            {
                arg += " -fs";
            }
            return arg;
        }
    }

    private void Buttons()
    {
        // The Start button is drawn only when Activation reports the launcher as activated.
        if(Activation.Instance.Activated)
        {
            if(GUI.Button(startRect, string.Empty, startStyle))
            {
                try
                {
                    if(!this.ChangeMod())
                    {
                        return;
                    }

                    Debug.Log("Argument:"+this.Argument);
                    // The launcher quits only after Process.Start returns. An exception is logged
                    // and leaves the launcher open.
                    System.Diagnostics.Process.Start(LauncherConfig.Instance.ExeFilePath, this.Argument);
                    Application.Quit();
                }
                catch(Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        // The versions are compared as exact text with no trimming or parsing, so any difference
        // in the strings shows the button.
        if(bFetchVersionSucceed && !string.Equals(CurrentVersion, LatestVersion))
        {
            if(GUI.Button(manulRect, "Update", blueStyle))
            {
                this.OpenUrl(LauncherConfig.Instance.ManulUpdateUrl);
            }
        }

        if(GUI.Button(buyRect, "Buy Game", blueStyle))
        {
            this.OpenUrl(LauncherConfig.Instance.BuyGameUrl);
        }

        if(false == Activation.Instance.Activated)
        {
            if(GUI.Button(activateRect, "Activate", blueStyle))
            {
                // Connects to the activation server before opening the popup; ConnectToLobby only
                // logs a warning if already connected.
                LauncherClient.Instance.ConnectToLobby();
                PopupWindow.Instance.ShowPactWindow();
            }
        }
        else
        {
            if(GUI.Button(unactivateRect, "Deactivate", blueStyle))
            {
                LauncherClient.Instance.ConnectToLobby();
                PopupWindow.Instance.ShowDeactivateWindow();
            }
        }

        if(GUI.Button(optionRect, "Options", blueStyle))
        {
            PopupWindow.Instance.ShowOptionWindow();
        }

        if(GUI.Button(officialSiteRect, "Official Site", blueStyle))
        {
            this.OpenUrl(LauncherConfig.Instance.OfficialUrl);
        }
    }

    private string CurrentVersionString(string versionString)
    {
        return "Current Version: " + versionString;
    }

    private string LatestVersionString(string versionString)
    {
        return "Latest Version: " + versionString;
    }

    private string ReadVersion()
    {
        // Appends the relative path from LauncherConfig to the working directory. The whole file
        // content, including any trailing newline, becomes the version string.
        string configFileName = string.Format("{0}/"+LauncherConfig.Instance.CurrentVersionPath, Directory.GetCurrentDirectory());
        if(File.Exists(configFileName))
        {
            using(FileStream fs =new FileStream(configFileName, FileMode.Open, FileAccess.Read))
            {
                if(null != fs)
                {
                    using(StreamReader sr = new StreamReader(fs))
                    {
                        if(null != sr)
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
                else
                {
                    Debug.LogError("Read file failed.");
                }
            }
        }
        // A missing file yields an empty string, which keeps bFetchVersionSucceed false and the
        // Update button hidden.
        return string.Empty;
    }

    private void OnGUI()
    {
        // GUI.depth orders this OnGUI against other scripts' OnGUI. The background is drawn first
        // so the later controls appear on top of it.
        GUI.depth = guiDepth;
        
        //background label
        GUI.Label(new Rect(0, 0, screenWidth, screenHeight), background, string.Empty);
        
        // version number
        GUI.Label(currentVersionRect, CurrentVersionString(CurrentVersion), currentVersionLabelStyle);
        
        // Uses the same style as the current-version label.
        GUI.Label(latestVersionRect, LatestVersionString(LatestVersion), currentVersionLabelStyle);
        
        if(showDebug)
        {
            this.InputTarget();

            this.ShowCommandLine();
        }


        this.Buttons();
    }
}
