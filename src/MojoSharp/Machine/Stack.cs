/*
 * Holds the operand stack and the variable table that a script run works on. Push, Pop, Set, Get
 * and Log lock the instance, so several threads can share them. Both are unusable until Init and
 * again after Destroy, except Log, which then returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MojoSharp.Machine
{
    // The operand stack shared by the VM's instructions and the native classes; reused in place across runs.
    public class Stack
    {
        List<object> items;

        public void Init() => items = new List<object>();
        public void Destroy() => items = null;
        public void Push(object value) { lock (this) items.Add(value); }

        public object Pop()
        {
            lock (this)
            {
                // Popping an empty stack throws rather than returning null, so an unbalanced
                // script fails at that instruction.
                if (items.Count == 0) throw new InvalidOperationException("Mojo stack is empty");
                var v = items[items.Count - 1];
                items.RemoveAt(items.Count - 1);
                return v;
            }
        }

        public string PopString() => Convert.ToString(Pop(), CultureInfo.InvariantCulture);
        public float PopNumber() => ToNumber(Pop());
        public bool PopBoolean() => ToBoolean(Pop());

        /// <summary>
        /// Strings are parsed with the invariant culture, so "2.5" gives 2.5 whatever the machine
        /// locale. Other values go through Convert, so true gives 1.
        /// </summary>
        public static float ToNumber(object v) => v is string s ? float.Parse(s, CultureInfo.InvariantCulture) : Convert.ToSingle(v, CultureInfo.InvariantCulture);
        public static bool ToBoolean(object v) => v is string s ? bool.Parse(s) : Convert.ToBoolean(v, CultureInfo.InvariantCulture);

        public List<string> Log() { lock (this) return items == null ? new List<string>() : items.Select(i => Convert.ToString(i, CultureInfo.InvariantCulture)).ToList(); }
    }

    // The script's named variables.
    public class VariableSet
    {
        Dictionary<string, object> values;

        public void Init() => values = new Dictionary<string, object>();
        public void Destroy() => values = null;
        public void Set(string name, object value) { lock (this) values[name] = value; }

        public object Get(string name)
        {
            // Reading a variable that was never assigned throws instead of yielding a default.
            lock (this) return values.TryGetValue(name, out var v) ? v : throw new KeyNotFoundException($"Mojo variable '{name}' is not set");
        }

        public List<string> Log()
        {
            lock (this) return values == null ? new List<string>() :
                values.Select(p => p.Key + " = " + Convert.ToString(p.Value, CultureInfo.InvariantCulture)).ToList();
        }
    }
}
