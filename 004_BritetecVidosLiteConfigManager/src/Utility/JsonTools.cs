/*
 * Converts a JSON string into an XmlDocument through the framework's JSON-to-XML reader, and
 * reports failures in the result's Error text instead of throwing.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class JsonTools
    {
        public class GetXmlDocumentResult
        {
            public XmlDocument XmlDocument;
            public string Error = "";
        }

        public static GetXmlDocumentResult GetXmlDocumentFromString(string jsonVal)
        {
            GetXmlDocumentResult res = new GetXmlDocumentResult()
            {
                XmlDocument = new XmlDocument()
            };

            // Null or empty input sets Error and returns an empty document, while "[]" returns an
            // empty document with no error.
            if (string.IsNullOrEmpty(jsonVal))
            {
                res.Error = "Value is NULL";
                return res;
            }

            if (jsonVal == "[]")
                return res;

            var bytes = ConvertArray.FromUnicodeString(jsonVal, true);
            try
            {
                // The reader presents the JSON as XML under a root element named root. It is
                // loaded into an XElement and its text is re-parsed into the XmlDocument;
                // Quotas.Max lifts the reader's size limits.
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
                {
                    var root = XElement.Load(reader);
                    res.XmlDocument.LoadXml(root.ToString());
                }
            }
            catch (Exception ex)
            {
                res.Error = ex.Message;
            }
            return res;
        }
    }
}
