using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mivotra.SoftwareUpdate.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

/// <summary>
/// This System.Text.Json converter does the same job as the Newtonsoft fingerprint converter. It
/// reads the subtype chosen by the "fingerprintType" property and writes each value by its runtime
/// type, so subtype members survive a round trip.
/// </summary>
internal sealed class SystemFingerprintSystemTextJsonConverter : JsonConverter<SystemFingerprint>
{
    private const string DiscriminatorPropertyName = "fingerprintType";

    public override SystemFingerprint? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        JsonElement root = document.RootElement;

        // The property lookup is case-sensitive, and a non-string discriminator makes GetString
        // throw.
        string? typeDiscriminator = root.TryGetProperty(DiscriminatorPropertyName, out JsonElement discriminatorElement)
            ? discriminatorElement.GetString()
            : null;

        Type concreteType = typeDiscriminator switch
        {
            "uuid" => typeof(SystemUuidFingerprint),
            "camera" => typeof(CameraFingerprint),
            "ctn" => typeof(CameraCommercialTypeName),
            _ => typeof(SystemFingerprint)
        };

        // Deserialising the base type with the original options would select this converter again
        // and recurse endlessly, so that case uses a copy without it. Subtypes reuse the original
        // options because JsonConverter<SystemFingerprint> only claims the exact base type.
        JsonSerializerOptions effectiveOptions = concreteType == typeof(SystemFingerprint) ? WithoutThisConverter(options) : options;
        return (SystemFingerprint?)JsonSerializer.Deserialize(root, concreteType, effectiveOptions);
    }

    public override void Write(Utf8JsonWriter writer, SystemFingerprint value, JsonSerializerOptions options)
    {
        Type runtimeType = value.GetType();
        JsonSerializerOptions effectiveOptions = runtimeType == typeof(SystemFingerprint) ? WithoutThisConverter(options) : options;
        JsonSerializer.Serialize(writer, value, runtimeType, effectiveOptions);
    }

    private JsonSerializerOptions WithoutThisConverter(JsonSerializerOptions options)
    {
        var copy = new JsonSerializerOptions(options);
        // Each call builds a fresh copy, and only this converter instance is removed from it.
        copy.Converters.Remove(this);
        return copy;
    }
}
