/*
 * Converts nullable SemVersion values to and from JSON strings; the manifest serializer options
 * register it.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

/// <summary>
/// JSON converter for SemVersion using System.Text.Json serialization
/// Handles serialization/deserialization of nullable SemVersion properties
/// </summary>
internal class SemVersionJsonConverter : JsonConverter<SemVersion?>
{
    public override SemVersion? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        // A null or empty string reads as null instead of failing in Parse; malformed non-empty
        // text still throws from SemVersion.Parse.
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        return SemVersion.Parse(value);
    }

    public override void Write(Utf8JsonWriter writer, SemVersion? value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value?.ToString());
    }
}
