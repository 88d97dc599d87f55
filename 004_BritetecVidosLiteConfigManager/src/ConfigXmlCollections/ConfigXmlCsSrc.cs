/*
 * One hook method of a layout
 * node. SourceCode is the method as written in the layout, renamed to HK_<HK>__<name>; HK is the
 * SHA1 (hex) of the node's AbsoluteCID and the method name, "<AbsoluteCID>::<name>".
 */
using System.Security.Cryptography;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlCsSrc
    {
        public string HK { get; }
        public string SourceCode { get; }
        public string MethodName { get; }

        public ConfigXmlCsSrc(string absoluteCID, string methodName, string sourceCode)
        {
            MethodName = methodName;
            HK = ComputeHK(absoluteCID, methodName);
            int pos = sourceCode.IndexOf(" " + methodName + "(");
            SourceCode = sourceCode.Substring(0, pos + 1) + "HK_" + HK + "__" + sourceCode.Substring(pos + 1);
        }

        /// <summary>Name of the generated method, HK_&lt;HK&gt;__&lt;name&gt;.</summary>
        public string GeneratedName
        {
            get { return "HK_" + HK + "__" + MethodName; }
        }

        public static string ComputeHK(string absoluteCID, string methodName)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(absoluteCID + "::" + methodName));
                var sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
