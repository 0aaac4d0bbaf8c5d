/*
 * Builds a script's path as streaming assets/TrainingManager/folder/fileName.mojo and reads or
 * writes the text there. A file that does not exist reads as empty text.
 */
using System.IO;
using UnityEngine;

namespace MojoSharp.IO
{
    // Script files (<name>.mojo) of an exercise folder under the streaming assets' TrainingManager folder.
    public static class FileIO
    {
        public static string PathTo(string folder, string fileName) => Path.Combine(Application.streamingAssetsPath, "TrainingManager", folder, fileName + ".mojo");
        public static string ReadScript(string folder, string fileName) { var p = PathTo(folder, fileName); return File.Exists(p) ? File.ReadAllText(p) : string.Empty; }
        public static void WriteScript(string code, string folder, string fileName)
        {
            var p = PathTo(folder, fileName);
            // Creates the exercise folder first, since writing into a folder that does not exist
            // would fail.
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, code);
        }
    }
}
