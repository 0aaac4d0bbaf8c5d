// Stand-in for PlayMaker (HutongGames.PlayMaker): FSM variables, the values an action's fields hold.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Empty here, while PlayMaker's NamedVariable also carries the variable's name.
    /// </summary>
    public abstract class NamedVariable { }

    public abstract class FsmVar<T> : NamedVariable
    {
        public virtual T Value { get; set; }
        public override string ToString() => Value == null ? "None" : Value.ToString();
    }

    public class FsmFloat : FsmVar<float> { public static implicit operator FsmFloat(float v) => new FsmFloat { Value = v }; }
    public class FsmBool : FsmVar<bool> { public static implicit operator FsmBool(bool v) => new FsmBool { Value = v }; }
    public class FsmString : FsmVar<string> { public static implicit operator FsmString(string v) => new FsmString { Value = v }; }
    public class FsmObject : FsmVar<UnityEngine.Object> { public static implicit operator FsmObject(UnityEngine.Object v) => new FsmObject { Value = v }; }
}
