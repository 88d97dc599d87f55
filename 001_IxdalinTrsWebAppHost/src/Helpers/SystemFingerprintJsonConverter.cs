using System;
using Mivotra.SoftwareUpdate.Server.Generated.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

/// <summary>
/// This Newtonsoft.Json converter reads a SystemFingerprint as the subtype named by its
/// "fingerprintType" property. Writing is left to the default serializer because CanWrite is false.
/// </summary>
internal sealed class SystemFingerprintJsonConverter : JsonConverter
{
    private const string DiscriminatorPropertyName = "fingerprintType";

    public override bool CanConvert(Type objectType) => objectType == typeof(SystemFingerprint);

    public override bool CanWrite => false;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var jObject = JObject.Load(reader);
        string? typeDiscriminator = jObject[DiscriminatorPropertyName]?.Value<string>();

        // A missing, null or unrecognised discriminator falls back to the base SystemFingerprint
        // instead of throwing.
        SystemFingerprint concreteFingerprint = typeDiscriminator switch
        {
            "uuid" => new SystemUuidFingerprint(),
            "camera" => new CameraFingerprint(),
            "ctn" => new CameraCommercialTypeName(),
            _ => new SystemFingerprint()
        };

        using (JsonReader concreteReader = jObject.CreateReader())
        {
            // The buffered JObject is replayed through a new reader, and Populate fills the
            // instance created above, so the chosen subtype is kept.
            serializer.Populate(concreteReader, concreteFingerprint);
        }

        return concreteFingerprint;
    }
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException("This converter only supports reading.");
    }
}
