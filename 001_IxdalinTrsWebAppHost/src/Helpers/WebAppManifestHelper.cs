/*
 * Loads a web app's manifest.json into a WebAppManifest and turns host initialisation parameters
 * into a query-string map keyed by QueryParamAttribute names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal static class WebAppManifestHelper
{

    /// <summary>
    /// Property names match case-insensitively, and SemVersion fields go through
    /// SemVersionJsonConverter, so an empty version string becomes null.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new SemVersionJsonConverter() }
    };

    public const string ManifestFileName = "manifest.json";
    public const string ApiKeyParam = "apiKey";

    public static WebAppManifest ParseWebAppManifest(string webAppPath, string manifestFileName = ManifestFileName)
    {
        string filePath = Path.Combine(webAppPath, manifestFileName);
        if (!File.Exists(filePath))
        {
            throw new InvalidOperationException($"Manifest file not found at {filePath}");
        }

        try
        {
            // Read, parse and null-result failures are all caught below and rethrown as one
            // InvalidOperationException carrying the file path.
            return JsonSerializer.Deserialize<WebAppManifest>(File.ReadAllText(filePath), JsonSerializerOptions)
                   ?? throw new InvalidOperationException($"Manifest at {filePath} deserialized to null");
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Could not deserialize web app manifest from {filePath}", ex);
        }
    }

    public static IDictionary<string, string[]> ConvertToQueryParamsDictionary(HostInitializationParams hostInitializationParams)
    {
        var dict = new Dictionary<string, string[]>();
        var properties = hostInitializationParams.GetType().GetProperties();
        foreach (var prop in properties)
        {
            var attr = (QueryParamAttribute?)Attribute.GetCustomAttribute(prop, typeof(QueryParamAttribute));
            if (attr != null)
            {
                var value = prop.GetValue(hostInitializationParams);
                if (value is not null)
                {
                    // Only collections of reference-type elements match IEnumerable<object>; a
                    // List<int> falls to the else branch and is sent as its single ToString value.
                    if (value is IEnumerable<object> enumerable && value is not string)
                    {
                        // For example, a property tagged "ids" holding ["a","b"] yields "ids" →
                        // ["a","b"]. Null properties are skipped, and two properties sharing a
                        // name make Add throw.
                        dict.Add(attr.Name, enumerable.Select(o => o.ToString()!).ToArray());
                    }
                    else
                    {
                        dict.Add(attr.Name, [value.ToString()!]);
                    }
                }
            }
        }
        return dict;
    }
}
