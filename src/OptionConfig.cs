/*
 * Keeps display options as a lazily created singleton stored in OptionConfig.xml in the working
 * directory: fullscreen, an index into Screen.resolutions and a quality level index. The first
 * access to Instance loads the file and clamps its values. Without a file it creates defaults and
 * saves them. Save writes the current instance back. Width and height are looked up from the index
 * on each read and are not stored.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Policy;
using UnityEngine;

[Serializable]
public class OptionConfig
{
    private OptionConfig(){
        //for test
        this.PrintResolutionList();
    }

    private static OptionConfig instance=null;
    static public OptionConfig Instance {
        get {
            if(null == instance)
            {
                InitConfig();
            }
            
            return instance;
        }
    }

    public int ScreenWidth
    {
        get {
            // The index must fall within Screen.resolutions; after loading, CheckValue caps it at
            // the last entry.
            return Screen.resolutions[ResolutionIndex].width;
        }
    }
    public int ScreenHeight
    {
        get{
            return Screen.resolutions[ResolutionIndex].height;
        }
    }

    public bool FullScreen {
        get;
        set;
    }

    public int ResolutionIndex {
        get; set;
    }

    public int GraphicsQualityIndex {
        get; set;
    }

    private void PrintResolutionList()
    {
        foreach(Resolution res in Screen.resolutions)
        {
            Debug.Log("Resolution["+res.width+"X"+res.height+"]");
        }
    }

    private void CheckValue()
    {
        // Example: with 5 resolutions, a stored index of 7 becomes 4. The quality index is capped
        // the same way against QualitySettings.names.
        if (ResolutionIndex >= Screen.resolutions.Length)
        {
            ResolutionIndex = Screen.resolutions.Length - 1;
        }

        if(GraphicsQualityIndex >= QualitySettings.names.Length)
        {
            GraphicsQualityIndex = QualitySettings.names.Length - 1;
        }
    }

    public static void Save()
    {
        string configFileName = string.Format("{0}/OptionConfig.xml", Directory.GetCurrentDirectory());
        // FileMode.Create truncates an existing file, so the new XML fully replaces the old
        // content.
        using (FileStream fs = new FileStream(configFileName, FileMode.Create, FileAccess.Write))
        {
            if (null != fs)
            {
                XmlSerializer xs = new XmlSerializer(typeof(OptionConfig));
                xs.Serialize(fs, instance);
            }
            else
            {
                Debug.LogError("no OptionConfig instance created");
            }
        }
    }

    // just called once
    private static void InitConfig()
    {
        string configFileName = string.Format("{0}/OptionConfig.xml", Directory.GetCurrentDirectory());
        if(File.Exists(configFileName))
        {
            using(FileStream fs =new FileStream(configFileName, FileMode.Open, FileAccess.Read))
            {
                if(null != fs)
                {
                    XmlSerializer xs = new XmlSerializer(typeof(OptionConfig));
                    instance = xs.Deserialize(fs) as OptionConfig;
                    // Values from an older file may exceed the current resolution or quality
                    // lists, so they are clamped right after loading.
                    instance.CheckValue();
                }
                else
                {
                    Debug.LogError("no OptionConfig instance created");
                }
            }
        }
        else
        {
            // With no file, the defaults are fullscreen, the last listed resolution and the
            // current quality level. They are saved so the next run loads them.
            instance = new OptionConfig();
            instance.FullScreen = true;
            instance.ResolutionIndex = Screen.resolutions.Length-1;
            instance.GraphicsQualityIndex = QualitySettings.GetQualityLevel();
            Save();
        }
    }
}
