// Stand-in for the Unity engine (UnityEngine): GameObject with components, activation, tags and lookups.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_ActiveInHierarchy;
        Transform m_Transform;
        string m_Tag = "Untagged";
        int m_Layer;

        internal GameObject(string name, bool raw)
        {
            m_NameRaw = name ?? "";
            m_Transform = new Transform();
            Attach(m_Transform);
            EngineLoop.RegisterGameObject(this);
            EngineLoop.AddRoot(m_Transform);
        }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { RefreshActive(); }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            RefreshActive();
            foreach (var t in components) AddComponent(t);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // In this stub the primitive gets no mesh, renderer or collider unless a handler on
            // EngineLoop.OnCreatePrimitive adds them; Unity adds them itself.
            EngineLoop.OnCreatePrimitive?.Invoke(go, type);
            return go;
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveInHierarchy;
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
        /// <summary>
        /// Any tag is accepted here, and null or empty reads back as "Untagged"; Unity throws for a
        /// tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public int layer
        {
            get => m_Layer;
            set { if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]"); m_Layer = value; }
        }
        public GameObject self => this;

        public void SetActive(bool value)
        {
            // In this stub a destroyed object ignores SetActive; Unity throws a
            // MissingReferenceException for it.
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActive();
        }

        // The whole subtree takes its new state first, then its components hear of it, parent first, as in the engine.
        internal void RefreshActive()
        {
            var changed = new List<GameObject>();
            CollectActive(changed);
            foreach (var go in changed)
            {
                bool now = go.m_ActiveInHierarchy;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed || go.m_ActiveInHierarchy != now) continue;
                    if (now) c.OnActivated(); else c.OnDeactivated();
                }
            }
        }

        void CollectActive(List<GameObject> changed)
        {
            Transform p = m_Transform.m_Parent;
            bool now = !m_Destroyed && !m_Dying && m_ActiveSelf && (p == null || p.gameObject.m_ActiveInHierarchy);
            if (now == m_ActiveInHierarchy) return;
            m_ActiveInHierarchy = now;
            changed.Add(this);
            foreach (var ch in m_Transform.m_Children.ToArray()) ch.gameObject.CollectActive(changed);
        }
        internal bool m_Dying;

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type '" + componentType + "'");
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because it does not allow multiple instances");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)CreateRaw(componentType);
            Attach(c);
            if (c is MonoBehaviour mb) EngineLoop.RegisterBehaviour(mb);
            if (m_ActiveInHierarchy) c.OnActivated();
            return c;
        }

        static bool Match(Component c, Type t) => !c.m_Destroyed && t.IsInstanceOfType(c);

        public T GetComponent<T>() { foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (Match(c, type)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) results.Add(t); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in m_Components) if (Match(c, type)) l.Add(c); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var r = GetComponentInChildren(typeof(T), includeInactive); return r is T t ? t : default; }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var ch in m_Transform.m_Children)
            {
                c = ch.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectChildren(l, includeInactive); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); CollectChildren(results, includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>(); CollectChildren(l, includeInactive);
            return l.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }
        void CollectChildren<T>(List<T> l, bool includeInactive)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return;
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) l.Add(t);
            foreach (var ch in m_Transform.m_Children) ch.gameObject.CollectChildren(l, includeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { var r = GetComponentInParent(typeof(T), includeInactive); return r is T t ? t : default; }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.m_ActiveInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.m_ActiveInHierarchy)
                    foreach (var c in t.gameObject.m_Components) if (!c.m_Destroyed && c is T x) l.Add(x);
            return l.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string head = i < 0 ? path : path.Substring(0, i);
                foreach (var r in EngineLoop.Roots())
                {
                    if (r.name != head || !r.gameObject.m_ActiveInHierarchy) continue;
                    var t = i < 0 ? r : r.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.m_ActiveInHierarchy) return t.gameObject;
                }
                if (name.StartsWith("/")) return null;
                foreach (var go in EngineLoop.LiveGameObjects())
                {
                    if (!go.m_ActiveInHierarchy || go.name != head) continue;
                    var t = i < 0 ? go.transform : go.transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.m_ActiveInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in EngineLoop.LiveGameObjects()) if (go.m_ActiveInHierarchy && go.name == name) return go;
            return null;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!EngineLoop.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var go in GetComponentsInChildren<Transform>(true)) any |= EngineLoop.SendMessageTo(go.gameObject, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = m_Transform; t != null; t = t.m_Parent) any |= EngineLoop.SendMessageTo(t.gameObject, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
        }
    }
}
