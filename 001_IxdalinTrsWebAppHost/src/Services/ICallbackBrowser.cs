/*
 * An OIDC client browser whose result is supplied from outside through SetCallbackResult.
 */
using Duende.IdentityModel.OidcClient.Browser;

namespace Ixdalin.Trs.WebApp.Host.Services;

#pragma warning disable SA1600

public interface ICallbackBrowser : IBrowser
{
    void SetCallbackResult(string result);
}
