/*
 * Keeps one object of a given type plus a table of its methods by name, and invokes those methods
 * on that object. The object is built with the VM's four shared values, and Inject later hands it
 * to a Zenject container to fill its injected members.
 */
using MojoSharp.Context;
using System;
using System.Collections.Generic;
using System.Reflection;
using MojoSharp.Utils;
using Zenject;

namespace MojoSharp.Machine
{
    public class ExecutableMethodHolder
    {
        private Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private Object instance;

        public void CreateInstance(Type type, VirtualMachine vm, Stack stack, Context.Context context, MainThreadHelper mainThread)
        {
            // The type needs a public constructor that takes these four values in this order, or
            // Activator throws.
            instance = Activator.CreateInstance(type, args: new object[] { vm, stack, context, mainThread });
        }

        public void Add(MethodInfo method)
        {
            // Overloads or repeated names overwrite each other; the last one added wins.
            methods[method.Name] = method;
        }

        public void ExecuteMethod(string methodName)
        {
            // Invoke passes no arguments, so only parameterless methods can run; an unknown name
            // throws KeyNotFoundException.
            methods[methodName].Invoke(instance, null);
        }

        public void Destroy()
        {
            instance = null;
            methods.Clear();
            methods = null;
        }

        public void Inject(DiContainer container)
        {
            container.Inject(instance);
        }
    }
}
