/*
 * Creates a new System.Text.Json options instance on each call, with camelCase property names,
 * camelCase string enums, the SystemFingerprintSystemTextJsonConverter, and a resolver modifier
 * that omits unset DateTime values.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal static class JsonSerializerOptionsHelper
{
    internal static JsonSerializerOptions CreateDefault()
    {
        return new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver()
            {
                Modifiers = { SkipDefaultDateTimeValues }
            },
            Converters =
            {
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase),
                new SystemFingerprintSystemTextJsonConverter()
            }
        };
    }

    internal static void SkipDefaultDateTimeValues(JsonTypeInfo typeInfo)
    {
        foreach (var prop in typeInfo.Properties)
        {
            if (prop.PropertyType == typeof(DateTime))
            {
                // Omits properties equal to default(DateTime), i.e. DateTime.MinValue, which an
                // unassigned field holds.
                prop.ShouldSerialize = (_, value) => !Equals(value, default(DateTime));
            }
            else if (prop.PropertyType == typeof(DateTime?))
            {
                // Nullable values arrive boxed, and both null and a boxed default(DateTime) are
                // left out of the output.
                prop.ShouldSerialize = (_, value) => value is not null && !Equals(value, default(DateTime));
            }
        }
    }
}
