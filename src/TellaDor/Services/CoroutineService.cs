/*
 * Runs float-yielding routines from Tick (Zenject's ITickable), each wrapped in a Routine that is
 * also the caller's handle. StartCoroutine runs the first step at once, and Tick runs later steps
 * once the yielded time has passed or the awaited routine is done. During a step, current names
 * the running routine, which is how WaitUntilDone knows which routine to suspend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace TellaDor.Services
{
    // Runs IEnumerator<float> routines in the frame loop. A yielded value is the time (Time.time) at which the routine resumes;
    // anything not in the future resumes next frame, and NaN (from WaitUntilDone) waits for another routine to end.
    public interface ICoroutineService
    {
        IEnumerator<float> StartCoroutine(object owner, IEnumerator<float> routine);
        float WaitUntilDone(object owner, IEnumerator<float> handle);
        void StopAllCoroutines(object owner);
    }

    public static class CoroutineUtils
    {
        /// <summary>
        /// Negative infinity is never after Time.time, so the routine resumes on the next Tick.
        /// </summary>
        public static float WaitForTheNextFrame() => float.NegativeInfinity;
        public static float WaitForSeconds(float seconds) => Time.time + seconds;
    }

    public class CoroutineService : ICoroutineService, ITickable
    {
        class Routine : IEnumerator<float>
        {
            public object Owner;
            public IEnumerator<float> Body;
            public float ResumeAt = float.NegativeInfinity;
            public Routine WaitingFor;
            public bool Done;
            public float Current => Done ? 0f : Body.Current;
            object System.Collections.IEnumerator.Current => Current;
            public bool MoveNext() => !Done;
            public void Reset() { }
            public void Dispose() { }
        }

        readonly List<Routine> routines = new List<Routine>();
        Routine current;

        public IEnumerator<float> StartCoroutine(object owner, IEnumerator<float> routine)
        {
            var r = new Routine { Owner = owner, Body = routine, Done = routine == null };
            // A null body gives a handle that is already done and is never scheduled.
            if (r.Done) return r;
            routines.Add(r);
            Step(r);
            return r;
        }

        public float WaitUntilDone(object owner, IEnumerator<float> handle)
        {
            // Outside a running step, or for a finished or foreign handle, the caller simply
            // resumes on the next frame.
            if (current == null || !(handle is Routine r) || r.Done) return float.NegativeInfinity;
            current.WaitingFor = r;
            return float.NaN;
        }

        public void StopAllCoroutines(object owner)
        {
            // Routines are only marked here; Tick drops the marked ones after its pass.
            foreach (var r in routines) if (Equals(r.Owner, owner)) r.Done = true;
        }

        public void Tick()
        {
            // Iterates a copy because a step may start new routines that add to the list; those
            // are not stepped again in this pass.
            foreach (var r in routines.ToArray())
            {
                if (r.Done || (r.WaitingFor != null && !r.WaitingFor.Done) || (r.WaitingFor == null && r.ResumeAt > Time.time)) continue;
                r.WaitingFor = null;
                Step(r);
            }
            routines.RemoveAll(r => r.Done);
        }

        void Step(Routine r)
        {
            // Saves and restores current, so a routine started from inside another routine's step
            // does not lose the outer one.
            var outer = current;
            current = r;
            try
            {
                if (!r.Body.MoveNext()) r.Done = true;
                else if (!float.IsNaN(r.Body.Current)) { r.ResumeAt = r.Body.Current; r.WaitingFor = null; }
            }
            catch (Exception e)
            {
                r.Done = true;
                Debug.LogException(e);
            }
            finally { current = outer; }
        }
    }
}
