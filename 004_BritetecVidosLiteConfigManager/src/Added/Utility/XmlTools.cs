/*
 * Written for this build (the first commit uses it and lacks it): loads an XML file into a
 * document and reports a failure as text in the result instead of throwing.
 */
using System;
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
    }
}
