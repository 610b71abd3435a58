/*
 * Reads an XML patch manifest that describes the step from one version to another, and gathers its
 * folder and file operations into four path lists plus a running total of bytes to download.
 * LoadFromFile and LoadFromStream each build an XmlDocument with external resolution turned off
 * and pass it to ParseXml. ParseXml walks PATCH elements, then their FOLDER and FILE children,
 * then the DELETE, CREATE and MODIFY entries below those. The list properties hand out the live
 * lists rather than copies. Nothing clears the lists or the total, so loading twice into one
 * instance appends to the earlier results.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class PatchConfig
{
    /// <summary>
    /// These stay null until a PATCH element is parsed, where they come from its oldversion and
    /// newversion attributes.
    /// </summary>
    string FromVersion;
    string ToVersion;

    /// <summary>
    /// The capacity of 20 is only a starting size, and each list grows as entries are added.
    /// </summary>
    List<string> createFolder = new List<string>(20);
    List<string> deleteFolder = new List<string>(20);
    List<string> downloadFile = new List<string>(20);
    List<string> deleteFile = new List<string>(20);

    /// <summary>
    /// This is the sum of the size attributes of FILE CREATE and MODIFY entries. An entry whose
    /// size does not parse still adds its path but adds nothing here.
    /// </summary>
    long totalDownloadSize;

    public PatchConfig()
    {
    }

    public override string ToString()
    {
        return string.Format("[PatchConfig: from:{0} to:{1}], create folder count:{2}, delete folder count:{3}, download file count:{4}, delete file count:{5}", FromVersion, ToVersion, createFolder.Count, deleteFolder.Count, downloadFile.Count, deleteFile.Count);
    }

    public List<string> CreateFolder
    {
        get { return createFolder; }
    }

    public List<string> DeleteFolder
    {
        get { return deleteFolder; }
    }

    public List<string> DownloadFile
    {
        get { return downloadFile; }
    }

    public List<string> DeleteFile
    {
        get { return deleteFile; }
    }

    public string Info
    {
        get
        {
            // For oldversion "1.0" and newversion "1.1" this gives "1.0-1.1". Before any load both
            // parts are null, and concatenation turns null into empty text, so the result is "-".
            return (FromVersion + "-" + ToVersion);
        }
    }

    public long TotalDownloadSize
    {
        get { return totalDownloadSize; }
    }

    /// <summary>
    /// Any exception returns false, but entries added before the throw stay in the lists. A missing
    /// path, oldversion or newversion attribute makes the indexer return null, and reading Value
    /// then throws, so the whole parse fails.
    /// </summary>
    bool ParseXml(XmlDocument doc)
    {
        try
        {
            if (doc.ChildNodes != null)
            {
                // Top-level nodes such as the XML declaration are skipped because only elements
                // named PATCH are used. Each further PATCH element overwrites the versions and
                // appends more entries.
                foreach (XmlNode node_patch in doc.ChildNodes)
                {
                    if (node_patch.Name == "PATCH")
                    {
                        FromVersion = node_patch.Attributes["oldversion"].Value;
                        ToVersion = node_patch.Attributes["newversion"].Value;
                        if (node_patch.ChildNodes != null)
                        {
                            foreach (XmlNode node_patch_child in node_patch.ChildNodes)
                            {
                                // Element names are compared case-sensitively, so a lowercase
                                // "folder" falls through to the error branch.
                                if (node_patch_child.Name == "FOLDER")
                                {
                                    if (node_patch_child.ChildNodes != null)
                                    {
                                        foreach (XmlNode node_folder_child in node_patch_child.ChildNodes)
                                        {
                                            // Children of FOLDER with any other name are ignored
                                            // without a log, unlike children of PATCH.
                                            if (node_folder_child.Name == "DELETE")
                                            {
                                                deleteFolder.Add(node_folder_child.Attributes["path"].Value);
                                            }
                                            else if (node_folder_child.Name == "CREATE")
                                            {
                                                createFolder.Add(node_folder_child.Attributes["path"].Value);
                                            }
                                        }
                                    }
                                }
                                else if (node_patch_child.Name == "FILE")
                                {
                                    if (node_patch_child.ChildNodes != null)
                                    {
                                        foreach (XmlNode node_file_child in node_patch_child.ChildNodes)
                                        {
                                            if (node_file_child.Name == "DELETE")
                                            {
                                                deleteFile.Add(node_file_child.Attributes["path"].Value);
                                            }
                                            else if (node_file_child.Name == "CREATE" || node_file_child.Name == "MODIFY")
                                            {
                                                // CREATE and MODIFY are handled the same way: the
                                                // path is queued for download and its size is
                                                // counted.
                                                downloadFile.Add(node_file_child.Attributes["path"].Value);
                                                long fileSize = 0;
                                                // A missing size attribute throws and fails the
                                                // whole parse, while a non-numeric size only logs
                                                // and parsing goes on. For example, sizes "100" and
                                                // "250" make the total 350.
                                                if (long.TryParse(node_file_child.Attributes["size"].Value, out fileSize))
                                                {
                                                    totalDownloadSize += fileSize;
                                                }
                                                else
                                                {
                                                    Debug.LogError("parse file size error");
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (node_patch_child.Name == "RESTORE")
                                {
                                    //restore file, no use
                                }
                                else
                                {
                                    // Parsing continues after this. An XML comment inside PATCH
                                    // also reaches this branch, under the name "#comment".
                                    Debug.LogError("error node:" + node_patch_child.Name);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            return false;
        }
        return true;
    }

    public bool LoadFromFile(string filePath)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, the document does not fetch external DTDs or entities while loading.
        doc.XmlResolver = null;
        try
        {
            // A missing file or malformed XML logs the error and returns false before any parsing,
            // so the lists are left as they were.
            doc.Load(filePath);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            return false;
        }

        return ParseXml(doc);
    }

    public bool LoadFromStream(Stream inStream)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            // The stream is read here but not closed, so the caller still owns it.
            doc.Load(inStream);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            return false;
        }

        return ParseXml(doc);
    }
}
