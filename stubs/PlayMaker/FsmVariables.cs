// Stand-in for PlayMaker (HutongGames.PlayMaker): FSM variables (named values shared between actions) and the variable table.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class NamedVariable
    {
        public string Name { get; set; } = "";
        public bool UseVariable { get; set; }
        public bool IsNone { get; set; }
        public abstract object RawValue { get; set; }
        public override string ToString() => RawValue == null ? "None" : RawValue.ToString();
    }

    public abstract class FsmVar<T> : NamedVariable
    {
        T value;
        public virtual T Value { get => value; set => this.value = value; }
        public override object RawValue { get => Value; set => Value = value == null ? default : (T)value; }
    }

    public class FsmFloat : FsmVar<float> { public static implicit operator FsmFloat(float v) => new FsmFloat { Value = v }; }
    public class FsmInt : FsmVar<int> { public static implicit operator FsmInt(int v) => new FsmInt { Value = v }; }
    public class FsmBool : FsmVar<bool> { public static implicit operator FsmBool(bool v) => new FsmBool { Value = v }; }
    public class FsmString : FsmVar<string> { public static implicit operator FsmString(string v) => new FsmString { Value = v }; }
    public class FsmObject : FsmVar<UnityEngine.Object> { public static implicit operator FsmObject(UnityEngine.Object v) => new FsmObject { Value = v }; }
    public class FsmGameObject : FsmVar<GameObject> { public static implicit operator FsmGameObject(GameObject v) => new FsmGameObject { Value = v }; }
    public class FsmVector3 : FsmVar<Vector3> { public static implicit operator FsmVector3(Vector3 v) => new FsmVector3 { Value = v }; }

    public class FsmVariables
    {
        readonly Dictionary<string, NamedVariable> vars = new Dictionary<string, NamedVariable>();
        public IEnumerable<NamedVariable> AllVariables => vars.Values;
        public NamedVariable FindVariable(string name) => name != null && vars.TryGetValue(name, out var v) ? v : null;
        public void Add(NamedVariable v) { v.UseVariable = true; vars[v.Name] = v; }

        public T Get<T>(string name) where T : NamedVariable, new()
        {
            var v = FindVariable(name);
            if (v == null) { v = new T { Name = name }; vars[name] = v; }
            if (!(v is T t)) throw new InvalidOperationException("FSM variable '" + name + "' is a " + v.GetType().Name + ", not a " + typeof(T).Name);
            return t;
        }

        public FsmFloat GetFsmFloat(string name) => Get<FsmFloat>(name);
        public FsmInt GetFsmInt(string name) => Get<FsmInt>(name);
        public FsmBool GetFsmBool(string name) => Get<FsmBool>(name);
        public FsmString GetFsmString(string name) => Get<FsmString>(name);
        public FsmObject GetFsmObject(string name) => Get<FsmObject>(name);
        public FsmGameObject GetFsmGameObject(string name) => Get<FsmGameObject>(name);
    }
}
