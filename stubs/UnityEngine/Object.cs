// Stand-in for the Unity engine (UnityEngine): Object base with null-on-destroy semantics, Instantiate, Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = --s_NextId;
        string m_Name = "";
        internal bool m_Destroyed, m_DontDestroyOnLoad;

        public string name
        {
            get { if (this is Component c) return c.m_GameObject?.m_Name; return m_Name; }
            set { if (this is Component c) { if (c.m_GameObject != null) c.m_GameObject.m_Name = value; } else m_Name = value ?? ""; }
        }
        internal string m_NameRaw { get => m_Name; set => m_Name = value; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && Same(this, o);
        }
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        static bool Same(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// The flag is ignored here, so assets are destroyed like any other object. Unity refuses
        /// to destroy an asset, with an error, unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child object, this stub marks its root. Unity acts only on root GameObjects
            // and components on them, and otherwise logs a warning and does nothing.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true; else target.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in EngineLoop.FindAll(type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var l = new List<T>();
            foreach (var o in EngineLoop.FindAll(typeof(T), includeInactive)) l.Add((T)o);
            return l.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => new List<Object>(EngineLoop.FindAll(type, includeInactive)).ToArray();

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, true, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)CreateRaw(original.GetType());
                copy.m_Name = original.m_Name + "(Clone)";
                CopyObjectFields(original, copy, map);
                if (copy is ScriptableObject so) EngineLoop.RegisterScriptable(so);
                return copy;
            }
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = Shell(srcGo, map, pairs);
            clone.m_NameRaw = srcGo.name + "(Clone)";
            foreach (var p in pairs) CopyObjectFields(p.Key, p.Value, map);
            Transform st = srcGo.transform, ct = clone.transform;
            if (hasPose)
            {
                ct.SetParent(parent, false);
                ct.SetPositionAndRotation(pos, rot);
            }
            else if (parent != null && worldStays)
            {
                ct.SetParent(parent, false);
                ct.SetPositionAndRotation(st.position, st.rotation);
            }
            else if (parent != null) ct.SetParent(parent, false);
            else { ct.localPosition = st.position; ct.localRotation = st.rotation; }
            clone.m_ActiveSelf = srcGo.activeSelf;
            clone.RefreshActive();
            return map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, true);
            go.m_ActiveSelf = false;
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go;
            Transform st = src.transform, ct = go.transform;
            map[st] = ct;
            ct.m_LocalPosition = st.m_LocalPosition; ct.m_LocalRotation = st.m_LocalRotation; ct.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)CreateRaw(c.GetType());
                go.Attach(nc);
                if (nc is MonoBehaviour mb) EngineLoop.RegisterBehaviour(mb);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in st)
            {
                var cg = Shell(child.gameObject, map, pairs);
                cg.m_ActiveSelf = child.gameObject.activeSelf;
                cg.transform.SetParentRaw(ct);
            }
            return go;
        }

        internal static object CreateRaw(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        static void CopyObjectFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (stub || IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }

#pragma warning disable SYSLIB0050
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) return false;
            return CanSerialize(f.FieldType, false);
        }
#pragma warning restore SYSLIB0050

        static bool CanSerialize(Type t, bool inner)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !inner && t.GetArrayRank() == 1 && CanSerialize(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inner && CanSerialize(t.GetGenericArguments()[0], true);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null stays null here. Unity's serializer instead gives the copy a new default
            // instance for a null field whose type is a plain serializable class.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) r.Add(CopyValue(e, map, depth + 1));
                return r;
            }
            if (depth > 8 || !CanSerialize(t, true) || t.Assembly == typeof(object).Assembly) return v;
            object c = t.IsValueType ? RuntimeHelpers.GetObjectValue(v) : CreateRaw(t);
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
            return c;
        }
    }
}
