using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace MojoSharp.Utils
{
    // Runs script-thread requests on the engine's main thread: queued from other threads, inline when already on it.
    public class MainThreadHelper
    {
        readonly int mainThreadId = Thread.CurrentThread.ManagedThreadId;
        readonly Queue<Action> queue = new Queue<Action>();

        public void Execute(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId) Run(action);
            else lock (queue) queue.Enqueue(action);
        }

        // Called every frame by the MojoManager.
        public void Update()
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                Run(next);
            }
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError("[Mojo] main-thread action failed: " + e); }
        }
    }

    public static class ThreadUtils
    {
        // Blocks the script thread until the flag is set (by the main thread), polling every period ms.
        public static void WaitUntilTrue(ref bool flag, int period)
        {
            while (!Volatile.Read(ref flag)) Thread.Sleep(period);
        }
    }

    public static class ListExtensions
    {
        public static void RemoveAllNulls<T>(this List<T> list) where T : class => list.RemoveAll(i => i.IsNull());
    }
}
