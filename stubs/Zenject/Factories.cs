// Stand-in for Zenject: placeholder factories (Factory<..>/PlaceholderFactory<..>) creating objects through the container.
using System;
using System.Collections.Generic;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Zenject
{
    // Create(..) passes its arguments as typed extra args. Without a BindFactory binding it makes a new plain object
    // (constructor injection) or, for a component type, a new GameObject carrying the component.
    public abstract class PlaceholderFactoryBase<TValue>
    {
        [Inject] protected DiContainer Container { get; set; }
        internal Func<DiContainer, List<TypedArg>, object> Creator;

        protected TValue CreateInternal(params TypedArg[] args)
        {
            if (Container == null) throw new ZenjectException($"Factory '{DiContainer.Name(GetType())}' was not injected: resolve it from the container.");
            var list = new List<TypedArg>(args);
            if (Creator != null) return (TValue)Creator(Container, list);
            if (typeof(Component).IsAssignableFrom(typeof(TValue)))
                return (TValue)(object)Container.InstantiateComponentOnNewGameObject(typeof(TValue), list);
            return (TValue)Container.Instantiate(typeof(TValue), list);
        }
        protected static TypedArg A<T>(T v) => new TypedArg(typeof(T), v);
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>
    { public virtual TValue Create() => CreateInternal(); }
    public class PlaceholderFactory<TP1, TValue> : PlaceholderFactoryBase<TValue>
    { public virtual TValue Create(TP1 p1) => CreateInternal(A(p1)); }
    public class PlaceholderFactory<TP1, TP2, TP3, TValue> : PlaceholderFactoryBase<TValue>
    { public virtual TValue Create(TP1 p1, TP2 p2, TP3 p3) => CreateInternal(A(p1), A(p2), A(p3)); }

    public class Factory<TValue> : PlaceholderFactory<TValue> { }
    public class Factory<TP1, TValue> : PlaceholderFactory<TP1, TValue> { }
    public class Factory<TP1, TP2, TP3, TValue> : PlaceholderFactory<TP1, TP2, TP3, TValue> { }

    // Returned by Container.BindFactory: how the factory's products are made, and the factory binding's id.
    public class FactoryBinder<TValue>
    {
        readonly BindInfo factoryInfo;
        Func<DiContainer, List<TypedArg>, object> creator;
        internal FactoryBinder(BindInfo info)
        {
            factoryInfo = info;
            info.OnCreated = f => ((PlaceholderFactoryBase<TValue>)f).Creator = creator;
        }
        public FactoryBinder<TValue> WithId(object id) { factoryInfo.Id = id; return this; }
        public FactoryBinder<TValue> FromNewComponentOnNewGameObject()
        {
            creator = (c, a) => c.InstantiateComponentOnNewGameObject(typeof(TValue), a);
            return this;
        }
        public FactoryBinder<TValue> FromComponentInNewPrefab(UObject prefab)
        {
            // A null prefab leads to a new GameObject carrying the component, whereas Zenject
            // rejects a null prefab when the binding is made.
            creator = (c, a) => c.InstantiatePrefabForComponent(typeof(TValue), prefab, a);
            return this;
        }
    }

    public static class FactoryExtensions
    {
        public static FactoryBinder<TValue> BindFactory<TValue, TFactory>(this DiContainer container) where TFactory : PlaceholderFactoryBase<TValue> =>
            Bind<TValue>(container, typeof(TFactory));
        /// <summary>
        /// TP1 is never used, and TFactory only has to derive from
        /// PlaceholderFactoryBase&lt;TValue&gt;, whereas Zenject requires a factory class whose
        /// parameter types match.
        /// </summary>
        public static FactoryBinder<TValue> BindFactory<TP1, TValue, TFactory>(this DiContainer container) where TFactory : PlaceholderFactoryBase<TValue> =>
            Bind<TValue>(container, typeof(TFactory));
        public static FactoryBinder<TValue> BindFactory<TP1, TP2, TP3, TValue, TFactory>(this DiContainer container) where TFactory : PlaceholderFactoryBase<TValue> =>
            Bind<TValue>(container, typeof(TFactory));

        static FactoryBinder<TValue> Bind<TValue>(DiContainer container, Type factory) =>
            new FactoryBinder<TValue>(container.Bind(factory).AsCached().Info);
    }
}
