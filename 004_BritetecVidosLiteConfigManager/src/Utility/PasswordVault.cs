/*
 * Remembered credentials of the
 * user, kept per purpose ("Remote Portal", "Add device to system", ...) and per user name, in the
 * file vault.dat of the per-user conf folder, encrypted for the current user (DPAPI; Mono keeps
 * the user's key in the user's profile). Get gives the credential set last for a purpose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Every public member locks s_lock. Get, GetAllDict and Set call EnsureInit, so the file is
    /// read on first use unless Init ran earlier. Each Set writes the whole vault back.
    /// </summary>
    public static class PasswordVault
    {
        private static readonly object s_lock = new object();
        // purpose -> user name -> password; the list keeps the order of the last Set per purpose
        private static Dictionary<string, List<KeyValuePair<string, string>>> s_entries;
        /// <summary>
        /// The same entropy goes to both Protect and Unprotect. Data protected with other entropy
        /// does not decrypt, and Init then starts with an empty vault.
        /// </summary>
        private static readonly byte[] s_entropy = Encoding.UTF8.GetBytes("PasswordVault");

        private static string VaultFile => Path.Combine(Britetec.VidosLite.Config.GetConfPathAppData(), "vault.dat");

        public static void Init()
        {
            lock (s_lock)
            {
                // The dictionary is replaced before reading. A missing or undecryptable file
                // therefore leaves an empty vault rather than null, and EnsureInit does not retry.
                s_entries = new Dictionary<string, List<KeyValuePair<string, string>>>();
                try
                {
                    if (!File.Exists(VaultFile))
                        return;
                    byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(VaultFile), s_entropy, DataProtectionScope.CurrentUser);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Encoding.UTF8.GetString(plain));
                    // The decrypted bytes are wiped once parsed, but the XML document and its
                    // strings still hold the text.
                    Array.Clear(plain, 0, plain.Length);
                    // Each element adds one entry in file order, and a missing attribute reads as
                    // an empty string. Because Save writes each purpose's list in order, the
                    // last-set order survives a reload.
                    foreach (XmlElement e in doc.DocumentElement.ChildNodes)
                        List(e.GetAttribute("purpose")).Add(new KeyValuePair<string, string>(e.GetAttribute("user"), e.GetAttribute("password")));
                }
                catch (Exception)
                {
                    // Any error drops the entries already read, so a partly bad file gives an
                    // empty vault.
                    s_entries.Clear();
                }
            }
        }

        public static NetworkCredential Get(string purpose)
        {
            lock (s_lock)
            {
                EnsureInit();
                // Looking up an unknown purpose adds an empty list for it. Save writes no element
                // for an empty list.
                List<KeyValuePair<string, string>> l = List(purpose);
                if (l.Count == 0)
                    return null;
                // The last entry is the one most recently Set for this purpose, because Set moves
                // a user to the end.
                KeyValuePair<string, string> last = l[l.Count - 1];
                return new NetworkCredential(last.Key, last.Value);
            }
        }

        public static Dictionary<string, NetworkCredential> GetAllDict(string purpose)
        {
            lock (s_lock)
            {
                EnsureInit();
                // Keyed by user name; since Set keeps one entry per name, each entry gives its own
                // key.
                Dictionary<string, NetworkCredential> d = new Dictionary<string, NetworkCredential>();
                foreach (KeyValuePair<string, string> kv in List(purpose))
                    d[kv.Key] = new NetworkCredential(kv.Key, kv.Value);
                return d;
            }
        }

        public static void Set(string purpose, NetworkCredential credential)
        {
            lock (s_lock)
            {
                EnsureInit();
                List<KeyValuePair<string, string>> l = List(purpose);
                // Removing and then appending makes this user the last entry. For example, [a, b]
                // followed by Set(a) becomes [b, a], and Get then returns a.
                l.RemoveAll(kv => kv.Key == credential.UserName);
                l.Add(new KeyValuePair<string, string>(credential.UserName, credential.Password));
                // Runs under the lock. If writing fails, the exception reaches the caller while
                // the in-memory change stays.
                Save();
            }
        }

        private static void EnsureInit()
        {
            // Called only inside s_lock blocks. Init takes the same lock again, which Monitor
            // allows on the owning thread.
            if (s_entries == null)
                Init();
        }

        private static List<KeyValuePair<string, string>> List(string purpose)
        {
            List<KeyValuePair<string, string>> l;
            if (!s_entries.TryGetValue(purpose, out l))
                s_entries[purpose] = l = new List<KeyValuePair<string, string>>();
            return l;
        }

        private static void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("vault");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> p in s_entries)
                foreach (KeyValuePair<string, string> kv in p.Value)
                {
                    XmlElement e = doc.CreateElement("entry");
                    e.SetAttribute("purpose", p.Key);
                    e.SetAttribute("user", kv.Key);
                    e.SetAttribute("password", kv.Value);
                    root.AppendChild(e);
                }
            // The clear text sits in a byte array so the finally block can wipe it, even when
            // writing fails.
            byte[] plain = Encoding.UTF8.GetBytes(doc.OuterXml);
            try
            {
                // Creates the conf folder when it is missing; an existing folder is left alone.
                Directory.CreateDirectory(Path.GetDirectoryName(VaultFile));
                File.WriteAllBytes(VaultFile, ProtectedData.Protect(plain, s_entropy, DataProtectionScope.CurrentUser));
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
            }
        }
    }
}
