/*
 * Records activation in Activation.dat in the current folder as the lowercase hex MD5 of the
 * device identifier. One lazily made instance serves every caller. Activated starts false and
 * changes only through Activate, Deactivate and CheckActivation, so a caller must run
 * CheckActivation to pick up an existing record.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Activation
{
    private Activation(){ }
    /// <summary>
    /// LauncherTest clears this field by its name through reflection so that each test reads the
    /// record anew; renaming the field breaks the tests.
    /// </summary>
    private static Activation instance=null;
    static public Activation Instance {
        get {
            if(null == instance)
            {
                instance = new Activation();
            }

            return instance;
        }
    }

    public bool Activated
    {
        get;
        private set;
    }

    public string UniqueIdentifier
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    private string RecordFileName
    {
        get { return string.Format("{0}/Activation.dat", Directory.GetCurrentDirectory()); }
    }

    // the record holds this, so it counts on this machine only
    private string MachineRecord
    {
        get { return MD5Encoding(UniqueIdentifier); }
    }

    public string MD5Encoding(string text)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
        // Gives 32 lowercase hex characters, and the register test expects exactly this form for
        // the password.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public bool Activate()
    {
        try
        {
            File.WriteAllText(RecordFileName, MachineRecord);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return false;
        }
        Activated = true;
        return true;
    }

    public void Deactivate()
    {
        File.Delete(RecordFileName);
        Activated = false;
    }

    public void CheckActivation()
    {
        // An exact string comparison: the record is written without a newline, so a file edited to
        // add one no longer counts.
        Activated = File.Exists(RecordFileName) && File.ReadAllText(RecordFileName) == MachineRecord;
    }
}
