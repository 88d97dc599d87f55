/*
 * Immutable record carrying a web app's id and version, optional capabilities and host
 * initialization settings, exposed through IWebAppManifest.
 */
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Models;

internal record WebAppManifest(string WebAppId, SemVersion WebAppVersion, SemVersion? OpenfaceVersion, Dictionary<string, object>? Capabilities, Dictionary<string, HostInitializationParams>? HostInitialization) : IWebAppManifest;
