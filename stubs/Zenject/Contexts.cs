// Stand-in for Zenject: project and scene contexts (install, inject the scene, initialize, tick, dispose).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Zenject
{
    public abstract class ZenjectContext : IDisposable
    {
        public DiContainer Container { get; }
        public List<IInstaller> Installers { get; } = new List<IInstaller>();
        public bool IsRunning { get; private set; }
        List<ITickable> tickables = new List<ITickable>();
        List<IFixedTickable> fixedTickables = new List<IFixedTickable>();
        List<IDisposable> disposables = new List<IDisposable>();
        ZenjectTicker ticker;

        protected ZenjectContext(DiContainer parent, IEnumerable<IInstaller> installers)
        {
            Container = new DiContainer(parent);
            Container.Bind(typeof(ZenjectContext), GetType()).FromInstance(this);
            if (installers != null) Installers.AddRange(installers.Where(i => i != null));
        }

        // Installs, resolves NonLazy bindings, injects the scene objects (scene context only), calls Initialize on
        // every bound IInitializable and starts ticking ITickable/IFixedTickable each engine frame.
        protected void Start(bool injectScene)
        {
            if (IsRunning) throw new ZenjectException($"{GetType().Name} is already running.");
            IsRunning = true;
            foreach (var i in Installers)
            {
                Container.Inject(i);
                i.InstallBindings();
            }
            var sceneObjects = injectScene ? UObject.FindObjectsOfType<MonoBehaviour>(true).Where(m => !(m is ZenjectTicker)).ToList() : new List<MonoBehaviour>();
            Container.ResolveNonLazy();
            foreach (var mb in sceneObjects)
                if (mb != null && !DiContainer.WasInjected(mb)) Container.Inject(mb);
            disposables = Container.LocalAll(typeof(IDisposable), null).Cast<IDisposable>().Distinct().ToList();
            tickables = Container.LocalAll(typeof(ITickable), null).Cast<ITickable>().Distinct().ToList();
            fixedTickables = Container.LocalAll(typeof(IFixedTickable), null).Cast<IFixedTickable>().Distinct().ToList();
            foreach (var i in Container.LocalAll(typeof(IInitializable), null).Cast<IInitializable>().Distinct().ToList()) i.Initialize();
            var go = new GameObject("ZenjectTicker");
            ticker = go.AddComponent<ZenjectTicker>();
            ticker.Context = this;
            if (!injectScene) UObject.DontDestroyOnLoad(go);
        }

        // The ticker went away (EngineLoop.Reset, scene load): the context ends as if destroyed.
        internal virtual void TickerDestroyed() { ticker = null; Dispose(); }

        public T Resolve<T>() => Container.Resolve<T>();

        internal void Tick() { foreach (var t in tickables.ToList()) t.Tick(); }
        internal void FixedTick() { foreach (var t in fixedTickables.ToList()) t.FixedTick(); }

        public virtual void Dispose()
        {
            if (!IsRunning) return;
            IsRunning = false;
            if (ticker != null)
            {
                ticker.Context = null;
                UObject.Destroy(ticker.gameObject);
                ticker = null;
            }
            var list = disposables;
            disposables = new List<IDisposable>();
            tickables.Clear(); fixedTickables.Clear();
            for (int i = list.Count - 1; i >= 0; i--) list[i].Dispose();
        }
    }

    // Usage: ProjectContext.Create(installers) (installs and starts at once); ProjectContext.Instance creates an
    // empty one on first use; ProjectContext.Reset() disposes it (for tests).
    public class ProjectContext : ZenjectContext
    {
        static ProjectContext instance;
        ProjectContext(IEnumerable<IInstaller> installers) : base(null, installers) { }

        public static ProjectContext Instance => instance ?? Create();

        public static ProjectContext Create(params IInstaller[] installers)
        {
            Reset();
            instance = new ProjectContext(installers);
            instance.Start(false);
            return instance;
        }

        internal override void TickerDestroyed()
        {
            if (instance == this) instance = null;
            base.TickerDestroyed();
        }

        public static void Reset()
        {
            var old = instance;
            instance = null;
            old?.Dispose();
        }
    }

    // Usage: var scene = SceneContext.Create(installers); (optionally bind more on scene.Container) scene.Run();
    // The container's parent is the project container. Dispose() calls IDisposable.Dispose and stops ticking.
    public class SceneContext : ZenjectContext
    {
        public SceneContext(params IInstaller[] installers) : base(ProjectContext.Instance.Container, installers) { }
        public static SceneContext Create(params IInstaller[] installers) => new SceneContext(installers);

        public SceneContext Run()
        {
            Start(true);
            return this;
        }
    }

    // Hidden frame hook: the engine calls its Update/FixedUpdate, which tick the owning context; destroying it
    // (EngineLoop.Reset, a scene load for a scene context) disposes the context.
    public class ZenjectTicker : MonoBehaviour
    {
        internal ZenjectContext Context;
        void Update() => Context?.Tick();
        void FixedUpdate() => Context?.FixedTick();
        void OnDestroy()
        {
            var c = Context;
            Context = null;
            c?.TickerDestroyed();
        }
    }
}
