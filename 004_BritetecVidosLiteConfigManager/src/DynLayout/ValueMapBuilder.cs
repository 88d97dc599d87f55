/*
 * Builds a value map of the form "key=val|key=val", adding the separator only between items. Value
 * produces the string on each read. GetFirstKey returns the key of the first item, so "a=1|b=2"
 * gives "a", an item without "=" gives the whole item, and null or empty input gives "".
 */
using System.Text;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class ValueMapBuilder
    {
        public string Value => m_valMap.ToString();

        private readonly StringBuilder m_valMap = new StringBuilder();

        public ValueMapBuilder()
        {
        }

        public void AddItem(string key, string val)
        {
            if (m_valMap.Length > 0)
                m_valMap.Append("|");
            m_valMap.Append(key + "=" + val);
        }

        public void AddItem(string keyAndVal)
        {
            if (m_valMap.Length > 0)
                m_valMap.Append("|");
            m_valMap.Append(keyAndVal);
        }

        public static string GetFirstKey(string valueMap)
        {
            if (string.IsNullOrEmpty(valueMap))
                return "";
            string[] items = valueMap.Split("|".ToCharArray());
            if (items.Length == 0)
                return "";
            string[] keyToVal = items[0].Split("=".ToCharArray());
            if (keyToVal.Length == 0)
                return "";
            return keyToVal[0];
        }
    }
}
