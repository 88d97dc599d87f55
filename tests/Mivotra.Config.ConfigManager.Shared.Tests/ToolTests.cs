/*
 * Unit tests for the shared tools: RCP status codes mapped to error text, enum parsing and flag
 * handling through a local flags enum, and DER writing and OID reading in the ASN.1 stream.
 */
using System.ComponentModel;
using Mivotra.Config.ConfigManager.Shared.Certificates.Asn1;
using Mivotra.Config.ConfigManager.Shared.Constants;
using Mivotra.Config.ConfigManager.Shared.Tools;
using Xunit;

public class ToolTests
{
    [System.Flags]
    public enum Options
    {
        /// <summary>
        /// Only this member has a Description, so the tests can tell a description apart from the
        /// plain member name.
        /// </summary>
        [Description("Encrypted")] Encryption = 1,
        Compression = 2,
        Archive = 4
    }

    [Fact]
    public void RcppErrorMapsStatusToText()
    {
        Assert.Equal("RcpPlus:\"Invalid data type\"", RcppError.GetErrorString(0x60));
        Assert.Equal("RcppSDK:\"Response timeout\"", RcppError.GetErrorString(0x101));
        // command specific codes depend on the command number in the op code's high word
        Assert.Equal("The certificate or key already exists.", RcppError.GetErrorString(0xF002, 0x0BE90000));
        Assert.Equal("Device not found", RcppError.GetErrorString(0xF003, 0xD0A40000));
        // An op code whose high word matches no known command falls back to the generic text, with
        // the status in hex.
        Assert.Equal("Unknown error. Err. ID: 0xF002", RcppError.GetErrorString(0xF002, 0x01230000));
    }

    [Fact]
    public void EnumToolsParseListAndSetFlags()
    {
        Assert.True(EnumTools.GetItem("Archive", out Options item));
        Assert.Equal(Options.Archive, item);
        Assert.False(EnumTools.GetItem("Nothing", out item));
        // On a failed parse the out value is still set, to 0, which no member of Options has.
        Assert.Equal(default(Options), item);

        // Set flags are joined with ", " in value order, and each one uses its Description where
        // it has one.
        Assert.Equal("Encrypted, Archive", EnumTools.GetStringSetFlagsFromIntEnumValue<Options>(Options.Encryption | Options.Archive));
        Assert.Equal("Encrypted", EnumTools.GetStringEnumValue(Options.Encryption));
        Assert.Equal("Compression", EnumTools.GetStringEnumValue(Options.Compression));
        // 8 matches no member, so the result is empty rather than the number.
        Assert.Equal(string.Empty, EnumTools.GetStringEnumValue((Options) 8));

        // SetFlag returns an int: 1|4 is 5, and setting 2 gives 7.
        Assert.Equal(7, EnumTools.SetFlag(Options.Encryption | Options.Archive, Options.Compression, true));
        // Clearing 1 from 5 leaves 4.
        Assert.Equal(4, EnumTools.SetFlag(Options.Encryption | Options.Archive, Options.Encryption, false));
    }

    [Fact]
    public void Asn1StreamWritesDerAlgorithmIdentifiersAndReadsOid()
    {
        var rsa = new Asn1Stream();
        rsa.WriteOid(CertificateAlgorithmObjectIdentifier.RSASignatureSHA256WithRSAEncryption, true, true);
        Assert.Equal(new byte[] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B, 0x05, 0x00 }, rsa.ToInnerArray());

        var version = new Asn1Stream();
        // The four little-endian zero bytes of 0U come out as one content byte, because DER
        // integers are minimal.
        version.WriteInt(System.BitConverter.GetBytes(0U));
        // The leading 0x00 stays, because DER needs it so that 0x80 is not read as a negative
        // value.
        version.WriteInt(new byte[] { 0x00, 0x80 });
        Assert.Equal(new byte[] { 0x02, 0x01, 0x00, 0x02, 0x02, 0x00, 0x80 }, version.ToInnerArray());

        // the curve parameter of an EC key (prime256v1)
        Assert.Equal("1.2.840.10045.3.1.7", new Asn1Stream(new byte[] { 0x06, 0x08, 0x2A, 0x86, 0x48, 0xCE, 0x3D, 0x03, 0x01, 0x07 }).ReadOID());
        // The OID declares eight bytes but only one follows, so ReadOID returns null instead of a
        // partial value.
        Assert.Null(new Asn1Stream(new byte[] { 0x06, 0x08, 0x2A }).ReadOID());
    }
}
