using System.Collections.Generic;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Describes web application manifest
/// </summary>
public interface IWebAppManifest
{
    /// <summary>
    /// Gets web application identifier
    /// </summary>
    string WebAppId { get; }

    /// <summary>
    /// Gets web application version
    /// </summary>
    SemVersion WebAppVersion { get; }

    /// <summary>
    /// Gets Openface version
    /// </summary>
    SemVersion OpenfaceVersion { get; }

    /// <summary>
    /// Gets web application capabilities
    /// </summary>
    Dictionary<string, object> Capabilities { get; }
}
