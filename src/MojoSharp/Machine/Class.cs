using System;
using MojoSharp.Utils;

namespace MojoSharp.Machine
{
    // Base of the native classes scripts call by name (Obj.Method); arguments and results travel on the VM stack.
    public abstract class Class
    {
        protected Class(VirtualMachine vm, Stack stack, Context.Context context, MainThreadHelper mainThread)
        {
            VM = vm;
            Stack = stack;
            Context = context;
            MainThread = mainThread;
        }

        protected VirtualMachine VM { get; }
        protected Stack Stack { get; }
        protected Context.Context Context { get; }
        protected MainThreadHelper MainThread { get; }
        // Polling period (ms) of a script thread waiting for the main thread.
        protected int DeltaTime => 5;
    }

    // Marks a method scripts may call; the first argument "HideMethod" hides it from the method list.
    [AttributeUsage(AttributeTargets.Method)]
    public class ClassMethod : Attribute
    {
        public ClassMethod(string returnType, string parameters, string description)
        {
            ReturnType = returnType;
            Parameters = parameters;
            Description = description;
        }

        public string ReturnType { get; }
        public string Parameters { get; }
        public string Description { get; }
    }
}
