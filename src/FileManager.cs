using System;
using System.Collections.Generic;
using System.IO;

// File access for program data. Relative paths (Windows or Unix separators) are looked up in the working directory,
// then in the program's folder and its Data folder, where the shipped data files are copied.
public static class FileManager
{
    public static string Resolve(string path)
    {
        path = path.Replace('\\', '/');
        if (Path.IsPathRooted(path) || File.Exists(path)) return path;
        foreach (var dir in new[] { AppContext.BaseDirectory, Path.Combine(AppContext.BaseDirectory, "Data") })
        {
            var p = Path.Combine(dir, path);
            if (File.Exists(p)) return p;
        }
        return path;
    }

    public static bool existFile(string path) => File.Exists(Resolve(path));
    public static string[] readFile(string path) => File.ReadAllLines(Resolve(path));

    // The "key=value" lines of a data file (lines starting with '#' are comments): the key trimmed, the value as written.
    public static IEnumerable<(string key, string value)> ReadKeyValueLines(string path)
    {
        foreach (var line in File.ReadAllLines(path))
        {
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.StartsWith("#")) continue;
            yield return (line.Substring(0, eq).Trim(), line.Substring(eq + 1));
        }
    }
}

namespace VehicleDynamics.Diagnostics
{
    public static class FileNamesPaths
    {
        public static string GetApplicationDataPath() => UnityEngine.Application.persistentDataPath;
    }
}
