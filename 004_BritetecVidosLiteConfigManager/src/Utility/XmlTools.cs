/*
 * Loads an XML file into a
 * document and reports a failure as text in the result instead of throwing; takes the namespace
 * declarations out of an XML fragment (RemoveXmlns) and indents XML text for display (TryFormatXml).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class XmlDocumentResult
    {
        public XmlDocument XmlDocument;
        public string Error = "";
    }

    public static class XmlTools
    {
        public static XmlDocumentResult GetXmlDocumentFromFile(string path, bool preserveWhitespace)
        {
            XmlDocumentResult result = new XmlDocumentResult { XmlDocument = new XmlDocument { PreserveWhitespace = preserveWhitespace } };
            try
            {
                result.XmlDocument.Load(path);
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Takes every xmlns:prefix="uri" declaration out of xml and adds uri -> prefix to
        /// namespaces (the first prefix of a uri stays).
        /// </summary>
        public static string RemoveXmlns(string xml, ref Dictionary<string, string> namespaces)
        {
            Dictionary<string, string> found = namespaces ?? new Dictionary<string, string>();
            string result = Regex.Replace(xml ?? string.Empty, @"\s+xmlns:([\w.-]+)\s*=\s*(""([^""]*)""|'([^']*)')", m =>
            {
                string uri = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                if (!found.ContainsKey(uri))
                    found.Add(uri, m.Groups[1].Value);
                return string.Empty;
            });
            namespaces = found;
            return result;
        }

        /// <summary>xml indented (attributes on their own lines when newLineOnAttributes); the text unchanged and error set when it is no XML.</summary>
        public static string TryFormatXml(string xml, out string error, bool newLineOnAttributes)
        {
            error = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                StringWriter sw = new StringWriter();
                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, NewLineOnAttributes = newLineOnAttributes, OmitXmlDeclaration = doc.FirstChild is not XmlDeclaration };
                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                    doc.Save(writer);
                return sw.ToString();
            }
            catch (XmlException ex)
            {
                error = ex.Message;
                return xml;
            }
        }
    }
}
