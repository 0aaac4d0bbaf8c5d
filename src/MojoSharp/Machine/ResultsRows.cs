/*
 * Keeps an ordered list of name/value rows and enumerates them as key-value pairs. Unlike a
 * dictionary, it keeps insertion order and allows the same name more than once.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace MojoSharp.Machine
{
    public class ResultsRows : IEnumerable<KeyValuePair<string, string>>
    {
        readonly List<Row> rows;

        public ResultsRows()
        {
            rows = new List<Row>();
        }

        public int Count => rows.Count;

        public void AddRow(string name, string value)
        {
            rows.Add(new Row(name, value));
        }

        public void Clear()
        {
            rows.Clear();
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // The pairs are built lazily as the caller enumerates. Adding or clearing rows during
            // enumeration therefore makes the List enumerator throw on its next step.
            return rows.Select(r => r.ToKeyValuePair()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Inner Classes

        /// <summary>
        /// A private immutable pair; callers only ever see the KeyValuePair values built from it.
        /// </summary>
        private class Row
        {
            private readonly string name;
            private readonly string value;

            public Row(string name, string value)
            {
                this.name = name;
                this.value = value;
            }

            public KeyValuePair<string, string> ToKeyValuePair()
            {
                return new KeyValuePair<string, string>(name, value);
            }
        }

        #endregion
    }
}
