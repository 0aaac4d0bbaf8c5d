// Stand-in for Leap Motion's C# API (Leap): the Controller connection to the Leap service and its policies.
using System;
using System.Collections.Generic;

namespace Leap
{
    public class Controller : IDisposable
    {
        public enum PolicyFlag { POLICY_DEFAULT = 0, POLICY_BACKGROUND_FRAMES = 1, POLICY_IMAGES = 2, POLICY_OPTIMIZE_HMD = 4 }
        // Controllers connected to the service now (a test reads it).
        public static readonly List<Controller> Open = new List<Controller>();
        readonly HashSet<PolicyFlag> policies = new HashSet<PolicyFlag>();

        static Controller() { UnityEngine.EngineLoop.ResetHook += Open.Clear; }
        public Controller() { Open.Add(this); }
        public bool IsConnected => Open.Contains(this);
        public bool IsPolicySet(PolicyFlag policy) => policies.Contains(policy);
        public void SetPolicy(PolicyFlag policy) => policies.Add(policy);
        public void ClearPolicy(PolicyFlag policy) => policies.Remove(policy);
        public void StopConnection() => Open.Remove(this);
        public void Dispose() => StopConnection();
    }
}
