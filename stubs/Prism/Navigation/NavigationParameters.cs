// Stand-in for Prism.Navigation's NavigationParameters: named values handed to the pages navigated to and from.
using System.Collections;
using System.Collections.Generic;

namespace Prism.Navigation
{
    /// <summary>
    /// A repeated key throws here, as Dictionary.Add does; Prism's NavigationParameters keeps its
    /// entries in a list and accepts duplicates.
    /// </summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { return m_values.TryGetValue(key, out object value) ? value : null; }
            set { m_values[key] = value; }
        }

        public void Add(string key, object value)
        {
            m_values.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return m_values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
