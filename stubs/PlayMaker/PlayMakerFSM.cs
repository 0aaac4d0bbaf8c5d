// Stand-in for PlayMaker: the PlayMakerFSM component that hosts one Fsm and runs it from the engine's frame loop.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public static readonly List<PlayMakerFSM> FsmList = new List<PlayMakerFSM>();

    // Called once for every action before its Awake and first OnEnter (the program's DI bridge injects here).
    public static Action<FsmStateAction> ActionPreprocessor;

    Fsm fsm;
    public Fsm Fsm => fsm ?? (fsm = new Fsm(this));
    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }
    public FsmState[] FsmStates => Fsm.States;
    public FsmVariables FsmVariables => Fsm.Variables;
    public string ActiveStateName => Fsm.ActiveStateName;
    public FsmEvent LastEvent => Fsm.LastEvent;
    public string LastEventName => Fsm.LastEventName;
    public bool Finished => Fsm.Finished;

    public FsmState AddState(string name, params FsmStateAction[] actions) => Fsm.AddState(name, actions);
    public void AddTransition(string fromState, string eventName, string toState) => Fsm.AddTransition(fromState, eventName, toState);
    public void AddGlobalTransition(string eventName, string toState) => Fsm.AddGlobalTransition(eventName, toState);
    public void SetState(string stateName) => Fsm.SetState(stateName);
    public void SendEvent(string eventName) => Fsm.Event(eventName);

    void Awake() { if (!FsmList.Contains(this)) FsmList.Add(this); }
    void Start() => Fsm.Start();
    void Update() => Fsm.Update();
    void LateUpdate() => Fsm.LateUpdate();
    void FixedUpdate() => Fsm.FixedUpdate();
    void OnDestroy() { Fsm.Stop(); FsmList.Remove(this); }
}
