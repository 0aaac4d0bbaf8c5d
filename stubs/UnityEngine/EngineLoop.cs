// Stand-in for the Unity engine (UnityEngine): the frame loop (EngineLoop.Reset/Step/Run), message dispatch, coroutines, timers, destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_MethodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly Dictionary<Type, int> s_OrderCache = new Dictionary<Type, int>();
        static int s_FixedCount, s_EndCount;
        static bool s_InFixed;
        const int PhaseUpdate = 0, PhaseFixed = 1, PhaseEnd = 2;

        class InvokeEntry { public MonoBehaviour owner; public string method; public double due; public float rate; }

        public static readonly ILogHandler defaultLogHandler = new DefaultLogHandler();
        internal static Action<GameObject, PrimitiveType> OnCreatePrimitive;
        internal static event Action PhysicsStep;
        internal static event Action ResetHook;

        public static int frameCount => Time.frameCount;

        public static void Reset()
        {
            s_PendingDestroy.Clear();
            foreach (var r in s_Roots.ToArray()) SafeDestroy(r.gameObject);
            foreach (var go in s_Objects.ToArray()) SafeDestroy(go);
            foreach (var so in s_Scriptables.ToArray()) SafeDestroy(so);
            s_Objects.Clear(); s_Roots.Clear(); s_Behaviours.Clear(); s_Scriptables.Clear();
            s_Coroutines.Clear(); s_Invokes.Clear(); s_PendingDestroy.Clear();
            s_FixedCount = 0; s_EndCount = 0; s_InFixed = false;
            Time.ResetClock();
            Debug.unityLogger.logHandler = defaultLogHandler;
            SceneManagement.SceneManager.ResetState();
            // The engine starts with the project's layers loaded: load them even when nothing has touched LayerMask yet.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LayerMask).TypeHandle);
            ResetHook?.Invoke();
        }
        static void SafeDestroy(Object o) { try { DestroyNow(o); } catch (Exception e) { Console.Error.WriteLine(e); } }

        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            if (deltaTime <= 0f) throw new ArgumentOutOfRangeException(nameof(deltaTime));
            int n = Math.Max(1, (int)Math.Round(seconds / deltaTime));
            for (int i = 0; i < n; i++) Step(deltaTime);
        }

        public static void Step(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            var snapshot = Ordered();
            foreach (var b in snapshot)
            {
                if (b.m_Destroyed || b.m_Started || !b.m_OnEnabled) continue;
                b.m_Started = true;
                var r = Send(b, "Start");
                if (r is IEnumerator e && !b.m_Destroyed && b.m_GameObject.m_ActiveInHierarchy) StartCoroutine(b, e, "Start");
            }
            // FixedUpdate and the physics step run exactly once per Step whenever time advanced,
            // unlike Unity, which runs them zero or more times per frame to keep a fixed timestep.
            if (Time.deltaTime > 0f)
            {
                s_FixedCount++;
                Time.s_InFixedTimeStep = true;
                s_InFixed = true;
                CallAll(snapshot, "FixedUpdate");
                PhysicsStep?.Invoke();
                Physics.SimulateTriggers();
                s_InFixed = false;
                RunCoroutines(PhaseFixed);
                Time.s_InFixedTimeStep = false;
            }
            CallAll(snapshot, "Update");
            RunCoroutines(PhaseUpdate);
            RunInvokes();
            CallAll(snapshot, "LateUpdate");
            // OnGUI is sent once per Step here, while Unity calls it several times per frame, once
            // for each GUI event such as layout and repaint.
            CallAll(snapshot, "OnGUI");
            s_EndCount++;
            RunCoroutines(PhaseEnd);
            // Pending destroys are carried out only after end-of-frame coroutines have resumed; in
            // Unity, objects destroyed during a frame are gone before rendering, and so before
            // WaitForEndOfFrame resumes.
            ProcessDestroys();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Objects.RemoveAll(g => g.m_Destroyed);
        }

        static List<MonoBehaviour> Ordered()
        {
            var l = new List<MonoBehaviour>(s_Behaviours.Count);
            foreach (var b in s_Behaviours) if (!b.m_Destroyed) l.Add(b);
            bool any = false;
            foreach (var b in l) if (Order(b.GetType()) != 0) { any = true; break; }
            if (!any) return l;
            var idx = new Dictionary<MonoBehaviour, int>(ReferenceEqualityComparer.Instance);
            for (int i = 0; i < l.Count; i++) idx[l[i]] = i;
            // Behaviours with equal execution order keep their registration order here, whereas
            // Unity does not define the order among them.
            l.Sort((a, b) => { int c = Order(a.GetType()).CompareTo(Order(b.GetType())); return c != 0 ? c : idx[a].CompareTo(idx[b]); });
            return l;
        }
        static int Order(Type t)
        {
            if (!s_OrderCache.TryGetValue(t, out int o))
                s_OrderCache[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }

        static void CallAll(List<MonoBehaviour> list, string message)
        {
            foreach (var b in list)
                if (!b.m_Destroyed && b.m_Started && b.m_OnEnabled && b.m_GameObject.m_ActiveInHierarchy) Send(b, message);
        }

        // ---- reflection messages ----
        internal static MethodInfo FindMethod(Type type, string name, int argCount = 0)
        {
            var key = argCount == 0 ? name : name + "/" + argCount;
            if (!s_MethodCache.TryGetValue(type, out var d)) s_MethodCache[type] = d = new Dictionary<string, MethodInfo>();
            if (d.TryGetValue(key, out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argCount && !mi.ContainsGenericParameters) { m = mi; break; }
                if (m != null) break;
            }
            d[key] = m;
            return m;
        }

        internal static object Send(Object target, string message)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return null;
            return Invoke(target, m, null);
        }
        static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            return null;
        }

        internal static bool SendMessageTo(GameObject go, string method, object value)
        {
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                var m = FindMethod(c.GetType(), method, 1);
                if (m != null) { any = true; Invoke(c, m, new[] { value }); continue; }
                m = FindMethod(c.GetType(), method, 0);
                if (m != null) { any = true; Invoke(c, m, null); }
            }
            return any;
        }

        // ---- registries ----
        internal static void RegisterGameObject(GameObject go) => s_Objects.Add(go);
        internal static void RegisterBehaviour(MonoBehaviour b) => s_Behaviours.Add(b);
        internal static void RegisterScriptable(ScriptableObject so)
        {
            s_Scriptables.Add(so);
            Send(so, "Awake");
            if (!so.m_Destroyed) Send(so, "OnEnable");
        }
        internal static void AddRoot(Transform t) { if (!s_Roots.Contains(t)) s_Roots.Add(t); }
        internal static void RemoveRoot(Transform t) => s_Roots.Remove(t);
        internal static IEnumerable<Transform> Roots() => s_Roots.ToArray();
        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (var r in s_Roots.ToArray()) foreach (var g in Walk(r)) yield return g;
        }
        static IEnumerable<GameObject> Walk(Transform t)
        {
            if (t.m_Destroyed) yield break;
            yield return t.gameObject;
            foreach (var c in t.m_Children.ToArray()) foreach (var g in Walk(c)) yield return g;
        }
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var g in LiveGameObjects()) if (includeInactive || g.m_ActiveInHierarchy) yield return g;
                yield break;
            }
            foreach (var g in LiveGameObjects())
                if (includeInactive || g.m_ActiveInHierarchy)
                    foreach (var c in g.m_Components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var so in s_Scriptables.ToArray()) if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }
        public static GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            foreach (var r in s_Roots) if (!r.m_Destroyed) l.Add(r.gameObject);
            return l.ToArray();
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object o, float t)
        {
            foreach (var p in s_PendingDestroy) if (ReferenceEquals(p.Key, o) && t <= 0f) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + Math.Max(0f, t)));
        }
        static void ProcessDestroys()
        {
            var now = Time.time;
            var due = s_PendingDestroy.FindAll(p => p.Value <= now);
            s_PendingDestroy.RemoveAll(p => p.Value <= now);
            foreach (var p in due) DestroyNow(p.Key);
        }
        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            else if (o is Component c) DestroyComponent(c);
            else
            {
                if (o is ScriptableObject)
                {
                    Send(o, "OnDisable");
                    Send(o, "OnDestroy");
                    s_Scriptables.Remove((ScriptableObject)o);
                }
                o.m_Destroyed = true;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            c.OnDestroying();
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }
        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed || go.m_Dying) return;
            MarkDying(go.transform);
            go.RefreshActive();
            Finish(go);
            var t = go.transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            s_Roots.Remove(t);
        }
        static void MarkDying(Transform t) { t.gameObject.m_Dying = true; foreach (var c in t.m_Children) MarkDying(c); }
        static void Finish(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                c.OnDestroying();
                c.m_Destroyed = true;
            }
            foreach (var ch in go.transform.m_Children.ToArray()) Finish(ch.gameObject);
            go.m_Destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = method };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Coroutines)
                if (!c.m_Done && c.m_Owner == (object)owner && (match == null || match(c))) c.m_Done = true;
            s_Coroutines.RemoveAll(c => c.m_Done);
        }
        static void Advance(Coroutine c)
        {
            while (c.m_Stack.Count > 0 && !c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); c.m_Done = true; return; }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator ie && !(y is CustomYieldInstruction)) { c.m_Stack.Push(ie); continue; }
                c.m_Wait = y;
                c.m_YieldFrame = Time.frameCount;
                c.m_YieldFixed = s_InFixed ? s_FixedCount - 1 : s_FixedCount;
                c.m_YieldEnd = s_EndCount;
                c.m_Phase = y is WaitForFixedUpdate ? PhaseFixed : y is WaitForEndOfFrame ? PhaseEnd : PhaseUpdate;
                if (y is WaitForSeconds w) c.m_ResumeAt = Time.timeAsDouble + w.m_Seconds;
                if (y is WaitForSecondsRealtime wr) { wr.Reset(); _ = wr.keepWaiting; }
                return;
            }
            c.m_Done = true;
            foreach (var w in s_Coroutines.ToArray())
                if (!w.m_Done && ReferenceEquals(w.m_Wait, c) && w.m_Owner.m_GameObject != null && w.m_Owner.m_GameObject.m_ActiveInHierarchy) Advance(w);
        }
        static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case WaitForFixedUpdate _: return s_FixedCount > c.m_YieldFixed;
                case WaitForEndOfFrame _: return s_EndCount > c.m_YieldEnd;
                case WaitForSeconds _: return Time.frameCount > c.m_YieldFrame && Time.timeAsDouble >= c.m_ResumeAt - 1e-6;
                case Coroutine other: return other.m_Done;
                case CustomYieldInstruction cy: return Time.frameCount > c.m_YieldFrame && !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > c.m_YieldFrame;
            }
        }
        static void RunCoroutines(int phase)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_Phase != phase) continue;
                var o = c.m_Owner;
                if (o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.m_ActiveInHierarchy) { c.m_Done = true; continue; }
                if (Ready(c)) Advance(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            if (FindMethod(owner.GetType(), method) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.timeAsDouble + Math.Max(0f, delay), rate = rate });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string method) => s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => s_Invokes.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
        static void RunInvokes()
        {
            double now = Time.timeAsDouble + 1e-6;
            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.due > now) continue;
                if (e.rate > 0f) { do e.due += e.rate; while (e.due <= now); } else s_Invokes.Remove(e);
                Send(e.owner, e.method);
            }
        }
    }
}
