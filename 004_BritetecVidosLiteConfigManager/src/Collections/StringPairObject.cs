/*
 * A name/value pair of strings
 * (HTTP headers, ONVIF operation parameters, value-map entries).
 */
namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class StringPairObject
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public StringPairObject(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
