/*
 * Marks a property of a data-access
 * class with the XPath of its value below the XML element of the row (e.g. "@id", "name"). A column
 * that carries credentials (the device URL) is kept encrypted in the database: GetXMLValue gives
 * the plain text for the XML, GetDBValue the stored form.
 */
using System;

namespace Britetec.SystemData.SQL.DAO
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XPathAttribute : Attribute
    {
        public string XPath { get; private set; }
        public bool Encrypted { get; private set; }

        public XPathAttribute(string xpath, bool encrypted = false)
        {
            XPath = xpath;
            Encrypted = encrypted;
        }

        public string GetXMLValue(object value, Encryption key)
        {
            if (value == null) return null;
            string text = value.ToString();
            if (Encrypted && key != null && !String.IsNullOrEmpty(text)) return key.Decrypt(text, System.Text.Encoding.Unicode, false);
            return text;
        }

        public string GetDBValue(string value, Encryption key)
        {
            if (Encrypted && key != null && !String.IsNullOrEmpty(value)) return key.EncryptToBase64(value, System.Text.Encoding.Unicode, false);
            return value;
        }
    }
}
