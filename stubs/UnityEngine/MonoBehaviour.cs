// Stand-in for the Unity engine (UnityEngine): MonoBehaviour life cycle, coroutines and Invoke timers.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnabled;

        internal override void OnActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Send(this, "Awake");
                if (m_Destroyed || !m_GameObject.m_ActiveInHierarchy) return;
            }
            if (m_Enabled && !m_OnEnabled) { m_OnEnabled = true; EngineLoop.Send(this, "OnEnable"); }
        }
        internal override void OnDeactivated()
        {
            if (m_OnEnabled) { m_OnEnabled = false; EngineLoop.Send(this, "OnDisable"); }
            EngineLoop.StopCoroutines(this, null);
        }
        internal override void OnEnabledChanged()
        {
            if (m_GameObject == null || !m_GameObject.m_ActiveInHierarchy || !m_Awoken) return;
            if (m_Enabled && !m_OnEnabled) { m_OnEnabled = true; EngineLoop.Send(this, "OnEnable"); }
            else if (!m_Enabled && m_OnEnabled) { m_OnEnabled = false; EngineLoop.Send(this, "OnDisable"); }
        }
        internal override void OnDestroying()
        {
            if (m_OnEnabled) { m_OnEnabled = false; EngineLoop.Send(this, "OnDisable"); }
            if (m_Awoken) EngineLoop.Send(this, "OnDestroy");
            EngineLoop.StopCoroutines(this, null);
            EngineLoop.CancelInvokes(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value != null ? 1 : 0);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = m.Invoke(this, value != null ? new[] { value } : null) as IEnumerator;
            if (e == null) return null;
            var c = StartCoroutine(e);
            if (c != null) c.m_MethodName = methodName;
            return c;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            // As the engine does, a null routine throws.
            if (routine == null) throw new NullReferenceException("routine is null");
            EngineLoop.StopCoroutines(this, c => c.m_Root == routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.m_MethodName == methodName);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, null);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created.");
                return null;
            }
            var so = (ScriptableObject)CreateRaw(type);
            EngineLoop.RegisterScriptable(so);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in SafeTypes(a))
                    if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        static Type[] SafeTypes(Assembly a) { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); } }
        /// <summary>
        /// The body is empty here. Unity's SetDirty marks the object as changed in the editor so
        /// that it gets saved.
        /// </summary>
        public void SetDirty() { }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> m_Stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_Phase, m_YieldFrame, m_YieldFixed, m_YieldEnd;
        internal double m_ResumeAt;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// Progress here is only ever 0 or 1. Unity reports values between 0 and 1 while the
        /// operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        /// <summary>
        /// Handlers here run only when Complete is called. Unity calls a handler added after the
        /// operation has finished right away. Because isDone starts true, a handler added to an
        /// operation that never reaches Complete here never runs.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
