// Stand-in for PlayMaker: the PlayMakerFSM component that hosts one Fsm and runs it from the engine's frame loop.
using System;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    // Called once for every action before its Awake and first OnEnter (the program's DI bridge injects here).
    public static Action<FsmStateAction> ActionPreprocessor;

    Fsm fsm;
    public Fsm Fsm => fsm ?? (fsm = new Fsm(this));
    public string ActiveStateName => Fsm.ActiveStateName;
    public bool Finished => Fsm.Finished;

    public FsmState AddState(string name, params FsmStateAction[] actions) => Fsm.AddState(name, actions);
    public void AddTransition(string fromState, string eventName, string toState) => Fsm.AddTransition(fromState, eventName, toState);

    void Start() => Fsm.Start();
    void Update() => Fsm.Update();
    void OnDestroy() => Fsm.Stop();
}
