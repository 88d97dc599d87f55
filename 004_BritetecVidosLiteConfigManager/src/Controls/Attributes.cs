/*
 * The attribute bag of a layout node
 * (every XML attribute of the node, name -> text) and its concrete class. Controls read it with
 * TryGetValue/ContainsKey/indexer; Get returns an empty text for a missing name (callers split, measure
 * and look it up without a null check).
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface Attributes : IDictionary<string, string>
    {
        string Get(string name);
    }

    public class AttributesClass : Dictionary<string, string>, Attributes
    {
        public AttributesClass()
        {
        }

        public AttributesClass(IDictionary<string, string> attributes)
            : base(attributes ?? new Dictionary<string, string>())
        {
        }

        public string Get(string name)
        {
            string val;
            return TryGetValue(name, out val) ? val : string.Empty;
        }
    }
}
