/*
 * Converts a JSON string into an XmlDocument and returns it together with an error message instead
 * of throwing. Null or empty input sets Error. The literal "[]" returns an empty document with no
 * error. Any other text goes through the JSON-to-XML reader, and a parse failure leaves the
 * document empty with the exception message in Error.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;

namespace Britetec.VidosLite.ConfigManager
{
    public class JsonTools
    {
        /// <summary>
        /// Result holder for GetXmlDocumentFromString. Error stays "" on success, so callers should
        /// check Error rather than XmlDocument, which is never null.
        /// </summary>
        public class GetXmlDocumentResult
        {
            public XmlDocument XmlDocument;
            public string Error = "";
        }

        public static GetXmlDocumentResult GetXmlDocumentFromString(string jsonVal)
        {
            var params_result = new JsonTools.GetXmlDocumentResult();

            // The document is created before any early return, so every path hands back a usable,
            // possibly empty, document.
            params_result.XmlDocument = new XmlDocument();

            if (string.IsNullOrEmpty(jsonVal))
            {
                params_result.Error = "Value is NULL";
                return params_result;
            }

            // an empty JSON array yields an empty document
            if (jsonVal.Equals("[]"))
            {
                return params_result;
            }

            byte[] jsonBytes = ConvertArray.FromUnicodeString(jsonVal, true);

            string unused = string.Empty;
            try
            {
                // The JSON reader maps the JSON text onto an XML element tree with a root element,
                // and Max quotas lift the reader's size limits. The loaded element is then
                // re-parsed into the XmlDocument.
                using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(jsonBytes, XmlDictionaryReaderQuotas.Max))
                {
                    XElement xElement = XElement.Load(reader);
                    unused = xElement.ToString();
                    params_result.XmlDocument.LoadXml(xElement.ToString());
                }
            }
            catch (Exception exception)
            {
                params_result.Error = exception.Message;
            }

            return params_result;
        }

    }
}
