// Stand-in for ModestTree (Zenject's helper library): the collection extension the program calls.
using System.Collections.Generic;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            using (var e = source.GetEnumerator()) return !e.MoveNext();
        }
    }
}
