/*
 * Holds one version's index, name and path, plus a map from an index key to a patch string. Add
 * throws on a duplicate or null key. GetPatch returns null for an unknown key, and ToString
 * appends every pair.
 */
using UnityEngine;
using System.Collections.Generic;



public class VersionInfo
{
    public string index;
    public string name;
    public string path;

    private Dictionary<string, string> updateDic = new Dictionary<string, string>(10);

    public VersionInfo()
    {
    }

    public void Add(string index, string patch)
    {
        updateDic.Add(index, patch);
    }

    public string GetPatch(string index)
    {
        if (updateDic.ContainsKey(index))
        {
            return updateDic[index];
        }
        return null;
    }

    public override string ToString()
    {
        string ret = string.Format("[VersionInfo index:{0}, name:{1}, path:{2}", index, name, path);
        foreach(KeyValuePair< string, string> kv in updateDic)
        {
            ret += (", "+kv.Key + ":" + kv.Value);
        }
        return ret + "]";
    }
}
