using System;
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
}

namespace VehicleDynamics.Diagnostics
{
    public static class FileNamesPaths
    {
        public static string GetApplicationDataPath() => UnityEngine.Application.persistentDataPath;
    }
}
