/*
 * Holds the settings for the web app host: where static files, downloads and web app updates live
 * on disk, which cloud source and prerelease policy the updater uses, and how HTTP clients,
 * certificate checks, API keys, the sign-in browser, security headers and the initial
 * configuration password are set up. AddWebAppHost completes these through a post-configure step
 * that assigns HostType, runs the caller's configure action and then replaces the certificate
 * callback with a wrapped one. Resolved options therefore reflect that final state, not the raw
 * values set here.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Http;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ixdalin.Trs.WebApp.Host.Services;
using System.Security;

namespace Ixdalin.Trs.WebApp.Host;

/// <summary>
/// Path defaults are computed per instance from the process base directory. With a base directory
/// of C:\app\, the trailing separator makes GetDirectoryName return C:\app, so ContentRootPath
/// becomes C:\app\wwwroot and DownloadsRootPath C:\app\Downloads; if GetDirectoryName returns null,
/// the empty fallback leaves just the relative folder name. WebAppAutoUpdateDownloadPath instead
/// sits under the user's local application data, in a folder named after the current process, then
/// WebApps.
/// </summary>
public record HostOptions
{
    /// <summary>
    /// Folder names appended by the path defaults; changing one moves where the host looks unless
    /// the matching property is set explicitly.
    /// </summary>
    private const string WebRootFolder = "wwwroot";
    private const string WebAppsFolder = "WebApps";
    private const string DownloadsFolder = "Downloads";

    /// <summary>
    /// Defines the host type.
    /// </summary>
    public required HostType HostType { get; set; }

    /// <summary>
    /// The action used to configure logging.
    /// </summary>
    public Action<ILoggingBuilder>? ConfigureLogging { get; set; }

    /// <summary>
    /// The root path where web app static files are located.
    /// </summary>
    public string ContentRootPath { get; set; } =
        Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) ?? string.Empty, WebRootFolder);

    /// <summary>
    /// The root path where the update files are downloaded.
    /// </summary>
    public string DownloadsRootPath { get; set; } =
        Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) ?? string.Empty, DownloadsFolder);

    /// <summary>
    /// Enables the web app auto update feature.
    /// </summary>
    public bool WebAppAutoUpdateEnabled { get; set; } = true;

    /// <summary>
    /// The file system path on the client to store the WebApp updates of the client.
    /// </summary>
    public string WebAppAutoUpdateDownloadPath { get; set; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            System.Diagnostics.Process.GetCurrentProcess()!.ProcessName,
            WebAppsFolder);

    /// <summary>
    /// The cloud update service to use for auto-update of WebApps.
    /// </summary>
    public Uri WebAppAutoUpdateSource { get; set; } =
        new("https://updates.example/releases/v1");

    /// <summary>
    /// Should cloud auto-update accept prereleases.
    /// </summary>
    public bool WebAppAutoUpdateAllowPrereleases { get; set; } = false;

    /// <summary>
    /// Specifies whether to use default settings for OAuth2.
    /// </summary>
    public bool UseDefaultOAuth2Configuration { get; set; } = true;

    /// <summary>
    /// Additional HTTP client settings.
    /// </summary>
    public Action<HttpClient>? ConfigureHttpClient { get; set; }

    /// <summary>
    /// Additional HTTP client settings.
    /// </summary>
    public Action<IHttpClientBuilder>? ConfigureHttpClientBuilder { get; set; }

    /// <summary>
    /// Enables the certificate validation for both Kestrel and the <see cref="HttpClient"/> calls.
    /// You can choose between using the default validation performed by the .NET framework
    /// or a custom implementation of the callback handling.
    /// </summary>
    public RemoteCertificateValidationCallback? RemoteCertificateValidationCallback { get; set; }

    /// <summary>
    /// Custom kestrel settings.
    /// The default settings will be used if not given.
    /// </summary>
    public IConfigurationRoot? KestrelConfig { get; set; } = null;

    /// <summary>
    /// All API endpoints with <see cref="AuthorizeAttribute"/> allow access only if a valid API key is given.
    /// </summary>
    public bool RequireApiKey { get; set; } = true;

    /// <summary>
    /// The system browser to use for sign in and sign out.
    /// </summary>
    public ICallbackBrowser Browser { get; set; } = new SystemBrowser();

    /// <summary>
    /// The response headers to set for all requests.
    /// </summary>
    public SecurityHeadersOptions SecurityHeaders { get; set; } = new();

    /// <summary>
    /// The fallback password that should be authorized at the provisioning and configuration UIs initially.
    /// </summary>
    public SecureString? InitialConfigurationPassword { get; set; }
}
