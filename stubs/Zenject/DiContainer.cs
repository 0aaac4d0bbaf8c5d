// Stand-in for Zenject: the DiContainer (bindings, resolution with parent fallback, constructor/member injection, prefabs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConditionalWeakTable<object, object> injected = new ConditionalWeakTable<object, object>();

        readonly List<BindInfo> bindings = new List<BindInfo>();
        readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
        readonly HashSet<BindInfo> resolving = new HashSet<BindInfo>();

        public DiContainer Parent { get; }

        public DiContainer() : this(null) { }
        public DiContainer(DiContainer parent)
        {
            Parent = parent;
            Bind<DiContainer>().FromInstance(this);
        }

        internal static string Name(Type t)
        {
            if (t == null) return "null";
            if (!t.IsGenericType) return t.Name;
            var n = t.Name; int tick = n.IndexOf('`');
            return (tick > 0 ? n.Substring(0, tick) : n) + "<" + string.Join(",", t.GetGenericArguments().Select(Name)) + ">";
        }

        internal static bool WasInjected(object o) => injected.TryGetValue(o, out _);

        // ---- binding ----
        public ConcreteBinder Bind<TContract>() => Bind(typeof(TContract));
        public ConcreteBinder Bind(params Type[] contracts)
        {
            var info = new BindInfo();
            info.Contracts.AddRange(contracts);
            bindings.Add(info);
            return new ConcreteBinder(info);
        }
        public ConcreteBinder BindInterfacesTo<T>() => BindInterfacesTo(typeof(T));
        public ConcreteBinder BindInterfacesTo(Type concrete) => Bind(concrete.GetInterfaces()).To(concrete);
        public ConcreteBinder BindInterfacesAndSelfTo<T>() => BindInterfacesAndSelfTo(typeof(T));
        public ConcreteBinder BindInterfacesAndSelfTo(Type concrete) => Bind(concrete.GetInterfaces().Concat(new[] { concrete }).ToArray()).To(concrete);
        public ConcreteBinder BindInstance<T>(T instance) => Bind(typeof(T)).FromInstance(instance);
        public bool HasBinding<TContract>() => HasBinding(typeof(TContract), null);
        public bool HasBinding(Type contract, object id = null) => bindings.Any(b => b.Matches(contract, id)) || (Parent != null && Parent.HasBinding(contract, id));

        // ---- resolution ----
        public T Resolve<T>() => (T)Resolve(typeof(T));
        public object Resolve(Type contract) => Resolve(contract, null, false, null);
        public T TryResolve<T>() => (T)(Resolve(typeof(T), null, true, null) ?? default(T));
        public List<T> ResolveAll<T>() => ResolveAll(typeof(T), null).Cast<T>().ToList();

        List<object> ResolveAll(Type contract, object id)
        {
            var list = LocalAll(contract, id);
            if (Parent != null) list.AddRange(Parent.ResolveAll(contract, id));
            return list;
        }

        internal List<object> LocalAll(Type contract, object id) =>
            bindings.Where(b => b.Matches(contract, id)).ToList().Select(GetInstance).ToList();

        object Resolve(Type contract, object id, bool optional, Type into)
        {
            for (var c = this; c != null; c = c.Parent)
            {
                var found = c.bindings.Where(b => b.Matches(contract, id)).ToList();
                if (found.Count > 1)
                    throw new ZenjectException($"Found {found.Count} bindings for '{Name(contract)}'{IdText(id)}{IntoText(into)} when only one was expected.");
                if (found.Count == 1) return c.GetInstance(found[0]);
            }
            var element = ElementType(contract);
            if (element != null)
            {
                // Stand-in choice: a list/array dependency with no matching bindings is injected empty.
                var all = ResolveAll(element, id);
                if (contract.IsArray)
                {
                    var arr = Array.CreateInstance(element, all.Count);
                    for (int i = 0; i < all.Count; i++) arr.SetValue(all[i], i);
                    return arr;
                }
                var l = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var o in all) l.Add(o);
                return l;
            }
            if (optional) return null;
            throw new ZenjectException($"Unable to resolve '{Name(contract)}'{IdText(id)}{IntoText(into)}: no binding found in the container or its parents.");
        }

        static string IdText(object id) => id == null ? "" : $" with ID '{id}'";
        static string IntoText(Type into) => into == null ? "" : $" while injecting into '{Name(into)}'";

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (!t.IsGenericType) return null;
            var g = t.GetGenericTypeDefinition();
            return g == typeof(List<>) || g == typeof(IList<>) || g == typeof(IEnumerable<>) || g == typeof(ICollection<>)
                || g == typeof(IReadOnlyList<>) || g == typeof(IReadOnlyCollection<>) ? t.GetGenericArguments()[0] : null;
        }

        internal object GetInstance(BindInfo b)
        {
            if (b.Kind == CreationKind.Instance) return b.Instance;
            if (b.Scope == ScopeTypes.Cached && b.HasCached) return b.Cached;
            var concrete = b.ConcreteType;
            if (b.Scope == ScopeTypes.Single && concrete != null && singletons.TryGetValue(concrete, out var single)) return single;
            if (!resolving.Add(b))
                throw new ZenjectException($"Circular dependency while creating '{Name(concrete)}': use field or method injection on one side.");
            try
            {
                Action<object> register = o =>
                {
                    if (b.Scope == ScopeTypes.Single && concrete != null) singletons[concrete] = o;
                    else if (b.Scope == ScopeTypes.Cached) { b.Cached = o; b.HasCached = true; }
                };
                var result = Create(b, concrete, register);
                register(result);
                b.OnCreated?.Invoke(result);
                return result;
            }
            finally { resolving.Remove(b); }
        }

        object Create(BindInfo b, Type concrete, Action<object> register)
        {
            if (concrete == null && b.Kind != CreationKind.Method)
                throw new ZenjectException($"Binding of '{string.Join(",", b.Contracts.Select(Name))}' has no concrete type: add To<T>().");
            var args = new List<TypedArg>(b.Arguments);
            switch (b.Kind)
            {
                case CreationKind.Method: return b.Method(this);
                case CreationKind.Prefab: return InstantiatePrefabForComponent(concrete, b.Prefab, args, register);
                case CreationKind.NewGameObject: return InstantiateComponentOnNewGameObject(concrete, args, register);
            }
            if (typeof(Component).IsAssignableFrom(concrete))
                throw new ZenjectException($"'{Name(concrete)}' is a component: bind it FromComponentInNewPrefab, FromNewComponentOnNewGameObject or FromInstance.");
            var o = Construct(concrete, args);
            register(o);
            InjectMembers(o, args);
            return o;
        }

        // ---- instantiation ----
        public T Instantiate<T>(params object[] extraArgs) => (T)Instantiate(typeof(T), extraArgs);
        public object Instantiate(Type type, params object[] extraArgs) => Instantiate(type, Typed(extraArgs));
        internal object Instantiate(Type type, List<TypedArg> args)
        {
            if (typeof(Component).IsAssignableFrom(type))
                throw new ZenjectException($"'{Name(type)}' is a component: use InstantiateComponent or InstantiateComponentOnNewGameObject.");
            var o = Construct(type, args);
            InjectMembers(o, args);
            return o;
        }

        /// <summary>
        /// Null extra arguments are dropped silently here, whereas Zenject rejects null in an
        /// untyped argument list.
        /// </summary>
        static List<TypedArg> Typed(IEnumerable<object> extra) =>
            (extra ?? Enumerable.Empty<object>()).Where(a => a != null).Select(a => new TypedArg(a.GetType(), a)).ToList();

        object Construct(Type type, List<TypedArg> args)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new ZenjectException($"Cannot instantiate '{Name(type)}': it is abstract or an interface.");
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null) return Activator.CreateInstance(type);
            try { return ctor.Invoke(ResolveParameters(ctor.GetParameters(), args, type)); }
            catch (TargetInvocationException e) { throw new ZenjectException($"Constructor of '{Name(type)}' threw: {e.InnerException?.Message}", e.InnerException); }
        }

        object[] ResolveParameters(ParameterInfo[] ps, List<TypedArg> args, Type into)
        {
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var p = ps[i];
                if (TakeArg(args, p.ParameterType, out values[i])) continue;
                var a = p.GetCustomAttribute<InjectAttributeBase>();
                var v = Resolve(p.ParameterType, a?.Id, (a != null && a.Optional) || p.HasDefaultValue, into);
                values[i] = v ?? (p.HasDefaultValue ? p.DefaultValue : DefaultOf(p.ParameterType));
            }
            return values;
        }

        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        static bool TakeArg(List<TypedArg> args, Type wanted, out object value)
        {
            for (int i = 0; args != null && i < args.Count; i++)
                if (wanted.IsAssignableFrom(args[i].Type)) { value = args[i].Value; args.RemoveAt(i); return true; }
            value = null;
            return false;
        }

        // ---- member injection ----
        public void Inject(object injectable) => InjectMembers(injectable, new List<TypedArg>());

        /// <summary>
        /// Extra arguments that no constructor parameter, field, property or [Inject] method took
        /// are ignored here, whereas Zenject throws when it is passed parameters it does not need.
        /// </summary>
        internal void InjectMembers(object o, List<TypedArg> args)
        {
            if (o == null) return;
            injected.AddOrUpdate(o, null);
            var chain = new List<Type>();
            for (var t = o.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(Members))
                {
                    var a = f.GetCustomAttribute<InjectAttributeBase>();
                    if (a == null) continue;
                    if (TakeArg(args, f.FieldType, out var v) || (v = Resolve(f.FieldType, a.Id, a.Optional, t)) != null) f.SetValue(o, v);
                }
                foreach (var p in t.GetProperties(Members))
                {
                    var a = p.GetCustomAttribute<InjectAttributeBase>();
                    if (a == null || p.GetIndexParameters().Length > 0) continue;
                    if (p.SetMethod == null) throw new ZenjectException($"[Inject] property '{Name(t)}.{p.Name}' has no setter.");
                    if (TakeArg(args, p.PropertyType, out var v) || (v = Resolve(p.PropertyType, a.Id, a.Optional, t)) != null) p.SetValue(o, v);
                }
            }
            var called = new HashSet<MethodInfo>();
            foreach (var t in chain)
                foreach (var m in t.GetMethods(Members))
                {
                    // a virtual [Inject] method is called once, through its most derived override
                    if (m.GetCustomAttribute<InjectAttribute>(true) == null || !called.Add(m.GetBaseDefinition())) continue;
                    try { m.Invoke(o, ResolveParameters(m.GetParameters(), args, t)); }
                    catch (TargetInvocationException e) { throw new ZenjectException($"[Inject] method '{Name(t)}.{m.Name}' threw: {e.InnerException?.Message}", e.InnerException); }
                }
        }

        public void InjectGameObject(GameObject go)
        {
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) InjectMembers(mb, new List<TypedArg>());
        }

        // ---- components and prefabs ----
        public T InstantiateComponent<T>(GameObject gameObject, params object[] extraArgs) where T : Component =>
            (T)InstantiateComponent(typeof(T), gameObject, extraArgs);
        public Component InstantiateComponent(Type type, GameObject gameObject, params object[] extraArgs)
        {
            var c = gameObject.AddComponent(type);
            InjectMembers(c, Typed(extraArgs));
            return c;
        }

        // The object is created inactive, injected, then activated, so Awake/OnEnable see injected members.
        internal Component InstantiateComponentOnNewGameObject(Type type, List<TypedArg> args, Action<object> register = null)
        {
            var go = new GameObject(type.Name);
            go.SetActive(false);
            var c = go.AddComponent(type);
            register?.Invoke(c);
            InjectMembers(c, args);
            go.SetActive(true);
            return c;
        }

        public GameObject InstantiatePrefab(UObject prefab)
        {
            var go = InstantiateInactive(prefab, out bool active);
            InjectGameObject(go);
            go.SetActive(active);
            return go;
        }

        internal object InstantiatePrefabForComponent(Type type, UObject prefab, List<TypedArg> args, Action<object> register = null)
        {
            // Stand-in choice: no prefab given, so a new GameObject with just the component stands in for it.
            if (prefab == null) return InstantiateComponentOnNewGameObject(type, args, register);
            var go = InstantiateInactive(prefab, out bool active);
            var all = go.GetComponentsInChildren<Component>(true);
            var target = all.FirstOrDefault(type.IsInstanceOfType);
            if (target == null)
            {
                UObject.Destroy(go);
                throw new ZenjectException($"Prefab '{prefab.name}' has no component of type '{Name(type)}'.");
            }
            register?.Invoke(target);
            foreach (var mb in all.OfType<MonoBehaviour>())
                if (!ReferenceEquals(mb, target)) InjectMembers(mb, new List<TypedArg>());
            InjectMembers(target, args);
            go.SetActive(active);
            return target;
        }

        static GameObject InstantiateInactive(UObject prefab, out bool active)
        {
            var src = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (src == null) throw new ZenjectException($"Cannot instantiate prefab '{(prefab == null ? "null" : prefab.name)}': it is not a GameObject or component.");
            active = src.activeSelf;
            src.SetActive(false);
            try { return UObject.Instantiate(src); }
            finally { src.SetActive(active); }
        }

        // ---- context support ----
        internal void ResolveNonLazy()
        {
            foreach (var b in bindings.Where(b => b.NonLazy).ToList()) GetInstance(b);
        }
    }
}
