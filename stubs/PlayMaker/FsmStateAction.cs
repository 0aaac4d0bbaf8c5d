// Stand-in for PlayMaker (HutongGames.PlayMaker): FsmStateAction, the base of every action run by a state.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        string name;
        public string Name { get => name ?? GetType().Name; set => name = value; }
        public Fsm Fsm { get; set; }
        public FsmState State { get; set; }
        public GameObject Owner => Fsm?.GameObject;
        public bool Enabled { get; set; } = true;
        public bool Finished { get; internal set; }
        public bool Active { get; internal set; }
        internal bool Initialized;

        public virtual void Reset() { }
        public virtual void Awake() { }
        public virtual void OnEnter() { }
        /// <summary>
        /// PlayMaker also offers OnFixedUpdate and OnLateUpdate; this stub has only OnUpdate.
        /// </summary>
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        public void Finish() { Finished = true; Active = false; }
    }
}
