/*
 * A served web app: the path it is opened with (it holds the API key, hence a SecureString) and its manifest.
 */
using System.Security;
using Ixdalin.Trs.WebApp.Host.Interfaces;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal sealed record WebAppInfo(SecureString Path, IWebAppManifest Manifest) : IWebAppInfo;
