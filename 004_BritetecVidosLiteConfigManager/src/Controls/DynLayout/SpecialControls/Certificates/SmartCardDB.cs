/*
 * Looks up PKCS#11 library paths for a smart card by its answer-to-reset, using an XML database
 * that is read once from the crypto configuration file. Instance loads the file on first use. Each
 * token element becomes a SmartCardEntry holding an ATR, an optional mask, a name and library
 * lists, and each lib element becomes a Pkcs11Entry. GetPkcs11LibsByAtr strips the given ATR down
 * to hex digits and tests it against every token with a masked byte comparison. It collects the
 * matching tokens' PKCS#11 paths, expanding %ProgramFiles% into both Program Files folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    public class SmartCardDB
    {
        private class SmartCardEntry
        {
            /// <summary>
            /// Holds letters only; digits are accepted separately through Char.IsDigit.
            /// </summary>
            private static char[] hexChars = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F' };

            private const string sTOKEN = "token";
            private const string sATR = "atr";
            private const string sATRMASK = "atrmask";
            private const string sNAME = "name";
            private const string sMINIDRIVER = "minidriver";
            private const string sPKCS11 = "pkcs11";

            /// <summary>
            /// The parsed bytes stay empty when the attribute is absent or not pure hex, and an
            /// entry with an empty ATR never matches.
            /// </summary>
            public byte[] m_ATR = new byte[0];
            public byte[] m_ATRMask = new byte[0];

            public string ATR
            {
                set
                {
                    // A value containing any non-hex character is ignored entirely, and the
                    // previous bytes are kept.
                    bool ok = value.All(c => Char.IsDigit(c)
                        || hexChars.Contains(c));

                    if (!ok) return;
                    m_ATR = GetByteArray(value);
                }
            }
            public string ATRMask
            {
                set
                {
                    bool ok = value.All(c => Char.IsDigit(c)
                        || hexChars.Contains(c));

                    if (!ok) return;
                    m_ATRMask = GetByteArray(value);
                }
            }

            /// <summary>
            /// Reads the string two characters at a time, so abc gives the single byte 0xab and the
            /// odd last character is dropped. If any pair fails to parse, the whole result is
            /// empty.
            /// </summary>
            private byte[] GetByteArray(string hexString)
            {
                string g = hexString.ToLower();
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < g.Length - 1; i += 2)
                {
                    byte b = 0;
                    if (!byte.TryParse(g.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null, out b))
                    {
                        bytes.Clear();
                        break;
                    }
                    bytes.Add(b);
                }
                return bytes.ToArray();
            }

            public string Name = string.Empty;

            public List<string> Minidrivers = new List<string>();

            public List<string> Pkcs11 = new List<string>();

            public SmartCardEntry(XmlElement element)
            {
                if (element == null) { return; }
                // Only an element named token, in any letter case, is read; any other element
                // leaves an entry with no ATR, which cannot match.
                if (element.LocalName.ToLower() != SmartCardEntry.sTOKEN) { return; }
                if (element.HasAttribute(SmartCardEntry.sATR))
                {
                    ATR = element.GetAttribute(SmartCardEntry.sATR);
                }
                if (element.HasAttribute(SmartCardEntry.sATRMASK))
                {
                    ATRMask = element.GetAttribute(SmartCardEntry.sATRMASK);
                }
                if (element.HasAttribute(SmartCardEntry.sNAME))
                {
                    Name = element.GetAttribute(SmartCardEntry.sNAME);
                }

                // SelectNodes with a bare name finds direct child elements only; in both lists,
                // empty texts and repeated values are skipped.
                var minis = element.SelectNodes(SmartCardEntry.sMINIDRIVER);

                foreach (var d in element.SelectNodes(SmartCardEntry.sPKCS11))
                {
                    XmlElement e = d as XmlElement;
                    if (e != null)
                    {
                        string lib = e.InnerText;
                        if (!string.IsNullOrEmpty(lib))
                        {
                            if (!Pkcs11.Contains(lib))
                            {
                                Pkcs11.Add(lib);
                            }
                        }
                    }
                }

                foreach (var d in minis)
                {
                    XmlElement e = d as XmlElement;
                    if (e != null)
                    {
                        string minidriver = e.InnerText;
                        if (!string.IsNullOrEmpty(minidriver))
                        {
                            if (!Minidrivers.Contains(minidriver))
                            {
                                Minidrivers.Add(minidriver);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Both ATRs must parse to the same non-zero length. Each byte covered by the mask is
            /// ANDed with it on both sides before comparing, and bytes beyond the mask's length
            /// must be equal. With a stored ATR of 3B 8F, a mask of FF F0 and an input of 3B 8A,
            /// the second bytes both become 80, so the card matches.
            /// </summary>
            public bool ATRMatches(string atr)
            {
                var parsedATR = GetByteArray(atr);
                if(m_ATR.Length == 0 || parsedATR.Length == 0) { return false; }
                if(m_ATR.Length != parsedATR.Length) { return false; }

                bool ok = true;

                for(int i = 0; i < parsedATR.Length;i++)
                {
                    byte a = m_ATR[i];
                    byte b = parsedATR[i];

                    if(i < m_ATRMask.Length)
                    {
                        a &= m_ATRMask[i];
                        b &= m_ATRMask[i];
                    }
                    // The first byte that differs ends the loop, and the method returns false.
                    if(a != b) { ok = false; break; }
                }
                return ok;
            }
        }

        private class Pkcs11Entry
        {
            private const string sNAME = "name";
            private const string sLIB = "lib";
            private const string sDLL = "dll";

            public string Name = string.Empty;

            public List<string> DLLs = new List<string>();

            /// <summary>
            /// Built the same way as a token entry: only an element named lib is read, and its dll
            /// children are collected without empty values or repeats.
            /// </summary>
            public Pkcs11Entry(XmlElement element)
            {
                if (element == null) { return; }
                if (element.LocalName.ToLower() != Pkcs11Entry.sLIB) { return; }
                if (element.HasAttribute(Pkcs11Entry.sNAME))
                {
                    Name = element.GetAttribute(Pkcs11Entry.sNAME);
                }

                foreach (var d in element.SelectNodes(sDLL))
                {
                    XmlElement e = d as XmlElement;

                    if(e != null)
                    {
                        string dll = e.InnerText;
                        if(!string.IsNullOrEmpty(dll))
                        {
                            if(!DLLs.Contains(dll))
                            {
                                DLLs.Add(dll);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Placeholder that may appear in configured library paths; it is replaced with real
        /// folders at lookup time.
        /// </summary>
        private const string programFiles = "%ProgramFiles%";

        private static char[] hexChars = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F' };

        #region Singleton
        static SmartCardDB s_instance = null;
        /// <summary>
        /// Created on first access from the crypto configuration path. Later calls return the same
        /// object, which is an empty one if the file was absent or unreadable.
        /// </summary>
        public static SmartCardDB Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new SmartCardDB(Config.GetConfigFileFullName(Config.ConfigFile.Crypto));
                }
                return s_instance;
            }
        }
        #endregion

        /// <summary>
        /// Filled once by the constructor and only read afterwards.
        /// </summary>
        List<SmartCardEntry> SmartCards = new List<SmartCardEntry>();
        List<Pkcs11Entry> Pkcs11Libs = new List<Pkcs11Entry>();

        private SmartCardDB(string path)
        {
            // When the file is absent, both lists stay empty, so every lookup returns an empty
            // list.
            if (!File.Exists(path)) { return; }

            XmlDocument document = new XmlDocument();
            try
            {
                // A load error is swallowed; the document then stays empty, and the queries below
                // find nothing.
                document.Load(path);
            }
            catch { }

            // The .//lib and .//token queries find matching elements at any depth in the document.
            System.Xml.XmlNodeList libs = document.SelectNodes(".//lib");

            foreach (var c in document.SelectNodes(".//token"))
            {
                XmlElement e = c as XmlElement;
                if (e != null)
                {
                    SmartCards.Add(new SmartCardEntry(e));
                }
            }

            foreach (var c in libs)
            {
                XmlElement e = c as XmlElement;
                if (e != null)
                {
                    Pkcs11Libs.Add(new Pkcs11Entry(e));
                }
            }
        }

        public List<string> GetPkcs11LibsByAtr(string atr)
        {
            // Characters that are not hex, such as spaces or colons, are dropped, so 3B 8F:80
            // becomes 3B8F80 before matching.
            string hexCode = new String(atr.Where(c =>
              Char.IsDigit(c) || hexChars.Contains(c)
            ).ToArray());

            List<string> ret = new List<string>();
            foreach (var x in SmartCards)
            {
                if (!x.ATRMatches(hexCode)) { continue; }

                // Every matching token adds all of its paths, so the result can hold repeats when
                // several tokens match.
                foreach (string pkc in x.Pkcs11)
                {
                    // A path containing the placeholder yields two candidates: first the 32-bit
                    // Program Files folder, then the folder that Environment reports as
                    // ProgramFiles.
                    if(pkc.Contains(programFiles))
                    {
                        ret.Add(pkc.Replace(programFiles, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)));
                        ret.Add(pkc.Replace(programFiles, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
                    }
                    else
                    {
                        ret.Add(pkc);
                    }
                }
            }
            return ret;
             
        }

    }
}
