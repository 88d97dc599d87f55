/*
 * Parses a binary response made of tagged items and exposes the user settings it carries: user
 * name, password, group, type and expiry. The top-level constructor reads the whole stream into a
 * list of TaggedItem objects. Each item reads a big-endian length and tag id, then hands exactly
 * its payload bytes to a matching Tag* class through a separate sub-stream. The read-only
 * properties at the end search that list for the first item with a given tag id and return its
 * decoded value, or a default when none is found.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Kaitai;

namespace Mivotra.Net.KaitaiStructs
{
    [ExcludeFromCodeCoverage]
    public class ConfAdvUserSettingsResponse : KaitaiStruct
    {
        /// <summary>
        /// Opens the named file as a stream and parses all of it at once, because the constructor
        /// calls _read itself.
        /// </summary>
        public static ConfAdvUserSettingsResponse FromFile(string fileName)
        {
            return new ConfAdvUserSettingsResponse(new KaitaiStream(fileName));
        }

        /// <summary>
        /// Values are cast straight from a 32-bit big-endian field, so a number with no name here
        /// is still kept as that number. Under C#'s default unchecked conversion, a raw 0xFFFFFFFF
        /// becomes -1 and so reads as Unknown.
        /// </summary>
        public enum UserTypeEnum
        {
            Deleted = 0,
            Password = 1,
            Certificate = 2,
            TemporaryWithPassword = 3,
            Cloud = 4,
            // names the web host's user API maps to: a remote (cloud) user, and a type the device does not report
            Remote = Cloud,
            Unknown = -1,
        }

        /// <summary>
        /// Numbers with no name here, such as 4 or 5, are kept as plain numbers after the cast in
        /// TagUserGroup.
        /// </summary>
        public enum UserGroupEnum
        {
            ReservedDoNotUse = 0,
            Live = 1,
            User = 2,
            Service = 3,
            Iva = 6,
            // names the web host's user API maps to: service, user and live level
            Administrator = Service,
            Operator = User,
            Viewer = Live,
        }

        /// <summary>
        /// Each number here equals the tag id that TaggedItem._read switches on and that the
        /// properties below filter by.
        /// </summary>
        private enum TagTypes
        {
            UserEntry = 0,
            UserName = 1,
            UserType = 2,
            UserGroup = 3,
            Password = 4,
            ExpiresInSeconds = 5,
        }

        /// <summary>
        /// Unlike the nested classes, this constructor parses right away. A caller gets a fully
        /// populated Tags list, or the constructor throws whatever the stream raises.
        /// </summary>
        public ConfAdvUserSettingsResponse(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
            _read();
        }

        public class TagUserName : KaitaiStruct
        {
            public static TagUserName FromFile(string fileName)
            {
                return new TagUserName(new KaitaiStream(fileName));
            }

            /// <summary>
            /// Nested constructors only store their links to parent and root. The caller must call
            /// _read afterwards, as TaggedItem does.
            /// </summary>
            public TagUserName(KaitaiStream p__io, ConfAdvUserSettingsResponse.TaggedItem p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // ReadBytesFull reads to the end of the sub-stream, which holds only this item's
                // payload. The whole payload is therefore decoded as UTF-8, with no terminator or
                // length prefix.
                _value = System.Text.Encoding.GetEncoding("UTF-8").GetString(m_io.ReadBytesFull());
            }
            private string _value;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse.TaggedItem m_parent;
            public string Value { get { return _value; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse.TaggedItem M_Parent { get { return m_parent; } }
        }

        public class TagUserEntry : KaitaiStruct
        {
            public static TagUserEntry FromFile(string fileName)
            {
                return new TagUserEntry(new KaitaiStream(fileName));
            }

            public TagUserEntry(KaitaiStream p__io, ConfAdvUserSettingsResponse.TaggedItem p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Only the first payload byte is read; any further bytes in the payload are left
                // unread.
                _value = m_io.ReadU1();
            }
            private byte _value;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse.TaggedItem m_parent;
            public byte Value { get { return _value; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse.TaggedItem M_Parent { get { return m_parent; } }
        }

        public class TagUserType : KaitaiStruct
        {
            public static TagUserType FromFile(string fileName)
            {
                return new TagUserType(new KaitaiStream(fileName));
            }

            public TagUserType(KaitaiStream p__io, ConfAdvUserSettingsResponse.TaggedItem p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Reads a 4-byte big-endian value, so a payload shorter than 4 bytes cannot be
                // decoded. Bytes after the first four are ignored.
                _value = ((ConfAdvUserSettingsResponse.UserTypeEnum) m_io.ReadU4be());
            }
            private UserTypeEnum _value;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse.TaggedItem m_parent;
            public ConfAdvUserSettingsResponse.UserTypeEnum Value { get { return _value; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse.TaggedItem M_Parent { get { return m_parent; } }
        }

        public class TagPassword : KaitaiStruct
        {
            public static TagPassword FromFile(string fileName)
            {
                return new TagPassword(new KaitaiStream(fileName));
            }

            public TagPassword(KaitaiStream p__io, ConfAdvUserSettingsResponse.TaggedItem p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Decoded the same way as TagUserName: the whole payload as UTF-8 text, exposed in
                // plaintext through Value.
                _value = System.Text.Encoding.GetEncoding("UTF-8").GetString(m_io.ReadBytesFull());
            }
            private string _value;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse.TaggedItem m_parent;
            public string Value { get { return _value; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse.TaggedItem M_Parent { get { return m_parent; } }
        }

        public class TaggedItem : KaitaiStruct
        {
            public static TaggedItem FromFile(string fileName)
            {
                return new TaggedItem(new KaitaiStream(fileName));
            }

            public TaggedItem(KaitaiStream p__io, ConfAdvUserSettingsResponse p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            /// <summary>
            /// Reads one item from the shared stream, which leaves the stream positioned at the
            /// next item.
            /// </summary>
            public void _read()
            {
                // Length counts the 4 header bytes as well as the payload. For example, bytes 00
                // 09 00 01 61 64 6D 69 6E give Length 9 and TagId 1, so 5 payload bytes follow and
                // decode to "admin".
                _length = m_io.ReadU2be();
                _tagId = m_io.ReadU2be();
                switch (TagId) {
                case 0: {
                    // Reading exactly Length - 4 bytes into a separate stream means the payload
                    // parser cannot read into the next item. ReadBytesFull in the string tags
                    // stops at the item's end.
                    __raw_data = m_io.ReadBytes((Length - 4));
                    var io___raw_data = new KaitaiStream(__raw_data);
                    _data = new TagUserEntry(io___raw_data, this, m_root);
                    ((TagUserEntry) (_data))._read();
                    break;
                }
                case 4: {
                    __raw_data = m_io.ReadBytes((Length - 4));
                    var io___raw_data = new KaitaiStream(__raw_data);
                    _data = new TagPassword(io___raw_data, this, m_root);
                    ((TagPassword) (_data))._read();
                    break;
                }
                case 1: {
                    __raw_data = m_io.ReadBytes((Length - 4));
                    var io___raw_data = new KaitaiStream(__raw_data);
                    _data = new TagUserName(io___raw_data, this, m_root);
                    ((TagUserName) (_data))._read();
                    break;
                }
                case 3: {
                    __raw_data = m_io.ReadBytes((Length - 4));
                    var io___raw_data = new KaitaiStream(__raw_data);
                    _data = new TagUserGroup(io___raw_data, this, m_root);
                    ((TagUserGroup) (_data))._read();
                    break;
                }
                case 5: {
                    __raw_data = m_io.ReadBytes((Length - 4));
                    var io___raw_data = new KaitaiStream(__raw_data);
                    _data = new TagExpiresInSeconds(io___raw_data, this, m_root);
                    ((TagExpiresInSeconds) (_data))._read();
                    break;
                }
                case 2: {
                    __raw_data = m_io.ReadBytes((Length - 4));
                    var io___raw_data = new KaitaiStream(__raw_data);
                    _data = new TagUserType(io___raw_data, this, m_root);
                    ((TagUserType) (_data))._read();
                    break;
                }
                default: {
                    // For a tag id with no parser, Data holds the raw payload as a byte[] and
                    // M_RawData stays null. Code that reads Data must therefore check its type
                    // before casting.
                    _data = m_io.ReadBytes((Length - 4));
                    break;
                }
                }
            }
            private ushort _length;
            private ushort _tagId;
            /// <summary>
            /// Holds either one of the Tag* objects or a byte[], depending on TagId. This is why
            /// the properties below use type patterns to read it.
            /// </summary>
            private object _data;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse m_parent;
            /// <summary>
            /// Set only for the known tag ids. It keeps the exact payload bytes that the typed
            /// object was parsed from.
            /// </summary>
            private byte[] __raw_data;
            public ushort Length { get { return _length; } }
            public ushort TagId { get { return _tagId; } }
            public object Data { get { return _data; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse M_Parent { get { return m_parent; } }
            public byte[] M_RawData { get { return __raw_data; } }
        }

        public class TagExpiresInSeconds : KaitaiStruct
        {
            public static TagExpiresInSeconds FromFile(string fileName)
            {
                return new TagExpiresInSeconds(new KaitaiStream(fileName));
            }

            public TagExpiresInSeconds(KaitaiStream p__io, ConfAdvUserSettingsResponse.TaggedItem p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Read as an unsigned 32-bit big-endian count of seconds, so a value of 0 is
                // indistinguishable from a missing tag in ExpiresInSeconds.
                _value = m_io.ReadU4be();
            }
            private uint _value;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse.TaggedItem m_parent;
            public uint Value { get { return _value; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse.TaggedItem M_Parent { get { return m_parent; } }
        }

        public class TagUserGroup : KaitaiStruct
        {
            public static TagUserGroup FromFile(string fileName)
            {
                return new TagUserGroup(new KaitaiStream(fileName));
            }

            public TagUserGroup(KaitaiStream p__io, ConfAdvUserSettingsResponse.TaggedItem p__parent = null, ConfAdvUserSettingsResponse p__root = null) : base(p__io)
            {
                m_parent = p__parent;
                m_root = p__root;
            }
            public void _read()
            {
                // Reads the group as a 4-byte big-endian number, and any bytes after the first
                // four in the payload are ignored.
                _value = ((ConfAdvUserSettingsResponse.UserGroupEnum) m_io.ReadU4be());
            }
            private UserGroupEnum _value;
            private ConfAdvUserSettingsResponse m_root;
            private ConfAdvUserSettingsResponse.TaggedItem m_parent;
            public ConfAdvUserSettingsResponse.UserGroupEnum Value { get { return _value; } }
            public ConfAdvUserSettingsResponse M_Root { get { return m_root; } }
            public ConfAdvUserSettingsResponse.TaggedItem M_Parent { get { return m_parent; } }
        }
        /// <summary>
        /// Reads items one after another until the stream is exhausted. Items are kept in stream
        /// order, and duplicate tag ids are all kept. An empty stream gives an empty list rather
        /// than null.
        /// </summary>
        public void _read()
        {
            _tags = new List<TaggedItem>();
            {
                var i = 0;
                while (!m_io.IsEof)
                {
                    // The item shares the parent stream, so each _read call moves the stream
                    // forward. This response object is passed as both parent and root, and from
                    // there it reaches every nested tag object.
                    var _it = new TaggedItem(m_io, this, this);
                    _it._read();
                    _tags.Add(_it);
                    i++;
                }
            }
        }
        private List<TaggedItem> _tags;
        private Kaitai.KaitaiStruct m_parent;
        public List<TaggedItem> Tags { get { return _tags; } }
        public Kaitai.KaitaiStruct M_Parent { get { return m_parent; } }

        /// <summary>
        /// docref: UserName
        /// </summary>
        public string UserName
        {
            get
            {
                // When a tag id appears more than once, only the first one in stream order is
                // used. The null-conditional operator also covers Tags before it has been filled.
                var tag = Tags?.FirstOrDefault((t) => t.TagId == 1);
                if (tag != null && tag.Data is ConfAdvUserSettingsResponse.TagUserName data)
                    return data.Value;

                // Returns null both when no tag 1 exists and when its Data is not a TagUserName.
                return null;
            }
        }

        /// <summary>
        /// docref: Plaintext password
        /// </summary>
        public string Password
        {
            get
            {
                // Like UserName, this returns the first tag 4's text, or null when the tag is
                // missing.
                var tag = Tags?.FirstOrDefault((t) => t.TagId == 4);
                if (tag != null && tag.Data is ConfAdvUserSettingsResponse.TagPassword data)
                    return data.Value;

                return null;
            }
        }

        /// <summary>
        /// docref: User group
        /// </summary>
        public ConfAdvUserSettingsResponse.UserGroupEnum UserGroup
        {
            get
            {
                var tag = Tags?.FirstOrDefault((t) => t.TagId == 3);
                if (tag != null && tag.Data is ConfAdvUserSettingsResponse.TagUserGroup data)
                    return data.Value;
                // A missing group tag gives ReservedDoNotUse (0), which callers cannot tell apart
                // from a device that actually sent 0.
                return UserGroupEnum.ReservedDoNotUse;
            }
        }

        /// <summary>
        /// docref: Certificate/session cache expiration delay in seconds
        /// </summary>
        public uint ExpiresInSeconds
        {
            get
            {
                var tag = Tags?.FirstOrDefault((t) => t.TagId == 5);
                if (tag != null && tag.Data is ConfAdvUserSettingsResponse.TagExpiresInSeconds data)
                    return data.Value;
                // Returns 0 when the tag is missing.
                return 0;
            }
        }

        /// <summary>
        /// docref: User type: 0=Deleted (user deleted), 1=Password (source user uses a password for authentication), 2=Certificate (source user uses a signed TLS certificate for authentication), 3=Temporary password (password which is generated from master password), 4=Cloud usage
        /// </summary>
        public ConfAdvUserSettingsResponse.UserTypeEnum UserType
        {
            get
            {
                var tag = Tags?.FirstOrDefault((t) => t.TagId == 2);
                if (tag != null && tag.Data is ConfAdvUserSettingsResponse.TagUserType data)
                    return data.Value;
                // When tag 2 is missing, the result is Deleted (0), the same as an explicit zero
                // from the device. Callers therefore cannot tell a missing type from a deleted
                // user.
                return UserTypeEnum.Deleted;
            }
        }
    }
}
