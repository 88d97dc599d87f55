/*
 * Holds the received values for one opcode, one slot per number descriptor. It tells its device
 * when a requested slot is empty, presumably so that the device fetches it. Static helpers build
 * and parse the command strings of the form "rcpp:" + eight hex digits of the opcode + 'n' +
 * decimal descriptor, with an optional 'p' and parameters after it. They also pull the tag code
 * and data type out of the opcode bits and turn values into big-endian byte arrays by data type.
 * Command strings are cached in a concurrent dictionary, because they are built again and again
 * from parallel tasks.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Cache entry for one opcode; the index into m_values is the number descriptor, and null means
    /// no value has been received.
    /// </summary>
    public partial class RcpPlusValue
    {
        private uint m_opCode;
        public ushort TagCode
        {
            // The tag code is the upper 16 bits of the opcode; for example 0x12340C00 gives
            // 0x1234.
            get { return (ushort)(m_opCode >> 16);  }
        }
        public uint opCode
        {
            get { return m_opCode; }
        }
        private RcppDevice m_device;
        public RcppDataType DataType
        {
            // The data type is taken from bits 8 to 15; for example 0x12340C00 gives 0x0C, which
            // GetRcppDataType maps to POctet.
            get { return (RcppDataType)((m_opCode >> 8) & 0xFF); }
        }

        /// <summary>
        /// Starts with the single slot 0 and is replaced by a larger array in SetValue when a
        /// higher descriptor is stored.
        /// </summary>
        private object[] m_values = new object[1];

        public IEnumerable<object> Values
        {
            get { return m_values; }
        }

        private static string s_rcppProt = "rcpp:";
        private static char s_rcppN = 'n';

        /// <summary>
        /// The low nibble of the opcode is cleared, so every command string built by this entry
        /// ends its opcode in 0. Creating the entry also reports slot 0 as missing to the device.
        /// </summary>
        public RcpPlusValue(OpCode opCode, RcppDevice device)
        {
            m_opCode = (uint)opCode & 0xFFFFFFF0;
            m_device = device;
            if (m_device != null)
            {
                m_device.OnValueMissingInCache(RcpPlusValue.GetCmd(m_opCode, 0));
            }
        }


        public bool TryGetValue(ushort numDescr, out object value)
        {
            value = GetValue(numDescr);
            return value != null;
        }

        /// <summary>
        /// Returns null when the slot is beyond the array or is empty. In both cases the device is
        /// told which command string is missing.
        /// </summary>
        public object GetValue(ushort numDescr)
        {
            object retVal = null;
            if(m_values.Length > numDescr)
            {
                retVal = m_values[numDescr];
            }
            if(retVal != null)
            {
                return retVal;
            }

            if (m_device != null)
            {
                m_device.OnValueMissingInCache(RcpPlusValue.GetCmd(m_opCode, numDescr));
            }

            return null;
        }


        /// <summary>
        /// The typed getters below return 0, "" or false when the slot is empty. They cast or
        /// convert the stored object, so the stored type must fit: GetByte and GetBool unbox
        /// directly, the others use Convert.
        /// </summary>
        public byte GetByte(ushort numDescr)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                return (byte)o;
            }
            return 0;
        }

        public UInt16 GetUInt16(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                return Convert.ToUInt16(o);
            }

            return 0;
        }

        public int GetInt(ushort numDescr)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                return Convert.ToInt32(o);
            }

            return 0;
        }

        public uint GetUInt32(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                return Convert.ToUInt32(o);
            }
            return 0;
        }


        public string GetString(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                // Byte arrays are shown as upper-case hex with two digits per byte, so {0x0A,
                // 0xFF} gives "0AFF"; other values use ToString.
                if (o.GetType() == typeof(byte[]))
                {
                    string strret = "";
                    byte[] bo = (byte[])o;
                    if (bo == null)
                    {
                        return "";
                    }
                    for (int i = 0; i < bo.Length; i++)
                    {
                        strret = strret + string.Format("{0:X2}", bo[i]);
                    }

                    return strret;
                }
                return o.ToString();
            }

            return "";
        }

        public bool GetBool(ushort numDescr)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                return (bool)o;
            }

            return false;
        }


        /// <summary>
        /// Encodes the stored value with this entry's own data type from the opcode bits; see
        /// GetValueAsByteArray.
        /// </summary>
        public byte[] GetByteArray(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                return RcpPlusValue.GetValueAsByteArray(o, this.DataType);
            }

            return null;
        }

        /// <summary>
        /// Grows the array to exactly numDescr + 1 slots and copies the old values, so storing
        /// descriptor 5 into a one-slot array leaves slots 1 to 4 null.
        /// </summary>
        public void SetValue(ushort numDescr, object val)
        {
            if (numDescr >= m_values.Length)
            {
                object[] tmpres = new object[numDescr + 1];
                m_values.CopyTo(tmpres, 0);
                m_values = tmpres;
            }
            m_values[numDescr] = val;
        }

        /// <summary>
        /// Only clears the slot; the array never shrinks, and a descriptor beyond the array is
        /// ignored.
        /// </summary>
        public void Remove(ushort numDescr)
        {
            if (m_values.Length > numDescr)
            {
                m_values[numDescr] = null;
            }
        }

        /// <summary>
        /// Must stay declared above s_numDescs, because static initializers run in text order and
        /// InitNumDesc reads this value.
        /// </summary>
        static uint s_maxDesc = 64;

        /// <summary>
        /// Pre-built decimal strings for descriptors 0 to 64, so GetCmd does not call ToString for
        /// common descriptors.
        /// </summary>
        static string[] s_numDescs = InitNumDesc();


        private static string[] InitNumDesc()
        {
            string[] m_numDescs = new string[(int)(s_maxDesc + 1)];
            for (uint i = 0; i <= s_maxDesc; i++)
            {
                m_numDescs[i] = i.ToString();
            }

            return m_numDescs;
        }

        /// <summary>
        /// Reads the array once into a local, so the length check and the indexing use the same
        /// array even if SetValue replaces it in between. Unlike GetValue, it does not notify the
        /// device.
        /// </summary>
        public bool IsNumDescrSet(ushort numDescr)
        {
            var valArr = m_values;
            return (valArr.Length > numDescr && valArr[numDescr] != null);
        }

        public static string GetCmd(OpCode opCode, ushort numDescr)
        {
            return RcpPlusValue.GetCmd((uint)opCode, numDescr);
        }

        static System.Collections.Concurrent.ConcurrentDictionary<UInt64, string> CmdCache = new System.Collections.Concurrent.ConcurrentDictionary<UInt64, string>();

        /// <summary>
        /// The key puts the opcode in the upper 32 bits and the descriptor in the lower 16 bits.
        /// For example, 0x12340C00 with descriptor 3 gives key 0x12340C0000000003 and a string
        /// ending in "n3".
        /// </summary>
        public static string GetCmd(uint opCode, ushort numDescr)
        {
            UInt64 key = (UInt64)opCode << 32 | numDescr;
            string val = null;
            // When two threads miss the cache together, both build the same string and TryAdd
            // keeps the first one. The result is the same text either way.
            if (!CmdCache.TryGetValue(key, out val))
            {
                val = s_rcppProt + opCode.ToBinAscii() + s_rcppN + (numDescr <= s_maxDesc ? s_numDescs[numDescr] : numDescr.ToString());
                CmdCache.TryAdd(key, val);
            }

            return val;
        }

        public static UInt16 GetRcppTagCode(OpCode opCode)
        {
            UInt16 tagCode = (UInt16) (((UInt32)(opCode) & 0xFFFF0000) >> 16);
            return tagCode;
        }

        public static UInt16 GetRcppTagCode(UInt32 opCode)
        {
            UInt16 tagCode = (UInt16)((opCode & 0xFFFF0000) >> 16);
            return tagCode;
        }

        /// <summary>
        /// Parses the four hex digits right after "rcpp:", which are the upper half of the opcode.
        /// </summary>
        public static UInt16 GetRcppTagCode(string opCodeString)
        {
            UInt16 tagCode = (UInt16)Ut.ParseAsciiHex(opCodeString, s_rcppProt.Length, 4);
            return tagCode;
        }

        public static OpCode GetOpCode(string opCodeString)
        {
            OpCode o = (OpCode)Ut.ParseAsciiHex(opCodeString, s_rcppProt.Length, 8);
            return o;
        }

        /// <summary>
        /// Maps the type byte in bits 8 to 15 to a data type; any code not listed gives None.
        /// </summary>
        public static RcppDataType GetRcppDataType(OpCode opCode)
        {
            RcppDataType dt = RcppDataType.None;
            switch ((((uint)opCode) & 0x0000FF00) >> 8)
            {
                case 0x00:
                    dt = RcppDataType.Flag;
                    break;
                case 0x01:
                    dt = RcppDataType.TOctet;
                    break;
                case 0x02:
                    dt = RcppDataType.TWord;
                    break;
                case 0x04:
                    dt = RcppDataType.TInt;
                    break;
                case 0x08:
                    dt = RcppDataType.TDWord;
                    break;
                case 0x0C:
                    dt = RcppDataType.POctet;
                    break;
                case 0x10:
                    dt = RcppDataType.PString;
                    break;
                case 0x14:
                    dt = RcppDataType.PUnicode;
                    break;
                default:
                    dt = RcppDataType.None;
                    break;

            }

            return dt;
        }

        /// <summary>
        /// Index 14 is the first character after "rcpp:" (5), the eight opcode digits (13) and the
        /// 'n'. Any failure, including text after the number such as a 'p' parameter, returns 0.
        /// </summary>
        public static UInt16 GetRcppNumDescr(string opCodeString)
        {
            try
            {
                return Convert.ToUInt16(opCodeString.Substring(14));
                
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Reads the eight opcode digits after the prefix and the decimal descriptor after the 'n'.
        /// A failure is logged and gives false, and opCode may already have been set by then.
        /// </summary>
        public static bool ParseControlId(string id, ref uint opCode, ref ushort numDescr)
        {
            try
            {
                opCode = Ut.ParseAsciiHex(id, s_rcppProt.Length, 8);
                numDescr = (ushort)Ut.ParseInt(id, s_rcppProt.Length + 9); 
            }
            catch (Exception e)
            {
                Logging.CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Protocol, "RcpPlusValue.ParseControlId: "+e.Message);
                return false;
            }
            return true;
        }

        public static bool ParseControlId(string id, ref uint opCode, ref ushort numDescr, out string parameters)
        {
            parameters = null;
            try
            {
                opCode = Ut.ParseAsciiHex(id, s_rcppProt.Length, 8);
                int pos;
                numDescr = (ushort)Ut.ParseInt(id, s_rcppProt.Length + 9, out pos);
                // Everything after a 'p' that directly follows the descriptor is returned as
                // parameters; for example "...n2p$line" gives "$line".
                if (pos < id.Length && id[pos] == 'p')
                {
                    parameters = id.Substring(pos + 1);
                }
            }
            catch (Exception e)
            {
                Logging.CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.Protocol, "RcpPlusValue.ParseControlId: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a value into the bytes for the given data type; numbers are written most
        /// significant byte first. A null value or an unknown type gives null.
        /// </summary>
        public static byte[] GetValueAsByteArray(object o, RcppDataType dataType)
        {
            byte[] result = null;
            if (o == null)
            {
                return result;
            }
            switch (dataType)
            {
                // Values that are not bool are converted first, so 0 gives {0} and any nonzero
                // number gives {1}.
                case RcppDataType.Flag:
                    if (o.GetType() != typeof(bool))
                    {
                        o = Convert.ToBoolean(o);
                    }
                    result = new byte[1];
                    if ((bool)o)
                    {
                        result[0] = 1;
                    }
                    else
                    {
                        result[0] = 0;
                    }

                    break;
                case RcppDataType.TOctet:
                    if (o.GetType() != typeof(byte))
                    {
                        o = Convert.ToByte(o);
                    }
                    result = new byte[1];
                    result[0] = (byte)o;
                    break;
                // Example: 0x1234 becomes {0x12, 0x34}; a value outside the 16-bit range makes
                // Convert throw.
                case RcppDataType.TWord:
                    if (o.GetType() != typeof(UInt16))
                    {
                        o = Convert.ToUInt16(o);
                    }
                    result = new byte[2];
                    UInt16 word = Convert.ToUInt16(o);
                    result[0] = (byte)((word & 0xFF00) >> 8);
                    result[1] = (byte)(word & 0x00FF);

                    break;
                // Negative numbers keep their two's complement bytes; for example -2 becomes
                // {0xFF, 0xFF, 0xFF, 0xFE}.
                case RcppDataType.TInt:
                    if (o.GetType() != typeof(int))
                    {
                        o = Convert.ToInt32(o);
                    }
                    result = new byte[4];
                    int intValue = Convert.ToInt32(o);
                    result[0] = (byte)((intValue & 0xFF000000) >> 24);
                    result[1] = (byte)((intValue & 0x00FF0000) >> 16);
                    result[2] = (byte)((intValue & 0x0000FF00) >> 8);
                    result[3] = (byte)(intValue & 0x000000FF);
                    break;
                case RcppDataType.TDWord:
                    if (o.GetType() == typeof(UInt32))
                    {
                        o = Convert.ToUInt32(o);
                    }
                    result = new byte[4];
                    UInt32 dword = Convert.ToUInt32(o);
                    result[0] = (byte)((dword & 0xFF000000) >> 24);
                    result[1] = (byte)((dword & 0x00FF0000) >> 16);
                    result[2] = (byte)((dword & 0x0000FF00) >> 8);
                    result[3] = (byte)(dword & 0x000000FF);

                    break;
                // Strings are converted by ConvertArray.FromString with its flag set to true; any
                // other value must already be a byte array.
                case RcppDataType.POctet:
                    if (o.GetType() == typeof(string))
                    {

                        result = ConvertArray.FromString(o.ToString(), true);

                    }
                    else
                    {
                        result = (byte[])o;
                    }

                    break;
                case RcppDataType.PString:
                    result = ConvertArray.FromString(o.ToString(), false);
                    break;
                case RcppDataType.PUnicode:
                    result = ConvertArray.FromUnicodeString(o.ToString(), false);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Index 12 is the last of the eight opcode digits, that is the lowest nibble; a '0' there
        /// counts as a read. Strings shorter than 13 characters give false.
        /// </summary>
        public static bool IsReadOperation(string cmd)
        {
            if (cmd.Length < 13)
            {
                return false;
            }
            return cmd[12] == '0';            
        }
    }

    /// <summary>
    /// Counts the events of received, transmitted and failed traffic for one opcode, along with a
    /// free error message.
    /// </summary>
    public class RcpPlusValueStatus
    {
        private OpCode m_opCode;
        private int m_received;
        private int m_transmitted;
        private int m_receiveError;
        private int m_transmitError;
        private string m_errorMessage;

        public OpCode OpCode
        {
            set { m_opCode = value; }
            get { return m_opCode; }
        }

        public int Received
        {
            set { m_received = value; }
            get { return m_received; }
        }

        public int Transmitted
        {
            set { m_transmitted = value; }
            get { return m_transmitted; }
        }

        public int ReceiveError
        {
            set { m_receiveError = value; }
            get { return m_receiveError; }
        }

        public int TransmitError
        {
            set { m_transmitError = value; }
            get { return m_transmitError; }
        }

        public string ErrorMessage
        {
            set { m_errorMessage = value; }
            get { return m_errorMessage; }
        }

        public RcpPlusValueStatus(OpCode opCode)
        {
            m_opCode = opCode;
        }

        /// <summary>
        /// Adds one to the counter that matches the event; any other event value is ignored.
        /// </summary>
        public void AppendEvent(RcpPlusValueEvent valEvent)
        {
            switch (valEvent)
            {
                case RcpPlusValueEvent.Received:
                    m_received++;
                    break;
                case RcpPlusValueEvent.Transmitted:
                    m_transmitted++;
                    break;
                case RcpPlusValueEvent.ReceiveError:
                    m_receiveError++;
                    break;
                case RcpPlusValueEvent.TransmitError:
                    m_transmitError++;
                    break;
                default:
                    break;
            }
        }



    }
}
