using System.Collections.Generic;

namespace MojoSharp.Compilator
{
    // A compiled script: a flat item list where each boxed InstructionId is followed by its operands.
    public class ByteCode
    {
        List<object> items;

        public ByteCode(params object[] items) { this.items = new List<object>(items); }

        public int Count => items.Count;
        public object GetElement(int index) => items[index];
        public void Destroy() => items.Clear();
    }
}
