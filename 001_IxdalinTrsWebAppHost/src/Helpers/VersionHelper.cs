using System;
using System.Linq;
using System.Reflection;
using Mivotra.Config.Openface.Generated.Controllers;
using Microsoft.AspNetCore.Mvc;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public static class VersionHelper
{
    public static SemVersion GetHostOpenfaceVersion()
    {
        var version = typeof(CameraApiController).Assembly.GetName().Version;
        if (version == null)
        {
            throw new InvalidOperationException("Assembly version is null.");
        }
        return SemVersion.FromVersion(version);
    }

    /// <summary>
    /// Determines if two API versions are compatible according to semantic versioning rules:
    /// - For stable versions (Major &gt;= 1): Only versions with the same major version are compatible
    /// - For initial development versions (0.x.y): The minor component acts as the major identifier, maintaining backwards-compatibility internally
    /// </summary>
    /// <param name="version1">First version</param>
    /// <param name="version2">Second version</param>
    /// <returns>True if versions are compatible</returns>
    public static bool IsCompatible(SemVersion? version1, SemVersion? version2)
    {
        if (version1 is null)
        {
            throw new ArgumentNullException(nameof(version1));
        }

        if (version2 is null)
        {
            throw new ArgumentNullException(nameof(version2));
        }

        if (version1.Major >= 1 && version2.Major >= 1)
        {
            // With stable API versions, require identical Major versions to ensure backwards compatibility
            return version1.Major == version2.Major;
        }

        // With initial development versions, the minor acts as the "major" from semver point of view and breaking changes must introduce new Minor versions
        return version1.Major == 0 && version2.Major == 0 && version1.Minor == version2.Minor;
    }

    /// <summary>
    /// Gets the versioned base path of the API from the API controller route.
    /// E.g. "/api/v1" from "/api/v1/cameras/{cameraId}"
    /// </summary>
    /// <returns>The base path</returns>
    public static string GetApiBasePath()
    {
        // Get route from the first method in the API controller
        var route = typeof(CameraApiController).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .FirstOrDefault(m => m.GetCustomAttribute<RouteAttribute>() != null)
            ?.GetCustomAttribute<RouteAttribute>()
            ?.Template;

        // Keep the API prefix and its version: "/api/v1"
        if (route?.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) == true)
        {
            var versionEnd = route.IndexOf('/', "/api/".Length + 1);
            return versionEnd < 0 ? route : route[..versionEnd];
        }
        return string.Empty;
    }
}
