/*
 * Builds one instance of each subtype of Class that ReflectionUtils reports and routes script
 * calls to it by class name and method name. Each instance is wrapped in an ExecutableMethodHolder
 * together with the methods marked with ClassMethod. Init must run before Execute or Inject.
 * Destroy drops every holder and sets the map to null, so the set cannot be used again until Init
 * runs.
 */
using MojoSharp.Context;
using System;
using System.Collections.Generic;
using Zenject;
using MojoSharp.Utils;

namespace MojoSharp.Machine
{
    public class ClassMethodsSet
    {
        private Dictionary<string, ExecutableMethodHolder> objects;

        public void Init(VirtualMachine vm, Stack stack, Context.Context context, MainThreadHelper mainThread)
        {
            objects = new Dictionary<string, ExecutableMethodHolder>();
            var subclasses = ReflectionUtils.GetSubTypesOfType(typeof(Class));

            foreach (Type t in subclasses)
            {
                ExecutableMethodHolder holder = new ExecutableMethodHolder();
                holder.CreateInstance(t, vm, stack, context, mainThread);

                foreach (var method in ReflectionUtils.GetMethodsWithAttribute<ClassMethod>(t))
                {
                    holder.Add(method);
                }

                // Keyed by the short type name, so two subtypes with the same Name in different
                // namespaces make Dictionary.Add throw during Init.
                objects.Add(t.Name, holder);
            }
        }

        public void Execute(string className, string methodName)
        {
            // An unknown class name throws KeyNotFoundException here, before any method lookup
            // happens.
            objects[className].ExecuteMethod(methodName);
        }

        public void Destroy()
        {
            foreach (var c in objects.Values)
            {
                c.Destroy();
            }

            objects.Clear();
            objects = null;
        }

        public void Inject(DiContainer container)
        {
            foreach (var c in objects.Values)
            {
                c.Inject(container);
            }
        }
    }
}
