/*
 * Finds types and methods by reflection: concrete subclasses across every loaded assembly, and
 * methods carrying a given attribute, including private and static ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MojoSharp.Utils
{
    public static class ReflectionUtils
    {
        // Concrete subclasses of the type, from every loaded assembly.
        public static IEnumerable<Type> GetSubTypesOfType(Type type) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .Where(t => t.IsClass && !t.IsAbstract && t != type && type.IsAssignableFrom(t));

        /// <summary>
        /// Inherited attributes count because the inherit flag is true.
        /// </summary>
        public static IEnumerable<MethodInfo> GetMethodsWithAttribute<T>(Type type) where T : Attribute =>
            type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Where(m => m.GetCustomAttributes(typeof(T), true).Length > 0);

        static IEnumerable<Type> Types(Assembly a)
        {
            // An assembly whose types partly fail to load still yields the ones that did load.
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
