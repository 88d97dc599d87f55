/*
 * Tries to navigate to a target URI, given cameras as URI/int pairs, and returns a bool.
 */
using System;
using System.Collections.Generic;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface INavigation
    {
        bool TryNavigate(IEnumerable<(Uri, int)> cameras, Uri target);
    }
}
