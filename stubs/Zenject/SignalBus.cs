// Stand-in for Zenject: signals (declare per container, subscribe, fire with payload; scene buses forward to the project bus).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public class SignalDeclaration
    {
        public Type SignalType { get; }
        public SignalDeclaration(Type signalType) { SignalType = signalType; }
    }

    public class SignalBus : IDisposable
    {
        readonly DiContainer container;
        readonly Dictionary<Type, List<KeyValuePair<Delegate, Action<object>>>> subscriptions = new Dictionary<Type, List<KeyValuePair<Delegate, Action<object>>>>();
        readonly List<KeyValuePair<Type, Delegate>> forwarded = new List<KeyValuePair<Type, Delegate>>();

        public SignalBus(DiContainer container) { this.container = container; }

        SignalDeclaration LocalDeclaration(Type t) =>
            container.LocalAll(typeof(SignalDeclaration), null).Cast<SignalDeclaration>().FirstOrDefault(d => d.SignalType == t);

        SignalBus ParentBus => container.Parent?.TryResolve<SignalBus>();

        // The bus of the nearest container that declares the signal, or null.
        SignalBus Owner(Type t, out SignalDeclaration declaration)
        {
            declaration = LocalDeclaration(t);
            if (declaration != null) return this;
            var parent = ParentBus;
            return parent == null || parent == this ? null : parent.Owner(t, out declaration);
        }

        SignalBus Require(Type t, out SignalDeclaration d) =>
            Owner(t, out d) ?? throw new ZenjectException($"Signal '{DiContainer.Name(t)}' was not declared: call Container.DeclareSignal<{DiContainer.Name(t)}>() in an installer.");

        public void Fire<TSignal>() => Fire(Activator.CreateInstance<TSignal>());
        public void Fire<TSignal>(TSignal signal)
        {
            var t = typeof(TSignal);
            if (!Require(t, out _).subscriptions.TryGetValue(t, out var subs)) return;
            foreach (var s in subs.ToList()) s.Value(signal);
        }

        public void Subscribe<TSignal>(Action<TSignal> callback) => Add(typeof(TSignal), callback, o => callback((TSignal)o));
        public void Subscribe<TSignal>(Action callback) => Add(typeof(TSignal), callback, o => callback());
        public void Unsubscribe<TSignal>(Action<TSignal> callback) => Remove(typeof(TSignal), callback, true);
        public void Unsubscribe<TSignal>(Action callback) => Remove(typeof(TSignal), callback, true);

        void Add(Type t, Delegate key, Action<object> invoke)
        {
            var owner = Require(t, out _);
            if (!owner.subscriptions.TryGetValue(t, out var subs)) owner.subscriptions[t] = subs = new List<KeyValuePair<Delegate, Action<object>>>();
            if (subs.Any(s => s.Key.Equals(key)))
                throw new ZenjectException($"The same callback is already subscribed to signal '{DiContainer.Name(t)}'.");
            subs.Add(new KeyValuePair<Delegate, Action<object>>(key, invoke));
            if (owner != this) forwarded.Add(new KeyValuePair<Type, Delegate>(t, key));
        }

        void Remove(Type t, Delegate key, bool required)
        {
            var owner = required ? Require(t, out _) : Owner(t, out _);
            int n = 0;
            if (owner != null && owner.subscriptions.TryGetValue(t, out var subs)) n = subs.RemoveAll(s => s.Key.Equals(key));
            if (n == 0 && required)
                throw new ZenjectException($"Called Unsubscribe for signal '{DiContainer.Name(t)}' with a callback that is not subscribed.");
            if (owner != this) forwarded.RemoveAll(f => f.Key == t && f.Value.Equals(key));
        }

        // Removes the subscriptions this (scene) bus made on a parent bus.
        public void Dispose()
        {
            foreach (var f in forwarded.ToList()) Remove(f.Key, f.Value, false);
            forwarded.Clear();
        }
    }

    public class SignalBusInstaller : Installer<SignalBusInstaller>
    {
        public override void InstallBindings() => Container.BindInterfacesAndSelfTo<SignalBus>().AsSingle();
    }

    public static class SignalExtensions
    {
        /// <summary>
        /// Returns the declaration itself, unlike Zenject, which returns a binder for options such
        /// as an id, missing-subscriber handling, async firing and copying into subcontainers.
        /// </summary>
        public static SignalDeclaration DeclareSignal<TSignal>(this DiContainer container)
        {
            var d = new SignalDeclaration(typeof(TSignal));
            container.Bind<SignalDeclaration>().FromInstance(d);
            return d;
        }
    }
}
