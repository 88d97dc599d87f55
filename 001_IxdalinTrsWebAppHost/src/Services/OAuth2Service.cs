/*
 * Gets access tokens from an OAuth2 / OpenID Connect provider for the reverse proxy: the first call
 * signs in through the provider's browser, later calls reuse the token until it expires and then
 * refresh it with the refresh token.
 */
using System.Security;
using Duende.IdentityModel.OidcClient;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Models;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal sealed class OAuth2Service : IOAuth2Service
{
    private static readonly TimeSpan ExpiryMargin = TimeSpan.FromSeconds(30);

    private readonly OidcClient oidcClient;
    private readonly SemaphoreSlim tokenLock = new(1, 1);
    private string? accessToken;
    private string? refreshToken;
    private DateTimeOffset expiration;

    public OAuth2Service(OAuth2Provider provider)
    {
        oidcClient = new OidcClient(new OidcClientOptions
        {
            Authority = provider.Authority,
            ClientId = provider.ClientId,
            Scope = provider.Scope,
            RedirectUri = provider.RedirectUri?.ToString(),
            Browser = provider.Browser,
        });
    }

    public async Task<SecureString> GetAccessTokenAsync(CancellationToken cancellationToken = default)
    {
        await tokenLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (accessToken is not null && DateTimeOffset.UtcNow < expiration - ExpiryMargin)
            {
                return accessToken.ToSecureString();
            }

            if (refreshToken is not null)
            {
                var refreshed = await oidcClient.RefreshTokenAsync(refreshToken, cancellationToken: cancellationToken).ConfigureAwait(false);
                if (!refreshed.IsError)
                {
                    (accessToken, refreshToken, expiration) = (refreshed.AccessToken, refreshed.RefreshToken ?? refreshToken, refreshed.AccessTokenExpiration);
                    return accessToken.ToSecureString();
                }
            }

            var login = await oidcClient.LoginAsync(new LoginRequest(), cancellationToken).ConfigureAwait(false);
            if (login.IsError)
            {
                throw new InvalidOperationException($"Sign-in failed: {login.Error}");
            }

            (accessToken, refreshToken, expiration) = (login.AccessToken, login.RefreshToken, login.AccessTokenExpiration);
            return accessToken.ToSecureString();
        }
        finally
        {
            tokenLock.Release();
        }
    }
}
