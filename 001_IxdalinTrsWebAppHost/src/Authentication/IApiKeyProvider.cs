/*
 * Supplies the access key that incoming requests are compared against.
 */
namespace Ixdalin.Trs.WebApp.Host.Authentication;

#pragma warning disable SA1600

internal interface IApiKeyProvider
{
    string ApiKey { get; }
}
