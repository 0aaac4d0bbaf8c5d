// Stand-in for Zenject: a binding (contracts -> concrete, creation, scope, id) and its fluent binder.
using System;
using System.Collections.Generic;
using UObject = UnityEngine.Object;

namespace Zenject
{
    public enum ScopeTypes { Transient, Single, Cached }
    enum CreationKind { New, Instance, Prefab, NewGameObject, Method }

    public class BindInfo
    {
        internal readonly List<Type> Contracts = new List<Type>();
        internal Type Concrete;
        internal object Id;
        internal ScopeTypes Scope = ScopeTypes.Transient;
        internal CreationKind Kind = CreationKind.New;
        internal object Instance;
        internal UObject Prefab;
        internal Func<DiContainer, object> Method;
        internal readonly List<TypedArg> Arguments = new List<TypedArg>();
        internal bool NonLazy;
        internal bool HasCached;
        internal object Cached;
        internal Action<object> OnCreated;

        internal Type ConcreteType
        {
            get
            {
                if (Concrete != null) return Concrete;
                if (Kind == CreationKind.Instance && Instance != null) return Instance.GetType();
                return Contracts.Count == 1 ? Contracts[0] : null;
            }
        }

        internal bool Matches(Type contract, object id) => Contracts.Contains(contract) && Equals(Id, id);
    }

    // One class carries the whole fluent chain (To/From/As/WithId/NonLazy), so calls may come in any order.
    public class ConcreteBinder
    {
        internal readonly BindInfo Info;
        internal ConcreteBinder(BindInfo info) { Info = info; }

        public ConcreteBinder To<TConcrete>() => To(typeof(TConcrete));
        public ConcreteBinder To(Type concrete)
        {
            foreach (var c in Info.Contracts)
                if (!c.IsAssignableFrom(concrete))
                    throw new ZenjectException($"Cannot bind '{DiContainer.Name(c)}' to '{DiContainer.Name(concrete)}': it does not derive from or implement it.");
            Info.Concrete = concrete;
            return this;
        }
        public ConcreteBinder FromNew() { Info.Kind = CreationKind.New; return this; }
        public ConcreteBinder FromInstance(object instance)
        {
            Info.Kind = CreationKind.Instance;
            Info.Instance = instance;
            return this;
        }
        // Instantiates the prefab (injecting every MonoBehaviour in it) and takes the component of the concrete type.
        // Stand-in choice: if the prefab is null, a new GameObject carrying just that component is created instead.
        public ConcreteBinder FromComponentInNewPrefab(UObject prefab)
        {
            Info.Kind = CreationKind.Prefab;
            Info.Prefab = prefab;
            return this;
        }
        public ConcreteBinder FromNewComponentOnNewGameObject() { Info.Kind = CreationKind.NewGameObject; return this; }
        /// <summary>
        /// The factory method receives the container here, whereas Zenject's FromMethod passes an
        /// InjectContext to the method.
        /// </summary>
        public ConcreteBinder FromMethod(Func<DiContainer, object> method)
        {
            Info.Kind = CreationKind.Method;
            Info.Method = method;
            return this;
        }
        public ConcreteBinder AsSingle() { Info.Scope = ScopeTypes.Single; return this; }
        public ConcreteBinder AsCached() { Info.Scope = ScopeTypes.Cached; return this; }
        public ConcreteBinder WithId(object id) { Info.Id = id; return this; }
        public ConcreteBinder WithArguments(params object[] args)
        {
            // A null argument is stored here as a value of type object, whereas Zenject rejects
            // null in an untyped argument list because it cannot tell the argument's type from the
            // value.
            foreach (var a in args) Info.Arguments.Add(new TypedArg(a?.GetType() ?? typeof(object), a));
            return this;
        }
        public ConcreteBinder NonLazy() { Info.NonLazy = true; return this; }
    }

    public struct TypedArg
    {
        public readonly Type Type;
        public readonly object Value;
        public TypedArg(Type type, object value) { Type = type; Value = value; }
    }
}
