/*
 * Finds the web apps (a folder with a manifest.json under the content root, or a newer copy that
 * the cloud updater put into the update folder), keeps those compatible with the host's Openface
 * version, checks their security catalog when they bring one, copies them to <webRoot>/apps/<id>
 * and builds the path each app is opened with: /apps/<id>/ plus the host's initialization
 * parameters from the manifest and the API key.
 */
using System.Security;
using System.Text;
using Ixdalin.Trs.WebApp.Host.Authentication;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Microsoft.Extensions.Options;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal sealed class WebAppManager : IWebAppManager
{
    internal const string CatalogFileName = "catalog.json";

    private readonly IOptions<HostOptions> options;
    private readonly ILogger<WebAppManager> logger;
    private readonly IApiKeyProvider apiKeyProvider;
    private readonly IWebAppUpdater webAppUpdater;
    private readonly ISecurityCatalogService securityCatalogService;

    public WebAppManager(IOptions<HostOptions> options, ILogger<WebAppManager> logger, IApiKeyProvider apiKeyProvider, IWebAppUpdater webAppUpdater, ISecurityCatalogService securityCatalogService)
    {
        this.options = options;
        this.logger = logger;
        this.apiKeyProvider = apiKeyProvider;
        this.webAppUpdater = webAppUpdater;
        this.securityCatalogService = securityCatalogService;
    }

    public async Task<Dictionary<string, IWebAppInfo>> InitializeWebAppsAsync(string webRoot, CancellationToken cancellationToken)
    {
        var hostOptions = options.Value;
        var hostOpenfaceVersion = VersionHelper.GetHostOpenfaceVersion();
        var webApps = new Dictionary<string, IWebAppInfo>();

        var appFolders = Directory.Exists(hostOptions.ContentRootPath) ? Directory.GetDirectories(hostOptions.ContentRootPath) : [];
        foreach (var appFolder in appFolders.Where(f => File.Exists(Path.Combine(f, WebAppManifestHelper.ManifestFileName))))
        {
            try
            {
                var (folder, manifest) = await SelectVersionAsync(appFolder, hostOpenfaceVersion, hostOptions, cancellationToken).ConfigureAwait(false);
                if (manifest is null)
                {
                    continue;
                }

                var target = Path.Combine(webRoot, AspNetCoreWebServer.AppsFolder, manifest.WebAppId);
                DirectoryHelper.CopyDirectory(folder, target);

                var catalogPath = Path.Combine(target, CatalogFileName);
                if (File.Exists(catalogPath) && !securityCatalogService.VerifyCatalog(manifest.WebAppId, catalogPath, target))
                {
                    logger.LogWarning("Web app {WebApp} does not match its security catalog and is left out", manifest.WebAppId);
                    Directory.Delete(target, true);
                    continue;
                }

                webApps[manifest.WebAppId] = new WebAppInfo(CreatePath(manifest, hostOptions.HostType), manifest);
                logger.LogInformation("Serving web app {WebApp} {Version}", manifest.WebAppId, manifest.WebAppVersion);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogError(ex, "Web app in {Folder} cannot be served", appFolder);
            }
        }

        return webApps;
    }

    /// <summary>
    /// Chooses the copy of an app to serve: the installed one or the newer one from the update folder.
    /// </summary>
    private async Task<(string Folder, WebAppManifest? Manifest)> SelectVersionAsync(string appFolder, SemVersion hostOpenfaceVersion, HostOptions hostOptions, CancellationToken cancellationToken)
    {
        var manifest = WebAppManifestHelper.ParseWebAppManifest(appFolder);
        string folder = appFolder;
        if (!IsCompatible(manifest, hostOpenfaceVersion))
        {
            logger.LogWarning("Web app {WebApp} needs Openface {Version}, the host has {HostVersion}", manifest.WebAppId, manifest.OpenfaceVersion, hostOpenfaceVersion);
            manifest = null;
        }

        if (!hostOptions.WebAppAutoUpdateEnabled)
        {
            return (folder, manifest);
        }

        var webAppId = manifest?.WebAppId ?? Path.GetFileName(appFolder);
        var updated = await webAppUpdater.UpdateAsync(webAppId, manifest?.WebAppVersion, hostOpenfaceVersion, hostOptions.HostType, hostOptions.WebAppAutoUpdateDownloadPath, hostOptions.WebAppAutoUpdateAllowPrereleases, cancellationToken).ConfigureAwait(false);
        var updateFolder = Path.Combine(hostOptions.WebAppAutoUpdateDownloadPath, webAppId);
        if (updated is null && File.Exists(Path.Combine(updateFolder, WebAppManifestHelper.ManifestFileName)))
        {
            // an update downloaded earlier
            updated = WebAppManifestHelper.ParseWebAppManifest(updateFolder);
        }

        if (updated is not null && IsCompatible(updated, hostOpenfaceVersion)
            && (manifest is null || updated.WebAppVersion.CompareSortOrderTo(manifest.WebAppVersion) > 0))
        {
            return (updateFolder, updated);
        }

        return (folder, manifest);
    }

    private static bool IsCompatible(WebAppManifest manifest, SemVersion hostOpenfaceVersion)
        => manifest.OpenfaceVersion is not null && VersionHelper.IsCompatible(manifest.OpenfaceVersion, hostOpenfaceVersion);

    private SecureString CreatePath(WebAppManifest manifest, HostType hostType)
    {
        var query = new Dictionary<string, string[]>();
        if (manifest.HostInitialization is not null && manifest.HostInitialization.TryGetValue(hostType, out var initialization) && initialization is not null)
        {
            query = new Dictionary<string, string[]>(WebAppManifestHelper.ConvertToQueryParamsDictionary(initialization));
        }

        query[WebAppManifestHelper.ApiKeyParam] = [apiKeyProvider.ApiKey];

        var path = new StringBuilder($"/{AspNetCoreWebServer.AppsFolder}/{Uri.EscapeDataString(manifest.WebAppId)}/");
        var separator = '?';
        foreach (var param in query)
        {
            foreach (var value in param.Value)
            {
                path.Append(separator).Append(Uri.EscapeDataString(param.Key)).Append('=').Append(Uri.EscapeDataString(value));
                separator = '&';
            }
        }

        return path.ToString().ToSecureString();
    }
}
