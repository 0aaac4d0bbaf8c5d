// Stand-in for Leap Motion's C# API (Leap): the Controller connection to the Leap service and its policies.
using System;
using System.Collections.Generic;

namespace Leap
{
    public class Controller : IDisposable
    {
        public enum PolicyFlag { POLICY_OPTIMIZE_HMD = 4 }
        // Controllers connected to the service now (a test reads it).
        public static readonly List<Controller> Open = new List<Controller>();

        static Controller() { UnityEngine.EngineLoop.ResetHook += Open.Clear; }
        public Controller() { Open.Add(this); }
        public void ClearPolicy(PolicyFlag policy) { }
        public void StopConnection() => Open.Remove(this);
        public void Dispose() => StopConnection();
    }
}
