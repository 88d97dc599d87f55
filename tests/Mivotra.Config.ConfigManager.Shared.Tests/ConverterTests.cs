/*
 * Unit tests for the shared converters: Unicode text encoding and byte-order-mark detection,
 * Base64 and PEM decoding, BiCom type names and command masks, and Celsius-to-Fahrenheit rounding.
 */
using System.Text;
using Mivotra.Config.ConfigManager.Shared.Converters;
using Mivotra.Config.ConfigManager.Shared.Converters.Base64;
using Mivotra.Config.ConfigManager.Shared.Converters.Unicode;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Data;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Encoding;
using Xunit;

public class ConverterTests
{
    [Fact]
    public void UnicodeRoundTripsAndDetectsByteOrderMark()
    {
        // The ü and ✓ each take more than one byte in UTF-8, so the round trip covers multi-byte
        // sequences and not just ASCII.
        const string text = "Kamera Süd ✓";
        Assert.Equal(text, UnicodeConverter.EncodingTypeToArray(text, EncodingType.UTF8).ArrayToUnicode());
        // The first two bytes pick the format: FF FE means little-endian and FE FF means
        // big-endian.
        Assert.Equal(DataType.UTF16LE, new byte[] { 0xFF, 0xFE, 0x41, 0x00 }.GetArrayUnicodeFormat());
        Assert.Equal(DataType.UTF16BE, new byte[] { 0xFE, 0xFF, 0x00, 0x41 }.GetArrayUnicodeFormat());
        // A single byte with no byte-order mark falls back to UTF-8.
        Assert.Equal(DataType.UTF8, new byte[] { 0x41 }.GetArrayUnicodeFormat());
        Assert.Equal(EncodingType.BigEndianUnicode, UnicodeConverter.ParseEncodingType("UTF-16BE"));
    }

    [Fact]
    public void Base64ReadsPlainTextAndPemBody()
    {
        byte[] data = { 0x30, 0x82, 0x01, 0xFF, 0x00 };
        string body = System.Convert.ToBase64String(data);
        Assert.Equal(data, Base64Converters.FromBase64(body));
        Assert.Equal(data, Base64Converters.FromBase64("-----BEGIN CERTIFICATE-----\n" + body + "\n-----END CERTIFICATE-----\n"));
        // A PEM header without its closing END line gives null instead of decoding the body that
        // follows it.
        Assert.Null(Base64Converters.FromBase64("-----BEGIN CERTIFICATE-----\n" + body));
    }

    [Fact]
    public void BiComTypesAndCommandsConvert()
    {
        foreach (string name in new[] { "us", "ss", "uc", "s", "ul", "sl", "a", "as", "al" })
            Assert.Equal(name, BiComConverter.GetBiComDataType(name).GetString());
        Assert.Equal(BiComDataType.Unknown, BiComConverter.GetBiComDataType("xx"));
        Assert.Equal(string.Empty, BiComDataType.Unknown.GetString());
        // the '.' of the mask takes the index nibble
        Assert.Equal("bicom:0006380081us", BiComConverter.ConvertCommand("bicom:000638.081us", 0));
        // The index is written as one uppercase hex nibble, so 10 becomes 'A' and 0 becomes '0'.
        Assert.Equal("bicom:000638A081us", BiComConverter.ConvertCommand("bicom:000638.081us", 10));
    }

    [Fact]
    public void TemperatureIsRoundedFahrenheit()
    {
        // 37.2 °C is 98.96 °F, which rounds to 99.
        Assert.Equal(99, TemperatureConverter.CelsiusToFahrenheit(37.2));
        // −40 is the point where both scales meet, so the value passes through unchanged.
        Assert.Equal(-40, TemperatureConverter.CelsiusToFahrenheit(-40));
    }
}
