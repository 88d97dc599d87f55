/*
 * Stores a dictionary in XML as a flat list of Entry elements, each with a Key and a Value child
 * whose contents come from an XmlSerializer built for the key or value type. WriteXml writes only
 * the entries and leaves the enclosing element to its caller. ReadXml consumes the enclosing
 * element and everything inside it, merging into whatever the dictionary already holds. TryRead
 * loads a whole dictionary from a file through MetaData.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Xml.Schema;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    [Serializable]
    public class ConfigDict<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable, IReflectionAware
    {
        /// <summary>
        /// Element names shared by ReadXml and WriteXml, so renaming one stops files written with
        /// the old name from being read.
        /// </summary>
        private const string NodeName = "Entry";
        private const String Key = "Key";
        private const String Value = "Value";

        #region IXmlSerializable Members

        /// <summary>
        /// All pass straight to Dictionary; a comparer such as StringComparer.OrdinalIgnoreCase
        /// would make "A" and "a" one key, also when ReadXml merges entries.
        /// </summary>
        public ConfigDict() : base() { }
        public ConfigDict(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
        public ConfigDict(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer) { }
        public ConfigDict(IEqualityComparer<TKey> comparer) : base(comparer) { }
        public ConfigDict(int capacity) : base(capacity) { }
        public ConfigDict(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer) { }

        public XmlSchema GetSchema() { return (null); }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty element such as <Entries/> has no end tag, so it is stepped over and the
            // dictionary is left unchanged.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty) { return; }
            // Each pass consumes one Entry, and MoveToContent skips whitespace so this test next
            // sees either an Entry start or the closing tag.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                try {
                    reader.ReadStartElement(NodeName);

                    // The catch blocks swallow deserialization errors, so a bad Key or Value falls
                    // back to these defaults and the loop carries on.
                    TKey key = default(TKey);
                    TValue value = default(TValue);
                    try {
                        reader.ReadStartElement(Key);
                        key = (TKey)(keySerializer.Deserialize(reader));
                    }
                    catch {
                        // ignored
                    } finally {
                        reader.ReadEndElement();
                    }

                    try {
                        reader.ReadStartElement(Value);
                        value = (TValue)(valueSerializer.Deserialize(reader));
                    }
                    catch {
                        // ignored
                    } finally {
                        reader.ReadEndElement();
                        // Null keys or values are dropped; for value types the check always
                        // passes, so a failed read stores the default. A repeated key replaces the
                        // earlier value.
                        if (key != null && value != null) {
                            if (!ContainsKey(key)) {
                                Add(key, value);
                            }
                            else {
                                this[key] = value;
                            }
                        }
                    }
                } catch {
                    //IGNORE
                }
                finally
                {
                    reader.ReadEndElement();
                    reader.MoveToContent();
                }
            }
            // Read End Element to close Read of List
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> entry in this) {
                writer.WriteStartElement(NodeName);
                Write(writer, Key, keySerializer, entry.Key);
                Write(writer, Value, valueSerializer, entry.Value);
                writer.WriteEndElement();
            }
        }

        private void Write(XmlWriter writer, string nodeName, XmlSerializer serialzer, object val)
        {
            string str = val as string;
            writer.WriteStartElement(nodeName);
            serialzer.Serialize(writer, val);
            writer.WriteEndElement();
        }

        public static bool TryRead(string fileName, out ConfigDict<TKey, TValue> dict) {
            return MetaData.TryReadFromXml<ConfigDict<TKey, TValue>>(fileName, out dict);
        }

        #endregion
    }
}
