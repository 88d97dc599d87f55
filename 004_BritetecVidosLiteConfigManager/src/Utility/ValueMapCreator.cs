/*
 * Builds a value map
 * ("value=display|...") from entries added once per device; Create(n) keeps the entries added at
 * least n times, so a map for several devices holds only what all of them offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ValueMapCreator
    {
        private readonly Dictionary<string, int> m_items = new Dictionary<string, int>();
        private readonly List<string> m_order = new List<string>();

        /// <summary>Entries "value=display" with the number of times each was added, in order.</summary>
        public List<KeyValuePair<string, int>> Items
        {
            get { return m_order.Select(k => new KeyValuePair<string, int>(k, m_items[k])).ToList(); }
        }

        public void Add(string display, string key)
        {
            string item = key + "=" + display;
            if (m_items.ContainsKey(item))
            {
                m_items[item]++;
            }
            else
            {
                m_items.Add(item, 1);
                m_order.Add(item);
            }
        }

        /// <summary>Adds an entry whose value is also its display.</summary>
        public void Add(string key)
        {
            Add(key, key);
        }

        /// <summary>Adds count entries numbered from first, each showing its number.</summary>
        public void AddRange(int count, int first)
        {
            for (int i = first; i < first + count; i++)
            {
                Add(i.ToString(), i.ToString());
            }
        }

        public bool KeyExists(string key)
        {
            return m_order.Any(k => k.StartsWith(key + "="));
        }

        public int GetMaxCount()
        {
            return m_items.Count == 0 ? 0 : m_items.Values.Max();
        }

        /// <summary>All entries added.</summary>
        public string Create()
        {
            return Create(1);
        }

        public string Create(int minCount)
        {
            return string.Join("|", m_order.Where(k => m_items[k] >= minCount));
        }

        /// <summary>"1=One|2=Two" to value -> display; an entry without '=' maps to itself.</summary>
        public static Dictionary<string, string> ParseValueMap(string valueMap)
        {
            var ret = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(valueMap))
            {
                return ret;
            }
            foreach (string entry in valueMap.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = entry.IndexOf('=');
                string key = pos < 0 ? entry : entry.Substring(0, pos);
                ret[key] = pos < 0 ? entry : entry.Substring(pos + 1);
            }
            return ret;
        }
    }
}
