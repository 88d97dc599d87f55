/*
 * Builds an OAuth2Provider that uses the supplied callback browser for its sign-in steps.
 */
using Ixdalin.Trs.WebApp.Host.Models;
using Ixdalin.Trs.WebApp.Host.Services;

namespace Ixdalin.Trs.WebApp.Host.Interfaces;

#pragma warning disable SA1600

public interface IOAuth2Provider
{
    OAuth2Provider GetOAuth2Provider(ICallbackBrowser browser);
}
