/*
 * Tests services and helpers outside the load order: localization texts, the version file, the
 * tagging console log handler, the file log and its move at the end, and the coroutine service's
 * timing. The constructor resets the backbone before each test. The file log tests restore, in
 * finally blocks, the Application paths and the other process-wide state they change. Coroutine
 * time moves only through EngineLoop.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TellaDor.Log;
using TellaDor.Services;
using UnityEngine;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class ServicesTests
    {
        public ServicesTests() => BackboneScene.Reset();

        /// <summary>
        /// Keeps only the formatted text, without log type or context; an exception is kept as its
        /// message.
        /// </summary>
        class Recorder : ILogHandler
        {
            public List<string> Lines = new List<string>();
            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) => Lines.Add(string.Format(format, args));
            public void LogException(Exception exception, UnityEngine.Object context) => Lines.Add(exception.Message);
        }

        [Fact]
        public void LocalizationGivesTextsFromTheShippedFile()
        {
            var scene = BackboneScene.Start(null);
            var localization = scene.Resolve<ILocalizationService>();
            Assert.Equal("Traffic cleared", localization.Get("Locution_0044"));
            // A key not in the file comes back as itself.
            Assert.Equal("menu_unknown", localization.Get("menu_unknown"));
        }

        [Fact]
        public void VersionReaderSplitsTheVersionFile()
        {
            // Both static fields are emptied first, so the expected values must come from the
            // getters and not from what an earlier test left.
            VersionReader.publicversion = VersionReader.internalversion = string.Empty;
            Assert.Equal("1.0.0", VersionReader.GetPublicVersion());
            Assert.Equal("1001", VersionReader.GetInternalVersion());
        }

        [Fact]
        public void MyLogHandlerFormatsTaggedMessages()
        {
            var recorder = new Recorder();
            Debug.unityLogger.logHandler = recorder;
            // Built after the recorder is installed; the asserts show it sits in front of the
            // recorder, turning a first argument into a grey bracketed tag: "NET" and "hi" give "
            // <color=#8F8F8FFF>[NET]</color> hi", while Debug.Log text passes through unchanged.
            new MyLogHandler();
            Debug.unityLogger.logHandler.LogFormat(LogType.Log, null, "{0}{1}", "NET", "hi");
            Debug.Log("plain");
            Assert.Equal(new[] { " <color=#8F8F8FFF>[NET]</color> hi", "plain" }, recorder.Lines);
        }

        [Fact]
        public void FileLogIsMovedToTempUnderTheSimulatorHwidAtTheEnd()
        {
            var dir = Path.Combine(Path.GetTempPath(), "backbone-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var cwd = Directory.GetCurrentDirectory();
            var config = BackboneScene.ConfigWith("Log_ToFile", "true", "Simulator_HWID", "PC1");
            var (persistent, data) = (Application.persistentDataPath, Application.dataPath);
            // The current directory and both Application paths point into the same fresh
            // directory, so the logs and Temp folders are looked for under it.
            Directory.SetCurrentDirectory(dir);
            try
            {
                Application.persistentDataPath = dir;
                Application.dataPath = dir + "/Data";
                BackboneScene.Start(config);
                Debug.LogWarning("hello");
                // While the program runs, exactly one temporary log exists.
                Assert.Single(Directory.GetFiles(Path.Combine(dir, "logs"), "simuplatform_*.tmplog"));
                // Resetting the project context ends the run: the log moves to Temp, named after
                // the configured HWID PC1, keeps the warning line and leaves logs empty.
                ProjectContext.Reset();
                var moved = Directory.GetFiles(Path.Combine(dir, "Temp"), "PC1_*.smklog").Single();
                Assert.Contains("] [Warning] hello", File.ReadAllText(moved));
                Assert.Empty(Directory.GetFiles(Path.Combine(dir, "logs")));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                (Application.persistentDataPath, Application.dataPath) = (persistent, data);
            }
        }

        // A format-only call and an error are written as lines, and disposing the file log lets go of its file.
        [Fact]
        public void FileLogWritesFormatOnlyCallsAndErrorHeadersAndDisposingFreesTheFile()
        {
            var (persistent, previous) = (Application.persistentDataPath, Debug.unityLogger.logHandler);
            // A fresh directory makes the handler's file the only one in TempLogPath, which Single
            // relies on.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "backbone-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                var handler = new FileLogHandler();
                // Called with a format and no arguments, the text is written as it stands.
                Debug.unityLogger.logHandler.LogFormat(LogType.Log, null, "format only");
                Debug.LogError("bad");
                handler.Dispose();
                var file = Directory.GetFiles(FileLogHandler.TempLogPath()).Single();
                // Opening with FileShare.None throws IOException while any other handle to the
                // file is open, so this shows that Dispose let go of it.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                var lines = File.ReadAllLines(file);
                Assert.EndsWith("] [Log] format only", lines[0]);
                // After the first line, the error writes an empty line and then an asterisk
                // header.
                Assert.Equal(new[] { "", "**************** Error" }, lines.Skip(1).Take(2));
            }
            finally
            {
                (Application.persistentDataPath, Debug.unityLogger.logHandler) = (persistent, previous);
            }
        }

        [Fact]
        public void CoroutinesResumeByTimeAndWaitForEachOther()
        {
            var scene = BackboneScene.Start(null);
            var coroutines = scene.Resolve<ICoroutineService>();
            var log = new List<string>();
            float childEnd = 0f;
            IEnumerator<float> Child()
            {
                log.Add("child start");
                yield return CoroutineUtils.WaitForSeconds(0.1f);
                childEnd = Time.time;
                log.Add("child end");
            }
            IEnumerator<float> Parent()
            {
                // The parent resumes only once the child coroutine has ended; this is the test
                // class instance, the owner both coroutines are started under.
                yield return coroutines.WaitUntilDone(this, coroutines.StartCoroutine(this, Child()));
                log.Add("parent resumed");
                yield return CoroutineUtils.WaitForSeconds(1f);
                log.Add("late");
            }
            coroutines.StartCoroutine(this, Parent());
            // 0.3 seconds covers the child's 0.1 second wait but not the parent's 1 second one, so
            // "late" is not logged yet.
            EngineLoop.Run(0.3f);
            Assert.Equal(new[] { "child start", "child end", "parent resumed" }, log);
            // The child resumes at the first frame at or after 0.1 seconds, so its end time lands
            // between 0.1 and 0.15.
            Assert.InRange(childEnd, 0.1f, 0.15f);
            // Stopping everything owned by this instance cancels the waiting parent; 1.2 more
            // seconds pass its wait, and the log stays at three entries.
            coroutines.StopAllCoroutines(this);
            EngineLoop.Run(1.2f);
            Assert.Equal(3, log.Count);
        }
    }
}
