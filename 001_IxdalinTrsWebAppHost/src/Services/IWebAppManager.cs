/*
 * Prepares the web apps found under a web root and returns each app's path and manifest
 * information in a dictionary keyed by string.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Interfaces;

namespace Ixdalin.Trs.WebApp.Host.Services;

#pragma warning disable SA1600

internal interface IWebAppManager
{
    Task<Dictionary<string, IWebAppInfo>> InitializeWebAppsAsync(string webRoot, CancellationToken cancellationToken);
}
