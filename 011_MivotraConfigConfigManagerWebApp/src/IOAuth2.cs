/*
 * Settings for an OAuth2 client (provider, client id and secret, authority, scopes, redirect URI),
 * plus an OnResponse event that carries a string.
 */
using System;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IOAuth2
    {
        event EventHandler<string> OnResponse;

        string ProviderId { get; }

        string ClientID { get; }

        string Authority { get; }

        string ClientSecret { get; }

        string Scopes { get; }

        string RedirectUri { get; }
    }
}
