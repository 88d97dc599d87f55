/*
 * The web proxy the program's HTTP
 * clients use, built from the settings /config/ConfigManager/NetworkProxy/*. Settings hands every
 * change of those entries to OnProxyConfigChanged. Mode 0: no proxy; 1 (default): the system's
 * proxy settings; 2: the proxy HTTPProxy:HTTPProxyPort with the HTTPProxyExceptions (separated by
 * ';') bypassed and, when HTTPProxyUser is set, its credentials; other modes use the system's
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ProxyConfig
    {
        private static readonly ProxyConfig s_instance = new ProxyConfig();
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private IWebProxy m_proxy;

        public static ProxyConfig Instance => s_instance;

        public IWebProxy Proxy
        {
            get
            {
                lock (m_values)
                    return m_proxy ?? (m_proxy = Build());
            }
        }

        public void OnProxyConfigChanged(string path, object value)
        {
            lock (m_values)
            {
                m_values[path.Substring(path.LastIndexOf('/') + 1)] = value?.ToString() ?? string.Empty;
                m_proxy = null;
            }
        }

        private string Value(string name, string def)
        {
            string v;
            return m_values.TryGetValue(name, out v) ? v : def;
        }

        private IWebProxy Build()
        {
            switch (GuardedConvert.ToInt32(Value("Mode", "1")))
            {
                case 0:
                    return new WebProxy();
                case 2:
                    string host = Value("HTTPProxy", "");
                    if (host.Length == 0)
                        return new WebProxy();
                    int port = GuardedConvert.ToInt32(Value("HTTPProxyPort", "8080"));
                    string[] bypass = Value("HTTPProxyExceptions", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    WebProxy proxy = new WebProxy(host, port) { BypassProxyOnLocal = true };
                    List<string> list = new List<string>();
                    foreach (string b in bypass)
                        list.Add(System.Text.RegularExpressions.Regex.Escape(b.Trim()).Replace(@"\*", ".*"));
                    proxy.BypassList = list.ToArray();
                    string user = Value("HTTPProxyUser", "");
                    if (user.Length > 0)
                        proxy.Credentials = new NetworkCredential(user, Value("HTTPProxyPass", ""), Value("HTTPProxyDomian", ""));
                    return proxy;
                default:
                    return WebRequest.GetSystemWebProxy();
            }
        }
    }
}
