/*
 * Parses and builds "bicom:" command strings and holds the raw value bytes of one such parameter.
 * The constructor takes the header from characters 6 to 15, which it reads as five hex bytes with
 * the operation last. It takes the two-character data type from position 16 and an optional "&"
 * mode of two hex digits. Static helpers turn the same strings into byte frames (GetCmdArr) and
 * read or rewrite parts of the string: the "I" index, the "_RND" number, the operation and the
 * instance nibbles. An instance's value stays null until SetValue is called. Until then, the typed
 * getters return defaults and report the gap through the device's OnValueMissingInCache.
 */
using System;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Converters;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComValue
    {
        #region Fields

        /// <summary>
        /// Operation byte, taken from the fifth header byte (string characters 14 and 15) in the
        /// constructor, or replaced later by SetOperation.
        /// </summary>
        private BiComOperation m_operation;
        /// <summary>
        /// True when the command string contains an "&amp;" at or after position 16; only then does
        /// XmlCommandString append the mode.
        /// </summary>
        private bool m_extension;
        /// <summary>
        /// Mode byte parsed from the two hex digits after "&amp;"; stays zero when they are absent.
        /// </summary>
        private byte m_mode;
        /// <summary>
        /// Raw value bytes, null until SetValue; every getter reads them from offset 0.
        /// </summary>
        private byte[] m_value;
        private BiComDataType m_dataType;
        /// <summary>
        /// Device notified through OnValueMissingInCache when the value is read while empty; it
        /// stays null if the constructor returned early, and then nothing is notified.
        /// </summary>
        Resources.Devices.RcppDevice m_device;
        #endregion

        #region Properties

        /// <summary>
        /// First eight hex characters after "bicom:", i.e. the header without the operation; empty
        /// when the constructor rejected the string.
        /// </summary>
        public string OpCodeString { get; }
        public string XmlCommandString
        {
            get
            {
                // Rebuilds the string from the parsed parts: prefix, the eight opcode characters,
                // and the operation as two upper-case hex digits. Any "I" index or "_RND" suffix
                // in the input is not carried over.
                String commandString = "bicom:" + OpCodeString + String.Format("{0:X2}", (byte)m_operation);
                // The data type text comes from BiComConverter, so it is the converter's spelling,
                // not necessarily the characters in the original string.
                commandString += BiComConverter.GetString(m_dataType);
                if (m_extension)
                {
                    commandString += "&" + String.Format("{0:X2}", m_mode);
                }
                return commandString;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Create a BI-COM parameter object from a XML Command String
        /// (bicom:ppccttttrroo&lt;data_type&gt;[&amp;&lt;mode&gt;] where
        /// pp..protocol block ID
        /// cc..client block ID
        /// tttt..device target ID
        /// rr..register address
        /// oo..operation
        /// data type.. ulong 1bit numeric data representation (u8, u16 or u32) (s16, s8) for signed 16bit and 8bit value (as)(ul)(us) Array numeric data representation, unicode
        /// mode 8bit numeric data representation. Optoional. If not set, mode is zero    
        /// Example: bicom:010601070005s16&amp;01 : Acts as a trigger in a device with the target id 0x0005, addresses the session 0x7, at the register address 0x0001
        /// </summary>
        /// <param name="xmlCommandString"></param>
        /// <param name="device"></param>
        public BiComValue(String xmlCommandString, Resources.Devices.RcppDevice device)
        {
            // Set first so that every early return below leaves an empty opcode instead of null.
            OpCodeString = String.Empty;
            // "bicom:" + "01" + "06" + "0107" + "00" + "05"
            if(xmlCommandString.Length < 17)
            {
                // Strings shorter than 17 characters have no data type character at position 16,
                // so the object stays unparsed with default operation, type and no device.
                return;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return;
            }

            // Eight characters after the prefix, e.g. "bicom:0106010700us" gives "01060107".
            OpCodeString = xmlCommandString.Substring("bicom:".Length, 8);

            string hdr = xmlCommandString.Substring("bicom:".Length, 10);

            // Searching from 16 keeps the "&" from matching anything inside the prefix or the ten
            // header characters.
            int ext = xmlCommandString.IndexOf("&", 16);

            byte[] hdrBytes;
            try
            {
                // The same ten hex characters as above become five bytes; invalid hex makes the
                // conversion throw, and the constructor then gives up with defaults.
                hdrBytes = Utility.ConvertArray.StringToByteArray(xmlCommandString.Substring(6,10));
            }
            catch
            {
                return;
            }
            //1) Device Type
            byte deviceType = hdrBytes[0];
            //2) Server Type
            BiComServerType serverType = (BiComServerType)hdrBytes[1] ;
            //3) Target Type
            ushort targetType = (ushort)( (ushort)(hdrBytes[2] << 8) | hdrBytes[3]);

            // Only the fifth byte is kept; the decoded device, server and target values above are
            // not stored.
            m_operation = (BiComOperation)hdrBytes[4] ;

            BiComDataType dataType;

            if (ext > 0)
            {
                m_extension = true;

                // The data type is always read at position 16 whether or not a mode follows, so
                // "us&01" still yields U16.
                dataType = ParseDataType(xmlCommandString);

                // The mode needs two characters after "&"; with fewer, m_extension is still true
                // but the mode stays zero.
                if (xmlCommandString.Length >= (ext + 3))
                {
                    try
                    {
                        m_mode = Convert.ToByte(xmlCommandString.Substring(ext + 1, 2), 16);
                    }
                    catch
                    {
                        // Returning here skips the assignments below, so a bad mode leaves the
                        // data type unknown and the device unset.
                        return;
                    }
                }


            }
            else
            {

                dataType = ParseDataType(xmlCommandString);

            }
            m_value = null;
            m_dataType = dataType;
            m_device = device;
            // Announces at construction that no value is cached yet for this command.
            m_device?.OnValueMissingInCache(xmlCommandString);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Boxes the decoded value by data type; the three Ascii types return the raw byte array
        /// itself. Types with no getter, including S8 and S32, yield null.
        /// </summary>
        public object GetTypedValue()
        {
            switch (m_dataType)
            {
                case BiComDataType.U16:
                    return GetUInt16();
                case BiComDataType.S16:
                    return GetInt16();
                case BiComDataType.U8:
                    return GetByte();
                case BiComDataType.String:
                    return GetString();
                case BiComDataType.U32:
                    return GetUInt32();
                case BiComDataType.AsciiBin:
                case BiComDataType.AsciiStr:
                case BiComDataType.AsciiList:
                    return m_value;
                case BiComDataType.S8:
                case BiComDataType.U64:
                case BiComDataType.S32:
                case BiComDataType.S64:
                case BiComDataType.Float:
                case BiComDataType.Double:
                case BiComDataType.UnknownDataType:
                default:
                    return null;
            }
        }

        public BiComDataType GetDataType()
        {
            if (m_dataType == BiComDataType.UnknownDataType)
            {
                // An unknown type is reported as U16, so callers always get a concrete type.
                return BiComDataType.U16;
            }
            return m_dataType;
        }


        /// <summary>
        /// gets value depending on Datatype as string
        /// </summary>
        /// <returns></returns>
        public String GetValueString()
        {
            byte[] valArr = m_value;
            // A null or empty value notifies the device and yields an empty string before the type
            // is looked at.
            if (valArr == null || valArr.Length == 0)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return string.Empty;
            }

            if (m_dataType== BiComDataType.UnknownDataType)
            {
                return string.Empty;
            }

            switch (m_dataType)
            {
                case BiComDataType.U16:
                    return GetUInt16().ToString();
                case BiComDataType.S16:
                    return GetInt16().ToString();
                case BiComDataType.U8:
                    return GetByte().ToString();
                case BiComDataType.String:
                    return GetString();
                case BiComDataType.U32:
                    return GetUInt32().ToString();
                case BiComDataType.AsciiBin:
                case BiComDataType.AsciiStr:
                case BiComDataType.AsciiList:
                    // Ascii types are rendered from the whole buffer through
                    // ConvertArray.ToBinAscii.
                    return Utility.ConvertArray.ToBinAscii(valArr, 0, valArr.Length);
                case BiComDataType.S8:
                case BiComDataType.U64:
                case BiComDataType.S32:
                case BiComDataType.S64:
                case BiComDataType.Float:
                case BiComDataType.Double:
                default:
                    return "";
            }
        }

        /// <summary>
        /// gets value as as byte
        /// </summary>
        /// <returns></returns>
        public byte GetByte()
        {
            byte[] val = m_value;

            // Needs at least one byte; any further bytes are ignored.
            if (val == null || val.Length < 1)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            return val[0];
        }

        /// <summary>
        /// gets value as byte array
        /// </summary>
        /// <returns></returns>
        public byte[] GetByteArr()
        {
            byte[] val = m_value;

            if (val == null)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
            }
            // Returns the stored array itself, so changes the caller makes to it change this
            // object's value.
            return val;
        }

        /// <summary>
        /// gets value as Int16
        /// </summary>
        /// <returns></returns>
        public Int16 GetInt16()
        {
            byte[] val = m_value;

            // Needs two bytes; a shorter buffer notifies the device and returns 0, and a
            // conversion failure is logged and also returns 0.
            if (val == null || val.Length < 2)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            try
            {
                return Utility.ConvertArray.ToInt16(val, 0);
            }
            catch
            {
                CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.CORE, "BiComValue.GetInt16(): Could not convert value to Int16.");
            }
            return 0;
        }

        /// <summary>
        /// gets Value as UInt16
        /// </summary>
        /// <returns></returns>
        public UInt16 GetUInt16()
        {
            byte[] val = m_value;

            // Same rule as GetInt16: at least two bytes, 0 on missing or failed conversion.
            if (val == null || val.Length < 2)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }

            try
            {
                return Utility.ConvertArray.ToUInt16(val, 0);
            }
            catch
            {
                CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.CORE, "BiComValue.GetUInt16(): Could not convert value to UInt16.");
            }
            return 0;
        }

        /// <summary>
        /// gets value as UInt32
        /// </summary>
        /// <returns></returns>
        public UInt32 GetUInt32()
        {
            byte[] val = m_value;

            // Needs four bytes; the byte order is whatever ConvertArray.ToUInt32 applies.
            if (val == null || val.Length < 4)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            try
            {
                return Utility.ConvertArray.ToUInt32(val, 0);
            }
            catch
            {
                CmLog.Log(Mivotra.Config.ConfigManager.Shared.Enumerators.Logging.LoggingType.CORE, "BiComValue.GetUInt32(): Could not convert value to UInt32.");
            }
            return 0;
        }

        /// <summary>
        /// gets value as string
        /// </summary>
        /// <returns></returns>
        public String GetString()
        {
            byte[] val = m_value;

            // Only null notifies the device; an empty array returns "" silently.
            if (val == null)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
            }
            if (val == null || val.Length == 0)
            {
                return "";
            }
            // Decodes the bytes as Unicode text through ConvertArray.
            return Utility.ConvertArray.ToStringFromUnicode(val);
        }

        /// <summary>
        /// Extract the Command Byte Array from the xmlCommandString
        /// </summary>
        /// <param name="xmlCommandString"></param>
        /// <returns></returns>
        public static byte[] GetCmdArr(String xmlCommandString)
        {
            // Returns null for short or non-"bicom:" strings instead of throwing.
            if (xmlCommandString.Length < 17)
            {
                return null;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return null;
            }

            byte[] index = null;

            // An "I<digits>" suffix, if present, is appended to the frame as two bytes written by
            // ConvertArray.FromUInt16.
            int indexInt = ParseIndex(xmlCommandString);

            if (indexInt >= 0)
            {
                index = new byte[2];
                Utility.ConvertArray.FromUInt16(ref index, 0, (UInt16)indexInt);
            }

            // The "&" search starts at 17 here, one later than in the constructor.
            int ext = xmlCommandString.IndexOf("&", 17);

            if (ext > 0 && xmlCommandString.Length >= (ext + 3))
            {
                if (index != null)
                {
                    // With a mode, the mode hex is put in front of the ten header characters. For
                    // "bicom:0106010700us&01I3" this parses "010106010700" into six bytes, and the
                    // two index bytes for 3 follow.
                    return Utility.ConvertArray.Concat(Utility.Ut.ParseAsciiHexToByteArr(xmlCommandString.Substring(ext + 1, 2) + xmlCommandString.Substring(6, 10), 0, 0), index);
                }
                return Utility.Ut.ParseAsciiHexToByteArr(xmlCommandString.Substring(ext + 1, 2) + xmlCommandString.Substring(6, 10), 0, 0);
            }

            if (index != null)
            {
                return Utility.ConvertArray.Concat(Utility.Ut.ParseAsciiHexToByteArr(xmlCommandString, 6, 10), index);
            }
            // Without a mode, the frame is just the five header bytes parsed from position 6.
            return Utility.Ut.ParseAsciiHexToByteArr(xmlCommandString, 6, 10);
        }

        /// <summary>
        /// Extract the Command Byte Array from the xmlCommandString including Value
        /// </summary>
        /// <param name="xmlCommandString"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static byte[] GetCmdArr(String xmlCommandString, byte[] val)
        {
            if (xmlCommandString.Length < 17)
            {
                return null;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return null;
            }

            // The prefix and length checks above repeat those in the one-argument overload, which
            // still returns null for anything it cannot build.
            byte[] fullCmdArr = GetCmdArr(xmlCommandString);

            if (fullCmdArr == null)
            {
                return null;
            }
            if (val == null)
            {
                return fullCmdArr;
            }

            // The raw value bytes go after the header and index bytes unchanged; a null value
            // sends the bare command.
            return fullCmdArr.Concat(val).ToArray();
        }

        /// <summary>
        /// Extract the Command Byte Array from the xmlCommandString including Value
        /// </summary>
        /// <param name="xmlCommandString"></param>
        /// <param name="val"></param>
        /// <param name="valByteOrder"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static byte[] GetCmdArr(String xmlCommandString, object val, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder valByteOrder, BiComDataType type)
        {
            if (xmlCommandString.Length < 17)
            {
                return null;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return null;
            }

            byte[] fullCmdArr = GetCmdArr(xmlCommandString);

            if (fullCmdArr == null)
            {
                return null;
            }
            if (val == null)
            {
                return fullCmdArr;
            }

            byte[] valueArr = ConvertToByteArray(val, valByteOrder, type);
            // A value that cannot be converted for the given type drops the whole frame, not just
            // the value.
            if (valueArr == null)
            {
                return null;
            }
            return fullCmdArr.Concat(valueArr).ToArray();
        }


        /// <summary>
        /// Extract the Command Byte Array including Error from the xmlCommandString
        /// </summary>
        /// <param name="xmlCommandString"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static byte[] GetCmdArr(String xmlCommandString, BiComError error)
        {
            if (xmlCommandString.Length < 17)
            {
                return null;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return null;
            }

            byte[] fullCmdArr = GetCmdArr(xmlCommandString);

            if (fullCmdArr == null)
            {
                return null;
            }

            byte[] errorArr = new byte[2];

            errorArr[0] = 0;
            // The error is sent as two bytes: a zero byte, then the low byte of the error code.
            errorArr[1] = (byte)((byte)error & 0xff);

            return fullCmdArr.Concat(errorArr).ToArray();
        }

        /// <summary>
        /// Turns the strings "true" and "false" into a bool, so the numeric conversions below give
        /// 1 or 0 for them. Non-string values pass through unchanged.
        /// </summary>
        private static object CheckBoolString(object val)
        {
            if ((val.GetType() == typeof(String)) && (bool.TryParse((String)val, out bool b)))
            {
                return b;
            }
            return val;
        }


        public static byte[] ConvertToByteArray(string dataValue, string dataType)
        {
            // Text-based overload that always uses big-endian order and resolves the type name
            // through BiComConverter.
            return ConvertToByteArray(dataValue, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder.BigEndian, BiComConverter.GetBiComDataType(dataType));
        }

        /// <summary>
        /// Serializes a value for writing. Out-of-range or unparsable input, such as 300 for U8,
        /// makes Convert throw, and the catch turns that into null. Types without a case, including
        /// S8, the 64-bit types and Float, also give null. S32 is handled here, although
        /// GetTypedValue and the getters do not read it back.
        /// </summary>
        public static byte[] ConvertToByteArray(object dataValue, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder byteOrder, BiComDataType dataType)
        {
            try
            {
                switch (dataType)
                {
                    case BiComDataType.U16:
                        UInt16 uInt16 = Convert.ToUInt16(CheckBoolString(dataValue));
                        return Utility.ConvertArray.ToUInt16Arr(uInt16, byteOrder);

                    case BiComDataType.S16:
                        Int16 int16 = Convert.ToInt16(CheckBoolString(dataValue));
                        return Utility.ConvertArray.ToInt16Arr(int16, byteOrder);

                    case BiComDataType.U8:
                        byte[] uIn8Arr = new byte[1];
                        uIn8Arr[0] = Convert.ToByte(CheckBoolString(dataValue));
                        return uIn8Arr;

                    case BiComDataType.String:
                        return Utility.ConvertArray.ToUnicodeArr(Convert.ToString(dataValue), byteOrder);

                    case BiComDataType.U32:
                        UInt32 uInt32 = Convert.ToUInt32(CheckBoolString(dataValue));
                        return Utility.ConvertArray.ToUInt32Arr(uInt32, byteOrder);

                    case BiComDataType.S32:
                        Int32 int32 = Convert.ToInt32(CheckBoolString(dataValue));
                        return Utility.ConvertArray.ToInt32Arr(int32, byteOrder);

                    case BiComDataType.AsciiBin:
                    case BiComDataType.AsciiStr:
                    case BiComDataType.AsciiList:
                        // A byte array passes through as is; any other value is taken as ASCII hex
                        // text.
                        if (dataValue.GetType() == typeof(byte[]))
                        {
                            return (byte[])dataValue;
                        }
                        return Utility.Ut.ParseAsciiHexToByteArr(dataValue.ToString(), 0, 0);
                    case BiComDataType.S8:
                    case BiComDataType.U64:
                    case BiComDataType.S64:
                    case BiComDataType.Double:
                    case BiComDataType.UnknownDataType:
                    default:
                        return null;
                }
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Set the Value as byte array
        /// </summary>
        /// <param name="val"></param>
        public void SetValue(byte[] val)
        {
            m_value = val;
        }

        /// <summary>
        /// Set the Value as tail starting from arrStart in arr
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="arrStart"></param>
        public void SetValue(byte[] arr, int arrStart)
        {
            // Copies everything from arrStart to the end of arr.
            SetValue(arr, arrStart, arr.Length - arrStart);
        }

        /// <summary>
        /// Set the Value as arr content starting from arrStart with length arrLen
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="arrStart"></param>
        /// <param name="arrLen"></param>
        public void SetValue(byte[] arr, int arrStart, int arrLen)
        {
            // Copies into a new array, so later changes to arr do not affect the stored value. A
            // range that runs past arr throws from the array index.
            byte[] val = new byte[arrLen];

            int k = 0;

            for (int i = arrStart; i < (arrStart + arrLen); i++)
            {
                val[k] = arr[i];
                k++;
            }
            SetValue(val);
        }

        /// <summary>
        /// Set the data Type
        /// </summary>
        /// <param name="dataType"></param>
        public void SetDataType(BiComDataType dataType)
        {
            m_dataType = dataType;
        }

        /// <summary>
        /// Set the BiCom operation
        /// </summary>
        /// <param name="xmlCommandString"></param>
        public void SetOperation(String xmlCommandString)
        {
            if (xmlCommandString.Length < 17)
            {
                return;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return;
            }
            // Characters 14 and 15 hold the operation, as in the constructor's fifth header byte.
            m_operation = ParseOperation(xmlCommandString[14],xmlCommandString[15]);
        }

        /// <summary>
        /// gets the BiCom operation from Command String
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static Boolean ParseCommandString(String xmlCommandString, ref BiComOperation operation)
        {
            if (xmlCommandString.Length < 17)
            {
                return false;
            }

            if (!xmlCommandString.StartsWith("bicom:"))
            {
                return false;
            }

            // On a short or non-"bicom:" string, false is returned and operation keeps its
            // incoming value.
            operation = ParseOperation(xmlCommandString[14],xmlCommandString[15]);

            return true;
        }



        /// <summary>
        /// parses operation from two chars
        /// </summary>
        /// <param name="ch1"></param>
        /// <param name="ch2"></param>
        /// <returns></returns>
        public static BiComOperation ParseOperation(char ch1, char ch2)
        {
            // The two characters are combined by ConvertArray.CharsToByte and the byte is cast to
            // the operation enum.
            return (BiComOperation) Utility.ConvertArray.CharsToByte(ch1, ch2);
        }

        /// <summary>
        /// gets the BiComDataType from the xmlCommandString
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public static BiComDataType ParseDataType(String command)
        {
            // Callers must ensure position 16 exists; when the string ends there, the second
            // character defaults to '0'.
            char type1 = command[16];
            char type2 = command.Length > 17 ? command[17] : '0';

        
            // Mapping: "uc" U8, "us" U16, "ul" U32. Any other character after 'u' falls through to
            // UnknownDataType.
            if (type1 == 'u')
            {
                if (type2 == 'c')
                {
                    return BiComDataType.U8;
                }
                if (type2 == 's')
                {
                    return BiComDataType.U16;
                }
                if (type2 == 'l')
                {
                    return BiComDataType.U32;
                }
            }
            else
            {
                if (type1 == 's')
                {
                    // Only "ss" is S16; 's' followed by anything else, including "s8", is String.
                    if (type2 == 's')
                    {
                        return BiComDataType.S16;
                    }
                    return BiComDataType.String;
                }
                if (type1 == 'a')
                {
                    // "al" AsciiList, "as" AsciiStr, and 'a' with any other second character
                    // AsciiBin.
                    if (type2 == 'l')
                    {
                        return BiComDataType.AsciiList;
                    }
                    if (type2 == 's')
                    {
                        return BiComDataType.AsciiStr;
                    }
                    return BiComDataType.AsciiBin;
                }
            }
            return BiComDataType.UnknownDataType;
        }

        /// <summary>
        /// parses the Index from string
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static int ParseIndex(String cmd)
        {
            if (cmd == null || cmd.Length < 18)
            {
                return -1;
            }

            // Takes the first "I" at or after position 17, past the header and the first data type
            // character.
            int indexStart = cmd.IndexOf("I", 17);

            if(indexStart < 0)
            {
                return -1;
            }

            bool end = false;

            String indexValueStr = "";

            // Collects digits right after the "I" and stops at the first non-digit, so "…usI12&01"
            // gives 12.
            for (int i = indexStart + 1; i < cmd.Length; i++)
            {
                char c = cmd[i];
                switch (c)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        indexValueStr += cmd[i].ToString();
                        break;

                    default:
                        end = true;
                        break;
                }

                if (end)
                {
                    break;
                }
            }

            int indexValue = -1;

            if(indexValueStr.Length > 0)
            {
                try
                {
                    // A digit run too large for int makes Parse throw, and -1 is returned, the
                    // same as "no index".
                    indexValue = int.Parse(indexValueStr);
                }
                catch
                {
                    indexValue = -1;
                }
            }

            return indexValue;
        }

        /// <summary>
        /// parses the RND from string
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static UInt16 ParseRND(String cmd, Utility.ValueOptions vo)
        {
            if (cmd == null || cmd.Length < 18)
            {
                return CheckConfBicomCommandNumDescr(0, vo);
            }

            // Missing "_RND", or a null or short string, falls back to the configured default
            // through CheckConfBicomCommandNumDescr.
            int rndStart = cmd.IndexOf("_RND", 17);

            if (rndStart < 0)
            {
                return CheckConfBicomCommandNumDescr(0, vo);
            }

            // After adding 3, the loop's start at rndStart + 1 lands on the first character after
            // "_RND", so "…_RND42x" yields 42.
            rndStart += 3;

            bool end = false;

            String rndValueStr = "";

            for (int i = rndStart + 1; i < cmd.Length; i++)
            {
                char c = cmd[i];
                switch (c)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        rndValueStr += cmd[i].ToString();
                        break;

                    default:
                        end = true;
                        break;
                }

                if (end)
                {
                    break;
                }
            }

            UInt16 rndValue = 0;

            if (rndValueStr.Length > 0)
            {
                try
                {
                    // Values above 65535 fail to parse and become 0, which again lets the
                    // configured default apply.
                    rndValue = UInt16.Parse(rndValueStr);
                }
                catch
                {
                    rndValue = 0;
                }
            }
            return CheckConfBicomCommandNumDescr(rndValue, vo);
        }

        /// <summary>
        /// Checks the macro confNumDiscr in command XML Value description. If the command numDescr is set to zero, the confNumDiscr is used.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="vo"></param>
        /// <returns></returns>
        public static UInt16 CheckConfBicomCommandNumDescr(UInt16 index, Utility.ValueOptions vo)
        {
            // Zero means "not set": it is replaced by the ValueOptions default when one is present
            // and positive; otherwise the index is returned unchanged.
            if (index == 0 && vo != null && vo.ConfBicomCommandNumDescr > 0)
            {
                return vo.ConfBicomCommandNumDescr;
            }
            return index;
        }

        /// <summary>
        /// sets the operation into string
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static String SetOperation(String cmd, int operation)
        {
            if (cmd == null || cmd.Length < 16)
            {
                return cmd;
            }

            // Replaces characters 14 and 15 with the operation in hex. X2 only sets a minimum
            // width, so a value above 0xFF writes more digits and shifts the rest of the string.
            return cmd.Substring(0, 14) + String.Format("{0:X2}", operation) + cmd.Substring(16);
        }

        /// <summary>
        /// sets the index in to string
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static String SetIndex(String cmd, int index)
        {
            // Appends unconditionally; ParseIndex reads only the first "I", so an index already
            // present takes precedence over this one.
            return cmd + String.Format("I{0}", index);
        }

        /// <summary>
        /// write the instance number into the id pattern of the input string
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static String SetIdInstance(String cmd, int instance)
        {
            if (cmd == null || cmd.Length < 16)
            {
                return cmd;
            }

            byte blockPatternProtocol = 0;
            byte blockPatternClient = 0;

            try
            {
                // Reads the two bytes at string positions 10 to 13, which are the third and fourth
                // header bytes (the constructor's target value).
                blockPatternProtocol = (byte)Convert.ToByte(cmd.Substring(10, 2), 16);
                blockPatternClient = (byte)Convert.ToByte(cmd.Substring(12, 2), 16);
            }
            catch
            {
                return cmd;
            }

            byte blockPatternInstance = (byte)(instance & 0xff);
            // The instance's high nibble is added to the first byte and its low nibble to the high
            // nibble of the second byte. With "0100" and instance 0x25 the result is "0350". Byte
            // arithmetic wraps if the nibbles were already in use.
            blockPatternProtocol = (byte)((byte)(blockPatternProtocol) + ((byte)((blockPatternInstance & 0xf0)>>4)));
            blockPatternClient = (byte)((byte)(blockPatternClient) + ((byte)((blockPatternInstance & 0x0f) << 4)));

            return cmd.Substring(0, 10) + String.Format("{0:X2}{1:X2}", blockPatternProtocol, blockPatternClient) + cmd.Substring(14);
        }

        /// <summary>
        /// get the instance from the command using the patten as mask to subtract the id
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="idPattern"></param>
        /// <returns></returns>
        public static int GetIdInstance(String cmd, byte idPattern)
        {
            if (cmd == null || cmd.Length < 16)
            {
                return -1;
            }

            byte blockPatternProtocol = 0;
            byte blockPatternClient = 0;

            try
            {
                blockPatternProtocol = (byte)Convert.ToByte(cmd.Substring(10, 2), 16);
                blockPatternClient = (byte)Convert.ToByte(cmd.Substring(12, 2), 16);
            }
            catch
            {
                return -1;
            }

            // Reverses SetIdInstance: the first byte's low nibble becomes the high nibble and the
            // second byte's high nibble becomes the low nibble, each minus the matching nibble of
            // idPattern. With "0350" and pattern 0x10: (0x30 - 0x10) | (0x05 - 0x00) = 0x25.
            blockPatternProtocol = ((byte)(((blockPatternProtocol & 0x0f) << 4) - (idPattern & 0xf0)));
            blockPatternClient = ((byte)(((blockPatternClient & 0xf0) >> 4) - (idPattern & 0x0f)));

            return (int)(blockPatternProtocol | blockPatternClient);
        }

        /// <summary>
        /// gets the operation code of the command
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string GetOpCodeString(string cmd)
        {
            if (!string.IsNullOrEmpty(cmd) && cmd.Length >= 14 && cmd.StartsWith("bicom:"))
            {
                // The eight characters after the prefix, matching the OpCodeString property;
                // anything that fails the checks, even null, is returned unchanged.
                return cmd.Substring(6, 8);
            }
            return cmd;
        }

        /// <summary>
        /// Check if the opcode is of readonly operation
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static bool IsReadOperation(string cmd)
        {
            // Too short to hold an operation counts as read-only.
            if (cmd == null || cmd.Length < 16)
            {
                return true;
            }
            // Only the operation's first hex digit is checked, so every operation in the 0x20–0x3F
            // and 0x80–0x9F ranges counts as a write.
            string opStr = cmd.Substring(14, 1);

            if (opStr == "2" || opStr == "3" || opStr == "8" || opStr == "9")
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
