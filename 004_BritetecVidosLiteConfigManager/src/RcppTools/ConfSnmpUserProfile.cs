/*
 * The RCP+ record of an SNMPv3 user, decoded for
 * the value view (RcppValueView). Layout (big-endian):
 * | offset | type | field
 * | 0 | u8 | Security level (0 no auth, 1 auth, 2 auth and privacy)
 * | 1 | u8 | Authentication protocol (0 none, 1 MD5, 2 SHA)
 * | 2 | u8 | Privacy protocol (0 none, 1 DES, 2 AES)
 * | 3 | u8 | reserved
 * | 4 | text | User name (to the end, zero-padded)
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfSnmpUserProfile : ConfBase, IValueView, IReflectionAware
    {
        public ConfSnmpUserProfile(byte[] arr)
            : base(arr)
        {
        }

        public byte SecurityLevel => GetByte(0);
        public byte AuthProtocol => GetByte(1);
        public byte PrivacyProtocol => GetByte(2);
        public string UserName => m_valArr == null ? string.Empty : GetString(4, m_valArr.Length - 4).TrimEnd('\0');

        public string[,] VVItems => new string[,]
        {
            { "User name", "UserName" },
            { "Security level", "SecurityLevel" },
            { "Authentication protocol", "AuthProtocol" },
            { "Privacy protocol", "PrivacyProtocol" },
        };

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfSnmpUserProfile), new ConfSnmpUserProfile(value));
        }
    }
}
