/*
 * Read-only view of the web server hosting the web apps: its status, served URIs, app names mapped
 * to SecureString values, certificate thumbprint, API base path, and a per-app capability lookup.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IWebAppsHost
    {
        WebServerStatus Status { get; }

        IReadOnlyCollection<Uri> Uris { get; }

        IReadOnlyDictionary<string, SecureString> WebApps { get; }

        string CertificateThumbprint { get; }

        string ApiBasePath { get; }

        bool TryGetWebAppCapability(string appName, string capabilityName, out object capability);
    }
}
