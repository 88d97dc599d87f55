/*
 * Holds the query parameters a host is started with, each property tagged with its query-string
 * name, and a string wrapper for host types that converts to and from plain strings.
 */
namespace Ixdalin.Trs.WebApp.Host.Models;
internal record HostInitializationParams([property: QueryParam("apiKey")] string ApiKey, [property: QueryParam("theme")] string Theme, [property: QueryParam("locale")] string Locale, [property: QueryParam("excludedFeatures")] List<string> ExcludedFeatures, [property: QueryParam("timezoneOffsetSeconds")] int TimezoneOffsetSeconds);
[System.AttributeUsage(AttributeTargets.Property)]
public sealed class QueryParamAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}
public record HostType
{
    private readonly string type;
    public HostType(string type)
    {
        this.type = type;
    }
    /// <summary>
    /// A null HostType converts to an empty string rather than to null.
    /// </summary>
    public static implicit operator string(HostType hostType) => hostType?.type ?? string.Empty;
    public static implicit operator HostType(string type) => new(type);
    public static HostType FromString(string type) => new(type);
    public override string ToString() => type;
}
