/*
 * Runs the entry point for one second with the console redirected into a buffer, then checks the
 * return code, the restored log handler and the printed order of load, frame loop and scene end.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartRunsTheFrameLoopAndPrintsTheLog()
        {
            BackboneScene.Reset();
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Start.Main(new[] { "1" }));
                Assert.Same(EngineLoop.defaultLogHandler, Debug.unityLogger.logHandler); // the project's context ended: LogService gave the log back
            }
            finally
            {
                // Restoring in finally keeps a failed assert from leaving the console captured.
                Console.SetOut(console);
                EngineLoop.Reset();
            }
            Assert.Contains("Running the frame loop for 1 s", output.ToString());
            // 50 frames in 1 s is a 0.02 s step.
            Assert.Contains("Stopped at frame 50", output.ToString());
            Assert.Matches(@"VehicleService ready[\s\S]*load complete: \d+ services ready, 0 failed[\s\S]*Stopped at[\s\S]*finalizing scene", output.ToString());
        }
    }
}
