// Stand-in for PlayMaker (HutongGames.PlayMaker): Fsm, FsmState, FsmEvent and transitions; runs the active state's actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmEvent
    {
        static readonly Dictionary<string, FsmEvent> all = new Dictionary<string, FsmEvent>();
        public string Name { get; }
        public FsmEvent(string name) { Name = name ?? ""; }
        public static FsmEvent GetFsmEvent(string name)
        {
            lock (all) { if (!all.TryGetValue(name, out var e)) all[name] = e = new FsmEvent(name); return e; }
        }
        public static FsmEvent Finished => GetFsmEvent("FINISHED");
        public override string ToString() => Name;
    }

    public class FsmTransition
    {
        public FsmEvent FsmEvent { get; set; }
        public string ToState { get; set; }
        public string EventName => FsmEvent?.Name;
    }

    public class FsmState
    {
        public string Name { get; set; }
        public Fsm Fsm { get; internal set; }
        public FsmStateAction[] Actions { get; set; } = new FsmStateAction[0];
        public List<FsmTransition> Transitions { get; } = new List<FsmTransition>();
        public bool Finished { get; internal set; }
        public bool Active => Fsm != null && Fsm.ActiveState == this;
    }

    public class Fsm
    {
        readonly List<FsmState> states = new List<FsmState>();
        int run, depth;

        public Fsm() { }
        public Fsm(MonoBehaviour owner) { Owner = owner; }

        public string Name { get; set; } = "FSM";
        public MonoBehaviour Owner { get; set; }
        GameObject go;
        public GameObject GameObject { get => go != null ? go : Owner != null ? Owner.gameObject : null; set => go = value; }
        public string StartState { get; set; }
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState?.Name ?? "";
        public bool Started { get; private set; }
        public bool Finished { get; private set; }
        public List<FsmEvent> EventLog { get; } = new List<FsmEvent>();
        public FsmTransition LastTransition { get; private set; }

        public FsmState GetState(string name) => states.FirstOrDefault(s => s.Name == name);

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            if (GetState(name) != null) throw new ArgumentException("FSM '" + Name + "' already has a state '" + name + "'");
            var s = new FsmState { Name = name, Fsm = this, Actions = actions ?? new FsmStateAction[0] };
            states.Add(s);
            if (StartState == null) StartState = name;
            if (Started) foreach (var a in s.Actions) InitAction(s, a);
            return s;
        }

        public void AddTransition(string fromState, string eventName, string toState) =>
            (GetState(fromState) ?? throw new ArgumentException("no state " + fromState)).Transitions.Add(new FsmTransition { FsmEvent = FsmEvent.GetFsmEvent(eventName), ToState = toState });

        public void Start()
        {
            if (Started) return;
            Started = true;
            foreach (var s in states) foreach (var a in s.Actions) InitAction(s, a);
            if (StartState != null) SetState(StartState);
        }

        public void SetState(string name)
        {
            var target = GetState(name) ?? throw new ArgumentException("FSM '" + Name + "' has no state '" + name + "'");
            if (!Started) { StartState = name; return; }
            ExitState();
            EnterState(target);
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent == null) return;
            EventLog.Add(fsmEvent);
            // Only the active state's own transitions are searched; PlayMaker also checks the
            // FSM's global transitions, which this stub lacks.
            var t = ActiveState?.Transitions.FirstOrDefault(x => x.EventName == fsmEvent.Name);
            if (t == null) return;
            ExitState();
            LastTransition = t;
            EnterState(GetState(t.ToState) ?? throw new InvalidOperationException("FSM '" + Name + "' has no state '" + t.ToState + "'"));
        }

        public void Stop() => ExitState();

        public void Update()
        {
            if (!Started) Start();
            var s = ActiveState;
            if (s == null || s.Finished) return;
            int r = run;
            foreach (var a in s.Actions)
            {
                if (!a.Enabled || a.Finished) continue;
                a.OnUpdate();
                if (r != run) return;
            }
            CheckFinished(s, r);
        }

        void EnterState(FsmState s)
        {
            depth++;
            try
            {
                // This stub throws after 100 nested state entries in one step, while PlayMaker
                // checks loops against a limit that defaults to 1000.
                if (depth > 100) throw new InvalidOperationException("FSM '" + Name + "' loops through more than 100 states in one step");
                int r = ++run;
                ActiveState = s;
                Finished = s.Finished = false;
                foreach (var a in s.Actions) { a.Finished = false; a.Active = a.Enabled; }
                foreach (var a in s.Actions)
                {
                    if (!a.Enabled) continue;
                    if (!a.Initialized) InitAction(s, a);
                    a.OnEnter();
                    if (r != run) return;
                }
                CheckFinished(s, r);
            }
            finally { depth--; }
        }

        void CheckFinished(FsmState s, int r)
        {
            if (r != run || !s.Actions.All(a => !a.Enabled || a.Finished)) return;
            Finished = s.Finished = true;
            Event(FsmEvent.Finished);
        }

        void ExitState()
        {
            var s = ActiveState;
            if (s == null) return;
            run++;
            ActiveState = null;
            foreach (var a in s.Actions) if (a.Enabled) { a.OnExit(); a.Active = false; }
        }

        void InitAction(FsmState s, FsmStateAction a)
        {
            if (a.Initialized) return;
            a.Initialized = true;
            a.Fsm = this;
            a.State = s;
            // An unset public variable field gets an empty variable, as the editor would have given it.
            foreach (var f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (typeof(NamedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(a) == null)
                    f.SetValue(a, Activator.CreateInstance(f.FieldType));
            PlayMakerFSM.ActionPreprocessor?.Invoke(a);
            a.Awake();
        }
    }
}
