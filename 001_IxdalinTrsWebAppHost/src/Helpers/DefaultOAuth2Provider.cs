/*
 * Supplies a fixed OpenID Connect configuration: each call returns a new OAuth2Provider with a set
 * authority, client id and scopes, using the given browser for sign-in.
 */
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public class DefaultOAuth2Provider : IOAuth2Provider
{
    public OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser)
    {
        return new OAuth2Provider(
        ProviderId: "GarnerexId",
        Authority: "https://account.example/realms/realm-01",
        ClientId: "<client-id>",
        Scope: "openid profile email offline_access",
        browser, 
        null);
    }
}
