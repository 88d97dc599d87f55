using System.Security;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Describes basic information about a registered web application
/// </summary>
internal interface IWebAppInfo
{
    /// <summary>
    /// Gets physical path to the folder where the application's manifest file is located
    /// </summary>
    SecureString Path { get; }

    /// <summary>
    /// Gets manifest of the application
    /// </summary>
    IWebAppManifest Manifest { get; }
}
