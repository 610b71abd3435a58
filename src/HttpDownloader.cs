/*
 * Downloads a list of relative file paths from a base URL into a temporary folder on a background
 * thread, and can resume an interrupted run. SetDownloadInfo must be called before BeginLoad. It
 * compares the patch identifier with the one stored in the folder, then either drops files already
 * recorded from the list or wipes the folder and starts over. DownloadList fetches each file in
 * turn, appends its path to a record file and saves the running byte total after each success,
 * then reports the outcome through the delegate. Speed, total size and running state are exposed
 * through properties while the worker thread updates them.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

public class HttpDownloader
{
    /// <summary>
    /// Receives 0 with an empty message when every file downloaded. It receives 1 with the failing
    /// relative path when the list stopped on that file.
    /// </summary>
    public delegate void DownloadDelegate(int error,string msg);

    private const string downloadedListFileName="downloadedFile";

    private const string downloadingPatchInfoFileName = "downloadingPatchInfo";

    private const string downloadedSizeFileName = "downloadedSize";

    private Stopwatch stopWatch =new Stopwatch();

    /// <summary>
    /// Bytes per second for the most recent chunk; it is reset to zero when the worker finishes.
    /// </summary>
    private long speedInByte=0L;//下载速度

    private string downloadbaseUrl;

    private List<string> downloadList;

    /// <summary>
    /// Bytes received so far, including the total restored from the size file when resuming.
    /// </summary>
    private long downloadTotalLen = 0L;//总下载单位byte

    private DownloadDelegate downloadDelegate;

    private string tmpfolderName;

    public HttpDownloader(DownloadDelegate d, string tmpFolderName)
    {
        downloadDelegate = d;
        tmpfolderName = tmpFolderName;
    }

    public long DownloadSpeed {
        get { return speedInByte; }
    }

    public bool IsDownloading {
        // True from BeginLoad until DownloadList ends, because the stopwatch runs for exactly that
        // span.
        get { return stopWatch.IsRunning;}
    }

    private string DownloadedFileRecordFile {
        get { return tmpfolderName + "/" + downloadedListFileName; }
    }
    
    private string DownloadingPatchInfoFileName {
        get { return tmpfolderName + "/" + downloadingPatchInfoFileName; }
    }
    
    private string DownloadedSizeFileName {
        get { return tmpfolderName + "/" + downloadedSizeFileName; }
    }

    public long DownloadTotalSize {
        get { return downloadTotalLen; }
    }

    private void CreateFileFolder(string file)
    {
        string path = Path.GetDirectoryName(file);
        if(!string.IsNullOrEmpty(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    private string DownloadingPatchInfo
    {
        get
        {
            if(File.Exists(DownloadingPatchInfoFileName))
            {
                return File.ReadAllText(DownloadingPatchInfoFileName);
            }
            else
            {
                return string.Empty;
            }
        }

        set
        {
            CreateFileFolder(DownloadingPatchInfoFileName);
            // update的信息
            File.WriteAllText(DownloadingPatchInfoFileName, value);
        }
    }

    /// <summary>
    /// Stores the running byte total as decimal text so a resumed session can restore it; a missing
    /// file reads as zero.
    /// </summary>
    private long DownloadedFileSize
    {
        get
        {
            if(File.Exists(DownloadedSizeFileName))
            {
                return long.Parse(File.ReadAllText(DownloadedSizeFileName));
            }
            else
            {
                return 0L;
            }
        }

        set
        {
            CreateFileFolder(DownloadedSizeFileName);
            File.WriteAllText(DownloadedSizeFileName, string.Format("{0}", value));
        }
    }

    /// <summary>
    /// Appends one relative path per line after each completed file, so the list survives an
    /// interrupted run.
    /// </summary>
    private void RecordDownloadedFile(string strFilePath)
    {
        CreateFileFolder(DownloadedFileRecordFile);
        File.AppendAllText(DownloadedFileRecordFile, strFilePath + Environment.NewLine);
    }

    private string[] LoadDownloadedFile()
    {
        if(!File.Exists(DownloadedFileRecordFile))
        {
            return new string[0];
        }
        return File.ReadAllLines(DownloadedFileRecordFile);
    }

    /// <summary>
    /// Speed is computed per chunk of up to 8192 bytes from the time since the previous chunk. For
    /// example, a full chunk read 4 ms after the last one gives 8192*1000/4 = 2048000 bytes per
    /// second. A zero-millisecond gap leaves the previous speed unchanged.
    /// </summary>
    private void CopyStream(Stream input, Stream output)
    {
        byte[] buffer = new byte[8192];
        int readLen;
        var beginTime = stopWatch.ElapsedMilliseconds;
        while ((readLen = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, readLen);
            downloadTotalLen += readLen;
            var timeDelta = stopWatch.ElapsedMilliseconds-beginTime;
            if(timeDelta>0)
            {
                speedInByte =  readLen*1000/timeDelta;
            }
            beginTime = stopWatch.ElapsedMilliseconds;
        }
    }

    /// <summary>
    /// Returns the raw response stream for the caller to read and dispose. If the request throws,
    /// it logs the error and returns null.
    /// </summary>
    public Stream GetFile(string url)
    {
        try
        {
            WebRequest request = WebRequest.Create(url);
            WebResponse response = request.GetResponse();
            return response.GetResponseStream();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("down load [" + url + "] failed");
            UnityEngine.Debug.LogError(e);
            return null;
        }
    }

    /// <summary>
    /// Prefixes the relative path with the temp folder and rejects results that resolve outside it.
    /// FileMode.Create overwrites any partial file from an earlier attempt. Any exception is logged
    /// and reported as false.
    /// </summary>
    private bool GetFile(string url,string filePath)
    {
        filePath = tmpfolderName + "/" + filePath;

        try
        {
            if(!IsInsideTempFolder(filePath))
            {
                UnityEngine.Debug.LogError("down load [" + url + "] to [" + filePath + "] failed: path outside download folder");
                return false;
            }

            CreateFileFolder(filePath);

            WebRequest request = WebRequest.Create(url);
            WebResponse response = request.GetResponse();
            using (Stream stream = response.GetResponseStream())
            using (var file = new FileStream(filePath, FileMode.Create))
                CopyStream(stream, file);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("down load [" + url + "] to [" + filePath + "] failed");
            UnityEngine.Debug.LogError(e);
            return false;
        }

        return true;
    }

    private bool IsInsideTempFolder(string filePath)
    {
        // Both paths are made absolute so segments such as .. are resolved before the prefix
        // check. The trailing slash on the base keeps a sibling folder whose name merely starts
        // with the temp folder name from matching.
        string basePath = Path.GetFullPath(tmpfolderName + "/");
        string fullPath = Path.GetFullPath(filePath);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    public void SetDownloadInfo(string patchInfo,string baseUrl, List<string> list)
    {
        downloadbaseUrl = baseUrl;
        downloadList = new List<string>(list);

        // 实现断点
        string updateInfo = DownloadingPatchInfo;
        // When the patch id matches the stored one, the folder is kept and every path already in
        // the record file is skipped. A different id wipes the folder and stores the new id.
        if(patchInfo == updateInfo)
        {
            // 同一个update
            List<string> downloadedFile = new List<string>(50);
            downloadedFile.AddRange(LoadDownloadedFile());
            downloadList.RemoveAll((obj) => {
                return downloadedFile.Exists((file) => {
                    return obj == file;
                });
            });

            // Restores the byte total saved by the interrupted run, so the total covers the
            // skipped files too.
            downloadTotalLen = this.DownloadedFileSize;
        }
        else
        {
            if(Directory.Exists(tmpfolderName))
            {
                // Deleting the folder also removes the record and size files. The new id is
                // written only after the delete, otherwise it would be removed with the folder.
                Directory.Delete(tmpfolderName, true);
            }
            
            this.DownloadingPatchInfo = patchInfo;
            downloadTotalLen = 0L;
        }
    }

    public void BeginLoad()
    {
        Thread thread = new Thread(DownloadList);
        // The stopwatch starts before the thread, so IsDownloading is already true when BeginLoad
        // returns.
        stopWatch.Reset();
        stopWatch.Start();
        thread.Start();
    }

    private void CallDownloadDelegate(int error, string msg)
    {
        if(null == downloadDelegate)
        {
            return;
        }
        downloadDelegate(error, msg);
    }
    
    private void DownloadList()
    {
        bool hasError = false;
        foreach (string file in downloadList)
        {
            string url = downloadbaseUrl + file;
            // The first failure reports the file and ends the loop. That file and the ones after
            // it stay unrecorded and are fetched on the next resume.
            if(!GetFile(url, file))
            {
                this.CallDownloadDelegate(1, file);
                hasError = true;

                break;
            }

            // Recording only after a complete copy means an interrupted file is downloaded again
            // on resume.
            this.RecordDownloadedFile(file);
            this.DownloadedFileSize = downloadTotalLen;
        }

        stopWatch.Stop();
        speedInByte = 0;
        // Success is reported only when no file failed, and only after the stopwatch has stopped.
        if(!hasError)
        {
            this.CallDownloadDelegate(0, string.Empty);
        }
    }
}
