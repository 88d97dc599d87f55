/*
 * Defines the XML shape of an rcp reply, made up of RcppCgiResponse with its Command and
 * RcppResult parts, and the DoCgiRcppRequest extension that fills one in. DoCgiRcppRequest reads
 * string parameters from a NameValueCollection and encodes the payload according to the type name.
 * It then packs command, type and direction into one 32-bit value, sends it to the device, and
 * formats the reply bytes into string, hex and decimal fields. ToString serializes the object back
 * to indented XML, and GetContentAsBytes turns a parsed result back into bytes according to the
 * type name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Byte;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Utility;

[XmlRoot("rcp")]
public sealed class RcppCgiResponse
{
    [XmlElement("command")]
    public Command Command { get; set; }
    [XmlElement("type")]  // F_FLAG, T_OCTET, ...
    
	public string Type { get; set; }
    
	[XmlElement("direction")] public string Direction { get; set; }
    [XmlElement("num")] public int Num { get; set; }
    [XmlElement("idstring")] public string IdString { get; set; }
    [XmlElement("payload")] public string Payload { get; set; }
    [XmlElement("sessionid")] public string SessionId { get; set; }
    [XmlElement("auth")] public int Auth { get; set; }
    [XmlElement("protocol")] public string Protocol { get; set; }
    [XmlElement("result")] public RcppResult Result { get; set; }

    /// <summary>
    /// Mirror of DataTypesReverse. An entry added to one table needs the matching entry in the
    /// other.
    /// </summary>
    internal static readonly Dictionary<RcppDataType, string> DataTypes = new()
    {
        { RcppDataType.Flag,     "F_FLAG"},// F_FLAG 
        { RcppDataType.TOctet,   "T_OCTET"},// T_OCTET 
        { RcppDataType.TWord,    "T_WORD" },// T_WORD 
        { RcppDataType.TInt,     "T_INT"},// T_INT 
        { RcppDataType.TDWord,   "T_DWORD" },// T_DWORD 
        { RcppDataType.POctet,   "P_OCTET"},// P_OCTET 
        { RcppDataType.PString,  "P_STRING"},// P_STRING 
        { RcppDataType.PUnicode, "P_UNICODE"} // P_UNICODE 
    };

    /// <summary>
    /// Used by DoCgiRcppRequest. A missing type parameter makes TryGetValue throw
    /// ArgumentNullException, while an unknown name leaves the data type at the enum's zero value.
    /// </summary>
    internal static readonly Dictionary<string, RcppDataType> DataTypesReverse = new()
    {
        { "F_FLAG",    RcppDataType.Flag     }, // F_FLAG
        { "T_OCTET",   RcppDataType.TOctet   }, // T_OCTET
        { "T_WORD",    RcppDataType.TWord    }, // T_WORD
        { "T_INT",     RcppDataType.TInt     }, // T_INT
        { "T_DWORD",   RcppDataType.TDWord   }, // T_DWORD
        { "P_OCTET",   RcppDataType.POctet   }, // P_OCTET
        { "P_STRING",  RcppDataType.PString  }, // P_STRING
        { "P_UNICODE", RcppDataType.PUnicode }  // P_UNICODE
    };

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to build instances.
    /// </summary>
    public RcppCgiResponse() { }

    public RcppCgiResponse(Command command, string type, string direction, int num, RcppResult result, 
                   string idString = null, string payload = null, string sessionId = null, int auth = 0, string protocol = null) 
    {
        Command = command;
        Type = type;
        Direction = direction;
        Num = num;
        Result = result;
        IdString = idString;
        Payload = payload;
        SessionId = sessionId;
        Auth = auth;
        Protocol = protocol;
    }

    public override string ToString()
    {
        try
        {
            // XML serializieren mit XmlSerializer
            var serializer = new XmlSerializer(typeof(RcppCgiResponse));

            // defaultnamespace abschalten
            var ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace keeps the serializer from adding its
            // default xsi and xsd declarations, so the root is written as a plain rcp element.
            ns.Add(string.Empty, string.Empty);

            using (var writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8,
                NamespaceHandling = NamespaceHandling.OmitDuplicates // falls doch andere Namespaces genutzt werden
            }))
            {
                serializer.Serialize(xmlWriter, this, ns);
                return writer.ToString();
            }
        }
        catch (Exception ex)
        {
            // Serialization errors produce an error element instead of an exception, so callers
            // always get a string back.
            return $"<error>Failed to serialize RcppCgiResponse: {ex.Message}</error>";
        }
    }
    
	private static byte[] ParseHexStringToByteArray(string hexString)
	{
		// Spaces, dashes and newlines are stripped first. For example, "0A-1B 2C" becomes
		// "0A1B2C", which gives the three bytes 0x0A, 0x1B and 0x2C. Any other non-hex character
		// causes a FormatException from the length check or from Convert.ToByte.
		hexString = hexString.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("\n", string.Empty);
		if (hexString.Length % 2 != 0)
		{
			throw new FormatException("Invalid hex string length.");
		}
		byte[] bytes = new byte[hexString.Length / 2];
		for (int i = 0; i < bytes.Length; i++)
		{
			bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
		}
		return bytes;
	}
    
	/// <summary>
	/// Returns the content of the Result Node as bytes.
	/// </summary>
    public byte[] GetContentAsBytes()
	{
		// Any error text in the result aborts with an exception before the type is examined.
		if (!string.IsNullOrEmpty(Result.Error))
			throw new InvalidOperationException("RCPP Error: " + Result.Error);

        // Switches on the raw Type string, so the name must match exactly, including case.
        switch (Type)
        {
            case "F_FLAG":
                // Decimal-to-integer casts throw OverflowException when the value is out of range.
                // For example, 300 as a T_OCTET throws rather than wrapping around.
                return new byte[] { (byte)Result.DecimalValue };
            case "T_OCTET":
                return new byte[] { (byte)Result.DecimalValue };
            case "T_WORD":
                // Multi-byte values come out big-endian. A T_WORD of 0x1234 gives the bytes 12 34.
                return AdjustByteOrder(BitConverter.GetBytes((ushort)Result.DecimalValue));
            case "T_INT":
                return AdjustByteOrder(BitConverter.GetBytes((int)Result.DecimalValue));
            case "T_DWORD":
                return AdjustByteOrder(BitConverter.GetBytes((uint)Result.DecimalValue));
            case "P_OCTET":
                // P_OCTET content is read as hex text, and absent content gives an empty array.
                return Result.StringContent == null ? new byte[0] : ParseHexStringToByteArray(Result.StringContent);
            case "P_STRING":
                // ASCII encoding turns characters outside 0 to 127 into '?'.
                return Result.StringContent == null ? new byte[0] : Encoding.ASCII.GetBytes(Result.StringContent);
            case "P_UNICODE":
                return Result.StringContent == null ? new byte[0] : Encoding.Unicode.GetBytes(Result.StringContent);
            default:
                throw new NotSupportedException($"Type '{Type}' is not supported.");
        }
    }
    
	private static byte[] AdjustByteOrder(byte[] bytes)
    {
        // Reversing only on little-endian hosts makes the result big-endian on any host.
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }
        return bytes;
    }
}

public sealed class Command
{
    [XmlElement("hex")] public string Hex { get; set; }
    [XmlElement("dec")] public uint  Dec { get; set; }
}

public sealed class RcppResult
{
    [XmlElement("err")] public string Error { get; set; }
    [XmlElement("len")] public string Length { get; set; }
    [XmlElement("str")] public string StringContent { get; set; }
    
    /// <summary>
    /// The Hex Value of the report result as a string!
    /// </summary>
    [XmlElement("hex")]
    public string HexContent
    {
	    get {
		    return m_hexContent;
	    }
	    // Setting HexContent also fills HexValue, including when XmlSerializer assigns it during
	    // deserialization. An optional 0x is dropped and the rest is parsed as hex: "0x00FF" gives
	    // 255, and "FFFFFFFF" gives -1 because HexNumber parsing reads two's complement. Empty or
	    // unparsable text clears HexValue.
	    set {
		    this.m_hexContent = value;
		    if (!string.IsNullOrEmpty(value))
		    {
			    string hex = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value.Substring(2) : value;
			    int number;
			    bool result = int.TryParse(hex, NumberStyles.HexNumber, null, out number);
			    if (result)
			    {
				    HexValue = number;
			    }
			    else
			    {
				    HexValue = null;
			    }
		    }
		    else
		    {
			    HexValue = null;
		    }
	    }
    }
    
	private string m_decimalContent;
    private string m_hexContent;
    
	[XmlIgnore]
    public int? HexValue { get; private set; }
    
	/// <summary>
	/// The Decimal Report result as a string!
	/// </summary>
    [XmlElement("dec")]
    public string DecimalContent
    {
	    get {
		    return m_decimalContent;
	    }
	    set {
		    m_decimalContent = value;
		    // Parsing uses the current culture. Unlike HexContent, text that does not parse leaves
		    // DecimalValue unchanged; for example, null after "12" keeps 12.
		    if (decimal.TryParse(value, out var result))
		    {
			    DecimalValue = result;
		    }
	    }
    }

    [XmlIgnore]
    public decimal DecimalValue { get; private set; }
}

// Extension-Methode für den RCPP-Request
public static class RcppCgiExtensions
{
    /// <summary>
    /// Null or empty text gives 0. Otherwise an optional 0x is dropped, and Convert.ToUInt16 throws
    /// for non-hex text or values above 0xFFFF.
    /// </summary>
    private static ushort ParseHexToUInt16(string hex)
    {
        if (string.IsNullOrEmpty(hex))
            return 0;

        if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            hex = hex.Substring(2);
        }

        return Convert.ToUInt16(hex, 16);
    }

    public static async Task<RcppCgiResponse> DoCgiRcppRequest(this RcppDevice dev, NameValueCollection request)
    {
        // Parameter aus dem Request extrahieren
        string command = request["command"];
        string dataType = request["type"];
        string direction = request["direction"];
        // When num is absent it defaults to 0. Non-numeric text makes int.Parse throw before
        // anything is sent.
        int num = int.Parse(request["num"] ?? "0");
        string idString = request["idstring"] ?? "";
        string payload = request["payload"] ?? "";
        string sessionId = request["sessionid"] ?? "0x00000000";

        // DataType mappen
        RcppDataType dt;
        RcppCgiResponse.DataTypesReverse.TryGetValue(dataType, out dt);

        // Payload in Byte-Array serialisieren
        byte[] payloadBytes = null;
        // A 0x prefix switches numeric payloads to base 16 and is removed from payload. Because of
        // this, the payload echoed in the response lacks the prefix, and for P_OCTET it also lacks
        // spaces.
        if (!string.IsNullOrEmpty(payload))
        {
                int numBase = 10;
                if (payload.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    payload = payload.Substring(2);
                    numBase = 16;
                }

                switch (dt)
                {
                    case RcppDataType.Flag:
                    case RcppDataType.TOctet:
                        payloadBytes = new byte[1];

                        payloadBytes[0] = Convert.ToByte(payload, numBase);
                        break;
                    case RcppDataType.TWord:
                        // Numeric payloads are requested in little-endian order, whereas
                        // GetContentAsBytes returns big-endian bytes.
                        payloadBytes = ArrayConverters.ToUInt16Arr(GuardedConvert.ToUInt16(payload, numBase), ByteOrder.LittleEndian);
                        break;
                    case RcppDataType.TDWord:
                        payloadBytes = ArrayConverters.ToUInt32Arr(GuardedConvert.ToUInt32(payload, numBase), ByteOrder.LittleEndian);
                        break;
                    case RcppDataType.TInt:
                        // Hex T_INT text goes through Convert.ToInt32, so "FFFFFFFF" gives -1.
                        // Decimal text goes through GuardedConvert.
                        payloadBytes = ArrayConverters.ToInt32Arr(numBase == 16 ? Convert.ToInt32(payload, 16) : GuardedConvert.ToInt32(payload), ByteOrder.LittleEndian);
                        break;
                    case RcppDataType.POctet:
                        payload = payload.Replace(" ", "");
                        payloadBytes = ArrayConverters.StringToByteArray(payload);
                        break;
                    default:
                        // This branch handles P_STRING, P_UNICODE and any type name that did not
                        // map.
                        payloadBytes = ArrayConverters.FromString(payload, payload.Length);
                        break;
                }
        }

        // RCPP-Command aufbauen
        UInt32 commandUint = ParseHexToUInt16(command);
        byte directionByte = direction.Equals("WRITE", StringComparison.OrdinalIgnoreCase) ? (byte)'1' : (byte)'0';
        // The command occupies bits 16 to 31, the RcppDataType value bits 8 to 15, and the ASCII
        // character '1' for WRITE or '0' otherwise bits 0 to 7. For example, command 0x0a3c, a
        // type whose enum value is 1, and WRITE give 0x0A3C0131.
        UInt32 rcppCommand = ( commandUint << 16 ) | ((UInt32)dt << 8) | directionByte;


        // RCPP-Request ausführen
        RcppResult result = null;
        // Only the device call and the decoding of the reply are inside the try. Parsing errors
        // from the parameters and payload above reach the caller.
        try
        {
            byte[] reply = await dev.DoRcppRequest(rcppCommand, num, payloadBytes, System.Threading.CancellationToken.None);

            result = new RcppResult();

            if (dt == RcppDataType.PString)
            {
                // Hier gehen wir von UTF8 aus (für Unicode analog mit Encoding.Unicode)
                result.StringContent = SanitizeForXml(Encoding.UTF8.GetString(reply));
            }
            else if (dt == RcppDataType.PUnicode)
            {
                result.StringContent = SanitizeForXml(Encoding.Unicode.GetString(reply));
            }
            else if (dt == RcppDataType.POctet)
            {
                // Für Fixed-Length Octet Strings geben wir den Binär-Inhalt serialisiert als Hexstring zurück!
                result.Length = reply.Length.ToString();
                result.StringContent = ArrayConverters.ToBinAscii(reply, true);
            }
            else if (dt == RcppDataType.Flag || dt == RcppDataType.TOctet)
            {
                // An empty reply makes this index throw, and the catch turns it into an error
                // result.
                byte v = reply[0];
                // These assignments also fill HexValue and DecimalValue through the setters.
                result.HexContent = string.Format("0x{0:X2}", v);
                result.DecimalContent = v.ToString();
            }
            else if (dt == RcppDataType.TWord)
            {
                ushort v = ArrayConverters.ToUInt16(reply, 0);
                result.HexContent = string.Format("0x{0:X4}", v);
                result.DecimalContent = v.ToString();
            }
            else if (dt == RcppDataType.TInt)
            {
                int v = ArrayConverters.ToInt32(reply, 0);
                // X8 prints the two's-complement bits of a negative value, so -1 becomes
                // 0xFFFFFFFF while DecimalContent holds "-1".
                result.HexContent = string.Format("0x{0:X8}", v);
                result.DecimalContent = v.ToString();
            }
            else if (dt == RcppDataType.TDWord)
            {
                uint v = ArrayConverters.ToUInt32(reply, 0);
                result.HexContent = string.Format("0x{0:X8}", v);
                result.DecimalContent = v.ToString();
            }
            else
            {
                // Unbekannte Typen – default
                result.HexContent = "0x00";
                result.DecimalContent = "0";
            }
        }
        catch (Exception)
        {
            // Device and decoding failures are returned as err 0xFF with zeroed fields instead of
            // being thrown. GetContentAsBytes throws when it later sees this err.
            result = new RcppResult
                     {
                         Error = "0xFF",
                         Length = "0",
                         StringContent = "",
                         HexContent = "0x00",
                         DecimalContent = "0"
                     };
        }

        // RcppCgiResponse erzeugen
        return new RcppCgiResponse(
                                   command: new Command { Dec = commandUint, Hex = ($"0x{commandUint:X4}").ToLower() },
                                   type: dataType,
                                   direction: direction,
                                   num: num,
                                   result: result,
                                   idString: idString,
                                   payload: payload,
                                   sessionId: sessionId,
                                   auth: dev.Client.getPrivilegeLevel(),
                                   protocol: "TCP"
                                  );
    }

    /// <summary>
    /// Keeps only tab, LF, CR and the ranges U+0020 to U+D7FF and U+E000 to U+FFFD. Control
    /// characters and surrogate halves are dropped, so characters outside the Basic Multilingual
    /// Plane disappear entirely.
    /// </summary>
    private static string SanitizeForXml(string input)
    {
        if (input == null)
            return null;

        return new string(input
                          .Where(c => (c == 0x9 || c == 0xA || c == 0xD ||
                                       (c >= 0x20) && (c <= 0xD7FF) ||
                                       (c >= 0xE000) && (c <= 0xFFFD)))
                          .ToArray());
    }
}
