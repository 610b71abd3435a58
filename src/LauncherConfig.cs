/*
 * Holds the launcher settings as a lazily created singleton backed by LauncherConfig.xml in the
 * current working directory. The settings cover the activation server, web pages, game executable
 * path and version file path. The first access to Instance loads the file with XmlSerializer. When
 * the file is missing, it builds default values and writes them to a new file, so later runs read
 * them back.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Policy;
using UnityEngine;

[Serializable]
public class LauncherConfig
{
    private LauncherConfig(){ }
    private static LauncherConfig instance=null;
    static public LauncherConfig Instance {
        get {
            if(null == instance)
            {
                InitConfig();
            }

            return instance;
        }
    }

    /// <summary>
    /// Public properties with both a getter and a setter are the ones XmlSerializer writes to and
    /// reads from the file.
    /// </summary>
    public string ActivateServerIP
    {
        get;
        set;
    }

    public int ActivateServerPort
    {
        get;
        set;
    }

    public string OfficialUrl {
        get;
        set;
    }

    public string BuyGameUrl {
        get;
        set;
    }

    public string ManulUpdateUrl{
        get;
        set;
    }

    public string ExeFile {
        get;
        set;
    }

    public string CurrentVersionPath{
        get;
        set;
    }

    public string LatestVersionUrl{
        get;
        set;
    }

    public string ExeFilePath {
        // Has no setter, so it is not stored in the XML; it is rebuilt from the working directory
        // on each read.
        get { return Directory.GetCurrentDirectory()+"/"+ExeFile; }
    }

    // just called once
    private static void InitConfig()
    {
        // The file is located relative to the working directory, so launching from another
        // directory looks for a different file.
        string configFileName = string.Format("{0}/LauncherConfig.xml", Directory.GetCurrentDirectory());
        if(File.Exists(configFileName))
        {
            using(FileStream fs =new FileStream(configFileName, FileMode.Open, FileAccess.Read))
            {
                if(null != fs)
                {
                    XmlSerializer xs = new XmlSerializer(typeof(LauncherConfig));
                    // Deserialization replaces the whole instance; elements absent from the file
                    // leave those properties null or zero.
                    instance = xs.Deserialize(fs) as LauncherConfig;
                }
                else
                {
                    Debug.LogError("no LauncherConfig instance created");
                }
            }
        }
        else
        {
            using (FileStream fs = new FileStream(configFileName, FileMode.Create, FileAccess.Write))
            {
                if (null != fs)
                {
                    // Defaults are serialized into the newly created file, so the next run loads
                    // them instead of rebuilding them.
                    instance = new LauncherConfig();
                    instance.ActivateServerIP = "192.168.1.10";
                    instance.ActivateServerPort = 45000;
                    instance.OfficialUrl = "http://cyrivan.net";
                    instance.BuyGameUrl = "http://cyrivan.net";
                    instance.LatestVersionUrl = "http://cyrivan.net/PEversion.txt";
                    instance.ManulUpdateUrl = "http://planetexplorers.cyrivan.net/download/";
                    instance.ExeFile = "Planet Explorers.app/Contents/MacOS/Planet Explorers";
                    instance.CurrentVersionPath = "Planet Explorers.app/Contents/version.txt";

                    XmlSerializer xs = new XmlSerializer(typeof(LauncherConfig));
                    xs.Serialize(fs, instance);
                }
                else
                {
                    Debug.LogError("no LauncherConfig instance created");
                }
            }
        }
    }
}
