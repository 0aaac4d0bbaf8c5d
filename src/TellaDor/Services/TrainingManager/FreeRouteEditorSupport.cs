/*
 * Serves the training manager editor: a confirm dialog that keeps one pair of callbacks, an MD5
 * hash of text, fields and a factory for free routes, and a queue of script files to delete from
 * the edited exercise's folder. Script names are queued with AddScriptToRemove and deleted
 * together by RemoveQueuedScripts.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using RouteCreator;
using UnityEngine;

namespace TellaDor.Services.TrainingManager
{
    public partial class TrainingManagerEditorFreeRouteManager
    {
        FreeRouteController.FreeRouteFactory _freeRouteFactory;
        Vector3 _lastCamPos;
    }

    // The editor's confirm dialog: one open at a time; Confirm/Cancel press its buttons.
    public class TMRuntimeDialog
    {
        public bool IsOpen { get; private set; }
        Action confirm, cancel;
        /// <summary>
        /// Only the two callbacks are kept, and title, subtitle and content are not used here. A
        /// second call replaces the callbacks of a dialog that is still open.
        /// </summary>
        public void ShowDialog(string title, string subtitle, string content, Action confirm, Action cancel)
        {
            this.confirm = confirm; this.cancel = cancel; IsOpen = true;
        }
        public void Close() => IsOpen = false;
        /// <summary>
        /// The callback is read before Close and run after it, so IsOpen is already false inside
        /// it, and a callback that opens a new dialog leaves that dialog open.
        /// </summary>
        public void Confirm() { var a = confirm; Close(); a?.Invoke(); }
        public void Cancel() { var a = cancel; Close(); a?.Invoke(); }
    }

    public static class ScriptHashChecker
    {
        public static string StringHashCode(string text)
        {
            // A null text is hashed as the empty string. The 16-byte digest comes back as 32
            // uppercase hex characters, with the dashes of BitConverter removed.
            using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "");
        }
    }
}

namespace RouteCreator
{
    public partial class FreeRouteController
    {
        public Vector3[] floorPath;
        [Zenject.Inject] FreeRouteNode.Factory _nodeFactory;
        Vector3 _lookTarget, _initDir, _floorPosition;
        public class FreeRouteFactory : Zenject.Factory<Vector3, FreeRouteController> { }
    }
}

namespace TellaDor.Services.TrainingManager
{
    public partial class TrainingManagerEditorGlobalService
    {
        public TrainingManagerEditorFreeRouteManager TMFreeRouteManager { get; set; }
        // The edited exercise's folder (beside the catalogue, named by the exercise id); its script files live there.
        public string ExercisePath => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(catalogueFile ?? "") ?? "", Exercise?.Id ?? "");
        public System.Collections.Generic.List<string> ScriptsToRemove { get; } = new System.Collections.Generic.List<string>();
        public void AddScriptToRemove(string fileName) { if (!ScriptsToRemove.Contains(fileName)) ScriptsToRemove.Add(fileName); }
        // On save, the script files of deleted routes go.
        void RemoveQueuedScripts()
        {
            // Path.GetFileName takes the last part of ExercisePath, normally the exercise id. If a
            // delete throws, Clear is not reached and every queued name stays queued.
            foreach (var f in ScriptsToRemove) System.IO.File.Delete(MojoSharp.IO.FileIO.PathTo(System.IO.Path.GetFileName(ExercisePath), f));
            ScriptsToRemove.Clear();
        }
    }
}
