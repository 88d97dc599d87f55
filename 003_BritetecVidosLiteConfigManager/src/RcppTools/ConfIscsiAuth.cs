/*
 * Reads and builds a fixed 140-byte iSCSI authentication record: target IP in bytes 0-3, target
 * index at 4, flags at 5, a two-byte port at 6-7, the auth type at 11, and 64-byte user and
 * password fields at 12 and 76. Parse fills the public fields from such a record. The two
 * CreateDefaultEntry overloads produce new records and set CHAP only when a password is given.
 */
using System;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools {
    public class ConfIscsiAuth {
        public enum TypeEn {
            None = 0x00,
            Chap = 0x01,
        }


        public Address Addres = new Address();
        public TypeEn Type;
        public string User = "";
        public string Password = "";

        public class Address {
            public Int32 IpAddress;
            public byte TargetIndex;
            public byte Flags;
            public byte[] TargetPort = new byte[2];
        }

        public void Parse(byte[] valArr) {

            // IP Address
            byte[] ip = new byte[4];
            // The record holds the IP with its most significant byte first. Reversing the bytes on
            // little-endian hosts lets BitConverter yield the same integer as on big-endian hosts.
            Array.Copy(valArr, 0, ip, 0, 4);
            // Fix Little Endian
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(ip);
            }
            Addres.IpAddress = BitConverter.ToInt32(ip, 0);

            // Target Id
            Addres.TargetIndex = valArr[4];

            // Flags
            Addres.Flags = valArr[5];

            // Target Port
            Addres.TargetPort[0] = valArr[6];
            Addres.TargetPort[1] = valArr[7];

            // The auth fields are reset before the length check, so a record shorter than 140
            // bytes leaves Type None and empty credentials instead of values from an earlier
            // Parse.
            Type = TypeEn.None;
            User = "";
            Password = "";
            if (valArr == null || valArr.Length < 140) {
                return; // cannot do anything
            }

            // Auth Type
            Type = (TypeEn)valArr[11];
            // User and password are read only for CHAP; any other type byte leaves them empty.
            if (Type == TypeEn.Chap) {
                User = ConfigManager.Utility.ConvertArray.ToString(valArr, 12, 64);
                Password = ConfigManager.Utility.ConvertArray.ToString(valArr, 76, 64);
            }
        }

        /// <summary>
        /// 
        /// See Doc\cfgconstruct\en\CustomRegister.htm
        /// 
        /// MASTERCFG when VALUE is "{0}, {1}"
        /// 
        /// {4} > Target CHAP
        /// +---------+---+---+---+---+---+---+---+---+---+---+---+---+
        /// |         | 0 | 1 | 2 | 3 | 4|       | 6 | 7 | 8 | 9 | A | B|
        /// +---------+---+---+---+---+---+---+---+---+---+---+---+---+
        /// | Element | IP address            | Target ID |Port slot  |
        /// +---------+---+---+---+---+---+---+---+---+---+---+---+---+
        /// | Value   | 0 | 0 | 0 | 0 |0xFF   | 0 | 0 | 0 | 0 | 0 | 0 |
        /// +---------+---+---+---+---+---+---+---+---+---+---+---+---+
        /// 
        /// Auth Type
        /// +---------+---+---+
        /// |         | B | C |
        /// +---------+---+---+
        /// | Element |AuType |
        /// +---------+---+---+
        /// + Value   | 0 | 0 |
        /// +---------+---+---+
        /// 
        /// ArrayLen = 140
        /// </summary>
        public static byte[] CreateDefaultEntry(string user, string password) {
            // Classified as As50Ascii.
            byte[] val = new byte[140];
            // Bytes 0-3 become a zero IP and byte 4, the target index, becomes 0xFF. All other
            // bytes stay zero until the type and credentials are written.
            for (int i = 0; i < 5; i++) {
                val[i] = (i < 4) ? (byte)0 : (byte)0xFF;
            }

            if (password.Length > 0) {
                val[11] = (byte)TypeEn.Chap;
            }

            ConfigManager.Utility.ConvertArray.FromString(ref val, 12, user.Length, user);
            ConfigManager.Utility.ConvertArray.FromString(ref val, 76, password.Length, password);
            return val;
        }

        public static byte[] CreateDefaultEntry(UInt32 addr, string user, string password) {
            // Classified as As50Ascii.
            byte[] val = new byte[140];
            // BitConverter uses host byte order, so on a little-endian machine the address's least
            // significant byte lands in byte 0.
            byte[] ipAddr = BitConverter.GetBytes(addr);

            Array.Copy(ipAddr, val, 4);
            val[4] = (byte)0xFF;
            if (password.Length > 0) {
                val[11] = (byte)TypeEn.Chap;
            }

            ConfigManager.Utility.ConvertArray.FromString(ref val, 12, user.Length, user);
            ConfigManager.Utility.ConvertArray.FromString(ref val, 76, password.Length, password);
            return val;
        }
    }
}
