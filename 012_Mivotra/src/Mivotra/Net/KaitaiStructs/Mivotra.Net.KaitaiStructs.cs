/*
 * Decodes configuration responses from a KaitaiStream and encodes a create-user request. Each
 * response class reads its fields from its constructor, so the stream must be positioned at the
 * start of the payload before construction, and it is left just after that payload. The user list
 * walks length-and-tag records until the stream ends and hands each payload with tag 0 to
 * ConfAdvUserSettingsResponse on a fresh stream. The request class writes that same record layout,
 * a big-endian length that counts its own 4-byte header followed by a big-endian tag, both for the
 * whole message and for each field inside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Buffers.Binary;
using System.Text;
using Mivotra.Net.KaitaiStructs.Interfaces;
using Kaitai;

namespace Mivotra.Net.KaitaiStructs
{
    [ExcludeFromCodeCoverage]
    public class ConfAccessPasswordPolicyResponse : KaitaiStruct
    {
        /// <summary>
        /// Gets a value indicating whether the password policy is disabled. If false, password quality policy is enabled. This is a MANAGED enforcement.
        /// </summary>
        public bool Disabled { get; private set; }

        /// <summary>
        /// Gets the response's parent
        /// </summary>
        public KaitaiStruct Parent { get; private set; }
        public ConfAccessPasswordPolicyResponse(KaitaiStream io, KaitaiStruct parent = null) : base(io)
        {
            Parent = parent;
            Read();
        }

        public void Read()
        {
            // Only a byte equal to exactly 1 counts as true; 0 and any other value, such as 2,
            // give false.
            Disabled = m_io.ReadByte() == 1;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ConfAccessProtectionEnforcementResponse : KaitaiStruct
    {
        /// <summary>
        /// Gets a value indicating whether the protection is enabled. If false, protection for administrator module/tool is enabled. This is a MANAGED enforcement.
        /// </summary>
        public bool Enabled { get; private set; }

        /// <summary>
        /// Gets the response's parent
        /// </summary>
        public KaitaiStruct Parent { get; private set; }
        public ConfAccessProtectionEnforcementResponse(KaitaiStream io, KaitaiStruct parent = null) : base(io)
        {
            Parent = parent;
            Read();
        }

        public void Read()
        {
            // Same one-byte rule as the password policy: 1 is true, anything else is false.
            Enabled = m_io.ReadByte() == 1;
        }
    }

    /// <summary>
    /// Advanced user options. This is READ-ONLY.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConfAdvUserOptionsResponse : KaitaiStruct
    {
        public enum CertificateUserSupportEnum
        {
            No = 0,
            Yes = 1
        }

        public enum PasswordUserSupportEnum
        {
            No = 0,
            Yes = 1
        }
        public ConfAdvUserOptionsResponse(KaitaiStream p__io, KaitaiStruct p__parent = null) : base(p__io)
        {
            m_parent = p__parent;
            _read();
        }

        /// <summary>
        /// Reads a fixed 16-byte layout in order: three big-endian 32-bit limits, two single-byte
        /// flags and a big-endian 16-bit options field. The enum casts do not check the byte, so a
        /// value such as 2 is stored as an undefined enum value rather than rejected.
        /// </summary>
        public void _read()
        {
            _maxNumberOfUsers = m_io.ReadU4be();
            _maxUserNameLength = m_io.ReadU4be();
            _maxPasswordLength = m_io.ReadU4be();
            _passwordUserSupport = (ConfAdvUserOptionsResponse.PasswordUserSupportEnum)m_io.ReadU1();
            _certificateUserSupport = (ConfAdvUserOptionsResponse.CertificateUserSupportEnum)m_io.ReadU1();
            _confAdvUserOptions = m_io.ReadU2be();
        }
        private uint _maxNumberOfUsers;
        /// <summary>
        /// Maximum number of users
        /// </summary>
        public uint MaxNumberOfUsers { get { return _maxNumberOfUsers; } }
        private uint _maxUserNameLength;
        /// <summary>
        /// Maximum length of username input in characters
        /// </summary>
        public uint MaxUserNameLength { get { return _maxUserNameLength; } }
        private uint _maxPasswordLength;
        /// <summary>
        /// Maximum length of password input in characters
        /// </summary>
        public uint MaxPasswordLength { get { return _maxPasswordLength; } }
        private PasswordUserSupportEnum _passwordUserSupport;
        private CertificateUserSupportEnum _certificateUserSupport;
        private ushort _confAdvUserOptions;
        private ConfAdvUserOptionsResponse m_root;
        private KaitaiStruct m_parent;
        public PasswordUserSupportEnum PasswordUserSupport { get { return _passwordUserSupport; } }
        public CertificateUserSupportEnum CertificateUserSupport { get { return _certificateUserSupport; } }
        public ushort ConfAdvUserOptions { get { return _confAdvUserOptions; } }
        public ConfAdvUserOptionsResponse M_Root { get { return m_root; } }
    }

    /// <summary>
    /// List of users.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConfAdvUserSettingsListResponse : KaitaiStruct
    {
        private List<ConfAdvUserSettingsResponse> items;

        /// <summary>
        /// Exposed read-only; Read fills the list once, during construction.
        /// </summary>
        public IReadOnlyCollection<ConfAdvUserSettingsResponse> Items => items;
        
        /// <summary>
        /// Gets the response's parent
        /// </summary>
        public KaitaiStruct Parent { get; private set; }
        public ConfAdvUserSettingsListResponse(KaitaiStream io, KaitaiStruct parent = null) : base(io)
        {
            Parent = parent;
            this.items = new List<ConfAdvUserSettingsResponse>();
            Read();
        }

        public void Read()
        {
            // Loops until the stream reports end of data; a null stream leaves the list empty
            // instead of throwing.
            while (m_io != null && !m_io.IsEof)
            {
                var length = m_io.ReadU2be();
                var tag = m_io.ReadU2be();
                byte[] data = null;

                // The length field includes the 4-byte header, so a record with length 10 carries
                // 6 payload bytes, and a length of exactly 4 leaves data null.
                var dataLength = length - 4;
                if (dataLength > 0)
                {
                    data = m_io.ReadBytes(dataLength);
                }

                // Only tag 0 records with a payload become items; the payload of any other tag has
                // already been read past and is dropped, which keeps the stream aligned on the
                // next record.
                if (tag == 0 && data != null)
                {
                    // Each payload gets its own stream, so the child parser cannot read beyond its
                    // own record.
                    var item = new ConfAdvUserSettingsResponse(new KaitaiStream(data), this);
                    items.Add(item);
                }
            }
        }
    }

    [ExcludeFromCodeCoverage]
    public class ConfAdvUserSettingsRequest : IRcppRequest
    {
        public string Username { get; }
        public string Password { get; }
        public ConfAdvUserSettingsResponse.UserGroupEnum UserGroup { get; }
        public ConfAdvUserSettingsResponse.UserTypeEnum UserType { get; }

        /// <summary>
        /// Defaults the user type to Password.
        /// </summary>
        public ConfAdvUserSettingsRequest(string username, string password, ConfAdvUserSettingsResponse.UserGroupEnum userGroup) : this(username, password, userGroup, ConfAdvUserSettingsResponse.UserTypeEnum.Password)
        {
            
        }

        public ConfAdvUserSettingsRequest(string username, string password, ConfAdvUserSettingsResponse.UserGroupEnum userGroup, ConfAdvUserSettingsResponse.UserTypeEnum userType)
        {
            UserType = userType;
            Username = username;
            Password = password;
            UserGroup = userGroup;
        }

        /// <summary>
        /// Writes the fields in tag order 1 to 4, username, user type, user group and password,
        /// each as its own length-and-tag record.
        /// </summary>
        protected Byte[] GetTaggedContent()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                WriteTaggedUtf8String(ms, 1, Username);
                WriteTaggedUInt32(ms, 2, (UInt32)UserType);
                WriteTaggedUInt32(ms, 3, (UInt32)UserGroup);
                WriteTaggedUtf8String(ms, 4, Password);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Wraps the tagged fields in an outer header whose length is the content size plus 4 and
        /// whose tag is 0. For username "ab" and password "xy", each string field takes 6 bytes and
        /// each number field 8, so the content is 28 bytes and the message begins 00 20 00 00, a
        /// length of 32.
        /// </summary>
        public Byte[] ToBytes()
        {
            Byte[] taggedContent = GetTaggedContent();

            using (MemoryStream ms = new MemoryStream())
            {
                
                Span<Byte> value = stackalloc byte[4];
                UInt16 totalMessageSize = (UInt16)(taggedContent.Length + 4);
                BinaryPrimitives.WriteUInt16BigEndian(value, totalMessageSize);
                BinaryPrimitives.WriteUInt16BigEndian(value.Slice(2, value.Length - 2), (UInt16)0);
                ms.Write(value.ToArray(), 0, 4);
                ms.Write(taggedContent, 0, taggedContent.Length);
                return ms.ToArray();
            }
        }

        public void WriteTo(Stream stream)
        {
            // Checks the stream before encoding, so a null stream fails without building any
            // bytes.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            byte[] bytes = ToBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteTaggedUtf8String(Stream stream, UInt16 tag, String value)
        {
            Span<Byte> valueToWrite = stackalloc byte[4];
            // A null string is written as an empty value, giving a 4-byte record that holds only
            // the length and the tag.
            Byte[] valueBytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            // The length counts UTF-8 bytes, not characters, plus the header: "é" encodes to 2
            // bytes and gives a length of 6.
            UInt16 fieldLength = (UInt16)(valueBytes.Length + 4);
            BinaryPrimitives.WriteUInt16BigEndian(valueToWrite, fieldLength);
            BinaryPrimitives.WriteUInt16BigEndian(valueToWrite.Slice(2, valueToWrite.Length - 2), tag);
            stream.Write(valueToWrite.ToArray(), 0, 4);
            stream.Write(valueBytes, 0, valueBytes.Length);
        }

        private static void WriteTaggedUInt32(Stream stream, UInt16 tag, UInt32 value)
        {
            // Always an 8-byte record holding the length 8, the tag, then the value as four
            // big-endian bytes, so a value of 3 under tag 3 is written as 00 08 00 03 00 00 00 03.
            Span<Byte> valueToWrite = stackalloc byte[8];
            BinaryPrimitives.WriteUInt16BigEndian(valueToWrite, (UInt16)(8));
            BinaryPrimitives.WriteUInt16BigEndian(valueToWrite.Slice(2, valueToWrite.Length - 2), tag);
            BinaryPrimitives.WriteUInt32BigEndian(valueToWrite.Slice(4, valueToWrite.Length - 4), value);
            stream.Write(valueToWrite.ToArray(), 0, 8);
        }
    }
}
