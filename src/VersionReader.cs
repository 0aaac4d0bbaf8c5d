/*
 * Reads version strings from a text file through FileManager and caches them in static fields. The
 * first line is split on '_', with the part before it as the public version and the part after it
 * as the internal one. Each getter rereads the file only while its field is still empty.
 */
using UnityEngine;


public static class VersionReader
{
    public static string VersionFile = ".\\JALTALORVersion.txt";
    public static string publicversion = string.Empty;
    public static string internalversion = string.Empty;

    public static string GetPublicVersion()
    {
        // If the file is missing or empty, the field stays empty, so every call tries the read
        // again.
        if (string.IsNullOrEmpty(publicversion))
        {
            ReadLatestVersion();
        }
        
        return publicversion;
    }

    public static string GetInternalVersion()
    {
        if (string.IsNullOrEmpty(internalversion))
        {
            ReadLatestVersion();
        }

        return internalversion;
    }

    public static void ReadLatestVersion()
    {
        if(FileManager.existFile(VersionFile))
        {
            string[] lines = FileManager.readFile(VersionFile);
            if(lines.Length > 0)
            {
                string[] parts = null;
                // "1.2_345" gives public "1.2" and internal "345", and any later parts are
                // ignored. A line without '_' sets both versions to the whole line.
                if (lines[0].Split(new char[] { '_' }).Length > 1)
                {
                    parts = lines[0].Split(new char[] { '_' });
                    internalversion = parts[1];
                    publicversion = parts[0];
                }
                else
                {
                    parts = lines[0].Split(new char[] { '_' });
                    internalversion = parts[0];
                    publicversion = parts[0];
                }
                
            }
        }
    }
}
