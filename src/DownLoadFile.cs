/*
 * Downloads one URL on a Unity coroutine and writes the response bytes to a local file, creating
 * its folder first. Progress and IsDone read the request object that the coroutine stores in the
 * www field.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;


public class DownLoadFile : MonoBehaviour
{
    private WWW www;

    public void DownLoad(string url, string filePath)
    {
        StartCoroutine(BeginDownload(url, filePath));
    }

    public float Progress
    {
        get
        {
            // Before DownLoad has created a request there is no request object, so progress reads
            // as zero.
            if(null == www)
            {
        		return 0.0f;
            }
            return www.progress;
        }
    }

    public bool IsDone()
    {
        return www.isDone;
    }

    IEnumerator BeginDownload(string url, string filePath)
    {
        string path = Path.GetDirectoryName(filePath);
        if(!string.IsNullOrEmpty(path))
        {
            Directory.CreateDirectory(path);
        }

        www = new WWW(url);
        // Yielding the request suspends the coroutine until the download finishes or fails.
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("down succeed");
            File.WriteAllBytes(filePath, www.bytes);
        }
    }
    
}
