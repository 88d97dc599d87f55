// Stand-in for networked RCP+ video devices: one device. Its values (keyed by tag, data type and num) are
// seeded from a data file; reads answer stored values, writes are stored and pushed to every session as a
// value-change message; unknown values answer status 0x40; without a valid login only the public values
// (ping, versions, type ids, name) are readable, the rest answer 0xA0. Reboot and defaults writes drop every session and
// the device is away for a while (defaults also bring back the data file's values); an LED blink write is held
// (a read of its tag answers it); an uploaded certificate joins the certificate list; a user written joins the user list;
// the VCA profile store takes the video input's profile name, alarm mask and alarm aggregation time into the stored
// profile; a video input's analytics plug-in id
// written (IP_VIDEO_INPUT_VCA_DLL_NAME) is the plug-in its profile runs from then on; between a start and a stop of a VCA
// profile's editing a video input's writes are that profile's values, which the tagged-config read answers for the
// profile and tag its request names (a profile's alarm mask is one value: tag 2 of its tagged configuration); a write
// of a tag the data file names in @rebootOnWrite restarts the device; a write of a tag named in @messageOnWrite is followed
// by a message of the value of the tag it names; a read of a tag/num named in @joinedRead answers
// the values at the nums below it joined; a value of a tag named in @keyedValues is a list of entries keyed by their
// first u16, read and written one entry at a time; a VCA profile lock (start, continue, stop) is held per video input; a
// write of a tag named in @printWrites is printed with its bytes; a read whose request payload the data file names
// (OPCODE/num/qPAYLOAD) answers the value held for that payload. A write's reply carries the written value; a BiCom command
// gets BiCom's error reply.
// A device whose data file answers the configuration server's login (RCP_CONNECTION_LOGIN) holds the system database
// (<system/>, in memory): a config set (wide strings XPath and value, "<delete>" removes) changes it and is pushed to
// every session as a config-changed message; a config subscribe is answered with the whole database as one such message.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace RcppDeviceStandIn
{
    internal sealed class StandInDevice
    {
        internal const ushort StatusOk = 0, StatusNotRegistered = 0x20, StatusUnknownCommand = 0x40, StatusAuthLevel = 0xA0;
        private static readonly uint[] RebootOpCodes = { 0x08110031, 0x08110131 };
        private static readonly uint[] DefaultsOpCodes = { 0x093D0031, 0x09A00031, 0xE2500031 };
        private static readonly uint[] PublicTags = { 0x09E3, 0xD010, 0x002E, 0x002F, 0x0024, 0xF209 };
        private const uint LedBlinkOpCode = 0x013D0031, CertificateListOpCode = 0x0BEB0C30, CapabilitiesOpCode = 0x0B600C30;
        private const uint UserSettingsTag = 0x0BDA, UserListOpCode = 0x0BDC0C30;
        private const uint VcaProfileOpCode = 0x0A420C30, VcaAlarmMaskOpCode = 0x0A230C30, VcaStoreOpCode = 0xF1BC0831;
        /// <summary>The tags of a VCA profile's tagged configuration that the profile store takes from the video input's values: name, alarm mask, alarm aggregation time.</summary>
        private static readonly Dictionary<int, uint> StoredProfileTags = new Dictionary<int, uint> { { 1, 0x0A401430 }, { 2, VcaAlarmMaskOpCode }, { 5, 0x0BA70C30 } };
        private const uint VcaPluginOpCode = (uint)OpCode.IP_VIDEO_INPUT_VCA_DLL_NAME;
        private const uint StartEditingOpCode = 0x0A380831, StopEditingOpCode = 0x0A390831, TaggedConfigOpCode = 0x0A420C30;
        private const uint BiComOpCode = (uint)OpCode.WriteString;
        private const uint ConfigSetOpCode = (uint)OpCode.RCP_CONFIG_SET, ConfigChangedOpCode = (uint)OpCode.RCP_CONFIG_CHANGED_EVENT;
        private const uint ConfigSubscribeOpCode = (uint)OpCode.RCP_CONFIG_SUBSCRIBE, ConfigUnsubscribeOpCode = (uint)OpCode.RCP_CONFIG_UNSUBSCRIBE;
        private const uint VcaLockStartOpCode = (uint)OpCode.VCA_Start, VcaLockContinueOpCode = (uint)OpCode.VCA_Continue, VcaLockStopOpCode = (uint)OpCode.VCA_Stop;

        private readonly string m_file;
        private readonly Dictionary<string, string> m_settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_xml = new Dictionary<string, string>();
        /// <summary>The documents the web server holds, by path (GET answers them, PUT and POST replace them).</summary>
        internal readonly ConcurrentDictionary<string, string> Documents = new ConcurrentDictionary<string, string>();
        private Dictionary<ulong, byte[]> m_seed = new Dictionary<ulong, byte[]>();
        private ConcurrentDictionary<ulong, byte[]> m_values = new ConcurrentDictionary<ulong, byte[]>();
        /// <summary>The values of VCA profiles, by video input, profile and tag ("num/profile/tag"), and the profile each video input edits.</summary>
        private readonly ConcurrentDictionary<string, byte[]> m_profileValues = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<ushort, ulong> m_editedProfile = new ConcurrentDictionary<ushort, ulong>();
        /// <summary>The answers to reads naming a request payload, by value and payload ("key/PAYLOAD", hex).</summary>
        private readonly Dictionary<string, byte[]> m_payloadValues = new Dictionary<string, byte[]>();
        /// <summary>The VCA profile each video input's analytics lock holds.</summary>
        private readonly ConcurrentDictionary<ushort, ulong> m_vcaLocks = new ConcurrentDictionary<ushort, ulong>();
        private readonly ConcurrentDictionary<Session, bool> m_sessions = new ConcurrentDictionary<Session, bool>();
        /// <summary>The system database of a configuration server (null for other devices).</summary>
        private System.Xml.XmlDocument m_store;
        private TcpListener m_listener;
        private HttpFront m_http;

        internal int RcpPort { get; }
        internal int HttpPort { get; }
        internal bool Rebooting { get; private set; }
        internal string Name => GetString((uint)OpCode.DeviceName) ?? Path.GetFileNameWithoutExtension(m_file);

        private sealed class Session
        {
            internal TcpClient Tcp;
            internal NetworkStream Stream;
            internal int Level;
        }

        internal StandInDevice(string file, int rcpPort, int httpPort)
        {
            m_file = file;
            RcpPort = rcpPort;
            HttpPort = httpPort;
            Load();
        }

        #region data file

        private void Load()
        {
            int lineNo = 0;
            foreach (var raw in File.ReadAllLines(m_file))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (eq < 0) throw new FormatException(m_file + ":" + lineNo + ": missing '='");
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                if (key.StartsWith("@http:")) Documents[key.Substring(6).ToLowerInvariant()] = value;
                else if (key.StartsWith("@xml.")) m_xml[key.Substring(5)] = value;
                else if (key.StartsWith("@")) m_settings[key.Substring(1)] = value;
                else
                {
                    ushort num = 0;
                    int slash = key.IndexOf('/');
                    int profile = key.IndexOf("/p");
                    if (profile >= 0)
                    {
                        // a value of a VCA profile: OPCODE/num/pPROFILE
                        uint profileOp = ParseOpCode(key.Substring(0, slash).Trim());
                        m_profileValues[ProfileKey(ushort.Parse(key.Substring(slash + 1, profile - slash - 1)), ulong.Parse(key.Substring(profile + 2)), profileOp >> 16)] = Encode(profileOp, value);
                        continue;
                    }
                    int query = key.IndexOf("/q");
                    if (query >= 0)
                    {
                        // the answer to a read whose request payload is PAYLOAD (hex): OPCODE/num/qPAYLOAD
                        uint queryOp = ParseOpCode(key.Substring(0, slash).Trim());
                        m_payloadValues[Key(queryOp, ushort.Parse(key.Substring(slash + 1, query - slash - 1))) + "/" + key.Substring(query + 2).ToUpperInvariant()] = Encode(queryOp, value);
                        continue;
                    }
                    if (slash >= 0)
                    {
                        num = ushort.Parse(key.Substring(slash + 1));
                        key = key.Substring(0, slash).Trim();
                    }
                    uint op = ParseOpCode(key);
                    m_seed[Key(op, num)] = Encode(op, value);
                }
            }
            // the device's capabilities (CONF_DEVICE_CAPABILITIES) are the ones its discovery reply carries, where the data file has them
            if (m_xml.TryGetValue("deviceCapabilities", out var capabilities))
                m_seed[Key(CapabilitiesOpCode, 0)] = ParseHex(capabilities);
            // the device's own HTTP port is one of its values (the client finds upload.htm by it)
            m_seed[Key((uint)OpCodes.CFG_HTTP_PORT, 0)] = BigEndian((ulong)HttpPort, 2);
            m_values = new ConcurrentDictionary<ulong, byte[]>(m_seed);
            if (m_seed.ContainsKey(Key((uint)OpCode.RCP_CONNECTION_LOGIN, 0)))
            {
                m_store = new System.Xml.XmlDocument();
                m_store.AppendChild(m_store.CreateElement("system"));
            }
        }

        internal static uint ParseOpCode(string name)
        {
            if (name.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return Convert.ToUInt32(name.Substring(2), 16);
            int dot = name.LastIndexOf('.');
            if (dot < 0) return (uint)(OpCode)Enum.Parse(typeof(OpCode), name);
            // a constant of a holder class, e.g. RcppCommands.ConfUploadProgressUpdate
            var field = typeof(RcppCommands).Assembly.GetTypes().Where(t => t.Name == name.Substring(0, dot))
                .Select(t => t.GetField(name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                .First(f => f != null);
            return Convert.ToUInt32(field.GetValue(null));
        }

        private static string ProfileKey(ushort num, ulong profile, uint tag)
        {
            return num + "/" + profile + "/" + tag;
        }

        private bool Keyed(uint op)
        {
            return Setting("keyedValues").Split(' ').Contains((op >> 16).ToString("X4"));
        }

        private static IEnumerable<byte[]> Entries(byte[] list)
        {
            return Enumerable.Range(0, list.Length / 4).Select(i => list.Skip(i * 4).Take(4).ToArray());
        }

        private static ulong Key(uint op, ushort num)
        {
            // tag and data type; read and write opcodes of one value share the key
            return ((ulong)(op >> 8) << 16) | num;
        }

        internal static byte[] Encode(uint op, string text)
        {
            // a value of any type may be given as its bytes, "hex:" and hex digits
            if (text.StartsWith("hex:")) return ParseHex(text.Substring(4));
            switch ((op >> 8) & 0xFF)
            {
                case 0x00: return new[] { (byte)(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) };
                case 0x01: return BigEndian(ParseNumber(text), 1);
                case 0x02: return BigEndian(ParseNumber(text), 2);
                case 0x04:
                case 0x08: return BigEndian(ParseNumber(text), 4);
                case 0x10: return Encoding.UTF8.GetBytes(text + "\0");
                case 0x14: return Encoding.BigEndianUnicode.GetBytes(text + "\0");
                default: return text.StartsWith("\"") ? Encoding.UTF8.GetBytes(text.Trim('"') + "\0") : ParseHex(text);
            }
        }

        internal static byte[] ParseHex(string text)
        {
            text = text.Replace(" ", "").Replace("-", "").Replace(":", "");
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
            var b = new byte[text.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
            return b;
        }

        private static ulong ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt64(text.Substring(2), 16) : (ulong)long.Parse(text);
        }

        private static ulong ToNumber(byte[] bigEndian)
        {
            return (bigEndian ?? new byte[0]).Aggregate(0UL, (v, b) => (v << 8) | b);
        }

        internal static byte[] BigEndian(ulong v, int size)
        {
            var b = new byte[size];
            for (int i = size - 1; i >= 0; i--, v >>= 8) b[i] = (byte)v;
            return b;
        }

        internal string Setting(string name, string fallback = "")
        {
            return m_settings.TryGetValue(name, out var v) ? v : fallback;
        }

        internal string GetString(uint op, ushort num = 0)
        {
            if (!m_values.TryGetValue(Key(op, num), out var b)) return null;
            return ((op >> 8) & 0xFF) == 0x14 ? Encoding.BigEndianUnicode.GetString(b).TrimEnd('\0') : Encoding.UTF8.GetString(b).TrimEnd('\0');
        }

        internal string DiscoveryXml()
        {
            var fields = new Dictionary<string, string>(m_xml)
            {
                ["unitIPAddress"] = "127.0.0.1",
                ["RCPPort"] = RcpPort.ToString(),
                ["unitName"] = Name,
                // the discovery reply's serialNumber field carries the hardware and software versions ("HHHHHHHH SSSSSSSS")
                ["serialNumber"] = GetString((uint)OpCode.DeviceHardwareVersion) + " " + GetString((uint)OpCode.DeviceSoftwareVersion)
            };
            if (!fields.ContainsKey("HTTPPort")) fields["HTTPPort"] = "0";
            else if (fields["HTTPPort"] == "auto") fields["HTTPPort"] = HttpPort.ToString();
            var sb = new StringBuilder("<root><device>");
            foreach (var f in fields) sb.Append('<').Append(f.Key).Append('>').Append(SecurityElementEscape(f.Value)).Append("</").Append(f.Key).Append('>');
            return sb.Append("</device></root>").ToString();
        }

        internal static string SecurityElementEscape(string s)
        {
            return System.Security.SecurityElement.Escape(s);
        }

        #endregion

        #region value rules

        internal int Login(string user, string password)
        {
            string pw = Setting("password");
            if (pw.Length == 0) return 2;
            return user == Setting("user", "service") && password == pw ? 2 : 0;
        }

        /// <summary>Runs one request; returns the status and sets the reply payload.</summary>
        internal ushort Execute(uint op, ushort num, byte[] payload, int level, out byte[] reply)
        {
            reply = new byte[0];
            bool write = (op & 1) == 1;
            if (level == 0 && (write || !PublicTags.Contains(op >> 16))) return StatusAuthLevel;
            if (op == VcaLockStartOpCode || op == VcaLockContinueOpCode || op == VcaLockStopOpCode) return VcaLock(op, num, payload);
            if (m_store != null && (op == ConfigSubscribeOpCode || op == ConfigUnsubscribeOpCode)) return StatusOk;
            if (m_store != null && op == ConfigSetOpCode) return SetConfig(payload);
            // the BiCom pipe reaches no camera head: a BiCom command is answered with BiCom's error reply (its address
            // bytes, operation 0, error code 1)
            if (op == BiComOpCode && payload != null && payload.Length >= 5)
            {
                reply = payload.Take(payload[0] >= 0x80 ? 5 : 4).Concat(new byte[] { 0, 1 }).ToArray();
                return StatusOk;
            }
            if (write)
            {
                if (RebootOpCodes.Contains(op))
                {
                    Reboot();
                    return StatusOk;
                }
                if (DefaultsOpCodes.Contains(op))
                {
                    m_values = new ConcurrentDictionary<ulong, byte[]>(m_seed);
                    Reboot();
                    return StatusOk;
                }
                if (op == StartEditingOpCode || op == StopEditingOpCode)
                {
                    if (op == StartEditingOpCode) m_editedProfile[num] = ToNumber(payload);
                    else m_editedProfile.TryRemove(num, out _);
                    return StatusOk;
                }
                if (m_editedProfile.TryGetValue(num, out ulong edited))
                {
                    // the profile's alarm mask (u32 profile, u16 tag, u16 0, mask) is tag 2 of its tagged configuration
                    if (op >> 16 == VcaAlarmMaskOpCode >> 16 && payload != null && payload.Length > 8)
                        payload = StoreProfileMask(num, edited, payload.Skip(8).ToArray());
                    else
                        m_profileValues[ProfileKey(num, edited, op >> 16)] = payload ?? new byte[0];
                    // a value the video input holds too follows the edit, and the profile store still takes the mask
                    if (!m_values.ContainsKey(Key(op, num)) && op != VcaStoreOpCode)
                        return StatusOk;
                }
                ulong key = Key(op, num);
                if (op == LedBlinkOpCode)
                {
                    // the LED blinks; a read of the same tag answers the last blink command
                    Console.WriteLine("{0}: power LED blinks", Name);
                    m_values[key] = payload ?? new byte[0];
                    return StatusOk;
                }
                if (!m_values.ContainsKey(key) && !m_values.Keys.Any(k => (k >> 16) == (key >> 16)))
                    return StatusUnknownCommand;
                // a write of a keyed value (@keyedValues) replaces the entry of its key in the list; a link of 0 takes the
                // entry away (a read answers none)
                if (Keyed(op) && payload != null && payload.Length == 4)
                    payload = Entries(m_values.TryGetValue(key, out var list) ? list : new byte[0]).Where(e => e[0] != payload[0] || e[1] != payload[1])
                        .Concat(payload[2] == 0 && payload[3] == 0 ? new byte[0][] : new[] { payload }).SelectMany(e => e).ToArray();
                m_values[key] = payload ?? new byte[0];
                Publish((op & 0xFFFFFF00) | 0x30, num, payload);
                if (op >> 16 == UserSettingsTag) AddUser(payload);
                if (op == VcaStoreOpCode) StoreVcaProfile(num, payload);
                if (op == VcaPluginOpCode) LoadVcaPlugin(num, payload);
                // writes of the tags named in @printWrites (hex) are printed with their bytes
                if (Setting("printWrites").Split(' ').Contains((op >> 16).ToString("X4")))
                    Console.WriteLine("{0}: 0x{1:X8}/{2} received {3} bytes: {4}", Name, op, num, payload?.Length ?? 0, BitConverter.ToString(payload ?? new byte[0]).Replace('-', ' '));
                // a write of a tag named in @messageOnWrite ("written/sent" tags, hex) is followed by a message of the
                // device's value of the sent tag at the same num
                foreach (string pair in Setting("messageOnWrite").Split(' ').Where(p => p.StartsWith((op >> 16).ToString("X4") + "/")))
                {
                    ulong sent = m_values.Keys.FirstOrDefault(k => k >> 24 == Convert.ToUInt32(pair.Substring(5), 16) && (ushort)k == num);
                    if (sent != 0) Publish((uint)(sent >> 16) << 8 | 0x30, num, m_values[sent]);
                }
                // settings that take effect at the next start (@rebootOnWrite: their tags, hex) restart the device
                if (Setting("rebootOnWrite").Split(' ').Contains((op >> 16).ToString("X4"))) Reboot();
                return StatusOk;
            }
            // a tagged-config request names a profile (u32) and a tag (u16); the alarm mask's tag answers the mask the
            // profile's tagged configuration holds (u32 profile, u16 tag, u16 0, mask)
            if (op == TaggedConfigOpCode && payload != null && payload.Length >= 6 && ToNumber(payload.Skip(4).Take(2).ToArray()) == VcaAlarmMaskOpCode >> 16
                && ProfileMask(num, ToNumber(payload.Take(4).ToArray())) is byte[] mask)
            {
                reply = payload.Take(6).Concat(new byte[2]).Concat(mask).ToArray();
                return StatusOk;
            }
            if (op == TaggedConfigOpCode && payload != null && payload.Length >= 6
                && m_profileValues.TryGetValue(ProfileKey(num, ToNumber(payload.Take(4).ToArray()), (uint)ToNumber(payload.Skip(4).Take(2).ToArray())), out var profileValue))
            {
                reply = profileValue;
                return StatusOk;
            }
            // values of the tags named in @keyedValues (hex) are lists of 4-byte entries keyed by their first u16 (the
            // link of a monitor): a read names the key and answers its entry, the key and 65535 (none) without one
            if (Keyed(op) && payload != null && payload.Length == 2 && m_values.TryGetValue(Key(op, num), out var entries))
            {
                reply = Entries(entries).FirstOrDefault(e => e[0] == payload[0] && e[1] == payload[1]) ?? payload.Concat(new byte[] { 0xFF, 0xFF }).ToArray();
                return StatusOk;
            }
            // a read whose request payload the data file names answers the value held for it (OPCODE/num/qPAYLOAD)
            if (payload != null && payload.Length > 0 && m_payloadValues.TryGetValue(Key(op, num) + "/" + BitConverter.ToString(payload).Replace("-", ""), out var answer))
            {
                reply = answer;
                return StatusOk;
            }
            // a value made of parts (@joinedRead: tag/num, hex) answers the values at nums 1 to num-1 joined
            if (Setting("joinedRead").Split(' ').Contains((op >> 16).ToString("X4") + "/" + num))
            {
                reply = Enumerable.Range(1, num - 1).SelectMany(n => m_values.TryGetValue(Key(op, (ushort)n), out var part) ? part : new byte[0]).ToArray();
                return StatusOk;
            }
            if (m_values.TryGetValue(Key(op, num), out var value) || m_values.TryGetValue(Key(op, 0), out value))
            {
                reply = value;
                return StatusOk;
            }
            return StatusUnknownCommand;
        }

        /// <summary>
        /// The analytics lock of a video input (u32 profile): a start takes it unless another profile holds it, a
        /// continue renews the profile held, a stop frees it.
        /// </summary>
        private ushort VcaLock(uint op, ushort num, byte[] payload)
        {
            ulong profile = ToNumber(payload);
            bool held = m_vcaLocks.TryGetValue(num, out ulong locked);
            if (op == VcaLockStopOpCode)
            {
                m_vcaLocks.TryRemove(num, out _);
                return StatusOk;
            }
            if (op == VcaLockContinueOpCode)
                return held && locked == profile ? StatusOk : StatusNotRegistered;
            if (held && locked != profile)
                return StatusNotRegistered;
            m_vcaLocks[num] = profile;
            return StatusOk;
        }

        /// <summary>
        /// A config set on the system database: the node of the XPath (made with its parents when missing; a step may
        /// name its id attribute, e.g. device[@id='x']) takes the value as content, or as itself when the value is an
        /// element of its name; "<delete>" removes the nodes. The change is pushed to every session.
        /// </summary>
        private ushort SetConfig(byte[] payload)
        {
            string[] parts = Encoding.BigEndianUnicode.GetString(payload ?? new byte[0]).Split('\0');
            if (parts.Length < 2) return StatusUnknownCommand;
            string path = parts[0], value = parts[1];
            try
            {
                lock (m_store)
                {
                    if (value == "<delete>")
                        foreach (System.Xml.XmlNode node in m_store.SelectNodes(path).Cast<System.Xml.XmlNode>().ToList())
                            node.ParentNode.RemoveChild(node);
                    else
                    {
                        System.Xml.XmlNode node = m_store.SelectSingleNode(path) ?? MakePath(path);
                        if (value.StartsWith("<" + node.Name) && node is System.Xml.XmlElement element)
                        {
                            var parsed = new System.Xml.XmlDocument();
                            parsed.LoadXml(value);
                            element.RemoveAllAttributes();
                            foreach (System.Xml.XmlAttribute a in parsed.DocumentElement.Attributes) element.SetAttribute(a.Name, a.Value);
                            element.InnerXml = parsed.DocumentElement.InnerXml;
                        }
                        else
                            node.InnerXml = value;
                    }
                }
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is System.Xml.XPath.XPathException)
            {
                return StatusUnknownCommand;
            }
            Console.WriteLine("{0}: system database {1} = {2}", Name, path, value);
            Publish(ConfigChangedOpCode, 0, payload);
            return StatusOk;
        }

        private System.Xml.XmlNode MakePath(string path)
        {
            int slash = path.LastIndexOf('/');
            string parentPath = path.Substring(0, slash), step = path.Substring(slash + 1);
            var parent = (System.Xml.XmlElement)(m_store.SelectSingleNode(parentPath) ?? MakePath(parentPath));
            if (step.StartsWith("@"))
                return parent.SetAttributeNode(step.Substring(1), string.Empty);
            string[] id = step.Split("[]=@\"'".ToCharArray(), 6);
            System.Xml.XmlElement element = m_store.CreateElement(id[0]);
            if (step.Contains("[@")) element.SetAttribute(id[2], id[4]);
            return parent.AppendChild(element);
        }

        /// <summary>The whole system database as one config-changed message to the session.</summary>
        private void SendStore(Session s)
        {
            string xml;
            lock (m_store) xml = m_store.DocumentElement.OuterXml;
            byte[] payload = Encoding.BigEndianUnicode.GetBytes("/system\0" + xml + "\0");
            new RcpFrame { OpCode = ConfigChangedOpCode, Action = RcpFrame.ActionMessage, Payload = payload }.WriteTo(s.Stream);
        }

        /// <summary>Pushes a message to every RCP+ session.</summary>
        internal void Publish(uint op, ushort num, byte[] payload)
        {
            foreach (var s in m_sessions.Keys)
            {
                try
                {
                    new RcpFrame { OpCode = op, Num = num, Action = RcpFrame.ActionMessage, Payload = payload ?? new byte[0] }.WriteTo(s.Stream);
                }
                catch (Exception)
                {
                    Drop(s);
                }
            }
        }

        /// <summary>Adds an uploaded certificate to the certificate list: a ListEntry holding label, type (certificate) and subject.</summary>
        internal void AddCertificate(string label, string subject)
        {
            byte[] entry = Tag(1, Encoding.UTF8.GetBytes(label)).Concat(Tag(2, BigEndian(1, 4))).Concat(Tag(3, Encoding.UTF8.GetBytes(subject))).ToArray();
            byte[] list = m_values.TryGetValue(Key(CertificateListOpCode, 0), out var old) ? old : new byte[0];
            StoreValue(CertificateListOpCode, list.Concat(Tag(0, entry)).ToArray());
            Console.WriteLine("{0}: certificate {1} ({2}) stored", Name, label, subject);
        }

        /// <summary>A user record written (CONF_ADV_USER_SETTINGS, one list entry) joins the user list.</summary>
        private void AddUser(byte[] entry)
        {
            byte[] list = m_values.TryGetValue(Key(UserListOpCode, 0), out var old) ? old : new byte[0];
            byte[] users = list.Concat(entry ?? new byte[0]).ToArray();
            StoreValue(UserListOpCode, users);
            Publish(UserListOpCode, 0, users);
            Console.WriteLine("{0}: user added", Name);
        }

        /// <summary>
        /// The profile store (u32 profile number, num = video input) takes the video input's values of the profile
        /// (StoredProfileTags) into their tags of that profile's tagged configuration (u32 profile, tags {u16 tag, u16
        /// length, data}).
        /// </summary>
        private void StoreVcaProfile(ushort num, byte[] profile)
        {
            if (!m_values.TryGetValue(Key(VcaProfileOpCode, num), out var config)
                || profile == null || profile.Length < 4 || config.Length < 4 || !config.Take(4).SequenceEqual(profile.Take(4)))
                return;
            foreach (var tag in StoredProfileTags)
                if (m_values.TryGetValue(Key(tag.Value, num), out var value))
                    config = ReplaceTag(config, tag.Key, value);
            m_values[Key(VcaProfileOpCode, num)] = config;
            Console.WriteLine("{0}: VCA profile {1} of video input {2} stored", Name, profile[3], num);
        }

        /// <summary>The alarm mask (tag 2) of the profile's tagged configuration of the video input; null when it holds another profile.</summary>
        private byte[] ProfileMask(ushort num, ulong profile)
        {
            if (!m_values.TryGetValue(Key(VcaProfileOpCode, num), out var config) || config.Length < 4 || ToNumber(config.Take(4).ToArray()) != profile)
                return null;
            for (int i = 4; i + 4 <= config.Length;)
            {
                int length = config[i + 2] << 8 | config[i + 3];
                if ((config[i] << 8 | config[i + 1]) == 2) return config.Skip(i + 4).Take(length).ToArray();
                i += 4 + length;
            }
            return null;
        }

        /// <summary>The mask written while the profile is edited goes into tag 2 of its tagged configuration; it is the video input's mask too.</summary>
        private byte[] StoreProfileMask(ushort num, ulong profile, byte[] mask)
        {
            if (ProfileMask(num, profile) != null)
                m_values[Key(VcaProfileOpCode, num)] = CopyIntoTag(m_values[Key(VcaProfileOpCode, num)], 2, mask);
            return mask;
        }

        /// <summary>
        /// The video input loads the analytics plug-in written (u32 plug-in id, num = video input): its profile's custom
        /// parameters (tag 3, u32 plug-in id first) name that plug-in.
        /// </summary>
        private void LoadVcaPlugin(ushort num, byte[] plugin)
        {
            if (!m_values.TryGetValue(Key(VcaProfileOpCode, num), out var config) || plugin == null || plugin.Length != 4)
                return;
            m_values[Key(VcaProfileOpCode, num)] = CopyIntoTag(config, 3, plugin);
            Console.WriteLine("{0}: video input {1} runs the VCA plug-in 0x{2:X8}", Name, num, ToNumber(plugin));
        }

        /// <summary>A copy of the tagged configuration (u32 profile, tags {u16 tag, u16 length, data}) with the data at the start of the tag.</summary>
        private static byte[] CopyIntoTag(byte[] config, int tag, byte[] data)
        {
            config = (byte[])config.Clone();
            for (int i = 4; i + 4 <= config.Length;)
            {
                int length = config[i + 2] << 8 | config[i + 3];
                if ((config[i] << 8 | config[i + 1]) == tag) Array.Copy(data, 0, config, i + 4, Math.Min(length, data.Length));
                i += 4 + length;
            }
            return config;
        }

        /// <summary>A copy of the tagged configuration (u32 profile, tags {u16 tag, u16 length, data}) whose tag holds the data, its length that of the data.</summary>
        private static byte[] ReplaceTag(byte[] config, int tag, byte[] data)
        {
            for (int i = 4; i + 4 <= config.Length;)
            {
                int length = config[i + 2] << 8 | config[i + 3];
                if ((config[i] << 8 | config[i + 1]) == tag)
                    return config.Take(i + 2).Concat(BigEndian((ulong)data.Length, 2)).Concat(data).Concat(config.Skip(i + 4 + length)).ToArray();
                i += 4 + length;
            }
            return config;
        }

        private static byte[] Tag(ushort tag, byte[] data)
        {
            return BigEndian((ulong)data.Length + 4, 2).Concat(BigEndian(tag, 2)).Concat(data).ToArray();
        }

        internal void StoreValue(uint op, byte[] value)
        {
            m_values[Key(op, 0)] = value;
        }

        internal void Reboot()
        {
            if (Rebooting) return;
            Rebooting = true;
            int seconds = int.Parse(Setting("rebootSeconds", "5"));
            Console.WriteLine("{0}: rebooting for {1} s", Name, seconds);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(300);
                m_listener.Stop();
                foreach (var s in m_sessions.Keys) Drop(s);
                Thread.Sleep(seconds * 1000);
                StartListener();
                Rebooting = false;
                Console.WriteLine("{0}: back", Name);
            });
        }

        #endregion

        #region RCP+ server

        internal void Start()
        {
            StartListener();
            m_http = new HttpFront(this);
            m_http.Start();
        }

        private void StartListener()
        {
            m_listener = new TcpListener(IPAddress.Loopback, RcpPort);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            var listener = m_listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var tcp = listener.AcceptTcpClient();
                        var s = new Session { Tcp = tcp, Stream = tcp.GetStream() };
                        new Thread(() => Serve(s)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // listener stopped (reboot)
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                    // listener stopped (reboot) between two accepts
                }
            }) { IsBackground = true, Name = "rcp " + RcpPort }.Start();
        }

        private void Serve(Session s)
        {
            try
            {
                RcpFrame f;
                while ((f = RcpFrame.ReadFrom(s.Stream)) != null)
                {
                    var reply = new RcpFrame { OpCode = f.OpCode, Num = f.Num, SessionId = f.SessionId, Action = RcpFrame.ActionReply, RequestId = f.RequestId };
                    switch (f.Action)
                    {
                        case RcpFrame.ActionLogin:
                            string cred = Encoding.UTF8.GetString(f.Payload);
                            int colon = cred.IndexOf(':');
                            s.Level = Login(colon < 0 ? cred : cred.Substring(0, colon), colon < 0 ? "" : cred.Substring(colon + 1));
                            reply.Status = s.Level == 0 ? StatusNotRegistered : StatusOk;
                            reply.Payload = new[] { (byte)s.Level };
                            m_sessions[s] = true;
                            break;
                        case RcpFrame.ActionKeepAlive:
                            reply.Action = RcpFrame.ActionKeepAlive;
                            break;
                        default:
                            reply.Status = Execute(f.OpCode, f.Num, f.Payload, s.Level, out var payload);
                            // a write's reply carries the written value, as the client reads it by the value's type
                            reply.Payload = (f.OpCode & 1) == 1 && reply.Status == StatusOk && payload.Length == 0 ? f.Payload ?? payload : payload;
                            break;
                    }
                    reply.WriteTo(s.Stream);
                    if (m_store != null && f.OpCode == ConfigSubscribeOpCode) SendStore(s);
                }
            }
            catch (Exception)
            {
            }
            Drop(s);
        }

        private void Drop(Session s)
        {
            m_sessions.TryRemove(s, out _);
            try { s.Tcp.Close(); } catch { }
        }

        #endregion
    }
}
