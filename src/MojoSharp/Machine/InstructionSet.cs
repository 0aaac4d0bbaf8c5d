/*
 * Turns each instruction id into a closure over the machine, its stack and its variables, built
 * anew on each Init. The VM fetches an instruction with Get, which also records the id in a
 * bounded log, then runs it. The closure pulls its own operands from the item list. Arithmetic and
 * comparisons pop the right operand first, because the left one was pushed earlier.
 */
using System;
using System.Collections.Generic;
using MojoSharp.Common;
using MojoSharp.Utils;
using Zenject;

namespace MojoSharp.Machine
{
    public class Instruction
    {
        readonly Action run;
        public Instruction(Action run) { this.run = run; }
        public void Execute() => run();
    }

    // The VM's instructions by id; they read operands with vm.NextItem(), branch with vm.Jump(offset) and call
    // the native classes (ClassMethodsSet) by name. Keeps a log of the last instructions run.
    public class InstructionSet
    {
        Dictionary<InstructionId, Instruction> instructions;
        ClassMethodsSet classes;
        readonly Queue<string> log = new Queue<string>();
        /// <summary>
        /// Get drops the oldest entry once 256 ids are logged, so Log shows at most the last 256.
        /// </summary>
        const int LogLength = 256;

        public void Init(VirtualMachine vm, Stack stack, VariableSet variables, Context.Context context, MainThreadHelper mainThread)
        {
            classes = new ClassMethodsSet();
            classes.Init(vm, stack, context, mainThread);
            lock (log) log.Clear();
            instructions = new Dictionary<InstructionId, Instruction>
            {
                [InstructionId.PushConst] = new Instruction(() => stack.Push(vm.NextItem())),
                [InstructionId.Load] = new Instruction(() => stack.Push(variables.Get((string)vm.NextItem()))),
                [InstructionId.Store] = new Instruction(() => variables.Set((string)vm.NextItem(), stack.Pop())),
                [InstructionId.Pop] = new Instruction(() => stack.Pop()),
                [InstructionId.Call] = new Instruction(() =>
                {
                    // The class name is read before the method name because they follow the Call
                    // in that order.
                    var className = (string)vm.NextItem();
                    classes.Execute(className, (string)vm.NextItem());
                }),
                [InstructionId.Jump] = new Instruction(() => vm.Jump(Convert.ToInt32(vm.NextItem()))),
                [InstructionId.JumpIfFalse] = new Instruction(() =>
                {
                    int offset = Convert.ToInt32(vm.NextItem());
                    // The offset operand is always read, even when the condition holds, so the VM
                    // moves past it either way.
                    if (!stack.PopBoolean()) vm.Jump(offset);
                }),
                [InstructionId.Add] = new Instruction(() =>
                {
                    object b = stack.Pop(), a = stack.Pop();
                    // If either side is a string this concatenates, so "a" + 1 gives "a1".
                    // Otherwise both sides become floats, so 2 + true gives 3.
                    stack.Push(a is string || b is string ? (object)(Convert.ToString(a) + Convert.ToString(b)) : Stack.ToNumber(a) + Stack.ToNumber(b));
                }),
                [InstructionId.Less] = new Instruction(() => { float b = stack.PopNumber(); stack.Push(stack.PopNumber() < b); }),
                [InstructionId.Equal] = new Instruction(() => { string b = stack.PopString(); stack.Push(stack.PopString() == b); }),
                [InstructionId.Not] = new Instruction(() => stack.Push(!stack.PopBoolean())),
            };
        }

        public Instruction Get(InstructionId id)
        {
            lock (log)
            {
                if (log.Count == LogLength) log.Dequeue();
                log.Enqueue(id.ToString());
            }
            return instructions[id];
        }

        public List<string> Log() { lock (log) return new List<string>(log); }

        public void Destroy()
        {
            if (classes != null) classes.Destroy();
            classes = null;
            instructions = null;
        }

        public void Inject(DiContainer container) => classes.Inject(container);
    }
}
