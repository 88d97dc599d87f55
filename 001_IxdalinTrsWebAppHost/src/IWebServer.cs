using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;

namespace Ixdalin.Trs.WebApp.Host;

/// <summary>
/// Contains and controls a web server
/// </summary>
public interface IWebServer : IDisposable
{
    /// <summary>
    /// Gets the registered uris
    /// </summary>
    IReadOnlyCollection<Uri> Uris { get; }

    /// <summary>
    /// Gets a dictionary containing access to the various web apps
    /// </summary>
    /// <remarks>
    /// Web apps are accessible via a HTTP endpoint /apps/{APP_ID}/ or an internal custom communication channel
    /// </remarks>
    IReadOnlyDictionary<string, SecureString> WebApps { get; }

    /// <summary>
    /// Initializes web server.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Operation result</returns>
    Task InitializeAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Attempts to lookup the manifest for the given web app.
    /// </summary>
    /// <param name="webAppName">The application name</param>
    /// <param name="manifestContent">The manifest</param>
    /// <returns>true if the request webapp was found, false othewise</returns>
    bool TryGetManifest(string webAppName, out IWebAppManifest manifestContent);
}
