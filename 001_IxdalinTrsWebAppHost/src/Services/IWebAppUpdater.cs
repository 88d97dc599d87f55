/*
 * Updates one web app using its current version, the host's Openface version and host type, a
 * download base path and whether prereleases are allowed. It returns the resulting manifest.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Models;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Services;

#pragma warning disable SA1600

internal interface IWebAppUpdater
{
    Task<WebAppManifest> UpdateAsync(
        string webAppName,
        SemVersion currentWebAppVersion,
        SemVersion hostOpenfaceVersion,
        HostType hostType,
        string downloadBasePath,
        bool allowPrereleases,
        CancellationToken cancellationToken);
}
